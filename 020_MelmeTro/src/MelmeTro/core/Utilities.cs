/*
 * Static helpers for the MelmeTro core: file access through an RSBFileService found on the
 * RSBContext, plain System.IO path and directory operations, parsing of string inputs into
 * numbers, booleans and dates, and text encoders for URL, XML, HTML, JSON, hex and Base64. File
 * reads, writes and directory creation that take an RSBContext first call GetFileService.
 * GetFileService resolves the service by the static fileServiceName key and throws when none comes
 * back. Many failures are rethrown as RSBOperationException, often carrying only the original
 * message. The one piece of shared mutable state is the XML entity table, built on the first
 * XmlEncode call. The date helpers convert between DateTime, epoch milliseconds, tick counts and
 * time-span strings such as "1.2:3:4.5000000".
 */
using System;
using System.Text;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;

using MelmeTro.core.j2cs;


namespace MelmeTro.core {
	using System.Web;

	public class Utilities {

		public static String SYS_LINESEPARATOR;
		/// <summary>
		/// Charset names handed to Encoding.GetEncoding by GetBytes and GetString; CHARSET_UTF8 is
		/// the default for both.
		/// </summary>
		public static String CHARSET_ASCII = "US-ASCII";
		public static String CHARSET_UTF8 = "UTF-8";

		/// <summary>
		/// Returned by Join and the Base64 helpers when there is nothing to join, encode or decode.
		/// </summary>
		private static String emptyString = "";

		/// <summary>
		/// Maps each of the five XML special characters, stored as one-character strings, to its
		/// entity; filled on the first XmlEncode call and reused after that.
		/// </summary>
		private static j2cs.JavaHashtable xmlEntities;

