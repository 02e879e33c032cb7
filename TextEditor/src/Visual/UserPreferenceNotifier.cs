using System.Windows;
using Microsoft.Win32;

namespace TextEditor.Visual
{
  /// <summary>
  /// Provides a weak reference listener for the SystemEvents.UserPreferenceChanged event.
  /// </summary>
  internal class UserPreferenceNotifier
  {
    /// <summary>
    /// Weak, because SystemEvents is static and would otherwise keep the model alive for the
    /// process lifetime.
    /// </summary>
    private System.WeakReference<TextVisualModel> m_target;

    /// <summary>
    /// Initializes a new instance of the <see cref="UserPreferenceNotifier"/> class.
    /// </summary>
    /// <param name="target">The target to forward the UserPreferenceChanged event.</param>
    public UserPreferenceNotifier(TextVisualModel target)
    {
      m_target = new System.WeakReference<TextVisualModel>(target);
      // Stays subscribed until an event arrives after the model has been collected.
      SystemEvents.UserPreferenceChanged += this.SystemEvents_UserPreferenceChanged;
    }

    /// <summary>
    /// Handles the UserPreferenceChanged event of the SystemEvents class.
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="UserPreferenceChangedEventArgs"/> instance containing the event data.</param>
    internal void SystemEvents_UserPreferenceChanged(object sender, Microsoft.Win32.UserPreferenceChangedEventArgs e)
    {
      if (m_target.TryGetTarget(out TextVisualModel target))
      {
        target.SystemEvents_UserPreferenceChanged(sender, e);
      }
      else
      {
        // Target is gone, so this notifier unsubscribes itself and can be collected.
        SystemEvents.UserPreferenceChanged -= this.SystemEvents_UserPreferenceChanged;
      }
    }
  }
}
