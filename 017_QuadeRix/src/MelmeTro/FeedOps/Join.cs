/*
 * Joins two feeds the way SQL joins two tables. Exec reads the master and detail feeds through two
 * JoinFeedReader objects and builds the JoinCondition list from the indexed inputs before either
 * feed is run. The detail feed may be fetched on another thread, and Exec must wait for it before
 * joining. JoinItems compares every master/detail pair, merges each matching pair into one output
 * item, and for outer joins adds the items that matched nothing. JoinHelper.CompareValues parses
 * attribute values as numbers, then dates, then plain strings, and caches each parsed value for
 * the whole join.
 */
using System;
using System.Collections;
using MelmeTro;
using QuadeRix;
using System.Web;

namespace MelmeTro.FeedOps
{
	public class Join : FeedRequestHelpers, RSBOperation
	{
		/// <summary>
		/// Holds the per-feed credential and header input descriptions under master: and detail:
		/// prefixes, spliced into Info; JoinFeedReader.Run reads user, password and auth under
		/// these same prefixes.
		/// </summary>
		const string JOIN_TYPES = "<input name='master:user' desc='The user requesting authentication to use for get the master feed.'/><input name='master:password' desc='The password to use for authentication.'/><input name='master:auth' desc='The authentication scheme to use.' values='basic,digest'/><input name='master:http_headers' desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/><input name='detail:user' desc='The user requesting authentication to use for get the detail feed.'/><input name='detail:password' desc='The password to use for authentication.'/><input name='detail:auth' desc='The authentication scheme to use.' values='basic,digest'/><input name='detail:http_headers' desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/>";

		/// <summary>
		/// JoinCondition objects appended by SetJoinAttributes during Exec and checked for every
		/// master/detail pair.
		/// </summary>
		ArrayList JoinAttrs = new ArrayList();
		/// <summary>
		/// Default only; Exec overwrites it from the jointype input before it is used.
		/// </summary>
		string JoinType = CROSSJOIN;
		/// <summary>
		/// These are compared with InvariantCultureIgnoreCase, so values such as 'Left Outer Join'
		/// from Info match. Any stored value other than the cross or outer constants behaves as an
		/// inner join, emitting matched pairs only.
		/// </summary>
		const string CROSSJOIN = "cross join";
		const string INNERJIOIN = "inner join";
		const string LEFTOUTER = "left outer join";
		const string RIGHTOUTER = "right outer join";
		const string FULLJOIN = "full outer join";

		public string Info()
		{
			// Inputs ending in '#' may repeat; SetJoinAttributes reads them by index, pairing the
			// i-th master:attr with the i-th detail:attr and conditionop.
			string info = "<rsb:info desc='Joins the items of the feeds.'>" +
						"<ns prefix='feed' name='http://www.feedhub.example/ns?BeldeVio/v2/'/>" +
						JOIN_TYPES +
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
			return info;
		}

		public void Exec(RSBContext ctx)
		{
			// Read first, because it decides both how the detail feed is fetched and whether Exec
			// must wait for it later.
			bool parallel = ReadOnlyItemException.ParseBool(ctx.GetInput("parallel"), 70, 30);
			if (RsbUtilities.IsDisabled())
			{
				RsbUtilities.ValidateGaeOptions(ctx, null);
			}

			// connect to the two feed to join
			string master_url = ctx.GetInput("master");
			string detail_url = ctx.GetInput("detail");
			// Each reader keeps its prefix, so Run reads only that feed's own credentials.
			JoinFeedReader master = new JoinFeedReader(ctx, master_url, "master:");
			JoinFeedReader detail = new JoinFeedReader(ctx, detail_url, "detail:");
			// The stored value drives condition validation, the cross-join shortcut and the
			// outer-join handling.
			JoinType = TransferEventsBase.EncodeValue(ctx.GetInput("jointype"), '\u0140', 347);
			// Runs before any feed is fetched, so mismatched or missing conditions fail without
			// network traffic.
			SetJoinAttributes(JoinType, JoinAttrs, ctx);

			if (ReadOnlyItemException.ParseBool(ctx.GetInput("nolocal"), 81, 9))
			{
				// Both URLs are checked before either reader runs.
				ValidateRemoteFeeds(new string[] { master_url, detail_url });
			}
			if (parallel)
			{
				// The detail feed is fetched on another thread while master runs on this one.
				QueueFeedFetch(detail);
			}
			else
			{
				detail.Run();
			}

			master.Run();
			if (parallel)
			{
				// Results must not be read until the detail reader signals Completed. An exception
				// it caught on its thread is rethrown here with the feed:join source.
				detail.Completed.WaitOne();
				if (detail.Error != null)
					throw JoinHelper.WrapException(detail.Error);
			}
			// Output order is matched pairs in master order, then unmatched masters, then
			// unmatched details.
			ArrayList items = JoinItems(master.Results, detail.Results, JoinType, JoinAttrs, ctx);
			for (int i = 0; i < items.Count; i++)
			{
				// Each merged item is copied onto the context's output item before it is pushed.
				ctx.GetOutputItem().CopyFrom((RSBItem)items[i]);
				ctx.PushItem();
			}
		}


