/*
 * Runs two helpers side by side: a cursor over a regular-expression match collection that rebuilds
 * its source text with each match rewritten, and a proxy settings holder with static lookups of
 * the current user's Windows Internet Settings. MatchCursor keeps the text, the matches and the
 * current gap and match positions in one shared state object, and Render walks them in order: gap,
 * rewritten match, and trailing text. ProxyConfig keeps its authorization header in step with the
 * stored user name, password and mode. Its static methods read the registry through
 * RegistryReader, and IsBypassed matches a URL, port or host against the override list, including
 * '*' wildcards.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace SFTPConnector10U
{
	internal sealed class MatchCursor
	{
		private int nextIndex;

		private int matchIndex;

		/// <summary>
		/// Only Reset assigns this flag, so it tells whether the collection has any match at all,
		/// not whether the last MoveNext succeeded.
		/// </summary>
		private bool hasCurrent;

		/// <summary>
		/// State holds the text (X), the matches (S), the current match (T), the start of the
		/// current gap (V) and the end of the current match (y).
		/// </summary>
		private Asn1Reader.PatternMatchState state;

		public MatchCursor(string text, MatchCollection matches)
		{
			this.state = new Asn1Reader.PatternMatchState();
			this.state.S = null;
			this.nextIndex = 0;
			this.state.T = null;
			this.matchIndex = 0;
			this.state.y = 0;
			this.state.V = 0;
			this.hasCurrent = false;
			this.state.X = "";
			this.state.X = text;
			this.state.S = matches;
			// Reset loads the first match, so a new cursor already stands on it.
			this.Reset();
		}

		public bool HasCurrent()
		{
			return this.hasCurrent;
		}

		public bool MoveNext()
		{
			bool result = false;
			// With no collection this returns false and leaves every position unchanged.
			if (this.state.S != null)
			{
				result = this.nextIndex < AlgorithmSizes.CountMatches<MatchCollection>(this.state.S, 'ɮ', 638);
				if (result)
				{
					int index = this.nextIndex;
					this.nextIndex = index + 1;
					this.state.T = NamedAddress.GetMatch<MatchCollection>(this.state.S, index, 453, 434) as Match;
					// V takes the previous y, so the gap starts where the last match ended: a
					// first match at capture index 1 of length 1 gives V 0 and y 2, and a next one
					// at index 3 of length 2 gives V 2 and y 5.
					this.state.V = this.state.y;
					this.matchIndex = AsnNullElement.GetCaptureIndex<Capture>(this.state.T, 591, 599);
					this.state.y = this.matchIndex + this.state.T.Length;
				}
				else
				{
					this.state.T = null;
				}
			}
			return result;
		}

		public string GroupValue(int group)
		{
			return IdeaCipher.GetMatchGroups<Match>(this.state.T, 20, 54)[group].Value;
		}

		public void Reset()
		{
			this.nextIndex = 0;
			this.state.T = null;
			this.matchIndex = 0;
			this.state.y = 0;
			this.state.V = 0;
			this.hasCurrent = this.MoveNext();
		}

		public string CurrentPart()
		{
			// With no match at all both positions are 0.
			return PemCodec.Substring(this.state.X, this.state.V, this.matchIndex);
		}

		public void WriteMatch(TextBuffer buffer, string replacement)
		{
			buffer.Append(ExtendedCertificateData.GetResult<string, Match>(this.state.T, replacement, 171, 249));
		}

		public string LeadingText()
		{
			return PemCodec.SubstringFrom(this.state.X, this.state.y);
		}

		public void Render(TextBuffer buffer, string replacement)
		{
			// Resetting first makes the output start from the first match whatever MoveNext calls
			// came before, and the closing Reset leaves the cursor on the first match again.
			this.Reset();
			buffer.Append(this.CurrentPart());
			bool more = this.hasCurrent;
			while (more)
			{
				this.WriteMatch(buffer, replacement);
				more = this.MoveNext();
				if (more)
				{
					buffer.Append(this.CurrentPart());
				}
			}
			// A failed MoveNext clears only T, so y still holds the end of the last match here.
			buffer.Append(this.LeadingText());
			this.Reset();
		}

		public string Expand(string replacement)
		{
			TextBuffer buffer = new TextBuffer();
			this.Render(buffer, replacement);
			return buffer.ToText();
		}
	}

	/// <summary>
	/// The inherited VersionText and Root hold the user name and password, and the inherited Flags
	/// holds the timeout.
	/// </summary>
	internal sealed class ProxyConfig : SessionBase
	{
		public string AuthHeader;

		private int port;

		private string proxyUser;

		private CodeLengthEncoder.CodeState mode;

		/// <summary>
		/// Defaults are port 80, timeout 0 and mode 0 with its flag unset.
		/// </summary>
		public ProxyConfig()
		{
			this.mode = new CodeLengthEncoder.CodeState();
			this.AuthHeader = "";
			this.VersionText = "";
			this.port = 80;
			this.proxyUser = "";
			base.Flags = 0;
			this.Root = "";
			this.mode.Index = 0;
			this.mode.IsSet = false;
		}

		public int GetMode()
		{
			return this.mode.Index;
		}

		/// <summary>
		/// Returns the authorization header.
		/// </summary>
		public string GetOsMajorVersion()
		{
			return this.AuthHeader;
		}

		public string GetUserName()
		{
			return this.VersionText;
		}

		public int GetProductTag()
		{
			return this.port;
		}

		public string GetProxyUser()
		{
			return this.proxyUser;
		}

		public int GetTimeout()
		{
			return base.Flags;
		}

		public int ResolveTimeout(bool useDefault)
		{
			// Flags 0 with useDefault true gives 3, Flags 0 with false gives 0, and Flags 10 gives
			// 10 either way.
			int result = (base.Flags == 0 && useDefault) ? 3 : base.Flags;
			return result;
		}

		public string GetPassword()
		{
			return this.Root;
		}

		public bool IsEnabled()
		{
			return this.mode.IsSet;
		}

		public void SetMode(int value)
		{
			// A real mode change drops the header, and switching to mode 3 also drops the stored
			// user name and password; setting the same mode keeps everything.
			if (this.mode.Index != value)
			{
				this.AuthHeader = "";
				if (value == 3)
				{
					this.VersionText = "";
					this.Root = "";
				}
			}
			this.mode.Index = value;
		}

		public void SetAuthHeader(string text)
		{
			this.AuthHeader = ((text == null) ? "" : text);
			// Mode is set directly, not through SetMode, so the stored credentials stay, but a
			// later SetUserName or SetPassword rebuilds or clears this header.
			this.mode.Index = 2;
		}

		public void SetUserName(string userName)
		{
			this.VersionText = PemCodec.NullToEmptyString(userName);
			this.UpdateAuthHeader();
		}

		public void SetPort(int value)
		{
			this.port = value;
		}

		public void SetProxyUser(string value)
		{
			this.proxyUser = ((value == null) ? "" : value);
		}

		public void SetTimeout(int value)
		{
			base.Flags = value;
		}

		public void SetPassword(string password)
		{
			this.Root = PemCodec.NullToEmptyString(password);
			this.UpdateAuthHeader();
		}

		public static bool IsProxyEnabled(bool throwOnError)
		{
			bool result;
			try
			{
				result = CodeLengthEncoder.AreStringsEqual<string, string>(RegistryReader.ReadRegistryValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyEnable"), "1", 'ɏ', 635);
			}
			catch
			{
				// Errors reach the caller only when asked; otherwise the proxy counts as disabled.
				if (throwOnError)
				{
					throw;
				}
				result = false;
			}
			return result;
		}

		public static string GetProxyServer(bool throwOnError)
		{
			string result;
			try
			{
				result = RegistryReader.ReadRegistryValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyServer");
			}
			catch
			{
				if (throwOnError)
				{
					throw;
				}
				result = "";
			}
			return result;
		}

		public static bool IsBypassed(string host, int port, string url)
		{
			bool result;
			try
			{
				string overrideList = RegistryReader.ReadRegistryValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyOverride");
				// A missing or blank override list means nothing is bypassed.
				if (overrideList == null || HttpFileReceiver.GetStringLength<string>(PbkdfKeyDeriver.TrimString<string>(overrideList, 587, 636), 413, 'ǈ') == 0)
				{
					return false;
				}
				string[] entries = PacketBuffer.SplitString<string>(overrideList, new char[]
				{
					';'
				}, StringSplitOptions.RemoveEmptyEntries, 914, 919);
				for (int i = 0; i < entries.Length; i++)
				{
					entries[i] = SetOfAttributeEntries.ReadEnvironmentVariable<string>(PbkdfKeyDeriver.TrimString<string>(entries[i], 70, 113), 388, 496);
				}
				if (entries.Length == 0)
				{
					return false;
				}
				// A URL without "://" is joined with it before the exact comparison against each
				// entry.
				if (url != null && HttpFileReceiver.GetStringLength<string>(PbkdfKeyDeriver.TrimString<string>(url, 94, 105), 1, 'T') > 0)
				{
					url = SetOfAttributeEntries.ReadEnvironmentVariable<string>(PbkdfKeyDeriver.TrimString<string>(url, 239, 216), 82, 38);
					if (!TcpConnection.EvaluateState<string, string>(url, "://", 321, 374))
					{
						url = StringJoiner.JoinStrings<string, string>(url, "://", 422, 'ǔ');
					}
					for (int j = 0; j < entries.Length; j++)
					{
						if (CodeLengthEncoder.AreStringsEqual<string, string>(entries[j], url, '&', 18))
						{
							return true;
						}
					}
				}
				// The port is turned into text and compared whole with each entry; zero or
				// negative ports skip this check.
				if (port > 0)
				{
					for (int k = 0; k < entries.Length; k++)
					{
						if (CodeLengthEncoder.AreStringsEqual<string, string>(entries[k], RandomSource.JoinValues<object, object>((object)port, "", 'Ϧ', 959), 'ǅ', 497))
						{
							return true;
						}
					}
				}
				if (host != null && HttpFileReceiver.GetStringLength<string>(PbkdfKeyDeriver.TrimString<string>(host, 1020, 971), 885, '̠') > 0)
				{
					host = SetOfAttributeEntries.ReadEnvironmentVariable<string>(PbkdfKeyDeriver.TrimString<string>(host, 232, 223), 824, 844);
					for (int l = 0; l < entries.Length; l++)
					{
						if (CodeLengthEncoder.AreStringsEqual<string, string>(SetOfAttributeEntries.ReadEnvironmentVariable<string>(entries[l], 344, 300), host, 'ɇ', 627))
						{
							return true;
						}
						// An entry with '*' is matched piece by piece: "*.lan" against
						// "x.corp.lan" strips the star, finds ".lan" last at index 6, leaves rest
						// ".lan" and then matches it exactly.
						if (entries[l].Contains("*"))
						{
							bool matched = false;
							string rest = host;
							string pattern = entries[l];
							while (rest.Length > 0 && pattern.Length > 0)
							{
								if (AlgorithmIdentifier2.AreEqual<string, string>(pattern, "*", 336, 359))
								{
									matched = true;
									break;
								}
								if (SocketChannelBase.ReadCharAt<string>(pattern, 0, 'ɭ', 571) == '*')
								{
									while (HttpFileReceiver.GetStringLength<string>(pattern, 454, 'Ɠ') > 0 && SocketChannelBase.ReadCharAt<string>(pattern, 0, 'ˤ', 690) == '*')
									{
										pattern = pattern.Substring(1);
									}
									if (HttpFileReceiver.GetStringLength<string>(pattern, 892, '̩') == 0)
									{
										matched = true;
										break;
									}
									int star = TextSearchHelper.FindTextIndex<string, string>(pattern, "*", 975, 933);
									string literal = (star < 0) ? pattern : ContentInfosSerializer.ExtractSubstring<string>(pattern, 0, star, 937, 'Ϟ');
									// The final literal is taken at its last occurrence so it must
									// end the host; a middle literal takes its first occurrence,
									// with no backtracking.
									int found = (star < 0) ? rest.LastIndexOf(literal, StringComparison.Ordinal) : TextSearchHelper.FindTextIndex<string, string>(rest, literal, 506, 400);
									if (found < 0)
									{
										break;
									}
									rest = rest.Substring(found);
								}
								else
								{
									int star = TextSearchHelper.FindTextIndex<string, string>(pattern, "*", 929, 971);
									if (star < 0)
									{
										matched = pattern.Equals(rest);
										break;
									}
									if (!rest.Substring(0, star).Equals(pattern.Substring(0, star)))
									{
										break;
									}
									// When the host runs out first the loop ends unmatched, so
									// "abc*" does not match "abc".
									rest = rest.Substring(star);
									pattern = pattern.Substring(star);
								}
							}
							if (matched)
							{
								return true;
							}
						}
					}
				}
				result = false;
			}
			catch
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// In mode 0 the header is "Basic " followed by VersionText, ':' and Root, passed through
		/// PemCodec.IntToText. Other modes keep whatever header they already have.
		/// </summary>
		private void UpdateAuthHeader()
		{
			// This clearing runs in every mode, so an empty user name or password also wipes a
			// header set through SetAuthHeader.
			if (HttpFileReceiver.GetStringLength<string>(this.Root, 368, 'ĥ') == 0 || HttpFileReceiver.GetStringLength<string>(this.VersionText, 533, 'ɀ') == 0)
			{
				this.AuthHeader = "";
				return;
			}
			switch (this.mode.Index)
			{
				case 0:
					this.AuthHeader = "Basic " + PemCodec.IntToText(1, this.VersionText + ":" + this.Root);
					break;
				default:
					break;
			}
		}

		public override object Clone()
		{
			return this.MemberwiseClone();
		}

		internal static string FormatMessage<T0, T1, T2>(T2 format, T0 arg0, T1 arg1, int seed, short salt) where T2 : class
		{
			// The format must be a string at run time or the cast throws.
			return string.Format((string)(object)format, (object)arg0, (object)arg1);
		}
	}

	internal sealed class RegistryReader
	{
		/// <summary>
		/// Only the current user's hive is read.
		/// </summary>
		public static string ReadRegistryValue(string keyPath, string valueName)
		{
			return RegistryReader.ReadValue(Registry.CurrentUser, keyPath, valueName);
		}

		private static string ReadValue(RegistryKey root, string keyPath, string valueName)
		{
			string result;
			RegistryKey registryKey = root.OpenSubKey(keyPath);
			if (registryKey == null)
			{
				result = string.Empty;
			}
			else
			{
				try
				{
					// The "as string" cast can give null as well as empty, so callers must check
					// for both.
					result = ObjectStack.ConvertToStringOrNull<object>(registryKey.GetValue(valueName), 753, 'ˏ') as string;
				}
				catch (Exception)
				{
					result = string.Empty;
				}
			}
			return result;
		}
	}
}
