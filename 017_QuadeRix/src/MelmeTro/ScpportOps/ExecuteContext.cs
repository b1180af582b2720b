using QuadeRix;

namespace MelmeTro.ScpportOps.Execute
{
	/// <summary>
	/// Holds the SQS client that ConnectionWrapper3 forwards its properties and operations to.
	/// </summary>
	internal sealed class ExecuteContext
	{
		internal SqsClient Target;
	}
}
