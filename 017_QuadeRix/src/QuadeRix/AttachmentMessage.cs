/*
 * Represents one MIME attachment on top of MimeEntity. Every constructor except the (bool,
 * MimeMessage) one funnels into the five-argument constructor. That constructor stores the body
 * bytes, file name, content type, message text and display name, then fixes encoding index 2 and
 * the "attachment" disposition. The message text lives in the inherited DefaultCharset slot and
 * the display name in nameInfo. GetFileName may copy the source file into the folder given to
 * SetFileName2 before it answers.
 */
namespace QuadeRix
{
	internal sealed class AttachmentMessage : MimeEntity
	{
		/// <summary>
		/// Wraps an existing entity for a message and only resets the attachment-specific state to
		/// empty strings; it does not set data, names or disposition.
		/// </summary>
		public AttachmentMessage(bool flag, MimeMessage message): base(flag, message) {
			DefaultCharset = "";
			this.nameInfo = new CDataMySqlProvider.ProviderInfo ();
			object empty = "";
			this.nameInfo.Value = empty as string;
			this.targetPath = "";
		}

		/// <summary>
		/// Every overload below fills its omitted arguments with empty strings and empty data
		/// before delegating.
		/// </summary>
		public AttachmentMessage (): this(EdiConstants2.EmptyBytes, "", "", "", "") {}

		public AttachmentMessage (string fileName) : this(EdiConstants2.EmptyBytes, fileName, "", "", "") {}

		public AttachmentMessage (string fileName, string displayName) : this(EdiConstants2.EmptyBytes, fileName, displayName, "", "") {}

		public AttachmentMessage (string fileName, string displayName, string messageText) : this(EdiConstants2.EmptyBytes, fileName, displayName, messageText, "") {}

		public AttachmentMessage (string fileName, string displayName, string messageText, string contentType) : this(EdiConstants2.EmptyBytes, fileName, displayName, messageText, contentType) {}

		public AttachmentMessage (byte[] data) : this(data, "", "", "", "") {}

		public AttachmentMessage (byte[] data, string displayName) : this(data, "", displayName, "", "") {}

		public AttachmentMessage (byte[] data, string displayName, string messageText) : this(data, "", displayName, messageText, "") {}

		public AttachmentMessage (byte[] data, string displayName, string messageText, string contentType) : this(data, "", displayName, messageText, contentType) {}

		public AttachmentMessage (byte[] data, string fileName, string displayName, string messageText, string contentType) {
			DefaultCharset = "";
			this.nameInfo = new CDataMySqlProvider.ProviderInfo ();
			object empty = "";
			this.nameInfo.Value = empty as string;
			this.targetPath = "";

			// SetFileName runs before SetHeader and again at the end, so the inherited name also
			// follows the final file name after the content type is applied.
			this.SetData (data);
			this.SetFileName (fileName);
			this.SetHeader (contentType);
			this.SetMessageText (messageText);
			this.SetBoundary (displayName);
			// SetContentDisposition comes after the content type and encoding, so "attachment" is
			// set on an entity that already has its header values.
			this.SetEncodingIndex(2);
			this.SetContentDisposition("attachment");
			this.SetFileName (fileName);
		}

		public void SetData(byte[] data)
        {
            SetBody(data);
        }

		public void AppendData(byte[] data, int Offset, int length)
        {
            this.SetBodyRange(data, Offset, length);
        }

		/// <summary>
		/// Returns null when the body object is not a byte array, because of the `as` cast.
		/// </summary>
		public byte[] GetData()
        {
            object obj = this.GetBody();
            return obj as byte[];
        }

		public void SetMessageText(string text)
        {
            // The message text is held in the inherited DefaultCharset field, so this also
            // overwrites that value.
            this.DefaultCharset = text;
        }

		public string GetMessageText()
        {
            object v = this.DefaultCharset;
            return (string)v;
        }

		public override void SetFileName(string fileName)
        {
            // Keeps the inherited file name and the entity name the same.
            base.SetFileName(fileName);
            this.SetName(fileName);
        }

		public override string GetFileName()
        {
            bool flag = this.IsBodyLoaded;
            object v;
            // The copy path runs only while the body has not been loaded; once it is loaded, the
            // stored name is returned unchanged.
            if (!flag)
            {
                object obj = this.GetSource();
                bool flag2 = (this.FileName.Length == 0);
                if (flag2)
                {
                    // An empty file name falls back to the source, which must be a string path
                    // here or the cast throws.
                    this.FileName = (string)obj;
                }
                // With a target folder set, the source file is copied to that folder under its own
                // file name, and FileName switches to the copy's path. For example, a source
                // "in/a.pdf" with target "out" is copied into "out" under the name "a.pdf".
                flag2 = (this.targetPath.Length > 0);
                if (flag2)
                {
                    FileWrapper source = new FileWrapper((string)obj);
                    FileWrapper target = new FileWrapper(PathAndCryptoSupport.JoinPaths<string, string>(this.targetPath, new FileWrapper(this.FileName).GetName(), 988, 1012));
                    source.TryCopyTo(target);
                    this.FileName = target.GetPathOrFallback();
                }
            }
            v = base.GetFileName();
            return (string)v;
        }

		public void SetBoundary(string displayName)
        {
            // Despite its name, this stores the display name that GetDisplayName returns.
            this.nameInfo.Value = displayName;
        }

		public string GetDisplayName()
        {
            object v = this.nameInfo.Value;
            return (string)v;
        }

		public void SetAttachment(StreamWrapper stream)
        {
            this.SetSourceStream(stream);
        }

		public StreamWrapper GetAttachment()
        {
            object obj = this.GetSourceStream();
            return obj as StreamWrapper;
        }

		public void SetHeader(string contentType)
        {
            this.SetContentType(contentType);
        }

		public string GetContentName()
        {
            object v = this.GetContentType();
            return (string)v;
        }

		public void SetFileName2(string path)
        {
            // Sets the target folder used by GetFileName; an empty string turns the copy off.
            this.targetPath = path;
        }

		public string GetFileName2()
        {
            object v = this.targetPath;
            return v as string;
        }

		public void SetStreamBody(StreamWrapper stream)
        {
            this.SaveTo(stream);
        }

		public StreamWrapper GetStreamBody()
        {
            object obj = this.GetSavedStream();
            return (StreamWrapper)obj;
        }

        private string targetPath;
        private CDataMySqlProvider.ProviderInfo nameInfo;
	}
}
