namespace EltaFen
{
	/// <summary>
	/// <p>Holds a source and a path to be matched.</p>
	/// </summary>
	internal sealed class ResourceLocator : MessageBase
	{
        private Utf8StringValue.ContentHolder source;

		public ResourceLocator() : this("", "") {}

		public ResourceLocator(string ownerUrl, string destinationUrl)
		{
            source = new Utf8StringValue.ContentHolder();
            // The source starts empty but is replaced by the constructor argument at once, so it
            // can be null if null is passed.
            source.Content = "";
			// Token holds the path. Its Get and Set methods and AppendPath all operate on this one
			// base field.
			this.Token = "";
			source.Content = ownerUrl;
			this.Token = destinationUrl;
		}

		/// <summary>
		/// Sets the source to be checked for a match.
		/// </summary>
		/// <param name="fAccount">The source.</param>
		public void SetSource(string fAccount)
		{
			ResourceLocator current = this;
            string value = fAccount;
            current.source.Content = value;
		}

		/// <summary>
		/// Returns the source to be checked for a match.
		/// </summary>
		public string GetSource()
		{
            object value = source.Content;
            return (string)(value);
		}

		/// <summary>
		/// Sets the path.
		/// </summary>
		public void SetPath(string value){
			this.Token = value;
		}

		/// <summary>
		/// Returns the path.
		/// </summary>
		public string GetPath()
		{
            object value = this.Token;
			return (string)(value);
		}
        
		/// <summary>
		/// Appends the value to the path, separated by a space when the path is not empty.
		/// </summary>
		public void AppendPath(string value)
		{
			ResourceLocator current = this;
            string text = value;
			// A space is inserted only when the path already has text. Appending to an empty path
			// adds no leading space.
			bool isEmpty = !(ConnectionBase.MeasureLength<string>(current.Token, 878, 'ͺ') > 0);
			if (!isEmpty)
			{
				current.Token = EventDispatcher.JoinPair(current.Token, " ", 213, 145);
			}
			// The value is appended even when it is null or empty. A non-empty path then ends with
			// a trailing space.
			current.Token += text;
		}

        /// <summary>
		/// Checks whether the value matches the source.
        /// </summary>
		/// <param name="value">The value to check.</param>
		/// <returns>
        /// True if the value matches, false otherwise.
		/// </returns>
        public bool MatchesSource(string value)
        {
            // The comparison ignores case. Whether null on either side matches depends on
            // EqualsIgnoreCase.
            bool matches = ByteConverter.EqualsIgnoreCase(value, this.source.Content);
            return matches;
        }
	}
}
