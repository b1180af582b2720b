using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace SmtpOpsu
{
	/// <summary>
	/// One attribute of a distinguished name: its type identifier and value. Also holds the
	/// version record and the stream size query called on it.
	/// </summary>
	internal sealed class RecordEncoder : AsnElement
	{
		internal AsnBase Type = new AsnBase();
		internal AsnElement Value = new AsnElement();

		public RecordEncoder()
		{
			ExpectedTag = 48;
		}

		public override void Encode(Asn1Codec writer)
		{
			Asn1Codec inner = new Asn1Codec();
			Type.Encode(inner);
			Value.Encode(inner);
			inner.SetIdentifier(ExpectedTag);
			writer.WriteEncoded(inner.BuildEncoding());
		}

		protected internal override int Decode(byte[] data, int offset)
		{
			offset = Type.ReadFrom(data, offset);
			if (!Type.IsComplete)
			{
				return offset;
			}
			offset = Value.ReadFrom(data, offset);
			if (!Value.IsComplete)
			{
				return offset;
			}
			return SkipEndOfContent(data, offset);
		}

		/// <summary>
		/// The status of the attribute query; the sizes are valid only when it succeeds.
		/// </summary>
		internal static int QueryStreamSizes<T0>(T0 handle, ref SecPkgContext_StreamSizes sizes, int guard1, char guard2) where T0 : SecHandle
		{
			return SSLSockFilter.QueryContextAttributes((SecHandle)handle, ref sizes);
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct VersionInfo
		{
			internal int Major;
			internal int Minor;
			internal int Revision;
		}
	}
}
