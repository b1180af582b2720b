/*
 * Encodes and decodes nested ASN.1 structures in BER. On encode, each serializer writes its child
 * elements in a fixed order into a fresh BerStream, tags that buffer, and writes it to the parent
 * stream. On decode, it opens a child reader, checks the tag, reads the children in the same order
 * and then skips end-of-contents. Optional fields depend on each element's implicit flag: decode
 * sets the flag from the next tag, and encode writes the field only while the flag is set. Several
 * classes also carry static helpers that forward to a single framework member and ignore their
 * extra numeric parameters.
 */
using System;
using System.Collections;
using System.ServiceProcess;
using System.IO;
using System.Net;
using System.Windows.Forms;
using System.Security.Cryptography;

using SyleNia;

namespace SyleNia
{
	/// <summary>
	/// A SEQUENCE of six fields written in declaration order. Metadata is an optional field tagged
	/// [0] (160) and Extensions is an optional field tagged [1] (161); the other four fields are
	/// always present.
	/// </summary>
	sealed internal class MelmeTroSerializer : AsnElementBase
	{
		internal IdentityReader Header = new IdentityReader();
		internal DigestAlgorithmSet Body = new DigestAlgorithmSet();
		internal ContentInfoCodec Trailer = new ContentInfoCodec(true);
		internal ExtendedCertificatesAndCertificates Metadata = new ExtendedCertificatesAndCertificates();
		internal AsnPrimitiveElement Extensions = new AsnPrimitiveElement();
		internal SignerInfoSet Signature = new SignerInfoSet();
		
		/// <summary>
		/// RegisterResolver runs once, before the type is first used.
		/// </summary>
		static MelmeTroSerializer()
		{
			AsnResolverElement.RegisterResolver();
		}

		public MelmeTroSerializer()
		{
			// 48 is 0x30, the universal constructed SEQUENCE tag.
			Tag = 48;
			Metadata.Tag = 160;
			// With the flag cleared, a newly built instance leaves the [1] field out of Encode
			// until something sets the flag.
			Extensions.SetImplicit(false);
		}

		public override void Encode(BerStream stream)
		{
			object ms1 = new BerStream();
			Header.Encode(ms1 as BerStream);
			Body.Encode(ms1 as BerStream);
			Trailer.Encode((BerStream)ms1);
			// The tag is set to 160 right before writing, so any other tag value assigned to
			// Metadata is replaced at this point.
			if (Metadata.IsImplicit()) {
				Metadata.SetTag(160);
				Metadata.Encode((BerStream)ms1);
			}
			if (Extensions.IsImplicit()) {
				Extensions.SetTag(161);
				Extensions.Encode((BerStream)ms1);
			}
			Signature.Encode((BerStream)ms1);

			(ms1 as BerStream).SetTagValue(Tag);
			// The parent receives the finished bytes together with the buffer's length mode, byte
			// count and padding flag, so it can wrap this SEQUENCE correctly.
			stream.WriteRaw(((BerStream)ms1).FinishEncoding(), (ms1 as BerStream).IsDefiniteLength(), (ms1 as BerStream).GetBytesWritten(), (ms1 as BerStream).IsNoPadding());
		}
		
		public override void Decode(BerStream stream)
		{
			BerStream t = stream.CreateChildReader();
			this.CheckTagStrict(t as BerStream);
			Header.Decode(t as BerStream);
			Body.Decode(t as BerStream);
			Trailer.Decode(t as BerStream);
			// The optional fields are recognised only by their tags: a value of 160 marks Metadata
			// as present, and any other value clears its flag so that a later Encode leaves it
			// out.
			if ((t as BerStream).TryReadInt() == 160) {
				Metadata.SetImplicit(true);
				Metadata.Decode(t as BerStream);
			}
			else {
				Metadata.SetImplicit(false);
			}
			if ((t as BerStream).TryReadInt() == 161) {
				Extensions.SetImplicit(true);
				Extensions.Decode(t as BerStream);
			}
			else {
				Extensions.SetImplicit(false);
			}
			// Signature must follow the optional fields, because it is decoded unconditionally.
			Signature.Decode(t as BerStream);
			(t as BerStream).SkipEndOfContents();
		}

		/// <summary>
		/// Allocates b bytes of unmanaged memory and ignores c and d; the caller owns the pointer
		/// and must release it with Marshal.FreeHGlobal.
		/// </summary>
		internal static global::System.IntPtr AllocateUnmanaged(int b, char c, short d)
		{
			return global::System.Runtime.InteropServices.Marshal.AllocHGlobal(b);
		}

