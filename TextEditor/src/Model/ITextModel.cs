using System;

namespace TextEditor.Model
{
    /// <summary>
    /// Line-based text source; panels read lines by index and react to edits raised through
    /// OnEditEvent.
    /// </summary>
    public interface ITextModel
    {
        // count of lines in the model
        int LineCount { get; }
        // get a specific line (idx >= 0 && idx < LineCount);
        ITextLine GetLine(int index);

        // event which is raised when the text edit changes
        event EventHandler<TextEditEventArgs> OnEditEvent;
    }
}
