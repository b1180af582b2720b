/*
 * Joins the items of two feeds, a master and a detail, the way a SQL join joins rows, and pushes
 * each merged item to the operation's output. Exec reads the inputs, builds the join conditions
 * and fetches both feeds through JoinAsyncState, which copies every fired item into its Output
 * list. ProcessJoin then pairs every master item with every detail item, and JoinCondition with
 * EmptyChecker.CompareItems decides each pair. MergeItem builds each output item, adding a
 * "_detail" suffix where names clash. For outer joins, the items that matched nothing are merged
 * with a null partner.
 */
using System;
using System.Web;
using MelmeTro;
using MelmeTro.BeldeVio;
using EltaFen;

namespace MelmeTro.FeedOps {	
	/// <summary>
	/// Keeps its join type and condition list in instance fields, which Exec fills on each run
	/// before the join reads them.
	/// </summary>
	public class Join : FeedOp, RSBOperation {

		private const string HTTP_INFOS = "<input name='master:user' desc='The user requesting authentication to use for get the master feed.'/><input name='master:password' desc='The password to use for authentication.'/><input name='master:auth' desc='The authentication scheme to use.' values='basic,digest'/><input name='master:http_headers' desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/><input name='detail:user' desc='The user requesting authentication to use for get the detail feed.'/><input name='detail:password' desc='The password to use for authentication.'/><input name='detail:auth' desc='The authentication scheme to use.' values='basic,digest'/><input name='detail:http_headers' desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/>";
		private const string CROSS_JOIN = "cross join";
		private const string INNER_JOIN = "inner join";
		private const string LEFT_OUTER_JOIN = "left outer join"; 
		private const string RIGHT_OUTER_JOIN = "right outer join";
		private const string FULL_OUTER_JOIN = "full outer join";

		/// <summary>
		/// Filled by GetJoinConditions and read by IsJoin through ProcessJoin; Exec adds to it and
		/// never clears it.
		/// </summary>
		private ObjectList joinConditions = new ObjectList();
		/// <summary>
		/// Holds the lower-cased jointype input, so it can be compared with the lower-case
		/// constants above.
		/// </summary>
		private string joinType = CROSS_JOIN;
		
		public string Info()
		{
			string ret = "<rsb:info desc='Joins the items of the feeds.'>";
			ret += "<ns prefix='feed' name='http://www.feeds.example/ns?BeldeVio/v2/'/>";
			ret += "<input name='master:user' desc='The user requesting authentication to use for get the master feed.'/><input name='master:password' desc='The password to use for authentication.'/><input name='master:auth' desc='The authentication scheme to use.' values='basic,digest'/><input name='master:http_headers' desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/><input name='detail:user' desc='The user requesting authentication to use for get the detail feed.'/><input name='detail:password' desc='The password to use for authentication.'/><input name='detail:auth' desc='The authentication scheme to use.' values='basic,digest'/><input name='detail:http_headers' desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/>";
			ret += "<input name=proxy_user desc='The proxy user requesting authentication.'/>";
			ret += "<input name=proxy_password desc='The proxy password to use for authentication.'/>";
			ret += "<input name=proxy_server desc='The proxy server to use.'/>";
			ret += "<input name=proxy_port desc='The proxy port to use.'/>";
			ret += "<input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/>";
			ret += "<input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/>";
			ret += "<input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/>";
			ret += "<input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/><input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/>";
			ret += "<input name=parallel desc='If true, fetch feeds in parallel using multiple threads' values='true,false' default='false' req='false'/>";
			ret += "<input name='master' desc='The url of the master feed to use for join.' required='true'/>";
			ret += "<input name='detail' desc='The url of the detail feed to use for join.' required='true'/>";
			ret += "<input name='jointype' desc='The join type to use for join.' values='Cross Join, Inner Join, Left Outer Join, Right Outer Join, Full Outer Join' default='Cross Join' required='true' />";
			ret += "<input name='master:attr#' desc='The attribute name of the master feed used in the join condition.'/>";
			ret += "<input name='conditionop#' desc='The operator to use for the join condition.' values='=,<>,>,<,>=,<=' default='=' />";
			ret += "<input name='detail:attr#' desc='The attribute name of the detail feed used in the join condition.' />";
			ret += "<output name='*:*' desc='Attributes from the feeds specified. If an attribute exists in both the master and the detail feed, the attribue from the detail feed will use appear with _detail suffix appended to the attribute name.'/>";
			ret += "</rsb:info>";
			
			return ret;
		}

