using System;
using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// Wraps a MIME message and forwards its notifications to a registered callback.
	/// </summary>
	class MimeWrapper
		: IAttributeWriter, IDisposable
	{
		public MimeWrapper() : this(null)
		{
		}

		MimeMessage message = null;
		IRecordCounter callback = null;

		/// <summary>
		/// A null callback is allowed; notifications are then dropped.
		/// </summary>
		public MimeWrapper(
			IRecordCounter callback
			)
		{
			this.callback = callback;
			try
			{
				// A ConnectionException here leaves message null, so later calls throw
				// NullReferenceException rather than ResultCodeException.
				this.message = new MimeMessage(this, this);

				// Content type, content id, file name and boundary start as empty strings rather
				// than unset values.
				this.message.SetContentType("");
				this.message.SetContentId("");
				this.message.SetFileName("");
				this.message.SetBoundaryText("");
			}
			catch (ConnectionException)
			{
			}
		}

		/// <summary>
		/// Safe to call twice; message is nulled after the first dispose.
		/// </summary>
		public void Dispose()
		{
			if (this.message != null)
			{
				this.message.Dispose();
				this.message = null;
			}
		}

		public void RegisterCallback(IRecordCounter callback)
		{
			this.callback = callback;
		}

		public string GetContentType()
		{
			return (string)this.message.GetContentType();
		}

		public void SetContentType(string contentType)
		{
			try
			{
				this.message.SetContentType(contentType);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public string GetContentId()
		{
			return this.message.GetContentId() as string;
		}

		public void SetContentId(string contentId)
		{
			try
			{
				this.message.SetContentId(contentId);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public string GetFileName()
		{
			return this.message.GetFileName() as string;
		}

		public void SetFileName(string fileName)
		{
			try
			{
				this.message.SetFileName(fileName);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public byte[] GetBody()
		{
			return (byte[])this.message.GetBody();
		}

		/// <summary>
		/// Unlike SetPartBody, the array is passed without cloning, so later changes by the caller
		/// may reach the message.
		/// </summary>
		public void SetBody(byte[] body)
		{
			try
			{
				this.message.SetBody(body);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void SetBody(byte[] body, int offset, int count)
		{
			try
			{
				this.message.SetBody(EncodingHelper.SliceBytes(body, offset, count));
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void SetBodyText(string text)
		{
			try
			{
				this.message.SetBody(EncodingHelper.EncodeDefault(text));
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void RemoveHeader(int index)
		{
			// An out-of-range index throws from the header list; it is not converted to
			// ResultCodeException.
			this.message.GetHeaders().RemoveAt(index);
		}

		public void ClearHeaders()
		{
			this.message.GetHeaders().Clear();
		}

		public void AddHeader()
		{
			this.message.GetHeaders().Add(new TextAccumulator2());
		}

		public void AddHeader(string field, string value)
		{
			this.message.GetHeaders().Add(new TextAccumulator2(field, value));
		}

		public int GetHeaderCount()
		{
			return this.message.GetHeaders().Count;
		}

		public string GetHeaderField(int index)
		{
			// Each header entry is assumed to be a TextAccumulator2; any other entry throws
			// InvalidCastException.
			return (string)((TextAccumulator2)this.message.GetHeaders()[index]).GetFrameworkLabel();
		}

		public void SetHeaderField(int index, string field)
		{
			try
			{
				((TextAccumulator2)this.message.GetHeaders()[index]).SetText(field);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public string GetHeaderValue(int index)
		{
			return (string)((TextAccumulator2)this.message.GetHeaders()[index]).GetBuffer();
		}

		public void SetHeaderValue(int index, string value)
		{
			try
			{
				((TextAccumulator2)this.message.GetHeaders()[index]).SetBuffer(value);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public string GetBoundary()
		{
			return (string)this.message.GetBoundaryText();
		}

		public void SetBoundary(string boundary)
		{
			try
			{
				this.message.SetBoundaryText(boundary);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void RemovePart(int index)
		{
			this.message.GetParts().RemoveAt(index);
		}

		public void ClearParts()
		{
			this.message.GetParts().Clear();
		}

		public void AddPart()
		{
			this.message.GetParts().Add(new MimeEntity());
		}

		public void AddPart(string source)
		{
			this.message.GetParts().Add(new MimeEntity(source));
		}

		public void AddPart(byte[] data)
		{
			this.message.GetParts().Add(new MimeEntity(data != null ? (byte[])data.Clone() : null));
		}

		public void AddPart(Stream stream)
		{
			// The stream must already be a StreamWrapper; any other Stream fails the cast with
			// InvalidCastException.
			this.message.GetParts().Add(new MimeEntity((StreamWrapper)stream));
		}

		public void AddPart(Stream stream, string name)
		{
			this.message.GetParts().Add(new MimeEntity((StreamWrapper)stream, name));
		}

		public int GetPartCount()
		{
			return this.message.GetParts().Count;
		}

		/// <summary>
		/// Index bounds are checked by the parts list; an out-of-range index throws before any part
		/// method runs.
		/// </summary>
		private MimeEntity GetPart(int index)
		{
			return (MimeEntity)this.message.GetParts()[index];
		}

		public string GetPartContentDisposition(int index)
		{
			return GetPart(index).GetDispositionType() as string;
		}

		public void SetPartContentDisposition(int index, string disposition)
		{
			try
			{
				GetPart(index).SetContentDisposition(disposition);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public string GetPartDispositionParameters(int index)
		{
			return GetPart(index).GetDispositionParameters() as string;
		}

		public void SetPartDispositionParameters(int index, string parameters)
		{
			try
			{
				GetPart(index).ParseDispositionParameters(parameters);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public string GetPartContentId(int index)
		{
			return (string)GetPart(index).GetContentId();
		}

		public void SetPartContentId(int index, string contentId)
		{
			try
			{
				GetPart(index).SetContentId(contentId);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public string GetPartContentType(int index)
		{
			return (string)GetPart(index).GetContentType();
		}

		public void SetPartContentType(int index, string contentType)
		{
			try
			{
				GetPart(index).SetContentType(contentType);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public string GetPartContentTypeParameters(int index)
		{
			return (string)GetPart(index).GetContentTypeParameters();
		}

		public void SetPartContentTypeParameters(int index, string parameters)
		{
			try
			{
				GetPart(index).ParseContentTypeParameters(parameters);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public string GetPartSourcePath(int index)
		{
			return GetPart(index).GetSource() as string;
		}

		public void SetPartSourcePath(int index, string path)
		{
			try
			{
				GetPart(index).SetSourcePath(path);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public byte[] GetPartBody(int index)
		{
			return (byte[])GetPart(index).GetBody();
		}

		public string GetPartBodyText(int index)
		{
			object text;
			try
			{
				// The part body is decoded with a value taken from the message, so the same bytes
				// may decode differently on another message.
				text = CodecHelper.GetString(GetPart(index).GetBody(), this.message.GetSigningCertificate());
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
			return text as string;
		}

		public void SetPartBody(int index, byte[] body)
		{
			try
			{
				// The body is cloned so later changes by the caller do not reach the part; null
				// stays null.
				GetPart(index).SetBody(body != null ? (byte[])body.Clone() : null);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void SetPartBody(int index, byte[] body, int offset, int count)
		{
			try
			{
				// A bad offset or count fails inside SliceBytes before the part is touched.
				GetPart(index).SetBody(EncodingHelper.SliceBytes(body, offset, count));
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void SetPartBodyText(int index, string text)
		{
			try
			{
				GetPart(index).SetBody(EncodingHelper.EncodeDefault(text));
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public int GetPartEncoding(int index)
		{
			return GetPart(index).GetOsMajorVersion();
		}

		public void SetPartEncoding(int index, int encoding)
		{
			try
			{
				GetPart(index).SetEncodingIndex(encoding);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public string GetPartFileName(int index)
		{
			return (string)GetPart(index).GetFileName();
		}

		public void SetPartFileName(int index, string fileName)
		{
			try
			{
				GetPart(index).SetFileName(fileName);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public string GetPartHeaders(int index)
		{
			return (string)GetPart(index).GetHeadersText();
		}

		public void SetPartHeaders(int index, string headers)
		{
			try
			{
				GetPart(index).SetHeadersFromText(headers);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public string GetPartName(int index)
		{
			return GetPart(index).GetFrameworkLabel() as string;
		}

		public void SetPartName(int index, string name)
		{
			try
			{
				GetPart(index).SetName(name);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public Stream GetPartInputStream(int index)
		{
			return (Stream)GetPart(index).GetSourceStream();
		}

		public void SetPartInputStream(int index, Stream stream)
		{
			try
			{
				GetPart(index).SetSourceStream((StreamWrapper)stream);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public Stream GetPartOutputStream(int index)
		{
			return (Stream)GetPart(index).GetSavedStream();
		}

		public void SetPartOutputStream(int index, Stream stream)
		{
			try
			{
				GetPart(index).SaveTo((StreamWrapper)stream);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public int GetPartBodyLength(int index)
		{
			return GetPart(index).GetBodyLength();
		}

		public string Config(string setting)
		{
			object result;
			try
			{
				result = this.message.GetConfigValue(setting);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
			// A non-string result throws InvalidCastException outside the try, so it is not
			// converted.
			return (string)result;
		}

		public void ParseFile()
		{
			try
			{
				this.message.ParseFile();
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void SetInputStream(Stream stream)
		{
			try
			{
				this.message.SetInputStream((StreamWrapper)stream);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		/// <summary>
		/// Parses the stream given to SetInputStream, so SetInputStream must be called first.
		/// </summary>
		public void ParseStream()
		{
			try
			{
				this.message.GetHashAlgorithm();
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void WriteToFile()
		{
			try
			{
				this.message.WriteToFile();
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void SetOutputStream(Stream stream)
		{
			try
			{
				this.message.SetOutputStream((StreamWrapper)stream);
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void WriteToStream()
		{
			try
			{
				this.message.WriteToStream();
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		public void WriteBuffer()
		{
			try
			{
				this.message.WriteBuffer();
			}
			catch (ConnectionException se)
			{
				throw new ResultCodeException(se);
			}
		}

		/// <summary>
		/// Forwarders are virtual so subclasses can intercept; each drops the notification when no
		/// callback is set.
		/// </summary>
		public virtual void NotifyTextChanged(
			int index,
			string text
			)
		{
			if(this.callback != null)
			{
				this.callback.ReportCount(index, text);
			}
		}

		public virtual void NotifyDataChanged(
			int index,
			string text,
			byte [] data
			)
		{
			if(this.callback != null)
			{
				this.callback.ReportData(index, text, data);
			}
		}

		public virtual void NotifyItemRemoved(
			int index
			)
		{
			if(this.callback != null)
			{
				this.callback.ReportTotal(index);
			}
		}
	}
}
