/*
 * Represents one general-name choice as a context-specific element, keeping its text in Text and
 * its choice number in LastTag. Decode picks the inner element from the low four bits of the
 * identifier byte, turns its content into text, and sets tag to the choice with bit 128 set.
 * WriteTo goes the other way, turning Text back into content, but only for choices 1, 2, 6 and 7.
 */
using System;
using nsoftware.Sys.Internal.Public;

namespace QuadeRix
{
	internal sealed class SubjectAltName : BerElement
	{
		internal string Text = "";

		internal int LastTag = 0;

		public SubjectAltName()
		{
			this.tag = 160;
		}

		public override void WriteTo(BerCodec a)
		{
			BerCodec Item = new BerCodec();
			Item.SetDepth(this.tag);
			// Choice 0 is not among the written cases, so it reaches the default, which throws.
			this.LastTag = (this.tag & 15);
			int s = this.tag & 15;
			switch (s)
			{
			case 1:
			case 2:
			case 6:
				Item.WriteRaw(EncodingHelper.EncodeDefault(this.Text));
				break;
			case 7:
			{
				string[] array = EncodingHelper.SplitTextDefault(this.Text, ".");
				bool flag = array.Length != 4;
				if (flag)
				{
					throw new ConnectionException(PathAndCryptoSupport.JoinPaths<string, string>(this.Text, " not supported", 603, 636));
				}
				byte[] array2 = new byte[4];
				array2[0] = (byte)(NumberParser.ParseIntValue<string>(array[0], 126, 47) & 255);
				array2[1] = (byte)(NumberParser.ParseIntValue<string>(array[1], 454, 407) & 255);
				array2[2] = (byte)(NumberParser.ParseIntValue<string>(array[2], 981, 900) & 255);
				array2[3] = (byte)(NumberParser.ParseIntValue<string>(array[3], 144, 193) & 255);
				Item.WriteRaw(array2);
				break;
			}
			default:
				throw new ConnectionException("SubjectAltName:" + this.tag + " not supported.");
			}
			a.WriteEncodedValue(Item.BuildEncodedValue());
		}

		public override int Decode(byte[] a, int c)
		{
			// At or past the end of the buffer nothing is read and the offset comes back
			// unchanged.
			bool q = c < a.Length;
			int result;
			if (q)
			{
				// num keeps the start offset, so an unfinished child makes Decode return where it
				// began.
				int num = c;
				BerElement element = null;
				// The choice comes from the low four bits of the identifier byte; a choice other
				// than 0, 1, 2, 6 or 7 (a directory name, a registered ID ...) is read as raw bytes and
				// gets no text, so the lists of names leave it out.
				int kind = ReadByte(a, c) & 15;
				this.LastTag = kind;
				switch (kind)
				{
				case 0:
					element = new ContentInfo2();
					break;
				case 1:
				case 2:
				case 6:
					element = new Ia5String();
					break;
				case 7:
				default:
					element = new OctetString2();
					break;
				}
				// For example, an identifier byte of 0x82 gives kind 2 and tag 130.
				this.tag = (kind | 128);
				// The child is given the identifier byte actually found, such as 0x82, in place of
				// its own default tag.
				element.SetTag(ReadByte(a, c));
				c = element.Decode(a, c);
				bool y = element.finished;
				if (y)
				{
					bool flag = kind == 0 && TextHelper2.Matches<string, string>(((ContentInfo2)element).Identifier.Oid, "1.3.6.1.4.1.311.20.2.3", 927, 936);
					if (flag)
					{
						byte[] content = ((ContentInfo2)element).Extensions.InnerCodec.content;
						int n = 0;
						// The text stops at the first zero byte. Content 'a', 'b', 0 gives n = 2
						// and the text "ab".
						while (n < content.Length && content[n] != 0)
						{
							n++;
						}
						this.Text = EncodingHelper.DecodeRangeText(content, 0, n);
					}
					else
					{
						bool flag2 = kind == 7;
						if (flag2)
						{
							bool flag3 = element.content.Length != 4;
							if (flag3)
							{
								throw new ConnectionException(446, "Error decoding.");
							}
							this.Text = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[]
							{
								element.content[0] & 255,
								".",
								element.content[1] & 255,
								".",
								element.content[2] & 255,
								".",
								element.content[3] & 255
							}, 917, 'ϖ');
						}
						else
						{
							// Choice 0 with a different identifier also lands here, because 0 <=
							// 2, and its content is read as text. Every remaining choice gets
							// null.
							this.Text = kind <= 2 || kind == 6 ? EncodingHelper.DecodeBytesToText(element.content) : null;
						}
					}
					// Copying the child's lengths means this element carries the lengths of the
					// child just decoded.
					base.length = element.length;
					base.contentLength = element.contentLength;
					c = this.SkipEndOfContents(a, c);
					result = c;
				}
				else
				{
					result = num;
				}
			}
			else
			{
				result = c;
			}
			return result;
		}

		internal static Delegate CombineDelegates<T0, T1>(T0 first, T1 second, int key1, int key2) where T0 : Delegate where T1 : Delegate
		{
			// Delegate.Combine joins the two invocation lists, first's before second's. A null
			// argument yields the other delegate.
			return Delegate.Combine(first, second);
		}

		internal static bool VerifyDetachedSignature(ref CRYPT_VERIFY_MESSAGE_PARA para, uint index, byte[] signature, byte[] data, int length, IntPtr certificate, char key1, char key2)
		{
			return SystemCrypto.CryptVerifyDetachedMessageSignature(ref para, index, signature, data, length, certificate);
		}

		internal sealed class ContextHolder
		{
			internal ContextHolder()
			{
			}

			internal IRecordBatchReader Context;
		}
	}
}
