/*
 * Builds a single-schedule block transform from key bytes at offset 0 and sends each block through
 * WordCipherCore.X for CFB and OFB, or WordCipherCore.i otherwise. It also has certificate-signing
 * and identity-name helpers.
 */
namespace shared30y {
	using System;
	using System.Security.Principal;
	using System.Security.Cryptography;
	using nsoftware.Sys.Internal.Public;
	sealed partial class WordKeyCipher:DecryptingTransform
	{
		
		internal WordKeyCipher(byte[] a,byte[] b,CipherMode f,PaddingMode j):base(b,8,8,f,j)
		{
			
			cz=new uint[32];
			WordCipherCore.G(a,0,cz);
			
			Q=true;
			cg=true;
			
		}
		protected override void ProcessWords()
		{
			
			bool a=((e!=CipherMode.CFB)&&(e!=CipherMode.OFB));
			if(!a)
			{
				
				WordCipherCore.X(ck,cz);
				
			}
			else
			{
				
				WordCipherCore.i(ck,cz);
				
			}
			
		}
		internal static void SignCertificateBlock(IntPtr a,int b,CERT_INFO f,CRYPT_ALGORITHM_IDENTIFIER j,byte[] l,ref int m,char o,short q)
		{
			
			// m is passed by reference so the call can report the encoded length back to the
			// caller.
			CertMgrLib.CryptSignAndEncodeCertificate(a,b,f,j,l,ref m);
			
		}
		internal static string GetIdentityName<T0>(T0 a,short b,int f)where T0:WindowsIdentity
        {
			
			IConvertible l=null;
			
			l=((WindowsIdentity)a).Name;
			
			// The as cast turns a null Name into a null result instead of throwing.
			string aa=l as string;
			return aa;
			
		}
		
		sealed class Placeholder
		{
			
			internal Placeholder()
			{
				
			}
		}
	}
}
