/*
 * Walks a regex MatchCollection over an input string so replacement text can be rebuilt, keeps
 * proxy address, port and credential settings and derives a Basic authorization header from them,
 * and reads the current user's Internet Settings proxy values from the registry. MatchEnumerator
 * tracks where the previous match ended and where the current one starts, so that gap text,
 * replacements and trailing text can be appended in order. ProxyAuthInfo's static helpers read
 * registry values through RegistryReader, which turns a missing key or a failed read into an empty
 * string. IsHostBypassed checks a URL scheme, a port and a host name against a semicolon-separated
 * bypass list, where host entries may hold * wildcards.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.Win32;
namespace HttpOpsl
{
	/// <summary>
	/// Position holds the end of the current match, lastEnd the end of the previous one and
	/// matchStart the start of the current one. The constructor ends with Reset, which moves to the
	/// first match, so hasMatch reports whether the collection had any match at all.
	/// </summary>
	internal sealed class MatchEnumerator
	{
		private int nextMatch;

		private int matchStart;

		private int lastEnd;

		private bool hasMatch;

		private TextHolder.MatchState state;

		public MatchEnumerator(string RP, MatchCollection VM)
		{
			this.state = new TextHolder.MatchState();
			this.state.Matches = null;
			this.nextMatch = 0;
			this.state.CurrentMatch = null;
			this.matchStart = 0;
			int num = 0;
			this.state.Position = num;
			this.lastEnd = 0;
			this.hasMatch = false;
			string text = "";
			this.state.Input = text;
			text = RP;
			this.state.Input = text;
			MatchCollection mc = VM;
			this.state.Matches = mc;
			this.Reset();
		}

		public bool HasMatch()
		{
			bool result = this.hasMatch;
			return result;
		}

		/// <summary>
		/// Example: for input "a1b22c" with matches "1" at 1 and "22" at 3, the first call leaves
		/// lastEnd 0, matchStart 1 and Position 2, and the second leaves lastEnd 2, matchStart 3
		/// and Position 5. The third call returns false and nulls CurrentMatch, but Position stays
		/// 5, so Remainder then yields "c". With a null collection it returns false and leaves the
		/// state as it was.
		/// </summary>
		public bool MoveNext()
		{
			bool flag = false;
			bool result2;
			bool flag2 = this.state.Matches != null;
			if (flag2)
			{
				flag = this.state.Matches.Count > this.nextMatch;
				bool flag3 = flag;
				if (flag3)
				{
					Match match = this.state.Matches[this.nextMatch++];
					this.state.CurrentMatch = match;
					// lastEnd has to be taken before Position is overwritten, or the gap text
					// would be lost.
					this.lastEnd = this.state.Position;
					this.matchStart = this.state.CurrentMatch.Index;
					int num = this.matchStart + this.state.CurrentMatch.Length;
					this.state.Position = num;
				}
				else
				{
					this.state.CurrentMatch = null;
				}
			}
			result2 = flag;
			return result2;
		}

		/// <summary>
		/// Needs a current match, because CurrentMatch is null after Reset finds no match or after
		/// MoveNext runs past the end.
		/// </summary>
		public string GroupValue(int groupNum)
		{
			return this.state.CurrentMatch.Groups[groupNum].Value;
		}

		public void Reset()
		{
			this.nextMatch = 0;
			this.state.CurrentMatch = null;
			this.matchStart = 0;
			int num = 0;
			this.state.Position = num;
			this.lastEnd = 0;
			this.hasMatch = this.MoveNext();
		}

		public string CurrentValue()
		{
			// Reads the input from lastEnd, bounded by matchStart, which is the unmatched text
			// just before the current match.
			return CertificateCodec.Substring(this.state.Input, this.lastEnd, this.matchStart);
		}

		public void AppendReplacement(TextBuilder2 MsgString, string pattern)
		{
			MsgString.Append(this.state.CurrentMatch.Result(pattern));
		}

		public string Remainder()
		{
			return CertificateCodec.SubstringFrom(this.state.Input, this.state.Position);
		}

		/// <summary>
		/// The first Reset makes the output independent of where earlier calls left the cursor, and
		/// the last one returns the enumerator to the first match. Each match appends its gap text
		/// and then Match.Result(pattern). With no matches only Remainder is appended, from
		/// Position 0, which is the whole input. Example: input "a1b22c" with pattern "[$0]" gives
		/// "a[1]b[22]c".
		/// </summary>
		public void ReplaceAll(TextBuilder2 Msg, string pattern)
		{
			this.Reset();
			bool flag = this.hasMatch;
			while (flag)
			{
				Msg.Append(this.CurrentValue());
				this.AppendReplacement(Msg, pattern);
				flag = this.MoveNext();
			}
			Msg.Append(this.Remainder());
			this.Reset();
		}

		public string Replace(string pattern)
		{
			TextBuilder2 builder = new TextBuilder2();
			this.ReplaceAll(builder, pattern);
			return builder.ToText() as string;
		}

		internal sealed class KeyBlock
		{
			internal int J;

			internal byte[] h;

			internal Http2Stream G;

			internal KeyBlock()
			{
			}
		}
	}

	/// <summary>
	/// Settings are kept in base-class members: Depth is the port (80 by default), Description the
	/// value given to SetRealm, Count the flags, Alias the user name, and IsValid the allowed
	/// switch.
	/// </summary>
	internal sealed class ProxyAuthInfo : EncodedValueBase
	{
		public string authHeader;

		private int scheme;

		private bool preAuth;

		private AlgorithmIdentifierEncoder.AlgorithmHolder passwordHolder;

		public ProxyAuthInfo()
		{
			this.passwordHolder = new AlgorithmIdentifierEncoder.AlgorithmHolder();
			this.authHeader = "";
			string h = "";
			this.passwordHolder.Value = h;
			base.Depth = 80;
			this.Description = "";
			this.Count = 0;
			this.Alias = "";
			this.scheme = 0;
			this.preAuth = false;
			this.IsValid = true;
		}

		public ProxyAuthInfo(string adr, int por) : this(adr, por, "", "", 0, false)
		{
		}

		/// <summary>
		/// The order of the setters matters. SetPassword runs while Alias is still empty, so it
		/// clears the header. SetUserName then rebuilds it, and only because scheme is still 0 at
		/// that point. SetFlags writes Count, not scheme.
		/// </summary>
		public ProxyAuthInfo(string Addr, int port, string username, string pwd, int chal, bool pre)
		{
			this.passwordHolder = new AlgorithmIdentifierEncoder.AlgorithmHolder();
			this.authHeader = "";
			string h = "";
			this.passwordHolder.Value = h;
			base.Depth = 80;
			this.Description = "";
			this.Count = 0;
			this.Alias = "";
			this.scheme = 0;
			this.preAuth = false;
			this.IsValid = true;
			this.SetRealm(Addr);
			this.SetPassword(pwd);
			this.SetPort(port);
			this.SetFlags(chal);
			this.SetUserName(username);
			this.SetPreAuth(pre);
		}

		public string GetSchemeName()
		{
			return ProxyAuthInfo.SchemeName(this.scheme);
		}

		public int GetScheme()
		{
			return this.scheme;
		}

		public string GetAuthHeader()
		{
			return this.authHeader;
		}

		public string GetPassword()
		{
			return this.passwordHolder.Value;
		}

		public int GetPort()
		{
			return base.Depth;
		}

		public string GetRealm()
		{
			return this.Description;
		}

		public int GetFlags()
		{
			return this.Count;
		}

		/// <summary>
		/// Only a zero Count combined with fDef is replaced, by 3, which SchemeName shows as
		/// "None". Any other Count, such as 4, is returned unchanged.
		/// </summary>
		public int ResolveScheme(bool fDef)
		{
			int result;
			if (this.Count == 0 && fDef)
			{
				result = 3;
			}
			else
			{
				result = this.Count;
			}
			return result;
		}

		public string GetUserName()
		{
			return this.Alias;
		}

		public bool GetPreAuth()
		{
			return this.preAuth;
		}

		/// <summary>
		/// Changing the scheme clears the header without rebuilding it, and switching to 3 also
		/// blanks the user name and password. Setting the same value again keeps the header.
		/// </summary>
		public void SetScheme(int v)
		{
			bool flag = this.scheme != v;
			if (flag)
			{
				this.authHeader = "";
				flag = (v == 3);
				if (flag)
				{
					this.Alias = (this.passwordHolder.Value = "");
				}
			}
			this.scheme = v;
		}

		/// <summary>
		/// Stores the header text as given, with null turned into empty, and forces scheme 2
		/// without touching the credentials.
		/// </summary>
		public void SetChallenge(string s)
		{
			this.authHeader = ((s == null) ? "" : s);
			this.scheme = 2;
		}

		public void SetPassword(string password)
		{
			this.passwordHolder.Value = CertificateCodec.NullToEmptyString(password);
			this.UpdateAuthHeader();
		}

		public void SetPort(int p)
		{
			base.Depth = p;
		}

		public void SetRealm(string p)
		{
			this.Description = ((p != null) ? p : "");
		}

		public void SetFlags(int v)
		{
			this.Count = v;
		}

		public void SetUserName(string user)
		{
			this.Alias = CertificateCodec.NullToEmptyString(user);
			this.UpdateAuthHeader();
		}

		public void SetAllowed(bool f)
		{
			this.IsValid = f;
		}

		public void SetPreAuth(bool f)
		{
			this.preAuth = f;
		}

		/// <summary>
		/// Maps the values 0 to 6 to scheme names, and any other value to an empty string.
		/// </summary>
		public static string SchemeName(int e)
		{
			string result;
			if (e != 0)
			{
				if (e != 1)
				{
					if (e != 2)
					{
						if (e != 3)
						{
							if (e != 4)
							{
								if (e != 5)
								{
									if (e != 6)
									{
										result = "";
									}
									else
									{
										result = "Automatic";
									}
								}
								else
								{
									result = "Negotiate";
								}
							}
							else
							{
								result = "NTLM";
							}
						}
						else
						{
							result = "None";
						}
					}
					else
					{
						result = "Proprietary";
					}
				}
				else
				{
					result = "Digest";
				}
			}
			else
			{
				result = "Basic";
			}
			return result;
		}

		/// <summary>
		/// Only the exact string "1" counts as enabled, and a missing key reads as empty, which
		/// gives false. fThrow decides whether a failure is rethrown as HttpOpsException code 0 or
		/// reported as false.
		/// </summary>
		public static bool IsProxyEnabled(bool fThrow)
		{
			bool result;
			try
			{
				result = string.Equals(RegistryReader.ReadRegistryValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyEnable"), "1");
			}
			catch (Exception ex)
			{
				Exception ee = ex;
				if (fThrow)
				{
					throw new HttpOpsException(0, HttpOpsException.GetMessage(ee));
				}
				result = false;
			}
			return result;
		}

		public static string ReadProxyServer(bool fThrow)
		{
			string result;
			try
			{
				result = RegistryReader.ReadRegistryValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyServer");
			}
			catch (Exception ex)
			{
				Exception ee = ex;
				if (fThrow)
				{
					throw new HttpOpsException(0, HttpOpsException.GetMessage(ee));
				}
				result = "";
			}
			return result;
		}

		/// <summary>
		/// Any failure, whether in the registry read or in the matching, gives false instead of
		/// throwing.
		/// </summary>
		public static bool IsBypassed(string h, int p, string rt)
		{
			bool result;
			try
			{
				string value = RegistryReader.ReadRegistryValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyOverride");
				result = ProxyAuthInfo.IsHostBypassed(value, h, p, rt);
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Entries are split on ';' with empty ones dropped, and each is passed through
		/// DecodeOrTrim and NormalizeCase. Checks run in this order, and the first hit returns
		/// true: RT against whole entries, then the port, then the host, both exactly and by
		/// wildcard. An empty or null list gives false.
		/// </summary>
		public static bool IsHostBypassed(string RP, string ah, int Port, string RT)
		{
			bool result;
			try
			{
				bool flag = RP != null && ByteBuffer.DecodeOrTrim<string>(RP, 879, 872).Length != 0;
				if (flag)
				{
					string[] array = StreamWrapper2.Split2<string>(RP, new char[]
					{
						';'
					}, StringSplitOptions.RemoveEmptyEntries, 779, '\u0329');
					int num = 0;
					int num2 = array.Length - 1;
					for (int i = num; i <= num2; i++)
					{
						array[i] = NodeContext.NormalizeCase<string>(ByteBuffer.DecodeOrTrim<string>(array[i], 732, 731), 'Ƭ', 'ǂ');
					}
					flag = (array.Length == 0);
					if (flag)
					{
						result = false;
					}
					else
					{
						flag = (RT != null && ByteBuffer.DecodeOrTrim<string>(RT, 741, 738).Length > 0);
						if (flag)
						{
							RT = NodeContext.NormalizeCase<string>(ByteBuffer.DecodeOrTrim<string>(RT, 889, 894), 'Ƈ', 'ǩ');
							// Unless MatchesName accepts RT with "://", RT is joined with "://"
							// before the exact comparison with each entry.
							flag = SubjectAltName.MatchesName<string, string>(RT, "://", 188, 'Ü');
							if (!flag)
							{
								RT = FeedbackTransformBase.JoinParts<string, string>(RT, "://", 's', 108);
							}
							num = 0;
							num2 = array.Length - 1;
							for (int i = num; i <= num2; i++)
							{
								flag = string.Equals(array[i], RT);
								if (flag)
								{
									result = true;
									return result;
								}
							}
						}
						flag = (Port > 0);
						if (flag)
						{
							num = 0;
							num2 = array.Length - 1;
							for (int i = num; i <= num2; i++)
							{
								// A port entry is the number followed by a colon, so port 8080
								// matches the entry "8080:".
								flag = string.Equals(array[i], Port + ":");
								if (flag)
								{
									result = true;
									return result;
								}
							}
						}
						flag = (ah != null && ByteBuffer.DecodeOrTrim<string>(ah, 776, 783).Length > 0);
						if (flag)
						{
							ah = NodeContext.NormalizeCase<string>(ByteBuffer.DecodeOrTrim<string>(ah, 654, 649), 'ȗ', 'ɹ');
							num = 0;
							num2 = array.Length - 1;
							for (int i = num; i <= num2; i++)
							{
								flag = string.Equals(NodeContext.NormalizeCase<string>(array[i], 'Ͼ', 'ΐ'), ah);
								if (flag)
								{
									result = true;
									return result;
								}
								flag = array[i].Contains("*");
								if (flag)
								{
									bool flag2 = false;
									string text = ah;
									string text2 = array[i];
									// Consumes the host and the pattern together. A run of leading
									// stars is skipped, and a pattern left empty means a match.
									// The literal up to the next star is then found in the host:
									// by LastIndexOf when it is the final segment, so that it
									// anchors at the end, or else by its first occurrence.
									// Example: "*.local" against "printer.local" strips the star,
									// finds ".local" at 7, and the next pass compares ".local"
									// with ".local" exactly. The loop stops without a match once
									// either string is empty.
									while (text.Length > 0 && text2.Length > 0)
									{
										if (text2 == "*")
										{
											flag2 = true;
											break;
										}
										if (text2[0] == '*')
										{
											while (text2.Length > 0 && text2[0] == '*')
											{
												text2 = CertificateCodec.SubstringFrom(text2, 1);
											}
											if (text2.Length == 0)
											{
												flag2 = true;
												break;
											}
											int idx = text2.IndexOf("*");
											string left = (idx < 0) ? text2 : CertificateCodec.Substring(text2, 0, idx);
											int num3 = (idx < 0) ? text.LastIndexOf(left, StringComparison.Ordinal) : text.IndexOf(left);
											if (num3 < 0)
											{
												break;
											}
											text = CertificateCodec.SubstringFrom(text, num3);
										}
										else
										{
											// If no star is left, the rest of the host must equal
											// the rest of the pattern. Otherwise the literal
											// prefixes before the star must agree, and both
											// strings advance past them.
											int num3 = text2.IndexOf("*");
											if (num3 < 0)
											{
												flag2 = text2.Equals(text);
												break;
											}
											if (!CertificateCodec.Substring(text, 0, num3).Equals(CertificateCodec.Substring(text2, 0, num3)))
											{
												break;
											}
											text = CertificateCodec.SubstringFrom(text, num3);
											text2 = CertificateCodec.SubstringFrom(text2, num3);
										}
									}
									flag = flag2;
									if (flag)
									{
										result = true;
										return result;
									}
								}
							}
						}
						result = false;
					}
				}
				else
				{
					result = false;
				}
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Header is cleared, and not rebuilt, when user name or password is empty; otherwise scheme
		/// 0 rebuilds it as "Basic " plus the encoded "user:password".
		/// </summary>
		private void UpdateAuthHeader()
		{
			bool flag = this.Alias.Length != 0 && this.passwordHolder.Value.Length != 0;
			if (!flag)
			{
				this.authHeader = "";
				return;
			}
			// Schemes other than 0 leave the existing header as it was, for example a challenge
			// stored by SetChallenge.
			int num = this.scheme;
			if (num == 0)
			{
				this.authHeader = "Basic " + CertificateCodec.TransformStringFromText(1, NamespaceScopes.JoinStrings<string, string, string>(this.Alias, ":", this.passwordHolder.Value, 964, 914));
			}
		}

		/// <summary>
		/// MemberwiseClone makes a shallow copy, so reference-type fields are shared with the
		/// original.
		/// </summary>
		public override object Clone()
		{
			return MemberwiseClone();
		}
	}

	internal sealed class RegistryReader
	{
		/// <summary>
		/// Reads from HKEY_CURRENT_USER only.
		/// </summary>
		public static string ReadRegistryValue(string h, string v)
		{
			return RegistryReader.ReadValue(Registry.CurrentUser, h, v);
		}

		/// <summary>
		/// A missing subkey or a read that throws both give an empty string. A value name that is
		/// not present gives the empty default, and a non-string value is converted with
		/// Convert.ToString.
		/// </summary>
		private static string ReadValue(RegistryKey s, string h, string v)
		{
			object obj = s.OpenSubKey(h);
			string result;
			if (obj == null)
			{
				result = string.Empty;
			}
			else
			{
				string result2;
				try
				{
					result2 = Convert.ToString(((RegistryKey)obj).GetValue(v, string.Empty));
				}
				catch (Exception)
				{
					result2 = string.Empty;
				}
				result = result2;
			}
			return result;
		}
	}
}
