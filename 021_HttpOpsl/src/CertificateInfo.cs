/*
 * Describes one multipart part: content id, field name, content type, file path and disposition
 * sit in private fields, while file name, type parameters, encoding, body, length and disposition
 * parameters go into a HeaderPart. GetData returns the body held in memory or, failing that, loads
 * it from the saved file.
 */
using System;

namespace HttpOpsl
{
	/// <summary>
	/// One part of a multipart request (form field name, file name, content type and id, encoding,
	/// disposition, body or the file it was saved to), as CertificateLoader fills it and httpReceive reads it.
	/// </summary>
	public class CertificateInfo
	{
		/// <summary>
		/// Created with the object and never replaced here, so the setters that write through it
		/// never meet a null part.
		/// </summary>
		private HttpOpsException.HeaderPart part = new HttpOpsException.HeaderPart();

		private string contentId = null;

		private string fieldName = null;

		private string contentType = null;

		private string filePath = null;

		private string disposition = null;

		public void SetContentId(string value)
		{
			contentId = value;
		}

		public string GetFieldName()
		{
			return fieldName as string;
		}

		public void SetFieldName(string value)
		{
			fieldName = value;
		}

		public string GetFileName()
		{
			return part.FileName as string;
		}

		public void SetFileName(string value)
		{
			CertificateInfo info = this;
			info.part.FileName = (value as string);
		}

		public void SetContentType(string value)
		{
			contentType = value;
		}

		public void SetTypeParameters(string value)
		{
			CertificateInfo info = this;
			info.part.TypeParameters = (value as string);
		}

		public void SetEncoding(int value)
		{
			CertificateInfo info = this;
			info.part.Encoding = value;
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
			// The file is read only when no body is held yet and filePath names an existing file;
			// the bytes are then kept in part.Data, so later calls skip the disk.
			if (part.Data == null && !OAuthValidator.IsNullOrEmpty(filePath) && OAuthValidator.FileExists(filePath))
			{
				// A failed read is ignored and leaves Data null, so the caller gets null instead
				// of an exception.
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

		public void SetDisposition(string value)
		{
			disposition = value;
		}

		public void SetDispositionParameters(string value)
		{
			CertificateInfo info = this;
			info.part.DispositionParameters = value;
		}
	}
}
