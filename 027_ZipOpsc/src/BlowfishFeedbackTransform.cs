using System;
using System.Reflection;
using System.Security.Cryptography;

namespace ZipOpsc
{
	/// <summary>
	/// Blowfish transform whose block direction depends on the mode, chosen on every block.
	/// </summary>
	internal sealed class BlowfishFeedbackTransform : AssemblyLoader
	{
		private uint[] sBox3;

		private ZipArchiveWorker.HashBuffers buffers;

		internal BlowfishFeedbackTransform(byte[] key, byte[] garble, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding) : base(garble, 8, 8, mode, padding)
		{
			this.buffers = new ZipArchiveWorker.HashBuffers();
			uint[] array = new uint[18UL];
			this.buffers.InputTable = array;
			this.V = new uint[256UL];
			uint[] u = new uint[256UL];
			this.buffers.KeyTable = u;
			this.sBox3 = new uint[256UL];
			uint[] l = new uint[256UL];
			this.buffers.OutputTable = l;
			// Argument order matters: the 18-entry table goes first, then the four 256-entry
			// tables in the same order the block routines take them.
			bO.x(key, this.buffers.InputTable, this.V, this.buffers.KeyTable, this.sBox3, this.buffers.OutputTable);
			this.N = true;
			this.ca = true;
		}

		protected override void ProcessRounds()
		{
			// CFB and OFB only ever run the cipher forward on the feedback register, so even
			// decryption uses bO.F here; other modes use bO.v.
			bool flag = this.cf == System.Security.Cryptography.CipherMode.CFB || this.cf == System.Security.Cryptography.CipherMode.OFB;
			if (flag)
			{
				bO.F(this.cd, this.buffers.InputTable, this.V, this.buffers.KeyTable, this.sBox3, this.buffers.OutputTable);
			}
			else
			{
				bO.v(this.cd, this.buffers.InputTable, this.V, this.buffers.KeyTable, this.sBox3, this.buffers.OutputTable);
			}
		}

		/// <summary>
		/// A propertyName that is not a string becomes null in the lookup.
		/// </summary>
		internal static PropertyInfo FindPropertyByName<T0, T1>(T0 type, T1 propertyName, char selector, short check) where T0 : Type where T1 : class
		{
			return type.GetProperty(propertyName as string);
		}

		/// <summary>
		/// Both arguments are cast with as, so a non-string text fails on the call.
		/// </summary>
		internal static int FindLastIndexOf<T0, T1>(T1 text, T0 value, short check, int selector) where T0 : class where T1 : class
		{
			return (text as string).LastIndexOf(value as string);
		}
	}
}
