/*
 * Derives key bytes from a password, salt and hash name by chaining digests. Each round hashes the
 * previous digest together with the password and salt, hashes the result again mode − 1 times and
 * appends it until the requested length is reached. ProcessCore builds the needed length from the
 * caller's arrays and fills data first, then A, in place. The static methods take all inputs as
 * arguments, and the empty static array bb is used for a missing password, a missing salt and the
 * first chain value.
 */
using System;
using System.Security.Cryptography;

namespace SyleNia
{
      sealed class PbeTransform
    {
        string password;
        byte[] sltval;
        string sec;

        static byte[] bb;

        public string GetHashName(){ return sec; }
        public void SetHashName(string value){ sec=value; }
        public string GetPassword(){ return password; }
        public void SetPassword(string value){ password=value; }

        public byte[] GetSalt(){ return sltval; }
        public void SetSalt(byte[] value){ sltval=value; }
        
        public void ProcessBlockOne(byte[] data, byte[] A)
        {
            ProcessCore(1, data, A, false);
        }

        public void ProcessBlocks(int mode, byte[] data, byte[] A)
        {
            ProcessCore(mode, data, A, false);
        }

        public void ProcessCore(int mode, byte[] data, byte[] A, bool first)
        {
            // A null array adds nothing to the requested length and receives nothing.
            int cbReturn = 0;
            if (data != null)
                cbReturn += data.Length;
            if (A != null)
                cbReturn += A.Length;

            byte[] K = ComputeKeyBlocks(mode, sec, password, sltval, cbReturn, first);

            int ix = 0;
            if (data!=null)
            {
                // With data of 8 bytes and A of 8 bytes, 16 bytes are derived: data gets bytes 0–7
                // and A gets bytes 8–15.
                Buffer.BlockCopy(K, ix, data, 0, data.Length);
                ix += data.Length;
            }
            if (A!=null)
            {
                Buffer.BlockCopy(K, ix, A, 0, A.Length);                
                ix += A.Length;
            }
        }
                                
        public static byte[] ComputeKey(int mode, string id_algorithm, string pass, byte[] sltval, int cbReturn)
        {
            return ComputeKeyBlocks(mode,id_algorithm,pass,sltval,cbReturn,false);
        }

        public static byte[] ComputeKeyBlocks(int mode, string id_algorithm, string pass, byte[] sltval, int cbReturn,bool first)
        {
            int index;
            int offset;
            byte[] salt;
            byte[] pass1=bb;

            System.Security.Cryptography.HashAlgorithm h = System.Security.Cryptography.HashAlgorithm.Create(id_algorithm);

            // A null or empty password adds nothing to the hash input.
            if (!(pass == null || pass.Length <= 0))
                pass1 = ByteArrayHelper.StringToBytes(pass);
            if (sltval == null)
                salt = bb;
            else
                salt = sltval;

            byte[] rgbT = new byte[cbReturn];

            byte[] A = bb;

            index = 0;
            offset = 0;
            while (index < cbReturn)
            {
                h.Initialize();

                // The first flag places the previous digest before the password when false and
                // after it when true; in the first round that digest is empty, so the order only
                // matters from the second round on.
                if (!first)
                    h.TransformBlock(A, 0, A.Length, A, 0);
                h.TransformBlock(pass1, 0, pass1.Length, pass1, 0);
                
                if (first)
                    h.TransformBlock(A, 0, A.Length, A, 0);

                h.TransformFinalBlock(salt, 0, salt.Length);
                A = h.Hash;


                // The mode acts as an iteration count, and values of 1 or less add no extra
                // hashing.
                for (int i = 1; i < mode; ++i)
                {
                    h.Initialize();
                    A = h.ComputeHash(A);
                }

                // Each round contributes at most one digest and stops at cbReturn: 20 bytes with
                // MD5 take 16 bytes, then 4.
                while (index < cbReturn && offset < A.Length)
                    rgbT[index++] = A[offset++];

                offset = 0;
            }

            return rgbT;
        }
    
        public PbeTransform()
        {
            sec = "MD5";
            password = "";
            sltval = new byte[0];
         
           
        }
        static PbeTransform()
        {
            bb=new byte[0];
        }
        
    }
}
