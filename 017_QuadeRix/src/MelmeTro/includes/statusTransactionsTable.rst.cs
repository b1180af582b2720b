/*
 * Emits the transactions table markup and a script that builds a client-side paged table loading
 * its rows from api/transactions.rsd, then includes messageInfoModal.rst. On the server, the only
 * decision is whether pageLength is written, based on _session.recordsperpage; everything else is
 * fixed text. On the client, the select and search box injected into the table toolbar feed
 * preAjax, which turns them into an OData $filter for each request. Meanwhile rowCallback styles
 * each row and wires up its click handlers as the row is drawn.
 */
using MelmeTro;
using QuadeRix;
namespace MelmeTro.includes {
internal sealed class statusTransactionsTable_rst : HelpPageBase, IKeywordResolver
{
public statusTransactionsTable_rst () : base (null, null, null, "*") 
{
}
protected internal override void Exec (ScriptContext ctxi)
{
IFileAccessor fileAccessor = ContextFactory.CreateWrapper();
IDirectoryWriter directoryWriter;
// Uses the same frame-header guard as the status summary page.
if (fileAccessor != null && ctxi.Format.Validity.Depth() <= 1)
{
directoryWriter = fileAccessor.CreateResponse();
directoryWriter.SetHeader("X-Frame-Options", "SAMEORIGIN");
}
// This chunk ends inside the options object after a trailing comma, so the prints that follow must
// continue that object. Brackets meant for JavaScript arrays are escaped because bare brackets are
// template expressions, as with [_session.recordsperpage] below. The sDom layout creates empty
// table-filter and search-bar divs, which are filled with the status select and the search input
// after initTable.
PrintElement.WriteOutput(new PrintElement(@"<div class=""form-result-static alert alert-dismissible fade in hidden"" id=""transactionError""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>
<div class=""table-container"" id=""transactionTableContainer"">
  <table id=""transactionsTable"" class=""table table-hover table-bordered table-striped table-condensed dataTable"" width=""100%"">
    <thead>
      <tr>
        <th></th>
        <th>Date/Time</th>
        <th>Status</th>
        <th>Partner/Port</th>
        <th>Direction</th>
        <th>Message Id</th>
        <th>File Name</th>
        <th>File Path</th>
        <th>Size</th>
      </tr>
    </thead>
    <tbody>
      
    </tbody>
  </table>
</div>

<script id=""scriptInit"" type=""text/javascript"">
  $(document).ready(function() {
    var options = {
      searching: false,
      autoWidth: false,
      sDom: ""<'row'<'col-md-3'i><'col-md-4 search-bar pull-right'>r>t<'row'<'col-md-2 table-filter'><'col-md-2 nowrap'l><'col-md-8'p>>"",
      lengthMenu: \[10, 20, 50, 100, 200, 500\],", false, false), ctxi);
// Without a session value, pageLength is omitted and the table keeps its default; the object stays
// valid either way because each option line ends with a comma.
if (CheckStatement.EvaluateValue(new CheckStatement(null, "_session.recordsperpage", "hasvalue", null, null, null, null), ctxi))
{
PrintElement.WriteOutput(new PrintElement(@"
          pageLength: [_session.recordsperpage],", false, false), ctxi);
}
// rowCallback colours the status cell red for error statuses, amber for pending, warning and
// processing statuses, and green for Sent or Received; other statuses such as Unsent get no class.
// The first cell opens details, and column index 5 (the message id) gets hidden portid, direction
// and messageid inputs plus a click handler passing the row to showMessageInfo. preAjax joins
// search and status: searching 'abc' with status 'Sent' gives "(substringof('abc', MessageId) eq
// True or substringof('abc', fileName) eq True) and Status eq 'Sent'", while 'All' or no selection
// adds no status clause.
PrintElement.WriteOutput(new PrintElement(@"
      rowCallback: function (row, data) {
        if (data\[""status""\] == ""Receive Error"" || data\[""status""\] == ""Send Error"" || data\[""status""\] == ""MDN Error"") {
          $(row).children("".status"").addClass(""text-danger"");
        } else if (data\[""status""\] == ""Pending MDN"" || data\[""status""\] == ""Pending Receipt"" || data\[""status""\] == ""Receive Warning"" || data\[""status""\] == ""Processing"" || data\[""status""\] == ""MDN Warning"") {
          $(row).children("".status"").addClass(""text-warning"");
        } else if (data\[""status""\] == ""Sent"" || data\[""status""\] == ""Received"") {
          $(row).children("".status"").addClass(""text-success"");
        }
        $(row).children(""td:first"").html('<i class=""fa fa-plus-circle"">').click({ ""data"": data, ""resultContainer"": ""#transactionError"" }, rsb.connect.showDetails);
        $(row).children(""td:eq(5)"").empty().append(document.createTextNode(data\[""messageid""\]), $('<input type=""hidden"" name=""portid""/>').val(data\[""portid""\]), $('<input type=""hidden"" name=""direction""/>').val(data\[""direction""\]), $('<input type=""hidden"" name=""messageid""/>').val(data\[""messageid""\])).click(data, rsb.connect.showMessageInfo);
      },
      order: \[\[ 1, 'desc' \]\],
      columns: \[
        {
          orderable: false,
          width: ""5px"",
          data: null,
          className: ""details-control center""
        },
        { 
          data: ""timestamp"",
          render: rsb.formatTimestamp,
          width: ""100px"",
          className: ""center hidden-xs""
        },
        { 
          data: ""status"",
          width: ""120px"",
          className: ""center status hidden-xxs""
        },
        { 
          data: ""portid"",
          width: ""75px"",
          className: ""center""
        },
        { 
          data: ""direction"",
          width: ""75px"",
          className: ""center hidden-xxs""
        },
        {
          data: ""messageid""
        },
        {
          data: ""filename"",
          render: rsb.htmlEncode
        },
        {
          data: ""filepath"",
          visible: false
        },
        { 
          data: ""filesize"",
          render: rsb.connect.formatFileSize,
          width: ""100px"",
          className: ""center hidden-sm hidden-xs""
        }
      \],
      preAjax: function(opt)  {
        var status = $(""#transactionTableContainer div.table-filter select"").val();
        var filter = """";
        var searchBarText = $('#transactionTableContainer div.search-bar input').val();
        if (searchBarText && searchBarText.length > 0) {
          filter = ""(substringof('"" + searchBarText + ""', MessageId) eq True or substringof('"" + searchBarText + ""', fileName) eq True)"";
        }
        if (status && status != ""All"") {
          if (filter.length > 0) {
            filter = filter + "" and "";
          }
          filter = filter + ""Status eq '"" + status + ""'"";
        }
        opt\[""requestData""\] = { ""$filter"": filter };
      }
    };
    rsb.initTable($(""#transactionsTable""), ""api/transactions.rsd"", $(""#transactionError""), options);
    $(""#transactionTableContainer div.table-filter"").html('<select class=""form-control input-sm"" onchange=""' + '$(\'#transactionsTable\').DataTable().ajax.reload()""><option>All</option><option>Received</option><option>Receive Error</option><option>Receive Warning</option><option>Sent</option><option>Unsent</option><option>Send Error</option><option>MDN Error</option><option>Pending MDN</option><option>Pending ACK</option></select>');
    $(""#transactionTableContainer div.search-bar"").html('<div class=""input-group""><input type=""text"" class=""form-control"" placeholder=""Search for..."" onkeypress=""rsb.connect.tableSearchBarKeyPress($(\'#transactionsTable\'), event)""><span class=""input-group-btn""><button class=""btn btn-default"" type=""button"" onclick=""$(\'#transactionsTable\').DataTable().ajax.reload()"">&nbsp;<i class=""fa fa-search fa-3""></i></button></span></div>');
  });
</script>
", false, false), ctxi);
// The included markup is written after the table script in the same output.
IncludeHandler.ExecuteIncluded(new IncludeHandler("messageInfoModal.rst", null, I()), ctxi);
}
/// <summary>
/// The page is its own root keyword.
/// </summary>
public HelpPageBase GetRootKeyWord ()
{
HelpPageBase rootKeyword = this;
return rootKeyword;
}
/// <summary>
/// Runs the page by passing itself and the context to ApplyContext.
/// </summary>
public void ExecRSB (ScriptContext ctxi)
{
HelpPageBase.ApplyContext(this, ctxi);
}
}
}
