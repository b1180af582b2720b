/*
 * Encodes a DER SEQUENCE of SafeContents elements and tells the collection to create SafeContents
 * items. Its static pass-throughs cover encoding lookup by name, DSA hash signing and socket
 * option reads.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
namespace XmlOpsu
{
	internal sealed class SafeContentsSequence : Asn1Collection
	{
		public SafeContentsSequence()
		{
			this.Tag = 48;
		}

		public override void Encode(Asn1Writer writer)
		{
			Asn1Writer mc = new Asn1Writer();
			int num = 0;
			while (num < this.Elements.ItemCount())
			{
				// Encoding stops with AsnDecodeException 222 at the first element that is not
				// SafeContents, and bytes already written to mc are dropped.
				bool flag = !(this.Elements.ItemAt(num) is SafeContents);
				if (flag)
				{
					throw new AsnDecodeException(222, "Type validation error in SafeContents.");
				}
				((SafeContents)this.Elements.ItemAt(num)).Encode(mc);
				num++;
			}
			mc.WrapWithTag(this.Tag);
			writer.WriteBytes(mc.ToArray());
		}

		protected internal override AsnElement CreateItem()
		{
			AsnElement result = new SafeContents();

			return result;
		}

		internal static Encoding GetEncodingByName(string name, int check1, int check2)
		{
			return Encoding.GetEncoding(name);
		}

		internal static byte[] SignDsaHash(DSACryptoServiceProvider provider, byte[] hash, string hashAlgorithmOid, int check1, int check2)
		{
			// SignHash takes the hash algorithm's OID string alongside the already computed hash.
			return provider.SignHash(hash, hashAlgorithmOid);
		}

		internal static object GetSocketOptionValue(Socket socket, SocketOptionLevel level, SocketOptionName optionName, int check1, int check2)
		{
			return socket.GetSocketOption(level, optionName);
		}
	}
}
