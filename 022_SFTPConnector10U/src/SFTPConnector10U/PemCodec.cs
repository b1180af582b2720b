/*
 * Provides static byte, text, number and charset helpers, centred on writing and reading PEM-style
 * armoured blocks. FormatPemBlock wraps data in BEGIN/END marker lines, first running it through a
 * Base64Codec when IsAsciiText finds a byte above 127. ReadPemBlock reverses this: it finds the
 * markers in the bytes, or else treats the bytes as a file path and reads that file, then decodes
 * the slice between the markers. Charset names pass through ResolveCharsetName before any encoding
 * lookup. DetectEncoding and the marker fields depend on the tables the static constructor fills.
 */
using System;
using System.Runtime.CompilerServices;
using System.Globalization;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Runtime.Versioning;
namespace SFTPConnector10U
{
internal class PemCodec : ProtocolConstants
{
 /// <summary>
 /// Bytes of the certificate BEGIN line, built by the static constructor through
 /// EncodeAsciiOrLatin1 so each character becomes one byte.
 /// </summary>
 internal static byte[] BeginCertificateMarker;

 internal static byte[] EndCertificateMarker;

 /// <summary>
 /// Candidate charset names in priority order, because DetectEncoding returns the first one that
 /// round-trips the input.
 /// </summary>
 internal static string[] SupportedEncodings;

 internal ObjectList Buffer2;

 internal string Source;

 /// <summary>
 /// Tries each candidate by decoding data with it and re-encoding the result, and returns the first
 /// name whose bytes match the input exactly. Pure 7-bit bytes already round-trip under the first
 /// entry, so they report ISO-2022-JP even though UTF-8 would also fit. If no candidate matches,
 /// the result is "". Null data fails inside DecodeText and surfaces as SftpException2.
 /// </summary>
 public static string DetectEncoding(byte[] data)
 {
  int index = 0;
  while (index < SupportedEncodings.Length)
  {
   byte[] encoded = EncodeText(DecodeText(data, SupportedEncodings[index]), SupportedEncodings[index]);
   if (BytesEqual(data, encoded))
   {
    return SupportedEncodings[index];
   }
   index++;
  }
  return "";
 }

 public static string NullToEmptyString(string text)
 {
  return text != null ? text : "";
 }

 public static byte[] NullToEmptyBytes(byte[] data)
 {
  return data != null ? data : EmptyBytes;
 }

 /// <summary>
 /// Always returns a new array for non-null input, so the caller may change it without affecting
 /// the source.
 /// </summary>
 public static byte[] CopyBytes(byte[] data)
 {
  return data != null ? CopyRange(data, 0, data.Length) : EmptyBytes;
 }

 /// <summary>
 /// Clamps the request so it stays inside the array instead of throwing. A negative offset becomes
 /// 0 and an offset past the end becomes Length. The count is cut to what remains. Example: for
 /// Length 10, offset 8 and count 5, count becomes 2 and the last two bytes are copied.
 /// </summary>
 public static byte[] Slice(byte[] data, int offset, int count)
 {
  if (data == null)
  {
   return EmptyBytes;
  }
  if (offset < 0)
  {
   offset = 0;
  }
  else
  {
   if (offset > data.Length)
   {
    offset = data.Length;
   }
  }
  if (count < 0)
  {
   count = 0;
  }
  if (offset + count > data.Length)
  {
   count = data.Length - offset;
  }
  return CopyRange(data, offset, count);
 }

 /// <summary>
 /// Does no bounds checking of its own, so callers must pass a range that is already valid, as
 /// Slice ensures.
 /// </summary>
 private static byte[] CopyRange(byte[] data, int offset, int count)
 {
  byte[] result = new byte[count];
  MimeTypeTable.CopyArray(data, offset, result, 0, count);
  return result;
 }

 /// <summary>
 /// Looks for a "name: " header either at the very start of the text or just after a line break,
 /// and returns its value with any folded continuation lines appended. The key and the text are
 /// both passed through the same ReadEnvironmentVariable call before they are matched. The value
 /// itself is cut from the original text.
 /// </summary>
 internal static string ParseHeaderValue(string text, string name)
 {
  string lowered = SetOfAttributeEntries.ReadEnvironmentVariable(text, 731, 687);
  name = SetOfAttributeEntries.ReadEnvironmentVariable(StringJoiner.JoinStrings(name, ": ", 237, '\u009F'), 731, 687);
  // The found position is moved two characters forward to skip the line break that precedes the
  // header. When nothing is found, the result is therefore -1 + 2 = 1, which is why the next check
  // treats 1 as absent.
  int start = (NameComponent.CheckPrefix(lowered, name, 'ɼ', 'ȳ') ? 0 : TextSearchHelper.FindTextIndex(lowered, StringJoiner.JoinStrings(LineBreak, name, 550, 'ɔ'), 5, 111) + 2);
  if (start == -1 || start == 1)
  {
   return "";
  }
  start += HttpFileReceiver.GetStringLength(name, 742, 'ʳ');
  TextBuffer value = new TextBuffer();
  int lineEnd = start;
  // Keeps appending lines while the next line starts with a space or tab. Example: with "A: x"
  // followed by a line " y", the value is "x y", and the leading space of the continuation line is
  // kept.
  do
  {
   lineEnd = ProtocolConfig.IndexOf2(lowered, LineBreak, start, 791, 868);
   value.Append(lineEnd == -1 ? SubstringFrom(text, start) : Substring(text, start, lineEnd));
   start = lineEnd + 2;
  }
  while (lineEnd != -1 && lineEnd + 2 < HttpFileReceiver.GetStringLength(text, 119, '"') && (SocketChannelBase.ReadCharAt(text, lineEnd + 2, 'ˡ', 695) == ' ' || text[lineEnd + 2] == '\t'));
  return value.ToText();
 }

