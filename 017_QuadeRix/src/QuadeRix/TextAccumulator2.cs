namespace QuadeRix
{
	/// <summary>
	/// Pairs a label with a buffer built word by word, space separated.
	/// </summary>
	internal sealed class TextAccumulator2 : EdiNodeBase
	{
		public TextAccumulator2() : this("", "")
		{
		}

		private string text = "";
		private string buffer = "";

		public TextAccumulator2(string text, string buffer)
		{
			this.text = text;
			this.buffer = buffer;
		}

		public void SetText(string value)
		{
			text = value;
		}

		public string GetFrameworkLabel()
		{
			return text;
		}

		public void SetBuffer(string value)
		{
			buffer = value;
		}

		public string GetBuffer()
		{
			return buffer;
		}

		public void AppendWord(string word)
		{
			if (EncodeStream.GetStringLength<string>(buffer, 129, 182) > 0)
				buffer = PathAndCryptoSupport.JoinPaths<string, string>(buffer, " ", 507, 476);
			buffer += word;
		}

		/// <summary>
		/// With separate false the word is joined with no space, e.g. "ab" plus "cd" gives "abcd".
		/// </summary>
		public void AppendWordIf(string word, bool separate)
		{
			if (EncodeStream.GetStringLength<string>(buffer, 481, 470) > 0 && separate)
				buffer = PathAndCryptoSupport.JoinPaths<string, string>(buffer, " ", 462, 489);
			buffer += word;
		}

		public bool Matches(string value)
		{
			// The label is compared ignoring case.
			return EncodingHelper.EqualsIgnoreCaseText(value, text);
		}

		internal static bool IsRootedPath(string path, int key1, int key2)
		{
			return System.IO.Path.IsPathRooted(path);
		}
	}
}
