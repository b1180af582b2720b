using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;

namespace	HttpOpsl
{
	[System.Reflection.DefaultMember("Item")]
	public class TextBuilder
	{
		#region Headers
		
		[StructLayout(LayoutKind.Auto)]
		internal	struct RequestInfo
		{
			internal string Method;
			internal string Url;
			internal string ProtocolVersion;
			internal string Status;
			internal string Reason;
			internal string Referer;
			internal string Cookies;
			internal string UserAgent;
			internal string Accept;
			internal string ContentEncoding;
			internal string Charset;
			internal int Retries;
			internal string Proxy;
			internal string Realm;
			internal string Nonce;
			internal PropertyTable RequestHeaders;
			internal PropertyTable ResponseHeaders;
			internal PropertyTable Headers;
			internal PropertyTable Body;
			internal PropertyTable Trailers;
			internal string Boundary;
			internal string Salt;
			internal string Digest;
			internal int Timeout;
			internal byte[] Payload;
			internal string Prefix;
			internal string Suffix;
			internal string Note;
			internal string Tag;
			internal string Alias;
			internal string Path;
			internal string Query;
			internal string Fragment;
			internal string Session;
			internal bool IsSecure;
		}
		#endregion
		
		internal sealed class ParseState
		{
			internal int Offset;
			internal OrdinalComparer Comparer;
			internal string Label;
			internal bool IsQuoted;
			internal bool IsEscaped;
			internal bool IsDone;
			internal NamespaceScopes Source;
			internal bool IsFirst;
			internal bool IsOpen;
			internal TreeNode Owner;
			internal string Token;
			internal int Depth;
			internal bool HasValue;
			internal int Start;
			internal int Limit;
			internal int Remaining;
			internal int Capacity;
			internal bool IsActive;
			internal bool IsValid;
			internal string Message;
			internal Stack<NodeContext> Frames;
		}
		
		#region Constructors
		
		private StringBuilder builder;
		
		public TextBuilder()
		{
			builder = new StringBuilder();
		}
		#endregion
		
		public string Substring(int start, int length)
		{
			IEquatable<string> part = OAuthParameter.g<StringBuilder>(builder, start, length, 722, '˭');
			
			return (string)(object)part;
		}
		
		[System.Runtime.CompilerServices.SpecialName]
		public int GetLength()
		{
			int length = ByteStream.C<StringBuilder>(builder, 148, 150);
			return length;
		}
		
		public virtual TextBuilder Append(byte value)
		{
			OAuthSettings.I<StringBuilder>(builder, value, '¿', 166);
			
			object self = this;
			return self as TextBuilder;
		}
		
		public virtual TextBuilder Append(object value)
		{
			object self = Append(LegacyKeyDecoder.ToText<object>(value, 446, 397));
			return self as TextBuilder;
		}
		
		public virtual TextBuilder Append(TextBuilder value)
		{
			object self = Append(LegacyKeyDecoder.ToText<object>(value, 153, 170));
			return (TextBuilder)self;
		}
		
		public virtual TextBuilder Append(byte[] value)
		{
			object self = Append(value, 0, value.Length);
			return self as TextBuilder;
		}
		
		public virtual TextBuilder Append(byte[] value, int offset, int count)
		{
			StreamProxy.p<StringBuilder>(builder, 
			StaticTable.DecodeBytes<Encoding>(EncodingHelper.GetDefaultEncoding(), value, offset, count, 588, 621), 
			'ª', 249);
			
			object self = this;
			return (TextBuilder)self;
		}
		
		public virtual TextBuilder Append(string value)
		{
			ResetFrame.u<StringBuilder, string>(builder, value, 'k', '\'');
			
			object self = this;
			return (TextBuilder)self;
		}
		
		public virtual TextBuilder Append(char value)
		{
			AesEncryptor.L<StringBuilder>(builder, value, 948, 926);
			
			object self = this;
			return self as TextBuilder;
		}
		
		public virtual TextBuilder Insert(int index, string value)
		{
			ContentDataInfo.L<StringBuilder, string>(builder, index, value, 399, 442);
			
			object self = this;
			return self as TextBuilder;
		}
		
		public virtual TextBuilder Remove(int start, int end)
		{
			RsaKeyFactory.M<StringBuilder>(builder, start, end - start, 183, 191);
			
			object self = this;
			return self as TextBuilder;
		}
		
		public virtual TextBuilder Append(char[] value, int offset, int count)
		{
			AuthSafe.h<StringBuilder>(builder, value, offset, count, 'Ή', 941);
			
			object self = this;
			return self as TextBuilder;
		}
		
		public virtual byte[] ToBytes()
		{
			object bytes = EncodingHelper.EncodeDefault(LegacyKeyDecoder.ToText<object>(this, 187, 136));
			return bytes as byte[];
		}
		
		public override string ToString()
		{
			IConvertible text = LegacyKeyDecoder.ToText<object>(builder, 209, 226);
			return (string)(object)text;
		}
		
		[System.Runtime.CompilerServices.SpecialName]
		public void SetLength(int length)
		{
			DsaKeyFactory.j<StringBuilder>(builder, length, 763, 756);
		}
		
		internal static bool IsSocketBlocking<T0>(T0 socket, short key1, short key2)
		where T0 : Socket
		{
			if((key1 ^ key2) - 58 != 0)
			return true;
			return socket.Blocking;
		}
	}
}
