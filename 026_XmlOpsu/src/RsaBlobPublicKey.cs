/*
 * Reads the RSA public exponent and then the modulus from a PacketBuffer the caller has
 * positioned, converts read errors to AsnDecodeException 280 and encodes them through
 * ImportKeyData.
 */
using System;
using System.Net.Sockets;

using System.Resources;


namespace XmlOpsu
{
	internal sealed class RsaBlobPublicKey : RsaKeyBase
{
	public RsaBlobPublicKey(PacketBuffer buffer, string provider) : base()
	{
		try
		{
			PublicExponent = new KeyInteger(1, buffer.ReadBlob());
			Modulus = new KeyInteger(1, buffer.ReadBlob());
		}
		catch (Exception)
		{
			string message = "Error decoding key: password was incorrect.";
			throw new AsnDecodeException(280, message);
		}

		ImportKeyData(provider);
	}
}


}
