/*
 * Decodes an OCTET STRING (tag 4) in definite, constructed or indefinite form. Its bytes go to an
 * IBlockWriter2 when one is given and are otherwise collected into content. A definite primitive
 * value larger than the current buffer is streamed to the writer across calls, with ConsumedBytes
 * tracking how much has gone. Without a writer, such a value waits until all of it is in the
 * buffer.
 */
using QuadeRix;
using System.Net.Sockets;
using nsoftware.Sys.Internal.Public;
namespace QuadeRix
{
	internal sealed class DataContentParser : OctetString2
	{
		internal IBlockWriter2 Source = null;
		/// <summary>
		/// Count of bytes of a streamed definite value that have already been written. Any nonzero
		/// count sends later calls to the streaming branch.
		/// </summary>
		internal int ConsumedBytes = 0;
		public DataContentParser()
		{
			tag = 4;
		}
		public DataContentParser(IBlockWriter2 source)
		{
			tag = 4;
			Source = source;
			ConsumedBytes = 0;
		}
		public override void WriteTo(BerCodec writer)
		{
			// An empty value is written as a constructed header (4 | 32 = 36) from an encoder with
			// SetEnabled(false), not through the base class.
			bool empty = content.Length == 0;
			if (empty)
			{
				BerCodec encoder = new BerCodec();
				encoder.SetEnabled(false);
				encoder.SetDepth(tag | 32);
				writer.WriteEncodedValue(encoder.BuildEncodedValue());
			}
			else
			{
				base.WriteTo(writer);
			}
		}
		protected internal override int DecodeContent(byte[] buffer, int position)
		{
			if (indefinite)
			{
				// Indefinite form: each segment header is read, and its bytes are written or
				// appended, until the decoder reports it has finished.
				while (!finished)
				{
					headerRead = false;
					int start = DecodeHeader(buffer, position);
					// Set again after each segment header so the outer string stays marked
					// indefinite.
					indefinite = true;
					if (finished)
					{
						break;
					}
					if (!headerRead)
					{
						headerRead = true;
						return position;
					}
					// A segment is handled only when its whole body lies inside the buffer.
					// Otherwise the position before its header is returned, so the next call reads
					// that header again.
					bool complete = headerTag > 0 && start + contentLength < buffer.Length;
					if (!complete)
					{
						return position;
					}
					if (Source != null)
					{
						Source.Write(buffer, start, contentLength);
					}
					else
					{
						// Without a writer, the segment is appended to content. For example, 5
						// collected bytes plus a 3-byte segment give an 8-byte array.
						byte[] previous = EncodingHelper.CopyBytes(content);
						content = new byte[previous.Length + contentLength];
						UtilityHelpers.CopyArray(previous, 0, content, 0, previous.Length);
						UtilityHelpers.CopyArray(buffer, start, content, previous.Length, contentLength);
					}
					position = start + contentLength;
				}
			}
			else
			{
				// The whole definite value is in the buffer and nothing has been streamed yet, so
				// it is handled in one pass.
				bool available = headerRead && ConsumedBytes == 0 && position + contentLength <= buffer.Length;
				if (available)
				{
					bool constructed = (headerTag & 32) == 32;
					if (constructed)
					{
						int end = position + contentLength;
						while (!finished && position < end)
						{
							headerRead = false;
							int start = DecodeHeader(buffer, position);
							if (finished || start > end)
							{
								break;
							}
							if (!headerRead)
							{
								headerRead = true;
								break;
							}
							if (headerTag <= 0 || start + contentLength > buffer.Length)
							{
								break;
							}
							if (Source != null)
							{
								Source.Write(buffer, start, contentLength);
							}
							else
							{
								byte[] previous = EncodingHelper.CopyBytes(content);
								content = new byte[previous.Length + contentLength];
								UtilityHelpers.CopyArray(previous, 0, content, 0, previous.Length);
								UtilityHelpers.CopyArray(buffer, start, content, previous.Length, contentLength);
							}
							position = start + contentLength;
						}
						// The outer length bounds the segments, so this branch returns the outer
						// end even if the segment loop stopped early.
						finished = true;
						return end;
					}
					bool hasSource = Source != null;
					if (hasSource)
					{
						Source.Write(buffer, position, contentLength);
					}
					else
					{
						content = EncodingHelper.SliceBytes(buffer, position, contentLength);
					}
					position += contentLength;
				}
				else
				{
					bool streaming = headerRead && Source != null;
					if (streaming)
					{
						// Writes either what is left of the value or what the buffer holds,
						// whichever is smaller. For a 100-byte value with 40 bytes consumed and 25
						// available, 25 are written and the call returns to wait for the last 35.
						int count = MathHelper.ComputeMinimum(contentLength - ConsumedBytes, buffer.Length - position, 624, 630);
						Source.Write(buffer, position, count);
						position += count;
						ConsumedBytes += count;
						bool pending = ConsumedBytes < contentLength;
						if (pending)
						{
							return position;
						}
					}
					else
					{
						return position;
					}
				}
			}
			position = SkipEndOfContents(buffer, position);
			return position;
		}
		/// <summary>
		/// Looks up the service only when key XOR check is 119 (for example key 100 with check 19).
		/// Any other pair returns the default servent.
		/// </summary>
		internal static servent GetServiceByName<T0, T1>(T1 name, T0 protocol, int key, int check) where T0 : class where T1 : class
		{
			servent result = default(servent);
			bool valid = ((key ^ check) - 119) == 0;
			if (valid)
			{
				result = zalvodor.ServiceLookup.FindServiceByName((string)(object)name, (string)(object)protocol);
			}
			return result;
		}
	}
}
