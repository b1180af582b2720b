using MelmeTro;

namespace QuadeRix {
    /// <summary>
    /// Filter used when listing entries of kind "file". It accepts a name only when it refers to a
    /// file and equals the pattern exactly, with no wildcard expansion.
    /// </summary>
    internal sealed class WildcardFilter : ICutoffChecker {
        private string pattern = "*";

        public WildcardFilter()
        {
        }

        public WildcardFilter(string pattern)
        {
            this.pattern = pattern;
        }

        public bool IsBeforeCutoff(FileInfoWrapper directory, string name) // Accept
        {
            FileInfoWrapper file = new FileInfoWrapper(directory.GetPath(), name);
            // The name is compared to the pattern as a whole string. With the default "*", only an
            // entry literally named "*" would match.
            bool accepted = file.IsFile() && RsbUtilities.EqualsInvariant(name, pattern);
            return accepted;
        }
    }
}
