/*
 * Carries no data; CursorTextHighlightingComponent recomputes its highlights whenever one arrives.
 */
using System;

namespace TextEditor.Events
{
	class RateLimitedTextEditEventArgs: EventArgs
	{
	}
}
