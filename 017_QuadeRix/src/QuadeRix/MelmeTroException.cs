/*
 * Defines an exception that carries an integer code, and a receiver base class whose callbacks do
 * nothing by default. The exception keeps its code in the Count of a MacState, which defaults to
 * -1. Serialization saves the code under the name "code", and the serialization constructor
 * restores it. Subclasses of the receiver override only the callbacks they need.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace QuadeRix
{
    internal partial class MelmeTroException : System.SystemException
    {
        /// <summary>
        /// Every constructor path creates this state, so Code and GetCode never read a null state.
        /// </summary>
        private MacData.MacState state;
        protected MelmeTroException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
            state = new MacData.MacState();
            int initialCode = -1;
            state.Count = initialCode;
            // A stored value replaces the -1 set above; if "code" is absent, GetValue throws a
            // SerializationException.
            int code = (int)info.GetValue("code", typeof(int));
            state.Count = code;
        }
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter = true)]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            // Base data is written first, then the code under the same name the serialization
            // constructor reads.
            base.GetObjectData(info, context);
            info.AddValue("code", state.Count);
        }
        public MelmeTroException()
        {
            state = new MacData.MacState();
            int initialCode = -1;
            // -1 marks an exception created without a code.
            state.Count = initialCode;
        }
        public MelmeTroException(string message) : this(message, (System.Exception)null)
        {
        }
        public MelmeTroException(string message, System.Exception inner) : base(message, inner)
        {
            state = new MacData.MacState();
            int initialCode = -1;
            state.Count = initialCode;
        }
        /// <summary>
        /// The error's description becomes the message and the error becomes the inner exception;
        /// the code stays -1.
        /// </summary>
        internal MelmeTroException(ConnectionException error) : this(error.Describe(), (System.Exception)error)
        {
        }
        public int Code
        {
            get
            {
                int code = state.Count;
                return code;
            }
        }
        /// <summary>
        /// Returns the same value as Code.
        /// </summary>
        public int GetCode()
        {
            int code = state.Count;
            return code;
        }
    }
    /// <summary>
    /// Each ITagWriter callback is an empty virtual method, so unhandled messages, records or
    /// chunks are silently ignored.
    /// </summary>
    internal abstract class MessageReceiverBase : ITagWriter
    {
        public virtual void OnMessage(int code, string message)
        {
        }
        public virtual void OnRecord(string name, int index, string value)
        {
        }
        public virtual void OnError(int code, string message)
        {
        }
        public virtual void OnCount(int count)
        {
        }
        public virtual void OnWarning(int code, string message)
        {
        }
        public virtual void OnAttribute(string name, string value)
        {
        }
        public virtual void OnFlags(string name, bool[] flags)
        {
        }
        public virtual void OnColumnDefinition(string name, string type, string size, string precision, string scale, bool nullable)
        {
        }
        public virtual void OnBlob(byte[] data, string name, string type, string encoding, bool[] flags)
        {
        }
        public virtual void OnTableName(string name)
        {
        }
        public virtual void OnResultCount(int count)
        {
        }
        public virtual void OnField(string name, int index, string value)
        {
        }
        public virtual void OnChunk(int index, long offset, int length, byte[] data)
        {
        }
        /// <summary>
        /// Protected, so only subclasses can create instances.
        /// </summary>
        protected MessageReceiverBase()
        {
        }
    }
}
