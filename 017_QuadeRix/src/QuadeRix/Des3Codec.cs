/*
 * Runs triple DES through .NET ICryptoTransform objects with PKCS7 padding, either on a whole byte
 * array at once or streamed between StreamWrapper objects. Each method builds a new algorithm from
 * CryptoHelper, sets padding through AddressUtil, copies the IV and builds a transform.
 * Des3Decrypt, Des3CryptStream and Des3BlockSize use BlockDigest128.CreateTransform, while
 * Des3Encrypt and Des3EncryptStream use CipherRunner.CreateDecryptor. The streaming methods pass
 * full buffers to TransformBlock and the remainder to TransformFinalBlock, which deals with the
 * padding. No state is shared between calls.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Security.Permissions;
using System.Web;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace QuadeRix {
	internal sealed class Des3Codec {
		internal sealed class Des3Holder {
			internal ISessionRetrySink Cipher;
		}
		/// <summary>
		/// Execute Triple DES Algorithm
		/// </summary>
		public static byte[] Des3Decrypt(byte[] data, byte[] key, byte[] iv) {
			Object symmObj = null;
			SymmetricAlgorithm symmAlgoDES;
			SymmetricAlgorithm dsCSP;
			
			symmAlgoDES = (SymmetricAlgorithm) CryptoHelper.CreateSymmetricAlgorithm("3des");
			
			dsCSP = (SymmetricAlgorithm) symmAlgoDES;
			AddressUtil.ApplyPadding<SymmetricAlgorithm>(dsCSP, PaddingMode.PKCS7, 'N', 40);

			// The transform factory receives its own copy of the IV, never the caller's array.
			byte[] ivCopy = new byte[iv.Length];
			Array.Copy(iv, 0, ivCopy, 0, iv.Length);

			symmObj = BlockDigest128.CreateTransform<SymmetricAlgorithm>(dsCSP, key, ivCopy, '\u016A', 376);
            return (byte[])(((ICryptoTransform)symmObj).TransformFinalBlock(data, 0, data.Length));
		}
		/// <summary>
		/// Execute Triple DES Decrypt Algorithm
		/// </summary>
		public static byte[] Des3Encrypt(byte[] data, byte[] key, byte[] iv) {
			object symmObj = null;
			IDisposable symmAlgoDES = (IDisposable) CryptoHelper.CreateSymmetricAlgorithm("3des");

			SymmetricAlgorithm dsCSP = (SymmetricAlgorithm) symmAlgoDES;
			AddressUtil.ApplyPadding<SymmetricAlgorithm>(dsCSP, PaddingMode.PKCS7, '\u0304', 866);

			byte[] ivCopy = new byte[iv.Length];
			Array.Copy(iv, 0, ivCopy, 0, iv.Length);

			symmObj = CipherRunner.CreateDecryptor<SymmetricAlgorithm>(dsCSP, key, ivCopy, '\u022F', 609);
			return (byte[])(((ICryptoTransform)symmObj).TransformFinalBlock(data, 0, data.Length));
		}
		/// <summary>
		/// Encrypts a stream with a SecretKey using triple DES
		/// </summary>
		public static void Des3CryptStream(byte[] prefix, StreamWrapper input, StreamWrapper output, byte[] key, byte[] iv, System.Security.Cryptography.HashAlgorithm[] hashes) {
			Object symmObj = null;
			IDisposable symmAlgoDES = (IDisposable) CryptoHelper.CreateSymmetricAlgorithm("3des");

			SymmetricAlgorithm dsCSP = (SymmetricAlgorithm) symmAlgoDES;
			AddressUtil.ApplyPadding<SymmetricAlgorithm>(dsCSP, PaddingMode.PKCS7, '\u039E', 1016);

			byte[] ivCopy = new byte[iv.Length];
			Array.Copy(iv, 0, ivCopy, 0, iv.Length);
			symmObj = BlockDigest128.CreateTransform<SymmetricAlgorithm>(dsCSP, key, ivCopy, '\u0301', 787);

			// Buffers hold 1000 cipher blocks, which with the 8-byte triple DES block is 8000
			// bytes in and 8000 out.
			byte[] inputBytes = new byte[((ICryptoTransform)symmObj).InputBlockSize * 1000];
			byte[] outputBytes = new byte[((ICryptoTransform)symmObj).OutputBlockSize * 1000];
			int count;
			int read;
			int outcount = 0;
			// The prefix is treated as the first input bytes, so it is both transformed and
			// hashed; it must fit in the buffer for Array.Copy to succeed.
			if (prefix.Length > 0) {
				Array.Copy(prefix, (byte[]) inputBytes, prefix.Length);
				count = prefix.Length; 
			} else {
				count = 0;
			}

			// For MAC computation
			int j;
			// Null entries in hashes are skipped here and below; the array itself must not be
			// null.
			for (j = 0; j < hashes.Length; j++)
			{
				if (hashes[j] != null) 
					hashes[j].Initialize();
			}

			// A partial buffer is topped up by later reads; what remains at the end, possibly
			// empty, is encrypted by TransformFinalBlock after the loop.
			while ((read = input.ReadBlock(inputBytes, count, inputBytes.Length - count)) > 0)
			{	
				count = count + read;
				// Only a completely full buffer is transformed here, so TransformBlock always gets
				// a whole number of blocks and the padded tail is left for the final call. Each
				// hash is fed the same input bytes that go to the cipher, so a MAC covers the
				// input, not the output.
				if (count == inputBytes.Length)	// block multiple; use TransformBlock
				{
					outcount = ((ICryptoTransform)symmObj).TransformBlock((byte[])inputBytes, 0, count, outputBytes, 0);
					// For MAC computation
					for (int i = 0; i < hashes.Length; i++)
					{
						if (hashes[i] != null) 
							hashes[i].TransformBlock((byte[])inputBytes, 0, count, (byte[])inputBytes, 0);
					}

					output.WriteBlock(outputBytes, 0, outcount);  
				}
				else
					continue;
				// This is reached only after a full buffer was flushed; a short read skips it via
				// continue and keeps its bytes for the next read.
				count = 0;
			}

			// Example: 8003 input bytes arriving as reads of 8000 and 3 give one TransformBlock of
			// 8000 bytes and a final block of 3, which PKCS7 pads to 8 bytes when the transform
			// encrypts; the hashes finish on the same 3 bytes.
			output.Write(((ICryptoTransform)symmObj).TransformFinalBlock(inputBytes, 0, (count == -1) ? 0 : count));
			// For MAC computation
			for (j = 0; j < hashes.Length; j++)
			{
				if (hashes[j] != null) 
					hashes[j].TransformFinalBlock(inputBytes, 0, (count == -1) ? 0 : count);
			}
		}
		/// <summary>
		/// Decrypts a stream with a SecretKey using triple DES
		/// </summary>
		public static void Des3EncryptStream(StreamWrapper input, StreamWrapper output, byte[] key, byte[] iv) {
			Object symmObj = null;
			IDisposable symmAlgoDES = 	(IDisposable) CryptoHelper.CreateSymmetricAlgorithm("3des");

			SymmetricAlgorithm dsCSP = (SymmetricAlgorithm) symmAlgoDES;
			AddressUtil.ApplyPadding<SymmetricAlgorithm>(dsCSP, PaddingMode.PKCS7, '\u0374', 786);

			byte[] ivCopy = new byte[iv.Length];
			Array.Copy(iv, 0, ivCopy, 0, iv.Length);

			symmObj = CipherRunner.CreateDecryptor<SymmetricAlgorithm>(dsCSP, key, ivCopy, '\u03E2', 940);

			// Uses the same buffering as Des3CryptStream but without a prefix or hashes;
			// outputBytes is allocated anew for each read.
			byte[] inputBytes = new byte[((ICryptoTransform)symmObj).InputBlockSize * 1000];
			int count = 0;
			int read;
			while ((read = input.ReadBlock(inputBytes, count, inputBytes.Length - count)) > 0)
			{
				count = count + read;
				byte[] outputBytes = new byte[((ICryptoTransform)symmObj).OutputBlockSize * 1000];
				if (count == inputBytes.Length)	// block multiple; use TransformBlock
				{
					int outcount = ((ICryptoTransform)symmObj).TransformBlock(inputBytes, 0, count, outputBytes, 0);
					output.WriteBlock(outputBytes, 0, outcount);
					count = 0;
				}
			}

			output.Write(((ICryptoTransform)symmObj).TransformFinalBlock(inputBytes, 0, count));
		}
		/// <summary>
		/// Get Input Block Size for triple DES
		/// </summary>
		public static int Des3BlockSize(byte[] key, byte[] iv) {
			System.IDisposable symmAlgo = null;
			IDisposable symmAlgoDES = 	(IDisposable) CryptoHelper.CreateSymmetricAlgorithm("3des");
			SymmetricAlgorithm dsCSP = (SymmetricAlgorithm) symmAlgoDES;
			AddressUtil.ApplyPadding<SymmetricAlgorithm>(dsCSP, PaddingMode.PKCS7, '\u02C3', 677);

			byte[] ivCopy = new byte[iv.Length];
			Array.Copy(iv, 0, ivCopy, 0, iv.Length);
			
			symmAlgo = BlockDigest128.CreateTransform<SymmetricAlgorithm>(dsCSP, key, ivCopy, '\u03BD', 943);
			// The transform is built only to read its InputBlockSize; key and iv matter just to
			// build it.
			int result = ((ICryptoTransform)symmAlgo).InputBlockSize;
			return result;
		}
	}
}
