using MelmeTro;
using MelmeTro.PortOps;
namespace QuadeRix
{
	/// <summary>
	/// Wraps one SesClient and passes each property and operation through to it. It passes itself
	/// as both constructor arguments, so events come back into the On* methods below. Setters and
	/// operations turn a ConnectionException into a ClientException, so callers see one error type.
	/// Getters and list accessors are not wrapped and pass any exception through as it is.
	/// </summary>
	internal class SecureConnection:IFileReadSink,System.IDisposable
	{
		/// <summary>
		/// These four values are public constants. Nothing in this class reads them.
		/// </summary>
		public const int FlagNone=0;
		public const int FlagOne=1;
		public const int FlagTwo=2;
		public const int FlagThree=3;
		/// <summary>
		/// This is null only after Dispose. Every member except Dispose, SetHandler and the On*
		/// callbacks dereferences it without a check, so calls made after Dispose throw
		/// NullReferenceException.
		/// </summary>
		private SesClient client=null;
		/// <summary>
		/// This may be null at any time. Every callback checks it before forwarding, so a missing
		/// handler silently drops events.
		/// </summary>
		private IChunkReader handler=null;
		/// <summary>
		/// Chains to the main constructor with no handler. SetHandler can attach one later.
		/// </summary>
		public SecureConnection()
			: this(null)
		{
		}
		/// <summary>
		/// Builds the client and pushes a fixed set of initial values into it: empty strings for
		/// the text settings, priority 0 and a timeout of 60. Any ConnectionException raised during
		/// this setup is swallowed, so construction never fails for that reason. Values that were
		/// already applied stay, and the rest keep whatever the client itself starts with.
		/// </summary>
		public SecureConnection(IChunkReader d)
		{
			handler=d;
			try
			{
				// The same instance is passed for both parameters, so this object must implement
				// both callback roles the client expects. The class declares IFileReadSink for
				// this.
				client=new SesClient(this,this);
				client.SetAccessKeyId("");
				client.SetIdentity("");
				client.IndexOfAction("");
				client.SetAccessKey("");
				client.GetResponseHeader("");
				client.SetPriority(0);
				client.IndexOfUrl("");
				client.CountParams("");
				client.SetVersion("");
				client.SetSnsTopic("");
				client.SetSecretKey("");
				client.SetVerificationToken("");
				client.SetEmailAddress("");
				// The timeout is set last. An exception from any earlier setter jumps straight to
				// the catch block and leaves this default unapplied.
				client.SetTimeout(60);
			}
			catch(ConnectionException)
			{
			}
		}

		/// <summary>
		/// Safe to call more than once. The field is cleared after the first call, so a second call
		/// does nothing.
		/// </summary>
		public void Dispose()
		{
			if(client!=null)
			{
				client.Dispose();
				client=null;
			}
		}

		/// <summary>
		/// Replaces the callback target at once. Events already in flight may reach either the old
		/// handler or the new one.
		/// </summary>
		public void SetHandler(IChunkReader d)
		{
			handler=d;
		}

		/// <summary>
		/// Returns the value the client reports from GetAccessKeyId. The direct cast throws
		/// InvalidCastException if that value is not a string. Here, unlike the `as` casts used
		/// elsewhere, a non-string value does not become null.
		/// </summary>
		public string ReadText()
		{
			object d=client.GetAccessKeyId();
			return (string)d;
		}

