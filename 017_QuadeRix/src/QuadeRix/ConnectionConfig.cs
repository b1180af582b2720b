namespace QuadeRix
{
	/// <summary>
	/// The style of a cell, row or column as the sheet and the style sheet hand it around: the
	/// font, number format, fill and alignment in a FontStyle2 and the borders in a CellStyle.
	/// Each setter marks what it changed, so applying a style to a range changes only that.
	/// </summary>
	internal sealed class ConnectionConfig
	{
		private FontStyle2 font;

		private CellStyle border;

		public static ConnectionConfig Default = new ConnectionConfig();

		public ConnectionConfig() : this(new FontStyle2(), new CellStyle())
		{
		}

		public ConnectionConfig(FontStyle2 font, CellStyle border)
		{
			this.font = font;
			this.border = border;
		}

		public FontStyle2 GetTextSettings()
		{
			return this.font;
		}

		public CellStyle GetValues()
		{
			return this.border;
		}

		public ConnectionConfig Clone()
		{
			return new ConnectionConfig(this.font.Clone(), this.border.Clone());
		}

		public bool SameAs(ConnectionConfig other)
		{
			return other != null && this.font.IsSameAs(other.font) && this.border.SameAs(other.border);
		}

		// Number format, font name, size, style (bold and italic), effect, color and underline.
		public string GetPassword() { return this.font.GetFamilyName(); }
		public void SetPassword(string value) { this.font.SetFamilyName(value); }
		public string GetText() { return this.font.GetFontName(); }
		public void SetText(string value) { this.font.SetFontName(value); }
		public double GetRatio() { return this.font.GetSize(); }
		public void SetRatio(double value) { this.font.SetSize(value); }
		public int GetCount() { return this.font.GetFamily(); }
		public void SetCount(int value) { this.font.SetFamily(value); }
		public int GetIndex() { return this.font.GetCharset(); }
		public void SetIndex(int value) { this.font.SetCharset(value); }
		public string GetMessage() { return this.font.GetScheme(); }
		public void SetMessage(string value) { this.font.SetScheme(value); }
		public int GetVersion() { return this.font.GetIndex(); }
		public void SetLevel(int value) { this.font.SetIndex(value); }

		// Fill background, foreground and pattern.
		public string GetHost() { return this.font.GetFontId(); }
		public void SetHost(string value) { this.font.SetFontId(value); }
		public string GetAlias() { return this.font.GetColor(); }
		public void SetAlias(string value) { this.font.SetColor(value); }
		public string GetPath() { return this.font.GetTint(); }
		public void SetPath(string value) { this.font.SetTint(value); }

		// Wrapping, rotation, horizontal and vertical alignment.
		public bool GetEnabled() { return this.font.IsBold(); }
		public void SetEnabled(bool value) { this.font.SetBold(value); }
		public int GetIndexValue() { return this.font.GetOutline(); }
		public void SetIndexValue(int value) { this.font.SetOutline(value); }
		public int GetSize() { return this.font.GetMajor(); }
		public void SetPort(int value) { this.font.SetMajor(value); }
		public int GetOpenState() { return this.font.GetMinor(); }
		public void SetSize(int value) { this.font.SetMinor(value); }

		/// <summary>
		/// What the setters changed, as bits: alignment 1, 2, 1024 and 2048, number format 4,
		/// font 8, 16, 32, 64, 4096 and 8192, fill 128, 256 and 16384, borders 512.
		/// </summary>
		public int GetFlags()
		{
			return this.font.DirtyFlags | (this.border.changed != 0 ? 512 : 0);
		}

		// The left, right, top, bottom, inner horizontal and inner vertical borders: style and color.
		public int GetRetries() { return this.border.leftStyle; }
		public void SetRetries(int value) { this.border.leftStyle = value; this.border.changed = 1; }
		public string GetDomain() { return this.border.leftColor; }
		public void SetDomain(string value) { this.border.leftColor = value; this.border.changed = 1; }
		public int GetMode() { return this.border.rightStyle; }
		public void SetMode(int value) { this.border.rightStyle = value; this.border.changed = 1; }
		public string GetSecret() { return this.border.rightColor; }
		public void SetSecret(string value) { this.border.rightColor = value; this.border.changed = 1; }
		public int GetDelay() { return this.border.topStyle; }
		public void SetDelay(int value) { this.border.topStyle = value; this.border.changed = 1; }
		public string GetTags() { return this.border.topColor; }
		public void SetTags(string value) { this.border.topColor = value; this.border.changed = 1; }
		public int GetTimeout() { return this.border.bottomStyle; }
		public void SetTimeout(int value) { this.border.bottomStyle = value; this.border.changed = 1; }
		public string GetLabel() { return this.border.bottomColor; }
		public void SetLabel(string value) { this.border.bottomColor = value; this.border.changed = 1; }
		public int GetProtocol() { return this.border.innerHorizontalStyle; }
		public void SetProtocol(int value) { this.border.innerHorizontalStyle = value; this.border.changed = 1; }
		public string GetUserName() { return this.border.innerHorizontalColor; }
		public void SetUserName(string value) { this.border.innerHorizontalColor = value; this.border.changed = 1; }
		public int GetLimit() { return this.border.innerVerticalStyle; }
		public void SetLimit(int value) { this.border.innerVerticalStyle = value; this.border.changed = 1; }
		public string GetAccount() { return this.border.innerVerticalColor; }
		public void SetAccount(string value) { this.border.innerVerticalColor = value; this.border.changed = 1; }
	}
}
