/*
 * Wraps the Windows Remote Access Service API to dial, hang up, abort, save and delete phonebook
 * entries, and to list entries, active connections and devices. Configuration arrives as named
 * options through ApplyConfigProperty and through typed setters. These fill private fields, a
 * shared runtime settings object and a RASENTRY structure. Every operation goes through RunAction
 * into PerformAction, which refuses to start while another action is marked in progress, except
 * for an abort; it runs one native call sequence and then clears the in-progress mark and raises
 * any pending error in its finally block. During a non-interactive dial, native progress arrives
 * through OnRasCallback, which shares the dial handle and stop flags with the polling loop in
 * PerformAction. Results and progress reach an optional listener through the Notify methods, which
 * stay silent once an error is recorded.
 */
namespace QuadeRix {
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Diagnostics;
    using System.Data.Common;
    using System.Data.SqlClient;
    using System.Data.Odbc;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Principal;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Threading;
    using System.Xml.Schema;

    using MelmeTro;
    using RasApi = nsoftware.Sys.Internal.Public;

    /// <summary>
    /// One instance drives at most one RAS action at a time. The in-progress check in PerformAction
    /// throws BusyCode for any overlapping call other than an abort.
    /// </summary>
    internal sealed class RasDialer : ExpectSession {
        /// <summary>
        /// Codes this class puts into ConnectionException: BusyCode for a refused overlapping
        /// action, EntryExistsCode when SaveEntry finds the entry and overriding is off, and
        /// DialErrorCode for failures reported through the dial callback.
        /// </summary>
        public const int BusyCode = 143;
        public const int EntryExistsCode = 302;
        public const int DialErrorCode = 303;

        /// <summary>
        /// Action codes select a branch of the switch in PerformAction. The public wrappers below
        /// pass them in through RunAction.
        /// </summary>
        private const int ActionEditEntry = 6;
        private const int ActionAbort = 0;
        private const int ActionDial = 1;
        private const int ActionHangUp = 2;
        private const int ActionListEntries = 3;
        private const int ActionListConnections = 4;
        private const int ActionListDevices = 5;
        private const int ActionSaveEntry = 6;
        private const int ActionDeleteEntry = 7;

        public const int StateIdle12 = 0;
        public const int StateDialing = 1;
        public const int StateConnecting = 2;
        public const int StateConnected = 3;
        public const int StateDisconnecting = 4;

        /// <summary>
        /// OnRasCallback ignores any callback whose message argument differs from this value.
        /// </summary>
        internal const int RasCallbackMagic = 52429;

        /// <summary>
        /// Dial and save settings. The setters store an empty string instead of null, and
        /// InternalReset sets each of them back to empty.
        /// </summary>
        private string phoneNumber;
        private string password;
        private string entryName;
        /// <summary>
        /// Kept in the range 0 to 4 by SetVpnType. GetVpnTypeCode maps it to the value SaveEntry
        /// writes for VPN entries.
        /// </summary>
        private int vpnType;
        /// <summary>
        /// Handle of the last completed dial. HangUp uses it and zeroes it afterwards.
        /// </summary>
        private IntPtr connectionHandle;
        /// <summary>
        /// Handle of the dial in progress. The abort branch, the dial callback and the error
        /// handler hang it up and zero it.
        /// </summary>
        private IntPtr dialHandle;
        /// <summary>
        /// Bit mask built by SelectDialOption. When it is nonzero, Dial sends it with bit 1 added
        /// as the dial extensions.
        /// </summary>
        private uint dialOptions;
        /// <summary>
        /// When true, Dial shows the system dial dialog instead of calling RasDial. DialInteractive
        /// sets it for one call only.
        /// </summary>
        private bool interactive;
        /// <summary>
        /// Lets SaveEntry overwrite an entry that already exists instead of throwing
        /// EntryExistsCode.
        /// </summary>
        private bool allowEntryOverride;
        /// <summary>
        /// Adds bit 16 to the entry options that ComputeEntryOptions builds.
        /// </summary>
        private bool useRemoteDefaultGateway;
        /// <summary>
        /// Entry properties edited by the option setters and written by SaveEntry. LoadEntry
        /// replaces it with the stored entry.
        /// </summary>
        private RasApi.RASENTRY entry;
        /// <summary>
        /// Gates all WriteDebug output.
        /// </summary>
        private bool outputDebug;
        /// <summary>
        /// In this class, q is set to 1 for a dial and back to 0 after each action, and w holds the
        /// dial callback. X and idc end the dial wait loop, and n holds the native device-info
        /// block. U, D and p feed the dial domain, callback number and user name, and f is the
        /// phonebook path.
        /// </summary>
        private MelmeTro.includes.idocPortSettingsForm_rst.SettingsStore runtime;

