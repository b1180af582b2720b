using MelmeTro;
using QuadeRix;

namespace MelmeTro.ExcelOps
{
    /// <summary>
    /// Emits one item per worksheet and, on request, one per named range.
    /// </summary>
    public class ListSheets : ExcelOperationBase, RSBOperation
    {
        public string Info()
        {
            const string info = @"<rsb:info desc='Lists the worksheets in a specified Excel workbook.'>
<input name=version desc='The version of Excel you are using.' default='AUTO' values='AUTO,95,97-2003,2007' />
<input name=file desc='The path to the Excel workbook.'/>
<input name=handle               desc='The handle for the Excel file.'/>
<output name=sheet               desc='The name of the Excel worksheet. Note that the name ends with $. This is not required when specifying worksheet names to other operations.' required=true/>
</rsb:info>";
            return info;
        }

        public void Exec(RSBContext ctx)
        {
            if (IsVersionSupported(ctx))
            {
                // Opens without the flag Insert passes and falls back to a new workbook when no
                // handle or file resolves.
                ExcelSession vapp = GetWorkbook(ctx, GetConnectionHandle(ctx), false, false);
                if (vapp == null)
                {
                    vapp = CreateWorkbook(ctx);
                }

                bool vincludecustomnames = FileUtils.ParseBool(ctx.GetInput("includecustomnames"), false);

                // Each pass selects index i and reports that sheet's name as one output item.
                for (int i = 0, loopTo = ((ExcelSession)vapp).GetRowCount() - 1; i <= loopTo; System.Threading.Interlocked.Increment(ref i))
                {
                    ((ExcelSession)vapp as ExcelSession).SetStartRow(i);
                    ctx.SetOutput("sheet", (vapp as ExcelSession).GetActiveSheetName());
                    ctx.PushItem();
                }

                if (vincludecustomnames)
                {
                    object customnames = ((ExcelSession)vapp).GetNamedRangeList();
                    if (!FileUtils.IsNullOrEmpty((string)customnames))
                    {
                        // Named ranges come as "name=value" pairs joined by ';'; an empty or null
                        // list produces no extra items.
                        var names = FileUtils.SplitByString(customnames as string, ";");

                        for (int i = 0, loopTo1 = ((string[])names).Length - 1; i <= loopTo1; System.Threading.Interlocked.Increment(ref i))
                        {
                            var infodesc = FileUtils.SplitByString(((string[])names)[i], "=");
                            // Entries that don't split into exactly two parts are skipped.
                            if (((string[])infodesc).Length == 2)
                            {
                                // Ranges whose value is "#REF!" are left out of the output.
                                if (Extensions.MatchesValue<string, string>(((string[])infodesc)[1], "#REF!", 665, 654))
                                {
                                    continue;
                                }
                                ctx.SetOutput("sheet", ((string[])infodesc)[0]);
                                ctx.SetOutput("value", ((string[])infodesc)[1]);
                                ctx.PushItem();
                            }
                        }
                    }
                }
            }
            else
            {
                throw ErrorMessages2.CreateException("ListSheetsException", "This Excel file version is not supported.", new object[0]);
            }
        }
    }
}
