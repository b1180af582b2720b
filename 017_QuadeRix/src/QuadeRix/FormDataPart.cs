using System;
using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// One file variable of a multipart form post (MultipartFormRequest): the field name, the
	/// file name sent, and the content, from a local file, a stream or bytes; as a MIME part it
	/// carries a form-data disposition with the field and file names. Some members hide
	/// MimeEntity's under the names the form components call.
	/// </summary>
	internal sealed class FormDataPart : MimeEntity
	{
		internal sealed class SavedState {
			internal ElementList attachments;
			internal bool isEmpty, isHtml, isPlain;
			internal string label;
		}
		private string fileName = "";
		private StreamWrapper file;

		public FormDataPart() : this("", "", (StreamWrapper)null, (byte[])null)
		{
		}

		public FormDataPart(string name, string fileName) : this(name, fileName, (StreamWrapper)null, (byte[])null)
		{
		}

		public FormDataPart(string name, StreamWrapper stream) : this(name, "", stream, (byte[])null)
		{
		}

		public FormDataPart(string name, byte[] data) : this(name, "", (StreamWrapper)null, data)
		{
		}

		public FormDataPart(string name, string fileName, StreamWrapper stream, byte[] data)
		{
			SetName(name);
			SetContentId(fileName);
			if (data != null)
			{
				SetBytes(data);
			}
			else if (stream != null)
			{
				SetFile(stream);
			}
			else if (this.fileName.Length > 0 && File.Exists(this.fileName))
			{
				SetBody(File.ReadAllBytes(this.fileName));
			}
		}

		public override void SetName(string name)
		{
			base.SetName(EncodingHelper.NullToEmptyString(name));
			UpdateDisposition();
		}

		/// <summary>The file name (a local path is read for the content, its last part is sent).</summary>
		public string GetFileName4() { return fileName; }
		public string GetFieldName() { return fileName; }

		public new void SetContentId(string name)
		{
			fileName = EncodingHelper.NullToEmptyString(name);
			UpdateDisposition();
		}

		public void SetBytes(byte[] data)
		{
			SetBody(data ?? SessionBase.emptyBytes);
		}

		public StreamWrapper GetFile() { return file; }

		public void SetFile(StreamWrapper stream)
		{
			file = stream;
			if (stream != null)
			{
				MemoryStream content = new MemoryStream();
				((Stream)stream).CopyTo(content);
				SetBody(content.ToArray());
			}
		}

		private void UpdateDisposition()
		{
			string disposition = "form-data; name=\"" + GetFrameworkLabel() + "\"";
			if (fileName.Length > 0)
			{
				disposition += "; filename=\"" + Path.GetFileName(fileName) + "\"";
			}
			SetContentDisposition(disposition);
		}
	}
}
