using System;
using MelmeTro;

namespace MelmeTro.Formatters
{
	/// <summary>
	/// Implements the lsplit formatter which Splits the string represented by the 
	/// attribute value into tokens delimited by the supplied delimeter and returns 
	/// the token at the provided index; counts from the left.
	/// </summary>
	/// <remarks>
	/// This class extends SingleValueNotNullFormatter as it requires a non-null single value to be passed 
	/// at construct time and the value is not altered in any way.  The format method must properly apply 
	/// the directive to the attribute value.
	/// </remarks>
	public class lsplit: SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string sInfo="<rsb:info title='[rss:attr | "+Formattersu.FormatterUtil.FormatterTypeName(this)+"(delimiter, integer_index)]'";
			sInfo+=" desc='Splits the string represented by the attribute value into tokens delimited";
			sInfo+=" by the first parameter and returns the token at the index specified by the second";
			sInfo+=" parameter; counts from the left.'>";
			sInfo+="<ns prefix=String         name=http://www.vendor.example/formatters/string />";
			sInfo+="<input name='delimiter' desc='The string used as a separator for splitting the string into tokens.' required='true' />";
			sInfo+="<input name='index' desc='The index of the token requested where the first token is at index 1.' required='true' />";
			sInfo+="<output desc='The requested token.'/>";
			sInfo+="</rsb:info>";
			return sInfo;
		}

		/// <summary>
		/// Requires two parameters, delimiter then index; the index is 1-based from the left, and
		/// negative values count from the right.
		/// </summary>
		public override string Format(string aval, string[] param) 
		{
			if(param.Length<2)
				throw new RSBException(Formattersu.FormatterUtil.FormatterTypeName(this), "You must set two parameters.");
			// An index that does not parse defaults to 1, the first token.
			int index=Formattersu.FormatterUtil.ParseInt(param[1], 1);
			string sVal;
			// Index 0 is never a valid position, so it and an empty value both yield an empty
			// string.
			if(index==0||Formattersu.FormatterUtil.IsNullOrEmpty(aval))
			{
				sVal="";
			}
			else
			{
				// An empty delimiter falls back to a single space.
				string delimiter=(Formattersu.FormatterUtil.IsNullOrEmpty(param[0])?" ":param[0]);
				string[] s=Formattersu.FormatterUtil.SplitValue(aval, false, delimiter);
				int cnt=s.Length;
				// With tokens "a,b,c": index 2 gives "b" (shifted to 1), index -1 gives "c" (3 +
				// -1 = 2).
				if(index>=1 && index <= cnt)
				{
					index--;
				}
				else if (index<0 && (cnt + index)>=0)
				{
					index = cnt + index;
				}
				else
				{
					// Out-of-range indexes in either direction return an empty string instead of
					// throwing.
					return "";
				}
				sVal=s[index];
			}
			return sVal;
		}

		internal static void o<T0, T1>(T0 builder, T1 text, int key, int check) where T1 : class
		{
			((System.Text.StringBuilder)(object)builder).Append((string)(object)text);
		}
	}
}
