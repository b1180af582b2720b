/*
 * Collects static helpers used across the engine: reading and writing files, either directly
 * through System.IO or through a file service looked up by name on an RSBContext; lenient parsing
 * of numbers, booleans and dates that returns a default on empty input; string cleanup such as
 * identifier sanitising, splitting, joining and XML entity encoding and decoding; base 64 and
 * text-encoding conversions; and copying attributes between RSBItem objects. The class keeps no
 * state besides its public static format and encoding strings, which other methods read and
 * callers could reassign. Most parsing, encoding and I/O failures are rethrown wrapped in
 * DateParseException. A few existence and path checks instead swallow errors and return false or
 * the input unchanged.
 */
using System;
using System.IO;
using System.Management;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using MelmeTro;
namespace FormulaEngine
{
	//===========================================================================
	/// <summary>
	/// Utility method that can be used for writing data providers.
	/// </summary>
	internal class GeneralHelper 
	{
		public static string NewLine = System.Environment.NewLine;

		/// <summary>
		/// Encoding names passed to Encoding.GetEncoding; WriteEncodedText uses the ASCII name and
		/// the base 64 text helpers use the UTF-8 name.
		/// </summary>
		public static string AsciiEncodingName = "US-ASCII";
		public static string Utf8EncodingName = "utf-8";
		/// <summary>
		/// Returned by JoinRange, ToBase64 and DecodeBase64Text for null or empty input.
		/// </summary>
		private static string EmptyString = "";

		/// <summary>
		/// Used by ToCultureString for DateTime values: a 24-hour clock with a space between the
		/// date and the time.
		/// </summary>
		public static string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
		public static string IsoDateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss.fffzzzz";

		/// <summary>
		/// Key passed to context.GetService in GetFileService; every service-based file method
		/// depends on a service being registered under this name.
		/// </summary>
		private static string FileServiceName = "file.service";

		#region File Utils

		//=======================================================================
		// GetFileName
		//=======================================================================
		public static string GetFileNameFromService(RSBContext context,string path)
		{
			// Asks the context's file service first; any exception, including the
			// DateParseException GetFileService throws for a missing service, falls back to the
			// manual scan below.
			try
			{
				RSBFileService service = GetFileService(context);
				return service.GetFileName(path);
			}
			catch(Exception)
			{
				int length = path.Length;
				int k = length;
				// Scans backwards for the last separator, treating backslash, slash and colon
				// alike, so "C:\dir\a.txt" and "C:a.txt" both yield "a.txt"; with no separator the
				// whole path is returned, and a null path that reaches this block throws on
				// path.Length.
				while(--k >= 0)
				{
					char c = path[k];
					// For "a/b.txt" of length 7 the loop stops at k = 1, and Substring(2, 5)
					// returns "b.txt".
					if (c == '\\' || c == '/' || c == ':') return path.Substring(k + 1,length - k - 1);
				}
				return path;
			}
		}

		//=======================================================================
		// WriteFile
		//=======================================================================
		public static void WriteBytes(RSBContext context,byte[] data,string fileName) 
		{ 
			// Always appends; call WriteBytesOptional with append false to overwrite instead.
			WriteBytesOptional(context,data,fileName,true); 
		}
		//=======================================================================
		// WriteFile
		//=======================================================================
		public static void WriteBytesOptional(RSBContext context,byte[] data,string fileName,bool append) 
		{ 
			// Passes update as false, so the service is opened with mode "fw".
			WriteBytesToService(context,data,fileName,append,false); 
		}
		//=======================================================================
		// WriteFile
		//=======================================================================
		public static void WriteBytesToService(RSBContext context,byte[] data,string fileName,bool append,bool update) 
		{
			Stream stream = null;
			try
			{
				RSBFileService service = GetFileService(context);
				// The mode string starts as "fw" and gains a trailing "+" when update is true; the
				// file service interprets both the mode and the append flag.
				String mode = "fw";
				if (update) mode += "+";
				stream = service.OpenWrite(fileName,mode,append);
				// Writes the whole array in one call; a null data array raises
				// NullReferenceException here, which is not an IOException and so leaves the
				// method unwrapped.
				stream.Write(data,0,data.Length);
			}
			catch(IOException ex)
			{
				// Only IOException is wrapped; exceptions from GetFileService, which are already
				// DateParseException, and exceptions of other types propagate as they are.
				throw new DateParseException(ex);
			}
			finally
			{
				// Errors from Close are swallowed so they cannot replace an exception already in
				// flight from the try block.
				try { if (stream != null) stream.Close(); } catch(Exception) {}
			}
		}
		//=======================================================================
		// ReadTextFile
		//=======================================================================
		public static string ReadTextFile(string fileName)
		{
			string content = null;
			TextReader reader = null;
			try
			{
				// Reads straight from disk through StreamReader, bypassing the file service, so no
				// context is needed; StreamReader detects the encoding from a byte order mark and
				// otherwise uses UTF-8.
				reader = new StreamReader(fileName);
				content = reader.ReadToEnd();
			}
			catch(Exception ex)
			{
				// Any failure, including a missing file, becomes a DateParseException that carries
				// only the original message.
				throw new DateParseException(ex.Message);
			}
			finally
			{
				// Runs before the rethrown exception leaves the method, so the reader is closed on
				// both the success and the failure path.
				if (reader != null) reader.Close();
			}
			string result;
			result = content;
			return result;
		}
		//=======================================================================
		// WriteToFile
		//=======================================================================
		public static void WriteEncodedText(RSBContext context,string text,string fileName,bool update) 
		{
			// Encodes before opening the stream, so an encoding failure throws before any file is
			// touched; ASCII encoding replaces characters outside ASCII with '?', and a null text
			// yields null bytes that fail at bytes.Length.
			byte[] bytes = GetBytesWithEncoding(text,AsciiEncodingName);
			Stream stream = null;
			try
			{
				RSBFileService service = GetFileService(context);
				String mode = "fw";
				if (update) mode += "+";
				// Unlike WriteBytesToService, the append flag is the negation of update: a plain
				// write (update false) appends, while update true opens in "fw+" mode without
				// appending.
				stream = service.OpenWrite(fileName,mode,!update);
				stream.Write(bytes,0,bytes.Length);
			}
			catch(IOException e)
			{
				throw new DateParseException(e);
			}
			finally
			{
				try { if (stream != null) stream.Close(); } catch(Exception) {}
			}
		}

