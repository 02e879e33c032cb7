using System;
using System.Collections.Generic;
using System.Linq;

namespace TextEditor.Model.Simple
{
	/// <summary>
	/// A basic text model which initializes lines from a string, where newlines are marked with \n.  It provides no support for text 
	/// decorations and colors and has no capability to associate any behavior with clicking the text.   No Undo is allowed.
	/// </summary>
	/// <remarks>
	/// We parse text by splitting on a newline character, but in order to handle newlines properly, we must cover both \r\n and
	/// \n, since splitting only occurs on the \n case.  In the event that a loaded file uses \r\n as a newline, we will read the file map, 
	/// then split the text, leaving all the \r stripped off.   When we write the lines as a string or view a file as a string, we join
	/// with \r\n, thus making any read-write cycle a transparent process, while only using \n internally for newline detection.
	/// </remarks>
	public class SimpleTextModel : EditableTextModelBase
	{
		public SimpleTextModel(string text)
		{
			// Converting \r\n to \n first leaves no stray \r at line ends. An empty string gives
			// one empty line, and a trailing newline gives a trailing empty line.
			Lines.AddRange( text.Replace( "\r\n", "\n" ).Split( '\n' ).Select( x => new SimpleTextLine( x )) );
		}
		public override string ToString()
		{
			// Lines are joined with \r\n whatever line ending the source text used.
			return this.GetAllText("\r\n");
		}
	}
}