		/// <summary>
		/// Lookup tables for HexEncode: a nibble value from 0 to 15 indexes the matching hex digit,
		/// in upper or lower case.
		/// </summary>
		private static char[] upperHexChars = new char[] {'0', '1', '2', '3', '4', '5', '6','7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
		private static char[] lowerHexChars = new char[] { '0', '1', '2', '3', '4', '5', '6','7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };

		/// <summary>
		/// Keys passed to ctx.GetService by GetHttpService and GetFileService.
		/// </summary>
		private static String httpServiceName;
		private static String fileServiceName ;

		/// <summary>
		/// Opens the file for reading through the context's file service. Any failure, including a
		/// missing service, is rethrown as RSBOperationException carrying only the original
		/// message. The caller owns the returned stream and must close it.
		/// </summary>
		public static Stream GetInputStream(RSBContext ctx, String filename){
			try {
				RSBFileService fileService = GetFileService(ctx);
				return fileService.Open(filename, "r", false);
			} catch (Exception e) {
				throw new RSBOperationException(e.Message);
			}
		}

		/// <summary>
		/// Opens the file for writing with mode "w" and truncate false through the file service;
		/// failures are wrapped as in GetInputStream, and the caller must close the stream.
		/// </summary>
		public static Stream GetOutputStream(RSBContext ctx, String filename) {
			try {
				RSBFileService fileService = GetFileService(ctx);
				return fileService.OpenWrite(filename, "w", false);
			} catch (Exception e) {
				throw new RSBOperationException(e.Message);
			}
		}

		/// <summary>
		/// The full path is whatever the file service produces for this name.
		/// </summary>
		public static String GetFilename(RSBContext ctx, String filename){
			RSBFileService fileService = GetFileService(ctx);
			String fullPath = fileService.GetFileName(filename);
			return fullPath;
		}

		/// <summary>
		/// Reads the whole file through the file service into a MemoryStream and returns a copy of
		/// the collected bytes; an empty file gives an empty array. Errors while opening or reading
		/// are wrapped with the original exception. Errors on close are ignored so they cannot
		/// replace the result or the first error.
		/// </summary>
		public static byte[] ReadFromFileB(RSBContext ctx, String filename){
			byte[] data = null;
			int read  = 0;
			MemoryStream dataBuffer = new MemoryStream();
			Stream input = null;
			try {
				RSBFileService fileService = GetFileService(ctx);
				input = fileService.Open(filename, "r", false);
				data = new byte[10240];
				read = 0;
				// Read returns 0 only at end of stream, and each pass copies just the bytes read,
				// so a 25000-byte file arrives as 10240 + 10240 + 4520.
				while ((read = input.Read(data, 0, 10240)) > 0) {
					dataBuffer.Write(data, 0, read);
				}
			} catch (Exception e) {
				throw new RSBOperationException(e);
			} finally {
				if (input != null) {
					try {
						input.Close();
					} catch (Exception) {
					}
				}
			}
			return dataBuffer.ToArray();
		}

		/// <summary>
		/// Default write: truncate true and append false, so the mode is "w".
		/// </summary>
		public static void WriteToFileB(RSBContext ctx, byte[] data, String filename){
			WriteToFileB(ctx, data, filename, true);
		}

		public static void WriteToFileB(RSBContext ctx, byte[] data, String filename, bool truncate){
			WriteToFileB(ctx, data, filename, truncate, false);
		}

		/// <summary>
		/// Builds mode "w", or "w+" when append is set, and hands it with truncate to OpenWrite;
		/// how the two combine is up to the file service. Only IOException is wrapped in
		/// RSBOperationException; other exceptions, such as a missing service, pass through
		/// unchanged. The stream is closed in finally, and close errors are ignored.
		/// </summary>
		public static void WriteToFileB(RSBContext ctx, byte[] data, String filename, bool truncate, bool append){
			RSBFileService fileService = null;
			Stream stream = null;
			try {
				fileService = GetFileService(ctx);
				String mode = "w";
				if (append){
					mode = mode + "+";
				}
				stream = fileService.OpenWrite(filename, mode, truncate);
				stream.Write(data, 0, data.Length);
			}catch(IOException e){
				throw new RSBOperationException(e);
			} finally {
				if (stream != null){
					try {
						stream.Close();
					}catch(Exception) {
					}
				}
			}
		}

		/// <summary>
		/// Reads the whole file as text straight from disk, without the file service. StreamReader
		/// picks the encoding from a byte-order mark and otherwise decodes as UTF-8. Any failure
		/// becomes RSBOperationException with the message only.
		/// </summary>
		public static String ReadFromFile(String filename){
			String result = null;
			TextReader tr = null;
			try {
				tr = new StreamReader(filename);
				result = tr.ReadToEnd();
			} catch (Exception e) {
				throw new RSBOperationException(e.Message);
			} finally {
				if (tr != null) {
					tr.Close();
				}
			}
			return result;
		}

		/// <summary>
		/// Defaults append to true, so repeated calls add to the end of the file.
		/// </summary>
		public static void WriteToFile(RSBContext ctx, String sdata, String filename){
			WriteToFile(ctx, sdata, filename, true);
		}

		/// <summary>
		/// Encodes the text as US-ASCII before writing, so characters outside ASCII become '?'.
		/// append true gives mode "w+" with truncation off; append false gives mode "w" with
		/// truncation on. Only IOException is wrapped, and close errors are ignored.
		/// </summary>
		public static void WriteToFile(RSBContext ctx, String sdata, String filename, bool append){
			byte[] data = GetBytes(sdata, CHARSET_ASCII);
			RSBFileService fileService = null;
			Stream stream = null;
			try {
				fileService = GetFileService(ctx);
				String mode = "w";
				if (append) {
					mode = mode + "+";
				}
				stream = fileService.OpenWrite(filename, mode, !append);
				stream.Write(data, 0, data.Length);
			}catch(IOException e){
				throw new RSBOperationException(e);
			} finally {
				if (stream != null) {
					try {
						stream.Close();
					} catch (Exception) {
					}
				}
			}
		}


		/// <summary>
		/// Appends the text straight to disk through StreamWriter, creating the file when it is
		/// absent; no file service is involved. Failures become RSBOperationException with the
		/// message only.
		/// </summary>
		public static void WriteToFile(String data, String filename){
			TextWriter writer = null;
			try {
				writer = new StreamWriter(filename, true);
				writer.Write(data);
			} catch (Exception e) {
				throw new RSBOperationException(e.Message);
			} finally {
				if (writer != null) {
					writer.Close();
				}
			}
		}

		/// <summary>
		/// Creates every missing directory along the path; a directory that already exists is not
		/// an error.
		/// </summary>
		public static void CreateDirectories(String path){
			try {
				Directory.CreateDirectory(path);
			} catch (Exception e) {
				throw new RSBOperationException(e.Message);
			}
		}

		/// <summary>
		/// Joins a relative path onto a base. A null relPath gives null, and a null or empty base
		/// gives relPath unchanged. A rooted relPath also wins over the base. Otherwise
		/// Path.Combine inserts the platform separator, so "data" and "in.txt" give "data/in.txt"
		/// on Unix.
		/// </summary>
		public static string PathCombine(String abPath, String relPath) {
			String combined = null;
			if (relPath == null) {
				return combined;
			}
			if (IsNullOrEmpty(abPath)) {
				combined = relPath;
			} else {
				combined = relPath;
				if (!Path.IsPathRooted(relPath) && abPath != null) {
					combined = Path.Combine(abPath, relPath);
				}
			}
			return combined;
		}

		/// <summary>
		/// Returns only the last extension, with its leading dot: "a.tar.gz" gives ".gz". A name
		/// without an extension gives null, which string concatenation treats as empty.
		/// </summary>
		public static string GetFileExt(String fileName) {
			if (!Path.HasExtension(fileName)){
				return null;
			}
			return Path.GetExtension(fileName);
		}

		/// <summary>
		/// Any exception thrown while checking counts as not existing, so an unusable path gives
		/// false instead of an error.
		/// </summary>
		public static bool IsExists(String filename){
			try {
				j2cs.JavaFile file = new j2cs.JavaFile(filename);
				return file.Exists();
			} catch(Exception) {
				return false;
			}
		}

		/// <summary>
		/// Takes the directory part of the name and makes it absolute against the current working
		/// directory.
		/// </summary>
		public static string GetDirectory(String fileName){
			String name = Path.GetDirectoryName(fileName);
			String fullPath = Path.GetFullPath(name);
			return fullPath;
		}


		/// <summary>
		/// The existence check uses Directory.Exists on the local file system, while creation goes
		/// through the file service. The service is fetched first, so a missing service throws even
		/// when the directory already exists.
		/// </summary>
		public static void EnsureExists(RSBContext ctx, String path){
			RSBFileService fileService = GetFileService(ctx);
			if (!Directory.Exists(path)){
				fileService.CreateDir(path);
			}
		}

		/// <summary>
		/// Handles three cases. A source directory is moved under destPath with the name
		/// srcF.GetName() returns. A source file moved onto an existing directory keeps that name
		/// inside it. Otherwise destPath is the new file path. The result is true on every return,
		/// and failures surface as unwrapped System.IO exceptions.
		/// </summary>
		public static bool MoveFile(String srcFile, String destPath){
			j2cs.JavaFile file, srcF;
			file = new j2cs.JavaFile(destPath);
			srcF = new j2cs.JavaFile(srcFile);
			if (srcF.IsDirectory()) {
				Directory.Move(srcFile, PathCombine(destPath, srcF.GetName()));
			}
			else if (file.IsDirectory()) {
				File.Move(srcFile, PathCombine(destPath, srcF.GetName()));
			} 
			else {
				File.Move(srcFile, destPath);
			}
			return true;
		}


		/// <summary>
		/// Finds a path in newDirectory that IsExists reports as free by putting a counter before
		/// the extension. For "report.txt", where report.txt and report1.txt exist, the loop tries
		/// report1.txt and returns the path ending in report2.txt. Only the file-name part of
		/// fileName is kept. A null extension concatenates as empty, so "notes" becomes "notes1".
		/// </summary>
		public static string GetUniqueFileName(RSBContext ctx, String fileName, String newDirectory){
			String newFilePath = newDirectory;
			String fileNameNoExt = GetFileNameNoExt(ctx, fileName);
			String ext = GetFileExt(fileName);
			String newName = fileNameNoExt + ext;
			int count = 0;
			newFilePath = PathCombine(newDirectory, newName);
			while (IsExists(newFilePath)) {
				newName = fileNameNoExt + (++count) + ext;
				newFilePath = PathCombine(newDirectory, newName);
			}
			return newFilePath;
		}

		/// <summary>
		/// Returns the last path segment without its final extension: "a/b.tar.gz" gives "b.tar".
		/// </summary>
		public static string GetFileNameNoExt(RSBContext ctx, String path){
			String filename = Path.GetFileNameWithoutExtension(path);
			return filename;
		}

		/// <summary>
		/// Non-recursive wildcard search; each returned entry includes the given path, not just the
		/// bare name.
		/// </summary>
		public static string[] ListFiles(String path, String mask){
			string[] files = Directory.GetFiles(path, mask);
			return files;
		}

		public static string[] ListDirectories(String path, String mask){
			String[] files = Directory.GetDirectories(path, mask);
			return files;
		}
	
		/// <summary>
		/// Returns the items of srcList reordered by the matching keys in sortByList, using
		/// insertion sort: each new key goes before the first stored key that compares greater, so
		/// equal keys keep their input order. For example, keys [3, 1, 3] with items [a, b, c] give
		/// [b, a, c]. Both lists must have the same size and every key must implement IComparable,
		/// or RSBOperationException is thrown.
		/// </summary>
		public static JavaVector SortList(JavaVector srcList, JavaVector sortByList){
			if (srcList == null){
				throw new RSBOperationException("Utilities.SortList: data list is not specified.");
			}
			if (sortByList == null){
				throw new RSBOperationException("Utilities.SortList: sortby list is not specified.");
			}
			if (srcList.Size() != sortByList.Size() ){
				throw new RSBOperationException("Utilities.SortList: data size and sortby list size are different.");
			}
			JavaVector destList = new JavaVector();
			// sortList holds the keys in the same order as destList, so the two grow together and
			// always have equal size.
			JavaVector sortList = new JavaVector();	

			int pos = 0;
			Object val = null;
			IComparable sortVal = null;
			for (int i = 0; i < sortByList.Size(); i++){
				val = sortByList.Get(i);
				sortVal = null;
				if (val is IComparable){
					sortVal = (IComparable) val;
					pos = 0;
					// Scans from the front on every insert, so the work grows with the square of
					// the list size.
					while (pos < sortList.Size()) {
						IComparable val1 = (IComparable) sortList.Get(pos);
						if (val1.CompareTo(sortVal) > 0){
							break;
						}
						pos++;
					}
					// pos equals the current size when no stored key was greater, so the item goes
					// at the end.
					if (pos >= destList.Size()){
						destList.Add(srcList.Get(i));
						sortList.Add(sortVal);
					}else{
						destList.Add(pos, srcList.Get(i));
						sortList.Add(pos, sortVal);
					}
				}else{
					throw new RSBOperationException("Utilities.SortList: sortby list value is not comparable.");
				}
			}
			
			return destList;
		}

		public static void DeleteFile(String file){
			File.Delete(file);
		}

		/// <summary>
		/// Deletes the directory and everything in it; the result is true, or an exception
		/// propagates.
		/// </summary>
		public static bool DeleteDirectory(String dir){
			Directory.Delete(dir, true);
			bool result =  true;
			return result;
		}

		public static bool IsDirectory(String dirName){
			JavaFile file = new JavaFile(dirName);
			bool result = file.IsDirectory();
			return result;
		}

		public static string GetFullPath(String path){
			path = Path.GetFullPath(path);
			String retval = path;
			return retval;
		}

		public static string GetPathRoot(String path){
			path = Path.GetPathRoot(path);
			String retval = path;
			return retval;
		}

		public static bool IsPathRooted(String path){
			bool result = Path.IsPathRooted(path);
			return result;
		}

		/// <summary>
		/// True when double.Parse accepts the text under the current culture; null, empty and
		/// malformed input all give false.
		/// </summary>
		public static bool IsNumeric(String s){
			try {
				double.Parse(s);
				return true;
			} catch (System.Exception) {
				return false;
			}
		}

		/// <summary>
		/// Parses the named input as a double and truncates toward zero, so "3.9" gives 3 and
		/// "-2.5" gives -2. A missing input or a bad number becomes RSBOperationException naming
		/// the parameter.
		/// </summary>
		public static int GetInt(RSBContext ctx, String paramName, String opName){
			try {
				return (int)double.Parse(ctx.GetInput(paramName).Trim());
			}catch(System.Exception) {
				throw new RSBOperationException("Utilities.GetInt: " + paramName);
			}
		}

		/// <summary>
		/// Works like the overload above on one indexed value of the input; the error message also
		/// names the index.
		/// </summary>
		public static int GetInt(RSBContext ctx, String paramName, int index, String opName){
			try {
				int result = (int)double.Parse(ctx.GetInput(paramName, index).Trim());
				return result;
			}catch(System.Exception) {
				throw new RSBOperationException("Utilities.GetInt: " + paramName + " at " + index);
			}
		}

		/// <summary>
		/// Uses int.Parse, so "3.0" fails here instead of being truncated. XmlDecode relies on this
		/// exception to skip bad numeric references.
		/// </summary>
		public static int GetInt(String value){
			try {
				return int.Parse(value);
			}catch(System.Exception) {
				throw new RSBOperationException("Utilities.GetInt: failed to parseg [" + value + "] to int.");
			}
		}

		/// <summary>
		/// Null or empty text returns nullValue. Anything else must parse under the current culture
		/// or RSBOperationException is thrown, so whitespace-only text throws instead of giving the
		/// default.
		/// </summary>
		public static double GetValueAsDouble(String value, double nullValue){
			double val = 0;
			if (IsNullOrEmpty(value)) {
				return nullValue;
			} else {
				if (double.TryParse(value, out val)){
					return val;
				}
			}
			throw new RSBOperationException("Utilities.GetValueAsDouble: failed to parse [" + value + "] to double.");
		}

		/// <summary>
		/// Follows the same rule as GetValueAsDouble for int: "2.5" and values beyond the int range
		/// throw.
		/// </summary>
		public static int GetValueAsInt(String value, int nullValue){
			int val = 0;
			if (IsNullOrEmpty(value)) {
				return nullValue;
			} 
			else if (int.TryParse(value, out val)) {
				return val;
			}
			throw new RSBOperationException("Utilities.GetValueAsInt: failed to parse [" + value + "] to int.");
		}


		/// <summary>
		/// Follows the same rule as GetValueAsDouble for long.
		/// </summary>
		public static long GetValueAsLong(String value, long nullValue){
			long val = 0;
			if (IsNullOrEmpty(value)) {
				return nullValue;
			} 
			else if (long.TryParse(value, out val)) {
				return val;
			}
			throw new RSBOperationException("Utilities.GetValueAsLong: failed to parse [" + value + "] to long.");
		}

		/// <summary>
		/// Null or empty text returns nullValue. Otherwise the trimmed text must be "true" or
		/// "false" in any letter case. Whitespace-only text trims to empty and throws, as do "1"
		/// and "yes".
		/// </summary>
		public static bool GetValueAsBool(String value, bool nullValue){
			bool val = false;
			if (IsNullOrEmpty(value)) {
				return nullValue;
			} 
			else {
				value = value.Trim();
				if (value.Equals("True")) {
					return true;
				} else if (value.ToLower().Equals("true")) {
					return true;
				} else if (value.ToUpper().Equals("TRUE")) {
					return true;
				} else if (value.Equals("False")) {
					return false;
				} else if (value.ToLower().Equals("false")) {
					return false;
				} else if (value.ToUpper().Equals("FALSE")) {
					return false;
				} else if (bool.TryParse(value, out val)) {
					return val;
				}
			}
			throw new RSBOperationException("Failed to parge [" + value + "] to bool.");
		}

		public static DateTime GetValueAsDate(String value, DateTime nullValue){
			return GetValueAsDate(value, nullValue, null);
		}

		public static DateTime GetValueAsDate(String value, DateTime nullValue, String format){
			return GetValueAsDate(value, nullValue, format, false);
		}

		/// <summary>
		/// Null or empty text returns nullValue without parsing. With no format, ParseDate chooses
		/// between epoch milliseconds and ExtendedDateTime; with a format, the text must match it
		/// exactly. Any parse error becomes RSBOperationException quoting the value.
		/// </summary>
		public static DateTime GetValueAsDate(String value, DateTime nullValue, String format, bool useGMTTimeZone){
			DateTime date = DateTime.Now;
			if (IsNullOrEmpty(value)) {
				date = nullValue;
			} else {
				try {
					if (IsNullOrEmpty(format)) {
						date = ParseDate(value, useGMTTimeZone);
					} else {
						date = ParseDate(value, format, useGMTTimeZone);
					}
				} catch (Exception) {
					throw new RSBOperationException("Utilities.GetValueAsDate: failed to parse [" + value + "] to date.");
				}
			}
			return (DateTime)date;
		}

		public static RSBDateTime GetValueAsRSBDate(String value, RSBDateTime nullValue){
			return GetValueAsRSBDate(value, nullValue, null);
		}
		public static RSBDateTime GetValueAsRSBDate(String value, RSBDateTime nullValue, String format){
			return GetValueAsRSBDate(value, nullValue, format, false);
		}
		/// <summary>
		/// Null or empty text returns nullValue; otherwise RSBDateTime.Parse decides, and its
		/// exceptions are not wrapped here.
		/// </summary>
		public static RSBDateTime GetValueAsRSBDate(String value, RSBDateTime nullValue, String format, bool useGMTTimeZone){
			RSBDateTime date = null;
			if (IsNullOrEmpty(value)) {
				date = nullValue;
			} else {
				date = RSBDateTime.Parse(value, format, useGMTTimeZone);
			}
			return date;
		}

		/// <summary>
		/// Only null and empty fall back; whitespace-only text is returned as given.
		/// </summary>
		public static String GetValueAsString(String value, String nullValue){
			return (IsNullOrEmpty(value)) ? nullValue : value;
		}

		/// <summary>
		/// Null becomes the empty string rather than null.
		/// </summary>
		public static String ToString(Object obj){
			return (obj == null) ? "" : obj.ToString();
		}

		/// <summary>
		/// Gives lower-case words, unlike bool.ToString, which gives "True" and "False".
		/// </summary>
		public static String ToString(bool val){
			return (val) ? "true" : "false";
		}

		public static String ToString(int num){
			return num.ToString();
		}
		public static String ToString(long num){
			return num.ToString();
		}

		public static String ToString(double num){
			return num.ToString();
		}

		public static String ToString(String str){
			return str;
		}


		/// <summary>
		/// Upper-cases the first character using the current culture; null or empty input throws.
		/// </summary>
		public static String GetCapitalize(String str){
			return str.Substring(0, 1).ToUpper() + str.Substring(1);
		}


		public static bool IsNullOrEmpty(String str){
			return (str == null || str.Length == 0);
		}

		/// <summary>
		/// HttpUtility.UrlEncode writes spaces as '+' and a literal '+' as "%2b", so the Replace
		/// changes only spaces: "a b+c" gives "a%20b%2bc". The hex digits stay lower case.
		/// </summary>
		public static String UrlEncode(String input){
			return HttpUtility.UrlEncode(input).Replace("+", "%20");
		}

		/// <summary>
		/// Decodes '+' to a space, so it also reads output from the encoders here.
		/// </summary>
		public static String UrlDecode(String input){
			return HttpUtility.UrlDecode(input);
		}

		/// <summary>
		/// With upperHex set, the two characters after each '%' are upper-cased, so "%2b" becomes
		/// "%2B" and other text is untouched. The loop stops two short of the end because every '%'
		/// in the encoder output is followed by two hex digits.
		/// </summary>
		public static String UrlEncode(String input, bool upperHex){
			String enc = UrlEncode(input);
			if (IsNullOrEmpty(enc) || !upperHex){
				return enc;
			}			

			char[] chars = enc.ToCharArray();
			String fixStr = null;
			for (int pos = 0; pos < chars.Length - 2; pos++){
				if (chars[pos] == '%'){
					chars[pos + 1] = Char.ToUpper(chars[pos+1]);
					chars[pos + 2] = Char.ToUpper(chars[pos+2]);
				}
			}
			fixStr = new String(chars);
			return fixStr;
		}

		/// <summary>
		/// Turns arbitrary text into a name made of letters, digits, '-', '_' and ':'. Each run of
		/// other characters collapses to one '_'. A colon is kept only before any kept text or
		/// right after an '_'; elsewhere it becomes '_'. For example, "a:b c.d" gives "a_b_c_d",
		/// while ":x" stays ":x".
		/// </summary>
		public static String GetValidAttrName(String subnode){
			char c;
			bool hasText = false;
			// Starting at '.' rather than '_' lets a leading invalid character still produce an
			// '_'.
			char prevChar = '.';
			ByteBuffer nameBuffer = new ByteBuffer();
			int i = 0;
			while (i < subnode.Length) {
				c = subnode[i];
				bool valid = (c >= 'a' && c <= 'z')
					|| (c >= 'A' && c <= 'Z')
					|| (c >= '0' && c <= '9')
					|| c == '-'
					|| c == '_';
				if (valid || c == ':') {
					if (c != ':' || !hasText || prevChar == '_') {
						hasText = true;
						prevChar = c;
						nameBuffer.Append(c);
					} else {
						nameBuffer.Append('_');
						prevChar = '_';
					}
				} else if (prevChar != '_') {
					nameBuffer.Append('_');
					prevChar = '_';
				}
				i++;
			}
			string firstResult = nameBuffer.ToString();

			var secondResult = firstResult.Replace(".", "_").ToString();

			return secondResult;
		}

		/// <summary>
		/// Null becomes "", so callers can trim without a null check.
		/// </summary>
		public static String GetTrimmedInput(String value){
			if (value == null){
				return "";
			}
			return value.Trim();
		}

		/// <summary>
		/// Replaces each &amp;, &lt;, &gt;, ' and " with its named entity, one character at a time:
		/// "a&lt;b" gives "a&amp;lt;b". Null input throws.
		/// </summary>
		public static String XmlEncode(String inXml){
			if (xmlEntities == null) {
				xmlEntities = new JavaHashtable();
				xmlEntities.Put("&", "&amp;");
				xmlEntities.Put("<", "&lt;");
				xmlEntities.Put(">", "&gt;");
				xmlEntities.Put("'", "&apos;");
				xmlEntities.Put("\"", "&quot;");
			}
			ByteBuffer result = new ByteBuffer();
			var i = 0;
			while (i < inXml.Length) {
				char c = inXml[i];
				if (xmlEntities.ContainsKey(c.ToString())) {
					result.Append((String)xmlEntities.Get(c.ToString()));
				} else {
					result.Append(c);
				}
				i++;
			}
			return result.ToString();
		}

		/// <summary>
		/// Reverses XmlEncode and also decodes decimal references, so "&amp;#65;" gives 'A'. After
		/// a match, i stops on the entity's last character and the loop's i++ steps past it. The
		/// "&amp;#x" hexadecimal form is not decoded: its '&amp;' is copied and the rest follows as
		/// plain text. Any other unmatched '&amp;' is copied as is.
		/// </summary>
		public static String XmlDecode(String s){
			var buf = new ByteBuffer();
			var i = 0;			
			while (i < s.Length) {
				if (s[i] == '&') {
					if (i + 4 <= s.Length	&& s.Substring(i, 4).Equals("&lt;")) {
						buf.Append ('<');
						i += 3;
					} else if (i + 4 <= s.Length	&& s.Substring(i, 4).Equals("&gt;")) {
						buf.Append ('>');
						i += 3;
					} else if (i + 5 <= s.Length	&& s.Substring(i, 5).Equals("&amp;")) {
						buf.Append ('&');
						i += 4;
					} else if (i + 6 <= s.Length	&& s.Substring(i, 6).Equals("&apos;")) {
						buf.Append ('\'');
						i += 5;
					} else if (i + 6 <= s.Length	&& s.Substring(i, 6).Equals("&quot;")) {
						buf.Append ('\"');
						i += 5;
					} else if (i + 3 <= s.Length && 
						s.Substring(i, 3).ToLower().Equals("&#x")) {
						buf.Append ('&');
					} else if (i + 1 < s.Length &&  s[i + 1] == '#') {
						if (i + 2 < s.Length) {
							var j = s.IndexOf(';', i + 2);
							if (j != -1) {
								var val = s.Substring(i + 2, j - i - 2);
								if (val.Length > 0){
									try {
										buf.Append((char)GetInt(val));
									} catch (Exception){
									}
									i = j;
								}
							}
						}
					} else {
						buf.Append ('&');
					}
				} else {
					buf.Append(s[i]);
				}
				i++;
			}
			return buf.ToString();
		}

		public static String JsonEscape(String s){
			if (IsNullOrEmpty(s)) {
				return "";
			}
			char prev = '\0';
			char c = '\0';
			ByteBuffer buffer = new ByteBuffer();
			buffer.Append('\"');
			int index = 0;
			while (index < s.Length) {
				prev = c;
				c = s[index];
				switch (c) {
					case '\"':
						buffer.Append("\\\"");
						break;
					case '\\':
						buffer.Append( "\\\\");
						break;
					case '\b':
						buffer.Append( "\\b");
						break;
					case '\f':
						buffer.Append( "\\f");
						break;
					case '\n':
						buffer.Append( "\\n");
						break;
					case '\r':
						buffer.Append( "\\r");
						break;
					case '\t':
						buffer.Append( "\\t");
						break;
					case '/':
						if (prev == '<') {
							buffer.Append('\\');
						}
						buffer.Append(c);
						break;
					default:
						if (c < ' ' || (c >= 128 && c < 160)
							|| (c >= 8192 && c < 8448)) {
							// ToHexString writes the character as four big-endian bytes, giving
							// eight lower-case digits, and the last four are kept: character 1
							// becomes "0001" and character 8232 becomes "2028".
							String t = ToHexString(c, 4, false);
							buffer.Append("\\u" + t.Substring(t.Length - 4));
						} else {
							buffer.Append(c);
						}
						break;
				}
				++index;
			}
			buffer.Append('\"');
			return buffer.ToString();
		}


		/// <summary>
		/// A null or empty body or search returns body as is, and a null replace acts as empty.
		/// </summary>
		public static String CaseInsensitiveReplace(String body, String search, String replace){
			if (IsNullOrEmpty(body) || IsNullOrEmpty(search)) {
				return body;
			}

			if (replace == null){
				replace = "";
			}
			String result = body;

			String body2 = body.ToLower();
			// The body and the search are both lower-cased before matching. Only the first
			// occurrence is replaced. The index comes from the lowered copy and is applied to
			// the original.
			int i = body2.IndexOf(search.ToLower());
			bool found = (i != -1);
			if (found) {
				String s1 = result.Substring(0, i);
				String s2 = result.Substring(i + search.Length);
				result = s1 + replace + s2;
			}

			return result;
		}

		public static String[] SplitString(String input, String separator){
			return SplitString(input, false, separator);
		}

		/// <summary>
		/// Splits on ';' by default.
		/// </summary>
		public static String[] SplitString(String input, bool removeEmpty){	
			return SplitString(input, removeEmpty, ";");
		}

		/// <summary>
		/// Trims the whole input and then each piece; null input gives null. RemoveEmptyEntries
		/// acts before the trim, so "a; ;b" still yields ["a", "", "b"].
		/// </summary>
		public static String[] SplitString(String input, bool removeEmpty, String separator){
			if (input == null) {
				return null;
			}
			input = GetTrimmedInput(input);
			String[] a = input.Split(new String[] {separator},
				removeEmpty ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None);
			for (int i = 0; i < a.Length; i++) {
				a[i] = GetTrimmedInput(a[i]);
			}
			return a;
		}

		public static String Join(String separator, String[] values){
			return Join(separator, values, 0, (values != null) ? values.Length : 0);
		}

		/// <summary>
		/// Null values give "". For example, values [a, b, c, d] with offset 1 and length 5 give a
		/// loop end of 1 + min(5, 3) = 4, so the output is "b,c,d" for separator ",".
		/// </summary>
		public static String Join(String separator, String[] values, int offset, int length){
			if (values == null) {
				return emptyString;
			}
			// length is the number of items after offset, capped by the array size. The loop runs
			// to offset + length and puts separators before every item except the first.
			length = offset + Math.Min(length, values.Length - offset);
			int first = offset;
			ByteBuffer out1 = new ByteBuffer();
			while (offset < length) {
				if (offset != first) {
					out1.Append(separator);
				}
				out1.Append(values[offset]);
				offset++;
			}
			return out1.ToString();
		}



		/// <summary>
		/// Decodes as UTF-8; ToHexString uses it on bytes that are plain ASCII hex digits.
		/// </summary>
		internal static String BytesToString(byte[] bytes) {
			return BytesToString(bytes, 0, bytes.Length);
		}
		internal static string BytesToString(byte[] bytes, int offset, int length)
		{
			return Encoding.UTF8.GetString(bytes, offset, length);
		}

		/// <summary>
		/// Parses "name=value;name=value" into the two vectors, which are cleared first even when
		/// the text is null or empty. A pair is kept only when it splits on '=' into exactly two
		/// non-empty parts, so "a=1;b=;c=2=3;d=4" gives names [a, d] and values [1, 4]. Names and
		/// values are not trimmed.
		/// </summary>
		public static void ParsePairs(string instr, JavaVector names, JavaVector values){
			if (names == null || values == null){
				throw new RSBOperationException("Utilities.ParsePairs: data name/value vector is not payless.");
			}

			names.Clear();
			values.Clear();

			if (instr == null || instr.Length == 0){
				return;
			}

			String[] pairs = instr.Split(';');
			for (int i = 0; i < pairs.Length; i++){
				String pair = pairs[i];  
				string[] sepArray = pair.Split('=');			

				if (sepArray.Length == 2
					&& !IsNullOrEmpty(sepArray[0]) 
					&& !IsNullOrEmpty(sepArray[1])){
					names.Add(sepArray[0]);
					values.Add(sepArray[1]);
				}
			}
		}

		/// <summary>
		/// Produces fixed-width big-endian bytes: LongToBytes(258, 4) gives 00 00 01 02. Bits above
		/// the requested width are dropped, so LongToBytes(258, 1) gives 02.
		/// </summary>
		public static byte[] LongToBytes(long uinteger, int length){
			byte[] result = new byte[length];
			IntToBytes(uinteger, result, 0, length);
			return result;
		}

		/// <summary>
		/// Fills bytes from offset + length - 1 back to offset, taking the low byte each step and
		/// shifting the value right by eight.
		/// </summary>
		public static void IntToBytes(long uinteger,
										byte[] bytes, int offset, int length) {
			int i = offset + length - 1;
			while (i >= offset) {
				bytes[i] = (byte) (uinteger & 0xff);
				i--;
				uinteger = uinteger >> 8;
			}
		}


		/// <summary>
		/// ToHexString(255, 2, true) gives "00FF": two bytes with two hex digits each.
		/// </summary>
		public static String ToHexString(long l, int size, bool upperCaseHex) {
			String str = BytesToString(HexEncode(LongToBytes(l, size), upperCaseHex));
			return str;
		}


		public static byte[] HexEncode(byte[] source, bool upperCase) {
			return HexEncode(source, 0, source.Length, upperCase);
		}

		/// <summary>
		/// Allocates two output bytes per input byte, after clamping length to the bytes available
		/// past srcOffset.
		/// </summary>
		public static byte[] HexEncode(byte[] source, int srcOffset, int length,
			bool upperCase ) {
			if (srcOffset + length > source.Length  ) {
				length = source.Length - srcOffset;
			}
			byte[] result = new byte[length * 2];
			HexEncode(source, srcOffset, result, 0, length, upperCase);
			return result;
		}

		/// <summary>
		/// Writes two ASCII hex digits per source byte, high nibble first, and returns the number
		/// of bytes written. length is clamped first to the source and then to the room left in
		/// dest: 3 source bytes into a 4-byte dest at offset 0 encode only 2.
		/// </summary>
		public static int HexEncode(byte[] source, int srcOffset, byte[] dest,
				int destOffset, int length, bool upperCase) {
			if (srcOffset + length > source.Length){
				length = source.Length - srcOffset;
			}
			if (destOffset + length * 2 > dest.Length){
				length = (dest.Length - destOffset)/2;
			}
			char[] valueChars;
			if (upperCase) {
				valueChars = upperHexChars;
			} else {
				valueChars = lowerHexChars;
			}
			int end = srcOffset + length;
			while (srcOffset < end) {
				byte tmp = source[srcOffset];
				dest[destOffset++] = (byte) valueChars[(tmp >> 4) & 15];
				dest[destOffset++] = (byte) valueChars[tmp & 15];
				srcOffset++;
			}
			return length * 2;
		}

		/// <summary>
		/// Escapes &lt;, &gt;, " and &amp; as named entities and writes characters at or above 160
		/// as decimal references; the apostrophe passes through, so "x&lt;y's" gives
		/// "x&amp;lt;y's". Every space is copied unchanged, whichever branch of the blank check
		/// runs.
		/// </summary>
		public static String HtmlEncode(String str){
			char c;
			int i;
			int len = str.Length;

			ByteBuffer result = new ByteBuffer(str.Length);

			bool lastWasBlankChar = false;
			int c0;

			for (i = 0; i < len; i++) {
				c = str[i];

				if (c == ' ') {
					if (lastWasBlankChar) {
						lastWasBlankChar = false;
						result.Append(' ');
					} else {
						lastWasBlankChar = true;
						result.Append(' ');
					}
					continue;
				} else {
					lastWasBlankChar = false;					
				}
			
				switch (c) {
				case '<':
					result.Append("&lt;");
					break;
				case '>':
					result.Append("&gt;");
					break;
				case '"':
					result.Append("&quot;");
					break;
				case '&':
					result.Append("&amp;");
					break;
				default:
					c0 = c & 0xffff;
					// Characters at 160 and above become decimal numeric references. For example
					// 'é' (233) becomes "&#233;". Lower characters pass through except the four
					// escaped above.
					if (c0 < 160) {
						result.Append(c);
					} else {
						result.Append("&#");
						result.Append(ToString(c0));
						result.Append(';');
					}

					break;
				}
			}

			return result.ToString();
		}

		/// <summary>
		/// Decodes the named entities lt, gt, apos, quot and amp, and decimal references such as
		/// "&amp;#65;". Everything from '&amp;' to the next ';' is collected as the name. An
		/// unknown name such as "nbsp" is dropped together with its '&amp;' and ';', and a
		/// non-numeric '#' reference throws from int.Parse.
		/// </summary>
		public static String HtmlDecode(String text){
			char c;
			int i;
			int len = text.Length;

			ByteBuffer result = new ByteBuffer();

			ByteBuffer unicode = new ByteBuffer();
			bool readUnicode = false;
			for (i = 0; i < len; i++) {
				c = text[i];

				// While readUnicode is set, characters go to the name buffer instead of the
				// output.
				if (readUnicode) {
					if (c == ';') {
						String name = unicode.ToString();
						if (name.StartsWith("#")) {
							result.Append((char)int.Parse(name.Substring(1)));
						} else if (name.Equals("lt")) {
							result.Append('<');
						} else if (name.Equals("gt")) {
							result.Append('>');
						} else if (name.Equals("apos")) {
							result.Append('\'');
						} else if (name.Equals("quot")) {
							result.Append('\"');
						} else if (name.Equals("amp")) {
							result.Append('&');
						}
						readUnicode = false;
						unicode.setLength(0);
					} else {
						unicode.Append(c);
					}
					continue;
				}

				if (c == '&') {
					readUnicode = true;
				} else {
					result.Append(c);
				}
			}

			// An entity left open at the end of the text is written back with its '&'.
			if (readUnicode) {
				result.Append('&');
				result.Append(unicode.ToString());
			}

			return result.ToString();
		}
		/// <summary>
		/// Encodes the UTF-8 bytes of the text; null or empty text gives "".
		/// </summary>
		public static String BASE64Encode(String str) {
			return BASE64Encode(GetBytes(str, Utilities.CHARSET_UTF8));
		}

		public static String BASE64Encode(byte[] bytes) {
			if (bytes == null || bytes.Length <= 0){
				return emptyString;
			}
			return System.Convert.ToBase64String(bytes);			
	
		}

		/// <summary>
		/// Reads the bytes as UTF-8 Base64 text, then decodes that text and reads the result as
		/// UTF-8; null bytes give "".
		/// </summary>
		public static String BASE64Decode(byte[] bytes){
			return BASE64Decode(GetString(bytes, Utilities.CHARSET_UTF8));
		}

		/// <summary>
		/// Empty input gives "", and malformed Base64 throws RSBOperationException from
		/// BASE64DecodeB.
		/// </summary>
		public static String BASE64Decode(String str){
			if (IsNullOrEmpty(str)) {
				return emptyString;
			}
			byte[] enbytes = BASE64DecodeB(str);
			String decoded = GetString(enbytes, Utilities.CHARSET_UTF8);
			return decoded;
		}

		/// <summary>
		/// Null or empty input gives null, not an empty array.
		/// </summary>
		public static byte[] BASE64DecodeB(String str){
			if (IsNullOrEmpty(str)) {
				return null;
			}
			try {
				byte[] ba = System.Convert.FromBase64String(str);
				return ba;
			} catch (System.Exception e) {
				throw new RSBOperationException(e);
			}
		}

		/// <summary>
		/// A null or empty original is returned as is; otherwise String.Replace applies, which
		/// throws for a null or empty toReplace.
		/// </summary>
		public static String ReplaceString(String original, String toReplace, String newVal){
			if (IsNullOrEmpty(original)){
				return original;
			}

			return original.Replace(toReplace, newVal);
		}

		/// <summary>
		/// An empty char array makes TrimEnd remove white space; TrimStart below works the same
		/// way.
		/// </summary>
		public static String TrimEnd(String str){
			if (IsNullOrEmpty(str)){
				return str;
			}

			return str.TrimEnd(new char[0]);
		}

		public static String TrimStart(String str){
			if (IsNullOrEmpty(str)){
				return str;
			}
			return str.TrimStart(new char[0]);
		}

		public static String RegexEscape(String pattern){
			if (IsNullOrEmpty(pattern)){
				return pattern;
			}
			return Regex.Escape(pattern);
		}

		/// <summary>
		/// Sorts in place with the default culture-sensitive string comparison and returns the same
		/// array.
		/// </summary>
		public static String[] Sort(String[] strs){
			if (strs == null){
				return strs;
			}
			if (strs.Length > 0){
				Array.Sort(strs);
			}
			return strs;
		}

		/// <summary>
		/// The string array binds as the params object array, so element 0 fills {0}, element 1
		/// fills {1}, and so on. A placeholder past the end throws FormatException, and an empty
		/// pattern gives "".
		/// </summary>
		public static String FormatString(String pattern, String[] arguments){
			if (IsNullOrEmpty(pattern)){
				return "";
			}
			String str1 = String.Format(pattern, arguments);
			return str1;
		}

		public static byte[] GetBytes(String str){
			return GetBytes(str, Utilities.CHARSET_UTF8);
		}

		/// <summary>
		/// Null stays null, and an unknown charset name is wrapped in RSBOperationException.
		/// </summary>
		public static byte[] GetBytes(String str, String charsetName){
			if (str == null){
				return null;
			}
			try {
				return System.Text.Encoding.GetEncoding(charsetName).GetBytes(str);
			} catch (Exception e) {
				throw new RSBOperationException(e);
			}
		}


		public static String GetString(byte[] bytes){
			if (bytes == null){
				return null;
			}
			return GetString(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Decodes as UTF-8.
		/// </summary>
		public static String GetString(byte[] bytes, int offset, int length){
			return GetString(bytes, offset, length, Utilities.CHARSET_UTF8);
		}

		public static String GetString(byte[] bytes, String charsetName){
			if (bytes == null){
				return null;
			}
			return GetString(bytes, 0, bytes.Length, charsetName);
		}

		/// <summary>
		/// Decodes length bytes starting at offset with the named charset; null stays null, and
		/// other failures are wrapped.
		/// </summary>
		public static String GetString(byte[] bytes, int offset, int length, String charsetName){
			if (bytes == null){
				return null;
			}
			try {
				return System.Text.Encoding.GetEncoding(charsetName).GetString(bytes, offset, length);
			} catch (Exception e) {
				throw new RSBOperationException(e);
			}
		}

		public static String GetExceptionMessage(System.Exception e){
			return e.Message;
		}

		public static String GetStackTrace(System.Exception e){
			return e.StackTrace;
		}

		/// <summary>
		/// Returns the cast result of the lookup under httpServiceName with no null check, unlike
		/// GetFileService.
		/// </summary>
		public static RSBHttpService GetHttpService(RSBContext ctx){
			RSBHttpService v = (RSBHttpService)ctx.GetService(httpServiceName);
			return v;
		}

		/// <summary>
		/// Central lookup for the context-based file methods; a null result becomes
		/// RSBOperationException naming the key.
		/// </summary>
		public static RSBFileService GetFileService(RSBContext ctx) {
			RSBFileService fileService = (RSBFileService) ctx.GetService(fileServiceName);
			if (fileService == null) {
				throw new RSBOperationException("Error: Failed to get Service " + fileServiceName);
			}
			return fileService;
		}

		public static DateTime Today(){
			DateTime theDay = DateTime.Today;
			return theDay;
		}

		public static DateTime Now(){
			DateTime var = DateTime.Now;
			return var;
		}

		public static DateTime ParseDate(String date){
			return ParseDate(date, false);
		}

		/// <summary>
		/// An all-digit string above zero is read as milliseconds since the Unix epoch in UTC and
		/// returned in local time, so "1000" is one second past the epoch. "0", digit strings too
		/// long for a long, and all other text fall through to ExtendedDateTime.Parse, because
		/// errors on the digit path are swallowed.
		/// </summary>
		public static DateTime ParseDate(String date, bool useGMTTimeZone){	
			try {
				if (IsDigits(date)){
					long val = GetValueAsLong(date, -1);
					if (val > 0){
						return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(val).ToLocalTime();
					}
				}
			} catch (System.Exception) {
			}

			return ExtendedDateTime.Parse(date);
		}

		/// <summary>
		/// True only for non-empty text in which Char.IsDigit holds for every character, so a sign
		/// or a decimal point fails.
		/// </summary>
		static private bool IsDigits(String value)
		{
			if (IsNullOrEmpty(value))
			{
				return false;
			}
			for (int i = 0; i < value.Length; i++)
			{
				if (!Char.IsDigit(value[i]))
				{
					return false;
				}
			}
			return true;
		}


		public static DateTime ParseDate(String date, String format){
			return ParseDate(date, format, false);
		}

		/// <summary>
		/// The text must match format exactly under the invariant culture. With useGMTTimeZone,
		/// text without a zone is read as UTC and the result is converted to local time; without
		/// it, such text is taken as it stands.
		/// </summary>
		public static DateTime ParseDate(String date, String format, bool useGMTTimeZone){
			if (useGMTTimeZone){
				
				return DateTime.ParseExact(date, format, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
			}
			return DateTime.ParseExact(date, format, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Gives the date only, as zero-padded year, month and day.
		/// </summary>
		public static String ToString(DateTime date){
			return FormatDate(date, "yyyy-MM-dd");
		}
		public static String ToString(DateTime date, String format){
			return FormatDate(date, format);
		}

		/// <summary>
		/// Converts to UTC before formatting. Day and month names come from the current culture.
		/// </summary>
		public static String AsRFC1123(DateTime date){
			return date.ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss 'GMT'");
		}

		public static String AsShortDate(DateTime date){
			return date.ToShortDateString();
		}

		public static String AsLongDate(DateTime date){
			return date.ToLongDateString();
		}

		/// <summary>
		/// Gives whole days of lhs minus rhs, truncated toward zero.
		/// </summary>
		public static int DaysBetween(DateTime lhs, DateTime rhs){
			return (int) DateBetween(lhs, rhs, "d");
		}

		/// <summary>
		/// Returns lhs minus rhs in the chosen unit, truncated toward zero: 2 days and 13 hours
		/// gives 2 for "d", and -2 with the arguments swapped. The interval is matched
		/// case-insensitively. "d", "h" and "m" match by prefix, so "days" and "hours" work, and
		/// any interval starting with 'm' except exactly "ms" means minutes. "s" and "ms" must
		/// match exactly.
		/// </summary>
		public static long DateBetween(DateTime lhs, DateTime rhs, String interval){
			interval = interval.ToLower();
			TimeSpan ts = lhs.Subtract(rhs);
			if (interval.StartsWith("d")) {
				return (long) ts.TotalDays;
			}
			if (interval.StartsWith("h")) {
				return (long) ts.TotalHours;
			}
			if (interval.StartsWith("m") && !interval.Equals("ms")) {
				return (long) ts.TotalMinutes;
			}
			if (interval.Equals("s")) {
				return (long) ts.TotalSeconds;
			}
			if (interval.Equals("ms")) {
				return (long) ts.TotalMilliseconds;
			}
			throw new RSBOperationException("Utilities.DateBetween unsupported interval");
			
		}

		public static DateTime AddDays(DateTime date, int days){
			return date.AddDays(days);
		}

		public static DateTime AddHours(DateTime date, int hours){
			return date.AddHours(hours);
		}

		public static DateTime AddMinutes(DateTime date, int minutes){
			return date.AddMinutes(minutes);
		}

		public static DateTime AddSecond(DateTime date, int sec){
			return date.AddSeconds(sec);
		}

		public static int DateCompare(DateTime lhs, DateTime rhs){
			return DateTime.Compare(lhs, rhs);
		}

		/// <summary>
		/// Rejects years outside 1 to 9999, the range DateTime.IsLeapYear accepts, with
		/// RSBOperationException instead of its ArgumentOutOfRangeException.
		/// </summary>
		public static bool IsLeapYear(int year) {
			if (!(year >= 1 && year <= 9999)) {
				throw new RSBOperationException("invalid date");				
			}
			return DateTime.IsLeapYear(year);
		}

		/// <summary>
		/// A null or empty format gives the culture's default text. "TIME(S)" in any case gives the
		/// UTC tick count, in 100-nanosecond units, as a decimal string. "RFC1123" must match its
		/// case exactly. Any other format goes to DateTime.ToString, so custom patterns and
		/// standard letters both work.
		/// </summary>
		public static String FormatDate(DateTime dt, String format){
			if (String.IsNullOrEmpty(format)) {
				return dt.ToString();
			}
			if (format.ToUpper().Equals("TIME(S)")) {
				var toUtc = dt.ToUniversalTime();
				return ToString(toUtc.Ticks);
			}
			if (format.Equals("RFC1123")) {
				return AsRFC1123(dt);
			}

			
			return dt.ToString(format);
		}

		public static String ToDate(String value, String outformat){
			return ToDate(value, "", outformat);
		}

		/// <summary>
		/// On empty input, or on any parse or format failure, the original text is returned, so a
		/// bad date passes through unchanged rather than throwing. An empty informat lets ParseDate
		/// choose the input form.
		/// </summary>
		public static String ToDate(String value, String informat, String outformat, bool useGMTTimeZone){
			if (IsNullOrEmpty(value)) {
				return value;
			} else {
				try {
					String result = FormatDate(GetValueAsDate(value, Now(), informat, useGMTTimeZone),  outformat);
					return result; 
				} catch (Exception) {
					return value;
				}
			}
		}

		public static String ToDate(String value, String informat, String outformat){
			return ToDate(value, informat, outformat, false);
		}

		/// <summary>
		/// Parses a signed "d.h:m:s.fraction" span into milliseconds; the day and fraction parts
		/// are optional. The fraction is read as an integer and divided by 10000, which fits seven
		/// digits: "1.2:3:4.5000000" gives ((1*24+2)*60+3)*60000 + 4*1000 + 500 = 93784500. Null or
		/// empty gives 0, text without exactly three ':' segments throws, and a leading sign on the
		/// first segment sets the sign of the whole result.
		/// </summary>
		public static long ParseTimeSpan(String span){
			if (IsNullOrEmpty(span)) {
				return 0;
			}
			var segments = span.Split(':');
			if (segments.Length != 3) {
				throw new RSBOperationException("invalid time span format");
			}
			long mulNum = 1;
			if (segments[0].StartsWith("-")) {
				mulNum = -1;
				segments[0] = segments[0].Substring(1);
			}
			if (segments[0].StartsWith("+")) {
				segments[0] = segments[0].Substring(1);
			}

			long days = 0;
			long hours = 0;
			long mins = 0;
			long secs = 0;
			long msecs = 0;

			if (segments[0].IndexOf(".") < 0) {
				hours = GetValueAsInt(segments[0], 0);
			} else {
				days = GetValueAsInt(segments[0].Substring(0, segments[0].IndexOf(".")), 0);
				hours = GetValueAsInt(segments[0].Substring(segments[0].IndexOf(".") + 1), 0);
			}
			mins = GetValueAsInt(segments[1], 0);

			if (segments[2].IndexOf(".") < 0) {
				secs = GetValueAsInt(segments[2], 0);
			} else {
				secs = GetValueAsInt(segments[2].Substring(0, segments[2].IndexOf(".")),0);
				msecs = GetValueAsInt(segments[2].Substring(segments[2].IndexOf(".") + 1), 0) / 10000;
			}
			
			
			long total_msecs = ((days * 24 + hours) * 60 + mins) * 60 * 1000
				+ secs * 1000 + msecs;
			return total_msecs * mulNum;
		}

		/// <summary>
		/// Writes milliseconds in the form ParseTimeSpan reads: 93784500 gives "1.2:3:4.5000000".
		/// Hours, minutes and seconds are not zero-padded. The day part appears only when a whole
		/// day remains, and the fraction only when there are leftover milliseconds. Parts are built
		/// from the smallest up, each inserted at the front after any '-'.
		/// </summary>
		public static String FormatTimeSpan(long msec){
			ByteBuffer buffer = new ByteBuffer();
			int start = 0;
			if (msec < 0) {
				buffer.Append("-");
				msec = -msec;
				start = 1;
			}
			if (msec % 1000 > 0) {
				// The milliseconds get four trailing zeros and are left-padded to three digits,
				// giving seven fraction digits: 5 ms becomes ".0050000", which ParseTimeSpan
				// divides back to 5.
				buffer.Append(".").Append(ToString(msec % 1000)).Append("0000");
				while (buffer.Length < (8 + start)) {
					buffer.Insert(start + 1, "0");
				}
			}
			msec /= 1000;
			buffer.Insert(start, ":" + ToString(msec % 60));
			msec /= 60;
			buffer.Insert(start, ":" + ToString(msec % 60));
			msec /= 60;
			buffer.Insert(start, ToString(msec % 24));
			msec /= 24;
			if (msec > 0) {
				buffer.Insert(start, ToString(msec) + ".");
			}
			return buffer.ToString();
		}

		/// <summary>
		/// Returns false on every call.
		/// </summary>
		public static bool IsGAE(){
			bool isGAE = false;
			return isGAE;
		}

		/// <summary>
		/// Throws RSBOperationException for the first input with a non-empty value. The fixed
		/// firewall, proxy and transfer-mode parameters are checked before the caller's extra
		/// names, and a null input array checks only the fixed list.
		/// </summary>
		public static void EnsureGAEInvalidInput(RSBContext ctx, String[] input) {
			String[] names = new String[] {
				InfoConsts.PARAM_FIREWALLHOST,
				InfoConsts.PARAM_FIREWALLPORT, 
				InfoConsts.PARAM_FIREWALLUSER,
				InfoConsts.PARAM_FIREWALLPWD,
				InfoConsts.PARAM_PROXYSERVER,
				InfoConsts.PARAM_PROXYPORT, 
				InfoConsts.PARAM_PROXYUSER,
				InfoConsts.PARAM_PROXYPWD,
				InfoConsts.PARAM_PROXYAUTHTOKEN,
				InfoConsts.PARAM_TRANSFER_MODE };
			
			for (int i = 0; i < names.Length; i++) {
				String val = ctx.GetInput(names[i]);
				if ((val != null) && (!"".Equals(val))) {
					throw new RSBOperationException(names[i] + " is not allowed.");
				}
			}
			
			if (input != null) {
				for (int i = 0; i < input.Length; i++) {
					String val = ctx.GetInput(input[i]);
					if ((val != null) && (!"".Equals(val))) {
						throw new RSBOperationException(input[i] + " is not allowed.");
					}
				}
			}
		}

		/// <summary>
		/// Gives the namespace-qualified type name, or "" for null.
		/// </summary>
		public static String GetClassName(Object obj){
			String result = null;
			if (obj == null){
				result = "";
			}else{
				result = obj.GetType().ToString();
			}
			return result;
		}
		
		/// <summary>
		/// Collects the item's attributes listed for prefix into a table. Each key is the attribute
		/// name with its first prefix.Length - 1 characters removed, so the key keeps the prefix's
		/// last character. A null item or an empty attribute list gives null rather than an empty
		/// table.
		/// </summary>
		public static JavaHashtable GetClusterArgument(RSBItem item, String prefix){
			if (item == null) {
				return null;
			}
			String[] attrs = item.ListAttrs(prefix);
			if (attrs == null || attrs.Length <= 0) {
				return null;
			}
			JavaHashtable result = new JavaHashtable();
			int i = 0;
			while (i < attrs.Length) {
				result.Put(attrs[i].Substring(prefix.Length - 1), item.GetAttr(attrs[i]));
				i++;
			}
			return result;
		}
		
		/// <summary>
		/// Embeds the local time in DateTime's default current-culture text; GetLoggerResponse does
		/// the same.
		/// </summary>
		public static String GetLoggerRequest(){
			return "REQUEST: time=" + Now() + ";";
		}
		
		public static String GetLoggerResponse(){
			return "RESPONSE: time=" + Now() + ";";
		}
	}
}
