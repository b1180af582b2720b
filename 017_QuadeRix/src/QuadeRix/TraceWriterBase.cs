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
		// The accepted server certificate, the cookies and the attachments, as the wrapper calls them.
		public CertificateRecord GetDataCertificate() { return HM(); }
		public void SetDataCertificate(CertificateRecord certificate) { Uf(certificate); }
		public System.Collections.ArrayList GetParameterList() { return fX(); }
		public System.Collections.ArrayList GetFormFieldList() { return VE(); }

		internal RfcConnection2 Sink;

		public TraceWriterBase(object owner, object context)
			: base(owner, context)
		{
		}
	}
}
