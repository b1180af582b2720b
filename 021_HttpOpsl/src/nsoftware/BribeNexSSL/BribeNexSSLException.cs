/*
 * Serializable exception built from a native HttpOpsException: the message comes from ReadMessage,
 * the code from ReadErrorCode. The inner exception is what remains after ExceptionMapper.D is
 * applied repeatedly until the result is no longer an HttpOpsException. The code is then written
 * to serialization data under "code".
 */
using System;
using System.Runtime.Serialization;
using HttpOpsp;
using HttpOpsl;

namespace nsoftware.BribeNexSSL {
  [Serializable()]
	partial class BribeNexSSLException : System.SystemException {
    internal BribeNexSSLException(HttpOpsException nativeEx)
			: this(nativeEx.ReadMessage(), (System.Exception)nativeEx) { }


        [System.Security.Permissions.SecurityPermissionAttribute(
         System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo si, StreamingContext context)
        {
            base.GetObjectData(si, context);
            // Writes the code after the base fields; it is -1 when no native error was given.
            SerializationHelper.t(si, "code", code, 772, 795);
        }
        private static System.Exception getRootException(System.Exception ex)
        {
            // Strips every HttpOpsException wrapper; a null argument passes through as null.
            while (ex != null && ex is HttpOpsException)
                ex = ExceptionMapper.D(ex, 400, 391);
            return ex;
        }

        public BribeNexSSLException() { }

        /// <summary>
        /// Code is read before unwrapping, from the HttpOpsException passed in.
        /// </summary>
        public BribeNexSSLException(string p, System.Exception b)
            : base(p, getRootException(b))
        {
            if (b is HttpOpsException)
                code = ((HttpOpsException)b).ReadErrorCode();
        }

        /// <summary>
        /// Stays -1 for the parameterless constructor and for any inner exception that is not an
        /// HttpOpsException.
        /// </summary>
        private int code = -1;
    internal static System.DateTime GetCurrentTime(int key1, int key2)
    {
        // Returns local clock time; both key arguments are ignored.
        return System.DateTime.Now;
    }
  }
}
