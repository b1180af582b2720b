/*
 * Encodes and decodes nested BER structures: each codec class writes its fields, in a fixed order,
 * into a fresh child BerStream, stamps its tag and hands the finished bytes to the parent stream
 * through WriteRaw. Decoding mirrors this by opening a child reader, checking the tag, reading the
 * same fields in the same order and skipping any end-of-contents marker. ContentInfoCodec picks
 * the decoder for its wrapped content from the object identifier it has just read. Each class's
 * static constructor calls AsnResolverElement.RegisterResolver the first time the class is used.
 * The classes also hold small generic static helpers that each make one framework call.
 */
namespace SyleNia {
	using System;
	using System.IO;
	using System.Diagnostics;
	using System.Collections;
	using System.Security.Permissions;
	using System.ServiceProcess;
	using System.Web;
	using MelmeTro;
	using System.Security.Cryptography.X509Certificates;
	using System.Collections.Specialized;
	using System.Runtime.InteropServices;
	using System.Net;
	using System.Net.Sockets;
	using System.Security.Cryptography;
	using nsoftware.Sys.Internal.Public;
	using System.Web.Configuration;
	using System.Windows.Forms;
	using System.Resources;
	using nsoftware;

	/// <summary>
	/// A constructed element of four fields. Tag 48 is the BER universal SEQUENCE tag with the
	/// constructed bit set.
	/// </summary>
	sealed class MenuStripCodec : AsnElementBase {
		internal IdentityReader Header = new IdentityReader();
		internal ReplaceWriter Body = new ReplaceWriter();
		internal StreamHelper Footer = new StreamHelper();
		internal ConnectionHelper Signature = new ConnectionHelper();

		public MenuStripCodec() {
			Tag = 48;
		}

		/// <summary>
		/// The fields go into a separate stream so that FinishEncoding can produce the complete
		/// content and its length before anything reaches b. If the four calls were reordered, the
		/// output would no longer match the order Decode reads.
		/// </summary>
		public override void Encode(BerStream b) {
			object c = new BerStream();
			Header.Encode((BerStream)c);
			Body.Encode(c as BerStream);
			Footer.Encode(c as BerStream);
			Signature.Encode((BerStream)c);
			((BerStream)c).SetTagValue(Tag);
			b.WriteRaw( ((BerStream)c).FinishEncoding(),(c as BerStream).IsDefiniteLength(), (c as BerStream).GetBytesWritten(), ((BerStream)c).IsNoPadding());
		}

		/// <summary>
		/// Each field consumes its part of the child reader in turn, so this order must stay the
		/// same as the order in Encode. CheckTagStrict runs before any field is read.
		/// </summary>
		public override void Decode(BerStream b) {
			object c = b.CreateChildReader();
			this.CheckTagStrict(c as BerStream);
			Header.Decode(c as BerStream);
			Body.Decode((BerStream)c);
			Footer.Decode((BerStream)c);
			Signature.Decode((BerStream)c);
			((BerStream)c).SkipEndOfContents();
		}

		static MenuStripCodec() {
			AsnResolverElement.RegisterResolver();
		}

		/// <summary>
		/// Assigns c as the context menu of control b. The last two arguments are not read.
		/// </summary>
		internal static void SetContextMenu<T0, T1>(T1 b, T0 c, int d, short e) where T0 : ContextMenuStrip where T1 : Control {
			b.ContextMenuStrip = (ContextMenuStrip)c;
		}
	}

	sealed class DiagnosticsCodec : AsnTextElement {
		public DiagnosticsCodec() {
		}

		static DiagnosticsCodec() {
			AsnResolverElement.RegisterResolver();
		}

		internal static void WriteMessage<T0, T1>(T0 a, T1 b, int c, char d) where T0 : TraceListener where T1 : class {
			a.Write((string)(object) b);
		}

		internal static ServiceController[] GetServices(int a, short b) {
			return ServiceController.GetServices();
		}
	}

	sealed class ExceptionCodec : BinaryValue {
		/// <summary>
		/// When Payload2 is null or empty, nothing is written and only SetDefiniteLength(false) is
		/// called on a. A value of at least one byte goes through the base BinaryValue encoding.
		/// </summary>
		public override void Encode(BerStream a) {
			bool b = Payload2 != null && Payload2.Length != 0;
			if (!b) {
				a.SetDefiniteLength(false);
			} else {
				base.Encode(a);
			}
		}

		/// <summary>
		/// The base decoding runs only when HasStream reports false. Otherwise the element is left
		/// as it is.
		/// </summary>
		public override void Decode(BerStream a) {
			bool b = a.HasStream();
			if (!b) {
				base.Decode(a);
			}
		}

