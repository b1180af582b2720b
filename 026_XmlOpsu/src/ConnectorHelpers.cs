/*
 * Static helpers for connector code. File reads and writes go through the file service found on
 * the RSBContext. Inputs are turned into ints, booleans and dates, and bytes and strings are
 * converted with a named charset or DefaultCharset. Where these helpers catch errors, they rethrow
 * them as RsbConnectorException, so callers see one exception type. ReadAllBytes gathers chunks in
 * a ByteBuffer, and SplitWithOptions relies on NullToEmpty to trim.
 */
using System;
using System.IO;
using MelmeTro;

namespace XmlOpsu {
public class ConnectorHelpers {
  public static string NullTextMarker;
  public static string EmptyTextMarker;
  public static string DefaultCharset;
  private static string emptyBytesText;
  public static string TrueLiteral;
  public static string FalseLiteral;
  private static PropertyTable cache;
  private static char[] charTableA;
  private static char[] charTableB;
  private static string auxiliaryName;
  private static string fileServiceName = "file.service"; // the name the engine registers its file service under
  /// <summary>
  /// Any failure, including a missing file service, is rewrapped with a message built from the
  /// original exception; the returned stream is left open for the caller to close.
  /// </summary>
  public static Stream OpenFileStream(RSBContext context, string path) {
    try {
      var service=GetFileService(context);
      return service.Open(path, "r", false);
    } catch (Exception ex) {
      throw new RsbConnectorException(HttpConnection2.GetErrorMessage(ex, 537, 591));
    }
  }
  /// <summary>
  /// The file service must return a StreamAdapter, or the cast fails and is wrapped like any other
  /// error. Reads 10240-byte chunks until Read returns zero; the outer loop runs once and exits by
  /// break.
  /// </summary>
  public static byte[] ReadAllBytes(RSBContext context, string path) {
    ByteBuffer buffer=new ByteBuffer();
    while(true) {
      StreamAdapter stream=null;
      try {
        var service=GetFileService(context);
        stream=(StreamAdapter)service.Open(path, "r", false);
        byte[] chunk=new byte[10240];
        var read=0;
        while((read=stream.Read(chunk, 0, 10240))>0){buffer.Append(chunk, 0, read);}
        break;
      } catch (Exception ex) {
        throw new RsbConnectorException(ex);
      } finally {
        // Close errors are swallowed, so they can't hide the exception being thrown.
        try {
          while(stream!=null){stream.Close();break;}
        } catch (Exception) {}
      }
    }
   var result=buffer.ToArray();
    return result;
  }
  /// <summary>
  /// The mode starts as "fw" and is extended with "+" through MessageFormatter.Concat when update
  /// is true. Only IOException is rewrapped; other exceptions pass through, and close errors in
  /// finally are ignored.
  /// </summary>
  public static void WriteFile(RSBContext context, byte[] data, string path, bool overwrite, bool update) {
    while(true) {
      Stream stream=null;
      try {
        var service=GetFileService(context);
        var mode="fw";
        while(update){mode=MessageFormatter.Concat(mode, "+", 48, 25);break;}
        stream=service.OpenWrite(path, mode, overwrite);
        Asn1AttributeSet.WriteToStream(stream, data, 0, data.Length, 579, 514);
      } catch (IOException ex) {
        throw new RsbConnectorException(ex);
      } finally {
        try {
          while(stream!=null){Digest160.CloseStream(stream, 366, 317);break;}
        } catch (Exception) {}
      }
      break;
    }
  }
  /// <summary>
  /// Reads a local path with StreamReader instead of the file service, so it needs no context; any
  /// failure, including a missing file, becomes an RsbConnectorException.
  /// </summary>
  public static string ReadFileText(string path) {
    string text=null;
    TextReader reader=null;
    try {
      reader=new StreamReader(path);
      text=CommonUtilities.ReadAllText(reader, 1005, 1007);
    } catch (Exception ex) {
      throw new RsbConnectorException(HttpConnection2.GetErrorMessage(ex, 868, 818));
    } finally {
      while(reader!=null){DigestAlgorithmIdentifier.CloseReader(reader, 34, 19);break;}
    }
    return text;
  }
  /// <summary>
  /// The input is trimmed, parsed as a long and cast to int; any exception gives the same message
  /// naming the input, so the original cause is not kept.
  /// </summary>
  public static int GetIntInput(RSBContext context, string name, string defaultValue) {
    try {
      return (int)PacketBuffer.ParseLong(AssemblyMetadataAttribute.TrimText(context.GetInput(name), 823, 857), 620, 556);
    } catch (Exception) {
      throw new RsbConnectorException("You must provide an integer value for " + name);
    }
  }
  /// <summary>
  /// Null or zero-length text returns defaultValue; otherwise a false result from TryParseInt
  /// throws with the text in brackets, e.g. "Error parsing int value [abc]."
  /// </summary>
  public static int ParseIntOrDefault(string text, int defaultValue) {
    var parsed=default(int);
    if(IsBlank(text)){return defaultValue;}
    if(!StreamWrapper.TryParseInt(text, ref parsed, 553, 569)){
      throw new RsbConnectorException(NoMoreElementsException.ConcatStrings("Error parsing int value [", text, "].", 285, 293));
    }
    return parsed;
  }
  /// <summary>
  /// Blank text returns defaultValue; other text is trimmed and normalized, then only 1, y, yes,
  /// true give true and 0, n, no, false give false. Anything else throws, quoting the normalized
  /// text.
  /// </summary>
  public static bool ParseBoolOrDefault(string text, bool defaultValue) {
    if(IsBlank(text)){return defaultValue;}
    text=WideKeyCipher.NormalizeName(AssemblyMetadataAttribute.TrimText(text, 277, 379), 533, 638);
    if(HmacSha1.StringsEqual(text, "1", 136, 194)||HmacSha1.StringsEqual(text, "y", 604, 534)||HmacSha1.StringsEqual(text, "yes", 636, 566)||HmacSha1.StringsEqual(text, "true", 450, 392)){return true;}
    if(HmacSha1.StringsEqual(text, "0", 640, 714)||HmacSha1.StringsEqual(text, "n", 192, 138)||text.Equals("no")||text.Equals("false")){return false;}
    throw new RsbConnectorException("Error parsing boolean value [" + text + "].");
  }
  public static string FormatLong(long value) {
    string text=value.ToString();
    return text;
  }
  public static bool IsBlank(string text) {
    bool blank=text==null||!(CryptoProvider.GetStringLength(text, 530, 625)>0);
    return blank;
  }
  public static string EncodeForUrl(string text) {
    // Apostrophes are replaced with %27 only after NormalizeText has run.
    string encoded=CertificateSignatureBlock.ReplaceText(CertStoreHelper.NormalizeText(text), "'", "%27", 795, 862);
    return encoded;
  }
  /// <summary>
  /// Characters other than letters, digits, '-', '_' and ':' become '_', and only the first ':' is
  /// kept. No substituted '_' is written right after another '_', but runs of literal underscores
  /// are kept. Example: "a b:c:d__e" gives "a_b:c_d__e" and "x _" gives "x_". Starting previous at
  /// '.' lets a leading invalid character still produce '_'.
  /// </summary>
  public static string ToNormalizedIdentifier(string text) {
    var builder=new TextBuilder();
    var colonSeen=false;
    var literalUnderscore=false;
    var previous='.';
    for (var i=0; i<CryptoProvider.GetStringLength(text, 330, 297); i++) {
      char current=NoMoreElementsException.GetCharAt(text, i, 408, 416);
      bool valid=(current>='a'&&current<='z')||(current>='A'&&current<='Z')||(current>='0'&&current<='9')||current=='-'||current=='_'||current==':';
      if(!valid) {
        if(previous!='_'){builder.AppendCharacter('_');previous='_';literalUnderscore=false;}
      } else if(current==':') {
        if(!colonSeen){previous=current;builder.AppendCharacter(current);colonSeen=true;}
        else if(previous!='_'){builder.AppendCharacter('_');previous='_';literalUnderscore=false;}
      } else if(current=='_') {
        if(previous!='_'||literalUnderscore){builder.AppendCharacter(current);}
        literalUnderscore=true;
        previous='_';
      } else {
        previous=current;
        builder.AppendCharacter(current);
      }
    }
    string result=builder.ToText();
    return result;
  }
  /// <summary>
  /// Null becomes the empty string; other text is trimmed by TrimText.
  /// </summary>
  public static string NullToEmpty(string text) {
    string result;
    while(text==null){result="";
      return result;}
     result=AssemblyMetadataAttribute.TrimText(text, 238, 128);
    return result;
  }
  public static string[] SplitValues(string text, string separator) {
    string[] parts=SplitWithOptions(text, false, separator);
    return parts;
  }
  /// <summary>
  /// Null text returns null, not an empty array. Parts are trimmed only after splitting, so when
  /// removeEmpty is set, RemoveEmptyEntries sees the untrimmed parts.
  /// </summary>
  public static string[] SplitWithOptions(string text, bool removeEmpty, string separator) {
    if(text==null){return null;}
    text=NullToEmpty(text);
    string source=text;
    string[] separators=new String[1];
    separators[0]=separator;
    string[] parts=RsaPublicKey.SplitText(source, separators, removeEmpty?StringSplitOptions.RemoveEmptyEntries:StringSplitOptions.None, 911, 922);
    for(var i=0; i<parts.Length; i++){parts[i]=NullToEmpty(parts[i]);}
    return parts;
  }
  /// <summary>
  /// Null or zero-length data gives emptyBytesText; otherwise the bytes are Base64-encoded.
  /// </summary>
  public static string BytesToText(byte[] data) {
    string text;
    while(data!=null&&data.Length>0){text=ExplicitWrapper.ToBase64String(data, 342, 269);
      return text;}
     text=emptyBytesText;
    return text;
  }
  /// <summary>
  /// Blank text, including null, is returned as is; only non-blank text goes through ReplaceText.
  /// </summary>
  public static string ValueOrReplacement(string text, string search, string replacement) {
    string result;
    while(IsBlank(text)){result=text;
      return result;}
     result=CertificateSignatureBlock.ReplaceText(text, search, replacement, 37, 96);
    return result;
  }
  public static byte[] GetBytesDefault(string text) {
    var bytes=EncodeToBytes(text, DefaultCharset);
    return bytes;
  }
  public static byte[] EncodeToBytes(string text, string charset) {
    byte[] bytes;
    if(text==null){return null;}
    try {
      bytes=RipeMd160Hmac.EncodeString(SafeContentsSequence.GetEncodingByName(charset, 112, 33), text, 74, 82);
    } catch (Exception ex) {
      throw new RsbConnectorException(ex);
    }
    return bytes;
  }
  public static string BytesToDefaultString(byte[] data) {
    string text;
    while(data==null){text=null;
      return text;}
     text=BytesToStringRange(data, 0, data.Length);
    return text;
  }
  public static string BytesToStringRange(byte[] data, int offset, int count) {
    var text=DecodeBytes(data, offset, count, ConnectorHelpers.DefaultCharset);
    return text;
  }
  public static string BytesToStringWithCharset(byte[] data, string charset) {
    string text;
    while(data==null){text=null;
      return text;}
     text=DecodeBytes(data, 0, data.Length, charset);
    return text;
  }
  /// <summary>
  /// offset and count pick the slice to decode. Null data returns null before the charset is looked
  /// up, so an unknown charset fails only for non-null data.
  /// </summary>
  public static string DecodeBytes(byte[] data, int offset, int count, string charset) {
    string text;
    if(data==null){return null;}
    try {
      text=Asn1Envelope.DecodeString(SafeContentsSequence.GetEncodingByName(charset, 382, 303), data, offset, count, 329, 343);
    } catch (Exception ex) {
      throw new RsbConnectorException(ex);
    }
    return text;
  }
  /// <summary>
  /// A null lookup throws an exception naming fileServiceName, so the file methods above report a
  /// missing service instead of a null reference.
  /// </summary>
  public static RSBFileService GetFileService(RSBContext context) {
    RSBFileService service=(RSBFileService)context.GetService(fileServiceName);
    if(service==null){throw new RsbConnectorException(NoMoreElementsException.ConcatStrings("The Service '", fileServiceName, "' can not be found.", 64, 120));}
    return service;
  }
  public static DateTime GetCurrentTimestamp() {
    DateTime now=BlowfishDecryptor.GetCurrentTime(527, 611);
    return now;
  }
  public static string FormatDateTime(DateTime value, string pattern) {
    string text=FormatDateWithPattern(value, pattern);
    return text;
  }
  public static string FormatDateRoundTrip(DateTime value) {
    string text;
    var universal=ManagedStoreProvider.ToUniversalTime(ref value, 425, 472);
    text=StreamAdapter.FormatDate(ref universal, "r", 1007, 1010);
    return text;
  }
  /// <summary>
  /// The checks run in order. An empty pattern uses the default ToString. A pattern that normalizes
  /// to "file" gives the UTC date value as decimal text. "r" or "R" gives the UTC round-trip form.
  /// Anything else is a custom DateTime format string.
  /// </summary>
  public static string FormatDateWithPattern(DateTime value, string pattern) {
    if(CryptoUtil.IsEmptyString(pattern, 787, 805)){return value.ToString();}
    if(HmacSha1.StringsEqual(WideKeyCipher.NormalizeName(pattern, 301, 326), "file", 857, 787)){
      var universal=ManagedStoreProvider.ToUniversalTime(ref value, 646, 759);
      return FormatLong(CipherTransformBase.GetDateValue(ref universal, 405, 462));
    }
    if(HmacSha1.StringsEqual(pattern, "r", 554, 608)||HmacSha1.StringsEqual(pattern, "R", 227, 169)){return FormatDateRoundTrip(value);}
    return value.ToString(pattern);
  }
  /// <summary>
  /// Always returns false.
  /// </summary>
  public static bool IsDisabled() {
    var disabled=false;
    bool result=disabled;
    return result;
  }
  /// <summary>
  /// Returns null, not an empty map, when item is null or no attribute matches prefix. Each key is
  /// cut from the attribute name at the prefix length minus one, e.g. 4 for a 5-character prefix.
  /// </summary>
  public static PropertyTable BuildAttributeMap(RSBItem item, string prefix) {
    string[] names;
    PropertyTable map;
    if(item==null){return null;}
    names=item.ListAttrs(prefix);
    if(names == null || names.Length == 0){return null;}
    map=new PropertyTable();
    for(var i=0; i<names.Length; i++){
      map.SetValue(SubstringFrom.Substring(names[i], CryptoProvider.GetStringLength(prefix, 659, 752)-1, 215, 137), item.GetAttr(names[i]));
    }
    return map;
  }
}
}
