/*
 * SQL Server CLR functions that score the similarity of two strings as a percentage from their
 * Levenshtein edit distance, ignoring case. PartialLevenShtein splits a haystack on a delimiter
 * and returns the best LevenShtein score of any word against the needle.
 */
namespace selleNex.CyletoGeo

{
    using selleNex.Utilities;
    using Microsoft.SqlServer.Server;
    using System;
    using System.Data.SqlTypes;
    using System.Json;

    using System.Linq;


    using Core.WebCalls.Utilities;
       
    public class CyletoGeo

    {
        [SqlFunction(IsDeterministic = true, IsPrecise = false)]
        public static SqlDouble LevenShtein(SqlString s1, SqlString s2)
        
        {
            if (s1.IsNull || s2.IsNull)
            {
                throw new ArgumentNullException();
            }

            string _s1 = s1.Value.ToUpper();
            string _s2 = s2.Value.ToUpper();

            int s1Len = _s1.Length;
            int s2Len = _s2.Length;
            int[,] matrix = new int[s1Len + 1, s2Len + 1];
            int cost = 0;
            
            // Two empty strings score 100. One empty string against a non-empty one scores 0.
            if (s1Len + s2Len == 0)
            {
                return 100;
            }
            if (s1Len == 0)
            {
                return 0;
            }
            if (s2Len == 0)
            {
                return 0;
            }

            // Row and column zero hold the cost of building a prefix from nothing, which is i
            // deletions or j insertions.
            for (int i = 0; i <= s1Len; i++)
            {
                matrix[i, 0] = i;
            }
            for (int j = 0; j <= s2Len; j++)
            {
                matrix[0, j] = j;
            }

            // calc levenshtein-distance

            for (int i = 1; i <= s1Len; i++)
            {
                for (int j = 1; j <= s2Len; j++)
                {
                    cost = (_s1[i - 1] == _s2[j - 1]) ? 0 : 1;

                    // Each cell takes the cheapest of a deletion, an insertion or a substitution.
                    // A substitution is free when the characters match.
                    matrix[i, j] = System.Math.Min(System.Math.Min(matrix[i - 1, j] + 1, matrix[i, j - 1] + 1), 
                        matrix[i - 1, j - 1] + cost);
                }
            }

            // The distance is scaled by the longer length: "KITTEN" against "SITTING" has distance
            // 3, so the score is (1 - 3/7) * 100 = 57.14.
            return System.Math.Round((1 - ((double)matrix[s1Len, s2Len] / System.Math.Max(s1Len, s2Len))) * 100, 2);
        }

        [SqlFunction(IsDeterministic = true, IsPrecise = false)]
        public static SqlDouble PartialLevenShtein(SqlString delimiter, SqlString haystack, SqlString needle)
        {
            if (haystack.IsNull)
            {
                return 0;
            }

            if (needle.IsNull)
            {
                return 0;
            }

            // Because the best score starts at 0, a haystack with no words after splitting returns
            // 0.
            SqlDouble maxPercent = 0;

            // Empty pieces between repeated delimiters are skipped. A null delimiter makes Value
            // throw SqlNullValueException.
            string[] words = haystack.Value.Split(new string[] {delimiter.Value}, StringSplitOptions.RemoveEmptyEntries);

            for (int i = 0; i < words.Length; i++)
            {
                SqlDouble percent = LevenShtein(words[i], needle);
                
                if (percent > maxPercent)
                {
                    maxPercent = percent;
                }

                // found perfect match
                if (maxPercent == 100)
                {
                    return maxPercent;
                }
            }

            return maxPercent;
        }
    }
}
