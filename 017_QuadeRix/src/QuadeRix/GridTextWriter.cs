/*
 * Emits tabs and CRLFs for offsets and limits, plus alias text. The filter, order and group calls
 * write nothing. Writes are skipped when there is no stream.
 */
using System.IO;
using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// Writes grid text to a stream, separating cells with tabs and rows with line breaks.
	/// </summary>
	internal sealed class GridTextWriter : IAliasWriter
	{
		private InputStream stream = null;

		public GridTextWriter(InputStream stream)
		{
			this.stream = stream;
		}

		public void SetAlias(string value)
		{
			Write(value);
		}

		public void SetLimit(int count)
		{
			// A count of zero or less writes nothing, and 3 writes three CRLF pairs.
			while (count-- > 0)
			{
				Write("\r\n");
			}
		}

		public void SetOffset(int count)
		{
			while (count-- > 0)
			{
				Write("\t");
			}
		}

		public void SetFilter(string value)
		{
		}

		public void SetOrder(string value)
		{
		}

		public void SetGroup(string value)
		{
		}

		private void Write(string text)
		{
			// With no stream, all output is quietly discarded.
			if (stream == null)
			{
				return;
			}

			try
			{
				stream.uOW(DataCodec.EncodeDefaultAlt(text));
			}
			catch (IOException ex)
			{
				// Only IOException is converted to RSBException; other exceptions pass through.
				throw new RSBException("rsb:defaultgridwriter", ProtocolException.GetMessage(ex));
			}
		}
	}
}
