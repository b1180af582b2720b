/*
 * Holds one loaded certificate with subject, friendly name and private-key flag, defaulting to
 * empty.
 */
namespace HttpOpsl
{
	internal sealed class CertificateEntry
	{
		internal string SubjectName = "";
		
		internal string FriendlyName = "";
		
		internal CertificateChoice Certificate = null;
		
		internal bool HasPrivateKey = false;

		public CertificateEntry() : base ()
        {
        }

	}
}
