/*
 * Holds the editor's current selection as a service in TextServices and announces each change with
 * a SelectionChangedEventArgs event. The Selection setter clamps both ends to the text and fires
 * only when the value changes. SetSelectionEnd and MoveSelectionCursorRelative change the stored
 * range in place and always fire. After a text edit, the selection is shifted for the edited lines
 * and written back through the setter. Events go out only after OnAddedToTextServices has stored
 * the services.
 */
using TextEditor.Events;
using TextEditor.Model;
using TextEditor.Services;

namespace TextEditor.Visual
{
    internal class TextEditingState : IEditorService
    {
        private TextRange m_selection;

        private TextServices m_services;

        public TextRange Selection
        {
            get
            {
                return m_selection;
            }

            set
            {
                ITextModel textModel = m_services.GetService<TextModelService>().TextModel;
                if (textModel != null)
                {
                    // Clamping happens before the comparison, so setting a position outside the
                    // text that clamps to the current selection fires no event.
                    textModel.ClampPositionToText(ref value.Start);
                    textModel.ClampPositionToText(ref value.End);
                }

                if (m_selection != value)
                {
                    m_selection = value;
                    FireSelectionChanged();
                }
            }
        }

        public void OnAddedToTextServices(TextServices services)
        {
            m_services = services;
            m_services.RegisterEventHandler<TextEditEventArgs>(OnEditEvent);
        }

        internal void SetSelectionEnd(TextPosition cursor)
        {
            m_selection.End = cursor;
            FireSelectionChanged();
        }

        internal void MoveSelectionCursorRelative(int deltaX, int deltaY, bool moveSelectionEnd, ITextModel textModel)
        {
            if (!moveSelectionEnd)
            {
                // Without extending, the range first collapses onto End, and then Start alone is
                // moved by the delta.
                m_selection.Start = m_selection.End;
                m_selection.MoveStartRelative(textModel, deltaX, deltaY);
            }
            else
            {
                m_selection.MoveEndRelative(textModel, deltaX, deltaY);
            }

            FireSelectionChanged();
        }

        private void FireSelectionChanged()
        {
            if (m_services != null)
            {
                m_services.FireEvent(this, new SelectionChangedEventArgs(m_selection));
            }
        }

        private void OnEditEvent(object sender, TextEditEventArgs e)
        {
            ITextModel textModel = m_services.GetService<TextModelService>().TextModel;
            // The selection is adjusted for the edit's range and type, then clamped to the edited
            // text. Assigning it through the setter fires the event only if it actually moved.
            var newSelection = m_selection.GetUpdatedRangeForEditedLines(e.Range, e.EditType);
            textModel.ClampPositionToText(ref newSelection.Start);
            textModel.ClampPositionToText(ref newSelection.End);
            Selection = newSelection;
        }
    }
}
