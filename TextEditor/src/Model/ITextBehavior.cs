using System.Windows;
using System.Windows.Input;

namespace TextEditor.Model
{
	/// <summary>
	/// This interface is for behavior that is associated with runs in the ConsoleTextControl.  This is the resting mouse cursor and text for when the mouse is over the
	/// run
	/// </summary>
	public interface ITextBehavior
	{
		/// <summary>
		/// Cursor type for i-beam or custom run
		/// </summary>
		Cursor MouseCursor { get; }

		/// <summary>
		/// The hoverText to be displayed after holding over a run
		/// </summary>
		string HoverText { get; }

		/// <summary>
		/// performs run actions on left click button
		/// </summary>
		/// <returns>Returns true if parent should process event further, false if event is now consumed E.G. -> if a hyperlink just be opened, text parent selection doesnt have to also update</returns>
		bool OnClick( ITextRun run, ModifierKeys modifierKeys = ModifierKeys.None );

		/// <summary>
		/// Performs action on right click
		/// </summary>
		/// <returns>Returns true if parent should process event further, false if event is now consumed</returns>
		bool OnRightClick( FrameworkElement sender, Point point );
		
		/// <summary>
		/// Execute code here for starting the mouse hover
		/// </summary>
		void OnHoverStart();

		/// <summary>
		/// Execute code here for ending the mouse hover
		/// </summary>
		void OnHoverEnd();
 
		/// <summary>
		/// Executes code when the mouse begins to hover over a section of text
		/// </summary>
		void OnMouseEnter();

		/// <summary>
		/// Executes code when the mouse stops hovering over a section of text
		/// </summary>
		void OnMouseLeave();

	}
}
