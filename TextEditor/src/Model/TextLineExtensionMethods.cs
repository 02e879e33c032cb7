using System.Linq;
using System.Text;

namespace TextEditor.Model
{
    public static class TextLineExtensionMethods
    {
        /// <summary>
        /// Gets the length of a text line - a number that can be used to
        /// index into a logical position of text
        /// </summary>
        public static int GetLength(this ITextLine line)
        {
            // Sum of run lengths; a line with no runs has length zero.
            var length = 0;
            foreach (var run in line.Runs)
            {
                length += run.Text.Length;
            }
            return length;
        }

        public static string GetText(this ITextLine line)
        {
            var sb = new StringBuilder();
            sb.AppendJoin(string.Empty, line.Runs.Select(r=>r.Text));
            return sb.ToString();
        }
    }
}
