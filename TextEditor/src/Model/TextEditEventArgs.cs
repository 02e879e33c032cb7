/*
 * Carries the kind of edit and the range it affected to OnEditEvent subscribers, both set at
 * construction.
 */
using System;

namespace TextEditor.Model
{
    public class TextEditEventArgs : EventArgs
    {
        public TextEditEventArgs(EditType type, TextRange range)
        {
            EditType = type;
            Range = range;
        }

        public EditType EditType { get; private set; }
        public TextRange Range { get; private set; }
    }
}
