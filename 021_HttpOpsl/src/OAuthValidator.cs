using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

namespace HttpOpsl
{
	/// <summary>
	/// Small static helpers shared by the HTTP operations: text tests, conversions and error texts.
	/// </summary>
	public static class OAuthValidator
	{
		/// <summary>True when the text is null or empty.</summary>
		public static bool IsNullOrEmpty(string text)
		{
			return string.IsNullOrEmpty(text);
		}

		/// <summary>The text, or the fallback when the text is null.</summary>
		public static string Coalesce(string text, string fallback)
		{
			return text ?? fallback;
		}

		/// <summary>Compares two texts ignoring case; two nulls are equal.</summary>
		public static bool EqualsNoCase(string first, string second)
		{
			return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Splits the text at each occurrence of the separator, empty pieces kept.</summary>
		public static string[] SplitString(string text, string separator)
		{
			return text.Split(new string[] { separator }, StringSplitOptions.None);
		}

		/// <summary>The integer the text holds; a text that holds none throws.</summary>
		public static int ParseIntStrict(string text)
		{
			return int.Parse(text.Trim(), CultureInfo.InvariantCulture);
		}

		/// <summary>The integer the text holds, or the fallback when it holds none.</summary>
		public static int ParseInt(string text, int fallback)
		{
			int value;
			return text != null && int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
		}

		/// <summary>The boolean the text holds ("true" or "false", any case), or the fallback.</summary>
		public static bool ParseBool(string text, bool fallback)
		{
			bool value;
			return text != null && bool.TryParse(text.Trim(), out value) ? value : fallback;
		}

		/// <summary>The text in the named character set; an unknown name throws.</summary>
		public static byte[] GetBytes(string text, string charset)
		{
			return Encoding.GetEncoding(charset).GetBytes(text);
		}

		/// <summary>The bytes read in the named character set; an unknown name throws.</summary>
		public static string GetString(byte[] data, string charset)
		{
			return Encoding.GetEncoding(charset).GetString(data);
		}

		/// <summary>The bytes read as UTF-8 text, for logs and text responses.</summary>
		public static string DecodeText(byte[] data)
		{
			return Encoding.UTF8.GetString(data);
		}

		/// <summary>Base64 of the bytes.</summary>
		public static string ToBase64(byte[] data)
		{
			return Convert.ToBase64String(data);
		}

		/// <summary>Form (application/x-www-form-urlencoded) encoding of a value: a space gives '+'.</summary>
		public static string Encode(string text)
		{
			return WebUtility.UrlEncode(text);
		}

		/// <summary>Undoes form encoding: '+' gives a space and %XX its byte.</summary>
		public static string UrlDecode(string text)
		{
			return WebUtility.UrlDecode(text);
		}

		/// <summary>"True" or "False", as the certificate log writes a verdict.</summary>
		public static string FormatBool(bool value)
		{
			return value ? "True" : "False";
		}

		/// <summary>The certificate as PEM text (base-64 between the CERTIFICATE lines).</summary>
		public static string ToPemCertificate(byte[] certificate)
		{
			return "-----BEGIN CERTIFICATE-----\r\n" + Convert.ToBase64String(certificate, Base64FormattingOptions.InsertLineBreaks) + "\r\n-----END CERTIFICATE-----\r\n";
		}

		/// <summary>True when a file stands at the path.</summary>
		public static bool FileExists(string path)
		{
			return File.Exists(path);
		}

		/// <summary>Reads the stream to its end, closes it and returns its bytes.</summary>
		public static byte[] ReadStreamToEnd(Stream stream)
		{
			using (stream)
			{
				MemoryStream buffer = new MemoryStream();
				stream.CopyTo(buffer);
				return buffer.ToArray();
			}
		}

		/// <summary>The exception's type, message and stack trace, inner exceptions included.</summary>
		public static string ExceptionText(Exception e)
		{
			return e.ToString();
		}

		/// <summary>The format with {0}, {1} ... filled from the arguments.</summary>
		public static string Format(string format, string[] arguments)
		{
			return string.Format(CultureInfo.InvariantCulture, format, arguments);
		}

		/// <summary>The text with every occurrence of a piece replaced.</summary>
		public static string ReplaceText(string text, string oldValue, string newValue)
		{
			return text.Replace(oldValue, newValue);
		}

		/// <summary>Splits the text at the separator, dropping empty pieces when asked.</summary>
		public static string[] SplitNonEmpty(string text, bool removeEmpty, string separator)
		{
			return text.Split(new string[] { separator }, removeEmpty ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
		}

		/// <summary>Splits the text into lines at the separator, dropping empty lines and trimming each when asked.</summary>
		public static string[] SplitLines(string text, bool removeEmpty, string separator, bool trim)
		{
			string[] lines = SplitNonEmpty(text, removeEmpty, separator);
			if (trim)
			{
				for (int i = 0; i < lines.Length; i++)
				{
					lines[i] = lines[i].Trim();
				}
			}
			return lines;
		}

		/// <summary>The comma-separated items of a list, trimmed when asked.</summary>
		public static string[] SplitList(string text, bool trim)
		{
			return SplitLines(text, false, ",", trim);
		}

		/// <summary>Base64 of the text's UTF-8 bytes.</summary>
		public static string EncodeBase64Text(string text)
		{
			return ToBase64(Encoding.UTF8.GetBytes(text));
		}

		/// <summary>Form (application/x-www-form-urlencoded) encoding of a value.</summary>
		public static string UrlEncode(string text)
		{
			return Encode(text);
		}

		/// <summary>The whole text of the file at the path.</summary>
		public static string ReadAllText(string path)
		{
			return File.ReadAllText(path);
		}

		/// <summary>Writes the text to the file at the path, replacing what it held.</summary>
		public static void WriteAllText(string text, string path)
		{
			File.WriteAllText(path, text);
		}

		/// <summary>The code (0..17) of a certificate store type name; -1 for null or an unknown name.</summary>
		public static int GetCertificateStoreType(string storeType)
		{
			return QuadeRix.FileUtils.GetCertificateStoreType(storeType);
		}

		/// <summary>The item's attributes matching the pattern (e.g. "param:*"), keyed by the name after the prefix; null when none.</summary>
		public static QuadeRix.ObjectTable GetAttributeMap(MelmeTro.RSBItem item, string pattern)
		{
			return QuadeRix.FileUtils.GetAttributeMap(item, pattern);
		}

		/// <summary>The MD5 digest of the bytes, the hash the operations give as an item's guid.</summary>
		public static byte[] ComputeMd5(byte[] data)
		{
			using (System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create())
			{
				return md5.ComputeHash(data);
			}
		}

		/// <summary>Whether the operations run on a separate SSL path; this program defines none, so they run their own request.</summary>
		public static bool isSecureRun()
		{
			return false;
		}

		/// <summary>The SSL path's run of the operation; reached only when isSecureRun says one is defined.</summary>
		public static void handleSSLRunFlow(MelmeTro.RSBContext ctx, string[] fileInputs)
		{
			throw new NotSupportedException("No SSL run path is defined.");
		}

		/// <summary>Copies every attribute of the source item to the target (CopyAttributes), the prefix before ':' dropped when asked.</summary>
		public static void CopyAttributes(MelmeTro.RSBItem source, MelmeTro.RSBItem target, bool stripPrefix)
		{
			QuadeRix.FileUtils.CopyAttributes(source, target, stripPrefix);
		}

		/// <summary>The text, or the fallback when it is null or empty.</summary>
		public static string DefaultIfEmpty(string text, string fallback)
		{
			return IsNullOrEmpty(text) ? fallback : text;
		}

		/// <summary>A fresh nonce: 32 random hex digits.</summary>
		public static string NewNonce()
		{
			return Guid.NewGuid().ToString("N");
		}

		/// <summary>Encodes a value: RFC 3986 percent-encoding (the OAuth spec's, as AuthHeaderBuilder.UrlEncode) when asked, else form encoding.</summary>
		public static string UrlEncode(string text, bool spec)
		{
			return spec ? Uri.EscapeDataString(text) : Encode(text);
		}

		/// <summary>The text's UTF-8 bytes.</summary>
		public static byte[] GetUtf8Bytes(string text)
		{
			return Encoding.UTF8.GetBytes(text);
		}

		/// <summary>The engine's HTTP service of the context (its request and response); null outside a web request.</summary>
		public static MelmeTro.RSBHttpService GetHttpService(MelmeTro.RSBContext ctx)
		{
			return QuadeRix.FileUtils.GetHttpService(ctx);
		}

		/// <summary>Copies the input stream to its end into the output, closing both when asked.</summary>
		public static void CopyStream(Stream input, Stream output, bool close)
		{
			input.CopyTo(output);
			if (close)
			{
				input.Close();
				output.Close();
			}
		}

		/// <summary>The items of a list at the separator, empty ones dropped, trimmed when asked; null for null or empty text.</summary>
		public static string[] SplitItems(string text, bool trim, char separator)
		{
			return IsNullOrEmpty(text) ? null : SplitLines(text, true, separator.ToString(), trim);
		}

		/// <summary>The text in lower case, as file names and extensions are compared.</summary>
		public static string ToLowerInvariant(string text)
		{
			return text.ToLowerInvariant();
		}

		/// <summary>The file name a client sent, without the folders some browsers send with it (after the last '/', '\\' or ':').</summary>
		public static string GetClientFileName(MelmeTro.RSBContext ctx, string name)
		{
			return name == null ? null : name.Substring(name.LastIndexOfAny(new char[] { '/', '\\', ':' }) + 1);
		}

		/// <summary>Deletes the file at the path, if one stands there.</summary>
		public static void DeleteFile(string path)
		{
			File.Delete(path);
		}

		/// <summary>Moves the file to the target path.</summary>
		public static void MoveFile(string source, string target)
		{
			File.Move(source, target);
		}

		/// <summary>Base64 of the file's bytes, as httpReceive gives a received file's data.</summary>
		public static string ReadFileBase64(string path)
		{
			return ToBase64(File.ReadAllBytes(path));
		}

		/// <summary>The file name joined to the folder path.</summary>
		public static string CombinePath(string path, string name)
		{
			return Path.Combine(path, name);
		}

		/// <summary>Writes the bytes an operation received to the file at the path.</summary>
		public static void WriteStreamToFile(MelmeTro.RSBContext context, byte[] data, string path)
		{
			File.WriteAllBytes(path, data);
		}
	}
}
