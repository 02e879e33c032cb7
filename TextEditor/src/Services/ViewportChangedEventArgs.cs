using System;

namespace TextEditor.Services;

/// <summary>
/// Event indicating the viewport size changed
/// </summary>
class ViewportChangedEventArgs : EventArgs
{
}
