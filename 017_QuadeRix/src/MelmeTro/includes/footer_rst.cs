/*
 * Writes the closing part of an HTML page. Exec may first set an X-Frame-Options header of
 * SAMEORIGIN, then writes two closing div tags unless page.nowrap has a value, and always ends
 * with the footer markup and script includes. Bracketed tokens such as [page.linkbase] stay in the
 * template text given to PrintElement. GetRootKeyWord returns this instance, and ExecRSB passes it
 * with the context to HelpPageBase.ApplyContext.
 */
using System;
using System.Collections;
using System.Web.SessionState;
using System.Net.Cache;
using System.IO.Compression;
using System.Drawing.Imaging;
using System.Web;
using QuadeRix;
using rsbex = MelmeTro.RSBException;

namespace MelmeTro.includes
{
  internal sealed class footer_rst : HelpPageBase, QuadeRix.IKeywordResolver {
    
    
    public footer_rst() : base(null, null, null, "*") {
    }
    
    protected internal override void Exec(QuadeRix.ScriptContext ctxi) {
      QuadeRix.IFileAccessor response = ContextFactory.CreateWrapper();
      QuadeRix.IDirectoryWriter rslt;
      // The header is only set when the wrapper exists and Validity.Depth() is at most 1, which the page
      // describes as a top-level request. Nested renders skip it, so the header is not added more
      // than once.
      if ((((response != null) 
                  && (ctxi.Format.Validity.Depth() <= 1)))) {
        rslt = response.CreateResponse();
        rslt.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }
      // The closing tags go out before the footer markup, so when page.nowrap has no value they
      // sit just ahead of the ifooter div.
      if (!CheckStatement.EvaluateValue(new CheckStatement(null, "page.nowrap", "hasvalue", null, null, null, null), ctxi)) {
        PrintElement.WriteOutput(new PrintElement(@"
      </div> 
    </div> ", false, false), ctxi);
      }
      PrintElement.WriteOutput(new PrintElement(@"
    <div id=""ifooter"">
      <div id=""richfooter"">
        <div class=""content""> 
          <div id=""copyright""><span>&copy;&nbsp;[null | now('yyyy')]&nbsp;[app.company] - All Rights Reserved.</span></div>
        </div>
      </div>
    </div>

    
  </body>

  
  <script src=""[page.linkbase]ui/bootstrap/js/bootstrap.min.js""></script>
  <script src=""[page.linkbase]ui/bootstrap/js/respond.min.js""></script>

  
  <script src=""[page.linkbase]ui/datatables/js/jquery.dataTables.min.js""></script>
  <script src=""[page.linkbase]ui/datatables/js/dataTables.bootstrap.js""></script>

  
  <script src=""[page.linkbase]ui/timepicker/js/bootstrap-timepicker.min.js""></script>

  
  <script src=""[page.linkbase]ui/validation/js/jquery.validate.min.js""></script>

  
  <script src=""[page.linkbase]ui/fileupload/js/ajaxfileupload.js""></script>
</html>

", false, false), ctxi);
    }
    
    public QuadeRix.HelpPageBase GetRootKeyWord()
    {
      HelpPageBase s0;
      s0 = this;
      return s0;
    }
    
    public void ExecRSB (QuadeRix.ScriptContext ctxi)
    {
      HelpPageBase.ApplyContext(this, ctxi);
    }
    
    /// <summary>
    /// Plain field holder with no logic of its own, so a new instance starts with null references,
    /// false and zero.
    /// </summary>
    internal sealed class RequestState {
      
      internal QuadeRix.ByteBuffer5 Target;
      
      internal string Label;
      
      internal byte[] Buffer;
      
      internal QuadeRix.ElementList Source;
      
      internal Hashtable Headers;
      
      internal bool IsReady;
      
      internal int Index;
      
      internal long Offset;
    }
  }
}
