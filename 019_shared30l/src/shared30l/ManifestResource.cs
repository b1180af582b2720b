namespace shared30l
{
    /// <summary>
    /// Has no members of its own. It encodes exactly as its base class does.
    /// </summary>
    internal sealed class ManifestResource : ConfigurationSection2
    {
        public ManifestResource()
        {
        }

        internal static System.IO.Stream OpenResource(System.Reflection.Assembly assembly, string name, int key1, int key2)
        {

            return assembly.GetManifestResourceStream(name);

        }
    }

}
