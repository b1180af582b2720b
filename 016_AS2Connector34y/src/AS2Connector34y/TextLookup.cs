/*
 * DecodeText returns the result of CertificateCodec.DecodeWithEncoding as a string, or null when
 * it is not one; IsMatchSuccessful returns the group's Success flag.
 */
using System.Text.RegularExpressions;
using System.Windows.Forms;


namespace AS2Connector34y
{
	internal sealed class TextLookup
	{
		public static string DecodeText( byte[] data, string encodingName )   
		{
			object decoded = CertificateCodec.DecodeWithEncoding( data, encodingName );
			return decoded as string;
		}
		internal static bool IsMatchSuccessful<T0>( T0 group, int marker1, short marker2 ) where T0 : System.Text.RegularExpressions.Group
		{
			return group.Success;
		}
	}
}
