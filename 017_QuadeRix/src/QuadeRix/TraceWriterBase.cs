using System.Data.Common;
using System.Data.SqlTypes;
using MelmeTro;
using MelmeTro.BeldeVio;
namespace QuadeRix
{
	/// <summary>
	/// Base for trace writers; holds the connection that receives the forwarded trace data.
	/// </summary>
	internal class TraceWriterBase : ISoapClientEngine
	{
		internal RfcConnection2 Sink;

		public TraceWriterBase(object owner, object context)
			: base(owner, context)
		{
		}
	}
}
