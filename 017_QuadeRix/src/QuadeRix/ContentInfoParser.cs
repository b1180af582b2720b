/*
 * Decodes and encodes a BER SEQUENCE (tag 48) of an object identifier followed by optional content
 * under context tag 160, whose inner parser is chosen by that identifier. Decoding is resumable:
 * each DecodeContent call moves through the identifier and then the content, and returns the
 * position it reached so a later call with more bytes can continue. The IBlockWriter2 given at
 * construction is handed to the inner parsers built for four of the five known identifiers.
 */
using QuadeRix;
using System;
using System.Net.Sockets;
namespace QuadeRix
{
	internal sealed class ContentInfoParser : BerElement
	{
		/// <summary>
		/// Error code carried by the ConnectionException thrown when the identifier matches none of
		/// the known strings.
		/// </summary>
		public const int ContentTypeErrorCode = 224;
		private IBlockWriter2 output;
		internal ObjectIdentifierDecoder ContentInfo = new ObjectIdentifierDecoder();
		/// <summary>
		/// Its length-known flag records whether content follows the identifier, and so whether the
		/// content is decoded and written.
		/// </summary>
		internal TaggedParameterCodec ContentHandler = new TaggedParameterCodec(160);
		public ContentInfoParser()
		{
			tag = 48;
		}
		public ContentInfoParser(IBlockWriter2 target)
		{
			output = target;
			tag = 48;
		}
		public override void WriteTo(BerCodec writer)
		{
			BerCodec encoder = new BerCodec();
			this.ContentInfo.WriteTo(encoder);
			// Content is written only when it is marked present, because decoding clears that mark
			// when nothing follows the identifier.
			bool flag = ContentHandler.IsLengthKnown();
			if (flag)
			{
				ContentHandler.WriteTo(encoder);
			}
			encoder.SetDepth(tag);
			writer.WriteEncodedValue(encoder.BuildEncodedValue());
		}
		protected internal override int DecodeContent(byte[] buffer, int position)
		{
			position = this.ContentInfo.Decode(buffer, position);
			bool done = this.ContentInfo.finished;
			int result;
			if (!done)
			{
				result = position;
			}
			else
			{
				// The identifier's length plus its content length gives where it ends. For
				// example, 2 plus 9 gives 11, so if this sequence's content length is also 11, no
				// content follows.
				int end = this.ContentInfo.length + this.ContentInfo.contentLength;
				bool flag = indefinite;
				if (flag)
				{
					// Testing for the end-of-contents marker needs two bytes. If they are not both
					// in the buffer, the call returns and is retried with more data.
					bool flag2 = position + 1 >= buffer.Length;
					if (flag2)
					{
						result = position;
						return result;
					}
					// Two zero bytes right after the identifier are the end-of-contents marker,
					// which means the content is absent.
					bool flag3 = ReadByte(buffer, position) == 0 && ReadByte(buffer, position + 1) == 0;
					if (flag3)
					{
						ContentHandler.SetLengthKnown(false);
					}
				}
				else
				{
					bool flag4 = end >= contentLength;
					if (flag4)
					{
						ContentHandler.SetLengthKnown(false);
					}
				}
				bool flag5 = ContentHandler.IsLengthKnown();
				if (flag5)
				{
					// The inner parser is picked by comparing the identifier with each known
					// string in turn. An unknown identifier throws with code 224.
					bool flag6 = TextHelper2.Matches<string, string>(this.ContentInfo.Oid, "1.2.840.113549.1.7.3", 560, 519);
					if (flag6)
					{
						position = ContentHandler.DecodeWith(buffer, position, new EncryptedDataCodec(output));
					}
					else
					{
						bool flag7 = TextHelper2.Matches<string, string>(this.ContentInfo.Oid, "1.2.840.113549.1.7.2", 28, 43);
						if (flag7)
						{
							position = ContentHandler.DecodeWith(buffer, position, new SignedData(output));
						}
						else
						{
							bool flag8 = TextHelper2.Matches<string, string>(this.ContentInfo.Oid, "1.2.840.113549.1.7.1", 30, 41);
							if (flag8)
							{
								position = ContentHandler.DecodeWith(buffer, position, new DataContentParser(output));
							}
							else
							{
								bool flag9 = TextHelper2.Matches<string, string>(this.ContentInfo.Oid, "1.2.840.113549.1.9.16.1.9", 997, 978);
								if (flag9)
								{
									position = ContentHandler.DecodeWith(buffer, position, new ContentInfo(output));
								}
								else
								{
									bool flag10 = TextHelper2.Matches<string, string>(this.ContentInfo.Oid, "1.2.840.113549.1.7.6", 377, 334);
									if (!flag10)
									{
										throw new ConnectionException(ContentTypeErrorCode, PathAndCryptoSupport.JoinPaths<string, string>("Unrecognized Content-Type object identifier ", this.ContentInfo.Oid, 505, 478));
									}
									position = ContentHandler.DecodeWith(buffer, position, new VersionedSet());
								}
							}
						}
					}
				}
				// An unfinished content parser returns the position so the next call resumes it.
				// Otherwise the sequence is closed with SkipEndOfContents.
				bool flag11 = ContentHandler.IsLengthKnown() && !ContentHandler.finished;
				if (flag11)
				{
					result = position;
				}
				else
				{
					position = SkipEndOfContents(buffer, position);
					result = position;
				}
			}
			return result;
		}
	}
}
