using TextEditor.Visual;

namespace TextEditor.Model
{
    // The ITextRun interface represents a fragment of tokens
    // for a given line.
    public interface ITextRun
    {
        /// <summary>
        /// A run holds text plus its style and behavior, so each fragment renders and reacts
        /// independently.
        /// </summary>
        string Text { get; }
        ITextStyle Style { get; }
        ITextBehavior Behavior { get; }
    }
}
