using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Provider;
using System.Windows.Automation.Text;
using TextEditor.Model;

namespace TextEditor.Services;

/// <summary>
/// Service with functions to navigate text.  Results of these functions allow external Windows API access to
/// the text editing controls here.
/// </summary>
internal class TextFormatService : IEditorService
{
  private TextServices m_services;

	/// <inheritdoc />
	public void OnAddedToTextServices(TextServices services)
	{
    m_services = services;
  }

	/// <summary>
	/// Command to change the selection to enclose the endpoint
	/// </summary>
	/// <param name="selection">Range to expand</param>
	/// <param name="unit">Unit to expand into</param>
	/// <returns>New expanded text range</returns>
	public TextRange ExpandToEnclosingUnit(
    TextRange selection, TextUnit unit)
	{
    ITextModel textModel =
      m_services.GetService<TextModelService>().TextModel;
    // With no document loaded the selection is returned unchanged.
    if (textModel == null)
      return selection;

    TextRange updatedSelection;

    switch (unit)
		{
      // The different kinds of text units calculate service text a bit differently
      case TextUnit.Character:
        updatedSelection = GetTextRangeOfCharacterAtPosition(selection.Start);
        break;
      case TextUnit.Word:
        updatedSelection = GetTextRangeOfWordAtPosition(selection.Start, textModel);
        break;
      case TextUnit.Line:
        updatedSelection = GetTextRangeOfLineAtPosition(selection.Start, textModel);
        break;
      // Everything else (format, paragraph, document) is just the whole document
      case TextUnit.Format:
      case TextUnit.Paragraph:
      case TextUnit.Document:
      default:
        updatedSelection = textModel.GetFullTextRange();
        break;
    }

    return updatedSelection;

  }

	/// <summary>
	/// Command to calculate the new selection after moving the range (move the selection by the text unit)
	/// </summary>
	/// <param name="selection">Selection to move</param>
	/// <param name="unit">Unit of text to move by</param>
	/// <param name="count">How many units to move the range</param>
	/// <returns>Updated text range after movement and how many units it was moved</returns>
	public Tuple<TextRange, int> Move(
    TextRange selection, TextUnit unit, int count)
	{
    ITextModel textModel = 
      m_services.GetService<TextModelService>().TextModel;
    if (textModel == null)
      return new Tuple<TextRange, int>(selection, 0);

    TextRange updatedSelection = selection;
    int unitsMoved = 0;

    if (count != 0)
		{
      // Different logic depending on which kind of text unit was requested
      switch (unit)
			{
        case TextUnit.Character:
          (updatedSelection.Start, unitsMoved) = 
            MoveEndpointByCharacters(updatedSelection.Start, textModel, count);
          // Character needs to be completely separate from the other cases
          // to update BOTH the start and end of the range .. The other
          // cases can just use the newly generated range directly.
          updatedSelection =
            GetTextRangeOfCharacterAtPosition(updatedSelection.Start);
          break;
        case TextUnit.Word:
          (updatedSelection.Start, unitsMoved) = 
            MoveEndpointByWords(updatedSelection.Start, TextPatternRangeEndpoint.Start, textModel, count);
          updatedSelection =
            GetTextRangeOfWordAtPosition(updatedSelection.Start, textModel);
          break;
        case TextUnit.Line:
          (updatedSelection.Start, unitsMoved) =
            MoveEndpointByLines(updatedSelection.Start, textModel, count);
          updatedSelection =
            GetTextRangeOfLineAtPosition(updatedSelection.Start, textModel);
          break;
        case TextUnit.Format:
        case TextUnit.Paragraph:
        case TextUnit.Document:
        default:
          updatedSelection =
            textModel.GetFullTextRange();
          // Whole-document units report zero moved because the range already covers everything.
          unitsMoved = 0;
          break;
			}
		}

    return new Tuple<TextRange, int>(updatedSelection, unitsMoved);
	}