		internal static string UrlEncodeBytes(byte[] b, int c, short d)
		{
			return global::System.Web.HttpUtility.UrlEncode(b);
		}
	}
	
	sealed class FileDeleter : BinaryValue
	{
		static FileDeleter()
		{
			AsnResolverElement.RegisterResolver();
		}

		/// <summary>
		/// Deletes the file or directory that a refers to and ignores b and c; for a DirectoryInfo,
		/// this non-recursive Delete throws if the directory is not empty.
		/// </summary>
		internal static void DeleteEntry<T0>(T0 a, short b, int c)
			where T0 : global::System.IO.FileSystemInfo
		{
			a.Delete();
		}
		
		/// <summary>
		/// Plain data holder with no behaviour.
		/// </summary>
		internal sealed class SessionInfo
		{
			internal StringBuilderWrapper Owner;
			internal string Host;
			internal string UserName;
			internal string Token;
		}
	}

	/// <summary>
	/// A SEQUENCE of Prefix followed by Body, with no optional fields; its encoding of Body comes
	/// from BinaryValue, the base class of FileDeleter.
	/// </summary>
	sealed class ServiceDispatcher : AsnElementBase
	{
		internal static byte[] Payload3;
		internal CertificateSigner Prefix = new CertificateSigner();
		internal FileDeleter Body = new FileDeleter();
		
		public ServiceDispatcher()
		{
			Tag = 48;
		}
		
		public override void Encode(BerStream derOut)
		{
			BerStream seqData = new BerStream();
			Prefix.Encode(seqData);
			Body.Encode(seqData);

			seqData.SetTagValue(Tag);
			// Length mode, byte count and padding flag are forwarded from the buffer together with
			// its finished bytes.
			derOut.WriteRaw(seqData.FinishEncoding(), seqData.IsDefiniteLength(), seqData.GetBytesWritten(), seqData.IsNoPadding());
		}

		public override void Decode(BerStream derIn)
		{
			BerStream tag = derIn.CreateChildReader();
			this.CheckTagStrict(tag as BerStream);
			Prefix.Decode(tag as BerStream);
			// Body is decoded from the same child reader right after Prefix, so the two must keep
			// this order.
			Body.Decode(tag as BerStream);
			tag.SkipEndOfContents();
		}
	}

	sealed class HttpHeaderConfigurator : SecureRecord
	{
		static HttpHeaderConfigurator()
		{
			AsnResolverElement.RegisterResolver();
		}

		/// <summary>
		/// b is cast through object to string, so any non-string argument throws
		/// InvalidCastException; null clears the header.
		/// </summary>
		internal static void ApplyRequestHeaders<T0, T1>(T1 a, T0 b, int c, short d)
			where T0 : class
			where T1 : global::System.Net.HttpWebRequest
		{
			a.Accept = (string)(object)b;
		}
		
		internal static global::System.Windows.Forms.ListView.ColumnHeaderCollection GetColumns<T0>(T0 a, short b, int c)
			where T0 : global::System.Windows.Forms.ListView
		{
			return a.Columns;
		}
		
		internal sealed class ByteBuffer
		{
			internal byte[] Data;
			internal bool IsComplete;
		}
		
		/// <summary>
		/// Auto layout lets the runtime pick the field order, so this struct cannot be marshaled to
		/// unmanaged code.
		/// </summary>
		[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct AutoLayoutHolder
		{
			internal CharLookupB Context;
		}
	}
	
	/// <summary>
	/// A SEQUENCE of Header, Items and Footer, all required and read back in the same order.
	/// </summary>
	sealed class ServiceSerializer : AsnElementBase
	{
		internal IdentityReader Header = new IdentityReader();
		internal HttpHeaderConfigurator Items = new HttpHeaderConfigurator();
		internal ContentInfoCodec Footer = new ContentInfoCodec();
		
		static ServiceSerializer()
		{
			AsnResolverElement.RegisterResolver();
		}

		public ServiceSerializer()
		{
			Tag = 48;
		}

