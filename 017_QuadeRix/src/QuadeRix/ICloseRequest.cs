namespace QuadeRix
{
	/// <summary>
	/// The status record of an IDoc that IdocConnector fills when it closes a read (status, its
	/// text with the parameters put in, creation date and time), read back through GetSyncObject.
	/// </summary>
	internal class ICloseRequest
	{
		private string code = "";

		private string text = "";

		private string date = "";

		private string time = "";

		/// <summary>Empties every field.</summary>
		public void j()
		{
			code = "";
			text = "";
			date = "";
			time = "";
		}

		public void D(string value)
		{
			code = value;
		}

		public void v(string value)
		{
			text = value;
		}

		public void j(string value)
		{
			date = value;
		}

		public void w(string value)
		{
			time = value;
		}

		public string GetCode()
		{
			return code;
		}

		public string GetText()
		{
			return text;
		}

		public string GetDate()
		{
			return date;
		}

		public string GetTime()
		{
			return time;
		}
	}
}
