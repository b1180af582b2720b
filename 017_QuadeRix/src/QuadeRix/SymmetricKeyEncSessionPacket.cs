/*
 * Holds a passphrase-protected session key packet made of a version, the algorithm byte Flag3, an
 * S2K descriptor and optional encrypted key bytes. ParseBody and WriteBody handle these fields in
 * that order, and each getter calls Parse first. DecryptSessionKey passes the passphrase and the
 * caller's buffer to the descriptor. When encrypted key bytes exist, it runs them through a CFB
 * cipher keyed with that buffer's contents.
 */
namespace QuadeRix
{
	using System;

	/// <summary>
	/// Symmetric encrypted session key for OpenPGP standard
	/// </summary>
	internal sealed class SymmetricKeyEncSessionPacket : PgpPacket
    {
        /// <summary>
        /// New packets start at 4, and ParseBody accepts only 4.
        /// </summary>
        private int m_Version;
        /// <summary>
        /// The bytes after the S2K descriptor. They may be empty, in which case DecryptSessionKey
        /// decrypts nothing.
        /// </summary>
        private TextBuffer2 m_EncryptedSessionKey;
        /// <summary>
        /// Its Descriptor, a ConnectionSettings15 made in the constructor, is what ParseBody reads
        /// into, WriteBody writes and GetLookupText returns.
        /// </summary>
        private IsLogicalFunction.FileExistsState m_S2K;

        /// <summary>
        /// A new packet gets tag 3, version 4 and a Flag3 of 3.
        /// </summary>
        public SymmetricKeyEncSessionPacket() : base()
        {
            m_S2K = new IsLogicalFunction.FileExistsState();

            {
                EdiNodeBase object1 = new ConnectionSettings15();

                this.m_S2K.Descriptor = object1 as ConnectionSettings15;
            }
            m_EncryptedSessionKey = new TextBuffer2();

            this.BeginTag(3);
            {
                m_Version = 4;
                {
                    Flag3 = 3;
                }
            }
        }

        /// <summary>
        /// Returns the packet version
        /// </summary>
        /// <returns>version number</returns>
        public int GetVersion()
        {
            Parse();

            int version =
                m_Version;

            return version;
        }

        /// <summary>
        /// Returns symmetric key algorithm
        /// </summary>
        /// <returns>Symmetric key algorithm byte value</returns>
        public byte GetSymmetricAlgorithm()
        {
            Parse();

            byte ret_type = Flag3;
            return ret_type;
        }

        /// <summary>
        /// Sets the symmetric key algorithm
        /// </summary>
        /// <param name="algorithm">Symmetric key algorithm byte value</param>
        public void SetSymmetricAlgorithm(byte algorithm)
        {
            // BeginEncode runs only on an actual change, so setting the same value again does
            // nothing.
            if (Flag3 != algorithm)
            {
                Flag3 = algorithm;
                BeginEncode();
            }
        }

        /// <summary>
        /// Return S2K object
        /// </summary>
        /// <returns>S2K object</returns>
        public ConnectionSettings15 GetLookupText()
        {
            Parse();

            object s2k =
                this.m_S2K.Descriptor;

            return ((ConnectionSettings15)s2k);
        }

        /// <summary>
        /// Get Encrypted Session Key
        /// </summary>
        /// <returns>Encrypted Session Key</returns>
        public new byte[] IsCritical()
        {
            Parse();

            object data =
                m_EncryptedSessionKey.ToArray();
            return data as byte[];
        }

        /// <summary>
        /// Get number of encrypted bytes for Session Key
        /// </summary>
        /// <returns>Number of encrypted bytes</returns>
        public new int Reset()
        {
            Parse();

            int ret_en =
                m_EncryptedSessionKey.GetLength();

            return ret_en;
        }

