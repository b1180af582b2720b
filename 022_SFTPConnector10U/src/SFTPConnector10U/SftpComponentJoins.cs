// SftpConnection and SftpFileSession (CS_SFTPException.cs) under the names they call their engines by,
// joined to the built engines: MimeEncoder2 is 017's MimeMessage, XmlDomBuilder 017's XmlParser (the
// files MimeEncoder2.cs and XmlDomBuilder.cs are other versions of them and stay out). The members
// these callers name differently are one-line aliases. Their event sinks IByteSink and IListingSink
// are, member for member, 017's IAttributeWriter and IXmlEventSink: ByteSinkEvents and
// ListingSinkEvents pass the engines' events on. ParseContext holds SftpConnection's message.
using System;

namespace SFTPConnector10U
{
	internal sealed class ParseContext
	{
		internal MimeEncoder2 Owner;
	}

	internal class MimeEncoder2 : QuadeRix.MimeMessage
	{
		public MimeEncoder2(object sink, object owner) : base(sink is IByteSink ? new ByteSinkEvents((IByteSink)sink) : sink, owner) { }
		public string GetRecordFile() { return GetContentType(); }
		public void SetHeaderValue(string value) { SetContentType(value); }
		public void SetLabel(string value) { SetFileName(value); }
		public void SetDescription(string value) { SetBoundaryText(value); }
		public void SetContentBytes(byte[] value) { SetBody(value); }
		public QuadeRix.ElementList GetPartsList() { return GetParts(); }
		public string i(string setting) { return GetConfigValue(setting); }
		// Action 2 of both versions parses the message held in memory.
		public void EncodeFromStream() { RunAction(2); }
	}

	internal class XmlDomBuilder : QuadeRix.XmlParser
	{
		public XmlDomBuilder(object sink, object owner) : base(sink is IListingSink ? new ListingSinkEvents((IListingSink)sink) : sink, owner) { }
		public void SetDomMode(bool value) { SetBuildDom(value); }
		public void SetEmitLineBreaks(bool value) { SetNormalizeNewlines(value); }
		public void SetDomFlag(bool value) { SetValidateElements(value); }
		public QuadeRix.ElementList GetPendingNodes() { return GetCurrentAttributes(); }
		public QuadeRix.ElementList GetSelectedNodes() { return GetChildNodes(); }
		public string GetParentName() { return GetParentPrefix(); }
		public string GetCurrentPath() { return GetLocalValue(); }
		public string GetSelectedText() { return GetNodeValue(); }
		public string i(string setting) { return GetConfigValue(setting); }
		public void AppendText(string text) { AppendString(text); }
	}

	internal sealed class ByteSinkEvents : QuadeRix.IAttributeWriter
	{
		private readonly IByteSink sink;
		internal ByteSinkEvents(IByteSink sink) { this.sink = sink; }
		public void NotifyItemRemoved(int code) { sink.OnStatus(code); }
		public void NotifyTextChanged(int code, string text) { sink.OnDataReceived(code, text); }
		public void NotifyDataChanged(int code, string text, byte[] data) { sink.OnDataSent(code, text, data); }
	}

	internal sealed class ListingSinkEvents : QuadeRix.IXmlEventSink
	{
		private readonly IListingSink sink;
		internal ListingSinkEvents(IListingSink sink) { this.sink = sink; }
		public void uf(byte[] text) { sink.OnWriteBytes(text); }
		public void uV(string text) { sink.OnWriteText(text); }
		public void Y(string namespaceUri, string localName, string qualifiedName, bool isEmpty) { sink.OnRename(namespaceUri, localName, qualifiedName, isEmpty); }
		public void uZ(string prefix) { sink.OnMakeDirectory(prefix); }
		public void O(int code, string description) { sink.WriteValue(code, description); }
		public void M(string entity, string[] value) { sink.OnSetAttributes(entity, value); }
		public void Qi(string text) { sink.OnRemove(text); }
		public void Qu(string text) { sink.OnOpenHandle(text); }
		public void QQ(string text) { sink.OnClose(text); }
		public void e(string sectionId, string text) { sink.OnLink(sectionId, text); }
		public void B(string namespaceUri, string localName, string qualifiedName, bool isEmpty) { sink.OnCopy(namespaceUri, localName, qualifiedName, isEmpty); }
		public void g(string prefix, string uri) { sink.OnSymlink(prefix, uri); }
	}
}
