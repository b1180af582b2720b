/*
 * Runs a whois lookup that can have two stages, with port 43 as the default. If no registrar
 * server is known yet, it asks whoisServer with "domain <name>" and scans each reply for "whois
 * server:" to find the registrar host. It then asks that host for the bare name and collects every
 * reply line until the connection closes. state.index marks busy (1) or idle (0) under syncObject;
 * while busy, the server setters and a new lookup fail with code 531. The collected text is read
 * with GetFileSize, and events go to an optional ICursorHandler.
 */
using System;
using System.Threading;

namespace QuadeRix
{
    internal sealed class WhoisClient2 : TransferConnection
    {
        /// <summary>
        /// Thrown when a lookup ends and registrarServer is still empty.
        /// </summary>
        public const int RegistrarErrorCode = 125;

        public const int BusyErrorCode = 531;

        private const int DefaultPort = 43;

        private const int IdleState = 0;

        private const int BusyState = 1;

        /// <summary>
        /// An empty value means the next lookup must discover the registrar first. Once set, by
        /// discovery or by AddSignedElementId, later lookups skip discovery and reuse it.
        /// </summary>
        private string registrarServer;

        private string whoisServer;

        private ICursorHandler events;

        /// <summary>
        /// index is 0 when idle and 1 during a lookup; item is the buffer that holds the
        /// registrar's reply text.
        /// </summary>
        private ContextAdapter.PositionInfo state;

        public WhoisClient2(object aa, object ac) : base(aa, ac)
        {
            bool flag;
            int value = 0;
            state.index = value;
            registrarServer = "";
            whoisServer = "whois.internic.net";
            object obj = new TextBuffer3();
            state.item = obj as TextBuffer3;
            events = null;
            flag = !(aa is ICursorHandler);
            if (!flag)
            {
                events = (ICursorHandler)aa;
            }
            // ConnectionExceptions from setting the port and the overwrite flag are ignored, so
            // construction does not fail on them.
            try
            {
                SetPort(DefaultPort);
                SetOverwriteFlag(true);
            }
            catch (ConnectionException)
            {
            }
        }

        /// <summary>
        /// Returns true only when no lookup is running.
        /// </summary>
        public bool GetSigningCertificate()
        {
            bool flag = state.index == 0;
            return flag;
        }

