/*
 * DbException carrying a numeric code that is also put in front of the message. Code 240 with its
 * stock text, for example, reads "[240] You must specify a connection object...". The code
 * survives serialization under the key "code".
 */
using System;
using System.Data.Common;
using App.Archiving;

namespace System.Data.RSSBus.Excel
{
    [Serializable]
    public class ExcelException : System.Data.Common.DbException
    {
        /// <summary>
        /// Internal field; inside this assembly it hides the inherited ErrorCode property, which is
        /// what outside callers see.
        /// </summary>
        internal int ErrorCode = 0;

        public ExcelException( int code, string message ) : base( "[" + code + "] " + message ) { ErrorCode = code; }
        public ExcelException( int code, string message, System.Exception innerException ) : base( "[" + code + "] " + message , innerException) { ErrorCode = code; }
        /// <summary>
        /// Reads the "code" entry written by GetObjectData, so the two key names must match.
        /// </summary>
        protected ExcelException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctxt) : base(info, ctxt) { ErrorCode = (int) info.GetValue("code", typeof(int)); }
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) { info.AddValue("code", ErrorCode); base.GetObjectData(info, context); }
    }
}
