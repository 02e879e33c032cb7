using System;

namespace TextEditor.Util
{
    /// <summary>
    /// Success false means no match; Index and Length are then not meaningful.
    /// </summary>
    public struct TextMatch
    {
        public int Index;
        public int Length;
        public bool Success;
        public string Value;
    }
}
