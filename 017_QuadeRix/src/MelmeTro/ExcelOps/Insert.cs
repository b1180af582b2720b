using MelmeTro;
using QuadeRix;
using System.Runtime.InteropServices;

namespace MelmeTro.ExcelOps
{
    /// <summary>
    /// Appends one record to a worksheet: resolves the target row, then writes the cell#/value#
    /// inputs into it.
    /// </summary>
    public class Insert : ExcelOperationBase, RSBOperation
    {
        public string Info()
        {
            const string info = @"<rsb:info desc='Append a record to an Excel sheet.'>
<input name=version desc='The version of Excel you are using.' default='AUTO' values='AUTO,95,97-2003,2007' />
<input name=file desc='The path to the Excel workbook.'/>
<input name=sheet desc='The name of the Excel worksheet.' required='true' />
<input name=handle          desc='The handle for the Excel file.' />
<input name=headerlocation  desc='Location of the column headers.' default='NONE'/>
<input name=RowId           desc='The index of the row appended to the document.' default=''/>
<input name=cell#           desc='The cells you want to update.' required='true'/>
<input name=value#          desc='The values you want to set to the range.' default='' required='true'/>
<input name=dataType#       desc='The data types you want to set to the range.' />
<input name=allowformula    desc='If true, the cell value that starts with an equals sign (=) will be treated as formula.' default='true'/>
<input name=recalculate     desc='If true, the cell formulas that depend on the changed cells will be recalculated. If not, they will be calculated on the first opening in Excel.' default='true'/>
<input name=ignorecalcerror desc='If IgnoreCalcError is set to True any errors that occur due to formula calculation will be ignored. If this happens the formula result may be unreliable but other data will be accurate.' default='false' />
<input name=logfile         desc='The log file used to log any errors that occurred during the calculation.' default='' />
<input name=CloseFile       desc='Indicates whether to close the file now or wait until the connection is closed.' />
<output name=sheet          desc='The name of the Excel worksheet updated.'/>
<output name=RowId          desc='The index of the row appended to the document'/>
</rsb:info>";
            return info;
        }

        public void Exec(RSBContext ctx)
        {
            // Version check comes first, so an unsupported file fails before any workbook is
            // opened.
            if (IsVersionSupported(ctx))
            {
                object vsheetobj = ctx.GetInput("sheet");
                // Sheet is required; an empty or null name is rejected before a workbook is
                // touched.
                if (FileUtils.IsNullOrEmpty(vsheetobj as string))
                {
                    throw ErrorMessages2.CreateException("AppendException", "You must specify a sheet", new object[0]);
                }

                // Third argument true differs from the read-only operations, which pass false;
                // CloseFile defaults to false, keeping the file open until the connection closes.
                ExcelSession vapp = GetWorkbook(ctx, GetConnectionHandle(ctx), true, FileUtils.ParseBool(ctx.GetInput("CloseFile"), false));

                // Must run before LoadSelectedSheet, which loads whichever sheet this call
                // selected.
                object vactualsheet = ParseSheetName(vsheetobj as string, vapp as ExcelSession);
                vapp.LoadSelectedSheet();

                object rowid = ctx.GetInput("RowId");
                object headerlocation = ParseHeaderLocation(ctx.GetInput("headerlocation"));
                int irow = 0;

                // An explicit RowId takes priority over appending after the current last row.
                if (!FileUtils.IsNullOrEmpty((string)rowid))
                {
                    // RowId is 1-based on input and 0-based internally, so "1" becomes 0 and "0"
                    // or a negative value fails the check below.
                    irow = FileUtils.ParseIntOrThrow(rowid as string) - 1;
                    if (irow < 0)
                    {
                        throw ErrorMessages2.CreateException("AppendException", "The RowId [{0}] is invalid.", new[] { (string)rowid });
                    }
                    // With headers on the left or vertical the record runs along a row, otherwise
                    // it runs down a column, so the range setter differs.
                    switch ((HeaderLocation)headerlocation)
                    {
                        case HeaderLocation.Left: case HeaderLocation.Vertical:
                            vapp.SetRowRange(irow, 1);
                            break;
                        case HeaderLocation.Top: case HeaderLocation.None:
                            vapp.SetColumnRange(irow, 1);
                            break;
                    }
                }
                else
                {
                    // Without a RowId, the target is the sheet range merged with the used
                    // dimension, so the append lands after existing data.
                    TextRange targetRange = MergeRanges(TextRange.Parse((string)vactualsheet), TextRange.Parse(((ExcelSession)vapp).GetDimension()));

                    switch ((HeaderLocation)headerlocation)
                    {
                        case HeaderLocation.Left: case HeaderLocation.Vertical:
                            // SecondEnd + 1 is the first free index after the data; for example an
                            // end of 9 appends at 10.
                            irow = ((TextRange)targetRange).SecondEnd + 1;
                            ((ExcelSession)vapp).SetRowRange(irow, 1);
                            break;
                        case HeaderLocation.Top: case HeaderLocation.None:
                            irow = ((TextRange)targetRange).FirstEnd + 1;
                            ((ExcelSession)vapp).SetColumnRange(irow, 1);
                            break;
                    }
                }

                // The resolved sheet name and row are passed on so the cells are written at the
                // position chosen above.
                WriteCells(vapp, ctx, (string)vactualsheet, irow);
            }
            else
            {
                throw ErrorMessages2.CreateException("AppendException", "This Excel file version is not supported.", new object[0]);
            }
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct IndexBuffer
        {
            internal uint[] Items;
        }
    }
}
