/*
 * Holds a local network snapshot and resolves hosts. Adapter records are read into an ElementList
 * and one adapter is selected, and its getters read that entry; DNS, proxy and routing settings
 * are read once and cached until Reset. Host lookups go onto a bounded Pending list and are
 * resolved on thread-pool threads through ResolveCallback. Each finished request updates the
 * shared HostName/ResolvedAddress/AllAddresses/ResolvedAddresses fields under syncObject and
 * reports to the optional event sink. A blocking caller waits on that sink until its request is
 * marked Completed. Service name, port and protocol are kept in step through service-table
 * lookups.
 */
namespace QuadeRix {
  using System;
  using System.Collections;
  using System.IO;
  using System.Net;
  using System.Net.Sockets;
  using System.Text;
  using System.Threading;
  using nsoftware.Sys.Internal.Public;

	/// <summary>
	///Retrieves parameters related to a local machine's network.
	///  Provides information about the local adapters, DNS and WINS configuration,
	///  and resolution of IP addresses and host names.
	///
	///  Works with both IPV6 and IPV4 addresses.
	/// </summary>
	internal sealed class NetworkAdapterManager : ExpectSession {

    // Defaults
    public const int ResolveFailedCode = 102;

    // Constants
    const int PendingRequestLimit = 131;
    const int UnableToProcessMSG = 132;
    const int QueueNotEmpty = 310;

    /// <summary>
    /// Values for DnsRequest.Direction; ResolveCallback's switch picks which field becomes the
    /// result from these.
    /// </summary>
    const int REQUEST_LOOKUPHOST = 1;
    const int REQUEST_REVLOOKUP = 2;

    // Private Members
    int nRequestCount;
    /// <summary>
    /// Upper bound on the Pending count, checked in QueueRequest; it can only be changed through
    /// SetMaxRequests while the queue is empty.
    /// </summary>
    int maxRequests;

    // Protected Members
    protected string HostName;
    /// <summary>
    /// These result fields are written only by ResolveCallback under syncObject. They are cleared
    /// by Reset, and the internal getters read them under the same lock.
    /// </summary>
    protected string ResolvedAddress;
    protected string AllAddresses;
    protected string ResolvedAddresses;

    /// <summary>
    /// Set through the "ARPAddress" option and appended to the command text in ParseIntValue2.
    /// </summary>
    string psArpAddress;
    string psPageUrl;
    string psServiceName;
    string psProtocol;

    /// <summary>
    /// Cached result of GetNetworkParameters, filled on first use by GetLocalNetworkParameters.
    /// Reset sets it to null so the next query reads it again.
    /// </summary>
    NetworkParameters poNetwork;
    /// <summary>
    /// Optional event sink, taken from paSync only when it implements IIndexWriter3. When it is
    /// null, ReportStatus and OnResult do nothing.
    /// </summary>
    IIndexWriter3 poEvents;

    /// <summary>
    /// Shared state: Pending holds queued DnsRequest objects, Task the adapter list, Buffer and
    /// Index the selected adapter, ItemCount the port, Callback the resolver delegate, and
    /// IsCanceled the flag behind the "UseOldAPI" option.
    /// </summary>
    ProxyEventSink.WorkState poState;

    /// <summary>
    /// Fills every field with an empty or default value before Reset runs, so getters never see
    /// uninitialized strings even if loading fails.
    /// </summary>
    internal NetworkAdapterManager(object paSync, object paLocation)
        : base(paLocation) {
      poState = new ProxyEventSink.WorkState();
      nRequestCount = 0;
      maxRequests = 1000;

      // Setup collections
      ICollection lcolRequests = new ArrayList();
      poState.Pending = lcolRequests as ArrayList;
      HostName = "";
      ResolvedAddress = "";
      AllAddresses = "";
      ResolvedAddresses = "";
      psArpAddress = "";
      psPageUrl = "";
      psServiceName = "";
      psProtocol = "";
      poState.ItemCount = 0;
      poNetwork = null;
      poState.Index = 0;
      poState.Buffer = null;
      poState.Task = new ElementList();
      poState.Callback = null;
      poEvents = null;

      // Defaults the "UseOldAPI" flag to true on OS major version 5 or lower, or on Windows CE.
      // LoadAdapters passes this flag to the adapter query.
      poState.IsCanceled = Environment.OSVersion.Version.Major <= 5 || Environment.OSVersion.Platform == PlatformID.WinCE;
      if (paSync is IIndexWriter3) {
        poEvents = (IIndexWriter3)paSync;
      }
      // The delegate is built once, so every QueueRequest queues the same ResolveCallback with a
      // different DnsRequest state object.
      poState.Callback = new WaitCallback(ResolveCallback);

      // A ConnectionException from Reset is swallowed, so construction still succeeds. An example
      // is SelectAdapter(0) throwing when no adapters are found. The adapter list may then be
      // empty and Buffer may be null.
      try {
        if (!SessionBase.GetSignatureAlgorithm()) {
          Reset();
        }
      }
      catch (ConnectionException) {
      }
    }

