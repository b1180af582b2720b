/*
 * Configures a symmetric cipher with a 64-bit key, a 64-bit block and a 64-bit feedback size, CBC
 * mode and no padding, and builds DesEncryptor and DesDecryptor transforms from it. SetKey screens
 * every key against two fixed byte tables through ValidateKey before storing it, and GenerateKey
 * also goes through SetKey. The public static Is and Matches methods run the same table scans, so
 * a caller can test a key without setting it.
 */
using System.Security.Cryptography;

namespace XmlOpsu
{
    internal class DesWeakKeyBase : SymmetricCipherBase
    {
        public DesWeakKeyBase()
        {
            // KeySizes(64, 64, 0) allows exactly one size, 64 bits, for both the key and the
            // block.
            base.LegalKeySizesValue = new KeySizes[]
            {
                new KeySizes(64, 64, 0)
            };
            base.LegalBlockSizesValue = new KeySizes[]
            {
                new KeySizes(64, 64, 0)
            };
            base.BlockSizeValue = 64;
            base.FeedbackSizeValue = 64;
            // These sizes are in bits. GenerateKey divides KeySizeValue by 8, so it requests 64 /
            // 8 = 8 bytes.
            base.KeySizeValue = 64;
            base.ModeValue = CipherMode.CBC;
            base.PaddingValue = PaddingMode.None;
        }
        /// <summary>
        /// The transform receives the mode and padding current at the moment it is created.
        /// Changing Mode or Padding afterwards affects only transforms created later.
        /// </summary>
        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            ICryptoTransform result = new DesDecryptor(rgbKey, rgbIV, base.ModeValue, base.PaddingValue);
            return result;
        }
        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            ICryptoTransform result = new DesEncryptor(rgbKey, rgbIV, base.ModeValue, base.PaddingValue);
            return result;
        }
        public override void GenerateKey()
        {
            // The 8 bytes are handed to SetKey. If they match a row of either table, GenerateKey
            // throws CryptographicException instead of drawing again.
            this.SetKey(ByteFiller.GetRandomBytes(base.KeySizeValue / 8));
        }
        /// <summary>
        /// The IV length is BlockSizeValue / 8, which is 8 bytes, equal to the block size.
        /// </summary>
        public override void GenerateIV()
        {
            this.SetIV(ByteFiller.GetRandomBytes(base.BlockSizeValue / 8));
        }
        /// <summary>
        /// The check runs before base.SetKey, so a rejected key never replaces the one already
        /// stored.
        /// </summary>
        public override void SetKey(byte[] key)
        {
            DesWeakKeyBase.ValidateKey(key, 0);
            base.SetKey(key);
        }
        /// <summary>
        /// The weak table is checked first, then the semi-weak table. A key present in both tables
        /// is therefore reported with the weak-key message.
        /// </summary>
        protected static void ValidateKey(byte[] key, int offset)
        {
            bool matches = DesWeakKeyBase.MatchesWeakKey(key, 0);
            if (matches)
            {
                throw new CryptographicException("Attempt to set key with weak key");
            }
            matches = DesWeakKeyBase.MatchesSemiWeakKey(key, 0);
            if (matches)
            {
                throw new CryptographicException("Attempt to set key with semi weak key");
            }
        }
        public static bool IsSemiWeakKey(byte[] key)
        {
            bool result = DesWeakKeyBase.MatchesSemiWeakKey(key, 0);
            return result;
        }
        /// <summary>
        /// Each row is scanned in turn. The inner loop stops at the first differing byte, and j
        /// reaching 8 means all eight bytes matched. For example, a key that agrees with a row on
        /// bytes 0 to 6 but differs at byte 7 leaves j at 7, so that row fails and the scan moves
        /// on. Only key[offset] to key[offset+7] are compared.
        /// </summary>
        public static bool MatchesSemiWeakKey(byte[] key, int offset)
        {
            int i = 0;
            int j;
            for (; i < DesWeakKeyBase.SemiWeakKeys.Length; i++)
            {
                for (j = 0; j < 8; j++)
                {
                    // Bytes are read only until a difference is found. A key with fewer than
                    // offset + 8 bytes therefore raises IndexOutOfRangeException only when some
                    // row matches it all the way to the end of the array.
                    bool differs = DesWeakKeyBase.SemiWeakKeys[i][j] != key[j + offset];
                    if (differs)
                    {
                        break;
                    }
                }
                bool found = j == 8;
                if (found)
                {
                    bool result = true;
                    return result;
                }
            }
            bool result2 = false;
            return result2;
        }
        public static bool IsWeakKey(byte[] key)
        {
            bool result = DesWeakKeyBase.MatchesWeakKey(key, 0);
            return result;
        }
        /// <summary>
        /// This is the same scan as MatchesSemiWeakKey, run over WeakKeys. It returns true on the
        /// first full eight-byte match, and false once every row has been tried.
        /// </summary>
        public static bool MatchesWeakKey(byte[] key, int offset)
        {
            int i = 0;
            int j;
            for (; i < DesWeakKeyBase.WeakKeys.Length; i++)
            {
                for (j = 0; j < 8; j++)
                {
                    bool differs = DesWeakKeyBase.WeakKeys[i][j] != key[j + offset];
                    if (differs)
                    {
                        break;
                    }
                }
                bool found = j == 8;
                if (found)
                {
                    bool result = true;
                    return result;
                }
            }
            bool result2 = false;
            return result2;
        }
        /// <summary>
        /// There are twelve rows of eight bytes. Each row is compared byte by byte, in order, with
        /// key[offset] to key[offset+7].
        /// </summary>
        private static byte[][] WeakKeys = new byte[][]
        {
            new byte[]
            {
                31,
                31,
                31,
                31,
                14,
                14,
                14,
                14
            },
            new byte[]
            {
                224,
                224,
                224,
                224,
                240,
                240,
                240,
                240
            },
            new byte[]
            {
                0,
                30,
                0,
                30,
                0,
                14,
                0,
                14
            },
            new byte[]
            {
                30,
                0,
                30,
                0,
                14,
                0,
                14,
                0
            },
            new byte[]
            {
                224,
                0,
                224,
                0,
                240,
                0,
                240,
                0
            },
            new byte[]
            {
                254,
                1,
                254,
                1,
                254,
                1,
                254,
                1
            },
            new byte[]
            {
                1,
                254,
                1,
                254,
                1,
                254,
                1,
                254
            },
            new byte[]
            {
                254,
                31,
                254,
                31,
                254,
                14,
                254,
                14
            },
            new byte[]
            {
                31,
                254,
                31,
                254,
                14,
                254,
                14,
                254
            },
            new byte[]
            {
                254,
                224,
                254,
                224,
                254,
                240,
                254,
                240
            },
            new byte[]
            {
                224,
                254,
                224,
                254,
                240,
                254,
                240,
                254
            },
            new byte[]
            {
                254,
                254,
                254,
                254,
                254,
                254,
                254,
                254
            }
        };
        /// <summary>
        /// There are thirteen rows of eight bytes, scanned the same way. Some rows are identical to
        /// rows in WeakKeys, which is why the check order in ValidateKey decides which message is
        /// thrown.
        /// </summary>
        private static byte[][] SemiWeakKeys = new byte[][]
        {
            new byte[]
            {
                1,
                1,
                1,
                1,
                1,
                1,
                1,
                1
            },
            new byte[]
            {
                254,
                254,
                254,
                254,
                254,
                254,
                254,
                254
            },
            new byte[]
            {
                31,
                31,
                31,
                31,
                14,
                14,
                14,
                14
            },
            new byte[]
            {
                224,
                224,
                224,
                224,
                240,
                240,
                240,
                240
            },
            new byte[]
            {
                0,
                30,
                0,
                30,
                0,
                14,
                0,
                14
            },
            new byte[]
            {
                30,
                0,
                30,
                0,
                14,
                0,
                14,
                0
            },
            new byte[]
            {
                224,
                0,
                224,
                0,
                240,
                0,
                240,
                0
            },
            new byte[]
            {
                254,
                1,
                254,
                1,
                254,
                1,
                254,
                1
            },
            new byte[]
            {
                1,
                254,
                1,
                254,
                1,
                254,
                1,
                254
            },
            new byte[]
            {
                254,
                31,
                254,
                31,
                254,
                14,
                254,
                14
            },
            new byte[]
            {
                31,
                254,
                31,
                254,
                14,
                254,
                14,
                254
            },
            new byte[]
            {
                254,
                224,
                254,
                224,
                254,
                240,
                254,
                240
            },
            new byte[]
            {
                224,
                254,
                224,
                254,
                240,
                254,
                240,
                254
            }
        };
    }
}
