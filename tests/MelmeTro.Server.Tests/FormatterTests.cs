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
    }
}
