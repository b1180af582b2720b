using System;
using System.Security.Cryptography;

namespace SFTPConnector10U
{
	/// <summary>
	/// The padded key is computed once in the constructor and reused for every MAC.
	/// </summary>
	internal sealed class Md5Hmac : HmacHelper
	{
		// Initializes an HMAC-MD5 object.  The key is fixed once and for all now.
		internal Md5Hmac(byte[] b)
		{
			// A failure to obtain MD5 is wrapped in SftpException2 so callers see one exception
			// type.
			try {
				Hasher = EdiintMessageStream.GetHashAlgorithm<String>("MD5", 'č', 'Œ');
			}
			catch (Exception c) {
				Object tempObject3; tempObject3 = c;
				throw new SftpException2(tempObject3 as Exception);
			}
			// Stores the 64-byte padded key, which is what the three-argument ComputeHmac expects.
			KeyDigest = HmacHelper.ComputeHmac(Hasher, b);
		}

		internal byte[] KeyDigest;
		internal HashAlgorithm Hasher;

		// Computes the HMAC-MD5 of the given data.
		public byte[] ComputeMac(byte[] b)
		{
			Object tempObject9; tempObject9 = HmacHelper.ComputeHmac(Hasher, KeyDigest, b);
			return tempObject9 as byte[];
		}

		internal sealed class ChannelState
		{
			internal ChannelState()
			{

			}

			internal SshChannel Channel;
			internal ITransferEvents Session;
		}
	}
}
