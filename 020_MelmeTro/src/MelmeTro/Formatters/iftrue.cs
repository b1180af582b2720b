/*
 * Turns an attribute value into one of two caller-chosen strings by reading it as a boolean, and
 * describes itself through the markup Info returns. Format takes iftrue from param[0] and iffalse
 * from param[1], keeping "true" and "false" when they are absent. It then asks SafeBool with false
 * as the fallback, and any exception thrown there also yields iffalse.
 */
using MelmeTro;
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
	public class iftrue: SingleValueFormatter, RSBFormatter
	{
		public string Info()
		{
			string strFormatInfo;
			strFormatInfo = "<rsb:info title='[rss:attr | " + GetType().Name + "([iftrue][, iffalse])]' desc='Checks the attribute value and returns true (or iftrue) if true and false (or iffalse) if false.'><ns prefix=\"String\"         name=\"http://www.melmetro.com/formatters/string\" /><input name='iftrue' desc='The optional value returned if the attribute value is true.' default= 'true' /><input name='iffalse' desc='The optional value returned if the attribute value is false.' default= 'false' /><output desc='The string true/false or iftrue/iffalse as described.'/></rsb:info>";
			return strFormatInfo;
		}
		public override string Format(string aval, string[] param)
		{
			string iftrue="true";
			string iffalse="false";
			string retval;

			if (param.Length>0)
				iftrue=param[0];
			if (param.Length>1)
				iffalse=param[1];
			
			try
			{				
				retval=(FormatterUtil.SafeBool(aval, false))?iftrue:iffalse;
			}
			catch (Exception)
			{
				retval=iffalse;
			}

			return retval;
		}

		/// <summary>
		/// Upper-cases the text with the invariant culture, so "abc" gives "ABC"; key and check do
		/// not affect the result.
		/// </summary>
		internal static string NormalizeText<T0>(T0 text, char key, int check) where T0 : class
		{
			return ((string)(object)text).ToUpperInvariant();
		}
	}
}
