/*
 * Joins the items of a master feed and a detail feed and pushes the joined items to the context.
 * Exec reads the join type and the paired attribute conditions, fetches both feeds through two
 * AsyncStateJoin objects (in sequence, or with the detail feed in the background), then passes
 * both item lists to collectResult. collectResult tests every master/detail pair with
 * compareJoinedItem, builds each output item with joinItem, and adds the unmatched items that the
 * outer join types call for. Join type and conditions are kept in the m_condictions field between
 * these steps.
 */
#pragma warning disable 1591

namespace MelmeTro.FeedOps
{
	using System;
	using System.Collections;
	using MelmeTro;
	using shared30f;

    /// <summary>
    /// Join is an operation that permits joining two feeds according to various conditions.
    /// When joining feeds the attributes will retain their names, but if both the left and the right feed of the join
    /// have the same attribute names _detail will be appended to the right feed attribute name.
    /// </summary>
    /// <remarks>
    /// <list type="table">
    /// <item>
    ///		<term>/nsp:feedops.join</term>
    ///		<description>Root element</description>
    /// </item>
    /// <item>
    ///		<term>/nsp:feedops.join/nsp:master</term>
    ///		<description>The url of the master feed to use for join.</description>
    /// </item>
    /// <item>
    ///		<term>/nsp:feedops.join/nsp:detail</term>
    ///		<description>The url of the detail feed to use for join.</description>
    /// </item>
    /// <item>
    ///		<term>/nsp:feedops.join/nsp:jointype</term>
    ///		<description>The type of the join: "Cross Join", "Inner Join", "Left Outer Join", "Right Outer Join", "Full Outer Join"</description>
    /// </item>
    /// <item>
    /// <term>/nsp:feedops.join/nsp:master:attr#</term>
    /// <description>The attribute name of the master feed used in the join condition</description>
    /// </item>
    /// <item>
    /// <term>/nsp:feedops.join/nsp:detail:attr#</term>
    /// <description>The attribute name of the detail feed used in the join condition</description>
    /// </item>
    /// <item>
    /// <term>/nsp:feedops.join/nsp:conditionop#</term>
    /// <description>The operator to use for the join condition: "=", "<![CDATA[<>]]>", ">", "<![CDATA[<]]>", ">=", "<![CDATA[<=]]>"</description>
    /// </item>
    /// <item>
    ///		<term>/nsp:feedops.join/nsp:parallel</term>
    ///		<description>If true, fetch feeds in parallel using multiple threads</description>
    /// </item>
    /// </list>	
    /// </remarks>
	public class Join : MelmeTro.FeedOps.FeedOp, RSBOperation
	{
		/// <summary>
		/// The join type names are lowercase because Exec lowercases the jointype input before
		/// comparing it with them.
		/// </summary>
		private const string SCROSSJOIN = "cross join";
		private const string SINNERJOIN = "inner join";
		private const string SLEFTOUTERJOIN = "left outer join";
		private const string SRIGHTOUTERJOIN = "right outer join";
		private const string SFULLOUTERJOIN = "full outer join";

		/// <summary>
		/// Default Constructor for the Join Class
		/// </summary>
		public Join()
		{
			// The defaults are a cross join with an empty condition list, and Exec replaces the
			// join type on every run.
			m_condictions = new _Condition();

			ArrayList condatts = new ArrayList();
			m_condictions.attrscondition = condatts;

			string joinKind = SCROSSJOIN;
			m_condictions.jointype = joinKind;
		}

		/// <summary>
		/// The master: and detail: prefixes match the prefixes given to AsyncStateJoin, which reads
		/// prefix + "user", "password" and "auth" from the context.
		/// </summary>
		private const string subfeedprefixes = "<input name='master:user' desc='The user requesting authentication to use for get the master feed.'/>" +
												"<input name='master:password' desc='The password to use for authentication.'/>" +
												"<input name='master:auth' desc='The authentication scheme to use.' values='basic,digest'/>" +
												"<input name='master:http_headers' desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/>" +

