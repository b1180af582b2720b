/*
 * Holds one end-entity certificate's trust data: issuer name, serial number, content id,
 * respond-by date, response URL, usage bits and accept/reject status. It writes these as
 * TrustRequest or TrustResponse XML fragments and reads them back from such XML. The certificate
 * is located through a CertificateRecord built from four inherited fields: Counter as store type,
 * Raw as store data, the issuer holder's Description as issuer label, and Label as thumbprint
 * filter. LoadFromP7b searches a P7B chain for the certificate matching the configured serial and
 * issuer, and issuer names are compared attribute by attribute regardless of order.
 */
using System;
using System.Security.Cryptography;
using System.Text;
namespace QuadeRix
{
	internal sealed class CertificateRequest:EdiNodeBase
	{
		public const int UsageNone=0;
		public const int UsageTlsClient=1;
		public const int UsageTlsServer=2;
		public const int UsageKeyEncipherment=4;
		public const int UsageDigitalSignature=8;
		/// <summary>
		/// UsageAll works out to 15, every usage bit set; UsageNone adds nothing to the OR.
		/// </summary>
		public const int UsageAll=UsageNone|UsageTlsClient|UsageTlsServer|UsageKeyEncipherment|UsageDigitalSignature;

		/// <summary>
		/// Status values are compared by equality, not as bits: 0 for none, 1 for accepted, 2 for
		/// rejected, numerically the same as two usage flags.
		/// </summary>
		public const int StatusNone=0;
		public const int StatusAccepted=UsageTlsClient;
		public const int StatusRejected=UsageTlsServer;

