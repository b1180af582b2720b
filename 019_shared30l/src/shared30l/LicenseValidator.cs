using System;

namespace shared30l {

internal sealed class LicenseValidator : CryptoBase
{
    public static void WriteKeyBytes(byte [] key, int transform)
    {
        int index = 0;
        key[index++] = 0;
        key[index++] = 0;
        key[index++] = 0;
        key[index++] = 0;
        key[index++] = 0;
        key[index++] = 0;
        key[index++] = 0;
        key[index++] = 0;
        key[index++] = 0;
        key[index++] = 0;
        key[index++] = 0;
        key[index++] = 0;
        key[index++] = 0;
        key[index++] = 0;
        key[index++] = 0;
        key[index++] = 0;
        if( transform != 0 ) CryptoBase.x(key, 88, 65);
    }
    public static void FillKeyBuffer(byte [] key) {WriteKeyBytes(key, 1);}
    public static string DecryptLicense(string  license) {byte [] key = new byte[16]; FillKeyBuffer(key); string text = CryptoBase.c(CryptoBase.l(license), null, key); return text;}
    
    public static void ValidateLicense(String pk, String lic)
    {
        byte[] key = new byte[16];
        FillKeyBuffer(key);

        int ret = CryptoBase.m(CryptoBase.l(pk),null,CryptoBase.l(lic),key);

        if( ret != 0 )
        {
            String text = "Could not find a valid license for using MelmeTro Application Server."
                + "  To obtain a trial license, please visit www.melmetro.com or email support@melmetro.com.";
            char code = (char)('A' + ret );
            throw new Exception(text + " [code: " + code + "].");
        }
    }
}
}
