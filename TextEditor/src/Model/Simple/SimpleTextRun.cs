namespace TextEditor.Model.Simple
{
	/// <summary>
	/// An editable text run which contains an arbitrary string, a style, and supports no behavior
	/// </summary>
	public class SimpleTextRun : ITextRun, IEditableTextRun
	{
		private string m_text;
		private ITextStyle m_style;

		public SimpleTextRun(string text)
		{
			m_text = text;
		}

		/// <summary>
		/// With only a string, the one-parameter constructor is picked, so the style stays null.
		/// </summary>
		public SimpleTextRun(string text, ITextStyle style = null)
		{
			m_text = text;
			m_style = style;
		}

		/// <summary>
		/// Runs of this type never have a behavior.
		/// </summary>
		public ITextBehavior Behavior { get { return null; } }
		public ITextStyle Style { get { return m_style; } }
		public string Text { get { return m_text; } set { m_text = value; } }
	}
}
