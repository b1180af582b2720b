/*
 * Runs an HTTP request, then feeds the response body to an XML parser, a JSON parser or the
 * raw-bytes event, depending on the returned content type. The useMemoryStore flag records which
 * parser the last response went to, and the public getters read from that parser. An optional
 * error path is checked against each parsed body, and a match is raised as a ConnectionException.
 * Both parsers report their events through the explicit interface members. Those forward to the
 * Send and On methods, which pass them to the owner's IDocumentWriter2 when it has one.
 */
using System;
using System.Web;

using System.Net.Sockets;

namespace QuadeRix
{
    internal class MelmeTroSession : ISoapClientEngine, ConnectionBase2, IOutputSink, IXmlEventSink
    {
        /// <summary>
        /// Takes XML responses; its node accessors answer the getters while useMemoryStore is true.
        /// </summary>
        protected internal XmlParser memoryStore;
        JsonParser2 jsonParser;
        IDocumentWriter2 writer;
        /// <summary>
        /// CommitMemory sets this to true and ParseJson to false, so the getters follow the last
        /// parsed response; it starts on XML.
        /// </summary>
        protected internal bool useMemoryStore = true;
        /// <summary>
        /// Its Value is a path tested against each parsed response, and an empty Value turns the
        /// check off. Initialize clears it and SetStateValue sets it.
        /// </summary>
        CDataMySqlProvider.ProviderInfo errorPathInfo = new CDataMySqlProvider.ProviderInfo();
        /// <summary>
        /// The owner is kept as the event target only if it implements IDocumentWriter2; otherwise
        /// every notification below is dropped. Initialize resets both parsers, so they are created
        /// first, and a ConnectionException from Initialize is swallowed so construction still
        /// completes.
        /// </summary>
        public MelmeTroSession(object owner, object context) : base(owner, context) {
            if(owner is IDocumentWriter2) {
                writer = (IDocumentWriter2)owner;
            }
            memoryStore = new XmlParser(this, syncObject);
            jsonParser = new JsonParser2(this, syncObject);
            try {
                Initialize();
            } catch(ConnectionException) {}
        }
        public override void DisposeManaged(bool disposing) {
            if(memoryStore != null) memoryStore.Dispose();
            if(jsonParser != null) jsonParser.Dispose();
            base.DisposeManaged(disposing);
        }
        /// <summary>
        /// Each option either reads the current value, when IsValueRequest() is true, or sets it. "ParseJSON" is
        /// action-only and returns an empty string on a read. Unknown options go to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet options) {
            if(options.Is("From")) {
                if(options.IsValueRequest()) return GetFrom();
                SetFrom(options.AsRawText());
            } else if(options.Is("CacheContent")) {
                // A read gives the Boolean as the text "True" or "False".
                if(options.IsValueRequest()) return memoryStore.IsTextCapture().ToString();
                memoryStore.SetTextCapture(options.AsBool());
            } else if(options.Is("ParseJSON")) {
                // Setting this re-parses the last received bytes as JSON and switches the getters
                // to JSON, whatever the content type was.
                if(!options.IsValueRequest()) ParseJson();
            } else if(options.Is("AttachedFile")) {
                if(options.IsValueRequest()) return GetLocalFilePath();
                SetLocalFilePath(options.AsString());
            } else return base.ApplyConfigProperty(options);
            // Every write, and a read of ParseJSON, returns the empty string.
            return "";
        }
        /// <summary>
        /// Restores the defaults: start offset -1, no error path and an empty post body. It then
        /// runs action 4 and sets Qd back to "text/xml" before emptying both parsers.
        /// </summary>
        public virtual void Initialize() {
            SetStartOffset(-1);
            errorPathInfo.Value = "";
            SetRequestPostData(SessionBase.emptyBytes);
            RunRequestAction(4);
            Qd("text/xml");
            memoryStore.ResetParser();
            jsonParser.Reset();
        }
        /// <summary>
        /// DoGet, DoPost and DoPut differ only in the action code they pass: 1, 2 or 5.
        /// </summary>
        public override void DoGet(string text) {
            ProcessResponse(text, 1);
        }
        public override void DoPost(string text) {
            ProcessResponse(text, 2);
        }
        public override void DoPut(string text) {
            ProcessResponse(text, 5);
        }
        /// <summary>
        /// The URL is set before the request runs, and the body is processed even if the request
        /// failed, so the parsers and the writer still see whatever was received.
        /// </summary>
        void ProcessResponse(string text, int state) {
            Exception firstError = null;
            SetTargetUrl(text);
            try {
                // A request failure is held back so that the body handling below still runs.
                RunRequestAction(state);
            } catch(ConnectionException ex) {
                firstError = ex;
            }
            try {
                // The check is a case-sensitive substring match, and "xml" is tested first:
                // "application/json; charset=utf-8" goes to ParseJson, while a type such as
                // "text/XML" matches neither and falls through to SendBytes.
                if(GetReturnedContentType().IndexOf("xml") >= 0) CommitMemory();
                else if(GetReturnedContentType().IndexOf("json") >= 0) ParseJson();
                else SendBytes(GetReceivedBytes());
            } catch(ConnectionException ex) {
                // An error from parsing comes through only when the request itself succeeded;
                // otherwise the held request error is thrown instead.
                if(firstError == null) throw ex;
            }
            if(firstError is ConnectionException) throw firstError;
        }
        protected internal void CommitMemory() {
            // The flag is set before parsing, so even when the error node throws, the getters read
            // the XML document that holds it.
            useMemoryStore = true;
            memoryStore.ResetParser();
            memoryStore.AppendXPath(EncodingHelper.DecodeBytesToText(GetReceivedBytes()));
            if(errorPathInfo.Value.Length > 0) {
                if(memoryStore.ExistsNode(errorPathInfo.Value)) {
                    memoryStore.ValidateXPath(errorPathInfo.Value);
                    // The thrown message is the text of the matched error node, with code 0.
                    throw new ConnectionException(0, memoryStore.GetNodeTextCache());
                }
            }
        }
        void ParseJson() {
            // As in CommitMemory, the mode switches before parsing, so the getters show the JSON
            // even if the error path matches.
            useMemoryStore = false;
            jsonParser.Reset();
            jsonParser.WriteString(EncodingHelper.DecodeBytesToText(GetReceivedBytes()));
            if(errorPathInfo.Value.Length > 0) {
                // AddSignedElementId serves as the existence test for a path, here and in
                // ContainsKey.
                if(jsonParser.AddSignedElementId(errorPathInfo.Value)) {
                    jsonParser.ValidatePath(errorPathInfo.Value);
                    throw new ConnectionException(0, jsonParser.GetSelectedTypeName());
                }
            }
        }
        public string ReadValue(string name) {
            // In JSON mode there are no attributes, so the result is the empty string.
            return (useMemoryStore) ? memoryStore.GetAttributeValueOrNull(name) : "";
        }
        public bool ContainsKey(string name) {
            return (useMemoryStore) ? memoryStore.HasAttribute(name) : jsonParser.AddSignedElementId(name);
        }
        /// <summary>
        /// HasPendingData and SetFlag touch only the XML parser, whatever the mode.
        /// </summary>
        public bool HasPendingData() {
            return memoryStore.GetValidateElements();
        }
        public void SetFlag(bool value) {
            memoryStore.SetValidateElements(value);
        }
        public bool IsActive() {
            return (useMemoryStore) ? memoryStore.GetBuildDom() : jsonParser.GenerateKeyParameters();
        }
        /// <summary>
        /// Both parsers are set, so the setting holds for whichever format arrives next.
        /// </summary>
        public void SetCaching(bool value) {
            memoryStore.SetBuildDom(value);
            jsonParser.SetBuildDom(value);
        }
        public ElementList GetItems() {
            return (useMemoryStore) ? memoryStore.GetNamespaces() : new ElementList();
        }
        /// <summary>
        /// In JSON mode, the nodes from HasValidHeader are copied into XmlNode objects, so callers
        /// get the same element type in both modes.
        /// </summary>
        public ElementList GetEntries() {
            if(useMemoryStore) return memoryStore.Ql() as ElementList;
            ElementList nodes = jsonParser.HasValidHeader(), entries = new ElementList();
            for(int index = 0; index < nodes.GetCount(); index++) {
                object item = nodes.GetItem(index);
                // Each copy carries only the name and text of the JSON node; namespace, attributes
                // and children are left empty.
                EdiNodeBase node = new XmlNode(null, "", (item as TreeNode).GetName(), "", "", new ElementList(), new ElementList(), 0, 0);
                (node as XmlNode).SetTextContent((item as TreeNode).GetContent());
                entries.Add((XmlNode)node);
            }
            return entries;
        }
        public string GetName() {
            return (useMemoryStore) ? memoryStore.GetNodeLocalName() : jsonParser.GetSelectedText();
        }
        public string GetDescription() {
            return (useMemoryStore) ? memoryStore.GetNodeNamespace() : "";
        }
        public string GetLink() {
            return (useMemoryStore) ? memoryStore.GetParentPrefix() : jsonParser.GetParentText();
        }
        public string GetDate() {
            return (useMemoryStore) ? memoryStore.GetLocalValue() : jsonParser.GetCurrentPath();
        }
        /// <summary>
        /// Selects a node in the active parser; GetName, GetContent, GetRawText and the other
        /// getters then read the selected node.
        /// </summary>
        public void Store(string path) {
            if(useMemoryStore) memoryStore.ValidateXPath(path);
            else jsonParser.ValidatePath(path);
        }
        public string GetTitle() {
            return (useMemoryStore) ? memoryStore.GetNodeKey() : "";
        }
        public string GetContent() {
            return (useMemoryStore) ? memoryStore.GetNodeValue() : jsonParser.GetSelectedValue();
        }
        public string GetRawText() {
            return (useMemoryStore) ? memoryStore.GetNodeTextCache() : jsonParser.GetSelectedTypeName();
        }
        public ElementList GetAttachments() {
            return (useMemoryStore) ? memoryStore.GetCurrentAttributes() : new ElementList();
        }
        /// <summary>
        /// The error path that CommitMemory and ParseJson check.
        /// </summary>
        public string GetStateValue() {
            return errorPathInfo.Value;
        }
        public void SetStateValue(string value) {
            errorPathInfo.Value = value;
        }
        public override void OnError(int code, string text) {
            if(writer != null) writer.NotifyIndexedText(code, text);
        }
        /// <summary>
        /// The extra argument is not passed on.
        /// </summary>
        public override void OnMessageReceived(string text, int code, string detail, string extra) {
            if(writer != null) writer.NotifyTripleData(text, code, detail);
        }
        public override void OnRedirect(string name, bool[] flags) {
            if(writer != null) writer.NotifyFlagArray(name, flags);
        }
        public override void OnClosed(int code, string text) {
            if(writer != null) writer.NotifyIndexedPair(code, text);
        }
        public override void OnHeader(string name, string value) {
            // Header and cookie events are dropped while lastError is set.
            if(writer != null && lastError == null) writer.NotifyPairData(name, value);
        }
        public override void OnSetCookie(string first, string second, string third, string fourth, string fifth, bool flag) {
            if(writer != null && lastError == null) writer.NotifyDetailedChange(first, second, third, fourth, fifth, flag);
        }
        public override void OnResult(int code, string text) {
            if(writer != null) writer.NotifyIndexedValue(code, text);
        }
        public override void OnStatus(string text, int code, string detail) {
            if(writer != null) writer.NotifyProgress(text, code, detail);
        }
        public virtual void SendBytes(byte[] data) {
            if(writer != null) writer.NotifyRawData(data);
        }
        public virtual void SendText(string text) {
            if(writer != null) writer.NotifyText(text);
        }
        public virtual void SendMessage(string first, string second, string third, bool flag) {
            if(writer != null) writer.NotifyQuadData(first, second, third, flag);
        }
        public virtual void SendNotice(string text) {
            // SendNotice and SendSimpleRecord fill the missing fields with empty strings and
            // false.
            if(writer != null) writer.NotifyQuadData("", text, "", false);
        }
        public virtual void SendLine(string text) {
            if(writer != null) writer.NotifyNameChange(text);
        }
        public virtual void SendList(string name, string[] values) {
            if(writer != null) writer.NotifyArrayData(name, values);
        }
        public virtual void SendOption(string value) {
            if(writer != null) writer.NotifyRemoval(value);
        }
        public virtual void SendField(string value) {
            if(writer != null) writer.NotifyLabelChange(value);
        }
        public virtual void SendBlock(string text) {
            if(writer != null) writer.NotifyMessage(text);
        }
        public virtual void SendPair(string text, string value) {
            if(writer != null) writer.NotifyPair(text, value);
        }
        public virtual void SendRecord(string first, string second, string third, bool flag) {
            if(writer != null) writer.NotifyCompletion(first, second, third, flag);
        }
        public virtual void SendSimpleRecord(string text) {
            if(writer != null) writer.NotifyCompletion("", text, "", false);
        }
        public virtual void SendAttribute(string name, string value) {
            if(writer != null) writer.NotifyStatus(name, value);
        }
        /// <summary>
        /// Raw bytes from either parser reach the same NotifyRawData call.
        /// </summary>
        void IOutputSink.uf(byte[] text) { SendBytes(text); }
        // The JSON parser's end (QO) and start (QY) of an element go out as the name-only forms
        // of the XML end and start element events; its whitespace (Qi) and errors (O) as the XML ones.
        void IOutputSink.QO(string path) { SendNotice(path); }
        void IOutputSink.O(int code, string description) { OnResult(code, description); }
        void IOutputSink.Qi(string text) { SendOption(text); }
        void IOutputSink.QY(string text) { SendSimpleRecord(text); }
        // The events of the XmlParser that reads the responses.
        void IXmlEventSink.uf(byte[] text) { SendBytes(text); }
        void IXmlEventSink.uV(string text) { SendText(text); }
        /// <summary>
        /// Y and the JSON QO both end in NotifyQuadData, and B and QY both end in NotifyCompletion.
        /// </summary>
        void IXmlEventSink.Y(string namespaceUri, string localName, string qualifiedName, bool isEmpty) { SendMessage(namespaceUri, localName, qualifiedName, isEmpty); }
        void IXmlEventSink.uZ(string prefix) { SendLine(prefix); }
        void IXmlEventSink.O(int code, string description) { OnResult(code, description); }
        void IXmlEventSink.M(string entity, string[] value) { SendList(entity, value); }
        void IXmlEventSink.Qi(string text) { SendOption(text); }
        void IXmlEventSink.Qu(string text) { SendField(text); }
        void IXmlEventSink.QQ(string text) { SendBlock(text); }
        void IXmlEventSink.e(string sectionId, string text) { SendPair(sectionId, text); }
        void IXmlEventSink.B(string namespaceUri, string localName, string qualifiedName, bool isEmpty) { SendRecord(namespaceUri, localName, qualifiedName, isEmpty); }
        void IXmlEventSink.g(string prefix, string uri) { SendAttribute(prefix, uri); }
    }
}