        /// <summary>
        /// A null name does nothing and an empty name calls AbortAction. Any other name runs the
        /// lookup with the busy slot held.
        /// </summary>
        public void LookupDomain(string aa)
        {
            int start;
            int end;
            bool flag = aa == null;
            if (!flag)
            {
                flag = EncodeStream.GetStringLength<string>(aa, 77, 122) == 0;
                if (flag)
                {
                    AbortAction();
                }
                else
                {
                    object obj2;
                    MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(obj2 = syncObject, '\u030B', 802);
                    try
                    {
                        // The busy check and the change to state 1 happen together under the lock.
                        flag = state.index != 0;
                        if (flag)
                        {
                            throw new ConnectionException(BusyErrorCode, "Busy performing current action.");
                        }
                        // Calls the base MarkComplete, not the override in this class, which only
                        // returns whoisServer.
                        base.MarkComplete();
                        WhoisClient2 client = this;
                        int num2 = 1;
                        client.state.index = num2;
                        domain = aa;
                    }
                    finally
                    {
                        ResponseWrapper.ReleaseLock<object>(obj2, '\u0187', 384);
                    }
                    try
                    {
                        // Discovery runs only when no registrar server is known.
                        flag = EncodeStream.GetStringLength<string>(registrarServer, 618, 605) == 0;
                        if (flag)
                        {
                            SetHeaderText(whoisServer);
                            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(obj2 = syncObject, '\u03C0', 1001);
                            try
                            {
                                SwitchConnection(true, true);
                            }
                            finally
                            {
                                ResponseWrapper.ReleaseLock<object>(obj2, '\u019A', 413);
                            }
                            SendData(EncodingHelper.EncodeDefault(TransferPump.ReplaceText<string, string, string>("domain ", aa, SessionBase.NewLine, '\u02ED', '\u02E6')));
                            // Keeps reading replies until a registrar host is found. The match
                            // position comes from the EncodeValue form of the text, and the scan
                            // then uses ResponseText itself.
                            while (EncodeStream.GetStringLength<string>(registrarServer, 133, 178) == 0)
                            {
                                AwaitResponse();
                                start = ConnectionHandlerBase2.FindTextIndex<string, string>(TransferEventsBase.EncodeValue<string>(ResponseText, '\u03CC', 983), "whois server:", 17, 121);
                                end = 0;
                                flag = start == -1;
                                if (!flag)
                                {
                                    try
                                    {
                                        // Trace: if the label starts at index 10, start moves past
                                        // the 13-character label to 23, then past any spaces or
                                        // tabs. end then moves forward to the next space or tab.
                                        // Any exception during either scan is ignored, which
                                        // leaves start or end where it stopped.
                                        start += EncodeStream.GetStringLength<string>("whois server:", 967, 1008);
                                        while (DotStuffedReader.CharAt<string>(ResponseText, start, '\u01AE', 446) == ' ' || DotStuffedReader.CharAt<string>(ResponseText, start, '\u024C', 604) == '\t')
                                        {
                                            start++;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    try
                                    {
                                        end = start;
                                        while (DotStuffedReader.CharAt<string>(ResponseText, end, '\u0214', 516) != ' ' && DotStuffedReader.CharAt<string>(ResponseText, end, 'J', 90) != '\t')
                                        {
                                            end++;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    registrarServer = EncodingHelper.Substring(ResponseText, start, end);
                                }
                            }
                            // The discovery connection is closed before the registrar is asked.
                            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(obj2 = syncObject, ';', 855);
                            try
                            {
                                SwitchConnection(false, true);
                            }
                            finally
                            {
                                ResponseWrapper.ReleaseLock<object>(obj2, '\u0339', 830);
                            }
                        }
                        // Clears the reply text of any earlier lookup before the registrar is
                        // asked.
                        this.state.item.SetCapacity(0);
                        SetHeaderText(registrarServer);
                        GenerateKeyParameters();
                        // The registrar gets the bare name followed by SessionBase.NewLine, with
                        // no "domain " prefix.
                        SendData(EncodingHelper.EncodeDefault(PathAndCryptoSupport.JoinPaths<string, string>(aa, SessionBase.NewLine, 903, 928)));
                        try
                        {
                            // Each reply is added with a newline. A ConnectionException with
                            // ProxyClient.ErrConnectionClosed counts as the normal end of the
                            // reply; any other code is rethrown.
                            while (IsSessionConnected())
                            {
                                AwaitResponse();
                                this.state.item.AppendString(ResponseText).AppendString(SessionBase.NewLine);
                            }
                        }
                        catch (ConnectionException ex)
                        {
                            if (ex.ReadErrorCode() != ProxyClient.ErrConnectionClosed)
                            {
                                throw;
                            }
                        }
                    }
                    finally
                    {
                        // Always disconnects, ignoring ConnectionException, then clears the busy
                        // slot and raises pending errors, all under the lock.
                        Monitor.Enter(obj2 = syncObject);
                        try
                        {
                            try
                            {
                                SwitchConnection(false, true);
                            }
                            catch (ConnectionException)
                            {
                            }
                            WhoisClient2 client2 = this;
                            int num2 = 0;
                            client2.state.index = num2;
                            ThrowPendingErrors();
                        }
                        finally
                        {
                            Monitor.Exit(obj2);
                        }
                        // An exception thrown here replaces any exception already leaving the try
                        // block.
                        flag = registrarServer.Length != 0;
                        if (!flag)
                        {
                            object obj3 = "Can't find registrar server for domain. Please supply in the Server property.";
                            throw new ConnectionException(RegistrarErrorCode, (string)obj3);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the text collected from the registrar by the last lookup.
        /// </summary>
        public string GetFileSize()
        {
            System.IComparable<string> comparable = state.item.ToText();
            return comparable as string;
        }

        public string GetRegistrarServer()
        {
            object obj = registrarServer;
            return (string)obj;
        }

        /// <summary>
        /// Sets the registrar server so discovery is skipped; null is stored as an empty string,
        /// which turns discovery back on. This fails with 531 during a lookup.
        /// </summary>
        public void AddSignedElementId(string aa)
        {
            object obj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(obj = syncObject, '\u020C', 549);
            try
            {
                bool flag = state.index != 0;
                if (flag)
                {
                    throw new ConnectionException(BusyErrorCode, "Busy performing current action.");
                }
                registrarServer = ((aa != null) ? aa : "");
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(obj, '\u024A', 589);
            }
        }

        /// <summary>
        /// Returns whoisServer and changes no state.
        /// </summary>
        public string MarkComplete()
        {
            System.Collections.IEnumerable enumerable = whoisServer;
            return (string)(object)enumerable;
        }

        /// <summary>
        /// Null is stored as an empty string; the call fails with 531 during a lookup.
        /// </summary>
        public void SetWhoisServer(string aa)
        {
            object obj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(obj = syncObject, '\u0094', 189);
            try
            {
                bool flag = state.index != 0;
                if (flag)
                {
                    throw new ConnectionException(BusyErrorCode, "Busy performing current action.");
                }
                whoisServer = ((aa != null) ? aa : "");
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(obj, '\u0235', 562);
            }
        }

        /// <summary>
        /// Returns the port number, not a host name.
        /// </summary>
        public int GetDefaultHost()
        {
            int result = GetPortNumber();
            return result;
        }

        public void SetPort(int aa)
        {
            SetPortNumber(aa);
        }

        /// <summary>
        /// Each override below does nothing when no ICursorHandler was given, and otherwise calls a
        /// handler method with a different name.
        /// </summary>
        public override void OnError(int aa, string ac)
        {
            bool flag = events == null;
            if (!flag)
            {
                events.OnStatusChanged(aa, ac);
            }
        }

        public override void OnMessageReceived(string aa, int ac, string ad, string ae)
        {
            bool flag = events == null;
            if (!flag)
            {
                events.OnLineReceived(aa, ac, ad);
            }
        }

        public override void OnClosed(int aa, string ac)
        {
            bool flag = events == null;
            if (!flag)
            {
                events.OnProgress(aa, ac);
            }
        }

        public override void OnResult(int aa, string ac)
        {
            bool flag = events == null;
            if (!flag)
            {
                events.OnError(aa, ac);
            }
        }

        /// <summary>
        /// Only the two handles are compared; key1 and key2 do not affect the result.
        /// </summary>
        internal static bool IsSameHandle(System.IntPtr first, System.IntPtr second, int key1, int key2)
        {
            return first == second;
        }
    }
}
