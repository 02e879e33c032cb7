/*
 * Maps between mouse, scroll and document coordinates for drawing text, and pushes matching
 * transforms onto a DrawingContext. Zoom and scroll offset come from ViewState through lazy caches
 * that zoom and scroll events invalidate, so repeated reads during a render reuse one value. Line
 * positions derive from the font's line height, and each Push call must be matched by its Pop,
 * which removes the same number of entries.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using TextEditor.Events;
using TextEditor.Model;
using TextEditor.Util;
using TextEditor.Visual;

namespace TextEditor.Services
{
  class TextRenderingService : ITextRenderingService, IEditorService
  {
    private TextModelService m_textModelService;
    private LazyCache<Point> m_lazyScrollOffset;
    private LazyCache<double> m_lazyZoom;

    // Services.  Should probably be at least passed as cheap references, since accessing these things is slow with
    // the dictionary wrappers
    private TextServices m_services;
    /// <summary>
    /// Zero when no text model is loaded.
    /// </summary>
    private int LineCount => m_textModelService.TextModel?.LineCount ?? 0;
    private double ZoomFactor => m_lazyZoom.Value;
    private FontInfo FontInfo => m_services.GetService<TextRenderProperties>().FontInfo;
    private Point ScrollOffset => m_lazyScrollOffset.Value;

    #region IEditorServices interface
    /// <inheritdoc />
    public void OnAddedToTextServices(TextServices services)
    {
      m_services = services;
      m_lazyZoom = new LazyCache<double>(() => m_services.GetService<ViewState>().Zoom);
      m_services.RegisterEventHandler<ZoomChangedEventArgs>((sender, e) =>
      {
        m_lazyZoom.Invalidate();
      });
      m_services.RegisterEventHandler<ScrollPositionChangedEventArgs>(OnScrollEvent);
      // Fetched once here, so TextModelService must already be registered; the TextServices
      // constructor adds it before this service.
      m_textModelService = services.GetService<TextModelService>();
      m_lazyScrollOffset = new LazyCache<Point>(() => m_services.GetService<ViewState>().ScrollPosition);
    }
    #endregion
    #region ITextRenderingService interface
    /// <inheritdoc />
    public TextRange GetVisibleTextRange(Point scrollOffset, Size viewport)
    {
      var lineHeight = FontInfo.LineHeight;
      // Example: line height 20, scroll Y 45, viewport height 100, zoom 2 gives top floor(2.25) =
      // 2 and bottom ceil((45 + 50) / 20) = 5, then capped at the line count.
      var top = (int)Math.Floor(scrollOffset.Y / lineHeight);
      // Viewport height is divided by zoom because the scroll offset is in unzoomed document
      // units.
      var bottom =
        (int)Math.Ceiling((scrollOffset.Y + viewport.Height / ZoomFactor) / lineHeight);
      bottom = Math.Min(bottom, LineCount);
      return new TextRange(new TextPosition(top, 0),
        new TextPosition(bottom, 0));
    }

    /// <inheritdoc />
    public int GetLineNumberForMousePosition(Point mousePosition)
    {
      // Converts to document space, divides by line height and clamps to an existing line index.
      return ((int)Math.Floor(GetAbsolutePositionFromMousePosition(mousePosition).Y / FontInfo.LineHeight))
        .Clamp(0, LineCount - 1);
    }

    /// <inheritdoc />
    public Point GetRoundedScrollOffset()
    {
      return RoundPointToPixel(ScrollOffset);
    }

    /// <inheritdoc />
    public Point GetAbsolutePositionFromMousePosition(Point mousePosition)
    {
      var scrollOffset = ScrollOffset;
      // Inverts the viewport transform: undo the zoom first, then add the scroll offset.
      return new Point(mousePosition.X / ZoomFactor + scrollOffset.X, mousePosition.Y / ZoomFactor + scrollOffset.Y);
    }

    /// <inheritdoc />
    public Point RoundPointToPixel(Point pt)
    {
      if (Application.Current.MainWindow == null) return pt;
      // Without a presentation source the identity matrix is used, so rounding goes to whole
      // device-independent units. Example: scale 1.5 and X 10.5 give floor(15.75) / 1.5 = 10.
      var matrix = PresentationSource.FromVisual(Application.Current.MainWindow)?.CompositionTarget?.TransformToDevice ?? Matrix.Identity;
      var dpiScaleX = matrix.M11;
      var dpiScaleY = matrix.M22;
      pt.X = Math.Floor(pt.X * dpiScaleX) / dpiScaleX;
      pt.Y = Math.Floor(pt.Y * dpiScaleY) / dpiScaleY;
      return pt;
    }

    /// <inheritdoc />
    public void PushLineTransform(DrawingContext dc, int lineIndex)
    {
      var yOffset = lineIndex * FontInfo.LineHeight;
      dc.PushTransform(new TranslateTransform(0, yOffset));
      // Guidelines at the line's top and bottom snap its horizontal edges to device pixels.
      dc.PushGuidelineSet(new GuidelineSet(new double[]{}, new double[]{0, FontInfo.LineHeight}));
    }

    /// <inheritdoc />
    public void PopLineTransform(DrawingContext dc)
    {
      // Two pops undo the guideline set and then the translation.
      dc.Pop();
      dc.Pop();
    }
    /// <inheritdoc />
    public void PushViewportTransform(DrawingContext dc, Point scrollOffset, Size viewport)
    {
      // The clip is pushed before the scale, so it stays in unzoomed viewport units.
      dc.PushClip(new RectangleGeometry(new Rect(viewport)));
      dc.PushTransform(new ScaleTransform(ZoomFactor, ZoomFactor));
      dc.PushTransform(new TranslateTransform(-scrollOffset.X, -scrollOffset.Y));
    }

    /// <inheritdoc />
    public void PopViewportTransform(DrawingContext dc)
    {
      // Three pops undo the translation, scale and clip.
      dc.Pop();
      dc.Pop();
      dc.Pop();
    }
    #endregion

    /// <summary>
    /// Listener for scroll events.
    /// </summary>
    /// <param name="sender">Sender of the scroll event</param>
    /// <param name="e">Scroll event arguments</param>
    private void OnScrollEvent(object sender, ScrollPositionChangedEventArgs e)
    {
      m_lazyScrollOffset.Invalidate();
    }
  }
}