		//=======================================================================
		// AppendToFile
		//=======================================================================
		public static void AppendTextLine(string line,string fileName) 
		{ 		
			TextWriter writer = null;
			try
			{
				// Opens the file directly in append mode and creates it if absent, so the line
				// goes after any existing content, followed by Environment.NewLine; no context or
				// file service is involved.
				writer = new StreamWriter(fileName,true);
				writer.WriteLine(line);
			}
			catch(Exception ex)
			{
				throw new DateParseException(ex.Message);
			}
			finally
			{
				if (writer != null) writer.Close();
			}
		}

		//=======================================================================
		// GetAbsolutePath
		//=======================================================================
        public static string ResolvePath(string baseDir,string path) 
        { 
            string result;
            // A null path is returned as null before baseDir is examined.
            if (path == null) 
            {
                return null;
            }
            
            // With no base directory the path is returned unchanged, whether it is relative or
            // rooted.
            if (IsNullOrEmpty(baseDir)) 
            {
                return path;
            }
            else 
            {
                result = path;
                // Rooted paths are kept as they are and relative ones are joined, e.g. base "data"
                // and "a.txt" give "data\a.txt" on Windows.
                if (!System.IO.Path.IsPathRooted(path) && baseDir != null) result = System.IO.Path.Combine(baseDir,path);
                return result;
            }
        }

		//=======================================================================
		// GetFileExtension
		//=======================================================================
        public static string GetExtensionOrEmpty(string path) 
        { 
            // Returns the extension with its leading dot, e.g. ".txt" for "a.txt", and an empty
            // string when there is none, including for a name ending in a bare dot.
            if (System.IO.Path.HasExtension(path)) return System.IO.Path.GetExtension(path); else return "";
        }

		//=======================================================================
		// Exists
		//=======================================================================
		public static bool IsFileValid(string path) 
		{ 
			// Any exception from constructing or querying FileEntry2, such as one caused by an
			// invalid path, is reported as false rather than thrown.
			try
            {
                return (new FileEntry2(path).ExistsOnDisk());
            }
            catch (Exception)
            {
                return false;
            }
		}

		//=======================================================================
		// GetFileDir
		//=======================================================================
		public static string GetDirectoryFullPath(string path) 
		{ 
			// Takes the directory part first and then resolves it against the current working
			// directory; a bare file name has an empty directory part, which GetFullPath rejects
			// with an exception.
			return System.IO.Path.GetFullPath(System.IO.Path.GetDirectoryName(path));
		}

		//=======================================================================
		// GetBaseFileName
		//=======================================================================
		public static string GetFileNameWithoutExtension(RSBContext context,string path) 
		{ 
			// Strips the directory and only the last extension, so "dir/a.tar.gz" gives "a.tar".
			return System.IO.Path.GetFileNameWithoutExtension(path); 
		}

		//=======================================================================
		// ListFilesInDir
		//=======================================================================
		public static string[] GetFilePaths(string directory,string pattern) 
		{ 
			// Searches only the top directory, not subdirectories; the returned paths begin with
			// directory as given, and the pattern supports the * and ? wildcards.
			return System.IO.Directory.GetFiles(directory,pattern); 
		}

		//=======================================================================
		// DeleteFile
		//=======================================================================
		public static void DeleteFile(string path) 
		{ 		
			// File.Delete does not throw when the file is absent, but does throw when the
			// directory is missing or the file is in use.
			File.Delete(path); 
		}

