/*
 * Carries the zoom factor; ChildTextAreaComponent reads ViewState instead of NewZoom.
 */
using System;

namespace TextEditor.Events
{
	public class ZoomChangedEventArgs : EventArgs
	{
		public ZoomChangedEventArgs(double zoom)
		{
			NewZoom = zoom;
		}
		
		public double NewZoom { get; private set; }
	}
}