		public void Exec(RSBContext ctx)
		{
			// Boolean.Parse throws unless the input is the text true or false, ignoring case and
			// surrounding white space.
			bool parallel = Boolean.Parse(ctx.GetInput("parallel"));
			
			if (ValueConverter.d())
			{
				ValueConverter.db(ctx, null);
			}
			
			string masterFeed = ctx.GetInput("master");
			string detailFeed = ctx.GetInput("detail");
			
			JoinAsyncState masterState = new JoinAsyncState(ctx, masterFeed, "master:");
			JoinAsyncState detailState = new JoinAsyncState(ctx, detailFeed, "detail:");

			// Lower-casing makes "Inner Join" match INNER_JOIN. Any value that matches none of the
			// constants is not a cross join, so its pairs are filtered by the conditions and no
			// unmatched items are added, as in an inner join.
			this.joinType = ctx.GetInput("jointype").ToLower();
			// Runs before either feed is fetched, so a bad condition input fails without any
			// network call.
			GetJoinConditions(this.joinType, this.joinConditions, ctx);

			if (Boolean.Parse(ctx.GetInput("nolocal")))
				FeedOp.CheckLocalAccess(new string[] { masterFeed, detailFeed });

			// Starts the detail feed first, so in parallel mode it is fetched on another thread
			// while the master is fetched on this one.
			if (parallel)
				FeedOp.CallAsync(detailState);
			else
				detailState.Invoke();

			masterState.Invoke();

			if (parallel)
			{
				// Both outputs must be complete before the join, so this waits for the detail
				// fetch. An error caught on that thread is thrown again here as a feed:join error
				// with only its message kept.
				detailState.DoneEvent.WaitOne();
				if (detailState.LastException != null)
					throw EmptyChecker.Error(detailState.LastException);
			}

			ObjectList joined = ProcessJoin(masterState.Output,
				detailState.Output,
				this.joinType,
				this.joinConditions,
				ctx);
			
			// Output order is every matched pair in master-then-detail order, then the unmatched
			// master items, then the unmatched detail items.
			for (int i = 0; i < joined.Count; ++i)
			{
				ctx.GetOutputItem().CopyFrom((RSBItem)joined[i]);
				ctx.PushItem();
			}

		}

		//processes the join given the join type.  
		//All conditions are 'anded' together, if any
		//of the conditions fail, the join condition
		//is considered false
		private static ObjectList ProcessJoin(ObjectList masterItems,
			ObjectList detailItems,
			string joinType,
			ObjectList joinConditions,
			RSBContext ctx)
		{
			ObjectList joined = new ObjectList();
			// Despite its name, this list holds the master items that matched at least once. Outer
			// joins later emit the items that are not in it.
			ObjectList masterJoinFailed = new ObjectList();	
			ObjectList detailJoinFailed = new ObjectList();	
			// Shared by every CompareItems call in this join, so each distinct attribute string is
			// parsed only once.
			ArgumentTable cache = new ArgumentTable();
			// Shared by every MergeItem call, so a detail attribute keeps one output name across
			// all rows of the join.
			ArgumentTable nameMaps = new ArgumentTable();
			
			for (int i = 0; i < masterItems.Count; ++i)
			{
				RSBItem master = (RSBItem)masterItems[i];
				for (int j = 0; j < detailItems.Count; ++j)
				{
					RSBItem detail = (RSBItem)detailItems[j];
					// Tests every master-detail pair: 3 master and 4 detail items give 12 checks.
					// A cross join accepts all 12.
					if (IsJoin(master, detail, joinType, joinConditions, cache))
					{
						joined.Add(MergeItem(master, detail, ctx, nameMaps));
						if (!masterJoinFailed.Contains(master))
						{
							masterJoinFailed.Add(master);
						}
						if (!detailJoinFailed.Contains(detail))
						{
							detailJoinFailed.Add(detail);
						}
					}
				}
			}

			// True only for left or full outer joins, and only when at least one master item found
			// no match.
			bool outputJoinFailedMaster =
				masterJoinFailed.Count < masterItems.Count &&
				(LEFT_OUTER_JOIN.Equals(joinType) ||
				FULL_OUTER_JOIN.Equals(joinType));
			bool outputJoinFailedDetail =
				detailJoinFailed.Count < detailItems.Count &&
				(RIGHT_OUTER_JOIN.Equals(joinType) ||
				FULL_OUTER_JOIN.Equals(joinType));

			//output joinfailed items if any
			if (outputJoinFailedMaster)
			{
				// Each unmatched master item is merged with a null detail, so it carries only the
				// master attributes.
				for (int i = 0; i < masterItems.Count; ++i)
				{
					RSBItem masterItem = (RSBItem)masterItems[i];
					if (!masterJoinFailed.Contains(masterItem))
						joined.Add(MergeItem(masterItem, null, ctx, nameMaps));
				}
			}
			if (outputJoinFailedDetail)
			{
				for (int i = 0; i < detailItems.Count; ++i)
				{
					RSBItem detailItem = (RSBItem)detailItems[i];
					if (!detailJoinFailed.Contains(detailItem))
						joined.Add(MergeItem(null, detailItem, ctx, nameMaps));
				}
			}
			
			return joined;
		}

