/*
 * Runs RC2 through a SymmetricAlgorithm with PKCS7 padding, either over whole byte arrays or
 * between two InputStreams. Each public method refuses to run when
 * ProviderBase.UseManagedSecurityApi is set. Otherwise it creates a fresh Rc2Managed, applies
 * keySize and padding, and gets an ICryptoTransform from one of two factories: DecryptBlock,
 * TransformWithHashes and GetBlockSize use BlockDigest128.CreateTransform, while EncryptBlock and
 * CopyTransform use the other. The stream methods read 1000 blocks at a time and push only
 * completely filled buffers through TransformBlock. The last partial buffer goes to
 * TransformFinalBlock, so padding is handled once, at the end. No state is kept between calls.
 */
using System;
using System.Security.Cryptography;

namespace QuadeRix
{
	internal sealed class Rc2Crypto
	{               
        
        static public byte[] DecryptBlock(byte[] contentIn, byte[] key, byte[] iv, int keySize)
        {
            Object encContent = null;
            // The mode check comes before any cipher object is built, so nothing is created when
            // it throws.
            if(ProviderBase.UseManagedSecurityApi)
            {
                throw new System.Security.Cryptography.CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");                                
            }            
            System.Security.Cryptography.SymmetricAlgorithm dynamicRef_ = new Rc2Managed();
            // Key size and padding are set before the transform is made, because a transform takes
            // the algorithm's settings as they are when it is created.
            MelmeTro.AppOps.SetAPIRequestLogs.ConfigureCipher<SymmetricAlgorithm>(dynamicRef_, keySize, 'Ȥ', 627);
            AddressUtil.ApplyPadding<SymmetricAlgorithm>(dynamicRef_, System.Security.Cryptography.PaddingMode.PKCS7, 'ą', 355);            
            encContent = BlockDigest128.CreateTransform<SymmetricAlgorithm>(dynamicRef_, key, iv, 'ͼ', 878);
                        
            // One TransformFinalBlock covers the whole input and handles padding once; input and
            // output are both held whole in memory.
            byte[] encDecrypted = ((System.Security.Cryptography.ICryptoTransform)encContent).TransformFinalBlock(contentIn, 0, contentIn.Length);            
            return encDecrypted;
        }
        
        static public byte[] EncryptBlock(byte[] contentIn, byte[] key, byte[] iv, int keySize)
        {                           
            Object encContent = null;    
            if(ProviderBase.UseManagedSecurityApi)
            {
                throw new System.Security.Cryptography.CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");                                
            }            
			System.Security.Cryptography.SymmetricAlgorithm dynamicRef_ = new Rc2Managed();
            MelmeTro.AppOps.SetAPIRequestLogs.ConfigureCipher<SymmetricAlgorithm>(dynamicRef_, keySize, '÷', 160);
            AddressUtil.ApplyPadding<SymmetricAlgorithm>(dynamicRef_, System.Security.Cryptography.PaddingMode.PKCS7, '͵', 787);            
            encContent = CipherRunner.x<SymmetricAlgorithm>(dynamicRef_, key, iv, 'Θ', 982);

            byte[] encCrypted = ((System.Security.Cryptography.ICryptoTransform)encContent).TransformFinalBlock(contentIn, 0, contentIn.Length);            
            return encCrypted;
		}
        
