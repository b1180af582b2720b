/*
 * Turns a DataTable into items pushed to an RSBContext. Top, Bottom and Horizontal push one item
 * per DataRow through ForEachColumn; Left, Right and Vertical push one item per DataColumn through
 * ForEachRow. Output names come first from the comma-separated headernames input read in the
 * constructor, then from a header row or column of the table, or from generated names. Each push
 * method can instead emit only the name list through PushTableColumns, and each pushed item
 * carries a label and an HTML table of its values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using FormulaEngine;

namespace MelmeTro.ExcelOps
{
    public class Range
    {
        private RSBContext _rsbContext;
        private DataTable _dt;
        private String[] _headerColumns;
        
        public Range(RSBContext ctx, DataTable dataTable)
        {
            _rsbContext = ctx;
            _dt = dataTable;

          SetHeaderList();
        }

        /// <summary>
        /// Split does not trim, so "a, b" yields "a" and " b"; an absent or empty input leaves no
        /// overrides.
        /// </summary>
        public void SetHeaderList()
        {
            string headers = _rsbContext.GetInput("headernames");
            if (string.IsNullOrEmpty(headers))
            {
                _headerColumns = new string[]{};
            }
            else
            {
              _headerColumns = headers.Split(',');
            }
        }

        /// <summary>
        /// Overrides fill the first positions. The rest come from the cells of the given row, or
        /// from the column names when row is -1, passed through ToIdentifier. Example: headernames
        /// "Code,Name" with length 4 gives Code, Name, then names from the third and fourth
        /// columns.
        /// </summary>
        public string[] GetColHeaders(int length, int row)
        {
            string[] colNames = new string[length];
            for (int i = 0; i < length; i++)
            {
              if (i < _headerColumns.Length)
              {
                  colNames[i] = _headerColumns[i];
              }
              else if (row != -1)
              {
                colNames[i] = GeneralHelper.ToIdentifier(_dt.Rows[row][i].ToString());
              }
              else
              { 
                colNames[i] = GeneralHelper.ToIdentifier(_dt.Columns[i].ColumnName);
              }
            }

            return colNames;
        }

        /// <summary>
        /// Same order as GetColHeaders, but the fallback reads column col of each row; with col -1
        /// the names are f1, f2 and so on.
        /// </summary>
        public string[] GetRowHeaders(int length, int col)
        {
            string[] rowNames = new string[length];
            for (int i = 0; i < length; i++)
            {
              if (i < _headerColumns.Length)
              {
                  rowNames[i] = _headerColumns[i];
              }
              else if (col != -1)
              {
                rowNames[i] = GeneralHelper.ToIdentifier(_dt.Rows[i][col].ToString());
              }
              else
              {
                rowNames[i] = "f" + (i + 1);
              }
            }

            return rowNames;
        }

        public void PushTop(bool headeronly)
        {
            int colLength = _dt.Columns.Count < 0 ? 0 : _dt.Columns.Count;
            string[] colNames = GetColHeaders(colLength, -1);

            if (headeronly)
            {
              PushTableColumns(_rsbContext, colNames);
              return;
            }

            // Each DataRow becomes one item; the names came from column names, so no row is used
            // up as a header.
            for (int col = 0; col < _dt.Rows.Count; col++)
            {
              ForEachColumn(colNames, _dt.Rows[col].ItemArray, col);
            }
        }

        /// <summary>
        /// A fixed Id entry typed int is pushed ahead of the names, so n names yield n + 1 items,
        /// each name typed string.
        /// </summary>
        public void PushTableColumns(RSBContext ctx, string[] columnNames)
        {
            string nameAttribute = "ColumnName";
            string typeAttribute = "DataType";

            ctx.SetOutput(nameAttribute, "Id");
            ctx.SetOutput(typeAttribute, "int");
            ctx.PushItem();

            for (int i = 0; i < columnNames.Length; i++)
            {
                ctx.SetOutput(nameAttribute, columnNames[i]);
                ctx.SetOutput(typeAttribute, "string");
                ctx.PushItem();
            }
        }

        public void PushBottom(bool headeronly)
        {
            int colLength = _dt.Columns.Count < 0 ? 0 : _dt.Columns.Count;
            // The last DataRow supplies the names and is left out of the loop; with 5 rows, row 4
            // names the outputs and rows 0 to 3 are pushed.
            int row = _dt.Rows.Count - 1;
            string[] colNames = GetColHeaders(colLength, row);

            if (headeronly)
            {
              PushTableColumns(_rsbContext, colNames);
              return;
            }

            for (int col = 0; col < _dt.Rows.Count - 1; col++)
            {
              ForEachColumn(colNames, _dt.Rows[col].ItemArray, col);
            }
        }

        public void PushHorizontal(string[] colNames, bool headeronly)
        {
            int colLength = _dt.Columns.Count < 0 ? 0 : _dt.Columns.Count;
            // A null colNames falls back to the DataTable column names; a caller-supplied array is
            // used as is.
            if (colNames == null)
            {
                colNames = GetColHeaders(colLength, -1);
            }

            if (headeronly)
            {
              PushTableColumns(_rsbContext, colNames);
              return;
            }

            for (int col = 0; col < _dt.Rows.Count; col++)
            {
              ForEachColumn(colNames, _dt.Rows[col].ItemArray, col);
            }
        }

        /// <summary>
        /// Passing -1 as row omits the Id output and the leading number cell. A column beyond
        /// colHeaders is written as colN, counted from 1. If SetOutput throws RSBException for a
        /// header name, the value is written again under colN.
        /// </summary>
        public void ForEachColumn(string[] colHeaders, Object[] itemArray, int row)
        {
            string rowNum = "Row " + (row + 1);
            string value = "";
            String htmlTipString = String.Empty;
            htmlTipString += "<table><tr>";

            if (row != -1)
            {
              htmlTipString += "<td>" + (row + 1) + "</td>";

              _rsbContext.SetOutput("Id", (row + 1).ToString());
            }

            for (int col = 0; col < _dt.Columns.Count; col++)
            {

                htmlTipString += "<td>";

                try
                {
                    value = itemArray[col].ToString();

                    if (colHeaders.Length >= col + 1)
                    {
                      _rsbContext.SetOutput(colHeaders[col], value);
                    }
                    else
                    {
                      _rsbContext.SetOutput("col" + (col + 1), value);
                    }
                }
                catch (RSBException)
                {
                  _rsbContext.SetOutput("col" + (col + 1), value);
                }      
                  // Each value is HTML-encoded before it goes into its tooltip cell, so markup in
                  // cell text is shown as text.
                  htmlTipString +=  System.Net.WebUtility.HtmlEncode(value) ;
                  htmlTipString += "</td>";
            }
            htmlTipString +=  "</tr></table>";
            _rsbContext.PushItem(rowNum, htmlTipString);
        }

        public void PushLeft(bool headeronly)
        {
            int rowLength = _dt.Rows.Count < 0 ? 0 : _dt.Rows.Count;
            // Column 0 supplies the names, so the loop starts at column 1; with 3 columns, items
            // Column 2 and Column 3 are pushed with Id 2 and 3.
            string[] rowNames = GetRowHeaders(rowLength, 0);

            if (headeronly)
            {
              PushTableColumns(_rsbContext, rowNames);
              return;
            }

            for (int col = 1; col < _dt.Columns.Count; col++)
            {
                List<string> itemArray = new List<string>();
                for (int row = 0; row < _dt.Rows.Count; row++)
                {
                    itemArray.Add(_dt.Rows[row][col].ToString());
                }
                ForEachRow(rowNames, itemArray.ToArray(), col);
            }
        }

        public void PushRight(bool headeronly)
        {
            int rowLength = _dt.Rows.Count < 0 ? 0 : _dt.Rows.Count;
            // The last column supplies the names and is skipped; the remaining columns are pushed
            // from index 0.
            int col = _dt.Columns.Count - 1;
            string[] rowNames = GetRowHeaders(rowLength, col);

            if (headeronly)
            {
              PushTableColumns(_rsbContext, rowNames);
              return;
            }

            for (int i = 0; i < _dt.Columns.Count - 1; i++)
            {
                List<string> itemArray = new List<string>();
                for (int j = 0; j < _dt.Rows.Count; j++)
                {
                    itemArray.Add(_dt.Rows[j][i].ToString());
                }
                ForEachRow(rowNames, itemArray.ToArray(), i);
            }
        }

        public void PushVertical(string[] rowNames, bool headeronly)
        {
            int rowLength = _dt.Rows.Count < 0 ? 0 : _dt.Rows.Count;
            if (rowNames == null)
            {
                // Without caller names or overrides, names are f1 through fn for n rows.
                rowNames = GetRowHeaders(rowLength, -1);
            }

            if (headeronly)
            {
              PushTableColumns(_rsbContext, rowNames);
              return;
            }

            for (int col = 0; col < _dt.Columns.Count; col++)
            {
                List<string> itemArray = new List<string>();
                for (int row = 0; row < _dt.Rows.Count; row++)
                {
                    itemArray.Add(_dt.Rows[row][col].ToString());
                }
                ForEachRow(rowNames, itemArray.ToArray(), col);
            }
        }

        /// <summary>
        /// Mirrors ForEachColumn for one column's values. The label is "Column n", fallback names
        /// are rowN, and the same RSBException retry applies.
        /// </summary>
        public void ForEachRow(string[] rowHeaders, string[] itemArray, int col)
        {
            string index = "Column " + (col + 1);
            string value = "";
            String htmlTipString = String.Empty;
            htmlTipString += "<table><tr>";


            if (col != -1)
            {
              htmlTipString += "<td>" + (col + 1) + "</td>";
              _rsbContext.SetOutput("Id", (col + 1).ToString());
            }
            for (int row = 0; row < itemArray.Length; row++)
            {
                try
                {
                    value = itemArray[row];
                    if (rowHeaders.Length >= row + 1)
                    {
                      _rsbContext.SetOutput(rowHeaders[row], value);
                    }
                    else
                    {
                      _rsbContext.SetOutput("row" + (row + 1), value);
                    }
                }
                catch (RSBException)
                {
                  _rsbContext.SetOutput("row" + (row + 1), value);
                }
                htmlTipString += System.Net.WebUtility.HtmlEncode(value) ;
            }
            htmlTipString += "</tr></table>";
            _rsbContext.PushItem(index, htmlTipString);
        }
    }
}
