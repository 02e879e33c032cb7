/*
 * Answers UI Automation text queries for the editor by looking up services on demand and wrapping
 * text ranges in TextRangeProvider objects bound to the same services and peer. The full document,
 * the current selection, the visible area and a hit-tested point each become such a range.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Provider;
using TextEditor.Services;
using TextEditor.Visual;

namespace TextEditor.Model;

/// <summary>
/// Provides an implementation of ITextProvider for Automation Accessibility
/// </summary>
internal class TextProvider : ITextProvider
{
    private ConsoleTextAreaAutomationPeer m_peer;
    private TextServices m_services;

    public TextProvider(ConsoleTextAreaAutomationPeer peer, TextServices services)
    {
        m_peer = peer;
        m_services = services;
    }

    // docs say to throw or return null but that will cause an access violation
    public ITextRangeProvider DocumentRange
    {
        get
        {
            var model = m_services.GetService<TextModelService>().TextModel;
            // With no model loaded, the range is built from position (0,0) alone.
            var range = model?.GetFullTextRange() ?? new TextRange(new TextPosition(0,0));
            return new TextRangeProvider(m_services, m_peer, range);
        }
    }

    public SupportedTextSelection SupportedTextSelection => SupportedTextSelection.Single;

    public ITextRangeProvider[] GetSelection()
    {
        // A selection is reported only while the owner is a focused ConsoleTextArea; otherwise the
        // array is empty.
        if (m_peer.Owner is ConsoleTextArea cta && cta.IsFocused)
        {
            var editingState = m_services.GetService<TextEditingState>();
            return new ITextRangeProvider[] { new TextRangeProvider(m_services, m_peer, editingState.Selection) };
        }
        else
        {
            return new ITextRangeProvider[0];
        }
    }

    public ITextRangeProvider[] GetVisibleRanges()
    {
        var trs = m_services.GetService<ITextRenderingService>() as TextRenderingService;
        var viewState = m_services.GetService<ViewState>();
        // The visible range follows the current scroll position and viewport size held in
        // ViewState.
        var range = trs.GetVisibleTextRange(viewState.ScrollPosition, viewState.Viewport);
        return new ITextRangeProvider[] { new TextRangeProvider(m_services, m_peer, range) };
    }

    public ITextRangeProvider RangeFromChild(IRawElementProviderSimple childElement)
    {
        throw new System.NotSupportedException();
    }

    public ITextRangeProvider RangeFromPoint(Point screenLocation)
    {
        var visual = m_services.GetService<ConsoleTextVisual>();
        // The screen point is converted to the owner's coordinates before the visual maps it to a
        // text position.
        var pos = visual.GetTextPositionFromPoint(m_peer.Owner.PointFromScreen(screenLocation));
        return new TextRangeProvider(m_services, m_peer, new TextRange(pos));
    }
}
