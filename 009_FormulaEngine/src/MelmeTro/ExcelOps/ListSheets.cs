/*
 * Declares the operation that lists a workbook's worksheets. Exec sends the context to
 * ExcelActions.ListWorkbookInfo when ExcelHelper.UseWorkbookCache is true, otherwise to
 * WorkbookOperations.ListWorksheets.
 */
using MelmeTro.ExcelOps;
using MelmeTro;
using FormulaEngine;

namespace MelmeTro.ExcelOps {
    // RSS operations are required to extend from RSBOperation
    public class ListSheets : RSBOperation {
    
        ///<summary>
        /// Returns information about the operation .
        ///</summary>
        public string Info() {
            // The sheet output keeps its trailing "$" because ListWorksheets pushes only names
            // ending in it. The other operations strip or accept that "$" on input.
            return @"<rsb:info desc='Lists the worksheets in a specified Excel workbook.'>" +
                      ExcelHelper.FileInputInfo +
                      ExcelHelper.SheetInputInfo +
                      ExcelHelper.ConnectionInputInfo +
                      "<input name='includecustomnames' desc='determines whether to include the custom names in the result.' def='false'/>" +
                      "<output name=sheet  desc='The name of the Excel worksheet. Note that the name ends with $. This is not required when specifying worksheet names to other operations.' required=true/>" +

                      "</rsb:info>";
        }

       
        public void Exec(RSBContext rsbContext) {
            bool isCloud = ExcelHelper.UseWorkbookCache(rsbContext);
            if (isCloud)
                ExcelActions.ListWorkbookInfo(rsbContext);
            else
                WorkbookOperations.ListWorksheets(rsbContext);
        }

    }
}
