/*
 * Plain holder of public, mutable fields with defaults (Handle -1, TimeoutSeconds 60, string
 * fields null) plus three integer state constants, with no methods.
 */
namespace shared30l
{
	sealed class NativeInteropHelpers
	{
		public int Handle = -1;
		public string StoreName = null;
		public	string	StoreLocation = null;
		public string Thumbprint = null;
		public string SubjectName = null;
		public string Password = null;
		public string FriendlyName = null;
		public const int StateStart = 0;
		public const int StateBody = 1;

		public const int StateEnd = 4;

		public int TimeoutSeconds = 60;
	}
}
