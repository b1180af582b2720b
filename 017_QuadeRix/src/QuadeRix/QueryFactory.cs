namespace QuadeRix
{
	/// <summary>
	/// Opens the package (zip) of a workbook for WorkbookReader (Send) and makes the readers of its
	/// parts, each reading its entry through its own SkipOperation: the workbook (CreateCursor),
	/// its relationships (CreateParameter), the shared strings (CreateCommand), the styles
	/// (CreateSchema) and a sheet (CreateTransaction). Finish closes the package.
	/// </summary>
	internal sealed class QueryFactory
	{
		private readonly object owner;
		private readonly ZipArchiver archiver;

		public QueryFactory(object owner)
		{
			this.owner = owner;
			archiver = new ZipArchiver(null, owner);
		}

		public void Send(string path)
		{
			archiver.SetArchivePath(path);
		}

		public object CreateCursor()
		{
			return new WorkbookReader2(new SkipOperation(archiver), owner);
		}

		public WorkbookRelsReader CreateParameter()
		{
			return new WorkbookRelsReader(new SkipOperation(archiver), owner);
		}

		public object CreateCommand()
		{
			return new SharedStringsReader(new SkipOperation(archiver), owner);
		}

		public StylesReader CreateSchema()
		{
			return new StylesReader(new SkipOperation(archiver), owner);
		}

		public object CreateTransaction(string sheetName, WorkbookReader2 workbook, WorkbookRelsReader relationships)
		{
			return new SheetReader(new SkipOperation(archiver), owner, sheetName, workbook, relationships);
		}

		public void Finish()
		{
			archiver.Reset();
		}
	}
}
