/*
 * Renders the login page into the current context's output. It first records values: returl goes
 * to _session.returl, action defaults to empty, an authenticated request gets a redirect to
 * unauth.rst, and pg.user becomes admin when the local and remote addresses match. A focus script
 * is captured into pg.script instead of being written. The page then writes an optional hidden
 * ReturnUrl field, an error alert when action is error, the sign-in form, and a warning for remote
 * requests whose HTTPS variable is OFF.
 */
namespace MelmeTro {
  using System.Security.Cryptography;
  using QuadeRix;
  

  internal sealed class login_rst : HelpPageBase, IKeywordResolver{
    
    public login_rst() 
      : base(null, null, null, "*") {
    }
    


    protected internal override void Exec(ScriptContext ctxi){
      { IFileAccessor rsbContextInfo = ContextFactory.CreateWrapper();
        // The frame header is set only when a wrapper exists and the keyword depth is at most 1;
        // otherwise the page renders without it.
        if( rsbContextInfo != null && ctxi.Format.Validity.Depth() <= 1){
          IDirectoryWriter response = rsbContextInfo.CreateResponse();
          response.SetHeader("X-Frame-Options", "SAMEORIGIN");
        }
      }
      // returl is copied only when it has a value, so a request without it leaves any earlier
      // _session.returl unchanged.
      if ((QuadeRix.CheckStatement.EvaluateValue(new CheckStatement(null, "returl", "hasvalue", null, null, null, null), ctxi))) {
        QuadeRix.SetTag.Execute(new SetTag(null, "_session.returl", "[returl]", null, null), ctxi);
      }
      // def('') gives action an empty default, so the later equals error test compares against ""
      // and prints no alert.
      QuadeRix.SetTag.Execute(new SetTag(null, "action", "[action | def('')]", null, null), ctxi);
      // The hasvalue guard runs before the comparison. equalsignorecase means TRUE or True also
      // triggers the redirect to unauth.rst.
      if ((QuadeRix.CheckStatement.EvaluateValue(new CheckStatement(null, "_request.auth:isauthenticated", "hasvalue", null, null, null, null), ctxi))) {
        if ((QuadeRix.IfStatement.Evaluate(new IfStatement(null, "_request.auth:isauthenticated", "equalsignorecase", "true", null, null), ctxi))) {
          QuadeRix.SetTag.Execute(new SetTag(null, "_response.redirect", "unauth.rst", null, null), ctxi);
        }
      }


      InputStream sub0 = null;
      StreamBuffer sb0 = null;
      // Capture pattern: the current config field is saved first, the new buffer is swapped in,
      // and finally puts the saved one back. Without the restore, all later page output would keep
      // going into the buffer, including when an exception is thrown.
      try {
        sb0 = new StreamBuffer();
        sub0 = ctxi.GetConfigField(); ctxi.SetConfigField(sb0);
        

        string value0 = QuadeRix.FileUtils.BytesToUtf8(sb0.ToArray());
        QuadeRix.SetTag.Execute(new SetCodeTag("pg", "user", value0, null, null), ctxi);
      } finally {
        ctxi.SetConfigField(sub0);
      }
      if ((QuadeRix.CheckStatement.EvaluateValue(new CheckStatement(null, "_request.server:LOCAL_ADDR", "hasvalue", null, null, null, null), ctxi))) {
        if ((QuadeRix.CheckStatement.EvaluateValue(new CheckStatement(null, "_request.server:REMOTE_ADDR", "hasvalue", null, null, null, null), ctxi))) {
          if ((QuadeRix.IfStatement.Evaluate(new IfStatement(null, "_request.server:LOCAL_ADDR", "notequals", "", null, null), ctxi))) {
            if ((QuadeRix.IfStatement.Evaluate(new IfStatement(null, "_request.server:LOCAL_ADDR", "equals", "[_request.server:REMOTE_ADDR]", null, null), ctxi))) {
              QuadeRix.SetTag.Execute(new SetTag("pg", "user", "admin", null, null), ctxi);
            }
          }
        }
      }

      InputStream sub1 = null;
      StreamBuffer sb1 = null;
      // The same swap and restore as the pg.user capture, so the script text lands in the buffer
      // and is stored as pg.script instead of reaching the page output here.
      try {
        sb1 = new StreamBuffer();
        sub1 = ctxi.GetConfigField(); ctxi.SetConfigField(sb1);
        

        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(
            "\r\n  <script language=\"javascript\">\r\n    $(function() {\r\n      $(\"input\\[name='j_username'\\]\").focus();\r\n    });\r\n  </script>", false, false)
            , ctxi);
            
        string value1 = QuadeRix.FileUtils.BytesToUtf8(sb1.ToArray());
        QuadeRix.SetTag.Execute(new SetCodeTag("pg", "script", value1, null, null), ctxi);
      } finally {
        ctxi.SetConfigField(sub1);
      }
      // The hidden field is written only when ReturnUrl has a value. Its value is URL-encoded
      // first and then HTML-encoded, in that order.
      if ((QuadeRix.CheckStatement.EvaluateValue(new CheckStatement(null, "ReturnUrl", "hasvalue", null, null, null, null), ctxi))) {
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(
            "\r\n    <input name=\"ReturnUrl\" type=\"hidden\" value=\"[ReturnUrl | urlencode | htmlencode]\"/>", false, false)
            , ctxi);
      }
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(
          "\r\n  \r\n  <div class=\"row\">\r\n    <div class=\"col-sm-8 col-sm-offset-2 col-md-6 col-md-offset-3\">\r\n      <div id=\"loginform\" class=\"panel panel-default\">\r\n        <div class=\"panel-heading\">\r\n          <strong>Login</strong>\r\n        </div>\r\n        <div class=\"panel-body\">\r\n", false, false)
          , ctxi);
            
      // Only the exact value error shows the alert. With the empty default from above, a first
      // visit shows none.
      if ((QuadeRix.IfStatement.Evaluate(new IfStatement(null, "action", "equals", "error", null, null), ctxi))) {
        QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(
              "\r\n            <div class=\"alert alert-danger\" role=\"alert\">Authentication failed. Re-enter your user name and password.</div>", false, false)
            , ctxi);
      }
      // The form action picks Login.aspx when _about.env equals net and j_security_check
      // otherwise. The user input gets value='admin' only when pg.user is admin; otherwise the
      // equals yields "", and def() keeps the attribute slot empty.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(
          "\r\n\r\n          <form class=\"form-horizontal\" role=\"form\" method=\"POST\" action=\"[_about.env | equals('net','Login.aspx','j_security_check')]\">\r\n" +
          "            <div class=\"form-group\">\r\n" +
          "              <label for=\"user\" class=\"col-sm-3 control-label\">\r\n" +
          "                User\r\n" +
          "              </label>\r\n" +
          "              <div class=\"col-sm-9\">\r\n" +
          "                <input class=\"form-control\" name=\"j_username\" id=\"j_username\" placeholder=\"User\" required=\"true\" type=\"user\" [pg.user | equals(\"admin\", \"value='admin'\", \"\") | def()]  tabindex=\"1\"/>\r\n" +
          "              </div>\r\n" +
          "            </div>\r\n" +
          "            <div class=\"form-group\">\r\n" +
          "              <label for=\"password\" class=\"col-sm-3 control-label\">\r\n" +
          "                Password\r\n" +
          "              </label>\r\n" +
          "              <div class=\"col-sm-9\">\r\n" +
          "                <input class=\"form-control\" name=\"j_password\" id=\"j_password\" placeholder=\"Password\" required=\"true\" type=\"password\"  tabindex=\"2\"/>\r\n" +
          "              </div>\r\n" +
          "            </div>\r\n" +
          "            <div class=\"form-group last\">\r\n" +
          "              <div class=\"col-sm-offset-3 col-sm-9 btn-toolbar pull-right\">\r\n" +
          "                <button type=\"submit\" class=\"btn btn-primary\">\r\n" +
          "                  Sign in\r\n" +
          "                </button>\r\n" +
          "                <button type=\"reset\" class=\"btn btn-default\">\r\n" +
          "                  Reset\r\n" +
          "                </button>\r\n" +
          "              </div>\r\n" +
          "            </div>\r\n" +
          "          </form>\r\n" +
          "        </div>\r\n" +
          "      </div>\r\n" +
          "    </div>\r\n" +
          "  </div>\r\n" +
          "    \r\n" +
          "\r\n" +
          "<div class=\"row\">\r\n" +
          "  <div class=\"col-sm-8 col-sm-offset-2 col-md-6 col-md-offset-3\">", false, false)
          , ctxi);
            
      if ((QuadeRix.CheckStatement.EvaluateValue(new CheckStatement(null, "_request.server:LOCAL_ADDR", "hasvalue", null, null, null, null), ctxi))) {
        if ((QuadeRix.CheckStatement.EvaluateValue(new CheckStatement(null, "_request.server:REMOTE_ADDR", "hasvalue", null, null, null, null), ctxi))) {
          if ((QuadeRix.IfStatement.Evaluate(new IfStatement(null, "_request.server:LOCAL_ADDR", "notequals", "", null, null), ctxi))) {
            if ((QuadeRix.IfStatement.Evaluate(new IfStatement(null, "_request.server:LOCAL_ADDR", "notequals", "[_request.server:REMOTE_ADDR]", null, null), ctxi))) {
              if ((QuadeRix.CheckStatement.EvaluateValue(new CheckStatement(null, "_request.server:HTTPS", "hasvalue", null, null, null, null), ctxi))) {
                if ((QuadeRix.IfStatement.Evaluate(new IfStatement(null, "_request.server:HTTPS", "equalsignorecase", "OFF", null, null), ctxi))) {
                  QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(
                        "\r\n                <div class=\"alert alert-warning\" role=\"alert\">\r\n                  Note: This connection is not secure. To login through a secure connection, enable SSL on your server.\r\n                </div>", false, false)
                        , ctxi);
                }
              }
            }
          }
        }
      }
      // Closes the row and column divs opened just before the address checks, so the markup stays
      // balanced whether or not the warning was written.
      QuadeRix.PrintElement.WriteOutput(new QuadeRix.PrintElement(
          "\r\n  </div>\r\n</div>\r\n", false, false)
          , ctxi);
    }



    /// <summary>
    /// Returns this instance, so the resolver's root keyword is the page itself.
    /// </summary>
    public HelpPageBase GetRootKeyWord(){
      HelpPageBase rootKeyWord = this;
      return rootKeyWord;
    }

    public void ExecRSB(ScriptContext ctxi) {
      // Applies this page to the given context, which leads to the Exec rendering above.
      HelpPageBase.ApplyContext(this, ctxi);
    }

  }
}
