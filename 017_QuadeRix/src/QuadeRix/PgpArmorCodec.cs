/*
 * Reads and writes PGP-style ASCII armor: a -----BEGIN line, "Name: value" headers, a blank line,
 * a body, an "=" checksum line and an -----END line, and also dash-escaped cleartext that comes
 * before a signature block. Whole texts go through DecodeFrom and WriteArmor, which keep the body
 * in binaryData and the cleartext in armorText. Streams are decoded with DecodeStream followed by
 * ReadDecoded or ReadByte. They are encoded with BeginEncode, then WriteBytes or WriteByte, then
 * FinishEncode and Flush, in that order. Decoding runs through the ParseLine state machine, and
 * both streaming directions keep a running 24-bit CRC in state.Gap. The two fixed buffers
 * state.Bytes and state.Data, their counts readLength and state.Total, and the carry buffer
 * state.Anchor are shared by the decoder and the encoder.
 */
using System;
using System.IO;

namespace QuadeRix {
    internal sealed class PgpArmorCodec : EdiNodeBase, IByteCounter, IStreamControl {

    /// <summary>
    /// Block type codes held in blockType and named by GetBlockName; ParseLine rejects any type
    /// number at or above Unused7, and GetBlockName returns an empty name for Unused7 and NoBlock.
    /// </summary>
    public const int Message = 0;
    public const int PublicKeyBlock = 1;
    public const int PrivateKeyBlock = 2;
    public const int PartialMessage = 3;
    public const int FinalMessagePart = 4;
    public const int Signature = 5;
    public const int SignedMessage = 6;
    public const int Unused7 = 7;
    /// <summary>
    /// Set by DecodeStream when the input does not look like armor. In that state FillReadBuffer,
    /// WriteBuffered and WriteByteBuffered skip parsing, buffering and the CRC and move bytes
    /// straight through.
    /// </summary>
    public const int NoBlock = 99;

    private const string Dash = "-";
    private const string Dashes = "-----";
    private const string BeginPrefix = "-----BEGIN ";
    private const string EndPrefix = "-----END ";
    private const string HeaderSeparator = ": ";
    private const string ChecksumPrefix = "=";
    private const string EscapePrefix = "- ";
    private const string HashHeader = "Hash";

    /// <summary>
    /// ParseLine states, moving Begin, Headers, Body, Checksum, Done; a signed message goes
    /// Headers, ClearText, then back to Headers for its signature block.
    /// </summary>
    private const int StateBegin = 0;
    private const int StateHeaders = 1;
    private const int StateClearText = 2;
    private const int StateBody = 3;
    private const int StateChecksum = 4;
    private const int StateDone = 5;

    private int blockType;
    /// <summary>
    /// Values that line up index for index with the header names in state.Origin; SetHeaderCount
    /// resizes both lists together.
    /// </summary>
    private StringList headerValues;
    /// <summary>
    /// Body content for DecodeFrom and WriteArmor. DecodeFrom appends each body line's content
    /// here, and the checksum is computed only after iA has been called on it.
    /// </summary>
    private TextBuffer2 binaryData;
    /// <summary>
    /// Cleartext of a signed message. When decoded, its lines are joined with NewLine and it has no
    /// trailing newline.
    /// </summary>
    private TextBuffer2 armorText;
    private int parseState;
    /// <summary>
    /// Count of valid bytes in state.Bytes: bytes not yet handed out when decoding, or binary bytes
    /// not yet encoded when encoding.
    /// </summary>
    private int readLength;
    /// <summary>
    /// Scan position of ReadLine inside state.Data; bytes from here up to state.Total have not been
    /// consumed yet.
    /// </summary>
    private int linePos;
    private StreamWrapper inputStream;
    private StreamWrapper outputStream;
    private ILongWriter progressSink;
    /// <summary>
    /// Shared working state. Origin holds header names, Delta the Hash values, Bytes and Data the
    /// two fixed buffers, Anchor the carry, Index the read position, Total the count in Data, Gap
    /// the running CRC, and IsFirst and IsLast are flags.
    /// </summary>
    private EomonthFunction.PeriodState state;

    public PgpArmorCodec() {
      state = new EomonthFunction.PeriodState();
      state.Origin = new StringList();
      headerValues = new StringList();
      binaryData = new TextBuffer2();
      state.Delta = new TextBuffer2();
      armorText = new TextBuffer2();
      // Bytes and Data have the same capacity, and that capacity is the limit every streaming
      // method checks before it copies.
      state.Bytes = new byte[1572864];
      state.Anchor = new TextBuffer2();
      state.Data = new byte[1572864];
      // Reset calls w on both header lists, so the Version entry is given to q only after it;
      // DecodeFrom and DecodeStream call Reset again before they parse.
      Reset();
      state.Origin.q("Version");
      headerValues.q(PgpUtil.GetVersionText());
      state.Index = 0;
      readLength = 0;
      linePos = 0;
      state.Total = 0;
      state.Gap = 0;
      inputStream = null;
      outputStream = null;
      progressSink = null;
    }

