namespace QuadeRix {
    using System;
    using System.Security.Cryptography;

    /// <summary>
    /// Public-Key Packet (Tag 6), and the public part of the secret-key packets built on it.
    /// <br/><br/>
    /// Reference: [RFC 4880] - 5.5.2.  Public-Key Packet Formats <br/>
    /// A version 3 body holds the version, the 4-byte creation time, a 2-byte validity period in
    /// days, the public-key algorithm and its MPIs. A version 4 body has no validity period. The
    /// MPIs are n and e for RSA (1, 2, 3), p, q, g and y for DSA (17), and p, g and y for ElGamal
    /// (16). Secret MPIs that share a name (the RSA primes p and q) are kept in the same fields.
    /// </summary>
    internal class KeyPacketBase : PgpPacket {
        private const int RsaGeneral = 1;
        private const int RsaEncrypt = 2;
        private const int RsaSign = 3;
        private const int ElGamal = 16;
        private const int Dsa = 17;

        private int version;
        private long creationTime;
        private int validDays;
        private int algorithm;
        private TextBuffer2 nData;
        private TextBuffer2 eData;
        protected internal TextBuffer2 pData;
        protected internal TextBuffer2 qData;
        private TextBuffer2 gData;
        private TextBuffer2 yData;
        /// <summary>The MPIs of an algorithm this class does not know, kept as they were read.</summary>
        private TextBuffer2 otherData;

        public KeyPacketBase() : base() {
            nData = new TextBuffer2();
            eData = new TextBuffer2();
            pData = new TextBuffer2();
            qData = new TextBuffer2();
            gData = new TextBuffer2();
            yData = new TextBuffer2();
            otherData = new TextBuffer2();
            BeginTag(6);
            version = 4;
            validDays = 0;
            algorithm = RsaGeneral;
            creationTime = PgpUtil.GetUnixTimeSeconds();
        }

        public int GetVersion() {
            Parse();
            return version;
        }

        public int GetVersionNumber() {
            return GetVersion();
        }

        public int GetKeyVersion() {
            return GetVersion();
        }

        /// <summary>The key size in bytes: of the modulus n for RSA, of the prime p for DSA and ElGamal.</summary>
        public int GetKeySize() {
            Parse();
            return nData.GetLength() > 0 ? nData.GetLength() : pData.GetLength();
        }

        public void SetVersion(int value) {
            version = value;
            BeginEncode();
        }

        /// <summary>The creation time in milliseconds.</summary>
        public long GetCreationTime() {
            Parse();
            return creationTime;
        }

        /// <summary>The validity period of a version 3 key, in days (0 is no expiration).</summary>
        public int GetValidDays() {
            Parse();
            return validDays;
        }

        public void SetValidDays(int days) {
            validDays = days;
            BeginEncode();
        }

        public int GetAlgorithm() {
            Parse();
            return algorithm;
        }

        public int GetAlgorithmId() {
            return GetAlgorithm();
        }

        public void SetAlgorithm(byte value) {
            algorithm = value;
            BeginEncode();
        }

        public void SetAlgorithmId(byte value) {
            SetAlgorithm(value);
        }

        /// <summary>The length of the public fields (a secret key packet's body goes on with its secret part).</summary>
        public int GetPublicLength() {
            return GetChecksum();
        }

        public byte[] GetPData() {
            Parse();
            return pData.ToArray();
        }
        public int GetPLength() {
            Parse();
            return pData.GetLength();
        }
        public void SetPData(byte[] value, int length) {
            pData.Assign(value, length);
            BeginEncode();
        }

        public byte[] GetQData() {
            Parse();
            return qData.ToArray();
        }
        public int GetQLength() {
            Parse();
            return qData.GetLength();
        }
        public void SetQData(byte[] value, int length) {
            qData.Assign(value, length);
            BeginEncode();
        }

        public byte[] GetModulus() {
            Parse();
            return nData.ToArray();
        }

        public byte[] GetPublicExponent() {
            Parse();
            return eData.ToArray();
        }

