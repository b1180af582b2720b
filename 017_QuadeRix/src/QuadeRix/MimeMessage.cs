/*
 * Parses a MIME message into a root entity and a list of parts, and writes the root and its parts
 * back out as a multipart message. Every parse or write goes through RunAction, which claims a
 * busy flag under syncObject. It then picks a source or sink: a file path or buffer held as the
 * root part's body, or a caller's seekable stream. The action is recorded in NW so GetBody and
 * WritePart later know where the parsed bytes came from. ParseBody records each part's offset and
 * length rather than its bytes, WritePart decodes a part on demand from that source, and
 * WriteMessage streams each part through EncodePart with progress.
 */
using System;

namespace QuadeRix {
internal class MimeMessage : ExpectSession {
  public const int ActionCopy = 3;
  public const int ActionSave = 4;
  public const int ActionAppend = 5;
  public const int ActionReset = 6;
  public const int ErrorInvalidIndex = 280;
  public const int ErrorBadVersion = 281;
  public const int ErrorNoBoundary = 282;
  public const int ErrorBusy = 283;
  public const int ErrorRead = 284;
  public const int ErrorWrite = 286;
  public const int ErrorOpen = 287;
  public const int ErrorNotSeekable = 289;
  public const int ErrorNotSeekableInput = 290;
  protected internal const int StateIdle2 = 0;
  protected internal const int StateFile = 1;
  protected internal const int StateStream = 2;
  protected internal const int StateBytes = 3;
  protected internal const int StateDisk = 4;
  protected internal const int StateReader = 5;
  protected internal const int StateWriter = 6;
  protected internal const int StateDone2 = 7;
  public const int ModeNone = 0;
  public const int ModeFile = 1;
  public const int ModeBuffer = 2;
  public const int ModeStream = 3;
  public const int ModeCustom = 4;
  private const int LineLength = 76;
  private const int QuotedPrintableEncoding = 1;
  private const int Base64Encoding = 2;
  private const int FileSource = 1;
  private const int BufferSource = 2;

  /// <summary>
  /// Shared by WritePart and EncodePart: each call points activeStream and outputStream at one
  /// part's streams and clears them in finally, so only one part is coded at a time.
  /// </summary>
  private MultiFormatCodec codec;
  /// <summary>
  /// Text put before a random number when BuildHeaderText has to generate a boundary for the root;
  /// SetBoundaryInternal replaces it.
  /// </summary>
  private string boundaryPrefix;
  private bool dontQuoteBoundary;
  /// <summary>
  /// Raw header block handed to ParsePartHeaders. Before a parse it holds the root's preset header
  /// text; if that is empty, ParseBody fills it from the input, and inside the part loop it is
  /// replaced for each part.
  /// </summary>
  private byte[] headerBytes;
  /// <summary>
  /// Sum of all part lengths plus one, set by WriteMessage and used by EncodePart as the divisor
  /// for each part's progress share.
  /// </summary>
  private long totalLength;
  private bool dontFoldHeaders;
  private bool ignoreInvalidQPEncoding;
  private string tempFilePath;
  private ElementList parts;
  private IAttributeWriter listener;
  private bool autoJapanese;
  private bool allowMissingBoundary;
  /// <summary>
  /// Holds the root part (Reader), the parse source bytes (Data), the caller's input and output
  /// streams (FirstReader, SecondReader) and option flags read by ParseBody and WriteMessage.
  /// </summary>
  private CryptoKeyBase.KeyParseState state;
  // The action running now (0 when idle), the last action run, the most parts parsed (-1 for no
  // limit) and where the next part's share of the progress starts.
  private int Nt;
  private int NW;
  private int NY;
  private int Nk;

  /// <summary>
  /// Sets defaults: at most 100 parts, boundary prefix "boundary", headers folded, a blank line
  /// after the root headers (HasOwner) and root headers not written (HasVersion false). The
  /// listener is kept only if it implements IAttributeWriter; otherwise notifications are dropped.
  /// The root part is created after all fields are set.
  /// </summary>
  public MimeMessage(object listenerObject, object config): base(config)
  {
    state = new CryptoKeyBase.KeyParseState();
    codec = new MultiFormatCodec(null, new object());

    Nt = 0;
    NW = 0;
    boundaryPrefix = "boundary";
    NY = 100;
    dontQuoteBoundary = false;
    state.HasVersion = false;
    state.HasPrivate = false;
    headerBytes = SessionBase.emptyBytes;
    state.Data = SessionBase.emptyBytes;
    totalLength = 0L;
    Nk = 0;
    dontFoldHeaders = false;
    ignoreInvalidQPEncoding = false;

    state.HasOwner = true;

    tempFilePath = "";

    this.parts = new ElementList();

    state.Reader = null;
    state.FirstReader = null;
    state.SecondReader = null;
    listener = null;
    state.IsEncrypted = false;
    autoJapanese = false;
    allowMissingBoundary = false;
    state.IsPkcs1 = false;

    if (listenerObject is IAttributeWriter)
      listener = (IAttributeWriter)listenerObject;

    state.Reader = CreateRootPart();
  }

  public void SetPrintEnabled(bool value) {
    dontFoldHeaders = value;
  }

  public bool GetAttachments() {
    return dontFoldHeaders;
  }

