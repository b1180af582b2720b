using System;
using System.Data.OleDb;
using App.Archiving;
using MelmeTro.ExcelOps.calc;

namespace MelmeTro.ExcelOps
{
  /// <summary>
  /// Get the contents of a worksheet or a cell range.
  /// </summary>
  public class Get : RSBOperation
  {
    /// <summary>
    /// this is the <a href='#Get'>Get</a> method.
    /// <p>
    /// Get the contents of a worksheet or a cell range.
    /// </p>
    /// </summary>
    /// <includecode source="Get.cs" tag="INFO"/>
     public String Info() { return ("<rsb:info desc='Describe the specified Excel worksheet.'>" 
        + ExcelConnectionFactory.Required
        + ExcelConnectionFactory.First
        + ExcelConnectionFactory.First2
        + ExcelConnectionFactory.Meta
         + "<input name=headerlocation  desc='Location of the column headers, if any.' values = 'TOP,LEFT,BOTTOM,RIGHT,NONE,NONEVERTICAL' default='TOP'/>"
         + "<input name=headernames     desc='Comma-delimited list of column or row headers that you want to use (i.e. firstName, lastName).'/>"
         + "<input name=recalculate     desc='If true, recalculate the formulas and save the results before returning values.' default='true'/>" 
         + "<input name=Ignorecalcerror desc='If ignorecalcerror is set to True the provider will ignore any errors that occur due to formula calculation. If this happens the formula result may be unreliable but other data will be accurate.' default='false' />"
         + "<input name=preevaluateformulas desc='If true the formulas will be parsed from the beginning.' default='false' />"
         + "<input name=logfile         desc='The logfile used to log errors occurred during the calculation.' default='' />"
         + "<output name=* desc='Dependent on the content of the sheet and the range specified.'/>"
         + "<output name=meta:row desc='The index of the row in the excel document.'/>"
          + "</rsb:info>"
        
      );
   }

    /// <summary>
    /// this is the <a href='#Get'>Get</a> method.
    /// <p>
    /// Get the contents of a worksheet or a cell range.
    /// </p>
    /// </summary>
    /// <includecode source="Get.cs" tag="EXEC"/>
    public void Exec(RSBContext rsbContext)
    {
      // The headerlocation values listed in Info match the cases QueryRows handles, and QueryRows
      // pushes nothing for any other value.
      if (ExcelConnectionFactory.HasCell(rsbContext))
      {
        ExcelCommands.UpdateExcelTable(rsbContext);
      }
      else
      {
          // With no criteria or orderby, every location in Info is accepted. With a query, only
          // TOP and NONE are.
          WorkbookOperations.QueryRows(rsbContext);
      }
    }
  }
}
