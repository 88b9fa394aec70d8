/*
 * Provides composite format strings for printing evaluation results as console text, LaTeX table
 * rows or Codeplex wiki table rows. The title and line formats take seven arguments, {0} to {6},
 * and the result format takes one value for the total. Callers choose the format through the enum,
 * then pass the returned string to string.Format.
 */
using System;

namespace ApiConceptsFramework.FluentApi
{
  public enum EvaluatorOutputFormat
  {
    Console,
    LatexTable,
    CodeplexWiki
  }

  public static class EvaluatorOutputFormatStrings
  {
    /// <summary>
    /// Alignment pads the columns: {0,6:0.0} right-aligns one decimal in six characters, so 3.14159
    /// becomes "   3.1", and {3,-15} left-aligns in fifteen.
    /// </summary>
    private const string ConsoleLineFormat = "{0,6:0.0}  {1,6:0.0}  {2,8:0.0}  {3,-15}  {4,6}  {5,12}  {6}";
    private const string ConsoleResultFormat = "Total -> {0:0.0}";

    private const string LatexTableLineFormat = "{0:0.0} & {1:0.0} & {2:0.0} & {3} & {4} & {5} & {6}\\\\";
    /// <summary>
    /// Doubled braces become single literal braces under string.Format, so the LaTeX commands keep
    /// their braces, and only {0:0.0} is replaced.
    /// </summary>
    private const string LatexTableResultFormat = "\\hline\\noalign{{\\smallskip}}\n &  & \\textbf{{{0:0.0}}} & \\textbf{{Overall}}\\\\";

    private const string CodeplexWikiTitleFormat = "|| {0:0.0} || {1:0.0} || {2:0.0} || {3} || {4} || {5} || {6} ||";
    private const string CodeplexWikiLineFormat = "| {0:0.0} | {1:0.0} | {2:0.0} | {3} | {4} | {5} | {6} |";
    private const string CodeplexWikiResultFormat = "||  ||  || {0:0.0} || Overall || || || ||";

    /// <summary>
    /// For Console and LatexTable, the title row uses the same format as the data lines; only the
    /// wiki format has its own header syntax with "||" cells.
    /// </summary>
    public static string GetTitleFormat(this EvaluatorOutputFormat format)
    {
      switch (format)
      {
        case EvaluatorOutputFormat.Console:
          return ConsoleLineFormat;
        case EvaluatorOutputFormat.LatexTable:
          return LatexTableLineFormat;
        case EvaluatorOutputFormat.CodeplexWiki:
          return CodeplexWikiTitleFormat;
      }
      // The switch covers all three named members, so this is reached only for an enum value cast
      // from an integer outside them.
      throw new ArgumentOutOfRangeException("format");
    }

    public static string GetLineFormat(this EvaluatorOutputFormat format)
    {
      switch (format)
      {
        case EvaluatorOutputFormat.Console:
          return ConsoleLineFormat;
        case EvaluatorOutputFormat.LatexTable:
          return LatexTableLineFormat;
        case EvaluatorOutputFormat.CodeplexWiki:
          return CodeplexWikiLineFormat;
      }
      throw new ArgumentOutOfRangeException("format");
    }

    public static string GetResultFormat(this EvaluatorOutputFormat format)
    {
      switch (format)
      {
        case EvaluatorOutputFormat.Console:
          return ConsoleResultFormat;
        case EvaluatorOutputFormat.LatexTable:
          return LatexTableResultFormat;
        case EvaluatorOutputFormat.CodeplexWiki:
          return CodeplexWikiResultFormat;
      }
      throw new ArgumentOutOfRangeException("format");
    }
  }
}
