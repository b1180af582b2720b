using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;
using Crypto = System.Security.Cryptography;

using nsoftware.Sys.Internal.Public;
 namespace SyleNia
{
	/// <summary>
	/// Stream that reads the encryption header of an entry, derives the keys from the password, and
	/// then decrypts the following data on demand.
	/// </summary>
	internal sealed class AesDecryptStream : ByteStream {
		private System.Security.Cryptography.ICryptoTransform decryptor;
		private int decryptedLength;
		private byte[] decrypted;
		private SignerInfoSet.SignerEntry source;
		/// <param name="input">
		/// Stream holding the encryption header followed by the encrypted data.
		/// </param>
		/// <param name="password">
		/// Password bytes.
		/// </param>
		/// <param name="length">
		/// Number of bytes to read.
		/// </param>
		public AesDecryptStream(ByteStream input, byte[] password, long length) {
			source = new SignerInfoSet.SignerEntry();
			// g holds the number of encrypted data bytes that remain, and d counts the bytes read
			// so far. FillBuffer uses the point where they are equal to find the final block.
			t = null; decryptor = null; g = 0; decryptedLength = 0;
			source.Index = 0;
			d = 0;
			decrypted = null;

			try {
				source.Entry = input;
				g = length;
				int ivSize = ReadShort();
				byte[] iv = new byte[ivSize]; input.Read(iv, 0, iv.Length);
				int headerSize = ReadInt();
				// The 6 bytes are the 2-byte IV size and the 4-byte header size, so g ends up
				// holding only the encrypted payload length.
				g -= 6 + ivSize + headerSize;
				int format = ReadShort();
				int algorithmId = ReadShort();
				int bitLength = ReadShort();
				int flags = ReadShort();

				// Only headers with flag bit 0 set are handled; any other header is rejected
				// before any key work is done.
				if ((flags & 1) != 1)
				{
					throw new SslChainException(702, "Not implemented.");
				}
				
				
				int recordSize = ReadShort();
				byte[] record = new byte[recordSize]; input.Read(record, 0, record.Length);
				byte[] reserved = new byte[4]; input.Read(reserved, 0, reserved.Length);
				int validationSize = ReadShort();
				byte[] validation = new byte[validationSize];
				input.Read(validation, 0, validation.Length);
				t = BitMath.II("aes");
				BitMath.H(t, System.Security.Cryptography.CipherMode.CBC);
				System.Security.Cryptography.HashAlgorithm hash = new Sha1Hash();
				TextHelpers.InitializeHash(hash, 495, 390);
				CertificateStore3.TransformWithHash(hash, password, 0, password.Length, 12, 107);
				byte[] digest = EncodingStream.ReadHashBytes(hash, 426, 'ǥ');
				// The key is cut to bitLength/8 bytes. For example, 256 bits gives 32 bytes from
				// the 40 bytes of derived material.
				byte[] masterKey = ByteArrayHelper.y(DeriveKeyMaterial(digest), 0, bitLength / 8);
				decryptor = TimeRecord.CreateDecryptorFor(t, masterKey, iv, 184, '\u008F');

				// The record is decrypted with the password-derived key. The hash over it leaves
				// out its last 16 bytes.
				byte[] recordData = decryptor.TransformFinalBlock(record, 0, record.Length);
				TextHelpers.InitializeHash(hash, 992, 905);
				HashComputer.y(hash, iv, 0, iv.Length, iv, 0, 90, 4);
				CertificateStore3.TransformWithHash(hash, recordData, 0, recordData.Length - 16, 284, 379);
				digest = EncodingStream.ReadHashBytes(hash, 381, 'Ĳ');
				byte[] fileKey = ByteArrayHelper.y(DeriveKeyMaterial(digest), 0, bitLength / 8);
				// The stream uses the file key from here on. The validation block is pushed
				// through first, so the decryptor state starts after it.
				decryptor = t.CreateDecryptor(fileKey, iv);
				decryptor.TransformBlock(validation, 0, validation.Length, validation, 0);
			}
			catch (Exception) {
				throw new SslChainException(199, "Error creating keys.");
			}
		}
		
		/// <param name="digest">
		/// Hash to derive the key material from.
		/// </param>
		private byte[] DeriveKeyMaterial(byte[] digest) {
			// The output is two SHA-1 results of the digest XORed with a 0x36 pad and with a 0x5c
			// pad. For a 20-byte digest that gives 40 bytes.
			byte[] result = new byte[(digest.Length * 2)];
			try {
				byte[] pad = new byte[64];
				int index = 0;
				
				while (index < pad.Length) {
					pad[index] = (byte) (0x36);
					// Bytes of the digest past 64 are ignored, and the rest of the pad keeps its
					// plain constant.
					if (index < digest.Length)
					{
						pad[index] ^= digest[index];
					}
					index++;
				}
				
				Sha1Hash sha1 = new Sha1Hash();
				byte[] first = HashComputer.j(sha1, pad, 276, 330);
				ArrayUtil.p(first, 0, result, 0, first.Length);
				
				pad = new byte[64];
				index = 0;
				while (index < pad.Length) {
					pad[index] = ((byte) 0x5c);
					if (index < digest.Length)
					{
						pad[index] ^= digest[index];
					}
					index++;
				}
				
				byte[] second = HashComputer.j(sha1, pad, 519, 601);
				ArrayUtil.p(second, 0, result, first.Length, second.Length);
			}
			catch (Exception) {
				throw new SslChainException(199, "Error creating keys.");
			}
				
			return result;
		}

