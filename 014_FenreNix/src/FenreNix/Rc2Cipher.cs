/*
 * Runs RC2 transforms, either in one call over a byte array or in chunks between two ByteSink
 * streams, with the given key size and PKCS7 padding. Each method first throws a
 * CryptographicException when ConnectionBase.platformFlag is set. It then configures a new
 * QuadeRix.Rc2Algorithm and obtains an ICryptoTransform from a helper. The streaming methods pass
 * whole 1000-block buffers through TransformBlock and send the last partial buffer through
 * TransformFinalBlock, which adds the padding.
 */
using System;
using System.Security.Cryptography;

namespace FenreNix {
internal sealed class Rc2Cipher
{
	/// <summary>
	/// Handles the whole array in a single TransformFinalBlock call, so the output includes the
	/// padding.
	/// </summary>
	public static byte[] Rc2Transform(byte[] data, byte[] key, byte[] iv, int keySize) {
		IDisposable disposable = default;
		if (ConnectionBase.platformFlag) {
			throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
		}
		QuadeRix.Rc2Algorithm algorithm = new QuadeRix.Rc2Algorithm();
		PointerNode.ApplyKeySize<SymmetricAlgorithm>(algorithm, keySize, '\u0380', 'Ϲ');
		CryptoSettings.SetPadding<SymmetricAlgorithm>(algorithm, PaddingMode.PKCS7, 310, 369);
		disposable = TransformSettings.CreateEncryptor<SymmetricAlgorithm>(algorithm, key, iv, 1002, 'σ');
		byte[] array = ((ICryptoTransform)disposable).TransformFinalBlock(data, 0, data.Length);
		return array;
	}

	/// <summary>
	/// Same steps as Rc2Transform, except that the transform comes from
	/// MelmeTro.core.CHTTPContextWrapper.j.
	/// </summary>
	public static byte[] Rc2TransformWrapped(byte[] data, byte[] key, byte[] iv, int keySize) {
		object obj = default;
		if (ConnectionBase.platformFlag) {
			throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
		}
		QuadeRix.Rc2Algorithm algorithm = new QuadeRix.Rc2Algorithm();
		PointerNode.ApplyKeySize<SymmetricAlgorithm>(algorithm, keySize, 'ͥ', '̜');
		CryptoSettings.SetPadding<SymmetricAlgorithm>(algorithm, PaddingMode.PKCS7, 1010, 949);
		obj = MelmeTro.core.CHTTPContextWrapper.j<SymmetricAlgorithm>(algorithm, key, iv, 501, 'ƶ');
		byte[] array = ((ICryptoTransform)(obj)).TransformFinalBlock(data, 0, data.Length);
		return array;
	}

	public static void Rc2StreamTransform(byte[] prefix, ByteSink input, ByteSink output, byte[] key, byte[] iv, int keySize, HashAlgorithm[] hashes) {
		IDisposable disposable = default;
		if (ConnectionBase.platformFlag) {
			throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
		}
		disposable = null;
		QuadeRix.Rc2Algorithm algorithm = new QuadeRix.Rc2Algorithm();
		PointerNode.ApplyKeySize<SymmetricAlgorithm>(algorithm, keySize, 'û', '\u0082');
		CryptoSettings.SetPadding<SymmetricAlgorithm>(algorithm, PaddingMode.PKCS7, 980, 915);
		disposable = TransformSettings.CreateEncryptor<SymmetricAlgorithm>(algorithm, key, iv, 755, '˚');
		// The input buffer holds 1000 input blocks and the output buffer is sized for 1000 output
		// blocks, which is the room one TransformBlock call on a full buffer needs.
		int num = ((ICryptoTransform)(disposable)).InputBlockSize * 1000;
		byte[] array = new byte[((ICryptoTransform)(disposable)).OutputBlockSize * 1000];
		byte[] array2 = new byte[num];
		int num2 = 0;
		int num3 = 0;
		// The prefix sits at the start of the buffer, and num2 begins past it, so the first read
		// fills only the remaining space.
		if (prefix.Length > 0) {
			ExtendedKeyUsage.U<Array, Array>(prefix, array2, prefix.Length, 194, 219);
			num2 = prefix.Length;
		}
		// Null entries in hashes are skipped here and in both loops below, so callers may leave
		// slots empty.
		for (int i = 0; i < hashes.Length; i++) {
			if (hashes[i] != null) {
				PpmdEncoderStream.ResetAlgorithm<HashAlgorithm>(hashes[i], 382, 382);
			}
		}
		// Math.Max turns a negative read result into 0. The loop ends when nothing is buffered, or
		// when a read leaves the buffer short, which is treated as the end of input. Only full
		// buffers are transformed inside the loop. Example with block size 8 and no prefix: 8005
		// bytes read in full give one 8000-byte pass, then the last 5 bytes go to the final block
		// and come out padded to 8.
		while ((num2 = num2 + Math.Max(input.Read(array2, num2, array2.Length - num2), 0)) > 0) {
			if (num2 != array2.Length) {
				break;
			}
			num3 = ((ICryptoTransform)(disposable)).TransformBlock(array2, 0, num2, array, 0);
			for (int j = 0; j < hashes.Length; j++) {
				if (hashes[j] != null) {
					// The hashes are fed the buffered input bytes before transformation, not the
					// output written below.
					BufferedTransform.TransformSegment<HashAlgorithm>(hashes[j], array2, 0, num2, array2, 0, 'Ɲ', 443);
				}
			}
			output.Write(array, 0, num3);
			num2 = 0;
		}
		// The final block takes the num2 bytes still buffered, which may be zero, and the hashes
		// are finished on those same bytes.
		output.WriteAll(((ICryptoTransform)(disposable)).TransformFinalBlock(array2, 0, (num2 != -1) ? num2 : 0));
		for (int j = 0; j < hashes.Length; j++) {
			if (hashes[j] != null) {
				hashes[j].TransformFinalBlock(array2, 0, (num2 != -1) ? num2 : 0);
			}
		}
	}

