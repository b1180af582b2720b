using System;
using System.Security.Permissions;
using System.Runtime.Serialization;
using MelmeTro.As2connectorOps;
using nsoftware.Sys.Internal.Public;
namespace AS2Connector34y
{
	public partial class ClientException : SystemException
	{
		private CSystemTime.IntHolder code;
		[SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter=true)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			As2SendFile.U<string, SerializationInfo>(info, "code", this.code.Value, 183, 247);
		}
		private static Exception UnwrapException(Exception ex)
		{
			while (ex != null && (object)ex is ConnectorException2)
			{
				ex = As2SendFile.UnwrapInnerException<Exception>(ex, 'ő', 'Đ');
			}
			return ex;
		}
		public ClientException()
		{
			this.code = new CSystemTime.IntHolder();
			this.code.Value = -1;
		}
		internal ClientException(ConnectorException2 ex) : this(ex.GetDescription(), (Exception)(object)ex)
		{
		}
		public int GetErrorCode()
		{
			return this.code.Value;
		}
	}
}