 internal static byte[] DecodeBase64Text(byte[] data)
 {
  return DecodeBase64(BytesToUtf8Text(data));
 }

 internal static byte[] DecodeBase64(string text)
 {
  return SafeContentsSerializer.DecodeBase64(text, 440, 447);
 }

 internal static byte[] DecodeBase64Bytes(byte[] data)
 {
  return Decompress(data, true);
 }

 internal static byte[] Decompress(byte[] data, bool wrapLines)
 {
  return Transform(data, 0, data.Length, wrapLines);
 }

 internal static string BytesToString(byte[] data)
 {
  return BytesToUtf8Text(Deflate(data, 0, data.Length));
 }

 internal static byte[] Deflate(byte[] data, int offset, int count)
 {
  return Transform(data, offset, count, true);
 }

 internal static byte[] Transform(byte[] data, int offset, int count, bool wrapLines)
 {
  return TransformWithRetry(data, offset, count, wrapLines, 76);
 }

 /// <summary>
 /// Builds a fresh codec on every call, in encoding mode 1 and non-strict, with the given line
 /// length. Only SftpException2 is caught, and it becomes EmptyBytes, so a caller cannot tell a
 /// failure from empty input. Other exceptions propagate.
 /// </summary>
 internal static byte[] TransformWithRetry(byte[] data, int offset, int count, bool wrapLines, int lineLength)
 {
  Base64Codec codec = new Base64Codec(null, new object());
  codec.SetUseMasterThread(wrapLines);
  codec.SetStrict(false);
  codec.SetInput(data, offset, count);
  codec.SetEncodingMode(1);
  codec.SetLineLength(lineLength);
  try
  {
   codec.Encode();
  }
  catch (SftpException2)
  {
   return EmptyBytes;
  }
  return codec.GetOutput();
 }

 internal static byte[] CompressSlice(int mode, byte[] data)
 {
  return CompressRange(mode, data, 0, data.Length);
 }

 /// <summary>
 /// Follows the same pattern as TransformWithRetry but uses the codec's decode-side setters and the
 /// caller's mode. A failure in GetTimeout yields EmptyBytes instead of an exception.
 /// </summary>
 internal static byte[] CompressRange(int mode, byte[] data, int offset, int count)
 {
  Base64Codec codec = new Base64Codec(null, new object());
  codec.SetValidateInput(false);
  codec.SetDecodeInput(data, offset, count);
  codec.SetEncodingMode(mode);
  try
  {
   codec.GetTimeout();
  }
  catch (SftpException2)
  {
   return EmptyBytes;
  }
  return codec.GetRecordFile();
 }

 internal static string IntToText(int mode, string text)
 {
  return BytesToUtf8Text(IntToBytes(mode, EncodeUtf8(text)));
 }

 internal static string IntToWrappedText(int mode, string text)
 {
  return StringJoiner2.Combine(BytesToUtf8Text(IntToBytes(mode, EncodeUtf8(text))), "\r\n", "", 75, 94);
 }

 internal static byte[] IntToBytes(int mode, byte[] data)
 {
  return TransformStream(mode, data, 0, data.Length, false);
 }

 internal static byte[] IntRangeToBytes(int mode, byte[] data, int offset, int count)
 {
  return TransformStream(mode, data, offset, count, false);
 }

 /// <summary>
 /// The strict flag is passed straight to the codec. IntToBytes and IntRangeToBytes always pass
 /// false.
 /// </summary>
 internal static byte[] TransformStream(int mode, byte[] data, int offset, int count, bool strict)
 {
  Base64Codec codec = new Base64Codec(null, new object());
  codec.SetStrict(strict);
  codec.SetInput(data, offset, count);
  codec.SetEncodingMode(mode);
  try
  {
   codec.Encode();
  }
  catch (SftpException2)
  {
   return EmptyBytes;
  }
  return codec.GetOutput();
 }

 /// <summary>
 /// Assembles up to four bytes into an int. Example: for bytes 01 02, little-endian gives 0x0201 =
 /// 513 and big-endian gives 0x0102 = 258. With more than four bytes, big-endian shifts the
 /// earliest bytes out. Little-endian shift counts of 32 or more wrap modulo 32 under C# int shift
 /// rules.
 /// </summary>
 internal static int ReadUnsigned(byte[] data, int offset, int count, bool littleEndian)
 {
  int value = 0;
  if (littleEndian)
  {
   int index = 0;
   while (index < count)
   {
    value |= (data[offset++] & 255) << 8 * index;
    index++;
   }
  }
  else
  {
   while (count-- > 0)
   {
    value = value << 8 | data[offset++] & 255;
   }
  }
  return value;
 }

