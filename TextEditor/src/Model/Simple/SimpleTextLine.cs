using System.Collections.Generic;
using System.Linq;

namespace TextEditor.Model.Simple
{
	/// <summary>
	/// An editable text line with a run of editable text.  We don't allow undo in the SimpleTextModel, so there is no logic for supporting undo
	/// when editing text.
	/// </summary>
	public class SimpleTextLine : IEditableTextLine
	{
		private List<IEditableTextRun> m_runs;
		private string m_text;

		/// <summary>
		/// A line starts as one run holding all of its text; m_text is not read again after this.
		/// </summary>
		public SimpleTextLine(string text)
		{
			m_text = text;
			m_runs = new List<IEditableTextRun> { new SimpleTextRun(text) };
		}

		/// <summary>
		/// Text is rebuilt from the runs on each call, so edits made through Runs show up here.
		/// </summary>
		public string Text { get { return string.Join(string.Empty, m_runs.Select(x => { return x.Text; })); } }
		/// <summary>
		/// Always empty: this line has no decorations.
		/// </summary>
		public IEnumerable<ITextStyle> Decorations { get { return new ITextStyle[] { }; } }

		IEnumerable<ITextRun> ITextLine.Runs { get { return m_runs; } }

		public List<IEditableTextRun> Runs { get { return m_runs; } }

		public override string ToString()
		{
			return this.GetText();
		}
	}
}
