namespace QuadeRix
{
  using System;
  using System.Runtime.InteropServices;
  using MelmeTro;

  /// <summary>
  /// A MIME entity whose body holds EDI content; the string constructors treat an empty content
  /// type or header text as "not given".
  /// </summary>
  internal sealed class EdiDocument : MimeEntity
  {
    #region Constructors
    /// <summary>
    /// Passes the writer flag and owning message straight to the base entity; no file name or
    /// headers are set here.
    /// </summary>
    public EdiDocument(bool writer, MimeMessage aggregator)
      : base(writer, aggregator)
    {
    }

    public EdiDocument()
      : this("", "", "")
    {
    }

    /// <param name="file">The file name of the document.</param>
    public EdiDocument(string file)
      : this(file, "", "")
    {
    }

    /// <param name="file">The file name of the document.</param>
    /// <param name="contentType">The content type of the document.</param>
    public EdiDocument(string file, string contentType)
      : this(file, contentType, "")
    {
    }

    /// <param name="file">The file name of the document.</param>
    /// <param name="contentType">The content type of the document.</param>
    /// <param name="headers">The header text of the document.</param>
    public EdiDocument(string file, string contentType, string headers)
    {
      SetFileName(file);
      // An empty content type leaves whatever default the base entity holds instead of overwriting
      // it with an empty string.
      if (contentType.Length > 0)
      {
        SetContentType(contentType);
      }

      SetHeadersFromText(headers);
    }
    #endregion

    #region Member Functions

    /// <summary>
    /// Returns the body of the document as an array of bytes.
    /// </summary>
    /// <returns>Array of type byte.</returns>
    public byte[] GetBytes()
    {
      object ret;
      ret = this.GetBody();
      // Yields null rather than throwing when the body is not a byte array.
      return (ret as byte[]);
    }

    public StreamWrapper GetContentId()
    {
      object ret;

      ret = this.GetSourceStream();

      // Unlike TryGetFile, this cast throws if the source stream is some other type.
      return (StreamWrapper)ret;
    }

    public StreamWrapper TryGetFile()
    {
      object ret;

      ret = this.GetSavedStream();

      // Returns null when no saved stream of the expected type exists.
      return (ret as StreamWrapper);
    }

    /// <summary>
    /// Sets the body of the document from an array of bytes.
    /// </summary>
    /// <param name="buffer">Byte array to be used as the body.</param>
    public void SetBytes(byte[] buffer)
    {
      this.SetBody(buffer);
    }

    /// <summary>
    /// Sets the body of the document from a range of an array of bytes.
    /// </summary>
    /// <param name="buffer">Byte array that holds the body.</param>
    /// <param name="offset">Start of bytes to use.</param>
    /// <param name="size">Number of bytes to use.</param>
    public void WriteRange(byte[] buffer, int offset, int size)
    {
      this.SetBodyRange(buffer, offset, size);
    }

    public void SetFile(StreamWrapper rcOp)
    {
      this.SetSourceStream(rcOp);
    }

    public void AddFile(StreamWrapper seg)
    {
      this.SaveTo(seg);
    }
    #endregion

    [StructLayout(LayoutKind.Auto)]
    internal struct EntryPair
    {
      internal EventAdapter First;
      internal IMessageQueueEvents Second;
    }
  }
}
