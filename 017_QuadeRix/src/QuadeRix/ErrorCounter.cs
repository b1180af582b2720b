/*
 * Counts reported errors: each ReportError call adds one to a private counter, which starts at
 * zero, and ignores every argument; GetErrorCount returns the total so far.
 */
namespace QuadeRix {
	internal sealed class ErrorCounter : IDetailSink {
		private int errorCount;

		public ErrorCounter() {
			this.errorCount = 0;
			return;
		}

		public void ReportError(int code, string message, int line, string segment, string element, string component, string errorCode, int position) {
			this.errorCount++;
			return;
		}

		public int GetErrorCount() {
			return this.errorCount;
		}
		internal static string GetEntryName<T0>(T0 parameters, int key, char seed) where T0 : nsoftware.Sys.Internal.Public.StructBase { return ((nsoftware.Sys.Internal.Public.RASDIALPARAMS)(object)parameters).szEntryName; }
	}
}
