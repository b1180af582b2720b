using System;
using MelmeTro;

namespace MelmeTro.Formatters
{
	/// <summary>
	/// Implements the ljust formatter which returns the attribute value left-justified in a 
	/// string of length specified by the first parameter.
	/// </summary>
	/// <remarks>
	/// This class extends SingleValueNotNullFormatter as it requires a non-null single value to be passed 
	/// at construct time and the value is not altered in any way.  The format method must properly apply 
	/// the directive to the attribute value.
	/// </remarks>
	public class ljust: SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string sInfo="<rsb:info title='[rss:attr | "+Formattersu.FormatterUtil.FormatterTypeName(this)+"(integer_width[, character])]'";
			sInfo+=" desc='Returns the attribute value left-justified in a string of length specified";
			sInfo+=" by the first parameter. Padding is done using the fillchar specified by the second";
			sInfo+=" parameter.'>";
			sInfo+="<ns prefix=String         name=http://www.vendor.example/formatters/string />";
			sInfo+="<input name='width'     desc='The total width of the output string.' required='true'/>";
			sInfo+="<input name='character' desc='The optional character used for padding. The default is a space.' default=' ' />";
			sInfo+="<output desc='The string left justified with the required padding.  The original string is returned if the requested width is less than length of the attribute.'/>";
			sInfo+="</rsb:info>";
			return sInfo;
		}

		/// <summary>
		/// Expects at least one parameter, the width; a second parameter supplies the fill
		/// character and must convert to a single char.
		/// </summary>
		public override string Format(string aval, string[] param) 
		{
			if(param.Length<1)
				throw new RSBException(Formattersu.FormatterUtil.FormatterTypeName(this), "You must set at least one parameter.");
			char c=' ';
			if(param.Length>1)
				c=System.Convert.ToChar(param[1]);
			// The width falls back to 0 when the parameter does not parse, which yields no
			// padding.
			int width=Formattersu.FormatterUtil.ParseInt(param[0], 0);
			int size=Formattersu.ExpressionNode.MixValues(width, 769, 868);
			int len=aval.Length;
			if(len<size)
			{
				int rem=size - aval.Length;
				string padding="";
				for(int i=0;i<rem;i++)
				{
					padding+=c;
				}

				// The sign of the width picks the side: non-negative pads on the right, negative
				// pads on the left.
				if(width>=0)
					return aval + padding;
				else
					return padding + aval;
			}
			else
			{
				// A value already as long as the target size is returned unchanged, never
				// truncated.
				return aval;
			}
		}
	}
}
