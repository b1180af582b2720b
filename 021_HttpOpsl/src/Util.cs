/*
 * Builds exceptions with optionally localized messages and defines two exception types.
 * GetLocalizedMessage translates the key only for a non-default language and a non-null provider,
 * then formats it when arguments are given. The CreateException methods wrap that text in an
 * RSBException. FilterCriteria is an exception that also carries a field, value, operator, tag,
 * index and order, with defaults set by both constructors and copied as a group by CopyFrom.
 */
namespace HttpOpsl
{
	using System;
	using System.Security.Cryptography;
using System.Net.Sockets;
using MelmeTro;

	/// <summary>
	/// Languages definition
	/// </summary>
	public class ErrorFactory
	{
        // Default language
        public static string DefaultCulture = "en";
        public static string JapaneseCulture = "jp";

        static string CUR_LANG = ErrorFactory.DefaultCulture;

		/// <summary>
		/// A null or empty format string yields "" and is not formatted.
		/// </summary>
		static string LoadString(string str, object[] args) 
		{
			IComparable ret = "";
			if (!OAuthValidator.IsNullOrEmpty(str))
				ret = string.Format(str, args);

			return ret as string;
		}

		public static string GetLocalizedMessage(ResourceProvider provider, string key, object[] args)
		{
			string message = key;
			// Translation is skipped when the language is the default "en" or there is no
			// provider, in which case the key itself becomes the message.
			if (!(provider == null || string.Equals(CUR_LANG, DefaultCulture)))
			{
				message = provider.Localize(CUR_LANG, message);
			}

			// Formats only when arguments exist. For example, "File {0} missing" with ["a"]
			// becomes "File a missing".
			if (args.Length > 0)
			{
				message = LoadString(message, args);
			}

			return message;
		}

		public static RSBException CreateException(ResourceProvider provider, string msg, string key, object[] args)
		{
			System.Exception ex = CreateExceptionWithInner(provider, msg, key, null, args);
			return ex as RSBException;
		}

		public static RSBException CreateExceptionWithInner(ResourceProvider provider, string msg, string key, System.Exception e, object[] args)
		{
			string strMsg = GetLocalizedMessage(provider, key, args);

			// When an inner exception is given, its text is added to the new exception's stack
			// trace.
			object ex = new RSBException(msg, strMsg, e);
			if (e != null)
			{
				((RSBException)ex).AddStackTrace(OAuthValidator.ExceptionText(e));
			}
			return ex as RSBException;
		}
	}

	public class WrappedBusException : RSBException
	{
		public WrappedBusException(string msg) : base("", msg) {}
		public WrappedBusException(Exception e) : base("", e.Message, e) {}
	}

	public class FilterCriteria : RSBException
	{
		/// <summary>The text in upper case.</summary>
		internal static string ToUpperString<T0>(T0 text, int key1, int key2) where T0 : class
		{
			// The cast throws InvalidCastException unless the text is actually a string.
			return ((string)(object)text).ToUpper();
		}

		private string field;
		private string value;
		private string op;
		private string tag;
		private int index;
		private int order;

		public FilterCriteria(string msg) : base("", msg)
		{
			field = "";
			value = "";
			// The defaults are an EQUALS operator, empty strings, and -1 for index and order.
			op = "EQUALS";
			tag = "";
			index = -1;
			order = -1;
		}

		public FilterCriteria(string code, string msg) : base(code, msg)
		{
			field = "";
			value = "";
			op = "EQUALS";
			tag = "";
			index = -1;
			order = -1;
		}

		public void SetIndex(int index)
		{
			this.index = index;
		}

		public int GetIndex()
		{
			return index;
		}

		public void SetOrder(int order)
		{
			this.order = order;
		}

		public int GetOrder()
		{
			return order;
		}

		public void SetField(string field)
		{
			this.field = field;
		}

		public string GetField()
		{
			return field;
		}

		public void SetValue(string value)
		{
			this.value = value;
		}

		public string GetValue()
		{
			return value;
		}

		public void SetOperator(string op)
		{
			this.op = op;
		}

		public string GetOperator()
		{
			return op;
		}

		public string GetTag()
		{
			return tag;
		}

		/// <summary>
		/// Copies all six fields, including the tag, which has no setter here.
		/// </summary>
		public void CopyFrom(FilterCriteria other)
		{
			index = other.GetIndex();
			order = other.GetOrder();
			field = other.GetField();
			value = other.GetValue();
			op = other.GetOperator();
			tag = other.GetTag();
		}
	}
}