    public int GetHeaderCount() {
      return state.Origin.S();
    }

    public void SetHeaderCount(int count) {
      // Calls c on both lists with the same count so that header names and values stay aligned by
      // index.
      state.Origin.c(count);
      headerValues.c(count);
    }

    public string GetHeaderName(int index) {
      return (string)state.Origin.G(index);
    }

    public void SetHeaderName(int index, string value) {
      state.Origin.H(index, value);
    }

    public string GetHeaderValue(int index) {
      return headerValues.G(index) as string;
    }

    public void SetHeaderValue(int index, string value) {
      headerValues.H(index, value);
    }

    public int GetBlockType() {
      return blockType;
    }

    public void SetBlockType(int value) {
      blockType = value;
    }

    public int GetLineWidth() {
      // The line width is Flag, which Reset sets to 64. WriteHeader uses it to wrap headers, and
      // FlushEncoded uses it as the length of each encoded body line.
      return Flag;
    }

    public void SetLineWidth(int value) {
      Flag = value;
    }

    public bool GetWrapLines() {
      // IsLast decides whether WriteHeader wraps headers that are longer than Flag; Reset sets it
      // to true.
      return state.IsLast;
    }

    public void SetWrapLines(bool value) {
      state.IsLast = value;
    }

    public string GetArmorText() {
      return armorText.GetText();
    }

    public void SetArmorText(string value) {
      armorText.Set(value);
    }

    public string GetHashHeaders() {
      return state.Delta.GetText();
    }

    public void SetHashHeaders(string value) {
      state.Delta.Set(value);
    }

    public byte[] GetOsMajorVersion() {
      // Returns the body bytes in binaryData.
      return binaryData.ToArray();
    }

    public int GetBinaryLength() {
      return binaryData.GetLength();
    }

    public void SetBinaryData(byte[] data, int length) {
      binaryData.S(data, length);
    }

    public int GetZero() {
      return 0;
    }

    /// <summary>
    /// Decodes a complete armored text held in memory. Each "\n"-separated line goes through
    /// ParseLine with a freshly reset content buffer. The resulting state then decides where that
    /// content goes: armorText for cleartext, binaryData for the body, or a checksum comparison.
    /// </summary>
    public void DecodeFrom(TextBuffer2 input, bool partial) {
      // Empty input fails at once with error 101, before any state is reset.
      if (input.GetLength() <= 0)
        throw new ConnectionException(101, PgpUtil.PacketErrorText(101));
      Reset();
      TextBuffer2 line = new TextBuffer2();
      TextBuffer2 content = new TextBuffer2();
      int end = 0;
      int start = 0;
      string text = input.GetText();
      do {
        start = end;
        end = EventSinkBase6.FindIndexOf<string, string>(text, "\n", start, 994, 'Κ');
        // When no newline remains, the last line runs to the end of the text and end equals the
        // length, so end++ takes it past the length and the loop stops.
        end = end < 0 ? input.GetLength() : end;
        line.Set(EncodingHelper.Substring(text, start, end));
        PgpUtil.StripLineEndings(line);
        content.Reset();
        ParseLine(line, content);
        switch (parseState) {
          case StateClearText:
            armorText.F(content.ToArray(), content.GetLength());
            break;
          case StateBody:
            binaryData.F(content.ToArray(), content.GetLength());
            break;
          // Content holds the four characters that followed "="; they must equal the checksum of
          // binaryData after iA, otherwise the error is 103.
          case StateChecksum:
            TextBuffer2 expected = new TextBuffer2();
            binaryData.iA();
            ComputeChecksum(binaryData, expected);
            if (!expected.dn(content.GetText()))
              throw new ConnectionException(103, PgpUtil.PacketErrorText(103));
            break;
        }
        // Steps past the newline so the next line starts just after it.
        end++;
      } while (end <= input.GetLength() && parseState != StateDone);

      // A block must reach Done. In partial mode, text in which no BEGIN line was found (only
      // blank lines) is also accepted.
      if (!(parseState == StateDone || partial && parseState == StateBegin))
        throw new ConnectionException(101, PgpUtil.PacketErrorText(101));
      // In partial mode, end (one past the last newline handled) is passed to input.bg.
      if (partial)
        input.bg(end);
    }

