/*
 * A formatter that adds a numeric parameter to the numeric attribute value and returns the sum as
 * text through FormatDouble. Info returns the descriptive markup for the tag.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Formattersu;
using MelmeTro.FeedFormatters;
using MelmeTro.ItemFormatters;
using System.Collections;


namespace MelmeTro.Formatters
{
	public class AddBase : SingleValueNotNullFormatter, RSBFormatter
	{
		// rss:attr tag info
		public string Info()
		{
			return "<mirorel:info title='[rss:attr | " + Formattersu.FormatterUtil.FormatterTypeName(this) + "([value])]' desc='Returns the sum of the numeric attribute value and the value specified by the parameter.'>" +
				"<ns prefix=Math             name=http://www.formatkit.example/formatters/math /><" +
				"input name='value' desc='The optional numeric value to add to the specified attribute value. Default is 1.' default='1'/>" +
				"<output desc='Result of adding the specified parameter value to the attribute value.'/>" +
				"</mirorel:info>";
		}

		// Local processing
		public override string Format(string aval, string[] param)
		{
			// ParseDouble gets 0 as the attribute default and 1 as the parameter default, and a
			// null or empty param array keeps 1. For example, aval 4 with no parameters gives
			// FormatDouble(5).
			double d_aval = Formattersu.FormatterUtil.ParseDouble(aval, 0);

			double d_param = 1;

			if (param != null && param.Length > 0)
			{
				d_param = Formattersu.FormatterUtil.ParseDouble(param[0], 1);
			}

			string resultValue = Formattersu.FormatterUtil.FormatDouble(d_aval + d_param);

			return resultValue;
		}

		internal static void AppendRange<T0, T1>(T1 list, T0 items, short key, int check) where T0 : ICollection where T1 : ArrayList
		{
			list.AddRange(items);
		}
	}
}
