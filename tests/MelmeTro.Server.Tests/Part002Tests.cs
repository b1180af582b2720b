using System.Data.RSSBus.Excel;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part002Tests
    {
        [Fact]
        public void ComparerMatchesConnectionsThatDifferOnlyInCaseOrUnlistedProperties()
        {
            ExcelConnectionEquivalencyComparer comparer = new ExcelConnectionEquivalencyComparer();
            Assert.True(comparer.Equals(@"Excel File=C:\Data.xlsx;Header=true;Timeout=5", @"excel file=c:\data.XLSX;HEADER=True"));
            Assert.False(comparer.Equals(@"Excel File=C:\Data.xlsx;Header=true", @"Excel File=C:\Data.xlsx;Header=false"));
            Assert.False(comparer.Equals(@"Excel File=C:\a.xlsx", @"Excel File=C:/a.xlsx"));
        }
    }
}
