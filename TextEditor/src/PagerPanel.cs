using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System;

namespace TextEditor
{
    /// <summary>
    /// This class implements the PagerPanel
    /// </summary>
    sealed class PagerPanel : TabPanel
    {
        /// <summary>
        /// Arranges each child at the origin, no wider than the available width
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // Every child is placed at the origin, so children overlap rather than being laid out
            // side by side as in a normal TabPanel.
            foreach (UIElement child in Children)
            {
                // measure desired size for each child  
                Size childSize = GetDesiredSizeLessMargins(child);

                // Width uses the desired width without margins, capped at the available width.
                // Height keeps the full desired height, margins included.
                Size desiredSize = new Size
                {
                    Height = child.DesiredSize.Height,
                    Width = Math.Min(arrangeSize.Width, childSize.Width)
                };

                child.Arrange(new Rect(new Point(0, 0), desiredSize));
            }

            return arrangeSize;
        }

        private static Size GetDesiredSizeLessMargins(UIElement child)
        {
            Thickness childMargin = (Thickness)child.GetValue(FrameworkElement.MarginProperty);

            // Clamped at zero so margins larger than the desired size never give a negative value,
            // which Size rejects.
            var desiredSize = new Size
            {
                Height = Math.Max(0.0, child.DesiredSize.Height - (childMargin.Top + childMargin.Bottom)),
                Width = Math.Max(0.0, child.DesiredSize.Width - (childMargin.Left + childMargin.Right)),
            };
            return desiredSize;
        }
    }
}
