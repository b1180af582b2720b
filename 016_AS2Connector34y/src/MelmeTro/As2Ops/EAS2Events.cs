/*
 * Event sink handed to the constructors of the qN sender and qq receiver built in EdiHelper. Every
 * callback here is empty except the SSL server authentication handler, which accepts the server
 * certificate only when AllowAll has been set.
 */
using nsoftware.Sys.Internal.Public;

namespace MelmeTro.As2Ops
{
	internal sealed class EAS2Events : AS2Connector32g.qF, AS2Connector32g.qr
	{
		/// <summary>
		/// EdiHelper sets this to true when the partner's certificate setting equals Ne.TS. It
		/// stays false otherwise, and the accept flag is then never written.
		/// </summary>
		public bool AllowAll;

		public void FireConnected(int i, string s)
		{
		}

		public void FireDisconnected(int i, string s)
		{			
		}

		public void FireEndTransfer(int i)
		{
		}

		public void FireError(int i, string s)
		{
		}

		public void FireHeader(string s, string s1)
		{

		}

		public void FireSSLServerAuthentication(byte[] certEncoded, string subject, string issuer, string status, bool[] accept)
		{
			if(AllowAll) 
			{
				// The flag is written through the first slot of the array, so the choice reaches
				// whoever raised the event.
				accept[0] = true;
			}
		}

		public void FireSSLStatus(string s)
		{
		}

		public void FireSetCookie(string s, string s1, string s2, string s3, string s4, bool flag)
		{
		}

		public void FireEDIDataInfo(string name, string dataType) 
		{

		}

		public void FireRecipientInfo(string issuer, string serialNumber, string encryptionAlgorithm) 
		{

		}

        public void FireSignerCertInfo(string s, string s1)
        {
        }

        public void FireStartTransfer(int i)
        {
		}

		public void FireTransfer (int direction, long bytesTransferred, int percentDone, byte[] text)
		{
		}
	}
}
