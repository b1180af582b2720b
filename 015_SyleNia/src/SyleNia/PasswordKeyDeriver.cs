/*
 * Derives key bytes from a password and salt by repeated hashing. Hash name, password and salt
 * come from the setters and default to MD5, an empty password and an empty salt. The three public
 * methods differ only in a 64-byte prefix filled with 1, 2 or 3, which derive hashes ahead of the
 * salt-then-password material. Each block's digest is rehashed for the iteration count, appended
 * to the key and then added into the material so the next block hashes different input. The result
 * is cut to keySize bytes.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Security;
using System.IO;

namespace SyleNia
{
     sealed class PasswordKeyDeriver
    {
        
        // Constants.
        const int BlockLength = 64;

        public string GetHashName(){ return hashAlgorithm; }
        public void SetHashName(string value){ hashAlgorithm=value; }

        public string GetPassword(){ return pass; }
        public void SetPassword(string value){ pass=value; }

        public byte[] GetSalt(){ return salt; }
        public void SetSalt(byte[] value){ salt=value; }
        
        public byte[] DeriveKeyMaterialType1(int passwordIterations, int keySize)
        {
            
            // The prefix byte value is all that separates the three derivation types, so equal
            // inputs give different keys per type.
            byte[] IV=new byte[64];
            
            for (int i=0;i<64;i++)
            {
            	IV[i]=0x1;
            }
            
            return derive(passwordIterations, IV, keySize);
        }

         public byte[] DeriveKeyMaterialType2(int passwordIterations, int keySize)
        {
            
            byte[] IV=new byte[64];
            
            for (int i=0;i<64;i++)
            {
            	IV[i]=0x2;
            }
            
            return derive(passwordIterations, IV, keySize);
        }

		public byte[] DeriveKeyMaterialType3(int passwordIterations, int keySize)
        {
            
            byte[] IV=new byte[64];
            
            for (int i=0;i<64;i++)
            {
            	IV[i]=0x3;
            }
            
            return derive(passwordIterations, IV, keySize);
        }
        byte[] derive(int passwordIterations, byte[] IV, int keySize)
        {
            int i;

            System.Security.Cryptography.HashAlgorithm hash =
                System.Security.Cryptography.HashAlgorithm.Create(hashAlgorithm);
            // Bytes per digest, for example 16 for MD5 or 20 for SHA1.
            int dbHashSize = hash.HashSize / 8;

            byte[] mSaltValue;

            if (salt == null || salt.Length == 0)
            {
                mSaltValue = new byte[0];
            }
            else
            {
                // The salt is repeated cyclically up to the next multiple of 64 bytes: a 10-byte
                // salt becomes 64 bytes, and a 65-byte salt becomes 128.
                mSaltValue = new byte[BlockLength * (int)Math.Ceiling(salt.Length / 64d)];
                for (i = 0; i < mSaltValue.Length; i++)
                    mSaltValue[i] = salt[i % salt.Length];
            }
            byte[] mPasswordValue;
            byte[] b = getPassword();

            if (b == null || b.Length == 0)
            {
                mPasswordValue = new byte[0];
            }
            else
            {
                mPasswordValue = new byte[BlockLength * (int)Math.Ceiling(b.Length / 64d)];
                
                for (i = 0; i < mPasswordValue.Length; i++)
                    mPasswordValue[i] = b[i % b.Length];
            }
            MemoryStream blockMaterial = new MemoryStream();
            blockMaterial.Write(mSaltValue,0,mSaltValue.Length);
            blockMaterial.Write(mPasswordValue, 0, mPasswordValue.Length);
            byte[] blockMaterialValue = blockMaterial.ToArray();

            int hashBlock;
            byte[] T_subi, U_subj;
            // Number of digests needed: a keySize of 40 with MD5 gives ceil(40 / 16) = 3 blocks.
            hashBlock = (int)Math.Ceiling((double)keySize / dbHashSize);
            byte[] key = new byte[0];
            for (i = 0; i < hashBlock; i++)
            {
                hash.Initialize();
                // The prefix is hashed first and the whole material finishes the digest; passing
                // IV as the output buffer only copies the input back onto itself.
                hash.TransformBlock(IV, 0, IV.Length,
                    IV, 0);
                hash.TransformFinalBlock(blockMaterialValue, 0,
                    blockMaterialValue.Length);
                U_subj = hash.Hash;

                // An iteration count of 1 or less keeps the single digest, and each further count
                // rehashes the previous output.
                for (int ii = 1; ii < passwordIterations; ii++)
                {
                    hash.Initialize();
                    U_subj = hash.ComputeHash(U_subj);

                }

                // T_subi is the digest repeated cyclically to fill 64 bytes.
                T_subi = new byte[BlockLength];
                for (int ii = 0; ii < T_subi.Length; ii++)
                    T_subi[ii] = U_subj[ii % U_subj.Length];
                // Each 64-byte block of material gets T_subi plus 1 added as one big-endian
                // number; the carry runs from the last byte toward the first and is dropped past
                // the first byte.
                for (int block = 0; block < (blockMaterialValue.Length / BlockLength); block++)
                {
                    int b4 = 1;
                    for (int ib = (BlockLength - 1); ib >= 0; ib--)
                    {
                        b4 = b4 + (blockMaterialValue[block * BlockLength + ib] & 0xFF) +
                            (T_subi[ib] & 0xFF);
                        blockMaterialValue[block * BlockLength + ib]
                            = (byte)b4;
                        b4 = b4 >> 8;
                    }
                }

                // The key grows by one whole digest per block, so it can be longer than keySize
                // before the final cut.
                byte[] buffer = (byte[])key.Clone();
                key = new byte[buffer.Length + U_subj.Length];

                Buffer.BlockCopy(buffer, 0, key, 0, buffer.Length);
                Buffer.BlockCopy(U_subj, 0, key, buffer.Length, U_subj.Length);

            }


            MemoryStream keyStream = new MemoryStream();
            keyStream.Write(key, 0, key.Length);
            keyStream.Position = 0;
            // Only the first keySize bytes are returned: three MD5 blocks make 48 bytes, and 40 of
            // them are kept.
            byte[] ret = new byte[keySize];
            keyStream.Read(ret, 0, keySize);
            return ret;
        }
        private byte[] getPassword()
        {
            if (pass.Length != 0)
            {
               // The buffer allows two bytes per character plus two more, and the whole buffer is
               // returned, so bytes the encoding does not write stay zero.
               int i = (pass.Length+1) * 2;
               byte[] data=new byte[i];
               
               StreamHelper.GetEncoding('\u0350', '\u0335').GetBytes(pass, 0, pass.Length, data, 0);
                return data;
            }
            return new byte[0];
        }
        // Constructor.
        public PasswordKeyDeriver()
        {
            hashAlgorithm = "MD5";
            pass = "";
            salt = new byte[0];
           
        }
        string hashAlgorithm;
        string pass;
        byte[] salt;
    }
}