    /// <summary>
    /// Writes a whole armored block into output: a BEGIN line, headers, a blank line, binaryData
    /// passed through ND, "=" followed by the checksum, and a matching END line. For blockType
    /// Message, the first line is "-----BEGIN PGP MESSAGE-----" and the END line names PGP MESSAGE
    /// as well.
    /// </summary>
    public void WriteArmor(TextBuffer2 output) {
      TextBuffer2 checksum = new TextBuffer2();
      int type = blockType;
      // A signed message first writes its header with only the Hash line, then each armorText line
      // through EscapeLine. The block that follows then uses Signature for both its header and its
      // END line.
      if (type == SignedMessage) {
        WriteHeader(type, output, true);
        int end = 0;
        int start = 0;
        do {
          start = end;
          end = armorText.IndexOf("\n", start);
          end = end < 0 ? armorText.GetLength() : end;
          TextBuffer2 line = new TextBuffer2();
          line.k(armorText.bv(start), end - start);
          EscapeLine(line);
          output.Append(line.GetText());
          end++;
        } while (end <= armorText.GetLength());
        type = Signature;
      }
      WriteHeader(type, output, false);
      output.ND(binaryData.ToArray(), binaryData.GetLength());
      // Starts the checksum line on a new line whether or not the body already ended with one.
      if (output.CharAt(output.GetLength() - 1) != '\n')
        output.Append(EdiConstants2.NewLine);
      output.Append(ChecksumPrefix);
      ComputeChecksum(binaryData, checksum);
      output.Append(checksum.GetText());
      output.Append(EdiConstants2.NewLine);
      output.Append(EndPrefix);
      output.Append(GetBlockName(type));
      output.Append(Dashes);
      output.Append(EdiConstants2.NewLine);
    }

    public int FindHeaderIndex(string name) {
      // Returns -1 for a name that PgpUtil.IsEmpty rejects or for one that no header matches.
      // Otherwise it returns the first index that TextHelper2.Matches accepts, found by a linear
      // scan.
      if (PgpUtil.IsEmpty(name))
        return -1;
      for (int i = 0; i < GetHeaderCount(); i++) {
        if (TextHelper2.Matches<string, string>(name, GetHeaderName(i), 476, 491))
          return i;
      }
      return -1;
    }

    public void SetProgressSink(ILongWriter sink) {
      progressSink = sink;
    }

    /// <summary>
    /// Prepares streaming decoding by reading up to the start of the body or cleartext, so that
    /// ReadDecoded can then pull decoded data. An empty input fails with 141 unless allowEmpty is
    /// set.
    /// </summary>
    public void DecodeStream(StreamWrapper input, bool allowEmpty) {
      Reset();
      inputStream = input;
      // Uses the same CRC seed as ComputeChecksum, so the running CRC that FillReadBuffer keeps
      // can be compared with the checksum line.
      state.Gap = 0xB704CE;
      byte[] first = new byte[1];
      try {
        int count = inputStream.ReadBlock(first, 0, 1);
        if (!allowEmpty && count < 1)
          throw new ConnectionException(141, PgpUtil.PacketErrorText(141));
        ReportProgress(count);
        // An empty input, or a first byte with its high bit set, switches to NoBlock pass-through.
        // The byte already read is kept in state.Bytes so that the first ReadNextByte returns it.
        if (count < 1 || !PgpUtil.HighBitClear((byte)(first[0] & 0xff))) {
          if (count >= 1)
            state.Bytes[readLength++] = (byte)(first[0] & 0xff);
          blockType = NoBlock;
          return;
        }
      }
      catch (IOException ex) {
        // IOExceptions from the stream are rethrown as ConnectionException 115.
        throw new ConnectionException(115, PathAndCryptoSupport.JoinPaths<string, string>("An I/O exception has occurred: ", ConnectionException.GetExceptionText(ex), 472, 511));
      }

      TextBuffer2 line = new TextBuffer2();
      // The byte already consumed becomes the start of the first line, and ReadLine appends the
      // rest of that line to it.
      line.S(first, 1);
      TextBuffer2 content = new TextBuffer2();

      // Reads header lines until the body or cleartext section starts, leaving the body lines for
      // FillReadBuffer. If the input ends first, the error is 101.
      while (true) {
        int length = ReadLine(line);
        if (length < 0)
          throw new ConnectionException(101, PgpUtil.PacketErrorText(101));
        ParseLine(line, content);
        line.Reset();
        content.Reset();

        if (parseState == StateClearText || parseState == StateBody || parseState == StateChecksum)
          break;
      }
    }

    public int ReadDecoded(byte[] buffer, int length) {
      return ReadDecodedWithFlag(buffer, length, false);
    }

    /// <summary>
    /// Takes the first byte through ReadNextByte and returns -1 if none is available. It then
    /// copies whole chunks out of state.Bytes, refilling as needed. Example: with 5 bytes buffered
    /// and length 10, it takes 1 byte, copies 4, then refills; if the refill yields nothing it
    /// returns 5.
    /// </summary>
    public int ReadDecodedWithFlag(byte[] buffer, int length, bool clearText) {
      int value = ReadNextByte(clearText);
      if (value == -1)
        return value;
      buffer[0] = (byte)value;
      int written = 1;
      length--;

      while (length > 0) {
        if (state.Index >= readLength) {
          FillReadBuffer(clearText);
          if (readLength == 0)
            return written;
        }
        int chunk = (length < (readLength - state.Index)) ? length : readLength - state.Index;
        PgpUtil.Copy(state.Bytes, state.Index, buffer, written, chunk);
        length -= chunk;
        state.Index += chunk;
        written += chunk;
      }
      return written;
    }

