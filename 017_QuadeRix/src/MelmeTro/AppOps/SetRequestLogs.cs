namespace MelmeTro.AppOps
{
	using QuadeRix;

	/// <summary>
	/// The appSetRequestLogs operation; the include keyword keeps its state in the holder below.
	/// </summary>
	internal sealed partial class SetRequestLogs
	{
		/// <summary>Context is the include node, Label the language attribute, Table the parameters.</summary>
		internal struct RequestLogExecState
		{
			internal ObjectTable Table;
			internal string Label;
			internal XPathNode Context;
		}
	}
}
