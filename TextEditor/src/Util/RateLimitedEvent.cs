using System;
using System.Windows.Threading;

namespace TextEditor.Util
{
	/// <summary>
	/// Used to are performance-intensive events that may trigger possibly hundreds of times per second.
	/// The idea is to rate-limit their execution, making the computer feel less sluggish while the user spams, say the down cursor key.
	/// </summary>
	class RateLimitedEvent
	{
		private DispatcherTimer m_timer;
		private bool m_eventPending;
		private Action m_handler;

		public RateLimitedEvent( Action handler, int milliseconds )
		{
			m_handler = handler;
			// Runs on the dispatcher of the constructing thread, so FireEvent must be called from
			// that thread.
			m_timer = new DispatcherTimer(TimeSpan.FromMilliseconds( milliseconds ), DispatcherPriority.Render, OnTimer, Dispatcher.CurrentDispatcher );
			m_timer.IsEnabled = false;
		}

		public void FireEvent()
		{
			// The first call runs at once and starts the timer; calls during a tick period
			// collapse into one deferred run.
			if ( !m_timer.IsEnabled )
			{
				// Timer disabled. Go as usual.
				m_timer.IsEnabled = true;
				m_handler();
			}
			else
			{
				// Timer is busy. Mark for later execution.
				m_eventPending = true;
			}
		}

		private void OnTimer( object? sender, EventArgs e )
		{
			if ( m_eventPending )
			{
				m_eventPending = false;
				m_handler();
			}
			else
			{
				// A period without calls stops the timer, so the next call runs at once again.
				m_timer.IsEnabled = false;
			}
		}
	}
}
