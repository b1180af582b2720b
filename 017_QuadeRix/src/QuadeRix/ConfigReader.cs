namespace QuadeRix
{
    /// <summary>
    /// One config setting (name[summary]=value) as the components' ParseConfigProperty reads it:
    /// OptionSet parses it, and the short names here are the ones those readers call.
    /// </summary>
    internal sealed class ConfigReader
    {
        private readonly OptionSet option;

        public ConfigReader(string setting)
        {
            option = new OptionSet(setting);
        }

        /// <summary>
        /// Whether the setting is named so (case ignored).
        /// </summary>
        public bool q(string name) { return option.NameEquals(name); }

        /// <summary>
        /// True when the setting has no value, i.e. the caller asks for the current one.
        /// </summary>
        public bool q() { return option.IsPresent(); }

        public bool F() { return option.GetBool(); }

        public int D() { return option.GetInt(); }

        public string T() { return option.GetValue(); }

        public string m() { return option.GetRawValue(); }

        public string n() { return option.GetName(); }
    }
}
