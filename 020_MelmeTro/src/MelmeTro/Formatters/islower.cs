/*
 * Reports whether every character of the attribute value is lowercase, returning param[0] (default
 * "true") or param[1] (default "false"), with an empty value giving the second. It also holds two
 * static string helpers that Format does not call.
 */
using System;
using MelmeTro.ItemFormatters;
using MelmeTro;
using Formattersu;

namespace MelmeTro.Formatters
{
	public class islower: SingleValueNotNullFormatter, RSBFormatter
	{
		 
		public string Info()
		{
			string strFormatInfo = "<rsb:info title='[rss:attr | islower([iflower][, ifnotlower])]'desc='Returns true (or iflower) if all letters in the attribute value are lowercase and there is at least one character that is a letter, false (or ifnotlower) otherwise.'><ns prefix=\"String\"         name=\"http://www.melmetro.com/formatters/string\" /><input name='iflower' desc='The optional value returned if the attribute value is lowercase.' default= 'true' /><input name='ifnotlower' desc='The optional value returned if the attribute value is not lowercase.' default= 'false' /><output desc='The string true/false or iflower/ifnotlower as described.'/></rsb:info>";
			return strFormatInfo;
		}
		public override string Format(string aval, string[] param)
		{
			string iflower=((param!=null && param.Length>0) ? param[0] : "true");
			string ifnotlower=((param!=null && param.Length>1) ? param[1] : "false");
			
			if (FormatterUtil.SafeIsEmpty(aval)) {return ifnotlower;}
				for (int i=0;i<aval.Length;i++)
				{
					char xx=aval[i];
				// Each character, not only each letter, must pass Char.IsLower, so "abc" returns
				// iflower but "abc1" or "a b" return ifnotlower.
				if (!Char.IsLower(xx)) {return ifnotlower;}				
				}
			return iflower;
		}

		/// <summary>
		/// Casts both arguments to string and tests the ending; key and check do not affect the
		/// result.
		/// </summary>
		internal static bool MatchesSuffix<T0, T1>(T0 text, T1 suffix, int key, int check) where T0 : class where T1 : class
		{
			return ((string)(object)text).EndsWith((string)(object)suffix);
		}

		/// <summary>
		/// Returns what Path.GetFileName gives, such as "c.txt" for "a/b/c.txt"; key and check do
		/// not affect the result.
		/// </summary>
		internal static string ExtractPathPart(string path, int key, int check)
		{
			return System.IO.Path.GetFileName(path);
		}
	}
}
