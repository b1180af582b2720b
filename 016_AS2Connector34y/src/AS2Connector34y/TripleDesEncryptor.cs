/*
 * Encrypts data in one TransformFinalBlock call, using the transform that BitMath.Y("3des")
 * supplies with PKCS7 padding and the caller's key.
 */
using System;
using System.Security.Cryptography;
#nullable disable
namespace AS2Connector34y;

internal sealed class TripleDesEncryptor
{
	public static byte[] Encrypt(byte[] data, byte[] key, byte[] iv)
	{
		object transform = null;
		object algorithm = BitMath.Y("3des");
		InsituReceiveFile.ApplyPadding<SymmetricAlgorithm>((SymmetricAlgorithm)algorithm, PaddingMode.PKCS7, 707, 'ˈ');
		// The transform receives a new array of the IV's length, filled from iv by
		// GetTaskCommand.I, rather than the caller's own array.
		object ivCopy = new byte[iv.Length];
		GetTaskCommand.I<Array, Array>(iv, 0, (byte[])ivCopy, 0, iv.Length, 'ȯ', 'Ȗ');
		transform = BoundaryReadStream.CreateEncryptor<SymmetricAlgorithm>(algorithm as SymmetricAlgorithm, key, (byte[])ivCopy, 1000, 926);
		object result = ((ICryptoTransform)transform).TransformFinalBlock(data, 0, data.Length);
		return result as byte[];
	}
}
