/*
 * Holds certificate-related values as private fields with getters and setters, plus three static
 * pass-throughs. String fields start at BufferDefaults.EmptyString and content starts at
 * BufferDefaults.EmptyBytes rather than null. Version, label and comment can be set but have no
 * getter here.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Text;
namespace XmlOpsu
{
	internal sealed class SecurityRecord
	{
		private byte[] content = BufferDefaults.EmptyBytes;

		private int version = 0;

		private string name = BufferDefaults.EmptyString;

		private string issuer = BufferDefaults.EmptyString;

		private string signature = BufferDefaults.EmptyString;

		private string serial = BufferDefaults.EmptyString;

		private string thumbprint = BufferDefaults.EmptyString;

		private string keyId = BufferDefaults.EmptyString;

		private string label = BufferDefaults.EmptyString;

		private string alias = BufferDefaults.EmptyString;

		private string tag = BufferDefaults.EmptyString;

		private string format = BufferDefaults.EmptyString;

		private string comment = BufferDefaults.EmptyString;

		private string description = BufferDefaults.EmptyString;

		/// <summary>
		/// Each instance starts with its own new ObjectList.
		/// </summary>
		private ObjectList parameters = new ObjectList();

		internal SecurityRecord()
		{
		}

		/// <summary>
		/// Returns the stored array itself, so a caller who modifies it changes this record's
		/// content.
		/// </summary>
		public byte[] GetContent()
		{
			byte[] value = this.content;
			return value;
		}

		public void SetContent(byte[] value)
		{
			// Stores whatever ArrayHelper.CloneBytes returns for value, not value itself.
			this.content = ArrayHelper.CloneBytes(value);
		}

		public string GetName()
		{
			string value = this.name;
			return value;
		}

		public void SetName(string value)
		{
			this.name = value;
		}

		public string GetIssuer()
		{
			string value = this.issuer;
			return value;
		}

		public void SetIssuer(string value)
		{
			this.issuer = value;
		}

		public ObjectList GetParameters()
		{
			ObjectList value = this.parameters;
			return value;
		}

		public void SetParameters(ObjectList value)
		{
			// The list is stored by reference, so later changes made through the caller's list
			// show up here.
			this.parameters = value;
		}

		public string GetSignature()
		{
			string value = this.signature;
			return value;
		}

		public void SetSignature(string value)
		{
			this.signature = value;
		}

		public string GetSerial()
		{
			string value = this.serial;
			return value;
		}

		public void SetSerial(string value)
		{
			this.serial = value;
		}

		public string GetThumbprint()
		{
			string value = this.thumbprint;
			return value;
		}

		public void SetThumbprint(string value)
		{
			this.thumbprint = value;
		}

		public void SetVersion(int value)
		{
			this.version = value;
		}

		public string GetKeyId()
		{
			string value = this.keyId;
			return value;
		}

		public void SetKeyId(string value)
		{
			this.keyId = value;
		}

		public void SetLabel(string value)
		{
			this.label = value;
		}

		public string GetAlias()
		{
			string value = this.alias;
			return value;
		}

		public void SetAlias(string value)
		{
			this.alias = value;
		}

		public string GetTag()
		{
			string value = this.tag;
			return value;
		}

		public void SetTag(string value)
		{
			this.tag = value;
		}

		public string GetFormat()
		{
			string value = this.format;
			return value;
		}

		public void SetFormat(string value)
		{
			this.format = value;
		}

		public string GetDescription()
		{
			string value = this.description;
			return value;
		}

		public void SetDescription(string value)
		{
			this.description = value;
		}

		public void SetComment(string value)
		{
			this.comment = value;
		}

		/// <summary>
		/// Like the other static helpers, this one and the two after it ignore check1 and check2.
		/// It reads the clock on each call, in UTC.
		/// </summary>
		internal static DateTime GetUtcTimestamp(int check1, int check2)
		{
			return DateTime.UtcNow;
		}

		internal static void TruncateBuilder(StringBuilder builder, int length, int check1, int check2)
		{
			// Setting Length below the current length truncates the builder, while setting it
			// above pads with null characters.
			builder.Length = length;
		}

		internal static byte[] GetRawCertData(X509Certificate2 certificate, int check1, int check2)
		{
			// RawData is the certificate's encoded bytes as held by X509Certificate2.
			return certificate.RawData;
		}
	}
}
