using System;
using System.Windows.Media;
using TextEditor.Model;

namespace TextEditor
{
    /// <summary>
    /// Used by the decoration providers.
    /// </summary>
    public class TextHighlightingDecoration : ITextDecoration
    {
        /// <summary>
        /// Backing Layer
        /// </summary>
        private TextHighlightingLayer m_layer;

        internal TextHighlightingDecoration(TextRange range, TextHighlightingLayer layer)
        {
            this.m_layer = layer;
            Range = range;
        }

        /// <summary>
        /// The data associated with this decoration.
        /// </summary>
        public TextRange Range { get; private set; }

        /// <summary>
        /// Draws the decoration.
        /// </summary>
        /// <param name="dc">The dc.</param>
        /// <param name="textVisualRange">The text visual range.</param>
        public void DrawDecoration(DrawingContext dc, ITextVisualRange textVisualRange)
        {
            Geometry highlightingGeometry = textVisualRange.GetHighlightGeometry();

            // A null or empty geometry means there is nothing visible to draw for this range.
            if (highlightingGeometry == null || highlightingGeometry.Bounds.IsEmpty)
            {
                return;
            }

            dc.DrawGeometry(m_layer.HighlightBrush, null, highlightingGeometry);

            // The pen is always created, but the border is drawn only when the layer supplies a
            // border brush.
            Pen borderPen = new Pen(m_layer.BorderBrush, m_layer.BorderThickness);

            if (borderPen.Brush != null)
            {
                GuidelineSet guidelines = new GuidelineSet();
                // Tries to make guidelines such that the border is rendered perfectly even.
                guidelines.GuidelinesX.Add(highlightingGeometry.Bounds.TopLeft.X + borderPen.Thickness / 2);
                guidelines.GuidelinesX.Add(highlightingGeometry.Bounds.TopRight.X + borderPen.Thickness / 2);
                guidelines.GuidelinesY.Add(highlightingGeometry.Bounds.TopLeft.Y + borderPen.Thickness / 2);
                guidelines.GuidelinesY.Add(highlightingGeometry.Bounds.BottomLeft.Y + borderPen.Thickness / 2);

                dc.PushGuidelineSet(guidelines);
                dc.DrawGeometry(null, borderPen, highlightingGeometry);
                // Matches PushGuidelineSet so the guidelines apply only to the border.
                dc.Pop();
            }
        }
    }
}
