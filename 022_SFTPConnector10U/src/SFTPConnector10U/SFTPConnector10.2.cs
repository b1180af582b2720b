/*
 * Encodes nested sequence and set structures as ASN.1 elements and decodes them field by field,
 * alongside small static wrappers over .NET calls for web requests, dates, streams, files and the
 * environment. Each composite WriteTo writes its children in order into a fresh Asn1Reader and
 * then hands the built encoding to the outer writer, so nesting follows the object graph:
 * RdnSequenceCollection holds RdnSequence2 sets, which hold NameComponent pairs. Decoding visits
 * the same children in the same order, returns the current offset as soon as one is not complete,
 * and reads the end of content only after all are complete. SequenceEncoder decides once per
 * instance, from the first prefix it decodes, whether an optional body follows.
 */
namespace SFTPConnector10U {
	internal sealed class WebRequestHelpers : AsnOctetStringElement {
		public WebRequestHelpers() {
		}
		internal static void SetMethod<T0, T1>(T1 request, T0 method, int check1, int check2) where T0 : class where T1 : System.Net.WebRequest {
			// Casting through object means a method of any type other than string throws
			// InvalidCastException here rather than failing at compile time.
			request.Method = (string)(object)method;
		}
		/// <summary>
		/// The indexer assignment replaces any value already stored under the name instead of
		/// appending a second one.
		/// </summary>
		internal static void SetHeader<T0, T1, T2>(T1 headers, T0 name, T2 value, short check1, short check2) where T0 : class where T1 : System.Collections.Specialized.NameValueCollection where T2 : class {
			((System.Collections.Specialized.NameValueCollection)headers)[(string)(object)name] = (string)(object)value;
		}
		// Parse a formatted date string
		internal static System.DateTime ParseDate<T0, T1>(T1 text, T0 provider, short check1, int check2) where T0 : System.IFormatProvider where T1 : class {
			// Parsing follows the given provider's date conventions; unparsable text throws
			// FormatException and null text throws ArgumentNullException.
			System.DateTime result = System.DateTime.Parse((string)(object)text, (System.IFormatProvider)provider);
			return result;
		}
		internal static string ReadCaptureValue<T0>(T0 capture, int check1, short check2) where T0 : System.Text.RegularExpressions.Capture {
			return capture.Value;
		}
		internal sealed class ConnectionState {
			internal bool IsConnected;
			internal bool IsAuthenticated;
			internal bool IsSecure;
			internal bool IsCompressed;
			internal bool IsClosed;
			internal bool IsReadOnly;
			internal bool IsDirty;
			internal string HostName;
			internal string UserName;
			internal string Password;
			internal ObjectList Transport;
			internal CmsDecryptStream2 Certificate;
			internal Pkcs7StreamVerifier Logger;
			internal ConnectionState() {
			}
		}
		/// <summary>
		/// Auto layout lets the runtime reorder IsPending and Payload, so this struct cannot be
		/// marshalled to unmanaged memory as declared.
		/// </summary>
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct Frame {
			internal bool IsPending;
			internal PayloadBuffer Payload;
		}
	}
	internal sealed class MathStreamHelpers : AsnObjectIdentifierElement {
		public MathStreamHelpers() {
		}
		internal static double Power(double value, double exponent, char check1, int check2) {
			// A negative value with a fractional exponent gives NaN, for example Power(-8, 1.0 /
			// 3, ...) is NaN rather than -2.
			return System.Math.Pow(value, exponent);
		}
		internal static void SeekToPosition<T0>(T0 stream, long position, char check1, int check2) where T0 : System.IO.Stream {
			// Setting Position on a stream that cannot seek throws NotSupportedException.
			stream.Position = position;
		}
	}
	internal sealed class NameComponent : AsnElement {
		internal MathStreamHelpers Encoder = new MathStreamHelpers();
		internal AsnElement InnerEncoder = new AsnElement();
		public NameComponent() {
			this.Tag = 48;
			// Tag checking is switched off for the second field, and after decoding it adopts
			// whatever tag was read.
			this.InnerEncoder.SetValidateTag(false);
		}
		public override void WriteTo(Asn1Reader writer) {
			Asn1Reader buffer = new Asn1Reader();
			Encoder.WriteTo(buffer);
			this.InnerEncoder.WriteTo(buffer);
			// This element finishes its buffer with rw rather than SetOffset(Tag) as the set
			// classes below do.
			buffer.rw();
			writer.WriteEncoded(buffer.BuildEncoded());
		}
		protected internal override int DecodeContent(byte[] data, int offset) {
			// Fields decode in the same order WriteTo wrote them; an incomplete first field stops
			// decoding before the second is touched.
			offset = Encoder.Decode(data, offset);
			if (!Encoder.IsComplete) {
				return offset;
			}
			offset = this.InnerEncoder.Decode(data, offset);
			if (!this.InnerEncoder.IsComplete) {
				return offset;
			}
			// Only reached once both fields are complete, so the adopted tag always comes from a
			// fully decoded element.
			this.InnerEncoder.UseDecodedTag();
			offset = DecodeEndOfContent(data, offset);
			return offset;
		}
		internal sealed class StreamHolder {
			internal System.IO.Stream Stream;
			internal StreamHolder() {
			}
		}
		internal static bool CheckPrefix<T0, T1>(T0 text, T1 prefix, char check1, char check2) where T0 : class where T1 : class {
			// StartsWith with one string argument compares using the current culture, and null
			// text throws NullReferenceException.
			return ((string)(object)text).StartsWith((string)(object)prefix);
		}
		internal static string FormatShortDate(ref System.DateTime date, int check1, char check2) {
			return date.ToShortDateString();
		}
	}
	internal sealed class AttributeValueSet : AsnConstructedElement {
		internal static byte[] CachedBytes;
		public AttributeValueSet() {
			this.Tag = 49;
		}
		public override void WriteTo(Asn1Reader writer) {
			Asn1Reader buffer = new Asn1Reader();
			for (int i = 0; i < this.Children.GetCount(); i++) {
				// Every child is checked before it is written; if a later child fails, the earlier
				// ones sit only in the local buffer, which is dropped, so the writer receives
				// nothing.
				if (!(this.Children.GetElementAt(i) is AsnElement)) {
					throw new SftpException2(222, "Type validation error in SetOfAttributeValues.");
				}
				((AsnElement)this.Children.GetElementAt(i)).WriteTo(buffer);
			}
			buffer.SetOffset(this.Tag);
			writer.WriteEncoded(buffer.BuildEncoded());
		}
		/// <summary>
		/// Children made here are plain AsnElement objects, the same type WriteTo demands of each
		/// child.
		/// </summary>
		protected internal override AsnElement CreateChildElement() {
			AsnElement element = new AsnElement();
			return element;
		}
	}
	internal sealed class SetOfAttributeEntries : AsnConstructedElement {
		public SetOfAttributeEntries() {
			this.Tag = 49;
		}
		public override void WriteTo(Asn1Reader writer) {
			Asn1Reader buffer = new Asn1Reader();
			for (int i = 0; i < this.Children.GetCount(); i++) {
				// Only CipherFactory children pass; any other element type throws with code 222.
				if (!(this.Children.GetElementAt(i) is CipherFactory)) {
					throw new SftpException2(222, "Type validation error in SetOfAttributeValues.");
				}
				((CipherFactory)this.Children.GetElementAt(i)).WriteTo(buffer);
			}
			buffer.SetOffset(this.Tag);
			writer.WriteEncoded(buffer.BuildEncoded());
		}
		/// <summary>
		/// Creates the CipherFactory type that WriteTo accepts, keeping decoded children writable.
		/// </summary>
		protected internal override AsnElement CreateChildElement() {
			CipherFactory element = new CipherFactory();
			return (AsnElement)element;
		}
		internal static string ReadEnvironmentVariable<T0>(T0 name, int check1, short check2) where T0 : class {
			// Returns null when the variable is not set.
			return System.Environment.GetEnvironmentVariable((string)(object)name);
		}
		internal sealed class WordState {
			internal uint[] Values;
			internal uint[] Counts;
			internal WordState() {
			}
		}
		internal sealed class LabelledOwner {
			internal string Label;
			internal ChainedStream Owner;
			internal LabelledOwner() {
			}
		}
	}
	internal sealed class RdnSequence2 : AsnConstructedElement {
		public RdnSequence2() {
			this.Tag = 49;
		}
		public override void WriteTo(Asn1Reader writer) {
			Asn1Reader buffer = new Asn1Reader();
			for (int i = 0; i < this.Children.GetCount(); i++) {
				// Each child must be a NameComponent, matching what CreateChildElement produces.
				if (!(this.Children.GetElementAt(i) is NameComponent)) {
					throw new SftpException2(222, "Type validation error in RDNSequence.");
				}
				((NameComponent)this.Children.GetElementAt(i)).WriteTo(buffer);
			}
			buffer.SetOffset(this.Tag);
			writer.WriteEncoded(buffer.BuildEncoded());
		}
		protected internal override AsnElement CreateChildElement() {
			NameComponent element = new NameComponent();
			return (AsnElement)element;
		}
		internal static bool IsEnumDefined<T0, T1>(T1 enumType, T0 value, char check1, int check2) where T1 : System.Type {
			// Throws ArgumentException when enumType is not an enum type or value's type does not
			// match it.
			return System.Enum.IsDefined((System.Type)enumType, (object)value);
		}
	}
	internal sealed class RdnSequenceCollection : AsnConstructedElement {
		public RdnSequenceCollection() {
			this.Tag = 48;
		}
		public override void WriteTo(Asn1Reader writer) {
			Asn1Reader buffer = new Asn1Reader();
			for (int i = 0; i < this.Children.GetCount(); i++) {
				// Each child must be an RdnSequence2 set; the sets are then wrapped together under
				// tag 48.
				if (!(this.Children.GetElementAt(i) is RdnSequence2)) {
					throw new SftpException2(222, "Type validation error in RDNSequence.");
				}
				((RdnSequence2)this.Children.GetElementAt(i)).WriteTo(buffer);
			}
			buffer.SetOffset(this.Tag);
			writer.WriteEncoded(buffer.BuildEncoded());
		}
		protected internal override AsnElement CreateChildElement() {
			RdnSequence2 element = new RdnSequence2();
			return (AsnElement)element;
		}
		internal static byte[] ReadFileBytes<T0>(T0 path, short check1, char check2) where T0 : class {
			// Reads the entire file into memory at once, so size is bounded only by available
			// memory.
			return System.IO.File.ReadAllBytes((string)(object)path);
		}
	}
	internal sealed class TextEncodingWrapper : AsnElement {
		internal RdnSequenceCollection Body = new RdnSequenceCollection();
		public TextEncodingWrapper() {
		}
		public override void WriteTo(Asn1Reader writer) {
			// Adds no tag or length of its own; the output is exactly Body's encoding.
			Body.WriteTo(writer);
		}
		public override int Decode(byte[] data, int offset) {
			// An already complete wrapper returns the offset unchanged, so repeated calls do not
			// decode Body twice.
			if (IsComplete) {
				return offset;
			}
			offset = Body.Decode(data, offset);
			// Completeness mirrors Body, so a partial Body leaves this wrapper incomplete too.
			IsComplete = Body.IsComplete;
			return offset;
		}
		internal sealed class ByteReader {
			internal byte[] Data;
			internal int Offset;
			internal int Length;
			internal ByteReader() {
			}
		}
		internal static System.Text.Encoding GetTextEncoding(int check1, short check2) {
			return System.Text.Encoding.UTF8;
		}
	}
	internal sealed class NullElement : AsnRawElement {
		public NullElement() {
		}
	}
	internal sealed class CompositeEncoder : AsnElement {
		internal TextEncodingWrapper Header = new TextEncodingWrapper();
		internal NullElement Trailer = new NullElement();
		public CompositeEncoder() {
			this.Tag = 48;
		}
		public override void WriteTo(Asn1Reader writer) {
			Asn1Reader buffer = new Asn1Reader();
			Header.WriteTo(buffer);
			// Header is written before Trailer, the same order DecodeContent reads them.
			this.Trailer.WriteTo(buffer);
			buffer.SetOffset(this.Tag);
			writer.WriteEncoded(buffer.BuildEncoded());
		}
		protected internal override int DecodeContent(byte[] data, int offset) {
			offset = Header.Decode(data, offset);
			if (!Header.IsComplete) {
				return offset;
			}
			offset = this.Trailer.Decode(data, offset);
			if (!this.Trailer.IsComplete) {
				return offset;
			}
			offset = DecodeEndOfContent(data, offset);
			return offset;
		}
	}
	internal sealed class Rc2Parameters : AsnElement {
		internal AsnIntegerElement Options = new AsnIntegerElement();
		internal AsnOctetStringElement Core = new AsnOctetStringElement();
		public Rc2Parameters() {
			this.Tag = 48;
		}
		/// <summary>
		/// Maps a key size in bits to the stored integer: 40 becomes 160, 64 becomes 120 and 128
		/// becomes 58; any other size throws code 223 and leaves Options unchanged.
		/// </summary>
		public void SetKeySize(int keySize) {
			int size = keySize;
			switch (size) {
				case 40:
					this.Options.IntegerValue = 160;
					break;
				case 64:
					this.Options.IntegerValue = 120;
					break;
				case 128:
					this.Options.IntegerValue = 58;
					break;
				default:
					throw new SftpException2(223, "Unsupported key size for RC2.");
			}
		}
		/// <summary>
		/// Inverse of SetKeySize, so SetKeySize(64) followed by GetKeySize() returns 64; a decoded
		/// value outside the three known ones throws code 223.
		/// </summary>
		public int GetKeySize() {
			int keySize = default(int);
			switch (this.Options.IntegerValue) {
				case 160:
					keySize = 40;
					break;
				case 120:
					keySize = 64;
					break;
				case 58:
					keySize = 128;
					break;
				default:
					throw new SftpException2(223, "Unsupported key size for RC2.");
			}
			return keySize;
		}
		public override void WriteTo(Asn1Reader writer) {
			Asn1Reader buffer = new Asn1Reader();
			this.Options.WriteTo(buffer);
			this.Core.WriteTo(buffer);
			buffer.SetOffset(this.Tag);
			writer.WriteEncoded(buffer.BuildEncoded());
		}
		protected internal override int DecodeContent(byte[] data, int offset) {
			offset = this.Options.Decode(data, offset);
			if (!this.Options.IsComplete) {
				return offset;
			}
			offset = this.Core.Decode(data, offset);
			if (!this.Core.IsComplete) {
				return offset;
			}
			offset = DecodeEndOfContent(data, offset);
			return offset;
		}
	}
	internal class SequenceEncoder : AsnElement {
		internal AsnObjectIdentifierElement Prefix = new AsnObjectIdentifierElement();
		public AsnElement BodyEncoder = new AsnElement();
		/// <summary>
		/// Starts false and is set true by UpdateState, so the body decision is made only once per
		/// instance.
		/// </summary>
		private FormatBase.FlagBox state = new FormatBase.FlagBox();
		public SequenceEncoder() {
			this.state.L = false;
			this.Tag = 48;
			this.BodyEncoder.SetValidateTag(false);
			// The body is on by default, so a freshly built encoder writes both fields; only
			// decoding can turn it off.
			this.BodyEncoder.SetAcceptsInput(true);
		}
		public override void WriteTo(Asn1Reader writer) {
			Asn1Reader buffer = new Asn1Reader();
			this.Prefix.WriteTo(buffer);
			if (this.BodyEncoder.GetAcceptsInput()) {
				this.BodyEncoder.WriteTo(buffer);
			}
			buffer.SetOffset(this.Tag);
			writer.WriteEncoded(buffer.BuildEncoded());
		}
		protected internal override int DecodeContent(byte[] data, int offset) {
			offset = this.Prefix.Decode(data, offset);
			// With indefinite length, at least two bytes must remain past offset so UpdateState
			// can inspect them; otherwise the offset is returned and decoding stops.
			if (!this.Prefix.IsComplete || (base.IsIndefinite && offset + 1 >= data.Length)) {
				return offset;
			}
			if (!this.state.L) {
				this.UpdateState(this.Prefix.HeaderLength + this.Prefix.ContentLength, data, offset);
			}
			// When UpdateState has switched the body off, decoding goes straight to the end of
			// content.
			if (this.BodyEncoder.GetAcceptsInput()) {
				offset = this.BodyEncoder.Decode(data, offset);
				if (!this.BodyEncoder.IsComplete) {
					return offset;
				}
				this.BodyEncoder.UseDecodedTag();
			}
			offset = DecodeEndOfContent(data, offset);
			return offset;
		}
		/// <summary>
		/// Decides whether a body follows the prefix and records that the decision has been made.
		/// </summary>
		protected internal void UpdateState(int consumed, byte[] data, int offset) {
			if (base.IsIndefinite) {
				// Two zero bytes straight after the prefix end an indefinite-length encoding, so
				// no body is present.
				if (this.ReadByteAt(data, offset) == 0 && this.ReadByteAt(data, offset + 1) == 0) {
					this.BodyEncoder.SetAcceptsInput(false);
				}
			}
			else if (consumed >= this.ContentLength) {
				// With a definite length, a prefix that fills the content means no body, for
				// example a 2-byte header plus 9 content bytes gives 11, which reaches a
				// ContentLength of 11.
				this.BodyEncoder.SetAcceptsInput(false);
			}
			SequenceEncoder encoder = this;
			bool updated = true;
			// Set through a local alias; the effect is the same as setting this.state.L directly.
			encoder.state.L = updated;
		}
	}
	internal sealed class ProxyAwareEncoder : SequenceEncoder {
		public ProxyAwareEncoder() {
		}
		internal static void SetProxy<T0, T1>(T1 request, T0 proxy, char check1, int check2) where T0 : System.Net.IWebProxy where T1 : System.Net.WebRequest {
			// Replaces any proxy already set on the request.
			request.Proxy = (System.Net.IWebProxy)proxy;
		}
	}
	internal sealed class ContextEncoder : SequenceEncoder {
		public ContextEncoder() {
		}
	}
	internal sealed class ReservedTypes : AsnOctetStringElement {
		public ReservedTypes() {
		}
		internal sealed class NamedValue {
			internal string Name;
			internal NamedValue() {
			}
		}
	}
	internal sealed class PreAuthenticationHelper : AsnIntegerElement {
		public PreAuthenticationHelper() {
		}
		internal static void SetPreAuthenticate<T0>(T0 request, bool enabled, char check1, int check2) where T0 : System.Net.WebRequest {
			// When enabled, the request sends credentials with the first request instead of
			// waiting to be challenged.
			request.PreAuthenticate = enabled;
		}
		internal static object GetItem<T0>(T0 list, int index, char check1, char check2) where T0 : System.Collections.ArrayList {
			// An index below zero or at or past Count throws ArgumentOutOfRangeException.
			return ((System.Collections.ArrayList)list)[index];
		}
	}
}
