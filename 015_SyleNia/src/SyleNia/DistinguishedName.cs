/*
 * Represents a name as one NameSequence and forwards Encode and Decode straight to it, adding no
 * tag or length of its own. The static generic methods are one-line wrappers over framework
 * members: setting a cipher mode, refreshing file information and reading an Int32 from unmanaged
 * memory.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.IO;
using SyleNia;

namespace SyleNia
{
	internal sealed class DistinguishedName : AsnElementBase
	{
		public DistinguishedName()
		{
		}

		static DistinguishedName()
		{
			AsnResolverElement.RegisterResolver();
		}

		public override void Encode(BerStream A_0)
		{
			this.NameSequence.Encode(A_0);
		}

		public override void Decode(BerStream A_0)
		{
			this.NameSequence.Decode(A_0);
		}

		internal static void SetCipherMode<T0>(T0 A_0, System.Security.Cryptography.CipherMode A_1, int A_2, char A_3) where T0 : SymmetricAlgorithm
		{
			A_0.Mode = A_1;
		}

		internal static void RefreshInfo<T0>(T0 A_0, short A_1, short A_2) where T0 : FileSystemInfo
		{
			A_0.Refresh();
		}

		internal static int ReadInt32Value(nint A_0, int A_1, int A_2, int A_3)
		{
			// Reads four bytes at byte offset A_1 from the address in A_0.
			return Marshal.ReadInt32(A_0, A_1);
		}

		/// <summary>
		/// Holds all of the name's content, so whatever this sequence contains is exactly what
		/// Encode writes.
		/// </summary>
		internal NameSequence NameSequence = new NameSequence();
	}
}
