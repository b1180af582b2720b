using System;

namespace HttpOpsl
{
	public class CertificateInfo
	{
		private HttpOpsException.HeaderPart part = new HttpOpsException.HeaderPart();

		private string store = null;

		private string subject = null;

		private string issuer = null;

		private string filePath = null;

		private string label = null;

		public void SetStore(string value)
		{
			store = value;
		}

		public string GetSubject()
		{
			return subject as string;
		}

		public void SetSubject(string value)
		{
			subject = value;
		}

		public string GetTag()
		{
			return part.Tag as string;
		}

		public void SetTag(string value)
		{
			CertificateInfo info = this;
			info.part.Tag = (value as string);
		}

		public void SetIssuer(string value)
		{
			issuer = value;
		}

		public void SetValue(string value)
		{
			CertificateInfo info = this;
			info.part.Value = (value as string);
		}

		public void SetOffset(int value)
		{
			CertificateInfo info = this;
			info.part.Offset = value;
		}

		public string GetFilePath()
		{
			return filePath as string;
		}

		public void SetFilePath(string value)
		{
			filePath = value;
		}

		public byte[] GetData()
		{
			if (part.Data == null && !OAuthValidator.p(filePath) && OAuthValidator.c(filePath))
			{
				try
				{
					ByteTables reader = new ByteTables(filePath);
					CertificateInfo info = this;
					info.part.Data = (OAuthValidator.G(reader) as byte[]);
				}
				catch (Exception)
				{
				}
			}
			return (part.Data as byte[]);
		}

		public void SetData(byte[] value)
		{
			CertificateInfo info = this;
			info.part.Data = (value as byte[]);
		}

		public void SetLength(int value)
		{
			CertificateInfo info = this;
			info.part.Length = value;
		}

		public void SetLabel(string value)
		{
			label = value;
		}

		public void SetPrefix(string value)
		{
			CertificateInfo info = this;
			info.part.Prefix = value;
		}
	}
}
