using System;
using System.Runtime.Serialization;
using HttpOpsp;

namespace nsoftware.BribeNexSSL {
  [Serializable()]
	class BribeNexSSLException : System.SystemException {
    internal BribeNexSSLException(NativeError nativeEx)
			: this(nativeEx.Ja(), (System.Exception)nativeEx) { }


        /// <summary>
        /// Adds the numeric code to the serialized data next to the base fields, so it survives
        /// serialization.
        /// </summary>
        [System.Security.Permissions.SecurityPermissionAttribute(
         System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo si, StreamingContext context)
        {
            base.GetObjectData(si, context);
            SerializationHelper.t(si, "code", code, 772, 795);
        }
        private static System.Exception getRootException(System.Exception ex)
        {
            // Strips every NativeError wrapper; a null argument passes through as null.
            while (ex != null && ex is NativeError)
                ex = ExceptionMapper.D(ex, 400, 391);
            return ex;
        }

        public BribeNexSSLException() { }

        /// <summary>
        /// Code is read before unwrapping, from the NativeError passed in.
        /// </summary>
        public BribeNexSSLException(string p, System.Exception b)
            : base(p, getRootException(b))
        {
            if (b is NativeError)
                code = ((NativeError)b).Jb();
        }

        private int code = -1;
    internal static System.DateTime GetCurrentTime(int key1, int key2)
    {
        return System.DateTime.Now;
    }
  }
}
