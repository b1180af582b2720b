using System;
using MelmeTro;
using System.Resources;
using System.ComponentModel.Design;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Net;
using System.Net.Sockets;
using QuadeRix;

namespace QuadeRix
{
    /// <summary>
    /// Pairs a text value with an integer count. The text is stored in a
    /// BusMessageBase.ConnectionHolder.
    /// </summary>
    internal sealed class CountedValue : System.ICloneable
    {
        #region Properties

        private int count;
        private BusMessageBase.ConnectionHolder holder;
        #endregion

        #region Constructors
        public CountedValue(int count, string value)
        {
            // The holder is created before its d buffer, which the accessors depend on.
            this.holder = new BusMessageBase.ConnectionHolder();
            this.holder.d = new TextBuffer2();
            this.holder.d.Set(value);
            this.count = count;
        }
        public CountedValue()
        {
            this.holder = new BusMessageBase.ConnectionHolder();
            this.holder.d = new TextBuffer2();
            ResetEntry();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Clears all properties.
        /// </summary>
        public void ResetEntry()
        {
            this.holder.d.Reset();
            this.count = 0;
        }
        public string GetValue()
        {
            return this.holder.d.GetText();
        }
        public int GetCount()
        {
            return this.count;
        }
        public void SetValue(string value)
        {
            this.holder.d.Set(value);
        }
        public void SetCount(int value)
        {
            this.count = value;
        }
        #endregion

        #region ICloneable implementation
        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        public object Clone()
        {
            // The clone gets its own holder and buffer, filled with the current text.
            object copy = new CountedValue(this.count, this.holder.d.GetText());
            return copy;
        }
        #endregion


        /// <summary>
        /// Returns the address from the packet information. The branch and key arguments are not
        /// read.
        /// </summary>
        internal static IPAddress GetPacketAddress(ref System.Net.Sockets.IPPacketInformation packetInformation, int branch, char key)
        {
            return packetInformation.Address;
        }

        /// <summary>
        /// Only forwards to XmlWriter.WriteStartElement. The type parameters are cast to string, so
        /// callers must pass strings or null. first and second are not read.
        /// </summary>
        internal static void WriteStartElementWithNamespace<T0, T1, T2, T3>(T2 writer, T3 prefix, T1 localName, T0 namespaceUri, short first, short second) where T0: class where T1: class where T2: System.Xml.XmlWriter where T3: class
        {
            writer.WriteStartElement((string)(object)prefix, (string)(object)localName, (string)(object)namespaceUri);
        }
    }
}
