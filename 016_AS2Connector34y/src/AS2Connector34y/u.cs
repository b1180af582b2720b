namespace AS2Connector34y
{
	using System;
	using System.Collections;
	using System.Globalization;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;
	using System.Threading;

	internal sealed class SignedPayloadCodec : Asn1Node
	{
		internal RandomNameEnvelope Header;

		internal DataEncoderBase Body;

		internal CipherBase Flag;

		public SignedPayloadCodec()
		{
			Header = new RandomNameEnvelope();
			this.Body = new DataEncoderBase();
			Flag = new CipherBase();
			L = false;
			u = 48;
		}

		public override void mT(DerCodec output)
		{
			DerCodec encoder = new DerCodec();
			Header.Encode(encoder);
			this.Body.mT(encoder);
			bool absent = !Flag.Q();
			if (!absent)
			{
				Flag.mT(encoder);
			}
			encoder.SetMarker(u);
			output.WriteEncoded(encoder.EncodeResult());
		}

		protected internal override int oJ(byte[] data, int offset)
		{
			offset = Header.oc(data, offset);
			int result;
			bool ok = Header.ahk;
			if (!ok)
			{
				result = offset;
			}
			else
			{
				offset = this.Body.oc(data, offset);
				ok = this.Body.ahk;
				if (!ok)
				{
					result = offset;
				}
				else
				{
					ok = L;
					if (!ok)
					{
						ok = offset < data.Length;
						if (!ok)
						{
							return offset;
						}
						this.InitFlag(data, offset);
					}
					ok = !Flag.Q();
					if (!ok)
					{
						offset = Flag.oc(data, offset);
					}
					offset = t(data, offset);
					result = offset;
				}
			}
			return result;
		}

		private void InitFlag(byte[] data, int offset)
		{
			Flag.F(this.V(data, offset) == 2);
			L = true;
		}

		internal static void CopyToUnmanaged(IntPtr source, char[] destination, int startIndex, int length, short keyA, short keyB)
		{
			Marshal.Copy(source, destination, startIndex, length);
		}

		internal static void WriteValue<T0, T1>(T0 writer, T1 value, short keyA, short keyB) where T0 : TextWriter where T1 : class
		{
			writer.WriteLine((string)(object)value);
		}

		internal static void AddToTable<T0, T1, T2>(T0 table, T1 key, T2 value, short keyA, char keyB) where T0 : Hashtable
		{
			table.Add((object)key, (object)value);
		}
	}

	internal sealed class ContentInfosCodec : ComposedSegment
	{
		public ContentInfosCodec()
		{
			u = 48;
		}

		public override void WriteSegment(DerCodec output)
		{
			DerCodec encoder = new DerCodec();
			int index = 0;
			while (index < items.Q())
			{
				bool valid = items.D(index) is ContentInfo;
				if (!valid)
				{
					throw new ConnectorException2(222, "Type validation error in ContentInfos.");
				}
				((ContentInfo)items.D(index)).mT(encoder);
				index++;
			}
			encoder.SetMarker(u);
			output.WriteEncoded(encoder.EncodeResult());
		}

		protected internal override Asn1Node CreateSegment()
		{
			object segment = new ContentInfo();
			return segment as Asn1Node;
		}
	}

	internal sealed class SafeContentsCodec : ComposedSegment
	{
		public SafeContentsCodec()
		{
			u = 48;
		}

		public override void WriteSegment(DerCodec output)
		{
			DerCodec encoder = new DerCodec();
			int index = 0;
			while (index < items.Q())
			{
				bool valid = items.D(index) is SafeBagCodec;
				if (!valid)
				{
					throw new ConnectorException2(222, "Type validation error in SafeContents.");
				}
				((SafeBagCodec)items.D(index)).mT(encoder);
				index++;
			}
			encoder.SetMarker(u);
			output.WriteEncoded(encoder.EncodeResult());
		}

		protected internal override Asn1Node CreateSegment()
		{
			object segment = new SafeBagCodec();
			return segment as Asn1Node;
		}

		internal static string GetErrorMessage<T0>(T0 exception, int keyA, char keyB) where T0 : MelmeTro.RSBException
		{
			object message = exception.GetMessage();
			return message as string;
		}

		internal sealed class WorkerState
		{
			internal string Name;
			internal bool IsReady;
			internal bool IsRunning;
			internal int Index;
			internal bool IsCanceled;

			internal WaitCallback Callback;

			internal WorkerState()
			{
			}
		}
	}

	internal sealed class SafeBagCodec : Asn1Node
	{
		internal HostNameProvider Header;

		internal ExplicitTaggedEncoder Bag;

		internal Pkcs12AttributeSetCodec Attributes;

		public SafeBagCodec()
		{
			Header = new HostNameProvider();
			Bag = new ExplicitTaggedEncoder(160);
			Attributes = new Pkcs12AttributeSetCodec();
			ahl = false;
			u = 48;
		}

		public override void mT(DerCodec output)
		{
			DerCodec encoder = new DerCodec();
			Header.mT(encoder);
			Bag.Encode(encoder);
			bool absent = !Attributes.Q();
			if (!absent)
			{
				Attributes.G(49);
				Attributes.WriteSegment(encoder);
			}
			encoder.SetMarker(u);
			output.WriteEncoded(encoder.EncodeResult());
		}

		protected internal override int oJ(byte[] data, int offset)
		{
			offset = Header.oc(data, offset);
			Exception error;
			int result;
			bool ok = Header.ahk;
			if (!ok)
			{
				result = offset;
			}
			else
			{
				error = null;
				ok = !ConnectorBase.AreEqual<string, string>(Header.u, "1.2.840.113549.1.12.10.1.2", 489, 'ǐ');
				if (!ok)
				{
					offset = Bag.DecodeWith(data, offset, new MaxLengthCodec());
					ok = Bag.ahk;
					if (!ok)
					{
						return offset;
					}
				}
				else
				{
					ok = !ConnectorBase.AreEqual<string, string>(Header.u, "1.2.840.113549.1.12.10.1.3", 886, '\u034F');
					if (!ok)
					{
						offset = Bag.DecodeWith(data, offset, new CertificateCodec2());
						ok = Bag.ahk;
						if (!ok)
						{
							return offset;
						}
					}
					else
					{
						error = new ConnectorException2(224, ContextHelper.JoinStrings<string, string>("Unrecognized Content-Type object identifier ", Header.u, 'â', '«'));
						throw error;
					}
				}
				ok = offset >= data.Length;
				if (!ok)
				{
					ok = ahl;
					if (!ok)
					{
						InitAttributes(data, offset);
					}
					ok = !Attributes.Q();
					if (!ok)
					{
						offset = Attributes.oc(data, offset);
					}
				}
				offset = t(data, offset);
				result = offset;
			}
			return result;
		}

		private void InitAttributes(byte[] data, int offset)
		{
			bool other = !(this.V(data, offset) == 49);
			if (!other)
			{
				Attributes.F(true);
			}
			else
			{
				Attributes.F(false);
			}
			ahl = true;
		}
	}

	internal sealed class HostNameProvider : fd
	{
		public HostNameProvider()
		{
		}

		internal static string GetMachineName(short keyA, short keyB)
		{
			return Environment.MachineName;
		}
	}

	internal class CompositeCodec : Asn1Node
	{
		internal MemoryHelper Header = new MemoryHelper();

		internal SetOfAttributeValuesEncoder Payload = new SetOfAttributeValuesEncoder();

		public CompositeCodec()
		{
			u = 48;
		}

		public override void mT(DerCodec output)
		{
			DerCodec encoder = new DerCodec();
			Header.mT(encoder);
			this.Payload.WriteSegment(encoder);
			encoder.BeginSequence();
			output.WriteEncoded(encoder.EncodeResult());
		}

		protected internal override int oJ(byte[] data, int offset)
		{
			offset = Header.oc(data, offset);
			int result;
			bool ok = Header.ahk;
			if (!ok)
			{
				result = offset;
			}
			else
			{
				offset = this.Payload.oc(data, offset);
				ok = this.Payload.ahk;
				if (!ok)
				{
					result = offset;
				}
				else
				{
					offset = t(data, offset);
					result = offset;
				}
			}
			return result;
		}
	}

	internal sealed class AttributeCodec : CompositeCodec
	{
		public AttributeCodec()
		{
		}
	}

	internal sealed class Pkcs12AttributeSetCodec : ComposedSegment
	{
		public Pkcs12AttributeSetCodec()
		{
			u = 49;
		}

		public override void WriteSegment(DerCodec output)
		{
			DerCodec encoder = new DerCodec();
			int index = 0;
			while (index < items.Q())
			{
				bool valid = items.D(index) is AttributeCodec;
				if (!valid)
				{
					throw new ConnectorException2(222, "Type validation error in PKCS12AttrSet.");
				}
				((AttributeCodec)items.D(index)).mT(encoder);
				index++;
			}
			encoder.SetMarker(u);
			output.WriteEncoded(encoder.EncodeResult());
		}

		protected internal override Asn1Node CreateSegment()
		{
			object segment = new AttributeCodec();
			return segment as Asn1Node;
		}

		internal static Oid GetSignatureAlgorithm<T0>(T0 certificate, int keyA, int keyB) where T0 : X509Certificate2
		{
			object algorithm = certificate.SignatureAlgorithm;
			return algorithm as Oid;
		}
	}

	internal sealed class SignerInfoCodec : Asn1Node
	{
		internal TextLineEncoder Version;

		internal LookupTable Data;

		internal ParameterlessSequence Extensions;

		internal SetOfEncoder Flag;

		private DateAdjuster.AdjustSettings settings = new DateAdjuster.AdjustSettings();

		public SignerInfoCodec()
		{
			Version = new TextLineEncoder();
			this.Data = new LookupTable();
			Extensions = new ParameterlessSequence();
			this.Flag = new SetOfEncoder();
			bool initialized = false;
			settings.M = initialized;
			u = 48;
			this.Flag.F(false);
			this.Flag.u = 160;
		}

		public override void mT(DerCodec output)
		{
			DerCodec encoder = new DerCodec();
			this.Version.mT(encoder);
			this.Data.mT(encoder);
			Extensions.mT(encoder);
			bool absent = !this.Flag.Q();
			if (!absent)
			{
				this.Flag.G(160);
				this.Flag.WriteSegment(encoder);
			}
			encoder.SetMarker(u);
			output.WriteEncoded(encoder.EncodeResult());
		}

		protected internal override int oJ(byte[] data, int offset)
		{
			int end = offset + this.r;
			offset = this.Version.oc(data, offset);
			int result;
			bool ok = this.Version.ahk;
			if (!ok)
			{
				result = offset;
			}
			else
			{
				offset = this.Data.oc(data, offset);
				ok = this.Data.ahk;
				if (!ok)
				{
					result = offset;
				}
				else
				{
					offset = Extensions.oc(data, offset);
					ok = Extensions.ahk;
					if (!ok)
					{
						result = offset;
					}
					else
					{
						ok = !(offset == end);
						if (!ok)
						{
							offset = t(data, offset);
							result = offset;
						}
						else
						{
							ok = settings.M;
							if (!ok)
							{
								ok = offset < data.Length;
								if (!ok)
								{
									return offset;
								}
								this.InitFlag(data, offset);
							}
							ok = !this.Flag.Q();
							if (!ok)
							{
								offset = this.Flag.oc(data, offset);
							}
							offset = t(data, offset);
							result = offset;
						}
					}
				}
			}
			return result;
		}

		private void InitFlag(byte[] data, int offset)
		{
			bool other = !(this.V(data, offset) == 160);
			if (!other)
			{
				this.Flag.F(true);
			}
			SignerInfoCodec codec = this;
			bool initialized = true;
			codec.settings.M = initialized;
		}

		internal static DateTimeFormatInfo GetDateTimeFormat<T0>(T0 culture, short keyA, short keyB) where T0 : CultureInfo
		{
			object format = culture.DateTimeFormat;
			return (DateTimeFormatInfo)format;
		}

		internal static long ToFileTime(ref DateTime value, char keyA, char keyB)
		{
			return value.ToFileTimeUtc();
		}
	}

	internal class DataCodec : Asn1Node
	{
		internal CertificateEntries Header = new CertificateEntries();

		internal DataEncoderBase Content = new DataEncoderBase();

		public DataCodec()
		{
			u = 48;
		}

		public override void mT(DerCodec output)
		{
			DerCodec encoder = new DerCodec();
			Header.mT(encoder);
			this.Content.mT(encoder);
			encoder.SetMarker(u);
			output.WriteEncoded(encoder.EncodeResult());
		}

		protected internal override int oJ(byte[] data, int offset)
		{
			offset = Header.oc(data, offset);
			int result;
			bool ok = Header.ahk;
			if (!ok)
			{
				result = offset;
			}
			else
			{
				offset = this.Content.oc(data, offset);
				ok = this.Content.ahk;
				if (!ok)
				{
					result = offset;
				}
				else
				{
					offset = t(data, offset);
					result = offset;
				}
			}
			return result;
		}

		internal static void CopyBytes(byte[] source, int startIndex, IntPtr destination, int length, int keyA, char keyB)
		{
			Marshal.Copy(source, startIndex, destination, length);
		}
	}

	internal sealed class MaxLengthCodec : DataCodec
	{
		public MaxLengthCodec()
		{
		}

		internal static int GetMaximum(int first, int second, short keyA, char keyB)
		{
			return Math.Max(first, second);
		}

		internal sealed class ParseState
		{
			internal int Position;

			internal HeaderEntry Next;

			internal ParseState()
			{
			}
		}
	}

	internal sealed class SequenceCodec : Asn1Node
	{
		internal DataEncoderBase Header = new DataEncoderBase();

		internal CipherBase Payload = new CipherBase();

		public SequenceCodec()
		{
			u = 48;
		}

		public override void mT(DerCodec output)
		{
			DerCodec encoder = new DerCodec();
			Header.mT(encoder);
			Payload.mT(encoder);
			encoder.SetMarker(u);
			output.WriteEncoded(encoder.EncodeResult());
		}

		protected internal override int oJ(byte[] data, int offset)
		{
			offset = Header.oc(data, offset);
			int result;
			bool ok = Header.ahk;
			if (!ok)
			{
				result = offset;
			}
			else
			{
				offset = Payload.oc(data, offset);
				ok = Payload.ahk;
				if (!ok)
				{
					result = offset;
				}
				else
				{
					offset = t(data, offset);
					result = offset;
				}
			}
			return result;
		}
	}

	internal sealed class CertificateCodec2 : Asn1Node
	{
		internal SubstringHelper Header = new SubstringHelper();

		internal ExplicitTaggedEncoder Entries = new ExplicitTaggedEncoder(160);

		public CertificateCodec2()
		{
			u = 48;
		}

		public override void mT(DerCodec output)
		{
			DerCodec encoder = new DerCodec();
			Header.mT(encoder);
			Entries.Encode(encoder);
			encoder.SetMarker(u);
			output.WriteEncoded(encoder.EncodeResult());
		}

		protected internal override int oJ(byte[] data, int offset)
		{
			offset = Header.oc(data, offset);
			Exception error;
			int result;
			bool ok = Header.ahk;
			if (!ok)
			{
				result = offset;
			}
			else
			{
				error = null;
				ok = !ConnectorBase.AreEqual<string, string>(Header.u, "1.2.840.113549.1.9.22.1", 800, '̙');
				if (!ok)
				{
					offset = Entries.DecodeWith(data, offset, new DirectoryHelper());
					ok = Entries.ahk;
					if (!ok)
					{
						return offset;
					}
				}
				else
				{
					error = new ConnectorException2(224, ContextHelper.JoinStrings<string, string>("Unrecognized Content-Type object identifier ", Header.u, '̾', 'ͷ'));
				}
				offset = t(data, offset);
				result = offset;
			}
			return result;
		}

		internal sealed class ParameterSet
		{
			internal byte[] Data;
			internal HeaderEntry First;
			internal HeaderEntry Second;
			internal HeaderEntry Third;
			internal string Label;

			internal ParameterSet()
			{
			}
		}
	}

	internal sealed class SubstringHelper : fd
	{
		public SubstringHelper()
		{
		}

		internal static string GetSubstring<T0>(T0 text, int startIndex, short keyA, int keyB) where T0 : class
		{
			return ((string)(object)text).Substring(startIndex);
		}
	}

	internal sealed class DirectoryHelper : DataEncoderBase
	{
		public DirectoryHelper()
		{
		}

		internal static DirectoryInfo EnsureDirectory<T0>(T0 path, short keyA, int keyB) where T0 : class
		{
			return Directory.CreateDirectory((string)(object)path);
		}
	}

	internal sealed class MemoryHelper : fd
	{
		public MemoryHelper()
		{
		}

		internal static void ForceCollect(char keyA, int keyB)
		{
			GC.Collect();
		}
	}

	internal sealed class TrailerCodec : Asn1Node
	{
		internal MemoryHelper Body = new MemoryHelper();

		internal Asn1Node Header = new Asn1Node();

		public TrailerCodec()
		{
			u = 48;
			Header.D(false);
		}

		public override void mT(DerCodec output)
		{
			DerCodec encoder = new DerCodec();
			this.Body.mT(encoder);
			Header.mT(encoder);
			encoder.BeginSequence();
			output.WriteEncoded(encoder.EncodeResult());
		}

		protected internal override int oJ(byte[] data, int offset)
		{
			offset = this.Body.oc(data, offset);
			int result;
			bool ok = this.Body.ahk;
			if (!ok)
			{
				result = offset;
			}
			else
			{
				offset = Header.oc(data, offset);
				ok = Header.ahk;
				if (!ok)
				{
					result = offset;
				}
				else
				{
					Header.b();
					offset = t(data, offset);
					result = offset;
				}
			}
			return result;
		}
	}
}