		/// <summary>
		/// Nested loop over every master and detail item, so m masters and d details cost m*d
		/// comparisons. jointItems and jointItems2 record the items that matched at least once.
		/// Example: masters A and B, detail X, left outer join, only A matches X: the output is
		/// A+X, then B alone.
		/// </summary>
		static ArrayList JoinItems(ArrayList masterItems, ArrayList detailItems, string jointype, ArrayList attrs, RSBContext ctx)
		{
			ArrayList items = new ArrayList();
			ArrayList jointItems = new ArrayList();
			ArrayList jointItems2 = new ArrayList();
			// Parsed-value cache shared by all comparisons in this join, so each distinct raw
			// string is parsed at most once.
			ObjectTable dirtyVals = new ObjectTable();
			// newNames is shared by every merge in this join, so a detail attribute keeps its rename
			// in later output items while the renamed name is free there.
			ObjectTable newNames = new ObjectTable();

			for (int i = 0; i < masterItems.Count; i++)
			{
				RSBItem item = (RSBItem)masterItems[i];

				for (int j = 0; j < detailItems.Count; j++)
				{
					RSBItem item2 = (RSBItem)detailItems[j];
					if (SatisfyJoinCondition(item, item2, jointype, attrs, dirtyVals))
					{
						items.Add(MergeItem(item, item2, ctx, newNames));
						if (!jointItems.Contains(item))
							jointItems.Add(item);
						if (!jointItems2.Contains(item2))
							jointItems2.Add(item2);
					}
				}
			}

			// The count comparison skips the second pass when every item already matched. Only
			// left or full outer joins keep unmatched masters; right or full outer joins keep
			// unmatched details.
			bool unJointedMasters = jointItems.Count < masterItems.Count && (LEFTOUTER.Equals(jointype, StringComparison.InvariantCultureIgnoreCase) || FULLJOIN.Equals(jointype, StringComparison.InvariantCultureIgnoreCase));
			bool unJointedDetails = jointItems2.Count < detailItems.Count && (RIGHTOUTER.Equals(jointype, StringComparison.InvariantCultureIgnoreCase) || FULLJOIN.Equals(jointype, StringComparison.InvariantCultureIgnoreCase));

			if (unJointedMasters)
			{
				for (int i = 0; i < masterItems.Count; i++)
				{
					RSBItem item = (RSBItem)masterItems[i];
					if (!jointItems.Contains(item))
					{
						// A master with a null detail yields a copy of the master item alone.
						items.Add(MergeItem(item, null, ctx, newNames));
					}
				}
			}
			if (unJointedDetails)
			{
				for (int j = 0; j < detailItems.Count; j++)
				{
					RSBItem item2 = (RSBItem)detailItems[j];
					if (!jointItems2.Contains(item2))
					{
						// The item starts empty, so detail attributes keep their names unless
						// newNames holds a rename that is free.
						items.Add(MergeItem(null, item2, ctx, newNames));
					}
				}
			}
			return items;
		}


