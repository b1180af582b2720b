/*
 * Classifies one text value, or a run of values, as integer, double, currency, boolean, datetime,
 * string or unknown. The constructor enables a set of candidate flags. DetectType only ever clears
 * them: first by a single character scan, then by parsing long numbers or trying date formats.
 * GetTypeName reports the highest-priority flag still set. Flags live on the instance and
 * DetectType never sets one back to true, so repeated calls narrow the type across all values seen
 * until ApplyTypeName resets it.
 */
using System;
using System.Globalization;

namespace EltaFen
{
	internal class ValueTypeDetector
	{
		private bool isBoolean;
		private bool isInteger;
		private bool isUnknown;
		private string rawValue;
		private string cultureName;
		/// <summary>
		/// Going by its uses, HasEncryption marks the currency candidate, IsDirectory datetime,
		/// IsStreamed double, EscapeChar the decimal separator, SeparatorChar the minus sign and
		/// Names the date formats.
		/// </summary>
		private AesEncryptStream.FlagState flags;
		/// <summary>
		/// Shared by every instance; MatchesDateTime locks it around each use.
		/// </summary>
		private static FeedDate dateParser = new FeedDate();
		public ValueTypeDetector(string rawValue) : this(rawValue, true, true, true, true, true) {}
		public ValueTypeDetector(string rawValue, bool analyzeForBoolean, bool analyzeForCurrency, bool analyzeForDateTime, bool analyzeForDouble, bool analyzeForInteger)
		{
			flags = new AesEncryptStream.FlagState();
			isBoolean = false;
			flags.HasEncryption = false;
			flags.IsDirectory = false;
			flags.IsStreamed = false;
			isInteger = false;
			isUnknown = true;
			flags.SeparatorChar = '-';
			flags.SeparatorChars = new char[] { '/', '-', ':', ' ' };
			cultureName = CultureInfo.CurrentCulture.ToString();
			flags.Names = new string[0];
			this.rawValue = rawValue;
			isBoolean = analyzeForBoolean;
			flags.HasEncryption = analyzeForCurrency;
			flags.IsDirectory = analyzeForDateTime;
			flags.IsStreamed = analyzeForDouble;
			isInteger = analyzeForInteger;
			// Convert.ToChar needs the culture's decimal separator to be exactly one character,
			// otherwise it throws.
			flags.EscapeChar = Convert.ToChar(CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator);
		}
		public void SetCulture(string culture)
		{
			if(String.IsNullOrEmpty(culture))
			{
				cultureName = CultureInfo.CurrentCulture.ToString();
			}
			else
			{
				cultureName = culture;
			}
			// new CultureInfo throws for an unknown culture name, before EscapeChar is updated.
			flags.EscapeChar = Convert.ToChar(new CultureInfo(cultureName).NumberFormat.NumberDecimalSeparator);
		}
		public void SetNullValues(string[] values)
		{
			// These strings become the formats MatchesDateTime tries; an empty array makes it fall
			// back to DateTime.TryParse.
			flags.Names = values;
		}
		public string DetectTypeWithCulture(string value, string culture)
		{
			SetCulture(culture);

			IComparable rval = DetectType(value);
			return rval as string;
		}
		public string DetectType(string value)
		{
			// Null or empty input leaves every flag as it was, so a fresh instance returns
			// "unknown" and a used one repeats its last result.
			if (!String.IsNullOrEmpty(value))
			{
				isUnknown = false;

				bool hasCurrencySymbol = false;
				bool hasDecimalSeparator = false;

				if (isInteger || flags.IsStreamed || isBoolean || flags.HasEncryption)
				{
					for (int index = 0; index < value.Length; index++)
					{
						char current = value[index];
						// Only ASCII letters count here; other letters take the non-letter branch.
						bool isLetter = (current >= 'A' && current <= 'Z') || (current >= 'a' && current <= 'z');
						if (isLetter)
						{
							isInteger = false;

							flags.IsStreamed = false;
							flags.HasEncryption = false;
							if (isBoolean)
							{
								switch (current)
								{
									case 't':
									case 'T':
									case 'f':
									case 'F':
										// Boolean survives only for a single letter or a full
										// true/false match, so "T" stays boolean, "Tx" does not,
										// and "yes" fails at 'y'.
										if(!((value.Length <= 1) || ByteConverter.EqualsIgnoreCase(value, "true") || ByteConverter.EqualsIgnoreCase(value, "false")))
										{
											isBoolean = false;
										}
										break;
									default:
										isBoolean = false;
										break;
								}
							}
							// Scanning stops at the first letter, so characters after it are never
							// examined.
							break;
						}
						else
						{
							// Any character before the first letter rules out boolean, so " true"
							// is not boolean.
							isBoolean = false;
							if (flags.HasEncryption || isInteger || flags.IsStreamed)
							{
								if(current >= '0' && current <= '9')
								{
									// nothing to do, it does not invalidate any
								} 
								else if (current == flags.EscapeChar)
								{
									isInteger = false;
									if(hasDecimalSeparator) {
										// a second instance of a decimal separator invalidates a double, curr or int.
										flags.HasEncryption = false;
										flags.IsStreamed = false;
									} else {
										hasDecimalSeparator = true;
									}
									
								} 
								else if (Char.GetUnicodeCategory(current) == UnicodeCategory.CurrencySymbol) 
								{
									isInteger = false;
									flags.IsStreamed = false;
									if(hasCurrencySymbol) {
										// a second instance of a currency symbol is invalid.
										flags.HasEncryption = false;
									} else {
										hasCurrencySymbol = true;
									}
								}
								else if (!(current == flags.SeparatorChar && index == 0))
								{
									isInteger = false;
									flags.IsStreamed = false;
									flags.HasEncryption = false;
								}

								// Thirteen or more characters rule out integer even when all are
								// digits.
								if (index > 11)
								{
									isInteger = false;
								}
							}
						}
					}
				}

				if (isInteger)
				{
					// Only a value of 10 digits or more, or 11 characters or more with a minus sign,
					// is parsed. Shorter digit runs always fit in an int and keep the integer result
					// without parsing.
					int rlength = value[0] == flags.SeparatorChar ? 11 : 10;
					if (value.Length >= rlength)
					{
						isInteger = int.TryParse(value, out _);
					}
				}
				else if (flags.IsStreamed)
				{
					int rlength = value[0] == flags.SeparatorChar ? 21 : 20;
					if (value.Length >= rlength)
					{
						// This overload parses with the current thread culture, not cultureName.
						flags.IsStreamed = double.TryParse(value, out _);
					}
				}
				else
				{
					if (isBoolean || flags.HasEncryption)
					{
						// A boolean or currency candidate rules out datetime without trying any
						// format.
						flags.IsDirectory = false;
					}
					else if (flags.IsDirectory)
					{
						flags.IsDirectory = MatchesDateTime(value, flags.Names);
					}
				}
			}

			return GetTypeName();
		}
		private bool MatchesDateTime(String value, string[] formats)
		{
			lock (dateParser) {
				if (formats.Length > 0)
				{
					foreach (String format in formats)
					{
						try
						{
							// The culture is rebuilt for each format tried.
							CultureInfo culture = !String.IsNullOrEmpty(cultureName) ? new CultureInfo(cultureName) : CultureInfo.CurrentCulture;
							// A throw means this format did not match and the next is tried; the
							// first success returns true.
							dateParser.ParseFormatCore(value, format, false, true, true, culture, true);
							return true;
						}
						catch (Exception)
						{
						}
					}
				}
				else
				{
					return DateTime.TryParse(value, out _);
				}
				
			}
			return false;
		}
		public string GetTypeName()
		{
			// Priority order decides ties, e.g. "12" leaves integer, double and currency set and
			// reports "integer".
			if (isUnknown)
			{
				return "unknown";
			}
			else if (isInteger)
			{
				return "integer";
			}
			else if (flags.IsStreamed)
			{
				return "double";
			}
			else if (flags.HasEncryption)
			{
				return "currency";
			}
			else if (isBoolean)
			{
				return "boolean";
			}
			else if (flags.IsDirectory)
			{
				return "datetime";
			}
			else
				return "string";
		}

