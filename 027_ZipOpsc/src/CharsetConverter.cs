namespace ZipOpsc
{
	/// <summary>
	/// The "charset" (also "encoding") and "charsetmode" settings of a component, as
	/// ConfigurableBase reads and writes them.
	/// </summary>
	internal sealed class CharsetConverter
	{
		private string charset = "";

		private int mode;

		internal CharsetConverter(bool initial)
		{
		}

		internal void SplitCharset(string value)
		{
			charset = value ?? "";
		}

		internal string GetQualifiedName()
		{
			return charset;
		}

		internal void SetMode(int value)
		{
			mode = value;
		}

		internal int GetMode()
		{
			return mode;
		}
	}
}
