/*
 * Holds the font family and size used for text layout, a typeface for each of the four bold/italic
 * combinations, and measurements taken from them. Line height and per-character widths are
 * measured with WPF FormattedText on first request and then cached. The setters are private and
 * nothing here clears the caches, so a font change needs a new FontInfo.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using TextEditor.Model;

namespace TextEditor.Visual
{
    public class FontInfo
    {
        private double m_lineHeight;
        /// <summary>
        /// Both arrays are filled by InitTypeface at index (int)flags. Lookups mask the flags with
        /// 0x03, so only the two lowest bits choose the slot and any higher style bits are ignored.
        /// </summary>
        private Typeface[] m_typefaces = new Typeface[4];
        private Dictionary<char, float>[] m_typefaceCharacterWidths = new Dictionary<char, float>[4];

        public FontInfo(FontFamily fontFamily, double fontSize)
        {
            FontFamily = fontFamily;

            InitTypeface(StyleFlags.None, new Typeface(fontFamily,
               FontStyles.Normal,
               FontWeights.Normal,
               FontStretches.Normal));

            InitTypeface(StyleFlags.Bold, new Typeface(fontFamily,
               FontStyles.Normal,
               FontWeights.Bold,
               FontStretches.Normal));

            InitTypeface(StyleFlags.Italic, new Typeface(fontFamily,
              FontStyles.Italic,
              FontWeights.Normal,
              FontStretches.Normal));

            InitTypeface(StyleFlags.Bold | StyleFlags.Italic, new Typeface(fontFamily,
              FontStyles.Italic,
              FontWeights.Bold,
              FontStretches.Normal));

            FontSize = fontSize;
        }

        public double FontSize { get; private set; }
        public FontFamily FontFamily { get; private set; }

        public double LineHeight
        {
            get
            {
                // A value of 0.0 means "not yet measured". The height measured is that of a single
                // space in the normal typeface at FontSize.
                if (m_lineHeight == 0.0)
                {
                    var text = new FormattedText(
                        " ",
                        CultureInfo.CurrentCulture,
                        FlowDirection.LeftToRight,
                        GetTypefaceForStyle(StyleFlags.None),
                        FontSize,
                        Brushes.Black);

                    m_lineHeight = text.Height;
                }

                return m_lineHeight;
            }
        }

        public Typeface GetTypefaceForStyle(StyleFlags flags)
        {
            return m_typefaces[((int)flags) & 0x03];
        }

        public float GetCharacterWidthForStyle(StyleFlags flags, char c)
        {
            var dict = m_typefaceCharacterWidths[((int)flags) & 0x03];

            // Each character is measured once per style, and the width includes trailing
            // whitespace so a space gets a nonzero width. The value is stored as a float.
            if (!dict.ContainsKey(c))
            {
                var text = new FormattedText(
                    c.ToString(),
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    GetTypefaceForStyle(flags),
                    FontSize,
                    Brushes.Black);

                dict[c] = (float)text.WidthIncludingTrailingWhitespace;
            }

            return dict[c];
        }

        private void InitTypeface(StyleFlags flags, Typeface typ)
        {
            m_typefaces[(int)flags] = typ;
            m_typefaceCharacterWidths[(int)flags] = new Dictionary<char, float>();
        }
    }
}
