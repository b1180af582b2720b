/*
 * Holds a set of descriptive values: a byte payload, a list of items, one integer and several
 * strings, each read and written through a Get/Set pair with no validation. Title, Label, Summary,
 * Count, Version and Items live in the fields of the ListenerConfig held in settings; the rest sit
 * in their own private fields. The nested FileHeader is a separate data holder with no behaviour.
 */
namespace FenreNix {
    internal sealed class ConfigurationRecord {
        /// <summary>
        /// The length of a text.
        /// </summary>
        internal static int GetHeaderIndex<T0>(T0 text, int key1, int key2) where T0 : class {
            // The cast throws InvalidCastException if text is not a string, and a null text throws
            // NullReferenceException on Length; key1 and key2 are not used.
            return ((string)(object)text).Length;
        }

        private byte[] payload;

        private string contentType;

        private string subject;

        private string keywords;

        private string comment;

        private string category;

        private string owner;

        private string author;

        private AspNetServerHost.ListenerConfig settings;

        /// <summary>
        /// Starts every string at the empty string, Count at 0, the payload at
        /// ConnectionBase.emptyBytes and Items at a new empty list, so no getter returns null until
        /// a setter stores one.
        /// </summary>
        internal ConfigurationRecord() {
            settings = new AspNetServerHost.ListenerConfig();
            payload = ConnectionBase.emptyBytes;
            settings.Port = 0;
            settings.Host = "";
            contentType = "";
            settings.VirtualPath = "";
            subject = "";
            settings.PhysicalPath = "";
            keywords = "";
            comment = "";
            category = "";
            owner = "";
            author = "";
            settings.AppName = "";
            settings.Options = new TrackedArrayList();
        }

        /// <summary>
        /// Returns the stored array itself, so changes the caller makes to it reach this record.
        /// </summary>
        public byte[] GetPayload() {
            return payload;
        }

        public void SetPayload(byte[] c) {
            // Stores whatever PemConverter.CopyBytes returns for c, not c itself.
            payload = PemConverter.CopyBytes(c);
        }

        public string GetTitle() {
            return settings.Host;
        }

        public void SetTitle(string c) {
            settings.Host = c;
        }

        public string GetContentType() {
            return contentType;
        }

        public void SetContentType(string c) {
            contentType = c;
        }

        /// <summary>
        /// The list is shared in both directions: edits through the returned list, or through the
        /// one passed to SetItems, show up in this record.
        /// </summary>
        public TrackedArrayList GetItems() {
            return settings.Options;
        }

        public void SetItems(TrackedArrayList c) {
            settings.Options = c;
        }

        public string GetLabel() {
            return settings.VirtualPath;
        }

        public void SetLabel(string c) {
            settings.VirtualPath = c;
        }

        public string GetSubject() {
            return subject;
        }

        public void SetSubject(string c) {
            subject = c;
        }

        public string GetSummary() {
            return settings.PhysicalPath;
        }

        public void SetSummary(string c) {
            settings.PhysicalPath = c;
        }

        public int GetCount() {
            return settings.Port;
        }

        public void SetCount(int c) {
            settings.Port = c;
        }

        public string GetKeywords() {
            return keywords;
        }

        public void SetKeywords(string c) {
            keywords = c;
        }

        public string GetComment() {
            return this.comment;
        }

        public void SetComment(string c) {
            this.comment = c;
        }

        public string GetCategory() {
            return category;
        }

        public void SetCategory(string c) {
            category = c;
        }

        public string GetOwner() {
            return owner;
        }

        public void SetOwner(string c) {
            owner = c;
        }

        public string GetAuthor() {
            return author;
        }

        public void SetAuthor(string c) {
            author = c;
        }

        public string GetVersion() {
            return settings.AppName;
        }

        public void SetVersion(string c) {
            settings.AppName = c;
        }

        internal sealed class FileHeader {
            internal string Key;

            internal int Index;

            internal int Size;

            internal int Offset;

            internal long Position;

            internal long Length;

            internal bool IsValid;

            internal byte[] Bytes;

            internal string Path;

            internal int Flags;

            /// <summary>
            /// Leaves every field at its default: null references, zeros and false.
            /// </summary>
            internal FileHeader() {
            }
        }
    }
}
