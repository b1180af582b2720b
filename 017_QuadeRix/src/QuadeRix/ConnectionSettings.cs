/*
 * Holds a value and label pair, with the value kept in a ProviderInfo's Value. Both constructors
 * start from empty strings; the two-argument one then overwrites them with its arguments.
 */
namespace QuadeRix
{
	using System;
	internal sealed class ConnectionSettings : EdiNodeBase {
		public ConnectionSettings()
        {
            info = new CDataMySqlProvider.ProviderInfo();
            string empty = "";
            this.info.Value = empty as string;
            this.label = "";
        }
		public ConnectionSettings(String value, String label)
        {
            this.info = new CDataMySqlProvider.ProviderInfo();
            string empty = "";
            this.info.Value = empty as string;
            this.label = "";

            this.info.Value = value;
            this.label = label;
        }
		public string GetValue()
        {
            string v = (string)this.info.Value;
            return v;
        }
		public string GetLabel()
        {
            string v = (string)this.label;
            return v;
        }
		public void SetValue(string value)
        {
            this.info.Value = value as string;
        }
        public void SetLabel(string value)
        {
            this.label = value;
        }


        private string label;
        private CDataMySqlProvider.ProviderInfo info;
    }
}