    /// <summary>
    /// Handles option names as get or set. Getters return the value as a string. Setters fall
    /// through to the final return of an empty string, and unknown names go to the base class.
    /// </summary>
    protected internal override string ApplyConfigProperty(OptionSet option) {
      if (option.IsName("MaxRequests")) {
        if (option.IsGet()) {
          return Convert.ToString(GetMaxRequests());
        }
        // SetMaxRequests throws code 132 when requests are still pending, so this option can fail
        // at run time.
        SetMaxRequests(option.GetIntValue());
      }
      else if (option.IsName("UseOldAPI")) {
        if (option.IsGet()) {
          return Convert.ToString(poState.IsCanceled);
        }
        // Reloads the adapters right after the flag changes so the list reflects the new query
        // mode; the selection goes back to index 0.
        poState.IsCanceled = option.GetBoolValue();
        LoadAdapters();
      }
      else if (option.IsName("ARPAddress")) {
        if (option.IsGet()) {
          return psArpAddress;
        }
        psArpAddress = option.GetValue();
      }
      else {
        // "FlushDNS" acts whether the option is read or written, and returns the call's result as
        // a string.
        if (option.IsName("FlushDNS")) {
          return Convert.ToString(TbsEncoder.FlushDnsCache(163, 183));
        }
        if (option.IsName("DisplayDNS") && option.IsGet()) {
          return MelmeTro.status_rst.BuildHostToken(271, 359);
        }
        if (option.IsName("AdapterDadState") && option.IsGet()) {
          return GetSelectedAdapter().DadState;
        }
        if (option.IsName("AdapterIPv6DadState") && option.IsGet()) {
          return GetSelectedAdapter().IpV6DadState;
        }
        if (option.IsName("AdapterOtherDadStates") && option.IsGet()) {
          return GetSelectedAdapter().OtherDadStates;
        }
        return base.ApplyConfigProperty(option);
      }
      return "";
    }

	  /// <summary>
	  ///Reports whether or not proxying is active on your local machine.
	  /// </summary>
    public bool IsProxyEnabled() {
      return GetLocalNetworkParameters().proxyEnabled;
    }

	  /// <summary>
	  ///Reports whether this machine is serving as a TCP/IP wide-area network (WAN) router.
	  /// </summary>
    public bool GetSigningCertificate2() {
      return GetLocalNetworkParameters().routingEnabled;
    }

	  /// <summary>
	  ///Reports the local machine's scope identifier.
	  /// </summary>
    public string GetScopeId() {
      return GetLocalNetworkParameters().scopeId;
    }

	  /// <summary>
	  ///Reports this local machine's name.
	  /// </summary>
    public string GetHostName() {
      return GetLocalNetworkParameters().hostName;
    }

	  /// <summary>
	  ///Reports the DomainName assigned to this local machine.
	  /// </summary>
    public string GetAttachments() {
      return GetLocalNetworkParameters().domainName;
    }