		public ExceptionCodec() {
		}

		static ExceptionCodec() {
			AsnResolverElement.RegisterResolver();
		}

		internal static string GetExceptionMessage<T0>(T0 a, char b, int c) where T0 : Exception {
			return a.Message;
		}

		internal static TextWriter GetWriter<T0>(T0 a, int b, int c) where T0 : TextWriterTraceListener {
			return a.Writer;
		}
	}

	/// <summary>
	/// A list of MenuStripCodec elements under tag 49, the BER universal SET tag with the
	/// constructed bit set.
	/// </summary>
	sealed class MenuStripSequence : AsnElementBase {
		internal ObjectList Items = new ObjectList();

		public MenuStripSequence() {
			Tag = 49;
		}

		public void Add(MenuStripCodec a) {
			Md5HmacKey.AppendToList<ArrayList, object>(this.Items, a, 741, 704);
		}

		/// <summary>
		/// Despite its name, this returns the number of stored items, which is 0 for an empty list.
		/// </summary>
		public int IsImplicit() {
			int a = this.Items.GetCount();
			return a;
		}

		public MenuStripCodec Get(int a) {
			object b = (MenuStripCodec)this.Items.GetValue(a);
			return b as MenuStripCodec;
		}

		/// <summary>
		/// Each item is checked before it is encoded. An item of any other type stops the encoding
		/// with SslChainException code 222, and nothing is then written to a.
		/// </summary>
		public override void Encode(BerStream a) {
			object b = new BerStream();
			for (int c = 0; c < this.Items.GetCount(); c++) {
				bool d = this.Items.GetValue(c) is MenuStripCodec;
				if (!d) {
					throw new SslChainException (222, "Type validation error in RDNSequence.");
				}
				((MenuStripCodec) this.Items.GetValue(c)).Encode((BerStream) b);
			}
			((BerStream)b).SetTagValue(Tag);
			a.WriteRaw(((BerStream) b).FinishEncoding(), ((BerStream) b).IsDefiniteLength(), ((BerStream) b).GetBytesWritten(), ((BerStream) b).IsNoPadding());
		}

		public override void Decode(BerStream a) {
			object b = a.CreateChildReader();
			this.CheckTagStrict((BerStream)b);
			// The list is replaced rather than cleared, so decoding twice does not append the
			// second run's items to the first. The loop reads one MenuStripCodec at a time until
			// the child reader reports its end. Empty content therefore leaves an empty list.
			this.Items = new ObjectList();
			while (!((BerStream)b).AtEnd()) {
				object c = new MenuStripCodec();
				((MenuStripCodec)c).Decode(b as BerStream);
				Md5HmacKey.AppendToList<ArrayList, object>(this.Items, c as MenuStripCodec, 936, 909);
			}
			(b as BerStream).SkipEndOfContents();
		}

		static MenuStripSequence() {
			AsnResolverElement.RegisterResolver();
		}

		internal static void DeleteFile<T0>(T0 a, int b, short c) where T0 : class {
			File.Delete((string)(object) a);
		}

		/// <summary>
		/// Sets or replaces the entry for key b in a to the value c.
		/// </summary>
		internal static void SetNameValue<T0, T1, T2>(T0 a, T1 b, T2 c, char d, short e) where T0 : NameValueCollection where T1 : class where T2 : class {
			((NameValueCollection) a) [(string)(object)b] = (string)(object)c;
		}
	}

	/// <summary>
	/// Three fields in sequence. Extensions is re-tagged to 128, a context-specific primitive tag
	/// [0], in place of its default tag.
	/// </summary>
	sealed class CertificateCodec2 : AsnElementBase {
		internal DiagnosticsCodec Version = new DiagnosticsCodec();
		internal DateHelper Issuer = new DateHelper();
		internal ExceptionCodec Extensions = new ExceptionCodec();

		public CertificateCodec2() {
			Tag = 48;
			Extensions.SetTag(128);
		}

		public override void Encode(BerStream a) {
			object b = new BerStream();
			Version.Encode(b as BerStream);
			Issuer.Encode(b as BerStream);
			Extensions.Encode((BerStream)b);
			(b as BerStream).SetTagValue(Tag);
			a.WriteRaw( ((BerStream) b).FinishEncoding(), ((BerStream) b).IsDefiniteLength(), (b as BerStream).GetBytesWritten(), ((BerStream) b).IsNoPadding());
		}

		public override void Decode(BerStream a) {
			object b = a.CreateChildReader();
			this.CheckTagStrict(b as BerStream);
			Version.Decode(b as BerStream);
			Issuer.Decode((BerStream)b);
			Extensions.Decode(b as BerStream);
			(b as BerStream).SkipEndOfContents();
		}

