/*
 * Adds no markup of its own. It sets X-Frame-Options to SAMEORIGIN when a wrapper exists and
 * Depth() is at most 1, then runs the included databaseAdvancedForm.rst with the same context.
 */
namespace MelmeTro.includes {
  using System.Security.Cryptography;
  using QuadeRix;
  

  internal sealed class mysqlPortAdvancedForm_rst : HelpPageBase, IKeywordResolver{
    
    public mysqlPortAdvancedForm_rst() 
      : base(null, null, null, "*") {
    }
    

    protected internal override void Exec(ScriptContext ctxi){
      { IFileAccessor rsbContextInfo = ContextFactory.CreateWrapper();
        if(rsbContextInfo != null && ctxi.Format.Validity.Depth() <= 1){
          IDirectoryWriter response = rsbContextInfo.CreateResponse();
          response.SetHeader("X-Frame-Options", "SAMEORIGIN");
        }
      }
      // The include runs even when the header step is skipped, and it receives this page's ctxi
      // and I() value.
      QuadeRix.IncludeHandler.ExecuteIncluded(new IncludeHandler("databaseAdvancedForm.rst", null, this.I()), ctxi);
          

    }



    public HelpPageBase GetRootKeyWord(){
      HelpPageBase rootKeyWord = this;
      return rootKeyWord;
    }

    public void ExecRSB(ScriptContext ctxi) {
      HelpPageBase.ApplyContext(this, ctxi);
    }

  }
}
