/*
 * A Web Forms panel that turns its child markup into an rsb script, runs it and buffers the output
 * in a MemoryBackedStream that is copied to the page at render time. The constructor fetches or
 * creates one RsbConnection2 per page path, cached in Application state, and gives the panel its
 * own context bound to the buffer. ProcessScript runs at PreRender or inside RenderControl,
 * depending on ProcessBeforeRender. It merges Input pairs into the parameters, emits rsb:set
 * lines, inlines literal text and nested panels' BuildScript, and wraps the result in rsb:call
 * when Operation is set. Other child controls are re-rendered into the buffer on every FireItem,
 * and postback arguments split on "::" raise PanelProcessed.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Text;
using System.IO;
using System.Collections;
using System.ComponentModel;
using MelmeTro;

namespace QuadeRix
{
  [
  ControlBuilderAttribute(typeof(QuadeRix.LinkButtonControlBuilder))
  ]
  public class RsbPanel : System.Web.UI.WebControls.Panel, IPostBackEventHandler, MelmeTro.RSBCallback {
		/// <summary>The key size (CryptoHelper2.GetKeySize); the last two arguments are not used.</summary>
		internal static int GetBlockSize<T0>(T0 algorithm, int check1, char check2) where T0 : System.Security.Cryptography.SymmetricAlgorithm
		{
			return algorithm.KeySize;
		}

    private string operation;
    private int pageSize;
    /// <summary>
    /// Child controls that are not literals, nested panels or JavaScriptLinkButtons; they are
    /// rendered again on each FireItem call.
    /// </summary>
    private ArrayList deferredControls;
    private HtmlTextWriter itemWriter;
    internal ObjectTable parameters;
    internal RSBContext engineContext;
    internal ScriptContext pageContext;
    internal RsbConnection2 engineInstance;
    /// <summary>
    /// Everything the panel produces collects here until RenderControl copies it to the page
    /// writer.
    /// </summary>
    internal MemoryBackedStream outputStream;
    internal bool readRequest;
    internal bool processBeforeRender;
    /// <summary>
    /// -1 by default; page attributes are emitted only when both page and pageSize are above zero.
    /// </summary>
    internal int page;
    internal RsbScript script;
    
    #region Events
    
    [Description("Fired on each item processed by the panel.")]
    public event ItemEventHandler ItemProcessed;
    
    #endregion
    
    /// <summary>
    /// Creates a new Panel instance.
    /// </summary>
    public RsbPanel()
    {
      outputStream = new MemoryBackedStream();
      readRequest = false;
      processBeforeRender = false;
      operation = "";
      page = -1;
      pageSize = -1;
      script = null;
      deferredControls = new ArrayList();
      itemWriter = null;
      parameters = new ObjectTable();
      engineContext = null;
      pageContext = null;
      
      // With no HTTP context the engine and both contexts stay null, and ProcessScript returns
      // before running anything.
      if (this.Context == null)
      {
        return;
      }
      
      string v1 = this.Context.Request.AppRelativeCurrentExecutionFilePath;
      string v2 = this.Context.Server.MapPath("~/bin");
      
      // Serializes the check-and-create so that panels on the same path end up sharing one engine.
      lock ("v2")
      {
        // The key is "MelmeTro.RSBEngine" plus the app-relative path, so each page path keeps one
        // engine for the application's lifetime.
        engineInstance = (RsbConnection2)this.Context.Application["MelmeTro.RSBEngine" + v1];
        
        if (engineInstance == null)
        {
          engineInstance = new RsbConnection2(v1, v2);
          this.Context.Application["MelmeTro.RSBEngine" + v1] = engineInstance;
        }
      }
      
      // Each panel gets its own context on the shared engine, tied to this panel's output buffer.
      engineContext = engineInstance.CreateContext(new FeedHandler(this), null, (InputStream)(System.IO.Stream)outputStream);
			pageContext = ((OperationContext)((object)engineContext)).GetServerContext();
			
      this.PreRender += new System.EventHandler(Panel_PreRender);
    }
    
    #region Properties
    
    /// <summary>
    /// Querystring formatted input for MelmeTro Panel
    /// </summary>
    [
		Description("Querystring formatted input for MelmeTro Panel"),
		DefaultValue(""),
		Browsable(true)
    ]		
    public string Input 
    { 
      get { 
        // Keyed by ClientID so that several panels on one page keep separate Input values in view
        // state.
        object v1 = this.ViewState[this.ClientID + "_Input"];
        
        if (v1 != null)
        {
          return (string) v1;
        }
        
        else
        {
          return null;
        }
      }
      set { this.ViewState[this.ClientID + "_Input"] = value; }
    }

    /// <summary>
    /// Optional operation (feed) to call.
    /// </summary>
		[
		Description("Optional operation (feed) to call."),
		Browsable(true),
		DefaultValue("")
		]
    public string Operation
    {
      get { return operation; }
      set { operation = value; }
    }
    
    /// <summary>
    /// The desired page of the result.
    /// </summary>
		[
		Description("The desired page of the result."),
		DefaultValue(-1),
		Browsable(true)
		]
    public int PageNumber 
    {
      get { return page; }
      set { page = value; }
    }
    
    /// <summary>
    /// The desired page size, -1 indicates all results.
    /// </summary>
		[
		Description("The desired page size, -1 indicates all results."),
		DefaultValue(-1),
		Browsable(true)
		]
    public int PageSize 
    {
      get { return pageSize; }
      // Any value below 1 is stored as -1; for example, 0 becomes -1, meaning all results.
      set { if (value < 1) { value = -1; } pageSize = value; }
    }
    
    /// <summary>
    /// Enables or disables reading the request. The form variables override the query string.
    /// </summary>
		[
		Description("Enables or disables reading the request. The form variables override the query string."),
		DefaultValue(false),
		Browsable(true)
		]    
    public bool ReadRequest
    {
      get { return readRequest; }
      set { readRequest = value; }
    }
    
    /// <summary>
    /// Enables processing the Panel before Render - useful in scenarios where the RSBScript needs to change response headers.
    /// </summary>
		[
		Description("Enables processing the Panel before Render - useful in scenarios where the RSBScript needs to change response headers."),
		DefaultValue(false),
		Browsable(true)
		]    
    public bool ProcessBeforeRender
    {
      get { return processBeforeRender; }
      set { processBeforeRender = value; }
    }
    
    #endregion
    
    #region Methods
    
    public void SetParameter(string name, string value) 
    {
     	// A repeated name overwrites the earlier value, so Input pairs applied later in
     	// ProcessScript win over values set before rendering.
     	parameters[name] = value;
    }
   
    /// <summary>
    /// Builds a nested panel's script inline: sets, an optional call opening, literal text,
    /// recursively built nested panels, then the closing tags. Unlike ProcessScript, it ignores
    /// Input and other child controls.
    /// </summary>
    private string BuildScript()
    {
      string v = "";
      string call = "";
      string endCall = "";

      foreach (string z in parameters.GetKeys())
      {
        v += "<rsb:set attr=\"" + z + "\" value=\"" + parameters[z] + "\"/>\r\n";
      }
      
      if (operation != null && operation != "")
      {
        call = "<rsb:call op=\"" + operation;
        
        // With page 2 and pageSize 10 the opening tag becomes <rsb:call op="X" page="2"
        // pagesize="10">; if either value is 0 or less, only op is written.
        if (page > 0 && pageSize > 0)
        {
          call += "\" page=\"" + page + "\" pagesize=\"" + pageSize;
        }
        
        call += "\">\r\n";
        // Each item inside the call is pushed before the call closes.
        endCall = "<rsb:push/></rsb:call>\r\n";
      }
      
      v += call;
      
      foreach (Control c in this.Controls)
      {
        if (c is LiteralControl)
        {
          v += ((LiteralControl)c).Text;
        }
        
        else if (c is RsbPanel)
        {
          v += ((RsbPanel)c).BuildScript();
        }
      }
      
      v += endCall;

      return (string)v;
    }
    
    #region RenderControl
   
    public override void RenderControl(HtmlTextWriter writer) 
    {
      // When processing is not done at PreRender it happens here, just before the buffer is
      // written out.
      if (!processBeforeRender)
      {
        ProcessScript();
      }
            
      outputStream.WriteTo(writer);
    }
    
    #endregion
    
    #endregion
    
    private void Panel_PreRender(object sender, EventArgs e) 
    {
      if (this.processBeforeRender)
      {
        this.ProcessScript();
      }
    }
    
    private void ProcessScript()
    {
      if (this.Input != null)
      {
        // "a=1&b=2" sets a=1 and b=2; a piece without '=' such as "flag" is skipped, and "a=1=2"
        // keeps only "1".
        string[] v = this.Input.Split(new Char[] {'&'});
        
        for (int a = 0; a < v.Length; a++)
        {
          string vv = v[a];
          string[] values = vv.Split(new Char[] {'='});
          if (values.Length < 2) continue;
          SetParameter(values[0],values[1]);
        }
      }
      
      if (this.Context == null) return;
      
      try 
      {
            	
        StringBuilder sb = new StringBuilder();
        string panelOp = "";
        string endPanelOp = "";
        
        foreach (string x in parameters.GetKeys())
        {
          sb.AppendFormat("<rsb:set attr=\"{0}\" value=\"{1}\"/>\r\n", x, parameters[x]);
        }
        
        // Child content is appended in control order, so the script text follows the markup
        // layout.
        foreach(Control c in this.Controls)
        {
          if (c is LiteralControl)
          {
            sb.Append(((LiteralControl)c).Text);
          }
          
          else if (c is RsbPanel)
          {
            sb.Append(((RsbPanel)c).BuildScript());
          }
          else if (c is JavaScriptLinkButton)
          {
            // The StringWriter wraps sb itself, so the link button's HTML lands directly in the
            // script text at its position.
            StringWriter sw = new StringWriter(sb);
            HtmlTextWriter w = new HtmlTextWriter(sw);
            c.RenderControl(w);
          }
          else
          {
            deferredControls.Add(c);
          }
        }
        
        engineInstance.PrepareRequest(engineContext, ContextFactory.CreateWrapper().CreateRequest());
        
        RsbScript nrsb = new RsbScript((string)null);
        
        script = nrsb;
        
        // Unlike BuildScript, the call wrapper is not placed in sb; it is passed to Parse
        // separately as start and end text.
        if (operation != null && operation != "")
        {
          panelOp = "<rsb:call op=\"" + operation;
          
          if (page > 0 && pageSize > 0)
          {
            panelOp += "\" page=\"" + page + "\" pagesize=\"" + pageSize;
          }
          
          panelOp += "\">\r\n";
          endPanelOp += "<rsb:push/></rsb:call>\r\n";
        }
        
        // Scripts are parsed relative to the directory of the physical file of the current
        // request.
        string scriptDir = Path.GetDirectoryName(this.Context.Server.MapPath(this.Context.Request.FilePath));

        script.Parse(scriptDir, this.Context.Server.MapPath(this.Context.Request.FilePath), sb.ToString(), panelOp, endPanelOp);
        script.ExecRSB(((OperationContext)((object)engineContext)).GetServerContext());
      }
      
      catch (System.Exception err)
      {
        try {
          // The error message is written into the buffer, so it shows where the panel would have
          // rendered.
          byte[] output = DataCodec.EncodeDefault("<p><font color=red>" + HttpUtility.HtmlEncode(err.Message) + "</font></p>");
          outputStream.Write(output, 0, output.Length);
          
          engineInstance.GetDispatcher().Write(err.StackTrace, err);
          
          string rsbX = ((OperationContext)((object)engineContext)).GetServerContext().DumpItems();
          // A dump of the server context items is logged under "debug1" together with the stack
          // trace above.
          engineInstance.GetDispatcher().WriteMessage("debug1", rsbX);
        }
        catch(System.Exception) 
        { 
        }
      }
    }
    
    #region ItemProcessed
    
    public delegate void ItemEventHandler (object sender, MelmeTro.RSBItem item);
    
    /// <summary>
    /// Raises ItemProcessed, then appends every deferred control again, so those controls repeat
    /// once per item.
    /// </summary>
    public void FireItem(MelmeTro.RSBItem a)
    {      
      if (ItemProcessed != null)
      {
        ItemProcessed(this, a);
      }

      foreach(Control c in deferredControls)
      {
        StringWriter sw = new StringWriter();
        itemWriter = new HtmlTextWriter(sw);
        c.RenderControl(itemWriter);
        itemWriter.Flush();
        byte[] output = DataCodec.EncodeDefault(sw.ToString());
        outputStream.Write(output, 0, output.Length);
      }
    }
    
    #endregion
    
    #region RaisePostBackEvent

    public delegate void ResultEventHandler (object sender, NameValueEventArgs e);
    
    /// <summary>
    ///  RaisePostBackEvent
    /// </summary>
    public event ResultEventHandler PanelProcessed;
    
    protected virtual void OnProcessed(NameValueEventArgs e)
    {
      if (PanelProcessed != null)
      {
        PanelProcessed(this, e);
      }
    }

    public virtual void RaisePostBackEvent(string a)
    {
      string dataItem = null;
      string eventState = null;
      // "row5::clicked" gives dataItem "row5" and eventState "clicked"; only the first "::"
      // splits, so "a::b::c" gives "a" and "b::c".
      int pos = a.IndexOf("::");
      
      if (pos > -1)
      {
        dataItem = a.Substring(0,pos);
        pos += 2;
        eventState = a.Substring(pos,a.Length - pos);
      }
      
      // Without "::" both values stay null and the event still fires.
      NameValueEventArgs e = new NameValueEventArgs(dataItem,eventState);
      
      this.OnProcessed(e);
    }
    #endregion
  }
}
