/*
 * A base class for single-value formatters. Its array overload of Format checks that exactly one
 * non-null attribute value arrived and hands it, with the parameters, to the abstract string
 * overload that each subclass implements. The protected static helpers forward to FormatterUtil
 * and Utilities, so subclasses can parse parameters and format results through them.
 */
using System;
using System.Collections;
using System.Web;

using Formattersu;

namespace MelmeTro.Formatters
{
	public abstract class SingleValueNotNullFormatter
	{
		public abstract string Format(string aval, params string[] param);

		/// <summary>
		/// Accepts exactly one non-null value; both wrong cases and any failure inside Format are
		/// rethrown as RSBException with this formatter's name.
		/// </summary>
		public string Format(string[] aval, string[] param)
		{
			// A null aval array fails at aval.Length and is wrapped the same way. The wrapped
			// exception's message comes from ExceptionMessage(e), so even the RSBExceptions thrown
			// just below are replaced by new ones.
			try
			{
				if (aval.Length > 1)
				{
					throw new RSBException(Formattersu.FormatterUtil.FormatterTypeName(this), "This formatter accepts only single valued attributes.");
				}
				else if (aval.Length < 1 || aval[0] == null)
				{
					throw new RSBException(Formattersu.FormatterUtil.FormatterTypeName(this), "The attribute does not exist. This formatter cannot be called with nonexistent attributes.");
				}
				else
				{
					// A string argument plus a string array binds to the abstract overload, not
					// back to this method.
					return this.Format(aval[0], param);
				}
			}
			catch (Exception e)
			{
				throw new RSBException(Formattersu.FormatterUtil.FormatterTypeName(this), Formattersu.FormatterUtil.ExceptionMessage(e));
			}
		}

		protected const string FSTRINGNS = Core.FSTRINGNS;
		protected const string FDATENS = Core.FDATENS;
		protected const string FMATHNS = Core.FMATHNS;
		protected const string EMPTY = Core.EMPTY;

		protected static MelmeTro.core.RSBDateTime ParseDate(string value, MelmeTro.core.RSBDateTime defaultValue, string format)
		{
			return FormatterUtil.GetDate(value, defaultValue, format);
		}

		protected static string GetParamString(string value, string defaultValue) { return FormatterUtil.ConvertToString(value, defaultValue); }
		protected static int GetParamInt32(string value, int defaultValue) { return FormatterUtil.ParseInt(value, defaultValue); }
		protected static int Int32Val(string value, int defaultValue) { return FormatterUtil.ParseInt(value, defaultValue); }
		protected static double GetParamDouble(string value, double defaultValue) { return FormatterUtil.ParseDouble(value, defaultValue); }
		protected static bool BooleanVal(string value, bool defaultValue) { return FormatterUtil.ParseBool(value, defaultValue); }
		protected static string GetStringVal(int value) { return FormatterUtil.FormatInt(value); }
		protected static string Unwrap(Exception e) { return FormatterUtil.GetInnerException(e); }
		protected static string Base64Encode(string value) { return MelmeTro.core.Utilities.BASE64Encode(value); }

		/// <summary>
		/// Doubles each quote and puts a space for each line break, so the value fits one CSV field.
		/// </summary>
		protected static string CSVEscape(string value)
		{
			// The \r\n pair is replaced before lone \r and \n, so a Windows line break becomes one
			// space: a\r\nb gives a b. value must not be null.
			return value.Replace("\"", "\"\"").Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ');
		}

		internal static bool ContainsItem<T0, T1>(T0 list, T1 item, int key, short check) where T0 : ArrayList
		{
			return list.Contains(item);
		}

	}
}
