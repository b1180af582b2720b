namespace QuadeRix {
    /// <summary>
    /// A named entry with two more values: an HTML mail's embedded image (its file, content id
    /// and content type), a proxy entry or a recipient of the mail wrappers.
    /// </summary>
    internal sealed class ConnectionSettings13 {
		/// <summary>Appends a range of characters to a builder; the last two arguments are not used.</summary>
		internal static System.Text.StringBuilder AppendChars<T0>(T0 builder, char[] chars, int offset, int length, int key1, int key2) where T0 : class
		{
			return ((System.Text.StringBuilder)(object)builder).Append(chars, offset, length);
		}

        private string name;
        private string second;
        private string baseName;

        public ConnectionSettings13() : this("") {
        }

        public ConnectionSettings13(string name) {
            this.name = name != null ? name : "";
            second = "";
            baseName = "";
        }

        public string GetName() {
            return name;
        }

        public void SetThird(string value) {
            name = value != null ? value : "";
        }

        public string GetSecond() {
            return second;
        }

        public void SetSecond(string value) {
            second = value != null ? value : "";
        }

        public string GetOsMajorVersion() {
            return baseName;
        }

        public void SetBaseName(string value) {
            baseName = value != null ? value : "";
        }
    }
}
