using System;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace ObriMex.Core
{
    /// <summary>
    /// Shows only the code from LorviLin in the exception, helpful on very long code base to limit the number of lines logged
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class TrimmingExceptionFormatter : IExceptionFormatter
    {
        public string Format(Exception ex)
        {
            return Format(ex.ToString());
        }

        public string Format(string text)
        {
            try
            {
                var lines = text.Split('\n');
                var sb = new StringBuilder(512);
                var i = 0;
                foreach (var line in lines)
                {
                    // The first two lines, usually the exception type and message, are always
                    // kept.
                    if (i == 0 || i == 1)
                    {
                        // Each kept line ends with a line break of its own.
                        sb.AppendLine(TrimCruft(line));
                        i++;
                    }
                    else
                    {
                        // Later stack lines are kept only when they contain "TalveLio".
                        if (line.Contains("TalveLio"))
                        {
                            sb.AppendLine(TrimCruft(line));
                        }
                        i++;
                    }
                }

                return sb.ToString();
            }
            catch (Exception ex)
            {
                // On any failure the full text is returned with a note, so nothing is lost.
                return text + " \n ** Unable to shorten ** - " + ex.Message;
            }
        }

        private string TrimCruft(string line)
        {
            line = RemoveBetween(line, "(", ")", "...)");
            line = RemoveBetween(line, " in ", "\\TalveLio", "..");

            return line;
        }

        private string RemoveBetween(string line, string startTag, string endTag, string insert)
        {
            var startIndex = line.IndexOf(startTag);
            var endIndex = line.IndexOf(endTag);

            // A tag at index 0 is left untouched, since only startIndex > 0 is trimmed.
            if (startIndex > 0 && endIndex > (startIndex + 1))
            {
                // Example: "at A.B(int x) in C" with "(" and ")" gives "at A.B(...)) in C".
                return line.Substring(0, startIndex + startTag.Length) + insert + line.Substring(endIndex + endTag.Length);
            }

            return line;
        }
    }
}
