/*
 * Reads and writes an integrity-protected CFB-encrypted body with this layout: a random prefix of
 * Mark + 2 bytes whose last two bytes repeat the two before them, then the data, then a 22-byte
 * trailer made of the bytes 211 and 20 and a 20-byte digest of everything before it. Reading
 * starts with VerifyPrefix, continues with either DecryptAndVerify for a parsed body or streamed
 * FillBuffer calls, and ends with VerifyTrailer. Writing starts with InitializeDecryption,
 * continues with either EncryptWithMdc in one pass or FlushBuffer calls, and ends with
 * FinishCompression. Every step shares Mark, the block size in bytes, and integrityHash.
 */
namespace QuadeRix
{
	using System;
	

	/// <summary>
	/// Integrity protect steam
	/// </summary>
	internal sealed class SymmetricEncIntegrityPacket : CompressedPacketBase
	{
		#region Variable definitions

		/// <summary>
		/// Twice CHUNK_SIZE, so m_DecryptBuffer can take a full chunk from FillBuffer on top of the
		/// fewer-than-Mark bytes left over from the previous call.
		/// </summary>
		private const int PUMP_BUFFER_SIZE = 262144;
		/// <summary>
		/// The most bytes FillBuffer reads from the source per call. It is also the bound that
		/// decides whether a final read is finished with TransformFinalBlock.
		/// </summary>
		private const int CHUNK_SIZE = 131072;

		/// <summary>
		/// Set to 1 for new packets and read by ParseBody, which accepts only 1.
		/// </summary>
		private int				m_Version;
		/// <summary>
		/// On the write side this holds the random prefix from InitializeDecryption until
		/// EncryptWithMdc reads it or the first FlushBuffer emits and resets it. DecryptAndVerify
		/// adds its length to the body offset.
		/// </summary>
		private TextBuffer2		m_PrefixBytes;		//The random prefix bytes

		/// <summary>
		/// Ciphertext waiting for decryption during streamed reading. m_Cipher.position counts its
		/// valid bytes.
		/// </summary>
		private byte[]				m_DecryptBuffer;
		/// <summary>
		/// Takes the prefix, then the data, then the two trailer bytes, in that order on both
		/// sides. It is created by VerifyPrefix or InitializeDecryption, so one of those must run
		/// before any hashing step.
		/// </summary>
		internal System.Security.Cryptography.HashAlgorithm	integrityHash;
		/// <summary>
		/// transform is the CFB cipher, position is the number of ciphertext bytes in
		/// m_DecryptBuffer, and session gathers decrypted bytes, including the 22 trailer bytes
		/// that VerifyTrailer checks.
		/// </summary>
		private DbSchemaLoaderBase.TransformState					m_Cipher;

		#endregion

		/// <summary>
		/// A new packet gets tag 18 and version 1. Mark and position start at 0, so no block
		/// arithmetic works until a prefix method sets Mark.
		/// </summary>
		public SymmetricEncIntegrityPacket() : base()
		{
            Pending = new TextBuffer2();
			m_PrefixBytes = new TextBuffer2();
			{
				object session =
					new TextBuffer2();

				m_Cipher.session = session as TextBuffer2;
			}
			m_DecryptBuffer = new byte[PUMP_BUFFER_SIZE];
			{
				this.BeginTag(18);
				{
					m_Version = 1;
				}
				{
					Mark = 0;
					int position =
						0;

					m_Cipher.position = position;
				}
			}
		}

		#region Methods

		/// <summary>
		/// Get the packet version
		/// </summary>
		/// <returns>The version number</returns>
		public new int Reset()
		{
			// Each getter here calls Parse before reading its field; this Reset returns the
			// version.
			Parse();

			int version =
				m_Version;

			return version;
		}

		/// <summary>
		/// Get the encrypted data of this stream
		/// </summary>
		/// <returns>Byte array holding the encrypted data</returns>
		public new byte[] GetPartialFlag()
		{
			// Returns the bytes in Pending: either the body read by ParseBody or the ciphertext
			// from EncryptWithMdc. GetTag gives the matching count, and DecryptAndVerify and
			// ToString use the two as a pair.
			Parse();

			object data =
				Pending.ToArray();
			return (byte[])data;
		}

