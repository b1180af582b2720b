/*
 * Performs an elliptic-curve Diffie-Hellman exchange behind the DiffieHellman interface, keeping
 * the local key in Arithmetic and the peer's curve and public point in peerKey. SetCurveId or
 * SetCurveFromTlsId must run first, because they create peerKey, and GenerateKeyPair and
 * SetPublicPoint both read or write it. GenerateExponent then builds a local key pair on the
 * peer's curve. SetSecondValueBytes stores the peer's encoded point. GetSharedSecretRaw combines
 * the local seed with peerKey, and the padded and normalized variants return that same array
 * unchanged.
 */
namespace SmtpOpsu
{
    internal sealed class EcdhKeyExchange : DiffieHellman
    {
    	/// <summary>
    	/// Reads four bytes starting at index in the machine's byte order; c and d do not affect
    	/// the result.
    	/// </summary>
    	internal static uint ReadUInt32Value(byte[] a, int index, int c, char d) { return System.BitConverter.ToUInt32(a, index); }

        /// <summary>
        /// Stays null until SetCurveId creates it; its generator and modulus fields carry the peer
        /// point's x and y coordinates.
        /// </summary>
        private KeyData peerKey;

        public override byte[] GetFirstValueBytes()
        {
            // Encodes the local public point from Arithmetic's generator and modulus fields, so a
            // key pair must already be set.
            System.Array word = EcCurveTable.EncodePoint(false, Arithmetic.generator, Arithmetic.modulus);
            return (byte[]) (System.Object) word;
        }

        public override byte[] GetSharedSecretPadded()
        {
            System.Array word = GetSharedSecretRaw();
            return word as System.Byte[];
        }

        public override void SetFirstValue(BigNum value)
        {
        }

        public override void SetSecondValue(BigNum value)
        {
        }

        public override void ComputeSharedSecret()
        {
        }

        public override void GenerateExponent(int value)
        {
            GenerateKeyPair();
        }

        public override byte[] GetSharedSecretRaw()
        {
            System.Object recstr;
            if (Arithmetic == null)
            {
                throw new System.Security.Cryptography.CryptographicException("Private key is missing. Should not happen.");
            }

            // Both keys must name the same curve id, which holds when GenerateKeyPair took its
            // curve from peerKey.version.
            if (Arithmetic.version != peerKey.version)
            {
                throw new System.Security.Cryptography.CryptographicException("Not on the same curve. Should not happen.");
            }

            // Only the local seed is passed, paired with the whole peer key.
            recstr = EcCurveTable.ComputeSharedSecret(Arithmetic.seed, peerKey, false);
            return (byte[]) recstr;
        }

        public override byte[] GetSharedSecretNormalized()
        {
            System.Array valstr = GetSharedSecretRaw();
            return (byte[]) (System.Object) valstr;
        }

        public void GenerateKeyPair()
        {
            // The created algorithm is cast to EcCurveTable; a different type makes the cast throw
            // InvalidCastException.
            DsaAlgorithmBase algorithm = (EcCurveTable) (System.Object) ArrayZeroer.CreateAsymmetricAlgorithm("ecdh");

            ((algorithm as EcCurveTable)).ResetKeyPair(false);
            ((algorithm as EcCurveTable)).SelectCurve(peerKey.version);
            // The new pair replaces any key stored earlier, including one given through
            // SetKeyPair.
            Arithmetic = ((EcCurveTable) algorithm).ExportKeyData(true);
        }

        public void SetKeyPair(KeyData keyEx)
        {
            Arithmetic = keyEx;
        }

        public override void SetSecondValueBytes(byte[] clientKE)
        {
            // Takes the leading byte as a prefix and splits the rest evenly. A 65-byte point gives
            // (65 - 1) / 2 = 32 bytes for each coordinate.
            System.Int32 int2 = (clientKE.Length - 1) / 2;
            System.Byte[] array;
            System.Byte[] list;
            array = new System.Byte[int2];
            list = new System.Byte[int2];
            EcCurveTable.SplitPoint(clientKE, ref array, ref list);
            // Throws NullReferenceException if no curve was set, because SetPublicPoint writes
            // into peerKey.
            SetPublicPoint(array, list);
        }

