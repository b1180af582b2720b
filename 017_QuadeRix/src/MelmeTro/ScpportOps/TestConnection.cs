using System;
using MelmeTro;
using QuadeRix;
namespace MelmeTro.ScpportOps
{
	/// <summary>
	/// Opens a connection only to prove that it works. Failures come back as output values instead
	/// of being thrown.
	/// </summary>
	public class TestConnection : ScpSessionBase, RSBOperation
	{
		private string thumbprint = null;

		public string Info()
		{
			return "<rsb:info desc='Test the connection to remote SFTP server.'>" + "<input name=portid desc='Port ID' required=true />" + "<output name='ErrorMessage' description='If an error occurred, this will contain the error message.'/>" + "</rsb:info>";
		}

		public void Exec(RSBContext context)
		{
			try
			{
				ExecuteSession(context);
			}
			catch (Exception ex)
			{
				context.SetOutput("ErrorMessage", FileUtils.ExceptionMessage(ex));
				// Thumbprint is set only when the server certificate was not accepted, so the
				// caller can see which certificate was offered.
				context.SetOutput("Thumbprint", thumbprint);
				context.PushItem();
				RSBLogService logService = (RSBLogService)context.GetService("log.service");
				if (logService != null)
				{
					logService.LogError(ex);
				}
			}
		}

		protected internal override void RunTransfer()
		{
			if (!SshClient.IsOpen())
			{
				OpenConnection();
			}
		}

		protected internal override void CleanupSession()
		{
			CloseConnection();
			CloseLogFile();
		}

		/// <summary>
		/// Log writes are dropped during a connection test.
		/// </summary>
		protected internal override void WriteLog(string value)
		{
		}

		public override void OnBinaryReceived(byte[] pServerCert, string pCertEncoded, string pCertSubject, bool[] pAccept)
		{
			base.OnBinaryReceived(pServerCert, pCertEncoded, pCertSubject, pAccept);
			if (!pAccept[0])
			{
				thumbprint = pCertEncoded;
			}
		}
	}
}