		/// <summary>
		/// Get number of encrypted bytes in this stream
		/// </summary>
		/// <returns>The number of encrypted bytes within stream</returns>
		public new int GetTag()
		{
			Parse();

			int count =
				Pending.GetLength();

			return count;
		}

        public override int
            GetCompressionId()
        {
            int n =
                1;

            return n;
        }

        /// <summary>
        /// Creates the cipher, decrypts the random prefix, checks it and starts the integrity hash
        /// </summary>
        public void
            VerifyPrefix(byte[] cfb,
                int sk_alg,
                int algorithm)
        {
            try
            {
                // No padding is set, so the prefix and trailer lengths used below name the same
                // positions in ciphertext and plaintext.
                object cipherAlgorithm =
                    PgpUtil.NewSymmetricAlgorithm(algorithm);

                PgpUtil.ApplyCipherMode((System.Security.Cryptography.SymmetricAlgorithm)(cipherAlgorithm),
                    System.Security.Cryptography.CipherMode.CFB);

                PgpUtil.ApplyPaddingMode((System.Security.Cryptography.SymmetricAlgorithm)(cipherAlgorithm),
                    System.Security.Cryptography.PaddingMode.None);

                // BlockSizeOf gives bits. For example, 128 bits gives a Mark of 16, a prefix of 18
                // bytes and a first read of 32 bytes.
                Mark =
                    PgpUtil.BlockSizeOf(cipherAlgorithm as System.Security.Cryptography.SymmetricAlgorithm)
                    / 8;

                m_Cipher.transform =
                    (System.Security.Cryptography.ICryptoTransform)CipherRunner.x<System.Security.Cryptography.SymmetricAlgorithm>
                    (cipherAlgorithm as System.Security.Cryptography.SymmetricAlgorithm,
                        cfb,
                        new byte[Mark],
                        '͡',
                        815);

                TextBuffer2 prefix =
                    new TextBuffer2();

                int prefixLength =
                    Mark
                    + 2;

                int toDecrypt =
                    Mark
                    * 2;
                byte[] encryptedData =
                    new byte[toDecrypt];

                // When ToByteArray() is true, the first two blocks are read from the source;
                // otherwise they are copied from the parsed body through GetPartialFlag. Either
                // way toDecrypt shrinks to what was available: a read of 20 of 32 bytes leaves 20,
                // which still passes the check against 18.
                bool check = !ToByteArray();
                if (!check)
                {
                    int read =
                        0;
                    read =
                        ReadFromSource(encryptedData, toDecrypt);
                    toDecrypt =
                        PgpUtil.Smaller(toDecrypt, read);
                }
                else
                {
                    toDecrypt =
                        PgpUtil.Smaller(toDecrypt, GetTag());
                    PgpUtil.Copy(GetPartialFlag(),
                            0,
                            encryptedData,
                            0,
                            toDecrypt);
                }

                // A body shorter than Mark + 2 bytes cannot hold the prefix. The catch below wraps
                // this exception again with code 130.
                check = toDecrypt >= prefixLength;
                if (!check)
                {
                    throw new ConnectionException(130, "No enought data.");
                }

                byte[] decrypted =
                    new byte[toDecrypt];
                m_Cipher.transform.TransformBlock(encryptedData,
                            0,
                            toDecrypt,
                            decrypted,
                            0);

                prefix.P(decrypted);

                // With a Mark of 16, prefixLength is 18, so byte 15 must equal byte 17 and byte 14
                // must equal byte 16. Any mismatch is reported as an invalid key.
                check
                    = prefix.CharAt(prefixLength - 3) == prefix.CharAt(prefixLength - 1)
                    && prefix.CharAt(prefixLength - 4) == prefix.CharAt(prefixLength - 2);
                if (!check)
                {
                    throw new ConnectionException(130, "The key is invalid.");
                }

                // Hashing starts with exactly prefixLength bytes, even though up to two blocks
                // were decrypted. This matches the prefix-first order that EncryptWithMdc and
                // FlushBuffer use when writing.
                integrityHash = PgpUtil.NewHashAlgorithm(2);
                PgpUtil.UpdateHash(integrityHash, prefix.ToArray(), prefixLength);

                m_PrefixBytes.bo(prefix);
                m_PrefixBytes.bg(prefixLength);

                // Only on the source-reading path is m_PrefixBytes passed into m_Cipher.session
                // and then reset. On the parsed-body path it is kept for DecryptAndVerify.
                check = !ToByteArray();
                if (!check)
                {
                    m_Cipher.session.bo(m_PrefixBytes);
                    m_PrefixBytes.Reset();
                }
            }
            catch (System.Exception exn)
            {
                throw new ConnectionException(exn, 130, PgpUtil.PacketErrorText(130));
            }
        }