 internal static int ReadUnsignedBigEndian(byte[] data, int offset, int count)
 {
  return ReadUnsigned(data, offset, count, false);
 }

 /// <summary>
 /// Any failure from trimming or parsing is rethrown as SftpException2 with code 202 and the
 /// original message appended.
 /// </summary>
 internal static int ParseInteger(string text)
 {
  try
  {
   return ValueHolder.ParseInt(PbkdfKeyDeriver.TrimString(text, 508, 459), 797, 842);
  }
  catch (Exception ex)
  {
   throw new SftpException2(202, StringJoiner.JoinStrings("Error parsing integer: ", SftpException2.GetMessage(ex), 168, 'Ú'));
  }
 }

 /// <summary>
 /// Emits the value least-significant byte first, using only as many bytes as its highest non-zero
 /// byte needs. Example: for 0x0102, the mask narrows from 0xFF000000 to 0x0000FF00, so length is 2
 /// and the result is {0x02, 0x01}. Zero still produces one byte, and a negative value always takes
 /// four bytes.
 /// </summary>
 internal static byte[] EncodeMinimalBytes(int value)
 {
  int length = 4;
  uint mask = 4278190080u;
  while (length > 1 && (((long)mask & value) == 0))
  {
   length--;
   mask >>= 8;
  }
  byte[] result = new byte[length];
  int index = 0;
  while (index < length)
  {
   result[index] = (byte)value;
   index++;
   value >>= 8;
  }
  return result;
 }

 /// <summary>
 /// Writes the value big-endian into a buffer whose length is first passed through GetMinimum with
 /// 4. Example: value 258 with length 2 gives {0x01, 0x02}, and with length 3 gives {0x00, 0x01,
 /// 0x02}.
 /// </summary>
 internal static byte[] EncodeFixedBytes(int value, int length)
 {
  length = MelmeTro.SftpconnectorOps.Util.GetMinimum(length, 4, 109, '-');
  byte[] result = new byte[length];
  int index = 0;
  while (index < length)
  {
   result[length - index++ - 1] = (byte)(value & 255);
   value >>= 8;
  }
  return result;
 }

 /// <summary>
 /// Forces the formatted text to exactly two characters. Example: "7" becomes "07", while a
 /// three-character "1F4" keeps its first two characters, "1F". Any exception along the way becomes
 /// SftpException2 code 202.
 /// </summary>
 internal static string IntToDigits(int value)
 {
  string digits;
  try
  {
   digits = AesTransform.GetUpperExtension(IntToDecimalText(value), 437, 'ǳ');
   if (HttpFileReceiver.GetStringLength(digits, 331, 'Ğ') > 2)
   {
    return Substring(digits, 0, 2);
   }
   if (HttpFileReceiver.GetStringLength(digits, 575, 'ɪ') < 2)
   {
    return StringJoiner.JoinStrings("0", digits, 744, 'ʚ');
   }
  }
  catch (Exception)
  {
   throw new SftpException2(202, "Invalid argument.");
  }
  return digits;
 }

 internal static string BytesToHexText(byte[] data)
 {
  return JoinBytes(data, " ");
 }

 /// <summary>
 /// Puts the separator only between items, so there is none after the last byte. Null input and
 /// empty input both give "".
 /// </summary>
 internal static string JoinBytes(byte[] data, string separator)
 {
  if (data == null)
  {
   return "";
  }
  TextBuffer buffer = new TextBuffer();
  int index = 0;
  while (index < data.Length)
  {
   buffer.Append(IntToDigits(data[index]));
   if (index < data.Length - 1)
   {
    buffer.Append(separator);
   }
   index++;
  }
  return buffer.ToText();
 }

 public static byte[] ExtractCertificate(byte[] data)
 {
  return ReadPemBlock(data, "CERTIFICATE");
 }

 internal static byte[] ExtractPem(byte[] data, string label)
 {
  return ExtractPemWithWidth(data, label, 5);
 }

 internal static byte[] ExtractPemWithWidth(byte[] data, string label, int dashCount)
 {
  return EncodePemBlock(data, label, dashCount, "");
 }

 internal static byte[] EncodePemBlock(byte[] data, string label, int dashCount, string header)
 {
  return FormatPemBlock(data, label, dashCount, 72, header);
 }

