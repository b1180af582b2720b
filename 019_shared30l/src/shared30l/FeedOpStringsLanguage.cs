/*
 * Runs feed operations that call an input feed and reshape its items: in shuffled order, a slice
 * by position, sorted by attribute keys, or written out to a file. Each Exec stores the context,
 * applies the feed auth and proxy inputs, then passes itself as the callback to ctx.Call so that
 * FireItem receives every item of the feed. Random and Sort buffer copies of the items and push
 * them only after Call returns, while Range pushes during the callback. Proxy settings are
 * restored in a finally block. Helper classes compare sort and join values and pull plain text out
 * of XML input.
 */
using MelmeTro;

namespace shared30l {
	/// <summary>
	/// Asynchronous call state that buffers copies of fired items and registers credentials from
	/// prefixed context inputs before running the base invocation.
	/// </summary>
	internal sealed class AuthenticatedFeedCall : MelmeTro.FeedOps.AsyncState {
		public StringList itemBuffer = new StringList();
		private string inputPrefix;
		/// <summary>
		/// ContextUsed and OriginalContext start as the same context; Invoke reads inputs from
		/// OriginalContext and takes its session from ContextUsed.
		/// </summary>
		internal AuthenticatedFeedCall(RSBContext context, string feed, string prefix) {
			ContextUsed = OriginalContext = context; Feed = feed; inputPrefix = prefix;
		}
		public override void FireItem(RSBItem item) {
			// A failed CopyFrom is swallowed, so a partly filled copy is still added to itemBuffer
			// rather than the item being dropped.
			RSBItem copy = ContextUsed.CreateItem();
			try {
				copy.CopyFrom(item);}
			catch (RSBException) {}
			Asn1Object.AddOrIndexOf(itemBuffer, copy, 809, 805);
		}
		public override void Invoke() {
			string user, password, auth;
			NativeInteropHelpers credentials;
			QuerySession session;
			RSBContext lockTarget;
			// Pairs with the Monitor.Exit in the finally block on the same object, so the input
			// reads and the registration run while OriginalContext is held.
			StreamHelpers.LockObject(lockTarget = OriginalContext, 115, 114);
			try {
				// The input names combine inputPrefix with "user", "password" and "auth", so one
				// context can hold credentials for several calls under different prefixes.
				user = OriginalContext.GetInput(CryptoParameters.ConcatStrings(inputPrefix, "user", 297, 310));
				password = OriginalContext.GetInput(CryptoParameters.ConcatStrings(inputPrefix, "password", 596, 587));
				auth = OriginalContext.GetInput(CryptoParameters.ConcatStrings(inputPrefix, "auth", 733, 706));
				// Credentials are registered only when all three inputs are present; if any one is
				// missing, nothing is registered and the call still proceeds to base.Invoke.
				if (user != null) {
					if (password != null) {
						if (auth != null) {
							credentials = new NativeInteropHelpers();
							credentials.Password = user;
							credentials.StoreLocation = password;
							credentials.SubjectName = Feed;
							// "basic" sets Handle 0 and "digest" sets Handle 1, both compared
							// case-insensitively; any other auth value leaves Handle at its
							// default but is still registered.
							if (StringChecks.EqualsIgnoreCase(auth, "basic", 526, 621))
								credentials.Handle = 0;
							else {
								if (StringChecks.EqualsIgnoreCase(auth, "digest", 835, 800))
									credentials.Handle = 1;
							}
							session = ((RssScriptContext) (object) ContextUsed).GetContext();
							session.AddRegistration(credentials);}
					}
				}
			}
			finally {
				System.Threading.Monitor.Exit(lockTarget);
			}
			// Runs after the finally block, so the base invocation happens outside the section
			// guarded on OriginalContext.
			base.Invoke();
		}