		private TextBuffer2 serialNumber;
		private byte[] certificateData;
		private TextBuffer2 contentId;
		private TextBuffer2 respondByDate;
		private TextBuffer2 responseUrl;
		private int status=0;
		/// <summary>
		/// KeyData holds the issuer distinguished name and Description holds the issuer label
		/// passed to every CertificateRecord.
		/// </summary>
		private RsaPrivateKeyDecoder.RsaPrivateKeyHolder issuer;
		#region Default methods
		public CertificateRequest():this(true)
		{
		}
		/// <summary>
		/// z decides whether the content id starts with a default value plus ".p7b"; usage starts
		/// as UsageAll, status as none, and the store as type 0 over the encoded text "MY".
		/// </summary>
		public CertificateRequest(bool z):base()
		{
			issuer=new RsaPrivateKeyDecoder.RsaPrivateKeyHolder();
			issuer.KeyData=new TextBuffer2();
			serialNumber=new TextBuffer2();
			certificateData=new byte[0];
			contentId=new TextBuffer2();
			respondByDate=new TextBuffer2();
			responseUrl=new TextBuffer2();
			MaxOccurs=UsageAll;
			status=StatusNone;
			Version=new TextBuffer2();
			Counter=0;
			Raw=EncodingHelper.EncodeDefault("MY");
			issuer.Description="";
			Label="";
			if(z)contentId.Set(CertificateExchangeMessage.LoadDefaultContent()+".p7b");
		}
		public string IssuerName()
		{
			return issuer.KeyData.GetText();
		}
		public string GetOsMajorVersion()
		{
			return serialNumber.GetText();
		}
		public byte[] CertificateData()
		{
			return (byte[])certificateData;
		}
		public string ContentId()
		{
			return contentId.GetText();
		}
		public string RespondByDate()
		{
			return respondByDate.GetText();
		}
		public string ResponseUrl()
		{
			return responseUrl.GetText();
		}
		public int Usage()
		{
			return MaxOccurs;
		}
		public int Status()
		{
			return this.status;
		}
		public string ReasonForRejection()
		{
			return Version.GetText();
		}
		public bool IsAccepted()
		{
			return Status()==StatusAccepted;
		}
		public int StoreType()
		{
			return this.Counter;
		}
		public byte[] StoreData()
		{
			return (byte[])Raw;
		}
		public string IssuerLabel()
		{
			return (string)issuer.Description;
		}
		public string ThumbprintFilter()
		{
			return (string)Label;
		}
		public void SetIssuerName(string z)
		{
			issuer.KeyData.Set(z);
		}
		public void SetSerialNumber(string z)
		{
			serialNumber.Set(z);
		}
		/// <summary>
		/// Points the store at the P7B bytes (type 12, filter "*") and walks the chain for an entry
		/// whose serial and issuer match the configured ones; aa is the path the matching
		/// certificate is written to.
		/// </summary>
		public void LoadFromP7b(byte[] z,string aa)
		{
			certificateData=z;
			Label="*";
			Raw=certificateData;
			Counter=12;
			issuer.Description="";
			CertificateRecord ad=new CertificateRecord(Counter,Raw,issuer.Description,Label);
			CertificateRecord[] ae=(CertificateRecord[])ad.GetChain();
			bool af=false;
			object ag="";
			for(int ah=0;ah<ae.Length;ah++)
			{
				// GetFriendlyName is converted from hex to decimal and compared as the serial,
				// while GetSerialNumber is compared as the issuer, the same pairing
				// InitializeFromCertificate uses when filling these fields.
				string ai=HexToDecimalString(ae[ah].GetFriendlyName());
				string aj=(string)ae[ah].GetSerialNumber();
				// Each candidate is described here so that a failed search can list every
				// certificate the file held.
				ag=(string)((string)ag)+(object)(" Cert "+ah+" (Serial=\""+ai+"\" Issuer=\""+aj+"\").");
				if(SerialNumbersEqual(ai,GetOsMajorVersion())&&IssuerNamesEqual(aj,IssuerName()))
				{
					af=true;
					Label=ae[ah].GetSubjectName();
					ad=new CertificateRecord(Counter,Raw,issuer.Description,Label);
					// After a successful write the store becomes type 8 over the encoded file path
					// with filter "*"; if the write fails the store stays type 12 over the P7B
					// bytes, narrowed by the matching subject name.
					if(WriteFile(aa,ad.GetCertBytes()))
					{
						Counter=8;
						Raw=EncodingHelper.EncodeDefault(aa);
						Label="*";
					}
					break;
				}
			}
			if(!af)
			{
				// Reached only when no chain entry matched both serial and issuer; code 508 is
				// used for all certificate failures in this class.
				throw new ConnectionException(508,"CEM Error: Cannot find the certificate (Serial=\""+GetOsMajorVersion()+"\" Issuer=\""+IssuerName()+"\") in P7B file. P7B contains certificates: "+(string)(object)ag);
			}
		}
		public void SetContentId(string z)
		{
			contentId.Set(z);
		}
		public void SetRespondByDate(string z)
		{
			respondByDate.Set(z);
		}
		public void SetResponseUrl(string z)
		{
			responseUrl.Set(z);
		}
		public void SetUsage(int z)
		{
			MaxOccurs=z;
		}
		public void SetStatus(int z)
		{
			this.status=z;
		}
		public void SetReasonForRejection(string z)
		{
			Version.Set(z);
		}
		public void SetAccepted(bool z)
		{
			// False always selects Rejected, so StatusNone can only be set again through
			// SetStatus.
			if(z)SetStatus(StatusAccepted);
			else SetStatus(StatusRejected);
		}
		public void SetStoreType(int z)
		{
			Counter=z;
		}
		public void SetStoreData(byte[] z)
		{
			Raw=z;
		}
		public void SetStoreDataRange(byte[] z,int aa,int ac)
		{
			// Stores only the slice of z described by aa and ac instead of the whole array.
			Raw=EncodingHelper.SliceBytes(z,aa,ac);
		}
		public void SetIssuerLabel(string z)
		{
			issuer.Description=(string)z;
		}
		public void SetThumbprintFilter(string z)
		{
			Label=z;
		}
		public string BuildTrustRequestXml(bool z)
		{
			// Overwrites issuer, serial and certificateData from the current store, so earlier
			// SetIssuerName or SetSerialNumber values do not survive; z chooses whether the issuer
			// goes through NormalizeIssuerName.
			InitializeFromCertificate(z);
			StringBuilder aa=new StringBuilder();
			aa.Append("  <TrustRequest>\r\n"+BuildCertUsageXml());
			aa.Append("    <RespondByDate>"+respondByDate.GetText()+"</RespondByDate>\r\n");
			aa.Append("    <ResponseURL>"+responseUrl.GetText()+"</ResponseURL>\r\n");
			aa.Append("    <EndEntity>\r\n");
			aa.Append("      <CertificateIdentifier>\r\n");
			aa.Append("        <ds:X509IssuerName>"+issuer.KeyData.GetText()+"</ds:X509IssuerName>\r\n");
			aa.Append("        <ds:X509SerialNumber>"+serialNumber.GetText()+"</ds:X509SerialNumber>\r\n");
			aa.Append("      </CertificateIdentifier>\r\n");
			aa.Append("      <CertificateContentID>\r\n");
			aa.Append("        "+contentId.GetText()+"\r\n");
			aa.Append("      </CertificateContentID>\r\n");
			aa.Append("    </EndEntity>\r\n");
			aa.Append("  </TrustRequest>\r\n");
			return (string)aa.ToString();
		}
		public string BuildTrustResponseXml(bool z)
		{
			StringBuilder aa=new StringBuilder();
			// Unlike the request path, only empty issuer or serial fields are filled from the
			// store, so values already read back from XML are kept.
			EnsureCertificateInfo(z);
			aa.Append("  <TrustResponse>\r\n"+BuildCertStatusXml());
			aa.Append("    <CertificateReference>\r\n");
			// SecurityElement.Escape turns characters such as & and < in the issuer name into XML
			// entities.
			aa.Append("      <ds:X509IssuerName>"+System.Security.SecurityElement.Escape(issuer.KeyData.GetText())+"</ds:X509IssuerName>\r\n");
			aa.Append("      <ds:X509SerialNumber>"+serialNumber.GetText()+"</ds:X509SerialNumber>\r\n");
			aa.Append("    </CertificateReference>\r\n");
			aa.Append("  </TrustResponse>\r\n");
			return (string)aa.ToString();
		}
		public void ExportTrustRequest(string z)
		{
			// Parses z as an XML document and reads the request fields back into this object;
			// usage is rebuilt from nothing by ReadCertUsages.
			XmlParser aa=new XmlParser(null,new object());
			aa.SetBuildDom(true);
			aa.AppendXPath(z);
			ReadCertUsages(aa);
			aa.TryReadAttribute("/TrustRequest/RespondByDate",respondByDate);
			aa.TryReadAttribute("/TrustRequest/ResponseURL",responseUrl);
			aa.TryReadAttribute("/TrustRequest/EndEntity/CertificateIdentifier/X509IssuerName",issuer.KeyData);
			aa.TryReadAttribute("/TrustRequest/EndEntity/CertificateIdentifier/X509SerialNumber",serialNumber);
			aa.TryReadAttribute("/TrustRequest/EndEntity/CertificateContentID",contentId);
		}
		public void ExportTrustResponse(string z)
		{
			// Parses z as an XML document and reads status, issuer, serial and the rejection
			// reason, which is kept in Version.
			XmlParser aa=new XmlParser(null,new object());
			aa.SetBuildDom(true);
			aa.AppendXPath(z);
			ReadCertStatus(aa);
			aa.TryReadAttribute("/TrustResponse/CertificateReference/X509IssuerName",issuer.KeyData);
			aa.TryReadAttribute("/TrustResponse/CertificateReference/X509SerialNumber",serialNumber);
			aa.TryReadAttribute("/TrustResponse/ReasonForRejection",Version);
		}
		#endregion
		/// <summary>
		/// Emits one CertUsage line per set bit in fixed order; for example usage 5 gives tlsClient
		/// then keyEncipherment.
		/// </summary>
		private string BuildCertUsageXml()
		{
			StringBuilder z=new StringBuilder();
			if((MaxOccurs&UsageTlsClient)==UsageTlsClient)
			{
				z.Append("    <CertUsage>tlsClient</CertUsage>\r\n");
			}
			if((MaxOccurs&UsageTlsServer)==UsageTlsServer)
			{
				z.Append("    <CertUsage>tlsServer</CertUsage>\r\n");
			}
			if((MaxOccurs&UsageKeyEncipherment)==UsageKeyEncipherment)
			{
				z.Append("    <CertUsage>keyEncipherment</CertUsage>\r\n");
			}
			if((MaxOccurs&UsageDigitalSignature)==UsageDigitalSignature)
			{
				z.Append("    <CertUsage>digitalSignature</CertUsage>\r\n");
			}
			return (string)z.ToString();
		}
		/// <summary>
		/// A status other than 0, 1 or 2 produces no CertStatus element; the rejection reason is
		/// written only for Rejected with a non-empty reason.
		/// </summary>
		private string BuildCertStatusXml()
		{
			StringBuilder z=new StringBuilder();
			if(status==StatusNone)
			{
				z.Append("    <CertStatus></CertStatus>\r\n");
			}
			if(status==StatusAccepted)
			{
				z.Append("    <CertStatus>Accepted</CertStatus>\r\n");
			}
			if(status==StatusRejected)
			{
				z.Append("    <CertStatus>Rejected</CertStatus>\r\n");
				if(Version.GetLength()>0)z.Append("    <ReasonForRejection>"+Version.GetText()+"</ReasonForRejection>\r\n");
			}
			return (string)z.ToString();
		}
		private void ReadCertUsages(XmlParser z)
		{
			string aa="/TrustRequest";
			// Usage is cleared first, so a document without a TrustRequest node leaves it at 0,
			// not at the constructor's UsageAll.
			MaxOccurs=UsageNone;
			if(z.ExistsNode(aa))
			{
				z.ValidateXPath(aa);
				int ac=z.GetNodeIndex();
				for(int ad=0;ad<ac;ad++)
				{
					EdiNodeBase ae=(XmlNode)z.Ql().k(ad);
					string af=((XmlNode)ae).GetPrefix();
					// Only children matching "CertUsage" ignoring case count; unknown values are
					// skipped and a repeated value just sets the same bit again.
					if(EncodingHelper.EqualsIgnoreCaseText(af,"CertUsage"))
					{
						object ag=((XmlNode)ae).GetTextContent();
						if(EncodingHelper.EqualsIgnoreCaseText((string)ag,"tlsClient"))
						{
							MaxOccurs|=UsageTlsClient;
						}
						else if(EncodingHelper.EqualsIgnoreCaseText((string)ag,"tlsServer"))
						{
							MaxOccurs|=UsageTlsServer;
						}
						else if(EncodingHelper.EqualsIgnoreCaseText((string)ag,"keyEncipherment"))
						{
							MaxOccurs|=UsageKeyEncipherment;
						}
						else if(EncodingHelper.EqualsIgnoreCaseText((string)ag,"digitalSignature"))
						{
							MaxOccurs|=UsageDigitalSignature;
						}
					}
				}
			}
		}
		private void ReadCertStatus(XmlParser z)
		{
			TextBuffer2 aa=new TextBuffer2();
			z.TryReadAttribute("/TrustResponse/CertStatus",(TextBuffer2)aa);
			// Status stays none unless the CertStatus text passes one of the two checks below,
			// which also covers a missing element.
			status=StatusNone;
			if((aa as TextBuffer2).dv("Accepted"))
			{
				status=StatusAccepted;
			}
			else if((aa as TextBuffer2).dv("Rejected"))
			{
				this.status=StatusRejected;
			}
		}
		private void InitializeFromCertificate(bool z)
		{
			try
			{
				CertificateRecord aa=new CertificateRecord(Counter,Raw,issuer.Description,Label);
				certificateData=aa.GetChainBytes();
				// z chooses whether the issuer text goes through NormalizeIssuerName before it is
				// stored.
				issuer.KeyData.Set(z?NormalizeIssuerName(aa.GetSerialNumber()):aa.GetSerialNumber());
				serialNumber.Set(HexToDecimalString(aa.GetFriendlyName()));
			}
			catch(Exception ac)
			{
				// Any failure while opening or reading the store is rethrown as code 508 with the
				// inner exception's text.
				throw new ConnectionException(508,"Failed to initialize certificate information: "+ConnectionException.GetExceptionText(ac));
			}
			// The fallback content id here has no ".p7b" suffix, unlike the one set by the
			// constructor.
			if(contentId.GetLength()==0)contentId.Set(CertificateExchangeMessage.LoadDefaultContent());
		}
		private void EnsureCertificateInfo(bool z)
		{
			try
			{
				// One record serves both lookups and is created only if at least one field is
				// empty, so a filled request never opens the store.
				CertificateRecord aa=null;
				if(issuer.KeyData.GetLength()==0)
				{
					aa=new CertificateRecord(Counter,Raw,issuer.Description,Label);
					issuer.KeyData.Set(z?NormalizeIssuerName(aa.GetSerialNumber()):aa.GetSerialNumber());
				}
				if(serialNumber.GetLength()==0)
				{
					if(aa==null)aa=new CertificateRecord(Counter,Raw,issuer.Description,Label);
					serialNumber.Set(HexToDecimalString(aa.GetFriendlyName()));
				}
			}
			catch(Exception ac)
			{
				throw new ConnectionException(508,"Failed to initialize certificate information: "+ConnectionException.GetExceptionText(ac));
			}
			if(contentId.GetLength()==0)contentId.Set(CertificateExchangeMessage.LoadDefaultContent());
		}
		/// <summary>
		/// Rewrites short attribute names to long ones, for example "CN=Root,S=Ohio" becomes
		/// "CN=Root,ST=Ohio"; parts that do not split into exactly two pieces are dropped.
		/// </summary>
		private string NormalizeIssuerName(string z)
		{
			string[] aa=EncodingHelper.SplitText(z,",",true,false);
			StringBuilder ac=new StringBuilder();
			for(int ad=0;ad<aa.Length;ad++)
			{
				// The comma is appended before the split check, so a dropped part still leaves its
				// separator behind.
				if(ad>0)ac.Append(",");
				string[] ae=EncodingHelper.SplitText(aa[ad],"=",true,false);
				if(ae.Length==2)
				{
					string af=ae[0].Trim();
					if(af.Equals("E"))
					{
						ac.Append("EMAIL");
					}
					else if(af.Equals("S"))
					{
						ac.Append("ST");
					}
					else if(af.Equals("T"))
					{
						ac.Append("TITLE");
					}
					else
					{
						ac.Append(ae[0]);
					}
					ac.Append("=");
					ac.Append(ae[1]);
				}
			}
			return (string)ac.ToString();
		}
		/// <summary>
		/// Converts a hex serial to decimal text and raises code 508 on any failure.
		/// </summary>
		public static string HexToDecimalString(string z)
		{
			try
			{
				// Fewer than 16 hex digits fit in a long, so "1F" simply becomes "31".
				if(z.Length<16)
				{
					return ""+EncodingHelper.ParseHexLong(z);
				}
				ByteBuffer5 aa=new ByteBuffer5();
				byte[] ac=new byte[1];
				// Odd lengths get a leading zero so every byte has two digits.
				if(z.Length%2!=0)z="0"+z;
				// Digit pairs are taken from the end, so the buffer collects bytes least
				// significant first.
				while(z.Length>0)
				{
					string ad=(string)EncodingHelper.SubstringFrom(z,z.Length-2);
					z=EncodingHelper.Substring(z,0,z.Length-2);
					ac[0]=(byte)EncodingHelper.ParseHexLongStyles(ad);
					aa.Append(ac);
				}
				// The bytes are copied back in reverse behind a zero lead byte;
				// "0102030405060708FF" becomes 00 01 02 03 04 05 06 07 08 FF.
				ac=new byte[aa.Length()+1];
				ac[0]=0;
				int ae=1;
				for(;
					ae<ac.Length;
					ae++
				)
				{
					ac[ae]=aa.ByteAt(aa.Length()-ae);
				}
				return (string)new BigNumber(ac).ToString();
			}
			catch(Exception)
			{
				throw new ConnectionException(508,"Failed to convert hex string to decimal string (hex="+z+").");
			}
		}
		/// <summary>
		/// Left-pads the shorter trimmed value with zeros and compares ignoring case, so "0123"
		/// equals "123".
		/// </summary>
		private bool SerialNumbersEqual(string z,string aa)
		{
			z=z.Trim();
			aa=aa.Trim();
			while(z.Length<aa.Length)
			{
				z="0"+z;
			}
			while(aa.Length<z.Length)
			{
				aa="0"+aa;
			}
			return (bool)EncodingHelper.EqualsIgnoreCaseText(z,aa);
		}
		/// <summary>
		/// Treats both names as comma-separated attribute=value lists; they must have the same
		/// number of parts, and every part must contain "=".
		/// </summary>
		private bool IssuerNamesEqual(string z,string aa)
		{
			string[] ac=EncodingHelper.SplitText(z,",",true,false);
			Array ad=EncodingHelper.SplitText(aa,",",true,false);
			if(((string[])ac).Length!=((string[])ad).Length)
			{
				return false;
			}
			Array ae=new string[ac.Length];
			Array af=new string[((string[])ac).Length];
			Array ag=new string[((string[])ad).Length];
			Array ah=new string[((string[])ad).Length];
			for(int ai=0;ai<ac.Length;ai++)
			{
				Array aj=EncodingHelper.SplitText(((string[])ac)[ai],"=",true,false);
				if(((string[])aj).Length<2)return false;
				((string[])ae)[ai]=((string[])aj)[0];
				((string[])af)[ai]=((string[])aj)[1];
			}
			for(int ai=0;ai<((string[])ad).Length;ai++)
			{
				Array aj=EncodingHelper.SplitText(((string[])ad)[ai],"=",true,false);
				if(((string[])aj).Length<2)return false;
				((string[])ag)[ai]=((string[])aj)[0];
				((string[])ah)[ai]=((string[])aj)[1];
			}
			// Order does not matter and values must match exactly; the same right-hand part may
			// satisfy several left-hand parts.
			for(int ai=0;ai<ac.Length;ai++)
			{
				bool al=false;
				for(int an=0;an<((string[])ad).Length;an++)
				{
					if(((string[])af)[ai].Equals(((string[])ah)[an])&&AttributeNamesEqual(((string[])ae)[ai],((string[])ag)[an]))
					{
						al=true;
						break;
					}
				}
				if(!al)
				{
					return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Trimmed names match when equal or when they form one of the pairs E/EMAIL, S/ST or
		/// T/TITLE, in either order.
		/// </summary>
		private static bool AttributeNamesEqual(string z,string aa)
		{
			z=z.Trim();
			aa=aa.Trim();
			if(z.Equals(aa))
			{
				return true;
			}
			if(z.Equals("EMAIL")&&aa.Equals("E"))
			{
				return true;
			}
			if(z.Equals("E")&&aa.Equals("EMAIL"))
			{
				return true;
			}
			if(z.Equals("S")&&aa.Equals("ST"))
			{
				return true;
			}
			if(z.Equals("ST")&&aa.Equals("S"))
			{
				return true;
			}
			if(z.Equals("T")&&aa.Equals("TITLE"))
			{
				return true;
			}
			return z.Equals("TITLE")&&aa.Equals("T");
		}
		/// <summary>
		/// Returns true only after write, flush and close all succeed; on any exception it attempts
		/// to close the stream, ignores errors from that, and returns false.
		/// </summary>
		private bool WriteFile(string z,byte[] aa)
		{
			object ac=null;
			try
			{
				ac=new FileWriteStream(z);
				((FileWriteStream)ac).Write(aa);
				((FileWriteStream)ac).Flush();
				((FileWriteStream)ac).Close();
				ac=null;
				return true;
			}
			catch(Exception)
			{
				if(ac!=null)
				{
					try
					{
						((FileWriteStream)ac).Close();
						ac=null;
					}
					catch(Exception)
					{
					}
				}
			}
			return false;
		}
		/// <summary>
		/// Check to see if a certificate exists.
		/// </summary>
		/// <returns>Returns true if a certificate exists, false otherwise.</returns>
		public bool HasCertificate()
		{
			// Any failure while building the record or reading the chain counts as having no
			// certificate, as does an empty chain.
			try
			{
				CertificateRecord z=new CertificateRecord(Counter,Raw,issuer.Description,Label);
				return z.GetChainBytes().Length>0;
			}
			catch(Exception)
			{
				return false;
			}
		}
		/// <summary>
		/// Check to see if this request is complete.
		/// </summary>
		/// <returns>Returns true if this request is complete, false otherwise.</returns>
		public bool IsComplete3()
		{
			if(HasCertificate())
				return true;
			// Without a certificate, a request is still complete when both the issuer name and the
			// serial number are non-empty.
			return issuer.KeyData.GetLength()>0&&serialNumber.GetLength()>0;
		}
		/// <summary>
		/// Clones this request.
		/// </summary>
		/// <returns>Returns a copy of this request.</returns>
		public override object Clone()
		{
			try
			{
				// The copy starts from the default constructor, so its content id begins at the
				// default and is then overwritten with this object's value.
				CertificateRequest z=new CertificateRequest();
				z.issuer.KeyData.Set(issuer.KeyData.GetText());
				z.serialNumber.Set(this.serialNumber.GetText());
				z.contentId.Set(contentId.GetText());
				z.respondByDate.Set(respondByDate.GetText());
				z.responseUrl.Set(responseUrl.GetText());
				z.Version.Set(Version.GetText());
				z.MaxOccurs=MaxOccurs;
				z.status=this.status;
				z.Counter=Counter;
				// Store data is copied through CopyBytes rather than shared with the original.
				z.Raw=EncodingHelper.CopyBytes(Raw);
				z.issuer.Description=(string)issuer.Description;
				z.Label=Label;
				return (object)z;
			}
			catch(Exception)
			{
			}
			// Reached only when copying throws; base.Clone is used instead.
			return base.Clone();
		}
	}
}
