/*
 * Encodes and decodes a tag-48 element of four parts in a fixed order: Prefix, Suffix, Middle,
 * then Terminator. DecodeContent returns the offset reached at the first part that reports
 * incomplete. The end-of-content step therefore runs only after all four parts are complete.
 */
using System;
using System.Collections;
using SFTPConnector10U;

namespace SFTPConnector10U
{
    internal sealed class PrefixedTerminatedBlock : AsnElement
	{
		internal PreAuthenticationHelper Prefix = new PreAuthenticationHelper();

		internal TextEncodingWrapper Suffix = new TextEncodingWrapper();

		internal SubjectPublicKeyInfo Middle = new SubjectPublicKeyInfo();

		internal SetOfAttributeEntries Terminator = new SetOfAttributeEntries();

		public PrefixedTerminatedBlock()
		{
			this.Tag = 48;
			// Terminator's tag is set to 160 after its own constructor has run. This is the tag it
			// writes and expects inside this block.
			this.Terminator.Tag = 160;
		}

		public override void WriteTo(Asn1Reader output)
		{
			Asn1Reader content = new Asn1Reader();
			this.Prefix.WriteTo(content);
			this.Suffix.WriteTo(content);
			this.Middle.WriteTo(content);
			this.Terminator.WriteTo(content);
			content.SetOffset(this.Tag);
			output.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = this.Prefix.Decode(data, offset);
			int result;
			bool flag = this.Prefix.IsComplete;
			if (!flag)
			{
				result = offset;
			}
			else
			{
				offset = this.Suffix.Decode(data, offset);
				flag = this.Suffix.IsComplete;
				if (!flag)
				{
					result = offset;
				}
				else
				{
					offset = this.Middle.Decode(data, offset);
					flag = this.Middle.IsComplete;
					if (!flag)
					{
						result = offset;
					}
					else
					{
						offset = this.Terminator.Decode(data, offset);
						flag = this.Terminator.IsComplete;
						if (!flag)
						{
							result = offset;
						}
						else
						{
							offset = this.DecodeEndOfContent(data, offset);
							result = offset;
						}
					}
				}
			}
			return result;
		}

		internal static bool ContainsKeyOf<T0, T1>(T0 table, T1 key, short key1, int key2) where T0 : Hashtable
		{
			// Plain Hashtable.ContainsKey lookup; a null key throws ArgumentNullException.
			return table.ContainsKey(key);
		}

		internal static void PrintMessage<T0>(T0 message, int key1, short key2) where T0 : class
		{
			// Casts message to string and prints it with Console.WriteLine; a null message prints
			// an empty line.
			Console.WriteLine((string)(object)message);
		}
	}
}