		//=======================================================================
		// IsDirectory
		//=======================================================================
		public static bool IsKnReady(string path) 
		{ 		
			// Reports whether FileEntry2 sees the path as a directory; unlike IsFileValid,
			// exceptions are not caught here.
			return new FileEntry2(path).IsDirectory();
		}

		//=======================================================================
		// GetAbsolutePath
		//=======================================================================
		public static string GetFullPathSafe(string path) 
		{ 		
			// Null and empty paths are returned unchanged because GetFullPath would throw on them.
			if (path == null || path.Length <= 0) return path;
			try
			{
				// On any failure, such as illegal characters, the original path is returned, so
				// callers cannot tell whether it was resolved.
				path = System.IO.Path.GetFullPath(path);
			}
			catch(Exception)
			{
			}
			return path;
		}

		//=======================================================================
		// GetRoot
		//=======================================================================
		public static string GetPathRootOf(string path) 
		{ 		
			// Returns e.g. "C:\" for "C:\dir\a.txt" and an empty string for a relative path.
			return System.IO.Path.GetPathRoot(path);
		}

		//=======================================================================
		// IsAbsolute
		//=======================================================================
		public static bool IsRootedPath(string path) 
		{ 		
			// True for paths that start with a separator or a drive, so "\dir" counts as rooted
			// even though it depends on the current drive.
			return System.IO.Path.IsPathRooted(path);
		}

		#endregion

		#region Data Conversion
		//=======================================================================
		// IsDouble
		//=======================================================================
		public static bool IsNumeric(string value) 
		{ 		
			try
			{
				// Uses the current culture, so "1,5" can be numeric in one culture and not in
				// another; a null value converts to 0 and therefore counts as numeric.
				System.Convert.ToDouble(value);
				return true;
			}
			catch(Exception)
			{
				return false;
			}

		}

		//=======================================================================
		// ParseInt
		//=======================================================================
		public static int ParseIntOrThrow(string value) 
		{ 		
			try
			{
				// Int32.Parse accepts surrounding whitespace and a leading sign but rejects
				// decimals and values outside the int range; all these failures produce the same
				// message.
				return Int32.Parse(value); 
			}
			catch(Exception)
			{
				throw new DateParseException("The value " + value + " is not a valid integer."); 
			}
		}

		//=======================================================================
		// ParseDouble
		//=======================================================================
		public static double ParseDoubleOr(string value,double defaultValue) 
		{
			double result;
			// Only null or empty strings get the default; a non-empty string that fails to parse,
			// even one of only spaces, throws instead of falling back.
			if (IsNullOrEmpty(value)) 
			{
				return defaultValue;
			}
			// TryParse uses the current culture, so the accepted decimal separator depends on the
			// thread's settings.
			if (!Double.TryParse(value,out result))
			{
				throw new DateParseException("Error parsing double value [" + value + "].");
			}
			else return result;
		}

		//=======================================================================
		// ParseInt
		//=======================================================================
		public static int ParseIntOr(string value,int defaultValue) 
		{
			int result;
			// Same rule as ParseDoubleOr: the default covers only null or empty input.
			if (IsNullOrEmpty(value)) 
			{
				return defaultValue;
			}
			// Values outside the Int32 range, such as "3000000000", fail TryParse and throw.
			if (!Int32.TryParse(value,out result))
			{
				throw new DateParseException("Error parsing int value [" + value + "].");
			}
			else return result;
		}

		//=======================================================================
		// ParseLong
		//=======================================================================
		public static long ParseLongOr(string value,long defaultValue) 
		{
			long result;
			// ParseDateFlexible calls this with a default of -1 and relies on the throw for input
			// that overflows long.
			if (IsNullOrEmpty(value)) 
			{
				return defaultValue;
			}
			if (!Int64.TryParse(value,out result))
			{
				throw new DateParseException("Error parsing long value [" + value + "].");
			}
			else return result;
		}

		//=======================================================================
		// ParseBoolean
		//=======================================================================
		public static bool ParseBoolOr(string value,bool defaultValue) 
		{ 		
			if (IsNullOrEmpty(value)) 
			{
				return defaultValue;
			}
			// Trimming and lower-casing let " YES " and "True" match; ToLower uses the current
			// culture.
			value = value.Trim().ToLower();
			if (value.Equals("1") || value.Equals("y") || value.Equals("yes") || value.Equals("true")) return true;
			if (value.Equals("0") || value.Equals("n") || value.Equals("no") || value.Equals("false")) return false;
			// The message shows the trimmed, lower-cased form rather than the caller's original
			// text.
			throw new DateParseException("Error parsing boolean value [" + value + "].");
		}

		//=======================================================================
		// ParseDate
		//=======================================================================
		public static FlexibleDateTime ParseOrDefaultObject(string value,FlexibleDateTime defaultValue) 
		{ 	
			// Passes a null format, which leaves the choice of format to FlexibleDateTime.
			return ParseOrDefaultWithFormat(value,defaultValue,null); 	
		}