	/// <summary>
	/// Command to adjust the selection such that the current selection
	/// range encompasses the text range of all text in 'start' or 'end'
	/// unit position away from the endpoint.
	/// </summary>
	/// <param name="selection">Text range to adjust</param>
	/// <param name="endpoint">Endpoint</param>
	/// <param name="unit">Unit of text to move by</param>
	/// <param name="count">Amount to adjust</param>
	/// <returns>Text range adjusted by this operation</returns>
	public Tuple<TextRange, int> MoveEndpointByUnit(TextRange selection, 
    TextPatternRangeEndpoint endpoint, TextUnit unit, int count)
	{
    ITextModel textModel =
      m_services.GetService<TextModelService>().TextModel;
    if (textModel == null)
      return new Tuple<TextRange, int>(selection, 0);

    TextRange updatedSelection = selection;
    int unitsMoved = 0;

    if (count != 0)
		{
      // Only the chosen endpoint moves; if it crosses the other, the other collapses onto it
      // below, so the range never ends up reversed.
      bool isStart = endpoint == TextPatternRangeEndpoint.Start;
      switch (unit)
      {
        case TextUnit.Character:
          if (isStart)
            (updatedSelection.Start, unitsMoved) =
              MoveEndpointByCharacters(selection.Start, textModel, count);
          else
            (updatedSelection.End, unitsMoved) =
              MoveEndpointByCharacters(selection.End, textModel, count);
          break;
        case TextUnit.Word:
          if (isStart)
            (updatedSelection.Start, unitsMoved) =
              MoveEndpointByWords(updatedSelection.Start, endpoint, textModel, count);
          else
            (updatedSelection.End, unitsMoved) =
              MoveEndpointByWords(updatedSelection.End, endpoint, textModel, count);
          break;
        case TextUnit.Line:
          if (isStart)
            (updatedSelection.Start, unitsMoved) =
              MoveEndpointByLines(selection.Start, textModel, count);
          else
            (updatedSelection.End, unitsMoved) =
              MoveEndpointByLines(selection.End, textModel, count);
          break;
        case TextUnit.Format:
        case TextUnit.Paragraph:
        case TextUnit.Document:
        default:
          if (isStart)
          {
            // Document-sized units jump straight to an edge and report the requested count as
            // moved, whatever the distance.
            if (count > 0)
            {
              updatedSelection.Start = textModel.GetLastPosition();
              unitsMoved = count;
            }
            else if (count < 0)
            {
              updatedSelection.Start = new TextPosition(0, 0);
              unitsMoved = count;
            }
          }
          else
          {
            if (count > 0)
            {
              updatedSelection.End = textModel.GetLastPosition();
              unitsMoved = count;
            }
            else if (count < 0)
            {
              updatedSelection.End = new TextPosition(0, 0);
              unitsMoved = count;
            }
          }
          break;
      }

      // After updating, we should reorder the start and end, initializing
      // the other side endpoint to the one we just updated if we have to switch
      if (updatedSelection.Start.CompareTo(updatedSelection.End) > 0)
      {
        if (isStart)
        {
           updatedSelection.End = updatedSelection.Start;
        }
        else
        {
          updatedSelection.Start = updatedSelection.End;
        }
      }
    }

    return new Tuple<TextRange, int>(updatedSelection, unitsMoved);
	}

