using System;
using System.Data;
using System.Data.RSSBus.Excel;
using System.Web.UI;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part004Tests
    {
        // The web data source selects the rows of a workbook through the Excel provider, whatever
        // provider name the page would give.
        [Fact]
        public void DataSourceSelectsThroughTheExcelProvider()
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                Engine.Call("excelCreate", "file", file, "sheet", "Sheet1", "columnnames", "item,qty");
                Engine.Call("excelAppend", "file", file, "sheet", "Sheet1", "headerlocation", "TOP", "cell", "item", "value", "pen", "cell", "qty", "value", "3");
                ExcelDataSource source = new ExcelDataSource();
                source.ConnectionString = "Excel File=" + file;
                source.SelectCommand = "SELECT item FROM Sheet1";
                DataView rows = (DataView)source.Select(DataSourceSelectArguments.Empty);
                Assert.Equal(1, rows.Count);
                Assert.Equal("pen", rows[0]["item"]);
                Assert.Throws<InvalidOperationException>(() => source.ProviderName = "System.Data.SqlClient");
            }
            finally
            {
                System.IO.File.Delete(file);
            }
        }
    }
}