	  /// <summary>
	  ///Reports the node type of this local machine.
	  /// </summary>
    public string GetNodeTypeName() {
      string text;
      // Maps the node-type bit value to a name. A value of 16, for example, falls through to the
      // default and yields "OTHER (16)".
      switch (GetLocalNetworkParameters().nodeType) {
        case 1:
          text = "BROADCAST";
          break;
        case 2:
          text = "PEERTOPEER";
          break;
        case 4:
          text = "MIXED";
          break;
        case 8:
          text = "HYBRID";
          break;
        default:
          // poNetwork is already set here, because the switch expression above called
          // GetLocalNetworkParameters.
          text = "OTHER (" + poNetwork.nodeType + ")";
          break;
      }
      return text;
    }

	  /// <summary>
	  ///Reports the Domain Name Server (DNS) that this machine is configured to use.
	  /// </summary>
    public string GetDnsServer() {
      return GetLocalNetworkParameters().dnsServer;
    }

	  /// <summary>
	  ///Reports the configured secondary Domain Name Servers that this local machine uses.
	  /// </summary>
    public string GetSigningCertificate() {
      return GetLocalNetworkParameters().otherDNSServers;
    }

    public bool GetTimeoutValue() {
      return GetLocalNetworkParameters().proxyEnabled;
    }

	  /// <summary>
	  ///Reports whether DNS is enabled on the local host.
	  /// </summary>
    public bool HasValidHeader() {
      return GetLocalNetworkParameters().dnsEnabled;
    }

	  /// <summary>
	  /// Returns the number of network adapters.
	  /// </summary>
    public int IsDeliveryMode() {
      return poState.Task.GetCount();
    }

	  /// <summary>
	  ///Selects the network adapter to query.
	  /// </summary>
    public void SelectAdapter(int index) {
      // Valid indices are 0 to count-1. With three adapters, index 3 or -1 throws code 310 and
      // leaves the current selection as it was.
      if (!(index >= 0 && index < poState.Task.GetCount())) {
        throw new ConnectionException(310, "Adapter index out of range.");
      }
      poState.Index = index;
      poState.Buffer = (AdapterEntry)poState.Task.GetAt(index);
    }

	  /// <summary>
	  /// Returns the index of the selected network adapter.
	  /// </summary>
    public int GenerateKeyParameters() {
      return poState.Index;
    }

    public string GetHashAlgorithm() {
      return GetSelectedAdapter().AdapterType;
    }

    public string GetAdapterName() {
      return GetSelectedAdapter().AdapterName;
    }

    public string GetDescription() {
      return GetSelectedAdapter().Description;
    }

    public string GetMacAddress() {
      return GetSelectedAdapter().PhysicalAddress;
    }

    public int GetAdapterIndex() {
      return GetSelectedAdapter().Index;
    }

    public bool IsDhcpEnabled() {
      return GetSelectedAdapter().DhcpEnabled;
    }

    public string GetDhcpServers() {
      return GetSelectedAdapter().DhcpServers;
    }

    public string GetIpAddress() {
      return GetSelectedAdapter().IpAddress;
    }

    public string GetIpV6Address() {
      return GetSelectedAdapter().IpV6Address;
    }

    public string GetSubnetMask() {
      return GetSelectedAdapter().SubnetMask;
    }

    public string GetOtherIpAddresses() {
      return GetSelectedAdapter().OtherIpAddresses;
    }

    public string GetGateways() {
      return GetSelectedAdapter().Gateways;
    }

    public bool IsUsingWins() {
      return GetSelectedAdapter().UsesWins;
    }

    public string GetPrimaryWinsServer() {
      return GetSelectedAdapter().PrimaryWinsServer;
    }

    public string GetSecondaryWinsServer() {
      return GetSelectedAdapter().SecondaryWinsServer;
    }

    public string GetLeaseObtained() {
      return EdiHelpers.FormatAsString<object>(GetSelectedAdapter().LeaseObtained, 'ľ', 376) as string;
    }

    public string GetLeaseExpires() {
      return EdiHelpers.FormatAsString<object>(GetSelectedAdapter().LeaseExpires, 'Ī', 364) as string;
    }

    public int GetZoneId() {
      return GetSelectedAdapter().ZoneId;
    }

    public string GetDnsServerList() {
      return GetSelectedAdapter().DnsServers;
    }

    internal ElementList GetAdapterList() {
      return poState.Task;
    }

