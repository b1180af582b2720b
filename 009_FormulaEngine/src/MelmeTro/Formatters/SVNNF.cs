using System;
using System.Net;
using FormulaEngine;

namespace MelmeTro.Formatters
{
	/// <summary>
	/// Provides logic for a single valued, non-null formatter.
	/// Ensures that only one value is passed to it, and the value is not null.
	/// </summary>
	public abstract class SingleValueNotNullFormatter
	{
		/// <summary>
		/// Format the given value with the supplied parameters.  Guaranteed to not be NULL.
		/// </summary>
		/// <param name="aval">The value to format.</param>
		/// <param name="param">The parameters to use during formatting.</param>
		/// <returns>The formatted value.</returns>
		public abstract string Format(string aval, string[] param);

		/// <summary>
		/// Format the given value with the supplied parameters.  Guaranteed to not be NULL.
		/// </summary>
		/// <param name="aval">The value to format.  In this case, the value will have only one
		/// element, and that element won't be null.</param>
		/// <param name="param">The parameters to use during formatting.</param>
		/// <returns>The formatted value.</returns>
		public string Format(string[] aval, string[] param)
		{
			// The checks and the derived Format share one try, so any exception, including the
			// RSBExceptions thrown here, is rethrown as an RSBException tagged with this
			// formatter's type name and the original message.
			try
			{
				// The multi-value check runs first, so a multi-valued attribute reports that error
				// even when its first element is null.
				if (aval.Length > 1)
					throw new RSBException(GeneralHelper.GetTypeName(this),
						"This formatter accepts only single valued attributes.");

				// An empty array and a single null element both count as a non-existent attribute,
				// so the derived Format never receives null.
				if (aval.Length < 1 ||
					aval[0] == null)
					throw new RSBException(GeneralHelper.GetTypeName(this),
						"The attribute does not exist. This formatter cannot be called with non-existent attributes.");

				return this.Format(aval[0], param);
			}
			catch (Exception e)
			{
				throw new RSBException(GeneralHelper.GetTypeName(this), GeneralHelper.GetExceptionMessage(e));
			}
		}
	}
	
	/// <summary>
	/// This class returns the absolute value of the numeric value it's past.
	/// </summary>
	public class abs : SingleValueNotNullFormatter, RSBFormatter
	{
		/// <summary>
		/// Returns the information for this function.
		/// </summary>
		/// <returns>The information for this function.</returns>
		public string Info()
		{
			return "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "()]' " +
				"desc='Returns the absolute value of the numeric attribute value.'>" + Core.FMATHNS +
				"<output desc='The absolute value of the specified attribute value.'/>" +
				"</rsb:info>";
		}
		
