// Stand-in for the outside assembly's DbgX.Interfaces.Source types: only the members that
// SourceSyntaxHighlighting calls.
namespace DbgX.Interfaces.Source;

using System.Collections.Generic;

/// <summary>Kinds of source tokens.</summary>
public enum SourceTokenType
{
  Keyword,
  StringLiteral,
  Comment
}

/// <summary>A token found in source text: a span of characters and its kind.</summary>
public interface IDbgSourceToken
{
  int Start { get; }
  int Length { get; }
  SourceTokenType TokenType { get; }
}

/// <summary>Parses source text into tokens, in ascending order of their start.</summary>
public interface IDbgSourceParser
{
  IEnumerable<IDbgSourceToken> ParseSource(string filePath, string text);
}
