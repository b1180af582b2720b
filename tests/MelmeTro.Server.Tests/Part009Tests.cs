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
        public void DayReturnsTheDayOfTheMonthAndRejectsAWrongArgumentCount()
        {
            Assert.Equal("15", Run(new Day(), "2024-03-15 10:20:00"));
            Assert.Throws<RSBException>(() => Run(new Day(), "2024-03-15", "2024-03-16"));
        }
    }
}
