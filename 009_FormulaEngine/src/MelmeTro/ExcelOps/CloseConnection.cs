/*
 * Closes an Excel connection by removing its entry from the shared ExcelActions.WorkbookCache
 * under the given connection id.
 */
using FormulaEngine;

namespace MelmeTro.ExcelOps
{
    public class CloseConnection : RSBOperation
    {
        public void Exec(RSBContext ctx)
        {
            string connId = ctx.GetInput(OptionNames.ConnectionIdOption);
            // A missing or empty id produces no output and no pushed item, so success is only ever
            // reported as true.
            if (!GeneralHelper.IsNullOrEmpty(connId))
            {
                ExcelActions.WorkbookCache.Remove(connId);
                ctx.SetOutput("success", "true");
                ctx.PushItem();
            }
        }

        public string Info()
        {
            string inf =
                "<rsb:info desc='Close an Excel connection.'>" +
                    "<input name=connectionid   desc='The connection id.'/>" +
                    "<output name=success  desc='True if the connection is closed successfully.'/>"+
                "</rsb:info>";

            return inf;
        }
    }
}