        /// <summary>
        /// Decrypts the whole packet, hashes the plaintext and keeps the trailing modification detection code
        /// </summary>
        public void
            DecryptAndVerify(byte[] cfb,
                int culminated,
                int scfb,
                TextBuffer2 gets_cfb)
        {
            try
            {
                VerifyPrefix(cfb,
                    culminated,
                    scfb);

                // The offset is the length of m_PrefixBytes plus Mark + 2. For example, 5 held
                // bytes and a Mark of 16 give 23.
                int offset = m_PrefixBytes.GetLength() + Mark + 2;
                gets_cfb.bo(m_PrefixBytes);

                gets_cfb.b(m_Cipher.transform.TransformFinalBlock(GetPartialFlag(), offset, GetTag() - offset));

                // Hashes everything except the 22-byte trailer; VerifyTrailer hashes the two
                // trailer bytes 211, 20.
                PgpUtil.UpdateHash(integrityHash, gets_cfb.ToArray(), gets_cfb.GetLength() - 22);

                // The last 22 bytes are passed into m_Cipher.session, where VerifyTrailer expects
                // exactly 22. The caller must still call VerifyTrailer, because this method only
                // stores the trailer.
                m_Cipher.session.S(gets_cfb.GetBytesFrom(gets_cfb.GetLength() - 22), 22);
                gets_cfb.bt(gets_cfb.GetLength() - 22);
            }
            catch (System.Exception exn)
            {
                throw new ConnectionException(exn,
                    130,
                    PgpUtil.PacketErrorText(130));
            }
        }

        /// <summary>
        /// Creates the cipher and the integrity hash and builds the random prefix for encryption
        /// </summary>
        public void
            InitializeDecryption(byte[] cfb,
                int sk_alg,
                int algorithm)
        {
            try
            {
                // Write-side set-up used by EncryptWithMdc. It uses the same CFB, no-padding
                // cipher settings as VerifyPrefix, but with a fresh random prefix.
                object cipherAlgorithm =
                    PgpUtil.NewSymmetricAlgorithm(algorithm);

                PgpUtil.ApplyCipherMode((System.Security.Cryptography.SymmetricAlgorithm)(cipherAlgorithm), System.Security.Cryptography.CipherMode.CFB);

                PgpUtil.ApplyPaddingMode((System.Security.Cryptography.SymmetricAlgorithm)(cipherAlgorithm), System.Security.Cryptography.PaddingMode.None);

                Mark =
                    PgpUtil.BlockSizeOf((System.Security.Cryptography.SymmetricAlgorithm)(cipherAlgorithm))
                    / 8;

                TextBuffer2 prefix =
                    new TextBuffer2();

                {
                    PgpUtil.AddRandomBytes(
                        prefix,
                        Mark + 2);
                    // With a Mark of 16, the 18-byte prefix has indices 0 to 17. These two calls
                    // pair index 17 with 15 and index 16 with 14, the same pairs VerifyPrefix
                    // compares.
                    prefix.m(prefix.GetLength() - 1, prefix.CharAt(prefix.GetLength() - 3));

                    prefix.m(prefix.GetLength() - 2, prefix.CharAt(prefix.GetLength() - 4));
                    m_PrefixBytes.bo(prefix);

                    m_Cipher.transform =
                        (System.Security.Cryptography.ICryptoTransform)BlockDigest128.CreateTransform<System.Security.Cryptography.SymmetricAlgorithm>((System.Security.Cryptography.SymmetricAlgorithm)(cipherAlgorithm)
                                            , cfb
                                            , new byte[Mark], '1',
                                            35);
                }

                // A fresh hash each time, with nothing in it yet; EncryptWithMdc and FlushBuffer
                // feed the prefix in themselves.
                integrityHash =
                    PgpUtil.NewHashAlgorithm(2);
            }
            catch (System.Security.Cryptography.CryptographicException exn)
            {
                throw new ConnectionException(exn, 130, PgpUtil.PacketErrorText(130));
            }

        }

