using System;
using MelmeTro;
using System.Text.RegularExpressions;

namespace MelmeTro.Formatters
{
	/// <summary>
	/// Implements the match formatter which Searches the string represented by the 
	/// attribute value for an occurrence of the regular expression supplied in the 
	/// pattern parameter.
	/// </summary>
	/// <remarks>
	/// This class extends SingleValueNotNullFormatter as it requires a non-null single value to be passed 
	/// at construct time and the value is not altered in any way.  The format method must properly apply 
	/// the directive to the attribute value.
	/// </remarks>
	public class match:SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string sInfo="<rsb:info title='[rss:attr | "+Formattersu.FormatterUtil.FormatterTypeName(this)+"(pattern[, index][, option])]'";
			sInfo+=" desc='Searches the string represented by the attribute value for an occurrence of the";
			sInfo+=" regular expression supplied in the pattern parameter.'>";
			sInfo+="<ns prefix=String         name=http://www.vendor.example/formatters/string />";
			sInfo+="<input name='pattern' desc='The regular expression pattern to match.' required='true' />";
			sInfo+="<input name='index'   desc='The optional numbered index of the match to return. The default is 0.' default='0'/>";
			sInfo+="<input name='option'   desc='The optional comma-separated list of regular expression options. Some of the commonly used options are IgnoreCase, Multiline, Singleline, and IgnorePatternWhitespace.' default='' />";
			sInfo+="<output                     desc='The result of the regular expression match.'/>";
			sInfo+="</rsb:info>";
			return sInfo;
		}

		/// <summary>
		/// Requires the pattern; an optional second parameter selects which match to return and a
		/// third lists regex options.
		/// </summary>
		public override string Format(string aval, string[] param) 
		{
			if(param.Length<1)
				throw new RSBException(Formattersu.FormatterUtil.FormatterTypeName(this), "You must set at least one parameter.");
			// An empty value is returned as is, without running the pattern.
			if(Formattersu.FormatterUtil.IsNullOrEmpty(aval))
				return aval;
			if(Formattersu.FormatterUtil.IsNullOrEmpty(param[0]))
				return "";
			// -1 marks "no index given" so the cheaper single Regex.Match path is used; an index
			// that fails to parse becomes 0, the first match.
			int iIndex=-1;
			if(param.Length>1)
				iIndex=Formattersu.FormatterUtil.ParseInt(param[1], 0);

			RegexOptions ro=RegexOptions.None;
			if(param.Length>2)
			{
				// Options are matched as lowercase substrings, so case and separators do not
				// matter, and unknown names are silently ignored.
				string sOps=param[2].ToLower();
				if(sOps.IndexOf("singleline")>=0)
					ro|=RegexOptions.Singleline;

				if(sOps.IndexOf("multiline")>=0)
					ro|=RegexOptions.Multiline;

				if(sOps.IndexOf("ignorecase")>=0)
					ro|=RegexOptions.IgnoreCase;

				if(sOps.IndexOf("ignorepatternwhitespace")>=0)
					ro|=RegexOptions.IgnorePatternWhitespace;

			}
			// A negative index, whether omitted or given, returns the first match, or an empty
			// string when nothing matches.
			if(iIndex<0)
				return Regex.Match(aval, param[0], ro).Value;
			else 
			{
				Regex r1 = new Regex(param[0], ro);
				MatchCollection mc1 = r1.Matches(aval);
				// An index past the last match returns an empty string rather than throwing.
				if(iIndex>=mc1.Count)
					return "";
				else
					return mc1[iIndex].Value;
			}
		}
	}
}