	/// <summary>
	/// Command to adjust the selection such that the current selection
	/// range encompasses the range starting from the passed range endpoint
  /// and extending to the passed range endpoint.
	/// </summary>
	/// <param name="selection">Text range to adjust</param>
	/// <param name="endpoint">Endpoint enum</param>
	/// <param name="targetRange">Another range to adjust this range to</param>
	/// <param name="targetEndpoint">Endpoint on the target range.</param>
	/// <returns>Text range adjusted by this operation</returns>
	public TextRange MoveEndpointByRange(TextRange selection, 
    TextPatternRangeEndpoint endpoint, ITextRangeProvider targetRange, 
    TextPatternRangeEndpoint targetEndpoint)
	{
    TextRangeProvider atr = targetRange as TextRangeProvider;
    // Any provider not of type TextRangeProvider is rejected, including null, since its selection
    // cannot be read.
    if (atr == null)  // Ignore if it is an invalid TextRange
    {
      throw new ArgumentException("targetRange is null or not the correct type");
    }

    TextPosition targetEndpointPosition =
      targetEndpoint == TextPatternRangeEndpoint.Start ?
        atr.CurrentSelection.Start : 
        atr.CurrentSelection.End;
    if (endpoint == TextPatternRangeEndpoint.Start)
    {
      selection.Start = targetEndpointPosition;
      // Keeps Start not after End by collapsing the other endpoint onto the moved one.
      if (selection.Start.CompareTo(selection.End) > 0)
      {
        selection.End = selection.Start;
      }
    }
    else
    {
      selection.End = targetEndpointPosition;
      if (selection.Start.CompareTo(selection.End) > 0)
      {
        selection.Start = selection.End;
      }
    }

    return selection;
  }

  /// <summary>
  /// Get TextRange that would result from taking the TextCharacter pattern on
  /// a character at the passed position.
  /// </summary>
  /// <param name="position">Position that the active character is contained within</param>
  /// <returns>TextRange that encompasses the active character from passed position</returns>
  private TextRange GetTextRangeOfCharacterAtPosition(TextPosition position)
  {
    return new TextRange(position.Row, position.Col, position.Col + 1);
  }

  /// <summary>
  /// Technically not a perfect implementation of Word.  An implementation of Word
  /// can handle both language-specific and locale-specific characteristics for
  /// how word selection is determined. 
  /// </summary>
  /// <param name="position">Position that the active word would take up</param>
  /// <param name="textModel">Text buffer</param>
  /// <returns>TextRange that encompasses the active word from the passed position</returns>
  private TextRange GetTextRangeOfWordAtPosition(TextPosition position, ITextModel textModel)
  {
    string currentText = textModel.GetLine(position.Row).GetText();
    // Column one past the line length marks the exclusive end of the word, matching the line range
    // built below with End.Col incremented.
    int end = currentText.Length + 1;

    var wordBreaks = GetWordBreaks(currentText);
    // Word breaks only mark starts of words after white space, so the last break at or before the
    // column is the word start, or 0 when none precedes it. Example: "ab  cd" gives breaks [4];
    // column 5 yields start 4 and end 7.
    int start = wordBreaks.LastOrDefault(i => i <= position.Col, 0);
    // The next break after the start ends the word; with no later break the word runs to the line
    // end, so trailing white space belongs to the preceding word.
    int closestWordEnd = wordBreaks.FirstOrDefault(i => i > start, end);

    return new TextRange(position.Row, start, closestWordEnd);
  }

  /// <summary>
  /// Get TextRange that would result from taking the TextLine pattern on
  /// a line at the passed position.  The last character in the buffer
  /// is equal to the length field of the line, which is end, so the last
  /// index (exclusive) is end + 1.
  /// </summary>
  /// <param name="position">Position that the active line would take up</param>
  /// <param name="textModel">Text buffer</param>
  /// <returns>Text range that encompasses the active line from the passed position</returns>
  private TextRange GetTextRangeOfLineAtPosition(TextPosition position, ITextModel textModel)
  {
    TextRange updatedSelection = textModel.GetTextRangeForLine(position.Row);
    // The line range's end column equals the line length; incrementing it makes the end exclusive
    // so the last character is included.
    ++updatedSelection.End.Col;
    return updatedSelection;
  }