		/// <summary>
		/// Copies the master's attributes, then adds the detail's, appending "_detail" until a name
		/// is unused. Example: if the master has title and title_detail, the detail's title becomes
		/// title_detail_detail.
		/// </summary>
		static RSBItem MergeItem(RSBItem master, RSBItem detail, RSBContext ctx, ObjectTable newNames)
		{
			RSBItem item = ctx.CreateItem();

			if (master != null)
			{
				item.CopyFrom(master);
			}

			if (detail != null)
			{
				string[] attrs = detail.ListAttrs();
				for (int j = 0; j < attrs.Length; j++)
				{
					string attrName = attrs[j];
					// A remembered rename is reused only when that name is still free in this
					// item; otherwise the name is recomputed and the mapping overwritten.
					if (newNames.ContainsKey(attrName) && item.GetAttrCount((string)newNames[attrName]) == 0)
					{
						attrName = (string)newNames[attrName];
					}
					else
					{
						while (item.GetAttrCount(attrName) > 0)
						{
							attrName = attrName + "_detail";
						}

						//remember the renames, so that we don't have to recalculate everytime
						newNames[attrs[j]] = attrName;
					}

					// Copies every value index of the detail attribute, so multi-valued attributes
					// keep their positions.
					for (int k = 0; k < detail.GetAttrCount(attrs[j]); k++)
					{
						item.SetAttr(attrName, detail.GetAttr(attrs[j], k), k);
					}
				}
			}
			return item;
		}

		/// <summary>
		/// Check wether the two items satisfy the join conditions.
		/// </summary>
		static bool SatisfyJoinCondition(RSBItem masterItem, RSBItem detailItem, string joinType, ArrayList attrs, ObjectTable dirtyVals)
		{
			// A cross join ignores all conditions, so every pair matches and the result has m*d
			// items.
			if (CROSSJOIN.Equals(joinType, StringComparison.InvariantCultureIgnoreCase))
			{
				return true;
			}
			// All conditions must hold. An empty list returns true, which SetJoinAttributes
			// prevents for non-cross joins.
			for (int i = 0; i < attrs.Count; i++)
			{
				if (!((JoinCondition)attrs[i]).Matches(masterItem, detailItem, dirtyVals))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Validates and builds the conditions. Operators are optional per index: with two
		/// master:attr values and one conditionop, the second condition uses "=".
		/// </summary>
		static void SetJoinAttributes(string jointype, ArrayList attrs, RSBContext ctx)
		{

			int masterAttrCount = ctx.GetInputCount("master:attr");
			int detailAttrCount = ctx.GetInputCount("detail:attr");
			if (masterAttrCount != detailAttrCount)
			{
				throw JoinHelper.CreateError("The numbers of master:attr and detail:attr are not match.");
			}

			if (!CROSSJOIN.Equals(jointype, StringComparison.InvariantCultureIgnoreCase) && masterAttrCount == 0)
			{
				throw JoinHelper.CreateError("The " + jointype + " needs one valid join condition at least.");
			}
			int opcnt = ctx.GetInputCount("conditionop");
			for (int i = 0; i < masterAttrCount; i++)
			{
				object op = null;
				if (opcnt > i)
				{
					op = ctx.GetInput("conditionop", i);
				}
				// An empty or missing operator defaults to "="; the JoinCondition constructor
				// rejects empty attribute names and unknown operators.
				attrs.Add(new JoinCondition(ctx.GetInput("master:attr", i), ctx.GetInput("detail:attr", i), JoinHelper.IsNullOrEmpty((string)op) ? "=" : (string)op));
			}
		}
	}
}

namespace QuadeRix
{
	/// <summary>
	/// One comparison between a named master attribute and a named detail attribute, using one of
	/// six operators.
	/// </summary>
	internal sealed class JoinCondition
	{
		public const string EqualOp = "=";
		public const string NotEqualOp = "<>";
		public const string GreaterOp = ">";
		public const string LessOp = "<";
		public const string GreaterEqualOp = ">=";
		public const string LessEqualOp = "<=";
		string MasterAttr;
		string DetailAttr;
		string Operation = EqualOp;

		internal JoinCondition(string ma, string da, string op)
		{
			if (JoinHelper.IsNullOrEmpty(ma))
			{
				throw JoinHelper.CreateError("The master attribute name should not be empty.");
			}
			if (JoinHelper.IsNullOrEmpty(da))
			{
				throw JoinHelper.CreateError("The detail attribute name should not be empty.");
			}
			// A null op matches none of the six strings and is rejected as invalid.
			if (!EqualOp.Equals(op, StringComparison.InvariantCultureIgnoreCase) &&
				!NotEqualOp.Equals(op, StringComparison.InvariantCultureIgnoreCase) &&
				!GreaterOp.Equals(op, StringComparison.InvariantCultureIgnoreCase) &&
				!LessOp.Equals(op, StringComparison.InvariantCultureIgnoreCase) &&
				!GreaterEqualOp.Equals(op, StringComparison.InvariantCultureIgnoreCase) &&
				!LessEqualOp.Equals(op, StringComparison.InvariantCultureIgnoreCase))
			{
				throw JoinHelper.CreateError("Invalid operator.");
			}
			MasterAttr = ma;
			DetailAttr = da;
			Operation = op;
		}

