/*
 * Prepares the key once with KeyLoader.A, then picks the per-block KeyLoader call from the
 * chaining mode: one routine for CFB and OFB, another for every other mode.
 */
namespace shared30y {
	using System.Security.Cryptography;
	sealed partial class DirectCipher:DecryptingTransform
	{
		
		internal DirectCipher(byte[] a,byte[] b,CipherMode f,PaddingMode j):base(b,8,8,f,j)
		{
			
			
			// Both branches load the key the same way.
			bool l=((e!=CipherMode.CFB)&&(e!=CipherMode.OFB));
			if(!l)
			{
				
				
				t=KeyLoader.A(a);
				
				
				
				
				
			}
			else
			{
				
				
				t=KeyLoader.A(a);
				
				
				
				
				
			}
			
			
			
			
			Q=true;
			cg=true;
			
			
		}
		protected override void ProcessBlock()
		{
			
			
			bool a=((e!=CipherMode.CFB)&&(e!=CipherMode.OFB));
			// CFB and OFB use KeyLoader.P, the same call KeyedCipher makes for every block.
			if(!a)
			{
				
				
				KeyLoader.P(ck,t);
				
				
			}
			else
			{
				
				
				KeyLoader.A(ck,t);
				
				
			}
			
			
		}
		
		sealed class Sentinel
		{
			
			internal Sentinel()
			{
				
				
			}
		}
	}
}
