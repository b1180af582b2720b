/*
 * Describes a worksheet's columns as a schema: one item for a generated RowId key, then one item
 * per sheet column with its name, internal label and data type. Column names come from headernames
 * by position, then from a header row read from the sheet, then from the reader's labels. Types
 * start as Text and are refined according to typedetectionscheme, either from the reader's type
 * for one row, by scanning up to rowScandepth rows, or not at all. The reader is closed before the
 * schema items are pushed.
 */
using MelmeTro;

namespace MelmeTro.ExcelOps {
    /// <summary>
    /// Describe Excel data.
    /// </summary>
    public class GetHeader : QuadeRix.ExcelOperationBase, RSBOperation {
        /// <summary>
        /// Provide the component info.
        /// </summary>
        /// <returns> The component description as an XML string. </returns>
        public string Info() {
            return "<rsb:info desc='Describe the specified Excel worksheet.'><input name=version desc='The version of Excel you are using.' default='AUTO' values='AUTO,95,97-2003,2007' /><input name=file desc='The path to the Excel workbook.'/><input name=sheet desc='The name of the Excel worksheet.' required='true' /><input name=handle               desc='The handle for the Excel file.' /><input name=headerlocation       desc='Location of the column headers.' default='NONE'/><input name=headernames          desc='Comma-delimited list of column or row headers that you want to use (i.e. firstName, lastName).'/><input name=recalculate          desc='If true, recalculate the formulas and save the results before returning values.' default='true'/><input name=Ignorecalcerror      desc='If ignorecalcerror is set to True any errors that occur due to formula calculation will be ignored. If this happens the formula result may be unreliable but other data will be accurate.' default='false' /><input name=logfile              desc='The log file used to log any errors that occurred during the calculation.' default='' /><input name=typedetectionscheme  desc='The schema to detect the data type.' default='' /><input name=rowScandepth         desc='The row scan depth.' /><output name=*                   desc='Dependent on the content of the sheet and the range specified.'/><output name=meta:row            desc='The index of the row in the Excel document.'/></rsb:info>";
        }