		//=======================================================================
		/// Parses a date, returning the default date when the value is empty.
		public static FlexibleDateTime ParseOrDefaultWithFormat(string value,FlexibleDateTime defaultValue,string format)
		{
			// Passes flag as false; only ParseOrDefaultFull exposes that flag.
			return ParseOrDefaultFull(value,defaultValue,format,false);
		}

		//=======================================================================
		/// <summary>
		/// Parses a date, returning the default date when the value is empty.
		/// </summary>
		/// <param name="value">String value</param>
		/// <param name="defaultValue">Default date</param>
		/// <param name="format">Date format.</param>
		/// <param name="flag">Parse flag.</param>
		/// <returns>Date value</returns>
		public static FlexibleDateTime ParseOrDefaultFull(string value,FlexibleDateTime defaultValue,string format,bool flag)
		{
			// Empty input short-circuits to defaultValue, which may itself be null; otherwise the
			// handling of format and flag belongs entirely to FlexibleDateTime.ParseExactFormat.
			if (IsNullOrEmpty(value)) 
			{
				return defaultValue;
			}
			return FlexibleDateTime.ParseExactFormat(value,format,flag);
		}

		#endregion
		#region String Utils

		//=======================================================================
		// IsNullOrEmpty
		//=======================================================================
		public static string FallbackIfEmpty(string value,string fallback) 
		{ 		
			// Whitespace-only values count as non-empty and are returned as they are.
			return IsNullOrEmpty(value)?fallback:value; 		
		}

		//=======================================================================
		// Convert
		//=======================================================================
		public static string ToInvariantString(object value) 
		{ 		
			// The invariant culture gives stable output, such as "1.5" for a double, regardless of
			// the machine's locale.
			return ToCultureString(value,System.Globalization.CultureInfo.InvariantCulture); 		
		}

		//=======================================================================
		/// Converts a value to a string. The value could be of any type and the
		/// given culture is used for dates and numbers.
		//=======================================================================
		public static string ToCultureString(object value,System.Globalization.CultureInfo culture) 
		{ 		
			// Null becomes an empty string rather than throwing.
			if (value == null) return "";
			// DateTime is checked before IFormattable, which DateTime also implements, so dates
			// use DateTimeFormat instead of the culture's default pattern.
			if (value is System.DateTime) return ((System.DateTime)value).ToString(DateTimeFormat,culture);
			// Numbers and other IFormattable values use their general format with the given
			// culture; everything else falls back to plain ToString.
			if (value is IFormattable) return ((IFormattable)value).ToString(null,culture);
			return value.ToString(); 
		}

		//=======================================================================
		// ToString
		//=======================================================================
		public static string BoolToString(bool value) { return value?"True":"False"; }
		//=======================================================================
		// ToString
		//=======================================================================
		public static string IntToString(int value) { return value.ToString(); }
		//=======================================================================
		// ToString
		//=======================================================================
		public static string LongToString(long value) { return value.ToString(); }
		//=======================================================================
		// ToString
		//=======================================================================
		public static string DoubleToString(double value) { return value.ToString(); }

		//=======================================================================
		/// Returns true when the string is empty or null.
		//=======================================================================
		public static bool IsNullOrEmpty(string value) 
		{ 	
			// A whitespace-only string is not treated as empty here; callers that want trimming
			// must use TrimOrEmpty first.
			return value == null || value.Length <= 0; 
		}

		//=======================================================================
		// EncodeUrl
		//=======================================================================
		public static string EscapeSingleQuote(string value) 
		{ 		
			// Apostrophes are turned into %27 after URL encoding, so the result can sit inside a
			// single-quoted string.
			return MelmeTro.core.j2cs.CHttpUtility.UrlEncode(value).Replace("'","%27"); 
		}

		//=======================================================================
		// DecodeUrl
		//=======================================================================
        public static string ToSafeText(string value)
        {
            // Delegates entirely to the same URL utility class that EscapeSingleQuote uses.
            return MelmeTro.core.j2cs.CHttpUtility.UrlDecode(value);
        }


		//=======================================================================
		/// Convert all invalid characters to _
		//=======================================================================
		public static string ToIdentifier(string value) 
		{ 		
			// Keeps ASCII letters, digits, '-', '_' and the first ':'; each run of other
			// characters, and each later ':', becomes a single '_', e.g. "a::b c" gives "a:_b_c".
			TextBuilder builder = new TextBuilder();
			// Only the first colon survives, so a single prefix such as "ns:name" is kept intact.
			bool colonSeen = false;
			// True while the last output came from an underscore in the input; it lets runs of
			// real underscores pass unchanged, and a replacement underscore resets it so that a
			// real underscore right after it is absorbed.
			bool keepUnderscore = false;
			// Starting from '.' means a leading disallowed character still produces an underscore.
			char last = '.';
			for(int i = 0;i < value.Length;i++)
			{
				char k = value[i];
				if ((k >= 'a' && k <= 'z') || (k >= 'A' && k <= 'Z') || (k >= '0' && k <= '9') || k == '-' || k == '_' || k == ':')
				{
					if (k == ':')
					{
						if (!colonSeen)
						{
							last = k;
							builder.Append(k);
							colonSeen = true;
						}
						else
						{
							// Later colons become '_' unless an underscore was just written, e.g.
							// "a::b" gives "a:_b".
							if (last != '_')
							{
								builder.Append('_');
								last = '_';
								keepUnderscore = false;
							}
						}
					}
					else
					{
						if (k == '_')
						{
							// "x__y" stays "x__y", but "x _y" gives "x_y" because the real
							// underscore merges with the replacement before it.
							if (last != '_' || keepUnderscore) builder.Append(k);
							keepUnderscore = true;
							last = '_';
						}
						else
						{
							last = k;
							builder.Append(k);
						}
					}
				}
				else
				{
					// Runs of disallowed characters, including spaces and non-ASCII letters,
					// become one underscore, and none is added right after an underscore, so "x_
					// y" gives "x_y".
					if (last != '_')
					{
						builder.Append('_');
						last = '_';
						keepUnderscore = false;
					}
				}
			}
			return builder.Text();
		}