		static CertificateCodec2() {
			AsnResolverElement.RegisterResolver();
		}

		/// <summary>
		/// Converts the enumerable from CertLib to a string with "as", so the result is null
		/// whenever that object is not a string.
		/// </summary>
		internal static string GetSerialNumber(nint a, short b, short c) {
			IEnumerable g = CertLib.GetSerialNumber(a);
			return (object) g as string;
		}
	}

	/// <summary>
	/// A header, a MenuStripSequence of entries and a CertificateCodec2 footer, encoded and decoded
	/// in that order inside one SEQUENCE.
	/// </summary>
	sealed class FileCodec : AsnElementBase {
		internal IdentityReader Header = new IdentityReader();
		internal MenuStripSequence Entries = new MenuStripSequence();
		internal CertificateCodec2 Footer = new CertificateCodec2();

		public FileCodec() {
			Tag = 48;
		}

		public override void Encode(BerStream b) {
			object c = new BerStream();
			Header.Encode(c as BerStream);
			Entries.Encode(c as BerStream);
			Footer.Encode(c as BerStream);
			((BerStream) c).SetTagValue(Tag);
			b.WriteRaw( ((BerStream) c).FinishEncoding(), ((BerStream) c).IsDefiniteLength(), ((BerStream) c).GetBytesWritten(), ((BerStream) c).IsNoPadding());
		}

		public override void Decode(BerStream b) {
			object c = b.CreateChildReader();
			this.CheckTagStrict((BerStream)c);
			Header.Decode(c as BerStream);
			Entries.Decode(c as BerStream);
			Footer.Decode(c as BerStream);
			(c as BerStream).SkipEndOfContents();
		}

		static FileCodec() {
			AsnResolverElement.RegisterResolver();
		}

		internal static void SetLastWriteTime<T0>(T0 b, DateTime c, char d, char e) where T0 : FileSystemInfo {
			b.LastWriteTime = c;
		}
	}

	/// <summary>
	/// Wraps one inner element under its own tag. The parameterless constructor uses tag 0, and the
	/// other constructor takes any tag value.
	/// </summary>
	sealed class WrapperCodec : AsnElementBase {
		internal AsnElementBase Inner = new AsnElementBase();

		public WrapperCodec() {
			Tag = 0;
		}

		public WrapperCodec(int c) {
			Tag = c;
		}

		public override void Encode(BerStream c) {
			object d = new BerStream();
			Inner.Encode(d as BerStream);
			((BerStream) d).SetTagValue(Tag);
			c.WriteRaw( (d as BerStream).FinishEncoding(), ((BerStream) d).IsDefiniteLength(), ((BerStream) d).GetBytesWritten(), (d as BerStream).IsNoPadding());
		}

		public override void Decode(BerStream c) {
			// Takes the child from ReadChild rather than CreateChildReader and does not call
			// SkipEndOfContents afterwards, unlike DecodeWith.
			object d = c.ReadChild();
			this.CheckTagStrict(d as BerStream);
			Inner.Decode((BerStream)d);
		}

		/// <summary>
		/// Replaces Inner with the caller's element d before decoding. This lets the caller choose
		/// the concrete type at run time, for example from an identifier read earlier.
		/// </summary>
		public void DecodeWith(BerStream c, AsnElementBase d) {
			object e = c.CreateChildReader();
			this.CheckTagStrict((BerStream)e);
			Inner = d;
			Inner.Decode(e as BerStream);
			(e as BerStream).SkipEndOfContents();
		}

		static WrapperCodec() {
			AsnResolverElement.RegisterResolver();
		}

		internal static bool PointersEqual(IntPtr c, nint d, int e, int g) {
			return c == d;
		}

		internal static IPAddress ParseIPAddress<T0>(T0 c, int d, int e) where T0 : class {
			return IPAddress.Parse((string)(object) c);
		}

		internal sealed class HashHolder {
			internal HashAlgorithm Hasher = default;
			internal HashHolder() {
			}
		}

		internal static double ParseDouble<T0>(T0 c, char d, int e) where T0 : class {
			return Double.Parse((string)(object) c);
		}

		/// <summary>
		/// Auto layout lets the runtime reorder these three fields. The struct must not be passed
		/// to native code that expects a fixed layout.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct KeyEntry {
			internal qw Key;
			internal CharLookupB Value;
			internal ConnectionWrapper Owner;
		}