        public void SetPublicPoint(byte[] x, byte[] y)
        {
            peerKey.generator = x;
            peerKey.modulus = y;
            // A null x gives a KeySize of 0; otherwise KeySize is the x length in bytes.
            KeySize = (x == null) ? 0 : x.Length;
        }

        public void SetCurveId(int curveID)
        {
            // Keeps an existing peerKey, so a point stored earlier survives a curve change.
            if (peerKey == null)
            {
                peerKey = new KeyData();
            }

            peerKey.version = curveID;
        }

        public void SetCurveFromTlsId(int curveID, bool isPeer)
        {
            // Converts the argument before storing it. For example, 23 is stored as 0, and
            // CreateInitiator maps 0 back to 23.
            System.Int32 key = ToTlsCurveId(curveID);
            SetCurveId(key);
            if (isPeer)
            {
                // Records the unconverted argument, not the stored id.
                RequestedKeyBits = curveID;
            }
        }

        public int CreateInitiator()
        {
            // Reverses the conversion in SetCurveFromTlsId. Both 65281 and 65282 were stored as
            // 80, and 80 returns 65281.
            System.Int32 val = ToInternalCurveId(peerKey.version);
            return val;
        }

        public static System.Int32 ToInternalCurveId(System.Int32 eccId)
        {
            // Maps 19–32 to 1–14, 7–14 to 15–22, 0–2 to 23–25 and 80 to 65281; any other id
            // throws.
            switch (eccId)
            {
                case 19:
                    return 1;

                case 20:
                    return 2;

                case 21:
                    return 3;

                case 22:
                    return 4;

                case 23:
                    return 5;

                case 24:
                    return 6;

                case 25:
                    return 7;

                case 26:
                    return 8;

                case 27:
                    return 9;

                case 28:
                    return 10;

                case 29:
                    return 11;

                case 30:
                    return 12;

                case 31:
                    return 13;

                case 32:
                    return 14;

                case 7:
                    return 15;

                case 8:
                    return 16;

                case 9:
                    return 17;

                case 10:
                    return 18;

                case 11:
                    return 19;

                case 12:
                    return 20;

                case 13:
                    return 21;

                case 14:
                    return 22;

                case 0:
                    return 23;

                case 1:
                    return 24;

                case 2:
                    return 25;

                case 80:
                    return 65281;

                default:
                    throw new SmtpException("Unknown ECC curve id.");
            }
        }

        public static System.Int32 ToTlsCurveId(System.Int32 tlsId)
        {
            // Inverse of ToInternalCurveId over the same ranges, with an unlisted id throwing
            // SmtpException.
            switch (tlsId)
            {
                case 1:
                    return 19;

                case 2:
                    return 20;

                case 3:
                    return 21;

                case 4:
                    return 22;

                case 5:
                    return 23;

                case 6:
                    return 24;

                case 7:
                    return 25;

                case 8:
                    return 26;

                case 9:
                    return 27;

                case 10:
                    return 28;

                case 11:
                    return 29;

                case 12:
                    return 30;

                case 13:
                    return 31;

                case 14:
                    return 32;

                case 15:
                    return 7;

                case 16:
                    return 8;

                case 17:
                    return 9;

                case 18:
                    return 10;

                case 19:
                    return 11;

                case 20:
                    return 12;

                case 21:
                    return 13;

                case 22:
                    return 14;

                case 23:
                    return 0;

                case 24:
                    return 1;

                case 25:
                    return 2;

                case 65281:
                    return 80;

                // Shares 80 with 65281, so this pair does not map back one to one.
                case 65282:
                    return 80;

                default:
                    throw new SmtpException("Unknown TLS ECC curve id.");
            }
        }

        public EcdhKeyExchange()
        {
            // Both keys start empty, so GetSharedSecretRaw throws until a key pair has been set.
            Arithmetic = null;
            peerKey = null;
        }
    }
}