		private int ReadShort() {
			int value = ReadValue(2);
			return value;
		}
		
		
		private int ReadInt() {
			int value = ReadValue(4);
			return value;
		}

		/// <summary>
		/// Reads an unsigned little-endian integer of the given size from the underlying input stream.
		/// </summary>
		private int ReadValue(int size) {
			byte[] bytes = new byte[size];
			int index = 0;
			while (index < size) {
				int next = source.Entry.ReadByte();
				// Running out of input inside a header field counts as an error, not as end of
				// data.
				if ((next == (-1)))
				{
					throw new System.IO.IOException("Could not read from underlying input stream.");
				}
				
				bytes[index] = (byte) next;
				index++;
			}
			
			int value = DecodeLittleEndian(bytes, 0, size);
			return value;
		}
		
		/// <summary>
		/// Decodes byte array data to an unsigned int value.
		/// </summary>
		private int DecodeLittleEndian(byte[] data, int offset, int count) {
			int value = 0;
			// Builds the value from the last byte back, so that data[offset] ends up as the least
			// significant byte. A 4-byte value with the high bit set comes out negative.
			int index = count - 1;
			while (index >= 0) {
				value = (value << 8) + (data[offset + index] & 255);
				index--;
			}
			
			int result = value;
			return result;
		}

		public override int Read(byte[] data, int offset, int count) {
			int index = 0;
			while (index < count) {
				int next = ReadByte();
				if ((next == (-1)))
				{
					break;
				}
				
				data[offset + index] = (byte) next;
				index++;
			}
			
			int result = index;
			return result;
		}
		
		/// <summary>
		/// Returns the next decrypted byte, or -1 at the end of the data.
		/// </summary>
		public override int ReadByte() {
			// When the buffer is used up, the next chunk is fetched, and the method returns -1
			// only when no more can be read.
			if ((source.Index >= decryptedLength))
			{
				source.Index = 0;
				if ((!FillBuffer())) {
					return (-1);
				}
				
			}
			
			int result = decrypted[source.Index++] & 255;
			return result;
		}
		
		/// <summary>
		/// Reads from the underlying input stream, decrypts the read data and
		/// sets the appropriate members.
		/// </summary>
		private bool FillBuffer() {
			byte[] data = new byte[65536];
			int count = source.Entry.Read(data, 0, data.Length);
			if ((count < 0)) {
				bool result = false;
				return result;
			}
			
			d += count;
			// Once the consumed count reaches the payload length, the final block is applied so
			// the padding is removed. The count must match exactly, or this never happens.
			if ((d == g))
			{
				try {
					decrypted = decryptor.TransformFinalBlock(data, 0, count);
				}
				catch (Exception) {
					throw new SslChainException(199, "Error decrypting data.");
				}
				
				decryptedLength = decrypted.Length;
			}
			else
			{
				// The extra 16 bytes leave room for a cipher block held back from an earlier call.
				decrypted = new byte[65552];
				try {
					decryptedLength = decryptor.TransformBlock(data, 0, count, decrypted, 0);
				}
				catch (Exception) {
					throw new SslChainException(199, "Error decrypting data.");
				}
				
			}
			
			bool filled = true;
			return filled;
		}
		
		/// <summary>
		/// Sets the symmetric key.
		/// </summary>
		/// <param name="algorithm">the symmetric object to set the key for</param>
		/// <param name="key">the key bytes to set the symmetric object</param>
		internal static void InitializeKey<T0>(T0 algorithm, byte[] key, short unusedKey, int unusedSalt) where T0: System.Security.Cryptography.SymmetricAlgorithm
		{
			algorithm.Key = key;
		}
		
		/// <summary>
		/// Exports a certificate store into a PFX blob.
		/// </summary>
		/// <param name="store">the handle of the certificate store</param>
		/// <param name="blob">the blob receiving the PFX data</param>
		/// <param name="password">the password protecting the PFX data</param>
		/// <param name="flags">the export flags</param>
		internal static bool ExportCertStore<T0>(nint store, nsoftware.Sys.Internal.Public.CRYPT_BLOB blob, T0 password, uint flags, short unusedKey, int unusedSalt) where T0: class
		{
			bool exported = nsoftware.Sys.Internal.Public.WinSSL.PFXExportCertStore(store, blob, (string) ((object) password), flags);
			return exported;
		}
	}
}