        /// <summary>
        /// Run this component.
        /// </summary>
        /// <param name="context"> The execution context. </param>
        public void Exec(RSBContext context) {
            if (!QuadeRix.ExcelOperationBase.IsVersionSupported(context)) {
                throw QuadeRix.ErrorMessages2.CreateException("GetException", "This Excel file version is not supported.", new object[0]);
            }

            // get operation information
            string sheet = context.GetInput("sheet");

            if (QuadeRix.FileUtils.IsNullOrEmpty(sheet)) {
                throw QuadeRix.ErrorMessages2.CreateException("GetExceptions", "You must specify a sheet", new object[0]);
            }

            // scanDepth encodes the scheme: 0 skips detection, a positive value scans that many
            // rows, and a negative value takes the types from a single row; with no scheme or an
            // unrecognized one it stays -1.
            int scanDepth = -1;
            string scheme = context.GetInput("typedetectionscheme");

            if (!QuadeRix.FileUtils.IsNullOrEmpty(scheme)) {
                scheme = QuadeRix.TransferEventsBase.EncodeValue<string>(scheme, 'Ĥ', 319);

                if (QuadeRix.TextHelper2.Matches<string, string>(scheme, "none", 905, 958)) {
                    scanDepth = 0;
                } else if (QuadeRix.TextHelper2.Matches<string, string>(scheme, "rowscan", 726, 737)) {
                    // Under rowscan, a missing rowScandepth also yields -1 and so falls into the
                    // single-row case.
                    scanDepth = QuadeRix.FileUtils.ParseIntOrDefault(context.GetInput("rowScandepth"), -1);
                } else if (QuadeRix.TextHelper2.Matches<string, string>(scheme, "columnformat", 109, 90)) {
                    scanDepth = -1;
                }
            }

            string[] headerNames = new string[0];
            string names = context.GetInput("headernames");

            if (!QuadeRix.FileUtils.IsNullOrEmpty(names)) {
                headerNames = QuadeRix.FileUtils.SplitByString(names, ",");
            }

            QuadeRix.ExcelOperationBase.HeaderLocation location = ParseHeaderLocation(context.GetInput("headerlocation"));
            // get the document in headers mode and select the worksheet
            QuadeRix.SheetReaderBase reader;

            // Vertical or Left header locations use a ForwardSheetReader; every other location
            // uses a CachedSheetReader.
            if (location == QuadeRix.ExcelOperationBase.HeaderLocation.Vertical || location == QuadeRix.ExcelOperationBase.HeaderLocation.Left) {
                reader = new QuadeRix.ForwardSheetReader(context, QuadeRix.ExcelOperationBase.GetConnectionHandle(context));
            } else {
                reader = new QuadeRix.CachedSheetReader(context, QuadeRix.ExcelOperationBase.GetConnectionHandle(context));
            }

            // All three per-column sizes come from GetRowCount, which here serves as the number of
            // columns being described.
            string[] columns = new string[reader.GetRowCount()];
            // default the DataType to STRING
            QuadeRix.ExcelOperationBase.CellValueType[] types = new QuadeRix.ExcelOperationBase.CellValueType[reader.GetRowCount()];
            int columnCount = reader.GetRowCount();
            string[] labels = (string[]) reader.GetLabels();

            // The sheet's cells are read as names only when the reader's header location is 0 or
            // Left, a row can be advanced, and the reader then reports IsAtEnd.
            if (((int) reader.GetHeaderLocation() == 0 || reader.GetHeaderLocation() == QuadeRix.ExcelOperationBase.HeaderLocation.Left) && reader.AdvanceRow(true)) {
                if (reader.IsAtEnd()) {
                    for (int i = 0; i < columnCount; i++) {
                        columns[i] = reader.ReadCellText(i);
                    }
                }
            }

            // get the field names specified in the query or the column headers from the sheet
            for (int i = 0; i < columnCount; i++) {
                // Names are layered: headernames win by position, then any sheet header, then
                // labels; with headernames a,b and three columns, the third keeps its sheet or
                // label name.
                if (i < headerNames.Length) {
                    columns[i] = headerNames[i];
                }

                if (QuadeRix.FileUtils.IsNullOrEmpty(columns[i])) {
                    columns[i] = labels[i];
                }

                // Every column starts as Text, which is what the none scheme leaves in place.
                types[i] = QuadeRix.ExcelOperationBase.CellValueType.Text;
            }

            bool firstScan = true;

            // A negative depth advances one row and asks the reader for each column's type from
            // that row.
            if (scanDepth < 0) {
                reader.AdvanceRow(true);

                for (int i = 0; i < columnCount; i++) {
                    types[i] = reader.GetCellTypeByRow(i);
                }
            }

            // The first scanned row assigns types from its non-empty cells, and on later rows a
            // column whose type differs drops to Text for good. Columns empty on the first row
            // stay Text and are skipped from then on, as are columns already dropped.
            while (scanDepth > 0 && reader.AdvanceRow(true)) {
                scanDepth--;

                for (int i = 0; i < columnCount; i++) {
                    if (!firstScan && types[i] == QuadeRix.ExcelOperationBase.CellValueType.Text) {
                        continue;
                    }

                    if (!QuadeRix.FileUtils.IsNullOrEmpty(reader.ReadCellText(i))) {
                        QuadeRix.ExcelOperationBase.CellValueType type = reader.GetCellType(i);

                        if (firstScan) {
                            types[i] = type;
                        } else if (types[i] != type) {
                            types[i] = QuadeRix.ExcelOperationBase.CellValueType.Text;
                        }
                    }
                }

                firstScan = false;
            }

            // The reader is closed once detection ends, since the output below needs only the
            // collected names and types.
            reader.Close();
            // increase the column range to include the primary key column RowId
            string[] allColumns = new string[columns.Length + 1];
            allColumns[0] = "RowId";
            QuadeRix.ArrayUtil.A(columns, 0, allColumns, 1, columns.Length);
            allColumns = DistinctHeaders(allColumns);
            QuadeRix.ArrayUtil.A(allColumns, 1, columns, 0, columns.Length);
            // The key item is pushed first and describes RowId as a read-only int primary key.
            context.SetOutput("ColumnName", "RowId");
            context.SetOutput("InternalColumnName", "RowId");
            context.SetOutput("SystemDataType", "int");
            context.SetOutput("IsKey", "true");
            context.SetOutput("IsReadOnly", "true");
            context.SetOutput("Description", "The auto generated primary key of the table");
            context.PushItem();

            for (int i = 0; i < columns.Length; i++) {
                context.SetOutput("ColumnName", columns[i]);
                // InternalColumnName keeps the reader's label even when ColumnName came from
                // headernames or the header row.
                context.SetOutput("InternalColumnName", labels[i]);
                context.SetOutput("SystemDataType", GetTypeName(types[i]));
                context.SetOutput("IsKey", "false");
                context.SetOutput("IsReadOnly", "false");
                context.SetOutput("Description", "The column is auto generated and mapped to a column in the worksheet");
                context.PushItem();
            }
        }
    }
}