        /// <summary>
        /// The public parameters typed for the algorithm: RSAParameters, DSAParameters or
        /// ElGamalParameters. Other algorithms throw code 109.
        /// </summary>
        public object GetPublicKeyParameters() {
            Parse();
            switch (algorithm) {
            case RsaGeneral:
            case RsaEncrypt:
            case RsaSign:
                RSAParameters rsaParams = new RSAParameters();
                rsaParams.Modulus = nData.ToArray();
                rsaParams.Exponent = eData.ToArray();
                return rsaParams;
            case Dsa:
                DSAParameters dsaParams = new DSAParameters();
                dsaParams.P = pData.ToArray();
                dsaParams.Q = qData.ToArray();
                dsaParams.G = gData.ToArray();
                dsaParams.Y = yData.ToArray();
                return dsaParams;
            case ElGamal:
                ElGamalParameters elGamalParams = new ElGamalParameters();
                elGamalParams.Prime = pData.ToArray();
                elGamalParams.Generator = gData.ToArray();
                elGamalParams.PublicKey = yData.ToArray();
                return elGamalParams;
            default:
                throw new ConnectionException(109, "Unsupport public-key algorithms: " + PgpUtil.GetPublicKeyAlgorithmName(algorithm));
            }
        }

        /// <summary>
        /// Takes the public members of RSAParameters, DSAParameters or ElGamalParameters and sets
        /// the algorithm to match (RSA is stored as RsaGeneral unless an RSA code is already set).
        /// </summary>
        public virtual void SetKeyParameters(object parameters) {
            Parse();
            if (parameters is RSAParameters) {
                RSAParameters rsaParams = (RSAParameters)parameters;
                nData.Assign(rsaParams.Modulus, rsaParams.Modulus.Length);
                eData.Assign(rsaParams.Exponent, rsaParams.Exponent.Length);
                if (algorithm != RsaEncrypt && algorithm != RsaSign) {
                    algorithm = RsaGeneral;
                }
            } else if (parameters is DSAParameters) {
                DSAParameters dsaParams = (DSAParameters)parameters;
                pData.Assign(dsaParams.P, dsaParams.P.Length);
                qData.Assign(dsaParams.Q, dsaParams.Q.Length);
                gData.Assign(dsaParams.G, dsaParams.G.Length);
                yData.Assign(dsaParams.Y, dsaParams.Y.Length);
                algorithm = Dsa;
            } else if (parameters is ElGamalParameters) {
                ElGamalParameters elGamalParams = (ElGamalParameters)parameters;
                pData.Assign(elGamalParams.Prime, elGamalParams.Prime.Length);
                gData.Assign(elGamalParams.Generator, elGamalParams.Generator.Length);
                yData.Assign(elGamalParams.PublicKey, elGamalParams.PublicKey.Length);
                algorithm = ElGamal;
            } else {
                throw new ConnectionException(109, "Unsupport public-key algorithms: " + PgpUtil.GetPublicKeyAlgorithmName(algorithm));
            }
            BeginEncode();
        }

        /// <summary>
        /// The algorithm object holding this public key, for encrypting a session key or checking a
        /// signature: an RSA, DSA or ElGamal instance.
        /// </summary>
        public object CreatePublicKeyAlgorithm() {
            object parameters = GetPublicKeyParameters();
            if (parameters is RSAParameters) {
                RSA rsa = (RSA)CryptoHelper.CreateAsymmetricAlgorithm("RSA");
                rsa.ImportParameters((RSAParameters)parameters);
                return rsa;
            }
            if (parameters is DSAParameters) {
                DSA dsa = (DSA)CryptoHelper.CreateAsymmetricAlgorithm("DSA");
                dsa.ImportParameters((DSAParameters)parameters);
                return dsa;
            }
            ElGamalAlgorithm elGamal = (ElGamalAlgorithm)CryptoHelper.CreateAsymmetricAlgorithm("ElGamal");
            elGamal.ImportParameters((ElGamalParameters)parameters);
            return elGamal;
        }

        /// <summary>
        /// The fingerprint: for version 4 the SHA-1 of 0x99, the 2-byte body length and the public
        /// body; for version 3 the MD5 of the bytes of n and e.
        /// </summary>
        public void WriteFingerprint(TextBuffer2 output) {
            Parse();
            HashAlgorithm hash;
            TextBuffer2 data = new TextBuffer2();
            if (version == 4) {
                TextBuffer2 publicBody = new TextBuffer2();
                WritePublicBody(publicBody);
                data.Append(new byte[] { 0x99 }, 1);
                PgpPacket.WriteLength(data, publicBody.GetLength(), 2);
                data.Append(publicBody.ToArray(), publicBody.GetLength());
                hash = PgpUtil.CreateHashAlgorithm(2);
            } else {
                data.Append(nData.ToArray(), nData.GetLength());
                data.Append(eData.ToArray(), eData.GetLength());
                hash = PgpUtil.CreateHashAlgorithm(1);
            }
            PgpUtil.HashBlock(hash, data.ToArray(), data.GetLength());
            PgpUtil.AppendHashResult(hash, output);
        }

