/*
 * Holds a replaceable set of highlighted text ranges and serves them as decorations both to the
 * text view and to the scrollbar track. Brushes come either from assigned values or from
 * application resources looked up by key on each read, and every decoration reads them back from
 * the layer when it draws.
 */
using TextEditor.Model;
using TextEditor.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace TextEditor
{
    public class TextHighlightingLayer : ITextDecorationLayer, IScrollBarDecorationLayer
    {
        /// <summary>
        /// Fixed at one unit; TextHighlightingDecoration uses it for the border pen width and
        /// offsets its guidelines by half of it.
        /// </summary>
        public double BorderThickness { get; } = 1;

        private readonly object m_brushResourceKey;
        private readonly object m_borderResourceKey;

        private Brush m_highlightBrush;
        private Brush m_borderBrush;

        private List<TextHighlightingDecoration> m_highlightDecorations = new List<TextHighlightingDecoration>();

        /// <summary>
        /// Passing two nulls picks this overload, since Brush is more specific than object, which
        /// leaves both brushes unset until assigned.
        /// </summary>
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
        public event EventHandler<EventArgs> OnScrollbarDecorationChanged;

        public Brush HighlightBrush
        {
            get
            {
                // An assigned brush wins. Otherwise the resource, when a key is set, is looked up
                // on every read, and FindResource throws if the key is not found.
                if (m_highlightBrush == null && m_brushResourceKey != null)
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
                // Unlike HighlightBrush, a resource key wins here: each read overwrites the stored
                // brush with the resource, replacing any value set earlier.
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
            // Replaces the list instead of editing it, then raises both change events so listeners
            // for the view and for the track are notified.
            m_highlightDecorations = ranges.Select(x => new TextHighlightingDecoration(x, this)).ToList();

            OnDecorationChanged?.Invoke(this, new EventArgs());
            OnScrollbarDecorationChanged?.Invoke(this, new EventArgs());
        }

        public IEnumerable<ITextDecoration> GetTextDecorationsForRange(ITextModel model, TextRange range)
        {
            // Returns every decoration whose rows meet the requested rows, so a hit spanning lines
            // stays drawn after its first line scrolls out of view.
            return m_highlightDecorations.Where(x => x.Range.Start.Row <= range.End.Row && x.Range.End.Row >= range.Start.Row);
        }

        /// <summary>
        /// Every decoration regardless of position; the track places each by its starting row.
        /// </summary>
        public IEnumerable<ITextDecoration> GetScrollbarDecorations(ITextModel model)
        {
            return m_highlightDecorations;
        }
    }
}