 /// <summary>
 /// The marker lines get dashCount dashes on each side, padded with 5 - dashCount spaces next to
 /// the label. Example: a dashCount of 3 produces three dashes, two spaces, "BEGIN " and the label,
 /// then two spaces and three dashes. Null or empty data gives EmptyBytes without any markers.
 /// </summary>
 internal static byte[] FormatPemBlock(byte[] data, string label, int dashCount, int lineLength, string header)
 {
  if (data == null || data.Length == 0)
  {
   return EmptyBytes;
  }
  if (header == null)
  {
   header = "";
  }
  else if (HttpFileReceiver.GetStringLength(header, 212, '\u0081') > 0 && !TcpConnection.EvaluateState(header, "\r\n", 861, 874))
  {
   header = StringJoiner.JoinStrings(header, "\r\n", 915, 'ϡ');
  }
  string dashes = "";
  string spaces = "";
  int index = 0;
  while (index < dashCount)
  {
   dashes = RandomSource.JoinValues<object, object>(dashes, '-', 'ȟ', 582);
   index++;
  }
  index = dashCount;
  while (index < 5)
  {
   spaces = RandomSource.JoinValues<object, object>(spaces, ' ', 'ƪ', 499);
   index++;
  }
  byte[] begin = EncodeAsciiOrLatin1(KeyValueEncoder.JoinStrings(new string[] { dashes, spaces, "BEGIN ", AesTransform.GetUpperExtension(label, 1011, 'ε'), spaces, dashes, "\r\n" }, 'A', '0'));
  byte[] end = EncodeAsciiOrLatin1(KeyValueEncoder.JoinStrings(new string[] { dashes, spaces, "END ", AesTransform.GetUpperExtension(label, 676, 'ˢ'), spaces, dashes, "\r\n" }, 'g', '\u0016'));
  // Only data that IsAsciiText flags, meaning data with a byte above 127, is run through the
  // codec. Data with no such byte is embedded as it stands.
  if (IsAsciiText(data))
  {
   Base64Codec codec = new Base64Codec(null, new object());
   codec.SetInput(data, 0, data.Length);
   codec.SetEncodingMode(1);
   codec.SetLineLength(lineLength);
   codec.Encode();
   data = codec.GetOutput();
  }
  // Adds CrLfBytes only when the body does not already end with them, so that the END line always
  // starts on a new line.
  byte[] lineEnd = ByteBuffer.EndsWithBytes(data, CrLfBytes) ? EmptyBytes : CrLfBytes;
  return new ByteBuffer().Append(begin).AppendText(header).Append(data).Append(lineEnd).Append(end).ToArray();
 }

 /// <summary>
 /// Returns true as soon as it finds a byte above 127, and scans at most the first 5000 bytes.
 /// Example: {0x30, 0x82, ...} returns true at index 1. Data whose first 5000 bytes are all 127 or
 /// below returns false, whatever follows.
 /// </summary>
 internal static bool IsAsciiText(byte[] data)
 {
  int limit = MelmeTro.SftpconnectorOps.Util.GetMinimum(5000, data.Length, 990, 'Ξ');
  int index = 0;
  while (index < limit)
  {
   if (data[index] > 127)
   {
    return true;
   }
   index++;
  }
  return false;
 }

 /// <summary>
 /// The markers searched for always have five dashes and no line ending. If the BEGIN marker is
 /// missing, the bytes are read as a path, and an existing file is loaded in full and searched
 /// again. If the marker is still missing, the body starts at 0. If no END marker follows the
 /// start, the body runs to the end. Example: raw bytes with no markers and no matching file come
 /// back unchanged when they contain a byte above 127.
 /// </summary>
 internal static byte[] ReadPemBlock(byte[] data, string label)
 {
  if (data == null || data.Length == 0)
  {
   return EmptyBytes;
  }
  byte[] begin = EncodeAsciiOrLatin1(StringJoiner2.Combine("-----BEGIN ", AesTransform.GetUpperExtension(label, 974, 'Έ'), "-----", 843, 863));
  byte[] end = EncodeAsciiOrLatin1(StringJoiner2.Combine("-----END ", AesTransform.GetUpperExtension(label, 491, 'ƭ'), "-----", 837, 849));
  ByteBuffer buffer = new ByteBuffer();
  buffer.SetBytes(data);
  int start = buffer.IndexOf(begin);
  if (start == -1)
  {
   RemoteFile file = new RemoteFile(BytesToUtf8Text(data));
   if (file.Exists())
   {
    ChainedStream stream = null;
    try
    {
     stream = new WrappedStream(new FileBackedStream(file));
     // The buffer is sized from the file's reported size, and the loop keeps reading until
     // ReadBlock returns 0 or less. An IOException during this abandons the lookup and returns
     // EmptyBytes.
     data = new byte[(int)file.Size()];
     int read = 0;
     int offset = 0;
     while ((read = stream.ReadBlock(data, offset, data.Length - offset)) > 0)
     {
      offset += read;
     }
     stream.Flush();
     buffer.SetBytes(data);
    }
    catch (IOException)
    {
     return EmptyBytes;
    }
    finally
    {
     if (stream != null)
     {
      stream.Close();
     }
    }
   }
   start = buffer.IndexOf(begin);
  }
  if (start >= 0)
  {
   start += begin.Length;
  }
  else
  {
   start = 0;
  }
  int stop = buffer.IndexOfFrom(end, start);
  // IndexOfFrom gives a value below start when the END marker is absent after start, so the slice
  // then extends to the end of data.
  if (stop < start)
  {
   stop = data.Length;
  }
  data = Slice(data, start, stop - start);
  // A slice with no byte above 127 is treated as text and decoded as Base64. A slice containing
  // such bytes is returned unchanged.
  if (!IsAsciiText(data))
  {
   data = DecodeBase64Text(data);
  }
  return data;
 }

 /// <summary>
 /// Compares the bodies extracted from both inputs, so two copies of the same certificate match
 /// whether each is marked, unmarked or given as a file path.
 /// </summary>
 internal static bool CertificatesEqual(byte[] first, byte[] second)
 {
  return ByteBuffer.ContentEquals(ExtractCertificate(first), ExtractCertificate(second));
 }

