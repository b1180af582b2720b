namespace shared30l
{
    /// <summary>
    /// Same layout as ConfigurationSection2, with Body optional.
    /// </summary>
    internal sealed class ConfigurationSectionDefaults : ConfigurationSection2
    {
        public ConfigurationSectionDefaults()
        {
        }
    }
}