		//Merge two items.  If an attribue in the
		//two items have the same attribute name,
		//the name of the attribute from the detail
		//feed gets a "_detail" suffix appended to it
		private static RSBItem MergeItem(RSBItem masterItem, 
			RSBItem detailItem, 
			RSBContext ctx, 
			ArgumentTable nameMaps)
		{
			// Starts from an empty item made by the context, then copies the master attributes in
			// before the detail ones.
			RSBItem joined = ctx.CreateItem();

			if (masterItem != null)
				joined.CopyFrom(masterItem);

			if (detailItem != null)
			{
				// Example: the master and the detail both have "title". At the first merge "title"
				// is taken, so the detail value is stored as "title_detail" and nameMaps maps
				// title to title_detail. An unmatched detail row in a right outer join then also
				// uses "title_detail", because that name is free in its row.
				string[] attrNames = detailItem.ListAttrs();
				
				for (int i = 0; i < attrNames.Length; ++i)
				{
					string name = attrNames[i];

					// nameMaps lives for the whole join, so a detail attribute keeps the output
					// name picked at its first merge while that name is free in the row.
					if (nameMaps.ContainsKey(name) && joined.GetAttrCount((string)nameMaps[name]) == 0)
					{
						name = (string)nameMaps[name];
					}
					else
					{
					//note that if something is quite wrong with the
					//users feed (duplicate attribute names), this loop
					//will create many attribute names as is needed to
					//avoid overlapping the names of master, too
						while (joined.GetAttrCount(name) > 0)
						{
							// Appends the suffix again until the name is free, so "title" can
							// become "title_detail_detail".
							name = name + "_detail";
						}

						// Only the first name picked is recorded, so later rows reuse it whenever
						// that name is free.
						if (!nameMaps.ContainsKey(attrNames[i]))
							nameMaps.Add(attrNames[i], name);
					}

					// Copies every value of a multi-valued detail attribute, keeping each value's
					// index.
					for (int j = 0; j < detailItem.GetAttrCount(attrNames[i]); ++j)
					{
						joined.SetAttr(name, detailItem.GetAttr(attrNames[i], j), j);
					}
				}
			}

			return joined;
		}

		//are these two items joinable according to joinType and joinConditions
		private static bool IsJoin(RSBItem masterItem,
			RSBItem detailItem,
			string joinType,
			ObjectList joinConditions,
			ArgumentTable cache)
		{
			// A cross join ignores its conditions, even when some were given.
			if (CROSS_JOIN.Equals(joinType))
			{
				return true;
			}
			// Conditions are ANDed: the first one that fails rejects the pair, and the rest are
			// not checked. An empty list accepts every pair.
			for (int i = 0; i < joinConditions.Count; ++i)
			{
				if (!((JoinCondition)joinConditions[i]).IsJoin(masterItem, detailItem, cache))
					return false;
			}
			return true;
		}

		private static void GetJoinConditions(string joinType,
			ObjectList conditions,
			RSBContext ctx)
		{
			//collect all join conditions
			int mCount = ctx.GetInputCount("master:attr");
			int dCount = ctx.GetInputCount("detail:attr");
			// Conditions are paired by index, so the counts must be equal. A cross join may still
			// give zero pairs.
			if (mCount != dCount)
			{
				throw EmptyChecker.Error("The numbers of master:attr and detail:attr are not match.");
			}
			if (!CROSS_JOIN.Equals(joinType) && mCount < 1)
			{
				throw EmptyChecker.Error("The " + joinType + " needs one valid join condition at least.");
			}
		
			int opCount = ctx.GetInputCount("conditionop");
			for (int i = 0; i < mCount; i++)
			{
				string op = null;
				// Operators are optional per index. With two attribute pairs and one conditionop,
				// the second condition uses "=".
				if (opCount > i)
					op = ctx.GetInput("conditionop", i);
				
				conditions.Add(new JoinCondition(ctx.GetInput("master:attr", i),
					ctx.GetInput("detail:attr", i),
					EmptyChecker.IsNullOrEmptyString(op) ? "=" : op));
			}

		}

	}
}

