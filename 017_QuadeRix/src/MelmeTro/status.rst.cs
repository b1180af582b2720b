/*
 * Builds a status page by writing fixed HTML and script fragments into one ScriptContext, with
 * included templates executed between them. Fragments open tags that later writes close, so the
 * order of the write and include calls is what makes the markup well formed. The output is a
 * summary and chart row, a script that points the download links at the active log tab, a download
 * menu, three tabbed log tables and a modal. An anti-framing header is added first when a response
 * wrapper is available.
 */
namespace MelmeTro {
  using System.IO;
  using System.Management;
  using System.Runtime.InteropServices;
  using System.Web;
  using System.Linq.Expressions;
  using QuadeRix;

  internal sealed class status_rst : HelpPageBase, IKeywordResolver {

    public status_rst()
    : base(null, null, null, "*") {
    }

    protected internal override void Exec(ScriptContext ctxi) {
      IFileAccessor hResp = ContextFactory.CreateWrapper();
      // The header is set only when a wrapper exists and Depth() of the format's Validity is at
      // most 1. Otherwise the page body is still written, just without the header.
      if (hResp != null && ctxi.Format.Validity.Depth() <= 1) {
        IDirectoryWriter headers = hResp.CreateResponse();
        headers.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }

      // Opens the row and its left column, which the write after the summary include closes.
      PrintElement.WriteOutput(new PrintElement("<div class=\"row\">\r\n  <div class=\"col-sm-4\">", false, false), ctxi);

      IncludeHandler.ExecuteIncluded(new IncludeHandler("includes/statusSummary.rst", null , I()), ctxi);

      PrintElement.WriteOutput(new PrintElement("\r\n  </div>\r\n\r\n  <div class=\"col-sm-8\">", false, false), ctxi);

      IncludeHandler.ExecuteIncluded(new IncludeHandler("includes/statusChart.rst", null , I()), ctxi);

      // This opens a script element that stays open until the large write below. The ready handler
      // runs only after the whole block has executed, so changeDownloadLinks, defined later in the
      // same block, exists when it is first called for the default tab.
      PrintElement.WriteOutput(new PrintElement("\r\n  </div>\r\n</div>\r\n\r\n<br/>\r\n\r\n<script type=\"text/javascript\">\r\n  $(function(){\r\n    $(\"#status-table\").on('shown.bs.tab', function(e){\r\n      rsb.connectStatus.changeDownloadLinks(e.target.id);\r\n    });\r\n    rsb.connectStatus.changeDownloadLinks(\"transactionlogTab\");\r\n  });", false, false), ctxi);

      // When the session has no recordsperpage value, no assignment to rsb.pageRecordsCount is
      // written.
      if (CheckStatement.EvaluateValue(new CheckStatement(null, "_session.recordsperpage", "hasvalue", null, null, null, null), ctxi))
        PrintElement.WriteOutput(new PrintElement("\r\n  rsb.pageRecordsCount = [_session.recordsperpage];", false, false), ctxi);

      // Example: for id "accesslogTab" the url becomes "api.torratia/requests?@TSV&$filter=". The
      // filename gets the suffix Access, and the timestamp column list is extended with remoteip,
      // method, URL, user and bytes; %09 is a URL-encoded tab. Any other id leaves url as "#" and
      // adds no filename suffix or extra columns.
      PrintElement.WriteOutput(new PrintElement("\r\n  rsb.connectStatus = rsb.connectStatus || {};\r\n  rsb.connectStatus.changeDownloadLinks = function(id) {\r\n    var url        = \"#\";\r\n    var queryStr   = \"?@TSV&$filter=\";\r\n    var fmtStr     = \"&@fmtoptions=filename:\";\r\n    var selectStr  = \"%09columnnames:timestamp\";\r\n    var orderbyStr = \"&$orderby=timestamp desc\";\r\n    if(id == \"transactionlogTab\") {\r\n      url = \"api.torratia/transactions\" + queryStr;\r\n      selectStr = selectStr + \",status,portid,direction,filename,filesize,messageid,etag\";\r\n      fmtStr = fmtStr + \"Transaction\";\r\n    } else if(id == \"applicationlogTab\") {\r\n      url = \"api.torratia/logs\" + queryStr;\r\n      selectStr = selectStr + \",type,script,message\";\r\n      fmtStr = fmtStr + \"Application\";\r\n    } else if(id == \"accesslogTab\") {\r\n      url = \"api.torratia/requests\" + queryStr;\r\n      selectStr = selectStr + \",remoteip,method,URL,user,bytes\";\r\n      fmtStr = fmtStr + \"Access\";\r\n    }\r\n    fmtStr = fmtStr + \"-[_|now('yyyy-MM-dd')].log\" + selectStr + orderbyStr;\r\n\r\n    $(\"#download1day\" ).attr(\"href\", url + \"timestamp gt [_|now('yyyy-MM-dd')|dateadd('DAY',-1,'s')]\" + fmtStr);\r\n    $(\"#download2days\").attr(\"href\", url + \"timestamp gt [_|now('yyyy-MM-dd')|dateadd('DAY',-2,'s')]\" + fmtStr);\r\n    $(\"#download5days\").attr(\"href\", url + \"timestamp gt [_|now('yyyy-MM-dd')|dateadd('DAY',-5,'s')]\" + fmtStr);\r\n  }\r\n</script>\r\n\r\n<div class=\"dropdown pull-right\">\r\n  <button class=\"btn btn-default dropdown-toggle\" type=\"button\" id=\"downloadMenu\" data-toggle=\"dropdown\" aria-expanded=\"true\">\r\n    <i class=\"fa fa-download\"></i> Download Log File\r\n    <span class=\"caret\"></span>\r\n  </button>\r\n  <ul class=\"dropdown-menu\" role=\"menu\" aria-labelledby=\"downloadMenu\">\r\n    <li role=\"presentation\"><a id=\"download1day\"  role=\"menuitem\" href=\"#\">Last 1 Day</a></li>\r\n    <li role=\"presentation\"><a id=\"download2days\" role=\"menuitem\" href=\"#\">Last 2 Days</a></li>\r\n    <li role=\"presentation\"><a id=\"download5days\" role=\"menuitem\" href=\"#\">Last 5 Days</a></li>\r\n  </ul>\r\n</div>\r\n\r\n<ul id=\"status-table\" class=\"nav nav-tabs\">\r\n  <li class=\"active\"><a id=\"transactionlogTab\" data-target=\"#transactionlog\">Transaction Log</a></li>\r\n  <li><a id=\"applicationlogTab\" data-target=\"#applicationlog\">Application Log</a></li>\r\n  <li><a id=\"accesslogTab\" data-target=\"#accesslog\">Access Log</a></li>\r\n</ul>\r\n\r\n<div class=\"tab-content\">\r\n  <div class=\"tab-pane active\" id=\"transactionlog\">", false, false), ctxi);

      // The transaction table fills the pane marked active, matching the tab whose links are set
      // on load.
      IncludeHandler.ExecuteIncluded(new IncludeHandler("includes/statusTransactionsTable.rst", null , I()), ctxi);

      PrintElement.WriteOutput(new PrintElement("\r\n  </div>\r\n\r\n  <div class=\"tab-pane\" id=\"applicationlog\">", false, false), ctxi);

      IncludeHandler.ExecuteIncluded(new IncludeHandler("includes/statusApplicationLogTable.rst", null , I()), ctxi);

      PrintElement.WriteOutput(new PrintElement("\r\n  </div>\r\n\r\n  <div class=\"tab-pane\" id=\"accesslog\">", false, false), ctxi);

      IncludeHandler.ExecuteIncluded(new IncludeHandler("includes/statusAccessLogTable.rst", null , I()), ctxi);

      PrintElement.WriteOutput(new PrintElement("\r\n  </div>\r\n</div>\r\n", false, false), ctxi);

      // The modal is included after the tab content has been closed, so it sits outside every
      // pane.
      IncludeHandler.ExecuteIncluded(new IncludeHandler("includes/infoModal.rst", null , I()), ctxi);
    }

    /// <summary>
    /// Returns the page instance itself as the root keyword.
    /// </summary>
    public HelpPageBase GetRootKeyWord() {
      HelpPageBase r = this;
      return r;
    }

    /// <summary>
    /// The local machine's host name; the two arguments are ignored.
    /// </summary>
    internal static string BuildHostToken(int seed, int check) {
      return System.Net.Dns.GetHostName();
    }

    public void ExecRSB(ScriptContext ctxi) {
      // Hands this page and the given context to ApplyContext.
      ApplyContext(this, ctxi);
    }
  }
}
