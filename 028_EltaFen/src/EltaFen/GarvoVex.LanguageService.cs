namespace EltaFen {
    using MelmeTro;
    using System.IO;

    internal sealed partial class LanguageService : RSBLanguageService {
        /// <summary>
        /// The engine is kept on the helper object, and every later call goes through it, so it
        /// must not be null.
        /// </summary>
        public LanguageService(BusContext engine) : base() {
            this.T = new AssemblyCompanyReader.x();
            this.T.k = engine;
        }

        public void Write(string text) {
            // Output is written and then flushed only when a scope value exists; with none, the
            // text is dropped silently.
            if (this.T.k.GetScopeValue() != null) {
                this.T.k.GetScopeValue().e(CertificateCodec.EncodeDefaultBytes(text));
                this.T.k.GetScopeValue().U();
            }
        }

        public RSBItem GetItem(string schema) {
            object result = null;
            // Returns null when no item is registered under the schema; a found item is wrapped
            // and marked writable so scripts can change it.
            FeedData item = (FeedData)this.T.k.LookupItem(schema);
            if (item != null) {
                result = new RssBusItem(item);
                ((RssBusItem)result).SetWritable(true);
            }
            return ((RSBItem)result);
        }

        public string Format(string format, string[] strings, string[] config) {
            string result = "";
            // Unknown formatter names, or ones of the wrong kind, give an empty string instead of
            // an error.
            object formatter = this.T.k.GetFormatter(format);
            if (formatter is RSBFormatter)
                result = ((RSBFormatter)formatter).Format(strings, config);
            return (string)result;
        }

        public string Format(string name, RSBItem item, string[] config) {
            string result = "";
            object formatter = this.T.k.GetItemFormatter(name);
            if (formatter is RSBItemFormatter)
                result = ((RSBItemFormatter)formatter).FormatItem(item, config);
            return (string)result;
        }

        public string Format(string name, string feed, string[] config) {
            object formatter = this.T.k.GetFeedFormatter(name);
            // Feed formatting always throws, even when a formatter of that name exists.
            throw new RSBException("Not_Implemented", "The formatting for a feed has not yet been implemented in the language service.");
        }

        public void SetItem(string schema, RSBItem item) {
            // The item must be an RssBusItem or the cast throws; its data is merged into the
            // engine item for the schema.
            FeedData coreItem = ((RssBusItem)item).GetItem();
            FeedData sysItem = (FeedData)this.T.k.EnsureItem(schema);
            sysItem.qg(coreItem);
        }

        public void RsbImport(string procName, string objName, string path) {
            // Delegates imports to the engine's writer, which must implement IScriptLoader;
            // otherwise the call throws NullReferenceException.
            object callFunc = this.T.k.GetWriter();
            (callFunc as IScriptLoader).F(procName, objName, path);
        }

        internal static void DeleteDirectory<T0>(T0 path, bool recursive, int key1, int key2) where T0 : class {
            Directory.Delete((string)(object)path, recursive);
        }
    }
}