    /// <summary>
    /// Loads adapters on demand when nothing is selected. If loading finds no adapters,
    /// SelectAdapter(0) throws instead of returning null.
    /// </summary>
    private AdapterEntry GetSelectedAdapter() {
      if (poState.Buffer == null) {
        LoadAdapters();
      }
      return poState.Buffer;
    }

    private NetworkParameters GetLocalNetworkParameters() {
      if (SessionBase.GetSignatureAlgorithm()) {
        // This functionality is not available on Mono
        throw new ConnectionException(SessionBase.CodeAborted, "This functionality is not available on Mono.");
      }
      // Network parameters are fetched once and reused until Reset clears the cache.
      if (poNetwork == null) {
        poNetwork = NetworkInfoBase.GetNetworkParameters(857, 810);
      }
      return poNetwork;
    }

    /// <summary>
    /// Rebuilds the adapter list from scratch. It clears Task, asks NetworkAdapterReader for
    /// interfaces using the current IsCanceled flag, and wraps each one as AdapterInfo, then
    /// AdapterEntry.
    /// </summary>
    internal void LoadAdapters() {
      if (SessionBase.GetSignatureAlgorithm()) {
        throw new ConnectionException(SessionBase.CodeAborted, "This functionality is not available on Mono.");
      }
      poState.Task.Clear();
      ArrayList infos = new ArrayList();
      try {
        NetworkAdapterReader.QueryAdapterInfo<IList>(infos, poState.IsCanceled, 'Ȩ', 591);
      }
      catch (CSystemException ex) {
        // Query failures of type CSystemException are rethrown as code 310 with the underlying
        // message, and Task stays empty.
        throw new ConnectionException(310, "Adapter information is unavailable. Error: " + ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 444, 495));
      }
      foreach (System.Net.NetworkInformation.NetworkInterface adapter in infos) {
        poState.Task.Add(new AdapterEntry(new AdapterInfo(adapter)));
      }
      // Always ends by selecting the first adapter, so any earlier selection is lost. An empty
      // result makes this throw "Adapter index out of range."
      SelectAdapter(0);
    }

    /// <summary>
    /// Keeps the same adapter selected across a reload. It remembers the current name, reloads
    /// (which selects index 0), then selects the first entry whose name matches. It needs Buffer to
    /// be non-null beforehand.
    /// </summary>
    internal void SelectMatchingAdapter() {
      string name = poState.Buffer.AdapterName;
      LoadAdapters();
      // If no reloaded adapter matches the name, the selection stays on index 0 as set by
      // LoadAdapters.
      for (int i = 0; i < poState.Task.Count; i++) {
        if (TextHelper2.Matches<string, string>(((AdapterEntry)poState.Task[i]).AdapterName, name, 785, 806)) {
          SelectAdapter(i);
          break;
        }
      }
    }

    /// <summary>
    /// Drops every pending request (limit 0) before reloading, so callbacks still queued for them
    /// return without resolving anything.
    /// </summary>
    internal void Reset() {
      ResolvedAddresses = "";
      HostName = "";
      ResolvedAddress = "";
      poNetwork = null;
      TrimRequestQueue(0);
      LoadAdapters();
    }

    /// <summary>
    /// Runs under syncObject so the count check and the assignment cannot interleave with
    /// QueueRequest or ResolveCallback.
    /// </summary>
    public void SetMaxRequests(int value) {
      lock (syncObject) {
        if (poState.Pending.Count > 0) {
          throw new ConnectionException(UnableToProcessMSG, "Request queue must be empty for this operation.");
        }
        maxRequests = value;
      }
    }

    public int GetMaxRequests() {
      return maxRequests;
    }

	  /// <summary>
	  ///Releases the DHCP lease of the selected network adapter.
	  /// </summary>
    public void ReleaseDhcp() {
      // Both DHCP methods need an explicit selection and a DHCP-enabled adapter, and fail with
      // code 202 otherwise.
      if (poState.Buffer == null) {
        throw new ConnectionException(202, "You must select an adapter before calling DHCPRelease.");
      }
      if (!poState.Buffer.DhcpEnabled) {
        throw new ConnectionException(202, "The selected adapter does not support DHCP.");
      }
      // After the lease change, the adapter list is read again and the same adapter reselected by
      // name, so getters such as GetIpAddress and GetLeaseExpires show the new state.
      poState.Buffer.ReleaseAdapterDhcp();
      SelectMatchingAdapter();
    }

