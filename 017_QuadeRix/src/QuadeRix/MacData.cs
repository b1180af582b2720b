using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Security.Permissions;
using System.Web;
using System.Net.Sockets;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace QuadeRix {
	/// <summary>
	/// SEQUENCE of an algorithm identifier and an attribute set codec, decoded in that order. It
	/// has no optional fields.
	/// </summary>
	internal class MacData : BerElement {
		internal ObjectIdentifierDecoder Version = new ObjectIdentifierDecoder();
		internal AttributeSetCodec Data = new AttributeSetCodec();
		/// <summary>The attribute type, as some callers name it.</summary>
		internal ObjectIdentifierDecoder h {
			get { return Version; }
			set { Version = value; }
		}

		/// <summary>The attribute values, as some callers name them.</summary>
		internal AttributeSetCodec j {
			get { return Data; }
			set { Data = value; }
		}

		public MacData() : base() {
			tag = 48;				// SEQUENCE
		}
		public override void WriteTo(BerCodec output) {
			BerCodec berOut = new BerCodec();

			Version.WriteTo(berOut);
			Data.WriteTo(berOut);
			// Unlike the other elements, this one calls BeginSequence instead of SetDepth(tag)
			// before building the encoded value.
			berOut.BeginSequence();

			output.WriteEncodedValue(berOut.BuildEncodedValue());
		}
		protected internal override int DecodeContent(byte[] data, int offset) {
			offset = Version.Decode(data, offset);
			if (!Version.finished)
				return(offset);
			offset = Data.Decode(data, offset);
			if (!Data.finished)
				return(offset);
			return(SkipEndOfContents(data, offset));
		}

		/// <summary>The counter that a stack or a cursor keeps beside its list.</summary>
		internal sealed class MacState
		{
			internal int Count;
		}
	}
}