    public int ReadByte() {
      return ReadNextByte(false);
    }

    /// <summary>
    /// Returns one byte as 0 to 255, or -1 once FillReadBuffer produces nothing more.
    /// </summary>
    public int ReadNextByte(bool clearText) {
      int result = -1;
      if (state.Index >= readLength) {
        FillReadBuffer(clearText);
        if (readLength == 0)
          return result;
      }
      result = state.Bytes[state.Index++] & 0xff;
      return result;
    }

    /// <summary>
    /// Starts streaming encoding to output. It clears the counters and seeds the CRC. Unless
    /// blockType is NoBlock, it writes the BEGIN header right away, so blockType, the headers and
    /// the hash headers must be set before this call.
    /// </summary>
    public void BeginEncode(StreamWrapper output) {
      outputStream = output;
      state.Anchor.Reset();
      state.Index = 0;
      readLength = 0;
      linePos = 0;
      state.Total = 0;
      state.Gap = 0xB704CE;
      if (blockType != NoBlock) {
        // A signed message starts by taking cleartext; every other type goes directly to the body.
        parseState = blockType == SignedMessage ? StateClearText : StateBody;
        TextBuffer2 header = new TextBuffer2();
        WriteHeader(blockType, header, blockType == SignedMessage);
        WriteOutput(header.ToArray(), 0, header.GetLength());
      }
    }

    /// <summary>
    /// Ends the armored block: it encodes whatever is still pending, writes the checksum line from
    /// state.Gap, and writes the END line, naming Signature for a signed message. It does not close
    /// the stream; Flush does that.
    /// </summary>
    public void FinishEncode(bool final) {
      if (blockType != NoBlock) {
        // Closes the cleartext section and encodes the remaining binary bytes. The last encoded
        // line, shorter than Flag, stays behind in state.Anchor.
        FlushEncoded(false);
        if (state.Anchor.GetLength() > 0) {
          state.Anchor.Append(EdiConstants2.NewLine);
          WriteOutput(state.Anchor.ToArray(), 0, state.Anchor.GetLength());
          state.Anchor.Reset();
        }
        TextBuffer2 trailer = new TextBuffer2();
        TextBuffer2 checksum = new TextBuffer2();
        trailer.Append(ChecksumPrefix);
        EncodeCrc(state.Gap, checksum);
        trailer.Append(checksum.GetText());
        trailer.Append(EdiConstants2.NewLine);
        trailer.Append(EndPrefix);
        trailer.Append(GetBlockName(blockType == SignedMessage ? Signature : blockType));
        trailer.Append(Dashes);
        trailer.Append(EdiConstants2.NewLine);
        WriteOutput(trailer.ToArray(), 0, trailer.GetLength());
        parseState = StateDone;
      }
    }

    public void WriteBytes(byte[] data, int length) {
      WriteBuffered(data, length, false);
    }

    /// <summary>
    /// NoBlock writes data straight through. Otherwise bytes are copied into state.Data (cleartext,
    /// counted by state.Total) or into state.Bytes (binary, counted by readLength). A buffer is
    /// flushed only when it is full, so small writes build up until FinishEncode.
    /// </summary>
    public void WriteBuffered(byte[] data, int length, bool clearText) {
      if (blockType == NoBlock) {
        WriteOutput(data, 0, length);
        return;
      }
      int offset = 0;
      while (length > 0) {
        if ((clearText ? state.Total : readLength) >= 1572864)
          FlushEncoded(clearText);

        // Copies no more than the space left. Example: with 10 bytes free and length 25, it copies
        // 10, the next pass flushes, and then 15 more are copied.
        int chunk = PgpUtil.Smaller(length, 1572864 - (clearText ? state.Total : readLength));
        PgpUtil.Copy(data, offset, clearText ? state.Data : state.Bytes, clearText ? state.Total : readLength, chunk);
        if (clearText)
          state.Total += chunk;
        else
          readLength += chunk;
        offset += chunk;
        length -= chunk;
      }
    }

    public void WriteByte(int value) {
      WriteByteBuffered(value, false);
    }

    /// <summary>
    /// Does the same as WriteBuffered for a single byte, flushing only when the target buffer is
    /// already full.
    /// </summary>
    public void WriteByteBuffered(int value, bool clearText) {
      if (blockType == NoBlock) {
        WriteOutputByte(value);
        return;
      }
      if ((clearText ? state.Total : readLength) >= 1572864)
        FlushEncoded(clearText);
      if (clearText)
        state.Data[state.Total++] = (byte)value;
      else
        state.Bytes[readLength++] = (byte)value;
    }

    /// <summary>
    /// Encodes pending binary bytes only when state.Bytes is full and then closes the output
    /// stream. FinishEncode therefore has to run before this, or its output cannot be written.
    /// </summary>
    public void Flush() {
      if (readLength >= 1572864)
        FlushEncoded(false);
      try {
        outputStream.Close();
      }
      catch (IOException ex) {
        throw new ConnectionException(ex, 116, "An I/O exception has occurred: " + ConnectionException.GetExceptionText(ex));
      }
    }

