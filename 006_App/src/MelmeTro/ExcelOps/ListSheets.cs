using System;
using App.Archiving;
using MelmeTro.ExcelOps.calc;

namespace MelmeTro.ExcelOps
{
  /// <summary>
  /// Report the worksheets in an Excel workbook.
  /// </summary>
  public class ListSheets : RSBOperation
  {
    /// <summary>
    /// this is the <a href='#ListSheets'>ListSheets</a> method.
    /// <p>
    /// Report the worksheets in an Excel workbook.
    /// </p>
    /// </summary>
    /// <includecode source="ListSheets.cs" tag="INFO"/>
     public String Info() { return ("<rsb:info desc='Lists the worksheets in a specified Excel workbook.'>" 
        + ExcelConnectionFactory.Required
        + ExcelConnectionFactory.First
        + ExcelConnectionFactory.First2
         + "<input name='includecustomnames' desc='determines whether to include the custom names in the result.' def='false'/>"
         + "<output name=sheet  desc='The name of the Excel worksheet. Note that the name ends with $. This is not required when specifying worksheet names to other operations.' required=true/>"
          + "</rsb:info>"
      );
   }

    /// <summary>
    /// this is the <a href='#ListSheets'>ListSheets</a> method.
    /// <p>
    /// Report the worksheets in an Excel workbook.
    /// </p>
    /// </summary>
    /// <includecode source="ListSheets.cs" tag="EXEC"/>
    public void Exec(RSBContext rsbContext)
    {
        // The branch choice is made by HasCell alone.
        if (ExcelConnectionFactory.HasCell(rsbContext)){
            ExcelCommands.ListCustomNames(rsbContext);
        }
        else
        {
            // Each reported name keeps its trailing '$'. Other operations strip it before use, so
            // the name can be passed back unchanged.
            WorkbookOperations.ListWorksheets(rsbContext);
        }
    }
  }
}