		public void ApplyTypeName(string typeName)
		{
			isUnknown = false;

			flags.HasEncryption = false;
			isInteger = false;
			flags.IsStreamed = false;
			flags.IsDirectory = false;
			isBoolean = false;

			// Matching ignores case; an unrecognized name leaves the instance unknown.
			string lowered = typeName.ToLower();

			if (String.Equals(lowered, "string")) 
			{
				// nothing to do, OK
			} 
			else if (String.Equals(lowered, "integer"))
			{
				isInteger = true;
			} 
			else if (String.Equals(lowered, "double"))
			{
				flags.IsStreamed = true;
			} 
			else if (String.Equals(lowered, "datetime"))
			{
				flags.IsDirectory = true;
			} 
			else if (String.Equals(lowered, "boolean"))
			{
				isBoolean = true;
			} 
			else if (lowered.Equals("currency"))
			{
				flags.HasEncryption = true;
			} 
			else
			{
				isUnknown = true;
			}
		}
		public bool ContainsAny(char c, char[] s)
		{
			// Returns on the first match; an empty array gives false.
			for (int i = 0; i < s.Length; i++)
			{
				if (s[i] == c) {
					return true;
				}
			}
			return false;

		}

		public override int GetHashCode()
		{
			int hash = base.GetHashCode();
			return hash;
		}
		public override bool Equals(Object obj)
		{
			// Only the raw constructor value is compared, and obj must be a ValueTypeDetector for
			// the cast to succeed.
			if(String.Equals(((ValueTypeDetector)obj).GetRawValue(), rawValue)) {
				return true;
			} else {
				return false;
			}
		}
		public string GetRawValue()
		{
			return rawValue;
		}
	}
}
