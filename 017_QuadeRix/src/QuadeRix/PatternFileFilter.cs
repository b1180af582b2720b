using MelmeTro;
namespace QuadeRix {
    internal sealed class PatternFileFilter : ICutoffChecker {
        private CDataMySqlProvider.ProviderInfo filter;

        public PatternFileFilter() {
            this.filter = new CDataMySqlProvider.ProviderInfo();
            this.filter.Value = "*";
        }

        /// <summary>
        /// A null pattern replaces the "*" default.
        /// </summary>
        public PatternFileFilter(string pattern) {
            this.filter = new CDataMySqlProvider.ProviderInfo();
            this.filter.Value = "*";
            string value = pattern;
            this.filter.Value = value;
        }

        /// <summary>
        /// True only when the named entry passes IsDirectory() and its name equals the pattern exactly, so
        /// "*" matches only an entry literally named "*".
        /// </summary>
        public bool IsBeforeCutoff(FileInfoWrapper file, string name) {
            FileInfoWrapper entry = new FileInfoWrapper(file.GetPath(), name);
            bool matches = entry.IsDirectory() && RsbUtilities.EqualsInvariant(name, this.filter.Value);
            return matches;
        }
    }
}
