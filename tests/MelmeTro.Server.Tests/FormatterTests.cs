using MelmeTro.Formatters;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class FormatterTests
    {
        [Fact]
        public void CalcEvaluatesWithPrecedenceAndComparisons()
        {
            Assert.Equal("7", Calc.Eval("1+2*3"));
            Assert.Equal("9", Calc.Eval("(1+2)*3"));
            Assert.Equal("true", Calc.Eval("2*3>5"));
        }

        [Fact]
        public void Atn2TakesNegativeCoordinates()
        {
            Assert.Equal("" + System.Math.Atan2(-1, -1), new Atn2Function().Format(new[] { "-1", "-1" }));
        }

        [Fact]
        public void DatePartsGiveMicrosecondsAndNanoseconds()
        {
            Assert.Equal("123456", new datename().Format(new[] { "microsecond", "2024-01-31 10:20:30.1234567" }));
            Assert.Equal("123456700", new datename().Format(new[] { "ns", "2024-01-31 10:20:30.1234567" }));
            Assert.Equal("123456", new datepart().Format(new[] { "mcs", "2024-01-31 10:20:30.1234567" }));
        }

        [Fact]
        public void Datetime2FromPartsScalesTheFractionToThePrecision()
        {
            Assert.Equal("2010-12-31 23:59:59.05", new datetime2fromparts().Format(new[] { "2010", "12", "31", "23", "59", "59", "5", "2" }));
        }

        [Fact]
        public void ExpOfLogGivesTheNumberBack()
        {
            Assert.Equal("20", new exp().Format(new[] { "" + System.Math.Log(20) }));
        }
    }
}