 /// <summary>
 /// Two nulls count as equal, while one null against anything else, or a length difference, counts
 /// as unequal.
 /// </summary>
 internal static bool BytesEqual(byte[] first, byte[] second)
 {
  if (first == null && second == null)
  {
   return true;
  }
  if (first == null || (second == null) || first.Length != second.Length)
  {
   return false;
  }
  int index = 0;
  while (index < first.Length)
  {
   if (first[index] != second[index])
   {
    return false;
   }
   index++;
  }
  return true;
 }

 /// <summary>
 /// Example: value 10 with multiple 8 leaves remainder 2, so 10 + 6 = 16. A value of 16 stays 16. A
 /// multiple of 0 throws DivideByZeroException from the % operator.
 /// </summary>
 public static int RoundUpToMultiple(int value, int multiple)
 {
  int remainder = value % multiple;
  int result = ((remainder == 0) ? value : value + (multiple - remainder));
  return result;
 }

 public static string JoinStrings(string separator, string[] values)
 {
  return JoinFrom(separator, values, 0, values != null ? values.Length : 0);
 }

 /// <summary>
 /// The count is passed through GetMinimum together with the number of items remaining after start.
 /// Example: for {"a","b","c"} with start 1, count 5 and separator ",", the count becomes 2 and the
 /// result is "b,c". Null values give "".
 /// </summary>
 public static string JoinFrom(string separator, string[] values, int start, int count)
 {
  if (values == null)
  {
   return "";
  }
  count = MelmeTro.SftpconnectorOps.Util.GetMinimum(count, values.Length - start, 271, 'ŏ');
  int first = start;
  TextBuffer buffer = new TextBuffer();
  while (start < first + count)
  {
   if (start != first)
   {
    buffer.Append(separator);
   }
   buffer.Append(values[start]);
   start++;
  }
  return buffer.ToText();
 }

 /// <summary>
 /// Splits at every character that appears in delimiters. With trim set, characters that
 /// ItemEnumerator.IsBlank accepts are dropped from both ends of each piece, and empty pieces are
 /// kept only when keepEmpty is true. Example: "a,,b," gives {"a","b"}, or {"a","","b"} with
 /// keepEmpty. The trailing delimiter leaves start equal to the length, so no final empty piece is
 /// added.
 /// </summary>
 public static string[] SplitText(string text, string delimiters, bool trim, bool keepEmpty)
 {
  if (text == null || HttpFileReceiver.GetStringLength(text, 403, 'ǆ') == 0)
  {
   return new string[0];
  }
  char[] chars = FileStreamBase.ConvertToCharArray(text, '˭', 727);
  char[] delimiterChars = FileStreamBase.ConvertToCharArray(delimiters, 'ι', 899);
  ObjectList parts = new ObjectList();
  int start = 0;
  int index = 0;
  while (index < chars.Length)
  {
   for (int delimiter = 0; delimiter < delimiterChars.Length; delimiter++)
   {
    if (chars[index] == delimiterChars[delimiter])
    {
     int first = start;
     int last = index;
     if (trim)
     {
      while (first < last && ItemEnumerator.IsBlank(chars[first], 'η', 996))
      {
       first++;
      }
      while (first < last && ItemEnumerator.IsBlank(chars[last - 1], '˩', 698))
      {
       last--;
      }
     }
     if (first != last || keepEmpty)
     {
      CipherDecryptor.AppendItem<ArrayList, object>(parts, Substring(text, first, last), 'ͤ', '͚');
     }
     start = index + 1;
     break;
    }
   }
   index++;
  }
  // The text after the last delimiter is handled here, because the loop only emits a piece when it
  // meets a delimiter.
  if (start < HttpFileReceiver.GetStringLength(text, 920, 'ύ'))
  {
   string rest = SubstringFrom(text, start);
   if (trim)
   {
    rest = PbkdfKeyDeriver.TrimString(rest, 432, 391);
   }
   if (HttpFileReceiver.GetStringLength(rest, 508, 'Ʃ') > 0 || keepEmpty)
   {
    parts.Add(rest);
   }
  }
  return (string[])parts.ToArray(typeof(string));
 }

 public static string[] SplitTextTrimmed(string text, string delimiters, bool trim)
 {
  return SplitText(text, delimiters, trim, false);
 }

 public static string[] SplitLines(string text, string delimiters)
 {
  return SplitTextTrimmed(text, delimiters, false);
 }

 /// <summary>
 /// Returns the first index at which RemoteFileInfo.AreEqual matches, or -1 when nothing matches.
 /// The items array must not be null.
 /// </summary>
 public static int IndexOfItem(object[] items, object item)
 {
  for (int index = 0; index < items.Length; index++)
  {
   if (RemoteFileInfo.AreEqual(item, items[index], 'ˑ', 761))
   {
    return index;
   }
  }
  return -1;
 }

 public static bool ContainsItem(object[] items, object item)
 {
  bool found = IndexOfItem(items, item) >= 0;
  return found;
 }

