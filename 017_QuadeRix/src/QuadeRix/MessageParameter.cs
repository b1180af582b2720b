/*
 * Stores a name string and an integer, keeping the name inside a provider info holder's Value and
 * the integer in a plain field. Constructors default to an empty name and zero. The address,
 * address type and short-named accessors read and write those same two values. Clone gives each
 * copy its own holder.
 */
namespace QuadeRix
{
    internal sealed class MessageParameter : EdiNodeBase
    {
        internal const int StateInitial = 0;
        internal const int StateReady = 1;
        private int timeout;
        /// <summary>
        /// GetName reads Value with an as cast, so any non-string Value comes back as null.
        /// </summary>
        private CDataMySqlProvider.ProviderInfo nameInfo = new CDataMySqlProvider.ProviderInfo();
        public MessageParameter()
          : this("", 0)
        {
        }
        public MessageParameter(string name)
          : this(name, 0)
        {
        }
        public MessageParameter(string name, int timeout)
        {
            this.nameInfo.Value = name;
            this.timeout = timeout;
        }
        public string GetName()
        {
            return this.nameInfo.Value as string;
        }
        public int GetTimeout()
        {
            return this.timeout;
        }
        public void SetName(string name)
        {
            this.nameInfo.Value = name;
        }
        public void SetTimeout(int timeout)
        {
            this.timeout = timeout;
        }
        // The SMPP wrappers read and set the recipient's address and type under these names.
        public string GetAddress() { return GetName(); }
        public void SetAddress(string address) { SetName(address); }
        /// <summary>
        /// Address type and timeout share one field, so setting either overwrites the other.
        /// </summary>
        public int GetAddressType() { return GetTimeout(); }
        public void SetAddressType(int type) { SetTimeout(type); }
        public string A() { return GetName(); }
        public void sR(string address) { SetName(address); }
        public int T() { return GetTimeout(); }
        public void sf(int type) { SetTimeout(type); }
        public override object Clone()
        {
            MessageParameter copy = (MessageParameter)this.MemberwiseClone();
            // MemberwiseClone copies the holder reference, so without a fresh holder SetName on
            // the copy would rename the original too.
            copy.nameInfo = new CDataMySqlProvider.ProviderInfo();
            copy.nameInfo.Value = this.nameInfo.Value;
            return copy;
        }
    }
}
