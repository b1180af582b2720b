namespace SmtpOpsu
{
	/// <summary>
	/// One message recipient: display name, bare address, RCPT options and kind (0 To, 1 Cc,
	/// 2 Bcc).
	/// </summary>
	internal sealed class Item
	{
		private string name;
		private string address;
		private string options;
		private int kind;

		public Item() : this("", "", "", 0)
		{
		}

		public Item(string name, string address, string options, int kind)
		{
			this.name = name;
			this.address = address;
			this.options = options;
			this.kind = kind;
		}

		public string GetName()
		{
			return name;
		}

		public string GetAddress()
		{
			return address;
		}

		public string GetOptions()
		{
			return options;
		}

		public int GetKind()
		{
			return kind;
		}
	}
}
