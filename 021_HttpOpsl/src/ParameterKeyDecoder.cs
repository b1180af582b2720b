/*
 * Builds a DSA key from two packet buffers: four parameter blocks from the first and the public
 * value from the second, then imports it through the named provider. The other static methods
 * forward to framework calls for DNS, encryption transforms, directories and TLS alerts.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using nsoftware.Sys;
using nsoftware.Sys.Internal.Public;

namespace HttpOpsl
{
	internal sealed class ParameterKeyDecoder : DsaKeyBase
	{
		public ParameterKeyDecoder(PacketBuffer parameters, PacketBuffer keyData, string provider)
		{
			try
			{
				// The four blocks must be consumed from parameters in this order before the public
				// value is read from keyData. A failure in either buffer becomes code 280.
				this.Prime = new BigNumber(1, parameters.ReadBlock());
				this.SubPrime = new BigNumber(1, parameters.ReadBlock());
				this.Generator = new BigNumber(1, parameters.ReadBlock());
				this.PrivateValue = new BigNumber(1, parameters.ReadBlock());
				this.PublicValue = new BigNumber(1, keyData.ReadBlock());
			}
			catch (Exception)
			{
				throw new HttpOpsException(280, "Error decoding key: password was incorrect.");
			}
			this.ImportKey(provider);
		}

		internal static System.Net.IPAddress[] ResolveHostAddresses<T0>(T0 host, short token1, short token2) where T0 : class
		{
			// Performs a blocking DNS lookup and returns every address found for the host.
			return Dns.GetHostAddresses((string)(object)host);
		}

		internal static ICryptoTransform CreateCipherTransform<T0>(T0 algorithm, byte[] keyBytes, byte[] iv, short token1, int token2) where T0 : SymmetricAlgorithm
		{
			// Always creates an encryptor, never a decryptor, for the given key and IV.
			return algorithm.CreateEncryptor(keyBytes, iv);
		}

		internal static DirectoryInfo EnsureDirectory<T0>(T0 path, int token1, short token2) where T0 : class
		{
			// Creates every missing directory on the path and does not fail if it already exists.
			return Directory.CreateDirectory((string)(object)path);
		}

		internal static int BuildSecureAlert<T0, T1>(ref SecBuffer buffer, T0 context, T1 credentials, uint alertType, bool fatal, bool server, uint alertCode, char token1, char token2) where T0 : SecHandle where T1 : SecHandle
		{
			// Delegates to the SSL filter to build the alert into buffer and returns its status
			// code unchanged.
			return SSLSockFilter.BuildAlertMessage(ref buffer, context, credentials, alertType, fatal, server, alertCode);
		}
	}
}
