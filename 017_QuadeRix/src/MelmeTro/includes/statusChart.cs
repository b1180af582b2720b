/*
 * Renders a bar chart of the past day's transactions, counted per hour as sent, received or error.
 * Exec stores a one-day window in page.maxdate and page.mindate, sets an OData filter on that
 * window in _meta, and opens a script block. It then runs portStatisticsTransactionLogs with
 * output named out and closes the block. WriteChart output lands inside the block and uses the
 * arrays declared before the call. HandleError writes an alert call instead when the call fails.
 */
using System;
using System.Collections;
using QuadeRix;

namespace MelmeTro.includes
{
internal sealed class statusChart_rst : HelpPageBase, IKeywordResolver {
/// <summary>
/// Both delegates are created on first use in Exec and then shared by every instance.
/// </summary>
private static ItemCallback itemCallback;
private static ErrorCallback errorCallback;
public statusChart_rst() : base(null,"".Trim().Length == 0 ? null : "",null,"*") {
}
protected internal override void Exec(ScriptContext ctxi) {
IFileAccessor fileAccessor = ContextFactory.CreateWrapper();
IDirectoryWriter response;
bool canSetHeader = !(fileAccessor == null || ctxi.Format.Validity.Depth() > 1);
if (canSetHeader) {
response = fileAccessor.CreateResponse();
response.SetHeader("X-Frame-Options","SAMEORIGIN");
}
// maxdate is now and mindate is one day earlier. The _meta filter embeds both values, so it must
// be set after them and before the operation call.
SetTag.Execute(new SetTag(null,"page.maxdate","[null | now('s')]",null,null), ctxi);
SetTag.Execute(new SetTag(null,"page.mindate","[page.maxdate | dateadd('Day', '-1', 's')]",null,null), ctxi);
SetTag.Execute(new SetTag(null,"_meta.odata:filter","Timestamp lt '[page.maxdate]' and Timestamp gt '[page.mindate]'",null,null), ctxi);
PrintElement.WriteOutput(new PrintElement(@"

<div class=""form-result-static alert alert-dismissible fade in hidden"" id=""chartError""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>
<script type=""text/javascript"">
$(function() {
  var sentData = new Array();
  var receivedData = new Array();
  var errorData = new Array();",false,false), ctxi);
{
string operationName = "portStatisticsTransactionLogs";
string outName = "out";
string metaName = "_meta";
string contextInput = I();
string contextBase = b();
bool flag = false;
if (itemCallback == null) {
itemCallback = new ItemCallback(WriteChart);
}
ItemCallback onItem = itemCallback;
if (errorCallback == null) {
errorCallback = new ErrorCallback(HandleError);
}
RSBCallKeyWord.Execute(new RSBCallKeyWord(operationName,null,outName,metaName,null,null,null,null,null,null,null,null,null,null,null,null,null,contextInput,contextBase,null,null,null,null,null,null,flag,null,onItem,null,null,errorCallback), ctxi);
}
PrintElement.WriteOutput(new PrintElement(@"
});
</script>
<div class=""table-container"" style=""padding-top: 16px;"">
  <div id=""activity-chart"" style=""height: 300px;""></div>
</div>

<!--\[if lte IE 8\]><script language=""javascript"" type=""text/javascript"" src=""ui/flotchart/js/excanvas.min.js""></script><!\[endif\]-->
<script language=""javascript"" type=""text/javascript"" src=""ui/flotchart/js/jquery.flot.min.js""></script>
<script language=""javascript"" type=""text/javascript"" src=""ui/flotchart/js/jquery.flot.resize.min.js""></script>",false,false), ctxi);
}
public HelpPageBase GetRootKeyWord() {
HelpPageBase root = this;
return root;
}
public void ExecRSB(ScriptContext ctxi) {
HelpPageBase.ApplyContext(this, ctxi);
}
/// <summary>
/// Bins each result by whole hours since page.mindate, with three x slots per hour: sent at 3x,
/// received at 3x+1 and any other status at 3x+2. For example, a sent record 5 h 30 min after
/// mindate gives x = 5 and increments the bar at 15. Status matching ignores case, and a missing
/// result falls back to an empty array. The 0 to 72 axis covers 24 hours with a tick every 2 hours,
/// and a tick at 12 is shown as the UTC hour of mindate plus 4 hours.
/// </summary>
private static void WriteChart(ScriptContext ctxi){
PrintElement.WriteOutput(new PrintElement(@"
    var result = [out.result | def(""\[\]"")];
    var baseTime = rsb.connect.parseDatetime(""[page.mindate]"").getTime();
    for (var i in result) {
      var time = rsb.connect.parseDatetime(result\[i\]\[""timestamp""\]).getTime();
      var x = Math.floor((time - baseTime)/3600000);
      if (result\[i\]\[""status""\].toLowerCase() == ""sent"") {
        if (!sentData\[x\]) sentData\[x\] = \[x*3, 0\];
        sentData\[x\]\[1\]++;
      } else if (result\[i\]\[""status""\].toLowerCase() == ""received"") {
        if (!receivedData\[x\]) receivedData\[x\] = \[x*3+1, 0\];
        receivedData\[x\]\[1\]++;
      } else {
        if (!errorData\[x\]) errorData\[x\] = \[x*3+2, 0\];
        errorData\[x\]\[1\]++;
      }
    }
    $.plot(""#activity-chart"", 
    \[ 
      {label:""Sent"", data:sentData},
      {label:""Received"", data:receivedData},
      {label:""Error"", data:errorData}
    \], 
    {
      xaxis: {
        tickSize: 6,
        min: 0,
        max: 72,
        tickFormatter: function (val, axis) {
          var baseTime = rsb.connect.parseDatetime(""[page.mindate]"").getTime();
          baseTime += val/3*3600000;
          return new Date(baseTime).getUTCHours() + "":00"";
        }
      },
      yaxis: {
       min: 0,
       minTickSize: 1
      },
      series: {
        bars: {
          show: true,
          lineWidth: 0
        }
      },
      legend: { 
        show: true,
        margin: 10
      },
      grid : {
        hoverable : true,
        tickColor : ""#efefef"",
        borderWidth : 1,
        borderColor : ""#808080""
      },
      colors : \[""#6595b4"", ""#7e9d3a"", ""#a94442"" \]
    });",false,false), ctxi);
}
/// <summary>
/// Reports the exception as handled only when the catch-all statement accepts it. In that case it
/// writes a showResult call that puts the JSON-escaped _description into the chart alert, and the
/// catch state is cleaned up even if writing fails. When TryCatch declines, the original exception
/// is rethrown.
/// </summary>
private static bool HandleError(RSBException exr,ScriptContext ctxi) {
bool handled = false;
CatchStatement catchStatement = new CatchStatement("*");
bool result;
bool state = handled || !CatchStatement.TryCatch(catchStatement, exr, ctxi);
if (!state) {
handled = true;
try {
PrintElement.WriteOutput(new PrintElement(@"
      rsb.showResult($(""#chartError""), [_description | jsonescape], false);",false,false), ctxi);
}
finally {
CatchStatement.Cleanup(catchStatement, ctxi);
}
}
state = handled;
if (!state) {
throw exr;
}
result = true;
return result;
}
internal sealed class ArrayListHolder {
internal ArrayList Entries;
internal ArrayListHolder() {}
}

    internal static System.Collections.IList GetCodeAssemblies(int key1, int key2)
    {
        return System.Web.Compilation.BuildManager.CodeAssemblies;
    }
}
}