  /// <summary>
  /// Move the end point of the range by a number of characters
  /// </summary>
  /// <param name="position">Position to move from</param>
  /// <param name="textModel">Text buffer</param>
  /// <param name="count">Characters to move by</param>
  /// <returns>Position after moving and how many characters moved to get there</returns>
  private Tuple<TextPosition, int> MoveEndpointByCharacters(TextPosition position, ITextModel textModel, int count)
  {

    TextPosition updatedPosition = position;
    int unitsMoved = 0;
    if (count != 0)
    {
      int increment = count < 0 ? -1 : +1;
      // Steps are taken one at a time so each can stop at the document edge; the returned count
      // may then be smaller in magnitude than requested.
      while (Math.Abs(unitsMoved) < Math.Abs(count))
      {
        (TextPosition newPosition, int unitsMovedSingle) = MoveToNextCharacter(updatedPosition, textModel, increment);
        // If moving failed, we're done.
        if (unitsMovedSingle == 0 || !CheckTextPositionBounds(textModel, newPosition))
          break;
        // Moving succeeded.
        updatedPosition = newPosition;
        unitsMoved += unitsMovedSingle;
      }
    }

    return new Tuple<TextPosition, int>(updatedPosition, unitsMoved);
  }

  /// <summary>
  /// Technically not a perfect implementation of Word.  An implementation of Word
  /// can handle both language-specific and locale-specific characteristics for
  /// how word selection is determined. 
  /// </summary>
  /// <param name="position">Position to move from</param>
  /// <param name="endpoint">Endpoint enum</param>
  /// <param name="textModel">Text buffer information</param>
  /// <param name="count">Words to move by</param>
  /// <returns>Position after moving and how many characters moved to get there</returns>
  private Tuple<TextPosition, int> MoveEndpointByWords(TextPosition position, TextPatternRangeEndpoint endpoint, ITextModel textModel, int count)
  {

    TextPosition updatedPosition = position;
    int unitsMoved = 0;
    if (count != 0)
    {
      int increment = count < 0 ? -1 : +1;
      while (Math.Abs(unitsMoved) < Math.Abs(count))
      {
        (TextPosition newPosition, int unitsMovedSingle) = MoveToNextWord(updatedPosition, endpoint, textModel, increment);
        // If moving failed, it's because we're at the text line boundary, so just stop
        if (unitsMovedSingle == 0 || !CheckTextPositionBounds(textModel, newPosition))
          break;
        // Moving succeeded
        updatedPosition = newPosition;
        unitsMoved += unitsMovedSingle;
      }
    }

    return new Tuple<TextPosition, int>(updatedPosition, unitsMoved);
  }
  /// <summary>
  /// Move the endpoint by a number of lines (move the position on the grid,
  /// maintaining X, so that they are logically "on" different lines)
  /// </summary>
  /// <param name="position">Position to move from</param>
  /// <param name="textModel">Text buffer information</param>
  /// <param name="count">Lines to move by</param>
  /// <returns>Position after moving and how many characters moved to get there</returns>
  private Tuple<TextPosition, int> MoveEndpointByLines(TextPosition position, ITextModel textModel, int count)
  {
    TextPosition updatedPosition = position;
    int unitsMoved = 0;
    if (count != 0)
    {
      int increment = count < 0 ? -1 : +1;
      while (Math.Abs(unitsMoved) < Math.Abs(count))
      {
        (TextPosition newPosition, int unitsMovedSingle) = MoveToNextLine(updatedPosition, textModel, increment);
        // If moving failed, it's because we're at the top or bottom of the text, so just stop
        if (unitsMovedSingle == 0 || !CheckTextPositionBounds(textModel, newPosition))
          break;
        // Moving succeeded
        updatedPosition = newPosition;
        unitsMoved += unitsMovedSingle;
      }
    }
    return new Tuple<TextPosition, int>(updatedPosition, unitsMoved);

  }

