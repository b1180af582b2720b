/*
 * RsbPanel is an ASP.NET panel that turns its settings, variables and child content into a script,
 * runs it through an engine shared per application, and copies the output collected in a memory
 * buffer to the page. The constructor looks up or creates the engine, keyed by application path in
 * Application state, and opens a context that writes into call.buffer. Process runs once, either
 * from the PreRender handler when PreRenderEnabled is set or from RenderControl otherwise.
 * Postback arguments of the form "doc::row" reach PostBack subscribers as a PostBackEventArgs.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;
using System.IO;
using System.Web;
using System.Diagnostics;
using System.Security;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using MelmeTro;

namespace EltaFen
{
    /**
     *  Render RSBScript using an embedded panel control.
     */
    [System.Web.UI.ControlBuilder(typeof(LinkButtonControlBuilder))]
    public partial class RsbPanel : System.Web.UI.WebControls.Panel, IPostBackEventHandler, RSBCallback
    {
        /// <summary>
        /// Chooses where Process runs: true means OnPanelPreRender, false means RenderControl, so
        /// only one of the two paths runs it.
        /// </summary>
        private bool preRender;
        /// <summary>
        /// -1 means unset; BuildScript adds paging only when both pageIndex and pageSize are above
        /// zero.
        /// </summary>
        private int pageIndex;
        private int pageSize;
        private ScriptXmlHandler script;
        private HtmlTextWriter writer;
        /// <summary>
        /// Name/value pairs added through SetVariable; BuildScript writes one rsb:set element per
        /// entry ahead of any call.
        /// </summary>
        internal ArgumentTable Cache;
        internal RSBContext context;
        internal BusContext scriptState;
        internal SolviTiaor Engine;
        /// <summary>
        /// Shared state behind several properties: message backs Operation, hasItems backs
        /// ReadRequest, buffer collects script output and items are rendered by FireItem.
        /// </summary>
        private OperationCall.CallState call;

        [Description("Fired on each item processed by the panel.")]
        public event ItemHandler ItemProcessed;

        /** Initiales control with default values */
        public RsbPanel()
        {
            call = new OperationCall.CallState();
            call.buffer = new BufferedMemoryStream();
            call.hasItems = false;

            preRender = false;
            // Empty operation by default, so BuildScript emits no rsb:call wrapper until Operation
            // is set.
            call.message = "";
            this.pageIndex = -1;
            this.pageSize = -1;
            this.script = null;
            call.items = new ArrayList();
            this.writer = null;
            Cache = new ArgumentTable();
            this.context = null;
            this.scriptState = null;

            // With no HttpContext the constructor stops here, leaving Engine, context and
            // scriptState null and the PreRender handler unattached.
            if (this.Context == null) {
                return;
            }

            var enName = Context.Request.ApplicationPath;
            var path = Context.Server.MapPath("~/bin");
            // The lock makes the look-up and create one step, so panels built at the same time for
            // one application end up sharing a single engine.
            lock ("v2") {
                // The key is a fixed prefix plus the application path, so ApplicationPath "/shop"
                // uses "RSSBus.RSBEngine/shop" and each application keeps its own engine.
                this.Engine = (SolviTiaor)Context.Application["RSSBus.RSBEngine" + enName];
                if (this.Engine == null) {
                    this.Engine = new SolviTiaor(enName, path);
                    Context.Application["RSSBus.RSBEngine" + enName] = this.Engine;
                }
            }
            // The context writes into call.buffer, which RenderControl later copies to the
            // response writer.
            this.context = Engine.CreateContext(new ListDirHandler(this), null, (StreamAdapter2)(Stream)call.buffer);

            scriptState = ((OperationContext)this.context).GetSession();

            this.PreRender += new System.EventHandler(OnPanelPreRender);
        }

        /** Fetch the input to process from props */
        [Browsable(true), Description("Querystring formatted input for RSSBus Panel"), DefaultValue("")]
        public string Input { get {
            string ok = null;
            // The ViewState key is prefixed with ClientID so each panel instance keeps its own
            // input across postbacks; the getter returns null, not "", when nothing was stored.
            var rv = this.ViewState[this.ClientID + "_Input"];
            if (rv != null) {
                ok = (string)rv;
            }
            return ok;
        } set {
            this.ViewState[this.ClientID + "_Input"] = value;
        } }

        /**
        * Sets the handling operator -- or none at all.
        */
        [Browsable(true), Description("Optional operation (feed) to call."), DefaultValue("")]
        public string Operation
        {
            get{
                return this.call.message;
            }
            set{
                this.call.message = value;
            }
        }

        /** page of results to return from an operator if the attribute is set on panel */
        [Browsable(true), Description("The desired page of the result."), DefaultValue(-1)]
        public int PageIndex {
            get{
                return this.pageIndex;
            }
            set {
                this.pageIndex = value;
            }
        }

        /** output pageSize, -1 indicates all */
        [Browsable(true), Description("The desired page size, -1 indicates all results."), DefaultValue(-1)]
        public int PageSize
        {
            get {
                return this.pageSize;
            }
            set {
                // Any value under 1 is normalized, so 0 or -5 both become -1, meaning all results.
                if (value < 1) {
                    value = -1;
                }

                this.pageSize = value;
            }
        }

        [Browsable(true), Description("Enables or disables reading the request. The form variables override the query string."), DefaultValue(false)]
        public bool ReadRequest
        {
            get {
                return this.call.hasItems;
            }
            set {
                this.call.hasItems = value;
            }
        }

        [Browsable(true), Description("Enables processing the Panel before Render - useful in scenarios where the RSBScript needs to change response headers."), DefaultValue(false)]
        public bool PreRenderEnabled
        {
            get {
                return this.preRender;
            }
            set {
                this.preRender = value;
            }
        }

        public void SetVariable(string b, string o) {
            // Passes the pair and the Cache table to MessageCodec.AddToTable; BuildScript reads
            // the names back from Cache.
            MessageCodec.AddToTable<object, Hashtable, object>(this.Cache, b, o, 894, 'Ͷ');
        }

        /** Generate the script for the current control and all child panels! */
        private string BuildScript() {
            string xml = "";
            string op = "";
            string end = "";

            foreach (string name in this.Cache.GetNames())
            {
                // Example: an entry title=News becomes <rsb:set attr="title" value="News"/>
                // followed by CRLF.
                xml = string.Concat(new object[] {
                            xml, "<rsb:set attr=\"", name, "\" value=\"", this.Cache[name], "\"/>\r\n"
                        });
            }

            // With a null or empty Operation, op and end stay empty and the child content is
            // emitted without a call around it.
            if (this.call.message != null && this.call.message != string.Empty)
            {
                op = "<rsb:call op=\"" + this.call.message;
                // Example: Operation "feed", PageIndex 2 and PageSize 10 open <rsb:call op="feed"
                // page="2" pagesize="10">; if either value is -1 the page attributes are left out.
                if (this.pageIndex > 0 && this.pageSize > 0)
                {
                    op = op + "\" page=\"" + this.pageIndex + "\" pagesize=\"" + this.pageSize;
                }
                op = op + "\">\r\n";
                end = "<rsb:push/></rsb:call>\r\n";
            }
            xml = xml + op;

            // Children are taken in order: literal text is copied verbatim, nested RsbPanels are
            // expanded recursively inside this panel's call, and any other control adds nothing.
            foreach (Control c in base.Controls) {
                if (c is LiteralControl) {
                    xml = xml + ((LiteralControl)c).Text;

                    continue;
                }

                if (c is RsbPanel) {
                    xml = xml + ((RsbPanel)c).BuildScript();
                }
            }
            // The closing push and call tag come after the children so that their content sits
            // inside the call.
            xml = xml + end;

            return xml;
        }

        /** Render outputs to the client. */
        public override void RenderControl(HtmlTextWriter writer)
        {
            // Process runs here only when it did not already run at PreRender; the buffer is
            // copied in either case.
            if (!this.preRender) {
                this.Process();
            }
            this.call.buffer.WriteContentTo(writer);
        }

        private void OnPanelPreRender(Object sender, EventArgs e) {
            /* only run here if processing before render is enabled */
            if (preRender) {
                this.Process();
            }
        }

        /** Generic Item Processing Callback! */
        public void FireItem(MelmeTro.RSBItem item){

            // Copying the delegate to a local first means a subscriber removed after the null
            // check cannot cause a null call.
            var temp = this.ItemProcessed;
            if (temp != null) {
                temp(this, item);
            }
            // After the handlers run, every control in call.items is rendered to this.writer, once
            // for each item.
            foreach (Control c in this.call.items)
            {
                c.RenderControl(this.writer);
            }
        }

        public event PostBackHandler PostBack;

        protected virtual void OnPostBack(PostBackEventArgs e) {
            var handler = this.PostBack;
            if (handler != null) {
                handler(this, e);
            }
        }

        public virtual void RaisePostBackEvent(string eventArgument)
        {
            string eventDocId = null;
            string selectedRow = null;
            // Splits on the first "::": "doc7::3" gives index 4, eventDocId "doc7", then index 6
            // and selectedRow "3"; with no "::" both values stay null.
            var index = eventArgument.IndexOf("::");

            if (index > -1) {
                 eventDocId = eventArgument.Substring(0, index);
                 index += 2;
                 selectedRow = eventArgument.Substring(index, eventArgument.Length - index);
            }

            // The document id goes into Content and the row into Key.
            var rse = new PostBackEventArgs(eventDocId, selectedRow);
            OnPostBack(rse);
        }

        internal static int IndexOfChar<T0>(T0 text, char value, int startIndex, char check, char seed) where T0 : class {
            // Casts text to string, so a non-string argument throws InvalidCastException; the
            // search begins at startIndex.
            return ((string)(object)text).IndexOf(value, startIndex);
        }

        public delegate void PostBackHandler(object sender, PostBackEventArgs e);

        public delegate void ItemHandler(object sender, MelmeTro.RSBItem item);
    }

    /// <summary>
    /// Carries the two halves of a postback argument; Content is read through a ContentHolder and
    /// Key from a plain field.
    /// </summary>
    public class PostBackEventArgs : EventArgs
    {
        private String _arg;
        private Utf8StringValue.ContentHolder myEventOp = new Utf8StringValue.ContentHolder();

        public PostBackEventArgs(String op, String myArg) {
            this.myEventOp.Content = op;
            this._arg = myArg;
        }

        public String Content {
            get {
                return this.myEventOp.Content;
            }
        }

        public string Key {
            get{
                return this._arg;
            }
        }

        internal static double RoundUp(double value, int check, char seed) {
            // Rounds toward positive infinity: 2.1 gives 3 and -2.1 gives -2.
            return Math.Ceiling(value);
        }

        internal static DateTime GetLastAccessTime<T0>(T0 info, short check, int seed) where T0 : FileSystemInfo {
            return info.LastAccessTime;
        }

        internal static bool ToFileTime(ref nsoftware.Sys.Internal.Public.SYSTEMTIME systemTime, ref nsoftware.Sys.Internal.Public.MYFILETIME fileTime, short check, short seed) {
            // Passes both structs by reference to RtlLib.SystemTimeToFileTime and returns whatever
            // it returns.
            return nsoftware.Sys.Internal.Public.RtlLib.SystemTimeToFileTime(ref systemTime, ref fileTime);
        }

        internal sealed class EngineHolder {
            internal FileMetadata Engine;

            internal EngineHolder() {
            }
        }
    }
}
