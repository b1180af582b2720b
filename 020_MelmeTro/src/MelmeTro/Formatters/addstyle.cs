/*
 * A formatter that wraps the attribute text in a span whose inline style is the first parameter.
 */
using System.Web;
using Formattersu;
using MelmeTro.ItemFormatters;
using MelmeTro.FeedFormatters;


namespace MelmeTro.Formatters
{
	public class addstyle : SingleValueNotNullFormatter, RSBFormatter
	{
		// rss:attr tag info
		public string Info()
		{
			return "<mirorel:info title='[rss:attr | " + Formattersu.FormatterUtil.FormatterTypeName(this) + "(style)]' desc='Adds style to the string represented by the attribute value.'>" +
				"<ns prefix=HTML             name=http://www.formatkit.example/formatters/html /><" +
				"input  name='style' desc='The style to apply to the string represented by the attribute value.' required='true' />" +
				"<output desc='The string after the style was added.' />" +
				"</mirorel:info>";
		}

		// Local processing
		public override string Format(string aval, string[] param)
		{			
			string returnValue;
			
			// param must hold at least one entry, and a null array fails at param.Length. When
			// called through the base array overload, either error is wrapped in RSBException.
			if(param.Length < 1)
			{
				throw new RSBException(Formattersu.FormatterUtil.FormatterTypeName(this), "You must set one parameter.");
			}

			// The style is attribute-encoded and the text HTML-encoded, so style color:red with
			// text a<b gives <span style="color:red">a&lt;b</span>.
			returnValue = string.Concat(new string []
				{
					"<span style=\"",
					HttpUtility.HtmlAttributeEncode(param[0]),
					"\">",
					HttpUtility.HtmlEncode(aval),
					"</span>"
				});

			return returnValue;
		}
	}
}
