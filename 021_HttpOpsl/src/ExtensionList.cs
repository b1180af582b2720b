/*
 * List of Extension children, encoded in order into a buffer wrapped with th (48). CreateChild
 * makes each decoded entry an Extension. The class also holds a static helper that deletes a file
 * by path.
 */
using System;
using System.IO;

namespace HttpOpsl
{
	internal sealed class ExtensionList : Asn1Collection
	{
		public ExtensionList()
		{
			th = 48;
		}

		public override void Encode(BerReader output)
		{
			BerReader inner = new BerReader();
			for (int i = 0; i < x.G(); i++)
			{
				if (!(x.N(i) is Extension))
				{
					throw new HttpOpsException(222, "Type validation error in Extensions.");
				}
				((Extension)x.N(i)).Encode(inner);
			}
			inner.SetLength(th);
			output.WriteEncodedChunk(inner.EncodeChunk());
		}

		protected internal override AsnElement CreateChild()
		{
			return new Extension();
		}

		internal static void DeleteFile<T0>(T0 path, char keyA, int keyB) where T0 : class
		{
			// path is converted with as, so an argument that is not a string reaches File.Delete
			// as null, which throws ArgumentNullException.
			File.Delete(path as string);
		}
	}
}