		//=======================================================================
		/// Convert all invalid characters to _
		//=======================================================================
		public static string ToSafeIdentifier(string value) 
		{ 		
			// Stricter than ToIdentifier: colons and hyphens are replaced too, and each run of
			// underscores collapses to one, whether it comes from the input or from replacement,
			// e.g. "a--b__c" gives "a_b_c".
			TextBuilder builder = new TextBuilder();
			char last = '.';
			for(int i = 0;i < value.Length;i++)
			{
				char c = value[i];
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_')
				{
					// Skips an underscore only when the previous output character was also an
					// underscore; every other allowed character is copied.
					if (last != '_' || c != '_') builder.Append(c);
					last = c;
				}
				else
				{
					if (last != '_')
					{
						builder.Append('_');
						last = '_';
					}
				}
			}
			return builder.Text();
		}

		//=======================================================================
		/// <summary>
		/// Trims the input string. Se this method to avoid tons null of checks 
		/// when using trim.
		/// </summary>
		//=======================================================================
		public static string TrimOrEmpty(string value) 
		{ 		
			// Null becomes an empty string, so the result is never null; Trim removes Unicode
			// white space at both ends.
			if (value == null) return "";
			return value.Trim(); 
		}

		//=======================================================================
		/// Does a regular expression replace.
		//=======================================================================
		public static string RegexReplace(string input,string pattern,string replacement) 
		{ 		
			// Null or empty input is returned as is without the pattern being used; otherwise an
			// invalid pattern throws ArgumentException, and the replacement may use group
			// references such as $1.
			if (input == null || input.Length <= 0) return input;
            return System.Text.RegularExpressions.Regex.Replace(input,pattern,replacement); 
		}

		//=======================================================================
		/// <summary>
		/// Split a delimited string into an array
		/// </summary>
		/// <param name="value">The whole string</param>
		/// <param name="delimiter">The delimiter</param>
		/// <returns>The array</returns>
		//=======================================================================
		public static string[] SplitTrimmed(string value,string delimiter) 
		{ 		
			// Keeps empty entries, so "a,,b" split on "," gives three parts.
			return SplitTrimmedWith(value,false,delimiter); 
		}

		//=======================================================================
		/// <summary>
		/// Split a comma delimited string into an array.
		/// </summary>
		/// <param name="value">The whole string</param>
		/// <param name="removeEmpty">Remove empty strings</param>
		/// <returns>The array</returns>
		//=======================================================================
		public static string[] SplitByComma(string value,bool removeEmpty) 
		{ 		
			return SplitTrimmedWith(value,removeEmpty,","); 	
		}

		//=======================================================================
		/// <summary>
		/// Split a delimited string into an array.
		/// </summary>
		/// <param name="value">The whole string</param>
		/// <param name="removeEmpty">Remove empty strings</param>
		/// <param name="delimiter">The delimiter</param>
		/// <returns>The array</returns>
		//=======================================================================
		public static string[] SplitTrimmedWith(string value,bool removeEmpty,string delimiter) 
		{ 		
			// Null input returns null rather than an empty array; an empty string returns one
			// empty element unless removeEmpty is set.
			if (value == null) return null;
			value = TrimOrEmpty(value);
			// Empty entries are removed before the parts are trimmed, so with removeEmpty the
			// middle entry of "a, ,b" still survives as an empty string.
			string[] parts = value.Split(new string[]{delimiter},removeEmpty?StringSplitOptions.RemoveEmptyEntries:StringSplitOptions.None);
			for(int s = 0;s < parts.Length;s++)
			{
				parts[s] = TrimOrEmpty(parts[s]);
			}
			return parts;
		}

		//=======================================================================
		/// <summary>
		/// Joins an array of strings with the specified delimiter.
		/// </summary>
		/// <param name="delimiter">The delimiter</param>
		/// <param name="values">The array to join</param>
		//=======================================================================
		public static string JoinStrings(string delimiter,string[] values) 
		{ 		
			// A null array gives a count of 0, and JoinRange then returns an empty string.
			return JoinRange(delimiter,values,0,values != null?values.Length:0); 		
		}