	  /// <summary>
	  ///Renews the DHCP lease of the selected network adapter.
	  /// </summary>
    public void RenewDhcp() {
      if (poState.Buffer == null) {
        throw new ConnectionException(202, "You must select an adapter before calling DHCPRenew.");
      }
      if (!poState.Buffer.DhcpEnabled) {
        throw new ConnectionException(202, "This adapter does not support DHCP.");
      }
      poState.Buffer.RenewAdapterDhcp();
      SelectMatchingAdapter();
    }

    public string ParseIntValue2(string sCommand) {
      string result;
      try {
        if (SessionBase.GetSignatureAlgorithm()) {
          throw new ConnectionException(SessionBase.CodeAborted, "This functionality is not available on Mono.");
        }
        // Returns the given command with the configured ARP address appended; with "ARPAddress"
        // unset, the command comes back unchanged.
        result = sCommand + psArpAddress;
      }
      catch (CSystemException ex) {
        throw new ConnectionException(SessionBase.CodeProtocol, ExceptionMessageReader.GetExceptionMessage<Exception>(ex, 55, 100));
      }
      return result;
    }

    internal string ResolveForward(string host) {
      return QueueRequest(host, REQUEST_LOOKUPHOST, true);
    }

    internal string ResolveReverse(string host) {
      return QueueRequest(host, REQUEST_REVLOOKUP, true);
    }

    /// <summary>
    /// Adds a request to Pending and queues it on the thread pool under syncObject. With block
    /// true, it waits until the request is Completed and then surfaces any stored error. With block
    /// false, it returns at once.
    /// </summary>
    private string QueueRequest(string host, int nMode, bool block) {
      lock (syncObject) {
        // The queue counts as full when it is exactly at maxRequests, and the request is refused
        // with code 131.
        if (poState.Pending.Count == maxRequests) {
          throw new ConnectionException(131, "Request queue is full.");
        }
        // Ids come from a pre-incremented counter, so the first request is id 1. Reset does not
        // restart it, and ReportStatus uses the id to tie status events to requests.
        DnsRequest req = new DnsRequest(host, nMode, ++nRequestCount, block);
        poState.Pending.Add(req);
        ThreadPool.QueueUserWorkItem(poState.Callback, req);
        if (block) {
          while (!req.Completed) {
            // The loop rechecks Completed after each WaitRemaining call, because the flag is set
            // by the thread-pool callback in CompleteRequest.
            WaitRemaining();
          }
          ThrowPendingErrors();
        }
        // For a non-blocking request, Result is still unset when it is returned here; the outcome
        // arrives through the shared fields and the event sink.
        return req.Result;
      }
    }

    /// <summary>
    /// Strips an IPv6 scope suffix: "fe80::1%3" becomes "fe80::1". A '%' at index 0 is left in
    /// place because the check needs index &gt; 0.
    /// </summary>
    private static string FormatAddress(IPAddress addr) {
      string text = addr.ToString();
      int index = text.IndexOf("%");
      if (index > 0) {
        text = text.Substring(0, index);
      }
      return text;
    }

