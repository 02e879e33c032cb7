/*
 * Installs a Win32 message hook on a window's HwndSource and forwards horizontal mouse-wheel
 * messages to the topmost ConsoleTextArea under the pointer through its Scroll method. A window
 * that has no HwndSource yet is left unhooked.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;

namespace TextEditor
{
    internal static class HorizontalScrollHookHelper
    {
        const int WM_MOUSEHWHEEL = 0x020E;

        public static void HookWindow(Window wnd)
        {
            HwndSource src = PresentationSource.FromVisual(wnd) as HwndSource;
            if (src != null)
            {
                src.AddHook(new HwndSourceHook((hwnd, msg, wParam, lParam, ref handled) => Hook(wnd, msg, wParam, lParam, ref handled)));
            }
        }

        private static short HIWORD(nint val)
        {
            // The high word of wParam holds the signed wheel delta, and the cast to short keeps
            // the sign. For example, a high word of 0xFF88 gives -120.
            return (short)(val.ToInt64() >> 16);
        }

        private static nint Hook(Window wnd, int msg, nint wParam, nint lParam, ref bool handled)
        {
            if (msg == WM_MOUSEHWHEEL)
            {
                int scrollValue = HIWORD(wParam);
                Point pt = Mouse.GetPosition(wnd);
                ConsoleTextArea textArea = null;

                VisualTreeHelper.HitTest(
                    wnd,
                    (DependencyObject x) => HitTestFilterBehavior.Continue,
                    (HitTestResult result) =>
                    {
                        textArea = result.VisualHit as ConsoleTextArea;
                        // Hit-test results arrive topmost first, so stopping at the first
                        // ConsoleTextArea picks the one visible under the pointer.
                        return (textArea != null) ? HitTestResultBehavior.Stop : HitTestResultBehavior.Continue;
                    },
                    new PointHitTestParameters(pt)
                );

                if (textArea != null)
                {
                    textArea.Scroll(scrollValue, 0.0);
                }
            }

            // handled is never set, so the message still goes on to the window's normal
            // processing.
            return nint.Zero;
        }
    }
}
