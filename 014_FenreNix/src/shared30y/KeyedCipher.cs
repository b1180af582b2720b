/*
 * Prepares the key once with KeyLoader.A and handles every block with KeyLoader.P, whatever the
 * chaining mode.
 */
namespace shared30y {
	using System.Security.Cryptography;
	sealed partial class KeyedCipher:PaddedTransformBase
	{
		
		internal KeyedCipher(byte[] a,byte[] b,CipherMode f,PaddingMode l):base(b,8,8,f,l)
		{
			
			
			t=KeyLoader.A(a);
			
			
			
			
			
			Q=true;
			cg=true;
			
			
		}
		protected override void Transform()
		{
			
			
			KeyLoader.P(ck,t);
			
			
		}
	}
}