  /// <summary>
  /// Move to the next character one index to the right/left of the given position.
  /// When the start or end of a line is passed, the position wraps onto the
  /// previous or next line.
  /// </summary>
  /// <param name="position">Position to move from</param>
  /// <param name="textModel">Text buffer information</param>
  /// <param name="direction">Direction to move in: +1 = right, -1 = left</param>
  /// <returns>Position after moving and how many characters moved to get there</returns>
  private Tuple<TextPosition, int> MoveToNextCharacter(TextPosition position, ITextModel textModel, int direction)
  {
    int row = position.Row;
    int col = position.Col;

    // Loops only while the row is in the document; leaving it returns a row outside the bounds,
    // which callers reject through CheckTextPositionBounds.
    while (row >= 0 && row < textModel.LineCount)
    {
      int length = textModel.GetLine(row).GetLength();

      int newCol = col + direction;

      // Columns run from 0 to the line length inclusive, so an empty line has only column 0.
      if (newCol >= 0 && newCol <= length)
        return new Tuple<TextPosition, int>(new TextPosition(row, newCol), direction);

      row += direction;
      if (row >= 0 && row < textModel.LineCount)
        // Wrap columns depending on if we're going up a row (to the end) or down a row (to the front)
        col = direction < 0 ? (textModel.GetLine(row).GetLength() + 1) : -1;
    }

    return new Tuple<TextPosition, int>(new TextPosition(row, col), direction);
  }

  /// <summary>
  /// Move one word left/right of the given position
  /// </summary>
  /// <param name="position">Position to move from</param>
  /// <param name="endpoint">Endpoint (needed to determine behavior on this move when we're on the word itself)</param>
  /// <param name="textModel">Text buffer information</param>
  /// <param name="direction">Direction to move in: +1 = right, -1 = left</param>
  /// <returns>Position after moving and how many characters moved to get there</returns>
  private Tuple<TextPosition, int> MoveToNextWord(TextPosition position, TextPatternRangeEndpoint endpoint, ITextModel textModel, int direction)
  {
    int unitsMoved = 0;
    TextPosition newPosition = position;
    string lineText = textModel.GetLine(newPosition.Row).GetText();
    int[] wordBreaks = GetWordBreaks(lineText);

    // This logic assumes a coordinate (position) is either on a word
    // (so any of the characters a part of the word) or a space (any of the
    // spaces between the words).  So if we don't think that's the case,
    // and we happen to be before the beginning of the first word or
    // word break, that means we had to have been at the beginning of the
    // line (before the first word and its break).  A word at column 0 starts
    // there, so from inside it the move lands on column 0 in the last branch.
    // Similar logic in the opposite case at the end of the line.
    if (direction < 0 && newPosition.Col < wordBreaks.FirstOrDefault(1) &&
      (newPosition.Col == 0 || char.IsWhiteSpace(lineText.FirstOrDefault(' '))))
    {
      // Before the first word break on this line
      if (newPosition.Row > 0)
      {
        // Actually move if we're not at the beginning of the file, moving up a line
        do
        {
          --newPosition.Row;
        } while (newPosition.Row > 0 && textModel.GetLine(newPosition.Row).GetLength() == 0);
        // Move to the last word break of that line.
        newPosition.Col = GetWordBreaks(textModel.GetLine(newPosition.Row).GetText()).LastOrDefault();
        unitsMoved = direction;
      }
      else // We're at the beginning of the first line
      {
        newPosition.Col = 0;
      }
    }
    else if (direction > 0 && newPosition.Col >= wordBreaks.LastOrDefault())
    {
      // At or after the last word break on this line.  For the End endpoint,
      // first move to the end of this line before moving on to the next one.
      if (newPosition.Col < textModel.GetLine(newPosition.Row).GetLength() + 1 &&
        endpoint == TextPatternRangeEndpoint.End)
      {
        // Not at the end of the line already. Move to the end of the line on this line
        newPosition.Col = textModel.GetLine(newPosition.Row).GetLength() + 1;
        unitsMoved = direction;
      }
      else if (newPosition.Row < textModel.LineCount - 1)
      {
        // Actually move if we're not on the last line, skipping over empty lines
        do
        {
          ++newPosition.Row;
        } while (newPosition.Row < textModel.LineCount - 1 && textModel.GetLine(newPosition.Row).GetLength() == 0);
        // Move to the first word of that line: column 0 unless the line begins with white space.
        string text = textModel.GetLine(newPosition.Row).GetText();
        newPosition.Col = char.IsWhiteSpace(text.FirstOrDefault(' ')) ? GetWordBreaks(text).FirstOrDefault() : 0;
        unitsMoved = direction;
      }
    }
    else
    {
      // Within the line: move to the nearest word break in the given direction,
      // falling back to the end or start of the line.
      if (direction > 0)
      {
        // With no later break, the move lands on the exclusive line end, length + 1.
        newPosition.Col = wordBreaks.FirstOrDefault(x => x > newPosition.Col, textModel.GetLine(newPosition.Row).GetLength() + 1);
      }
      else
      {
        newPosition.Col = wordBreaks.LastOrDefault(x => x < newPosition.Col, 0);
      }
      unitsMoved = direction;
    }

    return new Tuple<TextPosition, int>(newPosition, unitsMoved);
  }

