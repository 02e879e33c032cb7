using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using TextEditor.Model;
using TextEditor.Visual;

namespace TextEditor.Editing
{
	/// <summary>
	/// Text editing behavior for an editable text model
	/// </summary>
	class TextEditingBehavior
	{
		private ITextModel m_textModel; //Reference to the same text model as TextEditingComponent, but with different access rights
		private IEditableTextModel m_editTextModel; //Reference to the same text model, but as an editable interface
		private IEditableTextModelCursorBehavior m_editTextModelCursorBehavior; //Reference to the same text model, but with different access rights
		private TextEditingState m_editState;
		private Stack<EditAction> m_undoStack = new Stack<EditAction>();
		private Stack<EditAction> m_redoStack = new Stack<EditAction>();

		public TextEditingBehavior(ITextModel textModel, TextEditingState editState)
		{
			m_textModel = textModel;
			m_editTextModel = m_textModel as IEditableTextModel;
			m_editTextModelCursorBehavior = m_editTextModel as IEditableTextModelCursorBehavior;
			m_editState = editState;
		}

		/// <summary>
		/// A null model (not editable) or a locked model makes every edit, undo and redo a no-op.
		/// </summary>
		private bool EditingEnabled => m_editTextModel != null && m_editTextModel.IsLocked == false;

		internal void InsertText( IDataObject data )
		{
			if (!EditingEnabled)
				return;

			var snip = m_editTextModel?.GetSnippetForDataObject(data);
			// Models may return null to refuse the data, and then nothing is inserted.
			if (snip != null)	// Targeting a model derived from IEditableTextModel may result in clipboard pastes being disabled.
			{
				InsertText(snip.Text, 
					(TextPosition pos) => { m_editTextModel.InsertTextSnippet(pos, snip); });
			}
		}

		/// <summary>
		/// Text editing: inserts text to the EditableTextModel, replacing any selected text.
		/// </summary>
		internal void InsertText(string text)
		{
			InsertText(text, (TextPosition pos) => { m_editTextModel.InsertText(pos, text); });
		}

		/// <summary>
		/// Handle a backspace or delete operation by clearing the selection, or backspacing/deleting a character
		/// </summary>
		internal void DoBackspace()
		{
			this.ClearSelectionOrCharacter(-1);
		}

		internal void DoDelete()
		{
			this.ClearSelectionOrCharacter(1);
		}


		/// <summary>
		/// Toggle styling on the selection between highlighted and not highlighted.  If some portion of the selection contains highlight, the highlight
		/// will be removed from all.
		/// </summary>
		internal void ToggleStyle(StyleFlags flag)
		{
			if (!EditingEnabled)
				return;

			var selection = m_editState.Selection;
			if (selection.IsEmpty())
				return;

			var formattableTextModel = m_editTextModel as IFormattableTextModel;
			if (formattableTextModel != null)
			{				
				// A selection on a row past the end of the model is ignored.
				if (m_textModel.LineCount > selection.Start.Row)
				{
					selection = selection.GetOrdered();
					// The undo record deletes the styled range and re-inserts a snippet taken
					// before the toggle, which restores the earlier styling. It must be captured
					// before ToggleStyle runs.
					EditAction editAction = new EditAction()
					{
						InsertLocation = selection.Start,
						InsertSnippet = m_editTextModel.GetSnippet(selection),
						DeleteRange = selection,
					};

					formattableTextModel.ToggleStyle(selection, flag);

					m_undoStack.Push(editAction);
					// Any new edit drops the redo history.
					m_redoStack.Clear();
				}
			}
		}

		internal void DoUndo()
		{
			if (!EditingEnabled || !m_editTextModel.SupportsUndo)
				return;

			if (m_undoStack.Any())
			{
				var edit = m_undoStack.Pop();
				// ApplyEdit returns the inverse action, which goes onto the other stack.
				var redo = ApplyEdit(edit);
				m_redoStack.Push(redo);
			}
		}

		internal void DoRedo()
		{
			if (!EditingEnabled || !m_editTextModel.SupportsUndo)
				return;

			if (m_redoStack.Any())
			{
				var edit = m_redoStack.Pop();
				var undo = ApplyEdit(edit);
				m_undoStack.Push(undo);
			}
		}

		/// <summary>
		/// Applies an edit action, and returns the edit action which can be used to restore the model.  If the edit action has a delete range,
		/// the returned edit action inserts the deleted text.  If the edit action has an insert, the returned edit action deletes the inserted range.
		/// </summary>
		private EditAction ApplyEdit(EditAction editAction)
		{
			// Only reached when EditingEnabled passed, so the cast is non-null.
			var model = m_textModel as IEditableTextModel;

			EditAction undo = new EditAction();

			//DELETE something.  The deleted text is kept so that it can be inserted again
			var deleteRange = editAction.DeleteRange;
			if (!deleteRange.IsEmpty())
			{
				undo.InsertLocation = editAction.DeleteRange.Start;
				// The deleted text becomes the inverse insert, at the start of the deleted range.
				undo.InsertSnippet = model.DeleteRange(editAction.DeleteRange);
			}

			//INSERT text.  
			if (editAction.InsertSnippet != null)
			{
				var range = new TextRange();
				range.Start = editAction.InsertLocation;

				model.InsertTextSnippet(editAction.InsertLocation, editAction.InsertSnippet);
				// The end is computed by the local newline rule, not by
				// IEditableTextModelCursorBehavior. The inserted text is left selected.
				range.End = MoveCursorByTextInsert(editAction.InsertLocation, editAction.InsertSnippet.Text);
				undo.DeleteRange = range;
				m_editState.Selection = range;
			}

			return undo;
		}

