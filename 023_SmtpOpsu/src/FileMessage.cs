using System;
using System.IO;
namespace SmtpOpsu
{
	
	internal sealed class FileMessage : AsnElement
	{
		
		internal BuilderCharReader Label = new BuilderCharReader();
		
		internal BuilderCharReader Value = new BuilderCharReader();
		public FileMessage()
		{
			ExpectedTag = 48;
		}
		public override void Encode(Asn1Codec codec)
		{
			Asn1Codec inner = new Asn1Codec();
			Label.Encode(inner);
			Value.Encode(inner);
			inner.SetIdentifier(ExpectedTag);
			codec.WriteEncoded(inner.BuildEncoding());
		}
		protected internal override int Decode(byte[] data, int offset)
		{
			offset = Label.ReadFrom(data, offset);
			int result;
			bool ok = Label.IsComplete;
			if (!ok)
			{
				result = offset;
			}
			else
			{
				offset = Value.ReadFrom(data, offset);
				ok = Value.IsComplete;
				if (!ok)
				{
					result = offset;
				}
				else
				{
					offset = this.SkipEndOfContent(data, offset);
					result = offset;
				}
			}
			return result;
		}
		
		internal static FileStream OpenFile<T0>(T0 file, FileMode mode, FileAccess access, int seed1, short seed2) where T0 : class
		{
			Stream content = File.Open(file as string, mode, access);
			return content as FileStream;
		}
		internal sealed class DataBlock
		{
			
			internal uint[] Data;
			
			internal int Length;
			
			internal uint Checksum;
			
			internal bool IsFinal;
			
			internal uint[] Buffer;
			internal DataBlock()
			{
			}
		}
	}
}