                                                "<input name='detail:user' desc='The user requesting authentication to use for get the detail feed.'/>" +
												"<input name='detail:password' desc='The password to use for authentication.'/>" +
												"<input name='detail:auth' desc='The authentication scheme to use.' values='basic,digest'/>" +

                                                "<input name='detail:http_headers' desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/>";
		/// <summary>
		/// RSBOperation implementation
		/// </summary>
		public string Info()
		{
			return "<rsb:info desc='Joins the items of the feeds.'>" +
				"<ns prefix='feed' name='http://www.feedhub.example/ns?BeldeVio/v2/'/>" +
				
				subfeedprefixes + 

				"<input name=proxy_user desc='The proxy user requesting authentication.'/>" +
				"<input name=proxy_password desc='The proxy password to use for authentication.'/>" +
				"<input name=proxy_server desc='The proxy server to use.'/>" +
				"<input name=proxy_port desc='The proxy port to use.'/>" +
				"<input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/>" +
				"<input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/>" +
				"<input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/>" +
				"<input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/>" +

				"<input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/>" +

				"<input name=parallel desc='If true, fetch feeds in parallel using multiple threads' values='true,false' default='false' req='false'/>" +

				"<input name='master' desc='The url of the master feed to use for join.' required='true'/>" +
				"<input name='detail' desc='The url of the detail feed to use for join.' required='true'/>" +
				"<input name='jointype' desc='The join type to use for join.' values='Cross Join, Inner Join, Left Outer Join, Right Outer Join, Full Outer Join' default='Cross Join' required='true' />" + 
				"<input name='master:attr#' desc='The attribute name of the master feed used in the join condition.'/>" +
				"<input name='conditionop#' desc='The operator to use for the join condition.' values='=,<>,>,<,>=,<=' default='=' />" +
				"<input name='detail:attr#' desc='The attribute name of the detail feed used in the join condition.' />" + 

				"<output name='*:*' desc='Attributes from the feeds specified. If an attribute exists in both the master and the detail feed, the attribue from the detail feed will use appear with _detail suffix appended to the attribute name.'/>" +
				
				"</rsb:info>";
		}

		public void Exec(RSBContext ctx)
		{
			// No inputs are exempted from the input restrictions here.
			if (InputRestrictions.IsEnabled())
			{
				InputRestrictions.Verify(ctx, null);
			}
			string master = (string)ctx.GetInput("master");
			string detail = (string)ctx.GetInput("detail");
			// nolocal stays an object and only takes effect when it equals the exact string
			// "true".
			object ent = ctx.GetInput("nolocal");

			// Only the exact lowercase string "true" turns on parallel fetching, so "TRUE" gives a
			// sequential fetch.
			bool parallel = "true".Equals(ctx.GetInput("parallel")); 
			// Each state object reads its own credentials from its prefix and gathers its feed's
			// items into its result list.
			AsyncStateJoin am = new AsyncStateJoin(ctx, master, "master:");
			AsyncStateJoin ad = new AsyncStateJoin(ctx, detail, "detail:");

			// join type in selection options are:
			// "Cross Join", "Inner Join", "Left Outer Join", "Right Outer Join", "Full Outer Join"

			string joinType = ((string)ctx.GetInput("jointype")).ToLower();
			// Any join type outside the five names is kept as given, needs at least one condition,
			// and adds no unmatched items, so it behaves like an inner join.
			m_condictions.jointype = joinType;

			// collect all conditions...
			collectJoinCondict(m_condictions.jointype, m_condictions.attrscondition, ctx);

			// Checking if ent shoud be local or not.
			if ("true".Equals(ent))
			{
				// The local access check runs before either feed is fetched.
				FeedOp.CheckLocalAccess(new string[] { master, detail });
			}

			// In parallel mode the detail feed is fetched in the background while the master feed
			// is fetched on this thread. In sequential mode the detail feed is fetched first.
			if (parallel)
			{
				// Kick these off in parallel ...
				FeedOp.StartInBackground(ad);
			}
			else
			{
				ad.Invoke();
			}

			// The master feed is always fetched on the calling thread, so am.result is complete
			// once this call returns.
			am.Invoke();

			if (parallel)
			{
				// The detail results must not be read until the background fetch signals
				// completion.
				ad.DoneEvent.WaitOne();

				// An error from the background fetch is rethrown with the feed:join code, and only
				// its message is kept.
				if (ad.LastException != null)
				{
					throw Ext.AsRSBException(ad.LastException);
				}
			}

			// Output order is the matched pairs (master-major), then unmatched master items, then
			// unmatched detail items.
			ArrayList finalResult = collectResult(am.result, ad.result, m_condictions.jointype, m_condictions.attrscondition, ctx);
			for (int rIndex = 0; rIndex < finalResult.Count; rIndex++)
			{
				ctx.GetOutputItem().CopyFrom((RSBItem)finalResult[rIndex]);
				ctx.PushItem();
			}
		}

