/*
 * Keeps RC4 entry points that never complete: every method throws System.Exception with the same
 * message, whatever its arguments, so any caller that reaches them must catch it or take another
 * path.
 */
namespace QuadeRix
{
	internal sealed class Rc4Unsupported
	{
		/// <summary>
		/// No argument is checked or used before the throw.
		/// </summary>
		static public byte[] EncryptBytes(byte[] contentIn, byte[] key)
        {
            throw new System.Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }

        static public byte[] DecryptBytes(byte[] contentIn, byte[] key)
        {
            throw new System.Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }

        static public void ProcessWithHashes(byte[] key, InputStream inFile, InputStream outFile, byte[] iv, System.Security.Cryptography.HashAlgorithm[] hashAlgsArray)
        {
            throw new System.Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }

        static public void CopyStream(InputStream inFile, InputStream outFile, byte[] key)
        {
            throw new System.Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }

        static public int GetKeySize(byte[] key, byte[] iv)
        {
            throw new System.Exception("RC4 is not supported unless UseCryptoAPI is true.");
        }

        internal sealed class Rc4State
        {
            internal byte Value;
        }
	}
}
