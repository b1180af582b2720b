/*
 * Renders a status summary that counts transaction log entries from the last day in four status
 * groups, adds them into a total, and prints a welcome heading, a license notice and a badge
 * table. Each count comes from its own portGetTransactionLogs call, whose item callback copies
 * out.count into a page counter. The counters must therefore be zeroed before the calls, and the
 * total computed only after all four have run. The shared _meta.odata:filter is overwritten before
 * each call, so each set-then-call pair must stay in order.
 */
using MelmeTro;
using QuadeRix;
namespace MelmeTro.includes {
internal sealed class statusSummary_rst : HelpPageBase, IKeywordResolver
{
/// <summary>
/// Each of the four count callbacks copies out.count from its call's output into one page counter;
/// only the target attribute differs between them.
/// </summary>
private static ItemCallback sentCountCallback = delegate (ScriptContext ctx)
{
SetTag.Execute(new SetTag(null, "page.sentCount", "[out.count]", null, null), ctx);
};
private static ItemCallback sendErrorCountCallback = delegate (ScriptContext ctx)
{
SetTag.Execute(new SetTag(null, "page.esendCount", "[out.count]", null, null), ctx);
};
private static ItemCallback receivedCountCallback = delegate (ScriptContext ctx)
{
SetTag.Execute(new SetTag(null, "page.receivedCount", "[out.count]", null, null), ctx);
};
private static ItemCallback receiveErrorCountCallback = delegate (ScriptContext ctx)
{
SetTag.Execute(new SetTag(null, "page.ereceiveCount", "[out.count]", null, null), ctx);
};
/// <summary>
/// Beta is checked first and wins: the free-license notice prints only when out.isbeta is not
/// 'true' (case ignored), and when neither flag is 'true' nothing is printed.
/// </summary>
private static ItemCallback licenseInfoCallback = delegate (ScriptContext ctx)
{
if (IfStatement.Evaluate(new IfStatement(null, "out.isbeta", "equalsignorecase", "true", null, null), ctx))
{
PrintElement.WriteOutput(new PrintElement(@"
  <p>You are currently using the beta version of this product.<br><a href=""http://www.vendor.example/solutions/as2/"" target=""_blank"">Check for a new release.</a></p>", false, false), ctx);
}
else
{
if (IfStatement.Evaluate(new IfStatement(null, "out.isfree", "equalsignorecase", "true", null, null), ctx))
{
PrintElement.WriteOutput(new PrintElement(@"
      <p>You are currently using the FREE limited license for the MelmeTro Connect. <a href=""http://www.vendor.example/solutions/as2/"">Upgrade to the Full Featured Product.</a></p>", false, false), ctx);
}
}
};
/// <summary>
/// Catches any error from the license lookup (pattern '*') and prints its [_description] in a
/// danger alert; Cleanup sits in finally so it runs even if printing fails. If TryCatch declines
/// the error, it is rethrown; otherwise true is returned.
/// </summary>
private static ErrorCallback licenseErrorCallback = delegate (RSBException exr, ScriptContext ctx)
{
bool handled = false;
CatchStatement catchStatement = new CatchStatement("*");
if (CatchStatement.TryCatch(catchStatement, exr, ctx))
{
handled = true;
try
{
PrintElement.WriteOutput(new PrintElement(@"
    <div class=""alert alert-danger"">[_description]</div>", false, false), ctx);
}
finally
{
CatchStatement.Cleanup(catchStatement, ctx);
}
}
if (!handled)
{
throw exr;
}
return true;
};
public statusSummary_rst () : base (null, null, null, "*") 
{
}
protected internal override void Exec (ScriptContext ctxi)
{
IFileAccessor fileAccessor = ContextFactory.CreateWrapper();
IDirectoryWriter directoryWriter;
// The SAMEORIGIN frame header is only set when a response wrapper exists and the keyword depth is
// at most 1; other renderings get no header.
if (fileAccessor != null && ctxi.Format.Validity.Depth() <= 1)
{
directoryWriter = fileAccessor.CreateResponse();
directoryWriter.SetHeader("X-Frame-Options", "SAMEORIGIN");
}
// The window runs from the second-precision current time back one day: if now is 14:00:00, mindate
// is 14:00:00 the previous day, and both bounds in page.filter exclude their endpoint (lt and gt).
SetTag.Execute(new SetTag(null, "page.maxdate", "[null | now('s')]", null, null), ctxi);
SetTag.Execute(new SetTag(null, "page.mindate", "[page.maxdate | dateadd('Day', '-1', 's')]", null, null), ctxi);
SetTag.Execute(new SetTag(null, "page.filter", "Timestamp lt '[page.maxdate]' and Timestamp gt '[page.mindate]'", null, null), ctxi);
// Counters start at '0' so the sum below still yields a number if a count callback never sets its
// counter.
SetTag.Execute(new SetTag(null, "page.totalCount", "0", null, null), ctxi);
SetTag.Execute(new SetTag(null, "page.sentCount", "0", null, null), ctxi);
SetTag.Execute(new SetTag(null, "page.receivedCount", "0", null, null), ctxi);
SetTag.Execute(new SetTag(null, "page.esendCount", "0", null, null), ctxi);
SetTag.Execute(new SetTag(null, "page.ereceiveCount", "0", null, null), ctxi);
// Asks each log query for a count; all four calls reuse _meta, so each filter below replaces the
// previous one just before its call.
SetTag.Execute(new SetTag(null, "_meta.odata:count", "true", null, null), ctxi);
SetTag.Execute(new SetTag(null, "_meta.odata:filter", "[page.filter] and Status eq 'Sent'", null, null), ctxi);
RSBCallKeyWord.Execute(new RSBCallKeyWord("portGetTransactionLogs", null, "out", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, sentCountCallback, null, null, null), ctxi);
// Send Error and MDN Error both count as send failures.
SetTag.Execute(new SetTag(null, "_meta.odata:filter", "[page.filter] and (Status eq 'Send Error' or Status eq 'MDN Error')", null, null), ctxi);
RSBCallKeyWord.Execute(new RSBCallKeyWord("portGetTransactionLogs", null, "out", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, sendErrorCountCallback, null, null, null), ctxi);
// Receive Warning entries count as received, not as failures.
SetTag.Execute(new SetTag(null, "_meta.odata:filter", "[page.filter] and (Status eq 'Received' or Status eq 'Receive Warning')", null, null), ctxi);
RSBCallKeyWord.Execute(new RSBCallKeyWord("portGetTransactionLogs", null, "out", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, receivedCountCallback, null, null, null), ctxi);
SetTag.Execute(new SetTag(null, "_meta.odata:filter", "[page.filter] and Status eq 'Receive Error'", null, null), ctxi);
RSBCallKeyWord.Execute(new RSBCallKeyWord("portGetTransactionLogs", null, "out", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, receiveErrorCountCallback, null, null, null), ctxi);
// Sums only the four grouped counts, so entries with any other status are left out of the total;
// for example, 5 sent, 1 send error, 3 received and 0 receive errors give 9.
SetTag.Execute(new SetTag(null, "page.totalCount", "[page.sentCount | add('[page.esendCount]') | add('[page.receivedCount]') | add('[page.ereceiveCount]')]", null, null), ctxi);
PrintElement.WriteOutput(new PrintElement(@"

<div class=""form-result-static alert alert-dismissible fade in hidden"" id=""summaryError""><button type=""button"" class=""close"" onclick=""$(this).parent().hide();""><span aria-hidden=""true"">&times;</span><span class=""sr-only"">Close</span></button><content></content></div>
<h3>Welcome back, Admin.</h3>", false, false), ctxi);
// License info sits between the heading and the table; because the error callback is attached, a
// lookup failure prints an alert and the table below still renders.
RSBCallKeyWord.Execute(new RSBCallKeyWord("portGetLicenseInfo", null, "out", "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, licenseInfoCallback, null, null, licenseErrorCallback), ctxi);
PrintElement.WriteOutput(new PrintElement(@"
<table class=""table"">
  <tbody>
    <tr>
      <td><span class=""badge"" id=""totalCount"">[page.totalCount]</span></td>
      <td>Transactions Today</td>
    </tr>
    <tr>
      <td><span class=""badge"" id=""sentCount"">[page.sentCount]</span></td>
      <td>Sent</td>
    </tr>
    <tr>
      <td><span class=""badge"" id=""receivedCount"">[page.receivedCount]</span></td>
      <td>Received</td>
    </tr>
    <tr>
      <td><span class=""badge"" id=""esendCount"">[page.esendCount]</span></td>
      <td>Send Failures</td>
    </tr>
    <tr>
      <td><span class=""badge"" id=""ereceiveCount"">[page.ereceiveCount]</span></td>
      <td>Receive Failures</td>
    </tr>
  </tbody>
</table>", false, false), ctxi);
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
/// <summary>
/// Holds one TransferHandler reference in Store.
/// </summary>
internal sealed class PageState
{
internal QuadeRix.TransferHandler Store;
internal PageState ()
{
}
}
}
}
