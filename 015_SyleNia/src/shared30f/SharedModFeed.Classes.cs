/*
 * Holds the helpers behind the feed join. JoinCompareByOperator checks one master/detail attribute
 * condition, and AsyncStateJoin fetches one feed with its prefixed credentials and keeps copies of
 * the fetched items. Ext builds feed:join exceptions and compares attribute strings, as numbers,
 * then dates, then text. Parsed values are cached in a hashtable that the caller passes in and
 * keeps between calls.
 */
#pragma warning disable 1591

using System;
using System.Collections;
using MelmeTro;
using MelmeTro.FeedOps;

namespace shared30f
{
    /// <summary>
    /// Holds one join condition: a master attribute name, a detail attribute name and one of six
    /// operator strings.
    /// </summary>
    sealed class JoinCompareByOperator
    {
        public const string SEQUAL = "=";
        public const string SUNEQUAL = "<>";
        public const string SLARGERTHAN = ">";
        public const string SSMALLERTHAN = "<";
        public const string SLARGEREQUAL = ">=";
        public const string SSMALLEREQUAL = "<=";

        internal JoinCompareByOperator(string leftAttName, string rightAttName, string op)
        {
            if (Ext.IsEmpty(leftAttName))
            {
                throw Ext.AsRSBException("The master attribute name should not be empty.");
            }

            if (Ext.IsEmpty(rightAttName))
            {
                throw Ext.AsRSBException("The detail attribute name should not be empty.");
            }

            // The operator must match one of the six strings exactly. A missing operator is
            // replaced by "=" before this constructor is called.
            if (!SEQUAL.Equals(op)
                && !SUNEQUAL.Equals(op)
                && !SLARGERTHAN.Equals(op)
                && !SSMALLERTHAN.Equals(op)
                && !SLARGEREQUAL.Equals(op)
                && !SSMALLEREQUAL.Equals(op))
            {
                throw Ext.AsRSBException("Invalid operator.");
            }
            m_leftAttName = leftAttName;
            m_rightAttName = rightAttName;
            m_op = op;
        }

        public bool compare(RSBItem left, RSBItem right, Hashtable tempDetailAtts)
        {
            // compareTo's sign is mapped to a result for each operator: "=" needs zero and "<>"
            // needs non-zero.
            int r = Ext.compareTo(left.GetAttr(m_leftAttName), right.GetAttr(m_rightAttName), tempDetailAtts);

            if (SEQUAL.Equals(m_op))
                return r == 0;

            else if (SUNEQUAL.Equals(m_op))
                return r != 0;

            else if (SLARGERTHAN.Equals(m_op))
                return r < 0;

            else if (SSMALLERTHAN.Equals(m_op))
                return r > 0;

            else if (SLARGEREQUAL.Equals(m_op))
                return r <= 0;

            else if (SSMALLEREQUAL.Equals(m_op))
                return r >= 0;

            else
                throw Ext.AsRSBException("Invalid operator " + m_op);
        }

        string m_leftAttName;
        string m_rightAttName;
        string m_op = SEQUAL;
    }

    /// <summary>
    /// Fetches one of the joined feeds and collects its items.
    /// </summary>
    sealed class AsyncStateJoin : AsyncState
    {
        private string credINfo;
        /// <summary>
        /// FireItem fills this list in the order items arrive, and Join reads it once the fetch has
        /// finished.
        /// </summary>
        public ArrayList result = new ArrayList();

        /// <param name="ctx"></param>
        /// <param name="feedUrl"></param>
        /// <param name="prefix"></param>
        internal AsyncStateJoin(RSBContext ctx, string feedUrl, string prefix)
        {
            OriginalContext = ctx;
            this.ContextUsed = OriginalContext;
            Feed = feedUrl;
            credINfo = prefix;
        }

        public override void FireItem(RSBItem item)
        {
            // Each fired item is copied into a new item, so the list holds the contents at the
            // time of the fire.
            RSBItem col = (RSBItem)ContextUsed.CreateItem();
            try
            {
                col.CopyFrom(item);
            }
            catch (RSBException)
            {
            }
            result.Add(col);
        }