		public override void Encode(BerStream derOut)
		{
			BerStream ms1 = new BerStream();
			Header.Encode(ms1 as BerStream);
			Items.Encode(ms1 as BerStream);
			Footer.Encode(ms1 as BerStream);

			(ms1 as BerStream).SetTagValue(Tag);
			derOut.WriteRaw((ms1 as BerStream).FinishEncoding(), (ms1 as BerStream).IsDefiniteLength(), (ms1 as BerStream).GetBytesWritten(), (ms1 as BerStream).IsNoPadding());
		}

		public override void Decode(BerStream derIn)
		{
			BerStream tag = derIn.CreateChildReader();
			this.CheckTagStrict(tag as BerStream);
			Header.Decode(tag as BerStream);
			Items.Decode(tag as BerStream);
			Footer.Decode(tag as BerStream);
			(tag as BerStream).SkipEndOfContents();
		}
	}

	/// <summary>
	/// A SEQUENCE of Header followed by Body, both required.
	/// </summary>
	sealed class StreamSerializer : AsnElementBase
	{
		internal IdentityReader Header = new IdentityReader();
		internal CertificateCodec2 Body = new CertificateCodec2();
		
		static StreamSerializer()
		{
			AsnResolverElement.RegisterResolver();
		}

		public StreamSerializer()
		{
			Tag = 48;
		}
		
		public override void Encode(BerStream derOut)
		{
			BerStream o = new BerStream();
			Header.Encode(o as BerStream);
			Body.Encode(o as BerStream);
			
			(o as BerStream).SetTagValue(Tag);
			derOut.WriteRaw(o.FinishEncoding(), o.IsDefiniteLength(), o.GetBytesWritten(), (o as BerStream).IsNoPadding());
		}
		
		public override void Decode(BerStream derIn)
		{
			BerStream tag = derIn.CreateChildReader();
			this.CheckTagStrict(tag as BerStream);
			Header.Decode(tag as BerStream);
			Body.Decode(tag as BerStream);
			tag.SkipEndOfContents();
		}

		/// <summary>
		/// Returns the stream's CanSeek value and ignores b and c.
		/// </summary>
		internal static bool IsSeekable<T0>(T0 a, char b, short c)
			where T0 : global::System.IO.Stream
		{
			return a.CanSeek;
		}
	}

	sealed class CharTable : SecureRecord
	{
		internal static char[] Characters;
	}

	/// <summary>
	/// A SEQUENCE of a text Header, an optional element with tag 1 and a binary Footer.
	/// </summary>
	sealed class CompositeSerializer : AsnElementBase
	{
		internal AsnTextElement Header = new AsnTextElement();
		internal AsnElementBase OptionalBody = new AsnElementBase();
		internal BinaryValue Footer = new BinaryValue();
		
		static CompositeSerializer()
		{
			AsnResolverElement.RegisterResolver();
		}

		public CompositeSerializer()
		{
			Tag = 48;
			// Tag 1 is the universal BOOLEAN tag, and decode uses it to detect whether the
			// optional element is present.
			OptionalBody.SetTag(1);
		}
		
		public override void Encode(BerStream stream)
		{
			object ms1 = new BerStream();
			Header.Encode(ms1 as BerStream);
			if (OptionalBody.IsImplicit()) {
				OptionalBody.Encode(ms1 as BerStream);
			}
			Footer.Encode(ms1 as BerStream);
			(ms1 as BerStream).SetTagValue(Tag);
			
			stream.WriteRaw((ms1 as BerStream).FinishEncoding(), (ms1 as BerStream).IsDefiniteLength(), (ms1 as BerStream).GetBytesWritten(), (ms1 as BerStream).IsNoPadding());
		}
		
		public override void Decode(BerStream stream)
		{
			BerStream t = stream.CreateChildReader();
			this.CheckTagStrict(t as BerStream);
			Header.Decode(t as BerStream);
			// If the next tag is 1, the optional element is decoded; otherwise its flag is cleared
			// and the stream moves straight on to Footer.
			if ((t as BerStream).TryReadInt() == 1) {
				OptionalBody.SetImplicit(true);
				OptionalBody.Decode(t as BerStream);
			}
			else {
				OptionalBody.SetImplicit(false);
			}
			Footer.Decode(t as BerStream);
			(t as BerStream).SkipEndOfContents();
		}

		/// <summary>
		/// Calls GetType on a boxed a, so a null argument throws NullReferenceException.
		/// </summary>
		internal static global::System.Type GetObjectType<T0>(T0 a, int b, int c)
		{
			return ((object)a).GetType();
		}
		
