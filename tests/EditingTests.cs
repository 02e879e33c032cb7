/*
 * Checks a SimpleTextModel edit round trip: input mixing CRLF and LF breaks becomes separate
 * lines, and ToString rejoins them with CRLF. A multi-line insert and a backwards delete must each
 * raise exactly one event whose range covers the changed text.
 */
using System.Collections.Generic;
using TextEditor.Model;
using TextEditor.Model.Simple;
using Xunit;

namespace TextEditor.Tests
{
  public class EditingTests
  {
    [Fact]
    public void InsertAndDeleteAcrossLines()
    {
      var model = new SimpleTextModel("alpha\r\nbeta\ngamma");
      var events = new List<TextEditEventArgs>();
      model.OnEditEvent += (s, e) => events.Add(e);
      Assert.Equal(3, model.LineCount);

      // Splitting "beta" at column 2 gives "be"+"X", then "YY", then "Z"+"ta", and the event range
      // ends just after Z at (3,1).
      model.InsertText(new TextPosition(1, 2), "X\r\nYY\nZ");
      Assert.Equal("alpha\r\nbeX\r\nYY\r\nZta\r\ngamma", model.ToString());
      Assert.Equal(5, model.LineCount);
      Assert.Equal(EditType.TextAdded, events[0].EditType);
      Assert.Equal(new TextRange(new TextPosition(1, 2), new TextPosition(3, 1)), events[0].Range);

      // A backwards range is ordered before deleting.
      var deleted = new TextRange(new TextPosition(3, 1), new TextPosition(0, 3));
      // The delete keeps "alp" from row 0 and "ta" from row 3 and joins them.
      model.DeleteRange(deleted);
      Assert.Equal("alpta\r\ngamma", model.ToString());
      Assert.Equal(2, model.LineCount);
      Assert.Equal(EditType.TextRemoved, events[1].EditType);
      Assert.Equal(deleted.GetOrdered(), events[1].Range);
      Assert.Equal(2, events.Count);
    }
  }
}
