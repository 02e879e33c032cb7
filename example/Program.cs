// A caller of both libraries: shows a source file in a ConsoleTextControl with line numbers,
// coloured by Highlighter with the stand-in C-family parser.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using DbgX.Interfaces.Source;
using SourceSyntaxHighlighting;
using TextEditor;
using TextEditor.Model;
using TextEditor.Model.Simple;

static class Program
{
  [STAThread]
  static int Main(string[] args)
  {
    if (args.Length == 0 || string.IsNullOrEmpty(args[0]))
    {
      Console.Error.WriteLine("usage: dotnet run --project example -- path/to/file.c");
      return 1;
    }

    var app = new Application();
    string text = File.ReadAllText(args[0]);
    var highlights = Highlighter.GetHighlightingForSource(args[0], text, new CFamilySourceParser());
    var control = new ConsoleTextControl { TextModel = new HighlightedSourceModel(text, highlights) };
    control.LeftPanes.Add(new LineNumberControl());
    app.Run(new Window { Title = args[0], Content = control, Width = 900, Height = 700 });
    return 0;
  }
}

/// <summary>A read-only model that shows each highlight class as a layer of its own colour.</summary>
class HighlightedSourceModel : SimpleReadOnlyTextModel, ITextModelDecorationLayers
{
  static readonly Dictionary<HighlightClass, Brush> s_brushes = new Dictionary<HighlightClass, Brush>
  {
    [HighlightClass.Keyword] = Brushes.LightSkyBlue,
    [HighlightClass.StringLiteral] = Brushes.NavajoWhite,
    [HighlightClass.Comment] = Brushes.LightGreen,
  };

  public HighlightedSourceModel(string text, HighlightRanges highlights)
    : base(text)
  {
    var ranges = s_brushes.Keys.ToDictionary(c => c, c => new List<TextRange>());
    for (int line = 0; line < LineCount; line++)
    {
      // A range spanning lines is returned for each of them; it is added on its first.
      foreach (HighlightRange highlight in highlights.GetHighlightsForLine(line).Where(h => h.Range.Start.Row == line))
        ranges[highlight.Class].Add(highlight.Range);
    }
    DecorationLayers = s_brushes.Select(b =>
    {
      var layer = new TextHighlightingLayer(b.Value);
      layer.SetHighlightRanges(ranges[b.Key]);
      return layer;
    }).ToList();
  }

  public IEnumerable<ITextDecorationLayer> DecorationLayers { get; }
}
