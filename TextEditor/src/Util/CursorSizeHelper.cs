using System;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.Win32;

namespace TextEditor.Util
{
  /// <summary>
  /// Measures where the mouse cursor is actually drawn on screen, in screen pixels.
  /// </summary>
  internal static class CursorSizeHelper
  {
    private const int CURSOR_SHOWING = 1;
    private const int SM_CXCURSOR = 13;
    private const uint BI_RGB = 0;
    private const uint DI_NORMAL = 0x0003;
    private const int MDT_EFFECTIVE_DPI = 0;
    private const int MONITOR_DEFAULTTONEAREST = 2;

    // Standard theme, small cursor size
    private const uint BaselineCursorSize = 32;
    private const uint BaselineMonitorDpi = 96;

    [DllImport("user32.dll")]
    private static extern bool GetCursorInfo(out CURSORINFO pci);

    [DllImport("user32.dll")]
    private static extern bool GetIconInfo(IntPtr hIcon, out ICONINFO piconinfo);

    [DllImport("gdi32.dll")]
    private static extern IntPtr SelectObject(IntPtr hdc, IntPtr h);

    [DllImport("gdi32.dll")]
    private static extern bool DeleteObject(IntPtr hObject);

    [DllImport("user32.dll")]
    private static extern int GetSystemMetricsForDpi(int nIndex, uint dpi);

    // Used by MeasureVisibleBoundsLocal — create an off-screen 32bpp DIB and render the cursor into it
    // so we can scan for non-transparent pixels, matching how cursors actually appear (e.g. I-beam
    // vertical stem is at center, not left edge).
    [DllImport("gdi32.dll")]
    private static extern IntPtr CreateCompatibleDC(IntPtr hdc);

    [DllImport("gdi32.dll")]
    private static extern bool DeleteDC(IntPtr hdc);

    [DllImport("gdi32.dll")]
    private static extern IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFO pbmi, uint iUsage, out IntPtr ppvBits, IntPtr hSection, uint dwOffset);

    [DllImport("user32.dll")]
    private static extern bool DrawIconEx(IntPtr hdc, int xLeft, int yTop, IntPtr hIcon, int cxWidth, int cyWidth, uint istepIfAniCur, IntPtr hbrFlickerFreeDraw, uint diFlags);

