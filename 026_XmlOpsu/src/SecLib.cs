/*
 * Block transforms for AES, DES, triple DES and one further single-key cipher, each built on an
 * alternate transform base with a given block size, IV, cipher mode and padding. Each constructor
 * expands the key once into schedule arrays, and the base calls the overridden TransformBlock
 * method to process the current block in _left in place. The Ecb classes always run the cipher
 * forward. The modal classes run it forward in CFB and OFB, where the forward cipher serves both
 * directions, and in reverse in every other mode.
 */
using System.Security.Cryptography;

/// <summary>
/// Works on 16-byte blocks; ExpandKey fills two schedule arrays, and only the one matching the
/// block operation used for this mode is kept.
/// </summary>
internal class Rijndael128Transform : AlternateDecryptTransformBase
{

    uint[] roundKeys; // this one 64
    int rounds;
    internal Rijndael128Transform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
        : base(iv, 16, 16, mode, padding)
    {
        roundKeys = new uint[64];
        // The initial 10 rounds are replaced by the count ExpandKey returns, which depends on the
        // key length.
        rounds = 10;
        if (base.Mode == CipherMode.CFB || base.Mode == CipherMode.OFB)
        { rounds = AlternateAesCore.ExpandKey(key, roundKeys, new uint[64]); }
        else { rounds = AlternateAesCore.ExpandKey(key, new uint[64], roundKeys); }
        _encrypting = true;
        _decrypting = true;
    }
    protected override void TransformBlock7()
    {
        if (base.Mode == CipherMode.CFB || base.Mode == CipherMode.OFB)
        { AlternateAesCore.EncryptBlock(_left, roundKeys, rounds); }
        else { AlternateAesCore.DecryptBlock(_left, roundKeys, rounds); }
    }
}

/// <summary>
/// Every block is passed through the forward DES operation using 32 subkey words expanded from the
/// first 8 key bytes.
/// </summary>
internal class DesEcbTransform : AlternateEncryptTransformBase
{

    uint[] subKeys; // this one 32
    internal DesEcbTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
        : base(iv, 8, 8, mode, padding)
    {
        subKeys = new uint[32];
        DesCore2.ExpandKey(key, 0, subKeys);
        _encrypting = true;
        _decrypting = true;
    }
    protected override void TransformBlock4()
    {
        DesCore2.EncryptBlock(_left, subKeys);
    }
}

/// <summary>
/// The forward DES operation is used in CFB and OFB and the reverse one in every other mode, both
/// with the same subkey array.
/// </summary>
internal class DesModalTransform : AlternateDecryptTransformBase
{

    uint[] modalSubKeys; // this one 32
    internal DesModalTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
        : base(iv, 8, 8, mode, padding)
    {
        modalSubKeys = new uint[32];
        DesCore2.ExpandKey(key, 0, modalSubKeys);
        _encrypting = true;
        _decrypting = true;
    }
    protected override void TransformBlock5()
    {
        if (base.Mode == CipherMode.CFB || base.Mode == CipherMode.OFB)
        { DesCore2.EncryptBlock(_left, modalSubKeys); }
        else { DesCore2.DecryptBlock(_left, modalSubKeys); }
    }
}

/// <summary>
/// Every block goes through the forward operation of SingleKeyCipher, using the schedule created
/// once from the key.
/// </summary>
internal class SingleKeyEcbTransform : AlternateEncryptTransformBase
{

    uint[] singleKeySchedule;
    internal SingleKeyEcbTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
        : base(iv, 8, 8, mode, padding)
    {
        singleKeySchedule = SingleKeyCipher.CreateKeySchedule(key);
        _encrypting = true;
        _decrypting = true;
    }
    protected override void TransformBlock6()
    {
        SingleKeyCipher.EncryptBlock(_left, singleKeySchedule);
    }
}

/// <summary>
/// One key schedule serves both directions; only the per-block operation changes with the mode.
/// </summary>
internal class SingleKeyModalTransform : AlternateDecryptTransformBase
{

    uint[] modalKeySchedule;
    internal SingleKeyModalTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
        : base(iv, 8, 8, mode, padding)
    {

        if (base.Mode == CipherMode.CFB || base.Mode == CipherMode.OFB)
        { modalKeySchedule = SingleKeyCipher.CreateKeySchedule(key); }
        else { modalKeySchedule = SingleKeyCipher.CreateKeySchedule(key); }
        _encrypting = true;
        _decrypting = true;
    }
    protected override void TransformBlock3()
    {
        if (base.Mode == CipherMode.CFB || base.Mode == CipherMode.OFB)
        { SingleKeyCipher.EncryptBlock(_left, modalKeySchedule); }
        else { SingleKeyCipher.DecryptBlock(_left, modalKeySchedule); }
    }
}

internal class TripleDesEcbTransform : AlternateEncryptTransformBase
{

    uint[] key1Schedule; // this one 32
    uint[] key2Schedule; // this one 32
    uint[] key3Schedule; // this one 32
    /// <summary>
    /// A 24-byte key yields three independent schedules from byte offsets 0, 8 and 16; any other
    /// length reuses the first schedule as the third, so a 16-byte key gives the two-key form.
    /// </summary>
    internal TripleDesEcbTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
        : base(iv, 8, 8, mode, padding)
    {
        key1Schedule = new uint[32];
        key2Schedule = new uint[32];
        key3Schedule = new uint[32];
        DesCore2.ExpandKey(key, 0, key1Schedule);
        DesCore2.ExpandKey(key, 8, key2Schedule);
        if (key.Length == 24)
        {
            key3Schedule = new uint[32];
            DesCore2.ExpandKey(key, 16, key3Schedule);
        }
        else
        {
            key3Schedule = key1Schedule;
        }
        _encrypting = true;
        _decrypting = true;
    }
    protected override void TransformBlock2()
    {
        TripleDesCore.EncryptBlock(_left, key1Schedule, key2Schedule, key3Schedule);
    }
}

internal class TripleDesModalTransform : AlternateDecryptTransformBase
{

    uint[] modalKey1Schedule; // this one 32
    uint[] modalKey2Schedule; // this one 32
    uint[] modalKey3Schedule; // this one 32
    /// <summary>
    /// Key schedules are derived as in the Ecb variant; TransformBlock8 picks forward or reverse
    /// triple DES by mode.
    /// </summary>
    internal TripleDesModalTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
        : base(iv, 8, 8, mode, padding)
    {

        modalKey1Schedule = new uint[32];
        modalKey2Schedule = new uint[32];
        modalKey3Schedule = new uint[32];
        DesCore2.ExpandKey(key, 0, modalKey1Schedule);
        DesCore2.ExpandKey(key, 8, modalKey2Schedule);
        if (key.Length == 24)
        {
            modalKey3Schedule = new uint[32];
            DesCore2.ExpandKey(key, 16, modalKey3Schedule);
        }
        else
        {
            modalKey3Schedule = modalKey1Schedule;
        }
        _encrypting = true;
        _decrypting = true;
    }
    protected override void TransformBlock8()
    {
        if (base.Mode == CipherMode.CFB || base.Mode == CipherMode.OFB)
        { TripleDesCore.EncryptBlock(_left, modalKey1Schedule, modalKey2Schedule, modalKey3Schedule); }
        else { TripleDesCore.DecryptBlock(_left, modalKey1Schedule, modalKey2Schedule, modalKey3Schedule); }
    }
}
