/*
 * Splits one "name = value" configuration line into a name, a value and an optional bracketed tag,
 * then converts the value on request. The constructor does all the parsing, and a line without '='
 * is kept as a bare name with an empty value. Quoted values lose their quotes and, if asked, their
 * backslash escapes. ReadCount turns the bracket text into a number once and caches it in the
 * shared decode state.
 */
using System;

namespace SmtpOpsu {

sealed class ConfigSource
{
	private string name;
	private string value;
	private DsaEncodedKey.DecodeState state;

	public ConfigSource(string _s) : this(_s, false)
	{
	}

	public ConfigSource(string _s, bool unescaped)
	{
		state = new DsaEncodedKey.DecodeState();
		name = "";
		value = "";
		state.IsTagged = false;
		// Depth -1 means the tag has not been parsed yet; ReadCount stores its result here.
		state.Depth = -1;
		state.Tag = "";
		if(_s == null || _s.Length == 0)
		{
			return;
		}
		int num = _s.IndexOf("=");
		if(num == -1)
		{
			state.IsTagged = true;
			name = _s.Trim();
			return;
		}
		name = _s.Substring(0, num).Trim();
		if(num < _s.Length - 1)
		{
			value = _s.Substring(num + 1).Trim();
		}
		if(value.StartsWith("\""))
		{
			int num2 = value.Length;
			// A value with an opening quote but no closing one keeps all the text after the quote,
			// so "\"abc" becomes "abc".
			if(num2 > 1 && value[num2 - 1] == '"')
			{
				num2--;
			}
			value = value.Substring(1, num2 - 1);
			if(unescaped)
			{
				TextBuilder stringBuilder = new TextBuilder();
				for(int i = 0; i < value.Length; i++)
				{
					// A trailing lone backslash is copied as is, and any unknown escape such as \"
					// yields just the escaped character.
					if(value[i] == '\\' && i + 1 < value.Length)
					{
						i++;
						if(value[i] == 'r')
						{
							stringBuilder.Append('\r');
						}
						else if(value[i] == 'n')
						{
							stringBuilder.Append('\n');
						}
						else if(value[i] == 't')
						{
							stringBuilder.Append('\t');
						}
						else
						{
							stringBuilder.Append(value[i]);
						}
					}
					else
					{
						stringBuilder.Append(value[i]);
					}
				}
				value = stringBuilder.ToString();
			}
		}
		num = name.IndexOf("[");
		if(num != -1)
		{
			// Without ']' the tag runs to the end of the name, so "rcpt[3" gives tag "3" and name
			// "rcpt"; text after ']' is kept, so "to[2]x" gives name "tox".
			int num3 = name.IndexOf("]", num);
			if(num3 < 0)
			{
				num3 = name.Length;
			}
			if(num3 != num)
			{
				state.Tag = name.Substring(num + 1, num3 - num - 1).Trim();
			}
			name = name.Substring(0, num) + ((num3 == name.Length) ? "" : name.Substring(num3 + 1));
		}
	}

	public int ReadCount()
	{
		if(state.Depth >= 0)
		{
			return state.Depth;
		}
		// If parsing fails, Depth stays -1, so every later call tries to parse again.
		try
		{
			state.Depth = int.Parse(state.Tag);
		}
		catch(Exception)
		{
		}
		return state.Depth;
	}

	public bool IsBare()
	{
		return state.IsTagged;
	}

	public bool NameEquals(string s)
	{
		return CertificateCodec.EqualsIgnoreCase(name, s);
	}

	public string GetName()
	{
		return name;
	}

	public string GetRawValue()
	{
		return value;
	}

	public string GetValueText()
	{
		return value;
	}

	public bool AsBool()
	{
		// Matching ignores case; any other text throws error 202.
		string text = value.ToLower().Trim();
		if(text == "1" || text == "yes" || text == "true")
		{
			return true;
		}
		if(text == "0" || text == "no" || text == "false")
		{
			return false;
		}
		throw new SmtpException(202, "Error parsing boolean value \"" + name + "\": [" + value + "]");
	}

	public int AsInt()
	{
		string text = value.ToLower().Trim();
		try
		{
			// A "0x" prefix selects hexadecimal parsing; every parse failure is rethrown as error
			// 202.
			if(text.StartsWith("0x"))
			{
				return (int)CertificateCodec.ParseHexLong(text.Substring(2));
			}
			return int.Parse(text);
		}
		catch(Exception)
		{
			throw new SmtpException(202, "Error parsing integer value \"" + name + "\": [" + value + "]");
		}
	}

	internal static void D<T0>(T0 a, int c, int d) where T0 : System.Security.Cryptography.SymmetricAlgorithm
	{
		a.GenerateKey();
	}

	public long AsLong()
	{
		string text = value.ToLower().Trim();
		try
		{
			if(text.StartsWith("0x"))
			{
				return CertificateCodec.ParseHexLongSafe(text.Substring(2));
			}
			return long.Parse(text);
		}
		catch(Exception)
		{
			throw new SmtpException(202, "Error parsing long value \"" + name + "\": [" + value + "]");
		}
	}

	internal sealed class FieldSet
	{
		internal string subject;
		internal string issuer;
		internal string thumbprint;
		internal string reason;
		internal int code;
		internal string message;
		internal byte[] data;
	}
}

}
