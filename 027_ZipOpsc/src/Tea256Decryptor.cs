using System.Security.Cryptography;

namespace ZipOpsc
{
	internal sealed class Tea256Decryptor : ModeTransformBase
	{
		internal static int GetCapacity<T0>(T0 builder, int key1, int key2) where T0 : class
		{
			return ((System.Text.StringBuilder)(object)builder).Capacity;
		}

		internal static string GetExceptionMessage<T0>(T0 error, int key1, int key2) where T0 : System.Exception
		{
			return error.Message;
		}

		internal Tea256Decryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
			: base(iv, 16, 16, mode, padding)
		{
			cp = new uint[40];
			h = new uint[1024];
			TeaKernel.K(key, cp, h);
			N = true;
			ca = true;
		}

		protected override void ProcessRounds()
		{
			if (cf == CipherMode.CFB || cf == CipherMode.OFB)
			{
				TeaKernel.J(cd, cp, h);
			}
			else
			{
				TeaKernel.g(cd, cp, h);
			}
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct ArrayListHolder
		{
			internal System.Collections.ArrayList Items;
		}

		internal sealed class UShortBuffer
		{
			internal ushort[] Values;

			internal UShortBuffer()
			{
			}
		}
	}
}
