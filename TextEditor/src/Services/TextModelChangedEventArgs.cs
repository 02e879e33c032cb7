using System;

namespace TextEditor.Services;

/// <summary>
/// Event fired when the Text Model is replaced with a new one
/// </summary>
class TextModelChangedEventArgs : EventArgs
{
}
