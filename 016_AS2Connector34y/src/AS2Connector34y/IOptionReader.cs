/*
 * Splits one option string of the form name=value into a name, an optional bracketed label and a
 * value, then converts the value to bool, int or long when asked. The constructor does all the
 * parsing once, and the getters only read the stored fields. Conversion failures are raised as
 * ConnectorException2 with code 202, naming the option and its raw value.
 */
using System;
using System.Net;
using System.Text;

namespace AS2Connector34y
{
	internal sealed class IOptionReader
	{
		private string value;
		/// <summary>
		/// Holds the parsed name, label and no-value flag; count is set to -1 and never read here.
		/// </summary>
		private ArrayListEnumerator.Record entry;

		public IOptionReader(string str) : this(str, false)
		{
		}

		public IOptionReader(string str, bool bUnescape)
		{
			this.entry.key = "";
			this.value = "";
			this.entry.isValid = false;
			this.entry.count = -1;
			this.entry.label = "";
			// For null or empty input, name, value and label stay empty and the no-value flag
			// stays false.
			if (str != null && str.Length != 0)
			{
				var num = str.IndexOf("=");
				if (num == -1)
				{
					// Only input with no '=' sets this flag, so HasNoValue is true for a bare name
					// like "debug".
					this.entry.isValid = true;
					this.entry.key = str.Trim();
				}
				else
				{
					this.entry.key = str.Substring(0, num).Trim();
					if (num < str.Length - 1)
					{
						this.value = str.Substring(num + 1).Trim();
					}

					// The leading quote is removed, and the closing one only if present: "\"abc\""
					// and "\"abc" both give abc.
					if (this.value.StartsWith("\""))
					{
						int length = this.value.Length;
						if (length > 1 && this.value[length - 1] == '"')
						{
							length--;
						}

						this.value = this.value.Substring(1, length - 1);
						if (bUnescape)
						{
							var stringBuilder = new StringBuilder();
							for (int i = 0; i < this.value.Length; i++)
							{
								// A trailing lone backslash is kept; \r, \n and \t become control
								// characters, and any other escaped character is copied without
								// its backslash.
								if (this.value[i] == '\\' && i + 1 < this.value.Length)
								{
									i++;
									if (this.value[i] == 'r')
									{
										stringBuilder.Append('\r');
									}
									else if (this.value[i] == 'n')
									{
										stringBuilder.Append('\n');
									}
									else if (this.value[i] == 't')
									{
										stringBuilder.Append('\t');
									}
									else
									{
										stringBuilder.Append(this.value[i]);
									}
								}
								else
								{
									stringBuilder.Append(this.value[i]);
								}
							}

							this.value = stringBuilder.ToString();
						}
					}
				}

				// The label is taken from the name after the '=' split: "opt[x]rest=v" gives name
				// optrest and label x, while "opt[x" gives name opt and label x.
				num = this.entry.key.IndexOf("[");
				if (num != -1)
				{
					var num2 = this.entry.key.IndexOf("]", num);
					if (num2 < 0)
					{
						num2 = this.entry.key.Length;
					}

					if (num2 != num)
					{
						this.entry.label = this.entry.key.Substring(num + 1, num2 - (num + 1));
					}

					this.entry.key = this.entry.key.Substring(0, num) + ((num2 == this.entry.key.Length) ? "" : this.entry.key.Substring(num2 + 1));
				}
			}
		}

		public bool HasNoValue()
		{
			return this.entry.isValid;
		}

		public bool IsNamed(string name)
		{
			return CertificateCodec.EqualsIgnoreCase(this.entry.key, name);
		}

		public string GetName()
		{
			return this.entry.key;
		}

		public string GetRawValue()
		{
			return this.value;
		}

		/// <summary>
		/// Returns the same stored value as GetRawValue.
		/// </summary>
		public string GetRawText()
		{
			return this.value;
		}

		public bool GetBool()
		{
			// Case is ignored; any text other than 1/yes/true or 0/no/false, including empty,
			// throws.
			var text = this.value.Trim().ToLower();
			var result = default(bool);
			if (text.Equals("1") || text.Equals("yes") || text.Equals("true"))
			{
				result = true;
				return result;
			}
			else
			{
				if (!text.Equals("0") && !text.Equals("no") && !text.Equals("false"))
				{
					throw new ConnectorException2(202, "Error parsing boolean value \"" + this.entry.key + "\": [" + this.value + "]");
				}

				result = false;
			}

			return result;
		}

		public int GetInt()
		{
			var s = this.value.Trim().ToLower();
			try
			{
				// A 0x prefix selects hex parsing, and the long result is cast to int.
				if (s.StartsWith("0x"))
				{
					return (int)CertificateCodec.ParseHexLong(s.Substring(2));
				}

				return int.Parse(s);
			}
			catch (Exception)
			{
				throw new ConnectorException2(202, "Error parsing integer value \"" + this.entry.key + "\": [" + this.value + "]");
			}
		}

		public long GetLong()
		{
			var s = this.value.Trim().ToLower();
			try
			{
				if (s.StartsWith("0x"))
				{
					return CertificateCodec.ParseHexLongStrict(s.Substring(2));
				}

				return long.Parse(s);
			}
			catch (Exception)
			{
				throw new ConnectorException2(202, "Error parsing long value \"" + this.entry.key + "\": [" + this.value + "]");
			}
		}

		/// <summary>
		/// Only sets the request's proxy; d and h are not read.
		/// </summary>
		internal static void SetProxy<T0, T1>(T0 request, T1 proxy, short d, char h) where T0 : WebRequest where T1 : IWebProxy
		{
			request.Proxy = proxy;
		}
	}
}
