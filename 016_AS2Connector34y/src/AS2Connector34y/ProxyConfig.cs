/*
 * Holds one proxy setting (host, port, scheme, enabled flag, user and password) together with the
 * status kept in the inherited field r, and keeps AuthorizationHeader in step with them. The user
 * and password setters rebuild the header, but only status 0 builds one from the credentials, and
 * SetHeader or SetStatus can replace or clear it. The static methods read the current user's
 * Internet Settings registry values through RegistryHelper. IsHostBypassed checks a scheme, a port
 * and a host against the ProxyOverride entries and treats any failure as not bypassed.
 */
using System;
using System.Collections;

namespace AS2Connector34y
{
	internal sealed class ProxyConfig : EdiNodeBase
	{
		public string AuthorizationHeader;

		private int port;

		private string host;

		private int scheme;

		private bool enabled;

		/// <summary>
		/// Field d carries the user and field k the password, as the getters and setters show.
		/// </summary>
		private AdapterItem.f credentials;

		public ProxyConfig()
		{
			credentials = new AdapterItem.f();
			AuthorizationHeader = "";
			IComparable<string> comparable = "";
			credentials.d = (string)comparable;
			port = 80;
			host = "";
			scheme = 0;
			IComparable<string> comparable2 = "";
			credentials.k = (string)comparable2;
			base.r = 0;
			enabled = false;
		}

		/// <summary>
		/// Delegates with scheme 0 and the enabled flag off.
		/// </summary>
		public ProxyConfig(string host, int port, string password, string user) : this(host, port, password, user, 0, false)
		{
		}

		public ProxyConfig(string host, int port, string password, string user, int scheme, bool enabled)
		{
			credentials = new AdapterItem.f();
			AuthorizationHeader = "";
			IConvertible convertible = "";
			credentials.d = convertible as string;
			this.port = 80;
			this.host = "";
			this.scheme = 0;
			IEnumerable enumerable = "";
			credentials.k = (string)enumerable;
			base.r = 0;
			this.enabled = false;
			// r is already 0 here, so the SetPassword call below builds a header from the
			// credentials when both the user and the password are non-empty.
			SetHost(host);
			SetUser(user);
			SetPort(port);
			SetScheme(scheme);
			SetPassword(password);
			SetEnabled(enabled);
		}

		public int GetStatus()
		{
			int result = base.r;
			return result;
		}

		public string GetOsMajorVersion()
		{
			object result = AuthorizationHeader;
			return (string)result;
		}

		public string GetUser()
		{
			IComparable comparable = credentials.d;
			return comparable as string;
		}

		public int GetPort()
		{
			int result = port;
			return result;
		}

		public string GetHost()
		{
			object result = host;
			return result as string;
		}

		public int GetScheme()
		{
			int result = scheme;
			return result;
		}

		public int ResolveScheme(bool useDefault)
		{
			int result;
			// Scheme 0 counts as unset: with useDefault true it becomes 3, with useDefault false
			// the result stays 0, and any other stored scheme is returned unchanged.
			bool flag = scheme != 0 || !useDefault;
			if (!flag)
			{
				result = 3;
			}
			else
			{
				result = scheme;
			}
			return result;
		}

		public string GetPassword()
		{
			IComparable comparable = credentials.k;
			return comparable as string;
		}

		public bool GetCharsetName()
		{
			bool result = enabled;
			return result;
		}

		public void SetStatus(int status)
		{
			// Setting the same status again clears nothing. A different status empties the header,
			// and status 3 also empties the user and password. The header is not rebuilt here, so
			// switching back to 0 leaves it empty until SetUser or SetPassword runs.
			bool flag = base.r == status;
			if (!flag)
			{
				AuthorizationHeader = "";
				flag = (status != 3);
				if (!flag)
				{
					string text = "";
					IEnumerable enumerable = text;
					object obj = text;
					credentials.d = (obj as string);
					object obj2 = (string)enumerable;
					credentials.k = (string)obj2;
				}
			}
			base.r = status;
		}

		public void SetHeader(string header)
		{
			// Status 2 keeps later credential setters from overwriting this header, unless the
			// user or password is empty, in which case UpdateAuthorizationHeader clears it.
			AuthorizationHeader = ((header == null) ? "" : header);
			base.r = 2;
		}

