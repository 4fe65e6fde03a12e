/*
 * Reduces HTML-like text to plain, single-spaced text. CleanString runs the steps in a fixed
 * order: it decodes a fixed set of percent escapes, turns CR, LF and tab into spaces, collapses
 * runs of spaces, then removes tags and collapses spaces again.
 */
using System.Text.RegularExpressions;

namespace CYDANO.Business.Helpers
{
    public class HtmlCleaningHelper
    {
        /// <summary>
        /// Decode common url-encoded symbols.
        /// </summary>
        /// <param name="encodedString">String to decode.</param>
        /// <returns>Decoded string.</returns>
        public static string DecodeString(string encodedString)
        {
            // Only these ten upper-case escapes are decoded; others, such as "%20" or a lower-case
            // "%2f", are left unchanged.
            return encodedString
                .Replace("%2F", "/")
                .Replace("%3F", "?")
                .Replace("%3D", "=")
                .Replace("%40", "@")
                .Replace("%7C", "|")
                .Replace("%3A", ":")
                .Replace("%2C", ",")
                .Replace("%27", "'")
                .Replace("%0D", "\r")
                .Replace("%0A", "\n");
        }

        /// <summary>
        /// Clean string from garbage.
        /// </summary>
        /// <param name="sourceString">Source string.</param>
        /// <returns>Cleaned string.</returns>
        public static string CleanString(string sourceString)
        {
            // Decoding comes first so that "%0D" and "%0A" become line breaks, which the next step
            // turns into spaces.
            sourceString = DecodeString(sourceString);

            sourceString = RemoveRNTSymbols(sourceString);

            sourceString = CleanDoubleSpaces(sourceString);

            sourceString = CleanTags(sourceString);

            return sourceString;
        }

        public static string CleanTags(string sourceString)
        {
            // A tag is a '<' followed by one or more characters other than '<', up to a '>'. Each
            // matched text is removed wherever it occurs in the string.
            Regex tagRegEx = new Regex("<[^<]+>");
            Match tagMatch = tagRegEx.Match(sourceString);

            while (tagMatch.Success)
            {
                sourceString = sourceString.Replace(tagMatch.Groups[0].Value, "");
                tagMatch = tagMatch.NextMatch();
            }

            // Removing a tag can leave two spaces side by side: "a <b> c" becomes "a  c", so
            // spaces are collapsed again to give "a c".
            return CleanDoubleSpaces(sourceString);
        }

        public static string RemoveRNTSymbols(string sourceString)
        {
            sourceString = sourceString.Replace("\r", " ");
            sourceString = sourceString.Replace("\n", " ");
            sourceString = sourceString.Replace("\t", " ");

            return sourceString;
        }

        public static string CleanDoubleSpaces(string sourceString)
        {
            // Repeated because one Replace pass only halves a run of spaces: four spaces become
            // two, then one.
            while (sourceString.Contains("  "))
                sourceString = sourceString.Replace("  ", " ");

            return sourceString;
        }
    }
}