    /// <summary>
    /// Puts the codec back to a fresh Message block in state Begin, with line width 64, both flags
    /// true, every count zero and the CRC zero. DecodeStream and BeginEncode seed the CRC
    /// afterwards.
    /// </summary>
    private void Reset() {
      state.Origin.w();
      headerValues.w();
      binaryData.Reset();
      state.Delta.Reset();
      armorText.Reset();
      blockType = Message;
      parseState = StateBegin;
      Flag = 64;
      state.IsFirst = true;
      state.IsLast = true;
      state.Anchor.Reset();
      state.Index = 0;
      readLength = 0;
      linePos = 0;
      state.Total = 0;
      state.Gap = 0;
    }

    /// <summary>
    /// Refills state.Bytes for the streaming reader. It first takes carried-over content from
    /// state.Anchor, then parses further lines until the buffer is full, the block is Done, or the
    /// section that was not asked for begins.
    /// </summary>
    private void FillReadBuffer(bool clearText) {
      state.Index = 0;
      readLength = 0;
      if (blockType == NoBlock) {
        try {
          // Pass-through mode reads raw bytes from the stream; a negative count is treated as
          // zero.
          readLength = inputStream.ReadBlock(state.Bytes, 0, 101);
          if (readLength < 0)
            readLength = 0;
          ReportProgress(readLength);
        }
        catch (IOException ex) {
          throw new ConnectionException(115, PathAndCryptoSupport.JoinPaths<string, string>("An I/O exception has occurred: ", ConnectionException.GetExceptionText(ex), 251, 220));
        }
        return;
      }
      if (inputStream == null)
        throw new ConnectionException(101, PgpUtil.PacketErrorText(101));
      // Content carried over from an earlier call is copied in first; if it fills the whole
      // buffer, the rest stays in state.Anchor after bg.
      if (state.Anchor.GetLength() >= 1572864) {
        PgpUtil.Copy(state.Anchor.ToArray(), 0, state.Bytes, readLength, 1572864);
        readLength += 1572864;
        state.Anchor.bg(readLength);
      }
      else if (state.Anchor.GetLength() > 0) {
        PgpUtil.Copy(state.Anchor.ToArray(), 0, state.Bytes, readLength, state.Anchor.GetLength());
        readLength += state.Anchor.GetLength();
        state.Anchor.Reset();
      }
      TextBuffer2 line = new TextBuffer2();
      TextBuffer2 content = new TextBuffer2();
      TextBuffer2 checksum = new TextBuffer2();

      while (parseState != StateDone && readLength < 1572864) {
        // Stops when the cleartext section is reached by a caller that wants body bytes, or the
        // reverse, so that the two sections are read separately.
        if ((parseState == StateBody || parseState == StateClearText) && parseState != (clearText ? StateClearText : StateBody))
          break;

        line.Reset();
        content.Reset();

        int length = ReadLine(line);
        if (length < 0) {
          if (parseState != StateDone)
            throw new ConnectionException(101, PgpUtil.PacketErrorText(101));
          break;
        }
        ParseLine(line, content);

        // Content that does not fit is kept in state.Anchor for the next call. Example: with 10
        // bytes of room and 25 content bytes, 10 are copied now and the 15 from GetBytesFrom(10)
        // are carried.
        if (parseState == StateBody || parseState == StateClearText) {
          int room = 1572864 - readLength;
          if (content.GetLength() > room)
            state.Anchor.S(content.GetBytesFrom(room), content.GetLength() - room);
          else
            room = content.GetLength();
          PgpUtil.Copy(content.ToArray(), 0, state.Bytes, readLength, room);
          readLength += room;
        }
        else if (parseState == StateChecksum) {
          checksum.bo(content);
        }
      }

      // Only body bytes are passed through iA and added to the running CRC. Cleartext is handed
      // out as parsed and is not part of the CRC.
      if (!clearText && readLength > 0) {
        TextBuffer2 decoded = new TextBuffer2();
        decoded.S(state.Bytes, readLength);
        decoded.iA();
        state.Gap = UpdateCrc(decoded, state.Gap);
        PgpUtil.Copy(decoded.ToArray(), 0, state.Bytes, 0, decoded.GetLength());
        readLength = decoded.GetLength();
      }

      // Compares the checksum line with the CRC built up over all earlier refills; a mismatch is
      // error 103.
      if (checksum.GetLength() > 0) {
        TextBuffer2 expected = new TextBuffer2();
        EncodeCrc(state.Gap, expected);
        if (!checksum.dn(expected.GetText()))
          throw new ConnectionException(103, PgpUtil.PacketErrorText(103));
      }
    }