 public static string FirstCharRest(string text)
 {
  string first = Substring(text, 0, 1);
  return StringJoiner.JoinStrings(AesTransform.GetUpperExtension(first, 1008, 'ζ'), SubstringFrom(text, 1), 172, 'Þ');
 }

 public static long ParseDecimalLong(string text)
 {
  return ParseLongWithRadix(text, 10);
 }

 /// <summary>
 /// Only a radix of 16 selects NumberStyles.HexNumber. Every other radix, including 8 or 2, parses
 /// with NumberStyles.Integer.
 /// </summary>
 public static long ParseLongWithRadix(string text, int radix)
 {
  return ParsingHelpers.ParseLong(text, radix == 16 ? NumberStyles.HexNumber : NumberStyles.Integer, 528, 556);
 }

 /// <summary>
 /// Converts the value to length big-endian bytes first, and then runs those bytes through the
 /// codec in mode 8.
 /// </summary>
 internal static string LongToHexText(long value, int length)
 {
  byte[] bytes = LongToBytes(value, length);
  return BytesToUtf8Text(IntToBytes(8, bytes));
 }

 internal static string LongToBase64Text(long value, int length, bool wrapLines)
 {
  return BytesToUtf8Text(Base64Codec.EncodeBytes(LongToBytes(value, length), wrapLines));
 }

 public static char CharAt(TextBuffer buffer, int index)
 {
  return buffer.CharAt(index);
 }

 /// <summary>
 /// The end index is exclusive and is turned into a length, so (2, 5) returns three characters.
 /// </summary>
 public static string SubstringOf(TextBuffer buffer, int start, int end)
 {
  return buffer.Substring(start, end - start);
 }

 public static string SubstringToEnd(TextBuffer buffer, int start)
 {
  return SubstringOf(buffer, start, buffer.GetCapacity());
 }

 public static string SubstringFrom(string text, int start)
 {
  return ConfigEntry.GetSubstring(text, start, 'ɔ', 'ș');
 }

 /// <summary>
 /// Takes an exclusive end index and converts it to a length. Example: start 2 and end 5 pass a
 /// length of 3.
 /// </summary>
 public static string Substring(string text, int start, int end)
 {
  return ContentInfosSerializer.ExtractSubstring(text, start, end - start, 467, 'Ƥ');
 }

 public static bool EqualsIgnoreCase(string first, string second)
 {
  return CompareIgnoreCase(first, second) == 0;
 }

 public static int CompareIgnoreCase(string first, string second)
 {
  return MelmeTro.SftpconnectorOps.TestAutomateSendURL.CompareStrings(first, second, StringComparison.OrdinalIgnoreCase, 790, 797);
 }

 /// <summary>
 /// A null or empty charset falls back to DefaultEncoding. Any other name is first mapped through
 /// ResolveCharsetName. Every exception, including one for an unknown encoding name, is rethrown as
 /// SftpException2.
 /// </summary>
 internal static string DecodeWithCharset(byte[] data, int offset, int count, string charset)
 {
  try
  {
   if (charset == null || HttpFileReceiver.GetStringLength(charset, 807, 'Ͳ') == 0)
   {
    return DecodeWithDefaultEncoding(data, offset, count);
   }
   Encoding encoding = MimeTypeTable.GetEncoding(ResolveCharsetName(charset), 669, 739);
   return EncodingDecoder.DecodeBytes(encoding, data, offset, count, 'ɓ', 563);
  }
  catch (Exception ex)
  {
   throw new SftpException2(ex);
  }
 }

 /// <summary>
 /// Maps alias families to a single name: EUC variants to "euc-jp", Windows and Shift_JIS variants
 /// to "shift_jis", the JIS and ISO-2022-JP variants to "iso-2022-jp", the listed ANSI X3.110 names
 /// to "us-ascii", and "utf8" to "UTF-8". Matching uses the value that ReadEnvironmentVariable
 /// returns, but a name with no match is returned exactly as passed in. Example: "ujis" gives
 /// "euc-jp".
 /// </summary>
 protected static string ResolveCharsetName(string charset)
 {
  if (IsNullOrEmpty(charset))
  {
   return charset;
  }
  string name = SetOfAttributeEntries.ReadEnvironmentVariable(charset, 312, 332);
  if (CodeLengthEncoder.AreStringsEqual(name, "utf8", 'Χ', 915))
  {
   return "UTF-8";
  }
  if (!CodeLengthEncoder.AreStringsEqual(name, "euc", 'ɬ', 600) && !CodeLengthEncoder.AreStringsEqual(name, "eucjp", 'ɟ', 619) && !CodeLengthEncoder.AreStringsEqual(name, "eucjpms", 'ʷ', 643) && !CodeLengthEncoder.AreStringsEqual(name, "eucjp-win", 'Ȼ', 527) && !CodeLengthEncoder.AreStringsEqual(name, "eucjis", '̔', 800) && !CodeLengthEncoder.AreStringsEqual(name, "euc_jp", 'ƕ', 417) && !CodeLengthEncoder.AreStringsEqual(name, "eucjp-ms", 'ȱ', 517) && !CodeLengthEncoder.AreStringsEqual(name, "euc-jp-ms", 'Ŧ', 338) && !CodeLengthEncoder.AreStringsEqual(name, "euc-jis-2004", '\u0380', 948) && !CodeLengthEncoder.AreStringsEqual(name, "euc-jp-open", '̿', 779) && !CodeLengthEncoder.AreStringsEqual(name, "ujis", '´', 128))
  {
   if (!CodeLengthEncoder.AreStringsEqual(name, "cp932", 'Ƭ', 408) && !CodeLengthEncoder.AreStringsEqual(name, "ms932", 'ȷ', 515) && !CodeLengthEncoder.AreStringsEqual(name, "windows-31j", '͍', 889) && !CodeLengthEncoder.AreStringsEqual(name, "cswindows31j", 'ƺ', 398) && !CodeLengthEncoder.AreStringsEqual(name, "sjis-win", '̔', 800) && !CodeLengthEncoder.AreStringsEqual(name, "shift_jis-2004", '˛', 751) && !CodeLengthEncoder.AreStringsEqual(name, "jis_c6220-1969-jp", 'Ă', 310))
   {
    if (!CodeLengthEncoder.AreStringsEqual(name, "iso-2022-jp-1", 'ȯ', 539) && !name.Equals("iso-2022-jp-2") && !name.Equals("iso-2022-jp-ms") && !name.Equals("jis") && !name.Equals("jis-ms"))
    {
     if (!name.Equals("ansi_x3.110-1983") && !name.Equals("iso-ir-99") && !name.Equals("csa_t500-1983") && !name.Equals("naplps") && !name.Equals("csiso99naplps"))
     {
      return charset;
     }
     return "us-ascii";
    }
    return "iso-2022-jp";
   }
   return "shift_jis";
  }
  return "euc-jp";
 }