        /// <summary>
        /// Encrypts the prefix, the data and the modification detection code in one pass
        /// </summary>
        public void
            EncryptWithMdc(byte[] cfb,
                int sk_alg,
                int algorithm,
                byte[] plain_IF_Data,
                int data_size)
        {
            try
            {
                InitializeDecryption(cfb, sk_alg, algorithm);

                // The hash and plain receive the same sequence: prefix, data, then 211 and 20.
                // FinishHash then writes the digest into plain, so one TransformFinalBlock covers
                // the whole body, and the result goes to Pending for WriteBody. For example, 100
                // data bytes with a Mark of 16 give 18 + 100 + 2 + 20 = 140 bytes.
                PgpUtil.UpdateHash(integrityHash, m_PrefixBytes.ToArray(), m_PrefixBytes.GetLength());
                PgpUtil.UpdateHash(integrityHash, plain_IF_Data, data_size);

                byte[] trailer =
                    new byte[2];

                trailer[0] = 211;
                trailer[1] = 20;
                PgpUtil.UpdateHashWithDefaults(integrityHash, trailer, 2);

                TextBuffer2 plain =
                    new TextBuffer2();

                plain.F(m_PrefixBytes.ToArray(), m_PrefixBytes.GetLength());
                plain.F(plain_IF_Data, data_size);
                plain.F(trailer, 2);
                PgpUtil.FinishHash(integrityHash, plain);

                Pending.P(m_Cipher.transform.TransformFinalBlock(plain.ToArray(), 0, plain.GetLength()));
            }
            catch (System.Exception exn)
            {
                throw new ConnectionException(exn, 130, PgpUtil.PacketErrorText(130));
            }
        }

        /// <summary>
        /// Checks the modification detection code against the hash of the decrypted data
        /// </summary>
        public void VerifyTrailer()
        {
            // Starts as true, so a trailer of the wrong length or without the leading 211 and 20
            // fails exactly like a digest mismatch, with code 123. For example, 21 bytes in
            // session throws.
            bool modified = true;

            if (m_Cipher.session.GetLength() == 22)
            {
                if (m_Cipher.session.CharAt(0) == 211 && m_Cipher.session.CharAt(1) == 20)
                {
                    try
                    {
                        // Hashes the two trailer bytes only, because GetLength()-20 is 2; the 20 digest
                        // bytes are what is compared.
                        PgpUtil.UpdateHashWithDefaults(integrityHash, m_Cipher.session.ToArray(), m_Cipher.session.GetLength() - 20);
                    }
                    catch (System.Exception exn)
                    {
                        throw new ConnectionException(exn,
                            130,
                            PgpUtil.PacketErrorText(130));
                    }

                    m_Cipher.session.bg(2);

                    TextBuffer2 digest =
                        new TextBuffer2();
                    PgpUtil.FinishHash(integrityHash,
                        digest);

                    modified =
                        !digest.D(m_Cipher.session.ToArray(),
                                    m_Cipher.session.GetLength());
                }
            }

            if (modified)
            {
                throw new ConnectionException(123, "The decrypted data was modified.");
            }

            // session is reset only after a match, so a failed check leaves its bytes in place.
            m_Cipher.session.Reset();
        }

        /// <summary>
        /// Writes the version and the encrypted data
        /// </summary>
        /// <param name="buffer">Output buffer</param>
        protected internal override void WriteBody(TextBuffer2 buffer)
        {
            // One version byte comes first, then Pending. Error 113 is raised when no sink is set
            // and Pending is empty.
            PgpPacket.WriteLength(buffer, m_Version, 1);
            if (!(HasSink()
                || Pending.GetLength() > 0))
            {
                throw new ConnectionException(113, PgpUtil.PacketErrorText(113));
            }
            buffer.F(Pending.ToArray(), Pending.GetLength());
        }