namespace EltaFen
{
	/// <summary>
	/// Fetches one feed for Join and keeps copies of its items. savePrefix picks that feed's own
	/// user, password and auth inputs.
	/// </summary>
	internal sealed class JoinAsyncState : MelmeTro.FeedOps.AsyncState
	{
		/// <summary>
		/// Read by Exec only after Invoke has returned, or after DoneEvent has been signalled in
		/// parallel mode.
		/// </summary>
		public ObjectList Output = new ObjectList();
		string savePrefix;
		
		internal JoinAsyncState(MelmeTro.RSBContext ctx, string feedUri, string savePrefix)
		{
			this.OriginalContext = ctx;
			this.ContextUsed = ctx;
			this.Feed = feedUri;
			this.savePrefix = savePrefix;
		}

		public override void FireItem(RSBItem item)
		{
			// Each item is copied into a new item from ContextUsed before it is kept.
			RSBItem newItem = ContextUsed.CreateItem();
			try
			{
				newItem.CopyFrom(item);
			}
			catch (RSBException)
			{}
			Output.Add(newItem);
		}

		//copy in authentication and credential settings to this
		//AsyncState that were specified for the query operator
		public override void Invoke()
		{
			RSBContext parent = OriginalContext;
			// Locks the shared context, because the master and detail states may read its inputs
			// on two threads at once.
			lock (parent)
			{
				string user = OriginalContext.GetInput(savePrefix + "user");
				string password = OriginalContext.GetInput(savePrefix + "password");
				string authScheme = OriginalContext.GetInput(savePrefix + "auth");
			
				// A binding is set only when all three inputs are present. Otherwise the fetch
				// goes ahead with no credentials added.
				if (user != null &&
					password != null && 
					authScheme != null)
				{
					ConnectionOptions credentials = new ConnectionOptions();

					credentials.Database = user;
					credentials.Token = password;
					credentials.Password = this.Feed;

					// The scheme must be exactly "basic" or "digest", with that case. Any other
					// value leaves Retries unset.
					if ("basic".Equals(authScheme))
						credentials.Retries = 0;
					else if ("digest".Equals(authScheme))
						credentials.Retries = 1;

					BusContext session = 
						(BusContext)((OperationContext)ContextUsed).GetSession();
					
					session.SetBinding(credentials);
				}
			}
				
			base.Invoke();
		}
	}

	internal sealed class EmptyChecker
	{
		private const string mscorlibname = "feed:join";
		/// <summary>
		/// Tags the error message with "feed:join".
		/// </summary>
		public static RSBException Error(string msg)
		{
			System.Exception t = new RSBException(mscorlibname, msg);
			return t as RSBException;
		}	

		/// <summary>
		/// Keeps only the message of the given exception, not its type or stack trace.
		/// </summary>
		public static RSBException Error(System.Exception e)
		{
			object t = EmptyChecker.Error(e.Message);
			return t as RSBException;
		}

		static internal bool IsNullOrEmptyString(string s)
		{
			return s == null || s.Length == 0;
		}
		
		//In addition to gettings actual numeric and datetime values given a string
		//holding the number, this function also tries to use DateTime.Parse which
		//achieves the goal requested in SPR2652 since we are comparing like
		//types of data.
		//result  < 0 if value1 < value2	{ return -1 }
		//*	== 0 if value1 == value2	{ return 0 }
		//*	 > 0 if value1 > value2		{ return 1 }
		private static object ParseAttributeValue(string name)
		{
			// Tries double first, then DateTime, and falls back to the raw string. Both parses use
			// the current culture.
			object result;
			try
			{
				result = double.Parse(name);
			}
			catch (Exception)
			{
				try
				{
					result = DateTime.Parse(name);
				}
				catch (Exception)
				{
					result = name;
				}
			}
			return result;
		}