	/// <summary>
	/// Uses the same chunking as Rc2StreamTransform but has no prefix or hashes. It reads through
	/// ReadBuffer, takes its transform from MelmeTro.core.CHTTPContextWrapper.j, and allocates a
	/// new output buffer on each pass.
	/// </summary>
	public static void Rc2StreamCopy(ByteSink input, ByteSink output, byte[] key, byte[] iv, int keySize) {
		object obj = default;
		if (ConnectionBase.platformFlag) {
			throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
		}
		obj = null;
		QuadeRix.Rc2Algorithm algorithm = new QuadeRix.Rc2Algorithm();
		PointerNode.ApplyKeySize<SymmetricAlgorithm>(algorithm, keySize, 'Ǿ', 'Ƈ');
		CryptoSettings.SetPadding<SymmetricAlgorithm>(algorithm, PaddingMode.PKCS7, 156, 219);
		obj = MelmeTro.core.CHTTPContextWrapper.j<SymmetricAlgorithm>(algorithm, key, iv, 846, '̍');
		byte[] array = new byte[((ICryptoTransform)(obj)).InputBlockSize * 1000];
		int num;
		while ((num = input.ReadBuffer(array)) > 0) {
			byte[] array2 = new byte[((ICryptoTransform)(obj)).OutputBlockSize * 1000];
			if (num != array.Length) {
				break;
			}
			int num2 = ((ICryptoTransform)(obj)).TransformBlock(array, 0, num, array2, 0);
			output.Write(array2, 0, num2);
		}
		// num holds the last read's count: a partial buffer, or 0 when the input ended exactly on
		// a buffer boundary. A value of -1 becomes 0.
		output.WriteAll(((ICryptoTransform)(obj)).TransformFinalBlock(array, 0, num != -1 ? num : 0));
	}

	/// <summary>
	/// Builds a configured transform only to report its InputBlockSize. key and iv are passed to
	/// the transform's creation even though no data is processed.
	/// </summary>
	public static int Rc2GetBlockSize(byte[] key, byte[] iv, int keySize) {
		object obj = default;
		if (ConnectionBase.platformFlag) {
			throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
		}
		obj = null;
		QuadeRix.Rc2Algorithm algorithm = new QuadeRix.Rc2Algorithm();
		PointerNode.ApplyKeySize<SymmetricAlgorithm>(algorithm, keySize, '@', '9');
		CryptoSettings.SetPadding<SymmetricAlgorithm>(algorithm, PaddingMode.PKCS7, 504, 447);
		obj = TransformSettings.CreateEncryptor<SymmetricAlgorithm>(algorithm, key, iv, 578, 'ɫ');
		int inputBlockSize = ((ICryptoTransform)(obj)).InputBlockSize;
		return inputBlockSize;
	}

	/// <summary>
	/// These thin wrappers do not read their trailing check parameters.
	/// </summary>
	internal static byte[] ComputeDigest<T0>(T0 algorithm, byte[] data, int offset, int count, short check1, char check2) where T0 : HashAlgorithm {
		return algorithm.ComputeHash(data, offset, count);
	}

	internal static int GetObjectHash<T0>(T0 value, int check1, short check2) {
		return ((object)value).GetHashCode();
	}

	internal static System.Net.IPAddress ParseAddress<T0>(T0 text, short check1, char check2) where T0 : class {
		return System.Net.IPAddress.Parse((string)(object)text);
	}
}
}
