/*
 * Static helpers for a script and feed runtime. They cover naming rules for operations and
 * entities, text, XML and query-string encoding, path resolution against the application root and
 * '@@' mounts, file reading and hashing, database script loading, and HTTP concerns such as
 * Content-Type and CORS headers. OpenResourceFromUrl is the main entry point. It chooses a handler
 * by URL scheme or suffix and, for local scripts, goes through ResolvePath, ResolveLocalItem and
 * the CreateSource helpers. Shared static state includes the lazily built mobile user-agent
 * regexes, the DebugEnabled switch and connectionFailed, which stops GetDefaultConnection from
 * trying again after its first RSBException.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using MelmeTro;

namespace QuadeRix
{
	internal sealed class RsbUtilities
	{
		/// <summary>
		/// Parser states for ParseUriCore. StateInitial holds before any ':', StateHost after the
		/// protocol ':', StateValue after the '#' that ends the name, and StateAtPrefix after a
		/// leading '@'. These are plain static ints, not constants.
		/// </summary>
		internal static int StateValue = 2;
		internal static int StateHost = 1;
		internal static int StateAtPrefix = 3;
		internal static int StateInitial = 0;

		/// <summary>
		/// Name of the RSBOperation item.
		/// </summary>
		public const string RsbOperationName = "RSBOperation";

		/// <summary>
		/// Key of the default database connection.
		/// </summary>
		public const string DefaultDbName = "AppDb";

		public const int NotFound = -1;

		public const int One = 1;

		public const int Zero = 0;

		/// <summary>
		/// Mode selectors that ToOperationName (ModeOperation) and ToEntityName (ModeEntity) pass
		/// to BuildQualifiedName. Any other mode value makes it return null.
		/// </summary>
		internal static int ModeOperation = 0;

		internal static int ModeEntity = 1;

		/// <summary>
		/// This field toggles debugging information on or off; mostly for debugging purposes.
		/// </summary>
		public static bool DebugEnabled = false;

		/// <summary>
		/// The leading and trailing '.*' let this pattern match anywhere in the user agent.
		/// IsMobileUserAgent compiles it into mobileRegex on first use.
		/// </summary>
		private const string MobilePattern =
			@".*(android|avantgo|blackberry|blazer|compal|elaine|fennec|hiptop|iemobile|ip(hone|od|ad)|iris|kindle|lge "
			+ @"|maemo|midp|mmp|opera m(ob|in)i|palm( os)?|phone|p(ixi|re)\/|plucker|pocket|psp|symbian|treo|up\.(browser|link)"
			+ @"|vodafone|wap|windows (ce|phone)|xda|xiino).*";

		private static Regex mobileRegex = null;

		// Remaining Mobile Browsers
		private const string MobilePrefixPattern = @"(htc|lg|mot|nokia|samsun|sonyer|zte).*";

		/// <summary>
		/// IsMobileUserAgent applies this only to the first six characters of agents longer than
		/// six. Each prefix here must therefore fit in six characters, as 'samsun' and 'sonyer' do.
		/// </summary>
		private static Regex mobilePrefixRegex = null;

		internal static ObjectTable DefaultHeaderWriter = new ObjectTable();

		internal static UntypedList DefaultList = new UntypedList();

		/// <summary>
		/// Returns true if the string is empty or null.
		/// </summary>
		public static bool IsNullOrEmpty(string value)
		{
			return ((value == null) || (value.Length == 0));
		}

		/// <summary>
		/// Returns true if the referer is an absolute URL whose host and port are the given Host
		/// header value, i.e. the request comes from a page of this site.
		/// </summary>
		public static bool IsRefererFromHost(string referer, string host)
		{
			Uri uri;
			// Uri.Authority leaves out the scheme's default port. A host value such as 'h:443'
			// never matches an https referer on the default port, while 'h:8443' matches a referer
			// on port 8443. Relative, null or malformed referers fail TryCreate and give false.
			// The comparison ignores case.
			return Uri.TryCreate(referer, UriKind.Absolute, out uri) && string.Equals(uri.Authority, host, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Returns true if the types match; both strings might be null
		/// </summary>
		public static bool MatchesOrBothNull(string first, string second)
		{
			// Only a null first argument is special-cased. A null second argument with a non-null
			// first is left to TextCodec.EqualsIgnoreCase.
			if (first == null)
				return (second == null);

			return TextCodec.EqualsIgnoreCase(first, second);
		}

		/// <summary>
		/// Returns true if the names match.
		/// </summary>
		public static bool EqualsIgnoreCase(string first, string second)
		{
			return FileUtils.EqualsIgnoreCase(first, second);
		}

		public static string NormalizeText(string text)
		{
			return FileUtils.ToLowerCase(text);
		}

		public static string CleanText(string text)
		{
			return FileUtils.ToUpperCase(text) as string;
		}

		/// <summary>
		/// Generates a default name based on the given text
		/// </summary>
		public static string ToOperationName(string name)
		{
			return BuildQualifiedName(name, RsbUtilities.ModeOperation);
		}

		/// <summary>
		/// Generates a default entity name based on the given text
		/// </summary>
		public static string ToEntityName(string name)
		{
			return BuildQualifiedName(name, RsbUtilities.ModeEntity);
		}

		/// <summary>
		/// Creates the appropriate default name only if the passed string appears to be a "name" and not a
		/// type name.
		/// </summary>
		internal static string BuildQualifiedName(string name, int mode)
		{
			if ((name == null) || (name.Length == 0))
				return null;

			// Only names with no '.' and a first character outside 'A'–'Z' qualify. 'Ops.Query'
			// and 'Query' give null, as do null and ''.
			int dotIndex = name.IndexOf('.');
			char[] chars = name.ToCharArray();
			if (!((dotIndex == -1) && (chars[0] < 'A' || chars[0] > 'Z')))
				return null;

			int upperIndex = -1;
			for (int i = 0; i < chars.Length; i++)
			{
				char current = chars[i];
				if (current >= 'A' && current <= 'Z') {
					upperIndex = i; break;
				}
			}

			// With no uppercase letter, as in 'query', there is no point to split at, so the
			// result is null.
			if (upperIndex == -1 || upperIndex == 0)
				return null;

			// Subtracting 32 uppercases a lowercase ASCII first letter. With ModeOperation,
			// 'dbQuery' has upperIndex 2 and gives 'DbOps.Query'. 'rsbGetInfo' starts with 'rsb'
			// with upperIndex 3 and gives 'BeldeVio.GetInfo'. ModeEntity joins the encoded prefix
			// and the lowercased remainder with ':'.
			chars[0] = (char)(chars[0] - 32);
			// The rsb operations (rsbGetInfo, rsbDataServices ...) stand in the namespace BeldeVio.
			if (mode == RsbUtilities.ModeOperation)
				return (name.StartsWith("rsb") && upperIndex == 3 ? "BeldeVio" : new string(chars, 0, upperIndex) + "Ops") + "." + name.Substring(upperIndex);
			else if (mode == RsbUtilities.ModeEntity)
				return TransferEventsBase.EncodeValue<string>(new string(chars, 0, upperIndex), 'Ç', 218) + ":" + name.Substring(upperIndex).ToLower();
			else
				return null;
		}

		/// <summary>
		/// Generates a default name for a Formatter based on the given type name
		/// </summary>
		public static string ResolveFormatterKey(string typeName, int kind)
		{
			string result = typeName;

			// This undoes the ToOperationName pattern. For 'DbOps.Query' the second-to-last part
			// has 'Ops' at index 2, so the prefix 'Db' becomes 'db' and the result is 'dbQuery'. A
			// one-letter prefix as in 'AOps.Run' is left unchanged, and so is 'BeldeVio.GetInfo',
			// which has no 'Ops' part.
			string[] parts = TextCodec.SplitSimple(typeName, ".") as string[];
			if (parts.Length > 1) {
				int opsIndex = parts[parts.Length - 2].IndexOf("Ops");
				if (opsIndex != -1) {
					char[] prefix = parts[parts.Length - 2].Substring(0, opsIndex).ToCharArray();
					if (prefix.Length > 1 && prefix[0] >= 'A' && prefix[0] <= 'Z') {
						prefix[0] = (char)(prefix[0] + 32);
						result = new string(prefix) + parts[parts.Length - 1];
					}
				}
			}

			int index = 0;
			// For kinds 2, 3 and 4 only, everything up to and including 'MelmeTro.Formatters.' is
			// dropped and the rest is lowercased, so 'MelmeTro.Formatters.Json' becomes 'json'.
			// This step works on the output of the Ops step, not on typeName itself.
			if ((kind == 2 || kind == 3 || kind == 4) && (index = result.IndexOf("MelmeTro.Formatters.")) != -1)
				result = result.Substring(index + "MelmeTro.Formatters.".Length).ToLower();

			return result;
		}

		public static string GetOperationName(MelmeTro.RSBOperation operation)
		{
			return EdiListener.ReadMemberName<System.Reflection.MemberInfo>(ReadOperation.ResolveType<object>(operation, 827, 799), 984, 'ϕ') as string;
		}

		/// <summary>
		/// Adds the specified tag to the row.
		/// </summary>
		public static void AppendIndentedLine(string line, CertificateOptions options)
		{
			// A null line or null options leaves options untouched. Each call puts a tab before
			// the line, so adding 'a' then 'b' to a null FriendlyName gives a tab, 'a', a tab,
			// 'b'. ContainsLine searches this accumulated text.
			if ((line == null) || (options == null))
				return;

			if (options.FriendlyName == null)
				options.FriendlyName = "";

			options.FriendlyName = options.FriendlyName + "\t" + line;
		}

		internal static bool ContainsLine(string line, CertificateOptions options)
		{
			if ((line == null) || (options == null) || (options.FriendlyName == null))
				return false;

			// The stored text and the line both go through TransferEventsBase.EncodeValue before
			// the substring search. A null FriendlyName, as before any AppendIndentedLine call,
			// reports false.
			string text = TransferEventsBase.EncodeValue<string>(options.FriendlyName, 'ˮ', 757);
			if (text.IndexOf(TransferEventsBase.EncodeValue<string>(line, 'ú', 225)) != -1)
				return true;
			else
				return false;
		}

		internal static string ReplaceCharsWith(string text, char[] chars, char escape)
		{
			// Puts the escape character before itself and before each character listed in chars.
			// All other characters are copied unchanged. With chars {','} and escape '\', the text
			// a,b\c becomes a\,b\\c. The escape test runs first, so an escape that is also in
			// chars is doubled only once. A null text throws.
			string result = "";

			for (int i = 0; i < text.Length; i++)
			{
				char current = text[i];

				if (current == escape)
				{
					result = result + escape;
				}
				else
				{
					for (int j = 0; j < chars.Length; j++)
					{
						if (current == chars[j])
						{
							result = result + escape;
							break;
						}
					}
				}

				result += current;
			}

			return result;
		}

		/// <summary>
		/// Encodes a string for use in XML documents.
		/// </summary>
		internal static string EscapeXml(string text)
		{
			// Null input gives null rather than an empty string.
			if (text == null)
				return null;

			System.IO.StringWriter writer = new System.IO.StringWriter(new StringBuilder(text.Length));
			for (int i = 0; i < text.Length; i++)
			{
				char current = text[i];

				// Characters 128–255, and any non-ASCII character in the last position, become
				// decimal references, for example '&#233;' for 'é'. Above 255, the pair of current
				// and next is written raw only when SdbAttribute.IsSurrogatePairPresent accepts
				// it, and both are consumed. Otherwise current alone becomes a decimal reference.
				if (current > 127)
				{
					if (current < 256 || i >= text.Length - 1)
						writer.Write("&#" + ((int)current) + ";");
					else
					{
						char next = text[i + 1];

						if (SdbAttribute.IsSurrogatePairPresent(current, next, 420, 445))
						{
							writer.Write(current);
							writer.Write(next);
							++i;
						}
						else
							writer.Write("&#" + ((int)current) + ";");
					}
				}
				else
					switch (current)
					{

						// The five XML special characters become named entities. Every other ASCII
						// character, control characters included, is copied unchanged by the
						// default branch.
						case '<':
							writer.Write("&lt;");
							break;

						case '>':
							writer.Write("&gt;");
							break;

						case '\'':
							writer.Write("&apos;");
							break;

						case '\"':
							writer.Write("&quot;");
							break;

						case '&':
							writer.Write("&amp;");
							break;

						default:
							writer.Write(current);
							break;
					}
			}

			return writer.ToString();
		}

		/// <summary>
		/// Splits url into base, fragment and query. The base goes to parts[0] and the fragment to
		/// parts[1] when parts is long enough; parts may be null. Each query pair is stored on item
		/// as an attribute named by the transformed key plus '#'. url must be non-null.
		/// </summary>
		public static void ParseQueryParameters(string url, ChannelInfo item, string[] parts)
		{

			if (parts != null && parts.Length > 0)
				parts[0] = url;

			int queryIndex = url.IndexOf('?');
			int hashIndex = url.IndexOf('#');
			// A fragment counts only when '#' comes before '?' with at least one character between
			// them: 'a.rsb#x?k=v' gives fragment 'x'. In 'a?k=v#f', hashIndex is reset and '#f'
			// stays in the last query value. With no '?' the test also fails, so parts[1] is never
			// written.
			if ((hashIndex != -1) && ((hashIndex + 1) < queryIndex))
			{
				string fragment = TextCodec.Substring(url, hashIndex + 1, queryIndex);
				if (parts != null && parts.Length > 1)
					parts[1] = fragment;
			}
			else
			{
				hashIndex = -1;
			}

			if (queryIndex != -1)
			{
				if (parts != null && parts.Length > 0)
				{
					// With a fragment the base ends at '#', otherwise at '?'. For 'a.rsb#x?k=v',
					// parts[0] becomes 'a.rsb'.
					if ((hashIndex != -1) && (parts.Length > 1))
					{
						parts[0] = TextCodec.Substring(url, 0, hashIndex);
					}
					else
					{
						parts[0] = url.Substring(0, queryIndex);
					}
				}

				string query = url.Substring(queryIndex + 1);
				string[] pairs = query.Split(new char[] { '&' });

				for (int i = 0; i < pairs.Length; i++)
				{
					// The split limit of 2 keeps later '=' characters in the value: 'k=a=b' gives
					// key 'k' and raw value 'a=b'. A pair without '=' stores an empty value. Keys
					// and values are decoded with DataCodec code 3, the code BuildQueryString uses
					// to encode.
					string[] pair = pairs[i].Split(new char[] { '=' }, 2);

					string key = DataCodec.TransformText(3, pair[0]) as string;
					string value = "";

					if (TextHelper2.Matches<string, string>(key, "", 647, 688) == false)
					{
						if (pair.Length > 1)
						{
							value = DataCodec.TransformLines(3, pair[1]) as string;
						}
						item.TrySetAttribute(key + "#", value);
					}
				}
			}
		}

		internal static string GetCurrentTimestamp()
		{
			// The pattern gives an ISO 8601 style stamp that ends in the UTC offset as +hh:mm.
			// FormatTicksTimestamp uses the same pattern.
			System.DateTime now = OpmlReader.GetTimestamp(96, 102);

			return MelmeTro.help.mft.pg_op_excelget_rst.FormatDateValue<string>(ref now, "yyyy-MM-dd'T'HH:mm:sszzz", 523, 610);
		}

		internal static string FormatTicksTimestamp(long value)
		{
			// The value passes through UnixTime.FromUnixMillis and the result is used as DateTime
			// ticks. WriteFeedOutputs passes a file's last-modified value here for its 'mdate'
			// output.
			long ticks = UnixTime.FromUnixMillis(value);
			System.DateTime date = new System.DateTime(ticks);

			return MelmeTro.help.mft.pg_op_excelget_rst.FormatDateValue<string>(ref date, "yyyy-MM-dd'T'HH:mm:sszzz", 507, 402);
		}

		/// <summary>
		/// Gets the query string for the specified item.
		/// </summary>
		internal static string BuildQueryString(ChannelInfo item)
		{
			// Keys are sorted by BlockWriter.SortList before joining, so the output order follows
			// the sort, not insertion order. Keys and values go through DataCodec code 3, and
			// pairs are joined with '&'. An item with no keys gives ''.
			TextBuilder builder = new TextBuilder();

			UntypedList keys = (UntypedList)item.FindChildren(null, false);
			BlockWriter.SortList<System.Collections.ArrayList>(keys, 480, 468);
			for (int i = 0; i < keys.CountItems(); i++)
			{
				string key = (string)keys.GetAt(i);
				string value = item.ResolveAttribute(key, false) as string;

				if (i != 0)
					builder.Append('&');

				builder.Append(DataCodec.TransformToText(3, key));
				builder.Append('=');
				builder.Append(DataCodec.TransformToText(3, value));
			}

			return builder.ToString();
		}

		public static ITransferHandler OpenResource(string baseName, string url)
		{
			return RsbUtilities.OpenResourceFromUrl((ScriptContext)null, baseName, url);
		}

		public static ITransferHandler CreateSource(ScriptContext context, string path)
		{
			// NestedScriptSource is chosen only for a non-null context whose GetFormatting().R is
			// set. A null context always gets a plain ScriptSource. CreateSourceWithName follows
			// the same rule and passes the name through.
			if (context != null && context.GetFormatting().R)
				return new NestedScriptSource(context, path);
			else
				return new ScriptSource(context, path);
		}

		public static ITransferHandler CreateSourceWithName(ScriptContext context, string path, string name)
		{
			if (context != null && context.GetFormatting().R)
				return new NestedScriptSource(context, path, name);
			else
				return new ScriptSource(context, path, name);
		}

		/// <summary>
		///  Used to perform a call operation on an appropriate target type (rule, script, template).
		/// </summary>
		public static ITransferHandler OpenResourceFromUrl(ScriptContext context, string baseName, string url)
		{
			object source = null;

			if ((url == null) || (url.Length == 0))
			{
				throw new MelmeTro.RSBException("rsb:url_check", "The URL was null or empty.");
			}

			// endIndex is where the scheme and suffix checks stop reading: at the '#' when it
			// precedes a '?', otherwise at the '?'. For 'a.rsb?x=1' the checks see 'a.rsb'. A '#'
			// with no '?' leaves endIndex at -1, because hashIndex < -1 is false, so the fragment
			// stays in path.
			int queryIndex = url.IndexOf('?');
			int hashIndex = url.IndexOf('#');
			int endIndex = ((hashIndex != -1) && ((hashIndex < queryIndex))) ? hashIndex : queryIndex;

			string path = TransferEventsBase.EncodeValue<string>(url, '˭', 758);

			if (endIndex != -1)
			{
				path = path.Substring(0, endIndex);
			}

			if (TextHelper2.Matches<string, string>(path, "http://", 67, 123)
				|| TextHelper2.Matches<string, string>(path, "https://", 403, 427))
			{
				source = new RemoteFeedClient(url);
			}
			else if (TextHelper2.Matches<string, string>(path, "rsbcache://local/", 789, 813)) {
				source = new CachedFeedCall(url);
			}
			else if (TextHelper2.Matches<string, string>(path, "file://", 470, 494)) {
				string filePath = RsbUtilities.ResolvePath(context, baseName, path.Substring(EncodeStream.GetStringLength<string>("file://", 785, 806)));
				source = new FileFeedSource("file://" + filePath);
			}
			else if (TextHelper2.Matches<string, string>(path, "resource://", 567, 527))
			{
				if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(path, ".rsb", 1002, 'Ϸ')
					|| MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(path, ".rsd", 77, 'P'))
				{
					source = RsbUtilities.CreateSource(context, url);
				}
				else
					throw new MelmeTro.RSBException("rsb:call", "Only .rsb resources can be executed using a resource:// call.");
			}
			else if (TextHelper2.Matches<string, string>(path, "compiled://", 465, 489) ||
				TextHelper2.Matches<string, string>(path, "template://", 209, 233) ||
				MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(path, ".xlsx", 638, 'ɣ'))
			{
				// Here baseName is passed on as the source name instead of serving as a base
				// directory.
				source = RsbUtilities.CreateSourceWithName(context, url, baseName);
			}
			else if (TextHelper2.Matches<string, string>(path, "database://", 590, 630))
			{
				source = RsbUtilities.CreateSource(context, url);
			}
			else if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(path, ".rsb", 473, 'Ǆ') ||
				MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(path, ".rst", 484, 'ǹ') ||
				MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(path, ".rsd", 701, 'ʠ') ||
				MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(path, ".torratia", 415, 'Ƃ') ||
				MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(path, ".rse", 538, 'ȇ'))
			{
				// For local scripts, resolved is url, query included, resolved against baseName.
				// Without a context no lookup is done, and the fallback below builds the source
				// straight from resolved.
				string resolved = RsbUtilities.ResolvePath(context, baseName, url);
				if (context != null) {
					// ResolveLocalItem may point PrimaryText at a copy found under an '@@' entry.
					// Its SecondaryText is the base for the '.rst' template path and the name
					// given to the source.
					TextHelper2 item = RsbUtilities.ResolveLocalItem(context, resolved);
					RoutingFileService fileService = new RoutingFileService(context);
					string templatePath = RsbUtilities.ResolvePath(context, item.SecondaryText, ".rst");
					string fileName = "";

					try {
						fileName = fileService.GetFileName(resolved);

						// When all three tests pass, the current PrimaryText is saved as 'content'
						// on the '_master' item. '_master' is then added to context.Format.A, and
						// PrimaryText switches to the template path, so the template becomes the
						// script that runs.
						if (TextHelper2.Matches<string, string>(fileName, ".rst", 413, 426) == false
							&& fileService.FileExists(templatePath, null)
							&& MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(path, ".rst", 543, 'Ȃ'))
						{
							// we need to save the state somewhere we can get at it
							// later
							object master = context.GetOrCreateItem("_master");
							context.Format.A.Add("_master");
							(master as ChannelInfo).AddAttribute("content", item.PrimaryText);

							item.PrimaryText = templatePath;
						}

						// A source is made only if the file at the final PrimaryText exists.
						// IOException and RSBException from these lookups are swallowed and leave
						// source null.
						if (fileService.FileExists(item.PrimaryText, "")) {
							source = RsbUtilities.CreateSourceWithName(context, item.PrimaryText, item.SecondaryText);
						}
					}
					catch (System.IO.IOException)
					{
					}
					catch (MelmeTro.RSBException)
					{
					}
				}

				// Fallback for every case where the lookup produced nothing: no context, a missing
				// file or a swallowed error all lead to CreateSource on resolved.
				if ((ITransferHandler)source == null)
					source = RsbUtilities.CreateSource(context, resolved);
			}
			else
			{
				// A url that matched no scheme or suffix is handed to OperationRunner.
				source = new OperationRunner(url);
			}

			return (ITransferHandler)source;
		}

		public static string ReadResourceText(string path)
		{
			string result = MelmeTro.includes.uploadCertModal_rst.GetDirectoryOf<string>(path, 414, 'Ƣ') as string;
			result = RfcConnection2.BuildPath<string>(result, 'ʦ', 648) as string;
			return result;
		}

		public static TextHelper2 ResolveLocalItem(ScriptContext context, string path)
		{
			string original = path;
			string query = "";
			// The query is split off so only the path is normalised and tested. It is then added
			// back to every PrimaryText produced, so 'a/b.rsb?x=1' is looked up as 'a/b.rsb'.
			int queryIndex = path.IndexOf('?');

			if (queryIndex != -1)
			{
				path = original.Substring(0, queryIndex);
				query = original.Substring(queryIndex);
			}

			path = TransferPump.ReplaceText<string, string, string>(path, "\\", "/", 'Ħ', 'Ī');

			// root is context.Format.D normalised with a trailing '/'. It is used only to make
			// path relative below.
			string root = TransferPump.ReplaceText<string, string, string>(context.Format.D, "\\", "/", 'Ų', 'ž');
			// Make sure this ends with a path separator
			if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(root, "/", 352, 'Ž') == false)
				root = root + "/";

			RoutingFileService fileService = new RoutingFileService(context);
			TextHelper2 item = new TextHelper2();
			// These defaults are returned when the file exists as given, when no mount holds it,
			// or when an IOException stops the search. PrimaryText is then the path plus the
			// query, and SecondaryText comes from ReadResourceText.
			item.PrimaryText = PathAndCryptoSupport.JoinPaths<string, string>(path, query, 665, 702);
			item.SecondaryText = ReadResourceText(path);

			bool found = false;

			try {
				if (fileService.FileExists(path, "") == false) {
					// Only relative paths are made absolute through ResolveFullPath. The root
					// prefix and a leading '~/' are then stripped.
					if (new FileInfoWrapper(path).IsRooted() == false) {
						path = RsbUtilities.ResolveFullPath(context, path);
					}

					// First lets see if we have a local root on the VFS
					string relative = path;
					if (TextHelper2.Matches<string, string>(relative, root, 597, 621) == true) {
						relative = relative.Substring(root.Length);
					}

					// Remove any leading ~/
					if (TextHelper2.Matches<string, string>(relative, "~/", 330, 370) == true) {
						relative = relative.Substring(2);
					}

					// First search, for a relative path that has a folder ('lib/x.rsb' has 'lib').
					// That folder under context.Format.D is listed, and each entry accepted by the
					// '@@' check is treated as a mount. The rest of the path after the folder is
					// resolved under each mount, and the first candidate that exists wins.
					int slashIndex = relative.IndexOf('/');
					if (slashIndex > 0) {
						string folder = RsbUtilities.ResolvePath(context, context.Format.D, relative.Substring(0, slashIndex));
						RequestInfo[] entries = fileService.ListFiles(folder, "*", "file") as RequestInfo[];
						if (entries != null) {
							for (int i = 0; i < entries.Length; i++) {
								if (TextHelper2.Matches<string, string>(entries[i].Address, "@@", 923, 931) == true) {
									string mounted = RsbUtilities.ResolvePath(context, context.Format.D, entries[i].Address);
									string candidate = RsbUtilities.ResolvePath(context, mounted, path.Substring(folder.Length + 1));
									if (fileService.FileExists(candidate, "") == true) {
										item.PrimaryText = candidate + query;
										found = true;
										break;
									}
								}
							}
						}
					}

					// Second search, run only if the first found nothing. Entries of
					// context.Format.D itself that pass the '@@' check are resolved against its
					// parent '..'. The path after Format.D is tried under each of them.
					if (found == false) {
						string folder = context.Format.D;
						RequestInfo[] entries = fileService.ListFiles(folder, "*", "file") as RequestInfo[];
						if (entries != null) {
							for (int i = 0; i < entries.Length; i++) {
								if (TextHelper2.Matches<string, string>(entries[i].Address, "@@", 930, 922) == true) {
									string mounted = RsbUtilities.ResolvePath(context, RsbUtilities.CombinePath(context.Format.D, ".."), entries[i].Address);
									string candidate = RsbUtilities.ResolvePath(context, mounted, path.Substring(folder.Length));
									if (fileService.FileExists(candidate, "") == true) {
										item.PrimaryText = candidate + query;
										found = true;
										break;
									}
								}
							}
						}
					}
				}
			}
			catch (System.IO.IOException)
			{
			}

			return item;
		}

		public static string GetServerBaseUrl()
		{
			string result = "";

			if (ContextFactory.CreateWrapper() != null)
			{
				try
				{
					IFileInfoReader request = (IFileInfoReader)ContextFactory.CreateWrapper().CreateRequest();
					UriWrapper uri = new UriWrapper(request.GetHostName());
					// The port is included only when it differs from the scheme default: 443 under
					// https adds nothing, 8443 adds ':8443'. Any failure is swallowed and gives
					// ''. A missing wrapper also gives ''.
					string port = uri.GetPort() == uri.GetDefaultPort() ? "" : ":" + uri.GetPort();

					result = MelmeTro.ScpportOps.DownloadFile.JoinStrings(new string[] { uri.GetScheme(), "://", uri.GetHost(), port, uri.GetLocalPath() }, 725, 746) as string;
				}
				catch (System.Exception)
				{
				}
			}

			return result;
		}

		public static string GetServerRootUrl()
		{
			string result = "";

			if (ContextFactory.CreateWrapper() != null)
			{
				// Unlike GetServerBaseUrl, this uses the request's raw URL instead of the URI's
				// local path. CreateRequest runs outside the try here, so an exception from it
				// propagates, while GetServerBaseUrl swallows the same failure.
				IFileInfoReader request = (IFileInfoReader)ContextFactory.CreateWrapper().CreateRequest();

				try
				{
					UriWrapper uri = new UriWrapper(request.GetHostName());

					string port = uri.GetPort() == uri.GetDefaultPort() ? "" : ":" + uri.GetPort();

					string[] parts = new string[] { uri.GetScheme(), "://", uri.GetHost(), port, request.GetRawUrl() };

					result = MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 198, 249) as string;
				}
				catch (System.Exception)
				{
				}
			}

			return result;
		}

		public static string ReadContentOrNull(string path)
		{
			RoutingFileService fileService = new RoutingFileService(null);
			try
			{
				// Returns what IFileService.GetContentType reports for path. Any exception becomes
				// null, the same value a null result gives.
				return ((IFileService)fileService).GetContentType(path);
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static bool ByteArraysEqual(byte[] first, byte[] second)
		{
			// Two nulls are equal and a single null is not. Otherwise the lengths must match, and
			// the loop returns false at the first differing byte. Two empty arrays are equal.
			if (first == null && second == null)
				return true;

			if (first == null || second == null)
				return false;

			if (first.Length != second.Length)
				return false;

			for (int i = 0; i < first.Length; i++)
			{
				if (first[i] != second[i])
					return false;
			}

			return true;
		}

		public static byte[] ComputeStringHash(string text)
		{
			// Encoding runs outside the try, so its errors surface unchanged. Failures in
			// CreateSha1Hash or HashComputer.C become RSBException 'rsbSignScript', and the
			// original exception is dropped. ComputeBytesHash behaves the same without the
			// encoding step.
			byte[] data = DataCodec.EncodeDefaultAlt(text) as byte[];
			byte[] hash = null;
			try
			{
				HashAlgorithm algorithm = MelmeTro.help.mft.pg_stringvalueformatters_rst.CreateSha1Hash(713, 719) as HashAlgorithm;
				hash = (byte[])HashComputer.C<HashAlgorithm>(algorithm, data, 955, 1006);
			}
			catch (System.Exception)
			{
				throw new MelmeTro.RSBException("rsbSignScript", "Could not compute hash.");
			}

			return hash;
		}

		public static byte[] ComputeBytesHash(byte[] data)
		{
			byte[] hash = null;
			try
			{
				HashAlgorithm algorithm = MelmeTro.help.mft.pg_stringvalueformatters_rst.CreateSha1Hash(663, 657) as HashAlgorithm;
				hash = (byte[])HashComputer.C<HashAlgorithm>(algorithm, data, 339, 262);
			}
			catch (System.Exception)
			{
				throw new MelmeTro.RSBException("rsbSignScript", "Could not compute hash.");
			}
			return hash;
		}

		public static string ReadFileText(MelmeTro.RSBContext context, string path, bool useDefaultEncoding)
		{
			// True passes '', so ReadFileWithEncoding decodes with DataCodec.DecodeDefault; false
			// forces 'utf-8'. ReadFile always takes the UTF-8 path.
			return RsbUtilities.ReadFileWithEncoding(context, path, useDefaultEncoding == true ? "" : "utf-8");
		}

		public static string ReadFileWithEncoding(MelmeTro.RSBContext context, string path, string encoding)
		{
			ByteBuffer6 buffer = new ByteBuffer6();
			Stream stream = null;

			try
			{
				object serverContext = null;
				// A non-null context must be an OperationContext. Its server context, or null, is
				// what the RoutingFileService receives.
				if (context != null)
				{
					serverContext = ((OperationContext)(object)context).GetServerContext();
				}
				RoutingFileService fileService = new RoutingFileService((ScriptContext)serverContext);
				stream = fileService.Open(path, "r", false) as Stream;
				// Bytes are collected in 10240-byte chunks and decoded only after the whole file
				// is read. A multi-byte character split across two chunks therefore still decodes
				// correctly.
				byte[] chunk = new byte[10240];
				int read;
				while ((read = stream.Read(chunk, 0, 10240)) > 0)
				{
					buffer.AppendRange(chunk, 0, read);
				}

			}
			catch (System.IO.IOException ex)
			{
				// Only IOException is wrapped, with the path in the message. Other exceptions
				// propagate unchanged.
				throw new MelmeTro.RSBException("CDortaRo", "Could not read the file " + path + ". " + ProtocolException.GetMessage(ex));
			}
			finally
			{
				// Errors from Close are ignored so they cannot replace the data read or the
				// wrapped exception.
				try
				{
					if (stream != null)
						stream.Close();
				}
				catch (System.Exception)
				{
				}
			}

			string result;
			// A null or empty encoding selects DataCodec.DecodeDefault. Any other value is passed
			// to DecodeWithEncodingName as an encoding name.
			if (RsbUtilities.IsNullOrEmpty(encoding))
			{
				result = DataCodec.DecodeDefault(buffer.ToArray()) as string;
			}
			else
			{
				result = DataCodec.DecodeWithEncodingName(buffer.ToArray(), encoding) as string;
			}

			return result;
		}

		public static string ReadFile(MelmeTro.RSBContext context, string path)
		{
			return RsbUtilities.ReadFileText(context, path, false);
		}

		internal static string ComputeEtag(ScriptContext context, string path, string lastModified)
		{
			// The tag depends only on path and lastModified. These are combined by JoinPaths,
			// hashed with MD5 and turned into text by BytesToString, so a new timestamp gives a
			// new tag.
			string text = PathAndCryptoSupport.JoinPaths<string, string>(path, lastModified, 99, 68);

			HashAlgorithm md5 = SmimeSigningStream.CreateMd5(319, 332) as HashAlgorithm;
			byte[] hash = md5.ComputeHash(StringLiteral.GetEncoding('ϕ', 897).GetBytes(text));

			return RsbUtilities.BytesToString(hash);
		}

		internal static string GetFileEtag(ScriptContext context, string path)
		{
			// If the file service cannot supply a timestamp, the error is swallowed and
			// lastModified stays ''. The tag then depends on the path alone. context must create a
			// 'file.service' of type RSBFileService.
			string lastModified = "";
			MelmeTro.RSBFileService fileService = (MelmeTro.RSBFileService)context.CreateService("file.service");

			try
			{
				lastModified = lastModified + fileService.GetLastModified(path);
			}
			catch (System.Exception)
			{
			}

			return RsbUtilities.ComputeEtag(context, path, lastModified);
		}

		public static string TryGetNonEmpty(string text)
		{
			string result;

			// Returns null unless ServiceHeaderWriter.CheckPathState accepts the text; otherwise
			// returns the Cookie2.DecodeSegment result.
			if (ServiceHeaderWriter.CheckPathState<string>(text, 260, 'ŏ'))
			{
				result = Cookie2.DecodeSegment<string>(text, '͟', 863) as string;
			}
			else
			{
				result = null;
			}

			return result;
		}

		public static string MapVirtualPath(string path)
		{
			object wrapper = ContextFactory.CreateWrapper();
			// Only paths starting with '~' are mapped, and only when the wrapper implements
			// IFileAccessor. Every path then passes through ValidateElement.GetFileLabel.
			if (wrapper is IFileAccessor && path.StartsWith("~"))
			{
				path = ((IFileAccessor)wrapper).MapPath(path);
			}

			path = ValidateElement.GetFileLabel<string>(path, 803, 789);

			return path;
		}

		public static string UnescapeText(string path)
		{
			path = RfcConnection2.BuildPath<string>(path, '̭', 771);
			return path;
		}

		internal static int ParseIntOrZero(string text)
		{
			// Any parse failure gives 0, so '0' and 'abc' return the same value. ParseUriCore
			// rejects an index of 0, which covers both cases.
			int result = 0;

			try
			{
				result = NumberParser.ParseIntValue<string>(text, 635, 554);
			}
			catch (System.Exception)
			{
			}

			return result;
		}

		public static string BuildRsbName(string fileName, string extension)
		{
			string result = null;

			string path = RsbUtilities.MapVirtualPath(fileName);
			// Returns null unless the mapped path ends with '.rsb'. The last four characters are
			// cut off before extension is applied through TransferPump.ReplaceText.
			if (path != null && MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(path, ".rsb", 446, 'ƣ'))
			{
				result = TransferPump.ReplaceText<string, string, string>(path.Substring(0, path.Length - 4), ".", extension, 'ή', 'Υ');
			}

			return result;
		}

		public static string TrimWhitespace(string text)
		{
			text = EnumParser.TrimText<string>(text, 858, 849);
			return text;
		}

		public static string StripQueryString(string url)
		{
			// Everything from the first '?' on is dropped, so 'a.rsb?x=1' gives 'a.rsb'. A '#'
			// fragment with no '?' is kept.
			int queryIndex = url.IndexOf('?');

			if (queryIndex != -1)
			{
				url = url.Substring(0, queryIndex);
			}

			return url;
		}

		/// <summary>
		/// These wrappers differ only in the DataCodec method and the code they pass, 8 or 1.
		/// BytesToString, which ComputeEtag uses, turns hash bytes into text through code 8.
		/// </summary>
		internal static string EncodeTextUtf8(string text)
		{
			return (string)DataCodec.TransformToText(8, text);
		}

		internal static string BytesToString(byte[] data)
		{
			return DataCodec.DecodeDefault(DataCodec.TransformBytesRaw(8, data)) as string;
		}

		internal static string DecodeTextUtf8(string text)
		{
			return (string)DataCodec.TransformToText(1, text);
		}

		internal static string ToCharSequence(string text)
		{
			return DataCodec.TransformText(1, text) as string;
		}

		public static string BytesToText(byte[] data)
		{
			return DataCodec.DecodeDefault(DataCodec.TransformBytesRaw(1, data)) as string;
		}

		public static byte[] ConvertBytes(byte[] data)
		{
			return DataCodec.TransformBytes(1, data) as byte[];
		}

		public static string ToLowerIdentifier(string name)
		{
			// ASCII letters are lowercased and digits are kept. Any other character, including '_'
			// or a non-ASCII letter, makes the whole result null; '' gives ''. ToSafeIdentifier
			// below substitutes such characters instead of rejecting them.
			if (name == null)
				return null;

			string result = "";
			for (int i = 0; i < name.Length; i++)
			{
				char current = name[i];

				if (current >= 'A' && current <= 'Z')
				{
					result = result + (char)(current + 32);
				}
				else if ((current >= 'a' && current <= 'z') || (current >= '0' && current <= '9'))
				{
					result = result + current;
				}
				else
				{
					return null;
				}
			}

			return result;
		}

		/// <summary>
		/// Just converts an item name that has illegal characters to a legal one.
		/// </summary>
		public static string ToSafeIdentifier(string name)
		{
			if (name == null)
				return null;

			string result = "";
			for (int i = 0; i < name.Length; i++)
			{
				char current = name[i];

				if (current >= 'A' && current <= 'Z')
				{
					result = result + (char)(current + 32);
				}
				else if ((current >= 'a' && current <= 'z') || (current >= '0' && current <= '9'))
				{
					result = result + current;
				}
				else
				{
					// An illegal character becomes 'a' in the first position, so the result never
					// starts with '_', and '_' anywhere else. '@Home' gives 'ahome' and '9-Lives
					// x' gives '9_lives_x'. A leading digit is kept.
					if (i == 0)
						result = result + 'a';
					else
						result = result + '_';
				}
			}

			return result;
		}

		internal static bool IsParsableInt(string text)
		{
			bool result = false;

			try
			{
				// True only when NumberParser.ParseIntValue does not throw; the parsed value is
				// discarded.
				NumberParser.ParseIntValue<string>(text, 746, 699);
				result = true;
			}
			catch (System.Exception)
			{
			}

			return result;
		}

		internal static bool HasValue(string value)
		{
			bool result;

			if (value == null || TextHelper2.Matches<string, string>(value, "", 549, 530))
			{
				result = false;
			}
			else
			{
				result = true;
			}

			return result;
		}

		internal static ColumnReader ParseUri(string text)
		{
			// ParseUri always lowercases uppercase letters outside an '@' prefix.
			// ParseUriWithOptions lets the caller keep their case.
			return RsbUtilities.ParseUriWithOptions(text, false);
		}

		internal static ColumnReader ParseUriWithOptions(string text, bool keepCase)
		{
			return RsbUtilities.ParseUriCore(text, keepCase);
		}

		internal static ColumnReader ParseUriCore(string text, bool keepCase)
		{
			if (text == null || text.Length == 0)
			{
				return null;
			}

			// Reads text of the form [protocol:]name[#index] one character at a time. buffer holds
			// the current part and never outgrows text, since each character is added at most
			// once. The protocol goes to LocalName, the name to NamespaceUri and the index to Name
			// and Index. Any character that breaks this grammar returns null at once.
			char[] buffer = new char[text.Length];
			int length = 0;
			ColumnReader result = new ColumnReader();
			int state = RsbUtilities.StateInitial;

			for (int i = 0; i < text.Length; i++)
			{
				char current = text[i];

				if ((current >= 'a' && current <= 'z') || current == '_' || current == '-' || current == '@')
				{
					// A leading '@' is not buffered. It sets IsNull and switches to StateAtPrefix,
					// where case is kept and characters that are otherwise illegal are accepted. A
					// later '@' is buffered like a letter.
					if (i == 0 && current == '@')
					{
						state = RsbUtilities.StateAtPrefix;
						result.IsNull = true;
					}
					else
					{
						// After '#' only digits may follow, so 'item#x' is rejected.
						if (state == RsbUtilities.StateValue)
							return null;

						buffer[length++] = current;
					}
				}
				else if (current >= 'A' && current <= 'Z')
				{
					if (state == RsbUtilities.StateValue)
						return null;

					if (state == RsbUtilities.StateAtPrefix)
					{
						buffer[length++] = current;
					}
					else
					{
						// Uppercase letters are lowercased by adding 32 unless keepCase is set.
						// With ParseUri, 'rss:Title' gives LocalName 'rss' and NamespaceUri
						// 'title'.
						buffer[length++] = (char)(keepCase ? current : (ushort)(current + 32));
					}

				}
				else if (current >= '0' && current <= '9')
				{
					buffer[length++] = current;
				} // Special characters
				else if (current == ':')
				{
					// Only one ':' is allowed, and only before any '#': 'a:b:c' and 'a#1:b' return
					// null. An empty protocol, as in ':x', leaves LocalName null.
					if (state == RsbUtilities.StateInitial || state == RsbUtilities.StateAtPrefix)
					{
						//previous part is now the protocol
						result.LocalName = length > 0 ? new string(buffer, 0, length) : null;

						length = 0;
						state = RsbUtilities.StateHost;
					}
					else
					{
						return null;
					}
				}
				else if (current == '#')
				{
					if (state == RsbUtilities.StateAtPrefix)
					{
						buffer[length++] = current;
					}
					else
					{
						// '#' needs a non-empty name before it, may appear only once, and is
						// refused after '*'. So '#1', 'a#1#2' and '*#1' return null. On success
						// the name is stored, IsAttribute is set and the state moves to
						// StateValue.
						if (length == 0)
						{
							return null;
						}

						if (state == RsbUtilities.StateValue)
						{
							return null;
						}
						if (result.IsEmpty)
						{
							return null;
						}
						result.NamespaceUri = new string(buffer, 0, length);
						result.IsAttribute = true;
						length = 0;
						state = RsbUtilities.StateValue;
					}
				}
				else if (current == '*')
				{
					if (state == RsbUtilities.StateValue)
					{
						return null;
					}

					if (state == RsbUtilities.StateAtPrefix)
					{
						buffer[length++] = current;

					}
					else
					{
						// '*' sets IsEmpty and stays in the buffer, so '*' alone gives
						// NamespaceUri '*'.
						result.IsEmpty = true;
						buffer[length++] = current;
					}
				}
				else
				{
					if (state == RsbUtilities.StateAtPrefix)
					{
						// Looks like an email name beginning, I will
						// allow this for little sloppiness.
						buffer[length++] = current;
					}
					else
					{
						return null;
					}
				}
			}

			// In StateAtPrefix the buffer is parsed again by ParseUri, and only its NamespaceUri
			// is kept, combined with '@'. In StateValue the digits become Name and Index, and
			// 'item#0' is rejected. Otherwise the buffer is the name. 'item#' ends with an empty
			// buffer, which keeps NamespaceUri 'item' and leaves Name null.
			if (length > 0)
			{
				if (state == RsbUtilities.StateAtPrefix)
				{
					ColumnReader inner = ParseUri(new string(buffer, 0, length));
					if (inner == null)
					{
						return null;
					}

					result.NamespaceUri = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((object)'@', inner.NamespaceUri, 951, 954);
				}
				else if (state == RsbUtilities.StateValue)
				{
					result.Name = new string(buffer, 0, length);
					result.Index = RsbUtilities.ParseIntOrZero(result.Name);
					if (result.Index == 0)
					{
						return null;
					}
				}
				else
					result.NamespaceUri = new string(buffer, 0, length);
			}

			// A result without a name is null, so 'rss:' fails. Value is built from LocalName and
			// ':' when there is a protocol, then NamespaceUri, then '#' and Name when there is an
			// index.
			if (result.NamespaceUri != null)
			{
				result.Value = result.LocalName == null ? "" : PathAndCryptoSupport.JoinPaths<string, string>(result.LocalName, ":", 348, 379);
				result.Value = PathAndCryptoSupport.JoinPaths<string, string>(result.Value, result.NamespaceUri, 451, 484);

				result.Value += result.Name == null ? "" : ("#" + result.Name);

				return result;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Makes the given name safe for passing in URLs and Filenames.
		/// </summary>
		internal static string NormalizeItemName(string name)
		{
			TextBuilder builder = new TextBuilder();

			// Null or empty names throw RSBException 'rsb:name_check'. So does any character other
			// than an ASCII letter, digit or '_'. Letters are lowercased: 'My_Item2' gives
			// 'my_item2', while 'my-item' throws.
			if ((name == null) || (name.Length == 0))
			{
				throw new MelmeTro.RSBException("rsb:name_check", "The item name was null or empty.");
			}

			for (int i = 0; i < name.Length; i++)
			{
				char current = name[i];

				if (current >= 'A' && current <= 'Z')
				{
					builder.Append((char)(current + 32));
				}
				else if ((current >= 'a' && current <= 'z') || (current >= '0' && current <= '9'))
				{
					builder.Append(current);
				}
				else if (current == '_')
				{
					builder.Append(current);
				}
				else
				{
					throw new MelmeTro.RSBException("rsb:name_check", "The item name '" + name + "' is not a valid MelmeTro item name.");
				}
			}

			return builder.ToString();
		}

		public static UntypedList GetFilteredItems(string path, string pattern)
		{
			// Names from FileInfoWrapper.List are kept when WildcardMatcher2.MatchPattern accepts
			// them against pattern. If the listing returns null, the result is an empty list.
			UntypedList result = new UntypedList();
			FileInfoWrapper fileInfo = new FileInfoWrapper(path);
			string[] names = fileInfo.List() as string[];
			if (names != null) {
				for (int i = 0; i < names.Length; i++)
				{
					string name = names[i];
					if (WildcardMatcher2.MatchPattern(name, pattern) == true)
					{
						SessionHandler.CollectState<System.Collections.ArrayList, object>(result, name, 542, 635);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the full path of the given file by combining it with the current virtual directory.
		/// </summary>
		public static string ResolveFullPath(ScriptContext context, string path)
		{
			// Null or empty input gives ''. A '~' path is mapped by the IFileAccessor wrapper if
			// there is one; otherwise it is resolved under context.separators.A() when a context
			// exists. Other paths are resolved under that same base when both Matches checks fail.
			if (path != null && path.Length > 0)
			{
				string result = path;

				if (result[0] == '~')
				{
					object wrapper = ContextFactory.CreateWrapper();
					if ((IFileAccessor)wrapper != null)
					{
						result = ((IFileAccessor)wrapper).MapPath(result);
					}
					else if (context != null)
					{
						result = RsbUtilities.ResolvePath(context, (string)context.separators.A(), result);
					}
				}
				else if (context != null
						&& TextHelper2.Matches<string, string>(path, (string)context.separators.A(), 1011, 971) == false
						&& TextHelper2.Matches<string, string>(path, (string)context.separators.A(), 522, 562) == false)
				{
					result = RsbUtilities.ResolvePath(context, (string)context.separators.A(), result);
				}

				// As a last step, a result that is still not rooted is made absolute by
				// Path.GetFullPath unless path passes the '/' or '\' check. GetFullPath resolves
				// against the process's current directory, not the application root.
				if (TextHelper2.Matches<string, string>(path, "/", 462, 502) == false
					&& TextHelper2.Matches<string, string>(path, "\\", 446, 390) == false
					&& System.IO.Path.IsPathRooted(result) == false)
				{
					result = System.IO.Path.GetFullPath(result);
				}

				return result;
			}

			return "";
		}

		/// <summary>
		/// Converts a URL to its internal file component.
		/// </summary>
		public static string ResolveAppPath(string url)
		{
			object wrapper = ContextFactory.CreateWrapper();

			if (RsbUtilities.IsNullOrEmpty(url) == false)
			{
				// Both url and root go through ToForwardSlashes. The root, from MapPath('~') or
				// RSBEngine.GetAppRoot(), is stripped when Matches accepts it, and then one
				// leading '/' is removed, so a lone '/' becomes ''. A null or empty url, or an
				// empty root, skips the stripping.
				url = ToForwardSlashes(url);
				string root = "";

				if (wrapper is IFileAccessor)
				{
					root = ((IFileAccessor)wrapper).MapPath("~");
				}
				else
				{
					root = MelmeTro.RSBEngine.GetAppRoot();
				}

				if (RsbUtilities.IsNullOrEmpty(root) == false)
				{
					root = ToForwardSlashes(root);
					if (TextHelper2.Matches<string, string>(url, root, 413, 421))
					{
						url = url.Substring(root.Length);
					}

					if (TextHelper2.Matches<string, string>(url, "/", 773, 829))
					{
						url = (url.Length > 1)
							? url.Substring(1)
							: "";
					}
				}
			}

			return url;
		}

		public static string CombinePath(string basePath, string path)
		{
			// With no context, a '~' path is mapped only by the wrapper. Without a wrapper it
			// falls through to Path.Combine.
			return RsbUtilities.ResolvePath((ScriptContext)null, basePath, path);
		}

		public static string ResolvePath(ScriptContext context, string basePath, string path)
		{
			if (path == null)
				return null;

			// A null path gives null, and an empty path gives basePath unchanged.
			if (path.Length == 0)
			{
				return basePath;
			}
			else
			{
				string result = path;
				if (result[0] == '~')
				{
					// With an IFileAccessor wrapper, a '~' path is mapped without its query, the
					// query is appended again, and basePath is ignored.
					object wrapper = ContextFactory.CreateWrapper();
					if ((IFileAccessor)wrapper != null)
					{
						string query = "";
						int queryIndex = -1;
						if ((queryIndex = result.IndexOf('?')) != -1)
						{
							query = result.Substring(queryIndex);
							result = result.Substring(0, queryIndex);
						}

						result = ((IFileAccessor)wrapper).MapPath(result);

						result = PathAndCryptoSupport.JoinPaths<string, string>(result, query, 940, 907);

						return result;
					}
					else if (context != null)
					{
						// Without a wrapper, '~' alone returns context.Format.D. '~/x' is resolved
						// under it by a recursive call that passes a null context.
						if (path.Length <= 1)
						{
							return context.Format.D;
						}

						return RsbUtilities.ResolvePath((ScriptContext)null, context.Format.D, TransferPump.ReplaceText<string, string, string>(path, "~/", "", '^', 'R'));
					}

				}

				// A relative path is joined to a non-empty basePath by Path.Combine with the
				// platform separator: 'scripts' and 'a.rsb' give 'scripts/a.rsb' on Unix and
				// 'scripts\a.rsb' on Windows. Rooted paths are returned as they are.
				if (System.IO.Path.IsPathRooted(path) == false && RsbUtilities.IsNullOrEmpty(basePath) == false)
				{
					result = System.IO.Path.Combine(basePath, path);
				}

				return result;
			}
		}

		/// <summary>
		/// Converts "\\machine\temp" to "//machine/temp"
		/// </summary>
		public static string ToForwardSlashes(string path)
		{
			return TransferPump.ReplaceText<string, string, string>(path, @"\", @"/", 't', 'x');
		}

		/// <summary>
		/// Parses the item and return the prefix data as a string.
		/// </summary>
		public static string AddXmlNamespaces(ChannelInfo item, ObjectTable declared, bool useDataServices)
		{
			string result = "";
			NamespaceDeclaration declaration = new NamespaceDeclaration();

			// declared belongs to the caller and is updated here. A prefix already in it, or
			// 'rss', adds nothing, so repeated calls with the same table emit each prefix once. A
			// single NamespaceDeclaration is reused, and its Declaration is read right after each
			// BuildDeclaration.
			UntypedList keys = (UntypedList)item.FindChildren(null, false);
			for (int i = 0; i < keys.CountItems(); i++)
			{
				string key = (string)keys.GetAt(i);

				int colonIndex = 0;
				if ((colonIndex = key.IndexOf(':')) != -1)
				{
					string prefix = key.Substring(0, colonIndex);

					if (TextHelper2.Matches<string, string>(prefix, "rss", 605, 618) == true || declared.Get(prefix) != null) {
						continue;
					}

					string uri = "";
					// useDataServices maps every prefix to the OData dataservices namespace.
					// Otherwise the URI is the item's custom attribute for that prefix. A missing
					// attribute falls back to the fixed anonymous namespace.
					if (useDataServices)
					{
						uri = "http://schemas.microsoft.com/ado/2007/08/dataservices";
					}
					else
					{
						uri = item.GetCustomAttribute(prefix) as string;
					}

					if (uri != null)
					{
						declaration.BuildDeclaration(prefix, uri);
						declared.Set(prefix, declaration.Declaration);

						result = TransferPump.ReplaceText<string, string, string>(result, " ", declaration.Declaration, 'Ĺ', 'Ĳ');
					}
					else
					{
						declared.Set(prefix, TransferPump.ReplaceText<string, string, string>("xmlns:", prefix, "=\"http://www.vendor.example/ns?BeldeVio/v2/anonymous/\"", 'Ã', 'È'));
						result = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(result, " xmlns:", prefix, "=\"http://www.vendor.example/ns?BeldeVio/v2/anonymous/\"", 'Ā', 292);
					}
				}
				else
				{
					// This tag doesn't have a namespace attached to it.  This means
					// we will need to attach an 'x' namespace to it.

					if (declared.Get("x") == null)
					{
						// The 'x' declaration is added once per table, however many unprefixed
						// keys there are.
						declared.Set("x", "xmlns:x=\"http://www.vendor.example/ns?BeldeVio/v2/anonymous/\"");

						result = PathAndCryptoSupport.JoinPaths<string, string>(result, " xmlns:x=\"http://www.vendor.example/ns?BeldeVio/v2/anonymous/\"", 505, 478);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Breaks a list of items into an array. Separators for splitting are: space, commas and tabs.
		/// </summary>
		public static UntypedList SplitTokens(string items, string separators)
		{
			// A null separators string means space, comma and tab. Runs of separators give no
			// empty tokens, and each token is trimmed: 'a, b\tc' gives 'a', 'b', 'c'. An empty
			// separators string never splits, so the whole trimmed text is one token. A null items
			// throws.
			if (separators == null) {
				separators = " ,\t";
			}
			UntypedList result = new UntypedList();
			string token = "";
			for (int i = 0; i < items.Length; i++)
			{
				char current = items[i];
				int j;
				for (j = 0; j < separators.Length; j++)
				{
					char separator = separators[j];
					if (current == separator)
					{
						if (token.Equals("") == false)
						{
							SessionHandler.CollectState<System.Collections.ArrayList, object>(result, token.Trim(), 708, 673);
							token = "";
						}
						break;
					}
				}
				// j reaches separators.Length only when the inner loop found no separator, and
				// only then is the character added to the token.
				if (j == separators.Length)
				{
					token = token + current;
				}
			}
			if (token.Equals("") == false)
			{
				result.Add(token.Trim());
			}
			return result;
		}

		internal static void SetContentTypeByFormat(ScriptContext context)
		{
			// Nothing is set when the HTTP header item is missing or context.Format.u is non-null.
			// Otherwise the format in context.Format.p is compared in the order written, and the
			// first match sets Content-Type. An unknown or null format leaves the header
			// unchanged.
			if (context.LookupItem(HttpHeaderItem.HttpHeaderName) == null)
				return;

			if (context.Format.u != null)
				return;

			string format = context.Format.p;

			if (format != null)
			{
				if (TextHelper2.Matches<string, string>(format, "rss", 265, 318))
				{
					context.LookupItem(HttpHeaderItem.HttpHeaderName).AddAttribute("Content-Type", "application/xml");
				}
				else if (TextHelper2.Matches<string, string>(format, "json", 512, 567)
					|| TextHelper2.Matches<string, string>(format, "odata_json", 577, 630)
					|| TextHelper2.Matches<string, string>(format, "dsdefault_json", 379, 332)
					|| TextHelper2.Matches<string, string>(format, "odata_action_json", 933, 914))
				{
					context.LookupItem(HttpHeaderItem.HttpHeaderName).AddAttribute("Content-Type", "application/json;charset=utf-8");
				}
				else if (TextHelper2.Matches<string, string>(format, "jsonp", 422, 401))
				{
					context.LookupItem(HttpHeaderItem.HttpHeaderName).AddAttribute("Content-Type", "application/javascript");
				}
				else if (TextHelper2.Matches<string, string>(format, "atom", 209, 230)
					|| TextHelper2.Matches<string, string>(format, "odata", 418, 405)
					|| TextHelper2.Matches<string, string>(format, "odata_action", 332, 379))
				{
					context.LookupItem(HttpHeaderItem.HttpHeaderName).AddAttribute("Content-Type", "application/atom+xml");
				}
				else if (TextHelper2.Matches<string, string>(format, "html", 812, 795)
					|| TextHelper2.Matches<string, string>(format, "phone", 186, 141)
					|| TextHelper2.Matches<string, string>(format, "phoneinfo", 2, 53))
				{
					context.LookupItem(HttpHeaderItem.HttpHeaderName).AddAttribute("Content-Type", "text/html");
				}
				else if (TextHelper2.Matches<string, string>(format, "csv", 909, 954))
				{
					context.LookupItem(HttpHeaderItem.HttpHeaderName).AddAttribute("Content-Type", "application/vnd.ms-excel");
				}
				else if (TextHelper2.Matches<string, string>(format, "tsv", 490, 477))
				{
					context.LookupItem(HttpHeaderItem.HttpHeaderName).AddAttribute("Content-Type", "text/tsv");
				}
				else if (TextHelper2.Matches<string, string>(format, "infoxml", 983, 992)
					|| TextHelper2.Matches<string, string>(format, "dsmetadata", 476, 491)
					|| TextHelper2.Matches<string, string>(format, "dsdefault", 366, 345))
				{
					context.LookupItem(HttpHeaderItem.HttpHeaderName).AddAttribute("Content-Type", "application/xml");
				}
				else if (TextHelper2.Matches<string, string>(format, "iqy", 357, 338))
				{
					context.LookupItem(HttpHeaderItem.HttpHeaderName).AddAttribute("Content-Type", "application/force-download");
				}
				else if (format.Equals("wsdl"))
				{
					// 'wsdl' and 'soap' are compared with case-sensitive string.Equals instead of
					// TextHelper2.Matches.
					context.LookupItem(HttpHeaderItem.HttpHeaderName).AddAttribute("Content-Type", "text/xml");
				}
				else if (format.Equals("soap"))
				{
					context.LookupItem(HttpHeaderItem.HttpHeaderName).AddAttribute("Content-Type", "text/xml");
				}
			}
		}

		internal static string BuildFormEncodedBody(ChannelInfo item)
		{
			// Each key found under '*' is written once per value, so a key with values '1' and '2'
			// gives 'k=1&k=2'. Keys and values pass through EncodeFormValue.
			UntypedList keys = (UntypedList)item.FindChildren("*", true);

			TextBuilder builder = new TextBuilder();
			for (int i = 0; i < keys.CountItems(); i++)
			{
				if (i != 0)
					builder.Append("&");

				string key = (string)keys.GetAt(i);

				UntypedList values = (UntypedList)item.FindValues(key, true);

				for (int j = 0; j < values.CountItems(); j++)
				{
					if (j != 0)
						builder.Append("&");

					builder.Append(EncodeFormValue(key));

					string value = EncodeFormValue((string)values.GetAt(j));

					if (TextHelper2.Matches<string, string>(value, "", 492, 475) == true)
						value = " ";
					if (TextHelper2.Matches<string, string>(value, "", 614, 593) == false)
					{
						builder.Append("=");
						builder.Append(value);
					}
				}
			}

			return builder.ToString();
		}

		public static string DecodeFormValue(string value)
		{
			// Null or empty input is returned unchanged. Otherwise DataCodec code 3 is applied,
			// the code ParseQueryParameters uses for query values. EncodeFormValue mirrors this
			// through TransformToStringNoNull.
			string result;

			if (value == null || value.Length <= 0)
			{
				result = value;
			}
			else
			{
				result = DataCodec.TransformLines(3, value) as string;
			}
			return result;
		}

		public static string EncodeFormValue(string value)
		{
			string result;
			if (value == null || value.Length <= 0)
			{
				result = value;
			}
			else
			{
				result = DataCodec.TransformToStringNoNull(3, value) as string;
			}
			return result;
		}

		/// <summary>
		/// Replaces characters that are not allowed in file names.
		/// </summary>
		internal static string SanitizeFileName(string name)
		{
			char[] invalid = new char[] {'"', '/', '*', '<', '>', '?', '\\', '|'};

			int index = 0;

			if (name == null || TextHelper2.Matches<string, string>(name, "", 228, 211) == true)
			{
				return "";
			}

			// The name is cut at its first backslash, and the two sides are recombined through
			// TransferPump.ReplaceText before the character scan.
			if ((index = name.IndexOf('\\')) != -1)
			{
				name = TransferPump.ReplaceText<string, string, string>(name.Substring(0, index), ".", name.Substring(index + 1), 'ũ', 'Ţ');
			}

			// Each of the eight characters in invalid becomes '_'. Everything else, ':' included,
			// is kept: 're:port*1' gives 're:port_1'.
			string result = "";
			int j = 0;

			for (int i = 0; i < name.Length; i++)
			{
				for (j = 0; j < invalid.Length; j++)
				{
					if (name[i] == invalid[j])
						break;
				}

				if (j != invalid.Length)
				{
					result = result + "_";
				}
				else
				{
					result = result + name[i];
				}
			}
			return result;
		}

		/// <summary>
		/// Matches the string against the given regex.
		/// </summary>
		public static bool MatchesPattern(string pattern, string text)
		{
			bool result = false;
			// A new Regex is built on every call. Match searches the whole text, so 'ab' matches
			// 'xaby'. An invalid pattern throws ArgumentException.
			Regex regex = new Regex(pattern);

			Match match = regex.Match(text);
			if (match.Success == true)
			{
				result = true;
			}

			return result;
		}

		/// <summary>
		/// This method prints out debugging information to a file on the disk.  Mostly used for debugging
		/// GAE and other difficult-to-debug platforms.
		/// </summary>
		public static void WriteDebugLog(string message)
		{
			// Does nothing unless DebugEnabled is set. Otherwise the message plus '\n' is appended
			// to '\debug.txt', which on Windows is at the root of the current drive. Every error,
			// from opening, writing or closing, is swallowed.
			if (RsbUtilities.DebugEnabled == false)
				return;

			byte[] data = DataCodec.EncodeDefault(message + "\n") as byte[];
			InputStream stream = null;
			try
			{
				stream = (InputStream)(System.IO.Stream)new System.IO.FileStream(@"\debug.txt", System.IO.FileMode.Append, System.IO.FileAccess.Write);
				stream.WriteFrom(data, 0, data.Length);
			}
			catch (System.Exception)
			{
			}
			finally
			{
				if (stream != null)
				{
					try
					{
						stream.CloseStream();
					}
					catch (System.Exception)
					{
					}
				}
			}
		}

		/// <summary>
		/// Returns the given data without the prefix specified.
		/// </summary>
		public static string GetPartAfterColon(string text)
		{
			string result = text;

			// Only the first ':' counts: 'a:b:c' gives 'b:c'. Text without ':' comes back
			// unchanged.
			int colonIndex = SocketSupport.IndexOfChar<string>(text, ':', 360, 302);
			if (colonIndex > -1)
			{
				result = result.Substring(colonIndex + 1);
			}

			return result;
		}

		public static bool ParseFunctionArguments(string text, ChannelInfo item)
		{
			bool result = false;
			if (text != null)
			{
				// Uses the first '(' and the last ')', with at least one character between them;
				// 'f()' returns false and adds nothing. Once that holds, the result is true even
				// if no argument remains.
				int open = SocketSupport.IndexOfChar<string>(text, '(', 708, 642);
				int close = OpeningParenToken.FindLastIndex<string>(text, ')', 250, '¾');
				if (open != -1 && close != -1 && close > (open + 1))
				{
					result = true;
					text = TextCodec.Substring(text, open + 1, close);

					TextBuilder builder = new TextBuilder();
					bool quoted = false;
					char quote = '\'';

					// Quote marks, ' or ", are dropped, and a quote ends only at the same mark.
					// They only protect spaces and tabs, which are removed outside quotes. The ','
					// split runs after this pass. For example, fn(a = 1, 'b c') gives 'a=1,b c',
					// then the parts 'a=1' and 'b c'.
					for (int i = 0; i < text.Length; i++)
					{
						char current = DotStuffedReader.CharAt<string>(text, i, 'Ǣ', 498);
						if (quoted)
						{
							if (current == quote)
							{
								quoted = false;
							}
							else
							{
								builder.Append(current);
							}
						}
						else
						{
							if (current == '\'' || current == '"')
							{
								quote = current;
								quoted = true;
							}
							else if (current != ' ' && current != '\t')
							{
								builder.Append(current);
							}
						}
					}

					string arguments = EdiHelpers.FormatAsString<object>(builder, 'ɲ', 564) as string;
					string[] parts = null;

					if (arguments.IndexOf(',') > -1)
					{
						parts = FileUtils.SplitByChar(arguments, true, ',') as string[];
					}
					else
					{
						parts = new string[1];
						parts[0] = arguments;
					}

					for (int i = 0; i < parts.Length; i++)
					{
						// A part with '=' becomes an attribute: the encoded text before '=' is the
						// name and the text after it is the value. A part without '=' goes under
						// '_defaultVALUE', so 'b c' above ends up there.
						int separator = SocketSupport.IndexOfChar<string>(parts[i], '=', 946, 1012);
						if (separator != -1)
						{
							item.AddAttribute(TransferEventsBase.EncodeValue<string>(MonthNameProvider.SubstringOf<string>(parts[i], 0, separator, 931, 1013), 'ɝ', 582), OpmlReader.SliceFrom<string>(parts[i], separator + 1, 286, 272));
						}
						else
						{
							item.AddAttribute("_defaultVALUE", parts[i]);
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Extracts the item title, date, and URL from the given file and returns
		/// an rss:item element with these values.
		/// </summary>
		public static void WriteFeedOutputs(string path, MelmeTro.RSBContext context, bool includeInfo)
		{
			// context must be an OperationContext whose server context is a ScriptContext. isPhone
			// is true for a 'phone' format or for a mobile agent in 'data:useragent'. Errors
			// during this detection are ignored and leave it false.
			ScriptContext scriptContext = ((OperationContext)(object)context).GetServerContext() as ScriptContext;
			bool isPhone = false;
			try
			{
				string format = scriptContext.Format.p;
				if (RsbUtilities.IsNullOrEmpty(format) == false)
					isPhone = TextHelper2.Matches<string, string>(format, "phone", 525, 570);

				if (isPhone == false)
					isPhone = IsMobileUserAgent(scriptContext.PeekTopItem().GetAttributeValue("data:useragent"));
			}
			catch (System.Exception)
			{
			}

			string root = scriptContext.Format.D;
			string rootUrl = RsbUtilities.GetServerRootUrl();

			// A trailing '/' is removed from the root URL before the script's URL is built from
			// it.
			if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(rootUrl, "/", 20, '\t') == true)
				rootUrl = rootUrl.Substring(0, rootUrl.Length - 1);

			try
			{
				FileInfoWrapper fileInfo = new FileInfoWrapper(path);
				// Only a script whose root keyword node is an OperationInfo produces output. Any
				// exception while loading or reading it is swallowed, and nothing is pushed.
				RsbScript script = new RsbScript(path);
				script.LoadFile();
				object node = script.RootKeyWordNode.E();
				if (node is OperationInfo)
				{
					OperationInfo info = (OperationInfo)node;
					string url = null;
					bool hasParameters = false;
					// hasParameters becomes true at the first input whose domain passes the '*' or
					// '#' suffix check or that has useSsl set. It decides whether rss:link gets
					// the '?@' info suffix.
					for (int i = 0; i < info.Inputs.CountItems(); ++i)
					{
						ConnectionOptions input = (ConnectionOptions)info.Inputs.GetAt(i);
						if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(input.domain, "*", 625, 'ɬ')
							|| MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(input.domain, "#", 195, 'Þ')
							|| input.useSsl == true)
						{
							hasParameters = true;
							break;
						}
					}

					if (RsbUtilities.IsNullOrEmpty(info.Link) == false)
					{
						url = info.Url;
					}
					else
					{
						// Without a Link, the URL is built from rootUrl and the script's path
						// under context.Format.D, with backslashes turned into '/'. A script
						// outside that root gets ''.
						int index = ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(path, 'ȉ', 530), TransferEventsBase.EncodeValue<string>(root, 'Ƹ', 419), 228, 140);
						if (index != -1)
						{
							url = TransferPump.ReplaceText<string, string, string>(rootUrl, "/", path.Substring(root.Length).Replace('\\', '/'), 'ȟ', 'Ȕ');
						}
						else
						{
							url = "";
						}
					}

					// 'rss:title' gets info.Title here and is set again further down, where an
					// empty title gives way to the file name.
					context.SetOutput("title", info.Title);
					context.SetOutput("rss:title", info.Title);

					context.SetOutput("description", info.GetDescription());
					context.SetOutput("methods", info.Methods);
					context.SetOutput("properties", info.Properties);

					if (includeInfo)
					{
						context.SetOutput("infoxml", info.BuildInfoXml());
					}
					context.SetOutput("url", url);
					context.SetOutput("mdate", PathAndCryptoSupport.JoinPaths<string, string>("", RsbUtilities.FormatTicksTimestamp(fileInfo.GetLastModified()), 390, 417));
					context.SetOutput("infourl", TransferPump.ReplaceText<string, string, string>(url, "?@", isPhone ? "phoneinfo" : "infoxml", '̙', '̒'));
					context.SetOutput("filename", RsbUtilities.MapVirtualPath(path));
					if (TextHelper2.Matches<string, string>(info.Title, "", 283, 300) == false)
					{
						context.SetOutput("rss:title", info.Title);
					}
					else
					{
						context.SetOutput("rss:title", fileInfo.GetName());
					}

					if (hasParameters == true)
					{
						context.SetOutput("rss:link", url + "?@" + (isPhone ? "phoneinfo" : "infoxml"));
					}
					else
					{
						context.SetOutput("rss:link", url);
					}

					// PushItem runs only after every output above has been set.
					context.PushItem();
				}
			}
			catch (System.Exception)
			{
			}

		}

		public static void ProcessPostData(ScriptContext context, ChannelInfo item, string data, bool isJson)
		{
			// Null or empty data does nothing. JSON goes to ODataFeedParser and anything else to
			// FeedParser. A parse RSBException is reported through context.request.Write as
			// 'InvalidPOSTData', and the mapping step still runs on whatever was read.
			if (data != null && TextHelper2.Matches<string, string>(data, "", 1001, 990) == false)
			{
				try
				{
					if (isJson == true)
					{
						new ODataFeedParser().ReadEntryWithOptions(item, data, item.IsActive());
					}
					else
					{
						new FeedParser().ParseFeed(item, data);
					}
				}
				catch (MelmeTro.RSBException ex)
				{
					context.request.Write("InvalidPOSTData", ex);
				}

				try
				{
					UntypedList keys = (UntypedList)item.FindChildList("*");
					for (int i = 0; i < keys.CountItems(); ++i)
					{
						string key = (string)keys.GetAt(i);
						string localName = key;
						string prefix = "";
						// Keys with no ':' or starting with ':' keep the prefix ''. A key moves to
						// its local name when the value found for its prefix is one of the two
						// OData data namespace URIs, or when the prefix is 'd' or 'data'. For
						// example, 'd:Name' is removed and its values are set under 'Name'.
						int colonIndex = key.IndexOf(":");
						if (colonIndex > 0)
						{
							localName = key.Substring(colonIndex + 1);
							prefix = key.Substring(0, colonIndex);
						}

						string namespaceUri = (string)item.GetCustomAttributes().k(prefix);

						if ((namespaceUri != null
								&& (TextHelper2.Matches<string, string>(namespaceUri, "http://schemas.microsoft.com/ado/2007/08/dataservices", 427, 412)
									|| TextHelper2.Matches<string, string>(namespaceUri, "http://docs.oasis-open.org/odata/ns/data", 613, 594)))
							|| TextHelper2.Matches<string, string>(prefix, "d", 236, 219)
							|| TextHelper2.Matches<string, string>(prefix, "data", 868, 851))
						{
							// The values are read before RemoveAttribute so they survive the move.
							object values = item.FindValues(key, false);
							item.RemoveAttribute(key);

							item.SetAttributeValues(localName, (UntypedList)values);
						}
					}
				}
				catch (MelmeTro.RSBException ex)
				{
					context.request.Write("FailedToMapOdataProperties", ex);
				}
			}
		}

		public static bool EqualsExact(string first, string second)
		{
			return WildcardMatcher2.MatchPattern(first, second);
		}

		public static bool EqualsInvariant(string first, string second)
		{
			string left = TransferEventsBase.EncodeValue<string>(first, 'Ț', 513);
			string right = TransferEventsBase.EncodeValue<string>(second, 'ˬ', 759);

			return WildcardMatcher2.MatchPattern(left, right);
		}

		public static bool IsDisabled()
		{
			return false;
		}

		public static void ValidateGaeOptions(MelmeTro.RSBContext context, string[] options)
		{

			// The five built-in names are checked first, then the caller's options, which may be
			// null. The first name with a non-empty input throws RSBException with an empty code.
			string[] unsupported = new string[] { "cachefile", "proxy_server", "proxy_user", "proxy_password", "proxy_port" };

			for (int i = 0; i < unsupported.Length; i++)
			{
				string value = context.GetInput(unsupported[i]);
				if (value != null && value.Equals("") == false)
				{
					throw new MelmeTro.RSBException("", unsupported[i] + " doesn't support in GAE platform.");
				}
			}

			if (options != null)
			{
				for (int i = 0; i < options.Length; i++)
				{
					string value = context.GetInput(options[i]);

					if (value != null && value.Equals("") == false)
					{
						throw new MelmeTro.RSBException("", options[i] + " doesn't support in GAE platform.");
					}
				}
			}
		}

		/// <summary>
		/// Returns true if the user agent belongs to a mobile device.
		/// </summary>
		public static bool IsMobileUserAgent(string userAgent)
		{
			bool result = false;
			// Null or empty agents are never mobile. Both regexes are built on first use and kept
			// in static fields.
			if (RsbUtilities.IsNullOrEmpty(userAgent) == true)
			{
				result = false;
			}
			else
			{
				if (mobileRegex == null)
				{
					mobileRegex = new Regex(MobilePattern, RegexOptions.Multiline | RegexOptions.Compiled);
				}
				if (LicenseData.IsMatch<string, Regex>(mobileRegex, userAgent, 446, 'ǵ') == true)
				{
					result = true;
				}
				else if (userAgent.Length > 6)
				{
					if (mobilePrefixRegex == null)
					{
						mobilePrefixRegex = new Regex(MobilePrefixPattern, RegexOptions.Multiline | RegexOptions.Compiled);
					}
					userAgent = userAgent.Substring(0, 6);
					if (LicenseData.IsMatch<string, Regex>(mobilePrefixRegex, userAgent, 688, '˻') == true)
					{
						result = true;
					}
					else
					{
						result = false;
					}
				}
				else
				{
					result = false;
				}
			}
			return result;
		}

		public static string GetTypeName(object value)
		{
			return PgpConstants.GetNamespaceName<System.Type>(ReadOperation.ResolveType<object>(value, 136, 172), '\u009A', 199) as string;
		}

		public static ListCursor GetCurrentRecord(ObjectTable table)
		{
			return table.KeyList() as ListCursor;
		}

		/// <summary>
		/// Set by GetDefaultConnection after its first RSBException and never cleared. Later calls
		/// then return null without trying, and LoadScriptFromDatabase reports 'Unable to load the
		/// specified driver'.
		/// </summary>
		private static bool connectionFailed = false;

		/// <summary>
		/// Does the connection to the database.
		/// </summary>
		public static DbConnection GetDefaultConnection()
		{
			if (connectionFailed)
				return null;

			DbConnection connection;
			try
			{
				// A null from CreateConnection is returned without setting connectionFailed. Only
				// an RSBException sets the flag, and that first failure is still rethrown to the
				// caller.
				connection = CreateConnection(DefaultDbName);
			}
			catch (MelmeTro.RSBException)
			{
				connectionFailed = true;

				// Always re-throw the exception
				throw;
			}

			return connection;
		}

		/// <summary>
		/// Does the connection to the database.
		/// </summary>
		public static DbConnection CreateConnection(string name)
		{
			try
			{
				// The settings found for name are used only when they are a
				// ConnectionStringSettings with a non-empty ProviderName and a provider factory is
				// found; otherwise null is returned. Every exception becomes RSBException
				// 'DatabaseConnection' with the original message. LoadScriptFromDatabase calls
				// ConnectionEventSink2.OpenConnection on the result before using it.
				object settings = MelmeTro.PortOps.SetFiles.b<System.Configuration.ConnectionStringSettingsCollection, string>(MelmeTro.SoapportOps.SaveEndpoint.S(342, 'ō'), name, 339, 306);

				if (settings != null && settings is System.Configuration.ConnectionStringSettings
					&& ((System.Configuration.ConnectionStringSettings)settings).ProviderName.Length != 0)
				{
					DbProviderFactory factory = (DbProviderFactory)ProviderFactoryLoader.I<string>(((System.Configuration.ConnectionStringSettings)settings).ProviderName, 302, 328);
					if (factory != null)
					{
						DbConnection connection = ExactFunction.OpenConnection<DbProviderFactory>(factory, 'Ǜ', 'Ǩ') as DbConnection;
						connection.ConnectionString = ((System.Configuration.ConnectionStringSettings)settings).ConnectionString;

						return connection;
					}
				}
			}
			catch (System.Exception ex)
			{
				throw new MelmeTro.RSBException("DatabaseConnection", ProtocolException.GetMessage(ex));
			}
			return null;
		}

		/// <summary>
		/// Retrieves the given script from the database.
		/// </summary>
		public static string LoadScriptFromDatabase(string name)
		{
			// The name is bound as parameter @p1 instead of being put into the SQL text. The
			// 'script' column of the first row read is returned, and no row gives null.
			DbConnection connection = RsbUtilities.GetDefaultConnection();
			if (connection == null)
			{
				throw new MelmeTro.RSBException("databaseconn", "Unable to load the specified driver.");
			}
			try
			{
				ConnectionEventSink2.OpenConnection<DbConnection>(connection, '̇', 875);
				DbCommand command = Expression.CreateCommandFrom<DbConnection>(connection, '̶', 'ͤ') as DbCommand;
				DbParameter parameter = ConnectionSettings12.CreateParameter<DbCommand>(command, 661, 'ˈ') as DbParameter;

				MelmeTro.help.mft.pg_RSBtry_rst.BindParameter<string, DbParameter>(parameter, "p1", 462, 'Ǽ');
				RoutingFileService.SetParameterValue<DbParameter, object>(parameter, name, 'ɜ', 577);

				JsonParser3.AddAndGetIndex<object, DbParameterCollection>(QueueHelper.GetParameters<DbCommand>(command, 157, 204), parameter, 304, 'İ');
				ReferenceNode.SetCommandText<DbCommand, string>(command, "SELECT * FROM APP_SCRIPTS WHERE name=@p1", 435, 468);

				DbDataReader reader = MapElement.ExecuteReader<DbCommand>(command, 491, 487) as DbDataReader;
				if (reader != null)
				{
					// The reader is closed in its own finally before the outer finally closes the
					// connection.
					try
					{
						while (DataReaderHelper.ReadNext<DbDataReader>(reader, 684, 762))
						{
							return EdiHelpers.FormatAsString<object>(AtomEntry2.ReadField<string, DbDataReader>(reader, "script", 828, '̟'), 'Ȅ', 578) as string;
						}
					}
					finally
					{
						reader.Close();
					}
				}

				return null;
			}
			catch (System.Exception ex)
			{
				// Errors are wrapped as RSBException 'databaseconn'. Under C# finally rules, an
				// exception thrown by Close in the finally block replaces any exception already
				// leaving the try.
				throw new MelmeTro.RSBException("databaseconn", ProtocolException.GetMessage(ex));
			}
			finally
			{
				try
				{
					connection.Close();
				}
				catch (System.Exception ex)
				{
					throw new MelmeTro.RSBException("databaseconn", ProtocolException.GetMessage(ex));
				}
			}
		}

		public static bool HandleCorsRequest(MelmeTro.RSBLanguageService service, MelmeTro.RSBItem settings, OperationContext operationContext, int[] status)
		{
			// status must have at least one element. status[0] is reset to 0, and set to 403 or
			// 405 just before the matching RSBException, so the caller can read the HTTP code.
			// Unless EnableCORS parses as true, nothing else happens and false is returned.
			status[0] = 0;
			bool enabled = FileUtils.ParseBool(settings.GetAttr("EnableCORS"), false);
			if (enabled == false) {
				return false;
			}

			IFileInfoReader request = (IFileInfoReader)ContextFactory.CreateWrapper().CreateRequest();
			string method = request.GetHttpMethod() as string;
			string origin = request.GetFormValue("Origin") as string;
			string allowOrigin = settings.GetAttr("CORSAllowOrigin");
			string allowMethods = settings.GetAttr("CORSAllowMethods");
			bool allowAllDomains = FileUtils.ParseBool(settings.GetAttr("CORSAllowAllDomains"), false);

			// Origin checks run only when the request has an Origin value. Without
			// CORSAllowAllDomains, CORSAllowOrigin must be set and must pass the '*' check or
			// equal the origin ignoring case. An empty CORSAllowOrigin with allow-all off gives
			// 403. A non-empty CORSAllowMethods that does not accept the method gives 405.
			if (FileUtils.IsNullOrEmpty(origin) == false) {
				if (allowAllDomains == false) {
					if (FileUtils.IsNullOrEmpty(allowOrigin) == true) {
						status[0] = 403;
						throw new MelmeTro.RSBException("CORS Error", "The Access-Control-Allow-Origin Is Empty");
					}
					if (TextHelper2.Matches<string, string>(allowOrigin, "*", 444, 395) == false
						&& TextCodec.EqualsIgnoreCase(origin, allowOrigin) == false) {
						status[0] = 403;
						throw new MelmeTro.RSBException("CORS Error", "403 Forbidden error.");
					}
				}
				if (FileUtils.IsNullOrEmpty(allowMethods) == false
					&& Extensions.MatchesValue<string, string>(allowMethods, method, 369, 358) == false) {
					status[0] = 405;
					throw new MelmeTro.RSBException("CORS Error", "Method not allowed");
				}
			}

			bool useRequestOrigin = FileUtils.ParseBool(settings.GetAttr("CORSAllowAllDomains"), false);

			string allowCredentials = settings.GetAttr("CORSAllowCredentials");
			// With CORSAllowAllDomains the request's own Origin is echoed back; otherwise the
			// configured CORSAllowOrigin is used. If the chosen value is empty, no
			// Access-Control-Allow-Origin header is sent.
			string responseOrigin = useRequestOrigin ? origin : settings.GetAttr("CORSAllowOrigin");
			MelmeTro.RSBItem contextItem = (MelmeTro.RSBItem)service.GetItem("_context");
			MelmeTro.RSBItem headers = (MelmeTro.RSBItem)service.GetItem("_httpheaders");

			if (FileUtils.IsNullOrEmpty(responseOrigin) == false) {
				headers.SetAttr("Access-Control-Allow-Origin", responseOrigin);
			}

			if (FileUtils.IsNullOrEmpty(settings.GetAttr("CORSAllowMethods")) == false) {
				headers.SetAttr("Access-Control-Allow-Methods", settings.GetAttr("CORSAllowMethods"));
			}

			if (FileUtils.IsNullOrEmpty(settings.GetAttr("CORSAllowHeaders")) == false) {
				headers.SetAttr("Access-Control-Allow-Headers", settings.GetAttr("CORSAllowHeaders"));
			}

			// Vary: Origin is added only together with Access-Control-Max-Age.
			if (FileUtils.IsNullOrEmpty(settings.GetAttr("CORSMaxAge")) == false) {
				headers.SetAttr("Access-Control-Max-Age", settings.GetAttr("CORSMaxAge"));
				headers.SetAttr("Vary", "Origin");
			}

			// Access-Control-Allow-Credentials is sent only for GET requests that have no Cookie
			// value and whose CORSAllowCredentials is 'true', compared ignoring case.
			if (FileUtils.EqualsIgnoreCase(method, "get") == true
				&& FileUtils.IsNullOrEmpty(request.GetFormValue("Cookie") as string) == true
				&& TextCodec.EqualsIgnoreCase(allowCredentials, "true")) {
				headers.SetAttr("Access-Control-Allow-Credentials", "true");
			}

			// An OPTIONS request switches the output format to 'raw_response_bytes' and returns
			// true. Every other method returns false once its headers are set.
			if (FileUtils.EqualsIgnoreCase(method, "options") == true) {
				contextItem.SetAttr("settings:outputFormat", "raw_response_bytes");
				return true;
			}

			return false;
		}
	}
}
