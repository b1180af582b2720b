/*
 * Backs the api.torratia endpoint, which the constructor guards with an admin restriction. Exec
 * turns off response buffering and clears the ds:operation and ds:name inputs. It then copies
 * operation, name, connection and table from each appGetAPI item into the _input.ds:* values. Any
 * OData paging size, default format and default version settings that are present are added as
 * well. Finally it calls rsbDataServices and pushes each of its items to the output.
 * ProcessException catches any error, sends a notification with its description, and then throws a
 * new error with the same code and description.
 */
using MelmeTro;
using QuadeRix;

namespace MelmeTro
{
internal sealed class api_torratia : HelpPageBase, IKeywordResolver
{
/// <summary>
/// Delegates created on first use in Exec and reused for every later call.
/// </summary>
private static ItemCallback apiInputsCallback;
private static ItemCallback dataServicesCallback;
#pragma warning disable 219


public api_torratia() : base(null, null, null, "*") {
		// Registers the operation "api.torratia" with an info block that treats it as a list and
		// accepts any input name.
		OperationInfo rkwa = new OperationInfo("api.torratia");
		rkwa.SetDefaultValidate(true);
		rkwa.Connect("<rsb:info title=\"MelmeTro\" treatas=\"list\" >\n<input name=\"*\" description=\"\" required=\"False\" />\n</rsb:info>");
		rkwa.SetMethods("");
		D(rkwa);
		// Access needs the "admin" keyword with the "melmetro_admin" value; the trailing true and
		// b() are passed through as they stand.
		RestrictKeyword ppa = new RestrictKeyword(0, @"admin", @"melmetro_admin", null, true, b());
		S(ppa);
	}

#pragma warning restore 219

protected internal override void Exec(ScriptContext ctxi) {
{
#pragma warning disable 219
#pragma warning restore 219
// Sets _response.buffer to "false" before any data-service output is produced.
SetTag.Execute(new SetTag(null, "_response.buffer", "false", null, null), ctxi);
}
{
#pragma warning disable 219
#pragma warning restore 219
// Clears ds:operation so it starts empty before SetApiInputs writes to it for each API item;
// ds:name is cleared the same way next.
UnsetElement.Unset(new UnsetElement(null, "_input.ds:operation", null), ctxi);
}
{
#pragma warning disable 219
#pragma warning restore 219
UnsetElement.Unset(new UnsetElement(null, "_input.ds:name", null), ctxi);
}
{
#pragma warning disable 219
#pragma warning restore 219
#pragma warning disable 219
#pragma warning restore 219
#pragma warning restore 219
// Each API item passes through SetApiInputs, which writes its fields into the _input.ds:* values
// that rsbDataServices later reads.
RSBCallKeyWord.Execute(new RSBCallKeyWord("appGetAPI", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, apiInputsCallback ?? (apiInputsCallback = new ItemCallback(SetApiInputs)), null, null, null), ctxi);
}
{
#pragma warning disable 219
#pragma warning restore 219
#pragma warning disable 219
#pragma warning restore 219
// Each of these three OData settings is copied into the inputs only when hasvalue holds; otherwise
// the input stays unset.
if ((CheckStatement.EvaluateValue(new CheckStatement(null, "_settings.ODataPagingSize", "hasvalue", null, null, null, null), ctxi))) SetTag.Execute(new SetTag(null, "_input.ds:serverpagingsize", "[_settings.ODataPagingSize]", null, null), ctxi);
}
{
#pragma warning disable 219
#pragma warning restore 219
#pragma warning disable 219
#pragma warning restore 219
if ((CheckStatement.EvaluateValue(new CheckStatement(null, "_settings.ODataDefaultFormat", "hasvalue", null, null, null, null), ctxi))) SetTag.Execute(new SetTag(null, "_input.ds:defaultformat", "[_settings.ODataDefaultFormat]", null, null), ctxi);
}
{
#pragma warning disable 219
#pragma warning restore 219
#pragma warning disable 219
#pragma warning restore 219
if ((CheckStatement.EvaluateValue(new CheckStatement(null, "_settings.ODataDefaultVersion", "hasvalue", null, null, null, null), ctxi))) SetTag.Execute(new SetTag(null, "_input.ds:defaultversion", "[_settings.ODataDefaultVersion]", null, null), ctxi);
}
{
#pragma warning disable 219
#pragma warning restore 219
#pragma warning disable 219
#pragma warning restore 219
#pragma warning restore 219
// PushDefault pushes each rsbDataServices item unchanged, so the data-service result becomes this
// endpoint's output.
RSBCallKeyWord.Execute(new RSBCallKeyWord("rsbDataServices", null, null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, dataServicesCallback ?? (dataServicesCallback = new ItemCallback(PushDefault)), null, null, null), ctxi);
}
}

protected internal override bool ProcessException(RSBException exr, ScriptContext ctxi) {
bool processed = false;
CatchStatement exProcessor = new CatchStatement("*");
{
// processed is still false here, so skip depends only on whether the "*" catch matches this
// exception.
bool skip = processed || (!CatchStatement.TryCatch(exProcessor, exr, ctxi));
#pragma warning disable 219
#pragma warning restore 219
if (!skip) {
processed = true;
try {
#pragma warning disable 219
#pragma warning restore 219
#pragma warning disable 219
#pragma warning restore 219
#pragma warning disable 219
#pragma warning restore 219
SetTag.Execute(new SetTag(null, "notify.message", "[_description]", null, null), ctxi);
RSBCallKeyWord.Execute(new RSBCallKeyWord("appNotify", "notify", null, "_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, false, null, null, null, null, null), ctxi);
// Throws a new error carrying the caught code and description; the finally block still runs
// Cleanup first.
ThrowElement.Throw(new ThrowElement("[_code]", "[_description]", ""), ctxi);
} finally {
CatchStatement.Cleanup(exProcessor, ctxi);
}
}
}
{
bool b = processed;
#pragma warning disable 219
#pragma warning restore 219
if (!b) {
// An exception the catch did not match is thrown again unchanged.
throw exr;} else {

;return true;
}
}}
public HelpPageBase GetRootKeyWord() {return this;
}
public void ExecRSB(ScriptContext ctxi) {HelpPageBase.ApplyContext(this, ctxi); }private static void SetApiInputs(ScriptContext ctxi_1) {
#pragma warning disable 219
#pragma warning restore 219
SetTag.Execute(new SetTag(null, "_input.ds:operation#", "[script]", null, null), ctxi_1);
#pragma warning disable 219
#pragma warning restore 219
SetTag.Execute(new SetTag(null, "_input.ds:name#", "[name | urldecode]", null, null), ctxi_1);
#pragma warning disable 219
#pragma warning restore 219
// The connection and table fields pass through the def formatter; the operation takes the raw
// script and the name is URL-decoded.
SetTag.Execute(new SetTag(null, "_input.ds:connection#", "[connection | def]", null, null), ctxi_1);
#pragma warning disable 219
#pragma warning restore 219
SetTag.Execute(new SetTag(null, "_input.ds:table#", "[table | def]", null, null), ctxi_1);
}
private static void PushDefault(ScriptContext ctxi_1) {
#pragma warning disable 219
#pragma warning restore 219
PushElement.PushItem(new PushElement(null, null, null, null, null, null), ctxi_1);
}
#pragma warning restore 1591
}
}
