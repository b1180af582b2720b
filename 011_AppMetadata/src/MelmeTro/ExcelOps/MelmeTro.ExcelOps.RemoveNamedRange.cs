/*
 * Exposes named-range removal as an RSB operation; Info adds a name input to the shared fragments
 * and Exec delegates to ExcelSheetOps.
 */
using RSBCSharpLib;
using App.Metadata;

namespace MelmeTro.ExcelOps {
	/// <summary>
	/// Removes a named range from an Excel workbook.
	///</summary>
	public class RemoveNamedRange : RSBOperation {
	  public string Info() {
		return "<rsb:info desc='Append a record to an excel sheet.'>"
		  + ConnectionStringBuilder.FileInputInfo + ConnectionStringBuilder.SheetInputInfo + ConnectionStringBuilder.HeaderInputInfo + ConnectionStringBuilder.RangeInputInfo
		  + "<input name=name    desc='The name you want to set for the range.' default='' req='true'/></rsb:info>";
	  }

      /// <summary>
      /// Removes the named range.
      /// </summary>
      public void Exec(RSBContext rsbContext) {
        // Both branches call ExcelSheetOps.RemoveNamedRange, so the UseNewModel result does not
        // change behaviour.
        if (ConnectionStringBuilder.UseNewModel(rsbContext)) {
          ExcelSheetOps.RemoveNamedRange(rsbContext);
        } else {
          ExcelSheetOps.RemoveNamedRange(rsbContext);
        }
      } 
}
}