 internal static string DecodeText(byte[] data, string charset)
 {
  try
  {
   return DecodeWithCharset(data, 0, data.Length, charset);
  }
  catch (Exception ex)
  {
   throw new SftpException2(ex);
  }
 }

 internal static string BytesToUtf8Text(byte[] data)
 {
  return DecodeWithDefaultEncoding(data, 0, data.Length);
 }

 internal static Encoding DefaultEncoding()
 {
  return ReflectionHelpers.GetEncoding(569, 562);
 }

 internal static string DecodeWithDefaultEncoding(byte[] data, int offset, int count)
 {
  return EncodingDecoder.DecodeBytes(DefaultEncoding(), data, offset, count, 'ʞ', 766);
 }

 internal static string BytesToAsciiText(byte[] data)
 {
  return DecodeAsciiOrLatin1(data, 0, data.Length);
 }

 /// <summary>
 /// On the WinCE platform the text is decoded as US-ASCII. Elsewhere ISO-8859-1 is used, which maps
 /// every byte to exactly one character.
 /// </summary>
 internal static string DecodeAsciiOrLatin1(byte[] data, int offset, int count)
 {
  if (Environment.OSVersion.Platform == PlatformID.WinCE)
  {
   return DecodeWithCharset(data, offset, count, "US-ASCII");
  }
  return DecodeWithCharset(data, offset, count, "ISO-8859-1");
 }

 /// <summary>
 /// Removes only one trailing zero byte, so data ending in two zeros still keeps one.
 /// </summary>
 internal static string TrimNullTerminator(byte[] data)
 {
  if (data != null && data.Length > 0 && data[data.Length - 1] == 0)
  {
   return DecodeUtf8Range(data, 0, data.Length - 1);
  }
  return DecodeUtf8Range(data, 0, data.Length);
 }

 internal static string DecodeUtf8Range(byte[] data, int offset, int count)
 {
  return EncodingDecoder.DecodeBytes(TextEncodingWrapper.GetTextEncoding(161, 183), data, offset, count, 'Ι', 1017);
 }

 /// <summary>
 /// Mirrors DecodeWithCharset: an empty charset encodes with DefaultEncoding, and every failure is
 /// wrapped in SftpException2.
 /// </summary>
 internal static byte[] EncodeText(string text, string charset)
 {
  try
  {
   if (charset != null && HttpFileReceiver.GetStringLength(charset, 235, '¾') != 0)
   {
    byte[] encoded = KerberosAuthenticator.EncodeText(MimeTypeTable.GetEncoding(ResolveCharsetName(charset), 462, 432), text, 154, '®');
    return encoded;
   }
   return EncodeUtf8(text);
  }
  catch (Exception ex)
  {
   throw new SftpException2(ex);
  }
 }

 internal static byte[] EncodeUtf8(string text)
 {
  return KerberosAuthenticator.EncodeText(DefaultEncoding(), text, 887, '̓');
 }

 internal static byte[] EncodeAsciiOrLatin1(string text)
 {
  if (Environment.OSVersion.Platform == PlatformID.WinCE)
  {
   return EncodeText(text, "US-ASCII");
  }
  return EncodeText(text, "ISO-8859-1");
 }

 internal static byte[] EncodeWithFallback(string text)
 {
  return KerberosAuthenticator.EncodeText(TextEncodingWrapper.GetTextEncoding(110, 120), text, 513, 'ȵ');
 }

 /// <summary>
 /// Formats the value with the "X" format string through ObjectList.FormatNumber. IntToDigits
 /// relies on this text.
 /// </summary>
 internal static string IntToDecimalText(int value)
 {
  return ObjectList.FormatNumber(ref value, "X", 11, 101);
 }

