/*
 * Holds one worksheet in memory, loads it from SpreadsheetML sheet markup, and writes it back out.
 * TagReader cuts the markup into chunks that each end at a '>', and the parser calls back into
 * Worksheet for each one. EmptyElement starts an element and StartElement finishes it, and the two
 * share currentCell, currentRow, valueText, inValue and sharedIndex between those calls. Cells
 * live in Row objects and rows live in RowList, each kept in ascending order with a cursor hint
 * for sequential access. Worksheet-level markup the model doesn't interpret is kept as raw text in
 * elements, and ToXml replays that text around freshly built sheetData.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.Collections.Generic;
using MelmeTro;
using System.ComponentModel.Design;
using MelmeTro.ExcelOps.calc;
namespace FormulaEngine
{
/// <summary>
/// One sheet row, whose cells are kept in ascending column order by GetOrCreateCell: it appends
/// when the column is past the last cell and otherwise inserts at the binary-search position.
/// AddCell appends without checking the order.
/// </summary>
internal sealed class Row: IPartBase {
  private Worksheet sheet;
  /// <summary>
  /// Zero-based. ToXml writes it plus one, and RowList's row insert and delete methods rewrite it
  /// in place.
  /// </summary>
  internal int RowNumber;
  /// <summary>
  /// Attributes read from the row's own markup, which ToXml writes ahead of the cells; it is
  /// created holding only r when the row was built in code.
  /// </summary>
  private ElementNode rowElement;
  private System.Collections.Generic.List<Cell2> cells = new System.Collections.Generic.List<Cell2>();
  // Summary:
  // Constructor
  public Row(Worksheet sheet, int rowNumber) {
    RowNumber = rowNumber;
    this.sheet = sheet;
    this.cells = new System.Collections.Generic.List<Cell2>();
  }
  // Summary:
  // Return an existing cell, or a new one when create is set.
  public Cell2 GetOrCreateCell(int column, bool create){
    Cell2 cell;
    if (cells.Count == 0){
      if (!create){
        return null;
      }
      cell = new Cell2(sheet, RowNumber, (short)column);
      cells.Add(cell);
      return cell;
    }
    int high = cells.Count - 1;
    // Checking the last cell first makes left-to-right filling cheap: an equal column returns that
    // cell, and a larger one is simply appended.
    cell = cells[high];
    if (cell.column == column){
      return cell;
    }
    if (column > cell.column){
      if (!create){
        return null;
      }
      cell = new Cell2(sheet, RowNumber, (short)column);
      cells.Add(cell);
      return cell;
    }
    // The RowList cursor is a hint shared with RowList, holding the index just after the cell last
    // found, so asking for the next column in turn hits it directly. It is tried only below the
    // last index, because the last cell was already checked.
    RowList rowList = sheet.GetRowList();
    if (rowList.cursor < high){
      cell = cells[rowList.cursor];
      if (cell.column == column){
        rowList.cursor++;
        return cell;
      }
    }
    int low = 0;
    int middle = -1;
    while (low <= high){
      middle = (low + high) / 2;
      cell = cells[middle];
      if (cell.column == column){
        rowList.cursor = middle + 1;
        return cell;
      }
      if (cell.column > column){
        high = middle - 1;
      }else {
        low = middle + 1;
      }
    }
    if (!create){
      return null;
    }
    // When the search fails, middle is the last index probed, and stepping past it when its column
    // is smaller gives the insert position. Example: columns 1, 4, 7 and a request for 5 probe
    // index 1 (4, go right), then index 2 (7, go left). Middle stays 2, and inserting there gives
    // 1, 4, 5, 7 with the cursor at 3.
    if (column > cells[middle].column){
      middle++;
    }
    cell = new Cell2(sheet, RowNumber, (short)column);
    rowList.cursor = middle + 1;
    cells.Insert(middle, cell);
    return cell;
  }
  // Summary:
  // Append a new cell at the end of the row.
  public Cell2 AddCell(int column){
    Cell2 cell = new Cell2(sheet, RowNumber, (short)column);
    cells.Add(cell);
    return cell;
  }
  // Summary:
  // Return the indexed cell.
  public Cell2 GetCell(int index){
    return cells[index];
  }
  // Summary:
  // Return true if the row has no cells or all cells are empty.
  public bool AllCellsBlank(){
    foreach (Cell2 cell in cells){
      if (!cell.IsEmpty()){
        return false;
      }
    }
    return true;
  }
  // Summary:
  // Remove the indexed cell.
  public void RemoveCell(int index){
    cells.RemoveAt(index);
  }
  // Summary:
  // Return the number of cells.
  public int GetCellCount(){
    return cells.Count;
  }
  // Summary:
  // Set the element that holds the row's attributes.
  public void SetRowElement(ElementNode element){
    rowElement = element;
  }
  // Summary:
  // Return the XML representation of a row.
  public string ToXml(){
    // A row with no non-empty cell adds nothing to the sheetData output.
    if (AllCellsBlank()){
      return "";
    }
    XmlBuilder xml = new XmlBuilder("row");
    if (rowElement == null){
      rowElement = ElementNode.Create("row");
    }
    // The markup is one-based, so internal row 0 is written as r="1"; any r read from the file is
    // overwritten here.
    rowElement.SetAttribute("r", (RowNumber + 1).ToString());
    xml.WriteRaw(rowElement.ToXml());
    foreach (Cell2 cell in cells){
      xml.WriteRaw(cell.ToXml());
    }
    xml.EndElement();
    return xml.ToString();
  }
}
}
namespace MelmeTro.ExcelOps.calc
{
public class StyleSheet {
  public bool IsCellStyleDateTime(int si){
    bool a=false;
    return a;
  }
}
}
namespace FormulaEngine
{
/// <summary>
/// The rows of one sheet in ascending RowNumber order, kept by the same append-or-binary-insert
/// scheme that Row uses for its cells.
/// </summary>
internal sealed class RowList: IPartBase {
  private Worksheet sheet;
  /// <summary>
  /// Index just after the row last found by GetOrCreateRow, used as a first guess for the next
  /// lookup.
  /// </summary>
  private int rowCursor;
  /// <summary>
  /// Cell hint read and written by Row.GetOrCreateCell. It is set to 0 when the row hint hits, so
  /// the next cell lookup starts from the row's first cell.
  /// </summary>
  internal int cursor;
  private System.Collections.Generic.List<Row> rows = new System.Collections.Generic.List<Row>();
  // Summary:
  // Constructor
  public RowList(Worksheet sheet) {
    this.sheet = sheet;
  }
  // Summary:
  // Return an existing row, or a new one when create is set.
  public Row GetOrCreateRow(int rowNumber, bool create){
    Row row;
    if (rows.Count == 0){
      if (!create){
        return null;
      }
      row = new Row(sheet, rowNumber);
      rows.Add(row);
      return row;
    }
    int high = rows.Count - 1;
    row = rows[high];
    if (row.RowNumber == rowNumber){
      return row;
    }
    if (row.RowNumber < rowNumber){
      if (!create){
        return null;
      }
      row = new Row(sheet, rowNumber);
      rows.Add(row);
      return row;
    }
    if (rowCursor < high){
      row = rows[rowCursor];
      if (row.RowNumber == rowNumber){
        rowCursor++;
        this.cursor = 0;
        return row;
      }
    }
    int low = 0;
    int middle = 0;
    while (low <= high){
      middle = (low + high) / 2;
      row = rows[middle];
      if (row.RowNumber == rowNumber){
        rowCursor = middle + 1;
        return row;
      }
      if (row.RowNumber < rowNumber){
        low = middle + 1;
      }else {
        high = middle - 1;
      }
    }
    if (!create){
      return null;
    }
    // Example: rows 0, 5, 9 and a request for 6 probe index 1 (5, go right), then index 2 (9, go
    // left). Middle stays 2, and inserting there gives 0, 5, 6, 9 with rowCursor at 3.
    if (rows[middle].RowNumber < rowNumber){
      middle++;
    }
    row = new Row(sheet, rowNumber);
    rows.Insert(middle, row);
    rowCursor = middle + 1;
    return row;
  }
  // Summary:
  // Return an existing cell, or a new one when create is set.
  public Cell2 GetOrCreateCellAt(int rowNumber, int column, bool create){
    // With no rows at all, a create request builds the row and appends the cell directly, because
    // a fresh row has no cells to order against.
    if (rows.Count == 0){
      if (!create){
        return null;
      }
      Row newRow = this.GetOrCreateRow(rowNumber, true);
      return newRow.AddCell(column);
    }
    Row row = this.GetOrCreateRow(rowNumber, create);
    if (row == null){
      return null;
    }
    return row.GetOrCreateCell(column, create);
  }
  // Summary:
  // Remove columns. Cells in the removed range are dropped, the others are shifted.
  public void RemoveColumns(int start, int count){
    // last is inclusive: start 2 with count 3 drops cells in columns 2 through 4 and shifts every
    // other cell by -3.
    int last = start + count - 1;
    for (int i = 0; i < rows.Count; i++){
      Row row = this.GetRow(i);
      for (int j = 0; j < row.GetCellCount(); j++){
        Cell2 cell = row.GetCell(j);
        if (cell.column >= start && cell.column <= last){
          // j-- cancels the loop increment, so the cell that slid into index j after the removal
          // still gets checked.
          row.RemoveCell(j--);
        }else {
          cell.ShiftColumn(start, -count);
        }
      }
    }
  }
  // Summary:
  // Insert columns. Cells pushed past the last column are dropped, the others are shifted.
  public void InsertColumns(int start, int count){
    for (int i = 0; i < rows.Count; i++){
      Row row = this.GetRow(i);
      for (int j = 0; j < row.GetCellCount(); j++){
        Cell2 cell = row.GetCell(j);
        // This test runs for every cell whatever its column. For example, with count 10 a cell at
        // column 16380 would reach 16390, past MaxColumnIndex 16383, and is removed.
        if (cell.column + count > Worksheet.MaxColumnIndex){
          row.RemoveCell(j--);
        }else {
          cell.ShiftColumn(start, count);
        }
      }
    }
  }
  // Summary:
  // Remove rows at the specified row index. The rows below are moved up.
  public void DeleteRows(int start, int count){
    // The count is clamped to the rows that exist from start on. For example, start 1048570 with
    // count 20 becomes count 6, which covers rows 1048570 through 1048575.
    if (start + count > Worksheet.MaxRowIndex){
      count = Worksheet.MaxRowIndex - start + 1;
    }
    if (count == 0){
      return;
    }
    int i = 0;
    // i advances only when a row is kept, because RemoveAt moves the next row into slot i.
    while (i < rows.Count){
      Row row = this.GetRow(i);
      if (row.RowNumber < start){
        i++;
      }else if (row.RowNumber < start + count){
        rows.RemoveAt(i);
      }else {
        // Rows after the deleted block move up by count, and each of their cells gets ShiftRow
        // with the same negative amount.
        row.RowNumber = row.RowNumber - count;
        for (int j = 0; j < row.GetCellCount(); j++){
          Cell2 cell = row.GetCell(j);
          cell.ShiftRow(start, -count);
        }
        i++;
      }
    }
  }
  // Summary:
  // Insert rows at the specified row index. Added rows are initially empty.
  public void InsertRows(int start, int count){
    if (start + count > Worksheet.MaxRowIndex){
      count = Worksheet.MaxRowIndex - start + 1;
    }
    if (count == 0){
      return;
    }
    for (int i = 0; i < rows.Count; i++){
      Row row = this.GetRow(i);
      // Rows that would pass MaxRowIndex after the move are dropped, and i-- rechecks the slot
      // that RemoveAt refilled.
      if (row.RowNumber + count > Worksheet.MaxRowIndex){
        rows.RemoveAt(i--);
      }else if (row.RowNumber >= start){
        // Every moved row gains the same count, so the list stays in ascending order.
        row.RowNumber = row.RowNumber + count;
        for (int j = 0; j < row.GetCellCount(); j++){
          Cell2 cell = row.GetCell(j);
          cell.ShiftRow(start, count);
        }
      }
    }
  }
  // Summary:
  // Return the indexed row.
  public Row GetRow(int index){
    return rows[index];
  }
  // Summary:
  // Return the number of rows.
  public int GetRowCount(){
    return rows.Count;
  }
  // Summary:
  // Clear rows
  public void Clear(){
    rows.Clear();
  }
  // Summary:
  // Return the XML representation of a sheetData.
  public string ToXml(){
    // The sheetData content is just the rows' markup joined together; blank rows add empty
    // strings.
    TextBuilder text = new TextBuilder();
    foreach (Row row in rows){
      text.Append(row.ToXml());
    }
    return text.Text();
  }
}
}
namespace FormulaEngine
{
/// <summary>
/// Serves both as the cell model of one sheet and as the parser's callback target while sheet
/// markup loads.
/// </summary>
internal sealed class Worksheet: nsoftware.BribeNex.IEXMLpEvents, IWritablePart, IPartBase {
  /// <summary>
  /// Maps the cell type codes of SpreadsheetML's t attribute to CellKind; EmptyElement looks up
  /// each cell's code here.
  /// </summary>
  private static GenericTable<string, MelmeTro.ExcelOps.calc.CellKind> cellKinds;
  /// <summary>
  /// These limits are zero-based and are set in the static constructor to 1048575 and 16383, which
  /// allows 1,048,576 rows and 16,384 columns.
  /// </summary>
  public static int MaxRowIndex;
  public static int MaxColumnIndex;
  /// <summary>
  /// Names of worksheet children whose raw markup StartElement stores in elements, so that ToXml
  /// can write them back as read.
  /// </summary>
  private static readonly string[] preservedElements = new string[]{"autoFilter","dimension","cellWatches","colBreaks","cols","conditionalFormatting","controls","customProperties","customSheetViews","dataConsolidate","dataValidations","drawing","drawingHF","headerFooter","hyperlinks","ignoredErrors","legacyDrawing","legacyDrawingHF","mergeCells","oleObjects","pageMargins","pageSetup","phoneticPr","picture","printOptions","protectedRanges","rowBreaks","scenarios","sheetCalcPr","sheetFormatPr","sheetPr","sheetProtection","sheetViews","sortState","tableParts","webPublishItems"};
  private RowList rows;
  private ExcelWorkbook workbook;
  private string name;
  private int index;
  private SheetListener listener;
  private string prefix;
  /// <summary>
  /// True between the start of a v or f element and its completion; ReceiveBinary collects text
  /// only while it is set.
  /// </summary>
  private bool inValue;
  /// <summary>
  /// The si value of the formula being read when its t is "shared", otherwise -1.
  /// </summary>
  private int sharedIndex;
  private TagReader reader;
  public CellRange Dimension;
  private nsoftware.BribeNex.EXMLp parser=null;
  /// <summary>
  /// Worksheet-level markup in the order it was read; ToXml walks it to rebuild the sheet.
  /// </summary>
  private ListWrapper<ElementNode> elements=new ListWrapper<ElementNode>();
  private Cell2 currentCell=null;
  private Row currentRow=null;
  private TextBuilder valueText=new TextBuilder();
  /// <summary>
  /// Parsed formulas keyed by shared index, filled by the cell that carries the formula text and
  /// read by later cells with the same index.
  /// </summary>
  private MelmeTro.ExcelOps.calc.MyHashtable<int, FormulaNode> sharedFormulas=new MelmeTro.ExcelOps.calc.MyHashtable<int, FormulaNode>();
  /// <summary>
  /// False while ProcessStream is running.
  /// </summary>
  internal bool isReady=true;
  public bool emitRowEvents=false;
  /// <summary>
  /// Checked between chunks in ProcessStream; setting it, for example from a row listener, ends the
  /// current load early.
  /// </summary>
  public bool stopParsing=false;
  public int WriteCount=0;
  static Worksheet() {
    cellKinds=new GenericTable<string, MelmeTro.ExcelOps.calc.CellKind>();
    MaxRowIndex=1048575;
    MaxColumnIndex=16383;
    cellKinds.Exchange("b",MelmeTro.ExcelOps.calc.CellKind.Boolean);
    cellKinds.Exchange("d",MelmeTro.ExcelOps.calc.CellKind.DateTime);
    cellKinds.Exchange("e",MelmeTro.ExcelOps.calc.CellKind.Error);
    cellKinds.Exchange("inlineStr",MelmeTro.ExcelOps.calc.CellKind.InlineString);
    cellKinds.Exchange("n",MelmeTro.ExcelOps.calc.CellKind.Number);
    cellKinds.Exchange("s",MelmeTro.ExcelOps.calc.CellKind.SharedString);
    cellKinds.Exchange("str",MelmeTro.ExcelOps.calc.CellKind.Str);
  }
  // Summary:
  // Constructor
  public Worksheet(ExcelWorkbook workbook) {
    rows=new RowList(this);
    this.workbook=workbook;
    parser=new nsoftware.BribeNex.EXMLp(this);
    parser.J("CacheContent=false");
    parser.s(false);
  }
  // Summary:
  // Set the object's value for the indexed cell.
  public void SetCellValue(int row, int column, object value){
    FormulaUtil.ThrowIfIndexOutOfRange(row,column);
    Cell2 cell=rows.GetOrCreateCellAt(row,column,true);
    // Values set here pass true for this flag, whereas values coming from loaded markup pass
    // false.
    cell.SetValueFromUser(value,true);
  }
  // Summary:
  // Set the object's value for the referenced cell.
  public void SetCellValueByRef(string reference, object value){
    int[] row=new int[1];
    int[] column=new int[1];
    // ParseCellAddress fills the one-element arrays as output slots, and SetCellValue checks the
    // range again.
    FormulaUtil.ParseCellAddress(reference,row,column);
    FormulaUtil.ThrowIfIndexOutOfRange(row[0],column[0]);
    this.SetCellValue(row[0],column[0],value);
  }
  // Summary:
  // Set the trimmed text of the indexed cell.
  public void SetCellText(int row, int column, string text){
    FormulaUtil.ThrowIfIndexOutOfRange(row,column);
    if (text!=null){
      // Only non-null text is trimmed; null goes on to SetFormulaText as it is.
      text=text.Trim();
    }
    Cell2 cell=rows.GetOrCreateCellAt(row,column,true);
    cell.SetFormulaText(text,true);
  }
  // Summary:
  // Set the trimmed text of the referenced cell.
  public void SetCellTextByRef(string reference, string text){
    int[] row=new int[1];
    int[] column=new int[1];
    FormulaUtil.ParseCellAddress(reference,row,column);
    FormulaUtil.ThrowIfIndexOutOfRange(row[0],column[0]);
    this.SetCellText(row[0],column[0],text);
  }
  // Summary:
  // Check the column index and count, then pass the change to the calc engine.
  public void BeginGroup(int column, int count){
    FormulaUtil.ThrowIfColumnOutOfRange(column);
    FormulaUtil.ThrowIfNonPositive(count);
    // This sheet, the column and the count go to the engine's InsertRows in that order.
    workbook.GetCalcEngine().InsertRows(this,column,count);
  }
  // Summary:
  // Check the column index and count, then pass the change to the calc engine.
  public void EndGroup(int column, int count){
    FormulaUtil.ThrowIfColumnOutOfRange(column);
    FormulaUtil.ThrowIfNonPositive(count);
    workbook.GetCalcEngine().DeleteRows(this,column,count);
  }
  // Summary:
  // Check the row index and count, then pass the change to the calc engine.
  public void NotifyRangeAdded(int row, int count){
    FormulaUtil.ThrowIfRowOutOfRange(row);
    FormulaUtil.ThrowIfNonPositive(count);
    workbook.GetCalcEngine().DeleteColumns(this,row,count);
  }
  // Summary:
  // Check the row index and count, then pass the change to the calc engine.
  public void NotifyRangeRemoved(int row, int count){
    FormulaUtil.ThrowIfRowOutOfRange(row);
    FormulaUtil.ThrowIfNonPositive(count);
    workbook.GetCalcEngine().InsertColumns(this,row,count);
  }
  // Summary:
  // Return the name of this worksheet.
  public string GetSheetName(){
    return name;
  }
  // Summary:
  // Set the name of this worksheet.
  public void SetSheetName(string name){
    if (FormulaUtil.IsNullOrEmpty(name)){
      // An empty or null name is refused with the RecalcEngine.OpSpill code.
      throw new FormulaException(RecalcEngine.OpSpill,"The name cannot be null or empty.");
    }
    this.name=name;
  }
  // Summary:
  // Return the hosting workbook.
  public ExcelWorkbook GetWorkbook(){
    return workbook;
  }
  // Summary:
  // Load the sheet markup and parse it.
  public void LoadXml(string xml){
    // Each call builds a fresh reader over the whole string, so loading always starts at position
    // 0.
    reader=new TagReader(xml);
    this.ProcessStream();
  }
  // Summary:
  // read until EOF
  public void ProcessStream(){
    if (reader==null){
      return;
    }
    // stopParsing is reset here so that a stop requested during an earlier pass doesn't end this
    // one.
    isReady=false;
    stopParsing=false;
    // Existing rows are cleared so that loaded cells replace, rather than merge with, the current
    // content.
    this.GetRowList().Clear();
    while (reader.HasMore()&&!stopParsing){
      // Parser callbacks run inside this call for each chunk, and a stop request takes effect once
      // the current chunk has been handled.
      parser.F(reader.ReadTag());
    }
    // This counts finished passes, including ones that were stopped early.
    WriteCount++;
    isReady=true;
  }
  // Summary:
  // Return the XML representation of this worksheet.
  public string ToXml(){
    XmlBuilder xml=new XmlBuilder("worksheet");
    using (ListWrapperEnumerator<ElementNode> enumerator=elements.CreateEnumerator()){
      while (enumerator.MoveNext()){
        ElementNode element=enumerator.Current;
        // The recorded sheetData entry is only a position marker: its captured text is skipped and
        // the current rows are written in its place.
        if (element.Name.Equals("sheetData")){
          xml.StartElement("sheetData");
          xml.WriteRaw(rows.ToXml());
          xml.EndElement();
        }else if (element.Name.Equals("dimension")){
          // The range is recomputed from the non-empty cells, so stale loaded bounds are never
          // written; on a sheet with no non-empty cell all four bounds are -1.
          Dimension=new CellRange(this,this.GetFirstRow(),this.GetFirstColumn(),this.GetLastRow(),this.GetLastColumn());
          xml.StartElement("dimension");
          xml.WriteAttribute("ref",Dimension.ToString());
          xml.EndEmpty();
        }else {
          xml.WriteRaw(element.ToXml());
        }
      }
    }
    xml.EndElement();
    return xml.ToString();
  }
  // Summary:
  // Pass this worksheet's name to the workbook.
  public void FlushSheet(){
    workbook.UpdateSheet(name);
  }
  internal void SetRowListener(SheetListener listener){
    this.listener=listener;
  }
  // Summary:
  // Return an existing cell or a new cell if cell has never been set.
  internal Cell2 GetCellByRef(string reference){
    int[] row=new int[1];
    int[] column=new int[1];
    FormulaUtil.ParseCellAddress(reference,row,column);
    FormulaUtil.ThrowIfIndexOutOfRange(row[0],column[0]);
    // create is true, so even a read by reference adds an entry for a cell that didn't exist.
    return rows.GetOrCreateCellAt(row[0],column[0],true);
  }
  // Summary:
  // Return the rows of this worksheet.
  internal RowList GetRowList(){
    return rows;
  }
  internal void ResetTokenizer(){
    // Reset empties the reader's text, so HasMore is false afterwards until LoadXml supplies new
    // markup.
    reader.Reset();
  }
  // Summary:
  // Pass the change to the listener, if any.
  internal void NotifyRowChanged(int first, int second){
    if (listener!=null){
      listener.MarkChanged(first,second);
    }
  }
  internal int GetStyleIndex(){
    return this.index;
  }
  internal void SetStyleIndex(int index){
    this.index=index;
  }
  internal void SetPrefix(string prefix){
    this.prefix=prefix;
  }
  internal string GetPrefix(){
    return prefix;
  }
  // Summary:
  // Return the start column of the underlying cells. If all cells are empty, -1 is returned.
  public int GetFirstColumn(){
    int first=-1;
    for (int i=0; i<rows.GetRowCount(); i++){
      Row row=rows.GetRow(i);
      for (int j=0; j<row.GetCellCount(); j++){
        Cell2 cell=row.GetCell(j);
        if (cell.IsEmpty()){
          continue;
        }
        // first starts at -1, and the first<0 test lets the first non-empty cell set it.
        if (first<0||cell.column<first){
          first=cell.column;
        }
      }
    }
    return first;
  }
  // Summary:
  // Return the end column of the underlying cells. If all cells are empty, -1 is returned.
  public int GetLastColumn(){
    int last=-1;
    for (int i=0; i<rows.GetRowCount(); i++){
      Row row=rows.GetRow(i);
      for (int j=0; j<row.GetCellCount(); j++){
        Cell2 cell=row.GetCell(j);
        if (cell.IsEmpty()){
          continue;
        }
        if (cell.column>last){
          last=cell.column;
        }
      }
    }
    return last;
  }
  // Summary:
  // Return the starting non-empty row index.
  public int GetFirstRow(){
    // Because GetOrCreateRow keeps rows ascending, the first row with a non-empty cell in list
    // order has the smallest row number; GetLastRow scans from the end for the same reason.
    for (int i=0; i<rows.GetRowCount(); i++){
      Row row=rows.GetRow(i);
      if (!row.AllCellsBlank()){
        return row.RowNumber;
      }
    }
    return -1;
  }
  // Summary:
  // Return the ending non-empty row index.
  public int GetLastRow(){
    for (int i=rows.GetRowCount()-1; i>=0; i--){
      Row row=rows.GetRow(i);
      if (!row.AllCellsBlank()){
        return row.RowNumber;
      }
    }
    return -1;
  }
  // Summary:
  // Append the received character content while a value or formula is being read.
  public void ReceiveBinary(byte[] data){
    if (inValue){
      // Each chunk is decoded on its own as UTF-8 and appended to the value buffer.
      valueText.Append(System.Text.Encoding.UTF8.GetString(data));
    }
  }
  public void Notify(string message){
  }
  public void EndElement(string element){
  }
  public void Error(int code, string description){
  }
  public void ElementAttributes(string element, string[] values){
  }
  public void Comment(string text){
  }
  public void Text(string text){
  }
  public void XmlDeclaration(string text){
  }
  public void ProcessingInstruction(string target, string data){
  }
  /// <summary>
  /// Finishes elements that EmptyElement began. For c, row and sheetData the raw text gathered so
  /// far is discarded, so cell markup never ends up inside the next preserved element's captured
  /// text.
  /// </summary>
  public void StartElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty){
    if (localName.Equals("c")){
      reader.TakeOutput();
    }else if (localName.Equals("v")&&currentCell!=null){
      // Collection stops before the buffer is read, so text arriving after this point isn't added
      // to the value.
      inValue=false;
      string text=valueText.Text();
      // currentCell is null if the cell's start failed in the guarded block, and a value after
      // such a cell is skipped.
      switch (currentCell.GetKind()){
        case MelmeTro.ExcelOps.calc.CellKind.Boolean:
        // Only the text "1" becomes true; any other text gives false.
        currentCell.SetValueFromUser("1".Equals(text),false);
        break;
        case MelmeTro.ExcelOps.calc.CellKind.Error:
        // Error cells get no value from their text.
        break;
        case MelmeTro.ExcelOps.calc.CellKind.InlineString:
        currentCell.SetValueFromUser(text,false);
        break;
        case MelmeTro.ExcelOps.calc.CellKind.SharedString:
        // The text is an index into the workbook's shared strings; the raw index is kept as value
        // text, and the cell value becomes the string stored at that index.
        int stringIndex=int.Parse(text);
        currentCell.SetValueText(text);
        currentCell.SetValueFromUser(workbook.GetSharedString(stringIndex),false);
        break;
        case MelmeTro.ExcelOps.calc.CellKind.Str:
        default:
        // Str, Number, General, DateTime and any other kind land here, using the style index from
        // the s attribute to find a cell format.
        int style=currentCell.GetSequence();
        MelmeTro.ExcelOps.calc.CellKind kind=currentCell.GetKind();
        bool isDate=kind==MelmeTro.ExcelOps.calc.CellKind.DateTime;
        bool isNumber=kind==MelmeTro.ExcelOps.calc.CellKind.Number||kind==MelmeTro.ExcelOps.calc.CellKind.General;
        CellFormat format=null;
        if (style>-1){
          format=workbook.GetDocumentProperties().GetCellFormat(style);
        }
        // A cell counts as a date if its kind is DateTime or if its format applies a number format
        // that is a date format.
        isDate=isDate||format!=null&&format.ApplyNumberFormat&&format.NumberFormat!=null&&format.NumberFormat.IsDateFormat();
        bool parsed=false;
        if (isDate){
          System.DateTime[] dates=new System.DateTime[1];
          // Numeric text is first converted to a double and then treated as a date serial; any
          // other text is parsed as a date directly.
          if (FormulaUtil.IsNumericText(text)){
            double[] numbers=new double[1];
            FormulaUtil.TryConvertToDouble(text,numbers,workbook.GetCalcSettings().IsEnabled(),false,true,false,false,false);
            parsed=FormulaUtil.TryGetDateTime(numbers[0],dates,workbook.GetCalcSettings().IsEnabled(),false);
          }else {
            parsed=FormulaUtil.TryGetDateTime(text,dates,workbook.GetCalcSettings().IsEnabled(),false);
          }
          if (parsed){
            currentCell.SetValueFromUser(dates[0],false);
            currentCell.SetValueText(text);
            currentCell.parseAsDate=true;
          }
        }else if (isNumber||format!=null&&format.ApplyNumberFormat){
          double[] numbers=new double[1];
          parsed=FormulaUtil.TryConvertToDouble(text,numbers,workbook.GetCalcSettings().IsEnabled(),false,true,false,false,false);
          if (parsed){
            currentCell.SetValueFromUser(numbers[0],false);
            currentCell.SetValueText(text);
            currentCell.parseAsNumber=true;
          }
        }
        // Whenever date or number parsing fails, or neither was tried (as for a Str cell without
        // an applied number format), the raw text becomes a string value.
        if (!parsed){
          currentCell.SetValueFromUser(text,false);
        }
        break;
      }
      reader.TakeOutput();
    }else if (localName.Equals("is")&&currentCell!=null){
      // The value text is the raw markup gathered since the last TakeOutput.
      currentCell.SetValueText(reader.TakeOutput());
    }else if (localName.Equals("f")&&currentCell!=null){
      string formula=valueText.Text();
      if (formula.Length>0){
        // A formula that fails to apply is ignored, so a single bad cell doesn't stop the load.
        try {
          currentCell.SetDisplayFormula(formula);
        }catch (System.Exception){
        }
      }
      // The first cell of a shared group carries the text, and its parsed node is stored under si.
      // Later cells with the same si and empty text reuse that node, so the first cell must come
      // before the others in the markup.
      if (this.sharedIndex>-1){
        if (formula.Length>0){
          try {
            FormulaNode node=currentCell.GetFormula();
            sharedFormulas.Put(this.sharedIndex,node);
          }catch (System.Exception){
          }
        }else {
          FormulaNode node=sharedFormulas.Get(this.sharedIndex);
          if (node!=null){
            try {
              currentCell.SetFormula(node);
            }catch (System.Exception){
            }
          }
        }
      }
      reader.TakeOutput();
    }else if (localName.Equals("row")){
      reader.TakeOutput();
      if (emitRowEvents&&listener!=null){
        // The listener receives the zero-based number of the row just finished.
        listener.OnRowRead(currentRow.RowNumber);
      }
    }else if (localName.Equals("sheetData")){
      reader.TakeOutput();
    }else if (System.Array.IndexOf(preservedElements,localName)>=0){
      // The stored value is all raw markup since the last TakeOutput, which ends with the current
      // element.
      elements.Add(ElementNode.CreateWithValue(localName,reader.TakeOutput()));
    }
  }
  public void EmptyElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty){
    // Begins elements: records cell and row attributes and starts text collection for v and f.
    if (localName.Equals("c")){
      string reference=parser.Y("r");
      string type=parser.Y("t");
      string style=parser.Y("s");
      // currentCell is cleared first, so that if any step below throws, the cell's v, f and is
      // content is skipped.
      currentCell=null;
      try {
        currentCell=this.GetCellByRef(reference);
        // An empty type leaves the cell's kind as it was.
        if (type.Length>0){
          currentCell.SetKind(cellKinds.Lookup(type));
        }
        if (style.Length>0){
          currentCell.SetSequence(int.Parse(style));
        }
        // All the cell's attributes are copied into a node that the cell keeps for writing its
        // markup back.
        ElementNode element=ElementNode.Create("c");
        element.ReadAttributes(parser);
        currentCell.SetWriter(element);
      }catch (System.Exception){
      }
    }else if (localName.Equals("v")){
      inValue=true;
      // The buffer is emptied so text from the previous value or formula doesn't carry over.
      valueText.Truncate(0);
    }else if (localName.Equals("f")){
      inValue=true;
      valueText.Truncate(0);
      string type=parser.Y("t");
      string shared=parser.Y("si");
      // The index is reset for every formula, so a plain formula never picks up the si of the one
      // before it.
      this.sharedIndex=-1;
      if (type.Equals("shared")&&shared.Length>0){
        this.sharedIndex=int.Parse(shared);
      }
    }else if (localName.Equals("worksheet")){
      elements.Add(ElementNode.CreateWithValue("worksheet",reader.TakeOutput()));
    }else if (localName.Equals("sheetData")){
      // This entry marks where ToXml writes the regenerated rows.
      elements.Add(ElementNode.CreateWithValue("sheetData",reader.TakeOutput()));
    }else if (localName.Equals("dimension")){
      try {
        // A ref that fails to parse is ignored; ToXml recomputes Dimension anyway.
        Dimension=new CellRange(this,parser.Y("ref"));
      }catch (System.Exception){
      }
    }else if (localName.Equals("row")){
      // r is one-based in the markup, so r="1" becomes row 0.
      int rowNumber=int.Parse(parser.Y("r"))-1;
      currentRow=rows.GetOrCreateRow(rowNumber,true);
      ElementNode element=ElementNode.Create("row");
      element.ReadAttributes(parser);
      currentRow.SetRowElement(element);
    }
  }
  public void EntityReference(string entity, string value){
  }
}
}
namespace FormulaEngine
{
/// <summary>
/// Comes in two forms. CreateWithValue leaves attributes null, and ToXml then returns the raw
/// Value. Create gives an attribute list, from which ToXml builds an opening tag.
/// </summary>
internal class ElementNode: IPartBase {
  public ListWrapper<ElementAttribute> attributes;
  public string Name;
  public string Value;
  public bool IsSelfClosing;
  public static ElementNode CreateWithValue(string name, string value){
    ElementNode node=new ElementNode();
    node.Name=name;
    node.Value=value;
    return node;
  }
  public static ElementNode Create(string name){
    ElementNode node=new ElementNode();
    node.Name=name;
    node.attributes=new ListWrapper<ElementAttribute>();
    return node;
  }
  public void ReadAttributes(nsoftware.BribeNex.EXMLp parser){
    for (int i=0; i<parser.IM(); i++){
      string prefix=parser.W(i);
      string localName=parser.K(i);
      string value=parser.T(i);
      ElementAttribute attribute=new ElementAttribute();
      attribute.QualifiedName=localName;
      attribute.Value=value;
      // With a non-empty prefix the name becomes prefix:localName; for example x and foo give
      // x:foo.
      if (prefix.Length>0){
        attribute.QualifiedName=prefix+":"+localName;
      }
      this.attributes.Add(attribute);
    }
  }
  /// <summary>
  /// Updates the first attribute with a matching qualified name, or appends a new attribute when
  /// none matches.
  /// </summary>
  public void SetAttribute(string name, string value){
    using (ListWrapperEnumerator<ElementAttribute> enumerator=this.attributes.CreateEnumerator()){
      while (enumerator.MoveNext()){
        ElementAttribute existing=enumerator.Current;
        if (existing.QualifiedName.Equals(name)){
          existing.Value=value;
          return;
        }
      }
    }
    ElementAttribute attribute=new ElementAttribute();
    attribute.QualifiedName=name;
    attribute.Value=value;
    this.attributes.Add(attribute);
  }
  /// <summary>
  /// Only the first match is removed.
  /// </summary>
  public void RemoveAttribute(string name){
    int found=-1;
    for (int i=0; i<this.attributes.GetCount(); i++){
      if (this.attributes.ElementAt(i).QualifiedName.Equals(name)){
        found=i;
        break;
      }
    }
    if (found>-1){
      this.attributes.RemoveAt(found);
    }
  }
  public string ToXml(){
    if (this.attributes==null){
      return Value;
    }
    TextBuilder text=new TextBuilder();
    text.Append("<");
    text.Append(Name);
    using (ListWrapperEnumerator<ElementAttribute> enumerator=this.attributes.CreateEnumerator()){
      while (enumerator.MoveNext()){
        ElementAttribute attribute=enumerator.Current;
        text.Append(string.Concat(" ",attribute.ToString()));
      }
    }
    // IsSelfClosing is false unless set, so tags built from Create end with ">" and the caller
    // writes the content and closing tag.
    if (IsSelfClosing){
      text.Append("/>");
    }else {
      text.Append(">");
    }
    return text.Text();
  }
}
}
namespace FormulaEngine
{
internal sealed class WorkbookElement: ElementNode, IPartBase {
  public int GetOrderIndex(){
    return Create(this.Name);
  }
  /// <summary>
  /// Hides the base factory and returns the name's position in elementOrder, or -1 when the name is
  /// absent; for example "sheets" gives 5.
  /// </summary>
  public static new int Create(string name){
    for (int i=0; i<WorkbookElement.elementOrder.Length; i++){
      if (WorkbookElement.elementOrder[i].Equals(name)){
        return i;
      }
    }
    return -1;
  }
  public static new WorkbookElement CreateWithValue(string name, string value){
    WorkbookElement element=new WorkbookElement();
    element.Name=name;
    element.Value=value;
    return element;
  }
  public static WorkbookElement CreateOrdered(string name){
    WorkbookElement element=new WorkbookElement();
    element.Name=name;
    element.attributes=new ListWrapper<ElementAttribute>();
    return element;
  }
  // Summary:
  // Constructor
  public WorkbookElement() {
  }
  /// <summary>
  /// A fixed sequence of workbook child names; a name's index is its order rank.
  /// </summary>
  private static string[] elementOrder=new string[]{"fileVersion","fileSharing","workbookPr","workbookProtection","bookViews","sheets","functionGroups","externalReferences","definedNames","calcPr","oleSize","customWorkbookViews","pivotCaches","smartTagPr","smartTagTypes","webPublishing","fileRecoveryPr","webPublishObjects","extLst"};
}
}
namespace FormulaEngine
{
internal sealed class ElementAttribute {
  internal string QualifiedName;
  internal string Value;
  // Summary:
  // toString
  public override string ToString(){
    // Produces name="value" with the stored value written as it is.
    return this.QualifiedName+"=\""+this.Value+"\"";
  }
}
}
namespace FormulaEngine
{
/// <summary>
/// Cuts a markup string into chunks that each end at the next '&gt;' and also gathers those chunks
/// into output until TakeOutput drains them.
/// </summary>
internal sealed class TagReader {
  private string text;
  private int position;
  private TextBuilder tag;
  private TextBuilder output;
  // Summary:
  // Constructor
  public TagReader(string text) {
    // Reset sets text to empty, so the given text has to be assigned after it.
    this.Reset();
    this.text=text;
  }
  // Summary:
  // Reset this object.
  public void Reset(){
    text="";
    tag=new TextBuilder();
    output=new TextBuilder();
    position=0;
  }
  // Summary:
  // Return true if there are anything left.
  public bool HasMore(){
    return position<text.Length;
  }
  // Summary:
  // Read forward until next '/>' or '>'.
  public string ReadTag(){
    // Any text before a tag joins that tag's chunk. For example, <v>1</v> is read as "<v>" and
    // then "1</v>"; a final stretch with no '>' is returned whole.
    tag.Truncate(0);
    while (position<text.Length){
      char current=text[position];
      tag.Append(current);
      position++;
      if (current=='>'){
        break;
      }
    }
    // Every chunk is also added to output, which is how preserved elements capture their raw
    // markup.
    output.Append(tag.Text());
    return tag.Text();
  }
  // Summary:
  // Return all the accumulated chars since the last call.
  public string TakeOutput(){
    // Returns everything gathered since the last call and empties the buffer, so each piece of
    // markup is returned at most once.
    string result=output.Text();
    output.Truncate(0);
    return result;
  }
}
}