        /// <summary>
        /// Derives the key from the passphrase and, if an encrypted session key is present, decrypts it
        /// </summary>
        /// <param name="type">Passphrase</param>
        /// <param name="buffer">Receives the derived key, then the session key</param>
        public void
            DecryptSessionKey(string type,
                TextBuffer2 buffer)
        {
            try
            {
                // The key size for Flag3 goes to the descriptor with the passphrase and the
                // caller's buffer. buffer.ToArray() later supplies the cipher key, so this call
                // must come first.
                this.GetLookupText().j(buffer,
                    type,
                    PgpUtil.SymmetricKeySizeOf(Flag3));

                // Both getters call Parse. With no key bytes, buffer keeps only what the
                // descriptor call left in it.
                if (IsCritical() != null
                    && Reset() > 0)
                {
                    System.IDisposable cipherAlgorithm =
                        PgpUtil.NewSymmetricAlgorithm(Flag3);

                    PgpUtil.ApplyCipherMode((cipherAlgorithm)
                        as System.Security.Cryptography.SymmetricAlgorithm,
                            System.Security.Cryptography.CipherMode.CFB);

                    PgpUtil.ApplyPaddingMode((cipherAlgorithm)
                        as System.Security.Cryptography.SymmetricAlgorithm,
                            System.Security.Cryptography.PaddingMode.None);

                    // The cipher uses CFB with no padding, as in the packet classes, and its key
                    // is the whole content of buffer at this point.
                    object transform =
                        CipherRunner.x<System.Security.Cryptography.SymmetricAlgorithm>
                        ((cipherAlgorithm)
                            as System.Security.Cryptography.SymmetricAlgorithm,
                                buffer.ToArray(), new byte[PgpUtil.BlockSizeOf((cipherAlgorithm) as System.Security.Cryptography.SymmetricAlgorithm) / 8], 'Ψ', 998);

                    buffer.P(
                        (transform as System.Security.Cryptography.ICryptoTransform)
                        .TransformFinalBlock(IsCritical(), 0, Reset()));
                }
            }
            catch (System.Exception exn)
            {
                throw new ConnectionException(exn, 130, PgpUtil.PacketErrorText(130));
            }
        }

        protected
            internal
            override
            void
            WriteBody(TextBuffer2 buffer)
        {
            // The fields are written as the version byte, Flag3 masked to one byte, the S2K
            // descriptor, then the encrypted key bytes; ParseBody reads them in the same order.
            PgpPacket.WriteLength(buffer, m_Version, 1);
            PgpPacket.WriteLength(buffer, Flag3 & 255, 1);
            PgpPacket.WriteTo(buffer, m_S2K.Descriptor);
            if (m_EncryptedSessionKey.GetLength() >= 0)
            {
                buffer.F(m_EncryptedSessionKey.ToArray(), m_EncryptedSessionKey.GetLength());
            }
        }

        protected internal override void ParseBody()
        {
            m_Version
                = this.ReadLength(1);
            Flag3
                = (byte)this.ReadLength(1);

            {
                ReadFrom(m_S2K.Descriptor);
                m_EncryptedSessionKey.Reset();

                ReadInto(m_EncryptedSessionKey, -1);
            }

            // The version is checked only after every field is read, so when error 108 is thrown
            // the fields already hold the rejected packet's values.
            if (m_Version != 4)
            {
                TextBuffer2 message = new TextBuffer2();

                message.Set("Do not support version ");
                message.v(m_Version);
                message.Append(" symmetric key encrypted session key packet.");

                throw new ConnectionException(108, message.GetText());
            }
        }

        public override string ToString()
        {
            base.ToString();

            {
                Builder.Append("\r\n\tVersion: ");
                {
                    Builder.v(GetVersion());
                }
            }

            Builder.Append("\r\n\tSymmetric Algorithm: ");
            Builder.Append(PgpUtil.SymmetricAlgorithmName(GetSymmetricAlgorithm()));

            Builder.Append("\r\n\tS2K: ");
            {
                // The descriptor is formatted by EdiHelpers.FormatAsString. The key bytes follow
                // as base64, with Reset() giving their count.
                Builder.Append(EdiHelpers.FormatAsString<object>(m_S2K.Descriptor, 'ɺ', 572));
            }

            Builder.Append("\r\n\tEncrypted Session Key: ");

            {
                PgpUtil.AddBase64(IsCritical(), Reset(), Builder);
            }

            object text =
                Builder.GetText();

            return (text as string);
        }
    }
}
