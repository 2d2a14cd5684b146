/*
 * Tests the fuzzy-matching string helpers: LevenShtein similarity as a percentage with two
 * decimals, PartialLevenShtein, which keeps the best-scoring word of a split text, and the Left
 * and NormalizeLocals extensions.
 */
using System.Data.SqlTypes;
using Core.WebCalls.Utilities;
using Xunit;

namespace BackEnd.Tests
{
    public class CyletoGeoTests
    {
        [Theory]
        [InlineData("ABC", "abd", 66.67)]
        [InlineData("", "", 100)]
        [InlineData("", "a", 0)]
        [InlineData("a", "", 0)]
        public void LevenShteinScoresSimilarity(string s1, string s2, double expected)
        {
            Assert.Equal(expected, selleNex.CyletoGeo.CyletoGeo.LevenShtein(s1, s2).Value);
        }

        [Fact]
        public void PartialLevenShteinTakesTheBestWord()
        {
            // The double space yields an empty word, but STRET against street needs one insertion
            // over six letters, 5 / 6 = 83.33, and that best word sets the score.
            Assert.Equal(83.33, selleNex.CyletoGeo.CyletoGeo.PartialLevenShtein(" ", "MAIN  STRET 5", "street").Value);
            Assert.Equal(0, selleNex.CyletoGeo.CyletoGeo.PartialLevenShtein(" ", SqlString.Null, "street").Value);
        }

        [Fact]
        public void StringUtilitiesCutAndNormalize()
        {
            Assert.Equal("abc", "abcdef".Left(3));
            Assert.Equal("ab", "ab".Left(3));
            Assert.Equal("MUELLER", " Müller ".NormalizeLocals());
            Assert.Equal("CAFEA/B 1", "Café-à/b 1".NormalizeLocals());
            Assert.Null("".NormalizeLocals());
        }
    }
}
