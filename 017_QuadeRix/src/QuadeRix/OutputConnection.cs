namespace QuadeRix
{
    using MelmeTro;
    using System;
    using System.IO;

    /// <summary>
    /// Writer facade: setters forward to the formatter held in state and wrap ConnectionException;
    /// log callbacks go to the optional writer in state.Arguments.
    /// </summary>
    internal class OutputConnection : OutputBase, IAckWriter, IDisposable
    {
        /// <summary>
        /// Write modes 0 to 2, named CREATE, OVERWRITE and APPEND by GetModeName and SetModeName.
        /// </summary>
        public const int WriteCreate = 0;
        public const int WriteOverwrite = 1;
        public const int WriteAppend = 2;
        public const int ProtocolAutomatic = 0;
        public const int ProtocolBinary = 1;
        public const int ProtocolBizTalk = 2;
        public const int ProtocolSef = 3;
        public const int ProtocolBots = 4;
        public const int ProtocolAltova = 5;
        public const int ProtocolJson = 6;
        public const int LineEndNone = 0;
        public const int LineEndCr = 1;
        public const int LineEndLf = 2;
        public const int LineEndCrlf = 3;
        private MelmeTro.help.mft.pg_valueitemformatters_rst.FormatterState state;

        public OutputConnection() : this((IEventLogWriter)null)
        {
        }

        /// <summary>
        /// The log writer is stored before the formatter is built, so events raised during
        /// construction can reach it.
        /// </summary>
        public OutputConnection(IEventLogWriter log)
        {
            this.state = new MelmeTro.help.mft.pg_valueitemformatters_rst.FormatterState();
            this.state.Formatter = null;
            this.state.Arguments = log;
            // A ConnectionException here is swallowed and leaves Formatter null, so later calls
            // fail with NullReferenceException.
            try
            {
                // The instance is created as a NumberParser and cast back through the `as`, so
                // Formatter is never null when the constructor completes normally.
                EdiWriter writer = new NumberParser(this, this);
                this.state.Formatter = writer as NumberParser;
                // Defaults: mode 0 (CREATE), empty text value and protocol 0 (AUTOMATIC).
                this.state.Formatter.SetFileWriteMode(0);
                this.state.Formatter.SetFileName("");
                this.state.Formatter.SetCount(0);
            }
            catch (ConnectionException)
            {
            }
        }

        /// <summary>
        /// Disposing twice is harmless, but later accessors then find a null Formatter.
        /// </summary>
        public void Dispose()
        {
            if (this.state.Formatter != null)
            {
                this.state.Formatter.Dispose();
                this.state.Formatter = null;
            }
        }

        public void SetListener(IEventLogWriter log)
        {
            this.state.Arguments = log;
        }

        public int GetMode()
        {
            return this.state.Formatter.GetTimeoutValue();
        }

        public string GetModeName()
        {
            int mode;
            try
            {
                mode = this.GetMode();
                switch (mode)
                {
                    case 0:
                        return "CREATE";
                    case 1:
                        return "OVERWRITE";
                    case 2:
                        return "APPEND";
                    default:
                        throw new ConnectionException("The Enum value '" + mode + "' is invalid.");
                }
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void SetMode(int value)
        {
            try
            {
                this.state.Formatter.SetFileWriteMode(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void SetModeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string name = EnumParser.TrimText<string>(value, 909, 900);
                if (name != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "CREATE", 'ʁ', 'ʼ'))
                    {
                        this.SetMode(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "OVERWRITE", 'Ê', '÷'))
                    {
                        this.SetMode(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "APPEND", '\u0094', '©'))
                    {
                        this.SetMode(2);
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

        /// <summary>
        /// Returns null when the formatter's value is not a byte array.
        /// </summary>
        public byte[] GetData()
        {
            return this.state.Formatter.GetEncryptionType() as byte[];
        }

        public string GetTextValue()
        {
            return this.state.Formatter.GetSigningCertificate2();
        }

        public void SetTextValue(string value)
        {
            try
            {
                this.state.Formatter.SetFileName(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        /// <summary>
        /// Protocol code, read through the SchemaDefinition view of the formatter; the names follow
        /// the same 0 to 6 order as the Protocol constants.
        /// </summary>
        public int GetIndex()
        {
            return ((SchemaDefinition)this.state.Formatter).GetCount();
        }

        public string GetIndexName()
        {
            int index;
            try
            {
                index = this.GetIndex();
                switch (index)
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
                        throw new ConnectionException("The Enum value '" + index + "' is invalid.");
                }
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void SetIndex(int value)
        {
            try
            {
                this.state.Formatter.SetCount(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        /// <summary>
        /// Same name table and rules as the reader's protocol setter, but kept in its own static
        /// field.
        /// </summary>
        public void SetIndexName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string name = EnumParser.TrimText<string>(value, 857, 848);
                if (name != null)
                {
                    // The table is built lazily on first use and kept in a shared static field.
                    if (LookupTables.LookupTable045 == null)
                    {
                        System.Collections.Generic.Dictionary<string, int> table = new System.Collections.Generic.Dictionary<string, int>(7);
                        table.Add("AUTOMATIC", 0);
                        table.Add("BINARY", 1);
                        table.Add("BIZ_TALK", 2);
                        table.Add("SEF", 3);
                        table.Add("BOTS", 4);
                        table.Add("ALTOVA", 5);
                        table.Add("JSON", 6);
                        LookupTables.LookupTable045 = table;
                    }
                    int index;
                    if (LookupTables.LookupTable045.TryGetValue(name, out index))
                    {
                        switch (index)
                        {
                            case 0:
                                this.SetIndex(0);
                                return;
                            case 1:
                                this.SetIndex(1);
                                return;
                            case 2:
                                this.SetIndex(2);
                                return;
                            case 3:
                                this.SetIndex(3);
                                return;
                            case 4:
                                this.SetIndex(4);
                                return;
                            case 5:
                                this.SetIndex(5);
                                return;
                            case 6:
                                this.SetIndex(6);
                                return;
                        }
                    }
                }
                // The message quotes the untrimmed input.
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", '͉', '͂'));
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        /// <summary>
        /// Line end code; the names follow the LineEnd constants 0 to 3.
        /// </summary>
        public int GetDepth()
        {
            return this.state.Formatter.GetCount();
        }

        public string GetDepthName()
        {
            int depth;
            try
            {
                depth = this.GetDepth();
                switch (depth)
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
                        throw new ConnectionException("The Enum value '" + depth + "' is invalid.");
                }
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void SetDepth(int value)
        {
            try
            {
                this.state.Formatter.SetSegmentSuffix(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        /// <summary>
        /// Accepts only the four line end names; null or anything else throws MelmeTroCodeException.
        /// </summary>
        public void SetDepthName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string name = EnumParser.TrimText<string>(value, 34, 43);
                if (name != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NONE", 'ʇ', 'ʺ'))
                    {
                        this.SetDepth(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "CR", 'Ƕ', 'ǋ'))
                    {
                        this.SetDepth(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "LF", 'ǐ', 'ǭ'))
                    {
                        this.SetDepth(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "CRLF", '˰', 'ˍ'))
                    {
                        this.SetDepth(3);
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

        public void SetPair(string name, string value)
        {
            try
            {
                this.state.Formatter.SetAttribute(name, value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public string ResolveText(string name)
        {
            string result;
            try
            {
                result = ((SessionBase)this.state.Formatter).GetConfigValue(name);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
            return result;
        }

        public void Reset()
        {
            try
            {
                this.state.Formatter.EndGroup();
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void Flush()
        {
            try
            {
                this.state.Formatter.EndInterchange();
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void Finish()
        {
            try
            {
                this.state.Formatter.EndTransaction();
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void Begin()
        {
            try
            {
                this.state.Formatter.EndElement();
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void Abort()
        {
            try
            {
                this.state.Formatter.FlushSegment();
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void Clear()
        {
            try
            {
                this.state.Formatter.GetFlag();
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
                this.state.Formatter.SaveSchema(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        /// <summary>
        /// The stream must actually be a StreamWrapper; other types fail at the cast, and that
        /// failure is not wrapped.
        /// </summary>
        public void LoadStream(Stream stream)
        {
            try
            {
                this.state.Formatter.SaveDocument((StreamWrapper)stream);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void Commit()
        {
            try
            {
                this.state.Formatter.StartRepeatingElement();
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void Release()
        {
            try
            {
                this.state.Formatter.GetCurrentValue();
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void ImportStream(Stream stream)
        {
            try
            {
                this.state.Formatter.SetOutput((StreamWrapper)stream);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void Rewind()
        {
            try
            {
                this.state.Formatter.NextComponent();
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void Seek()
        {
            try
            {
                this.state.Formatter.WriteEmptyElement();
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void Truncate()
        {
            try
            {
                this.state.Formatter.StartElement();
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void Sync()
        {
            try
            {
                this.state.Formatter.StartGroup();
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void SetSource(string value)
        {
            try
            {
                this.state.Formatter.GetConfigValue(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void SetDestination(string value)
        {
            try
            {
                this.state.Formatter.StartLoop(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void SetHeaderText(string value)
        {
            try
            {
                this.state.Formatter.StartSegment(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void SetFooterText(string value)
        {
            try
            {
                this.state.Formatter.StartTransaction(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void SetEncoding(string value)
        {
            try
            {
                this.state.Formatter.FindLoop(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        public void SetComment(string value)
        {
            try
            {
                this.state.Formatter.WriteComponentString(value);
            }
            catch (ConnectionException e)
            {
                throw new MelmeTroCodeException(e);
            }
        }

        /// <summary>
        /// The virtual handlers forward only when a log writer is set; otherwise the event is
        /// dropped.
        /// </summary>
        public virtual void OnMessage(int code, string message)
        {
            if (this.state.Arguments != null)
            {
                this.state.Arguments.OnLog(code, message);
            }
        }

        public virtual void OnDataReceived(byte[] data)
        {
            if (this.state.Arguments != null)
            {
                this.state.Arguments.OnData(data);
            }
        }

        public virtual void OnFileInfo(int a, string d, int p, string s, string t, string u, int aa)
        {
            if (this.state.Arguments != null)
            {
                this.state.Arguments.OnRowDetail(a, d, p, s, t, u, aa);
            }
        }
    }
}
