/*
 * Abstract base that implements IRouteStatusSink with empty virtual callbacks, so subclasses
 * override only the events they handle, and offers static helpers for substring search, reading a
 * RAS entry's phone number and building a certificate request.
 */
using System;
using nsoftware.Sys.Internal.Public;

namespace QuadeRix
{
	internal abstract class ConnectionHandlerBase2 : IRouteStatusSink
    {
		#region Constructors

		protected ConnectionHandlerBase2() {}
		#endregion

		public virtual void OnMessageReceived(string source, int code, string message) { }
		public virtual void OnCodeReceived(int code) { }
		public virtual void OnWarning(int code, string message) { }
		public virtual void OnProgress(int percent, string message) { }
		public virtual void OnPacketReceived(byte[] data, string source, string destination, string info, bool[] flags) { }
		public virtual void OnHeaderReceived(string header) { }
		public virtual void OnStateChanged(int state) { }
		public virtual void OnBytesTransferred(int direction, long bytes, int percent) { }

		#region Helper Methods.

		/// <summary>
		/// Casts both arguments to string and uses String.IndexOf, which compares by current
		/// culture: "abcd" and "cd" give 2, and no match gives -1. A non-string argument throws
		/// InvalidCastException.
		/// </summary>
		internal static int FindTextIndex<T0, T1>(T0 source, T1 value, int flags, Int16 mode) where T0: class where T1: class
		{
			return ((String)(object)source).IndexOf((String)(object)value);
		}

		internal static string GetLocalPhoneNumber<T0>(T0 entry, char flags, short mode) where T0: nsoftware.Sys.Internal.Public.RASENTRY
		{
			return (string)(object)entry.szLocalPhoneNumber;
		}

		/// <summary>
		/// Delegates parsing of the request bytes to CertMgrLib.SetCSR.
		/// </summary>
		internal static nsoftware.Sys.Internal.Public.CERT_REQUEST_INFO BuildCertRequest(byte[] request, short mode, char flags)
		{
			return nsoftware.Sys.Internal.Public.CertMgrLib.SetCSR(request);
		}

		#endregion

		/// <summary>
		/// Same cast-and-search as FindTextIndex, with the same results and exceptions.
		/// </summary>
		internal static int IndexOf2<T0, T1>(T0 text, T1 value, int key1, int key2) where T0 : class where T1 : class
		{
			return ((string)(object)text).IndexOf((string)(object)value);
		}
	}
}
