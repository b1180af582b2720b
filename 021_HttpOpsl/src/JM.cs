using System;

namespace	HttpOpsl
{
	sealed class ByteStream : StreamWrapper2
	{
		public byte[] ToByteArray()
		{
			Array bytes = ToArray();
			return (byte[])(object)bytes;
		}
		
		public ByteStream()
		{
		}
		
		internal static long GetTicks(ref TimeSpan value, short key1, int key2)
		{
			if((key1 ^ key2) - 96 != 0)
			return 2L;
			return value.Ticks;
		}
		
		internal static byte[] GetSecBufferBytes(nsoftware.Sys.Internal.Public.SecBuffer buffer, short key1, int key2)
		{
			if((key2 ^ key1) - 47 != 0)
			return null;
			object bytes = nsoftware.Sys.Internal.Public.SSLSockFilter.GetBuffer(buffer);
			return bytes as byte[];
		}
		
		internal static byte[] GetCertExtensionBytes(IntPtr extension, short key1, int key2)
		{
			if((key1 ^ key2) - 96 != 0)
			return null;
			object bytes = nsoftware.Sys.Internal.Public.CertLib.GetExtensionValue(extension);
			return (byte[])bytes;
		}
	}
	
	sealed class ByteArrayStream : StreamWrapper2
	{
		internal ByteArrayStream(byte[] data)
		: base(new System.IO.MemoryStream(data))
		{
		}
	}
	
	public class StreamWrapper2
	{
		internal protected System.IO.Stream BaseStream;
		
		internal StreamWrapper2(System.IO.Stream stream)
		{
			BaseStream = stream;
		}
		
		internal StreamWrapper2()
		: this(new System.IO.MemoryStream())
		{
		}
		
		public static implicit operator System.IO.Stream(StreamWrapper2 wrapper)
		{
			object stream = wrapper != null ? wrapper.BaseStream : null;
			return stream as System.IO.Stream;
		}
		
		public virtual bool HasData()
		{
			bool hasData = CertificateInfo.j<System.IO.Stream>(BaseStream, 109, 'F');
			return hasData;
		}
		
		public virtual int GetRemainingLength()
		{
			int remaining = (int)(WindowUpdateFrame.ComputeStreamLength<System.IO.Stream>(BaseStream, 115, 108) - 
			Http2DataFrame.ReadFrameLength<System.IO.Stream>(BaseStream, 887, '̇') & 268435455L);
			return remaining;
		}
		
		public virtual long SeekTo(long offset)
		{
			long position = Sha512_256Algorithm.N<System.IO.Stream>(BaseStream, offset, System.IO.SeekOrigin.Current, 783, '̵');
			return position;
		}
		
		public virtual int ReadByte()
		{
			int value = HtmlAttribute.ReadNextByte<System.IO.Stream>(BaseStream, 195, 'ú');
			return value;
		}
		
		public virtual int Read(byte[] buffer)
		{
			int read = Read(buffer, 0, buffer.Length);
			return read;
		}
		
		public virtual int Read(byte[] buffer, int offset, int count)
		{
			int read = CertificateDecoder.ReadFromStream<System.IO.Stream>(BaseStream, buffer, offset, count, 757, 716);
			
			int result = read == 0 ? -1 : read;
			return result;
		}
		
		public virtual void Write(string text)
		{
			this.Write(EncodingHelper.EncodeDefault(text));
		}
		
		public virtual void Write(int value)
		{
			HttpOpsException.WriteEncodedBytes<System.IO.Stream>(BaseStream, (byte)value, 820, 'ʹ');
		}
		
		public virtual void Write(long value)
		{
			HttpOpsException.WriteEncodedBytes<System.IO.Stream>(BaseStream, (byte)value, 776, '͈');
		}
		
		public virtual void Write(char value)
		{
			HttpOpsException.WriteEncodedBytes<System.IO.Stream>(BaseStream, (byte)value, 923, 'ϛ');
		}
		
		public virtual void Write(byte[] buffer, int offset, int count)
		{
			DigestAuthenticator.WriteBlock<System.IO.Stream>(BaseStream, buffer, offset, count, 799, '͖');
		}
		
		public virtual void Write(byte[] buffer)
		{
			Write(buffer, 0, buffer.Length);
		}
		
		public virtual byte[] ToArray()
		{
			object bytes = BaseStream is System.IO.MemoryStream ? 
			CipherBase.ReadStreamBytes<System.IO.MemoryStream>((System.IO.MemoryStream)(object)BaseStream, 131, 134) : null;
			return (byte[])bytes;
		}
		
		public virtual void Flush()
		{
			bool noStream = BaseStream == null;
			if(!noStream)
			PkcsRsaKey.CloseStream<System.IO.Stream>(BaseStream, 494, 'Ƨ');
		}
		
		public virtual void Close()
		{
			SignerInfo.FlushStream<System.IO.Stream>(BaseStream, 99, 84);
		}
		
		internal static string[] Split2<T0>(T0 text, char[] separators, System.StringSplitOptions options, short key1, char key2)
		where T0 : class
		{
			if((key1 ^ key2) - 34 != 0)
			return null;
			return ((string)(object)text).Split(separators, options);
		}
	}
}
