/*
 * Wraps one news-transfer client, kept as data.Owner, behind get/set and action methods, and
 * relays that client's callbacks to an optional IMessageRouter. The constructor builds the client
 * as a BufferAdapter given this component in both argument positions, then seeds defaults. The
 * property and action members all reach the client through data.Owner, so they belong between
 * construction and Dispose. Setters, actions and name conversions turn the client's
 * ConnectionException into MelmeTroException, and the three certificate groups (trusted, client,
 * server) work on CertificateRecord objects obtained from the client. Incoming ITransactionSink
 * and IClientSession callbacks go to virtual On methods, which forward to superClass when one is
 * set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Web;
using System.Windows.Forms;

#region MelmeTro Imports
using MelmeTro.PortOps;
#endregion 

namespace QuadeRix
{
	/// <summary>
	/// The instance handed twice to BufferAdapter in the constructor is this object, which
	/// implements both ITransactionSink and IClientSession. The explicit members at the end of the
	/// class route each of those callbacks into one public virtual On method.
	/// </summary>
	internal class NntpComponent : NntpComponentBase, ITransactionSink, IClientSession, IDisposable
	{
		/// <summary>
		/// Values 0 to 3 match the numbers that GetFirewallTypeAsString and SetFirewallTypeAsString
		/// translate. For example FirewallSocks4 is 2, shown as "SOCKS4". Keep these constants and
		/// those two methods in step.
		/// </summary>
		public const int FirewallNone = 0;
		public const int FirewallTunnel = 1;
		public const int FirewallSocks4 = 2;
		public const int FirewallSocks5 = 3;
		
		
		
		/// <summary>
		/// Receiver of forwarded events. It is null after the parameterless constructor, and then
		/// every On method returns without doing anything. SetSuperClass can replace it at any
		/// time.
		/// </summary>
		private IMessageRouter superClass; // superclass
		
		/// <summary>
		/// Holder whose Owner is the client behind nearly every member. Dispose sets Owner to null,
		/// so any later member that dereferences it throws NullReferenceException.
		/// </summary>
		private TextNode.FieldHolder data; // private data
		
		
		//-------------------------------------------
		// Constructors
		//-------------------------------------------
		
		
		public NntpComponent(): this((IMessageRouter)null)
		{
		}

		public NntpComponent(IMessageRouter superClass)
		{
			// data is created before the try, so it exists even when client setup fails. That lets
			// Dispose test data.Owner without itself throwing.
			this.data = new TextNode.FieldHolder();
			this.superClass = superClass;
			try
			{
				// The adapter receives this instance in both argument positions. It must exist
				// before the seeding calls below, because they all go through data.Owner.
				this.data.Owner = new BufferAdapter(this, this);
				// Empty strings and a 60-second timeout are the starting values, and any setter
				// can change them later. If one of these calls raises ConnectionException, the
				// catch below swallows it and the remaining seeding steps are skipped.
				// Construction still succeeds, so a caller cannot tell which defaults were
				// applied.
				this.data.Owner.SetArticleId("");
				this.data.Owner.SetGroupName("");
				((TransferConnection)this.data.Owner).SetTargetFilePath("");
				this.data.Owner.SetHost("");
				this.data.Owner.SetPassword("");
				this.data.Owner.GetRecipient(0);
				// GetTimeout later reads this value back through GetTimeoutSeconds.
				this.data.Owner.SetTimeout(60);
				this.data.Owner.SetUserName("");
			}
			catch (ConnectionException)
			{
			}
		}

		
		//-------------------------------------------
		// Dispose
		//-------------------------------------------
		
		
		public void Dispose()
		{
			// A second Dispose finds Owner already null and does nothing, so repeated calls never
			// dispose the client twice.
			if (data.Owner != null)
			{
				data.Owner.Dispose();
				// After this, members that use data.Owner throw NullReferenceException. Dispose
				// should therefore be the last call made on the component, apart from
				// SetSuperClass and the event forwarders, which do not touch Owner.
				this.data.Owner = null;
			}
		}
		
		
		/// <summary>
		/// Replaces the event receiver. Passing null stops forwarding and leaves the client
		/// untouched.
		/// </summary>
		public void SetSuperClass(IMessageRouter x)
		{
			this.superClass = x;
		}
		
		//*************************************************
		// Article properties
		//*************************************************
		
		
		public int GetArticleCount()
		{
			int p = data.Owner.GetArticleCount();
			return p;
		}
		
		public string GetDate()
		{
			string p = data.Owner.GetDate();
			return p;
		}
		
		public string GetFrom()
		{
			string p = data.Owner.GetFrom();
			return p;
		}
		
		/// <summary>
		/// All setters follow this pattern: the client's ConnectionException is rethrown as
		/// MelmeTroException, with the original as its inner cause. Plain getters pass exceptions
		/// through unwrapped.
		/// </summary>
		public void SetFrom(string value)
		{
			try
			{
				data.Owner.SetFrom(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetPostText()
		{
			string p = data.Owner.GetPostText();
			return p;
		}
		
		public string GetMessageId()
		{
			string p = data.Owner.GetMessageId();
			return p;
		}
		
		public int GetArticleInfoCount()
		{
			// The count is computed by Pop3Connection.CountItems over the list GetArticleInfos
			// returns. Its extra numeric and character arguments are passed as they stand. The
			// index getters below look up entries in that same list, so an index is meaningful
			// only against a count read in the same state.
			int p = Pop3Connection.CountItems<ArrayList>(data.Owner.GetArticleInfos(), 594, 'Ȟ');
			return p;
		}
		
		public int GetArticleInfoLookupText(int index)
		{
			// Each index getter asks the client for the list again, takes one entry through
			// ListItemGetter.x and casts it to ConnectionInfo4. An entry of another type makes the
			// cast throw InvalidCastException, and nothing here converts it.
			int p = ((ConnectionInfo4)ListItemGetter.x<ArrayList>(data.Owner.GetArticleInfos(), index, 'Œ', 355)).GetLookupId();
			return p;
		}
		
		public int GetArticleInfoTimeout(int index)
		{
			int p = ((ConnectionInfo4)ListItemGetter.x<ArrayList>(data.Owner.GetArticleInfos(), index, 'u', 68)).GetTimeout();
			return p;
		}
		
		public int GetArticleInfoRetryCount(int index)
		{
			int p = ((ConnectionInfo4)ListItemGetter.x<ArrayList>(data.Owner.GetArticleInfos(), index, 'χ', 1014)).GetRetryCount();
			return p;
		}
		
		public string GetArticleInfoPath(int index)
		{
			string p = ((ConnectionInfo4)ListItemGetter.x<ArrayList>(data.Owner.GetArticleInfos(), index, 'ǰ', 449)).GetPath();
			return p;
		}
		
		public string GetArticleInfoHost(int index)
		{
			string p = ((ConnectionInfo4)ListItemGetter.x<ArrayList>(data.Owner.GetArticleInfos(), index, 'μ', 909)).GetHost();
			return p;
		}
		
		public string GetArticleInfoPassword(int index)
		{
			string p = ((ConnectionInfo4)ListItemGetter.x<ArrayList>(data.Owner.GetArticleInfos(), index, '˹', 712)).GetPassword();
			return p;
		}
		
		public string GetArticleInfoLabel(int index)
		{
			string p = ((ConnectionInfo4)ListItemGetter.x<ArrayList>(data.Owner.GetArticleInfos(), index, 'u', 68)).GetLabel();
			return p;
		}
		
		public string GetArticleInfoUserName(int index)
		{
			string p = ((ConnectionInfo4)ListItemGetter.x<ArrayList>(data.Owner.GetArticleInfos(), index, '\u001E', 47)).GetUserName();
			return p;
		}
		
		public string GetArticleInfoServer(int index)
		{
			string p = ((ConnectionInfo4)ListItemGetter.x<ArrayList>(data.Owner.GetArticleInfos(), index, 'Ȅ', 565)).GetServer();
			return p;
		}
		
		public string GetReferences()
		{
			string p = data.Owner.GetReferences();
			return p;
		}
		
		public void SetReferences(string value)
		{
			try
			{
				data.Owner.SetReferences(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetReplyTo()
		{
			string p = data.Owner.GetReplyTo();
			return p;
		}
		
		public void SetReplyTo(string value)
		{
			try
			{
				data.Owner.SetReplyTo(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetSubject()
		{
			string p = data.Owner.GetSubject();
			return p;
		}
		
		public void SetSubject(string value)
		{
			try
			{
				data.Owner.SetSubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetArticleText()
		{
			string p = data.Owner.GetArticleText();
			return p;
		}
		
		public void SetArticleText(string value)
		{
			try
			{
				data.Owner.SetArticleText(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetLocalFilePath()
		{
			// Reading the local path casts Owner to TransferConnection, the same cast the
			// constructor uses to seed the target path. The cast throws InvalidCastException if
			// Owner is not one, and that exception is not converted.
			string p = ((TransferConnection)data.Owner).GetLocalFilePath();
			return p;
		}
		
		public void SetLocalFilePath(string value)
		{
			try
			{
				data.Owner.SetLocalFilePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetNewGroupsDate()
		{
			string p = data.Owner.GetNewGroupsDate();
			return p;
		}
		
		/// <summary>
		/// The date text is handed to the client as given. No format check or parsing happens in
		/// this method.
		/// </summary>
		public void SetNewGroupsDate(string value)
		{
			try
			{
				data.Owner.SetNewGroupsDate(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		/// <summary>
		/// No reply comes back from this member. ExecuteCommand is the one that returns the
		/// client's string result.
		/// </summary>
		public void RunRawCommand(string command)
		{
			try
			{
				data.Owner.RunRawCommand(command);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		/// <summary>
		/// Connected state is read from IsSessionConnected and written with ToggleConnection, so the two must stay paired.
		/// </summary>
		public bool GetConnected()
		{
			bool p = data.Owner.IsSessionConnected();
			return p;
		}
		
		/// <summary>
		/// Setting true or false asks the client to change its connection state. A failure in doing
		/// so is rethrown as MelmeTroException.
		/// </summary>
		public void SetConnected(bool connected)
		{
			try
			{
				data.Owner.ToggleConnection(connected);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetArticleId()
		{
			string p = data.Owner.GetArticleId();
			return p;
		}
		
		public void SetArticleId(string value)
		{
			try
			{
				data.Owner.SetArticleId(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetGroupName()
		{
			string p = data.Owner.GetGroupName();
			return p;
		}
		
		public void SetGroupName(string value)
		{
			try
			{
				data.Owner.SetGroupName(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		//*************************************************
		// Firewall
		//*************************************************
		
		public void ResetFirewall()
		{
			try
			{
			    // Installs a freshly constructed FirewallSettings through ChangeFirewall. The
			    // other firewall setters instead edit whatever object GetFirewallConfig returns.
			    data.Owner.ChangeFirewall(new FirewallSettings());
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public bool GetFirewallAutoDetect()
		{
			bool p = data.Owner.GetFirewallConfig().GetFrameworkLabel();
			return p;
		}
		
		public void SetFirewallAutoDetect(bool enabled)
		{
			try
			{
				// The flag is applied to the configuration object the client returns at the moment
				// of the call.
				data.Owner.GetFirewallConfig().SetAutoDetect(enabled);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetFirewallType()
		{
			// The raw number from the configuration is returned as is. Values outside 0 to 3 are
			// rejected in GetFirewallTypeAsString, not here.
			int p = data.Owner.GetFirewallConfig().GetFirewallType();
			return p;
		}
		
		/// <summary>
		/// This maps the client's firewall type to its name: 0 NONE, 1 TUNNEL, 2 SOCKS4, 3 SOCKS5.
		/// Any other value raises a ConnectionException, which reaches the caller as an
		/// MelmeTroException.
		/// </summary>
		public string GetFirewallTypeAsString()
		{
			try
			{
				int num = GetFirewallType();
				switch (num)
				{
					case 0:
						return "NONE";
					case 1:
						return "TUNNEL";
					case 2:
						return "SOCKS4";
					case 3:
						return "SOCKS5";
					default:
						// For a stored 7, the message is put together by Asn1BitString.JoinValues
						// from the two literals with 7 between them. Its trailing numeric
						// arguments are passed as they stand. The throw lands in this method's own
						// catch, which is why the caller sees MelmeTroException.
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 160, 192));
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetFirewallType(int firewallType)
		{
			try
			{
				// This method does no range check of its own. Whether a number outside 0 to 3 is
				// accepted is up to the configuration object.
				data.Owner.GetFirewallConfig().SetFirewallType(firewallType);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetFirewallTypeAsString(string firewallType)
		{
			try
			{
				// Null is rejected before trimming, so TrimText never receives it. The thrown
				// ConnectionException is converted by the catch at the end of the method.
				if (firewallType == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// TrimText's result is taken with "as string". If the result is null or not a
				// string, every comparison is skipped and control falls through to the
				// invalid-value exception.
				string working = EnumParser.TrimText<string>(firewallType, 223, 214) as string;
				if (working != null)
				{
					// Names are tested in order with SendFileOpBase.AreEqual. The first match
					// calls SetFirewallType with its number and returns; for example "TUNNEL"
					// fails the "NONE" test, then matches and sets 1.
					if (SendFileOpBase.AreEqual<string, string>(working, "NONE", 'ɺ', 'ɇ'))
					{
						// Storing the number is left to SetFirewallType, so the string and number
						// setters reach the client through the same call.
						this.SetFirewallType(0);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(working, "TUNNEL", '\u036D', '\u0350'))
					{
						this.SetFirewallType(1);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(working, "SOCKS4", 'ŝ', 'Š'))
					{
						this.SetFirewallType(2);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(working, "SOCKS5", 'Ŗ', 'ū'))
					{
						this.SetFirewallType(3);
						return;
					}
				}
				// The message quotes the argument as the caller passed it, not the value TrimText
				// produced.
				throw new ConnectionException("The Enum string value '" + firewallType + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetFirewallHost()
		{
			// Every firewall member asks the client for its configuration object on each call;
			// none is cached in this class.
			string p = data.Owner.GetFirewallConfig().GetHost();
			return p;
		}
		
		public void SetFirewallHost(string firewallHost)
		{
			try
			{
				data.Owner.GetFirewallConfig().SetHost(firewallHost);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetFirewallPassword()
		{
			string p = data.Owner.GetFirewallConfig().GetPassword();
			return p;
		}
		
		public void SetFirewallPassword(string firewallPassword)
		{
			try
			{
				data.Owner.GetFirewallConfig().SetPassword(firewallPassword);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetFirewallPort()
		{
			int p = data.Owner.GetFirewallConfig().GetPort();
			return p;
		}
		
		public void SetFirewallPort(int firewallPort)
		{
			try
			{
				// The port is passed through unchecked here. Any limits are applied by the
				// configuration object's SetPort.
				data.Owner.GetFirewallConfig().SetPort(firewallPort);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetFirewallUser()
		{
			string p = data.Owner.GetFirewallConfig().GetUser();
			return p;
		}
		
		public void SetFirewallUser(string firewallUser)
		{
			try
			{
				data.Owner.GetFirewallConfig().SetUser(firewallUser);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		//*************************************************
		// Groups and connection
		//*************************************************
		
		public int GetFirstArticle()
		{
			int p = data.Owner.GetFirstArticle();
			return p;
		}
		
		public int GetGroupInfoCount()
		{
			// The group count is computed by Pop3Connection.CountItems over GetGroupInfos, just as
			// the article count is over GetArticleInfos.
			int p = Pop3Connection.CountItems<ArrayList>(data.Owner.GetGroupInfos(), 780, '\u0300');
			return p;
		}
		
		public bool IsGroupInfoRequired(int index)
		{
			// Group entries are cast to FieldSpec. As with article entries, an entry of another
			// type throws InvalidCastException, which is not converted.
			bool p = ((FieldSpec)ListItemGetter.x<ArrayList>(data.Owner.GetGroupInfos(), index, 'ñ', 192)).IsRequired2();
			return p;
		}
		
		public int GetGroupInfoWidth(int index)
		{
			int p = ((FieldSpec)ListItemGetter.x<ArrayList>(data.Owner.GetGroupInfos(), index, '\u036F', 862)).GetWidth();
			return p;
		}
		
		public string GetGroupInfoName(int index)
		{
			string p = ((FieldSpec)ListItemGetter.x<ArrayList>(data.Owner.GetGroupInfos(), index, 'B', 115)).GetName();
			return p;
		}
		
		public int GetGroupInfoLength(int index)
		{
			int p = ((FieldSpec)ListItemGetter.x<ArrayList>(data.Owner.GetGroupInfos(), index, 'Ð', 225)).GetLength();
			return p;
		}
		
		public bool IsIdle()
		{
			bool p = data.Owner.IsIdle();
			return p;
		}
		
		public int GetLastArticle()
		{
			int p = data.Owner.GetLastArticle();
			return p;
		}
		
		public string GetResponseText()
		{
			// This is another member that needs Owner to be a TransferConnection for its cast to
			// succeed.
			string p = ((TransferConnection)data.Owner).GetResponseText();
			return p;
		}
		
		public string GetTargetFilePath()
		{
			string p = ((TransferConnection)data.Owner).GetTargetFilePath();
			return p;
		}
		
		public void SetTargetFilePath(string value)
		{
			// The TransferConnection cast sits inside this try, but only ConnectionException is
			// caught, so a failed cast still leaves unconverted.
			try
			{
				((TransferConnection)data.Owner).SetTargetFilePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetLocalHost()
		{
			string p = data.Owner.GetLocalHost();
			return p;
		}
		
		public void SetLocalHost(string value)
		{
			try
			{
				data.Owner.SetLocalHost(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetMaxArticleLines()
		{
			int p = data.Owner.GetMaxArticleLines();
			return p;
		}
		
		public void SetMaxArticleLines(int value)
		{
			try
			{
				data.Owner.SetMaxArticleLines(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetNewsgroups()
		{
			string p = data.Owner.GetNewsgroups();
			return p;
		}
		
		public void SetNewsgroups(string value)
		{
			try
			{
				data.Owner.SetNewsgroups(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetPort()
		{
			int p = data.Owner.GetPort();
			return p;
		}
		
		/// <summary>
		/// The value reaches the client unchanged. Zero or negative numbers are not filtered in
		/// this method.
		/// </summary>
		public void SetPort(int value)
		{
			try
			{
				data.Owner.SetPort(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetLastResponse()
		{
			string p = data.Owner.GetLastResponse();
			return p;
		}
		
		public void SetHost(string value)
		{
			try
			{
				data.Owner.SetHost(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetOrganization()
		{
			string p = data.Owner.GetOrganization();
			return p;
		}
		
		public void SetOrganization(string value)
		{
			try
			{
				data.Owner.SetOrganization(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetContentText()
		{
			string p = data.Owner.GetContentText();
			return p;
		}
		
		public void SetContentText(string value)
		{
			try
			{
				data.Owner.SetContentText(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetRange()
		{
			string p = data.Owner.GetRange();
			return p;
		}
		
		public void SetRange(string value)
		{
			try
			{
				data.Owner.SetRange(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetHeaderCount()
		{
			// The header count is computed by Pop3Connection.CountItems over the list
			// GetHeaderList returns. The index getters and setters below address that same list.
			int p = Pop3Connection.CountItems<ArrayList>(data.Owner.GetHeaderList(), 787, '\u035F');
			return p;
		}
		
		public string GetHeaderText(int index)
		{
			// The header list is fetched again for each access, and the chosen entry is cast to
			// TextAccumulator2. Both reads and writes act on that entry object itself, since this
			// class keeps no copy.
			string p = ((TextAccumulator2)ListItemGetter.x<ArrayList>(data.Owner.GetHeaderList(), index, 'ʣ', 658)).GetFrameworkLabel();
			return p;
		}
		
		public void SetHeaderText(int index, string value)
		{
			// A failed cast to TextAccumulator2 is not a ConnectionException, so it leaves this
			// method unconverted.
			try
			{
				((TextAccumulator2)ListItemGetter.x<ArrayList>(data.Owner.GetHeaderList(), index, 'ȅ', 564)).SetText(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetHeaderBuffer(int index)
		{
			string p = ((TextAccumulator2)ListItemGetter.x<ArrayList>(data.Owner.GetHeaderList(), index, 'õ', 196)).GetBuffer();
			return p;
		}
		
		public void SetHeaderBuffer(int index, string value)
		{
			// Like SetHeaderText, this writes into the list entry itself, and only a
			// ConnectionException raised by SetBuffer is converted.
			try
			{
				((TextAccumulator2)ListItemGetter.x<ArrayList>(data.Owner.GetHeaderList(), index, 'ɼ', 589)).SetBuffer(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetPassword()
		{
			string p = data.Owner.GetPassword();
			return p;
		}
		
		public void SetPassword(string value)
		{
			try
			{
				data.Owner.SetPassword(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetHeaderName()
		{
			string p = data.Owner.GetHeaderName();
			return p;
		}
		
		public void SetHeaderName(string value)
		{
			try
			{
				data.Owner.SetHeaderName(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetHeaderPattern()
		{
			string p = data.Owner.GetHeaderPattern();
			return p;
		}
		
		public void SetHeaderPattern(string value)
		{
			try
			{
				data.Owner.SetHeaderPattern(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetXPatRange()
		{
			string p = data.Owner.GetXPatRange();
			return p;
		}
		
		public void SetXPatRange(string value)
		{
			try
			{
				data.Owner.SetXPatRange(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		//*************************************************
		// Trusted certificate
		//*************************************************
		
		public void ResetTrustedCert()
		{
			try
			{
				// Replaces the trusted certificate with a CertificateRecord built with no
				// arguments. The loaders and field setters further down edit the record the client
				// returns instead of installing a new one.
				data.Owner.SetTrustedServerCertificate(new CertificateRecord());
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetTrustedCert(string value)
		{
			try
			{
				// The string goes straight into the CertificateRecord constructor, which decides
				// how it is interpreted.
				data.Owner.SetTrustedServerCertificate(new CertificateRecord(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetTrustedCert(byte[] value)
		{
			try
			{
				// A non-null array is passed through SinkBase.CloneObject and cast back to byte[],
				// so the record receives whatever CloneObject returns for it. A null array goes to
				// the constructor as null.
				data.Owner.SetTrustedServerCertificate(new CertificateRecord(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 68, 'I') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetTrustedCert(int storeType, string store, string password, string subject)
		{
			try
			{
				// The store type, store, password and subject go to CertificateRecord together.
				// storeType uses the numbering of GetTrustedCertStoreTypeAsString; for example 2
				// is PFXFILE.
				data.Owner.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetTrustedCert(int storeType, string store, string password, byte[] encoded)
		{
			try
			{
				// Only the byte-array argument goes through CloneObject. The strings and the type
				// number pass unchanged.
				data.Owner.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 447, 'Ʋ') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetTrustedCert(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				data.Owner.SetTrustedServerCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 553, 'Ȥ') : null, password, subject));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetTrustedCert(int storeType, byte[] store, string password, byte[] encoded)
		{
			try
			{
				// Each array is handled on its own and passed through CloneObject only when it is
				// non-null, so either one may be null.
				data.Owner.SetTrustedServerCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 125, 'p') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 440, 'Ƶ') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetTrustedCertValidFrom()
		{
			// Each trusted-cert getter asks the client for the record on every call. It therefore
			// reads from whatever record GetTrustedServerCertificate returns at that moment.
			string p = data.Owner.GetTrustedServerCertificate().GetValidFromText();
			return p;
		}
		
		public byte[] GetTrustedCertExportData()
		{
			byte[] p = data.Owner.GetTrustedServerCertificate().GetExportData();
			return p;
		}
		
		public void LoadTrustedCertData(byte[] value)
		{
			try
			{
				// Loading edits the record GetTrustedServerCertificate returns. The SetTrustedCert
				// overloads differ: they install a new record through SetTrustedServerCertificate.
				data.Owner.GetTrustedServerCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 910, '\u0383') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void LoadTrustedCertData(byte[] value, int offset, int length)
		{
			try
			{
				// The loader receives the bytes EncodingHelper.SliceBytes produces for value,
				// offset and length. Handling of an out-of-range offset or length belongs to
				// SliceBytes.
				data.Owner.GetTrustedServerCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void LoadTrustedCertData(string value)
		{
			try
			{
				// The string overload turns the text into bytes with EncodingHelper.EncodeDefault
				// before loading, so the string and byte forms share one loader.
				data.Owner.GetTrustedServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetTrustedCertValidTo()
		{
			string p = data.Owner.GetTrustedServerCertificate().GetValidToText();
			return p;
		}
		
		public string GetTrustedCertEnhancedKeyUsage()
		{
			string p = data.Owner.GetTrustedServerCertificate().GetEnhancedKeyUsage();
			return p;
		}
		
		public void SetTrustedCertEnhancedKeyUsage(string value)
		{
			try
			{
				data.Owner.GetTrustedServerCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetTrustedCertSshPublicKey()
		{
			string p = data.Owner.GetTrustedServerCertificate().GetSshPublicKey();
			return p;
		}
		
		public string GetTrustedCertSerialNumber()
		{
			string p = data.Owner.GetTrustedServerCertificate().GetSerialNumber();
			return p;
		}
		
		public string GetTrustedCertTextData()
		{
			string p = data.Owner.GetTrustedServerCertificate().GetTextData();
			return p;
		}
		
		public bool TrustedCertHasPrivateKey()
		{
			bool p = data.Owner.GetTrustedServerCertificate().HasPrivateKey();
			return p;
		}
		
		public string GetTrustedCertKeyContainer()
		{
			string p = data.Owner.GetTrustedServerCertificate().GetKeyContainer();
			return p;
		}
		
		public string GetTrustedCertCharData()
		{
			string p = data.Owner.GetTrustedServerCertificate().GetCharData();
			return p;
		}
		
		public string GetTrustedCertKeyAlgorithm()
		{
			string p = data.Owner.GetTrustedServerCertificate().GetKeyAlgorithmName();
			return p;
		}
		
		public void SetTrustedCertKeyAlgorithm(string value)
		{
			try
			{
				data.Owner.GetTrustedServerCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetTrustedCertVersion()
		{
			int p = data.Owner.GetTrustedServerCertificate().GetVersion();
			return p;
		}
		
		public string GetTrustedCertFriendlyName()
		{
			string p = data.Owner.GetTrustedServerCertificate().GetFriendlyName();
			return p;
		}
		
		public string GetTrustedCertSubjectSummary()
		{
			string p = data.Owner.GetTrustedServerCertificate().GetSubjectSummary();
			return p;
		}
		
		public byte[] GetTrustedCertStoreData()
		{
			byte[] p = data.Owner.GetTrustedServerCertificate().GetStoreBytes();
			return p;
		}
		
		public void SetTrustedCertStoreData(byte[] value)
		{
			try
			{
				// Store data edits the current trusted record. The byte overload passes a non-null
				// array through CloneObject, the span overload uses SliceBytes and the string
				// overload uses EncodeDefault, matching the three loaders above.
				data.Owner.GetTrustedServerCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 903, 'Ί') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetTrustedCertStoreData(byte[] value, int offset, int length)
		{
			try
			{
				data.Owner.GetTrustedServerCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetTrustedCertStoreData(string value)
		{
			try
			{
				data.Owner.GetTrustedServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetTrustedCertStorePath()
		{
			string p = data.Owner.GetTrustedServerCertificate().GetDotNetLabelText();
			return p;
		}
		
		public void SetTrustedCertStorePath(string value)
		{
			try
			{
				data.Owner.GetTrustedServerCertificate().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetTrustedCertStoreType()
		{
			int p = data.Owner.GetTrustedServerCertificate().GetStoreType();
			return p;
		}
		
		public string GetTrustedCertStoreTypeAsString()
		{
			try
			{
				// Numbers 0 to 17 map to names here. This table must stay identical to the one
				// built in SetTrustedCertStoreTypeAsString, so that a name read here parses back
				// to the same number; for example 13 and "SSHPUBLIC_KEY_FILE".
				int num = GetTrustedCertStoreType();
				switch (num)
				{
					case 0: return "USER";
					case 1: return "MACHINE";
					case 2: return "PFXFILE";
					case 3: return "PFXBLOB";
					case 4: return "JKSFILE";
					case 5: return "JKSBLOB";
					case 6: return "PEMKEY_FILE";
					case 7: return "PEMKEY_BLOB";
					case 8: return "PUBLIC_KEY_FILE";
					case 9: return "PUBLIC_KEY_BLOB";
					case 10: return "SSHPUBLIC_KEY_BLOB";
					case 11: return "P7BFILE";
					case 12: return "P7BBLOB";
					case 13: return "SSHPUBLIC_KEY_FILE";
					case 14: return "PPKFILE";
					case 15: return "PPKBLOB";
					case 16: return "XMLFILE";
					case 17: return "XMLBLOB";
					default:
						// Out-of-range numbers such as 18 or -1 raise ConnectionException, which
						// this method's catch turns into MelmeTroException.
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 443, 475));
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetTrustedCertStoreType(int storeType)
		{
			try
			{
				// This method does no range check itself. Whether the record accepts a number
				// outside 0 to 17 is up to SetStoreType; if such a number is stored,
				// GetTrustedCertStoreTypeAsString reports it as invalid.
				data.Owner.GetTrustedServerCertificate().SetStoreType(storeType);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		/// <summary>
		/// This parses a store type name into its number, e.g. "PFXFILE" becomes 2. Null, an
		/// unknown name, or a null result from TrimText all raise an exception that reaches the
		/// caller as an MelmeTroException.
		/// </summary>
		public void SetTrustedCertStoreTypeAsString(string storeType)
		{
			try
			{
				if (storeType == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string working = EnumParser.TrimText<string>(storeType, 920, 913) as string;
				if (working != null)
				{
					// The name table is built on first use and stored in
					// LookupTables.LookupTable260, so later calls reuse it. The client and server
					// setters keep their own tables, LookupTable261 and LookupTable262, with the
					// same 18 entries.
					if (LookupTables.LookupTable260 == null)
					{
						// The capacity of 18 equals the number of Add calls below. Add throws on a
						// repeated key, so each name must appear once.
						Dictionary<string, int> table = new Dictionary<string, int>(18);
						table.Add("USER", 0);
						table.Add("MACHINE", 1);
						table.Add("PFXFILE", 2);
						table.Add("PFXBLOB", 3);
						table.Add("JKSFILE", 4);
						table.Add("JKSBLOB", 5);
						table.Add("PEMKEY_FILE", 6);
						table.Add("PEMKEY_BLOB", 7);
						table.Add("PUBLIC_KEY_FILE", 8);
						table.Add("PUBLIC_KEY_BLOB", 9);
						table.Add("SSHPUBLIC_KEY_BLOB", 10);
						table.Add("P7BFILE", 11);
						table.Add("P7BBLOB", 12);
						table.Add("SSHPUBLIC_KEY_FILE", 13);
						table.Add("PPKFILE", 14);
						table.Add("PPKBLOB", 15);
						table.Add("XMLFILE", 16);
						table.Add("XMLBLOB", 17);
						LookupTables.LookupTable260 = table;
					}
					int index;
					// The Dictionary is created without a comparer, so lookup uses ordinal,
					// case-sensitive equality on the trimmed text. "PFXFILE" gives 2, while
					// "pfxfile" matches only if TrimText has changed its case.
					if (LookupTables.LookupTable260.TryGetValue(working, out index))
					{
						// The number goes through SetTrustedCertStoreType, so the name and number
						// setters reach the client the same way.
						SetTrustedCertStoreType(index);
						return;
					}
				}
				// The message is composed by TransferPump.FormatMessage from the two literals and
				// the argument as passed. Its trailing character arguments are passed as they
				// stand.
				throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", storeType, "' is invalid.", 'ˌ', 'ˇ'));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetTrustedCertSubject()
		{
			string p = data.Owner.GetTrustedServerCertificate().GetSubjectName();
			return p;
		}
		
		/// <summary>
		/// This does not store a subject string. It loads the certificate by subject through
		/// LoadBySubject, so any failure there surfaces as an MelmeTroException.
		/// </summary>
		public void SetTrustedCertSubject(string value)
		{
			try
			{
				data.Owner.GetTrustedServerCertificate().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetTrustedCertSubjectAltName()
		{
			string p = data.Owner.GetTrustedServerCertificate().GetSubjectAltNameText();
			return p;
		}
		
		public string GetTrustedCertThumbprint()
		{
			string p = data.Owner.GetTrustedServerCertificate().GetThumbprintText();
			return p;
		}
		
		public string GetTrustedCertIssuer()
		{
			string p = data.Owner.GetTrustedServerCertificate().GetIssuerText();
			return p;
		}
		
		public string GetTrustedCertKeyUsage()
		{
			string p = data.Owner.GetTrustedServerCertificate().GetKeyUsageText();
			return p;
		}
		
		public void SetTrustedCertKeyUsage(string value)
		{
			try
			{
				data.Owner.GetTrustedServerCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetTrustedCertKeyUsageFlags()
		{
			int p = data.Owner.GetTrustedServerCertificate().GetKeyUsageFlags();
			return p;
		}
		
		public void SetTrustedCertKeyUsageFlags(int value)
		{
			try
			{
				data.Owner.GetTrustedServerCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetTrustedCertPrivateKeyName()
		{
			string p = data.Owner.GetTrustedServerCertificate().GetPrivateKeyName();
			return p;
		}
		
		//*************************************************
		// Client certificate
		//*************************************************
		
		public void ResetClientCert()
		{
			try
			{
				// Same as ResetTrustedCert, but for the SSL client certificate: a default record
				// replaces the current one through SetSslClientCertificate.
				data.Owner.SetSslClientCertificate(new CertificateRecord());
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetClientCert(string value)
		{
			try
			{
				data.Owner.SetSslClientCertificate(new CertificateRecord(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetClientCert(byte[] value)
		{
			try
			{
				// Handled like the trusted-cert byte overload: a non-null array passes through
				// CloneObject, and null passes as null.
				data.Owner.SetSslClientCertificate(new CertificateRecord(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 699, 'ʶ') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetClientCert(int storeType, string store, string password, string subject)
		{
			try
			{
				data.Owner.SetSslClientCertificate(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetClientCert(int storeType, string store, string password, byte[] encoded)
		{
			try
			{
				data.Owner.SetSslClientCertificate(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 394, 'Ƈ') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetClientCert(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				data.Owner.SetSslClientCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 1013, 'ϸ') : null, password, subject));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetClientCert(int storeType, byte[] store, string password, byte[] encoded)
		{
			try
			{
				data.Owner.SetSslClientCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 397, 'ƀ') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 63, '2') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetClientCertValidFrom()
		{
			string p = data.Owner.GetSslClientCertificate().GetValidFromText();
			return p;
		}
		
		public byte[] GetClientCertExportData()
		{
			byte[] p = data.Owner.GetSslClientCertificate().GetExportData();
			return p;
		}
		
		public void LoadClientCertData(byte[] value)
		{
			try
			{
				// As with the trusted certificate, loading edits the record the client returns
				// rather than installing a new one.
				data.Owner.GetSslClientCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 147, '\u009E') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void LoadClientCertData(byte[] value, int offset, int length)
		{
			try
			{
				data.Owner.GetSslClientCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void LoadClientCertData(string value)
		{
			try
			{
				data.Owner.GetSslClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetClientCertValidTo()
		{
			string p = data.Owner.GetSslClientCertificate().GetValidToText();
			return p;
		}
		
		public string GetClientCertEnhancedKeyUsage()
		{
			string p = data.Owner.GetSslClientCertificate().GetEnhancedKeyUsage();
			return p;
		}
		
		public void SetClientCertEnhancedKeyUsage(string value)
		{
			try
			{
				data.Owner.GetSslClientCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetClientCertSshPublicKey()
		{
			string p = data.Owner.GetSslClientCertificate().GetSshPublicKey();
			return p;
		}
		
		public string GetClientCertSerialNumber()
		{
			string p = data.Owner.GetSslClientCertificate().GetSerialNumber();
			return p;
		}
		
		public string GetClientCertTextData()
		{
			string p = data.Owner.GetSslClientCertificate().GetTextData();
			return p;
		}
		
		public bool ClientCertHasPrivateKey()
		{
			bool p = data.Owner.GetSslClientCertificate().HasPrivateKey();
			return p;
		}
		
		public string GetClientCertKeyContainer()
		{
			string p = data.Owner.GetSslClientCertificate().GetKeyContainer();
			return p;
		}
		
		public string GetClientCertCharData()
		{
			string p = data.Owner.GetSslClientCertificate().GetCharData();
			return p;
		}
		
		public string GetClientCertKeyAlgorithm()
		{
			string p = data.Owner.GetSslClientCertificate().GetKeyAlgorithmName();
			return p;
		}
		
		public void SetClientCertKeyAlgorithm(string value)
		{
			try
			{
				data.Owner.GetSslClientCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetClientCertVersion()
		{
			int p = data.Owner.GetSslClientCertificate().GetVersion();
			return p;
		}
		
		public string GetClientCertFriendlyName()
		{
			string p = data.Owner.GetSslClientCertificate().GetFriendlyName();
			return p;
		}
		
		public string GetClientCertSubjectSummary()
		{
			string p = data.Owner.GetSslClientCertificate().GetSubjectSummary();
			return p;
		}
		
		public byte[] GetClientCertStoreData()
		{
			byte[] p = data.Owner.GetSslClientCertificate().GetStoreBytes();
			return p;
		}
		
		public void SetClientCertStoreData(byte[] value)
		{
			try
			{
				data.Owner.GetSslClientCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 9, '\u0004') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetClientCertStoreData(byte[] value, int offset, int length)
		{
			try
			{
				data.Owner.GetSslClientCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetClientCertStoreData(string value)
		{
			try
			{
				data.Owner.GetSslClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetClientCertStorePath()
		{
			string p = data.Owner.GetSslClientCertificate().GetDotNetLabelText();
			return p;
		}
		
		public void SetClientCertStorePath(string value)
		{
			try
			{
				data.Owner.GetSslClientCertificate().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetClientCertStoreType()
		{
			int p = data.Owner.GetSslClientCertificate().GetStoreType();
			return p;
		}
		
		public string GetClientCertStoreTypeAsString()
		{
			try
			{
				// The number-to-name table is the same as in the trusted and server variants. Keep
				// all three switches and the three lookup tables in step.
				int num = GetClientCertStoreType();
				switch (num)
				{
					case 0: return "USER";
					case 1: return "MACHINE";
					case 2: return "PFXFILE";
					case 3: return "PFXBLOB";
					case 4: return "JKSFILE";
					case 5: return "JKSBLOB";
					case 6: return "PEMKEY_FILE";
					case 7: return "PEMKEY_BLOB";
					case 8: return "PUBLIC_KEY_FILE";
					case 9: return "PUBLIC_KEY_BLOB";
					case 10: return "SSHPUBLIC_KEY_BLOB";
					case 11: return "P7BFILE";
					case 12: return "P7BBLOB";
					case 13: return "SSHPUBLIC_KEY_FILE";
					case 14: return "PPKFILE";
					case 15: return "PPKBLOB";
					case 16: return "XMLFILE";
					case 17: return "XMLBLOB";
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 82, 50));
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetClientCertStoreType(int storeType)
		{
			try
			{
				data.Owner.GetSslClientCertificate().SetStoreType(storeType);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetClientCertStoreTypeAsString(string storeType)
		{
			try
			{
				if (storeType == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string working = EnumParser.TrimText<string>(storeType, 788, 797) as string;
				if (working != null)
				{
					// Built once into LookupTables.LookupTable261 and reused on later calls.
					if (LookupTables.LookupTable261 == null)
					{
						Dictionary<string, int> table = new Dictionary<string, int>(18);
						table.Add("USER", 0);
						table.Add("MACHINE", 1);
						table.Add("PFXFILE", 2);
						table.Add("PFXBLOB", 3);
						table.Add("JKSFILE", 4);
						table.Add("JKSBLOB", 5);
						table.Add("PEMKEY_FILE", 6);
						table.Add("PEMKEY_BLOB", 7);
						table.Add("PUBLIC_KEY_FILE", 8);
						table.Add("PUBLIC_KEY_BLOB", 9);
						table.Add("SSHPUBLIC_KEY_BLOB", 10);
						table.Add("P7BFILE", 11);
						table.Add("P7BBLOB", 12);
						table.Add("SSHPUBLIC_KEY_FILE", 13);
						table.Add("PPKFILE", 14);
						table.Add("PPKBLOB", 15);
						table.Add("XMLFILE", 16);
						table.Add("XMLBLOB", 17);
						LookupTables.LookupTable261 = table;
					}
					int index;
					// Unmatched names fall through to the ConnectionException below. For example
					// "PFX" is not a key, even though a valid name begins with it.
					if (LookupTables.LookupTable261.TryGetValue(working, out index))
					{
						SetClientCertStoreType(index);
						return;
					}
				}
				throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", storeType, "' is invalid.", 'ǀ', 'ǋ'));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetClientCertSubject()
		{
			string p = data.Owner.GetSslClientCertificate().GetSubjectName();
			return p;
		}
		
		public void SetClientCertSubject(string value)
		{
			try
			{
				data.Owner.GetSslClientCertificate().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetClientCertSubjectAltName()
		{
			string p = data.Owner.GetSslClientCertificate().GetSubjectAltNameText();
			return p;
		}
		
		public string GetClientCertThumbprint()
		{
			string p = data.Owner.GetSslClientCertificate().GetThumbprintText();
			return p;
		}
		
		public string GetClientCertIssuer()
		{
			string p = data.Owner.GetSslClientCertificate().GetIssuerText();
			return p;
		}
		
		public string GetClientCertKeyUsage()
		{
			string p = data.Owner.GetSslClientCertificate().GetKeyUsageText();
			return p;
		}
		
		public void SetClientCertKeyUsage(string value)
		{
			try
			{
				data.Owner.GetSslClientCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetClientCertKeyUsageFlags()
		{
			int p = data.Owner.GetSslClientCertificate().GetKeyUsageFlags();
			return p;
		}
		
		public void SetClientCertKeyUsageFlags(int value)
		{
			try
			{
				data.Owner.GetSslClientCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetClientCertPrivateKeyName()
		{
			string p = data.Owner.GetSslClientCertificate().GetPrivateKeyName();
			return p;
		}
		
		//*************************************************
		// Server certificate
		//*************************************************
		
		public string GetServerCertValidFrom()
		{
			// Server certificate members work on the record GetPeerCertificate returns. This
			// section has loaders and field setters, but no member that installs a new record.
			string p = data.Owner.GetPeerCertificate().GetValidFromText();
			return p;
		}
		
		public byte[] GetServerCertExportData()
		{
			byte[] p = data.Owner.GetPeerCertificate().GetExportData();
			return p;
		}
		
		public void LoadServerCertData(byte[] value)
		{
			try
			{
				data.Owner.GetPeerCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 772, '\u0309') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void LoadServerCertData(byte[] value, int offset, int length)
		{
			try
			{
				data.Owner.GetPeerCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void LoadServerCertData(string value)
		{
			try
			{
				data.Owner.GetPeerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetServerCertValidTo()
		{
			string p = data.Owner.GetPeerCertificate().GetValidToText();
			return p;
		}
		
		public string GetServerCertEnhancedKeyUsage()
		{
			string p = data.Owner.GetPeerCertificate().GetEnhancedKeyUsage();
			return p;
		}
		
		public void SetServerCertEnhancedKeyUsage(string value)
		{
			try
			{
				data.Owner.GetPeerCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetServerCertSshPublicKey()
		{
			string p = data.Owner.GetPeerCertificate().GetSshPublicKey();
			return p;
		}
		
		public string GetServerCertSerialNumber()
		{
			string p = data.Owner.GetPeerCertificate().GetSerialNumber();
			return p;
		}
		
		public string GetServerCertTextData()
		{
			string p = data.Owner.GetPeerCertificate().GetTextData();
			return p;
		}
		
		public bool ServerCertHasPrivateKey()
		{
			bool p = data.Owner.GetPeerCertificate().HasPrivateKey();
			return p;
		}
		
		public string GetServerCertKeyContainer()
		{
			string p = data.Owner.GetPeerCertificate().GetKeyContainer();
			return p;
		}
		
		public string GetServerCertCharData()
		{
			string p = data.Owner.GetPeerCertificate().GetCharData();
			return p;
		}
		
		public string GetServerCertKeyAlgorithm()
		{
			string p = data.Owner.GetPeerCertificate().GetKeyAlgorithmName();
			return p;
		}
		
		public void SetServerCertKeyAlgorithm(string value)
		{
			try
			{
				data.Owner.GetPeerCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetServerCertVersion()
		{
			int p = data.Owner.GetPeerCertificate().GetVersion();
			return p;
		}
		
		public string GetServerCertFriendlyName()
		{
			string p = data.Owner.GetPeerCertificate().GetFriendlyName();
			return p;
		}
		
		public string GetServerCertSubjectSummary()
		{
			string p = data.Owner.GetPeerCertificate().GetSubjectSummary();
			return p;
		}
		
		public byte[] GetServerCertStoreData()
		{
			byte[] p = data.Owner.GetPeerCertificate().GetStoreBytes();
			return p;
		}
		
		public void SetServerCertStoreData(byte[] value)
		{
			try
			{
				data.Owner.GetPeerCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 342, 'ś') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetServerCertStoreData(byte[] value, int offset, int length)
		{
			try
			{
				data.Owner.GetPeerCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetServerCertStoreData(string value)
		{
			try
			{
				data.Owner.GetPeerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetServerCertStorePath()
		{
			string p = data.Owner.GetPeerCertificate().GetDotNetLabelText();
			return p;
		}
		
		public void SetServerCertStorePath(string value)
		{
			try
			{
				data.Owner.GetPeerCertificate().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetServerCertStoreType()
		{
			int p = data.Owner.GetPeerCertificate().GetStoreType();
			return p;
		}
		
		public string GetServerCertStoreTypeAsString()
		{
			try
			{
				// The number is read from the peer record and then mapped with the same 0 to 17
				// table.
				int num = this.GetServerCertStoreType();
				switch (num)
				{
					case 0: return "USER";
					case 1: return "MACHINE";
					case 2: return "PFXFILE";
					case 3: return "PFXBLOB";
					case 4: return "JKSFILE";
					case 5: return "JKSBLOB";
					case 6: return "PEMKEY_FILE";
					case 7: return "PEMKEY_BLOB";
					case 8: return "PUBLIC_KEY_FILE";
					case 9: return "PUBLIC_KEY_BLOB";
					case 10: return "SSHPUBLIC_KEY_BLOB";
					case 11: return "P7BFILE";
					case 12: return "P7BBLOB";
					case 13: return "SSHPUBLIC_KEY_FILE";
					case 14: return "PPKFILE";
					case 15: return "PPKBLOB";
					case 16: return "XMLFILE";
					case 17: return "XMLBLOB";
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 318, 350));
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetServerCertStoreType(int storeType)
		{
			try
			{
				data.Owner.GetPeerCertificate().SetStoreType(storeType);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetServerCertStoreTypeAsString(string storeType)
		{
			try
			{
				if (storeType == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string working = EnumParser.TrimText<string>(storeType, 213, 220) as string;
				if (working != null)
				{
					// LookupTable262 holds this setter's table. Because it is built on first use,
					// later calls are a single dictionary lookup.
					if (LookupTables.LookupTable262 == null)
					{
						Dictionary<string, int> table = new Dictionary<string, int>(18);
						table.Add("USER", 0);
						table.Add("MACHINE", 1);
						table.Add("PFXFILE", 2);
						table.Add("PFXBLOB", 3);
						table.Add("JKSFILE", 4);
						table.Add("JKSBLOB", 5);
						table.Add("PEMKEY_FILE", 6);
						table.Add("PEMKEY_BLOB", 7);
						table.Add("PUBLIC_KEY_FILE", 8);
						table.Add("PUBLIC_KEY_BLOB", 9);
						table.Add("SSHPUBLIC_KEY_BLOB", 10);
						table.Add("P7BFILE", 11);
						table.Add("P7BBLOB", 12);
						table.Add("SSHPUBLIC_KEY_FILE", 13);
						table.Add("PPKFILE", 14);
						table.Add("PPKBLOB", 15);
						table.Add("XMLFILE", 16);
						table.Add("XMLBLOB", 17);
						LookupTables.LookupTable262 = table;
					}
					int index;
					if (LookupTables.LookupTable262.TryGetValue(working, out index))
					{
						SetServerCertStoreType(index);
						return;
					}
				}
				throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", storeType, "' is invalid.", '¹', '²'));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetServerCertSubject()
		{
			string p = data.Owner.GetPeerCertificate().GetSubjectName();
			return p;
		}
		
		public void SetServerCertSubject(string value)
		{
			try
			{
				data.Owner.GetPeerCertificate().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetServerCertSubjectAltName()
		{
			string p = data.Owner.GetPeerCertificate().GetSubjectAltNameText();
			return p;
		}
		
		public string GetServerCertThumbprint()
		{
			string p = data.Owner.GetPeerCertificate().GetThumbprintText();
			return p;
		}
		
		public string GetServerCertIssuer()
		{
			string p = data.Owner.GetPeerCertificate().GetIssuerText();
			return p;
		}
		
		public string GetServerCertKeyUsage()
		{
			string p = data.Owner.GetPeerCertificate().GetKeyUsageText();
			return p;
		}
		
		public void SetServerCertKeyUsage(string value)
		{
			try
			{
				data.Owner.GetPeerCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetServerCertKeyUsageFlags()
		{
			int p = data.Owner.GetPeerCertificate().GetKeyUsageFlags();
			return p;
		}
		
		public void SetServerCertKeyUsageFlags(int value)
		{
			try
			{
				data.Owner.GetPeerCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetServerCertPrivateKeyName()
		{
			string p = data.Owner.GetPeerCertificate().GetPrivateKeyName();
			return p;
		}
		
		//*************************************************
		// SSL start mode, timeout and user
		//*************************************************
		
		public int GetSslStartMode()
		{
			int p = data.Owner.GetStartMode();
			return p;
		}
		
		public string GetSslStartModeAsString()
		{
			try
			{
				// SetSslStartModeAsString tests the same four names in the same order. A new mode
				// needs a case here and a branch there, or a name read here will not parse back.
				int num = GetSslStartMode();
				switch (num)
				{
					case 0:
						return "AUTOMATIC";
					case 1:
						return "IMPLICIT";
					case 2:
						return "EXPLICIT";
					case 3:
						return "NONE";
					default:
						// Any number outside 0 to 3, such as 4, ends here and reaches the caller
						// as MelmeTroException.
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 92, 60));
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetSslStartMode(int mode)
		{
			try
			{
				data.Owner.GetRecipient(mode);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		/// <summary>
		/// This is the inverse of GetSslStartModeAsString, e.g. "EXPLICIT" becomes 2. Null and
		/// unmatched names throw, wrapped as MelmeTroException.
		/// </summary>
		public void SetSslStartModeAsString(string mode)
		{
			try
			{
				if (mode == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// The trimmed text is compared name by name through SendFileOpBase.AreEqual. For
				// example "IMPLICIT" fails the "AUTOMATIC" test, matches the next one and calls
				// SetSslStartMode(1).
				string working = EnumParser.TrimText<string>(mode, 96, 105) as string;
				if (working != null)
				{
					if (SendFileOpBase.AreEqual<string, string>(working, "AUTOMATIC", '>', '\u0003'))
					{
						SetSslStartMode(0);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(working, "IMPLICIT", 'Ȍ', 'ȱ'))
					{
						SetSslStartMode(1);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(working, "EXPLICIT", '\u0302', '\u033F'))
					{
						SetSslStartMode(2);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(working, "NONE", 'ʓ', 'ʮ'))
					{
						SetSslStartMode(3);
						return;
					}
				}
				// Plain concatenation inserts the argument as given. A null cannot reach this
				// point because of the check at the top.
				throw new ConnectionException("The Enum string value '" + mode + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetTimeout()
		{
			// The constructor sets 60 through SetTimeout, so a new component starts from that
			// value.
			int p = data.Owner.GetTimeoutSeconds();
			return p;
		}
		
		public void SetTimeout(int timeout)
		{
			try
			{
				data.Owner.SetTimeout(timeout);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetUserName()
		{
			string p = data.Owner.GetUserName();
			return p;
		}
		
		public void SetUserName(string value)
		{
			try
			{
				data.Owner.SetUserName(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		//*************************************************
		// Actions
		//*************************************************
		
		public string GetConfigValue(string setting)
		{
			string p;
			try
			{
				// The setting name goes to the client unchanged, and its string answer is
				// returned. p is declared outside the try so that the return can follow the catch.
				p = data.Owner.GetConfigValue(setting);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
			return p;
		}
		
		/// <summary>
		/// The client's result is discarded; only a ConnectionException from the call is reported,
		/// as an MelmeTroException.
		/// </summary>
		public void RequestDeliveryMode()
		{
			try
			{
				data.Owner.IsDeliveryMode();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		/// <summary>
		/// The client's result is discarded; only a ConnectionException from the call is reported,
		/// as an MelmeTroException.
		/// </summary>
		public void FlushPendingWrite()
		{
			try
			{
				data.Owner.HasPendingWrite();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void WaitShort()
		{
			try
			{
				// This returns when the client's WaitShort returns. A ConnectionException it
				// raises is converted like any other.
				data.Owner.WaitShort();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void RunListenLoop()
		{
			try
			{
				// Control stays in the client's ListenLoop until that call returns or throws.
				data.Owner.ListenLoop();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void FetchTargetFile()
		{
			try
			{
				// The client's return value is not used. Only the call's side effects and a
				// possible ConnectionException reach the caller, and the same holds for the other
				// Fetch members below.
				data.Owner.GetTargetFilePath();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void FetchOutputStream()
		{
			try
			{
				data.Owner.GetOutputStream();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void FetchFileSize()
		{
			try
			{
				data.Owner.GetFileSize();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void FetchResponseText()
		{
			try
			{
				data.Owner.GetResponseText();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void Abort()
		{
			try
			{
				data.Owner.Abort();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void FetchDefaultHost()
		{
			try
			{
				data.Owner.GetDefaultHost();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void FetchState()
		{
			try
			{
				data.Owner.GetState();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		/// <summary>
		/// The command's reply text is returned. A ConnectionException is rethrown as
		/// MelmeTroException.
		/// </summary>
		public string ExecuteCommand(string command)
		{
			string p;
			try
			{
				p = data.Owner.ExecuteCommand(command);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
			return p;
		}
		
		public void PostArticle()
		{
			try
			{
				data.Owner.PostArticle();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void Reset()
		{
			try
			{
				data.Owner.Reset();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}
		
		public void Process(Stream inputStream)
		{
			try
			{
				// The argument is converted to StreamWrapper before the client sees it, so callers
				// must pass a stream of that type.
				data.Owner.Process((StreamWrapper)inputStream);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroException(ex);
			}
		}

		//-------------------------------------------
		// Events
		//-------------------------------------------

		public virtual void OnConnectionOpened(string s, int i, string s1)
		{
			// Every On method has this shape: forward when superClass is set, otherwise drop the
			// event. They are virtual, so a subclass override replaces forwarding for both direct
			// calls and the interface routes at the end of the class.
			if (superClass != null)
			{
				superClass.OnConnectionOpened(s, i, s1);
			}
		}

		public virtual void OnRetryAttempt(int attempt)
		{
			if (superClass != null)
			{
				superClass.OnRetryAttempt(attempt);
			}
		}

		public virtual void OnMessageReceived(int j, string s)
		{
			if (superClass != null)
			{
				superClass.OnMessageReceived(j, s);
			}
		}

		public virtual void OnTransferProgress(string s, int i, int j, bool flag)
		{
			if (superClass != null)
			{
				superClass.OnTransferProgress(s, i, j, flag);
			}
		}

		public virtual void OnRecordUpdated(int i, string s, string s1, string s2, string s3, string s4, int j, int k, string s5)
		{
			if (superClass != null)
			{
				superClass.OnRecordUpdated(i, s, s1, s2, s3, s4, j, k, s5);
			}
		}

		public virtual void OnWarning(int i, string s)
		{
			if (superClass != null)
			{
				superClass.OnWarning(i, s);
			}
		}

		public virtual void OnStatusChanged(string s, string s1)
		{
			if (superClass != null)
			{
				superClass.OnStatusChanged(s, s1);
			}
		}

		public virtual void OnErrorReported(int i, string s)
		{
			if (superClass != null)
			{
				superClass.OnErrorReported(i, s);
			}
		}

		public virtual void OnPayloadReceived(byte[] messageBytes, string s, string s1, string s2, bool[] aFlag)
		{
			if (superClass != null)
			{
				// The arrays are forwarded as the same references. Writes the receiver makes to
				// aFlag therefore land in the array passed to IClientSession.J as accept.
				superClass.OnPayloadReceived(messageBytes, s, s1, s2, aFlag);
			}
		}

		public virtual void OnTopicChanged(string s)
		{
			if (superClass != null)
			{
				superClass.OnTopicChanged(s);
			}
		}

		public virtual void OnQueueDepthChanged(int i)
		{
			if (superClass != null)
			{
				superClass.OnQueueDepthChanged(i);
			}
		}

		public virtual void OnChunkReceived(int i, long l1, int k, byte[] messageBytes, bool flag)
		{
			if (superClass != null)
			{
				// messageBytes is forwarded as the same array reference, and l1 keeps its long
				// type, so offsets beyond the int range are kept intact.
				superClass.OnChunkReceived(i, l1, k, messageBytes, flag);
			}
		}

		/// <summary>
		/// Plain holder of four strings and a flag. The empty internal constructor leaves the
		/// strings null and Enabled false until a caller fills them.
		/// </summary>
		internal sealed class RelationshipData
		{
			internal string Key;
			internal string Value;
			internal string Extra;
			internal string Path;
			internal bool Enabled;

			internal RelationshipData()
			{
			}
		}

		void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			// This explicit IClientSession member hands its five arguments unchanged, in the same
			// order, to OnPayloadReceived.
			OnPayloadReceived(certificate, subject, issuer, status, accept);
		}

		void IClientSession.uN(string message)
		{
			// The message goes on to OnTopicChanged.
			OnTopicChanged(message);
		}
		/// <summary>
		/// Each ITransactionSink member below calls one virtual On method with the same arguments
		/// in the same order. The pairing is fixed here, so changing which On method handles a
		/// callback means editing these lines.
		/// </summary>
		void ITransactionSink.OnLogConfigured(string strDataSource, int intVerbosity, string strLogFile) { OnConnectionOpened(strDataSource, intVerbosity, strLogFile); }
		void ITransactionSink.OnSettingsConfigured(string strDataSource, int intDepth, int intStackSize, bool blnLocalizeReturnedDateTimes) { OnTransferProgress(strDataSource, intDepth, intStackSize, blnLocalizeReturnedDateTimes); }
		void ITransactionSink.OnGenerate(int intConnectionId, string strGenerator, string strSchemaName, string strColumnName, string strFilter, string strNumRows, int intKeyPrecision, int intNumericPrecision, string strText) { OnRecordUpdated(intConnectionId, strGenerator, strSchemaName, strColumnName, strFilter, strNumRows, intKeyPrecision, intNumericPrecision, strText); }
		void ITransactionSink.OnStatus(int intConnectionId, string strPropertyName) { OnMessageReceived(intConnectionId, strPropertyName); }
		void ITransactionSink.OnPair(string strDataSource, string strPropertyName) { OnStatusChanged(strDataSource, strPropertyName); }
		void ITransactionSink.OnValue(int intConnectionId, string strPropertyName) { OnWarning(intConnectionId, strPropertyName); }
		void ITransactionSink.OnBegin(int intConnectionId) { OnRetryAttempt(intConnectionId); }
		/// <summary>
		/// The long offset and the byte array reference go unchanged to OnChunkReceived.
		/// </summary>
		void ITransactionSink.OnWrite(int intConnectionId, long lngOffset, int intBytesToWrite, byte[] bBytes, bool asynchWritingAllowed) { OnChunkReceived(intConnectionId, lngOffset, intBytesToWrite, bBytes, asynchWritingAllowed); }
		void ITransactionSink.OnEnd(int intConnectionId) { OnQueueDepthChanged(intConnectionId); }
		void ITransactionSink.OnProperty(int intConnectionId, string strPropertyName) { OnErrorReported(intConnectionId, strPropertyName); }
	}
}
