using MelmeTro;
using QuadeRix;

namespace MelmeTro.ExcelOps
{
    /// <summary>
    /// Close streaming operation
    /// </summary>
    public class Close : ExcelOperationBase, RSBOperation
    {
        /// <summary>
        /// The Info metadata for this operation
        /// </summary>
        public string Info()
        {
            return @"<rsb:info desc='Close an Excel connection.'>" +
                        @"<input name=handle    desc='The handle for the Excel file.'/>" +

                        @"<output name=success  desc='True if the connection is closed successfully.'/>" +
                    @"</rsb:info>";
        }

        /// <summary>
        /// Execute this operation instance in the given context.
        /// </summary>
        /// <param name="c">The context of the calling program.</param>
        public void Exec(RSBContext c)
        {
            // The handle comes from the "handle" input, or else from "ConnectionId".
            string handle = GetConnectionHandle(c);
            
            // Without a handle there is no cached workbook or reader to release, so the step is
            // skipped and success is still reported.
            if (!FileUtils.IsNullOrEmpty(handle))
                ReleaseWorkbook(handle);

            // Return success.
            c.SetOutput("success", "true");
            
            // The output item is pushed even when nothing was released, so closing an unknown or
            // empty handle never fails.
            c.PushItem();
        }
    }
}
