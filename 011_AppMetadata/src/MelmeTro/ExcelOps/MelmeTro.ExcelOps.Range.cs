using System; 
using System.Collections.Generic; 
using System.Data; 
using System.Data.OleDb; 
using System.Data.SqlClient;
using System.Linq; 
using Microsoft.VisualBasic.FileIO; 
using RSBCSharpLib;
using App.Metadata; 

namespace MelmeTro.ExcelOps 
{
    /// <summary>
    /// Represents an Excel range.
    /// </summary>
    public class Range 
    {
        /// <summary>
        /// The <see cref="RSBContext" /> object for the operation.
        /// </summary>
        private RSBContext context;

        /// <summary>
        /// The base <see cref="DataTable" /> to populate the range.
        /// </summary>
        private DataTable dataTable; 

        /// <summary>
        /// The given headers for each column and row. If this is empty, then the 
        /// <see cref="Range" /> will create the names. 
        /// </summary>
        private string[] headerList; 

        /// <summary>
        /// Initializes a new <see cref="Range" /> class.
        /// </summary>
        /// <param name="ctx">The <see cref="RSBContext" /> object for the operation.</param>
        /// <param name="dataTable">The <see cref="DataTable" /> containing the data.</param>
        public Range(RSBContext ctx, DataTable dataTable) 
        {
            this.context = ctx; 
            this.dataTable = dataTable;
            this.SetHeaderList(); 
        }

        /// <summary>
        /// Sets the given header list.
        /// </summary>
        public void SetHeaderList() 
        {
            // A comma-separated list; entries are used exactly as split, so spaces around commas
            // stay in the names.
            string headers = context.GetInput("headernames"); 
            if (String.IsNullOrEmpty(headers)) 
            {
                headerList = new string[0]; 
            }
            else 
            {
                this.headerList = headers.Split(','); 
            }
        }

        /// <summary>
        /// Gets the column headers for the given range.
        /// </summary>
        /// <param name="length">The number of headers to retrieve.</param>
        /// <param name="row">The row to look in for headers. If -1, defaults to the actual header row.</param>
        /// <returns>The column headers for the range.</returns>
        public string[] GetColHeaders(int length, int row) 
        {
            // Explicit header names win by position; only positions beyond the supplied list fall
            // back to sheet data or column names.
            string[] headerName = new string[length]; 
            for (int i = 0; i < length; i++) 
            {
                if (i < this.headerList.Length) 
                {
                    headerName[i] = this.headerList[i]; 
                }
                else if (row != -1) 
                {
                    // Reads header text from the given row, so the row must exist and each column
                    // index below length must be valid.
                    headerName[i] = Utility.ToSafeIdentifier(dataTable.Rows[row][i].ToString());   
                }
                else 
                {
                    headerName[i] = Utility.ToSafeIdentifier(dataTable.Columns[i].ColumnName); 
                }
            }
            return headerName; 
        }

        /// <summary>
        /// Gets the row headers for the given range.
        /// </summary>
        /// <param name="length">The number of headers to retrieve.</param>
        /// <param name="col">The column to look in for headers. If -1, defaults to the actual header row.</param>
        /// <returns>The row headers for the range.</returns>
        public string[] GetRowHeaders(int length, int col) 
        {
            // Same precedence as column headers, but taken down a column instead of across a row.
            string[] headerName = new string[length]; 
            for (int i = 0; i < length; i++) 
            {
                if (i < this.headerList.Length) 
                {
                    headerName[i] = this.headerList[i]; 
                }
                else if (col != -1) 
                {
                    // Uses index i as the row, so length must not exceed the number of rows.
                    headerName[i] = Utility.ToSafeIdentifier(dataTable.Rows[i][col].ToString()); 
                }
                else 
                {
                    // With no header column, rows are named f1, f2 and so on, one-based.
                    headerName[i] = "f" + (i + 1); 
                }
            }
            return headerName; 
        }
        
        /// <summary>
        /// Reads a top list range.
        /// </summary>
        /// <param name="headeronly">A value indicating whether or not to only push the header names.</param>
        public void PushTop(bool headeronly) 
        {
            // Columns.Count is never negative, so this always equals the count.
            int length = (dataTable.Columns.Count < 0) ? 0 : dataTable.Columns.Count;      
            string[] columnNames = GetColHeaders(length, -1); 
            if (headeronly) 
            {
                // In header-only mode only the schema rows are pushed, with no data.
                this.PushTableColumns(context, columnNames); 
            }
            else 
            {
                for (int i = 0; i < dataTable.Rows.Count; i++) 
                {
                    this.ForEachColumn(columnNames, dataTable.Rows[i].ItemArray, i); 
                }
            }
        }

