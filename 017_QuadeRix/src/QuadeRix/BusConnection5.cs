/*
 * Wraps one IdocSchemaGenerator, created in the constructor and kept in holder.S, behind a long
 * flat set of getters, setters and actions, and passes callback events on to an optional
 * IAuditSink kept in holder.f. Methods that change the generator's state catch ConnectionException
 * and rethrow it as ErrorCodeException2, while getters that return a generator value directly have
 * no try block, so their exceptions reach the caller unchanged. Many members first cast holder.S
 * to IdocConnector, RfcConnection or RfcConnection2 and then fetch a nested object such as
 * GetAttachments(), LoadLibraryPath(), GetSystemAttributes(), GetEncryptionType() or
 * GetSigningCertificate() again on every call. Integer codes are turned into fixed name strings by
 * switch statements, and names are turned back into codes by comparisons or by lazily built static
 * dictionaries. Dispose releases the generator and clears holder.S, so it has to be the last call
 * made on an instance.
 */
namespace QuadeRix
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

    /// <summary>
    /// The explicit IConnectionBase2 and IClientSession members further down call the public
    /// virtual On* methods, so a subclass that overrides one of those methods also changes what the
    /// matching interface call does.
    /// </summary>
    internal class BusConnection5 : IIdocFacade, IConnectionBase2, IClientSession, IDisposable { 
        public const int ModeDefault = 0;
        public const int ModeAlternate = 1;
        public const int ModeExtended = 2;
        /// <summary>
        /// Per-instance state for the whole class. Its S slot receives the IdocSchemaGenerator in
        /// the constructor and is set back to null by Dispose. Its f slot holds the current
        /// IAuditSink, which may be null.
        /// </summary>
        private MelmeTro.help.mft.pg_upgradeintro_rst.aiq holder;

        /// <summary>
        /// The cast gives the null literal a type so this call binds to the sink constructor.
        /// Events are dropped until SetAuditSink supplies a sink.
        /// </summary>
        public BusConnection5() : this((IAuditSink) null)
        {
        }

        /// <summary>
        /// Builds the generator with this instance as both of its constructor arguments, then gives
        /// it starting values. A null sink is accepted and only turns event forwarding off.
        /// </summary>
        public BusConnection5(IAuditSink sink)
        {
            // The holder is created before anything else because every other statement in the
            // constructor, and every member of the class, reads or writes through it.
            holder = new MelmeTro.help.mft.pg_upgradeintro_rst.aiq();
            holder.S = null;
            holder.f = null;
            // The sink is stored before the generator exists, so any event that reaches the On*
            // methods during the setup calls below already goes to this sink.
            holder.f = sink;
            // A ConnectionException from any setup call is caught below and not rethrown. The
            // calls after the one that failed are skipped, and if the IdocSchemaGenerator
            // constructor itself throws, holder.S keeps the null assigned above.
            try
            {
                // The same object is passed for both parameters, so the generator gets this
                // instance in both of the roles its constructor takes.
                holder.S = new IdocSchemaGenerator(this, this);
                // Starts at format index 0, which SetFormatName maps from PLAIN_TEXT.
                // SetFormatIndex makes this same SetImportFormat call later.
                holder.S.SetImportFormat(0);
                // An empty array goes through AppendBytes, the call that SetPayload,
                // SetPayloadRange and SetPayloadText also end in.
                holder.S.AppendBytes(new byte[0]);
                // Empty string through SetFieldTypeName, the same call that SetCommandText makes
                // with the caller's value.
                holder.S.SetFieldTypeName("");
                // Empty string through SetTextBuffer, the same call that SetSourceText makes.
                holder.S.SetTextBuffer("");
                // 60 goes through SetTimeout, the call SetWaitTime also makes. Nothing here states
                // a unit for the number.
                holder.S.SetTimeout(60);
            }
            catch (ConnectionException)
            {
            }
        }

        /// <summary>
        /// Each On* method reads holder.f at the moment of the call. A sink installed later by
        /// SetAuditSink receives only the events raised after that call, and while holder.f is null
        /// the event is dropped without any error.
        /// </summary>
        public virtual void OnStatement(string text)
        {
            if (holder.f != null)
            {
                holder.f.OnStatement(text);
            }
        }

        /// <summary>
        /// Catalog text is forwarded unchanged. IConnectionBase2.EndElement also ends here with its
        /// name argument.
        /// </summary>
        public virtual void OnCatalog(string text)
        {
            if (holder.f != null)
            {
                holder.f.OnCatalog(text);
            }
        }

        /// <summary>
        /// The code and description go to the sink's OnMessage. The sink interface has no OnResult
        /// of its own in this code.
        /// </summary>
        public virtual void OnResult(int code, string description)
        {
            if (holder.f != null)
            {
                holder.f.OnMessage(code, description);
            }
        }

        /// <summary>
        /// Name and value keep their order on the way to the sink. IConnectionBase2.AddElement also
        /// arrives here.
        /// </summary>
        public virtual void OnNameValue(string name, string value)
        {
            if (holder.f != null)
            {
                holder.f.OnNameValue(name, value);
            }
        }

        /// <summary>
        /// All five arguments reach the sink unchanged. The flags array is passed as the same
        /// reference, so anything a sink writes into it can be seen afterwards by whoever passed
        /// the array in.
        /// </summary>
        public virtual void OnBinaryData(byte[] data, string first, string second, string third, bool[] flags)
        {
            if (holder.f != null)
            {
                holder.f.OnBinaryData(data, first, second, third, flags);
            }
        }

        /// <summary>
        /// Notices from IConnectionBase2.SetName and from IClientSession.uN both end here, so the
        /// sink cannot tell which path raised a given notice.
        /// </summary>
        public virtual void OnNotice(string text)
        {
            if (holder.f != null)
            {
                holder.f.OnNotice(text);
            }
        }

        /// <summary>
        /// IConnectionBase2.BeginElement reaches the sink through this method, under the sink's
        /// OnAttributeSet name.
        /// </summary>
        public virtual void OnAttributeSet(string name, string value)
        {
            if (holder.f != null)
            {
                holder.f.OnAttributeSet(name, value);
            }
        }

        /// <summary>
        /// Log text goes to the sink's OnDebug. As with the other relays, nothing is written when
        /// no sink is set.
        /// </summary>
        public virtual void WriteLog(string text)
        {
            if (holder.f != null)
            {
                holder.f.OnDebug(text);
            }
        }

        // IConnectionBase2 reaches the events above in its own order (OnResult and WriteLog by
        // their names).
        void IConnectionBase2.WriteHeader(string text) { OnStatement(text); }
        void IConnectionBase2.EndElement(string name) { OnCatalog(name); }
        void IConnectionBase2.AddElement(string name, string value) { OnNameValue(name, value); }
        /// <summary>
        /// SendBuffer and IClientSession.J both end in OnBinaryData, so an override of OnBinaryData
        /// handles both.
        /// </summary>
        void IConnectionBase2.SendBuffer(byte[] data, string first, string second, string third, bool[] flags) { OnBinaryData(data, first, second, third, flags); }
        void IConnectionBase2.SetName(string text) { OnNotice(text); }
        void IConnectionBase2.BeginElement(string name, string value) { OnAttributeSet(name, value); }

        /// <summary>
        /// Disposes the generator once and then clears holder.S, so a second call finds null and
        /// does nothing. Call this last: apart from the On* relays and SetAuditSink, the members
        /// read holder.S and need it to be non-null.
        /// </summary>
        public void Dispose()
        {
            if (holder.S != null)
            {
                holder.S.Dispose();
                holder.S = null;
            }
        }

        /// <summary>
        /// Swaps the sink at any time without touching the generator. Passing null stops
        /// forwarding, and later events are dropped.
        /// </summary>
        public void SetAuditSink(IAuditSink sink)
        {
            holder.f = sink;
        }

        /// <summary>
        /// Returns the generator's GetAppend value. SetConnected writes that same value through
        /// SetAppend. This getter has no try block, so a ConnectionException reaches the caller
        /// unwrapped.
        /// </summary>
        public bool IsConnected()
        {
            return holder.S.GetAppend();
        }

        public void SetConnected(bool value)
        {
            // Pattern repeated by the state-changing members below: only ConnectionException is
            // caught, and it is rethrown as an ErrorCodeException2 built around it. Any other
            // exception type passes through unchanged.
            try
            {
                holder.S.SetAppend(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// Returns holder.S.IsConnected(), which is a different call from the GetAppend value that
        /// this class's own IsConnected returns.
        /// </summary>
        public bool IsAuthenticated()
        {
            return holder.S.IsConnected();
        }

        public void ResetSettings()
        {
            // Each call hands SetControlRecord a newly constructed SettingsBag. No values from
            // earlier calls are copied into it here.
            try
            {
                holder.S.SetControlRecord(new SettingsBag());
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// The control-field members from here on cast holder.S to IdocConnector and fetch
        /// GetAttachments() again on every call. If holder.S is not an IdocConnector the cast
        /// throws InvalidCastException, which the setters' catch blocks do not turn into
        /// ErrorCodeException2.
        /// </summary>
        public string GetControlTitle()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetTitle();
        }

        /// <summary>
        /// Like every control setter, the value goes through without any check or trimming. Only a
        /// ConnectionException raised by the attachments object is rewrapped.
        /// </summary>
        public void SetControlTitle(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetTitle(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// Reads GetFrameworkLabel on the attachments object, while SetControlHost writes through
        /// SetHost.
        /// </summary>
        public string GetControlHost()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetFrameworkLabel();
        }

        public void SetControlHost(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetHost(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// The body text is read through GetBody and cast to string. A null result stays null
        /// through the cast.
        /// </summary>
        public string GetControlBody()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetBody();
        }

        public void SetControlBody(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetBody(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// Reads GetLookupText on the attachments object, while SetControlRegion writes through
        /// SetRegion.
        /// </summary>
        public string GetControlRegion()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetLookupText();
        }

        public void SetControlRegion(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetRegion(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// Tag, version, name, path and the fields that follow pair Get and Set members of the same
        /// name on the attachments object.
        /// </summary>
        public string GetControlTag()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetTag();
        }

        public void SetControlTag(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetTag(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetControlVersion()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetVersion();
        }

        public void SetControlVersion(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetVersion(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// The control name is unrelated to the connection user or destination held on the
        /// RfcConnection parameter object further down. This pair goes only through the
        /// IdocConnector attachments.
        /// </summary>
        public string GetControlName()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetName();
        }

        public void SetControlName(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetName(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetControlPath()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetPath();
        }

        public void SetControlPath(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetPath(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// The source value is stored and read as a plain string, and no conversion happens at this
        /// level.
        /// </summary>
        public string GetControlSource()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetSource();
        }

        public void SetControlSource(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetSource(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetControlKind()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetKind();
        }

        public void SetControlKind(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetKind(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// The URL is passed on as a string with no parsing or validation in this class.
        /// </summary>
        public string GetControlUrl()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetUrl();
        }

        public void SetControlUrl(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetUrl(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetControlData()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetData();
        }

        public void SetControlData(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetData(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetControlLabel()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetLabel();
        }

        public void SetControlLabel(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetLabel(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// This user lives on the IdocConnector attachments, not on the RfcConnection parameter
        /// object that GetUser and SetUser use further down, so the two users are set separately.
        /// </summary>
        public string GetControlUser()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetUser();
        }

        public void SetControlUser(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetUser(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetControlGroup()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetGroup();
        }

        public void SetControlGroup(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetGroup(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// The port travels as a string here; this wrapper performs no numeric conversion of its
        /// own.
        /// </summary>
        public string GetControlPort()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetPort();
        }

        public void SetControlPort(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetPort(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// The token is returned as a plain string, and nothing in this class masks it.
        /// </summary>
        public string GetControlToken()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetToken();
        }

        /// <summary>
        /// Stores the token on the attachments object through SetToken, passing it on exactly as
        /// given.
        /// </summary>
        public void SetControlToken(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetToken(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetControlOwner()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetOwner();
        }

        public void SetControlOwner(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetOwner(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// The file value is only a string property here; nothing in this class opens the file it
        /// names.
        /// </summary>
        public string GetControlFile()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetFile();
        }

        public void SetControlFile(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetFile(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// The mode value is a free-form string on the attachments object and is not checked
        /// against the ModeDefault, ModeAlternate and ModeExtended numbers.
        /// </summary>
        public string GetControlMode()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetMode();
        }

        public void SetControlMode(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetMode(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetControlWire()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetWire();
        }

        public void SetControlWire(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetWire(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// The key is handed back as a string, and nothing here changes or masks it.
        /// </summary>
        public string GetControlKey()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetKey();
        }

        public void SetControlKey(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetKey(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetControlNote()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetNote();
        }

        public void SetControlNote(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetNote(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetControlUnit()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetUnit();
        }

        public void SetControlUnit(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetUnit(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// This string control field is separate from the numeric format index that GetFormatIndex
        /// and SetFormatIndex handle.
        /// </summary>
        public string GetControlFormat()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetFormat();
        }

        public void SetControlFormat(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetFormat(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// The value comes from the attachments object's GetValue, which is a different object from
        /// the IFieldAccessor GetValue used by the field and parameter data-type members.
        /// </summary>
        public string GetControlValue()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetValue();
        }

        public void SetControlValue(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetValue(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetControlExtra()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetExtra();
        }

        public void SetControlExtra(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetExtra(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetControlAlias()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetAlias();
        }

        public void SetControlAlias(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetAlias(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetControlScope()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetScope();
        }

        public void SetControlScope(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetScope(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetControlMark()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetMark();
        }

        public void SetControlMark(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetMark(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// The flag is a string on the attachments object, not a bool. Any meaning of its contents
        /// is left to the consumer.
        /// </summary>
        public string GetControlFlag()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetFlag();
        }

        public void SetControlFlag(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetFlag(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetControlRange()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetRange();
        }

        public void SetControlRange(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetRange(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// Limit, link, span and cursor follow the same pattern: a cast, GetAttachments(), and a
        /// same-named getter or setter.
        /// </summary>
        public string GetControlLimit()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetLimit();
        }

        public void SetControlLimit(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetLimit(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetControlLink()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetLink();
        }

        public void SetControlLink(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetLink(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetControlSpan()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetSpan();
        }

        public void SetControlSpan(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetSpan(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// Last of the attachments-based control fields. Everything above from GetControlTitle
        /// onwards shares the IdocConnector cast.
        /// </summary>
        public string GetControlCursor()
        {
            return (string) ((IdocConnector) holder.S).GetAttachments().GetCursor();
        }

        public void SetControlCursor(string value)
        {
            try
            {
                ((IdocConnector) holder.S).GetAttachments().SetCursor(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// Returns holder.S.GetCurrentSegment() as a long with no unit conversion in this class.
        /// </summary>
        public long GetTimeoutTicks()
        {
            return holder.S.GetCurrentSegment();
        }

        /// <summary>
        /// Each read runs ExecuteTransactional on the generator and casts the result to string. An
        /// object of another type would make the cast throw InvalidCastException.
        /// </summary>
        public string GetStatusText()
        {
            return (string) holder.S.ExecuteTransactional();
        }

        /// <summary>
        /// The index is read through GetTimeoutValue, while SetFormatIndex writes it through
        /// SetImportFormat. GetFormatName translates the value read here.
        /// </summary>
        public int GetFormatIndex()
        {
            return holder.S.GetTimeoutValue();
        }

        public string GetFormatName()
        {
            // Starts at 0 only so that the variable is definitely assigned; the switch expression
            // overwrites it before it is used.
            int num = 0;
            try
            {
                // Maps 0, 1 and 2 to PLAIN_TEXT, XML and AUTO, the reverse of SetFormatName's
                // checks. For example, index 1 returns "XML".
                switch (num = GetFormatIndex())
                {
                    case 0:
                        return "PLAIN_TEXT";

                    case 1:
                        return "XML";

                    case 2:
                        return "AUTO";
                }
                // Any other index, such as 3 or -1, reaches this throw. Asn1BitString.JoinValues
                // builds the message from the prefix, the number and the suffix, and the catch
                // below rethrows it as ErrorCodeException2.
                throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 97, 1));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void SetFormatIndex(int value)
        {
            try
            {
                // No range check is made here. Values that GetFormatName would reject are passed
                // straight to SetImportFormat, and the generator decides whether to accept them.
                holder.S.SetImportFormat(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void SetFormatName(string value)
        {
            try
            {
                // A null name raises a ConnectionException, which the catch below turns into
                // ErrorCodeException2 like every other failure in this method.
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                // The comparisons use the string returned by EnumParser.TrimText, not value
                // itself. A null result skips every comparison and lands on the invalid-value
                // throw.
                string key = (string) EnumParser.TrimText<string>(value, 698, 691);
                if (key != null)
                {
                    // Each match calls SetFormatIndex and returns, so later comparisons do not
                    // run. For example, "AUTO" fails the first two tests and then sets index 2.
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "PLAIN_TEXT", '\u0128', '\u0115'))
                    {
                        SetFormatIndex(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "XML", '\u0323', '\u031E'))
                    {
                        SetFormatIndex(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "AUTO", '\u01A5', '\u0198'))
                    {
                        SetFormatIndex(2);
                        return;
                    }
                }
                // The message quotes the caller's original value, not the key produced by
                // TrimText.
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// Calls GetAttachments on holder.S without a cast and treats the result as a byte array.
        /// The control-field and second-certificate members instead cast holder.S first and use
        /// further members of the returned object.
        /// </summary>
        public byte[] GetPayload()
        {
            return (byte[]) holder.S.GetAttachments();
        }

        public void SetPayload(byte[] value)
        {
            try
            {
                // The three payload setters all end in AppendBytes and differ only in how they
                // produce the bytes.
                holder.S.AppendBytes(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void SetPayloadRange(byte[] data, int offset, int length)
        {
            try
            {
                // offset and length go to EncodingHelper.SliceBytes without any check here. Only a
                // ConnectionException from the slice or the append is rewrapped.
                holder.S.AppendBytes(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void SetPayloadText(string text)
        {
            try
            {
                // The text is turned into bytes by EncodingHelper.EncodeDefault before the append,
                // so the encoding used is whatever that helper applies.
                holder.S.AppendBytes(EncodingHelper.EncodeDefault(text));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetCommandText()
        {
            // Reads GetCurrentTable and casts the result to string. SetCommandText writes through
            // SetFieldTypeName, the call the constructor made with an empty string.
            return (string) holder.S.GetCurrentTable();
        }

        public void SetCommandText(string value)
        {
            try
            {
                holder.S.SetFieldTypeName(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// The row count comes from GetCurrentType and the column count from GetCurrentSize.
        /// Neither getter catches exceptions.
        /// </summary>
        public int GetRowCount()
        {
            return holder.S.GetCurrentType();
        }

        public int GetColumnCount()
        {
            return holder.S.GetCurrentSize();
        }

        /// <summary>
        /// The result of GetBinaryData is cast to byte[]. A null result stays null.
        /// </summary>
        public byte[] GetRawBuffer()
        {
            return (byte[]) holder.S.GetBinaryData();
        }

        /// <summary>
        /// Reads GetTextData, while SetSourceText writes through SetTextBuffer.
        /// </summary>
        public string GetSourceText()
        {
            return (string) holder.S.GetTextData();
        }

        public void SetSourceText(string value)
        {
            try
            {
                holder.S.SetTextBuffer(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// Returns GetOverwrite. SetAutoCommit writes through the matching SetOverwrite call.
        /// </summary>
        public bool HasMoreRows()
        {
            return holder.S.GetOverwrite();
        }

        public void SetAutoCommit(bool value)
        {
            try
            {
                holder.S.SetOverwrite(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// The GetSystemAttribute* getters and the code getters among them each cast holder.S to
        /// RfcConnection and fetch GetSystemAttributes() again on every call. This block has no
        /// setters.
        /// </summary>
        public string GetSystemAttribute1()
        {
            return (string) ((RfcConnection) holder.S).GetSystemAttributes().GetDestination();
        }

        /// <summary>
        /// Reads GetOwnHost, while GetSystemAttribute3 reads GetPartnerHost from the same
        /// attributes object.
        /// </summary>
        public string GetSystemAttribute2()
        {
            return (string) ((RfcConnection) holder.S).GetSystemAttributes().GetOwnHost();
        }

        public string GetSystemAttribute3()
        {
            return (string) ((RfcConnection) holder.S).GetSystemAttributes().GetPartnerHost();
        }

        public string GetSystemAttribute4()
        {
            // The system number arrives here as a string. GetSystemNumber further down returns an
            // int from the parameter object instead.
            return (string) ((RfcConnection) holder.S).GetSystemAttributes().GetSystemNumber();
        }

        public string GetSystemAttribute5()
        {
            return (string) ((RfcConnection) holder.S).GetSystemAttributes().GetSystemId();
        }

        public string GetSystemAttribute6()
        {
            return (string) ((RfcConnection) holder.S).GetSystemAttributes().GetClient();
        }

        public string GetSystemAttribute7()
        {
            return (string) ((RfcConnection) holder.S).GetSystemAttributes().GetUser();
        }

        public string GetSystemAttribute8()
        {
            return (string) ((RfcConnection) holder.S).GetSystemAttributes().GetLanguage();
        }

        /// <summary>
        /// The raw partner-type code. GetPartnerTypeName turns it into a name.
        /// </summary>
        public int GetPartnerTypeCode()
        {
            return ((RfcConnection) holder.S).GetSystemAttributes().GetPartnerType();
        }

        public string GetPartnerTypeName()
        {
            int num = 0;
            try
            {
                // Codes 0 to 5 map to the six names listed. For example, 3 returns "EXTERNAL", and
                // 6 falls through to the throw.
                switch (num = GetPartnerTypeCode())
                {
                    case 0:
                        return "UNKNOWN";

                    case 1:
                        return "R2SERVER";

                    case 2:
                        return "R3SERVER";

                    case 3:
                        return "EXTERNAL";

                    case 4:
                        return "REGISTERED_EXTERNAL";

                    case 5:
                        return "SHM";
                }
                // An unknown code is reported as a ConnectionException and rewrapped by the catch
                // below, so callers only see ErrorCodeException2.
                throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 248, 152));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetSystemAttribute9()
        {
            return (string) ((RfcConnection) holder.S).GetSystemAttributes().GetIsoLanguage();
        }

        /// <summary>
        /// The own codepage is read as an int, while GetSystemAttribute10 returns the partner
        /// codepage as a string.
        /// </summary>
        public int GetSystemAttributeNumber1()
        {
            return ((RfcConnection) holder.S).GetSystemAttributes().GetCodepage();
        }

        public string GetSystemAttribute10()
        {
            return (string) ((RfcConnection) holder.S).GetSystemAttributes().GetPartnerCodepage();
        }

        public string GetSystemAttribute11()
        {
            return (string) ((RfcConnection) holder.S).GetSystemAttributes().GetRelease();
        }

        public int GetConnectionKindCode()
        {
            // Reads GetRfcType. GetConnectionKindName translates it with its own switch.
            return ((RfcConnection) holder.S).GetSystemAttributes().GetRfcType();
        }

        public string GetConnectionKindName()
        {
            int num = 0;
            try
            {
                // This switch is separate from the one in GetPartnerTypeName, so editing the names
                // in one does not change the other.
                switch (num = GetConnectionKindCode())
                {
                    case 0:
                        return "UNKNOWN";

                    case 1:
                        return "R2SERVER";

                    case 2:
                        return "R3SERVER";

                    case 3:
                        return "EXTERNAL";

                    case 4:
                        return "REGESTERED_EXTERNAL";

                    case 5:
                        return "SHM";
                }
                throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 951, 983));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetSystemAttribute12()
        {
            return (string) ((RfcConnection) holder.S).GetSystemAttributes().GetPartnerRelease();
        }

        public int GetPasswordStateCode()
        {
            // Reads GetPasswordState from the system attributes. GetPasswordStateName translates
            // it.
            return ((RfcConnection) holder.S).GetSystemAttributes().GetPasswordState();
        }

        public string GetPasswordStateName()
        {
            int num = 0;
            try
            {
                // Four known codes. For example, 2 returns "STATE_EXPIRED", and 4 or any negative
                // code reaches the throw.
                switch (num = GetPasswordStateCode())
                {
                    case 0:
                        return "STATE_UNKNOWN";

                    case 1:
                        return "STATE_OK";

                    case 2:
                        return "STATE_EXPIRED";

                    case 3:
                        return "STATE_CANT_BE_CHANGED";
                }
                throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 582, 550));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetSystemAttribute13()
        {
            return (string) ((RfcConnection) holder.S).GetSystemAttributes().GetKernelRelease();
        }

        public int GetRoleCode()
        {
            // Reads GetRfcRole. GetRoleName gives names for 0, 1 and 2 only.
            return ((RfcConnection) holder.S).GetSystemAttributes().GetRfcRole();
        }

        public string GetRoleName()
        {
            int num = 0;
            try
            {
                // For example, a role code of 1 returns "CLIENT", and 3 is reported as invalid.
                switch (num = GetRoleCode())
                {
                    case 0:
                        return "UNKNOWN";

                    case 1:
                        return "CLIENT";

                    case 2:
                        return "SERVER";
                }
                throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 437, 469));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetSystemAttribute14()
        {
            return (string) ((RfcConnection) holder.S).GetSystemAttributes().GetConversationId();
        }

        /// <summary>
        /// The trace level is an int, and GetSystemAttributeFlag reads the separate GetTrace bool.
        /// </summary>
        public int GetSystemAttributeNumber2()
        {
            return ((RfcConnection) holder.S).GetSystemAttributes().GetTraceLevel();
        }

        public bool GetSystemAttributeFlag()
        {
            return ((RfcConnection) holder.S).GetSystemAttributes().GetTrace();
        }

        public string GetSystemAttribute15()
        {
            return (string) ((RfcConnection) holder.S).GetSystemAttributes().GetProgramName();
        }

        public void SetConnectionSettings(string first, string second, string third, string fourth)
        {
            try
            {
                // A new ConnectionSettings2 is built from the four strings in parameter order on
                // each call and passed to SetSettings.
                holder.S.SetSettings(new ConnectionSettings2(first, second, third, fourth));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void BeginBatch()
        {
            try
            {
                // Uses the same SetSettings call as SetConnectionSettings but with a
                // ConnectionSettings2 from the parameterless constructor. Whichever of the two
                // runs last supplied the object passed most recently.
                holder.S.SetSettings(new ConnectionSettings2());
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// The connection parameters from here to GetUser live on the object returned by
        /// ((RfcConnection) holder.S).LoadLibraryPath(), fetched again on every call. The cast
        /// throws InvalidCastException when holder.S is not an RfcConnection.
        /// </summary>
        public string GetClient()
        {
            return (string) ((RfcConnection) holder.S).LoadLibraryPath().GetClient();
        }

        public void SetClient(string value)
        {
            try
            {
                ((RfcConnection) holder.S).LoadLibraryPath().SetClient(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public int GetCachePolicy()
        {
            // The int comes from GetConnectionType. GetCachePolicyName and SetCachePolicyName
            // translate it to and from names.
            return ((RfcConnection) holder.S).LoadLibraryPath().GetConnectionType();
        }

        public string GetCachePolicyName()
        {
            int num = 0;
            try
            {
                // 0 to 4 map to five names. For example, 2 returns "CLASSIC_UNICODE", and 5
                // reaches the throw.
                switch (num = GetCachePolicy())
                {
                    case 0:
                        return "NET_WEAVER";

                    case 1:
                        return "CLASSIC";

                    case 2:
                        return "CLASSIC_UNICODE";

                    case 3:
                        return "SOAP";

                    case 4:
                        return "JAVA_CONNECTOR";
                }
                throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 724, 692));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void SetCachePolicy(int value)
        {
            // No range check is made here. SetCachePolicyName only passes 0 to 4, but direct
            // callers can pass any int.
            try
            {
                ((RfcConnection) holder.S).LoadLibraryPath().SetConnectionType(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void SetCachePolicyName(string value)
        {
            try
            {
                // Null is rejected first, so TrimText never receives null from this method.
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                // The comparisons run in the order written on the string from EnumParser.TrimText,
                // and the first match returns.
                string key = (string) EnumParser.TrimText<string>(value, 209, 216);
                if (key != null)
                {
                    // For example, a key equal to "SOAP" fails the first three tests and calls
                    // SetCachePolicy(3).
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "NET_WEAVER", '\u00DC', '\u00E1'))
                    {
                        SetCachePolicy(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "CLASSIC", '\u0183', '\u01BE'))
                    {
                        SetCachePolicy(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "CLASSIC_UNICODE", '\u035D', '\u0360'))
                    {
                        SetCachePolicy(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "SOAP", '\u017A', '\u0147'))
                    {
                        SetCachePolicy(3);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "JAVA_CONNECTOR", '\u010F', '\u0132'))
                    {
                        SetCachePolicy(4);
                        return;
                    }
                }
                // Unknown names, and a null result from TrimText, end here with the caller's
                // original text in the message.
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetDestination()
        {
            return (string) ((RfcConnection) holder.S).LoadLibraryPath().GetDestination();
        }

        public void SetDestination(string value)
        {
            try
            {
                ((RfcConnection) holder.S).LoadLibraryPath().SetDestination(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// The gateway host is read through GetFrameworkLabel, while SetGatewayHost writes it. Both
        /// act on the same parameter object.
        /// </summary>
        public string GetGatewayHost()
        {
            return (string) ((RfcConnection) holder.S).LoadLibraryPath().GetFrameworkLabel();
        }

        public void SetGatewayHost(string value)
        {
            try
            {
                ((RfcConnection) holder.S).LoadLibraryPath().SetGatewayHost(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// The gateway service is a string, so any port number travels as text here.
        /// </summary>
        public string GetGatewayService()
        {
            return (string) ((RfcConnection) holder.S).LoadLibraryPath().GetGatewayService();
        }

        public void SetGatewayService(string value)
        {
            try
            {
                ((RfcConnection) holder.S).LoadLibraryPath().SetGatewayService(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// Reads GetLookupText, while SetAppServerHost writes through its own same-named setter.
        /// </summary>
        public string GetAppServerHost()
        {
            return (string) ((RfcConnection) holder.S).LoadLibraryPath().GetLookupText();
        }

        public void SetAppServerHost(string value)
        {
            try
            {
                ((RfcConnection) holder.S).LoadLibraryPath().SetAppServerHost(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// The language is held on the parameter object. GetSystemAttribute8 reads a language from
        /// the system attributes instead.
        /// </summary>
        public string GetLanguage()
        {
            return (string) ((RfcConnection) holder.S).LoadLibraryPath().GetLanguage();
        }

        public void SetLanguage(string value)
        {
            try
            {
                ((RfcConnection) holder.S).LoadLibraryPath().SetLanguage(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// The password comes back as a plain string, and nothing in this class masks it.
        /// </summary>
        public string GetPassword()
        {
            return (string) ((RfcConnection) holder.S).LoadLibraryPath().GetPassword();
        }

        /// <summary>
        /// Stored through SetPassword as given, with no trimming or check here.
        /// </summary>
        public void SetPassword(string value)
        {
            try
            {
                ((RfcConnection) holder.S).LoadLibraryPath().SetPassword(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetAuxiliaryText()
        {
            return (string) ((RfcConnection) holder.S).LoadLibraryPath().GetAuxiliaryText();
        }

        public void SetAuxiliaryText(string value)
        {
            try
            {
                ((RfcConnection) holder.S).LoadLibraryPath().SetAuxiliaryText(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// An int here, unlike the string returned by GetSystemAttribute4.
        /// </summary>
        public int GetSystemNumber()
        {
            return ((RfcConnection) holder.S).LoadLibraryPath().GetSystemNumber();
        }

        public void SetSystemNumber(int value)
        {
            try
            {
                ((RfcConnection) holder.S).LoadLibraryPath().SetSystemNumber(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// This user is the connection parameter. GetSystemAttribute7 reads a user from the system
        /// attributes.
        /// </summary>
        public string GetUser()
        {
            return (string) ((RfcConnection) holder.S).LoadLibraryPath().GetUser();
        }

        public void SetUser(string value)
        {
            try
            {
                ((RfcConnection) holder.S).LoadLibraryPath().SetUser(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public int GetTimeout()
        {
            // Reads the value that the constructor's SetTimeout(60) call and SetWaitTime write
            // through.
            return holder.S.GetTimeout();
        }

        public int GetSegmentCode()
        {
            // Reads ExecuteUnsupportedSoap through the IdocConnector cast as an int. The parameter
            // members further down call ExecuteUnsupportedSoap on holder.S without a cast and use
            // it as a list.
            return ((IdocConnector) holder.S).ExecuteUnsupportedSoap();
        }

        public string GetSegmentName()
        {
            // Reads GetCurrentName through the IdocConnector cast, while GetTargetName calls
            // GetCurrentName on holder.S directly.
            return (string) ((IdocConnector) holder.S).GetCurrentName();
        }

        public int GetFieldCount()
        {
            // The field count is Pop3Connection.CountItems applied to the list from
            // ((IdocConnector) holder.S).GetTimeoutValue(). The field accessors below address
            // entries of that list by index.
            return Pop3Connection.CountItems<ArrayList>(((IdocConnector) holder.S).GetTimeoutValue(), 967, '\u038B');
        }

        public string GetFieldName(int index)
        {
            // The list is fetched again on every call, and the entry that ListItemGetter.x returns
            // for the index is cast to IFieldAccessor. An entry of another type makes the cast
            // throw InvalidCastException.
            return (string) ((IFieldAccessor) ListItemGetter.x<ArrayList>(((IdocConnector) holder.S).GetTimeoutValue(), index, '\u02E4', 725)).GetTypeName();
        }

        public void SetFieldName(int index, string value)
        {
            // The index goes to the same lookup as the getter. Only a ConnectionException is
            // rewrapped; a bad cast passes through.
            try
            {
                ((IFieldAccessor) ListItemGetter.x<ArrayList>(((IdocConnector) holder.S).GetTimeoutValue(), index, 'H', 121)).SetTypeName(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetFieldValue(int index)
        {
            // The field value is read through GetDescription and written through SetDescription on
            // the accessor, not through GetValue.
            return (string) ((IFieldAccessor) ListItemGetter.x<ArrayList>(((IdocConnector) holder.S).GetTimeoutValue(), index, '\u0344', 885)).GetDescription();
        }

        public void SetFieldValue(int index, string value)
        {
            try
            {
                ((IFieldAccessor) ListItemGetter.x<ArrayList>(((IdocConnector) holder.S).GetTimeoutValue(), index, '\u02FD', 716)).SetDescription(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public int GetFieldLength(int index)
        {
            // The length is an int on the accessor. There is no check here against offset or the
            // record size.
            return ((IFieldAccessor) ListItemGetter.x<ArrayList>(((IdocConnector) holder.S).GetTimeoutValue(), index, '\u01F9', 456)).GetLength();
        }

        public void SetFieldLength(int index, int value)
        {
            try
            {
                ((IFieldAccessor) ListItemGetter.x<ArrayList>(((IdocConnector) holder.S).GetTimeoutValue(), index, '\u027D', 588)).SetLength(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetFieldDescription(int index)
        {
            // The field description is read through GetName and written through SetName, so these
            // names are swapped relative to the accessor's own members.
            return (string) ((IFieldAccessor) ListItemGetter.x<ArrayList>(((IdocConnector) holder.S).GetTimeoutValue(), index, '\u03DB', 1002)).GetName();
        }

        public void SetFieldDescription(int index, string value)
        {
            try
            {
                ((IFieldAccessor) ListItemGetter.x<ArrayList>(((IdocConnector) holder.S).GetTimeoutValue(), index, '\u024B', 634)).SetName(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public int GetFieldOffset(int index)
        {
            // Offset and length are independent setters. Nothing here keeps them consistent with
            // each other.
            return ((IFieldAccessor) ListItemGetter.x<ArrayList>(((IdocConnector) holder.S).GetTimeoutValue(), index, '\u01E3', 466)).GetOffset();
        }

        public void SetFieldOffset(int index, int value)
        {
            try
            {
                ((IFieldAccessor) ListItemGetter.x<ArrayList>(((IdocConnector) holder.S).GetTimeoutValue(), index, '\u01FA', 459)).SetOffset(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetFieldDataType(int index)
        {
            // The data type is read through the accessor's GetValue and written through SetValue.
            return (string) ((IFieldAccessor) ListItemGetter.x<ArrayList>(((IdocConnector) holder.S).GetTimeoutValue(), index, '\u0015', 36)).GetValue();
        }

        public void SetFieldDataType(int index, string value)
        {
            try
            {
                ((IFieldAccessor) ListItemGetter.x<ArrayList>(((IdocConnector) holder.S).GetTimeoutValue(), index, '\u00BE', 143)).SetValue(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public int GetTableCount()
        {
            // Table count, current index, text, path and length are all read directly from
            // holder.S.
            return holder.S.GetTableCount();
        }

        public int GetCurrentIndex()
        {
            return holder.S.GetCurrentIndex();
        }

        public void SetCurrentIndex(int value)
        {
            try
            {
                // The current index is written through SetFieldLength, while GetCurrentIndex reads
                // through GetCurrentIndex.
                holder.S.SetFieldLength(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetCurrentText()
        {
            return (string) holder.S.GetCurrentText();
        }

        public string GetCurrentPath()
        {
            return (string) holder.S.GetCurrentPath();
        }

        public int GetCurrentLength()
        {
            return holder.S.GetCurrentLength();
        }

        public void ResetFirstCert()
        {
            try
            {
                // The first certificate is set by passing a new CertificateRecord to
                // holder.S.SetFunction. This overload uses the record's parameterless constructor.
                holder.S.SetFunction(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void SelectFirstCert(string encoded)
        {
            try
            {
                // The string goes to the single-string CertificateRecord constructor without any
                // check here.
                holder.S.SetFunction(new CertificateRecord(encoded));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void SelectFirstCertData(byte[] data)
        {
            try
            {
                // Stays null when data is null. Otherwise it holds the result of
                // SinkBase.CloneObject cast to byte[].
                byte[] dataCopy = null;
                if (data != null)
                {
                    dataCopy = (byte[]) SinkBase.CloneObject<Array>(data, 12, '\u0001');
                }
                holder.S.SetFunction(new CertificateRecord(dataCopy));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void OpenFirstCert(int storeType, string store, string password, string subject)
        {
            try
            {
                // Store type, store, password and subject go to the four-argument
                // CertificateRecord constructor in that order. storeType is passed as a raw int
                // with no range check.
                holder.S.SetFunction(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void OpenFirstCertWithSubjectData(int storeType, string store, string password, byte[] subjectData)
        {
            try
            {
                // Only subjectData is optional here. A null subject array reaches
                // CertificateRecord as null.
                byte[] dataCopy = null;
                if (subjectData != null)
                {
                    dataCopy = (byte[]) SinkBase.CloneObject<Array>(subjectData, 1001, '\u03E4');
                }
                holder.S.SetFunction(new CertificateRecord(storeType, store, password, dataCopy));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void OpenFirstCertFromData(int storeType, byte[] storeData, string password, string subject)
        {
            try
            {
                // The store arrives as bytes instead of a path. A null array is passed on as null.
                byte[] dataCopy = null;
                if (storeData != null)
                {
                    dataCopy = (byte[]) SinkBase.CloneObject<Array>(storeData, 567, '\u023A');
                }
                holder.S.SetFunction(new CertificateRecord(storeType, dataCopy, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void OpenFirstCertFromDataWithSubjectData(int storeType, byte[] storeData, string password, byte[] subjectData)
        {
            try
            {
                // Each array is handled on its own, so either may be null while the other still
                // goes through CloneObject.
                byte[] dataCopy = null;
                byte[] extraCopy = null;
                if (storeData != null)
                {
                    dataCopy = (byte[]) SinkBase.CloneObject<Array>(storeData, 177, '\u00BC');
                }
                if (subjectData != null)
                {
                    extraCopy = (byte[]) SinkBase.CloneObject<Array>(subjectData, 927, '\u0392');
                }
                holder.S.SetFunction(new CertificateRecord(storeType, dataCopy, password, extraCopy));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetFirstCertValidFrom()
        {
            // First-certificate properties are read and changed through ((RfcConnection2)
            // holder.S).GetEncryptionType(), fetched again on every call. The Reset, Select and
            // Open methods above instead pass records to holder.S.SetFunction.
            return (string) ((RfcConnection2) holder.S).GetEncryptionType().GetValidFromText();
        }

        public byte[] GetFirstCertExportData()
        {
            return (byte[]) ((RfcConnection2) holder.S).GetEncryptionType().GetExportData();
        }

        public void LoadFirstCert(byte[] data)
        {
            try
            {
                // A null input reaches LoadFromData as null. Otherwise LoadFromData receives the
                // CloneObject result.
                byte[] dataCopy = null;
                if (data != null)
                {
                    dataCopy = (byte[]) SinkBase.CloneObject<Array>(data, 948, '\u03B9');
                }
                ((RfcConnection2) holder.S).GetEncryptionType().LoadFromData(dataCopy);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// The range variant passes the SliceBytes result straight to LoadFromData without any null
        /// handling here.
        /// </summary>
        public void LoadFirstCertRange(byte[] data, int offset, int length)
        {
            try
            {
                ((RfcConnection2) holder.S).GetEncryptionType().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// Text goes through EncodingHelper.EncodeDefault and then loads like the byte variants.
        /// </summary>
        public void LoadFirstCertText(string text)
        {
            try
            {
                ((RfcConnection2) holder.S).GetEncryptionType().LoadFromData(EncodingHelper.EncodeDefault(text));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetFirstCertValidTo()
        {
            return (string) ((RfcConnection2) holder.S).GetEncryptionType().GetValidToText();
        }

        public string GetFirstCertEnhancedKeyUsage()
        {
            return (string) ((RfcConnection2) holder.S).GetEncryptionType().GetEnhancedKeyUsage();
        }

        public void SetFirstCertEnhancedKeyUsage(string value)
        {
            try
            {
                ((RfcConnection2) holder.S).GetEncryptionType().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetFirstCertSshPublicKey()
        {
            return (string) ((RfcConnection2) holder.S).GetEncryptionType().GetSshPublicKey();
        }

        public string GetFirstCertSerialNumber()
        {
            return (string) ((RfcConnection2) holder.S).GetEncryptionType().GetSerialNumber();
        }

        public string GetFirstCertTextData()
        {
            return (string) ((RfcConnection2) holder.S).GetEncryptionType().GetTextData();
        }

        public bool FirstCertHasPrivateKey()
        {
            // Returns the HasPrivateKey result as a plain bool with no exception wrapping.
            return ((RfcConnection2) holder.S).GetEncryptionType().HasPrivateKey();
        }

        public string GetFirstCertKeyContainer()
        {
            return (string) ((RfcConnection2) holder.S).GetEncryptionType().GetKeyContainer();
        }

        public string GetFirstCertCharData()
        {
            return (string) ((RfcConnection2) holder.S).GetEncryptionType().GetCharData();
        }

        public string GetFirstCertKeyAlgorithm()
        {
            return (string) ((RfcConnection2) holder.S).GetEncryptionType().GetKeyAlgorithmName();
        }

        public void SetFirstCertKeyAlgorithm(string value)
        {
            try
            {
                ((RfcConnection2) holder.S).GetEncryptionType().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public int GetFirstCertVersion()
        {
            // The version is an int, unlike most certificate fields, which are read as strings.
            return ((RfcConnection2) holder.S).GetEncryptionType().GetVersion();
        }

        public string GetFirstCertFriendlyName()
        {
            return (string) ((RfcConnection2) holder.S).GetEncryptionType().GetFriendlyName();
        }

        public string GetFirstCertSubjectSummary()
        {
            return (string) ((RfcConnection2) holder.S).GetEncryptionType().GetSubjectSummary();
        }

        public byte[] GetFirstCertStoreData()
        {
            // The store bytes are cast to byte[] and returned without any further handling here.
            return (byte[]) ((RfcConnection2) holder.S).GetEncryptionType().GetStoreBytes();
        }

        public void SetFirstCertStoreData(byte[] data)
        {
            try
            {
                // As in LoadFirstCert, null passes through and a non-null array goes through
                // SinkBase.CloneObject first.
                byte[] dataCopy = null;
                if (data != null)
                {
                    dataCopy = (byte[]) SinkBase.CloneObject<Array>(data, 105, 'd');
                }
                ((RfcConnection2) holder.S).GetEncryptionType().SetStoreData(dataCopy);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void SetFirstCertStoreDataRange(byte[] data, int offset, int length)
        {
            try
            {
                ((RfcConnection2) holder.S).GetEncryptionType().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void SetFirstCertStoreText(string text)
        {
            try
            {
                ((RfcConnection2) holder.S).GetEncryptionType().SetStoreData(EncodingHelper.EncodeDefault(text));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetFirstCertStorePath()
        {
            // The store path is read through GetDotNetLabelText, while SetFirstCertStorePath
            // writes through SetStorePath.
            return (string) ((RfcConnection2) holder.S).GetEncryptionType().GetDotNetLabelText();
        }

        public void SetFirstCertStorePath(string value)
        {
            try
            {
                ((RfcConnection2) holder.S).GetEncryptionType().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public int GetFirstCertStoreType()
        {
            // The raw store-type code. GetFirstCertStoreTypeName and SetFirstCertStoreTypeName
            // translate it.
            return ((RfcConnection2) holder.S).GetEncryptionType().GetStoreType();
        }

        public string GetFirstCertStoreTypeName()
        {
            int num = 0;
            try
            {
                // Eighteen codes, 0 to 0x11 (17), each with its own case. For example, 0x10
                // returns "XMLFILE" and 18 reaches the throw.
                switch (num = GetFirstCertStoreType())
                {
                    case 0:
                        return "USER";

                    case 1:
                        return "MACHINE";

                    case 2:
                        return "PFXFILE";

                    case 3:
                        return "PFXBLOB";

                    case 4:
                        return "JKSFILE";

                    case 5:
                        return "JKSBLOB";

                    case 6:
                        return "PEMKEY_FILE";

                    case 7:
                        return "PEMKEY_BLOB";

                    case 8:
                        return "PUBLIC_KEY_FILE";

                    case 9:
                        return "PUBLIC_KEY_BLOB";

                    case 10:
                        return "SSHPUBLIC_KEY_BLOB";

                    case 11:
                        return "P7BFILE";

                    case 12:
                        return "P7BBLOB";

                    case 13:
                        return "SSHPUBLIC_KEY_FILE";

                    case 14:
                        return "PPKFILE";

                    case 15:
                        return "PPKBLOB";

                    case 0x10:
                        return "XMLFILE";

                    case 0x11:
                        return "XMLBLOB";
                }
                throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 562, 594));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void SetFirstCertStoreType(int value)
        {
            // No range check is made here. The name parser below only passes 0 to 17, but direct
            // callers can pass any int.
            try
            {
                ((RfcConnection2) holder.S).GetEncryptionType().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// Sets the store type of the first certificate. It parses the same
        /// names that GetFirstCertStoreTypeName returns.
        /// </summary>
        public void SetFirstCertStoreTypeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                // The lookup uses the string returned by EnumParser.TrimText. A null result skips
                // the table and reaches the throw.
                string key = (string) EnumParser.TrimText<string>(value, 677, 684);
                if (key != null)
                {
                    // The name table is built on the first call that gets this far and kept in the
                    // static LookupTables.LookupTable141 for all instances. Two threads that both
                    // see null each build an identical dictionary, and either one gives the same
                    // lookups.
                    if (LookupTables.LookupTable141 == null)
                    {
                        // Capacity 0x12 (18) matches the 18 entries, which carry the same names
                        // and numbers as GetFirstCertStoreTypeName's switch.
                        Dictionary<string, int> dictionary = new Dictionary<string, int>(0x12) {
                            { 
                                "USER",
                                0
                            },
                            { 
                                "MACHINE",
                                1
                            },
                            { 
                                "PFXFILE",
                                2
                            },
                            { 
                                "PFXBLOB",
                                3
                            },
                            { 
                                "JKSFILE",
                                4
                            },
                            { 
                                "JKSBLOB",
                                5
                            },
                            { 
                                "PEMKEY_FILE",
                                6
                            },
                            { 
                                "PEMKEY_BLOB",
                                7
                            },
                            { 
                                "PUBLIC_KEY_FILE",
                                8
                            },
                            { 
                                "PUBLIC_KEY_BLOB",
                                9
                            },
                            { 
                                "SSHPUBLIC_KEY_BLOB",
                                10
                            },
                            { 
                                "P7BFILE",
                                11
                            },
                            { 
                                "P7BBLOB",
                                12
                            },
                            { 
                                "SSHPUBLIC_KEY_FILE",
                                13
                            },
                            { 
                                "PPKFILE",
                                14
                            },
                            { 
                                "PPKBLOB",
                                15
                            },
                            { 
                                "XMLFILE",
                                0x10
                            },
                            { 
                                "XMLBLOB",
                                0x11
                            }
                        };
                        LookupTables.LookupTable141 = dictionary;
                    }
                    int num2;
                    // The dictionary uses the default case-sensitive string comparison. A missing
                    // key leaves num2 at 0, but that case skips the switch and reaches the throw.
                    if (LookupTables.LookupTable141.TryGetValue(key, out num2))
                    {
                        // Each case passes its own number on, so the switch only repeats the
                        // table. For example, "PPKBLOB" looks up 15 and calls
                        // SetFirstCertStoreType(15).
                        switch (num2)
                        {
                            case 0:
                                SetFirstCertStoreType(0);
                                return;

                            case 1:
                                SetFirstCertStoreType(1);
                                return;

                            case 2:
                                SetFirstCertStoreType(2);
                                return;

                            case 3:
                                SetFirstCertStoreType(3);
                                return;

                            case 4:
                                SetFirstCertStoreType(4);
                                return;

                            case 5:
                                SetFirstCertStoreType(5);
                                return;

                            case 6:
                                SetFirstCertStoreType(6);
                                return;

                            case 7:
                                SetFirstCertStoreType(7);
                                return;

                            case 8:
                                SetFirstCertStoreType(8);
                                return;

                            case 9:
                                SetFirstCertStoreType(9);
                                return;

                            case 10:
                                SetFirstCertStoreType(10);
                                return;

                            case 11:
                                SetFirstCertStoreType(11);
                                return;

                            case 12:
                                SetFirstCertStoreType(12);
                                return;

                            case 13:
                                SetFirstCertStoreType(13);
                                return;

                            case 14:
                                SetFirstCertStoreType(14);
                                return;

                            case 15:
                                SetFirstCertStoreType(15);
                                return;

                            case 0x10:
                                SetFirstCertStoreType(0x10);
                                return;

                            case 0x11:
                                SetFirstCertStoreType(0x11);
                                return;
                        }
                    }
                }
                // The message is built by TransferPump.FormatMessage from the parts and the
                // original value, not from the trimmed key.
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", '\u025A', '\u0251'));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetFirstCertSubject()
        {
            return (string) ((RfcConnection2) holder.S).GetEncryptionType().GetSubjectName();
        }

        public void LoadFirstCertBySubject(string subject)
        {
            // The subject goes to LoadBySubject unchanged. Failures there come back as
            // ErrorCodeException2.
            try
            {
                ((RfcConnection2) holder.S).GetEncryptionType().LoadBySubject(subject);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetFirstCertSubjectAltNames()
        {
            return (string) ((RfcConnection2) holder.S).GetEncryptionType().GetSubjectAltNameText();
        }

        public string GetFirstCertThumbprint()
        {
            return (string) ((RfcConnection2) holder.S).GetEncryptionType().GetThumbprintText();
        }

        public string GetFirstCertIssuer()
        {
            return (string) ((RfcConnection2) holder.S).GetEncryptionType().GetIssuerText();
        }

        public string GetFirstCertKeyUsage()
        {
            return (string) ((RfcConnection2) holder.S).GetEncryptionType().GetKeyUsageText();
        }

        public void SetFirstCertKeyUsage(string value)
        {
            try
            {
                ((RfcConnection2) holder.S).GetEncryptionType().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public int GetFirstCertKeyUsageFlags()
        {
            // Key usage exists both as text (GetKeyUsageText) and as an int of flags
            // (GetKeyUsageFlags), with separate setters.
            return ((RfcConnection2) holder.S).GetEncryptionType().GetKeyUsageFlags();
        }

        public void SetFirstCertKeyUsageFlags(int value)
        {
            try
            {
                ((RfcConnection2) holder.S).GetEncryptionType().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetFirstCertPrivateKeyName()
        {
            return (string) ((RfcConnection2) holder.S).GetEncryptionType().GetPrivateKeyName();
        }

        public void ResetSecondCert()
        {
            try
            {
                // The second certificate is set through holder.S.SetCurrentFunction, not
                // SetFunction, with a parameterless CertificateRecord.
                holder.S.SetCurrentFunction(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void SelectSecondCert(string encoded)
        {
            try
            {
                holder.S.SetCurrentFunction(new CertificateRecord(encoded));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void SelectSecondCertData(byte[] data)
        {
            try
            {
                // Null stays null. Otherwise the CloneObject result is cast to byte[] and passed
                // to the byte-array CertificateRecord constructor.
                byte[] dataCopy = null;
                if (data != null)
                {
                    dataCopy = (byte[]) SinkBase.CloneObject<Array>(data, 532, '\u0219');
                }
                holder.S.SetCurrentFunction(new CertificateRecord(dataCopy));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void OpenSecondCert(int storeType, string store, string password, string subject)
        {
            try
            {
                // The same four-argument CertificateRecord as OpenFirstCert, but handed to
                // SetCurrentFunction.
                holder.S.SetCurrentFunction(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void OpenSecondCertWithSubjectData(int storeType, string store, string password, byte[] subjectData)
        {
            try
            {
                byte[] dataCopy = null;
                if (subjectData != null)
                {
                    dataCopy = (byte[]) SinkBase.CloneObject<Array>(subjectData, 29, '\u0010');
                }
                holder.S.SetCurrentFunction(new CertificateRecord(storeType, store, password, dataCopy));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void OpenSecondCertFromData(int storeType, byte[] storeData, string password, string subject)
        {
            try
            {
                byte[] dataCopy = null;
                if (storeData != null)
                {
                    dataCopy = (byte[]) SinkBase.CloneObject<Array>(storeData, 883, ';');
                }
                holder.S.SetCurrentFunction(new CertificateRecord(storeType, dataCopy, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void OpenSecondCertFromDataWithSubjectData(int storeType, byte[] storeData, string password, byte[] subjectData)
        {
            try
            {
                // Store and subject arrays are handled on their own; either may be null.
                byte[] dataCopy = null;
                byte[] extraCopy = null;
                if (storeData != null)
                {
                    dataCopy = (byte[]) SinkBase.CloneObject<Array>(storeData, 116, 'y');
                }
                if (subjectData != null)
                {
                    extraCopy = (byte[]) SinkBase.CloneObject<Array>(subjectData, 252, '\u00F1');
                }
                holder.S.SetCurrentFunction(new CertificateRecord(storeType, dataCopy, password, extraCopy));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetSecondCertValidFrom()
        {
            // Second-certificate properties go through ((RfcConnection2)
            // holder.S).GetAttachments(), fetched again on every call.
            return (string) ((RfcConnection2) holder.S).GetAttachments().GetValidFromText();
        }

        public byte[] GetSecondCertExportData()
        {
            return (byte[]) ((RfcConnection2) holder.S).GetAttachments().GetExportData();
        }

        public void LoadSecondCert(byte[] data)
        {
            try
            {
                // Null passes through to LoadFromData. A non-null array goes through CloneObject
                // first.
                byte[] dataCopy = null;
                if (data != null)
                {
                    dataCopy = (byte[]) SinkBase.CloneObject<Array>(data, 932, '\u03A9');
                }
                ((RfcConnection2) holder.S).GetAttachments().LoadFromData(dataCopy);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// The slice is passed directly, with no null check in this method.
        /// </summary>
        public void LoadSecondCertRange(byte[] data, int offset, int length)
        {
            try
            {
                ((RfcConnection2) holder.S).GetAttachments().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void LoadSecondCertText(string text)
        {
            try
            {
                ((RfcConnection2) holder.S).GetAttachments().LoadFromData(EncodingHelper.EncodeDefault(text));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetSecondCertValidTo()
        {
            return (string) ((RfcConnection2) holder.S).GetAttachments().GetValidToText();
        }

        public string GetSecondCertEnhancedKeyUsage()
        {
            return (string) ((RfcConnection2) holder.S).GetAttachments().GetEnhancedKeyUsage();
        }

        public void SetSecondCertEnhancedKeyUsage(string value)
        {
            try
            {
                ((RfcConnection2) holder.S).GetAttachments().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetSecondCertSshPublicKey()
        {
            return (string) ((RfcConnection2) holder.S).GetAttachments().GetSshPublicKey();
        }

        public string GetSecondCertSerialNumber()
        {
            return (string) ((RfcConnection2) holder.S).GetAttachments().GetSerialNumber();
        }

        public string GetSecondCertTextData()
        {
            return (string) ((RfcConnection2) holder.S).GetAttachments().GetTextData();
        }

        /// <summary>
        /// Returns HasPrivateKey for the object behind GetAttachments(), with no exception
        /// wrapping.
        /// </summary>
        public bool SecondCertHasPrivateKey()
        {
            return ((RfcConnection2) holder.S).GetAttachments().HasPrivateKey();
        }

        public string GetSecondCertKeyContainer()
        {
            return (string) ((RfcConnection2) holder.S).GetAttachments().GetKeyContainer();
        }

        public string GetSecondCertCharData()
        {
            return (string) ((RfcConnection2) holder.S).GetAttachments().GetCharData();
        }

        public string GetSecondCertKeyAlgorithm()
        {
            return (string) ((RfcConnection2) holder.S).GetAttachments().GetKeyAlgorithmName();
        }

        public void SetSecondCertKeyAlgorithm(string value)
        {
            try
            {
                ((RfcConnection2) holder.S).GetAttachments().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public int GetSecondCertVersion()
        {
            return ((RfcConnection2) holder.S).GetAttachments().GetVersion();
        }

        public string GetSecondCertFriendlyName()
        {
            return (string) ((RfcConnection2) holder.S).GetAttachments().GetFriendlyName();
        }

        public string GetSecondCertSubjectSummary()
        {
            return (string) ((RfcConnection2) holder.S).GetAttachments().GetSubjectSummary();
        }

        public byte[] GetSecondCertStoreData()
        {
            return (byte[]) ((RfcConnection2) holder.S).GetAttachments().GetStoreBytes();
        }

        public void SetSecondCertStoreData(byte[] data)
        {
            try
            {
                // Same null handling as the other byte-array setters: CloneObject runs only for a
                // non-null array.
                byte[] dataCopy = null;
                if (data != null)
                {
                    dataCopy = (byte[]) SinkBase.CloneObject<Array>(data, 773, '\u0308');
                }
                ((RfcConnection2) holder.S).GetAttachments().SetStoreData(dataCopy);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void SetSecondCertStoreDataRange(byte[] data, int offset, int length)
        {
            try
            {
                ((RfcConnection2) holder.S).GetAttachments().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void SetSecondCertStoreText(string text)
        {
            try
            {
                ((RfcConnection2) holder.S).GetAttachments().SetStoreData(EncodingHelper.EncodeDefault(text));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetSecondCertStorePath()
        {
            // The path is read through GetDotNetLabelText, while the setter below writes through
            // SetStorePath.
            return (string) ((RfcConnection2) holder.S).GetAttachments().GetDotNetLabelText();
        }

        public void SetSecondCertStorePath(string value)
        {
            try
            {
                ((RfcConnection2) holder.S).GetAttachments().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public int GetSecondCertStoreType()
        {
            return ((RfcConnection2) holder.S).GetAttachments().GetStoreType();
        }

        public string GetSecondCertStoreTypeName()
        {
            int num = 0;
            try
            {
                // The same eighteen names as the first-certificate switch, kept as a separate
                // copy. For example, 4 returns "JKSFILE".
                switch (num = GetSecondCertStoreType())
                {
                    case 0:
                        return "USER";

                    case 1:
                        return "MACHINE";

                    case 2:
                        return "PFXFILE";

                    case 3:
                        return "PFXBLOB";

                    case 4:
                        return "JKSFILE";

                    case 5:
                        return "JKSBLOB";

                    case 6:
                        return "PEMKEY_FILE";

                    case 7:
                        return "PEMKEY_BLOB";

                    case 8:
                        return "PUBLIC_KEY_FILE";

                    case 9:
                        return "PUBLIC_KEY_BLOB";

                    case 10:
                        return "SSHPUBLIC_KEY_BLOB";

                    case 11:
                        return "P7BFILE";

                    case 12:
                        return "P7BBLOB";

                    case 13:
                        return "SSHPUBLIC_KEY_FILE";

                    case 14:
                        return "PPKFILE";

                    case 15:
                        return "PPKBLOB";

                    case 0x10:
                        return "XMLFILE";

                    case 0x11:
                        return "XMLBLOB";
                }
                throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 252, 156));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void SetSecondCertStoreType(int value)
        {
            // No range check is made here. SetCertificateStoreType passes only 0 to 17.
            try
            {
                ((RfcConnection2) holder.S).GetAttachments().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// Despite its general name, this parses the second certificate's store type through
        /// SetSecondCertStoreType.
        /// </summary>
        public void SetCertificateStoreType(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                // Null is rejected above, so TrimText only sees non-null input here. Its result is
                // the lookup key.
                string key = (string) EnumParser.TrimText<string>(value, 244, 253);
                if (key != null)
                {
                    // Uses its own static table, LookupTables.LookupTable142, which is built
                    // lazily and shared by all instances, like LookupTable141.
                    if (LookupTables.LookupTable142 == null)
                    {
                        Dictionary<string, int> dictionary = new Dictionary<string, int>(0x12) {
                            { 
                                "USER",
                                0
                            },
                            { 
                                "MACHINE",
                                1
                            },
                            { 
                                "PFXFILE",
                                2
                            },
                            { 
                                "PFXBLOB",
                                3
                            },
                            { 
                                "JKSFILE",
                                4
                            },
                            { 
                                "JKSBLOB",
                                5
                            },
                            { 
                                "PEMKEY_FILE",
                                6
                            },
                            { 
                                "PEMKEY_BLOB",
                                7
                            },
                            { 
                                "PUBLIC_KEY_FILE",
                                8
                            },
                            { 
                                "PUBLIC_KEY_BLOB",
                                9
                            },
                            { 
                                "SSHPUBLIC_KEY_BLOB",
                                10
                            },
                            { 
                                "P7BFILE",
                                11
                            },
                            { 
                                "P7BBLOB",
                                12
                            },
                            { 
                                "SSHPUBLIC_KEY_FILE",
                                13
                            },
                            { 
                                "PPKFILE",
                                14
                            },
                            { 
                                "PPKBLOB",
                                15
                            },
                            { 
                                "XMLFILE",
                                0x10
                            },
                            { 
                                "XMLBLOB",
                                0x11
                            }
                        };
                        LookupTables.LookupTable142 = dictionary;
                    }
                    int num2;
                    // For example, "MACHINE" looks up 1 and sets store type 1 on the second
                    // certificate. A key not in the table skips the switch.
                    if (LookupTables.LookupTable142.TryGetValue(key, out num2))
                    {
                        switch (num2)
                        {
                            case 0:
                                SetSecondCertStoreType(0);
                                return;

                            case 1:
                                SetSecondCertStoreType(1);
                                return;

                            case 2:
                                SetSecondCertStoreType(2);
                                return;

                            case 3:
                                SetSecondCertStoreType(3);
                                return;

                            case 4:
                                SetSecondCertStoreType(4);
                                return;

                            case 5:
                                SetSecondCertStoreType(5);
                                return;

                            case 6:
                                SetSecondCertStoreType(6);
                                return;

                            case 7:
                                SetSecondCertStoreType(7);
                                return;

                            case 8:
                                SetSecondCertStoreType(8);
                                return;

                            case 9:
                                SetSecondCertStoreType(9);
                                return;

                            case 10:
                                SetSecondCertStoreType(10);
                                return;

                            case 11:
                                SetSecondCertStoreType(11);
                                return;

                            case 12:
                                SetSecondCertStoreType(12);
                                return;

                            case 13:
                                SetSecondCertStoreType(13);
                                return;

                            case 14:
                                SetSecondCertStoreType(14);
                                return;

                            case 15:
                                SetSecondCertStoreType(15);
                                return;

                            case 0x10:
                                SetSecondCertStoreType(0x10);
                                return;

                            case 0x11:
                                SetSecondCertStoreType(0x11);
                                return;
                        }
                    }
                }
                // Reached for null TrimText results and for unknown names. The catch below rewraps
                // the exception.
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", '\u016D', '\u0166'));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetSecondCertSubject()
        {
            return (string) ((RfcConnection2) holder.S).GetAttachments().GetSubjectName();
        }

        public void LoadSecondCertBySubject(string subject)
        {
            try
            {
                ((RfcConnection2) holder.S).GetAttachments().LoadBySubject(subject);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetSecondCertSubjectAltNames()
        {
            return (string) ((RfcConnection2) holder.S).GetAttachments().GetSubjectAltNameText();
        }

        public string GetSecondCertThumbprint()
        {
            return (string) ((RfcConnection2) holder.S).GetAttachments().GetThumbprintText();
        }

        public string GetSecondCertIssuer()
        {
            return (string) ((RfcConnection2) holder.S).GetAttachments().GetIssuerText();
        }

        public string GetSecondCertKeyUsage()
        {
            return (string) ((RfcConnection2) holder.S).GetAttachments().GetKeyUsageText();
        }

        public void SetSecondCertKeyUsage(string value)
        {
            try
            {
                ((RfcConnection2) holder.S).GetAttachments().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public int GetSecondCertKeyUsageFlags()
        {
            // The int flags come from GetKeyUsageFlags on the second-certificate object.
            return ((RfcConnection2) holder.S).GetAttachments().GetKeyUsageFlags();
        }

        public void SetSecondCertKeyUsageFlags(int value)
        {
            try
            {
                ((RfcConnection2) holder.S).GetAttachments().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetSecondCertPrivateKeyName()
        {
            return (string) ((RfcConnection2) holder.S).GetAttachments().GetPrivateKeyName();
        }

        public string GetThirdCertValidFrom()
        {
            // Third-certificate properties go through ((RfcConnection2)
            // holder.S).GetSigningCertificate(), fetched again on every call.
            return (string) ((RfcConnection2) holder.S).GetSigningCertificate().GetValidFromText();
        }

        public byte[] GetThirdCertExportData()
        {
            return (byte[]) ((RfcConnection2) holder.S).GetSigningCertificate().GetExportData();
        }

        public void LoadThirdCert(byte[] data)
        {
            try
            {
                // Null passes through unchanged. A non-null array first goes through CloneObject.
                byte[] dataCopy = null;
                if (data != null)
                {
                    dataCopy = (byte[]) SinkBase.CloneObject<Array>(data, 161, '\u00AC');
                }
                ((RfcConnection2) holder.S).GetSigningCertificate().LoadFromData(dataCopy);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void LoadThirdCertRange(byte[] data, int offset, int length)
        {
            try
            {
                ((RfcConnection2) holder.S).GetSigningCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// The text is encoded by EncodingHelper.EncodeDefault and then loaded like the byte
        /// variants.
        /// </summary>
        public void LoadThirdCertText(string text)
        {
            try
            {
                ((RfcConnection2) holder.S).GetSigningCertificate().LoadFromData(EncodingHelper.EncodeDefault(text));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetThirdCertValidTo()
        {
            return (string) ((RfcConnection2) holder.S).GetSigningCertificate().GetValidToText();
        }

        public string GetThirdCertEnhancedKeyUsage()
        {
            return (string) ((RfcConnection2) holder.S).GetSigningCertificate().GetEnhancedKeyUsage();
        }

        public void SetThirdCertEnhancedKeyUsage(string value)
        {
            try
            {
                ((RfcConnection2) holder.S).GetSigningCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetThirdCertSshPublicKey()
        {
            return (string) ((RfcConnection2) holder.S).GetSigningCertificate().GetSshPublicKey();
        }

        public string GetThirdCertSerialNumber()
        {
            return (string) ((RfcConnection2) holder.S).GetSigningCertificate().GetSerialNumber();
        }

        public string GetThirdCertTextData()
        {
            return (string) ((RfcConnection2) holder.S).GetSigningCertificate().GetTextData();
        }

        public bool ThirdCertHasPrivateKey()
        {
            return ((RfcConnection2) holder.S).GetSigningCertificate().HasPrivateKey();
        }

        public string GetThirdCertKeyContainer()
        {
            return (string) ((RfcConnection2) holder.S).GetSigningCertificate().GetKeyContainer();
        }

        public string GetThirdCertCharData()
        {
            return (string) ((RfcConnection2) holder.S).GetSigningCertificate().GetCharData();
        }

        public string GetThirdCertKeyAlgorithm()
        {
            return (string) ((RfcConnection2) holder.S).GetSigningCertificate().GetKeyAlgorithmName();
        }

        public void SetThirdCertKeyAlgorithm(string value)
        {
            try
            {
                ((RfcConnection2) holder.S).GetSigningCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public int GetThirdCertVersion()
        {
            return ((RfcConnection2) holder.S).GetSigningCertificate().GetVersion();
        }

        public string GetThirdCertFriendlyName()
        {
            return (string) ((RfcConnection2) holder.S).GetSigningCertificate().GetFriendlyName();
        }

        public string GetThirdCertSubjectSummary()
        {
            return (string) ((RfcConnection2) holder.S).GetSigningCertificate().GetSubjectSummary();
        }

        public byte[] GetThirdCertStoreData()
        {
            return (byte[]) ((RfcConnection2) holder.S).GetSigningCertificate().GetStoreBytes();
        }

        public void SetThirdCertStoreData(byte[] data)
        {
            // CloneObject runs only when data is non-null; otherwise SetStoreData receives null.
            try
            {
                byte[] dataCopy = null;
                if (data != null)
                {
                    dataCopy = (byte[]) SinkBase.CloneObject<Array>(data, 46, '#');
                }
                ((RfcConnection2) holder.S).GetSigningCertificate().SetStoreData(dataCopy);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void SetThirdCertStoreDataRange(byte[] data, int offset, int length)
        {
            try
            {
                ((RfcConnection2) holder.S).GetSigningCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void SetThirdCertStoreText(string text)
        {
            try
            {
                ((RfcConnection2) holder.S).GetSigningCertificate().SetStoreData(EncodingHelper.EncodeDefault(text));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetThirdCertStorePath()
        {
            // The path is read through GetDotNetLabelText and written below through SetStorePath.
            return (string) ((RfcConnection2) holder.S).GetSigningCertificate().GetDotNetLabelText();
        }

        public void SetThirdCertStorePath(string value)
        {
            try
            {
                ((RfcConnection2) holder.S).GetSigningCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public int GetThirdCertStoreType()
        {
            return ((RfcConnection2) holder.S).GetSigningCertificate().GetStoreType();
        }

        public string GetThirdCertStoreTypeName()
        {
            int num = 0;
            try
            {
                // A third copy of the eighteen-name switch. For example, 0x11 returns "XMLBLOB".
                switch (num = GetThirdCertStoreType())
                {
                    case 0:
                        return "USER";

                    case 1:
                        return "MACHINE";

                    case 2:
                        return "PFXFILE";

                    case 3:
                        return "PFXBLOB";

                    case 4:
                        return "JKSFILE";

                    case 5:
                        return "JKSBLOB";

                    case 6:
                        return "PEMKEY_FILE";

                    case 7:
                        return "PEMKEY_BLOB";

                    case 8:
                        return "PUBLIC_KEY_FILE";

                    case 9:
                        return "PUBLIC_KEY_BLOB";

                    case 10:
                        return "SSHPUBLIC_KEY_BLOB";

                    case 11:
                        return "P7BFILE";

                    case 12:
                        return "P7BBLOB";

                    case 13:
                        return "SSHPUBLIC_KEY_FILE";

                    case 14:
                        return "PPKFILE";

                    case 15:
                        return "PPKBLOB";

                    case 0x10:
                        return "XMLFILE";

                    case 0x11:
                        return "XMLBLOB";
                }
                throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 369, 273));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void SetThirdCertStoreType(int value)
        {
            // No range check is made here. SetCertificateStoreLocation passes 0 to 17.
            try
            {
                ((RfcConnection2) holder.S).GetSigningCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        /// <summary>
        /// This parses a store-type name for the third certificate and sets it through
        /// SetThirdCertStoreType.
        /// </summary>
        public void SetCertificateStoreLocation(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string key = (string) EnumParser.TrimText<string>(value, 54, 63);
                if (key != null)
                {
                    // Its own lazily built static table, LookupTables.LookupTable143, with the
                    // same eighteen entries as the other two.
                    if (LookupTables.LookupTable143 == null)
                    {
                        Dictionary<string, int> dictionary = new Dictionary<string, int>(0x12) {
                            { 
                                "USER",
                                0
                            },
                            { 
                                "MACHINE",
                                1
                            },
                            { 
                                "PFXFILE",
                                2
                            },
                            { 
                                "PFXBLOB",
                                3
                            },
                            { 
                                "JKSFILE",
                                4
                            },
                            { 
                                "JKSBLOB",
                                5
                            },
                            { 
                                "PEMKEY_FILE",
                                6
                            },
                            { 
                                "PEMKEY_BLOB",
                                7
                            },
                            { 
                                "PUBLIC_KEY_FILE",
                                8
                            },
                            { 
                                "PUBLIC_KEY_BLOB",
                                9
                            },
                            { 
                                "SSHPUBLIC_KEY_BLOB",
                                10
                            },
                            { 
                                "P7BFILE",
                                11
                            },
                            { 
                                "P7BBLOB",
                                12
                            },
                            { 
                                "SSHPUBLIC_KEY_FILE",
                                13
                            },
                            { 
                                "PPKFILE",
                                14
                            },
                            { 
                                "PPKBLOB",
                                15
                            },
                            { 
                                "XMLFILE",
                                0x10
                            },
                            { 
                                "XMLBLOB",
                                0x11
                            }
                        };
                        LookupTables.LookupTable143 = dictionary;
                    }
                    int num2;
                    // For example, "P7BFILE" looks up 11 and calls SetThirdCertStoreType(11).
                    if (LookupTables.LookupTable143.TryGetValue(key, out num2))
                    {
                        switch (num2)
                        {
                            case 0:
                                SetThirdCertStoreType(0);
                                return;

                            case 1:
                                SetThirdCertStoreType(1);
                                return;

                            case 2:
                                SetThirdCertStoreType(2);
                                return;

                            case 3:
                                SetThirdCertStoreType(3);
                                return;

                            case 4:
                                SetThirdCertStoreType(4);
                                return;

                            case 5:
                                SetThirdCertStoreType(5);
                                return;

                            case 6:
                                SetThirdCertStoreType(6);
                                return;

                            case 7:
                                SetThirdCertStoreType(7);
                                return;

                            case 8:
                                SetThirdCertStoreType(8);
                                return;

                            case 9:
                                SetThirdCertStoreType(9);
                                return;

                            case 10:
                                SetThirdCertStoreType(10);
                                return;

                            case 11:
                                SetThirdCertStoreType(11);
                                return;

                            case 12:
                                SetThirdCertStoreType(12);
                                return;

                            case 13:
                                SetThirdCertStoreType(13);
                                return;

                            case 14:
                                SetThirdCertStoreType(14);
                                return;

                            case 15:
                                SetThirdCertStoreType(15);
                                return;

                            case 0x10:
                                SetThirdCertStoreType(0x10);
                                return;

                            case 0x11:
                                SetThirdCertStoreType(0x11);
                                return;
                        }
                    }
                }
                // Unknown names end here. The message includes the caller's original value.
                throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", '\u034E', '\u0345'));
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetThirdCertSubject()
        {
            return (string) ((RfcConnection2) holder.S).GetSigningCertificate().GetSubjectName();
        }

        public void LoadThirdCertBySubject(string subject)
        {
            try
            {
                ((RfcConnection2) holder.S).GetSigningCertificate().LoadBySubject(subject);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetThirdCertSubjectAltNames()
        {
            return (string) ((RfcConnection2) holder.S).GetSigningCertificate().GetSubjectAltNameText();
        }

        public string GetThirdCertThumbprint()
        {
            return (string) ((RfcConnection2) holder.S).GetSigningCertificate().GetThumbprintText();
        }

        public string GetThirdCertIssuer()
        {
            return (string) ((RfcConnection2) holder.S).GetSigningCertificate().GetIssuerText();
        }

        public string GetThirdCertKeyUsage()
        {
            return (string) ((RfcConnection2) holder.S).GetSigningCertificate().GetKeyUsageText();
        }

        public void SetThirdCertKeyUsage(string value)
        {
            try
            {
                ((RfcConnection2) holder.S).GetSigningCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public int GetThirdCertKeyUsageFlags()
        {
            // The flags int is read through GetKeyUsageFlags on the third-certificate object.
            return ((RfcConnection2) holder.S).GetSigningCertificate().GetKeyUsageFlags();
        }

        public void SetThirdCertKeyUsageFlags(int value)
        {
            try
            {
                ((RfcConnection2) holder.S).GetSigningCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetThirdCertPrivateKeyName()
        {
            return (string) ((RfcConnection2) holder.S).GetSigningCertificate().GetPrivateKeyName();
        }

        public int GetWaitTime()
        {
            // Reads GetCurrentTable through the RfcConnection2 cast as an int, while
            // GetCommandText calls GetCurrentTable on holder.S and casts the result to string.
            return ((RfcConnection2) holder.S).GetCurrentTable();
        }

        public void SetWaitTime(int value)
        {
            try
            {
                // Written through SetTimeout, the call the constructor made with 60. GetTimeout
                // reads through GetTimeout.
                holder.S.SetTimeout(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public int GetRetryCount()
        {
            // Reads GetSigningCertificate2 on holder.S as an int.
            return holder.S.GetSigningCertificate2();
        }

        public int GetParamCount()
        {
            // The parameter list comes from holder.S.ExecuteUnsupportedSoap() and is counted by
            // Pop3Connection.CountItems. The accessors below index into that list.
            return Pop3Connection.CountItems<ArrayList>(holder.S.ExecuteUnsupportedSoap(), 845, '\u0341');
        }

        public string GetParamName(int index)
        {
            // The list is fetched again on every call. The entry from ListItemGetter.x is cast to
            // IFieldAccessor, so an entry of another type throws InvalidCastException.
            return (string) ((IFieldAccessor) ListItemGetter.x<ArrayList>(holder.S.ExecuteUnsupportedSoap(), index, '\u0268', 601)).GetTypeName();
        }

        public void SetParamName(int index, string value)
        {
            try
            {
                ((IFieldAccessor) ListItemGetter.x<ArrayList>(holder.S.ExecuteUnsupportedSoap(), index, '5', 4)).SetTypeName(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetParamValue(int index)
        {
            // The parameter value is read through GetDescription, matching the field members
            // above.
            return (string) ((IFieldAccessor) ListItemGetter.x<ArrayList>(holder.S.ExecuteUnsupportedSoap(), index, '\u013A', 267)).GetDescription();
        }

        public void SetParamValue(int index, string value)
        {
            try
            {
                ((IFieldAccessor) ListItemGetter.x<ArrayList>(holder.S.ExecuteUnsupportedSoap(), index, '\u00D2', 227)).SetDescription(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public int GetParamLength(int index)
        {
            // The length is an int on the accessor and is not checked against offset here.
            return ((IFieldAccessor) ListItemGetter.x<ArrayList>(holder.S.ExecuteUnsupportedSoap(), index, '\u03B5', 900)).GetLength();
        }

        public void SetParamLength(int index, int value)
        {
            try
            {
                ((IFieldAccessor) ListItemGetter.x<ArrayList>(holder.S.ExecuteUnsupportedSoap(), index, '\u02FE', 719)).SetLength(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetParamDescription(int index)
        {
            // The parameter description is read through the accessor's GetName.
            return (string) ((IFieldAccessor) ListItemGetter.x<ArrayList>(holder.S.ExecuteUnsupportedSoap(), index, '\u03A2', 915)).GetName();
        }

        public void SetParamDescription(int index, string value)
        {
            try
            {
                ((IFieldAccessor) ListItemGetter.x<ArrayList>(holder.S.ExecuteUnsupportedSoap(), index, '\u0187', 438)).SetName(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public int GetParamOffset(int index)
        {
            return ((IFieldAccessor) ListItemGetter.x<ArrayList>(holder.S.ExecuteUnsupportedSoap(), index, '\u01A8', 409)).GetOffset();
        }

        public void SetParamOffset(int index, int value)
        {
            try
            {
                ((IFieldAccessor) ListItemGetter.x<ArrayList>(holder.S.ExecuteUnsupportedSoap(), index, '\u02EB', 730)).SetOffset(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetParamDataType(int index)
        {
            // The data type is read through the accessor's GetValue.
            return (string) ((IFieldAccessor) ListItemGetter.x<ArrayList>(holder.S.ExecuteUnsupportedSoap(), index, '\u02A0', 657)).GetValue();
        }

        public void SetParamDataType(int index, string value)
        {
            try
            {
                ((IFieldAccessor) ListItemGetter.x<ArrayList>(holder.S.ExecuteUnsupportedSoap(), index, '0', 1)).SetValue(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetTargetName()
        {
            // Calls GetCurrentName on holder.S directly, while GetSegmentName calls it through the
            // IdocConnector cast.
            return (string) holder.S.GetCurrentName();
        }

        public void SetTargetName(string value)
        {
            try
            {
                // The target name is passed to ValidateXPath. Failures there come back as
                // ErrorCodeException2.
                holder.S.ValidateXPath(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string GetCallId()
        {
            // Reads GetNodeName, while SetCallId writes through AbortCall.
            return (string) holder.S.GetNodeName();
        }

        public void SetCallId(string value)
        {
            try
            {
                // The value is passed to AbortCall unchanged.
                holder.S.AbortCall(value);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void BeginTransaction()
        {
            try
            {
                // Runs holder.S.Disconnect() inside the usual ConnectionException wrapping.
                holder.S.Disconnect();
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public string QueryValue(string name)
        {
            try
            {
                // Unlike the plain getters, this read is inside try/catch, so a
                // ConnectionException from GetConfigValue arrives as ErrorCodeException2.
                return (string) holder.S.GetConfigValue(name);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void CommitTransaction()
        {
            try
            {
                // Runs holder.S.WaitShort() and returns no result.
                holder.S.WaitShort();
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void RunCommand(string command)
        {
            try
            {
                // The command is passed to SetFieldName. ExportSchema calls this method with its
                // file argument.
                holder.S.SetFieldName(command);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void RollbackTransaction()
        {
            try
            {
                // Calls GetImportParams and discards its return value, so only its side effects
                // and exceptions matter here.
                holder.S.GetImportParams();
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void ClearPendingChanges()
        {
            try
            {
                // Runs FetchAttributes on the generator and discards any result.
                holder.S.FetchAttributes();
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void ImportSchema(string first, string second)
        {
            try
            {
                // Both strings go to ImportIdocSchema in parameter order.
                holder.S.ImportIdocSchema(first, second);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void ExecuteQuery(string query)
        {
            try
            {
                // The query string is passed to LoadSchema.
                holder.S.LoadSchema(query);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void Abort()
        {
            try
            {
                holder.S.Abort();
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void Connect()
        {
            try
            {
                holder.S.Connect();
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void Reset()
        {
            try
            {
                holder.S.Reset();
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void SetInputStream(Stream stream)
        {
            try
            {
                // The stream is cast to StreamWrapper. A stream of another type throws
                // InvalidCastException, which is not rewrapped; a null stream casts to null and is
                // passed on.
                holder.S.SetStream((StreamWrapper) stream);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void SetOutputStream(Stream stream)
        {
            try
            {
                // Same cast rule as SetInputStream, handed to SetOutputStream.
                holder.S.SetOutputStream((StreamWrapper) stream);
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        public void FlushBuffers()
        {
            try
            {
                // Runs GenerateKeyParameters on the generator inside the usual wrapping.
                holder.S.GenerateKeyParameters();
            }
            catch (ConnectionException ex)
            {
                throw new ErrorCodeException2(ex);
            }
        }

        void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            // J forwards its five arguments to OnBinaryData in the same order, so the accept array
            // reaches the sink as the flags argument.
            OnBinaryData(certificate, subject, issuer, status, accept);
        }

        void IClientSession.uN(string message)
        {
            // uN forwards its message to OnNotice, so it is dropped when no sink is set.
            OnNotice(message);
        }
        /// <summary>Writes the loaded IDoc schema to the given file (what RunCommand does).</summary>
        public void ExportSchema(string file) { RunCommand(file); }
    }
}
