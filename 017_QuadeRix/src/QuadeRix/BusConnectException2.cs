/*
 * Turns a ConnectionException into a serializable exception that keeps a numeric code. The message
 * comes from Describe, the code from ReadErrorCode, and the inner exception is the first link in
 * the chain that is not a ConnectionException. The code defaults to -1 and is saved and restored
 * under the "code" key.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace QuadeRix {
	[Serializable]
	internal class BusConnectException2 : SystemException {
		protected BusConnectException2 (SerializationInfo si, StreamingContext context) : base (si, context) {
			_code = -1;
			_code = si.GetInt32("code");
			
		}
		
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter=true)]
		public override void GetObjectData(SerializationInfo si, StreamingContext context) {
			base.GetObjectData(si, context);
			si.AddValue("code", _code);
		}
		
		private int _code = -1;
		
		/// <summary>
		/// Skips every ConnectionException layer, so a ConnectionException wrapping an IOException
		/// yields the IOException, and a chain made only of ConnectionExceptions yields null.
		/// </summary>
		private static Exception rootEx(Exception ex) {
			while (ex != null && ex is ConnectionException) ex = ex.InnerException;
			return ex;
		}

		public BusConnectException2() {}
		public BusConnectException2(string message) : this(message, null) {}
		internal BusConnectException2(ConnectionException e) : this(e.Describe(), e) {}
		public BusConnectException2(string message, Exception e) : base(message, rootEx(e)) {
			// The code is read from the exception passed in, not from the unwrapped root, so any
			// other exception type leaves it at -1.
			if (e != null && e is ConnectionException) _code = ((ConnectionException)(e)).ReadErrorCode();
		}

		/// <summary>
		/// The error code reported by the component itself.
		/// </summary>
		public int ErrorCode { get { return _code; } }
		public int GetErrorCode() { return _code; }
	}
}
