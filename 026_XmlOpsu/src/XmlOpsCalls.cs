// The static call proxies the XmlOps operation layer (RssXmlQuery, ConnectorHelpers, the holders of
// xmlopsu.cs) calls, under the class names it calls them on. The proxies that stand in the XmlOpsu
// library copies, which stay out as other versions of 017's classes (HmacSha1.cs, CryptoProvider.cs,
// DES.cs, SocketLib.cs, HmacSha384.cs, RipeMd160Hmac.cs ...), are ported from there as written; the
// others, which no file holds, do what their callers need.
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace XmlOpsu
{
	internal class CertificateSignatureBlock
	{
		internal static string ReplaceText(string text, string search, string replacement, int key1, int key2) { return text.Replace(search, replacement); }
		internal static StringBuilder AppendChars(StringBuilder builder, char[] chars, int offset, int count, int key1, int key2) { return builder.Append(chars, offset, count); }
		internal static string ReadAllText(TextReader reader, int key1, int key2) { return reader.ReadToEnd(); }
	}

	internal static class HmacSha1
	{
		internal static bool StringsEqual(string first, string second, int key1, int key2) {
			switch (key2 ^ key1) {
				case 74:
					return first.Equals(second);
				default:
					return false;
			}
		}
	}

	internal static class HmacSha384
	{
		internal static int GetMajorVersion(Version version, int key1, int key2) { return (key2 ^ key1) == 78 ? version.Major : 0; }
		internal static string ObjectToString(object value, int key1, int key2) { return (key2 ^ key1) == 78 ? value.ToString() : null; }
		internal static long GetPosition(Stream stream, int key1, int key2) { return (key2 ^ key1) == 78 ? stream.Position : 0L; }
	}

	internal static class CryptoProvider
	{
		internal static string FormatPath(string value, int check1, int check2) { return (check2 ^ check1) == 100 ? Path.GetDirectoryName(value) : System.Web.HttpUtility.UrlEncode(value); }
		internal static string GetNewLine(int check1, int check2) { return Environment.NewLine; }
		internal static void CopyArray(Array source, int sourceIndex, Array destination, int destinationIndex, int length, int check1, int check2) { Array.Copy(source, sourceIndex, destination, destinationIndex, length); }
		internal static int GetListCount(ArrayList list, int check1, int check2) { return list.Count; }
		internal static int GetStringLength(string value, int check1, int check2) { return value.Length; }
		internal static int GetBuilderLength(StringBuilder builder, int check1, int check2) { return builder.Length; }
		internal static IDictionaryEnumerator GetHashtableEnumerator(Hashtable table, int check1, int check2) { return table.GetEnumerator(); }
		internal static bool CanSeekStream(Stream stream, int check1, int check2) { return stream.CanSeek; }
	}

	internal static class WideKeyCipher { internal static string NormalizeName(string name, int key1, int key2) { return name.ToLower(); } }
	internal static class WideEncryptor { internal static string ConcatStrings(string[] parts, int key1, int key2) { return string.Concat(parts); } }
	internal static class Asn1Envelope
	{
		internal static int ParseInt(string value, int check1, int check2) { return int.Parse(value); }
		internal static string DecodeString(Encoding encoding, byte[] bytes, int index, int count, int check1, int check2) { return encoding.GetString(bytes, index, count); }
	}
	internal static class Asn1OidIdentifier { internal static string GetExceptionStackTrace(Exception exception, int check1, int check2) { return exception.StackTrace; } }
	internal static class Asn1Wrapper { internal static char ToUpperChar(char value, int check1, int check2) { return char.ToUpper(value); } }
	internal static class CertificateSet { internal static bool ContainsEntry(Hashtable table, object key, int key1, int key2) { return table.ContainsKey(key); } }
	internal static class SecurityHelperBase
	{
		internal static void ClearTable(Hashtable table, int first, int second) {
			if ((second ^ first) == 70) {
				table.Clear();
				return;
			}
			while (true) {
			}
		}
	}
	internal static class SocketConnection { internal static string ConcatFour(string first, string second, string third, string fourth, int keyA, int keyB) { return first + second + third + fourth; } }
	internal static class ConnectionWrapper { internal static void StoreListItem(ArrayList list, int index, object item, int keyA, int keyB) { list[index] = item; } }
	internal static class StreamWrapper
	{
		internal static bool StartsWithText(string text, string prefix, int key1, int key2) { return text.StartsWith(prefix); }
		internal static bool TryParseInt(string text, ref int value, int key1, int key2) { return int.TryParse(text, out value); }
	}
	internal static class StreamAdapter2 { internal static bool HasFileExtension(string text, int key1, int key2) { return (key2 ^ key1) == 36 ? MelmeTro.DortaRo.GetAsBool(text) : Path.HasExtension(text); } }
	internal static class BlowfishDecryptor { internal static DateTime GetCurrentTime(int key1, int key2) { while ((key2 ^ key1) != 108) { } return DateTime.Now; } }
	internal static class CipherTransformBase
	{
		internal static long GetDateValue(ref DateTime value, int key1, int key2) {
			while (true) {
				switch (key2 ^ key1) {
				case 90:
					return value.Ticks;
				case 91:
					return value.ToFileTimeUtc();
				}
			}
		}
	}
	internal static class CryptoUtil { internal static bool IsEmptyString(string value, int check1, int check2) { return string.IsNullOrEmpty(value); } }
	internal static class IdeaEncryptor { internal static void FlushStream(Stream stream, int key1, int key2) { if ((key2 ^ key1) == 40) stream.Flush(); } }
	internal static class HeaderParser { internal static void CollectGarbage(int flags1, int flags2) { GC.Collect(); } }
	internal static class Digest160 { internal static void CloseStream(Stream stream, int key1, int key2) { while ((key2 ^ key1) != 83) { } stream.Close(); } }
	internal static class MixedSequence
	{
		internal static string ToStringRange(StringBuilder builder, int start, int length, int key1, int key2) { return builder.ToString(start, length); }
		internal static OperatingSystem GetOperatingSystem(int key1, int key2) { return Environment.OSVersion; }
	}
	internal static class PacketBuffer { internal static long ParseLong(string text, int key1, int key2) { return MelmeTro.DortaRo.GetAsLong(text); } }
	internal static class RipeMd160Hmac { internal static byte[] EncodeString(Encoding encoding, string text, int key1, int key2) { return (key2 ^ key1) == 24 ? encoding.GetBytes(text) : null; } }
	internal static class RsaPublicKey
	{
		internal static string[] SplitText(string text, string[] separators, StringSplitOptions options, int key, int check) {
			while ((check ^ key) != 21) {
			}
			return text.Split(separators, options);
		}
	}
	internal static class SafeContentsSequence { internal static Encoding GetEncodingByName(string name, int check1, int check2) { return Encoding.GetEncoding(name); } }

	// the proxies no file holds
	internal static class MessageFormatter
	{
		internal static string w(string first, string second, int key1, int key2) { return first + second; }
		internal static string Concat(string first, string second, int key1, int key2) { return first + second; }
	}
	internal static class ReflectionMethodLocator
	{
		internal static string w(string first, object second, int key1, int key2) { return first + second; }
		internal static string P(Encoding encoding, byte[] bytes, int offset, int count, int key1, int key2) { return encoding.GetString(bytes, offset, count); }
		internal static long SeekStream(Stream stream, long offset, SeekOrigin origin, int key1, int key2) { return stream.Seek(offset, origin); }
	}
	internal static class SetOfAttributeValues
	{
		internal static int AddItem(ArrayList list, object item, int key1, int key2) { return list.Add(item); }
		internal static bool IsBlankChar(char value, int key1, int key2) { return char.IsWhiteSpace(value); }
	}
	// the callers cut at the last occurrence ("the text after its last slash")
	internal static class StringFinder { internal static int x(string text, string value, int key1, int key2) { return text.LastIndexOf(value); } }
	internal static class SubstringFrom
	{
		internal static string h(string text, int start, int key1, int key2) { return text.Substring(start); }
		internal static string Substring(string text, int start, int key1, int key2) { return text.Substring(start); }
		internal static StringBuilder x(StringBuilder builder, string text, int key1, int key2) { return builder.Append(text); }
		internal static int M(ArrayList list, object item, int key1, int key2) { return list.IndexOf(item); }
	}
	internal static class StringHelper
	{
		internal static Encoding GetDefaultEncoding(int key1, int key2) { return Encoding.Default; }
		internal static StringBuilder InsertText(StringBuilder builder, int index, string text, int key1, int key2) { return builder.Insert(index, text); }
	}
	internal static class BlockEncryptor3 { internal static StringBuilder RemoveFromBuilder(StringBuilder builder, int start, int length, int key1, int key2) { return builder.Remove(start, length); } }
	internal static class CertificateEnvelope { internal static void RemoveItemAt(ArrayList list, int index, int key1, int key2) { list.RemoveAt(index); } }
	internal static class ConnectionInfoQuery { internal static void x(ArrayList list, ICollection items, int key1, int key2) { list.AddRange(items); } }
	internal static class ExplicitWrapper { internal static string ToBase64String(byte[] data, int key1, int key2) { return Convert.ToBase64String(data); } }
	internal static class ManagedStoreProvider { internal static DateTime ToUniversalTime(ref DateTime value, int key1, int key2) { return value.ToUniversalTime(); } }
	internal static class DigestAlgorithmIdentifier { internal static void CloseReader(TextReader reader, int key1, int key2) { reader.Close(); } }
	internal static class Asn1AttributeSet
	{
		internal static void WriteToStream(Stream stream, byte[] data, int offset, int count, int key1, int key2) { stream.Write(data, offset, count); }
		internal static void WriteStream(Stream stream, byte[] data, int offset, int count, int key1, int key2) { stream.Write(data, offset, count); }
	}
	internal static class ByteReader { internal static int ReadStreamByte(Stream stream, int key1, int key2) { return stream.ReadByte(); } }
	internal static class StreamReadHelper { internal static int ReadStream(Stream stream, byte[] buffer, int offset, int count, int key1, int key2) { return stream.Read(buffer, offset, count); } }
	internal static class SignedDataBlock { internal static byte[] ToByteArray(MemoryStream stream, int key1, int key2) { return stream.ToArray(); } }
}