  /// <summary>
  /// Move a line up/down of the given position
  /// </summary>
  /// <param name="position">Position to move from</param>
  /// <param name="textModel">Text buffer information</param>
  /// <param name="direction">Direction to move in: +1 = down, -1 = up</param>
  /// <returns>Position after moving and how many lines moved to get there</returns>
  private Tuple<TextPosition, int> MoveToNextLine(TextPosition position, ITextModel textModel, int direction)
  {
    int unitsMoved = 0;
    TextPosition newPosition = position;

    // Moves only if the target row exists; otherwise zero units are returned, which ends the
    // caller's loop.
    if (position.Row + direction < textModel.LineCount && position.Row + direction >= 0)
    {
      newPosition.Row += direction;
      TextRange lineRange = textModel.GetTextRangeForLine(newPosition.Row);
      // Moving up lands on the line start and moving down on the line end, so a repeated move
      // extends over whole lines rather than keeping the column.
      newPosition.Col = direction < 0 ? 0 : lineRange.End.Col;
      unitsMoved = direction;
    }

    return new Tuple<TextPosition, int>(newPosition, unitsMoved);

  }

  /// <summary>
  /// Get all valid positions on word breaks (where words should be "moved" and "ended")
  /// </summary>
  /// <param name="selectedText">Text to calculate word breaks for</param>
  /// <returns>Positions where words are delimited</returns>
  private int[] GetWordBreaks(string selectedText)
  {
    // Only where a word starts after white space
    IList<int> wordBreaks = new List<int>();
    // Starts at 1 because a break needs a preceding character; a word at column 0 is never a
    // break, which callers cover themselves.
    for (int i = 1; i < selectedText.Length; i++)
    {
      char character = selectedText[i];
      char prevCharacter = selectedText[i - 1];

      // Store when we transition from a character to a word break
      if (!char.IsWhiteSpace(character) && char.IsWhiteSpace(prevCharacter))
      {
        wordBreaks.Add(i);
      }
    }
    return wordBreaks.ToArray();
  }


  /// <summary>
  /// Check if the given position is currently bounded inside the buffer
  /// </summary>
  /// <param name="textModel">Text buffer</param>
  /// <param name="position">Position to check</param>
  /// <returns>Row is actually inside the given buffer</returns>
  private bool CheckTextPositionBounds(ITextModel textModel, TextPosition position)
  {
    // All we care about is that the row isn't out of bounds.
    // We don't want to assume anything about the columns, since empty lines
    // only have column 0.
    return position.Row >= 0 && position.Row < textModel.LineCount;
  }


}