		/// <summary>
		/// Every Write* method below follows this shape: call one client setter and rethrow a
		/// ConnectionException as a ClientException that wraps it. Other exception types are not
		/// converted.
		/// </summary>
		public void WriteText(string d)
		{
			try
			{
				client.SetAccessKeyId(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException((ConnectionException)f);
			}
		}

		/// <summary>
		/// Removes an entry from the client's response-item list by index. An index outside
		/// 0..Count-1 throws from the list and is not wrapped.
		/// </summary>
		public void RemoveEntry(int d)
		{
			client.GetResponseItems().RemoveAt(d);
		}

		public void ClearEntries()
		{
			client.GetResponseItems().Clear();
		}

		/// <summary>
		/// Adds an Attachment built with its parameterless constructor. Its fields keep the
		/// Attachment defaults until they are set by index.
		/// </summary>
		public void AddDefaultEntry()
		{
			client.GetResponseItems().Add(new Attachment());
		}

		public void AddEntry(string d)
		{
			client.GetResponseItems().Add(new Attachment(d));
		}

		public void AddNamedEntry(string d, string f)
		{
			client.GetResponseItems().Add(new Attachment(d,f));
		}

		/// <summary>
		/// The Stream argument is cast straight to StreamWrapper. Any other Stream type throws
		/// InvalidCastException before the list changes, and that exception is not wrapped.
		/// </summary>
		public void AddStreamEntry(string d, System.IO.Stream f)
		{
			client.GetResponseItems().Add(new Attachment(d,(StreamWrapper)f));
		}

		/// <summary>
		/// Uses the same StreamWrapper cast rule as AddStreamEntry. The third argument goes to the
		/// three-argument Attachment constructor unchanged.
		/// </summary>
		public void AddKeyedStreamEntry(string d, System.IO.Stream f, string i)
		{
			client.GetResponseItems().Add(new Attachment(d,(StreamWrapper)f,i));
		}

		public int CountEntries()
		{
			int d=client.GetResponseItems().Count;
			return d;
		}

		/// <summary>
		/// Every per-index accessor below reads list element d and casts it to the expected item
		/// type. An out-of-range index or an element of another type throws, and the getters do not
		/// wrap that exception.
		/// </summary>
		public string GetEntryValue(int d)
		{
			System.ICloneable f=((Attachment)client.GetResponseItems()[d]).IsDirty2();
			return (object)f as string;
		}

		/// <summary>
		/// Only a ConnectionException from SetContentId is wrapped. An index error from the list
		/// lookup happens inside the same try block, but it is not a ConnectionException, so it
		/// escapes as it is.
		/// </summary>
		public void SetEntryValue(int d, string f)
		{
			try
			{
				((Attachment)client.GetResponseItems()[d]).SetContentId(f);
			}
			catch(ConnectionException o)
			{
				System.Exception i=o;
				throw new ClientException((object)i as ConnectionException);
			}
		}

		/// <summary>
		/// Returns null, not an exception, when the stored info is not a Stream, because the final
		/// cast is `as`. The explicit cast just before it would already have thrown for a
		/// non-Stream object, though.
		/// </summary>
		public System.IO.Stream GetEntryStream(int d)
		{
			object f=(System.IO.Stream)((Attachment)client.GetResponseItems()[d]).GetAttachmentInfo();
			return f as System.IO.Stream;
		}

		/// <summary>
		/// The cast to StreamWrapper happens inside the try block, but an InvalidCastException is
		/// not a ConnectionException, so it is not converted.
		/// </summary>
		public void SetEntryStream(int d, System.IO.Stream f)
		{
			try
			{
				((Attachment)client.GetResponseItems()[d]).SetAttachmentInfo((StreamWrapper)f);
			}
			catch(ConnectionException o)
			{
				System.Exception i=o;
				throw new ClientException((ConnectionException)(object)i);
			}
		}

		public string GetEntryText(int d)
		{
			System.IComparable<string> f=((Attachment)client.GetResponseItems()[d]).GetFrameworkLabel();
			return (string)(object)f;
		}

		public void SetEntryText(int d, string f)
		{
			try
			{
				((Attachment)client.GetResponseItems()[d]).SetName(f);
			}
			catch(ConnectionException o)
			{
				System.Exception i=o;
				throw new ClientException((ConnectionException)(object)i);
			}
		}

		/// <summary>
		/// Returns the result of SendGetRequest cast to string. Any work SendGetRequest does
		/// happens on every read of this value.
		/// </summary>
		public string ReadUser()
		{
			object d=client.SendGetRequest();
			return (string)d;
		}

		public void WriteUser(string d)
		{
			try
			{
				client.SetIdentity(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException((ConnectionException)f);
			}
		}

		/// <summary>
		/// The value comes from GetRegion, while the matching writer calls IndexOfAction. The read
		/// and write go through different client members.
		/// </summary>
		public string ReadPassword()
		{
			System.IComparable d=client.GetRegion();
			return (string)(object)d;
		}

		public void WritePassword(string d)
		{
			try
			{
				client.IndexOfAction(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		/// <summary>
		/// GetApiVersion is read here and SetAccessKey is written in WriteHostName. This is a pair
		/// of calls on different client members.
		/// </summary>
		public string ReadHostName()
		{
			System.Collections.IEnumerable d=client.GetApiVersion();
			return (object)d as string;
		}

		public void WriteHostName(string d)
		{
			try
			{
				client.SetAccessKey(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((ConnectionException)(object)f);
			}
		}

		/// <summary>
		/// Replaces the client's firewall settings with a fresh FirewallSettings. Earlier values
		/// from WriteFlag, WriteProxyType, WriteProxyAddress and the other proxy setters are
		/// discarded with the old object.
		/// </summary>
		public void ResetSession()
		{
			try
			{
				client.SetFirewall(new FirewallSettings());
			}
			catch(ConnectionException f)
			{
				System.Exception d=f;
				throw new ClientException((object)d as ConnectionException);
			}
		}

		/// <summary>
		/// Every firewall accessor below calls GetFirewall on each use. A ResetSession call between
		/// calls means later reads and writes act on the new object.
		/// </summary>
		public bool ReadFlag()
		{
			bool d=client.GetFirewall().GetFrameworkLabel();
			return d;
		}

		public void WriteFlag(bool d)
		{
			try
			{
				client.GetFirewall().SetAutoDetect(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException((ConnectionException)f);
			}
		}

		public int ReadProxyMode()
		{
			int d=client.GetFirewall().GetFirewallType();
			return d;
		}

		/// <summary>
		/// Maps the numeric firewall type to its name: 0 NONE, 1 TUNNEL, 2 SOCKS4, 3 SOCKS5. Any
		/// other stored value raises a ConnectionException, which is rethrown as a ClientException.
		/// For example, a stored 7 gives the message "The Enum value '7' is invalid.".
		/// </summary>
		public string ReadProxyTypeName()
		{
			int d;
			object f;
			System.IComparable<string> i;
			try
			{
				d=ReadProxyMode();
				switch (d)
				{
				case 0:
				{
					i="NONE";
					break;
				}
				case 1:
				{
					i="TUNNEL";
					break;
				}
				case 2:
				{
					i="SOCKS4";
					break;
				}
				case 3:
				{
					i="SOCKS5";
					break;
				}
				default:
				{
					// Thrown inside the try block on purpose, so the catch below turns it into the
					// same ClientException as a client failure.
					throw new ConnectionException("The Enum value '"+d+"' is invalid.");
				}
				}
			}
			catch(ConnectionException p)
			{
				f=p;
				throw new ClientException((ConnectionException)f);
			}
			return (string)(object)i;
		}

		/// <summary>
		/// Passes d through without a range check here. Only the name-based writer limits the input
		/// to 0..3.
		/// </summary>
		public void WriteProxyType(int d)
		{
			try
			{
				client.GetFirewall().SetFirewallType(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		/// <summary>
		/// Turns a name into a numeric type through WriteProxyType. NONE gives 0, TUNNEL 1, SOCKS4
		/// 2 and SOCKS5 3. A null name, a null trimmed result or an unknown name each throw a
		/// ConnectionException, which becomes a ClientException.
		/// </summary>
		public void WriteProxyTypeName(string d)
		{
			object f;
			try
			{
				bool i=!(d==null);
				if(i)
				{
					// The numeric and character arguments to TrimText and AreEqual are passed
					// through as given. The comparisons below run on the trimmed result, while
					// error messages quote the untrimmed input d.
					object o=EnumParser.TrimText<string>(d,512,521);
					if(o!=null)
					{
						// Each branch tests names in order and the first match wins. Adding a name
						// means adding a branch before the final else, which throws.
						if(SendFileOpBase.AreEqual<string,string>(o as string,"NONE",'\u00D7','\u00EA'))
						{
							// WriteProxyType wraps its own failure in a ClientException. That
							// exception is not a ConnectionException, so it passes through the
							// outer catch without being wrapped again.
							WriteProxyType(0);
						}
						else
							if(SendFileOpBase.AreEqual<string,string>(o as string,"TUNNEL",'\u02C4','\u02F9'))
							{
								WriteProxyType(1);
							}
							else
								if(SendFileOpBase.AreEqual<string,string>(o as string,"SOCKS4",'\u0277','\u024A'))
								{
									WriteProxyType(2);
								}
								else
									if(SendFileOpBase.AreEqual<string,string>(o as string,"SOCKS5",'\u022A','\u0217'))
									{
										WriteProxyType(3);
									}
									else
									{
										throw new ConnectionException("The Enum string value '"+d+"' is invalid.");
									}
					}
					else
					{
						// Reached when TrimText returns null for a non-null input. This case is
						// reported with the same message as an unknown name.
						throw new ConnectionException("The Enum string value '"+d+"' is invalid.");
					}
				}
				else
				{
					// A null input is reported with its own message, not the 'invalid' message.
					throw new ConnectionException("The Enum string value can't be null.");
				}
			}
			catch(ConnectionException p)
			{
				f=p;
				throw new ClientException((ConnectionException)f);
			}
		}

		/// <summary>
		/// WriteProxyAddress sets the host with SetHost, and this getter reads the same host
		/// through GetHost.
		/// </summary>
		public string ReadProxyAddress()
		{
			System.IComparable<string> d=client.GetFirewall().GetHost();
			return (object)d as string;
		}

		public void WriteProxyAddress(string d)
		{
			try
			{
				client.GetFirewall().SetHost(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException((ConnectionException)f);
			}
		}

		/// <summary>
		/// This reads GetPassword and WriteProxyUser writes SetPassword. ReadProxyPassword and
		/// WriteProxyPassword use GetUser and SetUser. Each getter and setter pair still touches
		/// the same firewall member.
		/// </summary>
		public string ReadProxyUser()
		{
			System.Collections.IEnumerable d=client.GetFirewall().GetPassword();
			return (string)d;
		}

		public void WriteProxyUser(string d)
		{
			try
			{
				client.GetFirewall().SetPassword(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((ConnectionException)(object)f);
			}
		}

		/// <summary>
		/// Returns whatever port is stored. There is no range check on either the read or the write
		/// side.
		/// </summary>
		public int ReadProxyPort()
		{
			int d=client.GetFirewall().GetPort();
			return d;
		}

		public void WriteProxyPort(int d)
		{
			try
			{
				client.GetFirewall().SetPort(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		public string ReadProxyPassword()
		{
			System.IComparable<string> d=client.GetFirewall().GetUser();
			return (string)(object)d;
		}

		public void WriteProxyPassword(string d)
		{
			try
			{
				client.GetFirewall().SetUser(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		/// <summary>
		/// Reads through ReadErrorMessage, but WriteProxyDomain writes through GetResponseHeader.
		/// These are two different client members.
		/// </summary>
		public string ReadProxyDomain()
		{
			System.ICloneable d=client.ReadErrorMessage();
			return (string)(object)d;
		}

		/// <summary>
		/// Calls GetResponseHeader with the given string, the same call the constructor makes with
		/// an empty string.
		/// </summary>
		public void WriteProxyDomain(string d)
		{
			try
			{
				client.GetResponseHeader(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((ConnectionException)(object)f);
			}
		}

		/// <summary>
		/// Counts the client's identity entries. The GetProxyItem* accessors below index into this
		/// same list, so valid indexes are 0..Count-1.
		/// </summary>
		public int CountProxyItems()
		{
			int d=client.GetIdentityEntries().Count;
			return d;
		}

		/// <summary>
		/// Every GetProxyItem* accessor casts the element to IdentityAttributes. An element of
		/// another type throws InvalidCastException.
		/// </summary>
		public int GetProxyItemPort(int d)
		{
			int f=((IdentityAttributes)client.GetIdentityEntries()[d]).GetAttributeType();
			return f;
		}

		public string GetProxyItemHost(int d)
		{
			System.Collections.IEnumerable f=((IdentityAttributes)client.GetIdentityEntries()[d]).GetIdentity();
			return (string)(object)f;
		}

		public string GetProxyItemUser(int d)
		{
			object f=((IdentityAttributes)client.GetIdentityEntries()[d]).GetSnsTopic();
			return (string)f;
		}

		public string GetProxyItemPassword(int d)
		{
			System.Collections.Generic.IEnumerable<char> f=((IdentityAttributes)client.GetIdentityEntries()[d]).GetBounceTopic();
			return (string)(object)f;
		}

		public bool GetProxyItemEnabled(int d)
		{
			bool f=((IdentityAttributes)client.GetIdentityEntries()[d]).GetForwardingEnabled();
			return f;
		}

		public string GetProxyItemDomain(int d)
		{
			System.IComparable<string> f=((IdentityAttributes)client.GetIdentityEntries()[d]).GetVerificationToken();
			return (string)(object)f;
		}

		public string GetProxyItemName(int d)
		{
			System.ICloneable f=((IdentityAttributes)client.GetIdentityEntries()[d]).GetVerificationStatus();
			return (object)f as string;
		}

		/// <summary>
		/// The value comes from ResetRequest, and WriteProxyName writes through SetNextToken. A
		/// read here runs ResetRequest each time.
		/// </summary>
		public string ReadProxyName()
		{
			System.Collections.IEnumerable d=client.ResetRequest();
			return (object)d as string;
		}

		public void WriteProxyName(string d)
		{
			try
			{
				client.SetNextToken(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		/// <summary>
		/// Returns HasMoreResults from the client. There is no matching writer.
		/// </summary>
		public bool ReadProxyEnabled()
		{
			bool d=client.HasMoreResults();
			return d;
		}

		/// <summary>
		/// The ProxyEntry methods work on the list returned by GetWarnings, which is a separate
		/// list from the identity entries counted by CountProxyItems.
		/// </summary>
		public void RemoveProxyItem(int d)
		{
			client.GetWarnings().RemoveAt(d);
		}

		public void ClearProxyItems()
		{
			client.GetWarnings().Clear();
		}

		/// <summary>
		/// Adds a ConnectionSettings13 with its default constructor. The per-index setters below
		/// fill in its fields.
		/// </summary>
		public void AddDefaultProxyItem()
		{
			client.GetWarnings().Add(new ConnectionSettings13());
		}

		public void AddNamedProxyItem(string d)
		{
			client.GetWarnings().Add(new ConnectionSettings13(d));
		}

		public int CountProxyEntries()
		{
			int d=client.GetWarnings().Count;
			return d;
		}

		/// <summary>
		/// This reads GetName, while SetProxyEntryValue writes SetThird. GetProxyEntryLabel and
		/// SetProxyEntryLabel read and write GetOsMajorVersion and SetBaseName. Each of these pairs
		/// uses different members of the item.
		/// </summary>
		public string GetProxyEntryValue(int d)
		{
			System.IConvertible f=((ConnectionSettings13)client.GetWarnings()[d]).GetName();
			return (string)(object)f;
		}

		public void SetProxyEntryValue(int d, string f)
		{
			try
			{
				((ConnectionSettings13)client.GetWarnings()[d]).SetThird(f);
			}
			catch(ConnectionException o)
			{
				System.Exception i=o;
				throw new ClientException((object)i as ConnectionException);
			}
		}

		public string GetProxyEntryName(int d)
		{
			System.ICloneable f=((ConnectionSettings13)client.GetWarnings()[d]).GetSecond();
			return (string)(object)f;
		}

		public void SetProxyEntryName(int d, string f)
		{
			try
			{
				((ConnectionSettings13)client.GetWarnings()[d]).SetSecond(f);
			}
			catch(ConnectionException o)
			{
				object i=o;
				throw new ClientException((ConnectionException)i);
			}
		}

		/// <summary>
		/// Returns null when the stored value is not a string, because the cast is `as`.
		/// </summary>
		public string GetProxyEntryLabel(int d)
		{
			System.IComparable<string> f=((ConnectionSettings13)client.GetWarnings()[d]).GetOsMajorVersion();
			return f as string;
		}

		public void SetProxyEntryLabel(int d, string f)
		{
			try
			{
				((ConnectionSettings13)client.GetWarnings()[d]).SetBaseName(f);
			}
			catch(ConnectionException o)
			{
				System.Exception i=o;
				throw new ClientException((ConnectionException)i);
			}
		}

		/// <summary>
		/// The numeric priority comes from IsConnected2, and WriteProxyPriority stores it through
		/// SetPriority.
		/// </summary>
		public int ReadProxyPriority()
		{
			int d=client.IsConnected2();
			return d;
		}

		/// <summary>
		/// Maps the numeric priority to a name: 0 UNSPECIFIED, 1 HIGH, 2 NORMAL, 3 LOW. Any other
		/// value raises a ClientException that quotes the number.
		/// </summary>
		public string ReadProxyPriorityName()
		{
			int d;
			object f;
			System.IConvertible i;
			try
			{
				d=ReadProxyPriority();
				switch (d)
				{
				case 0:
				{
					i="UNSPECIFIED";
					break;
				}
				case 1:
				{
					i="HIGH";
					break;
				}
				case 2:
				{
					i="NORMAL";
					break;
				}
				case 3:
				{
					i="LOW";
					break;
				}
				default:
				{
					throw new ConnectionException("The Enum value '"+d+"' is invalid.");
				}
				}
			}
			catch(ConnectionException p)
			{
				f=p;
				throw new ClientException((ConnectionException)f);
			}
			return (string)(object)i;
		}

		/// <summary>
		/// Writes a raw priority with no range check. The constructor sets 0 here, which reads back
		/// as UNSPECIFIED.
		/// </summary>
		public void WriteProxyPriority(int d)
		{
			try
			{
				client.SetPriority(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((ConnectionException)(object)f);
			}
		}

		/// <summary>
		/// Turns a name into a numeric priority: UNSPECIFIED 0, HIGH 1, NORMAL 2, LOW 3. A null
		/// input, a trimmed result that is not a string, or an unknown name raises a
		/// ClientException.
		/// </summary>
		public void WriteProxyPriorityName(string d)
		{
			object f;
			System.Exception i;
			try
			{
				bool o=!(d==null);
				if(o)
				{
					System.Collections.Generic.IEnumerable<char> p=EnumParser.TrimText<string>(d,524,517);
					// The check is for a string, not just for non-null. A trimmed result of any
					// other type takes the 'invalid' path.
					if((object)p is string)
					{
						if(SendFileOpBase.AreEqual<string,string>(p as string,"UNSPECIFIED",'[','f'))
						{
							WriteProxyPriority(0);
						}
						else
							if(SendFileOpBase.AreEqual<string,string>(p as string,"HIGH",'\u0360','\u035D'))
							{
								WriteProxyPriority(1);
							}
							else
								if(SendFileOpBase.AreEqual<string,string>(p as string,"NORMAL",'\u03D9','\u03E4'))
								{
									WriteProxyPriority(2);
								}
								else
									if(SendFileOpBase.AreEqual<string,string>(p as string,"LOW",'\u01E1','\u01DC'))
									{
										WriteProxyPriority(3);
									}
									else
									{
										throw new ConnectionException("The Enum string value '"+d+"' is invalid.");
									}
					}
					else
					{
						throw new ConnectionException("The Enum string value '"+d+"' is invalid.");
					}
				}
				else
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
			}
			catch(ConnectionException s)
			{
				f=s;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		/// <summary>
		/// These Tls-named accessors act on client-level values such as local host and topic. The
		/// certificate objects are handled further down.
		/// </summary>
		public string ReadTlsHost()
		{
			object d=client.GetLocalHost();
			return (string)d;
		}

		public void WriteTlsHost(string d)
		{
			try
			{
				client.SetLocalHost(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException(f as ConnectionException);
			}
		}

		public string ReadTlsName()
		{
			System.Collections.IEnumerable d=client.ReadSnsTopic();
			return d as string;
		}

		public void WriteTlsName(string d)
		{
			try
			{
				client.IndexOfUrl(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		/// <summary>
		/// The TlsItem methods work on the list returned by GetRecipientsList. Indexes follow List
		/// semantics, 0..Count-1.
		/// </summary>
		public void RemoveTlsItem(int d)
		{
			client.GetRecipientsList().RemoveAt(d);
		}

		public void ClearTlsItems()
		{
			client.GetRecipientsList().Clear();
		}

		public void AddDefaultTlsItem()
		{
			client.GetRecipientsList().Add(new DisplayText());
		}

		public void AddNamedTlsItem(string d)
		{
			client.GetRecipientsList().Add(new DisplayText(d));
		}

		/// <summary>
		/// The int argument goes to the two-argument DisplayText constructor unchanged.
		/// GetTlsItemIndex and SetTlsItemIndex read and write it through GetCount and SetCount.
		/// </summary>
		public void AddTlsItem(string d, int f)
		{
			client.GetRecipientsList().Add(new DisplayText(d,f));
		}

		public int CountTlsItems()
		{
			int d=client.GetRecipientsList().Count;
			return d;
		}

		public string GetTlsItemName(int d)
		{
			System.IComparable<string> f=((DisplayText)client.GetRecipientsList()[d]).GetFragment();
			return (string)(object)f;
		}

		public void SetTlsItemName(int d, string f)
		{
			try
			{
				((DisplayText)client.GetRecipientsList()[d]).SetFragment(f);
			}
			catch(ConnectionException o)
			{
				System.Exception i=o;
				throw new ClientException((ConnectionException)(object)i);
			}
		}

		public string GetTlsItemLabel(int d)
		{
			object f=((DisplayText)client.GetRecipientsList()[d]).GetValue();
			return f as string;
		}

		public void SetTlsItemLabel(int d, string f)
		{
			try
			{
				((DisplayText)client.GetRecipientsList()[d]).SetValue(f);
			}
			catch(ConnectionException o)
			{
				object i=o;
				throw new ClientException((object)i as ConnectionException);
			}
		}

		public string GetTlsItemTag(int d)
		{
			System.IEquatable<string> f=((DisplayText)client.GetRecipientsList()[d]).GetSeparator();
			return (string)(object)f;
		}

		public void SetTlsItemTag(int d, string f)
		{
			try
			{
				((DisplayText)client.GetRecipientsList()[d]).SetSeparator(f);
			}
			catch(ConnectionException o)
			{
				System.Exception i=o;
				throw new ClientException(i as ConnectionException);
			}
		}

		public int GetTlsItemIndex(int d)
		{
			int f=((DisplayText)client.GetRecipientsList()[d]).GetCount();
			return f;
		}

		public void SetTlsItemIndex(int d, int f)
		{
			try
			{
				((DisplayText)client.GetRecipientsList()[d]).SetCount(f);
			}
			catch(ConnectionException o)
			{
				object i=o;
				throw new ClientException((object)i as ConnectionException);
			}
		}

		/// <summary>
		/// Reads through CheckInterrupted, while WriteTlsSubject writes through CountParams. These
		/// are two different client members.
		/// </summary>
		public string ReadTlsSubject()
		{
			System.IComparable d=client.CheckInterrupted();
			return (object)d as string;
		}

		public void WriteTlsSubject(string d)
		{
			try
			{
				client.CountParams(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		/// <summary>
		/// Reads through ReadDomain, while WriteTlsIssuer writes through ParseResponseText. These
		/// are two different client members.
		/// </summary>
		public string ReadTlsIssuer()
		{
			System.Collections.IEnumerable d=client.ReadDomain();
			return d as string;
		}

		public void WriteTlsIssuer(string d)
		{
			try
			{
				client.ParseResponseText(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((ConnectionException)(object)f);
			}
		}

		/// <summary>
		/// Replaces the client's proxy with a fresh ProxySettings2. Auth* values set earlier
		/// through GetProxy are dropped along with the old object.
		/// </summary>
		public void ResetTlsState()
		{
			try
			{
				client.SetProxy(new ProxySettings2());
			}
			catch(ConnectionException f)
			{
				object d=f;
				throw new ClientException((object)d as ConnectionException);
			}
		}

		/// <summary>
		/// Each AddTls* call replaces the whole proxy object; it does not add to it. Only the
		/// latest call's values take effect.
		/// </summary>
		public void AddTlsEntry(string d, int f)
		{
			try
			{
				client.SetProxy(new ProxySettings2(d,f));
			}
			catch(ConnectionException o)
			{
				object i=o;
				throw new ClientException((ConnectionException)i);
			}
		}

		public void AddTlsFullEntry(string d, int f, string i, string o)
		{
			try
			{
				client.SetProxy(new ProxySettings2(d,f,i,o));
			}
			catch(ConnectionException s)
			{
				System.Exception p=s;
				throw new ClientException(p as ConnectionException);
			}
		}

		/// <summary>
		/// Every Auth* accessor below calls GetProxy on each call. A ResetTlsState or AddTls* call
		/// in between switches which object is read or written.
		/// </summary>
		public int ReadAuthScheme()
		{
			int d=client.GetProxy().GetFrameworkLabel();
			return d;
		}

		/// <summary>
		/// Maps the numeric scheme to a name: 0 BASIC, 1 DIGEST, 2 PROPRIETARY, 3 NONE, 4 NTLM, 5
		/// NEGOTIATE. Any other value raises a ClientException.
		/// </summary>
		public string ReadAuthSchemeName()
		{
			int d;
			System.Exception f;
			System.IComparable i;
			try
			{
				d=ReadAuthScheme();
				switch (d)
				{
				case 0:
				{
					i="BASIC";
					break;
				}
				case 1:
				{
					i="DIGEST";
					break;
				}
				case 2:
				{
					i="PROPRIETARY";
					break;
				}
				case 3:
				{
					i="NONE";
					break;
				}
				case 4:
				{
					i="NTLM";
					break;
				}
				case 5:
				{
					i="NEGOTIATE";
					break;
				}
				default:
				{
					throw new ConnectionException("The Enum value '"+d+"' is invalid.");
				}
				}
			}
			catch(ConnectionException p)
			{
				f=p;
				throw new ClientException(f as ConnectionException);
			}
			return (string)(object)i;
		}

		/// <summary>
		/// Stores the raw scheme through SetStatus with no range check. Only the name-based writer
		/// limits the input to 0..5.
		/// </summary>
		public void WriteAuthScheme(int d)
		{
			try
			{
				client.GetProxy().SetStatus(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		/// <summary>
		/// Turns a name into a numeric scheme. This one uses a plain switch on the trimmed string,
		/// so it is case- and culture-exact, unlike the AreEqual chains used for the other name
		/// writers.
		/// </summary>
		public void WriteAuthSchemeName(string d)
		{
			System.Exception f;
			try
			{
				bool i=!(d==null);
				if(i)
				{
					System.Collections.IEnumerable o=EnumParser.TrimText<string>(d,906,899);
					// A direct cast, so a non-string trimmed result throws InvalidCastException
					// and is not converted. A null result falls to the default case.
					switch((string)o)
					{
					case "BASIC":
					{
						WriteAuthScheme(0);
						break;
					}
					case "DIGEST":
					{
						WriteAuthScheme(1);
						break;
					}
					case "PROPRIETARY":
					{
						WriteAuthScheme(2);
						break;
					}
					case "NONE":
					{
						WriteAuthScheme(3);
						break;
					}
					case "NTLM":
					{
						WriteAuthScheme(4);
						break;
					}
					case "NEGOTIATE":
					{
						WriteAuthScheme(5);
						break;
					}
					default:
					{
						throw new ConnectionException("The Enum string value '"+d+"' is invalid.");
					}
					}
				}
				else
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
			}
			catch(ConnectionException u)
			{
				f=u;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		public bool ReadAuthEnabled()
		{
			bool d=client.GetProxy().IsEnabled();
			return d;
		}

		public void WriteAuthEnabled(bool d)
		{
			try
			{
				client.GetProxy().SetEnabled(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException(f as ConnectionException);
			}
		}

		public string ReadAuthUser()
		{
			object d=client.GetProxy().GetPassword();
			return (string)d;
		}

		public void WriteAuthUser(string d)
		{
			try
			{
				client.GetProxy().SetPassword(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		/// <summary>
		/// The level is stored through SetPort and read back through GetPort.
		/// </summary>
		public int ReadAuthLevel()
		{
			int d=client.GetProxy().GetPort();
			return d;
		}

		public void WriteAuthLevel(int d)
		{
			try
			{
				client.GetProxy().SetPort(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException(f as ConnectionException);
			}
		}

		public string ReadAuthDomain()
		{
			System.Collections.Generic.IEnumerable<char> d=client.GetProxy().GetServerUrl();
			return (string)(object)d;
		}

		public void WriteAuthDomain(string d)
		{
			try
			{
				client.GetProxy().SetServerUrl(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException((ConnectionException)f);
			}
		}

		public int ReadAuthPriority()
		{
			int d=client.GetProxy().GetMode();
			return d;
		}

		/// <summary>
		/// Maps the numeric mode to a name: 0 AUTOMATIC, 1 ALWAYS, 2 NEVER, 3 TUNNEL. Any other
		/// value raises a ClientException.
		/// </summary>
		public string ReadAuthPriorityName()
		{
			int d;
			System.Exception f;
			System.IComparable i;
			try
			{
				d=ReadAuthPriority();
				switch (d)
				{
				case 0:
				{
					i="AUTOMATIC";
					break;
				}
				case 1:
				{
					i="ALWAYS";
					break;
				}
				case 2:
				{
					i="NEVER";
					break;
				}
				case 3:
				{
					i="TUNNEL";
					break;
				}
				default:
				{
					throw new ConnectionException("The Enum value '"+d+"' is invalid.");
				}
				}
			}
			catch(ConnectionException p)
			{
				f=p;
				throw new ClientException((ConnectionException)(object)f);
			}
			return (string)(object)i;
		}

		public void WriteAuthPriority(int d)
		{
			try
			{
				client.GetProxy().SetMode(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException(f as ConnectionException);
			}
		}

		/// <summary>
		/// Turns a name into a numeric mode through WriteAuthPriority: AUTOMATIC 0, ALWAYS 1, NEVER
		/// 2, TUNNEL 3. The null, non-string and unknown cases are rejected as in
		/// WriteProxyPriorityName.
		/// </summary>
		public void WriteAuthPriorityName(string d)
		{
			System.Exception f;
			try
			{
				bool i=!(d==null);
				if(i)
				{
					System.Collections.IEnumerable o=EnumParser.TrimText<string>(d,31,22);
					if((object)o is string)
					{
						if(SendFileOpBase.AreEqual<string,string>(o as string,"AUTOMATIC",'\u039F','\u03A2'))
						{
							WriteAuthPriority(0);
						}
						else
							if(SendFileOpBase.AreEqual<string,string>(o as string,"ALWAYS",'\u008F','\u00B2'))
							{
								WriteAuthPriority(1);
							}
							else
								if(SendFileOpBase.AreEqual<string,string>(o as string,"NEVER",'\u0238','\u0205'))
								{
									WriteAuthPriority(2);
								}
								else
									if(SendFileOpBase.AreEqual<string,string>(o as string,"TUNNEL",'\u02FA','\u02C7'))
									{
										WriteAuthPriority(3);
									}
									else
									{
										throw new ConnectionException("The Enum string value '"+d+"' is invalid.");
									}
					}
					else
					{
						throw new ConnectionException("The Enum string value '"+d+"' is invalid.");
					}
				}
				else
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
			}
			catch(ConnectionException p)
			{
				f=p;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		public string ReadAuthRealm()
		{
			System.IComparable d=client.GetProxy().GetUserName();
			return (string)(object)d;
		}

		public void WriteAuthRealm(string d)
		{
			try
			{
				client.GetProxy().SetUserName(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException((ConnectionException)f);
			}
		}

		/// <summary>
		/// The three read-only values come from GetSendQuotaResult. They reflect the most recent
		/// result the client holds; calling CloseSession runs GetSendQuota again.
		/// </summary>
		public string ReadAuthLabel()
		{
			System.Collections.Generic.IEnumerable<char> d=client.GetSendQuotaResult().GetMax24HourSend();
			return (string)(object)d;
		}

		/// <summary>
		/// A direct cast, so a non-string quota value throws InvalidCastException instead of
		/// returning null.
		/// </summary>
		public string ReadAuthSecret()
		{
			object d=client.GetSendQuotaResult().GetMaxSendRate();
			return (string)d;
		}

		public string ReadAuthToken()
		{
			object d=client.GetSendQuotaResult().GetSentLast24Hours();
			return (string)d;
		}

		public string ReadAuthHeader()
		{
			object d=client.ReadEmailAddress();
			return d as string;
		}

		public void WriteAuthHeader(string d)
		{
			try
			{
				client.SetVersion(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException(f as ConnectionException);
			}
		}

		public string ReadAuthScope()
		{
			System.ICloneable d=client.AddSignatureParameters();
			return d as string;
		}

		public void WriteAuthScope(string d)
		{
			try
			{
				client.SetSnsTopic(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException(f as ConnectionException);
			}
		}

		public string ReadAuthAudience()
		{
			System.IConvertible d=client.GetSecretKey();
			return (string)(object)d;
		}

		public void WriteAuthAudience(string d)
		{
			try
			{
				client.SetSecretKey(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		/// <summary>
		/// Counts the items in GetSendStatisticsList. The GetAuthItem* accessors below index into
		/// this list and cast each element to RecordState.
		/// </summary>
		public int CountAuthItems()
		{
			int d=client.GetSendStatisticsList().Count;
			return d;
		}

		public long GetAuthItemSize(int d)
		{
			long f=((RecordState)client.GetSendStatisticsList()[d]).GetCreated();
			return f;
		}

		public long GetAuthItemOffset(int d)
		{
			long f=((RecordState)client.GetSendStatisticsList()[d]).GetModified();
			return f;
		}

		public long GetAuthItemFlags(int d)
		{
			long f=((RecordState)client.GetSendStatisticsList()[d]).GetAccessed();
			return f;
		}

		public long GetAuthItemLength(int d)
		{
			long f=((RecordState)client.GetSendStatisticsList()[d]).GetVersion();
			return f;
		}

		public string GetAuthItemText(int d)
		{
			System.Collections.Generic.IEnumerable<char> f=((RecordState)client.GetSendStatisticsList()[d]).GetKeyText();
			return (string)(object)f;
		}

		public string ReadAuthCode()
		{
			System.IEquatable<string> d=client.ReadVerificationToken();
			return d as string;
		}

		public void WriteAuthCode(string d)
		{
			try
			{
				client.SetVerificationToken(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		/// <summary>
		/// Replaces the client's certificate with an empty CertificateRecord. The Key* accessors
		/// then read and write the new object.
		/// </summary>
		public void ResetAuthItems()
		{
			try
			{
				client.SetCertificate(new CertificateRecord());
			}
			catch(ConnectionException f)
			{
				object d=f;
				throw new ClientException(d as ConnectionException);
			}
		}

		public void AddAuthItem(string d)
		{
			try
			{
				client.SetCertificate(new CertificateRecord(d));
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		/// <summary>
		/// The byte array is cloned before it is handed over, so later changes to the caller's
		/// array do not reach the record. A null array stays null and is not turned into an empty
		/// array.
		/// </summary>
		public void AddAuthBytes(byte[] d)
		{
			try
			{
				client.SetCertificate(new CertificateRecord((d!=null)?((byte[])d.Clone()):null));
			}
			catch(ConnectionException p)
			{
				System.Exception f=p;
				throw new ClientException((ConnectionException)f);
			}
		}

		/// <summary>
		/// The four values go to the matching CertificateRecord constructor unchanged. Each
		/// AddAuth* call replaces the whole certificate.
		/// </summary>
		public void AddAuthEntry(int d, string f, string i, string o)
		{
			try
			{
				client.SetCertificate(new CertificateRecord(d,f,i,o));
			}
			catch(ConnectionException s)
			{
				System.Exception p=s;
				throw new ClientException((ConnectionException)(object)p);
			}
		}

		public void AddAuthBytesEntry(int d, string f, string i, byte[] o)
		{
			try
			{
				client.SetCertificate(new CertificateRecord(d,f,i,(o!=null)?((byte[])o.Clone()):null));
			}
			catch(ConnectionException p)
			{
				System.Exception ae=p;
				throw new ClientException((ConnectionException)(object)ae);
			}
		}

		public void AddAuthBytesFirstEntry(int d, byte[] f, string i, string o)
		{
			try
			{
				client.SetCertificate(new CertificateRecord(d,(f!=null)?((byte[])f.Clone()):null,i,o));
			}
			catch(ConnectionException p)
			{
				System.Exception ac=p;
				throw new ClientException((ConnectionException)(object)ac);
			}
		}

		public void AddAuthBytesPairEntry(int d, byte[] f, string i, byte[] o)
		{
			try
			{
				// Each array is cloned separately and null-checked separately, so passing null for
				// only one of them is allowed here.
				client.SetCertificate(new CertificateRecord(d,(f!=null)?((byte[])f.Clone()):null,i,(o!=null)?((byte[])o.Clone()):null));
			}
			catch(ConnectionException p)
			{
				object ae=p;
				throw new ClientException((object)ae as ConnectionException);
			}
		}

		public string ReadKeyName()
		{
			object d=client.GetCertificate().GetValidFromText();
			return d as string;
		}

		/// <summary>
		/// Returns the array from GetExportData as it is, not a copy. Writers clone on the way in;
		/// this reader does not clone on the way out.
		/// </summary>
		public byte[] ReadKeyData()
		{
			object d=client.GetCertificate().GetExportData();
			return (byte[])d;
		}

		public void WriteKeyData(byte[] d)
		{
			try
			{
				client.GetCertificate().LoadFromData((d!=null)?((byte[])d.Clone()):null);
			}
			catch(ConnectionException p)
			{
				System.Exception f=p;
				throw new ClientException((ConnectionException)(object)f);
			}
		}

		/// <summary>
		/// Loads from a slice of d taken by EncodingHelper.SliceBytes with offset f and length i.
		/// Bounds are left to that helper, and its errors are wrapped only if they are
		/// ConnectionExceptions.
		/// </summary>
		public void WriteKeySegment(byte[] d, int f, int i)
		{
			try
			{
				client.GetCertificate().LoadFromData(EncodingHelper.SliceBytes(d,f,i));
			}
			catch(ConnectionException p)
			{
				System.Exception o=p;
				throw new ClientException((ConnectionException)(object)o);
			}
		}

		/// <summary>
		/// The text is turned into bytes with EncodingHelper.EncodeDefault before loading, so the
		/// result depends on that helper's encoding.
		/// </summary>
		public void WriteKeyText(string d)
		{
			try
			{
				client.GetCertificate().LoadFromData(EncodingHelper.EncodeDefault(d));
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		public string ReadKeyPath()
		{
			object d=client.GetCertificate().GetValidToText();
			return d as string;
		}

		public string ReadKeyAlias()
		{
			object d=client.GetCertificate().GetEnhancedKeyUsage();
			return (string)d;
		}

		public void WriteKeyAlias(string d)
		{
			try
			{
				client.GetCertificate().SetEnhancedKeyUsage(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException(f as ConnectionException);
			}
		}

		public string ReadKeyPassword()
		{
			System.ICloneable d=client.GetCertificate().GetSshPublicKey();
			return (string)(object)d;
		}

		public string ReadKeyFormat()
		{
			System.IComparable<string> d=client.GetCertificate().GetSerialNumber();
			return (string)(object)d;
		}

		public string ReadKeyFingerprint()
		{
			System.ICloneable d=client.GetCertificate().GetTextData();
			return d as string;
		}

		public bool ReadKeyEnabled()
		{
			bool d=client.GetCertificate().HasPrivateKey();
			return d;
		}

		public string ReadKeyStore()
		{
			object d=client.GetCertificate().GetKeyContainer();
			return (string)d;
		}

		public string ReadKeyProvider()
		{
			System.IComparable d=client.GetCertificate().GetCharData();
			return (object)d as string;
		}

		public string ReadKeyPrivate()
		{
			object d=client.GetCertificate().GetKeyAlgorithmName();
			return d as string;
		}

		public void WriteKeyPrivate(string d)
		{
			try
			{
				client.GetCertificate().SetKeyAlgorithm(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		/// <summary>
		/// The value comes from GetVersion on the certificate, not from a list count.
		/// </summary>
		public int CountKeyItems()
		{
			int d=client.GetCertificate().GetVersion();
			return d;
		}

		public string ReadKeySubject()
		{
			System.Collections.Generic.IEnumerable<char> d=client.GetCertificate().GetFriendlyName();
			return (string)(object)d;
		}

		public string ReadKeyIssuer()
		{
			System.Collections.IEnumerable d=client.GetCertificate().GetSubjectSummary();
			return (string)(object)d;
		}

		public byte[] ReadKeyBytes()
		{
			object d=client.GetCertificate().GetStoreBytes();
			return (byte[])d;
		}

		/// <summary>
		/// Store data is cloned on write, the same as the load path.
		/// </summary>
		public void WriteKeyBytes(byte[] d)
		{
			try
			{
				client.GetCertificate().SetStoreData((d!=null)?((byte[])d.Clone()):null);
			}
			catch(ConnectionException p)
			{
				System.Exception f=p;
				throw new ClientException((ConnectionException)(object)f);
			}
		}

		public void WriteKeyRange(byte[] d, int f, int i)
		{
			try
			{
				client.GetCertificate().SetStoreData(EncodingHelper.SliceBytes(d,f,i));
			}
			catch(ConnectionException p)
			{
				object o=p;
				throw new ClientException(o as ConnectionException);
			}
		}

		public void WriteKeyString(string d)
		{
			try
			{
				client.GetCertificate().SetStoreData(EncodingHelper.EncodeDefault(d));
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException(f as ConnectionException);
			}
		}

		public string ReadKeyLabel()
		{
			System.Collections.IEnumerable d=client.GetCertificate().GetDotNetLabelText();
			return (string)d;
		}

		public void WriteKeyLabel(string d)
		{
			try
			{
				client.GetCertificate().SetStorePath(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException(f as ConnectionException);
			}
		}

		public int ReadKeyType()
		{
			int d=client.GetCertificate().GetStoreType();
			return d;
		}

		/// <summary>
		/// Maps the numeric store type to a name, from 0 USER through 17 XMLBLOB. Any value outside
		/// 0..17 raises a ClientException. The same table is repeated for the client certificate
		/// and the server certificate, so all three must change together.
		/// </summary>
		public string ReadKeyTypeName()
		{
			int d;
			object f;
			System.IConvertible i;
			try
			{
				d=ReadKeyType();
				switch (d)
				{
				case 0:
				{
					i="USER";
					break;
				}
				case 1:
				{
					i="MACHINE";
					break;
				}
				case 2:
				{
					i="PFXFILE";
					break;
				}
				case 3:
				{
					i="PFXBLOB";
					break;
				}
				case 4:
				{
					i="JKSFILE";
					break;
				}
				case 5:
				{
					i="JKSBLOB";
					break;
				}
				case 6:
				{
					i="PEMKEY_FILE";
					break;
				}
				case 7:
				{
					i="PEMKEY_BLOB";
					break;
				}
				case 8:
				{
					i="PUBLIC_KEY_FILE";
					break;
				}
				case 9:
				{
					i="PUBLIC_KEY_BLOB";
					break;
				}
				case 10:
				{
					i="SSHPUBLIC_KEY_BLOB";
					break;
				}
				case 11:
				{
					i="P7BFILE";
					break;
				}
				case 12:
				{
					i="P7BBLOB";
					break;
				}
				case 13:
				{
					i="SSHPUBLIC_KEY_FILE";
					break;
				}
				case 14:
				{
					i="PPKFILE";
					break;
				}
				case 15:
				{
					i="PPKBLOB";
					break;
				}
				case 16:
				{
					i="XMLFILE";
					break;
				}
				case 17:
				{
					i="XMLBLOB";
					break;
				}
				default:
				{
					throw new ConnectionException("The Enum value '"+d+"' is invalid.");
				}
				}
			}
			catch(ConnectionException p)
			{
				f=p;
				throw new ClientException((object)f as ConnectionException);
			}
			return (string)(object)i;
		}

		public void WriteKeyType(int d)
		{
			try
			{
				client.GetCertificate().SetStoreType(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException((ConnectionException)f);
			}
		}

		/// <summary>
		/// Reverse of ReadKeyTypeName. Each name maps to the same number it reads back as, for
		/// example "PFXBLOB" gives 3.
		/// </summary>
		public void WriteKeyTypeName(string d)
		{
			object f;
			try
			{
				bool i=!(d==null);
				if(i)
				{
					System.Collections.IEnumerable o=EnumParser.TrimText<string>(d,314,307);
					switch((string)o)
					{
					case "USER":
					{
						WriteKeyType(0);
						break;
					}
					case "MACHINE":
					{
						WriteKeyType(1);
						break;
					}
					case "PFXFILE":
					{
						WriteKeyType(2);
						break;
					}
					case "PFXBLOB":
					{
						WriteKeyType(3);
						break;
					}
					case "JKSFILE":
					{
						WriteKeyType(4);
						break;
					}
					case "JKSBLOB":
					{
						WriteKeyType(5);
						break;
					}
					case "PEMKEY_FILE":
					{
						WriteKeyType(6);
						break;
					}
					case "PEMKEY_BLOB":
					{
						WriteKeyType(7);
						break;
					}
					case "PUBLIC_KEY_FILE":
					{
						WriteKeyType(8);
						break;
					}
					case "PUBLIC_KEY_BLOB":
					{
						WriteKeyType(9);
						break;
					}
					case "SSHPUBLIC_KEY_BLOB":
					{
						WriteKeyType(10);
						break;
					}
					case "P7BFILE":
					{
						WriteKeyType(11);
						break;
					}
					case "P7BBLOB":
					{
						WriteKeyType(12);
						break;
					}
					case "SSHPUBLIC_KEY_FILE":
					{
						WriteKeyType(13);
						break;
					}
					case "PPKFILE":
					{
						WriteKeyType(14);
						break;
					}
					case "PPKBLOB":
					{
						WriteKeyType(15);
						break;
					}
					case "XMLFILE":
					{
						WriteKeyType(16);
						break;
					}
					case "XMLBLOB":
					{
						WriteKeyType(17);
						break;
					}
					default:
					{
						throw new ConnectionException("The Enum string value '"+d+"' is invalid.");
					}
					}
				}
				else
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
			}
			catch(ConnectionException u)
			{
				f=u;
				throw new ClientException((ConnectionException)f);
			}
		}

		public string ReadKeyHash()
		{
			System.Collections.IEnumerable d=client.GetCertificate().GetSubjectName();
			return (object)d as string;
		}

		/// <summary>
		/// Calls LoadBySubject with the given string, while ReadKeyHash reads GetSubjectName. A
		/// write here loads a certificate; it does not just store the text.
		/// </summary>
		public void WriteKeyHash(string d)
		{
			try
			{
				client.GetCertificate().LoadBySubject(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException((ConnectionException)f);
			}
		}

		public string ReadKeyAgent()
		{
			System.IEquatable<string> d=client.GetCertificate().GetSubjectAltNameText();
			return (object)d as string;
		}

		public string ReadKeyScope()
		{
			System.Collections.IEnumerable d=client.GetCertificate().GetThumbprintText();
			return (object)d as string;
		}

		public string ReadKeyIdentity()
		{
			System.Collections.IEnumerable d=client.GetCertificate().GetIssuerText();
			return d as string;
		}

		public string ReadKeyContainer()
		{
			System.Collections.IEnumerable d=client.GetCertificate().GetKeyUsageText();
			return (string)(object)d;
		}

		public void WriteKeyContainer(string d)
		{
			try
			{
				client.GetCertificate().SetKeyUsageText(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException(f as ConnectionException);
			}
		}

		/// <summary>
		/// Returns the key-usage flags integer from GetKeyUsageFlags, not a number of items.
		/// </summary>
		public int CountKeyEntries()
		{
			int d=client.GetCertificate().GetKeyUsageFlags();
			return d;
		}

		public void WriteKeyEntry(int d)
		{
			try
			{
				client.GetCertificate().SetKeyUsageFlags(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		public string ReadKeySalt()
		{
			System.IComparable<string> d=client.GetCertificate().GetPrivateKeyName();
			return (string)(object)d;
		}

		/// <summary>
		/// The Key* methods from here on act on the client certificate, through
		/// SetClientCertificate and GetClientCertificate. The rules are the same as the Auth* and
		/// Key* methods above, which act on the certificate from GetCertificate.
		/// </summary>
		public void ResetKeyItems()
		{
			try
			{
				client.SetClientCertificate(new CertificateRecord());
			}
			catch(ConnectionException f)
			{
				object d=f;
				throw new ClientException((object)d as ConnectionException);
			}
		}

		public void AddKeyItem(string d)
		{
			try
			{
				client.SetClientCertificate(new CertificateRecord(d));
			}
			catch(ConnectionException f)
			{
				object i=f;
				throw new ClientException(i as ConnectionException);
			}
		}

		public void AddKeyBytes(byte[] d)
		{
			try
			{
				client.SetClientCertificate(new CertificateRecord((d!=null)?((byte[])d.Clone()):null));
			}
			catch(ConnectionException p)
			{
				System.Exception f=p;
				throw new ClientException(f as ConnectionException);
			}
		}

		public void AddKeyEntry(int d, string f, string i, string o)
		{
			try
			{
				client.SetClientCertificate(new CertificateRecord(d,f,i,o));
			}
			catch(ConnectionException s)
			{
				object p=s;
				throw new ClientException(p as ConnectionException);
			}
		}

		public void AddKeyBytesEntry(int d, string f, string i, byte[] o)
		{
			try
			{
				client.SetClientCertificate(new CertificateRecord(d,f,i,(o!=null)?((byte[])o.Clone()):null));
			}
			catch(ConnectionException p)
			{
				object ae=p;
				throw new ClientException((ConnectionException)ae);
			}
		}

		public void AddKeyBytesFirstEntry(int d, byte[] f, string i, string o)
		{
			try
			{
				client.SetClientCertificate(new CertificateRecord(d,(f!=null)?((byte[])f.Clone()):null,i,o));
			}
			catch(ConnectionException p)
			{
				System.Exception ac=p;
				throw new ClientException(ac as ConnectionException);
			}
		}

		public void AddKeyBytesPairEntry(int d, byte[] f, string i, byte[] o)
		{
			try
			{
				client.SetClientCertificate(new CertificateRecord(d,(f!=null)?((byte[])f.Clone()):null,i,(o!=null)?((byte[])o.Clone()):null));
			}
			catch(ConnectionException p)
			{
				System.Exception ae=p;
				throw new ClientException(ae as ConnectionException);
			}
		}

		public string ReadCertName()
		{
			object d=client.GetClientCertificate().GetValidFromText();
			return (string)d;
		}

		public byte[] ReadCertData()
		{
			System.Array d=client.GetClientCertificate().GetExportData();
			return (byte[])(object)d;
		}

		public void WriteCertData(byte[] d)
		{
			try
			{
				client.GetClientCertificate().LoadFromData((d!=null)?((byte[])d.Clone()):null);
			}
			catch(ConnectionException p)
			{
				System.Exception f=p;
				throw new ClientException((ConnectionException)(object)f);
			}
		}

		public void WriteCertSegment(byte[] d, int f, int i)
		{
			try
			{
				client.GetClientCertificate().LoadFromData(EncodingHelper.SliceBytes(d,f,i));
			}
			catch(ConnectionException p)
			{
				object o=p;
				throw new ClientException((ConnectionException)(object)o);
			}
		}

		public void WriteCertText(string d)
		{
			try
			{
				client.GetClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(d));
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((ConnectionException)(object)f);
			}
		}

		public string ReadCertPath()
		{
			object d=client.GetClientCertificate().GetValidToText();
			return (string)d;
		}

		public string ReadCertAlias()
		{
			System.IConvertible d=client.GetClientCertificate().GetEnhancedKeyUsage();
			return d as string;
		}

		public void WriteCertAlias(string d)
		{
			try
			{
				client.GetClientCertificate().SetEnhancedKeyUsage(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((ConnectionException)(object)f);
			}
		}

		public string ReadCertPassword()
		{
			System.ICloneable d=client.GetClientCertificate().GetSshPublicKey();
			return d as string;
		}

		public string ReadCertFormat()
		{
			object d=client.GetClientCertificate().GetSerialNumber();
			return d as string;
		}

		public string ReadCertFingerprint()
		{
			System.ICloneable d=client.GetClientCertificate().GetTextData();
			return d as string;
		}

		public bool ReadCertEnabled()
		{
			bool d=client.GetClientCertificate().HasPrivateKey();
			return d;
		}

		public string ReadCertStore()
		{
			object d=client.GetClientCertificate().GetKeyContainer();
			return (string)d;
		}

		public string ReadCertProvider()
		{
			System.Collections.IEnumerable d=client.GetClientCertificate().GetCharData();
			return d as string;
		}

		public string ReadCertPrivate()
		{
			object d=client.GetClientCertificate().GetKeyAlgorithmName();
			return (string)d;
		}

		public void WriteCertPrivate(string d)
		{
			try
			{
				client.GetClientCertificate().SetKeyAlgorithm(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((ConnectionException)(object)f);
			}
		}

		public int CountCertItems()
		{
			int d=client.GetClientCertificate().GetVersion();
			return d;
		}

		public string ReadCertSubject()
		{
			System.IComparable<string> d=client.GetClientCertificate().GetFriendlyName();
			return (object)d as string;
		}

		public string ReadCertIssuer()
		{
			System.ICloneable d=client.GetClientCertificate().GetSubjectSummary();
			return (string)(object)d;
		}

		public byte[] ReadCertBytes()
		{
			System.Array d=client.GetClientCertificate().GetStoreBytes();
			return d as byte[];
		}

		public void WriteCertBytes(byte[] d)
		{
			try
			{
				client.GetClientCertificate().SetStoreData((d!=null)?((byte[])d.Clone()):null);
			}
			catch(ConnectionException p)
			{
				System.Exception f=p;
				throw new ClientException((ConnectionException)(object)f);
			}
		}

		public void WriteCertRange(byte[] d, int f, int i)
		{
			try
			{
				client.GetClientCertificate().SetStoreData(EncodingHelper.SliceBytes(d,f,i));
			}
			catch(ConnectionException p)
			{
				object o=p;
				throw new ClientException(o as ConnectionException);
			}
		}

		public void WriteCertString(string d)
		{
			try
			{
				client.GetClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(d));
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException(f as ConnectionException);
			}
		}

		public string ReadCertLabel()
		{
			System.Collections.Generic.IEnumerable<char> d=client.GetClientCertificate().GetDotNetLabelText();
			return d as string;
		}

		public void WriteCertLabel(string d)
		{
			try
			{
				client.GetClientCertificate().SetStorePath(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		public int ReadCertType()
		{
			int d=client.GetClientCertificate().GetStoreType();
			return d;
		}

		/// <summary>
		/// Uses the same 0..17 table as ReadKeyTypeName, applied to the client certificate.
		/// </summary>
		public string ReadCertTypeName()
		{
			int d;
			object f;
			System.IEquatable<string> i;
			try
			{
				d=ReadCertType();
				switch (d)
				{
				case 0:
				{
					i="USER";
					break;
				}
				case 1:
				{
					i="MACHINE";
					break;
				}
				case 2:
				{
					i="PFXFILE";
					break;
				}
				case 3:
				{
					i="PFXBLOB";
					break;
				}
				case 4:
				{
					i="JKSFILE";
					break;
				}
				case 5:
				{
					i="JKSBLOB";
					break;
				}
				case 6:
				{
					i="PEMKEY_FILE";
					break;
				}
				case 7:
				{
					i="PEMKEY_BLOB";
					break;
				}
				case 8:
				{
					i="PUBLIC_KEY_FILE";
					break;
				}
				case 9:
				{
					i="PUBLIC_KEY_BLOB";
					break;
				}
				case 10:
				{
					i="SSHPUBLIC_KEY_BLOB";
					break;
				}
				case 11:
				{
					i="P7BFILE";
					break;
				}
				case 12:
				{
					i="P7BBLOB";
					break;
				}
				case 13:
				{
					i="SSHPUBLIC_KEY_FILE";
					break;
				}
				case 14:
				{
					i="PPKFILE";
					break;
				}
				case 15:
				{
					i="PPKBLOB";
					break;
				}
				case 16:
				{
					i="XMLFILE";
					break;
				}
				case 17:
				{
					i="XMLBLOB";
					break;
				}
				default:
				{
					throw new ConnectionException("The Enum value '"+d+"' is invalid.");
				}
				}
			}
			catch(ConnectionException p)
			{
				f=p;
				throw new ClientException(f as ConnectionException);
			}
			return (string)(object)i;
		}

		public void WriteCertType(int d)
		{
			try
			{
				client.GetClientCertificate().SetStoreType(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		/// <summary>
		/// Uses the same name table as WriteKeyTypeName, applied to the client certificate.
		/// </summary>
		public void WriteCertTypeName(string d)
		{
			object f;
			try
			{
				bool i=!(d==null);
				if(i)
				{
					System.Collections.IEnumerable o=EnumParser.TrimText<string>(d,924,917);
					switch((string)o)
					{
					case "USER":
					{
						WriteCertType(0);
						break;
					}
					case "MACHINE":
					{
						WriteCertType(1);
						break;
					}
					case "PFXFILE":
					{
						WriteCertType(2);
						break;
					}
					case "PFXBLOB":
					{
						WriteCertType(3);
						break;
					}
					case "JKSFILE":
					{
						WriteCertType(4);
						break;
					}
					case "JKSBLOB":
					{
						WriteCertType(5);
						break;
					}
					case "PEMKEY_FILE":
					{
						WriteCertType(6);
						break;
					}
					case "PEMKEY_BLOB":
					{
						WriteCertType(7);
						break;
					}
					case "PUBLIC_KEY_FILE":
					{
						WriteCertType(8);
						break;
					}
					case "PUBLIC_KEY_BLOB":
					{
						WriteCertType(9);
						break;
					}
					case "SSHPUBLIC_KEY_BLOB":
					{
						WriteCertType(10);
						break;
					}
					case "P7BFILE":
					{
						WriteCertType(11);
						break;
					}
					case "P7BBLOB":
					{
						WriteCertType(12);
						break;
					}
					case "SSHPUBLIC_KEY_FILE":
					{
						WriteCertType(13);
						break;
					}
					case "PPKFILE":
					{
						WriteCertType(14);
						break;
					}
					case "PPKBLOB":
					{
						WriteCertType(15);
						break;
					}
					case "XMLFILE":
					{
						WriteCertType(16);
						break;
					}
					case "XMLBLOB":
					{
						WriteCertType(17);
						break;
					}
					default:
					{
						throw new ConnectionException("The Enum string value '"+d+"' is invalid.");
					}
					}
				}
				else
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
			}
			catch(ConnectionException u)
			{
				f=u;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		public string ReadCertHash()
		{
			System.Collections.IEnumerable d=client.GetClientCertificate().GetSubjectName();
			return (string)(object)d;
		}

		public void WriteCertHash(string d)
		{
			try
			{
				client.GetClientCertificate().LoadBySubject(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException((ConnectionException)f);
			}
		}

		public string ReadCertAgent()
		{
			System.Collections.IEnumerable d=client.GetClientCertificate().GetSubjectAltNameText();
			return d as string;
		}

		public string ReadCertScope()
		{
			System.Collections.Generic.IEnumerable<char> d=client.GetClientCertificate().GetThumbprintText();
			return (string)(object)d;
		}

		public string ReadCertIdentity()
		{
			System.IEquatable<string> d=client.GetClientCertificate().GetIssuerText();
			return d as string;
		}

		public string ReadCertContainer()
		{
			System.Collections.IEnumerable d=client.GetClientCertificate().GetKeyUsageText();
			return d as string;
		}

		public void WriteCertContainer(string d)
		{
			try
			{
				client.GetClientCertificate().SetKeyUsageText(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((ConnectionException)(object)f);
			}
		}

		public int CountCertEntries()
		{
			int d=client.GetClientCertificate().GetKeyUsageFlags();
			return d;
		}

		public void WriteCertEntry(int d)
		{
			try
			{
				client.GetClientCertificate().SetKeyUsageFlags(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		public string ReadCertSalt()
		{
			System.IComparable<string> d=client.GetClientCertificate().GetPrivateKeyName();
			return (string)(object)d;
		}

		/// <summary>
		/// The Store* methods act on the certificate from GetServerCertificate. There is no setter
		/// that replaces that certificate here, so they always modify the client's existing server
		/// certificate.
		/// </summary>
		public string ReadStoreName()
		{
			System.ICloneable d=client.GetServerCertificate().GetValidFromText();
			return (string)(object)d;
		}

		public byte[] ReadStoreData()
		{
			object d=client.GetServerCertificate().GetExportData();
			return (byte[])d;
		}

		public void WriteStoreData(byte[] d)
		{
			try
			{
				client.GetServerCertificate().LoadFromData((d!=null)?((byte[])d.Clone()):null);
			}
			catch(ConnectionException p)
			{
				object f=p;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		public void WriteStoreRange(byte[] d, int f, int i)
		{
			try
			{
				client.GetServerCertificate().LoadFromData(EncodingHelper.SliceBytes(d,f,i));
			}
			catch(ConnectionException p)
			{
				object o=p;
				throw new ClientException((object)o as ConnectionException);
			}
		}

		public void WriteStoreText(string d)
		{
			try
			{
				client.GetServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(d));
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException(f as ConnectionException);
			}
		}

		public string ReadStorePath()
		{
			System.IEquatable<string> d=client.GetServerCertificate().GetValidToText();
			return d as string;
		}

		public string ReadStoreAlias()
		{
			System.Collections.Generic.IEnumerable<char> d=client.GetServerCertificate().GetEnhancedKeyUsage();
			return d as string;
		}

		public void WriteStoreAlias(string d)
		{
			try
			{
				client.GetServerCertificate().SetEnhancedKeyUsage(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((ConnectionException)(object)f);
			}
		}

		public string ReadStorePassword()
		{
			System.ICloneable d=client.GetServerCertificate().GetSshPublicKey();
			return d as string;
		}

		public string ReadStoreFormat()
		{
			object d=client.GetServerCertificate().GetSerialNumber();
			return d as string;
		}

		public string ReadStoreFingerprint()
		{
			System.IComparable<string> d=client.GetServerCertificate().GetTextData();
			return d as string;
		}

		public bool ReadStoreEnabled()
		{
			bool d=client.GetServerCertificate().HasPrivateKey();
			return d;
		}

		public string ReadStoreStore()
		{
			object d=client.GetServerCertificate().GetKeyContainer();
			return d as string;
		}

		public string ReadStoreProvider()
		{
			System.IComparable d=client.GetServerCertificate().GetCharData();
			return (object)d as string;
		}

		public string ReadStorePrivate()
		{
			System.Collections.Generic.IEnumerable<char> d=client.GetServerCertificate().GetKeyAlgorithmName();
			return d as string;
		}

		public void WriteStorePrivate(string d)
		{
			try
			{
				client.GetServerCertificate().SetKeyAlgorithm(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((ConnectionException)(object)f);
			}
		}

		public int CountStoreItems()
		{
			int d=client.GetServerCertificate().GetVersion();
			return d;
		}

		public string ReadStoreSubject()
		{
			System.Collections.Generic.IEnumerable<char> d=client.GetServerCertificate().GetFriendlyName();
			return (string)(object)d;
		}

		public string ReadStoreIssuer()
		{
			System.Collections.IEnumerable d=client.GetServerCertificate().GetSubjectSummary();
			return d as string;
		}

		public byte[] ReadStoreBytes()
		{
			System.Array d=client.GetServerCertificate().GetStoreBytes();
			return d as byte[];
		}

		public void WriteStoreBytes(byte[] d)
		{
			try
			{
				client.GetServerCertificate().SetStoreData((d!=null)?((byte[])d.Clone()):null);
			}
			catch(ConnectionException p)
			{
				System.Exception f=p;
				throw new ClientException((ConnectionException)(object)f);
			}
		}

		public void WriteStoreSegment(byte[] d, int f, int i)
		{
			try
			{
				client.GetServerCertificate().SetStoreData(EncodingHelper.SliceBytes(d,f,i));
			}
			catch(ConnectionException p)
			{
				object o=p;
				throw new ClientException(o as ConnectionException);
			}
		}

		public void WriteStoreString(string d)
		{
			try
			{
				client.GetServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(d));
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException(f as ConnectionException);
			}
		}

		public string ReadStoreLabel()
		{
			System.Collections.IEnumerable d=client.GetServerCertificate().GetDotNetLabelText();
			return (string)d;
		}

		public void WriteStoreLabel(string d)
		{
			try
			{
				client.GetServerCertificate().SetStorePath(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException(f as ConnectionException);
			}
		}

		public int ReadStoreType()
		{
			int d=client.GetServerCertificate().GetStoreType();
			return d;
		}

		/// <summary>
		/// Uses the same 0..17 table as ReadKeyTypeName, applied to the server certificate.
		/// </summary>
		public string ReadStoreTypeName()
		{
			int d;
			System.Exception f;
			System.IComparable i;
			try
			{
				d=ReadStoreType();
				switch (d)
				{
				case 0:
				{
					i="USER";
					break;
				}
				case 1:
				{
					i="MACHINE";
					break;
				}
				case 2:
				{
					i="PFXFILE";
					break;
				}
				case 3:
				{
					i="PFXBLOB";
					break;
				}
				case 4:
				{
					i="JKSFILE";
					break;
				}
				case 5:
				{
					i="JKSBLOB";
					break;
				}
				case 6:
				{
					i="PEMKEY_FILE";
					break;
				}
				case 7:
				{
					i="PEMKEY_BLOB";
					break;
				}
				case 8:
				{
					i="PUBLIC_KEY_FILE";
					break;
				}
				case 9:
				{
					i="PUBLIC_KEY_BLOB";
					break;
				}
				case 10:
				{
					i="SSHPUBLIC_KEY_BLOB";
					break;
				}
				case 11:
				{
					i="P7BFILE";
					break;
				}
				case 12:
				{
					i="P7BBLOB";
					break;
				}
				case 13:
				{
					i="SSHPUBLIC_KEY_FILE";
					break;
				}
				case 14:
				{
					i="PPKFILE";
					break;
				}
				case 15:
				{
					i="PPKBLOB";
					break;
				}
				case 16:
				{
					i="XMLFILE";
					break;
				}
				case 17:
				{
					i="XMLBLOB";
					break;
				}
				default:
				{
					throw new ConnectionException("The Enum value '"+d+"' is invalid.");
				}
				}
			}
			catch(ConnectionException p)
			{
				f=p;
				throw new ClientException((ConnectionException)(object)f);
			}
			return (string)(object)i;
		}

		public void WriteStoreType(int d)
		{
			try
			{
				client.GetServerCertificate().SetStoreType(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException((ConnectionException)f);
			}
		}

		/// <summary>
		/// Uses the same name table as WriteKeyTypeName, applied to the server certificate.
		/// </summary>
		public void WriteStoreTypeName(string d)
		{
			System.Exception f;
			try
			{
				bool i=!(d==null);
				if(i)
				{
					System.IConvertible o=EnumParser.TrimText<string>(d,847,838);
					switch((string)o)
					{
					case "USER":
					{
						WriteStoreType(0);
						break;
					}
					case "MACHINE":
					{
						WriteStoreType(1);
						break;
					}
					case "PFXFILE":
					{
						WriteStoreType(2);
						break;
					}
					case "PFXBLOB":
					{
						WriteStoreType(3);
						break;
					}
					case "JKSFILE":
					{
						WriteStoreType(4);
						break;
					}
					case "JKSBLOB":
					{
						WriteStoreType(5);
						break;
					}
					case "PEMKEY_FILE":
					{
						WriteStoreType(6);
						break;
					}
					case "PEMKEY_BLOB":
					{
						WriteStoreType(7);
						break;
					}
					case "PUBLIC_KEY_FILE":
					{
						WriteStoreType(8);
						break;
					}
					case "PUBLIC_KEY_BLOB":
					{
						WriteStoreType(9);
						break;
					}
					case "SSHPUBLIC_KEY_BLOB":
					{
						WriteStoreType(10);
						break;
					}
					case "P7BFILE":
					{
						WriteStoreType(11);
						break;
					}
					case "P7BBLOB":
					{
						WriteStoreType(12);
						break;
					}
					case "SSHPUBLIC_KEY_FILE":
					{
						WriteStoreType(13);
						break;
					}
					case "PPKFILE":
					{
						WriteStoreType(14);
						break;
					}
					case "PPKBLOB":
					{
						WriteStoreType(15);
						break;
					}
					case "XMLFILE":
					{
						WriteStoreType(16);
						break;
					}
					case "XMLBLOB":
					{
						WriteStoreType(17);
						break;
					}
					default:
					{
						throw new ConnectionException("The Enum string value '"+d+"' is invalid.");
					}
					}
				}
				else
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
			}
			catch(ConnectionException u)
			{
				f=u;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		public string ReadStoreHash()
		{
			System.IEquatable<string> d=client.GetServerCertificate().GetSubjectName();
			return d as string;
		}

		public void WriteStoreHash(string d)
		{
			try
			{
				client.GetServerCertificate().LoadBySubject(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException((ConnectionException)f);
			}
		}

		public string ReadStoreAgent()
		{
			System.Collections.IEnumerable d=client.GetServerCertificate().GetSubjectAltNameText();
			return d as string;
		}

		public string ReadStoreScope()
		{
			System.IEquatable<string> d=client.GetServerCertificate().GetThumbprintText();
			return d as string;
		}

		public string ReadStoreIdentity()
		{
			System.Collections.IEnumerable d=client.GetServerCertificate().GetIssuerText();
			return d as string;
		}

		public string ReadStoreContainer()
		{
			System.Collections.IEnumerable d=client.GetServerCertificate().GetKeyUsageText();
			return d as string;
		}

		public void WriteStoreContainer(string d)
		{
			try
			{
				client.GetServerCertificate().SetKeyUsageText(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		public int CountStoreEntries()
		{
			int d=client.GetServerCertificate().GetKeyUsageFlags();
			return d;
		}

		public void WriteStoreEntry(int d)
		{
			try
			{
				client.GetServerCertificate().SetKeyUsageFlags(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException(f as ConnectionException);
			}
		}

		public string ReadStoreSalt()
		{
			System.IEquatable<string> d=client.GetServerCertificate().GetPrivateKeyName();
			return d as string;
		}

		public string ReadSessionName()
		{
			System.Collections.IEnumerable d=client.ReadAccessKey();
			return (object)d as string;
		}

		public void WriteSessionName(string d)
		{
			try
			{
				client.SetEmailAddress(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((ConnectionException)(object)f);
			}
		}

		/// <summary>
		/// This is the timeout value, 60 unless it has been changed since construction.
		/// </summary>
		public int ReadSessionState()
		{
			int d=client.GetTimeoutSeconds();
			return d;
		}

		public void WriteSessionState(int d)
		{
			try
			{
				client.SetTimeout(d);
			}
			catch(ConnectionException i)
			{
				object f=i;
				throw new ClientException((ConnectionException)f);
			}
		}

		public void WriteSessionText(string d)
		{
			try
			{
				client.SetSourceIdentity(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((ConnectionException)(object)f);
			}
		}

		/// <summary>
		/// Goes through the SessionBase view of the client, so it depends on SesClient deriving
		/// from SessionBase. Otherwise the cast throws InvalidCastException.
		/// </summary>
		public string ReadSessionValue(string d)
		{
			object f;
			System.ICloneable i;
			try
			{
				i=((SessionBase)client).GetConfigValue(d);
			}
			catch(ConnectionException o)
			{
				f=o;
				throw new ClientException(f as ConnectionException);
			}
			return (string)(object)i;
		}

		/// <summary>
		/// Calls DeleteIdentity with the given string, so despite the name this issues a delete on
		/// the client.
		/// </summary>
		public void WriteSessionValue(string d)
		{
			try
			{
				client.DeleteIdentity(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		/// <summary>
		/// Each operation below makes one client call and converts only a ConnectionException.
		/// Results are left in client state, to be read back through the getters above.
		/// </summary>
		public void FlushSession()
		{
			try
			{
				client.WaitShort();
			}
			catch(ConnectionException f)
			{
				object d=f;
				throw new ClientException((ConnectionException)d);
			}
		}

		public void WriteSessionPair(string d, int f)
		{
			try
			{
				client.GetIdentityAttributes(d,f);
			}
			catch(ConnectionException o)
			{
				object i=o;
				throw new ClientException((ConnectionException)i);
			}
		}

		/// <summary>
		/// Runs GetSendQuota. The fresh values can then be read through ReadAuthLabel,
		/// ReadAuthSecret and ReadAuthToken.
		/// </summary>
		public void CloseSession()
		{
			try
			{
				client.GetSendQuota();
			}
			catch(ConnectionException f)
			{
				object d=f;
				throw new ClientException((object)d as ConnectionException);
			}
		}

		/// <summary>
		/// Runs GetSendStatistics, which fills the list read by CountAuthItems and the GetAuthItem*
		/// accessors.
		/// </summary>
		public void DisposeSession()
		{
			try
			{
				client.GetSendStatistics();
			}
			catch(ConnectionException f)
			{
				System.Exception d=f;
				throw new ClientException((ConnectionException)(object)d);
			}
		}

		/// <summary>
		/// Goes through the SignedQueryRequest view of the client, so that cast must hold for this
		/// call to work.
		/// </summary>
		public string ReadSessionKey(string d)
		{
			object f;
			System.Collections.IEnumerable i;
			try
			{
				i=((SignedQueryRequest)client).GetResponseHeader(d);
			}
			catch(ConnectionException o)
			{
				f=o;
				throw new ClientException((ConnectionException)f);
			}
			return (string)(object)i;
		}

		public void ClearSessionState()
		{
			try
			{
				client.Abort();
			}
			catch(ConnectionException f)
			{
				System.Exception d=f;
				throw new ClientException((ConnectionException)(object)d);
			}
		}

		public void WriteSessionKey(int d)
		{
			try
			{
				client.ListIdentities(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException(f as ConnectionException);
			}
		}

		public void ReconnectSession()
		{
			try
			{
				client.ResetState();
			}
			catch(ConnectionException f)
			{
				object d=f;
				throw new ClientException(d as ConnectionException);
			}
		}

		public void ShutdownSession()
		{
			try
			{
				client.SendRawEmail();
			}
			catch(ConnectionException f)
			{
				System.Exception d=f;
				throw new ClientException((ConnectionException)(object)d);
			}
		}

		/// <summary>
		/// Forwards the three strings to ProcessRequest and returns its result. The result becomes
		/// null if it is not a string.
		/// </summary>
		public string ComputeSessionHash(string d, string f, string i)
		{
			object o;
			System.IEquatable<string> p;
			try
			{
				p=client.ProcessRequest(d,f,i);
			}
			catch(ConnectionException s)
			{
				o=s;
				throw new ClientException((object)o as ConnectionException);
			}
			return p as string;
		}

		public void WriteSessionFlag(string d, bool f)
		{
			try
			{
				client.SetForwardingEnabled(d,f);
			}
			catch(ConnectionException o)
			{
				object i=o;
				throw new ClientException(i as ConnectionException);
			}
		}

		public void WriteSessionItem(string d, int f, string i)
		{
			try
			{
				client.SetNotificationTopic(d,f,i);
			}
			catch(ConnectionException p)
			{
				object o=p;
				throw new ClientException((ConnectionException)o);
			}
		}

		/// <summary>
		/// Uses the same StreamWrapper cast rule as AddStreamEntry. A stream of another type throws
		/// InvalidCastException, which is not wrapped.
		/// </summary>
		public void WriteSessionStream(System.IO.Stream d)
		{
			try
			{
				client.SetCredentials((StreamWrapper)d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((ConnectionException)f);
			}
		}

		/// <summary>
		/// A direct cast, so a non-string result from VerifyDomainIdentity throws
		/// InvalidCastException after the call has already run.
		/// </summary>
		public string ReadSessionBlob(string d)
		{
			System.Exception f;
			object i;
			try
			{
				i=client.VerifyDomainIdentity(d);
			}
			catch(ConnectionException o)
			{
				f=o;
				throw new ClientException((ConnectionException)f);
			}
			return (string)i;
		}

		public void WriteSessionBlob(string d)
		{
			try
			{
				client.VerifyEmailIdentity(d);
			}
			catch(ConnectionException i)
			{
				System.Exception f=i;
				throw new ClientException((object)f as ConnectionException);
			}
		}

		/// <summary>
		/// The On* callbacks are virtual, so a subclass can take events without setting a handler.
		/// This one forwards to the handler's OnStatusChanged.
		/// </summary>
		public virtual void OnEntrySet(int d, string f)
		{
			if(handler!=null)
			{
				handler.OnStatusChanged(d,f);
			}
		}

		/// <summary>
		/// Forwards to the handler's OnErrorReceived.
		/// </summary>
		public virtual void OnNameChanged(string d)
		{
			if(handler!=null)
			{
				handler.OnErrorReceived(d);
			}
		}

		/// <summary>
		/// The arrays are passed by reference, not copied, so changes the handler makes to p are
		/// visible to the caller that raised the event.
		/// </summary>
		public virtual void OnDataReceived(byte[] d, string f, string i, string o, bool[] p)
		{
			if(handler!=null)
			{
				handler.OnDataReceived(d,f,i,o,p);
			}
		}

		public virtual void OnMessageReceived(string d)
		{
			if(handler!=null)
			{
				handler.OnMessageReceived(d);
			}
		}

		/// <summary>
		/// Holds an engine reference and a sink reference. Both fields stay null until something
		/// assigns them.
		/// </summary>
		internal sealed class ConnectionState2
		{
			internal ISoapClientEngine Session;
			internal IRangeSink Config;
			internal ConnectionState2()
			{
			}
		}
	}
}