		/// <summary>
		/// Returns the absolute value of the value it's past.
		/// </summary>
		public override string Format(string aval, string[] param)
		{
			// Text that does not parse as a number counts as 0, so the result is "0" rather than
			// an error.
			string ret = GeneralHelper.DoubleToString(Math.Abs(GeneralHelper.ParseDoubleOr(aval, 0)));
			return ret;
		}
	}


	/// <summary>
	/// Adds style tag with passed in style to a value.
	/// </summary>
    public class addstyle : SingleValueNotNullFormatter, RSBFormatter
    {
		/// <summary>
		/// Returns the information for this method.
		/// </summary>
		/// <returns>The information for this method.</returns>
		public string Info()
		{
			return "<rsb:info title='[rss:attr | " + GeneralHelper.GetTypeName(this) + "(style)]' " +
				"desc='Adds style to a string represented  by the attribute value.'>" + Core.FHTMLNS +
				"<input  name='style' desc='The style that we want to apply to the string represented by the attribute value.'" +
				" required='true' />" +
				"<output desc='The string after the style was added.' />" +
				"</rsb:info>";
		}


        /// <summary>
        /// Adds style tag to the attribute value.
        /// </summary>
        public override string Format(string aval, string[] param)
        {

            // param is indexed with no null check, so callers must pass a non-null array.
            if (param.Length < 1)
            {
                throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts single valued parameter.");
            }

            // Only the style text is HTML-encoded, so a quote in it cannot end the style
            // attribute. The attribute value goes between the tags unchanged.
            return ("<span style=\"" + WebUtility.HtmlEncode(param[0]) + "\">" + aval + "</span>");

        }
    }

	/// <summary>
	/// Performs a Logical And on the booleans passed.
	/// </summary>
	public class and : SingleValueNotNullFormatter, RSBFormatter
	{
		/// <summary>
		/// Returns xml information for this method.
		/// </summary>
		/// <returns>XML information for this method.</returns>
		public string Info()
		{
			string ret =
				"<rsb:info title='[rss:attr | and(value)]' " +
				"desc='Returns the AND of two values.  The values provided on each side must be 1/0, yes/no or true/false.'>" + Core.FMATHNS + 
				"<input name='value' desc='The boolean value to compare by.' required='true' />" +
				"<output desc='The binary AND of the two inputs.'/>" +
				"</rsb:info>";
			return ret;
		}

		/// <summary>
		/// Returns a 1 if a and b are both 1, otherwise it returns 0.
		/// </summary>
		public override string Format(string aval, string[] param)
		{
			// The parameter count is checked before parsing, so a missing parameter is an error
			// even when the attribute is false.
			if (param.Length < 1)
			{
				throw new RSBException(GeneralHelper.GetTypeName(this), "You must provide at least one parameter.");
			}

			bool expr1;
			bool expr2;

			try
			{
				// Any parse exception is treated as false, the same as the fallback value.
				expr1 = GeneralHelper.ParseBoolOr(aval, false);
			}
			catch (Exception)
			{
				expr1 = false;
			}

			// When the attribute is false, the result is returned at once and the parameter is
			// never parsed.
			if (!expr1)
			{
				return Core.FALSE;
			}
			
			try
			{
				expr2 = GeneralHelper.ParseBoolOr(param[0], false);
			}
			catch (Exception)
			{
				expr2 = false;
			}

			// expr1 is always true at this point, so the result depends only on expr2.
			return (expr1 && expr2) ? Core.TRUE : Core.FALSE;
		}
	}

	/// <summary>
	/// Finds a supplied string in the attribute array that's passed in.  If it's
	/// not found, a -1 is returned.  If it is found, the 1-based index is returned.
	/// </summary>
	public class arrayfind : RSBFormatter
	{
		#region IFormatter Members

		/// <summary>
		/// Returns the information for this method.
		/// </summary>
		/// <returns>The information for this method.</returns>
		public string Info()
		{
			// Only the array overload is implemented, so any number of attribute values is
			// accepted, including none.
			string info =
				"<rsb:info title='[rss:attr | arrayfind(substring)]' desc='Returns the index at which the string is found in the attribute array. The index is 1 based.'>"
				+ Core.FSTRINGNS +
				"<input name='searchstring' desc='The string to search for in the original value.' required='true' />" +
				"<output desc='The index at which the string is found.  If the string is not found, -1 is returned.'/>" +
				"</rsb:info>";
			return info;
		}

		/// <summary>
		/// Accepts the array of strings passed in and finds the supplied string.  If it's
		/// not found, a -1 is returned.  If it is found, the 1-based index is returned.
		/// </summary>
		public string Format(string[] aval, string[] param)
		{
			if (param.Length < 1)
			{
				throw new RSBException(GeneralHelper.GetTypeName(this), "Formatter accepts single valued parameter.");
			}

			// Null elements are skipped and the first match wins, so searching ["a","b","a"] for
			// "a" returns 1. string.Equals compares ordinally and is case-sensitive.
			for (int x = 0; x < aval.Length; x++)
			{
				if (aval[x] != null &&
					aval[x].Equals(param[0]))
				{
					// Positions are 1-based, so a match on the first element gives 1 and never
					// collides with the -1 used for no match.
					return GeneralHelper.IntToString(x+1);
				}
			}

			return GeneralHelper.IntToString(-1);
		}

		#endregion
	}

	/// <summary>
	/// Provides logic for a single valued formatter.
	/// Ensures that only one value is passed to it.
	/// </summary>
	public abstract class SingleValueFormatter
	{
		/// <summary>
		/// Format the given value with this supplied parameters.
		/// </summary>
		/// <param name="aval">The value to format.</param>
		/// <param name="param">The parameters to use during formatting.</param>
		/// <returns>The formatted value.</returns>
		public abstract string Format(string aval, string[] param);

		/// <summary>
		/// Format the given value with this supplied parameters.
		/// </summary>
		/// <param name="aval">The value to format.  In this case, the value will have only one
		/// element.</param>
		/// <param name="param">The parameters to use during formatting.</param>
		/// <returns>The formatted value.</returns>
		public string Format(string[] aval, string[] param)
		{
			// This wrapper works like the one in SingleValueNotNullFormatter, but a single null
			// element is passed through, so derived Format methods must cope with a null aval.
			try
			{
				if (aval.Length > 1)
					throw new RSBException(GeneralHelper.GetTypeName(this),
						"This formatter accepts only single valued attributes.");

				if (aval.Length < 1)
					throw new RSBException(GeneralHelper.GetTypeName(this),
						"Attribute value is required.");

				return this.Format(aval[0], param);
			}
			catch (Exception e)
			{
				throw new RSBException(GeneralHelper.GetTypeName(this), GeneralHelper.GetExceptionMessage(e));
			}
		}
	}

	/// <summary>
	/// Returns the mscs link necessary for Azure BLOB storage.
	/// </summary>
	public class azurelink : SingleValueFormatter, RSBFormatter
	{
		#region IFormatter Members

		/// <summary>
		/// Returns the information for this method.
		/// </summary>
		/// <returns>The information for this method.</returns>
		public string Info()
		{
			string info =
				"<rsb:info title='[ rss:attr | azurelink(sharedkey, account, container, blob) ]' " +
				"desc='Retrieves the link required for Azure.'>" + Core.FMISCNS +
				"<input name=sharedkey   desc='The shared key used to access Azure.' required=true />" +
				"<input name=account     desc='The account used to access Azure.' required=true />" +
				"<input name=container   desc='The name of the container.' required=true />" +
				"<input name=blob        desc='The name of the blob.' required=true />" +
				"<input name=contenttype desc='The optional content type of the file.' />" +
				"<output desc='The link required for Azure.'/>" +
				"</rsb:info>";
			return info;
		}

		/// <summary>
		/// Returns the mscs link necessary for Azure BLOB storage.
		/// </summary>
		/// <param name="aval">The formatted value to use with formatting.</param>
		/// <param name="param">The parameters to use with formatting.  1st being shared key, 2nd being account, 3rd being container, 4th being blob</param>
		public override string Format(string aval, string[] param)
		{
			// The attribute value itself never appears in the link; only the four required
			// parameters build it.
			if (param.Length < 4)
			{
				throw new RSBException("missingparameters", "You must provide at least a shared key, account, container, and blob name in order to retrieve a link.");
			}

			String retVal = "mscs://" + param[1] + ".blob.core.windows.net/" +
				param[2] + "/" + param[3] + "?SharedKey=" + GeneralHelper.EscapeSingleQuote(param[0]);

			// A fifth parameter becomes the content type, and any parameters beyond it are
			// ignored.
			if (param.Length > 4)
			{
				retVal += "&contentType=" + GeneralHelper.EscapeSingleQuote(param[4]);
			}

			return retVal;
		}

		#endregion
	}

	/// <summary>
	/// This formatter will return the base64 decoded version of the value, if it contains a valid string. It
	/// will ignore all other formatting instructions.
	/// </summary>
	public class base64decode : SingleValueNotNullFormatter, RSBFormatter
	{
		/// <summary>
		/// Returns the information for this function.
		/// </summary>
		/// <returns>The information for this function.</returns>
		public string Info()
		{
			return "<rsb:info title = '[rss:attr | base64decode" +
				"()]' desc='Converts the attribute value to an Base64 decoded string.'>" + Core.FSTRINGNS +
				"<output desc='The result of Base64 decoding.'/>" +
				"</rsb:info>";
		}

		/// <summary>
		/// This function will do a string base64 decoding.
		/// </summary>
		public override string Format(string aval, string[] param)
		{
			string ret;
			// Empty input returns Core.EMPTY without calling the decoder. Null cannot arrive
			// through the array overload.
			if (GeneralHelper.IsNullOrEmpty(aval))
			{
				ret = Core.EMPTY;
			}
			else
			{
				ret = GeneralHelper.DecodeBase64Text(aval);
			}
			return ret;
		}
	}

	/// <summary>
	/// This formatter will return the base64 encoded version of the value. It will ignore all other formatting
	/// instructions.
	/// </summary>
	public class base64encode : SingleValueNotNullFormatter, RSBFormatter
	{
		/// <summary>
		/// Returns the information for this function.
		/// </summary>
		/// <returns>The information for this function.</returns>
		public string Info()
		{
			return "<rsb:info title = '[rss:attr | base64encode" +
				"()]' desc='Converts the attribute value to an Base64 encoded string.'>" + Core.FSTRINGNS +
				"<output desc='The result of Base64 encoding.'/>" +
				"</rsb:info>";
		}

		/// <summary>
		/// This function will do a string base64 encoding.
		/// </summary>
		public override string Format(string aval, string[] param)
		{
			string ret;
			// As with decoding, empty input returns Core.EMPTY without calling the encoder.
			if (GeneralHelper.IsNullOrEmpty(aval))
			{
				ret = Core.EMPTY;
			}
			else
			{
				ret = GeneralHelper.EncodeBase64Text(aval);
			}
			return ret;
		}
	}


	/// <summary>
	/// This function will capitalize the first character in a string.
	/// </summary>
	public class capitalize : SingleValueNotNullFormatter, RSBFormatter
	{
		/// <summary>
		/// Returns the information for this function.
		/// </summary>
		/// <returns>The information for this function.</returns>
		public string Info()
		{
			return "<rsb:info title='[rss:attr | capitalize()]' " +
				"desc='Returns the original attribute value with only its first character capitalized.'>" + Core.FSTRINGNS +
				"<output desc='The attribute value with its first letter capitalized.'/>" +
				"</rsb:info>";
		}

		/// <summary>
		/// Capitalizes the first character in the provided string and return the result.
		/// </summary>
		public override string Format(string aval, string[] param)
		{
			if (GeneralHelper.IsNullOrEmpty(aval))
			{
				return Core.EMPTY;
			}

			// Only a leading letter changes, so "1abc" stays as it is and "hello world" becomes
			// "Hello world".
			char ch = aval[0];
			if (Char.IsLetter(ch) != false)
				ch = Char.ToUpper(ch);

			return ch + TextHelper.Tail(aval, 1);
		}
	}

	/// <summary>
	/// This function will capitalize all words in the passed in string.
	/// </summary>
	public class capitalizeall : SingleValueNotNullFormatter, RSBFormatter
	{
		/// <summary>
		/// Returns the information for this function.
		/// </summary>
		/// <returns>The information for this function.</returns>
		public string Info()
		{
			return "<rsb:info title='[rss:attr | capitalizeall()]' " +
				"desc='Returns the original attribute value with the first character of all words capitalized.'>" + Core.FSTRINGNS +
				"<output desc='The attribute value with the first letter of all words capitalized.'/>" +
				"</rsb:info>";
		}

		/// <summary>
		/// Capitalizes the first character of all words in the provided string and returns
		/// the results.
		/// </summary>
		public override string Format(string aval, string[] param)
		{
			if (GeneralHelper.IsNullOrEmpty(aval))
			{
				return Core.EMPTY;
			}

			TextBuilder dest = new TextBuilder();
			char[] chars = aval.ToCharArray();

			// The flag starts true so that the first letter in the string is capitalised.
			bool capnext = true;

			for (int i = 0; i< chars.Length; i++)
			{
				char ch = chars[i];

				// A pending capital carries past non-letters, so "(abc" becomes "(Abc". Letters
				// that are not capitalised keep their case, so "hELLO" becomes "HELLO".
				if (capnext && Char.IsLetter(ch))
				{
					dest.Append(Char.ToUpper(ch));
					capnext = false;
				}
				else
				{
					dest.Append(ch);
				}

				// Only space, period, double quote, CR and LF start a new word. The flag is set
				// after the delimiter is appended, and hyphens, tabs and apostrophes do not reset
				// it, so "o'neil" becomes "O'neil".
				if (ch == ' ' ||
					ch == '.' ||
					ch == '\"' ||
					ch == '\r' ||
					ch == '\n')
				{
					capnext = true;
				}
			}

			return dest.Text();
		}
	}
}
