using MelmeTro.As2connectorOps;
namespace AS2Connector34y
{
	internal sealed class StringTokenizer : ArrayListEnumerator
	{
		private int position;
		private int length;
		private As2SettingsBuilder.ParseFlags flags;
		internal StringTokenizer()
		{
			this.flags.IsQuoted = true;
			this.Reset();
		}
		public void Reset()
		{
			this.description = "";
			this.position = 0;
			base.size = -1;
			this.isOptional = false;
			this.length = 0;
			this.W = " \t\n\r\u000C";
			this.flags.IsEscaped = false;
			this.flags.IsQuoted = true;
		}
		public string NextString()
		{
			return this.ReadToken();
		}
		private void SetMaxDelimiter()
		{
			if (this.W != null)
			{
				char max = '\0';
				for (int i = 0; i < HashDeriveBytes.GetStringLength<string>(this.W, '\u001F', '\u000C'); i++)
				{
					char c = CheckLicense.CharAt<string>(this.W, i, 'ǰ', 452);
					if (max < c)
					{
						max = c;
					}
				}
				this.flags.Character = max;
				return;
			}
			this.flags.Character = '\0';
		}
		internal StringTokenizer(string text, string delimiters, bool returnDelimiters)
		{
			this.flags.IsQuoted = true;
			this.position = 0;
			base.size = -1;
			this.isOptional = false;
			this.description = text;
			this.length = HashDeriveBytes.GetStringLength<string>(text, '͛', '͈');
			this.W = delimiters;
			this.flags.IsEscaped = returnDelimiters;
			this.SetMaxDelimiter();
			this.flags.IsQuoted = true;
		}
		internal StringTokenizer(string text, string delimiters) : this(text, delimiters, false)
		{
		}
		private int SkipDelimiters(int start)
		{
			if (this.W == null)
			{
				this.W = "";
			}
			int num = start;
			if (this.flags.IsQuoted)
			{
				while (!this.flags.IsEscaped && num < this.length)
				{
					char c = CheckLicense.CharAt<string>(this.description, num, 'ǆ', 498);
					if (c > this.flags.Character || EdiElementNode2.IndexOfChar<string>(this.W, c, 380, 361) < 0)
					{
						break;
					}
					num++;
				}
			}
			return num;
		}
		private int ScanToken(int start)
		{
			int num = start;
			while (num < this.length)
			{
				char c = CheckLicense.CharAt<string>(this.description, num, 'Ɩ', 418);
				if (c <= this.flags.Character && EdiElementNode2.IndexOfChar<string>(this.W, c, 421, 432) >= 0)
				{
					break;
				}
				num++;
			}
			if (this.flags.IsEscaped && start == num)
			{
				char c = CheckLicense.CharAt<string>(this.description, num, 'Ν', 937);
				if (c <= this.flags.Character && EdiElementNode2.IndexOfChar<string>(this.W, c, 15, 26) >= 0)
				{
					num++;
				}
			}
			return num;
		}
		public bool TryAdvance()
		{
			base.size = this.SkipDelimiters(this.position);
			return base.size < this.length;
		}
		public string ReadToken()
		{
			this.position = ((base.size >= 0 && !this.isOptional) ? base.size : this.SkipDelimiters(this.position));
			this.isOptional = false;
			base.size = -1;
			string result;
			if (this.position >= this.length)
			{
				result = "";
			}
			else
			{
				int num = this.position;
				this.position = this.ScanToken(this.position);
				if (!this.flags.IsQuoted)
				{
					this.position++;
					result = CertificateCodec.SliceString(this.description, num, this.position - 1);
				}
				else
				{
					result = CertificateCodec.SliceString(this.description, num, this.position);
				}
			}
			return result;
		}
		public override bool MoveNext()
		{
			return this.TryAdvance();
		}
		public override object GetNext()
		{
			return this.ReadToken();
		}
	}
}