		private void InsertText(string text, Action<TextPosition> insertAction)
		{
			if (!EditingEnabled)
				return;

			var selection = m_editState.Selection;
			// Ordered, so both the delete and the insert start at the earlier end of a backwards
			// selection.
			TextRange selectedTextRangeOrdered = selection.GetOrdered();
			TextRange selectedRange = selectedTextRangeOrdered;
			if (m_textModel.LineCount > selectedTextRangeOrdered.Start.Row)
			{
				ITextSnippet deletedSnippet = null;
				if (selectedTextRangeOrdered.Start != selectedTextRangeOrdered.End)
				{
					// Models that support undo must support deletion, so the exception is
					// rethrown. Otherwise the delete is skipped and the text is inserted in front
					// of the selection.
					try { deletedSnippet = m_editTextModel.DeleteRange(selectedTextRangeOrdered); }
					catch (NotSupportedException) { if (m_editTextModel.SupportsUndo) throw; }
				}


				selection = new TextRange();
				selection.Start = selectedTextRangeOrdered.Start;

				insertAction.Invoke(selectedTextRangeOrdered.Start);
				// A model-specific cursor rule wins when the model provides one.
				selectedTextRangeOrdered.Start = m_editTextModelCursorBehavior != null ?
					m_editTextModelCursorBehavior.MoveCursorByTextInsert(selectedTextRangeOrdered.Start, text) : MoveCursorByTextInsert(selectedTextRangeOrdered.Start, text);

				//Ensure the new position is legal, in scenarios where a TextAddingBehavior editable text model places a limit on the
				//text in the TextModel that the user could not know when placing the text.
				m_textModel.ClampPositionToText(ref selectedTextRangeOrdered.Start);

				//Move our selection to the new start of the model
				selectedTextRangeOrdered.End = selectedTextRangeOrdered.Start;

				m_editState.Selection = selectedTextRangeOrdered;
				if (m_editTextModel.SupportsUndo)
				{
					EditAction editAction = new EditAction();

					if (deletedSnippet != null)
					{
						editAction.InsertLocation = selectedRange.Start;
						editAction.InsertSnippet = deletedSnippet;
					}

					// The undo record deletes what was inserted, from the old start to the new
					// cursor, then re-inserts any text that was deleted.
					selection.End = selectedTextRangeOrdered.Start;
					editAction.DeleteRange = selection;

					m_undoStack.Push(editAction);
					m_redoStack.Clear();
				}
			}
		}

		/// <summary>
		/// Example: "abc" at (2,5) gives (2,8). "ab\ncd" at (2,5) has one newline, so the column is
		/// 5-2-1=2, giving (3,2).
		/// </summary>
		private TextPosition MoveCursorByTextInsert(TextPosition start, string text)
		{
			TextPosition cursor;
			var numLinesAffected = text.Count(x => x == '\n');

			if (numLinesAffected == 0)
			{
				cursor = new TextPosition(start.Row, start.Col + text.Length);
			}
			else
			{
				var columnCount = text.Length - text.LastIndexOf('\n') - 1;
				cursor = new TextPosition(start.Row + numLinesAffected, columnCount);
			}

			return cursor;
		}

        private void ClearSelectionOrCharacter(int deltaX)
        {
            if (!EditingEnabled)
            {
                return;
            }

            TextRange textSelection = m_editState.Selection;
            // A selection on a row past the end of the model is ignored.
            if (m_textModel.LineCount > textSelection.Start.Row)
            {
                // A collapsed selection is widened by one character: backward for backspace (-1),
                // forward for delete (+1).
                if (textSelection.Start == textSelection.End)
                {
                    textSelection.MoveEndRelative(m_textModel, deltaX, 0);
                }

                TextRange orderedRange = textSelection.GetOrdered();

                ITextSnippet removedSnippet;
                try
                {
                    removedSnippet = m_editTextModel.DeleteRange(orderedRange);
                }
                catch (System.NotSupportedException)
                {
                    // A model that refuses deletion leaves the selection unchanged and records no
                    // undo.
                    return;
                }

                if (m_editTextModel.SupportsUndo)
                {
                    // No DeleteRange is set, so undoing only re-inserts the removed text.
                    EditAction editAction = new EditAction();

                    editAction.InsertLocation = orderedRange.Start;
                    editAction.InsertSnippet = removedSnippet;

                    m_undoStack.Push(editAction);
                    m_redoStack.Clear();
                }

                // The cursor collapses to the start of the deleted range.
                orderedRange.End = orderedRange.Start;
                m_editState.Selection = orderedRange;
            }
        }
	}
}
