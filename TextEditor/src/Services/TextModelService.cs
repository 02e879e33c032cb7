using TextEditor.Events;
using TextEditor.Model;
using TextEditor.Util;

namespace TextEditor.Services;

internal class TextModelService : IEditorService
{
  private ITextModel m_textModel;
  private TextServices m_services;
  private RateLimitedEvent m_rateLimitedEditEvent;
  /// <summary>
  /// Setter for TextModel.  When text models are swapped out (which happens when a new
  /// document is loaded), we fire an event.
  /// </summary>
  public ITextModel TextModel
  {
    get => m_textModel;
    set
    {
      // Unsubscribe from events from the old TextModel (if we had one)
      if (m_textModel != null)
        m_textModel.OnEditEvent -= TextModel_OnEditEvent;

      // Assign new value
      m_textModel = value;

      // Subscribe to events from the new TextModel
      if (m_textModel != null)
        m_textModel.OnEditEvent += TextModel_OnEditEvent;

      // Fire event that the TextModel was replaced.
      m_services.FireEvent<TextModelChangedEventArgs>(this, new TextModelChangedEventArgs());
    }
  }

  /// <inheritdoc />
  public void OnAddedToTextServices(TextServices services)
  {
    m_services = services;
  }

  /// <summary>
  /// Listener for TextModel's event.  Fires it's own event along with a rate-limited
  /// event for updating UI services
  /// </summary>
  /// <param name="sender">Sender of the event</param>
  /// <param name="e">Event args describing the edit</param>
  private void TextModel_OnEditEvent(object sender, TextEditEventArgs e)
  {
    m_services.FireEvent(sender, e);
    // The rate-limited event is created lazily on the first edit, so no timer exists until text
    // changes.
    EnsureUpdateHighlightLayersTimer();
    m_rateLimitedEditEvent.FireEvent();
  }

  /// <summary>
  /// Ensures that the rate-limited update event fires at most once every 100ms if
  /// text is changed.
  /// </summary>
  private void EnsureUpdateHighlightLayersTimer()
  {
    if (m_rateLimitedEditEvent == null)
    {
      // Coalesces edit notifications into at most one per 100 ms for slower UI consumers; each
      // edit still fires its own event immediately above.
      m_rateLimitedEditEvent = new RateLimitedEvent(FireRateLimitedEditEvent, 100);
    }
  }

  /// <summary>
  /// Method that fires the rate-limited text edit event.
  /// </summary>
  private void FireRateLimitedEditEvent()
  {
    m_services.FireEvent(this, new RateLimitedTextEditEventArgs());
  }
}
