using System;
using System.Collections.Generic;
using TextEditor.Events;
using TextEditor.Model;
using TextEditor.Util;
using TextEditor.Visual;

namespace TextEditor.Services;

/// <summary>
/// Service for retrieving other services and firing events
/// </summary>
public class TextServices
{
  /// <summary>
  /// Map between a guid and a generic class services inheriting from IEditorService.  Lookup
  /// guid of type T to retrieve a service of type T.
  /// </summary>
  private Dictionary<Guid, object> m_services = new();

  /// <summary>
  /// Map between a guid and event handlers of arbitrary type.  Lookup
  /// guid of arguments type to retrieve event handlers of that type.
  /// </summary>
  private Dictionary<Guid, object> m_events = new();

  /// <summary>
  /// Map between a guid and a rate limited class of which will fire a specific
  /// event once at most after every specified rate.  Lookup guid of arguments type
  /// to retrieve the rate-limited event handler fired at a certain rate.
  /// </summary>
  private Dictionary<Guid, RateLimitedEvent> m_rateLimitedEvent = new();

  /// <summary>
  /// Registration order matters: each service's OnAddedToTextServices runs during SetService, so
  /// any service it looks up there must already be registered.
  /// </summary>
  public TextServices()
  {
    SetService(new TextEditingState());
    SetService(new TextModelService());
    SetService(new ViewState());
    SetService(new TextRenderProperties());
    // Registered under the interface type, so it must be fetched with
    // GetService<ITextRenderingService>().
    SetService<ITextRenderingService>(new TextRenderingService());
    SetService(new DecorationLayersService());
    SetService(new TextFormatService());

    // Invalidate-visual events are throttled to at most one per 30 ms; the specific sender and
    // args passed to FireEvent are dropped.
    m_rateLimitedEvent[typeof(InvalidateVisualEventArgs).GUID] =
      new RateLimitedEvent(() =>
      {
        FireEventInternal(this, new InvalidateVisualEventArgs());
      }, 30);
  }

  /// <summary>
  /// Convenience method to set a service
  /// </summary>
  /// <param name="service">Service to set</param>
  /// <typeparam name="T">Service type</typeparam>
  public void SetService<T>(T service)
  {
    if (service is IEditorService editorService)
      editorService.OnAddedToTextServices(this);

    // Keyed by the generic type argument, not the runtime type, so retrieval must use the same
    // type; setting again replaces the earlier service.
    Guid guid = typeof(T).GUID;
    m_services[guid] = service;
  }

  /// <summary>
  /// Method to retrieve the service object of certain type
  /// </summary>
  /// <typeparam name="T">Type of the service</typeparam>
  /// <returns>Service registered for the given type</returns>
  public T GetService<T>()
  {
    // Throws KeyNotFoundException when no service was registered for the type.
    return (T)m_services[typeof(T).GUID];
  }

  /// <summary>
  /// Method to attach an event handler to an event
  /// </summary>
  /// <param name="handler">Event handler method</param>
  /// <typeparam name="Q">Event argument type for this handler</typeparam>
  public void RegisterEventHandler<Q>(EventHandler<Q> handler) where Q : EventArgs
  {
    List<EventHandler<Q>> eventList;
    if (!m_events.TryGetValue(typeof(Q).GUID, out var tempEventList))
    {
      eventList = new List<EventHandler<Q>>();
      m_events[typeof(Q).GUID] = eventList;
    }
    else
      eventList = tempEventList as List<EventHandler<Q>>;

    eventList.Add(handler);
  }

  /// <summary>
  /// Method to fire an event.
  /// </summary>
  /// <param name="sender">Sender of the event</param>
  /// <param name="eventArgs">Event arguments to pass the event handlers</param>
  /// <typeparam name="Q">The type of argument to fire this event for</typeparam>
  public void FireEvent<Q>(Object sender, Q eventArgs)
  {
    // Determine whether this event is rate limited
    Guid guid = typeof(Q).GUID;
    // Rate-limited events ignore the sender and args passed here; the limiter's own callback
    // supplies them.
    if (m_rateLimitedEvent.ContainsKey(guid))
    {
      // If it is, fire it through the rate-limited service for that event
      m_rateLimitedEvent[guid].FireEvent();
      return;
    }

    // Otherwise, fire as usual
    FireEventInternal(sender, eventArgs);
  }

  /// <summary>
  /// Method that fires the event for specified argument type.
  /// </summary>
  /// <param name="sender">Sender of the event</param>
  ///  <param name="eventArgs">Event arguments to pass the event handlers</param>
  /// <typeparam name="Q">The type of argument to fire this event for</typeparam>
  private void FireEventInternal<Q>(Object sender, Q eventArgs)
  {
    // If we haven't registered any events, this will return NULL, in which case
    // nothing will happen.
    if (m_events.TryGetValue(typeof(Q).GUID, out var tempEventList))
    {
      // Handlers are stored per type argument, so firing with a base or derived args type reaches
      // only handlers registered for that exact type.
      List<EventHandler<Q>> eventList = tempEventList as List<EventHandler<Q>>;
      foreach (var handler in eventList )
      {
        handler.Invoke(sender, eventArgs);
      }
    }

    
  }
}
