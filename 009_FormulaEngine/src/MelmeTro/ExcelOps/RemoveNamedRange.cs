/*
 * Exposes an operation that removes a custom name from a workbook. Info returns descriptor markup
 * built from shared ExcelHelper inputs plus a name input, and Exec passes the context to
 * ExcelActions.RemoveCustomName.
 */
using FormulaEngine;

namespace MelmeTro.ExcelOps
{
    public class RemoveNamedRange : RSBOperation
    {
        public string Info()
        {
            return "<rsb:info " +
                "desc='Append a record to an excel sheet.'>" +
                ExcelHelper.FileInputInfo +
                ExcelHelper.SheetInputInfo +
                ExcelHelper.WorksheetNameInput +
                ExcelHelper.ModelInput +
                "<input name=name    desc='The name you want to set for the range.' default='' req='true'/>" +
                "</rsb:info>";
        }

        public void Exec(RSBContext rsbContext)
        {
          bool newModel = DortaRo.GetAsBool(rsbContext.GetInput("newmodel"));
          // Both branches make the same call, so removal goes through ExcelActions whether or not
          // the workbook cache is used.
          if (ExcelHelper.UseWorkbookCache(rsbContext))
          {
            ExcelActions.RemoveCustomName(rsbContext);
          }
          else
          {
            ExcelActions.RemoveCustomName(rsbContext);
          }
          return;
        }
    }
}
