/*
 * Read-only record of a decoded tag: its class (one of the Universal to Private constants), tag
 * number, flags and length. The number and flags are stored in the ItemIndex and ItemCount fields
 * of a private ScanContext and are read back through GetTagNumber and GetFlags. ShortBuffer is a
 * separate holder of a short array.
 */
using System.Runtime.CompilerServices;
using MelmeTro;

namespace QuadeRix
{
	internal sealed class TagHeader
	{
		public const int Universal = 0;

		public const int Application = 1;

		public const int ContextSpecific = 2;

		public const int Private = 3;

		public const int Constructed = 4;

		public TagHeader(int tagClass, int tagNumber, int flags, int length)
		{
			this.tagClass = tagClass;
			this.scanContext.ItemIndex = tagNumber;
			this.scanContext.ItemCount = flags;
			this.length = length;
		}

		public int GetTagNumber()
		{
			int tagNumber = this.scanContext.ItemIndex;
			return tagNumber;
		}

		public int GetFlags()
		{
			int flags = this.scanContext.ItemCount;
			return flags;
		}

		public int GetLength()
		{
			int result = this.length;
			return result;
		}

		public int GetTagClass()
		{
			int result = this.tagClass;
			return result;
		}

		private int length;

		private int tagClass;

		private ScanContext scanContext = new ScanContext();

		internal sealed class ShortBuffer
		{
			internal short[] Values;

			internal ShortBuffer()
			{
			}
		}
	}
}