    /// <summary>
    /// Gathers one line from state.Data into line, reading more from the stream when needed. It
    /// returns the line's length after StripLineEndings, or, at end of input, the length of a
    /// partial line. It returns -1 when nothing at all was read.
    /// </summary>
    private int ReadLine(TextBuffer2 line) {
      int result = -1;
      while (true) {
        // The newline byte is appended before the check, so the line keeps its terminator until
        // PgpUtil.StripLineEndings is applied.
        while (linePos < state.Total) {
          line.@do(state.Data[linePos]);
          if (state.Data[linePos] == 10)
            break;
          linePos++;
        }

        if (linePos < state.Total) {
          linePos++;
          PgpUtil.StripLineEndings(line);
          return line.GetLength();
        }

        // Every byte of state.Data has been consumed; a partial line stays in line while the
        // buffer is refilled from the start.
        linePos = 0;
        state.Total = 1572864;
        try {
          state.Total = inputStream.ReadBlock(state.Data, 0, state.Total);
          ReportProgress(state.Total);
        }
        catch (IOException ex) {
          throw new ConnectionException(115, PathAndCryptoSupport.JoinPaths<string, string>("An I/O exception has occurred: ", ConnectionException.GetExceptionText(ex), 725, 754));
        }

        // At end of stream, a partial line without a newline is still returned, but an empty one
        // gives -1.
        if (state.Total <= 0) {
          if (line.GetLength() > 0)
            result = line.GetLength();
          return result;
        }
      }
    }

    /// <summary>
    /// Advances the state machine by one line. Whatever the line contributes to the current section
    /// is put in content, and blockType, headers and hash values are updated along the way.
    /// </summary>
    private void ParseLine(TextBuffer2 line, TextBuffer2 content) {
      // Every state except cleartext passes the line through X first; cleartext lines skip it.
      if (parseState != StateClearText)
        line.X();
      switch (parseState) {
        case StateBegin:
          // Blank lines before the BEGIN line are ignored.
          if (line.GetLength() > 0) {
            if (!line.dE(BeginPrefix))
              throw new ConnectionException(101, PgpUtil.PacketErrorText(101));
            line.db(PgpUtil.LengthOf(BeginPrefix));
            blockType = Message;
            if (line.dE(GetBlockName(PartialMessage)))
              blockType = PartialMessage;
            // Block names are tried in enum order up to Unused7, starting at the part name when it
            // matches and otherwise at Message. "PGP MESSAGE" is a
            // prefix of the part names, so a part header is matched there only if it is checked
            // before Message; blocks numbered 7 or above are rejected.
            while (blockType < Unused7) {
              if (line.dE(GetBlockName(blockType))) {
                if (blockType == PartialMessage || blockType == FinalMessagePart)
                  blockType = (line.IndexOf("/") > 0) ? PartialMessage : FinalMessagePart;
                break;
              }
              blockType++;
            }
            if (blockType >= Unused7)
              throw new ConnectionException(102, PgpUtil.PacketErrorText(102));
            parseState = StateHeaders;
          }
          break;

        case StateHeaders:
          // A blank line ends the headers. A signed message then expects cleartext, and every
          // other block expects the body.
          if (line.GetLength() <= 0)
            parseState = blockType == SignedMessage ? StateClearText : StateBody;
          else {
            int colon = line.IndexOf(HeaderSeparator);
            if (colon < 0)
              throw new ConnectionException(101, PgpUtil.PacketErrorText(101));
            TextBuffer2 key = new TextBuffer2();
            TextBuffer2 value = new TextBuffer2();
            key.k(line.GetText(), colon);
            value.Set(line.bv(colon + 2));
            // In the signed-message header, only Hash keys are allowed (otherwise the error is
            // 104), and their values are collected in state.Delta separated by ",".
            if (blockType == SignedMessage) {
              if (!key.dn(HashHeader))
                throw new ConnectionException(104, PgpUtil.PacketErrorText(104));
              if (state.Delta.GetLength() > 0)
                state.Delta.Append(",");
              state.Delta.Append(value.GetText());
            }
            else {
              // A repeated key has its value appended to the existing one with no separator:
              // "Comment: a" followed by "Comment: b" gives "ab". A new key adds a slot at the
              // end.
              int index = FindHeaderIndex(key.GetText());
              if (index >= 0) {
                TextBuffer2 joined = new TextBuffer2();
                joined.Set(GetHeaderValue(index));
                joined.Append(value.GetText());
                value.Set(joined.GetText());
              }
              else {
                index = GetHeaderCount();
                SetHeaderCount(index + 1);
              }
              SetHeaderName(index, key.GetText());
              SetHeaderValue(index, value.GetText());
            }
          }
          break;

        case StateClearText:
          if (blockType != SignedMessage)
            throw new ConnectionException(101, PgpUtil.PacketErrorText(101));
          // A BEGIN line ends the cleartext. It must name the Signature block (otherwise 104), and
          // that block's headers are read next.
          if (line.dE(BeginPrefix)) {
            line.db(PgpUtil.LengthOf(BeginPrefix));
            if (!line.dE(GetBlockName(Signature)))
              throw new ConnectionException(104, PgpUtil.PacketErrorText(104));
            blockType = Signature;
            parseState = StateHeaders;
          }
          else {
            if (line.dE(EscapePrefix))
              line.db(PgpUtil.LengthOf(EscapePrefix));
            // Every cleartext line except the first is preceded by NewLine, so the joined text has
            // no trailing newline.
            if (state.IsFirst)
              state.IsFirst = false;
            else
              content.Append(EdiConstants2.NewLine);
            content.F(line.ToArray(), line.GetLength());
          }
          break;

        case StateBody:
          // Only a line accepted by dE for "=" and exactly 5 characters long counts as the
          // checksum; other lines are body content.
          if (line.dE(ChecksumPrefix) && line.GetLength() == 5) {
            content.F(line.GetBytesFrom(1), 4);
            parseState = StateChecksum;
          }
          else {
            content.F(line.ToArray(), line.GetLength());
          }
          break;

        case StateChecksum:
          if (line.GetLength() > 0) {
            if (!line.dE(EndPrefix))
              throw new ConnectionException(101, PgpUtil.PacketErrorText(101));
            line.db(PgpUtil.LengthOf(EndPrefix));
            // The END line must name the current blockType; for part messages this is the shared
            // part name.
            if (!line.dE(GetBlockName(blockType)))
              throw new ConnectionException(101, PgpUtil.PacketErrorText(101));
            parseState = StateDone;
            // After a signature that followed cleartext, the type is set back to SignedMessage; if
            // the cleartext had no lines, it stays Signature.
            if (!state.IsFirst)
              blockType = SignedMessage;
          }
          break;
      }
    }