		//=======================================================================
		/// <summary>
		/// Joins an array of strings with the specified delimiter.
		/// </summary>
		/// <param name="delimiter">The delimiter</param>
		/// <param name="values">The array to join</param>
		//=======================================================================
		public static string JoinRange(string delimiter,string[] values,int start,int count) 
		{ 		
			if (values == null) return EmptyString;
			// Turns count into an exclusive end index clamped to the array end: with 5 values,
			// start 2 and count 10, the end is 2 + min(10, 3) = 5, so elements 2 to 4 are joined.
			count = start + Math.Min(count,values.Length - start);
			int first = start;
			TextBuilder builder = new TextBuilder();
			for(;start < count;)
			{
				// The delimiter goes before every element of the range except the first.
				if (start != first) builder.Append(delimiter);
				builder.Append(values[start++]);
			}
			return builder.Text(); 
		}

		//=======================================================================
		/// <summary>
		/// Replaces XML special characters and characters from #160 up with
		/// character references.
		/// </summary>
		//=======================================================================
		public static string HtmlEncode(string text) 
		{ 		
			TextBuilder builder = new TextBuilder(text.Length);
			// Tracks whether the previous character was a space that was written out, so within a
			// run of spaces they are alternately kept and dropped.
			bool afterSpace = false;
			int length = text.Length;
			for(int i = 0;i < length;i++)
			{
				char c = text[i];
				if (c == ' ')
				{
					if (afterSpace)
					{
						afterSpace = false;
						// Appends nothing, so every second space in a run is dropped: four spaces
						// become two.
						builder.Append("");
					}
					else
					{
						afterSpace = true;
						builder.Append(' ');
					}
				}
				else
				{
					afterSpace = false;
					// Only the double quote, ampersand and angle brackets get named entities;
					// apostrophes are left as they are.
					if (c == '"')
					{
						builder.Append("&quot;");
					}
					else
						if (c == '&')
					{
						builder.Append("&amp;");
					}
					else
						if (c == '<')
					{
						builder.Append("&lt;");
					}
					else
						if (c == '>')
					{
						builder.Append("&gt;");
					}
					else
					{
						// Masking with 0xffff keeps the UTF-16 code unit as a non-negative int;
						// characters below 0xA0, including control characters, are copied
						// unchanged, and the rest become decimal references, e.g. 'é' (233)
						// becomes "&#233;".
						int code = (0xffff) & c;
						if (code < 0xA0)
						{
							builder.Append(c);
						}
						else
						{
							builder.Append("&#");
							builder.Append(IntToString(code));
							builder.Append(';');
						}
					}
				}
			}
			return builder.Text();
		}

		//=======================================================================
		/// <summary>
		/// This method replaces XML character references with normal unicode 
		/// characters.
		/// </summary>
		//=======================================================================
		public static string HtmlDecode(string text) 
		{ 		
			// result collects the output, and entity collects the name between '&' and ';'.
			TextBuilder result = new TextBuilder();
			TextBuilder entity = new TextBuilder();
			bool inEntity = false;
			for(int i = 0;i < text.Length;i++)
			{
				char c = text[i];
				// Inside an entity every character, even another '&', is collected as part of the
				// name until ';' is reached.
				if (inEntity)
				{
					if (c == ';')
					{
						string name = entity.Text();
						// Numeric references are read as decimal after the '#' is dropped, so
						// "&#233;" gives 'é'; a hexadecimal "&#x..." form fails Int32.Parse and
						// throws FormatException.
						if (name.StartsWith("#"))
						{
							result.Append((char)Int32.Parse(TextHelper.Tail(name,1)));
						}
						else
							if (TextHelper.EqualsIgnoreCase(name,"lt"))
						{
							result.Append('<');
						}
						else
							if (TextHelper.EqualsIgnoreCase(name,"gt"))
						{
							result.Append('>');
						}
						else
							if (TextHelper.EqualsIgnoreCase(name,"apos"))
						{
							result.Append('\'');
						}
						else
							if (TextHelper.EqualsIgnoreCase(name,"quot"))
						{
							result.Append('"');
						}
						else
							if (TextHelper.EqualsIgnoreCase(name,"amp"))
						{
							result.Append('&');
						}
						inEntity = false;
						// Clearing the name buffer lets the next entity start empty.
						entity.Truncate(0);
					}
					else
					{
						entity.Append(c);
					}
				}
				else
				{
					if (c == '&')
					{
						inEntity = true;
					}
					else
					{
						result.Append(c);
					}
				}
			}
			// An unterminated reference at the end, as in "a&b", is restored verbatim together
			// with its '&'.
			if (inEntity)
			{
				result.Append('&');
				result.Append(entity.Text());
			}
			return result.Text();
		}

		#endregion

		#region URL Codec

		//=======================================================================
		/// Encodes a string as base 64 of its UTF-8 bytes.
		//=======================================================================
		public static string EncodeBase64Text(string text) { return ToBase64(GetBytesWithEncoding(text,Utf8EncodingName)); }