  /// <summary>The message's charset (the session's), which a part without its own takes.</summary>
  public string q() {
    return GetSigningCertificate();
  }

  public bool AutoJapanese() {
    return autoJapanese;
  }

  public void SetAutoJapanese(bool value) {
    autoJapanese = value;
  }

  public bool HasValidHeader() {
    return allowMissingBoundary;
  }

  public void SetAllowMissingBoundary(bool value) {
    allowMissingBoundary = value;
  }

  public bool GetTimeoutValue() {
    return state.IsPkcs1;
  }

  public void SetSanitizeFilename(bool value) {
    state.IsPkcs1 = value;
  }

  /// <summary>
  /// Handles one configuration option by name. A value request returns the current setting as text;
  /// otherwise the option's value is parsed and stored and an empty string is returned. Names not
  /// listed here go to the base class. FoldHeaders and DontFoldHeaders write the same field with
  /// opposite sense, so setting one changes what the other reports.
  /// </summary>
  protected internal override string ApplyConfigProperty(OptionSet option) {
    if (option.Is("TempFilePath")) {
      if (option.IsValueRequest())
        return GetTempFilePath();
      else
        SetTempFilePath(option.AsString());
    }
    else if (option.Is("MaxParts")) {
      if (option.IsValueRequest())
        return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetSigningCertificate2(), 562, 575) as string;
      else
        SetPartCount(option.AsInt());
    }
    else if (option.Is("IncludeHeaders")) {
      // IncludeHeaders decides whether WriteMessage emits the root header block.
      if (option.IsValueRequest())
        return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", state.HasVersion, 341, 344) as string;
      else
        state.HasVersion = option.AsBool();
    }
    else if (option.Is("RequireVersionHeader")) {
      // RequireVersionHeader makes ParseBody check the MIME-Version value against "1.0" and throw
      // ErrorBadVersion when the check fails.
      if (option.IsValueRequest())
        return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", state.IsEncrypted, 128, 141) as string;
      else
        state.IsEncrypted = option.AsBool();
    }
    else if (option.Is("DontFoldHeaders")) {
      if (option.IsValueRequest())
        return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetAttachments(), 871, 874) as string;
      else
        SetPrintEnabled(option.AsBool());
    }
    else if (option.Is("FoldHeaders")) {
      if (option.IsValueRequest())
        return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", !GetAttachments(), 98, 111) as string;
      else
        SetPrintEnabled(!option.AsBool());
    }
    else if (option.Is("DontQuoteBoundary")) {
      if (option.IsValueRequest())
        return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetDontQuoteBoundary(), 1011, 1022) as string;
      else
        SetDontQuoteBoundary(option.AsBool());
    }
    else if (option.Is("AllowBlankLineBeforeHeaders")) {
      // AllowBlankLineBeforeHeaders lets ParseBody skip one empty line between a boundary and the
      // part headers.
      if (option.IsValueRequest())
        return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetIgnoreEmptyPart(), 298, 295) as string;
      else
        SetIgnoreEmptyPart(option.AsBool());
    }
    else if (option.Is("IgnoreInvalidQPEncoding")) {
      if (option.IsValueRequest())
        return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", ignoreInvalidQPEncoding, 388, 393) as string;
      else
        ignoreInvalidQPEncoding = option.AsBool();
    }
    else if (option.Is("AutoJapaneseCharset")) {
      if (option.IsValueRequest())
        return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.AutoJapanese(), 738, 751) as string;
      else
        SetAutoJapanese(option.AsBool());
    }
    else if (option.Is("AllowMissingBoundary")) {
      if (option.IsValueRequest())
        return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", HasValidHeader(), 877, 864) as string;
      else
        SetAllowMissingBoundary(option.AsBool());
    }
    else if (option.Is("SanitizeFilename")) {
      if (option.IsValueRequest())
        return string.Concat("", GetTimeoutValue());
      else
        SetSanitizeFilename(option.AsBool());
    }
    else
      return base.ApplyConfigProperty(option);

    return "";
  }

  /// <summary>
  /// Sets the most parts ParseBody collects; -1 means no limit. A smaller limit also trims the
  /// current list, e.g. five parts and SetPartCount(3) leave three; -1 never trims.
  /// </summary>
  public void SetPartCount(int maxParts) {
      NY = maxParts;
      if (parts.GetCount() > maxParts && maxParts != -1)
        parts.TrimTo(maxParts);
  }

  public int GetSigningCertificate2() {
   return NY;
  }

  public void ResetParts() {
    // Empties the part list and replaces the root with a fresh entity, discarding its headers and
    // body; ExecuteAction copies what it needs out of the root before calling this.
    ListClearer.ClearList<System.Collections.ArrayList>(this.parts, 'ϝ', 'Ύ');
    state.Reader = CreateRootPart();
  }

  /// <summary>
  /// Runs action 1: parses the file whose path is held, as bytes, in the root body.
  /// </summary>
  public void ParseFile() {
    RunAction(1);
  }

  /// <summary>
  /// Runs action 2: parses the message bytes held in the root body.
  /// </summary>
  public void GetHashAlgorithm() {
    RunAction(2);
  }

  /// <summary>
  /// Rejects with ErrorNotSeekableInput any stream whose EnsureDirectory check returns false or
  /// throws an IOException, since ParseBody and WritePart move the stream back after reading. The
  /// stream is kept for later WritePart calls and parsed as action 6.
  /// </summary>
  public void SetInputStream(StreamWrapper input) {
    try {
      if (!input.EnsureDirectory())
        throw new ConnectionException(ErrorNotSeekableInput, "InputStream must have seeking enabled.");
    }
    catch (System.IO.IOException ex) {
      throw new ConnectionException(ex, ErrorNotSeekableInput, "InputStream must have seeking enabled.");
    }
    state.FirstReader = input;
    RunAction(6);
  }

  /// <summary>
  /// Runs action 3: writes the message to the file whose path is held in the root body.
  /// </summary>
  public void WriteToFile() {
    RunAction(3);
  }

  /// <summary>
  /// Runs action 4: writes the message to memory and leaves the result in the root body.
  /// </summary>
  public void WriteToStream() {
    RunAction(4);
  }

  /// <summary>
  /// Runs action 7: ExecuteAction writes to the caller's stream and flushes it.
  /// </summary>
  public void SetOutputStream(StreamWrapper output) {
    state.SecondReader = output;
    RunAction(7);
  }

  /// <summary>
  /// Action 5 only resets the parts and root.
  /// </summary>
  public void WriteBuffer() {
    RunAction(5);
  }

  public void SetTempFilePath(string path) {
    tempFilePath = EncodingHelper.NullToEmptyString(path);
  }

  public string GetTempFilePath() {
    return tempFilePath;
  }

  public int GetState() {
    return Nt;
  }

  /// <summary>
  /// Returns the root part's boundary; ParseBody and WriteMessage use it as the delimiter, and an
  /// empty value means a single-part message.
  /// </summary>
  public string GetContentType() {
    return state.Reader.GetBoundary();
  }

  public void SetContentType(string value) {
    state.Reader.SetBoundary(value);
  }

  /// <summary>
  /// Returns the root part's content type.
  /// </summary>
  public string GetContentId() {
    return state.Reader.GetContentType();
  }

  public void SetContentId(string value) {
    // The setter is skipped when Contains2 matches the new value against the current one.
    if (!TextHelper2.Contains2<string, string>(value, state.Reader.GetContentType(), 428, 411))
      state.Reader.SetContentType(value);
  }

  public string GetFileName() {
    return state.Reader.GetContentTypeParameters();
  }

  public void SetFileName(string value) {
    if (!TextHelper2.Contains2<string, string>(value, state.Reader.GetContentTypeParameters(), 950, 897))
      state.Reader.ParseContentTypeParameters(value);
  }

  /// <summary>
  /// After a file or buffer parse, the root's own section is decoded from the parse source into its
  /// body before returning. A decode failure returns an empty array instead of throwing. After any
  /// other action the stored body is returned as is.
  /// </summary>
  public byte[] GetBody() {
    if (NW == 2 || NW == 1) {
      try {
        WritePart(state.Reader, false);
        return state.Reader.Body;
      }
      catch (ConnectionException) {
        return SessionBase.emptyBytes;
      }
    }
    return state.Reader.Body;
  }

  public void SetBodySegment(byte[] data, int offset, int length) {
    this.SetBody(EncodingHelper.SliceBytes(data, offset, length));
  }

  public void SetBody(byte[] data) {
    // Null is stored as an empty array.
    state.Reader.Body = data != null ? data : SessionBase.emptyBytes;
  }

  public void SetPartBodySegment(int index, byte[] data, int offset, int length) {
    SetPartRawBody(index, EncodingHelper.SliceBytes(data, offset, length));
  }

  public ElementList GetHeaders() {
    return (ElementList)state.Reader.GetHeaders();
  }

  public void SetHeaders(ElementList headers) {
    state.Reader.AddHeaders(headers);
  }

  public string GetBoundaryText() {
    return state.Reader.GetHeadersText();
  }

  public void SetBoundaryText(string value) {
    state.Reader.SetHeadersFromText(value);
  }

  public bool GetDontQuoteBoundary() {
    return dontQuoteBoundary;
  }

  public void SetDontQuoteBoundary(bool value) {
    dontQuoteBoundary = value;
  }

  public bool GetIgnoreEmptyPart() {
    return state.HasPrivate;
  }

  public void SetIgnoreEmptyPart(bool value) {
    state.HasPrivate = value;
  }

  public ElementList GetParts() {
    return this.parts;
  }

  public MimeEntity GetPart(int index) {
    // Throws code 202 for any index outside 0 to count minus one.
    if (!(index >= 0 && index < this.parts.GetCount()))
      throw new ConnectionException(202, "MIMEPart index was outside the bounds of the array.");
    return (MimeEntity)this.parts.GetItem(index);
  }

  public string GetPartContentType(int index) {
    return GetPart(index).GetContentId();
  }

  public void SetPartContentType(int index, string value) {
    GetPart(index).SetContentId(value);
  }

  public string GetPartHeader(int index) {
    return GetPart(index).GetContentType();
  }

  public void SetPartHeader(int index, string value) {
    GetPart(index).SetContentType(value);
  }

  public string GetPartFileName(int index) {
    return GetPart(index).GetContentTypeParameters();
  }

  public void SetPartFileName(int index, string value) {
    GetPart(index).ParseContentTypeParameters(value);
  }

  public string GetPartEncoding(int index) {
    return GetPart(index).GetDispositionType();
  }

  public void SetPartEncoding(int index, string value) {
    GetPart(index).SetContentDisposition(value);
  }

  public string GetPartCharset(int index) {
    return GetPart(index).GetDispositionParameters();
  }

  public void SetPartCharset(int index, string value) {
    GetPart(index).ParseDispositionParameters(value);
  }

  /// <summary>
  /// Returns the part's encoding index, which WritePart and EncodePart switch on: 1, 2, or any
  /// other value for a raw copy.
  /// </summary>
  public int GetPartOffset(int index) {
    return GetPart(index).GetOsMajorVersion();
  }

  public void SetPartOffset(int index, int value) {
    GetPart(index).SetEncodingIndex(value);
  }

  /// <summary>
  /// Decodes one part's bytes from the source of the last parse into either its body or a temporary
  /// file. It reads only the window ParseBody recorded for the part, and leaves the codec detached
  /// afterwards.
  /// </summary>
  public void WritePart(MimeEntity part, bool toTempFile) {
    StreamWrapper source = null;
    int available = 0;
    bool closeSource;
    try {
      closeSource = true;
      // The source depends on the last action: the file named by state.Data, the state.Data bytes,
      // or the caller's stream. For any other last action no source is opened.
      switch (NW) {
      case 1:
        try {
          source = new BufferedReadStream2(new FileReadStream(EncodingHelper.DecodeBytesToText(state.Data)));
        }
        catch (System.IO.IOException) {
          throw new ConnectionException(SessionBase.CodeRecordError, TransferPump.FormatMessage<string, string, string>("Could not open file \"", EncodingHelper.DecodeBytesToText(state.Reader.Body), "\".", '˗', '˜'));
        }
        break;
      case 2:
        source = new ByteArrayStream(state.Data);
        break;
      // For the caller's stream the remaining byte count is noted so finally can restore the
      // position, and the window is told not to close the stream.
      case 6:
        source = state.FirstReader;
        try {
          available = state.FirstReader.GetAvailable();
        }
        catch (System.IO.IOException) {
        }
        closeSource = false;
        break;
      }
      // The window exposes only the part's bytes, from ReadPosition for BodyLength bytes.
      codec.activeStream = new LimitedStream(source, part.ReadPosition, part.BodyLength, closeSource);

      FileWrapper tempFile = null;
      if (toTempFile) {
        try {
          tempFile = FileWrapper.CreateForPath(tempFilePath);
          codec.outputStream = new BufferedStream(new FileWriteStream(tempFile));
        }
        catch (System.IO.IOException) {
          throw new ConnectionException(306, "Could not create temporary file.");
        }
      }
      else
        codec.outputStream = new MemoryBufferStream();

      try {
        // Index 1 goes through DecodeUuLine with the ignoreInvalidQPEncoding flag, 2 through
        // DecodeBase64, and anything else is copied unchanged in MaxBufferSize chunks.
        switch (part.GetOsMajorVersion()) {
        case 1:
          codec.DecodeUuLine(ignoreInvalidQPEncoding);
          break;
        case 2:
          codec.DecodeBase64();
          break;
        default:
          byte[] buffer = new byte[SessionBase.MaxBufferSize];
          int read;
          while ((read = codec.activeStream.Read(buffer)) > 0)
            codec.outputStream.WriteBlock(buffer, 0, read);
          break;
        }
      }
      catch (System.IO.IOException) {
        throw new ConnectionException(304, "Could not write to file.");
      }

      // With a temporary file, the part then points at that file through its source path;
      // otherwise the decoded bytes become its body.
      if (toTempFile)
        part.SetSourcePath(tempFile.GetPathOrFallback());
      else
        part.Body = ((MemoryBufferStream)codec.outputStream).ToArray2();
    }
    finally {
      // The caller's stream is not flushed; it is repositioned below instead.
      if (codec.activeStream != null && 6 != NW) {
        try {
          codec.activeStream.Flush();
        }
        catch (System.IO.IOException) {
        }
      }
      if (codec.outputStream != null) {
        try {
          codec.outputStream.Flush();
        }
        catch (System.IO.IOException) {
        }
      }
      // Passes the change in available bytes, negative once bytes were consumed, so the caller's
      // stream ends where it was before the decode.
      if (6 == NW && state.FirstReader != null) {
        try {
          state.FirstReader.SeekTo(state.FirstReader.GetAvailable() - available);
        }
        catch (System.IO.IOException) {
        }
      }
      codec.activeStream = null;
      codec.outputStream = null;
    }
  }

  public string GetPartDescription(int index) {
    return GetPart(index).GetSource();
  }

  public void SetPartDescription(int index, string value) {
    GetPart(index).SetSourcePath(value);
  }

  /// <summary>
  /// Slices the root body at the part's recorded offset and length. Those offsets were measured
  /// against the parse source, which the root body holds after a buffer parse.
  /// </summary>
  public byte[] GetPartBody(int index) {
    MimeEntity part = GetPart(index);
    return EncodingHelper.SliceBytes(state.Reader.Body, (int)part.ReadPosition, (int)part.BodyLength);
  }

  public byte[] GetPartRawBody(int index) {
    return GetPart(index).GetBody();
  }

  public void SetPartRawBody(int index, byte[] data) {
    GetPart(index).SetBody(data);
  }

  public string GetPartLocation(int index) {
    return GetPart(index).GetFileName();
  }

  public void SetPartLocation(int index, string value) {
    GetPart(index).SetFileName(value);
  }

  public string GetPartDisposition(int index) {
    return GetPart(index).GetFrameworkLabel();
  }

  public void SetPartDisposition(int index, string value) {
    GetPart(index).SetName(value);
  }

  public string GetPartBoundary(int index) {
    return GetPart(index).GetHeadersText();
  }

  public void SetPartBoundary(int index, string value) {
    GetPart(index).SetHeadersFromText(value);
  }

  public int GetPartLength(int index) {
    return GetPart(index).GetBodyLength();
  }

  //Returns the number of parts so far detected in the email.
  public int GetPartCount2() {
   return parts.GetCount();
  }

  public void RemovePart(int index) {
      // Throws ErrorInvalidIndex for an index outside the list; later parts shift down by one.
      if (!(index >= 0 && index < parts.GetCount()))
        throw new ConnectionException(ErrorInvalidIndex, "Invalid PartIdx index.");
      parts.RemoveAt(index);
  }

  /// <summary>
  /// Reads headers and splits the input into parts, recording offsets instead of copying bodies.
  /// Input is wrapped for progress (0 to 100 over length) and for delimiter search. A message
  /// without a boundary makes the root itself the only part. Afterwards the input is moved back by
  /// every byte the reader consumed.
  /// </summary>
  internal void ParseBody(StreamWrapper input, long length) {
    ProgressStream progress = new ProgressStream(input, length, 0, 100, this, syncObject);
    BoundaryStream reader = new BoundaryStream(progress, SessionBase.crLfBytesFull);

    // Header text preset on the root is used as given. Only when none was set are headers read
    // from the input up to the first delimiter, with a line end appended.
    if (headerBytes.Length == 0) {
      ByteBuffer5 buffer = new ByteBuffer5();
      buffer.SetBytes(reader.ReadAllBytes());
      buffer.Append(SessionBase.crLfBytes);
      headerBytes = buffer.ToArray();
    }

    ParsePartHeaders(state.Reader);

    if (state.IsEncrypted) {
      ElementList headers = (ElementList)state.Reader.GetHeaders();
      string version = "";
      // The first MIME-Version header's value is taken; with no such header the empty value fails
      // the check.
      for (int i = 0; i < headers.GetCount(); i++) {
        TextAccumulator2 header = (TextAccumulator2)headers.GetAt(i);
        if (header.Matches("MIME-Version")) {
          version = header.GetBuffer();
          version = EnumParser.TrimText<string>(ListingPatternParser.b(version, "(\\([^\\)]*\\))", ""), 243, 249);
          break;
        }
      }
      if (!TextHelper2.Contains2<string, string>(version, "1.0", 804, 787))
          throw new ConnectionException(ErrorBadVersion, "Unknown MIME Version.");
    }

    // The root body starts right after the header block.
    state.Reader.ReadPosition = reader.GetPosition();

    if (EncodeStream.GetLength<string>(GetContentType(), 753, 710) == 0) {
      state.Reader.BodyLength = length - state.Reader.ReadPosition;
      SessionHandler.AddToList<System.Collections.ArrayList, object>(this.parts, state.Reader, 538, 639);
    } else {
      // The preamble up to the first "--boundary" becomes the root body. Subtracting the boundary
      // length plus two removes the delimiter, e.g. boundary "abc" gives 3+2=5 bytes for "--abc".
      reader.SetCheckDelimiter(true);
      reader.ResetBoundary(EncodingHelper.EncodeDefault(PathAndCryptoSupport.Concat2<string, string>("--", GetContentType(), 961, 998)));
      reader.ReadStringWith(timeoutWaiter);
      state.Reader.BodyLength = reader.GetPosition() - state.Reader.ReadPosition - (EncodeStream.GetLength<string>(GetContentType(), 732, 747) + 2);

      string boundary = PathAndCryptoSupport.Concat2<string, string>("--", GetContentType(), 1013, 978);
      // Counts the line end before each delimiter too: "--abc" plus two is 7 bytes, trimmed from
      // each part's length.
      int boundaryLength = EncodeStream.GetLength<string>(boundary, ErrorBusy, 300) + 2;
      while (NY == -1 || parts.GetCount() < NY) {
        reader.SetCheckDelimiter(false);
        reader.ResetBoundary(SessionBase.crLfBytesFull);
        // Reads what follows the delimiter up to the next crLfBytesFull sequence; data beginning
        // with "--" is the closing delimiter and ends the loop.
        byte[] line = reader.ReadAllBytes();
        // With AllowBlankLineBeforeHeaders an empty read is retried once. A header block found
        // then gets the leading line end that the code below strips.
        if (line.Length == 0 && GetIgnoreEmptyPart()) {
          line = reader.ReadAllBytes();
          if (line.Length > 0 && !ByteBuffer5.StartsWith(line, EncodingHelper.EncodeDefault("--"))) {
            if (!ByteBuffer5.StartsWith(line, SessionBase.crLfBytes)) {
              ByteBuffer5 prefixed = new ByteBuffer5(SessionBase.crLfBytes);
              prefixed.Append(line);
              line = prefixed.ToArray();
            }
          }
        }

        if (ByteBuffer5.StartsWith(line, EncodingHelper.EncodeDefault("--")))
          break;
        MimeEntity part = CreatePart();

        // The line end closing the boundary line is dropped and one is appended; data without that
        // leading line end leaves the part with no headers.
        if (ByteBuffer5.StartsWith(line, SessionBase.crLfBytes)) {
          ByteBuffer5 buffer = new ByteBuffer5();
          buffer.Assign(line, 2, line.Length - 2);
          buffer.Append(SessionBase.crLfBytes);
          headerBytes = buffer.ToArray();
        }
        else
          headerBytes = SessionBase.emptyBytes;

        ParsePartHeaders(part);
        part.ReadPosition = reader.GetPosition();

        reader.SetCheckDelimiter(true);
        reader.ResetBoundary(EncodingHelper.EncodePlatformText(boundary));

        // False means the input ended before another delimiter. With AllowMissingBoundary the part
        // runs to the end and parsing stops; otherwise code 282 is thrown.
        if (!reader.DrainToBoundary()) {
          if (HasValidHeader()) {
            part.BodyLength = reader.GetPosition() - part.ReadPosition;
            this.AddPart(part);
            break;
          }
          throw new ConnectionException(282, "No MIME-boundary found.");
        }
        part.BodyLength = reader.GetPosition() - part.ReadPosition - boundaryLength;
        this.AddPart(part);
      }
    }
    try {
      // Moves the input back by everything read, so a caller's stream can be read again by
      // WritePart.
      input.SeekTo(-reader.GetTotalRead());
    }
    catch (System.IO.IOException ex) {
      throw new ConnectionException(ex);
    }
  }

  /// <summary>
  /// Virtual factories for the root and for each parsed part, so a subclass can supply its own
  /// entity type.
  /// </summary>
  protected internal virtual MimeEntity CreateRootPart() {
   return new MimeEntity(false, this);
  }

  protected internal virtual MimeEntity CreatePart() {
   return new MimeEntity(false, this);
  }

  internal void SetBoundaryInternal(string prefix) {
   boundaryPrefix = prefix;
  }

  /// <summary>
  /// Builds a part's header text. For the root it first fills in a generated boundary and a default
  /// multipart/mixed content type, and puts MIME-Version: 1.0 first when missing, so calling it
  /// changes the root. Each header becomes "Name: value" plus NewLine. Unless dontFoldHeaders is
  /// set, timeoutWaiter.DecodeWithCharset gets the name, value and 70.
  /// </summary>
  private string BuildHeaderText(MimeEntity part) {
    if (part == state.Reader) {
      if (EncodeStream.GetLength<string>(GetContentType(), 205, 250) == 0) {
        // The boundary is boundaryPrefix followed by an encoded random number from the shared
        // Random.
        SetContentType(PathAndCryptoSupport.Concat2<string, string>(boundaryPrefix, EncodingHelper.DecodePlatformText(EncodingHelper.ProcessWithMode(1, EncodingHelper.GetBytesInt32(TextHelper2.NextRandom<System.Random>(random, 104, 17)))), 929, 902));
      }
    }

    // Create a default content-type if not yet set.
    if (part == state.Reader && TextHelper2.Contains2<string, string>(part.GetContentType(), "", 47, 24)) {
        part.SetContentType("multipart/mixed");
    }

    TextBuffer3 text = new TextBuffer3();
    ElementList headers = (ElementList)part.GetHeaders();

    if (part == state.Reader) {
        ElementList rootHeaders = (ElementList)part.GetHeaders();
        if (!MessageParser2.ContainsName(rootHeaders, "MIME-Version")) {
          rootHeaders.InsertItem(new TextAccumulator2("MIME-Version", "1.0"), 0);
        }
    }

    for (int i = 0; i < headers.GetCount(); i++) {
      TextAccumulator2 header = (TextAccumulator2)headers.GetAt(i);
      string name = PathAndCryptoSupport.Concat2<string, string>(header.GetFrameworkLabel(), ": ", 690, 661);

      if (!dontFoldHeaders)
        text.AppendString(timeoutWaiter.DecodeWithCharset(name, header.GetBuffer(), 70));
      else
        text.AppendString(PathAndCryptoSupport.Concat2<string, string>(name, header.GetBuffer(), 916, 947));
      text.AppendString(SessionBase.NewLine);
    }

    return text.ToText();
  }

  /// <summary>
  /// Turns headerBytes into the part's headers: the bytes are decoded to text, split into header
  /// lines and each value decoded again. Each header goes to the listener with the index the part
  /// will have once added, the current count, or -1 for the root, before part.ParseHeaders stores
  /// them.
  /// </summary>
  private void ParsePartHeaders(MimeEntity part) {
    string headerText = timeoutWaiter.DecodeBytes(headerBytes);

    ElementList headers = new ElementList();
    MessageParser2.ParseLines(headers, headerText);
    for (int i = 0; i < headers.GetCount(); i++) {
      TextAccumulator2 header = (TextAccumulator2)headers.GetAt(i);
      header.SetBuffer(timeoutWaiter.DecodeHeader(header.GetBuffer()));
    }

    int partIndex = this.parts.GetCount();
    if (part == state.Reader)
      partIndex = -1;

    for (int i = 0; i < headers.GetCount(); i++) {
      TextAccumulator2 header = (TextAccumulator2)headers.GetAt(i);
      OnPartWritten(partIndex, header.GetFrameworkLabel(), EncodingHelper.EncodeDefault(header.GetBuffer()));
    }
    part.ParseHeaders(headers, true, part == state.Reader);
  }

  private void WritePartBody(StreamWrapper output, int index) {
    EncodePart(output, GetPart(index));
  }

  /// <summary>
  /// Writes one part's body to output through the codec, reporting progress as a slice of the whole
  /// message.
  /// </summary>
  private void EncodePart(StreamWrapper output, MimeEntity part) {
    StreamWrapper source;
    try {
      // The part's own stream is preferred, then its source file, then its in-memory body.
      if (part.GetSourceStream() != null) {
        source = part.GetSourceStream();
      }
      else if (EncodeStream.GetLength<string>(part.GetSource(), 543, 552) > 0) {
        try {
          source = new BufferedReadStream2(new FileReadStream(part.GetSource()));
        }
        catch (System.IO.IOException) {
          throw new ConnectionException(4, TransferPump.FormatMessage<string, string, string>("Could not open file \"", part.GetSource(), "\" for read.", 'Ɇ', 'ɍ'));
        }
      }
      else {
        source = new ByteArrayStream(part.Body);
      }

      int length = part.GetBodyLength();
      // Share of 100 for this part: parts of 300 and 700 bytes give totalLength 1001, so
      // 30000/1001 = 29 (range 0 to 29), then 70000/1001 = 69 (range 29 to 98).
      int share = (int)(length * 100 / totalLength);
      codec.activeStream = new ProgressStream(source, length, Nk, Nk + share, this, syncObject);
      codec.outputStream = output;
      Nk += share;

      try {
        // Index 1 goes through DecodeQuotedPrintable, 2 through EncodeBase64, anything else is
        // copied in 20000-byte chunks.
        switch (part.GetOsMajorVersion()) {
        case 1:
          codec.DecodeQuotedPrintable();
          break;
        case 2:
          codec.EncodeBase64();
          break;
        default:
          byte[] buffer = new byte[20000];
          int read;
          while ((read = codec.activeStream.Read(buffer)) > 0)
            codec.outputStream.WriteBlock(buffer, 0, read);
          break;
        }
      }
      catch (System.IO.IOException) {
        throw new ConnectionException(304, "Could not write to file.");
      }
    }
    finally {
      // Only the source side is flushed; the output belongs to WriteMessage's caller.
      if (codec.activeStream != null) {
        try {
          codec.activeStream.Flush();
        }
        catch (System.IO.IOException) {
        }
      }
      codec.activeStream = null;
      codec.outputStream = null;
    }
  }

  internal void SetEncodeFlag(bool value) {
   state.HasOwner = value;
  }

  private static void WriteAll(StreamWrapper output, byte[] data)
  {
      WriteBytes(output, data, 0, data.Length);
  }

  /// <summary>
  /// Any exception from the write is rethrown as code 304.
  /// </summary>
  private static void WriteBytes(StreamWrapper output, byte[] data, int offset, int count) {
      try {
          output.WriteBlock(data, offset, count);
      }
      catch (System.Exception ex) {
          throw new ConnectionException(ex, 304, "Could not write to file.");
      }
  }

  /// <summary>
  /// Writes the root headers (if IncludeHeaders), then each part framed by the root boundary. One
  /// part with headers H and body "hi" under boundary "b" gives "--b", CRLF, H, CRLF, "hi", CRLF,
  /// "--b--" and a final CRLF.
  /// </summary>
  private void WriteMessage(StreamWrapper output) {
    // Built even when not written, because it creates the root boundary that the delimiter below
    // needs.
    string headerText = this.BuildHeaderText(state.Reader);
    if (state.HasVersion) {
      WriteAll(output, EncodingHelper.EncodePlatformText(headerText));
    }

    if (this.parts.GetCount() > 0) {
      // HasOwner, set through SetEncodeFlag, adds the blank line that separates the root headers
      // from the body.
      if (state.HasOwner)
        WriteAll(output, SessionBase.crLfBytes);

      byte[] boundary = EncodingHelper.EncodePlatformText(PathAndCryptoSupport.Concat2<string, string>("--", GetContentType(), 299, 268));
      WriteAll(output, boundary);

      // Starts progress at zero; the extra one keeps the divisor above zero when every part is
      // empty.
      Nk = 0;
      totalLength = 1L;
      for (int i = 0; i < this.parts.GetCount(); i++)
       totalLength += this.GetPartLength(i);

      for (int i = 0; i < this.parts.GetCount(); i++)
      {
        MimeEntity part = GetPart(i);

        WriteAll(output, SessionBase.crLfBytes);
        WriteAll(output, EncodingHelper.EncodePlatformText(this.BuildHeaderText(part)));
        WriteAll(output, SessionBase.crLfBytes);
        this.WritePartBody(output, i);
        WriteAll(output, SessionBase.crLfBytes);
        WriteAll(output, boundary);
      }
      // Turns the last "--boundary" into the closing delimiter.
      WriteAll(output, EncodingHelper.EncodePlatformText("--\r\n"));
    }
  }

  public bool IsIdle() {
   return (Nt == 0);
  }

  public void RunAction(int action) {
    this.ExecuteAction(action);
  }

  /// <summary>
  /// Runs one action. The busy check and claim happen under syncObject, so an action started
  /// meanwhile fails with code 284. The lock is released before the work, so the action itself runs
  /// outside it. Finally records the action in NW and clears the busy flag, even when the action
  /// failed.
  /// </summary>
  private void ExecuteAction(int action) {
    object syncLock = syncObject;
    MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(syncLock, 'ų', 346);
    try {
      if (Nt != 0)
        throw new ConnectionException(284, "Busy performing current action.");
      Nt = action;
    }
    finally {
      ResponseWrapper.ReleaseLock<object>(syncLock, 'Ϳ', 888);
    }
    StreamWrapper input = null;
    StreamWrapper output = null;

    try {
      try {
        switch (action) {
        case 1: {
          // The source (path or bytes) and any preset root header text are captured first, because
          // ResetParts replaces the root; the source is put back into the new root afterwards.
          state.Data = state.Reader.Body;
          // Preset header text is encoded with the session's default charset when one is set, else
          // with the default encoding.
          if (EncodeStream.GetLength<string>(timeoutWaiter.GetDefaultText(), 896, 951) > 0)
            headerBytes = EncodingHelper.EncodeWithCharset(GetBoundaryText(), timeoutWaiter.GetDefaultText());
          else
            headerBytes = EncodingHelper.EncodeDefault(GetBoundaryText());
          string path = EncodingHelper.DecodeBytesToText(state.Data);
          input = new BufferedReadStream2(new FileReadStream(path));
          ResetParts();
          state.Reader.Body = state.Data;
          // The file's length bounds progress and the single-part body length.
          this.ParseBody(input, new FileWrapper(path).Length);
          break;
        }
        case 2:
          state.Data = state.Reader.Body;
          if (EncodeStream.GetLength<string>(timeoutWaiter.GetDefaultText(), 742, 721) > 0)
            headerBytes = EncodingHelper.EncodeWithCharset(GetBoundaryText(), timeoutWaiter.GetDefaultText());
          else
            headerBytes = EncodingHelper.EncodeDefault(GetBoundaryText());
          input = new ByteArrayStream(state.Reader.Body);
          ResetParts();
          state.Reader.Body = state.Data;
          this.ParseBody(input, state.Data.Length);
          break;

        case 6:
          state.Data = state.Reader.Body;
          if (EncodeStream.GetLength<string>(timeoutWaiter.GetDefaultText(), 403, 420) > 0)
            headerBytes = EncodingHelper.EncodeWithCharset(GetBoundaryText(), timeoutWaiter.GetDefaultText());
          else
            headerBytes = EncodingHelper.EncodeDefault(GetBoundaryText());
          input = state.FirstReader;
          ResetParts();
          state.Reader.Body = state.Data;
          // The stream's available count is taken as the message length.
          this.ParseBody(input, input.GetAvailable());
          break;

        case 3:
          // The file path is decoded from the root body bytes.
          output = new BufferedStream(new FileWriteStream(EncodingHelper.DecodeBytesToText(state.Reader.Body)));
          WriteMessage(output);
          break;

        case 4:
          output = new MemoryBufferStream();
          WriteMessage(output);
          state.Reader.Body = ((MemoryBufferStream)output).ToArray2();
          break;

        case 7:
          output = state.SecondReader;
          WriteMessage(output);
          break;

        case 5:
          ResetParts();
          break;
        }
      }
      catch (System.IO.IOException) {
        throw new ConnectionException(SessionBase.CodeRecordError, "Could not open file.");
      }
    }
    finally {
      // The caller's input stream is not flushed; ParseBody already moved it back.
      if (input != null && 6 != action)
      {
        try
        {
          input.Flush();
        }
        catch (System.IO.IOException)
        {
        }
      }
      if (output != null)
      {
        try
        {
          output.Flush();
        }
        catch (System.IO.IOException)
        {
        }
      }
      input = null;
      output = null;
      NW = action;
      Nt = 0;
    }
  }

  /// <summary>
  /// Both notifications go to the listener only when one was supplied; a subclass can override
  /// them.
  /// </summary>
  public virtual void OnPartWritten(int index, string name, byte[] value) {
    if (listener != null)
      listener.NotifyDataChanged(index, name, value);
  }

  public virtual void OnPartProgress(int percent) {
    if (listener != null)
      listener.NotifyItemRemoved(percent);
  }

  /// <summary>
  /// Virtual so a subclass can filter or replace parts as ParseBody adds them.
  /// </summary>
  public virtual void AddPart(MimeEntity part) {
    SessionHandler.AddToList<System.Collections.ArrayList, object>(this.parts, part, 699, 734);
  }

  /// <summary>
  /// One generator shared by all instances for boundary numbers.
  /// </summary>
  private static System.Random random = new System.Random();
  }
}
