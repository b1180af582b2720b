using System.Net.Sockets;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace FenreNix
{
	/// <summary>
	/// Utility functions to be used by the SMTP and POP connection classes.
	/// </summary>
	internal sealed class AddressParser
	{
		/// <summary>
		/// Generates a unique boundary string for use in a MIME message.  
		/// </summary>
		public static string CreateToken(SocketConnection connection)
		{
			object prefix = EntryContext.j<object, object>("", Rc2Cipher.GetObjectHash<object>(connection, 203, 214), 646, 683);
			long num = ByteHelper.UnixTimeMillis() + Rc2Cipher.GetObjectHash<object>((string)prefix, 470, 459);
			return PemConverter.ToHexString(8, PemConverter.ToHexString(6, (string)prefix + num));
		}

		public static string NormalizeAddress(string address, string domain)
		{
			if(CertificateStore4.FindCharIndex<string>(domain, '<', 'ϲ', 'Ϻ') >= 0)
			{
				int i = CertificateStore4.FindCharIndex<string>(domain, '<', '͛', '͓') + 1;

				if(i > 0)
				{
					int j = BracketFinder.v<string>(domain, '>', i, 93, '>');

					if(j > i)
						domain = TextConverter.Substring(domain, i, j);	//<a@b> -> a@b
					else
						domain = TextConverter.TailOf(domain, i);		//<a@b -> a@b
				}
			}
				
			if(CertificateStore4.FindCharIndex<string>(address, '@', '\u008E', '\u0086') < 0)
			{
				int i = CertificateStore4.FindCharIndex<string>(domain, '@', 'Ɗ', 'Ƃ');

				if(i > 0)
					domain = TextConverter.TailOf(domain, i);		//'a@b' -> '@b'
				else
					domain = MessageFormat.x<string, string>("@", domain, 'Ǥ', 'ǰ');	//'a' -> '@a'
					
				if(TextUtilities.IndexOfText<string, string>(address, domain, 51, 88) < 0)
				{
					address += domain;
				}
			}
			
			return address;
		}
	}

	/// <summary>
	/// Represents a Mail message attachment.
	/// </summary>
	internal sealed class NamedBlob: NodeBase
	{
		private PacketBuffer.CachedValue entry;

		/// <summary>
		/// Construct an attachment from a stream of bytes.  Name is the filename to give it.
		/// </summary>
		public NamedBlob(string name, byte[] content)
		{
			entry = new PacketBuffer.CachedValue();
			entry.Key = "";
			entry.Data = new byte[]{};
			entry.Key = name;
			entry.Data = content;
		}

		/// <summary>
		/// Attachment file Name.
		/// </summary>
		public string GetName()
		{
			return entry.Key;
		}
		/// <summary>
		/// The attached file data.
		/// </summary>
		public byte[] GetContent()
		{
			return (byte[])entry.Data;
		}
		/// <summary>
		/// Sets the attached file data.
		/// </summary>
		public void SetContent(byte[] content)
		{
			entry.Data = (byte[]) PemConverter.CopyBytes(content);
		}

		public override object Clone()
		{
			return this.MemberwiseClone();
		}

		internal static byte[] StreamToBytes<T0>(T0 stream, char check, int token) where T0 : MemoryStream
		{
			byte[] bytes = null;
			bytes = stream.ToArray();
			return bytes;
		}

		internal static ICryptoTransform GetDecryptor<T0>(T0 algorithm, int check, int token) where T0 : SymmetricAlgorithm
		{
			ICryptoTransform transform = null;
			transform = algorithm.CreateDecryptor();
			return transform;
		}

		internal static void ShutdownSocket<T0>(T0 socket, System.Net.Sockets.SocketShutdown how, short check, int token) where T0 : System.Net.Sockets.Socket
		{
			socket.Shutdown(how);
		}
	}
	
}