		//=======================================================================
		/// Encodes a byte array to a base 64 string.
		//=======================================================================
		public static string ToBase64(byte[] data) 
		{ 		
			// Null and empty arrays both give an empty string.
			if (data != null && data.Length > 0) return Convert.ToBase64String(data);
			return EmptyString;
		}

		//=======================================================================
		/// Given a base 64 string, it decodes it and returns an encoded string.
		//=======================================================================
		public static string DecodeBase64Text(string text) 
		{ 		
			// Empty input gives an empty string, so an empty string round-trips through
			// EncodeBase64Text and this method.
			if (!IsNullOrEmpty(text))
			{
				byte[] bytes = FromBase64ToBytes(text);
				// The bytes are decoded as UTF-8 to match EncodeBase64Text; invalid sequences
				// become replacement characters instead of failing.
				return GetStringWithEncoding(bytes,Utf8EncodingName);
			}
			return EmptyString;
		}

		//=======================================================================
		/// Given an encoded base 64 string, it decodes it to a byte[].
		//=======================================================================
		public static byte[] FromBase64ToBytes(string text) 
		{ 		
			// Null or empty text returns null rather than an empty array, unlike DecodeBase64Text,
			// which returns an empty string.
			if (!IsNullOrEmpty(text))
			{
				try
				{
					// Malformed base 64, such as a length that is not a multiple of four, is
					// wrapped in DateParseException.
					byte[] bytes = Convert.FromBase64String(text);
					return bytes;
				}
				catch(Exception e)
				{
					throw new DateParseException(e);
				}
			}
			return null;
		}

		//=======================================================================
		// StrRep
		//=======================================================================
		public static string ReplaceIfNotEmpty(string value,string oldValue,string newValue) 
		{ 		
			// The empty check also covers null; oldValue must be non-empty, or String.Replace
			// throws.
			if (!IsNullOrEmpty(value)) return value.Replace(oldValue,newValue);
			return value;
		}

		//=======================================================================
		// TrimEnd
		//=======================================================================
		public static string TrimEndSafe(string value) 
		{ 		
			// Null and empty values pass through unchanged; otherwise all trailing Unicode white
			// space is removed.
			if (!IsNullOrEmpty(value)) return value.TrimEnd();
			return value;
		}

		//=======================================================================
		// TrimStart
		//=======================================================================
		public static string TrimStartSafe(string value) 
		{ 		
			// Null and empty values pass through unchanged; otherwise all leading Unicode white
			// space is removed.
			if (!IsNullOrEmpty(value)) return value.TrimStart();
			return value;
		}

		//=======================================================================
		// EscapeRegex
		//=======================================================================
		public static string RegexEscape(string value) 
		{ 		
			// Escapes metacharacters such as '.', '*' and '(' so the text matches literally when
			// placed in a pattern.
			if (!IsNullOrEmpty(value)) return System.Text.RegularExpressions.Regex.Escape(value);
			return value;
		}

		//=======================================================================
		/// Replaces all arguments in the message.
		//=======================================================================
		public static string FormatWith(string format,string[] args) 
		{ 		
			// An empty format yields an empty string even when arguments are given; a placeholder
			// index past the end of args throws FormatException.
			if (IsNullOrEmpty(format)) return "";
			return string.Format(format,args);
		}

		//=======================================================================
		/// Converts the given string to a byte array in the given encoding.
		//=======================================================================
		public static byte[] GetBytesWithEncoding(string text,string encoding) 
		{ 		
			// Null text returns null; an unknown encoding name makes GetEncoding throw, and that
			// exception is wrapped.
			if (text == null) return null;
			try
			{
				return System.Text.Encoding.GetEncoding(encoding).GetBytes(text);
			}
			catch(Exception e)
			{
				throw new DateParseException(e);
			}
		}

		//=======================================================================
		/// Converts the given byte array to a string in the given encoding.
		//=======================================================================
		public static string GetStringWithEncoding(byte[] data,string encoding) 
		{ 		
			if (data == null) return null;
			return GetStringRange(data,0,data.Length,encoding);
		}

		//=======================================================================
		/// Converts part of the given byte array to a string in the given encoding.
		//=======================================================================
		public static string GetStringRange(byte[] data,int offset,int count,string encoding) 
		{ 		
			if (data == null) return null;
			try
			{
				// An offset or count outside the array throws ArgumentOutOfRangeException, which
				// is wrapped in the same way as encoding errors.
				return System.Text.Encoding.GetEncoding(encoding).GetString(data,offset,count);
			}
			catch(Exception e)
			{
				throw new DateParseException(e);
			}
		}

		//=======================================================================
		/// Returns the exception message.
		//=======================================================================
		public static string GetExceptionMessage(Exception ex) 
		{ 		
			// Returns only the top-level message, without inner exceptions or a stack trace.
			return ex.Message;
		}

		#endregion

        #region Services
        
