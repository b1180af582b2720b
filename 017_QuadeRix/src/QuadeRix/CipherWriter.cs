namespace QuadeRix {
    using System;
    using System.Numerics;
    using System.Security.Cryptography;

    /// <summary>
    /// Public-Key Encrypted Session Key Packet (Tag 1).
    /// <br/><br/>
    /// Reference: [RFC 4880] - 5.1.  Public-Key Encrypted Session Key Packets <br/>
    /// The body is the version (3), the recipient's 8-byte key id, the public-key algorithm and
    /// the encrypted session key: one MPI for RSA, two for ElGamal. What is encrypted is the
    /// symmetric algorithm, the session key and the 2-byte sum of the key bytes, in PKCS #1 v1.5
    /// block type 2 padding.
    /// </summary>
    internal sealed class CipherWriter : PgpPacket {
        private const int RsaGeneral = 1;
        private const int RsaEncrypt = 2;
        private const int RsaSign = 3;
        private const int ElGamal = 16;

        private TextBuffer2 keyId;
        private int publicKeyAlgorithm;
        private byte symmetricAlgorithm;
        private TextBuffer2 sessionKey;
        private TextBuffer2 firstMpi;
        private TextBuffer2 secondMpi;

        public CipherWriter() : base() {
            keyId = new TextBuffer2();
            sessionKey = new TextBuffer2();
            firstMpi = new TextBuffer2();
            secondMpi = new TextBuffer2();
            publicKeyAlgorithm = RsaGeneral;
            symmetricAlgorithm = 3;
            BeginTag(1);
        }

        /// <summary>The recipient's key id.</summary>
        public byte[] j() {
            Parse();
            return keyId.ToArray();
        }
        public void A(byte[] value, int length) {
            keyId.Assign(value, length);
            BeginEncode();
        }

        public int y() {
            Parse();
            return publicKeyAlgorithm;
        }
        public void F(int value) {
            publicKeyAlgorithm = value;
            BeginEncode();
        }

        /// <summary>The symmetric algorithm of the session key, known once it is set or decrypted.</summary>
        public byte G() {
            return symmetricAlgorithm;
        }
        public void S(byte value) {
            symmetricAlgorithm = value;
        }

        /// <summary>The session key, set before encrypting or recovered by decrypting.</summary>
        public byte[] S() {
            return sessionKey.ToArray();
        }
        public int U() {
            return sessionKey.GetLength();
        }
        public void w(byte[] value, int length) {
            sessionKey.Assign(value, length);
        }

        /// <summary>Encrypts the session key with the recipient's key object (RSA or ElGamal).</summary>
        public void v(object key) {
            TextBuffer2 message = new TextBuffer2();
            PgpUtil.AppendTimeBytes(message, symmetricAlgorithm, 1);
            message.Append(sessionKey.ToArray(), sessionKey.GetLength());
            PgpUtil.AppendChecksum(sessionKey.ToArray(), sessionKey.GetLength(), message);
            firstMpi.Clear();
            secondMpi.Clear();
            if (key is RSA) {
                RSAParameters parameters = ((RSA)key).ExportParameters(false);
                BigInteger modulus = ToInteger(parameters.Modulus);
                int size = parameters.Modulus.Length;
                if (message.GetLength() > size - 11) {
                    throw new ConnectionException(123, PgpUtil.GetPacketErrorMessage(123));
                }
                byte[] block = new byte[size];
                block[1] = 2;
                byte[] padding = new byte[size - message.GetLength() - 3];
                using (RandomNumberGenerator random = RandomNumberGenerator.Create()) {
                    random.GetNonZeroBytes(padding);
                }
                Array.Copy(padding, 0, block, 2, padding.Length);
                Array.Copy(message.ToArray(), 0, block, size - message.GetLength(), message.GetLength());
                byte[] encrypted = FromInteger(BigInteger.ModPow(ToInteger(block), ToInteger(parameters.Exponent), modulus));
                firstMpi.Assign(encrypted, encrypted.Length);
            } else if (key is ElGamalAlgorithm) {
                byte[][] encrypted = ((ElGamalAlgorithm)key).Encrypt(message.ToArray());
                firstMpi.Assign(encrypted[0], encrypted[0].Length);
                secondMpi.Assign(encrypted[1], encrypted[1].Length);
            } else {
                throw new ConnectionException(109, "Unsupported public-key algorithm for encryption: " + PgpUtil.GetPublicKeyAlgorithmName(publicKeyAlgorithm));
            }
            BeginEncode();
        }

        /// <summary>
        /// Decrypts the session key with the recipient's secret parameters (RSAParameters with D,
        /// or ElGamalParameters with the private key) and checks its sum.
        /// </summary>
        public void c(object parameters) {
            Parse();
            byte[] message;
            if (parameters is RSAParameters) {
                RSAParameters rsaParams = (RSAParameters)parameters;
                byte[] block = FromInteger(BigInteger.ModPow(ToInteger(firstMpi.ToArray()), ToInteger(rsaParams.D), ToInteger(rsaParams.Modulus)));
                // The leading zero byte of the block is lost in the integer, so it starts at 0x02.
                int index = 0;
                if (block.Length == 0 || block[index++] != 2) {
                    throw new CryptographicException("Invalid PKCS #1 padding.");
                }
                while (index < block.Length && block[index] != 0) {
                    index++;
                }
                index++;
                if (index > block.Length) {
                    throw new CryptographicException("Invalid PKCS #1 padding.");
                }
                message = EncodingHelper.SliceBytes(block, index, block.Length - index);
            } else if (parameters is ElGamalParameters) {
                ElGamalAlgorithm elGamal = (ElGamalAlgorithm)CryptoHelper.CreateAsymmetricAlgorithm("ElGamal");
                elGamal.ImportParameters((ElGamalParameters)parameters);
                message = elGamal.Decrypt(new byte[][] { firstMpi.ToArray(), secondMpi.ToArray() });
            } else {
                throw new ConnectionException(109, "Unsupported public-key algorithm for decryption: " + PgpUtil.GetPublicKeyAlgorithmName(publicKeyAlgorithm));
            }
            if (message.Length < 3) {
                throw new CryptographicException("Invalid session key.");
            }
            TextBuffer2 sum = new TextBuffer2();
            PgpUtil.AppendChecksum(EncodingHelper.SliceBytes(message, 1, message.Length - 3), message.Length - 3, sum);
            if (!sum.ContentEquals(EncodingHelper.SliceBytes(message, message.Length - 2, 2), 2)) {
                throw new CryptographicException("Session key checksum failed.");
            }
            symmetricAlgorithm = message[0];
            sessionKey.Assign(EncodingHelper.SliceBytes(message, 1, message.Length - 3), message.Length - 3);
        }

        private static BigInteger ToInteger(byte[] bigEndian) {
            byte[] little = new byte[bigEndian.Length + 1];
            for (int i = 0; i < bigEndian.Length; i++) {
                little[i] = bigEndian[bigEndian.Length - 1 - i];
            }
            return new BigInteger(little);
        }

        private static byte[] FromInteger(BigInteger value) {
            byte[] little = value.ToByteArray();
            int length = little.Length;
            while (length > 1 && little[length - 1] == 0) {
                length--;
            }
            byte[] bigEndian = new byte[length];
            for (int i = 0; i < length; i++) {
                bigEndian[i] = little[length - 1 - i];
            }
            return bigEndian;
        }

        protected internal override void WriteBody(TextBuffer2 output) {
            PgpPacket.WriteLength(output, 3, 1);
            PgpPacket.WriteFixed8(output, keyId.ToArray(), keyId.GetLength());
            PgpPacket.WriteLength(output, publicKeyAlgorithm, 1);
            if (firstMpi.GetLength() <= 0) {
                throw new ConnectionException(123, PgpUtil.GetPacketErrorMessage(123));
            }
            PgpPacket.WriteMpiSigned(output, firstMpi.ToArray(), firstMpi.GetLength());
            if (publicKeyAlgorithm == ElGamal) {
                PgpPacket.WriteMpiSigned(output, secondMpi.ToArray(), secondMpi.GetLength());
            }
        }

        protected internal override void ParseBody() {
            if (ReadLength(1) != 3) {
                throw new ConnectionException(105, PgpUtil.GetPacketErrorMessage(105));
            }
            keyId.Clear();
            ReadEightBytes(keyId);
            publicKeyAlgorithm = ReadLength(1);
            firstMpi.Clear();
            secondMpi.Clear();
            WriteNew(firstMpi);
            if (publicKeyAlgorithm == ElGamal) {
                WriteNew(secondMpi);
            }
        }

        public override string ToString() {
            base.ToString();
            Builder.Append("\r\n\tkey id: ");
            PgpUtil.AppendBase64(keyId.ToArray(), keyId.GetLength(), Builder);
            Builder.Append("\r\n\tpublic-key algorithm: ");
            Builder.Append(PgpUtil.GetPublicKeyAlgorithmName(y()));
            string ret = Builder.GetText();
            return ret;
        }
    }
}
