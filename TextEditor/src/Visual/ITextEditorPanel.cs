/*
 * Public panel contract whose only method gives the panel a TextServices instance.
 */
using TextEditor.Services;

namespace TextEditor.Visual
{
    public interface ITextEditorPanel
    {
        void SetServices(TextServices services);
    }
}
