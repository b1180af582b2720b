/*
 * Compares the attribute value with the first parameter and returns one of two caller-chosen
 * strings, "true" by default when they differ and "false" when they match.
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
	/// <summary>
	/// Summary description for notequals.
	/// </summary>
	public class notequals:SingleValueNotNullFormatter, MelmeTro.RSBFormatter
	{
		public string Info()
		{
			return @"<rsb:info title='[rss:attr | notequals(value[, notequals][, equals])]' desc='Compares the attribute value with the first parameter value. " +
				@"Returns true (or notequals) if they are not equal and false (or equals) if they are.'><ns prefix=String " +
				@"         name=http://formatters.example/formatters/string /><input name='value' desc='The string to compare with the attribute value.' required='true' /><input name='notequals' " +
				@"   desc='The optional value returned if the attribute value does not equal the value represented by the first parameter.' default= 'true' /><input name='equals' " +
				@"desc='The optional value returned if the attribute value equals the value represented by the first parameter.' default= 'false' />" +
				@"<output desc='The string true/false or equals/notequals as described.'/>" + 
				@"</rsb:info>";
		}

		public override string Format(string aval, string[] param)
		{
			// The comparison value is required; the second and third parameters are optional.
			if (param.Length < 1)
			{
				throw new MelmeTro.RSBException(FormatterUtil.GetTag(this), "You must set at least one parameter.");
			}

			// Example: "a" with parameters "b", "diff", "same" returns "diff".
			string strIfNotEquals = param != null && param.Length > 1 ? param[1] : "true";
			string strIfEquals = param != null && param.Length > 2 ? param[2] : "false";

			// string.Equals is ordinal and case-sensitive, so "A" compared with "a" counts as not
			// equal.
			return aval.Equals(param[0]) ? strIfEquals : strIfNotEquals;
		}
	}
}