        /// <summary>
        /// Parse the stream, get version and encrypted data
        /// </summary>
        protected internal override void ParseBody()
        {
            // The version byte is read first. Only version 1 reads the rest into Pending; any
            // other version throws 108 with the number in the message.
            m_Version = this.ReadLength(1);

            if (m_Version == 1)
            {
                Pending.Reset();
                ReadInto(Pending, -1);
            }
            else
            {
                TextBuffer2 message = new TextBuffer2();

                message.Set("Do not support version ");
                message.v(m_Version);
                message.Append(" symmetrically encrypted integrity protected data packet.");
                throw new ConnectionException(108, message.GetText());
            }
        }

        /// <summary>
        /// Reads encrypted data, decrypts whole blocks and hashes the plaintext, holding back the last 22 bytes
        /// </summary>
        protected internal override void FillBuffer()
        {
            // Each call refills Buffer5 from its start with decrypted plaintext. The last 22
            // decrypted bytes stay out of Buffer5 and the hash, because the trailer's position is
            // known only at the end of the data.
            ReadPos = 0;
            WritePos = 0;

            byte[] input = new byte[CHUNK_SIZE];
            bool isFinal = !base.GetPartialFlag();
            int read = 0;

            read = ReadFromSource(input, CHUNK_SIZE);

            // isFinal is true when base.GetPartialFlag() is false, or when Parse() returns 0 after
            // this read.
            if (!(isFinal || Parse() != 0))
            {
                isFinal = true;
            }

            if (read > 0)
            {
                PgpUtil.Copy(input, 0, m_DecryptBuffer, m_Cipher.position, read);
                m_Cipher.position = m_Cipher.position + read;
            }

            if (m_Cipher.position > 0)
            {
                try
                {
                    // Outside the final case, only whole blocks go through TransformBlock. For
                    // example, 5 leftover bytes plus 100 read give a position of 105; with a Mark
                    // of 16, blockBytes is 96, and 9 bytes move to the front for the next call.
                    // With Mark still 0, the division fails into the catch as code 130.
                    int blockBytes = m_Cipher.position / Mark * Mark;

                    // WritePos is still 0 here, so the final branch runs only while the whole
                    // blocks stay below CHUNK_SIZE; otherwise the tail waits for another call.
                    if (isFinal && blockBytes + WritePos < CHUNK_SIZE)
                    {
                        m_Cipher.session.b(m_Cipher.transform.TransformFinalBlock(m_DecryptBuffer, 0, m_Cipher.position));
                        m_Cipher.position = 0;
                    }
                    else
                    {
                        byte[] decrypted = new byte[blockBytes];

                        m_Cipher.transform.TransformBlock(m_DecryptBuffer,
                                0,
                                blockBytes,
                                decrypted,
                                0);
                        m_Cipher.session.F(decrypted, blockBytes);

                        if (blockBytes < m_Cipher.position)
                        {
                            PgpUtil.Copy(m_DecryptBuffer, blockBytes, m_DecryptBuffer, 0, m_Cipher.position - blockBytes);
                            m_Cipher.position = m_Cipher.position - blockBytes;
                        }
                        else
                        {
                            m_Cipher.position = 0;
                        }
                    }
                }
                catch (System.Exception exn)
                {
                    throw new ConnectionException(exn, 130, PgpUtil.PacketErrorText(130));
                }
            }

            // Everything except the last 22 session bytes is copied to Buffer5 at WritePos and
            // hashed, and bg then gets the same count. For example, 118 bytes in session send 96
            // out and leave 22 for VerifyTrailer.
            if (m_Cipher.session.GetLength() > 22)
            {
                PgpUtil.Copy(m_Cipher.session.ToArray(), 0, Buffer5, WritePos, m_Cipher.session.GetLength() - 22);
                WritePos = WritePos + m_Cipher.session.GetLength() - 22;

                try
                {
                    PgpUtil.UpdateHash(integrityHash, m_Cipher.session.ToArray(), m_Cipher.session.GetLength() - 22);
                }
                catch (System.Security.Cryptography.CryptographicException exn)
                {
                    throw new ConnectionException(exn, 130, PgpUtil.PacketErrorText(130));
                }

                m_Cipher.session.bg(m_Cipher.session.GetLength() - 22);
            }
        }

