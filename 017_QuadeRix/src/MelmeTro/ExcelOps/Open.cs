using MelmeTro;
using QuadeRix;

namespace MelmeTro.ExcelOps
{
    /// <summary>
    /// Opens a workbook under a newly generated handle that later operations can pass as their
    /// handle input.
    /// </summary>
    public class Open : ExcelOperationBase, RSBOperation
    {
        public string Info()
        {
            string info = @"<rsb:info desc='Create a new Excel worksheet and, optionally, populate it using the specified RSS feed.'>
<input name=file desc='The path to the Excel workbook.' required='true'/>
<input name=version desc='The version of Excel you are using.' default='AUTO' values='AUTO,95,97-2003,2007' />
<output name=handle     desc='The handle which is used to execute other ops.' />
</rsb:info>";
            return info;
        }

        public void Exec(RSBContext ctx)
        {
            if (ExcelOperationBase.IsVersionSupported(ctx))
            {
                string handle = ExcelOperationBase.GenerateId();
                // The workbook is registered under the handle before the handle is returned, so a
                // failing open yields no output.
                this.GetWorkbook(ctx, handle, true, false);
                ctx.SetOutput("handle", handle);
                ctx.PushItem();
            }
            else
            {
                throw ErrorMessages2.CreateException("OpenException", "This Excel file version is not supported.", new object[0]);
            }
        }

        internal static System.Globalization.CultureInfo GetInvariantCulture(int key1, int key2)
        {
            return System.Globalization.CultureInfo.InvariantCulture;
        }
    }
}