		internal static void WriteLineTo<T0, T1>(T1 c, T0 d, short e, short g) where T0 : class where T1 : TextWriter {
			c.WriteLine((string)(object) d);
		}
	}

	sealed class ControlCodec2 : BinaryValue {
		public ControlCodec2() {
		}

		static ControlCodec2() {
			AsnResolverElement.RegisterResolver();
		}

		internal static byte[] GetRawData<T0>(T0 a, char b, char c) where T0 : AsnEncodedData {
			object e = a.RawData;
			return e as byte[];
		}

		internal static void SetAutoSize<T0>(T0 a, bool b, int c, char d) where T0 : Control {
			a.AutoSize = b;
		}
	}

	/// <summary>
	/// An identifier followed by optional content that is wrapped in the context-specific
	/// constructed tag [0], value 160.
	/// </summary>
	sealed class ContentInfoCodec : AsnElementBase {
		public const int ErrorCode3 = 224;
		internal DiagnosticsCodec Info = new DiagnosticsCodec();
		internal WrapperCodec Content = new WrapperCodec(160);
		internal bool StrictMode = false;

		public ContentInfoCodec() {
			Tag = 48;
		}

		public ContentInfoCodec(bool a) {
			Tag = 48;
			StrictMode = a;
		}

		public override void Encode(BerStream a) {
			object b = new BerStream();
			Info.Encode(b as BerStream);
			// Content is written only when IsImplicit returns true. Decode sets that flag exactly
			// when content follows the identifier.
			bool c = !Content.IsImplicit();
			if (!c) {
				Content.Encode(b as BerStream);
			}
			((BerStream)b).SetTagValue(Tag);
			a.WriteRaw( ((BerStream) b).FinishEncoding(), (b as BerStream).IsDefiniteLength(), (b as BerStream).GetBytesWritten(), ((BerStream) b).IsNoPadding());
		}

		public override void Decode(BerStream a) {
			object b = a.CreateChildReader();
			this.CheckTagStrict((BerStream)b);
			Info.Decode((BerStream)b);
			// After Info has been read, any remaining bytes in the child reader mark content as
			// present. For example, a SEQUENCE holding only the identifier sets the flag to false
			// and takes the short path below.
			Content.SetImplicit(!((BerStream)b).AtEnd());
			object c;
			bool d = Content.IsImplicit();
			if (!d) {
				((BerStream)b).SkipEndOfContents();
			} else {
				c = null;
				// Info.text is compared with five identifier strings in turn. The first match
				// decides which element type DecodeWith builds, so each kind of content gets its
				// own decoder.
				d = !OidMatcher.E<string, string>(Info.text, "1.2.840.113549.1.7.3", 979, 946);
				if (!d) {
					Content.DecodeWith((BerStream) b, new FileCodec());
				} else {
					d = !OidMatcher.E<string, string>(Info.text, "1.2.840.113549.1.7.2", 481, 384);
					if (!d) {
						Content.DecodeWith((BerStream) b, new MelmeTroSerializer());
					} else {
						d = !OidMatcher.E<string, string>(Info.text, "1.2.840.113549.1.7.1", 935, 966);
						if (!d) {
							Content.DecodeWith((BerStream) b, new ControlCodec2());
						} else {
							d = !OidMatcher.E<string, string>(Info.text, "1.2.840.113549.1.9.16.1.9", 744, 649);
							if (!d) {
								Content.DecodeWith(b as BerStream, new ServiceSerializer());
							} else {
								d = !OidMatcher.E<string, string>(Info.text, "1.2.840.113549.1.7.6", 64, 33);
								if (!d) {
									Content.DecodeWith((BerStream) b, new StreamSerializer());
								} else {
									// For an unknown identifier the error is created here but not
									// thrown yet, so the end-of-contents marker below is still
									// consumed first. The message includes the identifier text.
									c = new SslChainException (ErrorCode3, DsaKeyBase.JoinStrings<string, string>("Unrecognized Content-Type object identifier ", Info.text, 414, 'ƪ'));
								}
							}
						}
					}
				}

				((BerStream)b).SkipEndOfContents();
				// The stored SslChainException is thrown only after the child reader has been
				// finished. A recognised identifier leaves c null and returns normally.
				d = (SslChainException) c == null;
				if (!d) {
					throw c as SslChainException;
				}
			}
		}

		static ContentInfoCodec() {
			AsnResolverElement.RegisterResolver();
		}

		/// <summary>
		/// Shuts down the send side, the receive side or both on socket a, as chosen by b.
		/// </summary>
		internal static void ShutdownSocket<T0>(T0 a, SocketShutdown b, short c, char d) where T0 : Socket {
			a.Shutdown(b);
		}
	}
}
