using System;
using System.Runtime.Serialization;


namespace nsoftware.BribeNex {
	[System.Serializable()]
	class BribeNexException : SystemException {

		private int errorCode = -1;

		internal BribeNexException(SFTPConnector10X.LM ip) : this(ip.XL(), ip) {
		}

		///<summary> Constructs a default exception.</summary>
		public BribeNexException() : base() {}

		///<summary> Constructs an exception and sets the message. </summary>
                public BribeNexException(string message, Exception innerException) : base(message, UnwrapInner(innerException)) {
			// The code is read from the LM passed in, before unwrapping; any other inner exception
			// leaves it at -1.
			if (innerException != null && innerException as SFTPConnector10X.LM != null)
				errorCode = ((SFTPConnector10X.LM)innerException).XK();
		}
		/// <summary>
		/// Skips every LM layer so the base exception's InnerException is the first non-LM cause,
		/// or null if the chain holds only LM exceptions.
		/// </summary>
		static Exception UnwrapInner(Exception exception) {
			while(exception != null && exception as SFTPConnector10X.LM != null)
				exception = exception.InnerException;
			return (Exception)exception;
		}

		///<summary> Gets the object data for serialization.  Major .NET languages should automatically call this. </summary>
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			// Stored under "code" so the error code survives serialization.
			info.AddValue("code", errorCode);
		}
	}
}