		/// <summary>
		/// Returns the session's Count; the two int arguments are not read.
		/// </summary>
		internal static int SessionItemCount(System.Web.SessionState.HttpSessionState session, int key1, int key2) {
			return session.Count;
		}
	}

}
namespace MelmeTro.FeedOps {
	/// <summary>
	/// Emits all items of a feed in shuffled order by buffering them first and then drawing them
	/// out one at a time.
	/// </summary>
	public class Random: FeedOp , RSBOperation, RSBCallback {
		internal shared30l.FeedList itemCollector = new shared30l.FeedList();
		private System.Random random = new System.Random();
		public string Info() {
			string info;
			string[] parts = new string[6] {"<rsb:info desc='Returns the items of a feed in a random order.'>", Core.FEEDNS, FeedOp.HTTP_INFO, FeedOp.PROXY_INFO, FeedOp.NO_LOCAL, "<input name=feed desc='The url of the input feed.' required='true'/><output name='*:*' desc='Attributes from the feeds specified.'/></rsb:info>"};
			// Joins the six fragments into the rsb:info metadata that describes the feed input and
			// the wildcard output.
			info = shared30l.MetadataSection.ConcatStrings(parts, 809, 836);
			return info;
		}
		public void Exec(RSBContext ctx) {
			this.ctx = ctx;
			HttpProxySettings proxy;
			string[] feeds;
			int count, pushed, index;
			RSBItem item;
			// When the flag is set, inputs the operation does not support are rejected before any
			// feed work starts.
			if (shared30l.WebUtils.GetDefaultFlag()) {
				shared30l.WebUtils.RejectUnsupportedInputs(ctx, (string[]) null);
			}
			// Set to null before the try so the finally block can restore settings even if input
			// processing throws before a proxy is read.
			proxy = null;
			try {
				feeds = new string[1];
				FeedOp.ProcessFeedAuthParamInput(ctx);
				proxy = FeedOp.ProcessProxyParamInput(ctx);
				feeds[0] = ctx.GetInput("feed");
				// The local-access check runs only when nolocal equals "true", ignoring case.
				if (shared30l.StringChecks.EqualsIgnoreCase("true", ctx.GetInput("nolocal"), 115, 16)) {
					FeedOp.CheckLocalAccess(feeds);
				}
				// Blocks while the feed is called; FireItem fills itemCollector with copies, and
				// the shuffle starts only once every item has arrived.
				ctx.Call(ctx.GetInput("feed"), ctx.CreateItem(), (RSBCallback) this);
				// The total is fixed once here, so the loop pushes exactly that many items.
				count = itemCollector.GetCount();
				pushed = 0;
				while (pushed < count) {
					// The pool size is re-read on each pass because the item that was just pushed
					// is removed below, so each draw comes from the items that are left.
					index = shared30l.ThrowElement.NextRandom(random, shared30l.TryElement.CountItems(itemCollector, 297, 282), 835, 770);
					item = (RSBItem) itemCollector.GetItem(index);
					ctx.GetOutputItem().CopyFrom(item);
					shared30l.ListHelpers.RemoveItem(itemCollector, item, 674, 748);
					ctx.PushItem();
					pushed++;
				}
			}
			finally {
				FeedOp.RestoreProxySettings(ctx, proxy);
			}
		}
		/// <summary>
		/// Copies the fired item into this operation's context before buffering it, so the buffered
		/// copy holds the item's current attribute values.
		/// </summary>
		public void FireItem(RSBItem item) {
			RSBItem copy = ctx.CreateItem();
			copy.CopyFrom(item);
			shared30l.Asn1Object.AddOrIndexOf(itemCollector, copy, 233, 229);
		}
		internal static void SortList(System.Collections.ArrayList list, int key1, int key2) {
			list.Sort();
		}
		internal static string FormatLong(ref long value, string format, int key1, int key2) {
			return value.ToString(format);
		}
	}

}
namespace MelmeTro.FeedOps {
	/// <summary>
	/// Passes through only the feed items whose zero-based position lies between first and last,
	/// inclusive.
	/// </summary>
	public class Range: FeedOp , RSBOperation, RSBCallback {
		/// <summary>
		/// Inclusive lower bound parsed from the first input.
		/// </summary>
		protected internal long first;
		/// <summary>
		/// Inclusive upper bound; "end" maps it to long.MaxValue, and the value -1 is treated as no
		/// upper bound in FireItem.
		/// </summary>
		protected internal long last;
		/// <summary>
		/// Zero-based position of the next fired item, reset in Exec before the feed is called.
		/// </summary>
		protected internal long pushedItems;
		public string Info() {
			string info;
			string[] parts = new string[6] {"<rsb:info desc='Gets a range of items from a feed.'>", Core.FEEDNS, FeedOp.HTTP_INFO, FeedOp.PROXY_INFO, FeedOp.NO_LOCAL, "<input name=feed desc='The url of the input feed.' required='true'/><input name=first desc='The index of the first item returned (starting from 0).' required=true default='0'/><input name=last desc='The index of the last item returned (starting from 0).' required=true default='end'/><output name='*:*' desc='Attributes from the feeds specified.'/></rsb:info>"};
			info = shared30l.MetadataSection.ConcatStrings(parts, 809, 836);
			return info;
		}
		public void Exec(RSBContext ctx) {
			HttpProxySettings proxy = null;
			string[] feeds;
			string lastInput;
			if (shared30l.WebUtils.GetDefaultFlag()) {
				shared30l.WebUtils.RejectUnsupportedInputs(ctx, (string[]) null);
			}
			this.ctx = ctx;
			try {
				feeds = new string[1];
				feeds[0] = ctx.GetInput("feed");
				if (shared30l.StringChecks.EqualsIgnoreCase("true", ctx.GetInput("nolocal"), 115, 16)) {
					FeedOp.CheckLocalAccess(feeds);
				}
				FeedOp.ProcessFeedAuthParamInput(ctx);
				proxy = FeedOp.ProcessProxyParamInput(ctx);
				first = shared30l.DsaAlgorithm.ParseAsLong(ctx.GetInput("first"), 297, 370);
				lastInput = ctx.GetInput("last");
				// Example: first=2 and last="end" makes last long.MaxValue, so every item from
				// position 2 onward is pushed.
				if (shared30l.StringChecks.EqualsIgnoreCase(lastInput, "end", 596, 567)) {
					last = long.MaxValue;
				}
				else {
					last = shared30l.DsaAlgorithm.ParseAsLong(lastInput, 733, 646);
				}
				// Reset so that position counting starts at zero for this call even if the
				// instance ran before.
				pushedItems = 0;
				ctx.Call(ctx.GetInput("feed"), ctx.CreateItem(), (RSBCallback) this);
			}
			finally {
				FeedOp.RestoreProxySettings(ctx, proxy);
			}
		}
		public void FireItem(RSBItem item) {
			// Example: with first=1 and last=3, the items at positions 0..4 give pushes at 1, 2
			// and 3 only; the counter still advances for skipped items.
			if (! (pushedItems < first || (last != -1 && pushedItems > last))) {
				ctx.PushItem();
			}
			pushedItems++;
		}
		internal static string[] SplitText(string text, string[] separators, System.StringSplitOptions options, int key1, int key2) {
			return text.Split(separators, options);
		}
		internal static void AssignPrivateKey(System.Security.Cryptography.X509Certificates.X509Certificate2 certificate, System.Security.Cryptography.AsymmetricAlgorithm key, int key1, int key2) {
			certificate.PrivateKey = key;
		}
		internal static System.Reflection.AssemblyName GetAssemblyName(System.Reflection.Assembly assembly, int key1, int key2) {
			return assembly.GetName();
		}
	}
	/// <summary>
	/// Multi-key comparer: the keys are tried in order and the first nonzero result decides; the
	/// three arrays are indexed in parallel by key.
	/// </summary>
	public class RSBItemSorter: System.Collections.IComparer {
		public const int DATE = 1;
		public const int TEXT_CASE_SENSITIVE = 2;
		public const int TEXT_CASE_INSENSITIVE = 3;
		public const int NUMBER = 4;
		private string[] elements;
		private bool[] ascending;
		private int[] types;
		public RSBItemSorter(string[] elem, bool[] sortAscending, int[] type) {
			elements = elem;
			ascending = sortAscending;
			types = type;
		}
		/// <summary>
		/// An RSBException raised during comparison is reported as "less than" instead of aborting
		/// the sort.
		/// </summary>
		public int Compare(object x, object y) {
			try {
				return CompareItems(x, y);}
			catch (RSBException) {
				return -1;
			}
		}
		private int CompareItems(object x, object y) {
			System.DateTime date1 = default(System.DateTime), date2 = default(System.DateTime);
			float number1 = default(float), number2 = default(float);
			int result = 0;
			int index;
			string value1, value2;
			bool parsed1, parsed2;
			int ret;
			// Null items sort before non-null items, and two nulls compare equal; descending flags
			// do not apply at this level.
			if (x != null && y != null) {
				for (index = 0; index < elements.Length; index ++) {
					value1 = ((RSBItem) x).GetAttr(elements[index]);
					value2 = ((RSBItem) y).GetAttr(elements[index]);
					// Within a key, an item that lacks the attribute sorts before one that has it,
					// before the direction flag is applied.
					if (value1 != null && value2 != null) {
						int kind = types[index];
						// Shifts the type codes 1-4 to cases 0-3. Any other code matches no case
						// and leaves result at 0, because a nonzero result from an earlier key
						// would already have ended the loop.
						switch (kind - 1) {
						case 0:
							parsed1 = shared30l.DateParser.TryParseDate(value1, ref date1, 674, 714);
							parsed2 = shared30l.DateParser.TryParseDate(value2, ref date2, 233, 129);
							// Unparseable dates sort before parsed ones, and two unparseable dates
							// tie, so bad values cluster at the start in ascending order.
							if (parsed1 && parsed2) {
								result = shared30l.TeeStream.CompareTimes(date1, date2, 633, 595);
							} else if (!parsed1 && !parsed2) {
								result = 0;
							} else {
								if (!parsed1) {
									result = -1;
								} else {
									result = 1;
								}
							}
							break;

						case 1:
							result = RSBItemEventArgs.CompareValues(value1, value2, 596, 601);
							break;
						case 2:
							// Both values go through TransformText before the same comparison used
							// for case-sensitive text; this is how the case-insensitive type is
							// handled.
							result = RSBItemEventArgs.CompareValues(shared30l.EncodedSettingsSequence.TransformText(value1, 809, 861), shared30l.EncodedSettingsSequence.TransformText(value2, 115, 7), 297, 292);
							break;

						case 3:
							parsed1 = shared30l.CertificateSet.TryParseFloat(value1, ref number1, 922, 931);
							parsed2 = shared30l.CertificateSet.TryParseFloat(value2, ref number2, 969, 1008);
							// Example: "10" vs "9.5" parse as 10 and 9.5, giving 1; "abc" vs "3"
							// gives -1 because only the right side parsed.
							if (parsed1 && parsed2) {
								if (number1 > number2) {
									result = 1;
								} else if (number1 == number2) {
									result = 0;
								} else {
									result = -1;
								}
							} else if (!parsed1 && !parsed2) {
								result = 0;
							} else {
								if (!parsed1) {
									result = -1;
								} else {
									result = 1;
								}
							}
							break;
						}
					}
					else if (value1 == null && value2 == null) {
						result = 0;
					}
					else {
						if (value1 == null) {
							result = -1;
						}
						else {
							result = 1;
						}
					}
					// Descending keys negate the result, which also flips where missing and
					// unparseable values land.
					if (!ascending[index]) {
						result = result * (-1);
					}
					// A tie falls through to the next key; if all keys tie, the result stays 0.
					if (result != 0) {
						break;
					}
				}
			}
			else if (x == null && y == null) {
				result = 0;
			}
			else {
				if (x == null) {
					result = -1;
				}
				else {
					result = 1;
				}
			}
			ret = result;
			return ret;
		}
	}

}
namespace MelmeTro.FeedOps {
	/// <summary>
	/// Writes fired feed items through an RSS writer, with an optional cap on the item count.
	/// </summary>
	public class Save: RSBOperation, RSBCallback {
		private int itemCount = 0;
		/// <summary>
		/// -1 means unlimited; any other value caps the number of items written.
		/// </summary>
		private long maxItems = -1;
		private shared30l.RssFeedWriter writer = null;
		private shared30l.QuerySession session = null;
		public string Info() {
			string info;
			string[] parts = new string[6] {"<rsb:info desc='Saves a feed to a file.'>", Core.FEEDNS, FeedOp.HTTP_INFO, FeedOp.PROXY_INFO, FeedOp.NO_LOCAL, "<input name=feed desc='The url of the feed to save.' required=true/><input name=file desc='The file that the feed will be saved to.' required='true'/><input name=maxitems desc='Maximum number of items to save to the file.' default='-1'/><output name=file desc='The name of the file that the feed was saved to.'/><output name=items desc='The number of items saved in the file.'/><output name=size desc='The size of the file.'/></rsb:info>"};
			info = shared30l.MetadataSection.ConcatStrings(parts, 809, 836);
			return info;
		}
		public void FireItem(RSBItem item) {
			itemCount++;
			// itemCount is incremented first, so with maxItems=2 items 1 and 2 are written and
			// later items are counted but skipped.
			if (!(maxItems != -1 && maxItems < itemCount)) {
				// The fired item is cast to the wrapper type to reach its attribute set, which the
				// writer applies with the stored session.
				shared30l.ItemAttributes attributes = ((shared30l.RssItemWrapper) (object) item).GetAttrSet();
				writer.Apply(session, attributes);
			}
		}
	}

}
namespace MelmeTro.FeedOps {
	/// <summary>
	/// Buffers every item of a feed, sorts the buffer with RSBItemSorter using the keys and types
	/// given as input, then pushes the items in order.
	/// </summary>
	public class Sort: FeedOp , RSBOperation, RSBCallback {
		private shared30l.FeedList items = new shared30l.FeedList();
		public string Info() {
			string info;
			string[] parts = new string[6] {"<rsb:info desc='Sort the items of a feed based on a particular item element.'>", Core.FEEDNS, FeedOp.HTTP_INFO, FeedOp.PROXY_INFO, FeedOp.NO_LOCAL, "<input name=feed desc='The url of a feed to call and sort.' required='true' default=''/><input name=sort desc='List of attributes to sort by, use the prefix + for ascending sort and - for descending. for e.g (+rss:pubdate, -rss:title) would sort by pudate ascending and title descending.' required='true' default='rss:title'/><input name=type desc='The type of the sort:  text, date, textnocase, or numeric for e.g. date, text.' values='date, text, numeric' default='text'/><output name='*:*' desc='Attributes from the feeds specified.'/></rsb:info>"};
			info = shared30l.MetadataSection.ConcatStrings(parts, 809, 836);
			return info;
		}
		public void Exec(RSBContext ctx) {
			this.ctx = ctx;
			HttpProxySettings proxy;
			string[] feeds;
			shared30l.StringList sortFields, sortTypes;
			string[] elements;
			bool[] ascending;
			int[] types;
			int index;
			bool isAscending;
			int type;
			string field, typeName;
			RSBItemSorter sorter;
			RSBItem item;
			if (shared30l.WebUtils.GetDefaultFlag()) {
				shared30l.WebUtils.RejectUnsupportedInputs(ctx, (string[]) null);
			}
			proxy = null;
			try {
				feeds = new string[1];
				feeds[0] = ctx.GetInput("feed");
				if (shared30l.StringChecks.EqualsIgnoreCase("true", ctx.GetInput("nolocal"), 115, 16)) {
					FeedOp.CheckLocalAccess(feeds);
				}
				FeedOp.ProcessFeedAuthParamInput(ctx);
				proxy = FeedOp.ProcessProxyParamInput(ctx);
				// Items are gathered before the sort inputs are parsed, so the feed call happens
				// even if the sort specification is malformed.
				ctx.Call(ctx.GetInput("feed"), ctx.CreateItem(), (RSBCallback) this);
				// Sort fields and types are split on spaces and commas and paired by position.
				sortFields = shared30l.WebUtils.SplitKeyValues(ctx.GetInput("sort"), " ,");
				sortTypes = shared30l.WebUtils.SplitKeyValues(ctx.GetInput("type"), " ,");
				elements = new string[sortFields.GetCount()];
				ascending = new bool[sortFields.GetCount()];
				types = new int[sortFields.GetCount()];
				index = 0;
				while (index < sortFields.GetCount()) {
					isAscending = true;
					// The default type 2 is case-sensitive text, so "text", an unknown type name
					// or a missing type entry all sort as plain text.
					type = 2;
					field = (string) sortFields.GetItem(index);
					// A leading '-' makes the key descending and '+' makes it ascending; either
					// sign is stripped from the field name, and no sign means ascending.
					if (shared30l.Asn1Object.GetCharAt(field, 0, 297, 293) == '-') {
						isAscending = false;
						field = shared30l.AttributeNameMatcher.SubstringFrom(field, 1);
					}
					else {
						if (shared30l.Asn1Object.GetCharAt(field, 0, 596, 600) == '+') {
							isAscending = true;
							field = shared30l.AttributeNameMatcher.SubstringFrom(field, 1);
						}
					}
					// Example: sort="-rss:pubdate, rss:title" with type="date" yields keys
					// [rss:pubdate, rss:title], ascending [false, true] and types [1, 2].
					if (sortTypes.GetCount() > index) {
						typeName = (string) sortTypes.GetItem(index);
						if (shared30l.StringChecks.EqualsIgnoreCase(shared30l.EncodedSettingsSequence.TransformText(typeName, 733, 681), "date", 526, 621)) {
							type = 1;
						}
						else {
							if (shared30l.StringChecks.EqualsIgnoreCase(shared30l.EncodedSettingsSequence.TransformText(typeName, 835, 823), "numeric", 674, 705)) {
								type = 4;
							}
							else {
								if (shared30l.StringChecks.EqualsIgnoreCase(shared30l.EncodedSettingsSequence.TransformText(typeName, 233, 157), "textnocase", 443, 472)) {
									type = 3;
								}
							}
						}
					}
					elements[index] = field;
					ascending[index] = isAscending;
					types[index] = type;
					index ++;
				}
				sorter = new RSBItemSorter(elements, ascending, types);
				shared30l.ValueHelpers.SortList(items, sorter, 67, 12);
				index = 0;
				while (index < items.GetCount()) {
					item = (RSBItem) items.GetItem(index);
					ctx.GetOutputItem().CopyFrom(item);
					ctx.PushItem();
					index ++;
				}
			}
			finally {
				FeedOp.RestoreProxySettings(ctx, proxy);
			}
		}
		/// <summary>
		/// Copies each fired item into this context so the buffered items can be sorted and pushed
		/// after the call returns.
		/// </summary>
		public void FireItem(RSBItem item) {
			RSBItem copy = ctx.CreateItem();
			copy.CopyFrom(item);
			shared30l.Asn1Object.AddOrIndexOf(items, copy, 408, 404);
		}
		internal static byte[] ComputeDigest(System.Security.Cryptography.HashAlgorithm algorithm, byte[] data, int offset, int count, int key1, int key2) {
			return algorithm.ComputeHash(data, offset, count);
		}
		internal static string ReadErrorField(RSBException error, int key1, int key2) {
			// The XOR of the two keys chooses the field: for example, 80 and 2 give 82, which
			// returns the details; any other result returns the code.
			return (key2 ^ key1) == 82 ? error.GetDetails() : error.GetCode();
		}
	}

}
namespace shared30l {
	/// <summary>
	/// Builds the "feed:join" errors and compares join values numerically, by date or as text,
	/// caching parsed values by their raw string.
	/// </summary>
	internal sealed class FeedJoinHelper {
		private static string joinErrorCode = "feed:join";
		public static RSBException CreateJoinError(string message) {
			RSBException error = new RSBException(joinErrorCode, message);
			return error;
		}
		public static RSBException WrapJoinException(System.Exception exception) {
			RSBException error = CreateJoinError(ResultCache.ExceptionMessage(exception, 809, 804));
			return error;
		}
		public static bool IsBlankInput(string input) {
			// A value counts as blank when it is null or its length is not greater than zero.
			bool blank = input == null || ! (StringChecks.GetLength(input, 115, 16) > 0);
			return blank;
		}
		/// <summary>
		/// Tries a double first, then a DateTime, and falls back to the raw string, so "2" is
		/// compared as a number even if it could also parse as a date.
		/// </summary>
		private static object ParseValue(string value) {
			try {
				return AttributeValueFormatter.ParseDouble(value, 297, 319);
			}
			catch (System.Exception) {
				try {
					return Asn1Raw.ParseDateTime(value, 596, 602);
				}
				catch (System.Exception) {
					return value;
				}
			}
		}
		public static int CompareJoinValues(string left, string right, AttributeMap cache) {
			int result = 0;
			object leftValue, rightValue;
			int ret;
			// A null left value ties with a null right value and sorts before any non-null right
			// value.
			if (left == null) {
				if (right != null) {
					result = -1;
				}
			}
			else {
				// Parsed values are looked up in the cache by their raw string, so repeated
				// comparisons during a join do not re-parse the same value.
				leftValue = MelmeTro.TimerOps.Start.HasKey(cache, left, 733, 743)?cache.GetValue((object) left):ParseValue(left);
				rightValue = MelmeTro.TimerOps.Start.HasKey(cache, right, 526, 564)?cache.GetValue((object) right):ParseValue(right);
				// Example: "10" and "9" are both doubles, so 10.CompareTo(9) gives 1 where a
				// string comparison would order them the other way; mixed kinds fall back to
				// comparing the raw strings.
				if (leftValue is double && rightValue is double) {
					result = ((double) leftValue).CompareTo((double) rightValue);
				}
				else if (leftValue is System.DateTime && rightValue is System.DateTime) {
					result = ((System.DateTime) leftValue).CompareTo((System.DateTime) rightValue);
				}
				else {
					result = MelmeTro.RSBItemEventArgs.CompareValues(left, right, 835, 846);
				}
				// Both parsed values are cached after the comparison, including string fallbacks,
				// so a failed parse is not retried for the same raw value.
				if (!MelmeTro.TimerOps.Start.HasKey(cache, left, 674, 664)) {
					cache.SetValue(left, leftValue);
				}
				if (!MelmeTro.TimerOps.Start.HasKey(cache, right, 233, 211)) {
					cache.SetValue(right, rightValue);
				}
			}
			ret = result;
			return ret;
		}
	}

}
namespace shared30l {
	/// <summary>
	/// Parser callback that keeps only character data, so parsing a fragment gives its text content
	/// with the markup removed.
	/// </summary>
	internal sealed class XmlTextCollector: IParserEvents {
		private string text = "";
		public string ParseXmlText(string xml) {
			// Cleared on each call because FireCharacters appends to this field and the instance
			// can be reused.
			text = "";
			Archive parser;
			try {
				parser = new Archive(this, this);
				// Wrapping the input in a single root element lets fragments that have several
				// top-level nodes, or plain text, parse as one document.
				parser.Parse(RandomSource.JoinParts("<xmlInput>", xml, "</xmlInput>", 809, 860));}
			catch (System.Exception) {
				// On any parse failure the whole raw input is returned, discarding any text
				// collected before the error.
				text = xml;
			}
			string result = text;
			return result;
		}
		public void FireCharacters(byte[] data) {
			// Character chunks are appended in the order they arrive, so text split across events
			// or elements is joined without separators.
			text = CryptoParameters.ConcatStrings(text, ArraySlicer.BytesToString(data), 115, 108);
		}
		/// <summary>
		/// The remaining events are ignored, so comments, tags, whitespace-only events and
		/// processing instructions add nothing to the result.
		/// </summary>
		public void FireComment(string comment) {
		}
		public void FireEndElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty) {
		}
		public void FireEndPrefixMapping(string prefix) {
		}
		public void FireError(int code, string description) {
		}
		public void FireEvalEntity(string entity, string[] values) {
		}
		public void FireIgnorableWhitespace(string whitespace) {
		}
		public void FireMeta(string meta) {
		}
		public void FirePI(string instruction) {
		}
		public void FireSpecialSection(string sectionId, string content) {
		}
		public void FireStartElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty) {
		}
		public void FireStartPrefixMapping(string prefix, string uri) {
		}
		internal static string ReplaceText(string text, string oldValue, string newValue, int key1, int key2) {
			return text.Replace(oldValue, newValue);
		}
		internal static System.Net.EndPoint GetLocalEndPoint(System.Net.Sockets.Socket socket, int key1, int key2) {
			return socket.LocalEndPoint;
		}
	}

}
