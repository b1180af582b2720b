/*
 * Speaks LDAP over the TransferConnection base: it encodes requests in BER, sends them, parses
 * replies as bytes arrive, and passes results on to an optional IEventDispatcher. A public
 * operation sets fields such as bindDn, the attributes list or searchFilter, then calls
 * RunOperation, which goes through PerformOperation, SendRequest and WriteRequest. When startTicks
 * is nonzero, WriteRequest blocks until OnDataReceived sets timeoutTimer. currentOperation,
 * guarded by syncObject, allows one operation at a time, and FrameSize is the running message ID.
 * The attributes list is both input to add, modify, compare and search requests and output from
 * each search entry. Paged searches ask for their next page from inside OnDataReceived.
 */
using System;
using System.Collections;

namespace QuadeRix
{
	internal class LdapConnection2 : TransferConnection
	{
		public const int LocalErrorBase = 7000;

		public const int AttributeErrorCode = 331;
		public const int ReferralErrorCode = 332;
		public const int SaslErrorCode = 333;
		/// <summary>
		/// PerformOperation throws this code when currentOperation is not OpNone, which covers both
		/// concurrent calls and calls made while a request is still in flight.
		/// </summary>
		public const int BusyErrorCode = 334;
		public const int AuthErrorCode = 335;
		/// <summary>
		/// Used for StartTLS failures, for wait loops that find the session disconnected, and for
		/// reply tags the parser does not recognise.
		/// </summary>
		public const int ProtocolErrorCode = 336;

		public const int ServerErrorBase = 7301;

		/// <summary>
		/// Application tags of the LDAP protocolOp choices. Constructed requests use 0x60 plus the
		/// operation number; unbind, delete and abandon are primitive, so they use 0x40 plus it
		/// (0x42 is application 2, 0x4a application 10, 0x50 application 16).
		/// </summary>
		private const int BindRequestTag = 0x60;

		private const int UnbindRequestTag = 0x42;

		private const int SearchRequestTag = 0x63;

		private const int ModifyRequestTag = 0x66;

		private const int AddRequestTag = 0x68;

		private const int DeleteRequestTag = 0x4a;

		private const int ModifyDnRequestTag = 0x6c;

		private const int CompareRequestTag = 0x6e;

		private const int AbandonRequestTag = 0x50;

		private const int ExtendedRequestTag = 0x77;

		/// <summary>
		/// Reply tags, compared in OnDataReceived with GetDepth of the protocolOp element of each
		/// incoming message.
		/// </summary>
		private const int BindResponseTag = 0x61;

		private const int SearchEntryTag = 0x64;

		private const int SearchDoneTag = 0x65;

		private const int ModifyResponseTag = 0x67;

		private const int AddResponseTag = 0x69;

		private const int DeleteResponseTag = 0x6b;

		private const int ModifyDnResponseTag = 0x6d;

		private const int CompareResponseTag = 0x6f;

		private const int SearchReferenceTag = 0x73;

		private const int ExtendedResponseTag = 0x78;

		private const int AuthMethodNotSupportedCode = 0x07;

		/// <summary>
		/// LDAP result code 14. While a bind reply carries it, PerformOperation sends another SASL
		/// step, and OnDataReceived keeps the server credentials from that reply.
		/// </summary>
		private const int SaslInProgressCode = 0x0e;

		private const int SuccessCode = 0x00;

		private const int NoFlags = 0x00;

		/// <summary>
		/// Context-specific primitive tag [0]. It wraps the simple-bind password, the new superior
		/// of a rename, the extended-operation name and value, and a sort key's ordering rule.
		/// </summary>
		private const int ContextTag0 = 0x80;

		private const int ByteMask = 0xff;

		private const int ContextTag1 = 0x81;

		private const int ContextTag2 = 0x82;

		/// <summary>
		/// Constructed context tag [3], used in WriteRequest to wrap the SASL mechanism and
		/// credentials of a non-simple bind.
		/// </summary>
		private const int ContextConstructedTag3 = 0xa3;

		/// <summary>
		/// WriteRequest writes the search scope from FrameOffset, which the constructor sets to 2,
		/// the subtree value.
		/// </summary>
		public const int ScopeBase = 0x00;

		public const int ScopeOneLevel = 0x01;

		public const int ScopeSubtree = 0x02;

		public const int DerefNever = 0x03;

		public const int DerefInSearching = 0x04;

		public const int DerefFindingBase = 0x06;

		/// <summary>
		/// Selectors passed to RunOperation. currentOperation holds one of them while an operation
		/// runs and OpNone when the connection is idle.
		/// </summary>
		private const int OpNone = 0;

		private const int OpBind = 1;

		private const int OpUnbind = 2;

		private const int OpSearch = 3;

		private const int OpModify = 4;

		private const int OpModifyDn = 5;

		private const int OpAdd = 6;

		private const int OpDelete = 7;

		private const int OpCompare = 8;

		private const int OpAbandon = 9;

		private const int OpExtended = 10;

		/// <summary>
		/// Compared with base.GetAttachments(): 0 gives a simple bind, 1 DIGEST-MD5, and 2, 3 or 6
		/// GSS-SPNEGO with NTLM or Kerberos tokens.
		/// </summary>
		private const int AuthSimple = 0;

		private const int AuthDigest = 1;

		private const int AuthNtlm = 2;

		/// <summary>
		/// Connect compares negotiationMode with SslExplicit to decide whether to send a StartTLS
		/// extended request before anything else.
		/// </summary>
		private const int SslNone = 0;

		private const int SslAutomatic = 1;

		private const int SslExplicit = 2;

		private const int SslImplicit = 3;

		/// <summary>
		/// Connect sets Pending before sending StartTLS. OnDataReceived sets Done once BeginSsl is
		/// called, and Connect waits while the state is still Pending.
		/// </summary>
		private const int StartTlsIdle = 0;

		private const int StartTlsPending = 1;

		private const int StartTlsDone = 2;

		/// <summary>
		/// The constructor picks 636 instead when hasListener is set on the ProxyClient base.
		/// </summary>
		private const int DefaultPort = 389;

		private const int DefaultSslPort = 636;

		private const int ValueModeNone = 0;

		private const int ValueModeText = 1;

		private const int ValueModeBoth = 2;

		/// <summary>
		/// Caps the total number of entries ReadEntryAttributes keeps per search entry, counting
		/// extra values too; -1 means no cap.
		/// </summary>
		private int maxAttributes;

		// referrals
		private ElementList referrals;
		// reuse the attribute names of the previous search page
		private bool repeatSearch;

		private string bindDn;
		private string bindPassword;
		private int sizeLimit;
		private int timeLimit;
		/// <summary>
		/// Collects bytes across OnDataReceived calls. Whole messages are read from the front, and
		/// CompactBuffer then drops the consumed bytes.
		/// </summary>
		private BerCodec receiveBuffer;
		/// <summary>
		/// Prebuilt sort control. It stays empty (depth 0) when no sort keys are set, and
		/// WriteRequest then leaves it out.
		/// </summary>
		private BerCodec sortControl;
		private byte[] extendedName;
		/// <summary>
		/// Runs in parallel with responseControlTypes. WriteRequest clears both lists, so after a
		/// call they hold only the controls of that call's replies.
		/// </summary>
		private ElementList responseControlValues;
		private bool includeFriendlyGuid;
		private bool useDefaultDc;

		private int startTlsState;
		/// <summary>
		/// After a reply with result 14 this holds the server's SASL token. ComputeSaslCredentials
		/// replaces it with the client's next token, and null marks the first step of an exchange.
		/// </summary>
		private byte[] saslCredentials;
		/// <summary>
		/// Kept across the steps of one DIGEST-MD5 exchange so that the second step can check the
		/// server's reply with the same state.
		/// </summary>
		private DigestAuthenticator digestAuth;
		/// <summary>
		/// Written into bind requests. Values below 3 also switch DecodeText and EncodeText to the
		/// other pair of encoding helpers.
		/// </summary>
		private int protocolVersion;
		private int currentOperation;
		// attributes
		private ElementList attributes;
		/// <summary>
		/// Copy of the requested attribute names, taken when paging is on. Later page requests
		/// reuse it because by then search entries have replaced the attributes list.
		/// </summary>
		private ElementList searchAttributeNames;
		/// <summary>
		/// When true, each URL of a search reference is also passed to NotifyLog, in addition to
		/// NotifyProgress.
		/// </summary>
		private bool notifyReferrals;
		private string newRdn;
		private bool deleteOldRdn;
		private string newSuperior;
		private string errorMessage;
		private string matchedDn;
		private string searchFilter;
		private bool returnValues;
		private string sortAttributes;
		/// <summary>
		/// Cookie from the last paged-results response control. It is cleared when each operation
		/// starts and again before the controls of a search-done reply are read.
		/// </summary>
		private byte[] pagedCookie;
		private BerCodec pagedControl;
		private byte[] extendedValue;
		/// <summary>
		/// When true, OnDataReceived stops at a message whose ID is not the one timeoutTimer waits
		/// for, or that arrives after the wait has been released.
		/// </summary>
		private bool ignoreUnidentifiedPackets;
		private ElementList responseControlTypes;
		/// <summary>
		/// Runs in parallel with requestControlValues; both hold byte arrays. WriteRequest adds
		/// these controls to every request, not only to searches.
		/// </summary>
		private ElementList requestControlTypes;
		private ElementList requestControlValues;
		private bool includeFriendlySid;
		private IEventDispatcher eventSink;

