/*
 * Decodes and encodes a SEQUENCE of a ThreePartSequenceParser, an EmptyAlgorithmIdentifier and a
 * bit string. They are read in that order, and the call returns early whenever a part needs more
 * data. The class also holds small static helpers that act only when key XOR check equals a fixed
 * value.
 */
using QuadeRix;
using System;
using System.Timers;
using System.Net.Sockets;
using Microsoft.Win32;
using System.Windows.Forms;
namespace QuadeRix
{
	internal sealed class SignerInfoParser : BerElement
	{
		internal ThreePartSequenceParser Parser;
		internal EmptyAlgorithmIdentifier Algorithm;
		internal BitString KeyBits;
		public SignerInfoParser()
		{
			Parser = new ThreePartSequenceParser();
			Algorithm = new EmptyAlgorithmIdentifier();
			KeyBits = new BitString();
			tag = 48;
		}
		public override void WriteTo(BerCodec writer)
		{
			BerCodec encoder = new BerCodec();
			this.Parser.WriteTo(encoder);
			Algorithm.WriteTo(encoder);
			KeyBits.WriteTo(encoder);
			encoder.SetDepth(tag);
			writer.WriteEncodedValue(encoder.BuildEncodedValue());
		}
		protected internal override int DecodeContent(byte[] buffer, int position)
		{
			position = this.Parser.Decode(buffer, position);
			bool done = this.Parser.finished;
			int result;
			if (!done)
			{
				result = position;
			}
			else
			{
				position = Algorithm.Decode(buffer, position);
				done = Algorithm.finished;
				if (!done)
				{
					result = position;
				}
				else
				{
					position = KeyBits.Decode(buffer, position);
					done = KeyBits.finished;
					if (!done)
					{
						result = position;
					}
					else
					{
						// All three parts are done, so the sequence is closed.
						position = SkipEndOfContents(buffer, position);
						result = position;
					}
				}
			}
			return result;
		}
		internal static bool IsDelimiter(char c, int key, int check)
		{
			bool result = false;
			// The XOR result picks the test: 108 checks for upper case, 109 checks for white
			// space, and anything else returns false. For example, key 100 gives 108 with check 8
			// and 109 with check 9.
			int selector = (key ^ check) - 108;
			if (selector == 0)
			{
				result = char.IsUpper(c);
			}
			else if (selector == 1)
			{
				result = char.IsWhiteSpace(c);
			}
			return result;
		}
		internal static void SetControlName<T0, T1>(T1 control, T0 name, int key, int check) where T0 : class where T1 : Control
		{
			// The name is set only for an XOR result of 108; otherwise the control is left
			// unchanged.
			bool valid = ((key ^ check) - 108) == 0;
			if (valid)
			{
				control.Name = (string)(object)name;
			}
		}
		internal static DateTime FromFileTime(long fileTime, char key, int check)
		{
			DateTime result = default(DateTime);
			// Converts a UTC file time only when key XOR check is 41; otherwise it returns
			// default(DateTime).
			bool valid = ((key ^ check) - 41) == 0;
			if (valid)
			{
				result = DateTime.FromFileTimeUtc(fileTime);
			}
			return result;
		}
	}
}
