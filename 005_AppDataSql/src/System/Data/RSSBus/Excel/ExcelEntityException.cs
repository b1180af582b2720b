/*
 * Carries a numeric error code with a DbException, prefixing it to the message, so code 42 with
 * "x" reads "[42] x". The code survives serialization under the key "code".
 */
using System.Runtime.Serialization;
using System;
namespace System.Data.RSSBus.Excel
{
    [Serializable]
    public class ExcelEntityException : System.Data.Common.DbException
    {
        internal int ErrorCode;

        public ExcelEntityException(int code, string message) : base("[" + code + "] " + message)
        {
            ErrorCode = code;
        }

        public ExcelEntityException(int code, string message, Exception innerException) : base("[" + code + "] " + message, innerException)
        {
            ErrorCode = code;
        }

        protected ExcelEntityException(SerializationInfo info, StreamingContext ctxt) : base(info, ctxt)
        {
            // Reads the key that GetObjectData writes; the two names must stay the same, or
            // deserialization fails.
            ErrorCode = (int)info.GetValue("code", typeof(int));
        }

        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("code", this.ErrorCode);
            // The code is added before the base class stores its own state in the same
            // SerializationInfo.
            base.GetObjectData(info, context);
        }
    }
}
