using System.Windows;

namespace TextEditor.Model
{
    /// <summary>
    /// Clipboard fragment; CopyToDataObject lets a snippet add formats beyond plain Text.
    /// </summary>
    public interface ITextSnippet
    {
        // Return the text contained in this snippet
        string Text { get; }

        // Provides support for embedding the snippet into a dataObject
        void CopyToDataObject(DataObject dataObject);
    }
}