        /// <summary>
        /// Pushes the names of the columns into the context.
        /// </summary>
        /// <param name="ctx">The <see cref="RSBContext" /> object for the operation.</param>
        /// <param name="columnNames">The array of column names.</param>
        public void PushTableColumns(RSBContext ctx, string[] columnNames) 
        {
            string nameValue = "ColumnName"; 
            string dataValue = "DataType"; 

            // An Id column of type int is always listed first, matching the Id output set per row
            // or column.
            ctx.SetOutput(nameValue, "Id"); 
            ctx.SetOutput(dataValue, "int"); 
            ctx.PushItem(); 
            
            for (int i = 0; i < columnNames.Length; i++) 
            {
                ctx.SetOutput(nameValue, columnNames[i]); 
                // Every data column is reported as string regardless of cell content.
                ctx.SetOutput(dataValue, "string"); 
                ctx.PushItem(); 
            }

        }

        /// <summary>
        /// Reads a bottom list range, whose headers are in the last row.
        /// </summary>
        /// <param name="headeronly">A value indicating whether or not to just push the headers.</param>
        public void PushBottom(bool headeronly) 
        {
            int length = (dataTable.Columns.Count < 0) ? 0 : dataTable.Columns.Count;
            // The last row holds the headers; on an empty table this is -1, which GetColHeaders
            // treats as "use column names".
            int row = dataTable.Rows.Count - 1; 
            string[] columnNames = this.GetColHeaders(length, row); 
            if (headeronly) 
            {
                this.PushTableColumns(context, columnNames); 
            }
            else 
            {
                // Stops before the last row so the header row is not pushed as data.
                for (int i = 0; i < dataTable.Rows.Count - 1; i++) 
                {
                    this.ForEachColumn(columnNames, dataTable.Rows[i].ItemArray, i); 
                }
            }
        }

        /// <summary>
        /// Pushes a horizontal range.
        /// </summary>
        /// <param name="colNames">The headers of the columns.</param>
        /// <param name="headeronly">A value indicating whether or not to just push the headers.</param>
        public void PushHorizontal(string[] colNames, bool headeronly) 
        {
            int length = (dataTable.Columns.Count < 0) ? 0 : dataTable.Columns.Count;  
            if (colNames == null) 
            {
                colNames = GetColHeaders(length, -1); 
            }

            if (headeronly) 
            {
                this.PushTableColumns(context, colNames); 
            } 
            else 
            {
                for (int i = 0; i < dataTable.Rows.Count; i++) 
                {
                    this.ForEachColumn(colNames, dataTable.Rows[i].ItemArray, i); 
                }
            }
        }

        /// <summary>
        /// Handles a column in the given range. 
        /// </summary>
        /// <param name="colHeaders">The headers of the columns.</param>
        /// <param name="itemArray">The data by column.</param>
        /// <param name="row">The row to set the column value at.</param>
        public void ForEachColumn(string[] colHeaders, object[] itemArray, int row) 
        {
            // Row names are one-based: row 0 becomes "Row 1".
            string rowName = "Row " + (row + 1) + ""; 
            string value = "";
            String document = "<table><tr>"; 
            // A row of -1 means no position, so no Id output or leading cell is written.
            if (row != -1) 
            {
                document += "<td>" + (row + 1) + "</td>";
                context.SetOutput("Id", (row + 1).ToString()); 
            }                
            
            for (int i = 0; i < dataTable.Columns.Count; i++) 
            {
                document += "<td>"; 
                try 
                {
                    value = itemArray[i].ToString(); 
                    // Columns beyond the supplied headers get positional names col1, col2 and so
                    // on.
                    if (colHeaders.Length >= i + 1) 
                    {
                        context.SetOutput(colHeaders[i], value); 
                    }
                    else 
                    {
                        context.SetOutput("col" + (i+1), value); 
                    }
                }
                
                catch (RSBException) 
                {
                    context.SetOutput("col" + (i+1), value); 
                }
                
                document += System.Net.WebUtility.HtmlEncode(value); 
                document += "</td>"; 
            }
            
            document += "</tr></table>"; 
            context.PushItem(rowName, document); 
        }

