using System.Windows.Media;

namespace TextEditor.Model
{
	/// <summary>
	/// A Text Run which simply contains some text, and a brush containing the text color
	/// </summary>
	class TextRunWithColor : ITextRun
	{
		private string m_text;
		private ITextStyle m_style;
		/// <summary>
		/// Every run of this type shows the hand-cursor behavior, whatever its text.
		/// </summary>
		private ITextBehavior m_behavior = new HandCursorBehavior();

		public TextRunWithColor( string text, Brush color )
		{
			m_text = text;
			// The brush is carried only as a text color style.
			m_style = new TextColorStyle( color );
		}

		public ITextStyle Style { get { return m_style; } }
		public string Text { get { return m_text; } }
		public ITextBehavior Behavior { get { return m_behavior; } }
	}
}
