/*
 * Works like BusConnectException2: it unwraps ConnectionException layers into the inner exception,
 * takes the message from Describe and keeps ReadErrorCode as a code that defaults to -1 and is
 * serialized under "code". It also has a static helper that passes user, password and domain to a
 * Kerberos target.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace QuadeRix {
	[Serializable]
	internal class BusSessionException : SystemException {
		protected BusSessionException (SerializationInfo si, StreamingContext context) : base (si, context) {
			_code = -1;
			// GetValue with typeof(int) returns a boxed value that is unboxed here, and a missing
			// "code" entry makes deserialization throw.
			_code = (int)si.GetValue("code", typeof(int));
		}
		
		[SecurityPermission(SecurityAction.Demand, SerializationFormatter=true)]
		public override void GetObjectData(SerializationInfo si, StreamingContext context) {
			base.GetObjectData(si, context);
			si.AddValue("code", _code);
		}
		
		private int _code = -1;
		
		private static Exception rootEx(Exception ex) {
			while (ex != null && ex is ConnectionException) ex = ex.InnerException;
			return ex;
		}

		public BusSessionException() {}
		public BusSessionException(string message) : this(message, null) {}
		internal BusSessionException(ConnectionException e) : this(e.Describe(), e) {}
		public BusSessionException(string message, Exception e) : base(message, rootEx(e)) {
			if (e != null && e is ConnectionException) _code = ((ConnectionException)(e)).ReadErrorCode();
		}

		/// <summary>
		/// The error code reported by the component itself.
		/// </summary>
		public int ErrorCode { get { return _code; } }
		public int GetErrorCode() { return _code; }
		
		/// <summary>
		/// Each of user, password and domain is cast through object to string, so a non-string
		/// argument throws InvalidCastException and null is passed on as null.
		/// </summary>
		internal static void ApplyCredentials<teT0, tdT1, tkT2, tfT3>(tkT2 target, tfT3 user, tdT1 password, teT0 domain, short key1, short key2)
			where teT0: class where tdT1: class where tkT2: nsoftware.Sys.Internal.Public.Kerberos where tfT3: class {
			target.SetCredentials(((string)((object)(user))), ((string)((object)(password))), ((string)((object)(domain))));
		}
	}
}
