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
			if (part.Data == null && !OAuthValidator.IsNullOrEmpty(filePath) && OAuthValidator.FileExists(filePath))
			{
				try
				{
					ByteTables reader = new ByteTables(filePath);
					CertificateInfo info = this;
					info.part.Data = (OAuthValidator.ReadStreamToEnd(reader) as byte[]);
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

		/// <summary>
		/// A MIME part's values under the names CertificateLoader sets and httpReceive reads: its form
		/// field name f (Subject), file name X/c (Tag), body S/w (Data), saved file y/t (FilePath), and
		/// content type u, content id N, type parameters ur, encoding i, body length d, disposition q,
		/// disposition parameters uu.
		/// </summary>
		public void f(string value) { SetSubject(value); }
		public string f() { return GetSubject(); }
		public void X(string value) { SetTag(value); }
		public string c() { return GetTag(); }
		public void S(byte[] value) { SetData(value); }
		public byte[] w() { return GetData(); }
		public void y(string value) { SetFilePath(value); }
		public string t() { return GetFilePath(); }
		public void u(string value) { SetIssuer(value); }
		public void N(string value) { SetStore(value); }
		public void ur(string value) { SetValue(value); }
		public void i(int value) { SetOffset(value); }
		public void d(int value) { SetLength(value); }
		public void q(string value) { SetLabel(value); }
		public void uu(string value) { SetPrefix(value); }
	}
}
