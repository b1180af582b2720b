/*
 * Builds a three-schedule block transform that uses KeyEngine.H for every block, plus small
 * helpers for stream writes, property lookup by name and hour offsets.
 */
namespace shared30y {
	using System;
	using System.IO;
	using System.Security.Cryptography;
	sealed partial class TripleKeyCipher:PaddedTransformBase
	{
		
		internal TripleKeyCipher(byte[] a,byte[] b,CipherMode f,PaddingMode j):base(b,8,8,f,j)
		{
			
			
			N=new uint[32];
			cn=new uint[32];
			P=new uint[32];
			WordCipherCore.G(a,0,N);
			WordCipherCore.G(a,8,cn);
			// A 24-byte key fills the third schedule from offset 16. Otherwise P shares the same
			// array as N, giving a first, second, first layout.
			bool l=(a.Length!=24);
			if(!l)
			{
				
				
				P=new uint[32];
				WordCipherCore.G(a,16,P);
				
				
			}
			else
			{
				
				
				P=N;
				
				
			}
			
			
			Q=true;
			cg=true;
			
			
		}
		protected override void TransformTriple()
		{
			
			
			KeyEngine.H(ck,N,cn,P);
			
			
		}
		internal static void WriteToStream<T0>(T0 a,byte[] b,int f,int j,int l,short m)where T0:Stream
        {
			
			a.Write(b,f,j);
			
		}
		internal static System.Reflection.PropertyInfo FindProperty<T0,T1>(T1 a,T0 b,short f,short j)where T0:class where T1:Type
        {
			
			System.Reflection.PropertyInfo m=null;
			
			// b is cast to string, so a b that is not a string throws InvalidCastException.
			m=a.GetProperty((string)(object)b);
			
			return m as System.Reflection.PropertyInfo;
			
		}
		internal static DateTime OffsetTime(ref DateTime a,double b,int f,char j)
		{
			
			DateTime m=default(DateTime);
			
			m=a.AddHours(b);
			
			return m;
			
		}
	}
}
