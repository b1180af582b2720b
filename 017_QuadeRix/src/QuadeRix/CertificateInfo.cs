/*
 * Holds one certificate entry: its name, label, parsed certificate choice and an enabled flag.
 */
using System.Data.Common;
using System.Security.Cryptography;
namespace QuadeRix
{
internal sealed class CertificateInfo
{
	internal string Name = "";
	internal string Label = "";
	internal QuadeRix.CertificateChoice Certificate = null;
	internal bool IsEnabled = false;
	public CertificateInfo()
	{
	}
}
}
