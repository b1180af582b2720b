/*
 * Holds the settings for quoting SQL identifiers and applies them in QuoteIdentifier, which wraps
 * a name in a quote format such as "[{0}]". Some settings live in plain fields. Others live in a
 * LogFunction.Options object: Title carries the quote format, Format the parameter prefix,
 * IsQuoted the trimmed flag, IsSigned the name-allowed flag and IsWhole the escaped flag. Two
 * shared static quoters, bracket and backtick, are built by the factory methods when the type
 * loads. The setters change a quoter in place, so changing a shared static quoter affects every
 * user of it.
 */
using System;
namespace QuadeRix
{
	public class IdentifierQuoter
	{
		private bool padded;
		private bool replacingHyphens;
		private bool prefixed;
		private bool splitQualified;
		private LogFunction.Options options;
		public static IdentifierQuoter BracketQuoter = CreateBracketQuoter();
		public static IdentifierQuoter BacktickQuoter = CreateBacktickQuoter();
		/// <summary>
		/// IsEnabled is set to true and splitQualified to false whatever the arguments say; the
		/// other arguments are stored as given.
		/// </summary>
		public IdentifierQuoter(string quoteFormat, string parameterPrefix, bool replaceHyphens, bool prefix, bool nameAllowed, bool trimmed, bool pad, bool escaped)
		{
			options = new LogFunction.Options();
			splitQualified = false;
			bool enabled = true;
			options.IsEnabled = enabled;
			options.Title = quoteFormat;
			options.Format = parameterPrefix;
			options.IsQuoted = trimmed;
			padded = pad;
			replacingHyphens = replaceHyphens;
			prefixed = prefix;
			options.IsSigned = nameAllowed;
			options.IsWhole = escaped;
		}
		/// <summary>
		/// The seven-argument form passes true for escaped.
		/// </summary>
		public IdentifierQuoter(string quoteFormat, string parameterPrefix, bool replaceHyphens, bool prefix, bool nameAllowed, bool trimmed, bool pad) : this(quoteFormat, parameterPrefix, replaceHyphens, prefix, nameAllowed, trimmed, pad, true)
		{
		}
		public bool IsReplacingHyphens()
		{
			return replacingHyphens;
		}
		public void SetReplacingHyphens(bool value)
		{
			replacingHyphens = value;
		}
		public bool IsPrefixed()
		{
			return prefixed;
		}
		public void SetPrefixed(bool value)
		{
			prefixed = value;
		}
		public bool IsNameAllowed()
		{
			return options.IsSigned;
		}
		public void SetNameAllowed(bool value)
		{
			options.IsSigned = value;
		}
		public bool IsTrimmed()
		{
			return options.IsQuoted;
		}
		public void SetTrimmed(bool value)
		{
			options.IsQuoted = value;
		}
		public bool IsPadded()
		{
			return padded;
		}
		public void SetPadded(bool value)
		{
			padded = value;
		}
		public bool IsEscaped()
		{
			return options.IsWhole;
		}
		public void SetEscaped(bool value)
		{
			options.IsWhole = value;
		}
		public string QuoteIdentifier(string name)
		{
			// Null is returned as is. So is any name for which GetStringLength is not above zero,
			// and so is "*", which stays unquoted.
			if ((name != null) && (EncodeStream.GetStringLength<string>(name, 956, 907) > 0) && ("*".Equals(name) == false))
			{
				// Trimming takes precedence: when trimmed is set, the padded branch is skipped
				// even if padded is also true.
				if (IsTrimmed() == true)
				{
					name = EnumParser.TrimText<string>((EnumParser.TrimText<string>(name, 257, 267) as string), 707, 714) as string;
				}
				else if (IsPadded() == true)
				{
					name = TransferEventsBase.EncodeValue<string>((EnumParser.TrimText<string>(name, 526, 516) as string), '-', 54) as string;
				}
				TextBuilder builder = new TextBuilder();
				// When splitQualified is true, the whole name and the format go to
				// DictionaryLookup.i in one call. When it is false, which is the constructor
				// default, the name is split instead.
				if (this.splitQualified == true)
				{
					builder.Append(DictionaryLookup.i<object, string>(options.Title, name, 'ɶ', 605));
				}
				else
				{
					string s = name;
					char[] separators = new char[] { '.' };
					// Each piece SplitString returns for the '.' separator is formatted on its own
					// and rejoined with '.'. For example, pieces dbo and Orders with "[{0}]" give
					// [dbo].[Orders].
					string[] array = MelmeTro.RnifportOps.ReceiveFile.SplitString<string>(s, separators, '³', 144) as string[];
					for (int i = 0; i < array.Length; i++)
					{
						if (i > 0)
						{
							builder.Append(".");
						}
						// Only the format is parsed by string.Format, so braces inside a piece are
						// inserted literally. A format without {0} would drop the piece.
						builder.Append((string.Format(options.Title, new object[] {	array[i]	})));
					}
				}
				return builder.ToString() as string;
			}
			return name;
		}
		public string GetQuoteFormat()
		{
			return options.Title as string;
		}
		public void SetQuoteFormat(string value)
		{
			options.Title = value;
		}
		public string GetParameterPrefix()
		{
			return options.Format as string;
		}
		public void SetParameterPrefix(string value)
		{
			options.Format = value;
		}
		public bool IsSplitQualified()
		{
			return splitQualified;
		}
		public void SetSplitQualified(bool value)
		{
			splitQualified = value;
		}
		public bool IsEnabled()
		{
			return options.IsEnabled;
		}
		public void SetEnabled(bool value)
		{
			options.IsEnabled = value;
		}
		/// <summary>
		/// Both factories use prefix "@", hyphen replacement on, prefix off, name allowed, not
		/// trimmed, not padded, and escaped through the seven-argument constructor. They differ
		/// only in bracket versus backtick format.
		/// </summary>
		public static IdentifierQuoter CreateBracketQuoter()
		{
			return new IdentifierQuoter("[{0}]", "@", true, false, true, false, false) as IdentifierQuoter;
		}
		public static IdentifierQuoter CreateBacktickQuoter()
		{
			return new IdentifierQuoter("`{0}`", "@", true, false, true, false, false) as IdentifierQuoter;
		}
	}
}
