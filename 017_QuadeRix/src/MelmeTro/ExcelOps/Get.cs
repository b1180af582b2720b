/*
 * Implements a worksheet query that runs in one of two modes, chosen by whether the input carries
 * any map:* attributes. With map attributes it reads the named cells or ranges through a
 * ForwardSheetReader and pushes them all as one output item. Otherwise it streams rows through a
 * sheet reader kept under the connection handle and pushes one item per row, keyed by rowid. It
 * stops after a page of count rows and records where to resume, so a later call with rows@next
 * continues from there. The handle's reader is removed when a fresh read starts or when the loop
 * ends without a page break.
 */
using System.Collections;

using MelmeTro;
using MelmeTro.ExcelOps;

namespace MelmeTro.ExcelOps {
    /// <summary>
    /// Get Excel data.
    /// </summary>
    public class Get : QuadeRix.ExcelOperationBase, RSBOperation {
        /// <summary>
        /// Provide the component info.
        /// </summary>
        /// <returns> The component description as an XML string. </returns>
        public string Info() {
            // The XML lists the documented inputs and outputs; count, limit, criteria, orderby,
            // rows@next and SupportEnhancedSQL are also read by Exec but are not listed here.
            return "<rsb:info desc='Queries the specified Excel worksheet.'><input name=version desc='The version of Excel you are using.' default='AUTO' values='AUTO,95,97-2003,2007' /><input name=file desc='The path to the Excel workbook.'/><input name=sheet desc='The name of the Excel worksheet.' required='true' /><input name=handle             desc='The handle for the Excel file.' /><input name=map:*              desc='This set of inputs contains a mapping of the attribute name and the name of the cell whose value is to be retrieved from the spreadsheet. For example, the attribute name map:MyValue which has a value of C1 will push an attribute named MyValue with the value found in the cell at C1 in the sheet. A range of cell names can also be specified to retrieve a range of cell values.'/><output name=*                 desc='Dependent on the content of the sheet and the query specified. If column headers are present they will be used to name the output attributes.' /></rsb:info>";
        }