        static public void TransformWithHashes(byte[] contentIn, InputStream inFile, InputStream outFile, byte[] key, byte[] iv, int keySize, System.Security.Cryptography.HashAlgorithm[] hashAlgsArray)
        {                        
            object encDecrypt = null;
            if(ProviderBase.UseManagedSecurityApi)
            {
                throw new System.Security.Cryptography.CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");                                
            }
			System.Security.Cryptography.SymmetricAlgorithm dynamicRef_ = new Rc2Managed(); 
            byte[] inBuffer, outBuffer;
            MelmeTro.AppOps.SetAPIRequestLogs.ConfigureCipher<SymmetricAlgorithm>(dynamicRef_, keySize, '˃', 660);
            AddressUtil.ApplyPadding<SymmetricAlgorithm>(dynamicRef_, System.Security.Cryptography.PaddingMode.PKCS7, 'ϧ', 897);            
            encDecrypt = BlockDigest128.CreateTransform<SymmetricAlgorithm>(dynamicRef_, key, iv, 'Ʃ', 443);
            
            // 1000 blocks per buffer; with an 8-byte InputBlockSize that is 8000 bytes.
            inBuffer = new byte[((System.Security.Cryptography.ICryptoTransform)encDecrypt).InputBlockSize * 1000];
            outBuffer = new byte[(encDecrypt as System.Security.Cryptography.ICryptoTransform).OutputBlockSize * 1000];      
            int totalInRead = 0;
            int totalOutWrite = 0;
            // contentIn counts as the start of the input: totalInRead begins at its length, so the
            // first read fills inBuffer after those bytes.
            if (contentIn.Length > 0)
            {
                LcmFunction.b<System.Array, System.Array>(contentIn, inBuffer, contentIn.Length, 'Ð', 228);
                totalInRead = contentIn.Length;
            }
            // Null entries are skipped here and in both later loops.
            for(int i = 0; i < hashAlgsArray.Length; i++)
            {
                if(hashAlgsArray[i] != null)
                {
                    SshClient2.InitializeHash<HashAlgorithm>(hashAlgsArray[i], 94, '&');
                }
            }
            
            // Math.Max keeps a -1 from Read from lowering the count, and the loop goes on only
            // while each read leaves the buffer full. E.g. 20000 input bytes with an 8000-byte
            // buffer give two TransformBlock calls and a final block of 4000. Exactly 16000 bytes
            // end with a read that adds 0, and a final block of 0 bytes.
            while ((totalInRead += Math.Max(0, inFile.Read(inBuffer, totalInRead, inBuffer.Length - totalInRead))) > 0)
            {                
                if (totalInRead != inBuffer.Length)
                {
                    break;
                }                
                totalOutWrite = ((System.Security.Cryptography.ICryptoTransform)encDecrypt).TransformBlock(inBuffer, 0, totalInRead, outBuffer, 0);
                for(int i = 0; i < hashAlgsArray.Length; i++)
                {
                    if(hashAlgsArray[i] != null)
                    {
                        // Each hash is fed the input bytes, not the cipher output, after the
                        // cipher has taken them.
                        ProviderCommand.TransformChunk<HashAlgorithm>(hashAlgsArray[i], inBuffer, 0, totalInRead, inBuffer, 0, 56, 64);
                    }
                }                
                outFile.WriteFrom(outBuffer, 0, totalOutWrite);
                totalInRead = 0;
            }
            // The last partial buffer, possibly empty, goes through TransformFinalBlock for
            // padding, and then the hashes are finished over the same bytes.
            outFile.uOW(((System.Security.Cryptography.ICryptoTransform)encDecrypt).TransformFinalBlock(inBuffer, 0, totalInRead == -1 ? 0 : totalInRead));
            for(int i = 0; i< hashAlgsArray.Length; i++)
            {
                if(hashAlgsArray[i] != null)
                {
                    hashAlgsArray[i].TransformFinalBlock(inBuffer, 0, totalInRead == -1 ? 0 : totalInRead);
                }                                    
            }
        }
        
        /// <summary>
        /// Uses the same full-buffer scheme, without hashes or prefix bytes; a -1 from ReadBuffer
        /// ends the loop and yields an empty final block.
        /// </summary>
        static public void CopyTransform(InputStream inFile, InputStream outFile, byte[] key, byte[] iv, int keySize)
        {      
            object encKind = null;
            if(ProviderBase.UseManagedSecurityApi)
            {
                throw new System.Security.Cryptography.CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");                                
            }

            System.Security.Cryptography.SymmetricAlgorithm dynamicRef_ = new Rc2Managed();  
            byte[] inBuffer = null;
            MelmeTro.AppOps.SetAPIRequestLogs.ConfigureCipher<SymmetricAlgorithm>(dynamicRef_, keySize, 'ɂ', 533);
            AddressUtil.ApplyPadding<SymmetricAlgorithm>(dynamicRef_, System.Security.Cryptography.PaddingMode.PKCS7, 'ë', 141);
            encKind = CipherRunner.x<SymmetricAlgorithm>(dynamicRef_, key, iv, 'Χ', 1001);

            inBuffer = new byte[((System.Security.Cryptography.ICryptoTransform)encKind).InputBlockSize * 1000];
            int bytesRead = 0;
            
            while ((bytesRead = inFile.ReadBuffer(inBuffer)) > 0)
            {              
                byte[] outBuffer = new byte[((System.Security.Cryptography.ICryptoTransform)encKind).OutputBlockSize * 1000];

                if (bytesRead == inBuffer.Length)
                {
                    int bytesOut = ((System.Security.Cryptography.ICryptoTransform)encKind).TransformBlock(inBuffer, 0, bytesRead, outBuffer, 0);
                    outFile.WriteFrom(outBuffer, 0, bytesOut);
                }
                else
                {
                    break;
                }
            }            
            outFile.uOW(((System.Security.Cryptography.ICryptoTransform)encKind).TransformFinalBlock(inBuffer, 0, bytesRead == -1 ? 0 : bytesRead));
        }

        /// <summary>
        /// key and iv only serve to build the transform whose InputBlockSize is returned; no data
        /// is transformed.
        /// </summary>
        public static int GetBlockSize(byte[] key, byte[] iv, int keySize)
        {
            object encKind = null;
            if(ProviderBase.UseManagedSecurityApi)
            {
                throw new System.Security.Cryptography.CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");                                
            }            
            System.Security.Cryptography.SymmetricAlgorithm dynamicRef_ = new Rc2Managed();            
            MelmeTro.AppOps.SetAPIRequestLogs.ConfigureCipher<SymmetricAlgorithm>(dynamicRef_, keySize, 'Ķ', 353);
            AddressUtil.ApplyPadding<SymmetricAlgorithm>(dynamicRef_, System.Security.Cryptography.PaddingMode.PKCS7, 'ˎ', 680);
            encKind = BlockDigest128.CreateTransform<SymmetricAlgorithm>(dynamicRef_, key, iv, 'Ȍ', 542);
            return ((System.Security.Cryptography.ICryptoTransform)encKind).InputBlockSize;          
        }
	}
}