    /// <summary>
    /// Runs on a thread-pool thread. If the request is no longer in Pending (for example,
    /// TrimRequestQueue or Reset removed it), it returns without resolving anything and only
    /// marks the request Completed.
    /// </summary>
    private void ResolveCallback(object o) {
      DnsRequest req = (DnsRequest)o;
      lock (syncObject) {
        // The membership check and the early exit happen under the lock, so a request trimmed just
        // before this point is never resolved. A blocking waiter still sees Completed.
        if (!poState.Pending.Contains(req)) {
          req.Completed = true;
          return;
        }
      }
      IPHostEntry hostEntry = null;
      try {
        hostEntry = As2Sender.ResolveHost<string>(req.Query, 272, 'Đ') as IPHostEntry;
      }
      catch (Exception ex) {
        string message = "Could not resolve remote host: " + ConnectionException.GetExceptionText(ex);
        CompleteRequest(req, new ConnectionException(ResolveFailedCode, message));
        return;
      }
      IPAddress[] addresses = hostEntry.AddressList;
      string hostName = hostEntry.HostName;
      string firstAddress = "";
      StringBuilder others = new StringBuilder();
      for (int i = 0; i < addresses.Length; i++) {
        if (addresses[i].AddressFamily == AddressFamily.InterNetwork) {
          if (string.IsNullOrEmpty(firstAddress)) {
            firstAddress = FormatAddress(addresses[i]);
          }
          else {
            if (others.Length > 0) {
              others.Append(" ");
            }
            others.Append(FormatAddress(addresses[i]));
          }
        }
      }
      // This second pass picks up non-IPv4 addresses. If no IPv4 address exists, the first of
      // these becomes firstAddress.
      for (int i = 0; i < addresses.Length; i++) {
        if (addresses[i].AddressFamily != AddressFamily.InterNetwork) {
          if (string.IsNullOrEmpty(firstAddress)) {
            firstAddress = FormatAddress(addresses[i]);
          }
          else {
            if (others.Length > 0) {
              others.Append(" ");
            }
            others.Append(FormatAddress(addresses[i]));
          }
        }
      }
      string otherAddresses = others.ToString();
      // Aliases are joined with single spaces and stored in AllAddresses, not the address list.
      string aliases = string.Join(" ", hostEntry.Aliases);
      // All four shared fields are written under one lock so readers never see a mix of two
      // lookups.
      lock (syncObject) {
        HostName = hostName;
        ResolvedAddress = firstAddress;
        AllAddresses = aliases;
        ResolvedAddresses = otherAddresses;
        // For a LOOKUPHOST request, the query text replaces ResolvedAddress and the resolved
        // HostName is the result. For REVLOOKUP, the query replaces HostName and the first address
        // is the result.
        switch (req.Direction) {
          case REQUEST_LOOKUPHOST:
            ResolvedAddress = req.Query;
            req.Result = HostName;
            break;
          case REQUEST_REVLOOKUP:
            HostName = req.Query;
            req.Result = ResolvedAddress;
            break;
        }
        CompleteRequest(req, null);
      }
    }

    /// <summary>
    /// Finishes a request on success or failure in a fixed order. It reports any error, removes the
    /// request from Pending, sends a status event, stores the error for synchronous callers, and
    /// only then sets Completed.
    /// </summary>
    private void CompleteRequest(DnsRequest paReq, ConnectionException loe) {
      if (loe != null) {
        // On failure the error is passed to ReportResult before the status event, for both
        // blocking and non-blocking requests.
        ReportResult(loe);
      }
      lock (syncObject) {
        poState.Pending.Remove(paReq);
      }
      ReportStatus(paReq.RequestId, loe);
      // Only a blocking request stores the error through SetError, where ThrowPendingErrors in
      // QueueRequest can pick it up. Asynchronous failures surface only through events.
      if (loe != null && paReq.IsSynchronous) {
        SetError(loe);
      }
      // Completed is set last, so a waiting caller never resumes before Pending and the status
      // report are up to date.
      paReq.Completed = true;
    }

    /// <summary>
    /// Queues a LOOKUPHOST request without waiting; the outcome later appears in the shared fields
    /// and through ReportStatus.
    /// </summary>
    internal void SetCulture(string host) {
      QueueRequest(host, REQUEST_LOOKUPHOST, false);
    }

    internal string GetResolvedAddress() {
      lock (syncObject) {
        return ResolvedAddress;
      }
    }

    internal string GetAllAddresses() {
      lock (syncObject) {
        return AllAddresses;
      }
    }

    /// <summary>
    /// Queues a REVLOOKUP request without waiting, in the same way as SetCulture.
    /// </summary>
    internal void BeginReverseLookup(string host) {
      QueueRequest(host, REQUEST_REVLOOKUP, false);
    }

    internal string GetLocalHostName() {
      lock (syncObject) {
        return HostName;
      }
    }

    /// <summary>
    /// An IOException while building the text yields an empty string instead of an exception.
    /// </summary>
    internal string ReadStatusText() {
      string text;
      try {
        text = MelmeTro.status_rst.BuildHostToken(5, 98);
      }
      catch (IOException) {
        text = "";
      }
      return text;
    }

