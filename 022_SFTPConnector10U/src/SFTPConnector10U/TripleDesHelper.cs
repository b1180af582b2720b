/*
 * Runs a whole buffer through a 3DES cipher transform with PKCS7 padding in a single
 * TransformFinalBlock call, building the transform from the key and a copy of the IV so the
 * caller's IV array is never handed to it.
 */
using System;
using System.Security.Cryptography;

namespace SFTPConnector10U {
    internal sealed class TripleDesHelper {

        public static byte[] TripleDesDecrypt(byte[] data, byte[] key, byte[] iv)
        {
            object TripleDES;
            object objectValue;
            TripleDES = CryptoHelper.CreateAlgorithm("3des");
            FileAttachment.ApplyCipherPadding<SymmetricAlgorithm>(TripleDES as SymmetricAlgorithm, PaddingMode.PKCS7, 41, 'X');
            byte[] ivCopy = new byte[iv.Length];
            Array.Copy(iv, 0, ivCopy, 0, iv.Length);
            objectValue = LockerCommand.CreateCipherTransform<SymmetricAlgorithm>(TripleDES as SymmetricAlgorithm, key, ivCopy, 681, 722);
            return ((ICryptoTransform)objectValue).TransformFinalBlock(data, 0, data.Length);
        }
    }
}
