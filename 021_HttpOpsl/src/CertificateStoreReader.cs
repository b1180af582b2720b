using System;

namespace HttpOpsl
{
    /// <summary>
    /// Wraps a MarkupReader and exposes its namespace, parameter and child-node lists through index
    /// getters that read the list again on every call.
    /// </summary>
    internal class CertificateStoreReader : ReaderEventsBase, IDisposable
    {
        #region Constructors/Destructors
        public CertificateStoreReader()
            : this(null)
        {
        }

        private MarkupReader reader = null;
        private IStoreEvents events = null;
        public CertificateStoreReader(IStoreEvents owner)
        {
            events = owner;
            try
            {
                // Any HttpOpsException from construction or setup is swallowed, so reader can stay
                // null and every later call then throws NullReferenceException.
                reader = new MarkupReader(this, this);
                // Raw text, preserved newlines and strict mode are set before the first
                // ValidateXPath call, so that call already runs with these settings.
                reader.SetRawTextMode(true);
                reader.SetPreserveNewlines(true);
                reader.SetStrictMode(true);
                // An empty path sets a neutral starting point; SetFilter replaces it later.
                reader.ValidateXPath("");
            }
            catch (HttpOpsException)
            {
            }
        }

        /// <summary>
        /// Setting reader to null makes a second Dispose a no-op.
        /// </summary>
        public void Dispose()
        {
            if (reader != null)
            {
                reader.Dispose();
                reader = null;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Counts the list from IsWindowsPlatform(); GetLabel and GetTitle take indexes below this
        /// count.
        /// </summary>
        public int GetEntryCount()
        {
            return reader.IsWindowsPlatform().Count;
        }

        public string GetLabel(int idx)
        {
            return ((XmlNamespace)reader.IsWindowsPlatform()[idx]).GetPrefix() as string;
        }

        public string GetTitle(int idx)
        {
            return ((XmlNamespace)reader.IsWindowsPlatform()[idx]).GetUri() as string;
        }

        /// <summary>
        /// Counts GetCurrentList(); GetEncoding, GetDescription, GetOid and GetValueText take
        /// indexes below this count.
        /// </summary>
        public int GetSize()
        {
            return reader.GetCurrentList().Count;
        }

        public string GetEncoding(int idx)
        {
            return ((QueryParameter)reader.GetCurrentList()[idx]).GetName() as string;
        }

        public string GetDescription(int idx)
        {
            return ((QueryParameter)reader.GetCurrentList()[idx]).GetDomain() as string;
        }

        public string GetOid(int idx)
        {
            return ((QueryParameter)reader.GetCurrentList()[idx]).GetVersionTag() as string;
        }

        public string GetValueText(int idx)
        {
            return ((QueryParameter)reader.GetCurrentList()[idx]).GetValue() as string;
        }

        /// <summary>
        /// Counts CreateChildList(); GetPolicy, GetUsage, GetPurpose and GetNotesText take indexes
        /// below this count.
        /// </summary>
        public int GetTotal()
        {
            return reader.CreateChildList().Count;
        }

        public string GetPolicy(int idx)
        {
            return ((TreeNode)reader.CreateChildList()[idx]).GetLocalName() as string;
        }

        public string GetUsage(int idx)
        {
            return ((TreeNode)reader.CreateChildList()[idx]).GetNamespace() as string;
        }

        public string GetPurpose(int idx)
        {
            return ((TreeNode)reader.CreateChildList()[idx]).GetBaseUri() as string;
        }

        public string GetNotesText(int idx)
        {
            return ((TreeNode)reader.CreateChildList()[idx]).GetLabel() as string;
        }

        public string ReadTitle()
        {
            return reader.GetNodeName() as string;
        }

        public string ReadLabel()
        {
            return reader.GetNodeAttributes() as string;
        }

        public string ReadOid()
        {
            return reader.GetNodeTag() as string;
        }

        public string ReadEncoding()
        {
            return reader.GetPendingText() as string;
        }

        /// <summary>
        /// Wraps library errors in SessionException, as every setter in this class does.
        /// </summary>
        public void SetFilter(string toSet)
        {
            try {
                reader.ValidateXPath(toSet);
            }
            catch (HttpOpsException ipe) {
                throw new SessionException(ipe);
            }
        }

        public string ReadFilter()
        {
            return reader.GetNodeCapture() as string;
        }

        public string ReadPolicy()
        {
            return reader.GetNodeInnerText() as string;
        }

        public string ReadUsage()
        {
            return reader.GetNodeTypeName() as string;
        }

        public string FindExtension(string toSet)
        {
            try {
                return reader.GetAttribute(toSet) as string;
            }
            catch (HttpOpsException ipe) {
                throw new SessionException(ipe);
            }
        }

        public string FindByOid(string toSet)
        {
            try {
                return reader.ConfigureProperty(toSet) as string;
            }
            catch (HttpOpsException ipe) {
                throw new SessionException(ipe);
            }
        }

        public bool HasExtension(string toSet)
        {
            try {
                return reader.ContainsNode(toSet);
            }
            catch (HttpOpsException ipe) {
                throw new SessionException(ipe);
            }
        }

        public void RemoveExtension(string toSet)
        {
            try {
                reader.AppendLiteral(toSet);
            }
            catch (HttpOpsException ipe) {
                throw new SessionException(ipe);
            }
        }

        /// <summary>
        /// Every event handler below passes its arguments to the owner unchanged, or does nothing
        /// when the owner was not given.
        /// </summary>
        public virtual void OnLabelSet(string toSet)
        {
            if (events != null)
                events.A(toSet);
        }

        public virtual void OnLabelCleared(string toSet)
        {
            if (events != null)
                events.B(toSet);
        }

        public virtual void OnExtensionAdded(string domain, string expiry, string extensions, bool includeSubdomains)
        {
            if (events != null)
                events.p(domain, expiry, extensions, includeSubdomains);
        }

        public virtual void OnExtensionRemoved(string toSet)
        {
            if (events != null)
                events.N(toSet);
        }

        public virtual void OnItemChanged(int ErrorCode, string Description)
        {
            if (events != null)
                events.E(ErrorCode, Description);
        }

        public virtual void OnFilterApplied(string remoteHost, string[] port)
        {
            if (events != null)
                events.J(remoteHost, port);
        }

        public virtual void OnOidSet(string toSet)
        {
            if (events != null)
                events.w(toSet);
        }

        public virtual void OnEncodingSet(string toSet)
        {
            if (events != null)
                events.G(toSet);
        }

        public virtual void OnPolicySet(string toSet)
        {
            if (events != null)
                events.v(toSet);
        }

        public virtual void OnUsageSet(string oldUrl, string newUrl)
        {
            if (events != null)
                events.A(oldUrl, newUrl);
        }

        public virtual void OnPurposeAdded(string cSet, string pStr, string pCharSet, bool changed)
        {
            if (events != null)
                events.C(cSet, pStr, pCharSet, changed);
        }

        public virtual void OnNotesSet(string reason, string reasonCode)
        {
            if (events != null)
                events.P(reason, reasonCode);
        }
        #endregion

        /// <summary>
        /// Holds the message and its event sink together so CertificateListReader can dispose and
        /// replace the message without losing the sink.
        /// </summary>
        internal sealed class Handles
        {
            internal MimeMessage Message;
            internal IEventSink Sink;

            internal Handles()
            {
            }
        }
    }
}