		public static RSBFileService GetFileService(RSBContext context)
        {
            // The cast throws InvalidCastException if a different type is registered under the
            // name; when GetService returns null, a DateParseException naming the key is thrown
            // instead.
            RSBFileService service = (RSBFileService)context.GetService(FileServiceName);
            if (service==null) throw new DateParseException("The Service '" + FileServiceName + "' can not be found.");
            return service; 
        }

		#endregion
		
		#region Date Utils

        //=======================================================================
        /// <summary>
        /// Parses the string representation of a <see cref="System.DateTime"/>
        /// value.
        /// </summary>
        /// <param name="value"></param>
        //=======================================================================
        public static System.DateTime ParseDate(string value) { return ParseDateOr(value,false); }

        //=======================================================================
        /// <summary>
        /// Parses the string representation of a <see cref="System.DateTime"/>
        /// value.
        /// </summary>
        //=======================================================================
        public static System.DateTime ParseDateOr(string value,bool strict) { return ParseDateFlexible(value,strict,System.Globalization.CultureInfo.InvariantCulture); }

        //=======================================================================
        /// <summary>
        /// Parses the string representation of a <see cref="System.DateTime"/>
        /// value.
        /// </summary>
        //=======================================================================
        public static System.DateTime ParseDateFlexible(string value,bool strict,IFormatProvider provider) 
        { 		
            System.DateTime result;
            // The normal parse with the given provider is tried first, so ordinary date text never
            // reaches the numeric fallback.
            if (System.DateTime.TryParse(value,provider,System.Globalization.DateTimeStyles.None,out result)) return result;
            try
            {
                // A string of only digits that did not parse as a date is read as a Windows file
                // time (100-nanosecond ticks in UTC) and converted to local time; FormatDateTime
                // with "file" produces this form.
                if (IsAllDigits(value))
                {
                    // Overflowing digit strings, out-of-range file times and Unicode digits that
                    // Int64 parsing rejects all end in the empty catch and fall through to
                    // DateTimeParser; "0" also falls through because only positive values are
                    // used.
                    long fileTime = ParseLongOr(value,-1);
                    if (fileTime > 0) return System.DateTime.FromFileTimeUtc(fileTime).ToLocalTime();
                }
            }
            catch(Exception)
            {
            }
            // Anything not handled above goes with the provider to DateTimeParser.ParseDate, whose
            // result or exception is passed on unchanged.
            return DateTimeParser.ParseDate(value,provider);
        }

        /// <summary>
        /// Char.IsDigit accepts any Unicode decimal digit, not only 0 to 9; null or empty input
        /// gives false.
        /// </summary>
        private static bool IsAllDigits(string value) 
        { 		
            if (IsNullOrEmpty(value)) return false;
            for(int i = 0;i < value.Length;i++)
            {
                if (!Char.IsDigit(value[i])) return false;
            }
            return true;
        }

        public static string ToRfc1123String(System.DateTime value) 
        { 		
            // Converts to UTC first because the "r" pattern does not convert the value itself and
            // always labels the result GMT.
            string text = value.ToUniversalTime().ToString("r");
            return text;
        }

        public static string FormatDateTime(System.DateTime value,string format)
        { 		
            // A null or empty format uses the current culture's default pattern.
            if (String.IsNullOrEmpty(format)) return value.ToString();
            // The "file" keyword is case-insensitive and gives the file-time tick count as a
            // decimal string, the form that ParseDateFlexible accepts back.
            if (format.ToLower().Equals("file")) return LongToString(value.ToUniversalTime().ToFileTimeUtc());
            // "r" and "R" are routed through ToRfc1123String so the value is converted to UTC
            // before formatting.
            if (format.Equals("r") || format.Equals("R")) return ToRfc1123String(value);
            return value.ToString(format);
        }

		#endregion
		
		#region Misc

		//=======================================================================
		// GetTypeName
		//=======================================================================
		public static string GetTypeName(object value) 
		{ 		
			if (value == null) return "";
			// Returns the full type name including its namespace, e.g. "System.Int32" for a boxed
			// int.
			return value.GetType().ToString();
		}

		//=======================================================================
		// CopyAttrs
		//=======================================================================
		public static void CopyAttributes(RSBItem source,RSBItem target,bool stripPrefix) 
		{ 		
			// Lists the attributes with the "*" pattern and copies each indexed value in order, so
			// multi-valued attributes keep their positions.
			string[] names = source.ListAttrs("*");
            foreach(String name in names)
            {
				int count = source.GetAttrCount(name);
				String targetName = name;
				if (stripPrefix)
				{
					int c = name.IndexOf(":");
					// With stripPrefix, everything up to and including the first colon is dropped,
					// so "ns:title" is written as "title", and two names with the same suffix map
					// to the same target name.
					if (c != -1) targetName = TextHelper.Tail(name,(c + 1));
				}
				for(int i = 0;i < count;i++)
				{
					target.SetAttr(targetName,source.GetAttr(name,i),i);
				}
            }
		}
		#endregion

	}

}