    [DllImport("user32", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern IntPtr MonitorFromPoint(POINT pt, int dwFlags = 0);

    [DllImport("shcore", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern int GetDpiForMonitor(IntPtr hmonitor, int dpiType, out uint dpiX, out uint dpiY);

    /// <summary>
    /// Gets the current on-screen bounding rectangle of the mouse cursor, accounting for
    /// Windows Accessibility 'Cursor Size' and DPI.
    /// </summary>
    /// <returns>The current cursor's on-screen bounding rectangle.</returns>
    public static Rect GetCursorBounds()
    {
      CURSORINFO cursorInfo = new CURSORINFO();
      // GetCursorInfo requires cbSize to be set before the call.
      cursorInfo.cbSize = Marshal.SizeOf(typeof(CURSORINFO));

      // A hidden or suppressed cursor yields an empty Rect.
      if (!GetCursorInfo(out cursorInfo) || cursorInfo.flags != CURSOR_SHOWING)
      {
        return new Rect();
      }

      // If a change in the global cursor state (the number of times an application calls the ShowCursor function)
      // is detected, then previously loaded cursors are destroyed. Retrieve a new cursor handle by calling the
      // CopyIcon, CopyImage, or LoadCursor functions.
      if (!GetIconInfo(cursorInfo.hCursor, out ICONINFO iconInfo))
      {
        return new Rect();
      }

      // GetIconInfo creates the mask and colour bitmaps and the caller owns them, so the finally
      // block deletes them on every path past this point.
      try
      {
        // Scaled canvas (square) when accessibility CursorSize (1..15) is applied
        var cursorSize = GetScaledCursorSize(cursorInfo.ptScreenPos);

        // The hotspot is treated as measured on the 32-pixel baseline and scaled to the canvas.
        // For example, hotspot 16 on a 64-pixel canvas moves the origin 32 pixels left of the
        // pointer.
        var cursorX = cursorInfo.ptScreenPos.x - (iconInfo.xHotspot * cursorSize / (double)BaselineCursorSize);
        var cursorY = cursorInfo.ptScreenPos.y - (iconInfo.yHotspot * cursorSize / (double)BaselineCursorSize);

        // Measure where the cursor is actually drawn on a 32bpp DIB. This handles shapes like
        // I-beam where the vertical stem is not at x=0. Fall back to the full canvas if the
        // measurement fails (e.g. an animated cursor or unexpected form).
        Rect relativeRect = MeasureVisibleBoundsLocal(cursorInfo.hCursor, cursorSize);
        // An empty Rect means measuring failed, so the whole canvas from the origin is used.
        if (relativeRect == new Rect())
        {
          relativeRect.Width = cursorSize;
          relativeRect.Height = cursorSize;
        }

        // Pad by one pixel on the left and on the right
        const double horizontalEdgePadding = 1;
        // Widened by one pixel on each side.
        return new Rect(cursorX + relativeRect.Left - horizontalEdgePadding, cursorY + relativeRect.Top, relativeRect.Width + (horizontalEdgePadding * 2), relativeRect.Height);
      }
      finally
      {
        if (iconInfo.hbmColor != IntPtr.Zero)
        {
          DeleteObject(iconInfo.hbmColor);
        }

        if (iconInfo.hbmMask != IntPtr.Zero)
        {
          DeleteObject(iconInfo.hbmMask);
        }
      }
    }

    /// <summary>
    /// Gets the rendered size of the cursor canvas, accounting for Windows Accessibility settings
    /// and the DPI of the monitor containing the given point.
    /// </summary>
    /// <returns>The scaled canvas size in pixels.</returns>
    private static int GetScaledCursorSize(POINT pt)
    {
      // The success result is ignored; on failure the DPI falls back to 96.
      GetMonitorDpiForPoint(pt, out var monitorDpi, out var _);

      // calculate the absolute / dynamic cursor dimension at runtime
      var scalingFactor = 1d * monitorDpi / BaselineMonitorDpi;
      // For example, 144 DPI gives factor 1.5, so a 48-pixel canvas becomes 72.
      var scaledCursorSize = GetAccessibilityCursorSize() * scalingFactor;
      return (int)Math.Round(scaledCursorSize);
    }

    /// <summary>
    /// This deals with the entry from Accessibility.CursorSize via:
    /// Control Panel > Ease Of Access > Ease of Access Center > Make the Mouse Easier to Use > Change the cursor and mouse pointer size and color
    /// Wrapped in try/catch so that layout keeps working if the registry read fails.
    /// </summary>
    /// <returns>
    /// <para>The canvas size for drawing the cursor</para>
    /// <para>Minimum: 32 (default case, or registry access failure)</para>
    /// <para>Maximum: 256</para>
    /// </returns>
    private static double GetAccessibilityCursorSize()
    {
      try
      {
        using RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Accessibility");
        object currentValue = key?.GetValue("CursorSize");  // RegistryValueKind.DWord;
        if (currentValue is int intValue)
        {
          if (intValue > 0)  // zero here is the default non-adjusted case and will fall through, scaling remains 1
          {
            // we have scaled cursor size
            var scaledCanvas = (intValue * 16) + 16;
            // Setting 1 gives 32, 2 gives 48, and 15 gives 256.
            return scaledCanvas;
          }
        }
      }
      catch
      {
        // fall through to default
      }

      // Also reached for zero, negative or non-DWORD values and for a missing key.
      return BaselineCursorSize;
    }

    /// <summary>
    /// Renders HCURSOR into a 32bpp DIB sized canvas × canvas, scans the alpha channel for
    /// non-transparent pixels, and returns the local bounding box (relative to cursor origin,
    /// which DrawIconEx places at the canvas top-left).
    /// </summary>
    /// <returns>
    /// <para>Local bounding rectangle where the cursor is drawn (for instance I-beam.)</para>
    /// <para>Empty Rect when nothing was rendered or on error.</para>
    /// </returns>
    private static unsafe Rect MeasureVisibleBoundsLocal(IntPtr hCursor, int canvas)
    {
      IntPtr memDc = IntPtr.Zero;
      IntPtr hbm = IntPtr.Zero;
      IntPtr oldBm = IntPtr.Zero;

      try
      {
        memDc = CreateCompatibleDC(IntPtr.Zero);
        if (memDc == IntPtr.Zero)
          return new Rect();

        var bi = new BITMAPINFO
        {
          bmiHeader = new BITMAPINFOHEADER
          {
            biSize = (uint)Marshal.SizeOf(typeof(BITMAPINFOHEADER)),
            biWidth = canvas,
            biHeight = -canvas,       // negative height → top-down rows
            biPlanes = 1,
            biBitCount = 32,
            biCompression = BI_RGB
          }
        };

        hbm = CreateDIBSection(memDc, ref bi, 0, out var bits, IntPtr.Zero, 0);
        if (hbm == IntPtr.Zero || bits == IntPtr.Zero)
          return new Rect();

        // The previous bitmap is kept so it can be selected back before hbm is deleted; GDI
        // objects must not be deleted while selected into a DC.
        oldBm = SelectObject(memDc, hbm);

        // Zero-fill the DIB. DrawIconEx preserves alpha for 32bpp cursors but does NOT write alpha
        // for 16bpp (5-5-5 / 5-6-5) cursors — those would otherwise leave the pixel buffer untouched
        // and our alpha-channel scan below would falsely report the entire canvas as visible.
        uint* pixels = (uint*)bits.ToPointer();
        // One 32-bit value per pixel. Rows of 32bpp pixels need no padding, which is also why the
        // stride below is canvas * 4.
        int pixelCount = canvas * canvas;
        for (int i = 0; i < pixelCount; i++)
          pixels[i] = 0;

        // DrawIconEx honors the cursor's own hotspot and compact mask/colour depth, so the rendered
        // footprint matches what the user sees on screen.
        if (!DrawIconEx(memDc, 0, 0, hCursor, canvas, canvas, 0, IntPtr.Zero, DI_NORMAL))
          return new Rect();

        // Start outside the canvas so any opaque pixel updates them. maxX staying -1 means nothing
        // was drawn.
        int minX = canvas, minY = canvas, maxX = -1, maxY = -1;
        byte* raw = (byte*)bits.ToPointer();
        int stride = canvas * 4;

        for (int y = 0; y < canvas; y++)
        {
          byte* row = raw + (y * stride);
          for (int x = 0; x < canvas; x++)
            {
            // Byte 3 of each 4-byte BGRA pixel is alpha.
            if (row[(x * 4) + 3] == 0)
              continue;  // alpha 0 → transparent, skip

            if (x < minX) minX = x;
            if (y < minY) minY = y;
            if (x > maxX) maxX = x;
            if (y > maxY) maxY = y;
          }
        }

        // Otherwise, for example, opaque columns 14 to 17 give x 14 and width 4.
        if (maxX < 0)
          return new Rect();

        // Rect.Right / Bottom are exclusive, so +1 for inclusive width/height.
        return new Rect(minX, minY, maxX - minX + 1, maxY - minY + 1);
      }
      finally
      {
        // Restore, then delete the bitmap, then the DC, so nothing is deleted while still
        // selected.
        if (oldBm != IntPtr.Zero && memDc != IntPtr.Zero)
          SelectObject(memDc, oldBm);
        if (hbm != IntPtr.Zero)
          DeleteObject(hbm);
        if (memDc != IntPtr.Zero)
          DeleteDC(memDc);
      }
    }

    /// <summary>
    /// Gets the DPI for the monitor containing the specified point.
    /// </summary>
    private static bool GetMonitorDpiForPoint(POINT pt, out uint dpiX, out uint dpiY)
    {
      var hMonitor = MonitorFromPoint(pt, MONITOR_DEFAULTTONEAREST);
      // The nearest monitor is used even when the point is off screen. A nonzero HRESULT from
      // GetDpiForMonitor means failure.
      if (hMonitor == IntPtr.Zero || GetDpiForMonitor(hMonitor, MDT_EFFECTIVE_DPI, out dpiX, out dpiY) != 0)
      // Baseline case
      {
        dpiX = dpiY = BaselineMonitorDpi;
        return false;
      }

      return true;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct ICONINFO
    {
      /// <summary>
      /// Specifies whether this structure defines an icon or a cursor. A value of TRUE specifies
      /// an icon; FALSE specifies a cursor.
      /// </summary>
      public bool fIcon;
      public int xHotspot;
      public int yHotspot;
      /// <summary>
      /// (HBITMAP) The icon bitmask bitmap. If this structure defines a black and white icon,
      /// this bitmask is formatted so that the upper half is the icon AND bitmask and the lower
      /// half is the icon XOR bitmask. Under this condition, the height should be an even multiple
      /// of two. If this structure defines a color icon, this mask only defines the AND bitmask
      /// of the icon.
      /// </summary>
      public IntPtr hbmMask;
      /// <summary>
      /// (HBITMAP) The icon color bitmap. This member can be optional if this structure defines
      /// a black and white icon. The AND bitmask of hbmMask is applied with the SRCAND flag to
      /// the destination; subsequently, the color bitmap is applied (using XOR) to the destination
      /// by using the SRCINVERT flag.
      /// </summary>
      public IntPtr hbmColor;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct POINT
    {
      public int x;
      public int y;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct CURSORINFO
    {
      /// <summary>
      /// Must hold the struct size before GetCursorInfo is called.
      /// </summary>
      public Int32 cbSize;
      public Int32 flags;
      public IntPtr hCursor;
      public POINT ptScreenPos;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct BITMAPINFOHEADER
    {
      public uint biSize;
      public int biWidth;
      public int biHeight;
      public ushort biPlanes;
      public ushort biBitCount;
      public uint biCompression;
      public uint biSizeImage;
      public int biXPelsPerMeter;
      public int biYPelsPerMeter;
      public uint biClrUsed;
      public uint biClrImportant;
    }

    // BITMAPINFO with a single (unused) colour table entry, as passed to CreateDIBSection.
    [StructLayout(LayoutKind.Sequential)]
    private struct BITMAPINFO
    {
      public BITMAPINFOHEADER bmiHeader;
      public uint bmiColors;  // placeholder for the (unused) RGBQUAD colour table
    }
  }
}
