/*
 * Every IMessageWriter method is implemented here as an empty virtual body, so a subclass
 * overrides only the messages it handles and all others are silently dropped. The nested Slot
 * struct only carries an As2Sender2 payload.
 */
using System.Security.Cryptography;


using System.Runtime.InteropServices;

using MelmeTro;
using System.CodeDom.Compiler;
using System.Xml.Serialization;

namespace QuadeRix
{
    abstract class ConnectionBase5 : IMessageWriter
    {
        /// <summary>
        /// With auto layout the runtime may reorder fields, so this struct cannot be marshaled to
        /// unmanaged code.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct Slot
        {
            internal As2Sender2 Payload;
        }

        protected ConnectionBase5()
        {
            // NOP
        }

        /// <summary>
        /// Any call a subclass does not override returns without effect or error, whatever its
        /// arguments, null included.
        /// </summary>
        public virtual void SendCode(int code, string message)
        {
        }

        public virtual void SendFrame(string name, int index, string value)
        {
        }

        public virtual void SendStatus(int status, string description)
        {
        }

        public virtual void Acknowledge(int id)
        {
        }

        public virtual void SendNotice(int level, string message)
        {
        }

        public virtual void SendPair(string name, string value)
        {
        }

        public virtual void SendFlags(string name, bool[] flags)
        {
        }

        public virtual void SendRecord(string key, string name, string type, string value, string extra, bool flag)
        {
        }

        public virtual void SendBinary(byte[] data, string name, string type, string encoding, bool[] flags)
        {
        }

        public virtual void SendCommand(string command)
        {
        }

        public virtual void Reset(int id)
        {
        }

        public virtual void SendEvent(string name, int code, string detail)
        {
        }

        /// <summary>
        /// The base body does not check offset and length against data.
        /// </summary>
        public virtual void SendBlock(int id, long offset, int length, byte[] data)
        {
        }
    }
}