		public static int CompareItems(string value1, string value2, ArgumentTable cache)
		{
			// Null sorts before any non-null value, and two nulls compare equal, so "=" matches a
			// pair where both values are null.
			int comp = 0;
			
			if (value1 == null)
			{
				//null < not null
				if (value2 != null)
				{
					comp = -1;
				}
			}
			else if (value2 == null)
			{
				comp = 1;
			}
			else
			{
				
				// The cache is keyed by the raw string, so a value already seen skips parsing.
				object v1 = cache.ContainsKey(value1) ?
					cache[value1] :
					ParseAttributeValue(value1);
				
				object v2 = cache.ContainsKey(value2) ?
					cache[value2] :
					ParseAttributeValue(value2);

				// Example: "10" and "9" both parse as doubles, so 10 compares above 9. Compared as
				// text, "10" would sort below "9".
				if (v1 is double && v2 is double)
				{
					comp = ((double)v1).CompareTo((double)v2);
				}
				else if (v1 is System.DateTime && v2 is System.DateTime)
				{
					comp = ((System.DateTime)v1).CompareTo((System.DateTime)v2);
				}
				else
				{
					// Mixed or unparsed kinds, such as "2" and "abc", are compared as the original
					// strings.
					comp = string.Compare(value1, value2);
				}

				// The parsed value is stored after the comparison, so later pairs that hold the
				// same string reuse it.
				if (!cache.ContainsKey(value1))
				{
					cache.Add(value1, v1);
				}

				if (!cache.ContainsKey(value2))
				{
					cache.Add(value2, v2);
				}

			}
			
			return comp;
		}
	}

	/// <summary>
	/// One master-attribute, operator, detail-attribute triple. The constructor rejects empty names
	/// and unknown operators, so a bad input fails while the conditions are built, before any
	/// comparison.
	/// </summary>
	internal sealed class JoinCondition
	{
		public const string EQUALS = "=";
		public const string NOT_EQUALS = "<>";
		public const string GREATER_THAN = ">";
		public const string LESS_THAN = "<";
		public const string GREATER_THAN_OR_EQUAL = ">=";
		public const string LESS_THAN_OR_EQUAL = "<=";

		private string masterAttr;
		private string detailAttr;
		private string op = EQUALS;
		
		internal JoinCondition(string masterAttr,
			string detailAttr,
			string op)
		{
			if (EmptyChecker.IsNullOrEmptyString(masterAttr))
			{
				throw EmptyChecker.Error("The master attribute name should not be empty.");
			}
			if (EmptyChecker.IsNullOrEmptyString(detailAttr))
			{
				throw EmptyChecker.Error("The detail attribute name should not be empty.");
			}
			// Only these six exact strings pass, so a padded operator such as " =" is rejected.
			if (!(EQUALS.Equals(op) ||
				NOT_EQUALS.Equals(op) ||
				GREATER_THAN.Equals(op) ||
				LESS_THAN.Equals(op) ||
				GREATER_THAN_OR_EQUAL.Equals(op) ||
				LESS_THAN_OR_EQUAL.Equals(op)))
			{
				throw EmptyChecker.Error("Invalid operator.");
			}
			this.masterAttr = masterAttr;
			this.detailAttr = detailAttr;
			this.op = op;
		}
		
		public bool IsJoin(RSBItem masterItem,
			RSBItem detailItem,
			ArgumentTable cache)
		{
			// Compares only the value GetAttr returns for each named attribute.
			int comp = EmptyChecker.CompareItems(masterItem.GetAttr(this.masterAttr), 
				detailItem.GetAttr(this.detailAttr),
				cache);

			// Each operator is turned into a test on the sign of comp, which is negative when the
			// master value sorts below the detail value.
			if (EQUALS.Equals(this.op))	//equals
			{
				return comp == 0 ;
			}
			else if (NOT_EQUALS.Equals(this.op)) //not equals
			{
				return comp != 0;
			}
			else if (GREATER_THAN.Equals(this.op)) //greater than
			{
				return comp < 0;
			}
			else if (LESS_THAN.Equals(this.op))	//less than
			{
				return comp > 0;
			}
			else if (GREATER_THAN_OR_EQUAL.Equals(this.op)) //greater than or equal
			{
				return comp <= 0;
			}
			else if (LESS_THAN_OR_EQUAL.Equals(this.op)) //less than or equal
			{
				return comp >= 0;
			}
			else
			{
				throw EmptyChecker.Error("Invalid operator " + this.op);
			}
		}
	}
}