 internal static long ParseHexLong(string text)
 {
  return TrustCertificateRequest.ParseInt(text, NumberStyles.HexNumber, 400, 'ǉ');
 }

 internal static long ParseHexLongStrict(string text)
 {
  return ParsingHelpers.ParseLong(text, NumberStyles.HexNumber, 538, 550);
 }

 /// <summary>
 /// Appends a "\0" before converting, so "ab" becomes {'a', 'b', '\0'}.
 /// </summary>
 internal static char[] SplitOnNull(string text)
 {
  return FileStreamBase.ConvertToCharArray(StringJoiner.JoinStrings(text, "\0", 875, '̙'), 'ʷ', 653);
 }

 /// <summary>
 /// Reads four bytes and casts the result to int, so the bytes FF FF FF FF give -1.
 /// </summary>
 public static int ReadInt32BigEndian(byte[] data, int offset)
 {
  return (int)ReadUnsignedBigEndianLong(data, offset, 4);
 }

 /// <summary>
 /// Stops early at the end of the array instead of throwing. Example: bytes {1, 2} with count 4
 /// give 0x0102 = 258.
 /// </summary>
 public static long ReadUnsignedBigEndianLong(byte[] data, int offset, int count)
 {
  long value = 0L;
  while (count > 0 && offset < data.Length)
  {
   value = value << 8 | data[offset++] & 255;
   count--;
  }
  return value;
 }

 /// <summary>
 /// Reads from the last byte of the range backwards, so the final byte becomes the most
 /// significant. Example: {1, 2} with count 2 gives 0x0201 = 513. If offset + count exceeds the
 /// array length, the loop never runs and the result is 0.
 /// </summary>
 public static long ReadUnsignedLittleEndianLong(byte[] data, int offset, int count)
 {
  long value = 0L;
  while (count > 0 && offset + count <= data.Length)
  {
   value = value << 8 | data[offset + count - 1] & 255;
   count--;
  }
  return value;
 }

 public static byte[] Int32ToBytes(int value)
 {
  return LongToBytes(value, 4);
 }

 public static byte[] Int64ToBytes(long value)
 {
  return LongToBytes(value, 8);
 }

 public static byte[] LongToBytes(long value, int length)
 {
  byte[] result = new byte[length];
  WriteBigEndian(value, result, 0, length);
  return result;
 }

 /// <summary>
 /// Fills the range from its last byte backwards, keeping only the low length bytes of the value.
 /// Example: 258 with length 2 gives {1, 2}. Extra leading bytes receive the sign fill of the
 /// arithmetic shift, which is 0xFF for negative values.
 /// </summary>
 public static void WriteBigEndian(long value, byte[] target, int offset, int length)
 {
  int index = offset + length - 1;
  while (index >= offset)
  {
   target[index] = (byte)(value & 255L);
   index--;
   value >>= 8;
  }
 }

 /// <summary>
 /// Fills the range from its first byte forwards. Example: 258 with length 2 gives {2, 1}.
 /// </summary>
 public static void WriteLittleEndian(long value, byte[] target, int offset, int length)
 {
  int index = offset;
  int end = offset + length;
  while (index < end)
  {
   target[index] = (byte)(value & 255L);
   index++;
   value >>= 8;
  }
 }

 /// <summary>
 /// Adds the separator after every item except the last. Unlike JoinStrings, it does not accept a
 /// null array.
 /// </summary>
 public static string JoinWithSeparator(string[] values, string separator)
 {
  TextBuffer buffer = new TextBuffer();
  int index = 0;
  while (index < values.Length)
  {
   buffer.Append(StringJoiner.JoinStrings(values[index], index < values.Length - 1 ? separator : "", 35, 'Q'));
   index++;
  }
  return buffer.ToText();
 }

 public static bool IsNullOrEmpty(string text)
 {
  return text == null || HttpFileReceiver.GetStringLength(text, 221, '\u0088') <= 0;
 }

 public static string NewLineText()
 {
  return TextHelpers.CreateGuid(46, 'P').ToString();
 }

 /// <summary>
 /// Copies first and then second into a new array. Neither argument may be null, because both
 /// lengths are read before any copying.
 /// </summary>
 public static byte[] ConcatBytes(byte[] first, byte[] second)
 {
  byte[] result = new byte[first.Length + second.Length];
  MimeTypeTable.CopyArray(first, 0, result, 0, first.Length);
  MimeTypeTable.CopyArray(second, 0, result, first.Length, second.Length);
  return result;
 }

 /// <summary>
 /// SupportedEncodings must be assigned before DetectEncoding runs, and its order sets which
 /// charset wins when several of them round-trip the same bytes.
 /// </summary>
 static PemCodec()
 {
  BeginCertificateMarker = EncodeAsciiOrLatin1("-----BEGIN CERTIFICATE-----");
  EndCertificateMarker = EncodeAsciiOrLatin1("-----END CERTIFICATE-----");
  SupportedEncodings = new string[4] { "ISO-2022-JP", "UTF-8", "SHIFT_JIS", "EUC-JP" };
 }
}

}