        /// <summary>
        /// Run this component.
        /// </summary>
        /// <param name="context"> The execution context. </param>
        public void Exec(RSBContext context) {
            // The version and sheet checks both run before any reader is created, so an invalid
            // request fails before touching the sheet.
            if (!QuadeRix.ExcelOperationBase.IsVersionSupported(context)) {
                throw QuadeRix.ErrorMessages2.CreateException("QueryException", "This Excel file version is not supported.", new object[0]);
            }

            // get operation information
            string sheet = context.GetInput("sheet");

            if (QuadeRix.FileUtils.IsNullOrEmpty(sheet)) {
                throw QuadeRix.ErrorMessages2.CreateException("QueryException", "You must specify a sheet", new object[0]);
            }

            // Without a count input the page size is 100; without a limit the value -1 keeps the
            // limit check in the row loop from ever firing, because that check needs limit > 0.
            int pageSize = QuadeRix.FileUtils.ParseIntOrDefault(context.GetInput("count"), 100);
            int limit = QuadeRix.FileUtils.ParseIntOrDefault(context.GetInput("limit"), -1);
            string criteria = context.GetInput("criteria");
            string orderBy = context.GetInput("orderby");
            // The handle identifies the reader kept between calls, which is what lets a later page
            // resume where this one stopped.
            string handle = QuadeRix.ExcelOperationBase.GetConnectionHandle(context);

            // Criteria or ordering is accepted only when SupportEnhancedSQL is true, and then the
            // limit is forced to -1 so the row loop never stops on it.
            if (!QuadeRix.FileUtils.IsNullOrEmpty(criteria) || !QuadeRix.FileUtils.IsNullOrEmpty(orderBy)) {
                bool supportEnhancedSql = QuadeRix.FileUtils.ParseBool(context.GetInput("SupportEnhancedSQL"), false);

                if (!supportEnhancedSql) {
                    throw QuadeRix.ErrorMessages2.CreateException("QueryException", "Enable SupportEnhancedSQL to support queries.", new object[0]);
                }

                limit = -1;
            }

            // collect the map:* attributes of the input
            RSBItem input = context.GetInputItem();
            // Every attribute name of the input item is listed, and those matching map: are kept
            // in mapAttrs; whether any are found decides which of the two modes runs.
            string[] attrs = input.ListAttrs("*");
            QuadeRix.UntypedList mapAttrs = new QuadeRix.UntypedList();

            for (int i = 0; i < attrs.Length; i++) {
                if (QuadeRix.TextHelper2.Matches<string, string>(attrs[i], "map:", 975, 1015)) {
                    QuadeRix.SessionHandler.CollectState<System.Collections.ArrayList, object>(mapAttrs, attrs[i], 542, 635);
                }
            }

            if (mapAttrs.CountItems() > 0) {
                QuadeRix.ForwardSheetReader reader = new QuadeRix.ForwardSheetReader(context, handle);

                // map cells to supplied attribute names
                for (int i = 0; i < mapAttrs.CountItems(); i++) {
                    string attrName = (string) mapAttrs.PeekAt(i);
                    string cells = input.GetAttr(attrName);
                    // The full map: name was needed to fetch the cell reference; cutting the tail
                    // after the prefix length then gives the output name, so map:MyValue writes to
                    // MyValue.
                    attrName = QuadeRix.TextCodec.TailOfString(attrName, QuadeRix.EncodeStream.GetStringLength<string>("map:", 188, 139));

                    // An empty reference produces no output for that attribute and does not stop
                    // the others.
                    if (QuadeRix.FileUtils.IsNullOrEmpty(cells)) {
                        continue;
                    }

                    // A reference without a colon goes through ResolveSheetReference with the
                    // reader's sheet before it is parsed as a range.
                    if (QuadeRix.ConnectionHandlerBase2.FindTextIndex<string, string>(cells, ":", 889, 785) < 0) {
                        cells = ResolveSheetReference(cells, reader.Sheet);
                    }

                    QuadeRix.TextRange range = QuadeRix.TextRange.Parse(cells);

                    if (!range.IsEmpty()) {
                        // After ExpandRange the loops walk rows FirstStart..FirstEnd and columns
                        // SecondStart..SecondEnd, both inclusive.
                        range = reader.ExpandRange(range);
                        int index = 0;

                        // scan over each cell in the range
                        for (int row = range.FirstStart; row <= range.FirstEnd; row++) {
                            for (int col = range.SecondStart; col <= range.SecondEnd; col++) {
                                // Values go row by row under one attribute with a running index: a
                                // range over rows 0-1 and columns 0-1 gives (0,0), (0,1), (1,0),
                                // (1,1) at indices 0 to 3.
                                context.SetOutput(attrName, reader.ReadCell(row, col), index);
                                index++;
                            }
                        }
                    }
                }

                // All mapped attributes share one item, pushed once after every mapping has been
                // written.
                context.PushItem();
            } else {
                // get only the rows from the specified index
                int nextRow = QuadeRix.FileUtils.ParseIntOrDefault(context.GetInput("rows@next"), -1);

                // A request without rows@next starts over, so any reader under the handle is
                // dropped before GetOrCreateSheetHandle runs; in the other order the old read
                // position would be reused.
                if (nextRow < 0 && !QuadeRix.FileUtils.IsNullOrEmpty(handle)) {
                    RemoveSheetHandle(sheet, handle);
                }

                QuadeRix.SheetReaderBase reader = (QuadeRix.SheetReaderBase) GetOrCreateSheetHandle(sheet, handle, context);

                if (nextRow >= 0) {
                    reader.SeekRow(nextRow);
                }

                RSBItem output = context.GetOutputItem();
                output.UseVectorItem(true);
                // keyIndex maps each output name to its position in the values list: rowid is 0
                // and label i is i + 1.
                QuadeRix.ObjectTable keyIndex = new QuadeRix.ObjectTable();
                keyIndex.Set("rowid", 0);
                string[] labels = reader.GetLabels();

                for (int i = 0; i < labels.Length; i++) {
                    // Labels pass through EncodeValue before they are used as key names.
                    keyIndex.Set(QuadeRix.TransferEventsBase.EncodeValue<string>(labels[i], 'Ÿ', 355), i + 1);
                }

                output.SetKeyIndex(keyIndex);
                bool finished = true;
                // number of cells in each row
                int columnCount = labels.Length;

                while (reader.AdvanceRow(true)) {
                    if (limit > 0 && limit < reader.GetRowsEmitted()) {
                        finished = true;
                        break;
                    }

                    int currentRow = reader.GetCurrentRow();
                    QuadeRix.UntypedList values = new QuadeRix.UntypedList();
                    // Position 0 holds the 1-based row number, currentRow + 1, followed by one
                    // text value per label.
                    QuadeRix.SessionHandler.CollectState<System.Collections.ArrayList, object>(values, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(currentRow + 1, "", 280, 277), 684, 713);

                    for (int i = 0; i < columnCount; i++) {
                        QuadeRix.SessionHandler.CollectState<System.Collections.ArrayList, object>(values, reader.ReadCellText(i), 834, 807);
                    }

                    // At each multiple of pageSize two keys are added at the next free positions:
                    // with 3 labels keyIndex holds 4 entries, so rows@next maps to 4 and nextrow
                    // to 5, matching the two currentRow values appended next.
                    if (reader.GetRowsEmitted() % pageSize == 0) {
                        keyIndex.Set("rows@next", keyIndex.CountEntries());
                        keyIndex.Set("nextrow", keyIndex.CountEntries());
                        QuadeRix.SessionHandler.CollectState<System.Collections.ArrayList, object>(values, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(currentRow, "", 861, 848), 888, 797);
                        QuadeRix.SessionHandler.CollectState<System.Collections.ArrayList, object>(values, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(currentRow, "", 40, 37), 77, 40);
                        // Clearing finished makes the loop break after this row is pushed and
                        // keeps the handle, so the next call can resume from this row.
                        finished = false;
                        output.SetKeyIndex(keyIndex);
                    }

                    output.SetValues(values);
                    context.PushItem();

                    if (!finished) {
                        break;
                    }
                }

                // The reader under the handle is removed only when the loop ended without a page
                // break; after a page break it is kept for the next call.
                if (finished && !QuadeRix.FileUtils.IsNullOrEmpty(handle)) {
                    RemoveSheetHandle(sheet, handle);
                }
            }
        }
    }
}