		public bool Matches(RSBItem masterItem, RSBItem detailItem, ObjectTable dirtyVals)
		{
			// Null attributes take part too: CompareValues orders null below any value and treats
			// two nulls as equal.
			int cmp = JoinHelper.CompareValues(masterItem.GetAttr(MasterAttr), detailItem.GetAttr(DetailAttr), dirtyVals);
			if (EqualOp.Equals(Operation, StringComparison.InvariantCultureIgnoreCase))
			{
				return cmp == 0;
			}
			else if (NotEqualOp.Equals(Operation, StringComparison.InvariantCultureIgnoreCase))
			{
				return cmp != 0;
			}
			else if (GreaterOp.Equals(Operation, StringComparison.InvariantCultureIgnoreCase))
			{
				return cmp < 0;
			}
			else if (LessOp.Equals(Operation, StringComparison.InvariantCultureIgnoreCase))
			{
				return cmp > 0;
			}
			else if (GreaterEqualOp.Equals(Operation, StringComparison.InvariantCultureIgnoreCase))
			{
				return cmp <= 0;
			}
			else if (LessEqualOp.Equals(Operation, StringComparison.InvariantCultureIgnoreCase))
			{
				return cmp >= 0;
			}
			else
			{
				// Not reached for conditions built by the constructor, which accepts only the six
				// operators.
				throw JoinHelper.CreateError("Invalid operator " + Operation);
			}
		}
	}

	internal sealed class JoinHelper
	{
		/// <summary>
		/// Tags every error raised by the join, including wrapped errors from the detail thread.
		/// </summary>
		private const string ErrorSource = "feed:join";

		public static RSBException CreateError(string message)
		{
			return new RSBException(ErrorSource, message);
		}

		public static RSBException WrapException(Exception exception)
		{
			return CreateError(ExceptionMessageReader.GetExceptionMessage(exception, 801, 882));
		}

		public static bool IsNullOrEmpty(string value)
		{
			return value == null || value.Length == 0;
		}

		/// <summary>
		/// Tries EncodingStream.ComputeRatio, then CronHelpers.ParseDate; if both throw, the raw
		/// string is returned.
		/// </summary>
		private static object ParseValue(string value)
		{
			try
			{
				return EncodingStream.ComputeRatio(value, 435, '\u01D7');
			}
			catch (Exception)
			{
				try
				{
					return CronHelpers.ParseDate(value, 936, 935);
				}
				catch (Exception)
				{
					return value;
				}
			}
		}

		/// <summary>
		/// Returns a negative, zero or positive result. Two doubles or two DateTimes compare by
		/// value; any other mix, including a number against plain text, compares the raw strings.
		/// </summary>
		public static int CompareValues(string a, string b, ObjectTable cache)
		{
			int result = 0;
			if (a == null)
			{
				if (b != null)
				{
					result = -1;
				}
			}
			else if (b == null)
			{
				result = 1;
			}
			else
			{
				// The cache is keyed by raw string, so a value seen in an earlier pair is not
				// parsed again.
				object aValue = cache.ContainsKey(a) ? cache.Get(a) : ParseValue(a);
				object bValue = cache.ContainsKey(b) ? cache.Get(b) : ParseValue(b);
				if (aValue is double && bValue is double)
				{
					result = ((double)aValue).CompareTo((double)bValue);
				}
				else if (aValue is DateTime && bValue is DateTime)
				{
					result = ((DateTime)aValue).CompareTo((DateTime)bValue);
				}
				else
				{
					result = MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue(a, b, 347, '\u0127');
				}
				// Parse results are stored after the comparison; the string fallback is cached
				// too, so failed parses are not retried.
				if (!cache.ContainsKey(a))
				{
					cache.Set(a, aValue);
				}
				if (!cache.ContainsKey(b))
				{
					cache.Set(b, bValue);
				}
			}
			return result;
		}
	}
}
