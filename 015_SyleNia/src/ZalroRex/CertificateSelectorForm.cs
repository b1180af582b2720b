/*
 * Wraps the base selector form so callers read and write the chosen certificate through Cert,
 * which maps directly onto the base SelectedEntry; the two constructors differ only in what they
 * pass to the base.
 */
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;

using SyleNia;

namespace ZalroRex
{
	internal sealed class CertificateSelectorForm : CertificateSelectorForm2
	{
	  public CertificateSelectorForm(X509Certificate3 certificate)  : base ( true )
	  {
		Cert = certificate;
	  }

	  public CertificateSelectorForm(X509Certificate3 certificate, int stores)  : base ( stores )
	  {
		Cert = certificate;
	  }

	  public X509Certificate3 Cert
	  {
		get
		{
		  {
			    X509Certificate3 result = SelectedEntry;
			    return result;
		  }
		}
		set
		{
		  SelectedEntry = value;
		}
	  }

	  /// <summary>
	  /// Only tests whether key is a letter; start and end are ignored.
	  /// </summary>
	  internal static bool IsLetterMatch(char key, int start, int end)
	  {
		return char.IsLetter(key);
	  }
	}
}
