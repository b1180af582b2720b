using System.Text;

namespace QuadeRix
{
	/// <summary>The encoding of PKCS#12 passwords (BMPString): big-endian UTF-16; the keys are not used.</summary>
	internal static class dIU
	{
		internal static Encoding H(char key1, int key2)
		{
			return Encoding.BigEndianUnicode;
		}
	}
}
