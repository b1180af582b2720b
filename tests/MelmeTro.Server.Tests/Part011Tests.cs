using System;
using System.IO;
using Microsoft.ReportingServices.DataProcessing;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part011Tests
    {
        // The report server loads the data extension by the type name InstallProvider registers
        // (Part007Tests), opens a workbook made by the Excel operations, runs a SELECT and reads its
        // rows and fields through the extension's reader, with a report parameter; a query the
        // provider rejects gives its error, and what the provider lacks (integrated security,
        // transactions) is refused.
        [Fact]
        public void ReportServerExtensionReadsTheRowsOfAWorkbook()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            try
            {
                Engine.Call("excelCreate", "file", file, "sheet", "Sheet1", "columnnames", "item,qty");
                Engine.Call("excelAppend", "file", file, "sheet", "Sheet1", "headerlocation", "TOP", "cell", "item", "value", "pen", "cell", "qty", "value", "3");
                Engine.Call("excelAppend", "file", file, "sheet", "Sheet1", "headerlocation", "TOP", "cell", "item", "value", "ink", "cell", "qty", "value", "5");

                Type type = Type.GetType("MelmeTro.SSRS.ExcelConnection,MelmeTro.Server", true);
                using (IDbConnectionExtension connection = (IDbConnectionExtension)Activator.CreateInstance(type))
                {
                    connection.SetConfiguration("");
                    connection.ConnectionString = "Excel File=" + file;
                    Assert.Throws<InvalidOperationException>(() => connection.IntegratedSecurity = true);
                    connection.IntegratedSecurity = false;
                    connection.Open();
                    IDbCommand command = connection.CreateCommand();
                    command.CommandType = CommandType.Text;
                    Assert.Throws<Exception>(() => command.CommandType = CommandType.StoredProcedure);
                    Assert.Throws<NotSupportedException>(() => command.Transaction);
                    command.CommandText = "SELECT item, qty FROM Sheet1";
                    using (IDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        Assert.Equal(2, reader.FieldCount);
                        Assert.Equal("item", reader.GetName(0));
                        Assert.Equal(1, reader.GetOrdinal("qty"));
                        Assert.True(reader.Read());
                        Assert.Equal("pen", reader.GetValue(0));
                        Assert.Equal(3, Convert.ToInt32(reader.GetValue(1)));
                        Assert.True(reader.Read());
                        Assert.Equal("ink", reader.GetValue(0));
                        Assert.False(reader.Read());
                    }
                    // The report designer asks for the fields alone.
                    using (IDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
                    {
                        Assert.Equal("qty", reader.GetName(1));
                    }
                    // A report parameter is added the way the report server adds it.
                    command.CommandText = "SELECT item FROM Sheet1 WHERE qty > @p1";
                    IDataParameter parameter = command.CreateParameter();
                    parameter.ParameterName = "@p1";
                    parameter.Value = 4;
                    command.Parameters.Add(parameter);
                    using (IDataReader reader = command.ExecuteReader(CommandBehavior.SingleResult))
                    {
                        Assert.True(reader.Read());
                        Assert.Equal("ink", reader.GetValue(0));
                        Assert.False(reader.Read());
                    }
                    command.CommandText = "SELEKT nothing";
                    Exception bad = Assert.Throws<System.Data.RSSBus.Excel.ExcelException>(() => command.ExecuteReader(CommandBehavior.SingleResult));
                    Assert.Contains("Unrecognized keyword: SELEKT", bad.Message);
                    Assert.Throws<NotImplementedException>(() => connection.BeginTransaction());
                    connection.Close();
                    connection.Close();
                }
            }
            finally { File.Delete(file); }
        }
    }
}
