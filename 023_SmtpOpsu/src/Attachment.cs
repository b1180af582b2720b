/*
 * Message part that keeps a name and data in a PasswordToken's Password and Token fields, plus an
 * embedded flag.
 */
namespace SmtpOpsu
{
	internal sealed class Attachment : ProtocolMessage
	{
		private bool embedded;
		private Pkcs12SafeBag.PasswordToken token;
		public Attachment(string name, byte[] data, bool isEmbedded)
		{
			token = new Pkcs12SafeBag.PasswordToken();
			token.Password = "";
			token.Token = new byte[0];
			embedded = false;
			token.Password = name;
			token.Token = data;
			embedded = isEmbedded;
		}
		public string GetName2()
		{
			string name = token.Password;
			return name;
		}
		public byte[] GetData()
		{
			byte[] data = token.Token;
			return data;
		}
		public bool IsEmbedded()
		{
			bool result = embedded;
			return result;
		}
		public void SetData(byte[] data)
		{
			Attachment attachment = this;
			byte[] copy = CertificateCodec.CopyBytesOrEmpty(data);
			attachment.token.Token = copy;
		}
		/// <summary>
		/// MemberwiseClone is shallow, so a clone shares the same token, and SetData on either
		/// changes what GetData returns for both.
		/// </summary>
		public override object Clone()
		{
			object copy = MemberwiseClone();
			return copy;
		}
	}
}
