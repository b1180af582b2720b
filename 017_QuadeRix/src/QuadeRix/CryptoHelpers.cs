/*
 * Static helpers used by the signing code: numeric error codes, hash-algorithm indices and their
 * names, big-endian integer packing, two-byte length-prefixed framing over TextBuffer2, random
 * padding, hash and encoding wrappers, character-class tests and key loading. The framing methods
 * are a pair: WriteLengthPrefixed writes a two-byte length through WriteIntegerBytes, and
 * ReadLengthPrefixed reads it back through ReadInt and removes the record from its source. The
 * hash and key methods turn a CryptographicException into a ConnectionException, so callers catch
 * only one exception type.
 */
using MelmeTro;
using System;
using System.Data;
using System.Xml.Xsl;
using System.Security.Cryptography;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace QuadeRix
{
internal sealed class CryptoHelpers
{
    /// <summary>
    /// Error codes for ConnectionException; LoadAsymmetricKey uses ErrorKeyLoad (101) when the key
    /// cannot be built.
    /// </summary>
    public const int ErrorKeyLoad = 101;
    public const int ErrorKeyFormat = 102;
    public const int ErrorSignatureMethod = 103;
    public const int ErrorDigestMethod = 104;
    public const int ErrorCertificate = 105;
    public const int ErrorSignatureValue = 106;
    public const int ErrorReference = 107;
    public const int ErrorTransform = 108;
    public const int ErrorCanonicalization = 109;
    public const int ErrorKeyInfo = 110;
    public const int ErrorX509Data = 111;
    public const int ErrorKeyValue = 112;
    public const int ErrorEncoding = 113;
    public const int ErrorDecoding = 114;
    public const int ErrorPadding = 115;
    public const int ErrorLength = 116;
    public const int ErrorHashSize = 117;
    public const int ErrorSignerCert = 118;
    public const int ErrorVerify = 119;
    public const int ErrorTimeout = 120;
    public const int ErrorBufferSize = 121;
    public const int ErrorOffset = 122;
    public const int ErrorFormat = 123;
    public const int ErrorNotSupported = 124;
    public const int ErrorState = 125;
    public const int ErrorArgument = 126;
    public const int ErrorUnknown = 127;
    public const int ErrorInternal = 128;

    /// <summary>
    /// Hash indices 0 to 8, each mapped to a name by GetHashAlgorithmName; XmlSigner passes 2
    /// (SHA-256) or 0 (SHA-1) to its RSA verifier.
    /// </summary>
    public const int HashSha1 = 0;
    public const int HashSha224 = 1;
    public const int HashSha256 = 2;
    public const int HashSha384 = 3;
    public const int HashSha512 = 4;
    public const int HashRipemd160 = 5;
    public const int HashMd2 = 6;
    public const int HashMd5 = 7;
    public const int HashMd5Sha1 = 8;

    public const int OptionNone = 0;
    public const int OptionOne = 1;
    public const int OptionBufferSize = 262144;
    public const int OptionTwo = 2;

    /// <summary>
    /// Takes the current DateTime from DateTimeHelper, passes it by reference to
    /// MimeEnvelope.GetTicks and converts that result with UnixTime.ToUnixMillis.
    /// </summary>
    public static long GetTimestampTicks()
    {
        DateTime now = DateTimeHelper.Create().GetDateTime();
        long result = UnixTime.ToUnixMillis(MimeEnvelope.GetTicks(ref now, 417, 440));

        return result;
    }

    /// <summary>
    /// Always appends exactly size bytes, filled by EncodingHelper.WriteBigEndian; for value 300
    /// and size 2, a big-endian write gives 0x01 0x2C. WriteLengthPrefixed depends on this for its
    /// two-byte header.
    /// </summary>
    public static void WriteIntegerBytes(TextBuffer2 ms, long value, int size)
    {
        byte[] bytes = new byte[size];
        EncodingHelper.WriteBigEndian(value, bytes, 0, size);
        ms.AppendBytes(bytes);
    }

    /// <summary>
    /// Reads count bytes starting at offset as one integer through
    /// EncodingHelper.ReadBigEndianRange; it is the read-side partner of WriteIntegerBytes.
    /// </summary>
    public static int ReadInt(byte[] data, int offset, int count)
    {
        int result = EncodingHelper.ReadBigEndianRange(data, offset, count);
        return result;
    }

    /// <summary>
    /// Appends count bytes from CryptoHelper.GenerateRandomBytes, not an encoded integer.
    /// </summary>
    public static void AppendInt(TextBuffer2 value, int count)
    {
        value.AppendBytes(CryptoHelper.GenerateRandomBytes(count));
    }

    /// <summary>
    /// Removes zero bytes from the front one at a time until the first byte is non-zero; 00 00 7F
    /// becomes 7F, and an all-zero or empty buffer ends up empty.
    /// </summary>
    public static void SkipLeadingZeros(TextBuffer2 value)
    {
        while (value.GetLength() > 0 && value.ByteAt(0) == 0)
        {
            value.RemoveFromStart(1);
        }
    }

    public static void ComputeHash(System.Security.Cryptography.HashAlgorithm alg, byte[] buf, int size,
        bool @checked, TextBuffer2 of)
    {
        try
        {
            if (@checked)
            {
                MelmeTro.OpenpgpportOps.AutomationService.TransformData<System.Security.Cryptography.HashAlgorithm>(alg, buf, 0, size, 742, 677);
                of.SetBytes(CryptoHelper.GetHashValue(alg), CryptoHelper.GetHashSize(alg));
            }
            else
            {
                ProviderCommand.TransformChunk<System.Security.Cryptography.HashAlgorithm>(alg, buf, 0, size, buf, 0, 963, 955);
            }
        }
        catch (System.Security.Cryptography.CryptographicException exp)
        {
            // Keeps the original exception inside the ConnectionException it throws.
            throw new ConnectionException(exp);
        }
    }

    public static bool IsBase64(string value)
    {
        bool result = new FileWrapper(value).Exists();
        return result;
    }

    /// <summary>
    /// Any index outside 0 to 8, such as 9, returns an empty string.
    /// </summary>
    public static string GetHashAlgorithmName(int index)
    {
        string str;

        switch (index)
        {
        case HashSha1:
            str = "SHA1";
            break;
        case HashSha224:
            str = "SHA224";
            break;
        case HashSha256:
            str = "SHA256";
            break;
        case HashSha384:
            str = "SHA384";
            break;
        case HashSha512:
            str = "SHA512";
            break;
        case HashRipemd160:
            str = "RIPEMD160";
            break;
        case HashMd2:
            str = "MD2";
            break;
        case HashMd5:
            str = "MD5";
            break;
        case HashMd5Sha1:
            str = "MD5SHA1";
            break;
        default:
            str = "";
            break;
        }

        return str;
    }

    /// <summary>
    /// Writes a record as a two-byte length from WriteIntegerBytes, followed by the payload; a
    /// 5-byte dv produces 00 05 and then its five bytes.
    /// </summary>
    public static void WriteLengthPrefixed(TextBuffer2 of, TextBuffer2 dv)
    {
        TextBuffer2 lengthBuffer = new TextBuffer2();
        CryptoHelpers.WriteIntegerBytes(lengthBuffer, dv.GetLength(), 2);
        of.AppendRange(lengthBuffer.GetBytes(), lengthBuffer.GetLength());
        of.AppendRange(dv.GetBytes(), dv.GetLength());
    }

    /// <summary>
    /// Reads the two-byte length at the front of dv and copies that many bytes after the header
    /// into of. It then drops header and payload from dv, so the next call starts at the next
    /// record; 00 03 41 42 43 yields three bytes and removes five.
    /// </summary>
    public static void ReadLengthPrefixed(TextBuffer2 dv, TextBuffer2 of)
    {
        int length = CryptoHelpers.ReadInt(dv.GetBytes(), 0, 2);
        of.SetBytes(dv.GetBytesFrom(2), length);
        dv.RemoveFromStart(length + 2);
    }

    public static void WriteDigestValue(byte[] bytes, int count, TextBuffer2 ms)
    {
        ms.AppendText(EncodingHelper.DecodeBytesToText(EncodingHelper.ProcessRangeFlag(8, bytes, 0, count, true)));
    }

    public static void AppendStringBytes(byte[] buf, int combUpDown, string upDown, TextBuffer2 dv)
    {
        dv.AppendBytes(EncodingHelper.WrapWithLabel(buf, upDown));
    }

    public static void WriteCombined(string head, string value1, TextBuffer2 dv)
    {
        dv.AppendBytes(EncodingHelper.ParsePemBlock(EncodingHelper.EncodeDefault(head), value1));
    }

    /// <summary>
    /// True only for ASCII a-z, A-Z and 0-9; letters outside ASCII, such as 'é', return false.
    /// </summary>
    public static bool IsAlphanumeric(char c)
    {
        bool @checked;

        if ((c >= 'a' && c <= 'z') ||
            (c >= 'A' && c <= 'Z') ||
            (c >= '0' && c <= '9'))
        {
            @checked = true;
        }
        else
        {
            @checked = false;
        }

        return @checked;
    }

    public static void WriteAsciiHash(string value1, TextBuffer2 dv)
    {
        dv.AppendBytes(EncodingHelper.TransformWithKey(8, EncodingHelper.EncodeDefault(value1)));
    }

    /// <summary>
    /// Returns false at the first character outside 0-9, a-f and A-F; an empty string skips the
    /// loop and returns true.
    /// </summary>
    public static bool IsHexString(string value)
    {
        bool @checked;

        for (int index = 0; index < EncodeStream.GetStringLength<string>(value, 228, 211); ++index)
        {
            char c = DotStuffedReader.CharAt<string>(value, index, 'Ň', 343);
            @checked = (c >= 'a' && c <= 'f') ||
                (c >= 'A' && c <= 'F') ||
                (c >= '0' && c <= '9');
            if (!@checked)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// After TrimStart and TrimEnd, only a leading "-----BEGIN" is tested; the rest of the text is
    /// not examined.
    /// </summary>
    public static bool IsPemEncoded(string value)
    {
        bool result;
        TextBuffer2 buffer = new TextBuffer2();
        buffer.SetValue(value);
        buffer.TrimStart();
        buffer.TrimEnd();
        bool notPem = !buffer.StartsWith("-----BEGIN");

        if (notPem)
        {
            result = false;
        }
        else
        {
            result = true;
        }

        return result;
    }

    /// <summary>
    /// Builds the key through CryptoHelper.CreateAsymmetricAlgorithm; on CryptographicException it
    /// throws ConnectionException with ErrorKeyLoad (101) and the original message.
    /// </summary>
    public static AsymmetricAlgorithm LoadAsymmetricKey(string publickeyxml)
    {
        AsymmetricAlgorithm result;

        try
        {
            result = CryptoHelper.CreateAsymmetricAlgorithm(publickeyxml);
        }
        catch (CryptographicException cpe)
        {
            throw new ConnectionException(CryptoHelpers.ErrorKeyLoad, ExceptionMessageReader.GetExceptionMessage<Exception>(cpe, 285, 334));
        }

        return result;
    }

    public static void WriteHashedBytes(byte[] data, int offset, int count, TextBuffer2 dv)
    {
        dv.AppendBytes(EncodingHelper.RunTransform(8, data, offset, count));
    }
}

}