    /// <summary>
    /// Writes the BEGIN line and then either only the Hash line (signed) or every armor header, and
    /// finishes with the blank line that ParseLine takes as the end of the headers.
    /// </summary>
    private void WriteHeader(int type, TextBuffer2 output, bool signed) {
      output.Append(BeginPrefix);
      output.Append(GetBlockName(type));
      output.Append(Dashes);
      output.Append(EdiConstants2.NewLine);
      if (signed) {
        if (state.Delta.GetLength() > 0) {
          output.Append(HashHeader);
          output.Append(HeaderSeparator);
          output.Append(state.Delta.GetText());
          if (output.CharAt(output.GetLength() - 1) != '\n')
            output.Append(EdiConstants2.NewLine);
        }
      }
      else {
        for (int i = 0; i < GetHeaderCount(); i++) {
          TextBuffer2 key = new TextBuffer2();
          TextBuffer2 value = new TextBuffer2();
          key.Set(GetHeaderName(i));
          value.Set(GetHeaderValue(i));
          // Writes one header in wrapped pieces while it is longer than Flag. Example: with Flag
          // 64 and key "Comment", the count passed to b and db is 64-7-2=55.
          while (state.IsLast && value.GetLength() + key.GetLength() + PgpUtil.LengthOf(HeaderSeparator) > Flag) {
            output.Append(key.GetText());
            output.Append(HeaderSeparator);
            output.b(value.GetText(), Flag - key.GetLength() - PgpUtil.LengthOf(HeaderSeparator));
            if (output.CharAt(output.GetLength() - 1) != '\n')
              output.Append(EdiConstants2.NewLine);
            value.db(Flag - key.GetLength() - PgpUtil.LengthOf(HeaderSeparator));
          }
          output.Append(key.GetText());
          output.Append(HeaderSeparator);
          output.Append(value.GetText());
          if (output.CharAt(output.GetLength() - 1) != '\n')
            output.Append(EdiConstants2.NewLine);
        }
      }
      output.Append(EdiConstants2.NewLine);
    }

    private void WriteOutput(byte[] data, int offset, int length) {
      try {
        outputStream.WriteBlock(data, offset, length);
      }
      catch (IOException ex) {
        throw new ConnectionException(ex, 116, "An I/O exception has occurred: " + ConnectionException.GetExceptionText(ex));
      }
    }

    private void WriteOutputByte(int value) {
      try {
        outputStream.Write(value);
      }
      catch (IOException ex) {
        throw new ConnectionException(ex, 116, "An I/O exception has occurred: " + ConnectionException.GetExceptionText(ex));
      }
    }

