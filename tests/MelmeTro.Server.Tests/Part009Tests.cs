using MelmeTro;
using MelmeTro.Formatters;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part009Tests
    {
        // The engine calls a SQL-style formatter through RSBFormatter with the attribute's values.
        private static string Run(RSBFormatter formatter, params string[] values)
        {
            return formatter.Format(values, new string[0]);
        }

        [Fact]
        public void SqlDateFunctionsBuildAndReadTheRightParts()
        {
            Assert.Equal("15", Run(new Day(), "2024-03-15 10:20:00"));
            Assert.Equal("02/29/2024", Run(new datefromparts(), "2024", "2", "29"));
            Assert.Equal("2024-02-29", Run(new eomonth(), "2024-01-31", "1"));
            Assert.Equal("6", Run(new datepart(), "weekday", "2024-03-15"));
            Assert.Equal("60", Run(new datediff2(), "day", "2024-01-01", "2024-03-01"));
            Assert.Equal("0", Run(new isdate(), "2024-02-30"));
        }

        [Fact]
        public void SqlRoundRoundsToThePrecisionOrTruncates()
        {
            Assert.Equal("2.350", Run(new round2(), "2.345", "2"));
            Assert.Equal("1200.0", Run(new round2(), "1234.5", "-2"));
            Assert.Equal("2.340", Run(new round2(), "2.345", "2", "1"));
        }

        // An underscore in a PATINDEX pattern stands for exactly one character.
        [Fact]
        public void PatindexUnderscoreMatchesExactlyOneCharacter()
        {
            Assert.Equal("3", Run(new patindex(), "%a_c%", "xxabcxx"));
            Assert.Equal("0", Run(new patindex(), "%a_c%", "xxabbcxx"));
        }

        [Fact]
        public void SqlStringFunctionsRepeatQuoteAndTrim()
        {
            Assert.Equal("ababab", Run(new replicate(), "ab", "3"));
            Assert.Equal("[a]]b]", Run(new quotename(), "a]b"));
            Assert.Equal("a b", Run(new trim(), "  a b  "));
        }

        [Fact]
        public void AWrongArgumentGivesTheFormattersError()
        {
            RSBException e = Assert.Throws<RSBException>(() => Run(new datefromparts(), "2024", "x", "1"));
            Assert.Contains("Month is not a valid value.", e.Message);
            Assert.Throws<RSBException>(() => Run(new Day(), "2024-03-15", "2024-03-16"));
        }
    
        [Fact]
        public void TextAndMathFormattersCutPadStripAndCompute()
        {
            Assert.Equal("world", new substring().Format(new[] { "hello world" }, new[] { "6", "5" }));
            Assert.Equal("***ab", new rjust().Format(new[] { "ab" }, new[] { "5", "*" }));
            Assert.Equal("x y", new striphtml().Format(new[] { "<b>x</b> y" }, new string[0]));
            Assert.Equal("27", new pow().Format(new[] { "3" }, new[] { "3" }));
            Assert.Equal("7", new add().Format(new[] { "3" }, new[] { "4" }));
            Assert.Equal("true", new or().Format(new[] { "true" }, new[] { "no" }));
        }
    }
}