		internal static void ConfigureServiceOptions<T0>(T0 a, bool b, int c, int d)
			where T0 : global::System.ServiceProcess.ServiceBase
		{
			a.CanPauseAndContinue = b;
		}
	}

	/// <summary>
	/// A SEQUENCE OF CompositeSerializer elements held in an ObjectList.
	/// </summary>
	sealed class SerializerList : AsnElementBase
	{
		internal ObjectList Items = new ObjectList();
		
		static SerializerList()
		{
			AsnResolverElement.RegisterResolver();
		}

		public SerializerList()
		{
			Tag = 48;
		}

		public void AddSerializer(CompositeSerializer g)
		{
			Md5HmacKey.AppendToList<global::System.Collections.ArrayList, object>(Items, g, 294, 259);
		}

		public override void Encode(BerStream derOut)
		{
			BerStream o = new BerStream();
			// Items are type-checked as they are encoded, so the first item that is not a
			// CompositeSerializer throws; items already encoded went only into the local buffer,
			// and nothing reaches derOut.
			for (int i = 0; i < Items.GetCount(); i++) {
				if (!(Items.GetValue(i) is CompositeSerializer)) {
					throw new SslChainException(222, "Type validation error in Extensions.");
				}
				((CompositeSerializer)Items.GetValue(i)).Encode(o);
			}

			(o as BerStream).SetTagValue(Tag);
			derOut.WriteRaw((o as BerStream).FinishEncoding(), o.IsDefiniteLength(), (o as BerStream).GetBytesWritten(), (o as BerStream).IsNoPadding());
		}
		
		public override void Decode(BerStream derIn)
		{
			BerStream tag = derIn.CreateChildReader();
			this.CheckTagStrict(tag as BerStream);
			// The list is replaced rather than appended to, so items added before Decode are lost;
			// an empty SEQUENCE leaves the list empty.
			Items = new ObjectList();
			while (!(tag as BerStream).AtEnd()) {
				object t = new CompositeSerializer();
				((CompositeSerializer)t).Decode(tag as BerStream);
				Md5HmacKey.AppendToList<global::System.Collections.ArrayList, object>(Items, t, 933, 896);
			}
			(tag as BerStream).SkipEndOfContents();
		}

		/// <summary>
		/// a must be a string; the result is the first position of b, or -1 if b does not occur.
		/// </summary>
		internal static int FindIndex<T0>(T0 a, char b, int c, short d)
			where T0 : class
		{
			return ((string)(object)a).IndexOf(b);
		}

		internal static global::System.TimeZone GetCurrentTimeZone(short a, int b)
		{
			return global::System.TimeZone.CurrentTimeZone;
		}

		/// <summary>
		/// Formats a using b as the only argument, so a placeholder such as {1} in a throws
		/// FormatException.
		/// </summary>
		internal static string FormatMessage<T0, T1>(T0 a, T1 b, short c, char d)
			where T0 : class
		{
			return string.Format((string)(object)a, (object)b);
		}

		internal static global::System.Security.AccessControl.AuthorizationRuleCollection GetAccessRules<T0, T1>(T0 a, bool b, bool c, T1 d, short e, int i)
			where T0 : global::System.Security.AccessControl.CommonObjectSecurity
			where T1 : global::System.Type
		{
			// Forwards to CommonObjectSecurity.GetAccessRules, where b selects explicit rules, c
			// selects inherited rules and d is the identity type the rules are reported in.
			return a.GetAccessRules(b, c, (global::System.Type)d);
		}
	}
	
	/// <summary>
	/// A SEQUENCE OF elements that decodes every entry as a CertificateTemplateSerializer and
	/// requires that type for every entry on encode.
	/// </summary>
	sealed class ItemListSerializer : AsnElementBase
	{
		internal ObjectList Items = new ObjectList();
		
		static ItemListSerializer()
		{
			AsnResolverElement.RegisterResolver();
		}

		public ItemListSerializer()
		{
			Tag = 48;
		}

		public void AddItem(CompositeSerializer g)
		{
			Md5HmacKey.AppendToList<global::System.Collections.ArrayList, object>(Items, g, 463, 490);
		}

