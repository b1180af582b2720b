/*
 * Encrypts or decrypts a byte array in place as one block of big-endian 32-bit words, using a
 * four-word key that LoadKeyWords builds. Both Encrypt and Decrypt unpack the bytes with ToUInt32,
 * mix the word array over several rounds and write it back with WriteUInt32. Decrypt undoes
 * Encrypt only with the same key words and the same data length.
 */
using System;
using System.Collections;

namespace ZipOpsc
{
#region Class TEA

/// <summary>
/// Block cipher based on the corrected block TEA algorithm.
/// </summary>
internal sealed class BlockCipher : XteaAlgorithm
{
/// <summary>
/// Convert 4 big-endian bytes to an unsigned integer.
/// </summary>
/// <param name="buffer"></param>
/// <param name="offset"></param>
/// <returns>uint value after conversion</returns>
private static uint ToUInt32(byte[] buffer, int offset)
{
    // Reads the most significant byte first, so bytes 01 02 03 04 become 0x01020304. Four bytes
    // must exist from offset.
    uint value = (uint)buffer[offset] << 24 & 0xff000000u |
        (uint)buffer[offset + 1] << 16 & 0x00ff0000u |
        (uint)buffer[offset + 2] << 8 & 0x0000ff00u |
        buffer[offset + 3] & 0x000000ffu;
    return value;
}

/// <summary>
/// convert uint value to 4 big-endian bytes
/// </summary>
/// <param name="value"></param>
/// <param name="buffer"></param>
/// <param name="offset"></param>
private static void WriteUInt32(uint value, byte[] buffer, int offset)
{
    buffer[offset] = (byte)(value >> 24);
    buffer[offset + 1] = (byte)(value >> 16);
    buffer[offset + 2] = (byte)(value >> 8);
    buffer[offset + 3] = (byte)value;
}

/// <summary>
/// Load the first 16 key bytes as four key words.
/// </summary>
/// <param name="key"></param>
/// <param name="keyWords"></param>
internal static void LoadKeyWords(byte[] key, uint[] keyWords)
{
    // Needs at least 16 key bytes and room for four words; any key bytes after the first 16 are
    // ignored.
    for (int i = 0; i < 4; i++)
    {
        keyWords[i] = ToUInt32(key, i * 4);
    }
}

internal static void Encrypt(byte[] data, uint[] key)
{
    // Bytes after the last whole word are never read or written. For an 8-byte array n is 2, so
    // rounds is 52/2+6 = 32. Fewer than four bytes makes n zero and 52 / n throws.
    int n = data.Length >> 2;
    int rounds = 52 / n + 6;
    uint delta = 2654435769u;
    uint sum = 0u;
    uint[] v = new uint[n];
    int i;
    for (i = 0; i < v.Length; i++)
    {
        v[i] = ToUInt32(data, i * 4);
    }
    uint y, z, e;
    y = 0u;
    z = v[n - 1];
    e = 0u;
    while (rounds > 0)
    {
        sum += delta;
        e = sum >> 2 & 3u;
        // Updates words in place from left to right, and each step mixes in z, the left neighbour
        // that was just updated.
        for (i = 0; i < n - 1; i++)
        {
            y = v[i + 1];
            v[i] += (z >> 5 ^ y << 2) + (y >> 3 ^ z << 4) ^ (sum ^ y) + (key[i & 3 ^ e] ^ z);
            z = v[i];
        }
        y = v[0];
        v[n - 1] += (z >> 5 ^ y << 2) + (y >> 3 ^ z << 4) ^ (sum ^ y) + (key[i & 3 ^ e] ^ z);
        z = v[n - 1];
        rounds--;
    }
    for (i = 0; i < n; i++)
    {
        WriteUInt32(v[i], data, i * 4);
    }
}

internal static void Decrypt(byte[] data, uint[] key)
{
    int n = data.Length >> 2;
    int rounds = 52 / n + 6;
    uint delta = 2654435769u;
    // The product wraps modulo 2^32 to the sum Encrypt finishes with, so subtracting delta reaches
    // zero after exactly rounds passes.
    uint sum = delta * (uint)rounds;
    uint[] v = new uint[n];
    int i;
    for (i = 0; i < v.Length; i++)
    {
        v[i] = ToUInt32(data, i * 4);
    }
    uint y = v[0];
    uint z, e;
    while (sum != 0u)
    {
        e = sum >> 2 & 3u;
        // Goes from right to left, the reverse of Encrypt, with y holding the right neighbour that
        // was just restored.
        for (i = n - 1; i > 0; i--)
        {
            z = v[i - 1];
            v[i] -= (z >> 5 ^ y << 2) + (y >> 3 ^ z << 4) ^ (sum ^ y) + (key[i & 3 ^ e] ^ z);
            y = v[i];
        }
        z = v[n - 1];
        v[0] -= (z >> 5 ^ y << 2) + (y >> 3 ^ z << 4) ^ (sum ^ y) + (key[i & 3 ^ e] ^ z);
        y = v[0];
        sum -= delta;
    }
    for (i = 0; i < n; i++)
    {
        WriteUInt32(v[i], data, i * 4);
    }
}

internal static int IndexOfItem<T0, T1>(T0 list, T1 item, int key1, int key2) where T0 : ArrayList
{
    return list.IndexOf(item);
}

internal static void ReleaseResources<T0>(T0 target, int key1, short key2)
{
    System.GC.SuppressFinalize(target);
}

internal static int LastIndexOfChar<T0>(T0 text, char value, char key1, short key2) where T0 : class
{
    return ((string)(object)text).LastIndexOf(value);
}
}
#endregion  // --- Class TEA ----------------------------------------------------
}