        /// <summary>
        /// Reads a left named range. 
        /// </summary>
        public void PushLeft(bool headeronly) 
        {
            int length = (dataTable.Rows.Count < 0) ? 0 : dataTable.Rows.Count;    
            // Column 0 holds the row headers, so data columns start at 1 below.
            string[] rowNames = GetRowHeaders(length, 0); 
            if (headeronly) 
            {
                this.PushTableColumns(context, rowNames); 
            }
            else 
            {
                // Starting at 1 skips the header column; Id then counts from 2 for the first data
                // column.
                for (int i = 1; i < dataTable.Columns.Count; i++) 
                {
                    var row = new List<string>(); 
                    for (int kk = 0; kk < dataTable.Rows.Count; kk++) 
                    {
                        row.Add(dataTable.Rows[kk][i].ToString()); 
                    }
                    
                    this.ForEachRow(rowNames, row.ToArray(), i); 
                }
            }
        }          

        /// <summary>
        /// Pushes the right range.
        /// </summary>
        /// <param name="headeronly">A value indicating whether or not to just push the headers.</param>
        public void PushRight(bool headeronly) 
        {
            int length = dataTable.Rows.Count < 0 ? 0 : dataTable.Rows.Count;    
            // The last column holds the row headers; on an empty table this is -1, the "generate
            // names" value.
            int col = dataTable.Columns.Count - 1; 
            string[] rowNames = GetRowHeaders(length, col); 
            if (headeronly) 
            {
                this.PushTableColumns(context, rowNames); 
            }
            else 
            {
                // Stops before the last column so the headers are not pushed as data.
                for (int i = 0; i < dataTable.Columns.Count - 1; i++) 
                {
                    var row = new List<string>(); 
                    for (int kk = 0; kk < dataTable.Rows.Count; kk++) 
                    {
                        row.Add(dataTable.Rows[kk][i].ToString()); 
                    }
                    
                    this.ForEachRow(rowNames, row.ToArray(), i); 
                }
            }
        }
        
        /// <summary>
        /// Pushes each column as one item, using given row names or generated f1, f2... names when
        /// null.
        /// </summary>
        public void PushVertical(string[] rowNames, bool headeronly) 
        {
            int length = (dataTable.Rows.Count < 0) ? 0 : dataTable.Rows.Count;   
            if (rowNames == null) 
            {
                rowNames = GetRowHeaders(length, -1); 
            }            
            
            if (headeronly) 
            {
                this.PushTableColumns(context, rowNames); 
            }
            else 
            {
                for (int i = 0; i < dataTable.Columns.Count; i++) 
                {
                 var row = new List<string>(); 
                    for (int kk = 0; kk < dataTable.Rows.Count; kk++) 
                    {
                        row.Add(dataTable.Rows[kk][i].ToString()); 
                    }
                    
                    this.ForEachRow(rowNames, row.ToArray(), i); 
                }
            }
        }

        /// <summary>
        /// Handles a row in the given range. 
        /// </summary>
        /// <param name="rowHeaders">The headers of the rows.</param>
        /// <param name="itemArray">The data by row.</param>
        /// <param name="col">The column of the row the data is being brought from.</param>
        public void ForEachRow(string[] rowHeaders, string[] itemArray, int col) 
        {
            // Column names are one-based: column 0 becomes "Column 1".
            string colName = "Column " + (col + 1) + ""; 
            string value = "";
            String document = "<table><tr>"; 
            if (col != -1) 
            {
                document += "<td>" + (col + 1) + "</td>";
                context.SetOutput("Id", (col + 1).ToString()); 
            }
            
            for (int i = 0; i < itemArray.Length; i++) 
            {
                try 
                {
                    value = itemArray[i]; 
                    if (rowHeaders.Length >= i + 1) 
                    {
                        context.SetOutput(rowHeaders[i], value); 
                    }
                    else 
                    {
                        context.SetOutput("row" + (i+1), value); 
                    }
                }                
                catch (RSBException) 
                {
                    context.SetOutput("row" + (i+1), value); 
                }
                
                // Values are appended without cell separators, unlike ForEachColumn.
                document += System.Net.WebUtility.HtmlEncode(value);                 
            }
            
            document += "</tr></table>"; 
            context.PushItem(colName, document); 
        }                
    }
}
