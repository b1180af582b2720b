/*
 * Passes an EdiStream through unchanged while copying a header block, then each chunk actually
 * read, to an IChunkReader under a fixed label. Length and Close go straight to the wrapped
 * stream, and nothing is copied unless a reader is present and reports HasMore.
 */
using System;

namespace AS2Connector34y
{
	using MelmeTro.As2connectorOps.AppLock;

	internal sealed class DigestingStream : EdiStream
	{
		private EdiStream parent;
		private AppLockSettings settings;

		public DigestingStream(EdiStream source, IChunkReader reader, string label, string headers)
		{
			settings = new AppLockSettings();
			settings.Text = "";
			Options = null;
			parent = null;
			parent = source;
			Options = reader;
			// A null label becomes empty, so ReadBlock never receives a null label.
			if (label == null)
			{
				label = "";
			}
			settings.Text = label;
			// Headers are sent during construction, so the reader gets them before any body bytes
			// read later.
			WriteHeaders(headers);
		}

		public override int ComputeLength()
		{
			int v = parent.ComputeLength();
			return v;
		}

		public override int ReadByte()
		{
			int i = parent.ReadByte();
			// -1 is the end-of-stream result and is not recorded; any other value is recorded as
			// one byte taken from its low eight bits.
			if (i != -1)
			{
				byte[] d = new byte[] { (byte)(i & 255) };
				Record(d, 0, 1);
			}
			int v = i;
			return v;
		}

		public override int ReadBytes(byte[] d, int p, int c)
		{
			c = parent.ReadBytes(d, p, c);
			// Only the count the wrapped stream actually returned is recorded, starting at p; a
			// zero or negative count records nothing.
			if (c > 0)
			{
				Record(d, p, c);
			}
			int v = c;
			return v;
		}

		public override void Close()
		{
			parent.Close();
		}

		private void WriteHeaders(string s)
		{
			if ((Options != null) && Options.HasMore())
			{
				// Null headers, or headers whose GetStringLength is zero, send nothing.
				if (s != null && HashDeriveBytes.GetStringLength(s, 'Ȅ', 'ȗ') != 0)
				{
					// The header block is made to end in a blank line. Text already ending in
					// CRLFCRLF is sent as is, text ending in one CRLF is joined with one more, and
					// any other text with two; "A: b\r\n" becomes "A: b\r\n\r\n".
					if (!As2Message.EndsWithToken(s, "\r\n\r\n", 983, 902))
					{
						if (As2Message.EndsWithToken(s, "\r\n", 1006, 959))
						{
							s = ContextHelper.JoinStrings(s, "\r\n", 'G', '\u000E');
						}
						else
						{
							s = ContextHelper.JoinStrings(s, "\r\n\r\n", 'Ī', 'ţ');
						}
					}
					object ja = CertificateCodec.EncodeDefault(s);
					Options.ReadBlock(settings.Text, ja as byte[], 0, (ja as byte[]).Length);
				}
			}
		}

		private void Record(byte[] x, int x_0, int x_1)
		{
			if ((Options != null) && (Options.HasMore()))
			{
				Options.ReadBlock(settings.Text, x, x_0, x_1);
			}
		}

		internal static void WriteInt32Value(IntPtr intptr_0, int int_7, int int_8, short short_46, char char_4)
		{
			System.Runtime.InteropServices.Marshal.WriteInt32(intptr_0, int_7, int_8);
		}
	}
}