		/// <summary>
		/// All pairs are compared, so the work grows with left.Count × right.Count. Example: master
		/// items L1–L3 and detail items R1–R2, with L1 matching both. An inner join gives 2 items,
		/// a left outer join adds L2 and L3 for 4, and a full outer join gives the same 4 because
		/// every detail item matched.
		/// </summary>
		private static ArrayList collectResult(ArrayList left, ArrayList right, string jointype, ArrayList condictAtts, RSBContext ctx)
		{
            ArrayList result = new ArrayList();
			ArrayList leftJoinedItems = new ArrayList();
			ArrayList rightJoinedItems = new ArrayList();

			// The parsed-value cache used by the comparisons is shared by every pair, so each
			// distinct attribute string is parsed once per Exec.
			Hashtable tempCompareValues = new Hashtable();
			// The rename map is shared by all output items, so a given detail attribute gets the
			// same output name wherever that name is still free.
			Hashtable tempDetailAtts = new Hashtable();

			for (int leftIndex = 0; leftIndex < left.Count; leftIndex++)
			{
				RSBItem litem = (RSBItem)(left[leftIndex]);
				for (int rightIndex = 0; rightIndex < right.Count; rightIndex++)
				{
					RSBItem ritem = (RSBItem)(right[rightIndex]);
					if (!compareJoinedItem(litem, ritem, jointype, condictAtts, tempCompareValues))
					{
						continue;
					}
					result.Add(joinItem(litem, ritem, ctx, tempDetailAtts));
					// Each matched item is recorded once, even if it matches several partners, so
					// the counts below can be compared with the list sizes.
					if (!leftJoinedItems.Contains(litem))
					{
						leftJoinedItems.Add(litem);
					}

					bool isItemJoined = rightJoinedItems.Contains(ritem);
					if (!isItemJoined)
					{
						rightJoinedItems.Add(ritem);
					}
				}
			}

			// Unmatched items are only searched for when the outer type needs them and at least
			// one item went unmatched.
			bool needleftother = leftJoinedItems.Count < left.Count && (SLEFTOUTERJOIN.Equals(jointype) || SFULLOUTERJOIN.Equals(jointype));
			bool needrightother = rightJoinedItems.Count < right.Count && (SRIGHTOUTERJOIN.Equals(jointype) || SFULLOUTERJOIN.Equals(jointype));

			if (needleftother)
			{
				for (int leftIndex = 0; leftIndex < left.Count; leftIndex++)
				{
					RSBItem litem = (RSBItem)(left[leftIndex]);
					if (!leftJoinedItems.Contains(litem))
					{
						// An unmatched master item becomes an output item with only the master
						// attributes.
						result.Add(joinItem(litem, null, ctx, tempDetailAtts));
					}
				}
			}

			if (needrightother)
			{
				for (int rightIndex = 0; rightIndex < right.Count; rightIndex++)
				{
					RSBItem ritem = (RSBItem)(right[rightIndex]);
					if (!rightJoinedItems.Contains(ritem))
					{
						// An unmatched detail item is copied with no master item present, so its
						// attributes collide with nothing unless an earlier mapping renamed them.
						result.Add(joinItem(null, ritem, ctx, tempDetailAtts));
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Either side may be null, which happens for outer join rows. Master attributes are copied
		/// first and keep their names, and detail attributes are renamed around them.
		/// </summary>
		private static RSBItem joinItem(RSBItem left, RSBItem right, RSBContext ctx, Hashtable tempAtt)
		{
			RSBItem newItem = ctx.CreateItem();
			if (left != null)
			{
				newItem.CopyFrom(left);
			}

			if (right != null)
			{
				string[] rightAtts = right.ListAttrs();
				for (int index = 0; index < rightAtts.Length; index++)
				{
                    string AttName=null;
					// A cached output name is reused only if the new item has no value under it
					// yet. Otherwise the name is worked out again.
					if (tempAtt.ContainsKey(rightAtts[index]) && newItem.GetAttrCount((string)tempAtt[rightAtts[index]]) == 0)
					{
						AttName = (string)tempAtt[rightAtts[index]];
					}
					else
					{
						AttName = rightAtts[index];
						// The suffix is added until the name is free. Example: with master
						// attributes "title" and "title_detail", the detail attribute "title"
						// becomes "title_detail_detail".
						while (newItem.GetAttrCount(AttName) > 0)
						{
							AttName += "_detail";
						}
						tempAtt[rightAtts[index]] = AttName;
					}
                                            
					// Every value index of a multi-valued attribute is copied, keeping its
					// position.
					for (int vindex = 0; vindex < right.GetAttrCount(rightAtts[index]); vindex++)
					{
                        newItem.SetAttr(AttName, right.GetAttr(rightAtts[index], vindex), vindex);
					}
				}
			}
			return newItem;
		}

		private static bool compareJoinedItem(RSBItem left, RSBItem right, string jointype, ArrayList condictAtts, Hashtable tempDetailAtts)
		{
			// A cross join accepts every pair and ignores any conditions that were collected.
			if (SCROSSJOIN.Equals(jointype))
			{
				return true;
			}
			else
			{
				// The conditions are ANDed, and the first failing condition stops the check.
				for (int index = 0; index < condictAtts.Count; index++)
				{
					if (!((JoinCompareByOperator)condictAtts[index]).compare(left, right, tempDetailAtts))
					{
						return false;
					}
				}
				return true;
			}
		}
		private static void collectJoinCondict(string jointype, ArrayList conditionAtts, RSBContext ctx)
		{
			// master:attr# and detail:attr# are paired by index, so their counts must be equal.
			int counit = ctx.GetInputCount("master:attr");
			int cdunit = ctx.GetInputCount("detail:attr");
			if (counit != cdunit)
			{
				throw Ext.AsRSBException("The numbers of master:attr and detail:attr are not match.");
			}

			// A cross join may have no conditions, but every other type needs at least one pair.
			if (!SCROSSJOIN.Equals(jointype) && counit <= 0)
			{
				throw Ext.AsRSBException("The " + jointype + " needs one valid join condition at least.");
			}

			int cdtLength = ctx.GetInputCount("conditionop");

			for (int index = 0; index < counit; index++)
			{
				// An operator is optional for each index. A missing or empty conditionop at that
				// index falls back to "=".
				string op = null;
				if (cdtLength > index)
				{
					op = ctx.GetInput("conditionop", index);
				}
				// Each condition is checked when it is built, so an empty attribute name or an
				// unknown operator fails here, before any feed is fetched.
				conditionAtts.Add(new JoinCompareByOperator(
										ctx.GetInput("master:attr", index),
										ctx.GetInput("detail:attr", index),
										(Ext.IsEmpty(op) ? JoinCompareByOperator.SEQUAL : op)
									)
								);
			}
		}

		#region common join conditions
		/// <summary>
		/// The field belongs to the instance, and Exec adds that run's conditions to its list.
		/// </summary>
		private _Condition m_condictions;
		#endregion
	}
}
