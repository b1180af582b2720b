namespace QuadeRix
{
    using MelmeTro;
    using System;

    /// <summary>
    /// Reader facade: property setters forward to the reader and rethrow ConnectionException
    /// wrapped as MelmeTroCodeException, while reader callbacks are forwarded to the optional event
    /// sink held in events.Record.
    /// </summary>
    public class BusConnection4 : ConnectionBase2, IEventDispatchSink, IDisposable
    {
        /// <summary>
        /// Format codes; GetFormat maps 0 to "EDIFACT" and 1 to "XML", and any other stored value
        /// makes it throw.
        /// </summary>
        public const int FormatEdifact = 0;
        public const int FormatXml = 1;
        /// <summary>
        /// Protocol codes 0 to 6; GetProtocolName and SetProtocolName translate them to and from
        /// the same names, in the same order.
        /// </summary>
        public const int ProtocolAutomatic = 0;
        public const int ProtocolBinary = 1;
        public const int ProtocolBizTalk = 2;
        public const int ProtocolSef = 3;
        public const int ProtocolBots = 4;
        public const int ProtocolAltova = 5;
        public const int ProtocolJson = 6;
        /// <summary>
        /// Line end codes 0 to 3, named NONE, CR, LF and CRLF by GetLineEndName and SetLineEndName.
        /// </summary>
        public const int LineEndNone = 0;
        public const int LineEndCr = 1;
        public const int LineEndLf = 2;
        public const int LineEndCrlf = 3;
        private NetworkAdapterReader reader;
        private MelmeTro.help.mft.pg_upgradeimport_rst.NodeHolder events;

        /// <summary>
        /// Builds the component with no sink, so every event method does nothing until SetOptions
        /// supplies one.
        /// </summary>
        public BusConnection4() : this((IPublicEventSink)null)
        {
        }

        /// <summary>
        /// The sink is stored before the reader is built, so callbacks raised while the reader is
        /// constructed already reach it.
        /// </summary>
        public BusConnection4(IPublicEventSink sink)
        {
            this.events = new MelmeTro.help.mft.pg_upgradeimport_rst.NodeHolder();
            this.reader = null;
            this.events.Record = sink;
            // A ConnectionException during setup is swallowed, which leaves reader null; after
            // that every accessor fails with NullReferenceException rather than
            // MelmeTroCodeException.
            try
            {
                this.reader = new NetworkAdapterReader(this, this);
                // Starting state: the flag read back by IsEnabled is false and the protocol is 0,
                // which GetProtocolName reports as AUTOMATIC.
                this.reader.c(false);
                this.reader.SetCount(0);
            }
            catch (ConnectionException)
            {
            }
        }

        /// <summary>
        /// Safe to call twice: reader is cleared after disposal, but any later accessor call then
        /// hits a null reader.
        /// </summary>
        public void Dispose()
        {
            if (this.reader != null)
            {
                this.reader.Dispose();
                this.reader = null;
            }
        }

        /// <summary>
        /// Replaces the event sink; passing null silences all event methods.
        /// </summary>
        public void SetOptions(IPublicEventSink sink)
        {
            this.events.Record = sink;
        }

        /// <summary>
        /// Getters call the reader without a try block, so a ConnectionException from the reader
        /// reaches the caller unwrapped.
        /// </summary>
        public string GetName()
        {
            return this.reader.E();
        }

        public void SetName(string value)
        {
            try
            {
                this.reader.k(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public string GetTag()
        {
            return this.reader.A();
        }

        public void SetTag(string value)
        {
            try
            {
                this.reader.E(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public int GetFlags()
        {
            return this.reader.H();
        }

        /// <summary>
        /// Both the unknown-value exception and any reader failure leave this method as
        /// MelmeTroCodeException.
        /// </summary>
        public string GetFormat()
        {
            int format;
            try
            {
                format = this.GetFlags();
                switch (format)
                {
                    case 0:
                        return "EDIFACT";
                    case 1:
                        return "XML";
                    default:
                        throw new ConnectionException("The Enum value '" + format + "' is invalid.");
                }
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void SetFormat(int value)
        {
            try
            {
                this.reader.H(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        /// <summary>
        /// Null input and names that match neither option both throw; a null result from TrimText
        /// falls through to the invalid-value error.
        /// </summary>
        public void SetFormatByName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string name = EnumParser.TrimText<string>(value, 551, 558);
                if (name != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "EDIFACT", 'ͬ', '͑'))
                    {
                        this.SetFormat(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "XML", '͵', '͈'))
                    {
                        this.SetFormat(1);
                        return;
                    }
                }
                // The message quotes the caller's untrimmed value, not the trimmed name.
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'ʿ', 'ʴ'));
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public string GetCharset()
        {
            return this.reader.X();
        }

        public void SetCharset(string value)
        {
            try
            {
                this.reader.j(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public string GetTitle()
        {
            return this.reader.o();
        }

        public void SetTitle(string value)
        {
            try
            {
                this.reader.q(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        /// <summary>
        /// The value read here is the one the constructor sets to false.
        /// </summary>
        public bool IsEnabled()
        {
            return this.reader.GetAttachments();
        }

        public void SetEnabled(bool value)
        {
            try
            {
                this.reader.c(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public string GetPath()
        {
            return this.reader.m();
        }

        public void SetPath(string value)
        {
            try
            {
                this.reader.D(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public int GetLimit()
        {
            return this.reader.v();
        }

        /// <summary>
        /// GetCount and SetLimit read and write through different reader members, so a limit just
        /// set is not necessarily what GetCount returns.
        /// </summary>
        public int GetCount()
        {
            return this.reader.GetKind();
        }

        public void SetLimit(int value)
        {
            try
            {
                this.reader.L(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public int GetProtocol()
        {
            return this.reader.GetCount();
        }

        public string GetProtocolName()
        {
            int protocol;
            try
            {
                protocol = this.GetProtocol();
                switch (protocol)
                {
                    case 0:
                        return "AUTOMATIC";
                    case 1:
                        return "BINARY";
                    case 2:
                        return "BIZ_TALK";
                    case 3:
                        return "SEF";
                    case 4:
                        return "BOTS";
                    case 5:
                        return "ALTOVA";
                    case 6:
                        return "JSON";
                    default:
                        throw new ConnectionException("The Enum value '" + protocol + "' is invalid.");
                }
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void SetProtocol(int value)
        {
            try
            {
                this.reader.SetCount(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        /// <summary>
        /// Unknown names throw; the switch only repeats the table value, so each name ends up as
        /// the code it is stored under.
        /// </summary>
        public void SetProtocolName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string name = EnumParser.TrimText<string>(value, 830, 823);
                if (name != null)
                {
                    // The table is built lazily on first use and shared through a static field, so
                    // its keys must match the names GetProtocolName returns.
                    if (LookupTables.LookupTable044 == null)
                    {
                        // The capacity of 7 matches the seven protocol names; add a key here
                        // whenever a protocol constant is added.
                        System.Collections.Generic.Dictionary<string, int> table = new System.Collections.Generic.Dictionary<string, int>(7);
                        table.Add("AUTOMATIC", 0);
                        table.Add("BINARY", 1);
                        table.Add("BIZ_TALK", 2);
                        table.Add("SEF", 3);
                        table.Add("BOTS", 4);
                        table.Add("ALTOVA", 5);
                        table.Add("JSON", 6);
                        LookupTables.LookupTable044 = table;
                    }
                    int index;
                    if (LookupTables.LookupTable044.TryGetValue(name, out index))
                    {
                        switch (index)
                        {
                            case 0:
                                this.SetProtocol(0);
                                return;
                            case 1:
                                this.SetProtocol(1);
                                return;
                            case 2:
                                this.SetProtocol(2);
                                return;
                            case 3:
                                this.SetProtocol(3);
                                return;
                            case 4:
                                this.SetProtocol(4);
                                return;
                            case 5:
                                this.SetProtocol(5);
                                return;
                            case 6:
                                this.SetProtocol(6);
                                return;
                        }
                    }
                }
                // Also reached when a table value has no switch case, so the table and the switch
                // must list the same codes.
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'ʗ', 'ʜ'));
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public int GetLineEnd()
        {
            return this.reader.j();
        }

        public string GetLineEndName()
        {
            int lineEnd;
            try
            {
                lineEnd = this.GetLineEnd();
                switch (lineEnd)
                {
                    case 0:
                        return "NONE";
                    case 1:
                        return "CR";
                    case 2:
                        return "LF";
                    case 3:
                        return "CRLF";
                    default:
                        throw new ConnectionException("The Enum value '" + lineEnd + "' is invalid.");
                }
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void SetLineEnd(int value)
        {
            try
            {
                this.reader.X(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void SetLineEndName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string name = EnumParser.TrimText<string>(value, 10, 3);
                if (name != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NONE", 'Ȭ', 'ȑ'))
                    {
                        this.SetLineEnd(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "CR", 'ȟ', 'Ȣ'))
                    {
                        this.SetLineEnd(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "LF", '·', '\u008A'))
                    {
                        this.SetLineEnd(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "CRLF", 'Ʌ', 'ɸ'))
                    {
                        this.SetLineEnd(3);
                        return;
                    }
                }
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void SetAttribute(string value)
        {
            try
            {
                this.reader.Vk(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public string ResolveAttribute(string name)
        {
            string result;
            try
            {
                // Read through the SessionBase view of the reader; errors come back wrapped.
                result = ((SessionBase)this.reader).GetConfigValue(name);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
            return result;
        }

        public void SetSchema(string value)
        {
            try
            {
                this.reader.FindLoop(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void SetVersion(string value)
        {
            try
            {
                this.reader.VV(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void SetOutputPath(string value)
        {
            try
            {
                this.reader.SaveSchema(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        /// <summary>
        /// The cast requires the caller to pass a StreamWrapper; any other Stream throws
        /// InvalidCastException, which is not wrapped.
        /// </summary>
        public void LoadStream(System.IO.Stream stream)
        {
            try
            {
                this.reader.SaveDocument((StreamWrapper)stream);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void Open()
        {
            try
            {
                this.reader.PP();
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void SetDocumentName(string value)
        {
            try
            {
                this.reader.VE(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void WriteStream(System.IO.Stream stream)
        {
            try
            {
                this.reader.Vp((StreamWrapper)stream);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void ReadStream(System.IO.Stream stream)
        {
            try
            {
                this.reader.Vj((StreamWrapper)stream);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void Close()
        {
            try
            {
                this.reader.Pl();
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        /// <summary>
        /// The event methods are virtual, so subclasses can intercept them; each forwards to the sink
        /// only when one is set and otherwise drops the event.
        /// </summary>
        public virtual void OnInterchangeStart(string a, string c, int d, string h)
        {
            if (this.events.Record != null)
            {
                this.events.Record.OnInterchangeBegin(a, c, d, h);
            }
        }

        public virtual void OnInterchangeEnd(string a, string c, string d)
        {
            if (this.events.Record != null)
            {
                this.events.Record.OnInterchangeClose(a, c, d);
            }
        }

        public virtual void OnBatchComplete()
        {
            if (this.events.Record != null)
            {
                this.events.Record.OnBatchDone();
            }
        }

        public virtual void OnGroupStart(string a, string c, int d, string h)
        {
            if (this.events.Record != null)
            {
                this.events.Record.OnGroupBegin(a, c, d, h);
            }
        }

        public virtual void OnSegmentError(int code, string message)
        {
            if (this.events.Record != null)
            {
                this.events.Record.OnSegmentFault(code, message);
            }
        }

        public virtual void OnTransactionStart(string a, string c)
        {
            if (this.events.Record != null)
            {
                this.events.Record.OnTransactionBegin(a, c);
            }
        }

        public virtual void OnGroupEnd(string a, string c, string d, string h)
        {
            if (this.events.Record != null)
            {
                this.events.Record.OnGroupClose(a, c, d, h);
            }
        }

        public virtual void OnTransactionEnd(string a, string c, string d)
        {
            if (this.events.Record != null)
            {
                this.events.Record.OnTransactionClose(a, c, d);
            }
        }

        public virtual void OnSegmentStart(string a, string c, string d)
        {
            if (this.events.Record != null)
            {
                this.events.Record.OnSegmentBegin(a, c, d);
            }
        }

        public virtual void OnLoopStart(string a)
        {
            if (this.events.Record != null)
            {
                this.events.Record.OnLoopBegin(a);
            }
        }

        public virtual void OnSegmentEnd(string a, string c, string d, string h)
        {
            if (this.events.Record != null)
            {
                this.events.Record.OnSegmentClose(a, c, d, h);
            }
        }

        public virtual void OnElementRead(int a, string c, int d, string h, string m, string p, string s, int t)
        {
            if (this.events.Record != null)
            {
                this.events.Record.OnElementParsed(a, c, d, h, m, p, s, t);
            }
        }
    }
}
