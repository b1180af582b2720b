/*
 * Runs RC2 through a .NET SymmetricAlgorithm with PKCS7 padding and a caller-chosen keySize,
 * either on a whole byte array or streamed between StreamWrapper objects. Every method first
 * refuses to run when SessionBase.useFipsCompliant is set. It then builds a new Rc2Algorithm,
 * passes keySize to ConfigureCipher, sets padding and builds a transform. Rc2Process,
 * Rc2CryptStream and Rc2BlockSize use BlockDigest128.CreateTransform, while Rc2Crypt and
 * Rc2CryptStreamTo use CipherRunner.CreateDecryptor. Unlike Des3Codec, these methods pass the iv
 * array on as given rather than copied.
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
	internal sealed class Rc2Codec {
		/// <summary>
		/// Execute RC2 Algorithm
		/// </summary>
		public static byte[] Rc2Process(byte[] data, byte[] key, byte[] iv, int keySize) {
			byte[] result = null;
			// This is checked before any cipher object exists, so in FIPS mode the call throws
			// CryptographicException and does no work.
			if (SessionBase.useFipsCompliant) {
				throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			}

			Object symmObj = null;

			Rc2Algorithm dsCSP;
			
			dsCSP = new Rc2Algorithm();
			
			MelmeTro.AppOps.SetAPIRequestLogs.ConfigureCipher<SymmetricAlgorithm>(dsCSP, keySize, '\u0371', 806);
			
			AddressUtil.ApplyPadding<SymmetricAlgorithm>(dsCSP, PaddingMode.PKCS7, '\u0125', 323);
			
			symmObj = BlockDigest128.CreateTransform<SymmetricAlgorithm>(dsCSP, key, iv, '\u0321', 819);
			result = (byte[])(((ICryptoTransform)symmObj).TransformFinalBlock(data, 0, data.Length));
			
			return result;
		}
		/// <summary>
		/// Execute RC2 Decrypt Algorithm
		/// </summary>
		public static byte[] Rc2Crypt(byte[] data, byte[] key, byte[] iv, int keySize) {
			byte[] result = null;
			if (SessionBase.useFipsCompliant) {
				throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			}
			Object symmObj = null;
			Rc2Algorithm dsCSP;
			
			dsCSP = new Rc2Algorithm();
			
			MelmeTro.AppOps.SetAPIRequestLogs.ConfigureCipher<SymmetricAlgorithm>(dsCSP, keySize, '\u01C6', 401);
			
			AddressUtil.ApplyPadding<SymmetricAlgorithm>(dsCSP, PaddingMode.PKCS7, '\u019B', 509);
			
			symmObj = CipherRunner.CreateDecryptor<SymmetricAlgorithm>(dsCSP, key, iv, '\u03ED', 931);
			result = (byte[])(((ICryptoTransform)symmObj).TransformFinalBlock(data, 0, data.Length));
			
			return result;
		}
		/// <summary>
		/// Encrypts a stream with a SecretKey using RC2
		/// </summary>
		public static void Rc2CryptStream(byte[] prefix, StreamWrapper input, StreamWrapper output, byte[] key, byte[] iv, int keySize, System.Security.Cryptography.HashAlgorithm[] hashes) {
			if (SessionBase.useFipsCompliant) {
				throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			}

			Object symmObj = null;
			Rc2Algorithm dsCSP;
			
			dsCSP = new Rc2Algorithm();
			
			MelmeTro.AppOps.SetAPIRequestLogs.ConfigureCipher<SymmetricAlgorithm>(dsCSP, keySize, '\u029B', 716);
			
			AddressUtil.ApplyPadding<SymmetricAlgorithm>(dsCSP, PaddingMode.PKCS7, '\u03BB', 989);
			
			symmObj = BlockDigest128.CreateTransform<SymmetricAlgorithm>(dsCSP, key, iv, '\u00A2', 176);

			// write out the contents of the input
			byte[] inputBytes = new byte[((ICryptoTransform)symmObj).InputBlockSize * 1000];
			byte[] outputBytes = new byte[((ICryptoTransform)symmObj).OutputBlockSize * 1000];
			int count;
			int outcount = 0;
			// The prefix counts as the first input bytes, so it is transformed and hashed with the
			// stream; it must fit in the buffer.
			if (prefix.Length > 0) {
				Array.Copy(prefix, (byte[]) inputBytes, prefix.Length);
				count = prefix.Length; 
			} else {
				count = 0;
			}
			
			int j;
			for (j = 0; j < hashes.Length; j++)
			{
				if (hashes[j] != null) 
					hashes[j].Initialize();
			}

			// Math.Max turns a negative read result into 0. The loop runs while buffered bytes
			// remain: a full buffer is flushed and count is reset, while a short buffer ends the
			// loop via break, so a read that returns fewer bytes than requested stops reading.
			while ((count = count + Math.Max(input.ReadBlock(inputBytes, count, inputBytes.Length - count), 0)) > 0)
			{	
				// Each hash is fed the same input bytes as the cipher, before they are
				// transformed.
				if (count == inputBytes.Length)	// block multiple; use TransformBlock
				{
					outcount = ((ICryptoTransform)symmObj).TransformBlock((byte[])inputBytes, 0, count, outputBytes, 0);
					// MAC
					for (j = 0; j < hashes.Length; j++)
					{
						if (hashes[j] != null) 
							hashes[j].TransformBlock((byte[])inputBytes, 0, count, (byte[])inputBytes, 0);
					}

					output.WriteBlock(outputBytes, 0, outcount);
				}
				else
					break;
				count = 0;
			}
			// Example with the 8-byte RC2 block: reads of 8000 and then 3 bytes flush 8000 bytes
			// through TransformBlock and break with count 3. Those 3 bytes then go to
			// TransformFinalBlock and to each hash's final call. If the input ends on a full
			// buffer, count is 0 and the final calls get no bytes.
			output.Write(((ICryptoTransform)symmObj).TransformFinalBlock(inputBytes, 0, (count == -1) ? 0 : count));
			// MAC
			for (j = 0; j < hashes.Length; j++)
			{
				if (hashes[j] != null) 
					hashes[j].TransformFinalBlock(inputBytes, 0, (count == -1) ? 0 : count);
			}
		}
		/// <summary>
		/// Decrypts a stream with a SecretKey using RC2
		/// </summary>
		public static void Rc2CryptStreamTo(StreamWrapper input, StreamWrapper output, byte[] key, byte[] iv, int keySize) {
			if (SessionBase.useFipsCompliant) {
				throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			}
			Object symmObj = null;
			Rc2Algorithm dsCSP;
			
			dsCSP = new Rc2Algorithm();
			
			MelmeTro.AppOps.SetAPIRequestLogs.ConfigureCipher<SymmetricAlgorithm>(dsCSP, keySize, '\u001F', 72);
			
			AddressUtil.ApplyPadding<SymmetricAlgorithm>(dsCSP, PaddingMode.PKCS7, '\u012C', 330);
			
			symmObj = CipherRunner.CreateDecryptor<SymmetricAlgorithm>(dsCSP, key, iv, '\u03C8', 902);

			// write out the contents of the input
			byte[] inputBytes = new byte[((ICryptoTransform)symmObj).InputBlockSize * 1000];
			int count;
			while ((count = input.Read(inputBytes)) > 0)
			{
				byte[] outputBytes = new byte[((ICryptoTransform)symmObj).OutputBlockSize * 1000];
				if (count == inputBytes.Length)	// block multiple; use TransformBlock
				{
					int outcount = ((ICryptoTransform)symmObj).TransformBlock(inputBytes, 0, count, outputBytes, 0);
					output.WriteBlock(outputBytes, 0, outcount);
				}
				else
					break;
			}

			// A Read result of -1 exits the loop and is passed on as 0 bytes; otherwise the last
			// partial count goes to TransformFinalBlock.
			output.Write(((ICryptoTransform)symmObj).TransformFinalBlock(inputBytes, 0, (count == -1) ? 0 : count));
		}
		/// <summary>
		/// Gets block size for RC2
		/// </summary>
		public static int Rc2BlockSize(byte[] key, byte[] iv, int keySize) {
			if (SessionBase.useFipsCompliant) {
				throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			}
			System.IDisposable e = null;

			Rc2Algorithm dsCSP;
			
			dsCSP = new Rc2Algorithm();
			
			MelmeTro.AppOps.SetAPIRequestLogs.ConfigureCipher<SymmetricAlgorithm>(dsCSP, keySize, '\u024C', 539);
			
			AddressUtil.ApplyPadding<SymmetricAlgorithm>(dsCSP, PaddingMode.PKCS7, '\u036A', 780);
			
			e = BlockDigest128.CreateTransform<SymmetricAlgorithm>(dsCSP, key, iv, '\u039A', 904);

			// get the block size of the Algorithm
			int result = ((ICryptoTransform)e).InputBlockSize;
			return result;
		}
	}
}
