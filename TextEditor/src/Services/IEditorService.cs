/*
 * Internal service contract with a single callback that receives a TextServices instance.
 */
namespace TextEditor.Services
{
    internal interface IEditorService
    {
        void OnAddedToTextServices(TextServices services);
    }
}
