/*
 * Groups the parts of one segment: single header, footer, trailer, envelope and sibling
 * references, plus two lists that each instance creates empty. The short properties return Header,
 * Footer and Envelope unchanged, so they always match those fields. ElementInfo bundles one
 * element's raw bytes, position, size, flags, text rules, length limits and helper objects.
 */
using System.Runtime.InteropServices;

namespace QuadeRix {
	
	internal sealed class InterchangeGroup : SegmentBase {
		
		public SegmentBase Header = null;
		
		public System.Collections.ArrayList Children=new System.Collections.ArrayList();
		
		public DecimalParser Footer = null;
		
		public SegmentBase Trailer = null;
		
		public SegmentBase Envelope = null;
		
		public SegmentBase Sibling = null;
		
		public System.Collections.ArrayList Elements=new System.Collections.ArrayList();
		// The report, the upload and the signature check of a sender's MDN instructions.
		internal SegmentBase o { get { return Header; } }
		internal DecimalParser H { get { return Footer; } }
		internal SegmentBase b { get { return Envelope; } }
		/// <summary>
		/// Auto layout lets the runtime choose the field order, so this struct cannot be marshaled
		/// to unmanaged code.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct ElementInfo {
		internal byte[] RawData;
		internal int Position;
		internal int Size;
		internal bool IsRequired;
		internal bool IsRepeatable;
		internal bool IsComposite;
		internal bool IsNumeric;
		internal string FieldName;
		internal string FieldDescription;
		internal string FieldCode;
		internal string[] AllowedValues;
		internal string Pattern;
		internal int MinLength;
		internal int MaxLength;
		internal int Precision;
		internal CertificateRecord Validator;
		internal SessionHeader Converter;
		internal VirtualFileRecord Formatter;
		internal EsidReply Mapper;
		internal string Prefix;
		internal string Suffix;
		internal bool IsOptional;
		internal byte[] Bytes;
		}
		}
}
