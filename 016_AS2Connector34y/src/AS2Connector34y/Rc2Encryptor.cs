/*
 * Runs data through a symmetric transform built from a LegacyKeyOps instance, using the given key
 * size, PKCS7 padding, key and IV. The whole buffer is processed in one TransformFinalBlock call.
 */
using System.Security.Cryptography;
#nullable disable
namespace AS2Connector34y;

internal sealed class Rc2Encryptor
{
	public static byte[] Decrypt(byte[] data, byte[] key, byte[] iv, int keySize)
	{
		// In FIPS compliance mode RC2 is rejected before any object is created.
		if (ComponentBase.UseFipsCompliantApi)
		{
			throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
		}
		object transform = null;
		object algorithm = new LegacyKeyOps();
		ProxyConfig.SetKeySize<SymmetricAlgorithm>(algorithm as SymmetricAlgorithm, keySize, 99, '8');
		InsituReceiveFile.ApplyPadding<SymmetricAlgorithm>(algorithm as SymmetricAlgorithm, PaddingMode.PKCS7, 587, 'ɀ');
		transform = BoundaryReadStream.CreateEncryptor<SymmetricAlgorithm>(algorithm as SymmetricAlgorithm, key, iv, 349, 299);
		object result = ((ICryptoTransform)transform).TransformFinalBlock(data, 0, data.Length);
		return result as byte[];
	}
}
