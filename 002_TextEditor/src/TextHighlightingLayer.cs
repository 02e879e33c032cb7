using TextEditor.Model;
using TextEditor.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace TextEditor
{
    /// <summary>
    /// Holds highlight ranges as decorations. Brushes are either given directly or looked up by
    /// resource key in the application resources.
    /// </summary>
    public class TextHighlightingLayer : ITextDecorationLayer
    {
        public double BorderThickness { get; } = 1;

        private readonly object m_brushResourceKey;
        private readonly object m_borderResourceKey;

        private Brush m_highlightBrush;
        private Brush m_borderBrush;

        private List<TextHighlightingDecoration> m_highlightDecorations = new List<TextHighlightingDecoration>();

        public TextHighlightingLayer(Brush highlightBrush = null, Brush borderBrush = null)
        {
            m_highlightBrush = highlightBrush;
            m_borderBrush = borderBrush;
        }

        public TextHighlightingLayer(object brushResourceKey, object borderResourceKey = null)
        {
            m_brushResourceKey = brushResourceKey;
            m_borderResourceKey = borderResourceKey;
        }

        public event EventHandler<EventArgs> OnDecorationChanged;

        public Brush HighlightBrush
        {
            get
            {
                // An assigned brush wins. Otherwise the resource is looked up on every read, and
                // FindResource throws if the key is not found.
                if (m_highlightBrush == null)
                {
                    return Application.Current.FindResource(m_brushResourceKey) as Brush;
                }
                else
                {
                    return m_highlightBrush;
                }
            }
            set
            {
                m_highlightBrush = value;
            }
        }

        public Brush BorderBrush
        {
            get
            {
                // When a border resource key is set, every read replaces the stored brush,
                // overriding any value assigned through the setter.
                if (m_borderResourceKey != null)
                {
                    m_borderBrush = Application.Current.FindResource(m_borderResourceKey) as Brush;
                }
                return m_borderBrush;
            }
            set
            {
                m_borderBrush = value;
            }
        }

        public void SetHighlightRanges(List<TextRange> ranges)
        {
            // Replaces the whole set. Each decoration keeps this layer so it reads the current
            // brushes when drawn.
            m_highlightDecorations = ranges.Select(x => new TextHighlightingDecoration(x, this)).ToList();

            OnDecorationChanged?.Invoke(this, new EventArgs());
        }

        public IEnumerable<ITextDecoration> GetTextDecorationsForRange(ITextModel model, TextRange range)
        {
            // Filters only on a range's start row, so a hit spanning lines is returned only when
            // its first line is in the requested range.
            return m_highlightDecorations.Where(x => range.ContainsLine(x.Range.Start.Row));
        }
    }
}
