using System.Windows;

namespace TextEditor.Model.Simple
{
	/// <summary>
	/// A text snippet which contains an arbitrary string with no associated style or behavior runs.
	/// </summary>
	public class SimpleTextSnippet : ITextSnippet
	{
		private string m_text;

		internal SimpleTextSnippet( string text )
		{
			m_text = text;
		}

		public string Text
		{
			get
			{
				return m_text;
			}
		}

		/// <summary>
		/// Only plain text goes on the data object; no style is carried.
		/// </summary>
		public void CopyToDataObject( DataObject data )
		{
			data.SetText( m_text );
		}
	}
}
