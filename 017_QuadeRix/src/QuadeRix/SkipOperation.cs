namespace QuadeRix
{
	/// <summary>
	/// Reads one archive entry for a reader of the workbook package (ArchiveWriter's
	/// CreateProgressWriter): SendTarget extracts the bound entry, whose chunks reach the sink
	/// through ReportProgress, and reports that nothing more is to come.
	/// </summary>
	internal sealed class SkipOperation : TransferHandlerBase
	{
		public SkipOperation(ZipArchiver a) : base(a)
		{
		}

		public override bool SendTarget()
		{
			this.Session.ExtractMatching(this.Target);
			return false;
		}

		public override void Detach()
		{
			// Clearing the listener stops further chunks from reaching the sink.
			this.Session.Listener = null;
		}
	}
}
