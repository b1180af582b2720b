/*
 * Declares two state constants and a struct grouping a crypto transform, a byte buffer and an
 * offset for a transform in progress.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace QuadeRix
{
	internal sealed class CipherContext
	{
		internal const int StateIdle = 0;

		internal const int StateBusy = 1;

		public CipherContext()
		{
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct TransformState
		{
			internal ICryptoTransform Transform;

			internal byte[] Buffer;

			internal int Offset;
		}
	}
}