        /// <summary>
        /// The 8-byte key id: the low 64 bits of the fingerprint for version 4, of the modulus n
        /// for version 3.
        /// </summary>
        public void WriteKeyId(TextBuffer2 output) {
            Parse();
            TextBuffer2 source = new TextBuffer2();
            if (version == 4) {
                WriteFingerprint(source);
            } else {
                source.CopyFrom(nData);
            }
            if (source.GetLength() < 8) {
                throw new ConnectionException(105, PgpUtil.GetPacketErrorMessage(105));
            }
            output.Append(source.BytesFrom(source.GetLength() - 8), 8);
        }

        /// <summary>The offset where the secret fields of a secret-key packet begin.</summary>
        public virtual int GetChecksum() {
            return GetLength();
        }

        internal void WritePublicBody(TextBuffer2 output) {
            PgpPacket.WriteLength(output, version, 1);
            PgpPacket.WriteTimestamp(output, creationTime);
            if (version < 4) {
                PgpPacket.WriteLength(output, validDays, 2);
            }
            PgpPacket.WriteLength(output, algorithm, 1);
            switch (algorithm) {
            case RsaGeneral:
            case RsaEncrypt:
            case RsaSign:
                PgpPacket.WriteMpiSigned(output, nData.ToArray(), nData.GetLength());
                PgpPacket.WriteMpiSigned(output, eData.ToArray(), eData.GetLength());
                break;
            case Dsa:
                PgpPacket.WriteMpiSigned(output, pData.ToArray(), pData.GetLength());
                PgpPacket.WriteMpiSigned(output, qData.ToArray(), qData.GetLength());
                PgpPacket.WriteMpiSigned(output, gData.ToArray(), gData.GetLength());
                PgpPacket.WriteMpiSigned(output, yData.ToArray(), yData.GetLength());
                break;
            case ElGamal:
                PgpPacket.WriteMpiSigned(output, pData.ToArray(), pData.GetLength());
                PgpPacket.WriteMpiSigned(output, gData.ToArray(), gData.GetLength());
                PgpPacket.WriteMpiSigned(output, yData.ToArray(), yData.GetLength());
                break;
            default:
                output.Append(otherData.ToArray(), otherData.GetLength());
                break;
            }
        }

        protected internal override void WriteBody(TextBuffer2 output) {
            WritePublicBody(output);
        }

        protected internal override void ParseBody() {
            version = ReadLength(1);
            creationTime = ReadTimestamp();
            validDays = version < 4 ? ReadLength(2) : 0;
            algorithm = ReadLength(1);
            nData.Clear();
            eData.Clear();
            pData.Clear();
            qData.Clear();
            gData.Clear();
            yData.Clear();
            otherData.Clear();
            switch (algorithm) {
            case RsaGeneral:
            case RsaEncrypt:
            case RsaSign:
                WriteNew(nData);
                WriteNew(eData);
                break;
            case Dsa:
                WriteNew(pData);
                WriteNew(qData);
                WriteNew(gData);
                WriteNew(yData);
                break;
            case ElGamal:
                WriteNew(pData);
                WriteNew(gData);
                WriteNew(yData);
                break;
            default:
                // A secret-key packet of an unknown algorithm cannot be split, so the rest is kept
                // whole.
                ReadInto(otherData, -1);
                break;
            }
        }

        public override string ToString() {
            base.ToString();
            Builder.Append("\r\n\tversion: ");
            Builder.Append(GetVersion().ToString());
            Builder.Append("\r\n\tcreated: ");
            PgpUtil.AppendFormattedDate(GetCreationTime(), "dd-MMM-yyyy HH:mm:ss", Builder);
            Builder.Append("\r\n\tpublic-key algorithm: ");
            Builder.Append(PgpUtil.GetPublicKeyAlgorithmName(GetAlgorithm()));
            string ret = Builder.GetText();
            return ret;
        }
    }
}
