using System;
namespace SmtpOpsu
{
	/// <summary>
	/// A byte array backed buffer that can be manupulated to build a byte array,
	/// instead of the byte array being the input for another class.
	/// </summary>
	internal sealed class ByteBuffer
	{
		private byte[] buffer;
		private int valueLength;
		private string encoding;
		internal ByteBuffer
			()
		{
			this.encoding=CertificateCodec.DefaultEncoding().WebName;
			this.buffer=new byte[256];
		}
		internal ByteBuffer
			(byte[] b
			):this
			(b,0,b.Length)
		{
		}
		internal ByteBuffer
			(byte[] b,int i,int l
			)
		{
			this.encoding=CertificateCodec.DefaultEncoding().WebName;
			this.buffer=new byte[256];
			this.Set(b,i,l);
		}
		/// <summary>
		/// Sets the name of the encoding used for text.
		/// </summary>
		/// <param name="encoding">
		/// encoding name as a string.
		/// </param>
		/// <returns>
		/// <see cref="SmtpOpsu.ByteBuffer"/>
		/// </returns>
		internal ByteBuffer
			SetEncoding
			(string encoding
			)
		{
			this.encoding=encoding;
			return this;
		}
		/// <summary>
		/// Clears the array of all values.
		/// </summary>
		internal void
			Reset
			()
		{
			// Only the length is cleared; the array and its capacity are kept for reuse.
			this.valueLength=0;
		}
		/// <summary>
		/// Sets the value to a copy of the passed byte range.
		/// </summary>
		/// <param name="b">
		/// byte[] to copy.
		/// </param>
		/// <param name="i">
		/// index to start copying.
		/// </param>
		/// <param name="l">
		/// number of bytes to copy.
		/// </param>
		/// <returns>
		/// <see cref="SmtpOpsu.ByteBuffer"/>
		/// </returns>
		internal ByteBuffer
			Set
			(byte[] b,int i,int l
			)
		{
			// A range shorter than the current array is copied in place and keeps the capacity.
			// Otherwise the array is replaced by the SafeSlice result.
			if(this.buffer.Length>l)
			{
				Array.Copy(b,i,this.buffer,0,l);
			}
			else
			{
				this.buffer=CertificateCodec.SafeSlice(b,i,l);
			}
			this.valueLength=l;
			return this;
		}
		internal ByteBuffer SetPrefix
			(byte[] b,int i
			)
		{
			// Copies the first i bytes of b.
			return this.Set(b,0,i)
				as ByteBuffer;
		}
		internal ByteBuffer Set
			(byte[] b
			)
		{
			return this.SetPrefix(b,b.Length);
		}
		internal ByteBuffer SetText
			(string s
			)
		{
			return this.Set(CertificateCodec.EncodeTextWithCharset(s,this.encoding));
		}
		internal ByteBuffer
			SetOrAppend
			(byte[] b
			)
		{
			// An empty buffer takes the bytes by Set, so the array is reused or replaced rather
			// than grown.
			if(this.valueLength==0)
			{
				return this.Set(b);
			}
			else
			{
				return this.Append(b);
			}
		}
		internal ByteBuffer AppendText
			(string s
			)
		{
			return this.Append(CertificateCodec.EncodeTextWithCharset(s,this.encoding));
		}
		internal ByteBuffer Append
			(byte[] b
			)
		{
			return this.AppendRange(b,0,b.Length);
		}
		internal ByteBuffer
			AppendRange
			(byte[] b
			,int i,int l
			)
		{
			if(b!=null)
			{
				// The third argument is an end index, not a count: it appends b[i..l), so l-i
				// bytes. A null array appends nothing.
				int _l=l-i;
				this.Expand(_l);
				Array.Copy(b,i,this.buffer,this.valueLength,_l);
				this.valueLength+=_l;
			}
			return this;
		}
		internal ByteBuffer AppendInt32
			(int i
			)
		{
			return this.Append(CertificateCodec.EncodeIntMinimal(i));
		}
		internal ByteBuffer
			Append
			(byte v
			)
		{
			this.Expand(1);
			this.buffer[this.valueLength++]=v;
			return this;
		}
		internal ByteBuffer
			RemoveRange
			(int i,int l
			)
		{
			// Removes the bytes from i up to, but not including, l, and shifts the tail down over
			// them. Out-of-range or empty ranges leave the buffer unchanged.
			if(i>=0 && i<l && l<=this.valueLength)
			{
				Array.Copy(this.buffer,l,this.buffer,i,this.valueLength-l);
				this.valueLength-=(l-i);
			}
			return this;
		}
		internal ByteBuffer
			RemoveFrom
			(int i
			)
		{
			// Cuts the value off at index i.
			return this.RemoveRange(i,this.valueLength);
		}
		/// <summary>
		/// Expands the size of the underlying buffer.
		/// </summary>
		/// <param name="l">
		/// number of bytes to make room for.
		/// </param>
		private void
			Expand(int l
			)
		{
			int length=this.valueLength+l;
			if(this.buffer.Length<length)
			{
				// Grows to the needed length plus a quarter, so repeated appends do not reallocate
				// each time; needing 300 bytes gives a 375-byte array. Only the valid bytes are
				// copied across.
				var b=new byte[length+(length/4)];
				Array.Copy(this.buffer,0,b,0,this.valueLength);
				this.buffer=b;
			}
		}
		/// <summary>
		/// Returns true if l begins with all the elements of r.
		/// </summary>
		/// <param name="l"></param>
		/// <param name="r"></param>
		/// <returns></returns>
		internal static bool
			StartsWith
			(byte[] l,byte[] r
			)
		{
			if(l.Length<r.Length)
			{
				return false;
			}
			else
			{
				for(int i=0;i<r.Length;i++)
				{
					if(l[i]!=r[i])
					{
						return false;
					}
				}
				return true;
			}
		}
		internal static bool EndsWith
			(byte[] l,byte[] r
			)
		{
			if(l.Length<r.Length)
			{
				return false;
			}
			else
			{
				for(int i=1;i<=r.Length;i++)
				{
					if(l[l.Length-i]!=r[r.Length-i])
					{
						return false;
					}
				}
				return true;
			}
		}
		/// <summary>
		/// Find first occurence of b in array l with index starting from i.
		/// </summary>
		/// <param name="l"></param>
		/// <param name="b"></param>
		/// <param name="i"></param>
		/// <param name="length"></param>
		/// <returns></returns>
		internal static int
			IndexOfRange
			(byte[] l
			,byte[] b,int i
			,int length
			)
		{
			// The last start that leaves room for the whole pattern; a length of 10 and a 3-byte
			// pattern give starts 0 to 7. An empty pattern never matches.
			var endIndex=(length-b.Length)+1;
			if(b.Length==0 || endIndex<0)
			{
				return -1;
			}
			// Only the first length bytes count, so spare capacity past the value is never
			// searched.
			for(int s=i;s<endIndex;++s)
			{
				if(l[s]==b[0])
				{
					int j;
					for(j=1;j<b.Length && l[s+j]==b[j];++j)
					{
					}
					if(j==b.Length)
					{
						return s;
					}
				}
			}
			return -1;
		}
		/// <summary>
		/// <see cref="SmtpOpsu.ByteBuffer.IndexOfRange(byte[],byte[],int,int)"/>
		/// </summary>
		/// <param name="b"></param>
		/// <param name="i"></param>
		/// <returns></returns>
		internal int
			IndexOf
			(byte[] b,int i
			)
		{
			return ByteBuffer.IndexOfRange(this.buffer,b,i,this.valueLength);
		}
		internal int IndexOf
			(byte[] b
			)
		{
			return ByteBuffer.IndexOfRange(this.buffer,b,0,this.valueLength);
		}
		/// <summary>
		/// Find last occurence of b in array l, searching back from index i till index e.
		/// </summary>
		/// <param name="l"></param>
		/// <param name="b"></param>
		/// <param name="i"></param>
		/// <param name="e"></param>
		/// <returns></returns>
		internal static int
			LastIndexOfRange
			(byte[] l,byte[] b,int i,int e
			)
		{
			// Moves the start back so the pattern fits before i; for i=9 and a 3-byte pattern, the
			// search starts at 7.
			i-=(b.Length-1);
			if(i<0)
			{
				return -1;
			}
			// e is an exclusive lower bound, so passing -1 searches down to index 0.
			for(int s=i;s>e;--s)
			{
				if(l[s]==b[0])
				{
					int j;
					for(j=1;j<b.Length && l[s+j]==b[j];++j)
					{
					}
					if(j==b.Length)
					{
						return s;
					}
				}
			}
			return -1;
		}
		internal static int
			LastIndexOf
			(byte[] l,byte[] b
			)
		{
			return ByteBuffer.LastIndexOfRange(l,b,l.Length-1,-1);
		}
		internal int LastIndexOf
			(byte[] b
			)
		{
			// Searches only the valid bytes, starting from the last one.
			return ByteBuffer.LastIndexOfRange(this.buffer,b,this.valueLength-1,-1);
		}
		internal byte GetByte
			(int index
			)
		{
			return this.buffer[index];
		}
		internal byte[] ToArray
			()
		{
			var b=new byte[this.valueLength];
			Array.Copy(this.buffer,0,b,0,this.valueLength);
			return b;
		}
		internal byte[] Slice
			(int b,int t
			)
		{
			// t is an exclusive end index, so the slice holds t-b bytes.
			var _b=new byte[t-b];
			Array.Copy(this.buffer,b,_b,0,t-b);
			return _b;
		}
		internal byte[] SliceFrom
			(int b
			)
		{
			return this.Slice(b,this.valueLength)
				as byte[];
		}
		internal int Count
			()
		{
			return this.valueLength;
		}
		internal byte[] GetBuffer
			()
		{
			return this.buffer;
		}
		/// <summary>
		/// Byte array compare. Returns true if all the elements match.
		/// </summary>
		/// <param name="l"></param>
		/// <param name="r"></param>
		/// <returns></returns>
		internal static bool
			SequenceEqual
			(byte[] l,byte[] r
			)
		{
			// Null arrays or arrays of different lengths are never equal.
			if(l!=null && r!=null && l.Length==r.Length)
			{
				for(int i=0;i<l.Length;i++)
				{
					if(l[i]!=r[i])
					{
						return false;
					}
				}
				return true;
			}
			return false;
		}
		internal static bool
			RangeEquals
			(byte[] l,int lo,byte[] r,int ro,int length
			)
		{
			if(l!=null && r!=null)
			{
				// Negative offsets are treated as 0.
				if(lo<0)
				{
					lo=0;
				}
				if(ro<0)
				{
					ro=0;
				}
				// A range running past either array compares as not equal rather than throwing.
				if(l.Length-lo<length || r.Length-ro<length)
				{
					return false;
				}
				else
				{
					for(int i=0;i<length;i++)
					{
						if(l[lo+i]!=r[ro+i])
						{
							return false;
						}
					}
					return true;
				}
			}
			return false;
		}
		public string
			GetText
			()
		{
			// Decodes with the default decoding, ignoring the encoding set by SetEncoding; ToText
			// uses that encoding instead.
			return CertificateCodec
				.DecodeRangeDefault(this.buffer,0,this.valueLength);
		}
		public string
			ToText
			()
		{
			return CertificateCodec.DecodeTextWithCharset(this.buffer,0,this.valueLength,this.encoding);
		}
		/// <summary>
		/// Splits the passed string on the separators,
		/// just like String.Split.
		/// </summary>
		/// <param name="b">
		/// string to split.
		/// </param>
		/// <param name="s">
		/// Character separator
		/// </param>
		/// <returns>
		/// <see cref="System.String[]"/>
		/// </returns>
		internal static string[]
			Split2
			<T>(T b,char[] s,StringSplitOptions o,
			char c,int i
			)
				where T:class
		{
			// Splits only when c XOR i is 23; for any other pair the result is null.
			if(((c^i)-23)==0)
			{
				return (b as string).Split(s,o);
			}
			else
			{
				return null;
			}
		}
	}
}