    internal string GetResolvedAddresses() {
      lock (syncObject) {
        return ResolvedAddresses;
      }
    }

    /// <summary>
    /// Drops the oldest pending requests first until at most count remain; negative counts act as
    /// zero. With five pending and count 2, the three oldest are removed. Their callbacks then find
    /// them missing and return.
    /// </summary>
    internal void TrimRequestQueue(int count) {
      if (count < 0) {
        count = 0;
      }
      lock (syncObject) {
        while (poState.Pending.Count > count) {
          poState.Pending.RemoveAt(0);
        }
      }
    }

    internal int GetRequestCount() {
      lock (syncObject) {
        return poState.Pending.Count;
      }
    }

    internal int GetRequestSequence() {
      lock (syncObject) {
        return nRequestCount;
      }
    }

    internal string GetPageUrl() {
      return psPageUrl;
    }

    internal string GetServiceName() {
      return psServiceName;
    }

    internal void SetServiceUrl(string value) {
      psServiceName = value;
      // Looks up the service by name under the current protocol, then copies its port into
      // ItemCount and its protocol into psProtocol. A null protocol becomes an empty string.
      servent entry = DataContentParser.GetServiceByName<string, string>(value, psProtocol, 191, 200);
      psPageUrl = MelmeTro.includes.pageurl_rst.GetHostAliases(entry, 'Ô', 'Ý');
      // ItemCount serves as the port value, and GetPort and SetPort read and write it.
      poState.ItemCount = entry.port;
      psProtocol = entry.protocol == null ? "" : entry.protocol;
    }

    internal int GetPort() {
      return poState.ItemCount;
    }

    internal void SetPort(int value) {
      poState.ItemCount = value;
      // The reverse of SetServiceUrl: the port and current protocol select a service entry. A null
      // name or protocol in the entry is stored as an empty string.
      servent entry = TaggedSequence.GetServiceEntry<string>(value, psProtocol, 144, 149);
      psPageUrl = MelmeTro.includes.pageurl_rst.GetHostAliases(entry, 'ʺ', 'ʳ');
      psServiceName = entry.name == null ? "" : entry.name;
      psProtocol = entry.protocol == null ? "" : entry.protocol;
    }

    internal string GetProtocolName() {
      return psProtocol;
    }

    internal void SetProtocolName(string value) {
      psProtocol = value;
    }

    /// <summary>
    /// Sends a per-request status event: code 0 with "OK" on success, otherwise the error's code
    /// and description.
    /// </summary>
    internal void ReportStatus(int requestId, ConnectionException error) {
      // No status is sent when there is no event sink, or when the session already holds an error
      // in lastError.
      if (poEvents == null || lastError != null) {
        return;
      }
      if (error != null) {
        poEvents.WriteIndex(requestId, error.ReadErrorCode(), error.Describe());
      }
      else {
        poEvents.WriteIndex(requestId, 0, "OK");
      }
    }