		public LdapConnection2(object aa, object ac)
			: base(aa, ac)
		{
			startTlsState = StartTlsIdle;
			saslCredentials = null;
			digestAuth = null;
			// Starts at version 2 until SetVersion changes it, so the older text encoding is used
			// by default.
			protocolVersion = 2;
			currentOperation = OpNone;
			FrameCount = 0;
			// Message IDs start at 1. WriteRequest takes the current value and increments it for
			// every request it writes.
			FrameSize = 1;
			maxAttributes = -1;
			attributes = new ElementList();
			searchAttributeNames = new ElementList();
			referrals = new ElementList();
			notifyReferrals = false;
			repeatSearch = false;
			bindDn = "";
			newRdn = "";
			deleteOldRdn = true;
			newSuperior = "";
			bindPassword = "";
			FrameIndex = 0;
			errorMessage = "";
			matchedDn = "";
			FrameLimit = 0;
			searchFilter = "";
			returnValues = true;
			FrameOffset = 2;
			sizeLimit = 0;
			timeLimit = 0;
			receiveBuffer = new BerCodec(SessionBase.emptyBytes);
			sortAttributes = "";
			sortControl = new BerCodec();
			// Generation is the page size; 0 turns paged results off.
			Generation = 0;
			pagedCookie = SessionBase.emptyBytes;
			pagedControl = new BerCodec();
			extendedName = SessionBase.emptyBytes;
			extendedValue = SessionBase.emptyBytes;
			ignoreUnidentifiedPackets = false;
			responseControlTypes = new ElementList();
			responseControlValues = new ElementList();
			requestControlTypes = new ElementList();
			requestControlValues = new ElementList();
			includeFriendlyGuid = false;
			includeFriendlySid = false;
			this.eventSink = null;
			this.useDefaultDc = false;

			if (aa is IEventDispatcher)
				this.eventSink = (IEventDispatcher)aa;

			// A ConnectionException from SetPortNumber is swallowed, so construction still
			// completes and the port keeps whatever value the base already had.
			try
			{
				int t = DefaultPort;

				if (((ProxyClient)this).hasListener)
					t = DefaultSslPort;

				this.SetPortNumber(t);
			}
			catch (ConnectionException)
			{
			}

			this.SetTimeout(60);
			this.ExpectedReply = DefaultPort;
		}

		/// <summary>
		/// Refreshes eventSink only when the new settings object implements IEventDispatcher;
		/// otherwise the previous sink is kept.
		/// </summary>
		public override void SetSettingsObject(object aa)
		{
			if (aa is IEventDispatcher)
				this.eventSink = (IEventDispatcher)aa;

			base.SetSettingsObject(aa);
		}

		/// <summary>
		/// Returns the decoded value of the first attribute whose name TextHelper2.Matches accepts
		/// against aa, or "" when none matches or the list is empty.
		/// </summary>
		public string SetCulture(string aa)
		{
			for (int t = 0; t < attributes.GetCount(); t++)
			{
				if (TextHelper2.Matches<string, string>(((EncodedValue)attributes.GetAt(t)).GetOsMajorVersion(), aa, 85, 98))
					return DecodeText(((EncodedValue)attributes.GetAt(t)).GetNormalized());
			}

			return "";
		}

		/// <summary>
		/// FrameCount carries the message ID to abandon into WriteRequest.
		/// </summary>
		public void Abandon(int aa)
		{
			FrameCount = aa;
			RunOperation(OpAbandon);
		}

		public void GetSigningCertificate()
		{
			// Adds the entry named by bindDn, building its attributes from the attributes list
			// through BuildChanges(false).
			RunOperation(OpAdd);
		}

		public void GetFileSize()
		{
			RunOperation(OpBind);
		}

		public void Compare()
		{
			RunOperation(OpCompare);
		}

		public void MarkComplete()
		{
			RunOperation(OpDelete);
		}

		public void GetDefaultHost()
		{
			RunOperation(OpModify);
		}

		/// <summary>
		/// Renames the entry within its current parent: an empty newSuperior makes WriteRequest
		/// leave that field out, and the old RDN value is deleted.
		/// </summary>
		public void AddSignedElementId(string aa)
		{
			this.newRdn = aa;
			this.newSuperior = "";
			this.deleteOldRdn = true;
			RunOperation(OpModifyDn);
		}

		/// <summary>
		/// Moves the entry named by bindDn under aa and keeps its first RDN, taken by GetFirstRdn.
		/// The finally block clears newSuperior so that later renames do not carry it, even when
		/// the request throws.
		/// </summary>
		public void ModifyDnKeepParent(string aa)
		{
			this.newSuperior = aa;
			this.newRdn = GetFirstRdn(this.bindDn);
			this.deleteOldRdn = true;

			try
			{
				RunOperation(OpModifyDn);
			}
			finally
			{
				this.newSuperior = "";
			}
		}

		/// <summary>
		/// A null filter becomes empty. Text that both helper checks accept as starting with "("
		/// and ending with ")" is used as it is; anything else first goes through
		/// TransferPump.ReplaceText together with "(" and ")".
		/// </summary>
		public void Search(string aa)
		{
			if (aa == null)
			{
				this.searchFilter = "";
			}
			else if (TextHelper2.Matches<string, string>(aa, "(", 753, 713) && MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(aa, ")", 123, 'f'))
			{
				this.searchFilter = aa;
			}
			else
			{
				this.searchFilter = TransferPump.ReplaceText<string, string, string>("(", aa, ")", '\u0173', '\u0178') as string;
			}

			RunOperation(OpSearch);
		}

		public void GetTargetFilePath()
		{
			RunOperation(OpUnbind);
		}

		/// <summary>
		/// The name is stored as bytes. A null or empty value makes WriteRequest send only the
		/// name.
		/// </summary>
		public void ExtendedOperation(string aa, byte[] ac)
		{
			this.extendedName = EncodingHelper.EncodeToBytes(aa);
			this.extendedValue = ac;
			RunOperation(OpExtended);
		}

		public int GetOutputStream()
		{
			return protocolVersion;
		}

		public void SetVersion(int aa)
		{
			protocolVersion = aa;
		}

		/// <summary>
		/// Each recognised name is either set, returning "", or, for a value request, has its
		/// current value returned as text. Unknown names go to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(OptionSet aa)
		{
			if (aa.Is("IgnoreUnidentifiedPackets"))
			{
				if (!aa.IsValueRequest())
					ignoreUnidentifiedPackets = aa.AsBool();
				else
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", ignoreUnidentifiedPackets, 249, 244);
			}
			else if (aa.Is("RequestControls"))
			{
				if (!aa.IsValueRequest())
					ReadControls(aa.AsRawText(), requestControlTypes, requestControlValues);
				else
					return ControlsToString(requestControlTypes, requestControlValues);
			}
			else if (aa.Is("ResponseControls"))
			{
				if (!aa.IsValueRequest())
					ReadControls(aa.AsRawText(), responseControlTypes, responseControlValues);
				else
					return ControlsToString(responseControlTypes, responseControlValues);
			}
			else if (aa.Is("MaxAttributes"))
			{
				if (!aa.IsValueRequest())
					maxAttributes = aa.AsInt();
				else
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", maxAttributes, ProxyClient.MaskLow, 781);
			}
			else if (aa.Is("AuthMechanism") || aa.Is("AuthScheme"))
			{
				if (!aa.IsValueRequest())
					SetPhase(aa.AsInt());
				else
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", base.GetAttachments(), 205, 192);
			}
			else if (aa.Is("FriendlyGUID"))
			{
				if (aa.IsValueRequest())
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetIncludeFriendlyGuid(), 941, 928);

				SetIncludeFriendlyGuid(aa.AsBool());
			}
			else if (aa.Is("FriendlySID"))
			{
				if (aa.IsValueRequest())
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetIncludeFriendlySid(), 494, 483);

