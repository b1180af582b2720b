/*
 * A formatter whose Format parses the attribute as a double, passes it through
 * platform.ApplyMathOperation and formats the result with FormatDouble. The class also holds small
 * generic date helpers.
 */
using System;
using System.Globalization;
using System.Web;
using Formattersu;
using MelmeTro.FeedFormatters;
using MelmeTro.ItemFormatters;


namespace MelmeTro.Formatters
{
	public class abs : SingleValueNotNullFormatter, RSBFormatter
	{
		// rss:attr tag info
		public string Info()
		{
			return "<mirorel:info title='[rss:attr | " + Formattersu.FormatterUtil.FormatterTypeName(this) + "()]' desc='Returns the absolute value of the numeric attribute value.'>" +
				"<ns prefix=Math             name=http://www.formatkit.example/formatters/math /><" +
				"output desc='The absolute value of the specified attribute value.'/>" +
				"</mirorel:info>";
		}

		// Local processing
		public override string Format(string aval, string[] param)
		{
			string resultValue = Formattersu.FormatterUtil.FormatDouble(platform.ApplyMathOperation(Formattersu.FormatterUtil.ParseDouble(aval, 0), 701, 686));
			return resultValue;
		}

		/// <summary>
		/// text must be a string at runtime or the cast throws InvalidCastException. On a failed
		/// parse, TryParse returns false and sets result to DateTime.MinValue.
		/// </summary>
		internal static bool TryParseDate<T0, T1>(T0 text, T1 provider, DateTimeStyles styles, ref DateTime result, char key, short check) where T0 : class where T1 : IFormatProvider
		{
			return DateTime.TryParse((string)(object)text, provider, styles, out result);
		}

		/// <summary>
		/// The result is positive when first is later than second.
		/// </summary>
		internal static TimeSpan GetDifference(DateTime first, DateTime second, short key, int check)
		{
			return first - second;
		}
	}
}
