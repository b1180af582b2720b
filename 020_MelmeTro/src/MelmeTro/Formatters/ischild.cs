/*
 * Decides whether the path in the attribute value lies at or under the path given in param[0],
 * returning param[1] (default "true") or param[2] (default "false"). Both strings are wrapped in
 * FileReference and compared through what ReadPath returns. Fewer than one parameter raises an
 * RSBException, and any exception during the comparison counts as not a child.
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
	public class ischild: SingleValueNotNullFormatter, RSBFormatter
	{
		public string Info()
		{
			string strFormatInfo;
			strFormatInfo = "<rsb:info title='[rss:attr | " + GetType().Name + "(path[, ifchild][, ifnotchild])]' desc='Returns true (or ifchild) if the parameter value is a child of the path represented by the attribute value, false (or ifnotchild) otherwise.'><ns prefix='Path'           name='http://www.melmetro.com/formatters/path' /><input name='path' desc='The path to compare with the path represented by the attribute value.' required='true' /><input name='ifchild'    desc='The optional value returned if the parameter value is a child of the path represented by the attribute value.' default='true'  /><input name='ifnotchild' desc='The optional value returned if the parameter value is not a child of the path represented by the attribute value.' default='false' /><output desc='The string true/false or ifchild/ifnotchild as described.'/></rsb:info>";
			return strFormatInfo;
		}
		public override string Format(string aval, string[] param)
		{
			FileReference svalPath;
			FileReference compPath;
			bool isChild;
			string ifchild;
			string ifnotchild;
			string retval;

			if (param.Length<1) 
				throw new RSBException(GetType().Name, "You must set one parameter.");

			svalPath = new FileReference(aval);
			compPath = new FileReference(param[0]);
			isChild = false;
			try
			{
				// This is a string prefix test on the resolved paths that must end at a separator,
				// so a path is also reported as a child of itself.
				string attrPath = svalPath.ReadPath();
				string parmPath = compPath.ReadPath();
				// After the prefix match the attribute path must end there or go on at a slash or
				// backslash, unless parmPath already ends in one: with parameter "C:\a", "C:\a\b"
				// is a child but "C:\ab" is not. The equal-length test comes first, so attrPath is
				// indexed only once equal length is ruled out.
				isChild = attrPath.StartsWith(parmPath) && (attrPath.Length == parmPath.Length || parmPath.EndsWith("\\") || parmPath.EndsWith("/") || attrPath[parmPath.Length] == '\\' || attrPath[parmPath.Length] == '/');
			} catch (Exception)
			{
				isChild = false;
			}

			ifchild=((param!=null && param.Length>1) ? param[1] : "true");
			ifnotchild=((param!=null && param.Length>2) ? param[2] : "false");

			retval = ((isChild) ? ifchild : ifnotchild);

			return retval;
		}
	}
}
