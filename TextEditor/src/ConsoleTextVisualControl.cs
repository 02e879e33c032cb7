/*
 * A lightweight element that draws through a ConsoleTextVisual it does not own. Its VisualType is
 * fixed at construction and decides whether each render pass draws the text or only the cursor of
 * that visual.
 */
using System.Windows;
using System.Windows.Media;

using TextEditor.Model;
using TextEditor.Visual;

namespace TextEditor
{
    internal class ConsoleTextVisualControl : FrameworkElement
    {
        public enum VisualType
        {
            TextVisual,
            CursorVisual
        }

        private ConsoleTextVisual m_textVisual;
        /// <summary>
        /// Fixed for the element's lifetime; any value other than TextVisual renders the cursor.
        /// </summary>
        private VisualType m_type;
        
        public ConsoleTextVisualControl(ConsoleTextVisual ctv, VisualType type)
        {
            m_textVisual = ctv;
            m_type = type;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (m_type == VisualType.TextVisual)
            {
                m_textVisual.Render(drawingContext);
            }
            else
            {
                m_textVisual.RenderCursor(drawingContext);
            }

            base.OnRender(drawingContext);
        }   
    }
}
