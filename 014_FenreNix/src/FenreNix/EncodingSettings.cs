namespace FenreNix
{
	/// <summary>
	/// The mode number and the character set of a session's text.
	/// </summary>
	internal sealed class EncodingSettings
	{
		private int mode;
		private string charset = "";

		public EncodingSettings(bool value) {
		}

		public void SetMode(int value) {
			mode = value;
		}

		public int GetMode() {
			return mode;
		}

		public void SetCharset(string value) {
			charset = value;
		}

		public object GetCharset() {
			return charset;
		}
	}
}
