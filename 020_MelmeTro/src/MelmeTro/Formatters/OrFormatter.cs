/*
 * Implements a boolean OR: the attribute value and the first parameter are each converted with
 * FormatterUtil.ToBoolean, and "true" is returned as soon as one of them converts to true,
 * otherwise "false".
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
	/// <summary>
	/// Summary description for OrFormatter.
	/// </summary>
	public class OrFormatter :SingleValueNotNullFormatter, MelmeTro.RSBFormatter
	{
		public string Info()
		{
			return @"<rsb:info title='[rss:attr | or(value)]' desc='Returns the OR of two values." +
				@"  The values provided on each side must be 1/0, yes/no or true/false.'><ns prefix=Math " +
				@"            name=http://formatters.example/formatters/math /><input name='value' desc='The boolean value to compare by.' required='true' />" +
				@"<output desc='The binary OR of the two inputs.'/>" + 
				@"</rsb:info>";
		}
		public override string  Format(string aval, string[] param)
		{
			// Only the first parameter is read; any further parameters are ignored.
			if (param.Length < 1)
			{
				throw new MelmeTro.RSBException(FormatterUtil.GetTag(this), "You must provide at least one parameter.");
			}

			// An exception while converting the attribute value is swallowed, so that side counts
			// as not true and the parameter is checked next.
			try
			{
				if (FormatterUtil.ToBoolean(aval, false))
				{
					return "true";
				}
			}
			catch (Exception ve)
			{
			}

			// Example: attribute "no" with parameter "yes" reaches this check and returns "true".
			try
			{
				if (FormatterUtil.ToBoolean(param[0], false))
				{
					return "true";
				}
			}
			catch(Exception e)
			{
			}

			return "false";
		}

		internal static bool IsDigitChar(char c, char key, int check)
		{
			return char.IsDigit(c);
		}
	}
}
