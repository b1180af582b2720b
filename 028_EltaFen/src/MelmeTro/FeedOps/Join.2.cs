/*
 * Supports joining a master feed with a detail feed. JoinCondition compares one attribute of each
 * item with SmartCompare, which parses values as numbers or dates and caches the parsed forms.
 * JoinState gathers copies of the detail feed's items while the feed is read. Utilities supplies
 * feed:join exceptions and the comparison helpers.
 */
using System;
using MelmeTro;

using System.Web;

using BeldeVioClass = MelmeTro.BeldeVio;


namespace MelmeTro.FeedOps
{
	/// <summary>
	/// Summary description for Join.
	/// </summary>
	internal sealed class JoinCondition
	{
		public const string EQUALTO = "=";
		public const string NOTEQUALTO = "<>";
		public const string GREATERTHAN = ">";
		public const string LESSTHAN = "<";
		public const string GREATERTHANOREQUALTO = ">=";
		public const string LESSTHANOREQUALTO = "<=";
		
		private string masterAttr;
		private string detailAttr;
		private string comparisonOperator = EQUALTO;

		/// <summary>
		/// Rejects an empty attribute name or any operator other than the six constants; operators
		/// match exactly, so " = " with spaces fails.
		/// </summary>
		internal JoinCondition(string masterAttr, string detailAttr, string comparisonOperator)
		{
			if (Utilities.IsNullOrEmpty(masterAttr))
				throw Utilities.CreateException("The master attribute name should not be empty.");
			if (Utilities.IsNullOrEmpty(detailAttr))
				throw Utilities.CreateException("The detail attribute name should not be empty.");
			if (comparisonOperator != EQUALTO
				&& comparisonOperator != NOTEQUALTO
				&& comparisonOperator != GREATERTHAN
				&& comparisonOperator != LESSTHAN
				&& comparisonOperator != GREATERTHANOREQUALTO
				&& comparisonOperator != LESSTHANOREQUALTO)
				throw Utilities.CreateException("Invalid operator.");

			this.masterAttr = masterAttr;
			this.detailAttr = detailAttr;
			this.comparisonOperator = comparisonOperator;
		}

		
		/// <summary>
		/// c compares master to detail, and each branch tests 0 against c, so operators read with
		/// the detail value on the left; e.g. master "3", detail "5" gives c = -1, so "&gt;" is
		/// true and "&lt;" false.
		/// </summary>
		public bool Evaluate(RSBItem masterItem, RSBItem detailItem, ElementCounter cache)
		{
			int c = Utilities.SmartCompare(masterItem.GetAttr(masterAttr), detailItem.GetAttr(detailAttr), cache);
			if (comparisonOperator == EQUALTO)
				return (0 == c);
			else if (comparisonOperator == NOTEQUALTO)
				return (0 != c);
			else if (comparisonOperator == GREATERTHAN)
				return (0 > c);
			else if (comparisonOperator == LESSTHAN)
				return (0 < c);
			else if (comparisonOperator == GREATERTHANOREQUALTO)
				return (0 >= c);
			else if (comparisonOperator == LESSTHANOREQUALTO)
				return (0 <= c);
			else
				throw Utilities.CreateException("Invalid operator " + comparisonOperator);
		}
	}


	/// <summary>
	/// Collects a copy of each fired item into Items; the constructor uses one context as both
	/// original and used context.
	/// </summary>
	internal sealed class JoinState : AsyncState
	{
        public ObjectList Items = new ObjectList();

		private string authPrefix;

		internal JoinState(RSBContext ctx, string feed, string authPrefix)
		{
			ContextUsed = OriginalContext = ctx;
			Feed = feed;
			this.authPrefix = authPrefix;
		}

		/// <summary>
		/// A failed copy is swallowed and the new item is still added, possibly without all of the
		/// source's values.
		/// </summary>
		public override void FireItem(RSBItem rsbitem)
		{
			RSBItem outItem = ContextUsed.CreateItem();
			try
			{
				outItem.CopyFrom(rsbitem);
			}
			catch(RSBException)
			{}
                Items.Add(outItem);
		}

		/// <summary>
		/// Under the original context's lock, the three credential inputs under authPrefix are
		/// read, and only when all are present is an AuthInfo passed to the cache manager's
		/// invalidate; base.Invoke then runs outside the lock.
		/// </summary>
		public override void Invoke()  
		{ 
			// Needs to lock the the Original Context here
			// as we need to synchronize the invocation
			// order
			lock(OriginalContext)
			{
				string user = OriginalContext.GetInput(authPrefix + "user");
				string password = OriginalContext.GetInput(authPrefix + "password");
				string auth = OriginalContext.GetInput(authPrefix + "auth");

				if (user != null && password != null && auth != null)
				{
					AuthInfo au = new AuthInfo();
					au.UserName  = user;
					au.Password = password;
					au.URL = Feed;
					// Matching is case-sensitive, and any value other than "basic" or "digest"
					// leaves AuthType at its default.
					if (auth == "basic")
						au.AuthType = AuthenticationType.Basic;
					else if (auth == "digest")
						au.AuthType = AuthenticationType.Digest;

                    CacheManager cacheManager = ((EngineContext)ContextUsed).GetCacheManager();
					cacheManager.invalidate(au);
				}
			}
			base.Invoke();
		}	
	}

	internal sealed class Utilities
	{
		private const string EXCEPTION_PREFIX = "feed:join";

		public static RSBException CreateException(string message)
		{
			return new RSBException(EXCEPTION_PREFIX, message);
		}

		public static RSBException CreateException(Exception ex)
		{
			return CreateException(ex.ToString());
		}

		public static bool IsNullOrEmpty(string str)
		{
			return (str == null || str.Length <= 0);
		}

		/// <summary>
		/// Tries a double first, then a DateTime, both under the current culture; text that fits
		/// neither comes back as the original string.
		/// </summary>
		private static object TryParseDoubleOrDate(string str)
		{
			try {
				return Double.Parse(str);
			} catch (Exception) {
			}
			try {
				return DateTime.Parse(str);
			} catch (Exception) {
				return str; // return the string as it cant be parsed to a date or double
			}
		}

		/// <summary>
		/// Nulls sort first and two nulls are equal. Values compare as doubles only when both parse
		/// as doubles and as dates only when both parse as dates; otherwise the raw strings are
		/// compared. E.g. "10" against "9" gives 1 numerically, though as text "10" sorts first.
		/// </summary>
		public static int SmartCompare(string str1, string str2, ElementCounter cache)
		{
			int ret = 0;
			if (str1 == null)
			{
				if (str2 != null)
					ret = -1;
			}
			else if (str2 == null)
			{
				ret = 1;
			}
			else
			{
				// The cache maps each raw string to its parsed object, so repeated values across
				// many item pairs are parsed once.
				object obj1 = cache.Contains(str1) ? cache.Get(str1) : TryParseDoubleOrDate(str1);
				object obj2 = cache.Contains(str2) ? cache.Get(str2) : TryParseDoubleOrDate(str2);

				if (obj1 is double && obj2 is double)
					ret = ((double)obj1).CompareTo((double)obj2);
				else if (obj1 is DateTime && obj2 is DateTime)
					ret = ((DateTime)obj1).CompareTo((DateTime)obj2);
				else
					ret = string.Compare(str1, str2);

				if (!cache.Contains(str1))
					cache.Add(str1, obj1);
				if (!cache.Contains(str2))
					cache.Add(str2, obj2);
			}

			return ret;
		}
	}
}
