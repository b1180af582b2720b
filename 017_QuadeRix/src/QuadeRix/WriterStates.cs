namespace QuadeRix
{
	/// <summary>Holder of the settings and open files of XmlOutputWriter.</summary>
	internal sealed class WriterStates
	{
		internal struct WriterState
		{
			internal TextBuffer2 inputPath, outputPath, u;
			/// <summary>The output file while it is open.</summary>
			internal StreamWrapper outputFile;
			/// <summary>The log file while it is open.</summary>
			internal StreamWrapper logFile;
			internal bool K;
			/// <summary>Append to an existing output file.</summary>
			internal bool append;
		}
	}
}