        /// <summary>
        /// Hashes and encrypts whole blocks of the data buffer, preceded by any pending prefix bytes
        /// </summary>
        protected internal override void FlushBuffer()
        {
            // Prefix bytes exist only before the first flush and go in front of the data once. For
            // example, an 18-byte prefix, a WritePos of 100 and a Mark of 16 give a length of 118;
            // 112 bytes are hashed and encrypted, and 6 are copied to the front of Buffer5 as the
            // new WritePos.
            TextBuffer2 combined = new TextBuffer2();
            byte[] data = Buffer5;
            int length = WritePos;

            if (m_PrefixBytes.GetLength() > 0)
            {
                combined.F(m_PrefixBytes.ToArray(), m_PrefixBytes.GetLength());
                m_PrefixBytes.Reset();
                combined.F(Buffer5, WritePos);
                data = combined.ToArray();
                length = combined.GetLength();
            }

            int block_99 =
                length
                / Mark
                * Mark;

            if (block_99 > 0)
            {
                byte[] encrypted =
                    new byte[block_99];
                try
                {
                    PgpUtil.UpdateHash(integrityHash, data, block_99);
                    m_Cipher.transform.TransformBlock(data,
                        0,
                        block_99,
                        encrypted,
                        0);
                }
                catch (System.Exception exn_103)
                {
                    throw new ConnectionException(exn_103, 123, PgpUtil.PacketErrorText(123));
                }

                Feed(encrypted, block_99);
            }

            WritePos = length - block_99;
            PgpUtil.Copy(data, block_99, Buffer5, 0, WritePos);
        }

        /// <summary>
        /// Hashes the remaining data, appends the modification detection code and encrypts the final block
        /// </summary>
        protected internal override void FinishCompression()
        {
            // The tail shorter than one block is hashed; then 211, 20 and the digest from
            // FinishHash follow it in remaining, and one TransformFinalBlock encrypts them all.
            // For example, a WritePos of 6 gives 6 + 2 + 20 = 28 bytes.
            TextBuffer2 output = new TextBuffer2();
            try
            {
                TextBuffer2 remaining = new TextBuffer2();

                if (WritePos > 0)
                {
                    remaining.F(Buffer5, WritePos);
                    PgpUtil.UpdateHash(integrityHash, Buffer5, WritePos);
                }

                byte[] trailer = new byte[2];
                trailer[0] = 211;
                trailer[1] = 20;
                PgpUtil.UpdateHashWithDefaults(integrityHash, trailer, 2);
                remaining.F(trailer, 2);
                PgpUtil.FinishHash(integrityHash, remaining);

                output.P(m_Cipher.transform.TransformFinalBlock(remaining.ToArray(), 0, remaining.GetLength()));
            }
            catch (System.Exception exn)
            {
                throw new ConnectionException(exn, 123, PgpUtil.PacketErrorText(123));
            }

            Feed(output.ToArray(), output.GetLength());
        }

        public override string ToString()
        {
            // Here Reset() returns the version, and GetPartialFlag() and GetTag() give the body
            // bytes and their count. The body is shown as base64 only when ToByteArray() and
            // HasSink() are both false.
            base.ToString();

            Builder.Append("\r\n\tVersion: ");
            Builder.v(Reset());
            Builder.Append("\r\n\tEncrypted Data: ");
            if (ToByteArray() || HasSink())
            {
                Builder.Append("[Dynamic Data]");

                if (ToByteArray())
                {
                    Builder.Append(", len = ");
                    Builder.v(Parse());
                }
            }
            else
            {
                PgpUtil.AddBase64(GetPartialFlag(), GetTag(), Builder);
            }

            object text = Builder.GetText();

            return text as string;
        }

        #endregion
    }
}
