using System;
using System.Runtime.Serialization;
using HttpOpsp;
using HttpOpsl;

namespace nsoftware.BribeNex {
  [Serializable()]
	class BribeNexException : System.SystemException {
    /// <summary>
    /// Takes the message from ReadMessage() and keeps the native error as the inner exception, so ReadErrorCode() can
    /// supply the code.
    /// </summary>
    internal BribeNexException(HttpOpsException nativeEx)
			: this(nativeEx.ReadMessage(), (System.Exception)nativeEx) { }


		[System.Security.Permissions.SecurityPermissionAttribute(
         System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
		public override void GetObjectData(SerializationInfo si, StreamingContext context) {
			base.GetObjectData(si, context);
			SerializationHelper.t(si, "code", code, 463, 464);
		}

		/// <summary>
		/// Unwraps nested HttpOpsException layers until a non-native exception or null remains, so the
		/// base sees that root.
		/// </summary>
		static System.Exception getRootException(System.Exception ex) {
			while (ex != null && ex is HttpOpsException)
        ex = ExceptionMapper.D(ex, 855, 832);
			return ex;
		}

		public BribeNexException() {}

		/// <summary>
		/// Code stays -1 unless the inner exception is an HttpOpsException; the check uses the unwrapped
		/// argument, not the root.
		/// </summary>
		public BribeNexException(string message, System.Exception innerException) : base(message, getRootException(innerException)) {
			if (innerException is HttpOpsException)
        code = ((HttpOpsException)innerException).ReadErrorCode();
		}

		/// <summary>
		/// -1 marks an error built without a native code.
		/// </summary>
		private int code = -1;
    internal static string JoinStrings(string first, string second, string third, int key1, int key2)
    {
        return first + second + third;
    }

    internal static void AddToTable(System.Collections.Hashtable table, object key, object value, int key1, int key2)
    {
        table.Add(key, value);
    }
	}
}
