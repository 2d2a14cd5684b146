/*
 * Shortens strings and folds text to uppercase ASCII letters, digits, spaces and slashes.
 * NormalizeLocals just forwards to CharTranslate.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Core.WebCalls.Utilities
{
    public static class StringUtilities
    {
        public static string Left(this string s, int maxLength)
        {
            if (s == null) return null;
            if (s.Length <= maxLength) return s;
            // A negative maxLength makes Substring throw.
            return s.Substring(0, Math.Min(s.Length, maxLength));
        }

        #region remove locals

        public static string NormalizeLocals(this string s)
        {
            return CharTranslate(s);
        }

        public static string CharTranslate(string s)
        {
            // Null and empty input both give null, not an empty string.
            if (string.IsNullOrEmpty(s)) return null;

            s = s.Trim();

            s = s.ToUpper();
            // Umlauts become two letters before decomposition, because FormD would otherwise just
            // strip their dots: "Müller" gives "MUELLER".
            s = s.Replace("Ä", "AE");
            s = s.Replace("Ö", "OE");
            s = s.Replace("Ü", "UE");
            s = s.Replace("ß", "SS");

            // FormD splits other accented letters into a base letter plus a combining mark, and
            // the loop then drops the mark, so "É" becomes "E".
            var normalizedString = s.Normalize(NormalizationForm.FormD);
            StringBuilder sb = new StringBuilder();

            foreach (char c in normalizedString)
            {
                if (c == '/')
                {
                    sb.Append(c); // allow '/'
                    continue;
                }

                //remove non-ascii-chars
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark && Regex.IsMatch(c.ToString(CultureInfo.InvariantCulture), @"[\u0000-\u007F]"))
                {
                    // Only letters, digits and spaces pass, so punctuation such as "-" is dropped:
                    // "A-B" gives "AB".
                    if (CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.UppercaseLetter || CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.LowercaseLetter || CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.DecimalDigitNumber || CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.SpaceSeparator)
                    {
                        sb.Append(c);
                    }
                }
            }

            // The second trim removes spaces exposed by dropped characters, so "- X" gives "X".
            return sb.ToString().Trim();
        }

        #endregion
    }
}
