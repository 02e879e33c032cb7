using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using TextEditor.Events;
using TextEditor.Visual;

namespace TextEditor.Services
{
  /// <summary>
  /// Client-customization-facing service to customize render properties such as color and
  /// font.
  /// </summary>
  class TextRenderProperties : IEditorService
  {
    private Brush m_selectionBrush = SystemColors.HighlightBrush;
    private Brush m_inactiveSelectionBrush = SystemColors.InactiveSelectionHighlightBrush;
    private Brush m_selectedTextForeground = SystemColors.WindowTextBrush;
    private Brush m_lineNumberBrush = SystemColors.WindowTextBrush;
    private Brush m_ancillaryTextBrush = SystemColors.WindowTextBrush;
    private FontInfo m_fontInfo = new (new FontFamily("Consolas"), 14);
    private List<TextServices> m_serviceContainers = new();

    /// <summary>
    /// Setter for brush used to render selection highlights
    /// </summary>
    public Brush SelectionBrush
    {
      get => m_selectionBrush;
      set
      {
        m_selectionBrush = value;
        // Brush changes only request a redraw, while font changes send FontInfoChangedEventArgs
        // since the metrics change.
        FireEvent(new InvalidateVisualEventArgs());
      }
    }

    /// <summary>
    /// Setter for brush used to render selection highlights for the non active
    /// control
    /// </summary>
    public Brush InactiveSelectionBrush
    {
      get => m_inactiveSelectionBrush;
      set
      {
        m_inactiveSelectionBrush = value;
        FireEvent(new InvalidateVisualEventArgs());
      }
    }

    /// <summary>
    /// Setter for the foreground brush to render selected text in
    /// </summary>
    public Brush SelectedTextForeground
    {
      get => m_selectedTextForeground;
      set
      {
        m_selectedTextForeground = value;
        FireEvent(new InvalidateVisualEventArgs());
      }
    }

    /// <summary>
    /// Setter to the line number foreground
    /// </summary>
    public Brush LineNumberBrush
    {
      get => m_lineNumberBrush;
      set
      {
        m_lineNumberBrush = value;
        FireEvent(new InvalidateVisualEventArgs());
      }
    }

    /// <summary>
    /// Setter to the ancillary text foreground
    /// </summary>
    public Brush AncillaryTextBrush
    {
      get => m_ancillaryTextBrush;
      set
      {
        m_ancillaryTextBrush = value;
        FireEvent(new InvalidateVisualEventArgs());
      }
    }
    /// <summary>
    /// Get the font info, family, line height, height and width of a character,
    /// and its height and width based on an average character.
    /// </summary>
    public FontInfo FontInfo => m_fontInfo;

    /// <summary>
    /// Setter the font family to render text in
    /// </summary>
    public FontFamily FontFamily
    {
      get => m_fontInfo.FontFamily;
      set
      {
        // FontInfo is replaced rather than changed so holders of the old instance keep consistent
        // metrics.
        m_fontInfo = new FontInfo(value, m_fontInfo.FontSize);
        FireEvent(new FontInfoChangedEventArgs(m_fontInfo));
      }
    }

    /// <summary>
    /// Setter for the font size to render text in
    /// </summary>
    public double FontSize
    {
      get => m_fontInfo.FontSize;
      set
      {
        m_fontInfo = new FontInfo(m_fontInfo.FontFamily, value);
        FireEvent(new FontInfoChangedEventArgs(m_fontInfo));
      }
    }

    /// <inheritdoc />
    public void OnAddedToTextServices(TextServices services)
    {
      // One instance may be added to several containers; every change notifies all of them.
      m_serviceContainers.Add(services);
    }

    /// <summary>
    /// Convenience method to fire any event with the Textservices that have subscribed to this class'
    /// services.
    /// </summary>
    /// <param name="eventArgs">Arg for the event</param>
    /// <typeparam name="Q">Generic type of the arg.  For this architecture, should be any class
    /// that inherits from EventArgs</typeparam>
    private void FireEvent<Q>(Q eventArgs)
    {
      foreach (var container in m_serviceContainers)
      {
        container.FireEvent(this, eventArgs);
      }
    }

  }
}
