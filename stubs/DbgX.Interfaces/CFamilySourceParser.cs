// Stand-in for the outside assembly's source parser: it tokenizes C-family source (C, C++ and C#)
// into comments, string and character literals, and keywords.
namespace DbgX.Interfaces.Source;

using System;
using System.Collections.Generic;

/// <summary>Finds comments, literals and keywords in C-family source, in ascending order.</summary>
public class CFamilySourceParser : IDbgSourceParser
{
  public IEnumerable<IDbgSourceToken> ParseSource(string filePath, string text)
  {
    var tokens = new List<IDbgSourceToken>();
    int i = 0;
    while (i < text.Length)
    {
      int start = i;
      char c = text[i];
      char next = i + 1 < text.Length ? text[i + 1] : '\0';
      if (c == '/' && next == '/')
      {
        // A line comment ends before the newline and any carriage return ahead of it.
        i = text.IndexOf('\n', i);
        if (i < 0)
          i = text.Length;
        tokens.Add(new Token(start, i - start - (text[i - 1] == '\r' ? 1 : 0), SourceTokenType.Comment));
      }
      else if (c == '/' && next == '*')
      {
        int end = text.IndexOf("*/", i + 2, StringComparison.Ordinal);
        i = end < 0 ? text.Length : end + 2;
        tokens.Add(new Token(start, i - start, SourceTokenType.Comment));
      }
      else if (c == '"' || c == '\'')
      {
        // A backslash escapes the next character; an unclosed literal ends at the line end.
        i++;
        while (i < text.Length && text[i] != c && text[i] != '\n')
          i += text[i] == '\\' ? 2 : 1;
        i = i < text.Length && text[i] == c ? i + 1 : Math.Min(i, text.Length);
        tokens.Add(new Token(start, i - start, SourceTokenType.StringLiteral));
      }
      else if (char.IsLetterOrDigit(c) || c == '_')
      {
        // Whole words only: a keyword inside a longer name or number is not one.
        while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_'))
          i++;
        if (s_keywords.Contains(text.Substring(start, i - start)))
          tokens.Add(new Token(start, i - start, SourceTokenType.Keyword));
      }
      else
      {
        i++;
      }
    }
    return tokens;
  }

  class Token : IDbgSourceToken
  {
    public Token(int start, int length, SourceTokenType tokenType)
    {
      Start = start;
      Length = length;
      TokenType = tokenType;
    }

    public int Start { get; }
    public int Length { get; }
    public SourceTokenType TokenType { get; }
  }

  static readonly HashSet<string> s_keywords = new HashSet<string>(
    ("auto break case char const continue default do double else enum extern float for goto if inline int long " +
     "register restrict return short signed sizeof static struct switch typedef union unsigned void volatile while " +
     "alignas alignof asm bool catch class constexpr const_cast decltype delete dynamic_cast explicit export false " +
     "final friend mutable namespace new noexcept nullptr operator override private protected public " +
     "reinterpret_cast static_assert static_cast template this thread_local throw true try typeid typename using " +
     "virtual wchar_t abstract as async await base byte checked decimal delegate event fixed foreach implicit in " +
     "interface internal is lock null object out params readonly ref sbyte sealed stackalloc string uint ulong " +
     "unchecked unsafe ushort var yield").Split(' '));
}
