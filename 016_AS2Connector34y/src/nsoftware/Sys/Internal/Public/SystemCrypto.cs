/*
 * Exposes message signing, signature checks, encryption, decryption and hash signing as static
 * methods. Each one passes its arguments unchanged to the method of the same name on CSystemCrypto
 * and returns that result as is. It adds no checks, conversions or error handling, so nulls,
 * failures and exceptions come straight from CSystemCrypto.
 */
using System;

namespace nsoftware.Sys.Internal.Public 
{
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  internal sealed class SystemCrypto
  {
    /// <summary>
    /// The callback shape takes a context argument, an encoding type, a signer id and a store
    /// handle, and returns a certificate pointer. This matches the Win32 signer-certificate
    /// callback used with CRYPT_VERIFY_MESSAGE_PARA.
    /// </summary>
    public delegate IntPtr CryptGetSignerCertificateCallbackDelegate(IntPtr pvGetArg, uint dwCertEncodingType, IntPtr pSignerId, IntPtr hMsgCertStore); 

    /// <summary>
    /// cbMsg is passed by ref, so CSystemCrypto can write a new length back into it, such as the
    /// size of the decoded content.
    /// </summary>
    public static bool CryptVerifyMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA VerifyPara, uint dwSignerIndex, byte[] message, ref int cbMsg, IntPtr ppSignerCert)
    {
      bool result = CSystemCrypto.CryptVerifyMessageSignature(ref VerifyPara, dwSignerIndex, message, ref cbMsg, ppSignerCert);
      return result;
    }
    /// <summary>
    /// This overload takes a separate output buffer (msgbuf) and passes cbMsg by value, so no
    /// length is written back to the caller.
    /// </summary>
    public static bool CryptVerifyMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA VerifyPara, uint dwSignerIndex, byte[] message, byte[] msgbuf, int cbMsg, IntPtr ppSignerCert)
    {
      bool result = CSystemCrypto.CryptVerifyMessageSignature(ref VerifyPara, dwSignerIndex, message, msgbuf, cbMsg, ppSignerCert);
      return result;
    }
    public static bool CryptVerifyDetachedMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA pVerifyPara, uint dwSignerIndex, byte[] sig, byte[] msg, int cbMsg, IntPtr ppSignerCert)
    {
      bool result = CSystemCrypto.CryptVerifyDetachedMessageSignature(ref pVerifyPara, dwSignerIndex, sig, msg, cbMsg, ppSignerCert);
      return result;
    }
    public static byte[] EncryptData(byte[] encryptingAlg, byte[] blockToEncrypt, IntPtr[] recCerts, int encryptingAlgorithmBitLen, SMIMECryptProv prov)
    {
      byte[] result = CSystemCrypto.EncryptData(encryptingAlg, blockToEncrypt, recCerts, encryptingAlgorithmBitLen, prov);
      return result;
    }
    /// <summary>
    /// ignoredPrecomputedHash is passed through as is. Whether it has any effect depends only on
    /// CSystemCrypto.SignMessageCore.
    /// </summary>
    public static byte[] SignMessageCore(byte[] blockToSign, byte[] ignoredPrecomputedHash, IntPtr certHandle, bool includeCert, byte[] hashAlgorithm, bool detachedSignature)
    {
    	byte[] result = CSystemCrypto.SignMessageCore(blockToSign, ignoredPrecomputedHash, certHandle, includeCert, hashAlgorithm, detachedSignature);
    	return result;
    }
    public static byte[] DecryptData(byte[] decodedMessage, IntPtr certStorePtr)
    {
    	byte[] result = CSystemCrypto.DecryptData(decodedMessage, certStorePtr);
    	return result;
    }
    public static byte[] SignHash(byte[] toSign, IntPtr certHandle, int hashAlgorithm)
    {
      byte[] result = CSystemCrypto.SignHash(toSign, certHandle, hashAlgorithm);
      return result;
    }
  }
}
