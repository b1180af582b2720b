namespace shared30v
{
	internal sealed partial class ControlHelper : DecryptorBase
	{
		internal ControlHelper(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(iv, 8, 8, mode, padding)
		{
			if (this.an != System.Security.Cryptography.CipherMode.CFB && this.an != System.Security.Cryptography.CipherMode.OFB)
			{
				this.I = CipherKeyOps.G(key);
			}
			else
			{
				this.I = CipherKeyOps.G(key);
			}

			this.ah = true;
			this.ai = true;
		}

		static ControlHelper()
		{
			RuntimeInitializer.O();
		}

		/// <summary>
		/// CFB and OFB decrypt by running the cipher forward over the feedback block. That is why
		/// they take CipherKeyOps.j, the same call the encryptor uses, while other modes use
		/// CipherKeyOps.w.
		/// </summary>
		protected override void TransformBlocks()
		{
			if (this.an != System.Security.Cryptography.CipherMode.CFB && this.an != System.Security.Cryptography.CipherMode.OFB)
			{
				CipherKeyOps.j(this.al, this.I);
			}
			else
			{
				CipherKeyOps.w(this.al, this.I);
			}
		}

		internal static int CompareStrings(string first, string second, int check, int mask)
		{
			// string.CompareTo is culture-sensitive, so the ordering follows the current culture.
			return first.CompareTo(second);
		}

		internal static string SubstringOf(System.Text.StringBuilder builder, int startIndex, int length, int check, int mask)
		{
			return builder.ToString(startIndex, length);
		}

		internal static object GetSelectedItem(System.Windows.Forms.ComboBox comboBox, int check, int mask)
		{
			return comboBox.SelectedItem;
		}
	}
}
