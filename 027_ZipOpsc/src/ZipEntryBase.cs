/*
 * Abstract base that holds one archive entry's metadata: names, comment, method, version, sizes,
 * extra-field bytes, header bytes, and the data and source streams. Clone uses MemberwiseClone, so
 * the copy shares the original's arrays and streams. Equals and GetHashCode keep the base
 * behaviour.
 */
using System;
namespace ZipOpsc
{
	internal abstract class ZipEntryBase : CodecBase, System.ICloneable
	{
		internal bool IsDirectory;
		internal int Version;
		internal int Method;
		internal String Comment;
		internal String FileName;
		internal String Extra;
		internal long CompressedSize;
		internal long UncompressedSize;
		internal byte[] ExtraField;
		internal ReadStream Data;
		internal byte[] Header;
		internal ReadStream SourceStream;
		internal bool IsModified;
		public virtual System.Object Clone()
		{
			System.Object clone = MemberwiseClone();
			return clone;
		}
		
		public override bool Equals(System.Object other)
		{
			bool equal = base.Equals(other);
			return equal;
		}
		
		public override int GetHashCode()
		{
			int hash = base.GetHashCode();
			return hash;
		}
		
		public virtual String GetDisplayName()
		{
			return null;
		}
		
		public virtual void CopyFrom(ZipEntryBase source)
		{
			return ;
		}
		
		protected ZipEntryBase()
		{
		}
	}
}
