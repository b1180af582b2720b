using System.Security.Cryptography;

namespace QuadeRix
{
	/// <summary>Holds the state DecryptingStream keeps in its cryptoState field.</summary>
	internal sealed class DecryptingStreamState
	{
		/// <summary>The transform, the work buffer and the bytes ready in it.</summary>
		internal sealed class TransformState
		{
			internal ICryptoTransform Transform;
			internal byte[] Buffer;
			internal int Count;
		}
	}
}