namespace nsoftware.BribeNexSSL
{
	// 021's exception class; the XmlOps holders call these list, text and table proxies on it
	partial class BribeNexSSLException
	{
		internal static char[] N(string text, int key1, int key2) { return text.ToCharArray(); }
		internal static Version P(int key1, int key2) { return Environment.Version; }
		internal static void d(Hashtable table, object key, object value, int key1, int key2) { table[key] = value; }
		internal static StringBuilder h(StringBuilder builder, byte value, int key1, int key2) { return builder.Append(value); }
		internal static int l(string text, char value, int key1, int key2) { return text.LastIndexOf(value); }
		internal static object w(ArrayList list, int index, int key1, int key2) { return list[index]; }
		internal static long GetStreamLength(System.IO.Stream stream, int key1, int key2) { return stream.Length; }
	}
}

namespace XmlOpsu
{
	/// <summary>
	/// The HTTP client the XmlOps operations fetch a document URL with: 017's RssHttpClient, set up
	/// from the operation's inputs, under the names Core calls.
	/// </summary>
	internal sealed class HttpConnection2 : QuadeRix.RssHttpClient
	{
		private readonly string method;
		internal HttpConnection2(MelmeTro.RSBContext context) : base(context.GetInputItem()) { method = context.GetInput("method"); }
		internal static string GetErrorMessage(Exception exception, int key1, int key2) { return exception.Message; }
		public void SetPayload(string value) { SetPostData(value); }
		public string BuildRequestBody() { return GetPostData(); }
		public void Invoke() { Request(string.IsNullOrEmpty(method) ? "GET" : method); }
		public string ReadResponseText() { return GetResponseText(); }
	}
}
