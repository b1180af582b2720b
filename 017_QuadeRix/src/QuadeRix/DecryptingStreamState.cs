using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>Holds the state DecryptingStream keeps in its cryptoState field.</summary>
	internal sealed class DecryptingStreamState
	{
		/// <summary>The transform (P), the work buffer (H) and the bytes ready in it (T).</summary>
		internal sealed class TransformState
		{
			internal ICryptoTransform P;
			internal byte[] H;
			internal int T;
		}
	}
}
