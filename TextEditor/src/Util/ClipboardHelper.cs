using System.Runtime.InteropServices;
using System.Windows;

namespace TextEditor.Util
{
  internal class ClipboardHelper
  {
    /// <summary>
    /// Returns null when the clipboard is unavailable, so callers must handle null.
    /// </summary>
    internal static IDataObject GetDataObject()
    {
      try
      {
        return Clipboard.GetDataObject();
      }
      catch (COMException)
      {
        // copy/paste operations in WPF can throw exceptions (especially via RDP)
        return null;
      }
    }

    internal static bool SetText(string text)
    {
      return SetClipboardObject(text);
    }

    internal static bool SetDataObject(DataObject data)
    {
      return SetClipboardObject(data);
    }

    private static bool SetClipboardObject(object data)
    {
      // with KeepData == false, _exiting_ the editor will still
      // keep the text, but not keep formatting using the clipboard
      // (it will degrade to text-only)
      try
      {
        Clipboard.SetDataObject(data, true);
      }
      catch (COMException)
      {
        // copy/paste operations in WPF can throw exceptions (especially via RDP)
        try
        {
          // Retries without keeping the data after exit. Only a failure of both attempts returns
          // false; other exception types propagate.
          Clipboard.SetDataObject(data, false);
        }
        catch (COMException)
        {
          return false;
        }
      }
      return true;
    }
  }
}
