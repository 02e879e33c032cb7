/*
 * Walks up the WPF visual tree, starting at the element's parent, and returns the first ancestor
 * of the requested type, or null when there is none or the element is null.
 */
using System.Windows;
using System.Windows.Media;

namespace TextEditor.Utils
{
  internal static class VisualTreeExtensions
  {
    internal static TElementType FindAncestor<TElementType>(this DependencyObject element) where TElementType : DependencyObject
    {
      if (element == null) return null;

      var parent = VisualTreeHelper.GetParent(element);

      while (parent != null)
      {
        if (parent is TElementType typed)
        {
          return typed;
        }

        parent = VisualTreeHelper.GetParent(parent);
      }

      return null;
    }
  }
}