    /// <summary>
    /// Encodes pending cleartext and binary data. Completed cleartext lines are escaped and
    /// written. A trailing partial line is kept in state.Anchor while more cleartext may follow,
    /// and it is written once the call is not for cleartext.
    /// </summary>
    private void FlushEncoded(bool clearText) {
      if (state.Total > 0) {
        TextBuffer2 line = new TextBuffer2();
        line.bo(state.Anchor);
        state.Anchor.Reset();

        for (int i = 0; i < state.Total; i++) {
          line.@do(state.Data[i]);
          if (state.Data[i] == 10) {
            EscapeLine(line);
            WriteOutput(line.ToArray(), 0, line.GetLength());
            line.Reset();
          }
        }
        state.Total = 0;

        if (line.GetLength() > 0) {
          if (clearText) {
            state.Anchor.bo(line);
          }
          else {
            EscapeLine(line);
            WriteOutput(line.ToArray(), 0, line.GetLength());
          }
        }
        else if (!clearText)
          WriteOutput(EdiConstants2.CrLfBytes, 0, 2);
      }

      // The first flush that is not for cleartext writes the signature block header and moves the
      // encoder to the body.
      if (!clearText && parseState == StateClearText) {
        TextBuffer2 header = new TextBuffer2();
        WriteHeader(Signature, header, false);
        WriteOutput(header.ToArray(), 0, header.GetLength());
        parseState = StateBody;
      }

      if (readLength > 0) {
        // The CRC is taken over the raw bytes before conversion, which is what FillReadBuffer does
        // after iA when decoding.
        state.Gap = UpdateCrc(state.Bytes, readLength, state.Gap);
        state.Anchor.b(EncodingHelper.ConvertBytes(state.Bytes, 0, readLength, false));
        readLength = 0;

        int offset = 0;
        int remaining = state.Anchor.GetLength();
        byte[] encoded = state.Anchor.ToArray();
        // Writes full lines of Flag characters and keeps the rest in state.Anchor for later.
        // Example: with 150 characters and Flag 64, two lines are written and 22 characters are
        // kept.
        for (; remaining >= Flag; offset += Flag, remaining -= Flag) {
          WriteOutput(encoded, offset, Flag);
          WriteOutput(EdiConstants2.CrLfBytes, 0, 2);
        }
        state.Anchor.bg(offset);
      }
    }

    /// <summary>
    /// Removes the line ending, puts EscapePrefix in front of a line that dE accepts against Dash,
    /// and always ends the line with NewLine.
    /// </summary>
    private void EscapeLine(TextBuffer2 line) {
      PgpUtil.StripLineEndings(line);
      if (line.dE(Dash)) {
        TextBuffer2 escaped = new TextBuffer2();
        escaped.Set(EscapePrefix);
        escaped.Append(line.GetText());
        line.Set(escaped.GetText());
      }
      line.Append(EdiConstants2.NewLine);
    }

    private void ReportProgress(long count) {
      if (progressSink != null)
        progressSink.UpdateProgress(count);
    }

    private static string GetBlockName(int type) {
      string name;
      switch (type) {
        case Message:
          name = "PGP MESSAGE";
          break;
        case PublicKeyBlock:
          name = "PGP PUBLIC KEY BLOCK";
          break;
        case PrivateKeyBlock:
          name = "PGP PRIVATE KEY BLOCK";
          break;
        case PartialMessage:
        case FinalMessagePart:
          name = "PGP MESSAGE, PART ";
          break;
        case Signature:
          name = "PGP SIGNATURE";
          break;
        case SignedMessage:
          name = "PGP SIGNED MESSAGE";
          break;
        default:
          name = "";
          break;
      }
      return name;
    }

    private static int UpdateCrc(TextBuffer2 data, int crc) {
      return UpdateCrc(data.ToArray(), data.GetLength(), crc);
    }

    /// <summary>
    /// Table-driven CRC update that takes one byte at a time; a length of zero or less returns crc
    /// unchanged.
    /// </summary>
    private static int UpdateCrc(byte[] data, int length, int crc) {
      int result = crc;
      if (length <= 0)
        return result;
      for (int i = 0; i < length; i++) {
        // Bits above 24 are not cleared here; EncodeCrc masks them off before output.
        result = (result << 8) ^ PgpUtil.CrcValues[((result >> 16) ^ data[i]) & 0xFF];
      }
      return result;
    }

    /// <summary>
    /// Keeps the low 24 bits, writes them as 3 bytes with PgpUtil.AddTimeBytes, and replaces output
    /// with ND applied to those 3 bytes.
    /// </summary>
    private static void EncodeCrc(int crc, TextBuffer2 output) {
      crc = crc & 0xffffff;
      TextBuffer2 digits = new TextBuffer2();
      PgpUtil.AddTimeBytes(digits, (long)crc, 3);
      output.Reset();
      output.ND(digits.ToArray(), 3);
    }

    private static void ComputeChecksum(TextBuffer2 data, TextBuffer2 output) {
      // Starts from the same seed that DecodeStream and BeginEncode put in state.Gap, so the
      // whole-text checksum and the streaming checksum agree.
      EncodeCrc(UpdateCrc(data, 0xB704CE), output);
    }

    /// <summary>
    /// Uses a new codec, so the only armor header written is the Version entry set up by the
    /// constructor.
    /// </summary>
    public static void ArmorBytes(TextBuffer2 output, byte[] data, int length, int type) {
      PgpArmorCodec codec = new PgpArmorCodec();
      codec.SetBinaryData(data, length);
      codec.SetBlockType(type);
      codec.WriteArmor(output);
    }

    internal sealed class EndPointHolder {
      internal System.Net.EndPoint RemoteEndPoint;
      internal EndPointHolder() {
      }
    }

    internal sealed class OriginHolder {
      internal DispositionNotifier Origin;
      internal OriginHolder() {
      }
    }
    }
}
