/*
 * Holds two small runtime types. DeprecatedPipeStatement rejects the rsb:pipe keyword: its
 * constructor throws RssScriptException and Process throws RSBException, both telling the script
 * author to use rsb:call instead. ForwardingOutput is an ItemAttributes that stores no attributes
 * of its own. Each override calls session.PeekItem() at the moment of the call, delegates to the
 * item returned and passes back that item's result unchanged. Because the lookup is repeated on
 * every call and nothing is cached, one ForwardingOutput follows whichever item the session
 * returns at each call.
 */
using System.Web;
using System.Net.Mail;
using System.IO.Compression;
using System.Security.Cryptography.X509Certificates;

using MelmeTro;

namespace shared30l {
    internal sealed class DeprecatedPipeStatement : RsbCallHandler, IProcessor, IApplier {
        /// <summary>
        /// Construction always throws, so no instance of this class can be completed.
        /// </summary>
        public DeprecatedPipeStatement(XPathNode node) { throw new RssScriptException("deprecate", "The rsb:pipe keyword has been deprecated. Please change the script to use rsb:call.", Element); }

        public override void Process(QuerySession session) {
            // Process throws as well, with the same message, but as RSBException instead of
            // RssScriptException.
            throw new RSBException("deprecate", "The rsb:pipe keyword has been deprecated. Please change the script to use rsb:call.");
        }
    }

    internal sealed class ForwardingOutput : ItemAttributes {
        /// <summary>
        /// The owner must not be null, since each member dereferences the session when it is
        /// called.
        /// </summary>
        public ForwardingOutput(QuerySession owner) { session = owner; }

        public override void AddNamespace(string prefix, string value) {
            ItemAttributes current = session.PeekItem();
            current.AddNamespace(prefix, value);
        }

        public override void RemoveChild(ItemAttributes child) {
            ItemAttributes current = session.PeekItem();
            current.RemoveChild(child);
        }

        public override void AppendAttr(string name, string value) {
            ItemAttributes current = session.PeekItem();
            current.AppendAttr(name, value);
        }

        public override void ClearAttr(string name) {
            ItemAttributes current = session.PeekItem();
            current.ClearAttr(name);
        }

        public override void ClearChildren() {
            ItemAttributes current = session.PeekItem();
            current.ClearChildren();
        }

        /// <summary>
        /// The view comes from the current item and is returned without wrapping, so it stays tied
        /// to that item even after the session's current item changes.
        /// </summary>
        public override ItemAttributes CreateView(string name, bool flag) {
            ItemAttributes current = session.PeekItem();
            ItemAttributes result = current.CreateView(name, flag);
            return result;
        }

        /// <summary>
        /// The copy lands in whichever item is current at this call, not in this wrapper.
        /// </summary>
        public override void CopyFrom(ItemAttributes source, bool flag) {
            ItemAttributes current = session.PeekItem();
            current.CopyFrom(source, flag);
        }

        public override string ReadAttr(string name, bool flag) {
            ItemAttributes current = session.PeekItem();
            string result = current.ReadAttr(name, flag);
            return result;
        }

        public override string ReadAttrAt(string name, bool flag, int index) {
            ItemAttributes current = session.PeekItem();
            string result = current.ReadAttrAt(name, flag, index);
            return result;
        }

        public override int CountAttrValues(string name, bool flag) {
            ItemAttributes current = session.PeekItem();
            int result = current.CountAttrValues(name, flag);
            return result;
        }

        public override StringList GetValues(string name, bool flag) {
            ItemAttributes current = session.PeekItem();
            StringList result = current.GetValues(name, flag);
            return result;
        }

        public override string GetFirstValue(string name, bool flag) {
            ItemAttributes current = session.PeekItem();
            string result = current.GetFirstValue(name, flag);
            return result;
        }

        public override StringList GetChildren() {
            ItemAttributes current = session.PeekItem();
            StringList result = current.GetChildren();
            return result;
        }

        public override string GetNamespaceUri(string prefix) {
            ItemAttributes current = session.PeekItem();
            string result = current.GetNamespaceUri(prefix);
            return result;
        }

        public override AttributeMap GetNamespaces() {
            ItemAttributes current = session.PeekItem();
            AttributeMap result = current.GetNamespaces();
            return result;
        }

        public override StringList ListAttrNames(string name, bool flag) {
            ItemAttributes current = session.PeekItem();
            StringList result = current.ListAttrNames(name, flag);
            return result;
        }

        /// <summary>
        /// Prefix pushes and pops go to the current item, so a push and its matching pop reach the
        /// same item only if the session's current item is unchanged between them.
        /// </summary>
        public override void PopPrefixes(int count) {
            ItemAttributes current = session.PeekItem();
            current.PopPrefixes(count);
        }

        public override void PushPrefix(string prefix) {
            ItemAttributes current = session.PeekItem();
            current.PushPrefix(prefix);
        }

        public override void RemoveNamespace(string prefix, string value) {
            ItemAttributes current = session.PeekItem();
            current.RemoveNamespace(prefix, value);
        }

        public override void SetAttr(string name, string value) {
            ItemAttributes current = session.PeekItem();
            current.SetAttr(name, value);
        }

        public override void SetValue(string name, string value) {
            ItemAttributes current = session.PeekItem();
            current.SetValue(name, value);
        }

        public override void SetValues(string name, StringList values) {
            ItemAttributes current = session.PeekItem();
            current.SetValues(name, values);
        }

        public override void SetChildren(StringList children) {
            ItemAttributes current = session.PeekItem();
            current.SetChildren(children);
        }

        /// <summary>
        /// Set once in the constructor; this is the only state the class holds.
        /// </summary>
        private QuerySession session = null;
    }
}