		public void SetUser(string user)
		{
			IEnumerable enumerable = CertificateCodec.NullToEmpty(user);
			credentials.d = (string)enumerable;
			UpdateAuthorizationHeader();
		}

		public void SetPort(int value)
		{
			port = value;
		}

		public void SetHost(string value)
		{
			host = ((value != null) ? value : "");
		}

		public void SetScheme(int value)
		{
			scheme = value;
		}

		public void SetPassword(string password)
		{
			object obj = CertificateCodec.NullToEmpty(password);
			credentials.k = (string)obj;
			UpdateAuthorizationHeader();
		}

		public void SetEnabled(bool value)
		{
			enabled = value;
		}

		public static bool ReadProxyEnabled(bool throwOnError)
		{
			bool result;
			try
			{
				// True only when the ProxyEnable value compares equal to "1"; a missing key or
				// value yields an empty string and so false.
				result = ConnectorBase.AreEqual<string, string>(RegistryHelper.ReadCurrentUserValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyEnable"), "1", 512, 'ȹ');
			}
			catch
			{
				// With throwOnError false, errors give false; otherwise the original exception is
				// rethrown.
				bool flag = !throwOnError;
				if (!flag)
				{
					throw;
				}
				result = false;
			}
			return result;
		}

		public static string ReadProxyServer(bool throwOnError)
		{
			IEquatable<string> result;
			try
			{
				result = RegistryHelper.ReadCurrentUserValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyServer");
			}
			catch
			{
				bool flag = !throwOnError;
				if (!flag)
				{
					throw;
				}
				result = "";
			}
			return (string)result as string;
		}

		public static bool IsHostBypassed(string host, int port, string scheme)
		{
			bool result;
			try
			{
				ICloneable cloneable = RegistryHelper.ReadCurrentUserValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyOverride");
				// A missing or non-string override value, or one that is empty after normalising,
				// means no bypass.
				bool flag = cloneable is string && HashDeriveBytes.GetStringLength<string>(EdiElementNode2.NormalizeDirectory<string>(cloneable as string, 573, 552), 'Ł', 'Œ') != 0;
				if (!flag)
				{
					result = false;
				}
				else
				{
					string text = (string)cloneable;
					Array value = MelmeTro.As2connectorOps.CSystemTimeProxy.Split(text);
					for (int i = 0; i < ((string[])value).Length; i++)
					{
						((string[])value)[i] = GetTaskCommand.TransformString<string>(EdiElementNode2.NormalizeDirectory<string>(((string[])value)[i], 237, 248), 'ȝ', 'Ȥ');
					}
					result = false;
					flag = (((string[])value).Length == 0);
					if (!flag)
					{
						// A non-empty scheme is normalised and given a trailing "://" when it
						// lacks one, then compared with each entry; the first equal entry returns
						// true.
						flag = (scheme == null || !(HashDeriveBytes.GetStringLength<string>(EdiElementNode2.NormalizeDirectory<string>(scheme, 228, 241), 'ʦ', 'ʵ') > 0));
						if (!flag)
						{
							scheme = GetTaskCommand.TransformString<string>(EdiElementNode2.NormalizeDirectory<string>(scheme, 810, 831), 'O', 'v');
							bool flag2 = As2Message.EndsWithToken<string, string>(scheme, "://", 487, 438);
							if (!flag2)
							{
								scheme = ContextHelper.JoinStrings<string, string>(scheme, "://", 'ʍ', '˄');
							}
							for (int i = 0; i < ((string[])value).Length; i++)
							{
								bool flag3 = ConnectorBase.AreEqual<string, string>(((string[])value)[i], scheme, 623, 'ɖ');
								if (flag3)
								{
									result = true;
									return result;
								}
							}
						}
						// A positive port is compared, as text, with each entry.
						flag = (port <= 0);
						if (!flag)
						{
							for (int k = 0; k < ((string[])value).Length; k++)
							{
								bool flag3 = ConnectorBase.AreEqual<string, string>(((string[])value)[k], RandomAccessFile.JoinStrings<object, object>(port, "", 'ô', 208), 372, 'ō');
								if (flag3)
								{
									result = true;
									return result;
								}
							}
						}
						flag = (host == null || !(HashDeriveBytes.GetStringLength<string>(EdiElementNode2.NormalizeDirectory<string>(host, 823, 802), 'Ⱦ', 'ȭ') > 0));
						if (!flag)
						{
							host = GetTaskCommand.TransformString<string>(EdiElementNode2.NormalizeDirectory<string>(host, 703, 682), 'ϙ', 'Ϡ');
							for (int i = 0; i < ((string[])value).Length; i++)
							{
								bool flag3 = ConnectorBase.AreEqual<string, string>(GetTaskCommand.TransformString<string>(((string[])value)[i], 'ț', 'Ȣ'), host, 467, 'Ǫ');
								if (flag3)
								{
									result = true;
									return result;
								}
								// An entry that passes the check against "*" is matched as a
								// pattern by walking the host (text2) and the entry (text3)
								// together. A remaining entry of exactly "*" succeeds, and a
								// leading run of stars is dropped, succeeding when nothing is
								// left. The loop stops with flag4 unchanged once either string is
								// empty.
								flag = CertRef.j<string, string>(((string[])value)[i], "*", '͐', '͊');
								if (flag)
								{
									bool flag4 = false;
									string text2 = host;
									string text3 = ((string[])value)[i];
									while (text2.Length > 0 && text3.Length > 0)
									{
										if (MelmeTro.As2connectorOps.DummyClass.CompareStrings<string, string>(text3, "*", 'U', 29))
										{
											flag4 = true;
											break;
										}
										if (MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(text3, 0, 'ǝ', 489) == '*')
										{
											while (HashDeriveBytes.GetStringLength<string>(text3, 'ŧ', 'Ŵ') > 0 && MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(text3, 0, '5', 1) == '*')
											{
												text3 = SubstringHelper.GetSubstring<string>(text3, 1, 21, 124);
											}
											if (HashDeriveBytes.GetStringLength<string>(text3, '=', '.') == 0)
											{
												flag4 = true;
												break;
											}
											int num = StringIndexer.b<string, string>(text3, "*", 961, 998);
											string text4 = (num < 0) ? text3 : PatternScanner.ExtractSubstring<string>(text3, 0, num, 1009, 947);
											int num2 = StringIndexer.b<string, string>(text2, text4, 361, 334);
											if (num2 < 0)
											{
												break;
											}
											text2 = SubstringHelper.GetSubstring<string>(text2, num2, 230, 143);
										}
										else
										{
											int num = StringIndexer.b<string, string>(text3, "*", 151, 176);
											if (num < 0)
											{
												flag4 = text3.Equals(text2);
												break;
											}
											// Without a star in the remaining entry the rest must
											// equal the host exactly; otherwise the literal prefix
											// before the star must match the host's prefix, and
											// both are cut by that length.
											if (text2.Length < num || !text2.Substring(0, num).Equals(text3.Substring(0, num)))
											{
												break;
											}
											text2 = text2.Substring(num);
											text3 = text3.Substring(num);
										}
									}
									if (flag4)
									{
										result = true;
										return result;
									}
								}
							}
						}
					}
				}
			}
			catch
			{
				// Unlike the two readers above, every error here gives false.
				result = false;
			}
			return result;
		}

		public override object Clone()
		{
			object result = MemberwiseClone();
			return result;
		}

		private void UpdateAuthorizationHeader()
		{
			bool flag = HashDeriveBytes.GetStringLength<string>(credentials.k, '˼', '˯') != 0 && HashDeriveBytes.GetStringLength<string>(credentials.d, 'ǔ', 'Ǉ') != 0;
			if (!flag)
			{
				AuthorizationHeader = "";
				return;
			}
			// Only status 0 builds a header; every other status keeps the current one, such as a
			// header from SetHeader.
			switch (base.r)
			{
			case 0:
				// The header text is built from the user field, a colon, then the password field,
				// in that order.
				AuthorizationHeader = "Basic " + CertificateCodec.TransformStringToText(1, credentials.d + ":" + credentials.k);
				break;
			case 1:
				break;
			case 2:
				break;
			case 3:
				break;
			default:
				break;
			}
		}
	}
}
