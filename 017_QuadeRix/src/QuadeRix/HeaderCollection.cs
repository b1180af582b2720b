namespace QuadeRix
{
	/// <summary>
	/// The text buffer that holds a local file path for IdocConnector, IdocSchemaGenerator,
	/// TextBuffer3 and the S3 and Glacier clients: a TextBuffer2 that also answers to the names
	/// those callers use for clearing, reading, setting and measuring it.
	/// </summary>
	internal class HeaderCollection : TextBuffer2
	{
		public void S()
		{
			Clear();
		}

		public string c()
		{
			return GetText();
		}

		public void c(HeaderCollection other)
		{
			SetValue(other.GetText());
		}

		public void H(string text)
		{
			SetValue(text);
		}

		public int F()
		{
			return Length();
		}
	}
}
