/*
 * Derives three 32-word schedules from key bytes at offsets 0, 8 and 16, then runs each block
 * through KeyEngine.H for CFB and OFB and through KeyEngine.M otherwise.
 */
namespace shared30y {
	using System;
	using System.Security.Cryptography;
	sealed partial class ExpandedKeyCipher:DecryptingTransform
	{
		
		internal ExpandedKeyCipher(byte[] a,byte[] b,CipherMode f,PaddingMode l):base(b,8,8,f,l)
		{
			
			
			
			j=new KeyHolder.KeyState();
			object o=new uint[32];
			j.f=(o as uint[]);
			
			
			System.Array q = new uint[32];
			j.G=(uint[])q;
			
			
			
			G=new uint[32];
			
			
			WordCipherCore.G(a,0,j.f);
			
			
			WordCipherCore.G(a,8,j.G);
			
			
			// Only a 24-byte key gets its own third schedule. Any other length reuses the first,
			// so a 16-byte key runs as first, second, first.
			bool m=(a.Length!=24);
			if(!m)
			{
				
				
				G=new uint[32];
				
				WordCipherCore.G(a,16,G);
				
				
				
				
				
			}
			else
			{
				
				
				G=j.f;
				
				
				
				
				
			}
			
			
			
			Q=true;
			cg=true;
			
			
		}
		protected override void ProcessExpanded()
		{
			
			
			
			
			
			bool a=((e!=CipherMode.CFB)&&(e!=CipherMode.OFB));
			if(!a)
			{
				
				
				
				
				
				KeyEngine.H(ck,j.f,j.G,G);
				
				
				
				
				
			}
			else
			{
				
				
				
				
				
				KeyEngine.M(ck,j.f,j.G,G);
				
				
				
				
				
			}
			
			
			
			
			
		}
	}
}
