using System;
using System.Collections;
using System.Reflection;
using System.Security.Cryptography;

namespace ZipOpsc {

/**
* Looks up crypto algorithms on a configured provider by calling its methods by name.
*/
internal sealed class ReflectionCryptoConfig
    : QuadeRix.CryptoProvider
{
    private readonly object cryptoAPIInstance;
    private string name;

    /// <summary>
    /// Builds the method name that is looked up: if the first character fails the ClassifyChars
    /// test, it is swapped for the character DecodeCharacter returns and the rest of the name is
    /// kept, otherwise the name comes back unchanged.
    /// </summary>
    private static string NormalizeMethodName(string methodName)
    {
        char first = XteaEncryptor.GetCharAt<string>(methodName, 0, 88, 18);

        if (!FenreNix.CompressionInputStream.ClassifyChars(first, 'ŏ', 344))
        {
            methodName = string.Concat((object)DsaSignerBase.DecodeCharacter(first, 'ǭ', 452), (object)methodName.Substring(1));
        }

        return methodName;
    }

    /// <summary>
    /// Calls a public method on the provider object by name, matching on the runtime types of the
    /// arguments, and returns whatever it returns.
    /// </summary>
    private static object CallMethod(object target, string methodName, object[] args)
    {
        Type[] types;
        object result;

        try
        {
            methodName = NormalizeMethodName(methodName);
            types = new Type[0];

            // A null argument array leaves the type list empty, so only a parameterless overload
            // can match and the call passes no arguments.
            if (args != null)
            {
                types = new Type[args.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    types[i] = HmacSha224.GetObjectType<object>(args[i], 596, 621);
                }
            }

            Type targetType = HmacSha224.GetObjectType<object>(target, 901, 956) as Type;
            MethodInfo method = PpmdDecoder.FindMethod<string, Type>(targetType, methodName, types, 957, '΄') as MethodInfo;

            result = FileSink.Invoke<MethodBase, object>(method, target, args, 369, 326);
        }
        catch
        {
            // Every failure becomes this one CryptographicException, whether the lookup found
            // nothing, a type did not match or the called method threw. The name shown is the one
            // after normalization, unless normalization itself failed. Callers that fall back on
            // CryptographicException therefore do so on any failure.
            throw new CryptographicException("Could not call method \"" + methodName + "\": method does not exist.");
        }

        return result;
    }

    /// <summary>
    /// Calls a factory method that takes one string, such as the algorithm name, and rewraps any
    /// failure with the kind and the requested name. The message from CallMethod is added at the
    /// end.
    /// </summary>
    private static object CreateInstance(object target, string methodName, string argument, string kind)
    {
        try
        {
            return CallMethod(target, methodName, new object[] { argument });
        }
        catch (Exception e)
        {
            throw new CryptographicException(BlockMath.Concat(new string[] {
                "Could not create instance of ", kind, " \"", argument, "\": ", ZipException.GetMessage(e)
                }, 353, 'ń'));
        }
    }

    public ReflectionCryptoConfig(string n)
    {
        name = "";
        cryptoAPIInstance = null;
        // The provider object is built from the type that n resolves to, and every later lookup
        // calls methods on it. The name is stored only after that succeeds, so GetProviderName
        // never reports a provider that failed to load.
        cryptoAPIInstance = QuadeRix.CryptoProvider.CreateInstance(QuadeRix.XmlDecryptionHandler.ResolveType<string>(n, 130, 172));
        name = n;
    }

    public override string GetProviderName()
    {
        return name;
    }

    public override IList GetAsymmetricNames()
    {
        return (IList)CallMethod(cryptoAPIInstance, "getAsymmetricAlgorithms", null);
    }

    public override IList GetHashNames()
    {
        return (IList)CallMethod(cryptoAPIInstance, "getHashAlgorithms", null);
    }

    /// <summary>
    /// If the provider has no separate TLS list, or the call fails, the general hash list is
    /// returned instead.
    /// </summary>
    public override IList GetTlsHashNames()
    {
        try
        {
            return (IList)CallMethod(cryptoAPIInstance, "getTLSHashAlgorithms", null);
        }
        catch (CryptographicException)
        {
            return GetHashNames();
        }
    }

    public override IList GetKeyedHashNames()
    {
        return (IList)CallMethod(cryptoAPIInstance, "getKeyedHashAlgorithms", null);
    }

    public override IList GetRandomGeneratorNames()
    {
        return (IList)CallMethod(cryptoAPIInstance, "getRandomNumberGenerators", null);
    }

    public override IList GetSymmetricNames()
    {
        return (IList)CallMethod(cryptoAPIInstance, "getSymmetricAlgorithms", null);
    }

    public override AsymmetricAlgorithm CreateAsymmetricAlgorithm(string k)
    {
        return (AsymmetricAlgorithm)CreateInstance(cryptoAPIInstance, "getAsymmetricAlgorithm", k, "symmetric algorithm");
    }

    public override HashAlgorithm CreateHashAlgorithm(string h)
    {
        return (HashAlgorithm)CreateInstance(cryptoAPIInstance, "getHashAlgorithm", h, "hash algorithm");
    }

    /// <summary>
    /// Falls back to the general hash factory with the same name on any CryptographicException, and
    /// CreateInstance turns every failure into one. So a provider without a TLS factory still
    /// serves TLS hashes.
    /// </summary>
    public override HashAlgorithm CreateTlsHashAlgorithm(string c)
    {
        try
        {
            return (HashAlgorithm)CreateInstance(cryptoAPIInstance, "getTLSHashAlgorithm", c, "tls hash algorithm");
        }
        catch (CryptographicException)
        {
            return CreateHashAlgorithm(c);
        }
    }

    public override KeyedHashAlgorithm CreateKeyedHashAlgorithm(string k)
    {
        return (KeyedHashAlgorithm)CreateInstance(cryptoAPIInstance, "getKeyedHashAlgorithm", k, "keyed hash algorithm");
    }

    public override RandomNumberGenerator CreateRandomGenerator(string i)
    {
        return (RandomNumberGenerator)CreateInstance(cryptoAPIInstance, "getRandomNumberGenerator", i, "random number generator");
    }

    public override SymmetricAlgorithm CreateSymmetricAlgorithm(string c)
    {
        return (SymmetricAlgorithm)CreateInstance(cryptoAPIInstance, "getSymmetricAlgorithm", c, "symmetric algorithm");
    }
}

/**
* DES symmetric algorithm.
*/
internal class DesAlgorithm
    : SymmetricAlgorithmBase
{
    /// <summary>
    /// Rows of 8 bytes that IsWeakKey compares against.
    /// </summary>
    private static readonly byte[][] WeakKeys;

    /// <summary>
    /// Rows of 8 bytes that IsSemiWeakKey compares against.
    /// </summary>
    private static readonly byte[][] SemiWeakKeys;
    public DesAlgorithm()
    {
        // Key and block are both fixed at 64 bits, so KeySizes(64, 64, 0) allows that one size.
        // The defaults are CBC with no padding, so input must be a multiple of 8 bytes unless the
        // caller changes the padding.
        LegalKeySizesValue = new KeySizes[] { new KeySizes(64, 64, 0) };
        LegalBlockSizesValue = new KeySizes[] { new KeySizes(64, 64, 0) };
        BlockSizeValue = 64;
        FeedbackSizeValue = 64;
        KeySizeValue = 64;
        ModeValue = CipherMode.CBC;
        PaddingValue = PaddingMode.None;
    }

    /// <summary>
    /// The transform takes the mode and padding set at the time of the call. Changing them later
    /// does not affect a transform that already exists.
    /// </summary>
    public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
    {
        return new DesDecryptor(
            key, iv, ModeValue, PaddingValue);
    }

    public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
    {
        return new DesEncryptor(
            key, iv, ModeValue, PaddingValue);
    }

    public override void GenerateKey()
    {
        // 64 / 8 = 8 random bytes. The key goes through WriteKey, so a random weak or semi-weak key
        // throws rather than being redrawn.
        WriteKey(FenreNix.CryptoHelper.GetRandomBytes(KeySizeValue / 8));
    }

    public override void GenerateIV()
    {
        // The IV is one block: 64 / 8 = 8 bytes.
        WriteIV(FenreNix.CryptoHelper.GetRandomBytes(BlockSizeValue / 8));
    }

    public override void WriteKey(
        byte[] rgbKey)
    {
        // Only the 8 bytes at offset 0 are checked. A key that matches a table row throws before
        // the base class stores it.
        CheckKeyNotWeak(rgbKey, 0);
        base.WriteKey(rgbKey);
    }

    protected static void CheckKeyNotWeak(
        byte[]  key,
        int     keyoff)
    {
        if (IsWeakKey(key, keyoff) || IsSemiWeakKey(key, keyoff))
            throw new CryptographicException("Invalid key: too weak.");
    }

    /// <summary>
    /// Compares the 8 bytes from keyoff with each row and returns true on the first row where all 8
    /// are equal. Matching is exact byte equality, so a key that differs from a row in any bit does
    /// not match it. The key needs at least keyoff + 8 bytes, or indexing throws
    /// IndexOutOfRangeException.
    /// </summary>
    public static bool IsWeakKey(
        byte[]  key,
        int     keyoff)
    {
        for (int index = 0; index < WeakKeys.Length; index++)
        {
            int kIndex = 0;
            while (kIndex < 8)
            {
                if (WeakKeys[index][kIndex] != key[kIndex + keyoff])
                {
                    break;
                }
                kIndex++;
            }
            if (kIndex == 8)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Same exact 8-byte match as IsWeakKey, but against the semi-weak table.
    /// </summary>
    public static bool IsSemiWeakKey(
        byte[]  key,
        int     keyoff)
    {
        for (int index = 0; index < SemiWeakKeys.Length; index++)
        {
            int kIndex = 0;
            while (kIndex < 8)
            {
                if (SemiWeakKeys[index][kIndex] != key[kIndex + keyoff])
                {
                    break;
                }
                kIndex++;
            }
            if (kIndex == 8)
            {
                return true;
            }
        }

        return false;
    }

    static DesAlgorithm()
    {
        // Four rows of 8 bytes. The static constructor fills both tables before any static check
        // or instance can use them.
        WeakKeys = new byte[][] {
            new byte[]{ 1, 1, 1, 1, 1, 1, 1, 1 },
            new byte[]{ 254, 254, 254, 254, 254, 254, 254, 254 },
            new byte[]{ 31, 31, 31, 31, 14, 14, 14, 14 },
            new byte[]{ 224, 224, 224, 224, 241, 241, 241, 241 }
        };

        // Twelve rows of 8 bytes, scanned in order until one matches.
        SemiWeakKeys = new byte[][] {
            new byte[]{ 1, 254, 1, 254, 1, 254, 1, 254 },
            new byte[]{ 254, 1, 254, 1, 254, 1, 254, 1 },
            new byte[]{ 31, 224, 31, 224, 14, 241, 14, 241 },
            new byte[]{ 224, 31, 224, 31, 241, 14, 241, 14 },
            new byte[]{ 1, 224, 1, 224, 1, 241, 1, 241 },
            new byte[]{ 224, 1, 224, 1, 241, 1, 241, 1 },
            new byte[]{ 31, 254, 31, 254, 14, 254, 14, 254 },
            new byte[]{ 254, 31, 254, 31, 254, 14, 254, 14 },
            new byte[]{ 1, 31, 1, 31, 1, 14, 1, 14 },
            new byte[]{ 31, 1, 31, 1, 14, 1, 14, 1 },
            new byte[]{ 224, 254, 224, 254, 241, 254, 241, 254 },
            new byte[]{ 254, 224, 254, 224, 254, 241, 254, 241 }
        };
    }
}

/**
* DES encryptor.
*/
internal sealed class DesEncryptor
    : BlockCipherEncryptorBase
{
    internal DesEncryptor(
        byte[]              key,
        byte[]              iv,
        CipherMode          mode,
        PaddingMode         padding)
        : base(iv, 8, 8, mode, padding)
    {
        // A 32-word schedule that DesCore builds from the key bytes starting at offset 0.
        workingKey1 = new uint[32];
        DesCore.GenerateWorkingKey(key, 0, workingKey1);

        IsEncryption = true;
        isBlockAtATime = true;
    }

    /// <summary>
    /// Runs once per 8-byte block on the base class's cipherText buffer, using the schedule built
    /// in the constructor.
    /// </summary>
    protected override void ProcessBlock()
    {
        DesCore.EncryptBlock(cipherText, workingKey1);
    }
}

/**
* DES decryptor.
*/
internal sealed class DesDecryptor
    : AssemblyLoader
{
    /// <summary>
    /// Holds the 32-word schedule, built from the key the same way DesEncryptor builds its own.
    /// </summary>
    private ConfigPropertyReader.DesKeyState keyState;

    /// <summary>
    /// Casts info to SerializationInfo and name to string, then stores value under that name.
    /// Arguments of other types throw InvalidCastException.
    /// </summary>
    internal static void F<T0, T1>(T0 info, T1 name, int value, int key1, int key2) where T0 : class where T1 : class
    {
        ((System.Runtime.Serialization.SerializationInfo)(object)info).AddValue((string)(object)name, value);
    }

    internal DesDecryptor(
        byte[]              key,
        byte[]              iv,
        CipherMode          mode,
        PaddingMode         padding)
        : base(iv, 8, 8, mode, padding)
    {
        keyState = new ConfigPropertyReader.DesKeyState();
        keyState.Words = new uint[32];
        DesCore.GenerateWorkingKey(key, 0, keyState.Words);

        IsEncryption = true;

        isBlockAtATime = true;
    }

    /// <summary>
    /// CFB and OFB make their keystream by encrypting the feedback block, so decryption in those
    /// modes still needs the forward cipher. Other modes, such as CBC, invert the block with
    /// DecryptBlock.
    /// </summary>
    protected override void ProcessRounds()
    {
        if (cipherMode == CipherMode.CFB ||
            cipherMode == CipherMode.OFB)
        {
            DesCore.EncryptBlock(cipherText, keyState.Words);
        }
        else
        {
            DesCore.DecryptBlock(cipherText, keyState.Words);
        }
    }
}
}
