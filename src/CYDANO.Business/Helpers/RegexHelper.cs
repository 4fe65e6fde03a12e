/*
 * Runs a regex over text and returns the first capture group of the first match, so each pattern
 * needs a capturing group. The short overloads use RegexOptions.None and allowNull false.
 */
using System.Text.RegularExpressions;

namespace CYDANO.Business.Helpers
{
    public class RegexHelper
    {
        public static string GetRegExResult(string regEx, string pageContent, bool allowNull)
        {
            return GetRegExResult(regEx, pageContent, allowNull, RegexOptions.None);
        }

        public static string GetRegExResult(string regEx, string pageContent, bool allowNull, RegexOptions options)
        {
            Regex regexReadyToGo = new Regex(regEx, options);
            Match match = regexReadyToGo.Match(pageContent);

            // With no match, the result is null when allowNull is true and the string "Unknown"
            // otherwise.
            if (match.Success)
                return match.Groups[1].Value;

            return allowNull ? null : "Unknown";
        }

        public static string GetRegExResult(string regEx, string pageContent)
        {
            return GetRegExResult(regEx, pageContent, false);
        }
    }
}
