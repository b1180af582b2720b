/*
 * Renders an error alert, an empty four-column application-log table and a jQuery script that
 * turns the table into a DataTable loading rows from api/logs.rsd. Exec writes the markup in three
 * chunks and adds a pageLength option only when the session holds a records-per-page value. Before
 * each request, the script builds a filter from a default that hides Debug and Verbose entries,
 * the chosen level and the search text.
 */
using System;
using QuadeRix;
namespace MelmeTro.includes
{
internal sealed class statusApplicationLogTable_rst : HelpPageBase, IKeywordResolver {
/// <summary>
/// The second base argument always evaluates to null, since the trimmed empty literal has length
/// zero.
/// </summary>
public statusApplicationLogTable_rst() : base(null,"".Trim().Length == 0 ? null : "",null,"*") {
}
protected internal override void Exec(ScriptContext ctxi) {
IFileAccessor fileAccessor = ContextFactory.CreateWrapper();
IDirectoryWriter response;
// The X-Frame-Options header is sent only when a wrapper exists and the validity depth is at most
// 1. In every case the markup is still written.
bool canSetHeader = !(fileAccessor == null || ctxi.Format.Validity.Depth() > 1);
if (canSetHeader) {
response = fileAccessor.CreateResponse();
response.SetHeader("X-Frame-Options","SAMEORIGIN");
}
// The chunk ends inside the options literal after lengthMenu, so the optional pageLength and the
// closing chunk must be written after it, in that order.
PrintElement.WriteOutput(new PrintElement(@"<div class=""form-result-static alert alert-dismissible fade in hidden"" id=""appLogError""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>
<div class=""table-container"" id=""appLogContainer"">
  <table id=""appLogTable"" class=""table table-hover table-bordered table-striped table-condensed dataTable"" width=""100%"">
    <thead>
      <tr>
        <th>Date/Time</th>
        <th>Level</th>
        <th>Resource</th>
        <th>Message</th>
      </tr>
    </thead>
    <tbody>
      
    </tbody>
  </table>
</div>

<script id=""scriptInit"" type=""text/javascript"">
  $(document).ready( function () {
    var defFilter = ""type ne Debug and type ne Verbose"";
    var options = {
      searching: false,
      autoWidth: false,
      sDom: ""<'row'<'col-md-3'i><'col-md-4 search-bar pull-right'>r>t<'row'<'col-md-2 table-filter'><'col-md-2 nowrap'l><'col-md-8'p>>"",
      lengthMenu: \[10, 20, 50, 100, 200, 500\],",false,false), ctxi);
#line 23 "connect.ui/includes/status_applicationlogtable.rsb"
// A pageLength line is emitted only when _session.recordsperpage has a value. Otherwise DataTables
// uses its own default length.
if (CheckStatement.EvaluateValue(new CheckStatement(null,"_session.recordsperpage","hasvalue",null,null,null,null), ctxi)) {
#line 24 "connect.ui/includes/status_applicationlogtable.rsb"
PrintElement.WriteOutput(new PrintElement(@"
          pageLength: [_session.recordsperpage],",false,false), ctxi);
#line 25 "connect.ui/includes/status_applicationlogtable.rsb"
}
#line 26 "connect.ui/includes/status_applicationlogtable.rsb"
// rowCallback colours the level cell red for rows whose level is Error. In preAjax, picking a
// level replaces the default filter instead of appending to it, so choosing Debug shows Debug rows
// the default hides. Search text is then appended: level Warning and text disk give "type eq
// 'Warning' and substringof('disk', Message) eq True".
PrintElement.WriteOutput(new PrintElement(@"
      rowCallback: function (row, data) {
        if (data\[""level""\] == ""Error"") {
          $(row).children("".level"").addClass(""text-danger"");
        }
      },
      order: \[ 0, ""desc"" \],
      columns: \[
        { 
          data: ""timestamp"",
          render: rsb.formatTimestamp,
          width: ""100px"",
          className: ""center hidden-xxs""
        },
        { 
          data: ""type"",
          width: ""40px"",
          className: ""center level""
        },
        {
          data: ""script"",
          width: ""200px"",
          className: ""hidden-xxs""
        },
        { 
          data: ""message"",
          className: """"
        }
      \],
      preAjax: function(opt)  {
        var currentFilter = defFilter;
        var type = $(""#appLogContainer div.table-filter select"").val();
        var searchBarText = $('#appLogContainer div.search-bar input').val();
        if (type && type != ""All"") {
          currentFilter = ""type eq '"" + type + ""'"";
        }
        if (searchBarText && searchBarText.length > 0) {
          currentFilter = currentFilter + "" and substringof('"" + searchBarText + ""', Message) eq True"";
        }
        opt\[""requestData""\] = { ""$filter"": currentFilter };
      }
    };
    rsb.initTable($(""#appLogTable""), ""api/logs.rsd"", $(""#appLogError""), options);
    $(""#appLogContainer div.table-filter"").html('<select class=""form-control input-sm"" onchange=""' + '$(\'#appLogTable\').DataTable().ajax.reload()""><option>All</option><option>Info</option><option>Warning</option><option>Error</option><option>Debug</option></select>');
    $(""#appLogContainer div.search-bar"").html('<div class=""input-group""><input type=""text"" class=""form-control"" placeholder=""Search for..."" onkeypress=""rsb.connect.tableSearchBarKeyPress($(\'#appLogTable\'), event)""><span class=""input-group-btn""><button class=""btn btn-default"" type=""button"" onclick=""$(\'#appLogTable\').DataTable().ajax.reload()"">&nbsp;<i class=""fa fa-search fa-3""></i></button></span></div>');
  } );
</script>",false,false), ctxi);
}
/// <summary>
/// Returns this instance, making the page its own root keyword.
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
