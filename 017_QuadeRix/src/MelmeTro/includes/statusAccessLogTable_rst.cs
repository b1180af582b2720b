/*
 * Renders an HTML fragment with an error alert, an empty five-column access-log table and a jQuery
 * script that turns the table into a DataTable loading rows from api/requests.rsd. Exec writes the
 * markup in three chunks, inserting a pageLength option only when the session has a
 * records-per-page value. The embedded script narrows a fixed script filter by the chosen HTTP
 * method and the search text before each request.
 */
using System;
using QuadeRix;
namespace MelmeTro.includes
{
internal sealed class statusAccessLogTable_rst : HelpPageBase, IKeywordResolver {
/// <summary>
/// The second base argument always evaluates to null, because the trimmed empty literal has length
/// zero.
/// </summary>
public statusAccessLogTable_rst() : base(null,"".Trim().Length == 0 ? null : "",null,"*") {
}
protected internal override void Exec(ScriptContext ctxi) {
IFileAccessor fileAccessor = ContextFactory.CreateWrapper();
IDirectoryWriter response;
// The frame header is set only when a wrapper was obtained and the format's validity depth is 1 or
// less. Otherwise the header step is skipped and only the markup is written.
bool canSetHeader = !(fileAccessor == null || ctxi.Format.Validity.Depth() > 1);
if (canSetHeader) {
response = fileAccessor.CreateResponse();
response.SetHeader("X-Frame-Options","SAMEORIGIN");
}
// This chunk stops partway through the options object literal, after lengthMenu. The optional
// pageLength entry and the closing chunk must follow in this order for the script to stay valid.
PrintElement.WriteOutput(new PrintElement(@"<div class=""form-result-static alert alert-dismissible fade in hidden"" id=""accessLogError""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>
<div class=""table-container"" id=""accessLogContainer"">
  <table id=""accessLogTable"" class=""table table-hover table-bordered table-striped table-condensed dataTable"" width=""100%"">
    <thead>
      <tr>
        <th>Date/Time</th>
        <th>Method</th>
        <th>URL</th>
        <th>User</th>
        <th>Remote IP</th>
      </tr>
    </thead>
    <tbody>
      
    </tbody>
  </table>
</div>

<script id=""scriptInit"" type=""text/javascript"">
  $(document).ready( function () {
    var filter = ""(Script eq 'api.torratia' or Script eq 'pub/Receive.rsb' or Script eq 'pub/ReceiveMDN.rsb' or Script eq 'pub/public.rst')"";
    var options = {
      searching: false,
      autoWidth: false,
      sDom: ""<'row'<'col-md-3'i><'col-md-4 search-bar pull-right'>r>t<'row'<'col-md-2 table-filter'><'col-md-2 nowrap'l><'col-md-8'p>>"",
      lengthMenu: \[10, 20, 50, 100, 200, 500\],",false,false), ctxi);
#line 23 "connect.ui/includes/status_accesslogtable.rsb"
// The pageLength entry is written only when _session.recordsperpage has a value. Without it the
// table keeps the DataTables default page length.
if (CheckStatement.EvaluateValue(new CheckStatement(null,"_session.recordsperpage","hasvalue",null,null,null,null), ctxi)) {
#line 24 "connect.ui/includes/status_accesslogtable.rsb"
PrintElement.WriteOutput(new PrintElement(@"
          pageLength: [_session.recordsperpage],",false,false), ctxi);
#line 25 "connect.ui/includes/status_accesslogtable.rsb"
}
#line 26 "connect.ui/includes/status_accesslogtable.rsb"
// Closes the options with newest-first ordering and five column bindings matching the header
// cells. preAjax appends conditions to the base filter: method POST with search text abc adds "
// and method eq 'POST' and substringof('abc', URL) eq True". The dropdown and search box are then
// injected into the sDom slots, and both reload the table.
PrintElement.WriteOutput(new PrintElement(@"
      order: \[ 0, ""desc"" \],
      columns: \[
        { 
          data: ""timestamp"",
          render: rsb.formatTimestamp,
          width: ""100px"",
          className: ""center""
        },
        { 
          data: ""method"",
          width: ""50px"",
          className: ""center hidden-xxs""
        },
        {
          data: ""url"",
          className: """"
        },
        {
          data: ""user"",
          width: ""60px"",
          className: ""center hidden-xxs""
        },
        { 
          data: ""remoteip"",
          width: ""66px"",
          className: ""center hidden-xxs""
        }
      \],
      preAjax: function(opt)  {
        var method = $(""#accessLogContainer div.table-filter select"").val();
        var currentFilter = filter;
        var searchBarText = $('#accessLogContainer div.search-bar input').val();
        if (method && method != ""All"") {
          currentFilter = currentFilter + "" and method eq '"" + method + ""'"";
        }
        if (searchBarText && searchBarText.length > 0) {
          currentFilter = currentFilter + "" and substringof('"" + searchBarText + ""', URL) eq True"";
        }
        opt\[""requestData""\] = { ""$filter"": currentFilter };
      }
    };
    rsb.initTable($(""#accessLogTable""), ""api/requests.rsd"", $(""#accessLogError""), options);
    $(""#accessLogContainer div.table-filter"").html('<select class=""form-control input-sm"" onchange=""' + '$(\'#accessLogTable\').DataTable().ajax.reload()""><option>All</option><option>GET</option><option>POST</option><option>PUT</option><option>DELETE</option></select>');
    $(""#accessLogContainer div.search-bar"").html('<div class=""input-group""><input type=""text"" class=""form-control"" placeholder=""Search for..."" onkeypress=""rsb.connect.tableSearchBarKeyPress($(\'#accessLogTable\'), event)""><span class=""input-group-btn""><button class=""btn btn-default"" type=""button"" onclick=""$(\'#accessLogTable\').DataTable().ajax.reload()"">&nbsp;<i class=""fa fa-search fa-3""></i></button></span></div>');
  });
</script>",false,false), ctxi);
}
/// <summary>
/// Returns this instance, so the page is its own root keyword.
/// </summary>
public HelpPageBase GetRootKeyWord() {
HelpPageBase root = this;
return root;
}
public void ExecRSB(ScriptContext ctxi) {
HelpPageBase.ApplyContext(this, ctxi);
}
}
}
