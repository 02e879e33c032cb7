namespace TextEditor.Model
{
    /// <summary>
    /// Custom line-number labels; the character count sizes the number column width.
    /// </summary>
    public interface ITextModelVisualLineNumberCustomization
    {
        // Returns the modified line text
        string GetLineNumberText(int index);
        // Returns the maximum characters on the line
        int GetLineNumberCharacters();
    }
}
