/*
 * Serves one range of the editor text to UI Automation clients, holding it as CurrentSelection and
 * reading text through the shared TextModelService. Navigation calls hand the range to
 * TextFormatService and store the range it returns, plus a moved-unit count where the interface
 * asks for one. Select pushes the range into TextEditingState, making it the editor's selection.
 * Screen geometry and scrolling go through the ConsoleTextArea that owns the automation peer.
 * Clone and FindText create new providers over the same services and peer, so each provider works
 * on the same document and view.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Text;
using System.Windows.Automation.Provider;

using TextEditor.Services;
using TextEditor.Model;
using TextEditor.Control;
using TextEditor.Visual;

namespace TextEditor
{
    internal class TextRangeProvider : ITextRangeProvider
    {
        public TextRangeProvider(TextServices services, ConsoleTextAreaAutomationPeer peer, TextEditor.Model.TextRange selection)
        {
            m_services = services;
            m_peer = peer;
            CurrentSelection = selection;

            m_formatService = services.GetService<TextFormatService>();
        }

        /// <summary>
        /// Endpoints can be reversed. Expand, Move and MoveEndpointByUnit pass the ordered copy
        /// onward, while Compare, CompareEndpoints and MoveEndpointByRange use the range as stored.
        /// </summary>
        public TextEditor.Model.TextRange CurrentSelection { get; set; }

        public void AddToSelection()
        {
            // Ranges cannot be added to or removed from the selection, so both calls throw.
            throw new InvalidOperationException();
        }

        public void RemoveFromSelection()
        {
            throw new InvalidOperationException();
        }

        public void Select()
        {
            // Makes this range the editor's live selection through the shared editing state.
            m_services.GetService<TextEditingState>().Selection = CurrentSelection;
        }

        public ITextRangeProvider Clone()
        {
            return new TextRangeProvider(m_services, m_peer, CurrentSelection);
        }

        public bool Compare(ITextRangeProvider range)
        {
            if (range == null)
            {
                throw new ArgumentNullException(@"Compare ITextRangeProvider range");
            }

            // A provider of another type never matches. Two providers match when their starts
            // compare equal and their ends compare equal.
            TextRangeProvider provider = range as TextRangeProvider;
            if (provider == null)
            {
                return false;
            }

            return CompareEndpoints(TextPatternRangeEndpoint.Start, provider, TextPatternRangeEndpoint.Start) == 0
                   && CompareEndpoints(TextPatternRangeEndpoint.End, provider, TextPatternRangeEndpoint.End) == 0;
        }

        public int CompareEndpoints(TextPatternRangeEndpoint endpoint, ITextRangeProvider targetRange, TextPatternRangeEndpoint targetEndpoint)
        {
            if (targetRange == null)
            {
                throw new ArgumentNullException(@"CompareEndpoints ITextRangeProvider targetRange");
            }
            
            TextRangeProvider mtr = targetRange as TextRangeProvider;
            TextEditor.Model.TextPosition tp =  endpoint == TextPatternRangeEndpoint.Start ? CurrentSelection.Start : CurrentSelection.End;
            TextEditor.Model.TextPosition tp2 = targetEndpoint == TextPatternRangeEndpoint.Start ? mtr.CurrentSelection.Start : mtr.CurrentSelection.End;
            // Gives a negative, zero or positive result as this endpoint orders before, equal to
            // or after the target endpoint under TextPosition.CompareTo.
            return tp.CompareTo(tp2);
        }

        public ITextRangeProvider FindAttribute(int attribute, object value, bool backward)
        {
            throw new NotSupportedException();
        }

        public ITextRangeProvider FindText(string text, bool backward, bool ignoreCase)
        {
            ITextModel tm = m_services.GetService<TextModelService>().TextModel;

            // start with selected text
            bool found = false;
            // Placeholder result, used only once found is set.
            TextEditor.Model.TextRange range = new TextEditor.Model.TextRange(0, 0, 0);
            TextEditor.Model.TextPosition selectionStart = CurrentSelection.GetOrdered().Start;
            // A forward search keeps the first match; a backward one lets each later match
            // overwrite the result, so the last one wins.
            tm.EnumerateTextRunsInRange(CurrentSelection, (line, lineText, run) =>
            {
                if (found && !backward)
                {
                    return;
                }

                int idx = -1;

                // Each run's text is searched on its own with culture-sensitive comparison, so a
                // match never crosses from one run into the next.
                StringComparison scmp = ignoreCase ? StringComparison.CurrentCultureIgnoreCase : StringComparison.CurrentCulture;
                if (!backward)
                {
                    idx = lineText.IndexOf(text, scmp);
                }
                else
                {
                    idx = lineText.LastIndexOf(text, scmp);
                }

                if (idx >= 0)
                {
                    found = true;
                    // The text is the part of the run inside the selection, so the index is moved
                    // by the run's column, or by the selection start on its first line when that
                    // lies further in. E.g. a match at index 4 of length 3 in text starting at
                    // column 2 gives columns 6 to 9 on that line.
                    idx += Math.Max(tm.GetTextRangeForRun(line, run).Start.Col, line == selectionStart.Row ? selectionStart.Col : 0);
                    range = new TextEditor.Model.TextRange(line, idx, idx + text.Length);
                }
            });

            // A search with no match returns null rather than an empty range.
            return found ? new TextRangeProvider(m_services, m_peer, range) : null;
        }

        public object GetAttributeValue(int attributeId)
        {
            if (AutomationTextAttribute.LookupById(attributeId) == TextPattern.IsReadOnlyAttribute)
            {
                // Only the read-only attribute is answered, taken from the peer; every other
                // attribute id gets the NotSupported marker.
                return m_peer.IsReadOnly;
            }
            return AutomationElement.NotSupported;
        }

        public double[] GetBoundingRectangles()
        {
            System.Windows.Rect[] rc = GetBoundingRects();
            // Flattens each rectangle into four doubles: X, Y, Width and Height. For example, two
            // rectangles give eight values, with the second starting at index 4.
            double[] res = new double[rc.Length * 4];

            for (int i = 0; i < rc.Length; ++i)
            {
                int idx = 4 * i;
                res[idx] = rc[i].X;
                res[idx + 1] = rc[i].Y;
                res[idx + 2] = rc[i].Width;
                res[idx + 3] = rc[i].Height;
            }

            return res;
        }

        public IRawElementProviderSimple[] GetChildren()
        {
            // The range contains no embedded automation elements.
            return new IRawElementProviderSimple[0];
        }

        public IRawElementProviderSimple GetEnclosingElement()
        {
            IRawElementProviderSimple rps = null;
            if (m_peer != null)
            {
                // The enclosing element is the provider of the owning peer itself; with no peer
                // the result is null.
                rps = m_peer.ProviderFromPeer(m_peer);
            }
            return rps;
        }

        public string GetText(int maxLength)
        {
            // Lines are joined with CRLF, so a line break counts as two characters against
            // maxLength. For example, maxLength 5 over the lines abc and def gives abc followed by
            // CRLF. A maxLength of zero or below returns the whole text.
            string txt = m_services.GetService<TextModelService>().TextModel.GetTextForRange(CurrentSelection, "\r\n");

            if (maxLength > 0)
            {
                // maxLength is the maximum length to retrieve, not wanting to trunc string to exact size
                txt = txt.Substring(0, Math.Min(txt.Length, maxLength));
            }

            return txt;
        }

        public void ExpandToEnclosingUnit(TextUnit unit)
        {
            TextEditor.Model.TextRange validatedRange = m_formatService.ExpandToEnclosingUnit(CurrentSelection.GetOrdered(), unit);
            CurrentSelection = validatedRange;
        }

        public int Move(TextUnit unit, int count)
        {
            // Item1 replaces the stored range, and Item2 is returned as the move count.
            var res = m_formatService.Move(CurrentSelection.GetOrdered(), unit, count);
            CurrentSelection = res.Item1;
            return res.Item2;
        }

        public void MoveEndpointByRange(TextPatternRangeEndpoint endpoint, ITextRangeProvider targetRange, TextPatternRangeEndpoint targetEndpoint)
        {
            CurrentSelection = m_formatService.MoveEndpointByRange(CurrentSelection, endpoint, targetRange, targetEndpoint);
        }

        public int MoveEndpointByUnit(TextPatternRangeEndpoint endpoint, TextUnit unit, int count)
        {
            var res = m_formatService.MoveEndpointByUnit(CurrentSelection.GetOrdered(), endpoint, unit, count);
            CurrentSelection = res.Item1;
            return res.Item2;
        }

        public void ScrollIntoView(bool alignToTop)
        {
            ConsoleTextArea cta = m_peer.Owner as ConsoleTextArea;
            // The owning text area scrolls the stored range into view.
            cta.BringTextRangeIntoView(CurrentSelection);
        }

        internal Rect[] GetBoundingRects()
        {
            if (CurrentSelection.IsEmpty())
            {
                return new Rect[0];
            }

            TextEditor.Model.TextRange orderedRange = CurrentSelection.GetOrdered();
            TextEditor.Model.TextPosition viTop = orderedRange.Start;
            TextEditor.Model.TextPosition viBottom = orderedRange.End;

            ConsoleTextArea cta = m_peer.Owner as ConsoleTextArea;
            // When both ends lie outside the view, no rectangles are returned. Otherwise the ends
            // are clamped to the visible range below, so rectangles cover only on-screen text.
            if (cta.IsTextPositionInView(viTop).Equals(TextVisibility.NotVisible) &&
                cta.IsTextPositionInView(viBottom).Equals(TextVisibility.NotVisible))
            {
                return new Rect[0];
            }

            // The concrete TextRenderingService is needed for GetVisibleTextRange.
            TextRenderingService trs = m_services.GetService<ITextRenderingService>() as TextRenderingService;
            ViewState viewState = m_services.GetService<ViewState>();
            TextEditor.Model.TextRange visibleRange = trs.GetVisibleTextRange(viewState.ScrollPosition, viewState.Viewport);

            if (viTop < visibleRange.Start)
            {
                viTop = visibleRange.Start;
            }

            if (viBottom > visibleRange.End)
            {
                viBottom = visibleRange.End;
            }

            ITextModel textModel = m_services.GetService<TextModelService>().TextModel;
            TextVisualModel tvm = cta.TextVisual.TextVisualModel;
            List<System.Windows.Rect> results = new List<System.Windows.Rect>();
            for (int i = viTop.Row; i <= viBottom.Row; ++i)
            {
                TextEditor.Model.TextRange lineRange = textModel.GetTextRangeForLine(i);

                // adjust partial ranges
                if (i == viTop.Row)
                {
                    // The first and last rows keep only the clamped columns, while rows between
                    // them span their full line range.
                    lineRange.Start.Col = viTop.Col;
                }
                if (i == viBottom.Row)
                {
                    lineRange.End.Col = viBottom.Col;
                }

                // A row gives no rectangle only when its range starts and ends at column 0, as on
                // an empty line.
                if (lineRange.Start.Col != 0 || lineRange.Start.Col != lineRange.End.Col)
                {
                    // start, end of range in panel space
                    Rect rcLeft = cta.GetTextPositionInScreenSpace(lineRange.Start);
                    Rect rcRight = cta.GetTextPositionInScreenSpace(lineRange.End);

                    // boundaries needed are only within visual lines 
                    if (tvm.GetVisualLine(i) != null)
                    {
                        System.Windows.Point rectLocation = cta.PointToScreen(rcLeft.Location);
                        System.Windows.Point rectSize = cta.PointToScreen(rcRight.TopRight);

                        // The rectangle is left-to-right top-to-bottom
                        Rect result = new Rect(rectLocation, rectSize);
                        result.Height = tvm.FontInfo.LineHeight;
                        results.Add(result);
                    }
                }
            }

            return results.ToArray();
        }

        TextServices m_services;
        TextFormatService m_formatService;
        ConsoleTextAreaAutomationPeer m_peer;
    }
}