    /// <summary>
    /// Forwards result notifications to the event sink with the code and text unchanged, and does
    /// nothing when there is no sink.
    /// </summary>
    public override void OnResult(int code, string text) {
      if (poEvents != null) {
        poEvents.WriteIndex(code, text);
      }
    }
  }

  /// <summary>
  /// One queued host lookup shared between the caller and the thread-pool callback.
  /// </summary>
  internal sealed class DnsRequest {
    public int Direction;
    public string Query;
    public int RequestId;
    public bool IsSynchronous;
    public string Result;
    /// <summary>
    /// Written by the callback thread and polled by a blocking caller in QueueRequest; it starts
    /// false and is set true only once the request has been handled or dropped.
    /// </summary>
    public bool Completed = false;

    public DnsRequest(string query, int direction, int requestId, bool isSynchronous) {
      Query = query;
      Direction = direction;
      RequestId = requestId;
      IsSynchronous = isSynchronous;
    }
  }

  /// <summary>
  /// Snapshot of one adapter's settings, copied from AdapterInfo when the list loads. It is not
  /// refreshed afterwards, so changes need another LoadAdapters.
  /// </summary>
  internal sealed class AdapterEntry {
    public int ComboIndex = 0;
    public string AdapterName = "";
    public string Description = "";
    public string PhysicalAddress = "";
    public int Index = 0;
    public string AdapterType = "";
    public bool DhcpEnabled = false;
    public string IpAddress = "";
    public string IpV6Address = "";
    public string SubnetMask = "";
    public string OtherIpAddresses = "";
    public string Gateways = "";
    public string DhcpServers = "";
    public string DnsServers = "";
    public bool UsesWins = false;
    public string PrimaryWinsServer = "";
    public string SecondaryWinsServer = "";
    public string LeaseObtained = new DateTime(621355968000000000L).ToString();
    public string LeaseExpires = new DateTime(621355968000000000L).ToString();
    public int ZoneId = 0;
    public string DadState = "";
    public string IpV6DadState = "";
    public string OtherDadStates = "";

    public AdapterEntry(AdapterInfo info) {
      AdapterName = info.AdapterName;
      ComboIndex = info.ComboIndex;
      AdapterType = info.AdapterType;
      Description = info.Description;
      PhysicalAddress = info.PhysicalAddress;
      Index = info.Index;
      DhcpEnabled = info.DhcpEnabled;
      IpAddress = info.IpAddress;
      IpV6Address = info.IpV6Address;
      SubnetMask = info.SubnetMask;
      OtherIpAddresses = info.OtherIPAddresses;
      Gateways = info.Gateways;
      DhcpServers = info.DhcpServers;
      DnsServers = info.DnsServers;
      UsesWins = info.UsesWINS;
      // WINS server addresses are copied only when the adapter uses WINS; otherwise both keep
      // their empty-string defaults.
      if (info.UsesWINS) {
        PrimaryWinsServer = info.PrimaryWINSServer;
        SecondaryWinsServer = info.SecondaryWINSServer;
      }
      LeaseObtained = info.LeaseObtained;
      LeaseExpires = info.LeaseExpires;
      ZoneId = info.ZoneId;
      DadState = info.DadState;
      IpV6DadState = info.IpV6DadState;
      OtherDadStates = info.OtherDadStates;
    }

    public string GetAdapterType() {
      return AdapterType;
    }

    public string GetAdapterName() {
      return AdapterName;
    }

    public string GetDescription() {
      return Description;
    }

    public string GetPhysicalAddress() {
      return PhysicalAddress;
    }

    public int GetIndex() {
      return Index;
    }

    public bool IsDhcpEnabled() {
      return DhcpEnabled;
    }

    public string GetDhcpServers() {
      return DhcpServers;
    }

    public string GetIpAddress() {
      return IpAddress;
    }

    public string GetSubnetMask() {
      return SubnetMask;
    }

    public string GetOtherIpAddresses() {
      return OtherIpAddresses;
    }

    public string GetGateways() {
      return Gateways;
    }

    public string GetDnsServers() {
      return DnsServers;
    }

    public bool IsUsingWins() {
      return UsesWins;
    }

    public string GetPrimaryWinsServer() {
      return PrimaryWinsServer;
    }

    public string GetSecondaryWinsServer() {
      return SecondaryWinsServer;
    }

    public string GetLeaseObtained() {
      return LeaseObtained;
    }

    public string GetLeaseExpires() {
      return LeaseExpires;
    }

    public int GetZoneId() {
      return ZoneId;
    }

    public string GetDadState() {
      return DadState;
    }

    public string GetIpV6DadState() {
      return IpV6DadState;
    }

    public string GetOtherDadStates() {
      return OtherDadStates;
    }

    /// <summary>
    /// Release passes true and renew passes false to the same call, addressing the adapter by
    /// AdapterName.
    /// </summary>
    public void ReleaseAdapterDhcp() {
      Worksheet.RowColumnFormats.RowInfo.RenewAddress<string>(AdapterName, true, 787, 804);
    }

    public void RenewAdapterDhcp() {
      Worksheet.RowColumnFormats.RowInfo.RenewAddress<string>(AdapterName, false, 866, 853);
    }

    internal sealed class ByteBlock {
      internal int Length;
      internal byte[] Data;

      internal ByteBlock() {
      }
    }
  }
}