		public override void Encode(BerStream derOut)
		{
			BerStream o = new BerStream();
			for (int i = 0; i < Items.GetCount(); i++) {
				// The first item that is not a CertificateTemplateSerializer throws before
				// anything is written to derOut.
				if (!(Items.GetValue(i) is CertificateTemplateSerializer)) {
					throw new SslChainException(222, "Type validation error in Extensions.");
				}
				((CertificateTemplateSerializer)Items.GetValue(i)).Encode(o);
			}

			(o as BerStream).SetTagValue(Tag);
			derOut.WriteRaw((o as BerStream).FinishEncoding(), (o as BerStream).IsDefiniteLength(), (o as BerStream).GetBytesWritten(), (o as BerStream).IsNoPadding());
		}

		public override void Decode(BerStream derIn)
		{
			BerStream tag = derIn.CreateChildReader();
			this.CheckTagStrict(tag as BerStream);
			Items = new ObjectList();
			// Elements are read until the child reader reports the end of its contents.
			while (!(tag as BerStream).AtEnd()) {
				object t = new CertificateTemplateSerializer();
				((CertificateTemplateSerializer)t).Decode(tag as BerStream);
				Md5HmacKey.AppendToList<global::System.Collections.ArrayList, object>(Items, t, 404, 433);
			}
			(tag as BerStream).SkipEndOfContents();
		}
	}
	
	/// <summary>
	/// Holds a single name read from one alternative of a tagged choice, with the alternative
	/// chosen by the element's tag number.
	/// </summary>
	sealed class CertificateTemplateSerializer : AsnElementBase
	{
		internal string TemplateName = "";
		
		static CertificateTemplateSerializer()
		{
			AsnResolverElement.RegisterResolver();
		}

		public CertificateTemplateSerializer()
		{
			Tag = 160;
		}
		
		public override void Encode(BerStream stream)
		{
			object ms1 = new BerStream();

			(ms1 as BerStream).SetTagValue(Tag);
			stream.WriteRaw((ms1 as BerStream).FinishEncoding(), (ms1 as BerStream).IsDefiniteLength(), (ms1 as BerStream).GetBytesWritten(), (ms1 as BerStream).IsNoPadding());
		}

		public override void Decode(BerStream stream)
		{
			// Only the low four bits of the tag select the case, so the class and constructed bits
			// are ignored: 0xA0 (160) & 15 gives 0, and 0x86 & 15 gives 6.
			int t = stream.TryReadInt();
			int tagNo = t & 15;
			object tsequ, ip7;
			byte[] a;
			int i;
			// Case numbers not listed here, such as 3, 4, 5 and 8 upward, are skipped and
			// leave TemplateName as it was, including the empty initial value.
			switch (tagNo) {
				case 0:
					// Case 0 is constructed: an OID is followed by a nested value, which is read
					// only when the OID matches.
					tsequ = stream.CreateChildReader();
					this.CheckTagStrict(tsequ as BerStream);
					ip7 = (tsequ as BerStream).ReadOidString();
					if (OidMatcher.E<string, string>(ip7 as string, "1.3.6.1.4.1.311.20.2.3", 537, 632)) {
						((BerStream)tsequ).CreateChildReader();
						a = ((BerStream)tsequ).ReadContent();
						i = 0;
						// Stops at the first zero byte. For example, the bytes 61 62 00 63 give i
						// = 2, so only the first two bytes are converted; if the array has no zero
						// byte, the whole array is used.
						while (i < a.Length && a[i] != 0) {
							i++;
						}

						TemplateName = ByteArrayHelper.G(a, 0, i);
					}
					((BerStream)tsequ).SkipEndOfContents();
					
					break;
				case 1:
					// Cases 1, 2 and 6 all turn the raw content bytes into TemplateName by the
					// same conversion.
					TemplateName = ByteArrayHelper.xc(stream.ReadContent());
					
					break;
				case 2:
					TemplateName = ByteArrayHelper.xc(stream.ReadContent());
					
					break;
				case 6:
					TemplateName = ByteArrayHelper.xc(stream.ReadContent());
					
					break;
				case 7:
					// Case 7 reads the content as an IP address instead of text.
					TemplateName = stream.ReadIpAddress();
					
					break;
				default:
					// Reading the content and throwing it away moves the stream past this element,
					// so the next element starts where it should.
					stream.ReadContent();
					
					break;
			}
		}

		/// <summary>
		/// Sets the item's Selected state to b and ignores c and d.
		/// </summary>
		internal static void SetSelected<T0>(T0 a, bool b, short c, short d)
			where T0 : global::System.Windows.Forms.ListViewItem
		{
			a.Selected = b;
		}
	}

}
