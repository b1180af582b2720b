/*
 * Converts the public Text field between a backslash-escaped form and a quoted form. Unescape
 * walks Text one character at a time with an escaped flag and builds the result in a TextBuilder,
 * while QuoteForCsv escapes and wraps values that need it. The static members wrap naming a
 * control, stepping through a certificate chain, allocating unmanaged memory and setting an
 * address scope id.
 */
using System;

namespace shared30E
{
	internal sealed class TextEscaper
	{
		public string Header;
		public string Text;

		public TextEscaper()
		{
		}

		public string Unescape()
		{
			object convertible;
			bool flag;
			bool escaped = false;
			flag = !StringUtil.IsBlank(Text);
			// Null or blank Text returns null, not an empty string.
			if (!flag)
			{
				convertible = null;
			}
			else
			{
				int i = 0;
				convertible = new TextBuilder(TextMeasure.I<string>(Text, 625, 555));
				escaped = false;
				for (; i < TextMeasure.I<string>(Text, 339, 265); i++)
				{
					char c = StringIndexer.G<string>(Text, i, '̟', 861);
					switch (c)
					{
						// A first backslash only sets escaped, and a second one emits one literal
						// backslash, so a doubled backslash yields a single one.
						case '\\':
						{
							if (!escaped)
							{
								escaped = true;
							}
							else
							{
								(convertible as TextBuilder).dG(c);
								escaped = false;
							}
							continue;
						}
						// An unescaped quote is dropped and an escaped quote is kept, so "a"
						// yields a while \"x yields "x.
						case '"':
						{
							if (escaped)
							{
								((TextBuilder)convertible).dG(c);
								escaped = false;
							}
							continue;
						}
						// Backslash followed by n becomes a newline, and a bare n is copied as it
						// is.
						case 'n':
						{
							if (!escaped)
							{
								(convertible as TextBuilder).dG(c);
							}
							else
							{
								(convertible as TextBuilder).dG('\n');
								escaped = false;
							}
							continue;
						}
						default:
						{
							// Any other escaped character loses its backslash, so backslash
							// followed by t yields t.
							if (escaped)
							{
								escaped = false;
							}
							(convertible as TextBuilder).dG(c);
							break;
						}
					}
				}
				// A lone trailing backslash leaves escaped set and adds nothing to the result.
				convertible = (convertible as TextBuilder).ToString();
			}
			return convertible as string;
		}

		/// <summary>
		/// Only values holding a comma, quote or backslash are quoted; embedded backslashes and quotes
		/// are first escaped with a backslash, so a,"b" becomes "a,\"b\"". Other values pass through
		/// unchanged.
		/// </summary>
		public string QuoteForCsv()
		{
			IEquatable<string> convertible = null;
			// AsText turns a null Text into "", so the index checks below never see null.
			convertible = StringUtil.AsText(Text);
			ICloneable cloneable;
			bool flag = false;
			flag = IndexFinder.R<string>((object)convertible as string, ',', 282, 'ă') > -1 || ((object)convertible as string).IndexOf('"') > -1 || ((object)convertible as string).IndexOf('\\') > -1;
			if (flag)
			{
				// Backslashes are doubled before quotes are escaped. In the other order, the
				// backslashes added for quotes would be doubled as well.
				convertible = ((object)convertible as string).Replace("\\", "\\\\");
				convertible = StringReplacer.S<string, string, string>((object)convertible as string, "\"", "\\\"", 484, 444);
				convertible = MessageFormatter.h<string, string, string>("\"", (string)convertible, "\"", 816, 815);
			}
			cloneable = (object)convertible as string;
			return (object)cloneable as string;
		}

		internal static void SetControlName<T0, T1>(T1 control, T0 name, char key1, char key2) where T0 : class where T1 : System.Windows.Forms.Control
		{
			control.Name = (string)(object)name;
		}

		internal static nint GetNextChainElement(nint chain, int key1, char key2)
		{
			return nsoftware.Sys.Internal.Public.CertMgrLib.GetNextChainElem(chain);
		}

		/// <summary>
		/// The block is unmanaged memory that the caller must release with Marshal.FreeHGlobal.
		/// </summary>
		internal static nint AllocateGlobalMemory(int size, char key1, char key2)
		{
			return System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
		}

		internal static void SetScopeId<T0>(T0 address, long scopeId, short key1, int key2) where T0 : System.Net.IPAddress
		{
			// IPAddress.ScopeId throws a SocketException when the address is IPv4.
			address.ScopeId = scopeId;
		}
	}
}