        public override void Invoke()
        {
            // The lock serialises reading inputs and creating items on the shared context when
            // master and detail run on separate threads.
            lock (OriginalContext)
            {
                object user = OriginalContext.GetInput(credINfo + "user");
                object password = OriginalContext.GetInput(credINfo + "password");
                object auth = OriginalContext.GetInput(credINfo + "auth");

                // Credentials apply only when user and password are strings and auth is non-null.
                if (((user is string) && (password is string)) && ((auth as string) != null))
                {
                    Authentication myAuth = new Authentication();
                    myAuth.User = (string)user;
                    myAuth.Password = (string)password;
                    myAuth.Url = Feed;
                    // Only the lowercase "basic" and "digest" set a scheme. Any other value leaves
                    // AuthScheme unassigned here.
                    if ("basic".Equals((string)auth))
                    {
                        myAuth.AuthScheme = 0;
                    }
                    else if ("digest".Equals((string)auth))
                    {
                        myAuth.AuthScheme = 1;
                    }
                    // The authentication goes onto a new output item of the shared context before
                    // base.Invoke fetches the feed.
                    OutputItem itemOut = (OutputItem)((IBuilder)ContextUsed).CreateItem();
                    itemOut.SetAuthentication(myAuth);
                }
            }

            base.Invoke();
        }

    }/// <summary>
    /// RSBException
    /// </summary>
    sealed class Ext
    {

        /// <summary>
        /// Common exception creater
        /// </summary>
        /// <param name="emessage"></param>
        /// <returns></returns>

        private const string SRSBIND16757 = "feed:join";

        public static RSBException AsRSBException(string emessage)
        {
            RSBException ops = new RSBException(SRSBIND16757, emessage);
            return ops;
        }

        /// <summary>
        /// Only the message of the wrapped exception is kept.
        /// </summary>
        public static RSBException AsRSBException(Exception ex)
        {
            RSBException ops = AsRSBException(ex.Message);
            return ops;
        }


        public static bool IsEmpty(string s)
        {
            return s == null || s.Length <= 0;
        }

        /// <summary>
        /// Returns a boxed double if the string parses as one, otherwise a DateTime, otherwise the
        /// string itself.
        /// </summary>
        static object parseNumWithoutEx(string str)
        {

            try
            {
                return double.Parse(str);
            }
            catch (Exception)
            {
                try
                {
                    return DateTime.Parse(str);
                }
                catch (Exception)
                {
                    return str;
                }
            }
        }

        /// <summary>
        /// A null value sorts before any non-null value, and two nulls are equal. Example: "10" and
        /// "9" both parse as doubles and compare as 10 &gt; 9 (result 1), where text comparison
        /// would put "10" first.
        /// </summary>
        public static int compareTo(string l, string r, Hashtable tempDetailAtts)
        {

            int result = 0;
            object lvalue, rvalue;
            if (null == l)
            {
                if (null != r)
                {
                    result = -1;
                }
            }
            else if (null == r)
            {
                result = 1;
            }
            else
            {
                // Parse results are cached by the raw string, so a value shared by master and
                // detail items is parsed once.
                lvalue = tempDetailAtts.ContainsKey(l) ? tempDetailAtts[l] : parseNumWithoutEx(l);
                rvalue = tempDetailAtts.ContainsKey(r) ? tempDetailAtts[r] : parseNumWithoutEx(r);

                if (lvalue is double && rvalue is double)
                {
                    result = ((double)lvalue).CompareTo((double)rvalue);
                }

                else if (lvalue is DateTime && rvalue is DateTime)
                {
                    result = ((DateTime)lvalue).CompareTo((DateTime)rvalue);
                }
                else
                {
                    // Text comparison is used whenever the two values do not parse to the same
                    // type, for example "5" against "abc".
                    result = String.Compare(l, r);
                }

                if (!tempDetailAtts.ContainsKey(l))
                {
                    tempDetailAtts.Add(l, lvalue);
                }
                if (!tempDetailAtts.ContainsKey(r))
                {
                    tempDetailAtts.Add(r, rvalue);
                }
            }
            return result;
		}
	}
}
