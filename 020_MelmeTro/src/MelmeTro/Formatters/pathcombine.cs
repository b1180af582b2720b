/*
 * Combines the attribute value as a base path with the relative path in the required first
 * parameter. A parameter starting with "/" is returned as is; a base starting with "~" is joined
 * textually, segment by segment; any other base goes through FormatterUtil.ToAbsoluteFilePath and
 * then Path.GetFullPath.
 */
using System;
using System.IO;
using Formattersu;

namespace MelmeTro.Formatters 
{
	/// <summary>
	/// Summary description for pathcombine.
	/// </summary>
	public class pathcombine:SingleValueNotNullFormatter, MelmeTro.RSBFormatter
	{
		public string Info()
		{
			return @"<rsb:info title='[rss:attr | pathcombine(path)]' desc='Combines two path strings.'>" +
				@"<ns prefix='Path'           name='http://formatters.example/formatters/path' />" +
				@"<input name='path' desc='The path to be combined with the path represented by the attribute value.' required='true'/>" +
				@"<output desc='The combined path.' />" + 
				@"</rsb:info>";
		}

		public override string Format(string aval, string[] param)
		{
			if (param.Length < 1)
			{
				throw new MelmeTro.RSBException(FormatterUtil.GetTag(this), "You must set one parameter.");
			}

			string val = aval, subPath = param[0];
			
			if (subPath.StartsWith("/"))
			{
				return subPath;
			}

			if (val.StartsWith("~"))
			{
				// Trailing slashes are trimmed first so each appended segment adds exactly one
				// "/".
				val = TrimEnd(val, '/');
				string[] subPaths = subPath.Split('/');
				for(int i=0;i<subPaths.Length;i++)
				{
					// Each ".." drops the last segment, e.g. "~/a/b" with "../c" gives "~/a" and
					// then "~/a/c".
					if (subPaths[i].Equals(".."))
					{
						val = val.Substring(0, val.LastIndexOf('/'));
					}
					else
					{
						val = val + "/" + subPaths[i];
					}
				}

				if (subPath.EndsWith("/") && !val.EndsWith("/"))
				{
					val=val+"/";
				}
			}
			else
			{
				val = FormatterUtil.ToAbsoluteFilePath(val, subPath);
				// GetFullPath collapses "." and ".." segments into a normalized absolute path.
				val = System.IO.Path.GetFullPath(val);
			}

			return val;
		}

		/// <summary>
		/// Strips every trailing occurrence of c, e.g. "~/a//" becomes "~/a".
		/// </summary>
		private string TrimEnd(string val, char c)
		{
			string ret = val;
			for(int i=val.Length-1;i>=0;i--)
			{
				if (val[i]==c)
				{
					ret = ret.Substring(0, ret.Length-1);
				}
				else
				{
					break;
				}
			}

			return ret;
		}

		/// <summary>
		/// Holds the read position of Formattersu.ListCursor.
		/// </summary>
		internal sealed class PathState
		{
			internal int Position;
		}
	}
}
