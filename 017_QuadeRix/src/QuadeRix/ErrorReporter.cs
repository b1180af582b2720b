namespace QuadeRix
{
	/// <summary>
	/// Reports that a byte buffer had to grow where it should not (a fixed-size buffer, or with
	/// tracing on), as a trace message; the keys are not used.
	/// </summary>
	internal static class ErrorReporter
	{
		internal static void j(int key1, char key2)
		{
			System.Diagnostics.Trace.WriteLine("Byte buffer grown beyond its fixed size.");
		}

		internal static void Report(int key1, char key2)
		{
			j(key1, key2);
		}
	}
}
