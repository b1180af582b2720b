/*
 * Builds HTML img tags that point at the Google Chart API's meter chart, one tag per input value,
 * concatenated with no separator. Width and height default to 225 and 125. The label defaults to
 * the value followed by a percent sign. Parameters override each of these.
 */
using System.Web;
using MelmeTro;

namespace MelmeTro.Formatters
{
	public class googlemeter : RSBFormatter
	{
		public string Info()
		{
			string x = "<mirorel:info title='[rss:attr | googlemeter" +
			"([label][, integer_width][, integer_height])]' desc='Returns a Google-o-meter chart pointing to " +
			"the specified attribute value.'><ns prefix='Graphic'    name='http://www.melmetro.com/formatters/graphics" +
			"' /><input name='label'  desc='The optional chart label.' default='' /><input name='width'  desc='The" +
			" optional width of the chart. Default is 400.' default='400' /><input name='height' desc='The optional" +
			" height of the chart. Default is 600.' default='600' /><output desc='Google-o-meter chart pointing to " +
			"the specified attr value.'/></mirorel:info>";

			return x;
		}

		public string Format(string[] value, string[] param)
		{
			string rvalue = "";

			string width = "225";
			string height = "125";

			if (param.Length > 1)
				width = param[1];

			if (param.Length > 2)
				height = param[2];

			for (int i = 0; i < value.Length; i++)
			{
				string l = value[i] + "%";
				// A label parameter replaces the label for every value in the array, not just the
				// first.
				if (param.Length > 0)
					l = param[0];

				rvalue += ("<img src='");

				// Each part is URL-encoded, and then the whole URL is HTML-attribute-encoded for
				// src. For value "40" and no parameters this gives
				// chs=225x125&cht=gom&chd=t:40&chl=40%25, with each & written as &amp;.
				string imgURL = ("http://chart.apis.google.com/chart?chs=" + HttpUtility.UrlEncode(width) + "x" + HttpUtility.UrlEncode(height) + "" +
					"&cht=gom&chd=t:" + HttpUtility.UrlEncode(value[i]) + "&chl=" + HttpUtility.UrlEncode(l) + "");

				rvalue += HttpUtility.HtmlAttributeEncode(imgURL);

				rvalue += ("'>");
			}

			return rvalue;
		}

		/// <summary>
		/// Holds the list behind Formattersu.ResultStack.
		/// </summary>
		internal sealed class Holder
		{
			internal System.Collections.ArrayList Items;
		}
	}
}
