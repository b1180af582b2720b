namespace MelmeTro.ExcelOps.calc
{
	/// <summary>
	/// Where a sheet table finds its header: the headerlocation input of the Excel operations.
	/// Row and Column (with or without a header) read one record a row or a column.
	/// </summary>
	public enum ReadMode
	{
		None, NoneVertical, Top, Bottom, Left, Right, Row, RowNoHeader, Column, ColumnNoHeader
	}

	/// <summary>
	/// Whether a sheet table is opened to read records or to write them.
	/// </summary>
	public enum RecordMode
	{
		Read, Write
	}
}