        /// <summary>
        /// Add and remove are synchronized and combine the handler into runtime.w. That is the same
        /// delegate InternalReset creates from OnRasCallback and Dial passes to RasDial, and
        /// keeping it in a field keeps it reachable while native code may call it.
        /// </summary>
        private event RasApi.RasDialFunc RasDialCallback
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                runtime.w = (RasApi.RasDialFunc)SubjectAltName.CombineDelegates<Delegate, Delegate>(runtime.w, value, 665, 764);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                runtime.w = (RasApi.RasDialFunc)SubjectPublicKeyInfo.RemoveDelegate<Delegate, Delegate>(runtime.w, value, '̺', '͖');
            }
        }

		/// <summary>
		/// Sets every field to a neutral value and keeps the listener only if it implements
		/// IErrorReporter. InternalReset then replaces the string fields with empty strings, sets
		/// dialOptions to 1 and installs the dial callback.
		/// </summary>
		internal RasDialer(object listener, object config) : base(config) {
			runtime = new MelmeTro.includes.idocPortSettingsForm_rst.SettingsStore();
			runtime.q = 0;
			phoneNumber = null;
			runtime.U = null;
			password = null;
			runtime.f = null;
			entryName = null;
			runtime.D = null;
			runtime.p = null;
			vpnType = 0;
			connectionHandle = IntPtr.Zero;
			dialHandle = IntPtr.Zero;
			runtime.n = IntPtr.Zero;
			dialOptions = 0;
			runtime.V = null;
			interactive = false;
			runtime.w = null;
			runtime.idc = false;
			runtime.X = true;
			allowEntryOverride = false;
			runtime.s = false;
			useRemoteDefaultGateway = true;
			entry = null;
			runtime.o = 0;
			runtime.y = null;
			outputDebug = false;
			// Without an IErrorReporter listener, runtime.y stays null and every Notify method
			// does nothing.
			if (listener is IErrorReporter) { runtime.y = (IErrorReporter)listener; }
			// Must run after the assignments above, since it overwrites several of them and
			// creates the RASENTRY.
			InternalReset();
		}

		/// <summary>
		/// Reads or toggles one bit of dialOptions. A value request returns whether all bits of
		/// flag are set; otherwise the option's boolean sets or clears them. Example: with
		/// dialOptions 1, setting PausedStates true gives 1 | 2 = 3, and setting it false again
		/// gives 3 &amp; ~2 = 1.
		/// </summary>
		private string SelectDialOption(OptionSet option, uint flag) {
			string text = "";
			if (option.IsValueRequest()) {
				text = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(text, (dialOptions & flag) == flag, 691, SessionBase.CodeAborted);
			} else if (option.AsBool()) {
				dialOptions = dialOptions | flag;
			} else {
				dialOptions = dialOptions & ~flag;
			}
			return text;
		}

		/// <summary>
		/// Each branch either answers a value request with the current setting as text, or applies
		/// the new value and falls through to return an empty string. Option names not handled here
		/// go to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(OptionSet option) {
			if (option.Is("InteractiveDial")) {
				if (option.IsValueRequest()) {
					return PathAndCryptoSupport.JoinPaths<string, string>("", interactive ? "True" : "False", 979, 1012);
				}
				// InteractiveDial sets the default for Dial; DialInteractive overrides it for one
				// call.
				interactive = option.AsBool();
			} else if (option.Is("VPNType")) {
				if (option.IsValueRequest()) {
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetVpnType(), 675, 686);
				}
				// VPNType goes through SetVpnType, so out-of-range numbers become 0.
				SetVpnType(option.AsInt());
			} else if (option.Is("AllowEntryOverride")) {
				if (option.IsValueRequest()) {
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", allowEntryOverride, 625, 636);
				}
				allowEntryOverride = option.AsBool();
			} else if (option.Is("UseCountryAndAreaCodes")) {
				// Without a loaded entry, entry-backed options report defaults and ignore writes.
				if (entry == null) {
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", false, 766, 755);
				}
				if (option.IsValueRequest()) {
					// Bit 1 of dwfOptions holds this setting. The mask & -2 clears only that bit;
					// for example, 5 & -2 gives 4.
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (entry.dwfOptions & 1) != 0, 64, 77);
				}
				if (option.AsBool()) {
					ConnectionWrapper6.SetEntryOptions<RasApi.RASENTRY>(entry, entry.dwfOptions | 1, 'ϰ', 'Ͼ');
				} else {
					ConnectionWrapper6.SetEntryOptions<RasApi.RASENTRY>(entry, entry.dwfOptions & -2, 'ǔ', 'ǚ');
				}
			} else if (option.Is("CountryCode")) {
				if (entry == null) { return ""; }
				if (option.IsValueRequest()) {
					// CountryCode and AreaCode read and write entry fields through helpers.
					// CountryCode takes its new value as an integer, AreaCode as text.
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", LastKeyword.ComputeHash<RasApi.RASENTRY>(entry, 'ͥ', 873), 443, 438);
				}
				RasEntryBuilder.SetRasEntryFields<RasApi.RASENTRY>(entry, option.AsInt(), 'ß', 213);
			} else if (option.Is("AreaCode")) {
				if (entry == null) { return ""; }
				if (option.IsValueRequest()) {
					return SocketConnection3.ReadEntryField<RasApi.RASENTRY>(entry, 938, 905);
				}
				DavProperty.FillEntry<string, RasApi.RASENTRY>(entry, option.AsString(), 962, 927);
			} else if (option.Is("OverrideEntrySetting")) {
				if (option.IsValueRequest()) {
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", runtime.s, 214, 219);
				}
				// Dial reads runtime.s: when it is true, non-empty configured number, callback,
				// login, password and domain replace what the phonebook supplies.
				runtime.s = option.AsBool();
			} else if (option.Is("UseRemoteDefaultGateway")) {
				if (option.IsValueRequest()) {
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", useRemoteDefaultGateway, 763, 758);
				}
				useRemoteDefaultGateway = option.AsBool();
			} else if (option.Is("UsePrefixSuffix")) {
				// Each of these options maps to one bit of dialOptions: 1, 2, 4, 8, 16, 32, 1024
				// and 8192, in the order listed.
				return SelectDialOption(option, 1u);
			} else if (option.Is("PausedStates")) {
				return SelectDialOption(option, 2u);
			} else if (option.Is("IgnoreModemSpeaker")) {
				return SelectDialOption(option, 4u);
			} else if (option.Is("SetModemSpeaker")) {
				return SelectDialOption(option, 8u);
			} else if (option.Is("IgnoreSoftwareCompression")) {
				return SelectDialOption(option, 16u);
			} else if (option.Is("SetSoftwareCompression")) {
				return SelectDialOption(option, 32u);
			} else if (option.Is("PauseOnScript")) {
				return SelectDialOption(option, 1024u);
			} else if (option.Is("UseCustomScripting")) {
				return SelectDialOption(option, 8192u);
			} else if (option.Is("Reset")) {
				// Clears credentials, entry name and numbers, turns interactive off, restores
				// dialOptions to 1 and creates a fresh RASENTRY. Settings such as VPNType,
				// AllowEntryOverride, OutputDebug and DeviceInfo keep their values.
				InternalReset();
			} else if (option.Is("OutputDebug")) {
				if (option.IsValueRequest()) {
					// OutputDebug answers with fixed True or False text rather than the shared
					// formatter.
					return outputDebug ? "True" : "False";
				}
				outputDebug = option.AsBool();
			} else if (option.Is("CreateEntryOptions")) {
				if (option.IsValueRequest()) {
					// Reading reports the computed mask. Writing a nonzero value makes
					// ComputeEntryOptions return that value unchanged, and writing 0 returns to
					// the computed mask.
					return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", ComputeEntryOptions(), 185, 180);
				}
				runtime.o = option.AsInt();
			} else if (option.Is("DeviceInfo")) {
				if (option.IsValueRequest()) {
					// The value is kept in runtime.V as transformed bytes and converted back to
					// text when read. SaveEntry passes the stored bytes as the entry's device
					// information.
					return (runtime.V == null) ? "" : EncodingHelper.DecodeBytesToText(EncodingHelper.ProcessWithMode(8, runtime.V));
				}
				runtime.V = EncodingHelper.TransformWithKey(8, EncodingHelper.EncodeDefault(option.AsString()));
			} else {
				return base.ApplyConfigProperty(option);
			}
			return "";
		}

		/// <summary>
		/// Returns runtime.q, which PerformAction sets to 1 during a dial and back to 0 when any
		/// admitted action finishes.
		/// </summary>
		internal int GetSigningCertificate() {
			return runtime.q;
		}

		/// <summary>
		/// Single entry point used by all the public action methods.
		/// </summary>
		internal void RunAction(int action) {
			PerformAction(action);
		}

		internal string GetPhoneNumber() {
			return phoneNumber;
		}

		/// <summary>
		/// Null becomes an empty string, so later code gets an empty string instead of null.
		/// </summary>
		internal void SetPhoneNumber(string value) {
			phoneNumber = (value != null) ? value : "";
		}

		internal string GetEncryptionType() {
			return runtime.U;
		}

		/// <summary>
		/// runtime.U is sent as the dial domain.
		/// </summary>
		internal void SetDomain(string value) {
			runtime.U = (value != null) ? value : "";
		}

		internal string GetDescription() {
			// Entry-backed getters return an empty string when no entry is present, and the
			// matching setters then do nothing.
			return (entry == null) ? "" : WorkbookReader.GetDeviceName<RasApi.RASENTRY>(entry, 'é', 244);
		}

		internal void StringToString(string value) {
			if (entry != null) {
				MelmeTro.includes.as4ProfileSettingsForm_rst.SetDeviceName<RasApi.RASENTRY, string>(entry, value, 959, 919);
			}
		}

		internal string GetAttachments() {
			return (entry == null) ? "" : ListItem.DeviceTypeOf<RasApi.RASENTRY>(entry, 777, 832);
		}

		/// <summary>
		/// Stores the device type. For the value "vpn", on an operating system whose version value
		/// read here is at least 5, it also sets dwType to 2, the type that ComputeEntryOptions and
		/// SaveEntry treat as VPN.
		/// </summary>
		internal void SetDeviceType(string value) {
			if (entry != null) {
				SharedStringTable.SetDeviceType<string, RasApi.RASENTRY>(entry, value, 'Ɉ', 588);
				if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(value, "vpn", '>', '\u0003')
					&& FieldInfoEncoder.N<System.Version>(SqlFunction.y<System.OperatingSystem>(ZipAesOutputStream.GetOperatingSystem(125, 64), 500, 397), 525, 587) >= 5) {
					entry.dwType = 2;
				}
			}
		}

		/// <summary>
		/// Formats an address field of the entry as dotted text. ComputeEntryOptions sets bit 4
		/// when this text is non-empty.
		/// </summary>
		internal string GetTimeoutValue() {
			return (entry == null) ? "" : IpToString(MelmeTro.includes.as4PortSettingsForm_rst.ReadRasEntryField<RasApi.RASENTRY>(entry, 884, 876));
		}

		/// <summary>
		/// Parses dotted text with ParseIp and writes the resulting integer into the entry.
		/// </summary>
		internal void AddSignedElementId(string value) {
			if (entry != null) {
				ReadTableCommand.ApplyRecordPatch<RasApi.RASENTRY>(entry, ParseIp(value), 'ʅ', 672);
			}
		}

		/// <summary>
		/// ComputeEntryOptions sets bit 2 when this address is non-empty. An all-zero address reads
		/// as empty.
		/// </summary>
		internal string GetServerIp() {
			return (entry == null) ? "" : IpToString(RsbItemRepeater.ArgConverter.ReadIpAddress<RasApi.RASENTRY>(entry, 285, 317));
		}

		internal void SetServerIp(string value) {
			if (entry != null) {
				ProfileManager.SetIpAddress<RasApi.RASENTRY>(entry, ParseIp(value), 'ϱ', 998);
			}
		}

		internal string GetSignatureAlgorithm() {
			return (entry == null) ? "" : ConnectionHandlerBase2.GetLocalPhoneNumber<RasApi.RASENTRY>(entry, '\u007F', 20);
		}

		internal void SetCulture(string value) {
			if (entry != null) {
				MelmeTro.PortOps.GetTransactionDetails.SetLocalPhoneNumber<RasApi.RASENTRY, string>(entry, value, 552, 'Ɏ');
			}
		}

		/// <summary>
		/// Reads another address field of the entry; an all-zero value is shown as empty.
		/// </summary>
		internal string HasValidHeader() {
			return (entry == null) ? "" : IpToString(SolviTiaion.ReadEntryValue<RasApi.RASENTRY>(entry, 155, 149));
		}

		internal void SetGatewayIp(string value) {
			if (entry != null) {
				MelmeTro.FeedOps.Random.SetWinsAddress<RasApi.RASENTRY>(entry, ParseIp(value), 533, 559);
			}
		}

		internal object GetConnectionHandle() {
			return connectionHandle;
		}

		/// <summary>
		/// The value must be a boxed IntPtr; any other type makes the unboxing cast throw.
		/// </summary>
		internal void SetConnectionHandle(object value) {
			connectionHandle = (IntPtr)value;
		}

		/// <summary>
		/// True when no action is marked in progress.
		/// </summary>
		internal bool ThrowPendingErrors() {
			return runtime.q == 0;
		}

		/// <summary>
		/// Returns the stored password exactly as it was set.
		/// </summary>
		internal string GenerateKeyParameters() {
			return password;
		}

		internal void SetPassword(string value) {
			password = (value != null) ? value : "";
		}

		/// <summary>
		/// runtime.f also serves as the phonebook path that GetPhonebookPath passes to the RAS
		/// calls on Windows NT.
		/// </summary>
		internal string GetUserName() {
			return runtime.f;
		}

		internal void SetUserName(string value) {
			runtime.f = (value != null) ? value : "";
		}

		internal int GetVpnType() {
			return vpnType;
		}

		/// <summary>
		/// Maps the VPNType setting to the value SaveEntry writes for VPN entries: 1 gives 1, 2
		/// gives 3 and 3 gives 5, while 0 and 4 give 0.
		/// </summary>
		internal int GetVpnTypeCode() {
			switch (vpnType) {
				case 1:
					return 1;
				case 2:
					return 3;
				case 3:
					return 5;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Values outside 0 to 4 are stored as 0; for example, 7 and -1 both become 0.
		/// </summary>
		internal void SetVpnType(int value) {
			vpnType = value;
			if (value < 0 || value > 4) {
				vpnType = 0;
			}
		}

		internal string GetEntryName() {
			return entryName;
		}

		/// <summary>
		/// Sets entryName, bounded by 255 in the helper calls, and loads the matching properties
		/// into entry. An empty name takes the entry name from the autodial data and reads from the
		/// default phonebook. Otherwise a probe call sizes the structure, and a fresh RASENTRY is
		/// filled only if the probe returned 0 or 603.
		/// </summary>
		internal void LoadEntry(string value) {
			entryName = (value != null) ? MonthNameProvider.SubstringOf<string>(value, 0, MathHelper.ComputeMinimum(255, EncodeStream.GetStringLength<string>(value, 812, 795), 414, 408), 477, 395) : "";
			int result;
			int entrySize;
			WriteDebug("SetPhonebookEntry:{0}", entryName);
			if (EncodeStream.GetStringLength<string>(value, 401, 422) == 0) {
				WriteDebug("value.Length = 0");
				// An empty name starts from a blank RASENTRY and uses a null phonebook path.
				entry = new RasApi.RASENTRY();
				entrySize = MelmeTro.src.installLicense_rsb.ReadStructSize<RasApi.StructBase>(entry, '̓', 803);
				RasApi.RASAUTODIALENTRY autodial = new RasApi.RASAUTODIALENTRY();
				int autodialSize = MelmeTro.src.installLicense_rsb.ReadStructSize<RasApi.StructBase>(autodial, 'ɗ', 567);
				int autodialCount = 0;
				// RasGetAutodialAddress is called with a null address, and the entry name is then
				// taken from the returned autodial structure.
				result = RasApi.Ras.RasGetAutodialAddress.Invoke(null, 0, CompressedArchive.ToNativeHandle<RasApi.StructBase>(autodial, 919, 1007), ref autodialSize, out autodialCount);
				entryName = SessionBase4.GetEntryString<RasApi.RASAUTODIALENTRY>(autodial, 705, 'ʖ');
				result = RasApi.Ras.RasGetEntryProperties.Invoke(null, entryName, CompressedArchive.ToNativeHandle<RasApi.StructBase>(entry, 490, 402), ref entrySize, 0, 0);
				// 603 is the buffer-too-small code. The call is repeated once with the size the
				// first call wrote back.
				if (result == 603) {
					result = RasApi.Ras.RasGetEntryProperties.Invoke(null, entryName, CompressedArchive.ToNativeHandle<RasApi.StructBase>(entry, 942, 982), ref entrySize, 0, 0);
				}
			} else {
				// The probe structure only discovers entrySize. When the probe returns a code
				// other than 0 or 603, the previous entry stays in place.
				RasApi.RASENTRY probe = new RasApi.RASENTRY();
				entrySize = MelmeTro.src.installLicense_rsb.ReadStructSize<RasApi.StructBase>(probe, 'ɜ', 572);
				result = RasApi.Ras.RasGetEntryProperties.Invoke(GetPhonebookPath(), entryName, CompressedArchive.ToNativeHandle<RasApi.StructBase>(probe, 164, 220), ref entrySize, 0, 0);
				WriteDebug("GetEP={0} size:{1}", result, entrySize);
				if (result == 603 || result == 0) {
					entry = new RasApi.RASENTRY();
					result = RasApi.Ras.RasGetEntryProperties.Invoke(GetPhonebookPath(), entryName, CompressedArchive.ToNativeHandle<RasApi.StructBase>(entry, 615, 543), ref entrySize, 0, 0);
					WriteDebug("1GetEP={0} size:{1}", result, entrySize);
					// A second 603 leads to one more attempt, using the size reported by the
					// previous call.
					if (result == 603) {
						result = RasApi.Ras.RasGetEntryProperties.Invoke(GetPhonebookPath(), entryName, (IntPtr)(RasApi.StructBase)entry, ref entrySize, 0, 0);
						WriteDebug("2GetEP={0} size:{1}", result, entrySize);
					}
				}
			}
		}

		internal string GetHashAlgorithm() {
			return runtime.D;
		}

		/// <summary>
		/// runtime.D is the callback number used by Dial, SaveEntry and the interactive dialog.
		/// </summary>
		internal void SetCallbackNumber(string value) {
			runtime.D = (value != null) ? value : "";
		}

		internal bool IsSupported() {
			return true;
		}

		/// <summary>
		/// runtime.p is sent as the dial user name. It is separate from runtime.f, which
		/// GetUserName returns.
		/// </summary>
		internal string GetLoginName() {
			return runtime.p;
		}

		internal void SetLoginName(string value) {
			runtime.p = (value != null) ? value : "";
		}

		/// <summary>
		/// Runs one RAS action synchronously. The guard admits a call when nothing is in progress,
		/// or an abort while a dial is marked in progress; any other overlap throws BusyCode.
		/// Native failures leave a nonzero result, which the finally block turns into lastError
		/// before raising pending errors.
		/// </summary>
		private void PerformAction(int action) {
			bool disconnected;
			int bufferSize = 0;
			int count = 0;
			int index = 0;
			int result = 0;
			RasApi.RASCONNSTATUS status = new RasApi.RASCONNSTATUS();
			bool hasPassword = false;
			RasApi.RASDIALPARAMS dialParams = new RasApi.RASDIALPARAMS();
			if (runtime.q == 0 || (runtime.q == 1 && action == ActionAbort)) {
				((SessionBase)this).lastError = null;
				// The inner try turns exceptions into the pending error and releases the dial
				// handle and native memory. The outer finally runs in every case.
				try {
					try {
						CloseSession();
						switch (action) {
							case ActionAbort : {
								// Abort acts only while a dial is marked in progress. It hangs up
								// dialHandle and polls until RasGetConnectStatus returns 6,
								// reporting each intermediate state on the way.
								if (runtime.q == 1) {
									RasApi.Ras.RasHangUp.Invoke(dialHandle);
									do {
										WaitRemaining();
										disconnected = 6 == RasApi.Ras.RasGetConnectStatus.Invoke(dialHandle, CompressedArchive.ToNativeHandle<RasApi.StructBase>(status, 404, 492));
										if (disconnected) {
											// The final state is reported as 8193 with error 0,
											// the value DescribeConnectionState names
											// "disconnected".
											NotifyState(8193, 0, "Disconnected", "OK");
										} else {
											string errorText = GetErrorMessage(CrcCheckStream.GetErrorCode<RasApi.RASCONNSTATUS>(status, 769, 'ͣ'));
											string stateText = DescribeConnectionState(MelmeTro.help.mft.pg_certificateintro_rst.GetConnState<RasApi.RASCONNSTATUS>(status, 877, 773));
											NotifyState((int)MelmeTro.help.mft.pg_certificateintro_rst.GetConnState<RasApi.RASCONNSTATUS>(status, 881, 793), CrcCheckStream.GetErrorCode<RasApi.RASCONNSTATUS>(status, 635, 'ș'), stateText, errorText);
										}
									} while (!disconnected);
									// Setting runtime.idc makes the dial wait loop stop polling.
									dialHandle = IntPtr.Zero;
									runtime.idc = true;
								}
								break;
							}
							case ActionDial : {
								// Marks the dial in progress, so only an abort can enter
								// PerformAction until the finally block resets the mark.
								runtime.q = 1;
								runtime.idc = false;
								if (EncodeStream.GetStringLength<string>(entryName, 346, 365) > 0) {
									// The entry name keys the stored credentials and the dial
									// parameters read below.
									dialParams.szEntryName = entryName;
									// On Windows CE the configured login, password and domain are
									// used directly. Elsewhere the stored credentials for the
									// entry are requested first.
									if (RowMatcher.q<System.OperatingSystem>(ZipAesOutputStream.GetOperatingSystem(414, 419), 'ʞ', 755) == System.PlatformID.WinCE) {
										WriteDebug(PathAndCryptoSupport.JoinPaths<string, string>("UserName: ", runtime.p, 117, 82));
										WriteDebug("Password: ********");
										WriteDebug(PathAndCryptoSupport.JoinPaths<string, string>("Domain: ", runtime.U, 422, 385));
										dialParams.szUserName = runtime.p;
										dialParams.szPassword = password;
										dialParams.szDomain = runtime.U;
									} else {
										RasApi.RASCREDENTIALS credentials = new RasApi.RASCREDENTIALS();
										// The mask is built as 1, then +2, then +4, giving 7,
										// which asks for user name, password and domain. After the
										// call, only fields whose bit is still set are copied.
										SqlServerKeys.SetCredentialMask<RasApi.RASCREDENTIALS>(credentials, 1, 8, 'G');
										SqlServerKeys.SetCredentialMask<RasApi.RASCREDENTIALS>(credentials, SecretList.ReadMask<RasApi.RASCREDENTIALS>(credentials, 'ǈ', 488) + 2, 598, 'ș');
										SqlServerKeys.SetCredentialMask<RasApi.RASCREDENTIALS>(credentials, SecretList.ReadMask<RasApi.RASCREDENTIALS>(credentials, 'g', 71) + 4, 905, 'φ');
										// A nonzero result from RasGetCredentials leaves these
										// fields unset; result is then overwritten by the next
										// call.
										result = RasApi.Ras.RasGetCredentials.Invoke(GetPhonebookPath(), entryName, CompressedArchive.ToNativeHandle<RasApi.StructBase>(credentials, 55, 79));
										if (result == 0) {
											if ((SecretList.ReadMask<RasApi.RASCREDENTIALS>(credentials, '˻', 731) & 1) != 0) {
												dialParams.szUserName = ListCursor.GetUserName<RasApi.RASCREDENTIALS>(credentials, 641, '˦');
											}
											if ((SecretList.ReadMask<RasApi.RASCREDENTIALS>(credentials, 'Ǹ', 472) & 2) != 0) {
												dialParams.szPassword = ConnectionInfo3.ExtractPassword<RasApi.RASCREDENTIALS>(credentials, '\u0099', 217);
											}
											if ((SecretList.ReadMask<RasApi.RASCREDENTIALS>(credentials, 'ŀ', 352) & 4) != 0) {
												dialParams.szDomain = MelmeTro.src.view_rst.ReadDomain<RasApi.RASCREDENTIALS>(credentials, 730, 660);
											}
										}
									}
									// Reads the saved dial parameters for szEntryName into
									// dialParams. Its result decides below whether dialing
									// proceeds.
									result = RasApi.Ras.RasGetEntryDialParams.Invoke(GetPhonebookPath(), CompressedArchive.ToNativeHandle<RasApi.StructBase>(dialParams, 443, 451), ref hasPassword);
									WriteDebug("RasGetEDParams return {0}", result);
									WriteDebug("RasGetEDParams bGetPass: {0}", hasPassword);
									WriteDebug("szEntryName = {0}", ErrorCounter.GetEntryName<RasApi.RASDIALPARAMS>(dialParams, 804, '̬'));
									WriteDebug("szPhoneNumber = {0}", MelmeTro.PdfportOps.WebStart.GetPhoneNumber<RasApi.RASDIALPARAMS>(dialParams, 76, '['));
									WriteDebug("szCallbackNumber = {0}", dialParams.szCallbackNumber);
									WriteDebug("szUserName = {0}", ShortKeyCipher.ReadUserName<RasApi.RASDIALPARAMS>(dialParams, 'Ȅ', 'ȱ'));
									WriteDebug("szPassword = {0}", "********");
									WriteDebug("szDomain = {0}", dialParams.szDomain);
									WriteDebug("overrideEntrySettings = {0}", runtime.s);
									// With OverrideEntrySetting on, each non-empty configured
									// value replaces what the phonebook returned, and empty ones
									// leave the stored value.
									if (runtime.s) {
										if (EncodeStream.GetStringLength<string>(runtime.D, 725, 738) > 0) {
											dialParams.szCallbackNumber = runtime.D;
										}
										if (EncodeStream.GetStringLength<string>(phoneNumber, 106, 93) > 0) {
											dialParams.szPhoneNumber = phoneNumber;
										}
										if (EncodeStream.GetStringLength<string>(runtime.p, 80, 103) > 0) {
											dialParams.szUserName = runtime.p;
										}
										if (EncodeStream.GetStringLength<string>(password, 535, 544) > 0) {
											dialParams.szPassword = password;
										}
										if (EncodeStream.GetStringLength<string>(runtime.U, 27, 44) > 0) {
											dialParams.szDomain = runtime.U;
										}
									}
								} else {
									// Without an entry name the configured values are used as
									// given. result is still 0 from its initialization, so dialing
									// proceeds.
									dialParams.szCallbackNumber = runtime.D;
									dialParams.szPhoneNumber = phoneNumber;
									dialParams.szUserName = runtime.p;
									dialParams.szPassword = password;
									dialParams.szDomain = runtime.U;
								}
								// Any failure from RasGetEntryDialParams skips dialing and is
								// reported by the finally block.
								if (result == 0) {
									// runtime.X is cleared so the wait loop below runs until the
									// callback or the status poll sets it.
									runtime.X = false;
									dialHandle = IntPtr.Zero;
									RasApi.RASDIALEXTENSIONS extensions = null;
									// Extensions are sent only when some dial option bit is set,
									// with bit 1 added to the mask. Example: dialOptions 3 gives 1
									// | 3 = 3, and 16 gives 17.
									if (dialOptions != 0u) {
										extensions = new RasApi.RASDIALEXTENSIONS();
										CacheKeyword.ApplyOptions<RasApi.RASDIALEXTENSIONS>(extensions, 1 | (int)dialOptions, 322, 361);
									}
									// The non-interactive path logs the final parameters, with the
									// password masked, before dialing.
									if (!interactive) {
										WriteDebug(PathAndCryptoSupport.JoinPaths<string, string>("rex = ", (extensions == null) ? "NULL" : EdiHelpers.FormatAsString<object>(extensions, 'Μ', 986), 842, 877));
										WriteDebug("szEntryName = {0}", ErrorCounter.GetEntryName<RasApi.RASDIALPARAMS>(dialParams, 589, 'Ʌ'));
										WriteDebug("szPhoneNumber = {0}", MelmeTro.PdfportOps.WebStart.GetPhoneNumber<RasApi.RASDIALPARAMS>(dialParams, 306, 'ĥ'));
										WriteDebug("szCallbackNumber = {0}", dialParams.szCallbackNumber);
										WriteDebug("szUserName = {0}", ShortKeyCipher.ReadUserName<RasApi.RASDIALPARAMS>(dialParams, 'ɸ', 'ɍ'));
										WriteDebug("szPassword = {0}", "********");
										WriteDebug("szDomain = {0}", dialParams.szDomain);
										// RasDial receives runtime.w as the notifier, so progress
										// is delivered to OnRasCallback while this thread polls.
										result = RasApi.Ras.RasDial.Invoke(CompressedArchive.ToNativeHandle<RasApi.StructBase>(extensions, 800, 856), GetPhonebookPath(), CompressedArchive.ToNativeHandle<RasApi.StructBase>(dialParams, 387, 507), 0, runtime.w, ref dialHandle);
										if (result == 0) {
											// Polls until one of four things happens: the
											// connected state is seen, the callback sets
											// runtime.X, an abort sets runtime.idc, or the
											// callback zeroes dialHandle after an error.
											while (!runtime.X && !runtime.idc && LookupEntry.IsDifferent(dialHandle, IntPtr.Zero, '͍', 860)) {
												int statusResult = RasApi.Ras.RasGetConnectStatus.Invoke(dialHandle, CompressedArchive.ToNativeHandle<RasApi.StructBase>(status, 256, 376));
												if (statusResult == 0) {
													// 8192 is the connected state; seeing it here ends
													// the wait even if the callback has not reported it.
													if (8192 == (int)MelmeTro.help.mft.pg_certificateintro_rst.GetConnState<RasApi.RASCONNSTATUS>(status, 397, 485)) {
														runtime.X = true;
													}
												}
												WaitRemaining();
											}
											// If the callback hung up after an error, dialHandle
											// is already zero, so connectionHandle becomes zero
											// too.
											connectionHandle = dialHandle;
										} else {
											// A failed RasDial can still return a handle, so it is
											// hung up before the handle is cleared.
											if (LookupEntry.IsDifferent(dialHandle, IntPtr.Zero, '\u0013', 2)) {
												RasApi.Ras.RasHangUp.Invoke(dialHandle);
											}
											dialHandle = IntPtr.Zero;
										}
									} else {
										RasApi.MY_RASDIALDLG dialog = default(RasApi.MY_RASDIALDLG);
										// RasDialDlg returns nonzero on success, so success maps
										// to result 0, and a zero return takes the error from
										// dialog.dwError.
										dialog.dwSize = RasApi.SecurityBase.p(typeof(RasApi.MY_RASDIALDLG), 406, 488);
										// The dialog gets the callback number only when one is
										// configured; an empty one is passed as null.
										result = RasApi.Ras.RasDialDlg.Invoke(GetPhonebookPath(), entryName, (EncodeStream.GetStringLength<string>(runtime.D, 931, 916) > 0) ? runtime.D : null, ref dialog);
										if (result == 0) {
											result = dialog.dwError;
										} else {
											result = 0;
										}
									}
								}
								break;
							}
							case ActionSaveEntry : {
								// Saving first checks whether the entry exists. A result of 0
								// means it does, which throws EntryExistsCode unless
								// AllowEntryOverride is on. 623 (entry not found) and 603 (buffer
								// too small) allow the save, and any other code throws with its
								// message.
								RasApi.RASENTRY existing = new RasApi.RASENTRY();
								int existingSize = MelmeTro.src.installLicense_rsb.ReadStructSize<RasApi.StructBase>(existing, 'ơ', 449);
								result = RasApi.Ras.RasGetEntryProperties.Invoke(GetPhonebookPath(), entryName, CompressedArchive.ToNativeHandle<RasApi.StructBase>(existing, 340, 300), ref existingSize, 0, 0);
								if (result == 0) {
									if (!allowEntryOverride) {
										throw new ConnectionException(EntryExistsCode, "Entry already exists.");
									}
								} else if (!(result == 623 || result == 603)) {
									throw new ConnectionException(result, GetErrorMessage(result));
								}
								// Entry options come from ComputeEntryOptions, or from
								// CreateEntryOptions when that was set to a nonzero value.
								ConnectionWrapper6.SetEntryOptions<RasApi.RASENTRY>(entry, ComputeEntryOptions(), 'ɛ', 'ɕ');
								// For VPN entries (dwType 2), the mapped VPN type code is written
								// before saving.
								if (entry.dwType == 2) {
									RasEntryBuilder.SetRasEntryFields<RasApi.RASENTRY>(entry, GetVpnTypeCode(), 'ɍ', 582);
								}
								// Fixed values are written for the network protocols and the
								// framing protocol on every save.
								SheetRelationships.SetNetProtocols<RasApi.RASENTRY>(entry, 4, 782, '͋');
								MySqlKeys.SetFramingProtocol<RasApi.RASENTRY>(entry, 1, 418, 407);
								// Device info bytes are copied into a native block held in
								// runtime.n. Both the catch and the finally block free it, so a
								// failure in between does not leave it allocated.
								runtime.n = IntPtr.Zero;
								int deviceInfoSize = 0;
								// An empty or unset device info sends a zero pointer and size 0.
								if (runtime.V != null && runtime.V.Length > 0) {
									deviceInfoSize = runtime.V.Length;
									runtime.n = HopRecord.AllocateNativeBlock(deviceInfoSize, 480, 386);
									LocalFileService.CopyBuffer(runtime.V, 0, runtime.n, deviceInfoSize, 508, 'ǔ');
								}
								// A failure here skips saving the dial parameters and is reported
								// from result in the finally block.
								result = RasApi.Ras.RasSetEntryProperties.Invoke(GetPhonebookPath(), entryName, CompressedArchive.ToNativeHandle<RasApi.StructBase>(entry, 591, 567), MelmeTro.src.installLicense_rsb.ReadStructSize<RasApi.StructBase>(entry, 'Ŕ', 308), runtime.n, deviceInfoSize);
								if (result != 0) {
									break;
								}
								dialParams.szEntryName = entryName;
								dialParams.szCallbackNumber = runtime.D;
								dialParams.szPhoneNumber = phoneNumber;
								dialParams.szUserName = runtime.p;
								dialParams.szPassword = password;
								dialParams.szDomain = runtime.U;
								// Stores the configured number, callback, credentials and domain
								// for the entry. Passing false asks the API to keep the password
								// rather than remove it.
								result = RasApi.Ras.RasSetEntryDialParams.Invoke(GetPhonebookPath(), CompressedArchive.ToNativeHandle<RasApi.StructBase>(dialParams, 519, 639), false);
								if (result != 0 && ((SessionBase)this).lastError == null) {
									((SessionBase)this).lastError = new ConnectionException(result, GetErrorMessage(result));
								}
								break;
							}
							case ActionDeleteEntry : {
								result = RasApi.Ras.RasDeleteEntry.Invoke(GetPhonebookPath(), entryName);
								// Code 123 from RasDeleteEntry is treated as success.
								if (result == 123) {
									result = 0;
								}
								break;
							}
							case ActionHangUp : {
								// Does nothing when no completed dial handle is held. Otherwise it
								// hangs up and polls until the status call returns 6, reporting
								// each state in between.
								if (LookupEntry.IsDifferent(connectionHandle, IntPtr.Zero, 'í', 252)) {
									RasApi.Ras.RasHangUp.Invoke(connectionHandle);
									do {
										WaitRemaining();
										disconnected = 6 == RasApi.Ras.RasGetConnectStatus.Invoke(connectionHandle, CompressedArchive.ToNativeHandle<RasApi.StructBase>(status, 547, 603));
										if (disconnected) {
											NotifyState(8193, 0, "Disconnected", "OK");
										} else {
											string errorText = GetErrorMessage(CrcCheckStream.GetErrorCode<RasApi.RASCONNSTATUS>(status, 252, '\u009E'));
											string stateText = DescribeConnectionState(MelmeTro.help.mft.pg_certificateintro_rst.GetConnState<RasApi.RASCONNSTATUS>(status, 902, 1006));
											NotifyState((int)MelmeTro.help.mft.pg_certificateintro_rst.GetConnState<RasApi.RASCONNSTATUS>(status, 1013, 925), CrcCheckStream.GetErrorCode<RasApi.RASCONNSTATUS>(status, 395, 'ǩ'), stateText, errorText);
										}
									} while (!disconnected);
									// Clearing the handle makes a later HangUp skip its work, and
									// setting runtime.X stops any dial wait loop.
									connectionHandle = IntPtr.Zero;
									runtime.X = true;
								}
								break;
							}
							case ActionListEntries : {
								// Enumeration starts with room for one RASENTRYNAME, whose size is
								// written into its first four bytes. On 603 the buffer is
								// reallocated at the size the API reported and the call is
								// repeated.
								RasApi.RASENTRYNAME entryNameInfo = new RasApi.RASENTRYNAME();
								bufferSize = MelmeTro.src.installLicense_rsb.ReadStructSize<RasApi.StructBase>(entryNameInfo, 'ȝ', 637);
								IntPtr entryBuffer = HopRecord.AllocateNativeBlock(MelmeTro.src.installLicense_rsb.ReadStructSize<RasApi.StructBase>(entryNameInfo, 'ˌ', 684), 553, 586);
								PgpClient.WriteIntAtPointer(entryBuffer, 0, MelmeTro.src.installLicense_rsb.ReadStructSize<RasApi.StructBase>(entryNameInfo, '̻', 859), 352, 318);
								count = 0;
								// The phonebook path is taken from GetPhonebookPath on each call.
								result = RasApi.Ras.RasEnumEntries.Invoke(null, GetPhonebookPath(), entryBuffer, ref bufferSize, out count);
								if (result == 603) {
									SessionWrapper.ReleaseHandle(ref entryBuffer, 999, 927);
									entryBuffer = HopRecord.AllocateNativeBlock(bufferSize, 958, 989);
									PgpClient.WriteIntAtPointer(entryBuffer, 0, MelmeTro.src.installLicense_rsb.ReadStructSize<RasApi.StructBase>(entryNameInfo, '\u0098', 248), 169, 247);
									result = RasApi.Ras.RasEnumEntries.Invoke(null, GetPhonebookPath(), entryBuffer, ref bufferSize, out count);
								}
								if (result == 0) {
									// Each entry is read by pointing entryNameInfo at the buffer
									// start plus index times the structure size. For a size S, the
									// third entry is at offset 2S.
									for (index = 0; index < count; index++) {
										MelmeTro.help.mft.pg_as4startprofile_rst.SetEntryPointer<RasApi.RASENTRYNAME>(entryNameInfo, new IntPtr(PgpProcessor.ComputeChecksum(entryBuffer, 771, 816) + MelmeTro.src.installLicense_rsb.ReadStructSize<RasApi.StructBase>(entryNameInfo, 'ư', 464) * index), 'Ʈ', 455);
										NotifyInfo(MelmeTro.help.mft.pg_op_excelgetheader_rst.GetEntryName<RasApi.RASENTRYNAME>(entryNameInfo, 51, '#'));
									}
								} else {
									// A failure is recorded as code 202, with the RAS result in
									// the message text.
									SetError(new ConnectionException(202, Asn1BitString.JoinValues<object, object, object>("Cannot list phonebook (", result, ").", 316, 348)));
								}
								// The view is detached before the buffer is freed, so
								// entryNameInfo no longer points into released memory.
								MelmeTro.help.mft.pg_as4startprofile_rst.SetEntryPointer<RasApi.RASENTRYNAME>(entryNameInfo, IntPtr.Zero, 'ΐ', 1017);
								SessionWrapper.ReleaseHandle(ref entryBuffer, 398, 502);
								break;
							}
							case ActionListConnections : {
								// Uses the same grow-and-retry pattern as entry listing, for
								// active connections.
								RasApi.RASCONN connection = new RasApi.RASCONN();
								bufferSize = MelmeTro.src.installLicense_rsb.ReadStructSize<RasApi.StructBase>(connection, '̴', 852);
								IntPtr connectionBuffer = HopRecord.AllocateNativeBlock(MelmeTro.src.installLicense_rsb.ReadStructSize<RasApi.StructBase>(connection, 'Ό', 1004), 768, 867);
								PgpClient.WriteIntAtPointer(connectionBuffer, 0, MelmeTro.src.installLicense_rsb.ReadStructSize<RasApi.StructBase>(connection, 'ɔ', 564), 605, 515);
								count = 0;
								result = RasApi.Ras.RasEnumConnections.Invoke(connectionBuffer, ref bufferSize, out count);
								if (result == 603) {
									RasApi.NSSystem.FreeHLocal(ref connectionBuffer);
									connectionBuffer = RasApi.NSSystem.AllocHLocal(bufferSize);
									Marshal.WriteInt32(connectionBuffer, 0, ((RasApi.StructBase)connection).dwSize);
									result = RasApi.Ras.RasEnumConnections.Invoke(connectionBuffer, ref bufferSize, out count);
								}
								if (result == 0) {
									for (index = 0; index < count; index++) {
										// Each connection is viewed in place inside the buffer;
										// its size field is written before the status query.
										connection.Handle = new IntPtr((long)connectionBuffer + ((RasApi.StructBase)connection).dwSize * index);
										Marshal.WriteInt32((IntPtr)(RasApi.StructBase)connection, 0, ((RasApi.StructBase)connection).dwSize);
										// The single status object is filled and read straight
										// away, so each report carries that connection's own entry
										// name, device and state text.
										RasApi.Ras.RasGetConnectStatus.Invoke(connection.hrasConn, (IntPtr)(RasApi.StructBase)status);
										NotifyConnectionEvent(connection.hrasConn, connection.szEntryName, status.szDeviceName, status.szDeviceType, DescribeConnectionState(status.rasconnstate));
									}
									// The view is detached after the loop because the buffer is
									// freed next.
									connection.Handle = IntPtr.Zero;
								}
								RasApi.NSSystem.FreeHLocal(ref connectionBuffer);
								break;
							}
							case ActionListDevices : {
								// Device listing also regrows the buffer when the reported size
								// exceeds one structure, even if the first call did not return
								// 603.
								RasApi.RASDEVINFO device = new RasApi.RASDEVINFO();
								bufferSize = ((RasApi.StructBase)device).dwSize;
								IntPtr deviceBuffer = RasApi.NSSystem.AllocHLocal(bufferSize);
								Marshal.WriteInt32(deviceBuffer, 0, ((RasApi.StructBase)device).dwSize);
								count = 0;
								result = RasApi.Ras.RasEnumDevices.Invoke(deviceBuffer, ref bufferSize, out count);
								if (result == 603 || bufferSize > ((RasApi.StructBase)device).dwSize) {
									RasApi.NSSystem.FreeHLocal(ref deviceBuffer);
									deviceBuffer = RasApi.NSSystem.AllocHLocal(bufferSize);
									Marshal.WriteInt32(deviceBuffer, 0, ((RasApi.StructBase)device).dwSize);
									result = RasApi.Ras.RasEnumDevices.Invoke(deviceBuffer, ref bufferSize, out count);
								}
								if (result == 0) {
									for (index = 0; index < count; index++) {
										// Each device's name and type go to NotifyMessage.
										device.Handle = new IntPtr((long)deviceBuffer + ((RasApi.StructBase)device).dwSize * index);
										NotifyMessage(device.szDeviceName, device.szDeviceType);
									}
									device.Handle = IntPtr.Zero;
								}
								RasApi.NSSystem.FreeHLocal(ref deviceBuffer);
								break;
							}
						}
					} catch (Exception ex) {
						// The exception becomes the pending error. A dial handle is hung up and
						// the device-info block freed, so neither stays held after a failure.
						SetError(ex);
						if (action == ActionDial && dialHandle != IntPtr.Zero) {
							RasApi.Ras.RasHangUp.Invoke(dialHandle);
							dialHandle = IntPtr.Zero;
						}
						// Freed here as well as in finally; zeroing the field keeps the second
						// free from running.
						if (runtime.n != IntPtr.Zero) {
							Marshal.FreeHGlobal(runtime.n);
							runtime.n = IntPtr.Zero;
						}
					}
				} finally {
					// runtime.q returns to 0 here for every admitted call, so a failed action
					// never leaves the object marked busy.
					if (runtime.n != IntPtr.Zero) {
						Marshal.FreeHGlobal(runtime.n);
						runtime.n = IntPtr.Zero;
					}
					runtime.q = 0;
					// A nonzero result without a recorded error becomes a ConnectionException with
					// the text from GetErrorMessage. Pending errors are then raised to the caller.
					if (result != 0 && ((SessionBase)this).lastError == null) {
						((SessionBase)this).lastError = new ConnectionException(result, GetErrorMessage(result));
					}
					base.ThrowPendingErrors();
					((SessionBase)this).ThrowPendingErrors();
				}
			} else {
				// Reached when an action other than abort arrives while runtime.q is nonzero.
				throw new ConnectionException(BusyCode, "Busy performing current action.");
			}
		}

		/// <summary>
		/// When no dial is marked in progress, the abort branch in PerformAction does nothing.
		/// </summary>
		internal override void AbortInternal() {
			RunAction(ActionAbort);
		}

		/// <summary>
		/// Returns once the wait loop in PerformAction ends, or once the dial dialog closes in
		/// interactive mode.
		/// </summary>
		public void Dial() {
			RunAction(ActionDial);
		}

		public void SaveEntry() {
			RunAction(ActionSaveEntry);
		}

		public void DeleteEntry() {
			RunAction(ActionDeleteEntry);
		}

		public void HangUp() {
			RunAction(ActionHangUp);
		}

		public void ListConnections() {
			RunAction(ActionListConnections);
		}

		public void ListDevices() {
			RunAction(ActionListDevices);
		}

		public void ListEntries() {
			RunAction(ActionListEntries);
		}

		/// <summary>
		/// Turns on the dialog path for this one call and restores the previous setting even when
		/// the dial throws.
		/// </summary>
		public void DialInteractive() {
			bool oldInteractive = interactive;
			try {
				interactive = true;
				RunAction(ActionDial);
			} finally {
				interactive = oldInteractive;
			}
		}

		/// <summary>
		/// Restores dial settings to their defaults: empty strings, dialOptions 1 (the
		/// UsePrefixSuffix bit) and a new RASENTRY. The callback delegate is created only once, so
		/// handlers already combined into runtime.w are kept.
		/// </summary>
		private void InternalReset() {
			runtime.q = 0;
			phoneNumber = "";
			runtime.U = "";
			password = "";
			runtime.f = "";
			entryName = "";
			runtime.D = "";
			runtime.p = "";
			dialOptions = 1u;
			interactive = false;
			entry = new RasApi.RASENTRY();
			if (runtime.w == null) {
				runtime.w = new RasApi.RasDialFunc(OnRasCallback);
			}
		}

		/// <summary>
		/// Handles native dial progress and holds syncObject for its whole run, releasing it in
		/// finally. It reports every state. On an error state or a nonzero error it records a
		/// DialErrorCode exception, hangs up the dial and sets runtime.X so the wait loop ends.
		/// </summary>
		internal void OnRasCallback(int message, int state, int error) {
			object syncRoot;
			MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(syncRoot = ((SessionBase)this).syncObject, 'ʉ', 672);
			try {
				if (message == RasCallbackMagic) {
					string stateText = DescribeConnectionState((RasApi.RASCONNSTATE)state);
					string errorText = GetErrorMessage(error);
					NotifyState(state, error, stateText, errorText);
					bool isError = false;
					// States up to 17 count as errors only through the error argument. 4096 to
					// 4099 are always errors, 8192 and 8193 end the wait, and 601 to 801 are
					// errors.
					if (state > 17) {
						switch (state) {
							case 4096 :
							case 4097 :
							case 4098 :
							case 4099 :
								isError = true;
								break;
							case 8192 :
							case 8193 :
								runtime.X = true;
								break;
							default :
								if (state > 600 && state <= 801) {
									isError = true;
								}
								break;
						}
					}
					if (isError || error != 0) {
						string messageText = "Error dialing phonebook entry ({0}): {1}";
						// The message names the state when it lies in 601 to 801, and the error
						// code otherwise. For error 678, the placeholders get 678 and "There is no
						// answer.".
						if (state > 600 && state <= 801) {
							messageText = Presence.FormatMessage<object, string, object>(messageText, state, stateText, 919, 'Ν');
						} else {
							messageText = Presence.FormatMessage<object, string, object>(messageText, error, errorText, 793, '̓');
						}
						SetError(new ConnectionException(DialErrorCode, messageText));
						RasApi.Ras.RasHangUp.Invoke(dialHandle);
						dialHandle = IntPtr.Zero;
						runtime.X = true;
					}
				}
			} finally {
				Monitor.Exit(syncRoot);
			}
		}

		/// <summary>
		/// On Windows NT a non-empty runtime.f is used as the phonebook path. Null, returned in all
		/// other cases, selects the default phonebook of the RAS API.
		/// </summary>
		private string GetPhonebookPath() {
			if (RowMatcher.q<System.OperatingSystem>(ZipAesOutputStream.GetOperatingSystem(921, 932), 'ϳ', 926) == System.PlatformID.Win32NT) {
				return (EncodeStream.GetStringLength<string>(runtime.f, 250, 205) > 0) ? runtime.f : null;
			}
			return null;
		}

		/// <summary>
		/// Turns a connection state into short text for notifications. Values outside the table
		/// give "no description available".
		/// </summary>
		private string DescribeConnectionState(RasApi.RASCONNSTATE state) {
			switch ((int)state) {
				case 0 :
					return "open port";
				case 1 :
					return "port opened";
				case 2 :
					return "connect device";
				case 3 :
					return "device connected";
				case 4 :
					return "all devices connected";
				case 5 :
					return "authenticate";
				case 6 :
					return "authenticate: notify";
				case 7 :
					return "authentication: retry";
				case 8 :
					return "authentication: callback";
				case 9 :
					return "authentication: change password";
				case 10 :
					return "authentication: project";
				case 11 :
					return "authentication: link speed";
				case 12 :
					return "authentication: acknowledge";
				case 13 :
					return "reauthentication";
				case 14 :
					return "authenticated";
				case 15 :
					return "prepare for callback";
				case 16 :
					return "wait for modem reset";
				case 17 :
					return "wait for modem callback";
				case 18 :
					return "projected";
				case 19 :
					return "start authentication";
				case 20 :
					return "callback complete";
				case 21 :
					return "logon network";
				case 4096 :
					return "interactive";
				case 4097 :
					return "retry authentication";
				case 4098 :
					return "callback set by Caller";
				case 4099 :
					return "password expired";
				case 8192 :
					return "connected";
				case 8193 :
					return "disconnected";
				default:
					return "no description available";
			}
		}

		/// <summary>
		/// Converts a stored address to dotted text in byte order 0 to 3. An all-zero address
		/// yields an empty string, so unset fields read as empty.
		/// </summary>
		private string IpToString(int address) {
			byte[] bytes = MelmeTro.help.mft.pg_serveriis7dot5_rst.IntToBytes(address, 627, 623);
			if (bytes[0] == 0 && bytes[1] == 0 && bytes[2] == 0 && bytes[3] == 0) {
				return "";
			}
			return FormatEncoder.FormatString<string>("{0}.{1}.{2}.{3}", new object[] { bytes[0], bytes[1], bytes[2], bytes[3] }, 231, 210);
		}

		/// <summary>
		/// Splits on dots and fills bytes 0 to 3 in order. Anything other than four parts returns
		/// the value read from the untouched buffer. The last part goes through byte.Parse, which
		/// throws for text such as "300" or "x".
		/// </summary>
		private int ParseIp(string address) {
			string[] parts = MelmeTro.RnifportOps.ReceiveFile.SplitString<string>(address, new char[] { '.' }, 'ʠ', 643);
			byte[] bytes = new byte[4];
			if (parts.Length != 4) {
				return DataStreamWrapper.ReadInt32(bytes, 0, 167, 176);
			}
			bytes[0] = MySqlProvider.ParseByteValue<string>(parts[0], 939, 1013);
			bytes[1] = MySqlProvider.ParseByteValue<string>(parts[1], 62, 96);
			bytes[2] = MySqlProvider.ParseByteValue<string>(parts[2], 939, 1013);
			bytes[3] = byte.Parse(parts[3]);
			// BitConverter uses the machine's byte order, so on little-endian systems bytes[0]
			// becomes the low-order byte.
			return BitConverter.ToInt32(bytes, 0);
		}

		/// <summary>
		/// A nonzero CreateEntryOptions value is returned as is. Otherwise bit 512 is always set,
		/// 16 follows UseRemoteDefaultGateway, 4 and 2 follow non-empty address fields, and 4096
		/// marks a VPN entry. Example: gateway on, server address set and not VPN gives 512 | 16 |
		/// 2 = 530.
		/// </summary>
		private int ComputeEntryOptions() {
			if (runtime.o != 0) {
				return runtime.o;
			}
			int options = 0;
			if (useRemoteDefaultGateway) {
				options = options | 16;
			}
			options = options | 512;
			if (EncodeStream.GetStringLength<string>(GetTimeoutValue(), 112, 71) > 0) {
				options = options | 4;
			}
			if (EncodeStream.GetStringLength<string>(GetServerIp(), 205, 250) > 0) {
				options = options | 2;
			}
			if (entry.dwType == 2) {
				options = options | 4096;
			}
			return options;
		}

		/// <summary>
		/// Static table of RAS result texts. Codes with no case of their own, such as 806 to 899,
		/// fall through to ErrorCodeException.BuildMessage.
		/// </summary>
		public static string GetErrorMessage(int code) {
			switch (code) {
				case 0 :
					return "Success.";
				case 600 :
					return "An operation is pending.";
				case 601 :
					return "The port handle is invalid.";
				case 602 :
					return "The port is already open.";
				case 603 :
					return "Caller's buffer is too small.";
				case 604 :
					return "Wrong information specified.";
				case 605 :
					return "Cannot set port information.";
				case 606 :
					return "The port is not connected.";
				case 607 :
					return "The event is invalid.";
				case 608 :
					return "The device does not exist.";
				case 609 :
					return "The device type does not exist.";
				case 610 :
					return "The buffer is invalid.";
				case 611 :
					return "The route is not available.";
				case 612 :
					return "The route is not allocated.";
				case 613 :
					return "Invalid compression specified.";
				case 614 :
					return "Out of buffers.";
				case 615 :
					return "The port was not found.";
				case 616 :
					return "An asynchronous request is pending.";
				case 617 :
					return "The port or device is already disconnecting.";
				case 618 :
					return "The port is not open.";
				case 619 :
					return "The port is disconnected.";
				case 620 :
					return "There are no endpoints.";
				case 621 :
					return "Cannot open the phone book file.";
				case 622 :
					return "Cannot load the phone book file.";
				case 623 :
					return "Cannot find the phone book entry.";
				case 624 :
					return "Cannot write the phone book file.";
				case 625 :
					return "Invalid information found in the phone book.";
				case 626 :
					return "Cannot load a string.";
				case 627 :
					return "Cannot find key.";
				case 628 :
					return "The port was disconnected.";
				case 629 :
					return "The port was disconnected by the remote machine.";
				case 630 :
					return "The port was disconnected due to hardware failure.";
				case 631 :
					return "The port was disconnected by the user.";
				case 632 :
					return "The structure size is incorrect.";
				case 633 :
					return "The port is already in use or is not configured for Remote Access dialout.";
				case 634 :
					return "Cannot register your computer on the remote network.";
				case 635 :
					return "Unknown error.";
				case 636 :
					return "The wrong device is attached to the port.";
				case 637 :
					return "The string could not be converted.";
				case 638 :
					return "The request has timed out.";
				case 639 :
					return "No asynchronous net available.";
				case 640 :
					return "A NetBIOS error has occurred.";
				case 641 :
					return "The server cannot allocate NetBIOS resources needed to support the client.";
				case 642 :
					return "One of your NetBIOS names is already registered on the remote network.";
				case 643 :
					return "A network adapter at the server failed.";
				case 644 :
					return "You will not receive network message popups.";
				case 645 :
					return "Internal authentication error.";
				case 646 :
					return "The account is not permitted to log on at this time of day.";
				case 647 :
					return "The account is disabled.";
				case 648 :
					return "The password has expired.";
				case 649 :
					return "The account does not have Remote Access permission.";
				case 650 :
					return "The Remote Access server is not responding.";
				case 651 :
					return "Your modem (or other connecting device) has reported an error.";
				case 652 :
					return "Unrecognized response from the device.";
				case 653 :
					return "A macro required by the device was not found in the device .INF file section.";
				case 654 :
					return "A command or response in the device .INF file section refers to an undefined macro";
				case 655 :
					return "The <message> macro was not found in the device .INF file section.";
				case 656 :
					return "The <defaultoff> macro in the device .INF file section contains an undefined macro";
				case 657 :
					return "The device .INF file could not be opened.";
				case 658 :
					return "The device name in the device .INF or media .INI file is too long.";
				case 659 :
					return "The media .INI file refers to an unknown device name.";
				case 660 :
					return "The device .INF file contains no responses for the command.";
				case 661 :
					return "The device .INF file is missing a command.";
				case 662 :
					return "Attempted to set a macro not listed in device .INF file section.";
				case 663 :
					return "The media .INI file refers to an unknown device type.";
				case 664 :
					return "Cannot allocate memory.";
				case 665 :
					return "The port is not configured for Remote Access.";
				case 666 :
					return "Your modem (or other connecting device) is not functioning.";
				case 667 :
					return "Cannot read the media .INI file.";
				case 668 :
					return "The connection dropped.";
				case 669 :
					return "The usage parameter in the media .INI file is invalid.";
				case 670 :
					return "Cannot read the section name from the media .INI file.";
				case 671 :
					return "Cannot read the device type from the media .INI file.";
				case 672 :
					return "Cannot read the device name from the media .INI file.";
				case 673 :
					return "Cannot read the usage from the media .INI file.";
				case 674 :
					return "Cannot read the maximum connection BPS rate from the media .INI file.";
				case 675 :
					return "Cannot read the maximum carrier BPS rate from the media .INI file.";
				case 676 :
					return "The line is busy.";
				case 677 :
					return "A person answered instead of a modem.";
				case 678 :
					return "There is no answer.";
				case 679 :
					return "Cannot detect carrier.";
				case 680 :
					return "There is no dial tone.";
				case 681 :
					return "General error reported by device.";
				case 682 :
					return "ERROR WRITING SECTIONNAME";
				case 683 :
					return "ERROR WRITING DEVICETYPE";
				case 684 :
					return "ERROR WRITING DEVICENAME";
				case 685 :
					return "ERROR WRITING MAXCONNECTBPS";
				case 686 :
					return "ERROR WRITING MAXCARRIERBPS";
				case 687 :
					return "ERROR WRITING USAGE";
				case 688 :
					return "ERROR WRITING DEFAULTOFF";
				case 689 :
					return "ERROR READING DEFAULTOFF";
				case 690 :
					return "ERROR EMPTY INI FILE";
				case 691 :
					return "Access denied because username and/or password is invalid on the domain.";
				case 692 :
					return "Hardware failure in port or attached device.";
				case 693 :
					return "ERROR NOT BINARY MACRO";
				case 694 :
					return "ERROR DCB NOT FOUND";
				case 695 :
					return "ERROR STATE MACHINES NOT STARTED";
				case 696 :
					return "ERROR STATE MACHINES ALREADY STARTED";
				case 697 :
					return "ERROR PARTIAL RESPONSE LOOPING";
				case 698 :
					return "A response keyname in the device .INF file is not in the expected format.";
				case 699 :
					return "The device response caused buffer overflow.";
				case 700 :
					return "The expanded command in the device .INF file is too long.";
				case 701 :
					return "The device moved to a BPS rate not supported by the COM driver.";
				case 702 :
					return "Device response received when none expected.";
				case 703 :
					return "ERROR INTERACTIVE MODE";
				case 704 :
					return "ERROR BAD CALLBACK NUMBER";
				case 705 :
					return "ERROR INVALID AUTH STATE";
				case 706 :
					return "ERROR WRITING INITBPS";
				case 707 :
					return "X.25 diagnostic indication.";
				case 708 :
					return "The account has expired.";
				case 709 :
					return "Error changing password on domain.";
				case 710 :
					return "Serial overrun errors were detected while communicating with your modem.";
				case 711 :
					return "RasMan initialization failure. Check the event log.";
				case 712 :
					return "Biplex port is initializing. Wait a few seconds and redial.";
				case 713 :
					return "No active ISDN lines are available.";
				case 714 :
					return "Not enough ISDN channels are available to make the call.";
				case 715 :
					return "Too many errors occurred because of poor phone line quality.";
				case 716 :
					return "The Remote Access IP configuration is unusable.";
				case 717 :
					return "No IP addresses are available in the static pool of Remote Access IP addresses.";
				case 718 :
					return "PPP timeout.";
				case 719 :
					return "PPP terminated by remote machine.";
				case 720 :
					return "No PPP control protocols configured.";
				case 721 :
					return "Remote PPP peer is not responding.";
				case 722 :
					return "The PPP packet is invalid.";
				case 723 :
					return "The phone number, including prefix and suffix, is too long.";
				case 724 :
					return "The IPX protocol cannot dial-out on the port because the computer is an IPX router.";
				case 725 :
					return "The IPX protocol cannot dial-in on the port because the IPX router is not installed.";
				case 726 :
					return "The IPX protocol cannot be used for dial-out on more than one port at a time.";
				case 727 :
					return "Cannot access TCPCFG.DLL.";
				case 728 :
					return "Cannot find an IP adapter bound to Remote Access.";
				case 729 :
					return "SLIP cannot be used unless the IP protocol is installed.";
				case 730 :
					return "Computer registration is not complete.";
				case 731 :
					return "The protocol is not configured.";
				case 732 :
					return "The PPP negotiation is not converging.";
				case 733 :
					return "The PPP control protocol for this network protocol is not available on the server.";
				case 734 :
					return "The PPP link control protocol terminated..";
				case 735 :
					return "The requested address was rejected by the server..";
				case 736 :
					return "The remote computer terminated the control protocol.";
				case 737 :
					return "Loopback detected..";
				case 738 :
					return "The server did not assign an address.";
				case 739 :
					return "The remote server cannot use the Windows NT encrypted password.";
				case 740 :
					return "The TAPI devices configured for Remote Access failed to initialize or were not installed correctly.";
				case 741 :
					return "The local computer does not support encryption.";
				case 742 :
					return "The remote server does not support encryption.";
				case 743 :
					return "The remote server requires encryption.";
				case 744 :
					return "Cannot use the IPX net number assigned by the remote server. Check the event log.";
				case 745 :
					return "ERROR_INVALID_SMM";
				case 746 :
					return "ERROR_SMM_UNINITIALIZED";
				case 747 :
					return "ERROR_NO_MAC_FOR_PORT";
				case 748 :
					return "ERROR_SMM_TIMEOUT";
				case 749 :
					return "ERROR_BAD_PHONE_NUMBER";
				case 750 :
					return "ERROR_WRONG_MODULE";
				case 751 :
					return "The callback number contains an invalid character. Only the following 18 characters are allowed: 0 to 9, T, P, W, (, ), -, @, and space";
				case 752 :
					return "A syntax error was encountered while processing a script.";
				case 753 :
					return "The connection could not be disconnected because it was created by the multi-protocol router.";
				case 754 :
					return "The system could not find the multi-link bundle.";
				case 755 :
					return "The system cannot perform automated dial because this connection has a custom dialer specified.";
				case 756 :
					return "This connection is already being dialed.";
				case 757 :
					return "Remote Access Services could not be started automatically. Additional information is provided in the event log.";
				case 758 :
					return "Internet Connection Sharing is already enabled on the connection.";
				case 759 :
					return "An error occurred while the existing Internet Connection Sharing settings were being changed.";
				case 760 :
					return "An error occurred while routing capabilities were being enabled.";
				case 761 :
					return "An error occurred while Internet Connection Sharing was being enabled for the connection.";
				case 762 :
					return "An error occurred while the local network was being configured for sharing.";
				case 763 :
					return "Internet Connection Sharing cannot be enabled. There is more than one LAN connection other than the connection to be shared.";
				case 764 :
					return "No smart card reader is installed.";
				case 765 :
					return "Internet Connection Sharing cannot be enabled. A LAN connection is already configured with the IP address that is required for automatic IP addressing.";
				case 766 :
					return "A certificate could not be found. Connections that use the L2TP protocol over IPSec require the installation of a machine certificate, also known as a computer certificate.";
				case 767 :
					return "Internet Connection Sharing cannot be enabled. The LAN connection selected as the private network has more than one IP address configured. Please reconfigure the LAN connection with a single IP address before enabling Internet Connection Sharing.";
				case 768 :
					return "The connection attempt failed because of failure to encrypt data.";
				case 769 :
					return "The specified destination is not reachable.";
				case 770 :
					return "The remote computer rejected the connection attempt.";
				case 771 :
					return "The connection attempt failed because the network is busy.";
				case 772 :
					return "The remote computer's network hardware is incompatible with the type of call requested.";
				case 773 :
					return "The connection attempt failed because the destination number has changed.";
				case 774 :
					return "The connection attempt failed because of a temporary failure. Try connecting again.";
				case 775 :
					return "The call was blocked by the remote computer.";
				case 776 :
					return "The call could not be connected because the remote computer has invoked the Do Not Disturb feature.";
				case 777 :
					return "The connection attempt failed because the modem (or other connecting device on the remote computer is out of order.";
				case 778 :
					return "It was not possible to verify the identity of the server.";
				case 779 :
					return "To dial out using this connection you must use a smart card.";
				case 780 :
					return "An attempted function is not valid for this connection.";
				case 781 :
					return "The connection requires a certificate, and no valid certificate was found. For further assistance, click More Info or search Help and Support Center for this error number.";
				case 782 :
					return "Internet Connection Sharing (ICS and Internet Connection Firewall (ICF cannot be enabled because Routing and Remote Access has been enabled on this computer. To enable ICS or ICF, first disable Routing and Remote Access. For more information about Routing and Remote Access, ICS, or ICF, see Help and Support.";
				case 783 :
					return "Internet Connection Sharing cannot be enabled. The LAN connection selected as the private network is either not present, or is disconnected from the network. Please ensure that the LAN adapter is connected before enabling Internet Connection Sharing.";
				case 784 :
					return "You cannot dial using this connection at logon time, because it is configured to use a user name different than the one on the smart card. If you want to use it at logon time, you must configure it to use the user name on the smart card.";
				case 785 :
					return "You cannot dial using this connection at logon time, because it is not configured to use a smart card. If you want to use it at logon time, you must edit the properties of this connection so that it uses a smart card.";
				case 786 :
					return "The L2TP connection attempt failed because there is no valid machine certificate on your computer for security authentication.";
				case 787 :
					return "The L2TP connection attempt failed because the security layer could not authenticate the remote computer.";
				case 788 :
					return "The L2TP connection attempt failed because the security layer could not negotiate compatible parameters with the remote computer.";
				case 789 :
					return "The L2TP connection attempt failed because the security layer encountered a processing error during initial negotiations with the remote computer.";
				case 790 :
					return "The L2TP connection attempt failed because certificate validation on the remote computer failed.";
				case 791 :
					return "The L2TP connection attempt failed because security policy for the connection was not found.";
				case 792 :
					return "The L2TP connection attempt failed because security negotiation timed out.";
				case 793 :
					return "The L2TP connection attempt failed because an error occurred while negotiating security.";
				case 794 :
					return "The Framed Protocol RADIUS attribute for this user is not PPP.";
				case 795 :
					return "The Tunnel Type RADIUS attribute for this user is not correct.";
				case 796 :
					return "The Service Type RADIUS attribute for this user is neither Framed nor Callback Framed.";
				case 797 :
					return "A connection to the remote computer could not be established because the modem was not found or was busy. For further assistance, click More Info or search Help and Support Center for this error number.";
				case 798 :
					return "A certificate could not be found that can be used with this Extensible Authentication Protocol.";
				case 799 :
					return "Internet Connection Sharing (ICS cannot be enabled due to an IP address conflict on the network. ICS requires the host be configured to use 192.168.0.1. Please ensure that no other client on the network is configured to use 192.168.0.1.";
				case 800 :
					return "Unable to establish the VPN connection. The VPN server may be unreachable, or security parameters may not be configured properly for this connection.";
				case 801 :
					return "This connection is configured to validate the identity of the access server, but Windows cannot verify the digital certificate sent by the server.";
				case 802 :
					return "The card supplied was not recognized. Please check that the card is inserted correctly, and fits tightly.";
				case 803 :
					return "The PEAP configuration stored in the session cookie does not match the current session configuration.";
				case 804 :
					return "The PEAP identity stored in the session cookie does not match the current identity.";
				case 805 :
					return "You cannot dial using this connection at logon time, because it is configured to use logged on user's credentials.";
				case 900 :
					return "The router is not running.";
				case 901 :
					return "The interface is already connected.";
				case 902 :
					return "The specified protocol identifier is not known to the router.";
				case 903 :
					return "The Demand-dial Interface Manager is not running.";
				case 904 :
					return "An interface with this name is already registered with the router.";
				case 905 :
					return "An interface with this name is not registered with the router.";
				case 906 :
					return "The interface is not connected.";
				case 907 :
					return "The specified protocol is stopping.";
				case 908 :
					return "The interface is connected and hence cannot be deleted.";
				case 909 :
					return "The interface credentials have not been set.";
				case 910 :
					return "This interface is already in the process of connecting.";
				case 911 :
					return "An update of routing information on this interface is already in progress.";
				case 912 :
					return "The interface configuration in invalid. There is already another interface that is connected to the same interface on the remote router.";
				case 913 :
					return "A Remote Access Client attempted to connect over a port that was reserved for Routers only.";
				case 914 :
					return "A Demand Dial Router attempted to connect over a port that was reserved for Remote Access Clients only.";
				case 915 :
					return "The client interface with this name already exists and is currently connected.";
				case 916 :
					return "The interface is in a disabled state.";
				case 917 :
					return "The authentication protocol was rejected by the remote peer.";
				case 918 :
					return "There are no authentication protocols available for use.";
				case 919 :
					return "The remote computer refused to be authenticated using the configured authentication protocol. The line has been disconnected.";
				case 920 :
					return "The remote account does not have Remote Access permission.";
				case 921 :
					return "The remote account has expired.";
				case 922 :
					return "The remote account is disabled.";
				case 923 :
					return "The remote account is not permitted to logon at this time of day.";
				case 924 :
					return "Access was denied to the remote peer because username and/or password is invalid on the domain.";
				case 925 :
					return "There are no routing enabled ports available for use by this demand dial interface.";
				case 926 :
					return "The port has been disconnected due to inactivity.";
				case 927 :
					return "The interface is not reachable at this time.";
				case 928 :
					return "The Demand Dial service is in a paused state.";
				case 929 :
					return "The interface has been disconnected by the administrator.";
				case 930 :
					return "The authentication server did not respond to authentication requests in a timely fashion.";
				case 931 :
					return "The maximum number of ports allowed for use in the multilinked connection has been reached.";
				case 932 :
					return "The connection time limit for the user has been reached.";
				case 933 :
					return "The maximum limit on the number of LAN interfaces supported has been reached.";
				case 934 :
					return "The maximum limit on the number of Demand Dial interfaces supported has been reached.";
				case 935 :
					return "The maximum limit on the number of Remote Access clients supported has been reached.";
				case 936 :
					return "The port has been disconnected due to the BAP policy.";
				case 937 :
					return "Because another connection of your type is in use, the incoming connection cannot accept your connection request.";
				case 938 :
					return "No RADIUS servers were located on the network.";
				case 939 :
					return "An invalid response was received from the RADIUS authentication server. Make sure that the case sensitive secret password for the RADIUS server is set correctly.";
				case 940 :
					return "You do not have permission to connect at this time.";
				case 941 :
					return "You do not have permission to connect using the current device type.";
				case 942 :
					return "You do not have permission to connect using the selected authentication protocol.";
				case 943 :
					return "BAP is required for this user.";
				case 944 :
					return "The interface is not allowed to connect at this time.";
				case 945 :
					return "The saved router configuration is incompatible with the current router.";
				case 946 :
					return "RemoteAccess has detected older format user accounts that will not be migrated automatically. To migrate these manually, run XXXX.";
				case 948 :
					return "The transport is already installed with the router.";
				case 949 :
					return "Received invalid signature length in packet from RADIUS server.";
				case 950 :
					return "Received invalid signature in packet from RADIUS server.";
				case 951 :
					return "Did not receive signature along with EAPMessage from RADIUS server.";
				case 952 :
					return "Received packet with invalid length or Id from RADIUS server.";
				case 953 :
					return "Received packet with attribute with invalid length from RADIUS server.";
				case 954 :
					return "Received invalid packet from RADIUS server.";
				case 955 :
					return "Authenticator does not match in packet from RADIUS server.";
				default:
					return ErrorCodeException.BuildMessage(code, 561, 610);
			}
		}

		/// <summary>
		/// The Notify methods forward to the listener only when one exists and no error has been
		/// recorded for the current action, so progress after a failure is dropped.
		/// </summary>
		public void NotifyConnectionEvent(object connection, string entryTitle, string deviceName, string deviceType, string state) {
			if (runtime.y != null && ((SessionBase)this).lastError == null) {
				runtime.y.ReportError(connection, entryTitle, deviceName, deviceType, state);
			}
		}

		/// <summary>
		/// Device listing forwards each name and type to ReportWarning.
		/// </summary>
		public void NotifyMessage(string deviceName, string deviceType) {
			if (runtime.y != null && ((SessionBase)this).lastError == null) {
				runtime.y.ReportWarning(deviceName, deviceType);
			}
		}

		/// <summary>
		/// Forwards result codes to ReportCode under the same conditions as the other Notify
		/// methods.
		/// </summary>
		public override void OnResult(int code, string description) {
			if (runtime.y != null && ((SessionBase)this).lastError == null) {
				runtime.y.ReportCode(code, description);
			}
		}

		/// <summary>
		/// Entry listing sends each entry name here.
		/// </summary>
		public void NotifyInfo(string entryTitle) {
			if (runtime.y != null && ((SessionBase)this).lastError == null) {
				runtime.y.ReportMessage(entryTitle);
			}
		}

        /// <summary>
        /// Carries dial states, hang-up progress and debug text to ReportDetail.
        /// </summary>
        public void NotifyState(int state, int error, string stateText, string errorText) {
            if (runtime.y != null && ((SessionBase)this).lastError == null)
            {
                runtime.y.ReportDetail(state, error, stateText, errorText);
            }
        }

		/// <summary>
		/// Does nothing unless OutputDebug is on; when arguments are given, the format is filled
		/// in. The text goes out as the error text of state 0 with "[Debug]" as the state text, so
		/// it too is dropped once an error is recorded.
		/// </summary>
		private void WriteDebug(string format, params object[] args) {
			string text;
			if (!outputDebug) {
				return;
			}
			text = format;
			if (args != null && args.Length > 0) {
				text = FormatEncoder.FormatString<string>(format, args, 429, 408);
			}
			NotifyState(0, 0, "[Debug]", text);
		}
	}

}