				SetIncludeFriendlySid(aa.AsBool());
			}
			else if (aa.Is("DomainController") && aa.IsValueRequest())
			{
				return MelmeTro.includes.oftpProfileSettingsForm_rst.FindDefaultDomainController(null, ContextTag2, '\u00e2');
			}
			else if (aa.Is("UseDefaultDC"))
			{
				if (aa.IsValueRequest())
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", useDefaultDc, 653, 640);

				useDefaultDc = aa.AsBool();
			}
			else
			{
				return base.ApplyConfigProperty(aa);
			}

			return "";
		}

		/// <summary>
		/// Turning acceptance on immediately calls OnDataReceived with no new bytes, so replies
		/// already sitting in receiveBuffer are parsed at once.
		/// </summary>
		public void SetSecureChannel(bool aa)
		{
			SetAcceptingData(aa);

			if (GetAcceptingData())
				OnDataReceived(SessionBase.emptyBytes, false);
		}

		/// <summary>
		/// True only while no operation is in progress.
		/// </summary>
		public bool GetAttachments()
		{
			return currentOperation == OpNone;
		}

		/// <summary>
		/// Before connecting, the host is replaced by the default domain controller when
		/// useDefaultDc is set and the ParseBool check on the current host passes. In explicit SSL
		/// mode a StartTLS request follows, and the loop waits for OnDataReceived to leave the
		/// Pending state, throwing if the session drops meanwhile.
		/// </summary>
		private void Connect()
		{
			if (ReadOnlyItemException.ParseBool<string>(GetHost(), 760, 686) && useDefaultDc)
				SetHost(MelmeTro.includes.oftpProfileSettingsForm_rst.FindDefaultDomainController(null, 725, '\u02b5'));

			base.GenerateKeyParameters();

			if (negotiationMode == SslExplicit)
			{
				extendedName = StartTlsOid;
				extendedValue = SessionBase.emptyBytes;
				startTlsState = StartTlsPending;
				SetSecureChannel(true);
				try
				{
					SendRequest(OpExtended);
				}
				catch (ConnectionException ex)
				{
					if (ex.ReadErrorCode() == ProtocolErrorCode)
					{
						throw new ConnectionException(ProtocolErrorCode, "Explicit SSL Failed. Protocol Error.");
					}
					throw;
				}
				while (startTlsState == StartTlsPending)
				{
					if (!IsSessionConnected())
						throw new ConnectionException(ProtocolErrorCode, "Explicit SSL Failed. Protocol Error.");
					WaitRemaining();
				}
			}
		}

		/// <summary>
		/// Called at the start of each operation. It marks the base state complete and resets
		/// connectRetryCount.
		/// </summary>
		internal void GetTimeoutValue()
		{
			base.MarkComplete();
			connectRetryCount = 0;
		}

		public int GetState()
		{
			return currentOperation;
		}

		public void RunOperation(int aa)
		{
			PerformOperation(aa);
		}

		/// <summary>
		/// Same as ModifyDnKeepParent except that deleteOldRdn is false, so the entry keeps its old
		/// RDN value as an attribute after the move.
		/// </summary>
		private void MoveEntry(string aa)
		{
			this.newSuperior = aa;
			this.newRdn = GetFirstRdn(this.bindDn);
			this.deleteOldRdn = false;

			try
			{
				RunOperation(OpModifyDn);
			}
			finally
			{
				this.newSuperior = "";
			}
		}

		private void PerformOperation(int aa)
		{
			// OpNone starts nothing and aborts whatever is running.
			if (aa == OpNone)
			{
				AbortInternal();
				return;
			}

			object sync;
			// The lock is held only to check and claim currentOperation; the request and its wait
			// run outside it.
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(sync = ((SessionBase)this).syncObject, '\u015d', 372);

			try
			{
				if (currentOperation != OpNone)
					throw new ConnectionException(BusyErrorCode, "Busy performing current action.");

				GetTimeoutValue();

				// When startTicks is zero, SendRequest does not wait for replies, so an error
				// recorded by an earlier reply is raised here, before the next operation starts.
				if (((ExpectSession)this).startTicks == 0L)
					base.ThrowPendingErrors();

				// Binds automatically before any other operation on a closed session. The nested
				// call claims and releases currentOperation itself, so aa is claimed only after
				// that call returns. The release uses Monitor.Exit, so the nested acquire
				// re-enters the same lock.
				if (!IsSessionConnected() && aa != OpBind && aa != OpUnbind)
					this.PerformOperation(OpBind);

				currentOperation = aa;
			}
			finally
			{
				ResponseWrapper.ReleaseLock<object>(sync, '\u0332', 821);
			}

			// Clears the previous operation's results so that reads after this call reflect only
			// its own replies.
			matchedDn = "";
			errorMessage = "";
			FrameIndex = 0;
			pagedCookie = SessionBase.emptyBytes;

			try
			{
				switch (aa)
				{
					// Remembers the acceptance state, connects if needed, and lets replies be
					// parsed during the bind. It repeats SASL steps while the result is 14,
					// stopping early if the session closes, and restores acceptance afterwards.
					case OpBind:
						bool wasSecure = GetAcceptingData();
						try
						{
							if (!IsSessionConnected())
							{
								Connect();
							}

							SetSecureChannel(true);

							// A null token tells ComputeSaslCredentials to start a new exchange.
							saslCredentials = null;
							do
							{
								ComputeSaslCredentials();
								SendRequest(aa);
								if (!IsSessionConnected())
									break;
							} while (FrameIndex == SaslInProgressCode);
						}
						finally
						{
							SetSecureChannel(wasSecure);
						}
						break;
					case OpUnbind:
						// Unbind expects no reply, so the connection is switched off right after
						// sending, and nothing happens at all when no session is open.
						if (IsSessionConnected())
						{
							SendRequest(aa);
							ToggleConnection(false);
						}
						break;
					case OpSearch:
					case OpModify:
					case OpModifyDn:
					case OpAdd:
					case OpDelete:
					case OpCompare:
					case OpAbandon:
					case OpExtended:
					SendRequest(aa);
					break;
				}
			}
			finally
			{
				// The second critical section turns any recorded error into an exception and frees
				// the connection for the next operation.
				MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(sync = ((SessionBase)this).syncObject, '\u0176', 351);

				try
				{
					try
					{
						if (((SessionBase)this).lastError != null)
						{
							// For error code 201, SwitchConnection(false, true) is attempted
							// first, and its own failures are ignored, so that the original error
							// is the one thrown.
							if (((SessionBase)this).lastError.ReadErrorCode() == 201)
							{
								try
								{
									this.SwitchConnection(false, true);
								}
								catch (ConnectionException)
								{
								}
							}

							((SessionBase)this).ThrowPendingErrors();
						}
					}
					finally
					{
						// Resetting the state in finally keeps a failed operation from leaving the
						// connection busy. In blocking mode pending errors are raised here, after
						// the reset.
						currentOperation = OpNone;
						if (((ExpectSession)this).startTicks != 0L)
							base.ThrowPendingErrors();
					}
				}
				finally
				{
					System.Threading.Monitor.Exit(sync);
				}
			}
		}

		/// <summary>
		/// Works out the next client token from the server token held in saslCredentials, which is
		/// empty on the first step. The result is stored back in saslCredentials, and it becomes
		/// null for simple binds or when no challenge string is produced.
		/// </summary>
		private void ComputeSaslCredentials()
		{
			string text = EncodingHelper.BytesToText((this.saslCredentials == null) ? SessionBase.emptyBytes : this.saslCredentials);
			string text2 = PathAndCryptoSupport.JoinPaths<string, string>("u:", GetBindDn(), 6, 33) as string;

			object challenge = null;
			switch (base.GetAttachments())
			{
				// DIGEST-MD5: the first step creates the authenticator and builds a response from
				// the bind DN, the password and the "u:"-prefixed DN. The next step passes the
				// server's reply to the same object and sends GetRspAuth.
				case 1:
					if (this.saslCredentials == null)
					{
						this.digestAuth = new DigestAuthenticator();
						((AuthenticatorBase)this.digestAuth).SetSessionId(1);
						this.digestAuth.ProcessChallenge(text); // token is a string
						challenge = this.digestAuth.BuildResponse(GetBindDn(), GetBindPassword(), text2);
					}
					else
					{
						this.digestAuth.ProcessChallenge(text); // token is a string
						challenge = this.digestAuth.GetRspAuth();
					}
					break;
				case 2:
				case 3:
				case 6:
				{
						// If no Kerberos SPN is configured, it defaults to "LDAP/" plus the remote
						// host. Mode 2 asks BuildAuthHeader for NTLM; modes 3 and 6 ask for
						// Kerberos.
						object spn = GetKerberosSpn();
						if ((string)spn == null || EncodeStream.GetStringLength<string>(spn as string, 458, 509) == 0)
							spn = PathAndCryptoSupport.JoinPaths<string, string>("LDAP/", GetRemoteHostText(), 240, 215);
						challenge = BuildAuthHeader((base.GetAttachments() == 2) ? "NTLM" : "Kerberos", GetBindDn(), GetBindPassword(), spn as string, text);
						break;
					}
			}

			if (challenge as string != null)
			{
				// The challenge string is converted with EncodePlatformText and then ToPemBytes,
				// and the result is sent as the SASL credentials octets.
				this.saslCredentials = EncodingHelper.ToPemBytes(EncodingHelper.EncodePlatformText(challenge as string));
			}
			else
			{
				this.saslCredentials = null;
			}
		}

		private void SendRequest(int aa)
		{
			// A wait handle exists only in blocking mode. It is built from FrameSize, the message
			// ID WriteRequest is about to use, and OnDataReceived compares its Value with incoming
			// IDs.
			timeoutTimer = (((ExpectSession)this).startTicks != 0L) ? new TimeoutHandle(FrameSize) : null;
			WriteRequest(aa, timeoutTimer);
		}

		private void WriteRequest(int aa, TimeoutHandle ac)
		{
			// BER-encoded request; the layout is fixed by the protocol
			this.responseControlTypes.TrimTo(0);
			// Response controls are cleared before each request so that they describe only this
			// request's replies.
			this.responseControlValues.TrimTo(0);

			BerCodec packet = new BerCodec(); // packetSequence
			BerCodec request = new BerCodec(); // requestSequence
			BerCodec values = new BerCodec(); // attribute names or assertion

			// Takes the next message ID. For example, with FrameSize at 3 this request is message
			// 3 and the next one will be 4.
			int messageId = FrameSize;
			FrameSize = messageId + 1;
			packet.WriteInteger(messageId);

			switch (aa)
			{
				case OpBind:
					request.WriteInteger(protocolVersion); // protocol version
					request.WriteOctetString(EncodeText(bindDn)); // bind DN

					// A simple bind sends the password tagged [0]. Other modes send a [3] sequence
					// with the mechanism name and, when present, the current SASL token.
					if (base.GetAttachments() == AuthSimple) // simple bind
						request.WriteBytesTagged(EncodeText(bindPassword), ContextTag0); // password wrapped in [0]
					else
					{
						BerCodec saslCreds = new BerCodec();
						{
							string mech = null; // mechanism
							switch (base.GetAttachments())
							{
								case 1:
									mech = "DIGEST-MD5";
									break;

								case 2:
								case 3:
								case 6:
									mech = "GSS-SPNEGO";
									break;
							}
							saslCreds.WriteOctetString(EncodeText(mech));
							if (this.saslCredentials != null)
								saslCreds.WriteOctetString(this.saslCredentials);
						}
						request.WriteTaggedOctets(saslCreds.GetEncodedBytes(), ContextConstructedTag3);
					}

					// SetDepth sets the tag of the collected fields, here turning them into
					// BindRequest; GetDepth reads the same tag on replies.
					request.SetDepth(BindRequestTag);
					break;

				case OpUnbind:
					request.WriteEmptyTag(UnbindRequestTag);
					break;

				case OpSearch:
					{
						// Search fields in protocol order: base DN from bindDn, scope from
						// FrameOffset, deref from FrameLimit, size and time limits, then
						// attributesOnly as the inverse of returnValues.
						request.WriteOctetString(EncodeText(bindDn)); // base DN

						request.WriteEnumerated(FrameOffset); // scope

						request.WriteEnumerated(FrameLimit); // deref

						request.WriteInteger(this.sizeLimit); // sizelimit

						request.WriteInteger(this.timeLimit); // timelimit

						request.WriteBoolean(!returnValues); // attributesOnly

						FilterParser filter = new FilterParser(EncodeText(searchFilter), 0);
						request.WriteNestedReader(filter.Build()); // filter

						// Next-page requests sent from OnDataReceived set repeatSearch and reuse
						// the saved names. By then the attributes list holds the last entry's
						// values, not the names that were requested.
						if (repeatSearch)
						{
							for (int aj = 0; aj < this.searchAttributeNames.GetCount(); aj++)
							{
								values.WriteOctetString(EncodeText((string)this.searchAttributeNames.GetItem(aj)));
							}
						}
						else
						{
							for (int am = 0; am < ThrowPendingErrors(); am++)
							{
								values.WriteOctetString(EncodeText(GetAttribute(am).GetOsMajorVersion()));
							}
							// With paging on, the requested names are saved so that later pages
							// can ask for the same attributes.
							if (Generation > 0)
							{
								ListClearer.ClearList<ArrayList>(this.searchAttributeNames, '\u00d5', '\u0086');

								for (int am = 0; am < ThrowPendingErrors(); am++)
								{
									SessionHandler.CollectState<ArrayList, object>(this.searchAttributeNames, GetAttribute(am).GetOsMajorVersion(), 929, 964);
								}
							}
						}

						// An empty attributes list yields an empty SEQUENCE, which LDAP treats as
						// a request for all user attributes.
						values.BeginSequence();
						request.WriteNestedReader(values); // attributes

						request.SetDepth(SearchRequestTag);
					}
					break;

				case OpModify:
					request.WriteOctetString(EncodeText(bindDn)); // entry DN
					request.WriteNestedReader(BuildChanges(true)); // changes
					request.SetDepth(ModifyRequestTag);
					break;

				case OpModifyDn:
					request.WriteOctetString(EncodeText(bindDn)); // entry DN
					request.WriteOctetString(EncodeText(this.newRdn)); // new RDN
					request.WriteBoolean(this.deleteOldRdn); // delete old RDN
					// The optional newSuperior field is written only when the string is non-empty.
					if (EncodeStream.GetStringLength<string>(this.newSuperior, 126, 73) != 0)
						request.WriteBytesTagged(EncodeText(this.newSuperior), ContextTag0); // new superior
					request.SetDepth(ModifyDnRequestTag);
					break;

				case OpAdd:
					request.WriteOctetString(EncodeText(bindDn)); // entry DN
					request.WriteNestedReader(BuildChanges(false)); // attributes
					request.SetDepth(AddRequestTag);
					break;

				case OpDelete:
					// A delete request is just the DN bytes under a primitive application tag,
					// with no inner sequence.
					request.WriteBytesTagged(EncodeText(bindDn), DeleteRequestTag); // entry DN
					break;

				case OpCompare:
					// The assertion comes from the first attribute's name and raw value. With an
					// empty attributes list, GetAttribute(0) throws code 202.
					values.WriteOctetString(EncodeText(GetAttribute(0).GetOsMajorVersion()));
					values.WriteOctetString(GetAttribute(0).GetRawBytes());
					values.BeginSequence();
					request.WriteOctetString(EncodeText(bindDn)); // entry DN
					request.WriteNestedReader(values);
					request.SetDepth(CompareRequestTag);
					break;

				case OpAbandon:
					// The message ID to abandon is written directly under the primitive abandon
					// tag.
					request.WriteIntegerWithTag(FrameCount, AbandonRequestTag); // abandoned message ID
					break;

				case OpExtended:
					request.SetDepth(ExtendedRequestTag);
					request.WriteBytesTagged(extendedName, ContextTag0); // extended operation OID
					// The value is added only when it is non-null and non-empty; otherwise the
					// request carries just the name.
					if (this.extendedValue != null && this.extendedValue.Length > 0)
						request.WriteBytesTagged(this.extendedValue, ContextTag0); // extended operation data
					break;
			}
			packet.WriteNestedReader(request);

			BerCodec tc = null;

			// Sort and paged controls are added only to searches, and only when one of them has
			// been built.
			if (aa == OpSearch && (pagedControl.GetDepth() != 0 || sortControl.GetDepth() != 0))
			{
				tc = new BerCodec();
				tc.WriteNestedReader(pagedControl);
				tc.WriteNestedReader(sortControl);
			}

			if (requestControlTypes.GetCount() > 0) // request controls
			{
				if (tc == null)
					tc = new BerCodec();

				for (int ad = 0; ad < this.requestControlTypes.GetCount(); ad++)
				{
					BerCodec rc = new BerCodec(); // request control
					rc.WriteOctetString((byte[])this.requestControlTypes.GetAt(ad)); // controlType
					// Criticality is written as false for every configured control, and the
					// controlValue is left out when its bytes are empty.
					rc.WriteBoolean(false); // criticality
					byte[] value = (byte[])this.requestControlValues.GetAt(ad);
					if (value.Length > 0)
					{
						rc.WriteOctetString(value); // controlValue
					}
					rc.BeginSequence();
					tc.WriteNestedReader(rc);
				}
			}

			if (tc != null)
			{
				// 0xa0 is the constructed [0] tag of the controls field in an LDAPMessage.
				tc.SetDepth(0xa0);
				packet.WriteNestedReader(tc); // controls
			}

			packet.BeginSequence();

			SendRaw(packet.GetEncodedBytes());

			// Unbind never waits. Other requests in blocking mode wait until OnDataReceived sets
			// the handle, and throw if the session closes first.
			if (aa != OpUnbind && ac != null)
			{
				while (!ac.IsSet)
				{
					if (!IsSessionConnected())
						throw new ConnectionException(ProtocolErrorCode, "Protocol error.");

					WaitRemaining();
				}
			}
		}

		/// <summary>
		/// Groups the attributes list into LDAP attribute records. An entry with a non-empty name
		/// starts a new record, and entries with an empty name add values to the one before. For
		/// example, (cn,a), ("",b), (sn,c) gives cn {a,b} and sn {c}. The loop runs one step past
		/// the end to flush the last record.
		/// </summary>
		private BerCodec BuildChanges(bool aa)
		{
			BerCodec ae = new BerCodec(); // changes
			BerCodec af = null; // record
			BerCodec ag = null; // values
			int ah = -1; // operation

			for (int ai = 0; ai <= ThrowPendingErrors(); ai++)
			{
				if (ai == ThrowPendingErrors() || EncodeStream.GetStringLength<string>(GetAttribute(ai).GetOsMajorVersion(), 162, 149) > 0)
				{
					if (ag != null)
					{
						ag.BeginSet();
						af.WriteNestedReader(ag); // values
						af.BeginSequence();

						// Modify wraps each record with its ENUMERATED operation (tag 0x0a) from
						// GetModOp. For add, ah stays -1, so the record is written bare.
						if (ah != -1)
						{
							BerCodec record = new BerCodec();
							record.WriteIntegerWithTag(ah, 0x0a);
							record.WriteNestedReader(af); // record
							record.BeginSequence();
							ae.WriteNestedReader(record);
						}
						else
						{
							ae.WriteNestedReader(af);
						}
					}

					af = new BerCodec();
					ag = new BerCodec();

					if (ai < ThrowPendingErrors())
					{
						af.WriteOctetString(EncodeText(GetAttribute(ai).GetOsMajorVersion())); // attribute description
						ah = aa ? GetAttribute(ai).GetModOp() : -1; // operation
					}
				}

				if (ai < ThrowPendingErrors())
				{
					byte[] value = GetAttribute(ai).GetRawBytes();
					// In a modify with operation 1 (delete), null or empty values are skipped, so
					// the value set can be empty, which removes the whole attribute.
					if (currentOperation != OpModify || ah != 1 || (value != null && value.Length > 0))
					{
						ag.WriteOctetString(value);
					}
				}
			}

			ae.BeginSequence();

			return ae;
		}

		/// <summary>
		/// Returns the first RDN of a DN: everything up to '=', then characters until the first
		/// comma outside double quotes. For example, "cn=Bob,ou=People" gives "cn=Bob", and a
		/// quoted comma such as in cn="A, B" is kept. An empty input returns "".
		/// </summary>
		private string GetFirstRdn(string aa)
		{
			string at = "";

			bool au = true;
			bool av = false;

			for (int aw = 0; aw < aa.Length; aw++)
			{
				char ax = DotStuffedReader.CharAt<string>(aa, aw, '\u001E', SaslInProgressCode);

				if (au)
				{
					if (ax == '=')
						au = false;

					at = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(at, ax, 45, 32);
				}
				else if (av)
				{
					if (ax == '"')
						av = false;

					at = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(at, ax, 718, 707);
				}
				else if (ax == '"')
				{
					av = true;
					at = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(at, ax, 548, 553);
				}
				else if (ax == ',')
				{
					au = true;
					break;
				}
				else
				{
					at = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(at, ax, 923, 918);
				}
			}
			return at;
		}

		/// <summary>
		/// Replaces the attributes list with one search entry's attributes. Each attribute's first
		/// value is stored with its name, and every further value with an empty name, which is the
		/// layout BuildChanges groups back together. An attribute with no values gets empty bytes.
		/// Once maxAttributes entries are stored, the remaining values are dropped.
		/// </summary>
		private void ReadEntryAttributes(BerCodec aa)
		{
			// reset attributes list
			this.attributes = new ElementList();

			for (int aw = 0; ; aw++)
			{
				BerCodec ax = aa.ReadNestedOrNull(aw, 0x01bf) as BerCodec;
				if (ax == null)
				{
					break;
				}
				BerCodec ay = (BerCodec)ax.ReadNestedAt(1); // attribute values
				byte[] taz = SessionBase.emptyBytes;
				try
				{
					taz = ay.ReadBytesAt(0); // first value
				}
				catch (ConnectionException)
				{
				}
				if (maxAttributes == -1 || attributes.GetCount() < maxAttributes)
				{
					SessionHandler.CollectState<ArrayList, object>(this.attributes, new EncodedValue(this, DecodeText(ax.ReadBytesAt(0)), taz, 0), 345, 316);
				}
				// The index starts at 1 because the first value has already been stored with the
				// attribute name; the loop ends when ReadBytesOrNull returns null.
				for (int ba = 1; ; )
				{
					byte[] bb = ay.ReadBytesOrNull(ba++, 0x01bf) as byte[];

					if (bb == null)
					{
						break;
					}
					if (maxAttributes == -1 || attributes.GetCount() < maxAttributes)
					{
						SessionHandler.CollectState<ArrayList, object>(this.attributes, new EncodedValue(this, "", bb, 0), 302, 331);
					}
				}
			}
		}

		/// <summary>
		/// Throws code 202 through CheckAttributeIndex for any index outside 0 to count-1.
		/// </summary>
		public EncodedValue GetAttribute(int aa)
		{
			CheckAttributeIndex(aa);

			return (EncodedValue)this.attributes.GetAt(aa);
		}

		internal void CheckAttributeIndex(int aa)
		{
			if (aa < 0 || aa >= this.attributes.GetCount())
			{
				throw new ConnectionException(202, "Invalid LDAPAttributeIndex.");
			}
		}

		/// <summary>
		/// Returns the list object itself, so changes made by the caller affect the next request.
		/// </summary>
		public ElementList GetSignatureAlgorithm()
		{
			return this.attributes;
		}

		/// <summary>
		/// Returns the size of the attributes list; WriteRequest and BuildChanges use it as their
		/// loop bound.
		/// </summary>
		public int ThrowPendingErrors()
		{
			return this.attributes.GetCount();
		}

		/// <summary>
		/// Negative counts throw code 202; other values are passed to TrimTo.
		/// </summary>
		private void SetAttributeCount(int aa)
		{
			if (aa < 0)
			{
				throw new ConnectionException(202, "Invalid LDAPAttributeCount.");
			}
			this.attributes.TrimTo(aa);
		}

		/// <summary>
		/// SetSource(this) links the value to this connection before it is added to the list.
		/// </summary>
		public void AddAttribute(EncodedValue aa)
		{
			aa.SetSource(this);
			SessionHandler.CollectState<ArrayList, object>(this.attributes, aa, ContextTag0, 229);
		}

		public void RemoveAttribute(int aa)
		{
			this.attributes.RemoveAtIndex(aa);
		}

		public TextValue GetReferral(int aa)
		{
			CheckReferralIndex(aa);
			return (TextValue)referrals.GetAt(aa);
		}

		/// <summary>
		/// Throws code 202 for an out-of-range index. A null slot gets a new TextValue inserted at
		/// that index, so that GetReferral returns an object rather than null.
		/// </summary>
		internal void CheckReferralIndex(int aa)
		{
			if (aa < 0 || aa >= referrals.GetCount())
			{
				throw new ConnectionException(202, "Invalid LDAPReferenceIndex.");
			}
			if (referrals.GetAt(aa) == null)
			{
				referrals.InsertBefore(new TextValue(), aa);
			}
		}

		public ElementList GetResponseText()
		{
			return referrals;
		}

		public int GetHashAlgorithm()
		{
			return referrals.GetCount();
		}

		public string GetBindDn()
		{
			return bindDn;
		}

		/// <summary>
		/// Null is stored as "". Besides the bind identity, this DN is the target entry, or search
		/// base, of every request WriteRequest builds.
		/// </summary>
		public void SetBindDn(string aa)
		{
			this.bindDn = aa != null ? aa : "";
		}

		public bool GetDeleteOldRdn()
		{
			return deleteOldRdn;
		}

		public void SetDeleteOldRdn(bool aa)
		{
			deleteOldRdn = aa;
		}

		public int GetMessageCounter()
		{
			return this.FrameSize;
		}

		/// <summary>
		/// Sets the message ID that the next request will use.
		/// </summary>
		public void SetMessageCounter(int aa)
		{
			this.FrameSize = aa;
		}

		public string GetNewSuperior()
		{
			return this.newRdn;
		}

		public void SetNewSuperior(string aa)
		{
			this.newRdn = (aa != null) ? aa : "";
		}

		public string GetBindPassword()
		{
			return bindPassword;
		}

		public void SetBindPassword(string aa)
		{
			bindPassword = (aa != null) ? aa : "";
		}

		/// <summary>
		/// Modes outside 0 to 3, other than 6, fall back to 0, the simple bind. For example, 5
		/// becomes 0, while 6 and 3 are kept.
		/// </summary>
		public override void SetPhase(int aa)
		{
			if ((aa != 6) && ((aa < 0) || (aa >= 4)))
			{
				aa = 0;
			}

			base.SetPhase(aa);
		}

		/// <summary>
		/// Holds the result code of the last reply, or ProtocolErrorCode after a reply with an
		/// unknown tag.
		/// </summary>
		public int GetResultCode()
		{
			return this.FrameIndex;
		}

		public string GetErrorMessage()
		{
			return errorMessage;
		}

		public string GetMatchedDn()
		{
			return matchedDn;
		}

		public int GetDereferenceAliases()
		{
			return this.FrameLimit;
		}

		public void SetDereferenceAliases(int aa)
		{
			this.FrameLimit = aa;
		}

		public bool GetReturnValues()
		{
			return returnValues;
		}

		public void SetReturnValues(bool aa)
		{
			returnValues = aa;
		}

		public int GetProtocolVersion()
		{
			return FrameOffset;
		}

		public void SetProtocolVersion(int aa)
		{
			FrameOffset = aa;
		}

		public int GetTimeLimit()
		{
			return sizeLimit;
		}

		public void SetTimeLimit(int aa)
		{
			this.sizeLimit = aa;
		}

		public int GetSizeLimit()
		{
			return this.timeLimit;
		}

		public void SetSizeLimit(int aa)
		{
			this.timeLimit = aa;
		}

		public string GetHost()
		{
			return GetRemoteHostText();
		}

		public void SetHost(string aa)
		{
			this.SetHostText(aa);
		}

		public int GetPort()
		{
			return GetPortNumber();
		}

		public void SetPort(int aa)
		{
			this.SetPortNumber(aa);
		}

		/// <summary>
		/// Replaces both lists with controls parsed from the text. Tokens are read in pairs, a
		/// control type and then a value, and the value is decoded by MultiFormatCodec in mode 8
		/// with operation 1. A type given without a value gets empty bytes.
		/// </summary>
		public void ReadControls(string aa, ElementList ac, ElementList ad)
		{
			StringTokenizer2 ae = new StringTokenizer2(aa);

			MultiFormatCodec af = new MultiFormatCodec(null, ((SessionBase)this).syncObject);
			af.SetMode(8);

			ac.TrimTo(0);
			ad.TrimTo(0);

			while (ae.HasMoreTokens())
			{
				string controlType = ae.NextToken();

				byte[] value = SessionBase.emptyBytes;
				if (ae.HasMoreTokens())
				{
					af.SetOutputBytes(EncodingHelper.EncodePlatformText(ae.NextToken()));
					af.RunOperation(1);
					value = af.GetInputBytes();
				}
				ac.AddItem(EncodingHelper.EncodePlatformText(controlType));
				ad.AddItem(value);
			}
		}

		/// <summary>
		/// Writes each control as its type, a space, and its value encoded by MultiFormatCodec in
		/// mode 8 with operation 2; an empty encoding is written as "-".
		/// </summary>
		public string ControlsToString(ElementList aa, ElementList ac)
		{
			TextBuffer3 ad = new TextBuffer3();

			MultiFormatCodec ae = new MultiFormatCodec(null, ((SessionBase)this).syncObject);
			ae.SetMode(8);

			for (int af = 0; af < aa.GetCount(); af++)
			{
				ae.SetInputBytes((byte[])ac.GetAt(af));
				ae.RunOperation(2);
				string str = EncodingHelper.DecodePlatformText((byte[])aa.GetAt(af));
				ad.AppendString(str);
				ad.AppendChar(' ');
				byte[] arr = ae.GetOutputBytes();
				string encodedValue = (arr.Length > 0) ? EncodingHelper.DecodePlatformText(arr) : "-";
				ad.AppendString(encodedValue);
			}

			return ad.ToText();
		}

		public string GetServicePrincipal()
		{
			return this.sortAttributes;
		}

		/// <summary>
		/// Builds the sort control from space-separated keys. A leading "-" sets the reverse flag,
		/// and "/rule" supplies an ordering rule. For example, "-cn/caseExactMatch sn" gives cn
		/// with that rule reversed, then sn in normal order. An empty string leaves sortControl
		/// empty, so no sort control is sent.
		/// </summary>
		public void SetServicePrincipal(string aa)
		{
			this.sortControl = new BerCodec();
			this.sortAttributes = EncodingHelper.NullToEmptyString(aa);

			if (EncodeStream.GetStringLength<string>(this.sortAttributes, 540, 555) == 0)
				return;

			StringTokenizer2 bha = new StringTokenizer2(EncodingHelper.NullToEmptyString(this.sortAttributes));
			BerCodec bhb = new BerCodec();
			while (bha.HasMoreTokens())
			{
				string bhc = null;
				string bhd = bha.NextToken();
				bool bhe = TextHelper2.Matches<string, string>(bhd, "-", 0x0087, 0x00bf);
				if (bhe)
				{
					bhd = EncodingHelper.SubstringFrom(bhd, 1);
				}
				int bhf = ConnectionHandlerBase2.FindTextIndex<string, string>(bhd, "/", 0x007a, 18);
				if (bhf != -1)
				{
					bhc = EncodingHelper.SubstringFrom(bhd, bhf + 1);
					bhd = EncodingHelper.Substring(bhd, 0, bhf);
				}

				BerCodec bhg = new BerCodec();
				bhg.WriteOctetString(timeoutWaiter.EncodeString(bhd));

				if (bhc != null)
					bhg.WriteBytesTagged(timeoutWaiter.EncodeString(bhc), ContextTag0);

				// The reverse flag is written for every key, tagged [1], even when it is false.
				bhg.WriteBooleanTagged(bhe, ContextTag1);

				bhg.BeginSequence();
				bhb.WriteNestedReader(bhg);
			}

			bhb.BeginSequence();

			// The control is a sequence of type, criticality false, and the key list encoded as an
			// OCTET STRING.
			this.sortControl.WriteOctetString(SortOid);
			this.sortControl.WriteBoolean(false);
			this.sortControl.WriteOctetString(bhb.GetEncodedBytes());
			this.sortControl.BeginSequence();
		}

		/// <summary>
		/// Rebuilds the paged control from the page size and the current cookie, for example {100,
		/// cookie from the last page}. A page size of 0 leaves it empty, which turns paging off.
		/// </summary>
		internal void BuildPagedResultsControl()
		{
			this.pagedControl = new BerCodec();
			if (Generation != 0)
			{
				BerCodec bhi = new BerCodec();
				bhi.WriteInteger(Generation);
				bhi.WriteOctetString(pagedCookie);
				bhi.BeginSequence();

				this.pagedControl.WriteOctetString(PagedResultsOid);
				this.pagedControl.WriteBoolean(false);
				this.pagedControl.WriteOctetString(bhi.GetEncodedBytes());
				this.pagedControl.BeginSequence();
			}
		}

		public int GetPageSize()
		{
			return Generation;
		}

		/// <summary>
		/// Clearing the cookie means the new page size starts again from the first page.
		/// </summary>
		public void SetPageSize(int aa)
		{
			Generation = aa;
			pagedCookie = SessionBase.emptyBytes;

			BuildPagedResultsControl();
		}

		/// <summary>
		/// Supplies the text when the server's diagnostic message is empty. Codes not listed here
		/// give "".
		/// </summary>
		internal static string ResultCodeToText(int aa)
		{
			switch (aa)
			{
				case 0:
					return "[ok]";
				case 1:
					return "[operations error]";
				case 2:
					return "[protocol error]";
				case 3:
					return "[time limit exceeded]";
				case 4:
					return "[size limit exceeded]";
				case 5:
					return "[false]";
				case 6:
					return "[true]";
				case 7:
					return "[auth method not supported]";
				case 8:
					return "[strong auth required]";
				case 16:
					return "[no such attribute]";
				case 17:
					return "[undefined attribute type]";
				case 18:
					return "[inappropriate matching]";
				case 19:
					return "[constraint violation]";
				case 20:
					return "[attribute or value exists]";
				case 21:
					return "[invalid attribute syntax]";
				case 32:
					return "[no such object]";
				case 33:
					return "[alias problem]";
				case 34:
					return "[invalid dn syntax]";
				case 35:
					return "[is leaf]";
				case 36:
					return "[alias dereferencing problem]";
				case 48:
					return "[inappropriate authentication]";
				case 49:
					return "[invalid credentials]";
				case 50:
					return "[insufficient access rights]";
				case 51:
					return "[busy]";
				case 52:
					return "[unavailable]";
				case 53:
					return "[unwilling to perform]";
				case 54:
					return "[loop detect]";
				case 64:
					return "[naming violation]";
				case 65:
					return "[object class violation]";
				case 66:
					return "[not allowed on non leaf]";
				case 67:
					return "[not allowed on rdn]";
				case 68:
					return "[entry already exists]";
				case 69:
					return "[object class mods prohibited]";
				case 80:
					return "[other]";
				default:
					return "";
			}
		}

		/// <summary>
		/// Reads controls until ReadNestedAt throws. The value is at index 1, or at index 2 when
		/// the element at index 1 has tag 1, the BOOLEAN criticality. A failure while handling one
		/// control is ignored, and reading moves on to the next.
		/// </summary>
		internal void ReadResponseControls(BerCodec aa)
		{
			object controlValue = null;

			for (int ag = 0; ; ag++)
			{
				byte[] controlType;
				byte[] rawValue;
				try
				{
					BerCodec control = (BerCodec)aa.ReadNestedAt(ag); // control sequence
					controlType = control.ReadBytesAt(0);
					int valueIndex = 1;
					try
					{
						controlValue = control.ReadNestedAt(valueIndex);
					}
					catch (ConnectionException)
					{
					}

					// skip the criticality flag if present
					if (controlValue is BerCodec && ((BerCodec)controlValue).GetDepth() == 1)
					{
						try
						{
							controlValue = control.ReadNestedAt(valueIndex = valueIndex + 1);
						}
						catch (ConnectionException)
						{
						}
					}

					rawValue = controlValue is BerCodec ? control.ReadBytesAt(valueIndex) : SessionBase.emptyBytes;
				}
				catch (ConnectionException)
				{
					return;
				}

				try
				{
					// The paged-results cookie is always kept. If this connection requested
					// paging, the control is handled internally and not added to the response
					// lists.
					if (ByteBuffer5.ContentEquals(controlType, PagedResultsOid))
					{
						// paged results: keep the cookie for the next page
						((BerCodec)controlValue).TruncateToValue();
						pagedCookie = ((BerCodec)controlValue).ReadBytesAt(1);
						if (pagedControl.GetDepth() != 0)
							continue;
					}
					responseControlTypes.AddItem(controlType);
					responseControlValues.AddItem(rawValue);
				}
				catch (ConnectionException)
				{
				}
			}
		}

		/// <summary>
		/// Replaces the referral list with the URLs read until ReadBytesAt throws. For search
		/// references, each URL is also reported with the message ID.
		/// </summary>
		private void ReadReferrals(int aa, BerCodec ac, int ad)
		{
			try
			{
				ListClearer.ClearList<ArrayList>(referrals, '\u008D', '\u00de');
				for (int av = 0; ; av++)
				{
					string ax = DecodeText(ac.ReadBytesAt(av));
					SessionHandler.CollectState<ArrayList, object>(referrals, new TextValue(ax), 366, 267);

					if (aa == SearchReferenceTag)
					{
						NotifyProgress(ad, ax);
						if (notifyReferrals)
							NotifyLog(ad, ax);
					}
				}
			}
			catch (ConnectionException)
			{
			}
		}

		/// <summary>
		/// Protocol versions below 3 use DecodeBytesToText; version 3 and above use
		/// DecodeAsciiText. EncodeText makes the same split.
		/// </summary>
		private string DecodeText(byte[] aa)
		{
			if (protocolVersion < 3)
			{
				return EncodingHelper.DecodeBytesToText(aa);
			}
			return EncodingHelper.DecodeAsciiText(aa);
		}

		private byte[] EncodeText(string aa)
		{
			if (protocolVersion < 3)
			{
				return EncodingHelper.EncodeDefault(aa);
			}
			return EncodingHelper.EncodeAsciiText(aa);
		}

		public bool GetIncludeFriendlyGuid()
		{
			return this.includeFriendlyGuid;
		}

		public void SetIncludeFriendlyGuid(bool aa)
		{
			this.includeFriendlyGuid = aa;
		}

		public bool GetIncludeFriendlySid()
		{
			return includeFriendlySid;
		}

		public void SetIncludeFriendlySid(bool aa)
		{
			includeFriendlySid = aa;
		}

		/// <summary>
		/// Appends the new bytes, then parses whole messages while data remains and acceptance is
		/// on. The first switch handles the protocolOp, and the second switch handles the message's
		/// response controls and search paging.
		/// </summary>
		public override void OnDataReceived(byte[] aa, bool ac)
		{
			receiveBuffer.AppendBytes(aa);

			try
			{
				while (receiveBuffer.HasMoreData())
				{
					// While GetAcceptingData() is false, received bytes stay buffered and are processed on a
					// later call.
					if (!GetAcceptingData())
					{
						return;
					}

					BerCodec ad = (BerCodec)receiveBuffer.ReadOptionalNested();
					int ae = ad.ReadIntegerAt(0); // messageID

					// a message for another request than the awaited one stops processing
					if (ignoreUnidentifiedPackets && timeoutTimer != null && (timeoutTimer.Value != ae || timeoutTimer.IsSet))
					{
						return;
					}

					BerCodec af = (BerCodec)ad.ReadNestedAt(1); // protocolOp
					int ah = af.GetDepth();

					switch (ah)
					{
						case BindResponseTag:
						case SearchDoneTag:
						case ModifyResponseTag:
						case AddResponseTag:
						case DeleteResponseTag:
						case ModifyDnResponseTag:
						case CompareResponseTag:
							// Every result-bearing reply has resultCode, matchedDN and
							// diagnosticMessage at indexes 0 to 2.
							FrameIndex = af.ReadIntegerAt(0); // resultCode
							matchedDn = DecodeText(af.ReadBytesAt(1)); // matchedDN
							errorMessage = DecodeText(af.ReadBytesAt(2)); // diagnosticMessage

							if (EncodeStream.GetStringLength<string>(errorMessage, 416, 407) == 0)
							{
								errorMessage = ResultCodeToText(FrameIndex);
							}

							if (FrameIndex == SaslInProgressCode)
							{
								// Result 14 stores the server's credentials and releases the wait,
								// so the bind loop in PerformOperation can send the next step.
								saslCredentials = af.ReadBytesAt(3); // server SASL credentials for the next bind step
								if (timeoutTimer != null)
									timeoutTimer.IsSet = true;
							}
							else
							{
								try
								{
									// The referral field is optional. When it is missing, the
									// exception is ignored; passing SearchDoneTag keeps the URLs
									// from being reported one by one.
									ReadReferrals(SearchDoneTag, (BerCodec)af.ReadNestedAt(3), ae); // referrals
								}
								catch (Exception)
								{
								}

								// Search-done completion happens in the second switch, because it
								// may lead to another page instead of finishing.
								if (ah != SearchDoneTag)
								{
									NotifyResultCode(ae, matchedDn, FrameIndex, errorMessage);
									referrals = new ElementList();
									if (timeoutTimer != null)
										timeoutTimer.IsSet = true;
								}
							}
							break;

						case SearchReferenceTag:
							ReadReferrals(SearchReferenceTag, af, ae);
							break;

						case SearchEntryTag:
							// A search entry puts its DN in matchedDn, replaces the attributes
							// list and reports the DN. It does not release the wait, because the
							// search is not finished yet.
							matchedDn = DecodeText(af.ReadBytesAt(0));
							BerCodec tx = (BerCodec)af.ReadNestedAt(1);
							ReadEntryAttributes(tx);
							NotifyLog(ae, matchedDn);
							break;

						case ExtendedResponseTag:
							FrameIndex = af.ReadIntegerAt(0); // resultCode
							matchedDn = DecodeText(af.ReadBytesAt(1)); // matchedDN
							errorMessage = DecodeText(af.ReadBytesAt(2)); // diagnosticMessage

							if (EncodeStream.GetStringLength<string>(errorMessage, 885, 834) == 0)
							{
								errorMessage = ResultCodeToText(FrameIndex);
							}

							try
							{
								// The response name and value at indexes 3 and 4 are optional, and
								// a missing one becomes empty bytes.
								extendedName = af.ReadBytesAt(3); // response name
							}
							catch (ConnectionException)
							{
								extendedName = SessionBase.emptyBytes;
							}

							try
							{
								extendedValue = af.ReadBytesAt(4); // response value
							}
							catch (ConnectionException)
							{
								extendedValue = SessionBase.emptyBytes;
							}

							// A StartTLS reply with a different name or a non-zero result records
							// an error. On success the TLS handshake starts and the state moves to
							// Done. The name and value are cleared in every case so they do not
							// carry over to later calls.
							if (startTlsState == StartTlsPending)
							{
								// STARTTLS response
								if (extendedName.Length != 0 && !ByteBuffer5.ContentEquals(extendedName, StartTlsOid))
								{
									SetError(new ConnectionException(ProtocolErrorCode, "Protocol error."));
								}
								else if (FrameIndex != 0)
								{
									SetError(new ConnectionException(ProtocolErrorCode, Asn1BitString.JoinValues<object, object, object>("Cannot establish secure connection. Server error code [", FrameIndex, "]", 555, 587) as string));
								}
								else
								{
									BeginSsl(); // TLS handshake
									startTlsState = StartTlsDone;
								}
								this.extendedValue = SessionBase.emptyBytes;
								this.extendedName = SessionBase.emptyBytes;
							}
							else
							{
								NotifyBindComplete(ae, matchedDn, FrameIndex, errorMessage, timeoutWaiter.DecodeBytes(extendedName), extendedValue);
							}
							if (timeoutTimer != null)
								timeoutTimer.IsSet = true;
							break;

						default:
							// An unknown reply tag sets the result to ProtocolErrorCode, records
							// the error and reports it.
							FrameIndex = ProtocolErrorCode;
							errorMessage = Asn1BitString.JoinValues<object, object, object>("unknown response type: ", af.GetDepth(), ".", 281, 377) as string;
							SetError(new ConnectionException(ProtocolErrorCode, PathAndCryptoSupport.JoinPaths<string, string>("LDAP protocol error. ", errorMessage, 320, 359) as string));
							ReportResult(((SessionBase)this).lastError);
							break;
					}

					switch (ah)
					{
						case BindResponseTag:
						case ModifyResponseTag:
						case AddResponseTag:
						case DeleteResponseTag:
						case ModifyDnResponseTag:
						case CompareResponseTag:
							try
							{
								// Response controls sit at index 2 of the LDAPMessage and are
								// optional.
								ReadResponseControls((BerCodec)ad.ReadNestedAt(2));
							}
							catch (ConnectionException)
							{
							}
							break;

						case SearchDoneTag:
							// The cookie is cleared first, so a non-empty cookie afterwards means
							// this page's reply carried a continuation.
							this.pagedCookie = SessionBase.emptyBytes;
							try
							{
								ReadResponseControls((BerCodec)ad.ReadNestedAt(2));
							}
							catch (ConnectionException)
							{
							}

							if (this.pagedCookie.Length > 0)
							{
								// The handler can set the single flag in this array to true to
								// stop paging after the current page.
								bool[] abl = new bool[1];

								this.NotifyAttributes(ae, matchedDn, FrameIndex, errorMessage, abl);
								if (pagedControl.GetDepth() != 0 && !abl[0])
								{
									// request the next page
									BuildPagedResultsControl();

									try
									{
										repeatSearch = true;
										WriteRequest(OpSearch, null);
									}
									finally
									{
										repeatSearch = false;
									}
								}
								else
								{
									if (timeoutTimer != null)
										timeoutTimer.IsSet = true;
								}
							}
							else
							{
								// The last page or an unpaged search: report the result, rebuild
								// the paged control with an empty cookie, clear referrals and
								// release the wait.
								NotifyOperation(ae, matchedDn, FrameIndex, errorMessage);
								BuildPagedResultsControl();
								referrals = new ElementList();
								if (timeoutTimer != null)
									timeoutTimer.IsSet = true;
							}
							break;
					}
				}
			}
			catch (ConnectionException ex)
			{
				// A parse failure is reported and ends the loop for this call.
				this.ReportResult(ex);
			}

			// Removes the consumed bytes from receiveBuffer.
			receiveBuffer.CompactBuffer();
		}

		/// <summary>
		/// This method and the ones after it forward to eventSink under the dispatcher's own method
		/// names, and do nothing when no sink is set.
		/// </summary>
		public override void OnError(int aa, string ac)
		{
			if (eventSink != null)
				eventSink.NotifyBindResult(aa, ac);
		}

		public override void OnMessageReceived(string aa, int ac, string ad, string ae)
		{
			if (eventSink != null)
				eventSink.NotifySearchEntry(aa, ac, ad);
		}

		public override void OnClosed(int aa, string ac)
		{
			if (eventSink != null)
				eventSink.NotifyModify(aa, ac);
		}

		public override void OnResult(int aa, string ac)
		{
			if (eventSink != null)
				eventSink.NotifyAdd(aa, ac);
		}

		/// <summary>
		/// Virtual, so a subclass can handle these events itself instead of forwarding them to
		/// eventSink.
		/// </summary>
		public virtual void NotifyResultCode(int aa, string ac, int ad, string ae)
		{
			if (eventSink != null)
				eventSink.NotifyDelete(aa, ac, ad, ae);
		}

		public virtual void NotifyLog(int aa, string ac)
		{
			if (eventSink != null)
				eventSink.NotifyExtended(aa, ac);
		}

		public virtual void NotifyProgress(int aa, string ac)
		{
			if (eventSink != null)
				eventSink.NotifyAbandon(aa, ac);
		}

		public virtual void NotifyOperation(int aa, string ac, int ad, string ae)
		{
			if (eventSink != null)
				eventSink.NotifyRename(aa, ac, ad, ae);
		}

		public virtual void NotifyAttributes(int aa, string ac, int ad, string ae, bool[] af)
		{
			if (eventSink != null)
				eventSink.NotifyCompare(aa, ac, ad, ae, af);
		}

		public virtual void NotifyBindComplete(int aa, string ac, int ad, string ae, string af, byte[] ag)
		{
			if (eventSink != null)
				eventSink.NotifyControlResult(aa, ac, ad, ae, af, ag);
		}

		/// <summary>
		/// Stored as bytes so they can be written straight into controls and requests, and compared
		/// with ByteBuffer5.ContentEquals against names in replies.
		/// </summary>
		private static byte[] PagedResultsOid = EncodingHelper.EncodePlatformText("1.2.840.113556.1.4.319");
		private static byte[] SortOid = EncodingHelper.EncodePlatformText("1.2.840.113556.1.4.473");
		private static byte[] StartTlsOid = EncodingHelper.EncodePlatformText("1.3.6.1.4.1.1466.20037");
	}
}
