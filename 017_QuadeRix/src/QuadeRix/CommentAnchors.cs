namespace QuadeRix
{
	/// <summary>
	/// The part readers WorkbookReader keeps open while a sheet is loaded (the workbook in Shape,
	/// the shared strings in Anchor, the sheet in AnchorStyle) and the listener its results go to
	/// (AnchorFill).
	/// </summary>
	internal sealed class CommentAnchors
	{
		internal IStatusSink2 AnchorFill;
		internal WorkbookReader2 Shape;
		internal SharedStringsReader Anchor;
		internal SheetReader AnchorStyle;
	}
}
