/*
 * Builds and parses the TrustRequest and TrustResponse XML fragments for one certificate, holding
 * its issuer name, serial, content ID, respond-by date, response URL, usage flags, status and
 * rejection reason. The store fields (storeType, a, storePassword and parameters.Label) say where
 * the certificate is loaded from. BuildTrustRequest and BuildTrustResponse load it to fill in
 * issuer and serial before writing XML, while LoadRequest and LoadResponse fill the same fields
 * from received XML. ValidateCertificates points the store at received P7B bytes, finds the
 * certificate whose serial and issuer match the loaded ones, and tries to write it to a file.
 */
using System;
using System.Text;

namespace AS2Connector34y
{
	
	internal sealed class TrustMessage : EdiNodeBase
	{
		private HeaderEntry issuerName;
		
		private HeaderEntry responseUrl;
		
		/// <summary>
		/// Bit flags: 1 tlsClient, 2 tlsServer, 4 keyEncipherment, 8 digitalSignature; the default
		/// 15 sets all four.
		/// </summary>
		private int certUsage;
		
		/// <summary>
		/// 0 means no status, 1 Accepted, 2 Rejected; no other value is produced by
		/// ParseCertStatus.
		/// </summary>
		private int certStatus;
		
		/// <summary>
		/// Starts at 0, becomes 12 while ValidateCertificates reads the supplied bytes, and 8 once
		/// the matched certificate has been written to a file.
		/// </summary>
		private int storeType;
		
		private string storePassword;
		
		private CertificateCodec2.ParameterSet parameters;
		
		public TrustMessage() : this(true)
		{
		}
		
		/// <summary>
		/// Passing false leaves the content ID unset here, so the Build methods generate one later
		/// without the ".p7b" suffix.
		/// </summary>
		public TrustMessage(bool generateContentId)
		{
			this.parameters = new CertificateCodec2.ParameterSet();
			this.issuerName = new HeaderEntry();
			base.s = new HeaderEntry();
			this.parameters.Data = new byte[0];
			this.parameters.First = new HeaderEntry();
			this.parameters.Second = new HeaderEntry();
			this.responseUrl = new HeaderEntry();
			this.certUsage = 15;
			this.certStatus = 0;
			this.parameters.Third = new HeaderEntry();
			this.storeType = 0;
			this.a = CertificateCodec.EncodeDefault("MY");
			this.storePassword = "";
			this.parameters.Label = "";
			if (generateContentId)
			{
				this.parameters.First.L(CertificateExchange.GenerateRequestId() + ".p7b");
			}
		}
		
		public string GetCharsetName()
		{
			return this.issuerName.b();
		}
		
		public string GetSerialNumber()
		{
			return base.s.b();
		}
		
		public byte[] GetCertificateBytes()
		{
			return this.parameters.Data;
		}
		
		public string GetContentId()
		{
			return this.parameters.First.b();
		}
		
		public int GetCertStatus()
		{
			return this.certStatus;
		}
		
		public string GetReasonForRejection()
		{
			return this.parameters.Third.b();
		}
		
		public bool IsAccepted()
		{
			return this.GetCertStatus() == 1;
		}
		
		public byte[] GetStoreBytes()
		{
			return this.a;
		}
		
		/// <summary>
		/// Matching needs both the serial and the issuer held by this instance, so call LoadRequest
		/// or LoadResponse first; Label "*" is used for the first load of the whole chain.
		/// </summary>
		public void ValidateCertificates(byte[] keyBytes, string fileName)
		{
			this.parameters.Data = keyBytes;
			this.parameters.Label = "*";
			this.a = this.parameters.Data;
			this.storeType = 12;
			this.storePassword = "";
			Certificate aF = new Certificate(this.storeType, this.a, this.storePassword, this.parameters.Label);
			Certificate[] p = aF.GetCertificateChain();
			bool flag = false;
			string text = "";
			// Every certificate checked is added to the diagnostic text used in the error below,
			// and the loop stops at the first match.
			for (int i = 0; i < p.Length; i++)
			{
				string text2 = TrustMessage.HexToDecimal(p[i].GetSignatureAlgorithm());
				string value = p[i].GetThumbprint();
				text = text + " Cert " + i + " (Serial=\"" + text2 + "\" Issuer=\"" + value + "\").";
				if (this.SerialNumbersEqual(text2, this.GetSerialNumber()) && this.DistinguishedNamesEqual(value, this.GetCharsetName()))
				{
					flag = true;
					this.parameters.Label = p[i].GetFriendlyName();
					aF = new Certificate(this.storeType, this.a, this.storePassword, this.parameters.Label);
					// On a successful write the store switches to the written file with Label "*";
					// if the write fails, the store stays on the received bytes with the matched
					// friendly name as Label.
					if (this.TryWriteFile(fileName, aF.GetItemData()))
					{
						this.storeType = 8;
						this.a = CertificateCodec.EncodeDefault(fileName);
						this.parameters.Label = "*";
						break;
					}
					break;
				}
			}
			// No match throws code 508 listing the serial and issuer of each certificate checked.
			if (!flag)
			{
				throw new ConnectorException2(508, "CEM Error: Cannot find the certificate (Serial=\"" + this.GetSerialNumber() + "\" Issuer=\"" + this.GetCharsetName() + "\") in P7B file. P7B contains certificates: " + text);
			}
		}
		
		/// <summary>
		/// pom picks the normalized form of the issuer name; issuer and serial are always reloaded
		/// from the store before the XML is written.
		/// </summary>
		public string BuildTrustRequest(bool pom)
		{
			this.InitializeRequestCertificate(pom);
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("  <TrustRequest>\r\n");
			stringBuilder.Append(this.BuildCertUsageXml());
			stringBuilder.Append("    <RespondByDate>" + this.parameters.Second.b() + "</RespondByDate>\r\n");
			stringBuilder.Append("    <ResponseURL>" + this.responseUrl.b() + "</ResponseURL>\r\n");
			stringBuilder.Append("    <EndEntity>\r\n");
			stringBuilder.Append("      <CertificateIdentifier>\r\n");
			stringBuilder.Append("        <ds:X509IssuerName>" + this.issuerName.b() + "</ds:X509IssuerName>\r\n");
			stringBuilder.Append("        <ds:X509SerialNumber>" + base.s.b() + "</ds:X509SerialNumber>\r\n");
			stringBuilder.Append("      </CertificateIdentifier>\r\n");
			stringBuilder.Append("      <CertificateContentID>\r\n");
			stringBuilder.Append("        " + this.parameters.First.b() + "\r\n");
			stringBuilder.Append("      </CertificateContentID>\r\n");
			stringBuilder.Append("    </EndEntity>\r\n");
			stringBuilder.Append("  </TrustRequest>\r\n");
			return stringBuilder.ToString();
		}
		
		public string BuildTrustResponse(bool pom)
		{
			StringBuilder stringBuilder = new StringBuilder();
			// Unlike the request path, issuer and serial are taken from the store only when their
			// n() is 0, so values read by LoadRequest are echoed back unchanged.
			this.InitializeResponseCertificate(pom);
			stringBuilder.Append("  <TrustResponse>\r\n");
			stringBuilder.Append(this.BuildCertStatusXml());
			stringBuilder.Append("    <CertificateReference>\r\n");
			stringBuilder.Append("      <ds:X509IssuerName>" + System.Security.SecurityElement.Escape(this.issuerName.b()) + "</ds:X509IssuerName>\r\n");
			stringBuilder.Append("      <ds:X509SerialNumber>" + base.s.b() + "</ds:X509SerialNumber>\r\n");
			stringBuilder.Append("    </CertificateReference>\r\n");
			stringBuilder.Append("  </TrustResponse>\r\n");
			return stringBuilder.ToString();
		}
		
		/// <summary>
		/// Usage is parsed first, which resets certUsage to 0, so only usages listed in this XML
		/// stay set.
		/// </summary>
		public void LoadRequest(string sTrustRequestXML)
		{
			XmlParser ht = new XmlParser(null, new object());
			ht.SetDomMode(true);
			ht.Write(sTrustRequestXML);
			this.ParseCertUsage(ht);
			ht.SelectTextInto("/TrustRequest/RespondByDate", this.parameters.Second);
			ht.SelectTextInto("/TrustRequest/ResponseURL", this.responseUrl);
			ht.SelectTextInto("/TrustRequest/EndEntity/CertificateIdentifier/X509IssuerName", this.issuerName);
			ht.SelectTextInto("/TrustRequest/EndEntity/CertificateIdentifier/X509SerialNumber", base.s);
			ht.SelectTextInto("/TrustRequest/EndEntity/CertificateContentID", this.parameters.First);
		}

		public void LoadResponse(string sTrustResponseXML)
		{
			XmlParser ht = new XmlParser(null, new object());
			ht.SetDomMode(true);
			ht.Write(sTrustResponseXML);
			this.ParseCertStatus(ht);
			ht.SelectTextInto("/TrustResponse/CertificateReference/X509IssuerName", this.issuerName);
			ht.SelectTextInto("/TrustResponse/CertificateReference/X509SerialNumber", base.s);
			ht.SelectTextInto("/TrustResponse/ReasonForRejection", this.parameters.Third);
		}
		
		private string BuildCertUsageXml()
		{
			StringBuilder stringBuilder = new StringBuilder();
			// Each set flag adds one element in fixed order; for certUsage 5 the output is
			// tlsClient then keyEncipherment, and 0 gives an empty string.
			if ((this.certUsage & 1) == 1)
			{
				stringBuilder.Append("    <CertUsage>tlsClient</CertUsage>\r\n");
			}
			if ((this.certUsage & 2) == 2)
			{
				stringBuilder.Append("    <CertUsage>tlsServer</CertUsage>\r\n");
			}
			if ((this.certUsage & 4) == 4)
			{
				stringBuilder.Append("    <CertUsage>keyEncipherment</CertUsage>\r\n");
			}
			if ((this.certUsage & 8) == 8)
			{
				stringBuilder.Append("    <CertUsage>digitalSignature</CertUsage>\r\n");
			}
			return stringBuilder.ToString();
		}
		
		private string BuildCertStatusXml()
		{
			StringBuilder stringBuilder = new StringBuilder();
			// A status outside 0 to 2 writes no element at all.
			if (this.certStatus == 0)
			{
				stringBuilder.Append("    <CertStatus></CertStatus>\r\n");
			}
			if (this.certStatus == 1)
			{
				stringBuilder.Append("    <CertStatus>Accepted</CertStatus>\r\n");
			}
			if (this.certStatus == 2)
			{
				stringBuilder.Append("    <CertStatus>Rejected</CertStatus>\r\n");
				// The reason is written only for Rejected and only when Third's n() is above 0.
				if (this.parameters.Third.n() > 0)
				{
					stringBuilder.Append("    <ReasonForRejection>" + this.parameters.Third.b() + "</ReasonForRejection>\r\n");
				}
			}
			return stringBuilder.ToString();
		}
		
		private void ParseCertUsage(XmlParser h)
		{
			string sXPath = "/TrustRequest";
			// If there is no /TrustRequest node, certUsage stays 0; unrecognized CertUsage values
			// are ignored.
			this.certUsage = 0;
			if (h.HasNode(sXPath))
			{
				h.ValidateXPath(sXPath);
				int numArtifacts = h.GetCurrentNodeType();
				for (int i = 0; i < numArtifacts; i++)
				{
					XmlNode2 bPA = (XmlNode2)h.GetCurrentChildren().D(i);
					string text = bPA.GetKey();
					if (CertificateCodec.EqualsIgnoreCase(text, "CertUsage"))
					{
						string text2 = bPA.GetText();
						if (CertificateCodec.EqualsIgnoreCase(text2, "tlsClient"))
						{
							this.certUsage |= 1;
						}
						else
						{
							if (CertificateCodec.EqualsIgnoreCase(text2, "tlsServer"))
							{
								this.certUsage |= 2;
							}
							else
							{
								if (CertificateCodec.EqualsIgnoreCase(text2, "keyEncipherment"))
								{
									this.certUsage |= 4;
								}
								else
								{
									if (CertificateCodec.EqualsIgnoreCase(text2, "digitalSignature"))
									{
										this.certUsage |= 8;
									}
								}
							}
						}
					}
				}
			}
		}
		
		private void ParseCertStatus(XmlParser h)
		{
			HeaderEntry qN = new HeaderEntry();
			h.SelectTextInto("/TrustResponse/CertStatus", qN);
			// Any text other than Accepted or Rejected by Third's k() check leaves the status at
			// 0.
			this.certStatus = 0;
			if (qN.k("Accepted"))
			{
				this.certStatus = 1;
				return;
			}
			if (qN.k("Rejected"))
			{
				this.certStatus = 2;
			}
		}

		private void InitializeRequestCertificate(bool pom)
		{
			try
			{
				// Any load or read failure is wrapped as code 508; the content ID check runs only
				// after a successful load.
				Certificate aF = new Certificate(this.storeType, this.a, this.storePassword, this.parameters.Label);
				this.parameters.Data = aF.GetPkcs7Chain();
				this.issuerName.L(pom ? this.NormalizeDistinguishedName(aF.GetThumbprint()) : aF.GetThumbprint());
				base.s.L(TrustMessage.HexToDecimal(aF.GetSignatureAlgorithm()));
			}
			catch (Exception ex)
			{
				throw new ConnectorException2(508, "Failed to initialize certificate information: " + ConnectorException2.GetMessage(ex));
			}
			if (this.parameters.First.n() == 0)
			{
				this.parameters.First.L(CertificateExchange.GenerateRequestId());
			}
		}
		
		private void InitializeResponseCertificate(bool pom)
		{
			try
			{
				Certificate aF = null;
				// One Certificate object is created at most, and only when issuer or serial still
				// needs a value.
				if (this.issuerName.n() == 0)
				{
					aF = new Certificate(this.storeType, this.a, this.storePassword, this.parameters.Label);
					this.issuerName.L(pom ? this.NormalizeDistinguishedName(aF.GetThumbprint()) : aF.GetThumbprint());
				}
				if (base.s.n() == 0)
				{
					if (aF == null)
					{
						aF = new Certificate(this.storeType, this.a, this.storePassword, this.parameters.Label);
					}
					base.s.L(TrustMessage.HexToDecimal(aF.GetSignatureAlgorithm()));
				}
			}
			catch (Exception ex)
			{
				throw new ConnectorException2(508, "Failed to initialize certificate information: " + ConnectorException2.GetMessage(ex));
			}
			if (this.parameters.First.n() == 0)
			{
				this.parameters.First.L(CertificateExchange.GenerateRequestId());
			}
		}
		
		/// <summary>
		/// Splits on commas and then on "=", renaming E to EMAIL, S to ST and T to TITLE;
		/// "CN=A,E=b" becomes "CN=A,EMAIL=b". Other names are copied in their original case. A part
		/// that does not split into exactly two pieces is dropped, but its leading comma is still
		/// written, so "CN=A,x,O=B" becomes "CN=A,,O=B".
		/// </summary>
		private string NormalizeDistinguishedName(string uncleanDN)
		{
			string[] array = CertificateCodec.SplitValues(uncleanDN, ",", true, false);
			StringBuilder stringBuilder = new StringBuilder();
			for (int i = 0; i < array.Length; i++)
			{
				if (i > 0)
				{
					stringBuilder.Append(",");
				}
				string[] array2 = CertificateCodec.SplitValues(array[i], "=", true, false);
				if (array2.Length == 2)
				{
					string uppCase = EdiElementNode2.NormalizeDirectory(array2[0], 83, 70).ToUpper();
					if (uppCase.Equals("E"))
					{
						stringBuilder.Append("EMAIL");
					}
					else
					{
						if (uppCase.Equals("S"))
						{
							stringBuilder.Append("ST");
						}
						else
						{
							if (uppCase.Equals("T"))
							{
								stringBuilder.Append("TITLE");
							}
							else
							{
								stringBuilder.Append(array2[0]);
							}
						}
					}
					stringBuilder.Append("=");
					stringBuilder.Append(array2[1]);
				}
			}
			return stringBuilder.ToString();
		}
		
		/// <summary>
		/// Under 16 characters the string is parsed directly as a long, so "1FF" gives "511"; any
		/// failure throws code 508.
		/// </summary>
		public static string HexToDecimal(string hexSerialNumber)
		{
			string result;
			try
			{
				if (hexSerialNumber.Length < 16)
				{
					result = "" + CertificateCodec.ParseHexLongStrict(hexSerialNumber);
				}
				else
				{
					ByteBuffer bC = new ByteBuffer();
					byte[] array = new byte[1];
					// Longer values are padded to an even length and split into bytes from the
					// end; "1" followed by sixteen zeros becomes the bytes 00 eight times then 01,
					// reversed below behind a zero byte into [00, 01, 00 ×8] before IntegerEncoder
					// turns it into the result string.
					if (hexSerialNumber.Length % 2 != 0) hexSerialNumber = "0" + hexSerialNumber;
					while (hexSerialNumber.Length > 0)
					{
						string javaString = CertificateCodec.SkipChars(hexSerialNumber, hexSerialNumber.Length - 2);
						hexSerialNumber = CertificateCodec.SliceString(hexSerialNumber, 0, hexSerialNumber.Length - 2);
						array[0] = (byte)CertificateCodec.ParseHexLong(javaString);
						bC.Append(array);
					}
					array = new byte[bC.GetLength() + 1];
					array[0] = 0;
					for (int i = 1; i < array.Length; i++)
					{
						array[i] = bC.ByteAt(bC.GetLength() - i);
					}
					result = new IntegerEncoder(array).ToString();
				}
			}
			catch (Exception)
			{
				throw new ConnectorException2(508, "Failed to convert hex string to decimal string (hex=" + hexSerialNumber + ").");
			}
			return result;
		}
		
		/// <summary>
		/// The shorter value is left-padded with zeros and the compare ignores case, so "0123" and
		/// "123" match.
		/// </summary>
		private bool SerialNumbersEqual(string num1, string num2)
		{
			num1 = EdiElementNode2.NormalizeDirectory(num1, 377, 364);
			num2 = EdiElementNode2.NormalizeDirectory(num2, 371, 358);
			while (num1.Length < num2.Length)
			{
				num1 = "0" + num1;
			}
			while (num2.Length < num1.Length)
			{
				num2 = "0" + num2;
			}
			return CertificateCodec.EqualsIgnoreCase(num1, num2);
		}

		/// <summary>
		/// Both names need the same number of comma parts and every part needs an "="; each part of
		/// dn1 must find a part in dn2 with an identical value and an equivalent attribute name, in
		/// any order. The match is not one-to-one, so "CN=A,CN=A" matches "CN=A,O=B".
		/// </summary>
		private bool DistinguishedNamesEqual(string dn1, string dn2)
		{
			string[] array = CertificateCodec.SplitValues(dn1, ",", true, false);
			string[] array2 = CertificateCodec.SplitValues(dn2, ",", true, false);
			bool result;
			if (array.Length != array2.Length)
			{
				result = false;
			}
			else
			{
				string[] array3 = new string[array.Length];
				string[] array4 = new string[array.Length];
				string[] array5 = new string[array2.Length];
				string[] array6 = new string[array2.Length];
				for (int i = 0; i < array.Length; i++)
				{
					string[] array7 = CertificateCodec.SplitValues(array[i], "=", true, false);
					if (array7.Length < 2) return false;
					array3[i] = array7[0];
					array4[i] = array7[1];
				}
				for (int i = 0; i < array2.Length; i++)
				{
					string[] array8 = CertificateCodec.SplitValues(array2[i], "=", true, false);
					if (array8.Length < 2) return false;
					array5[i] = array8[0];
					array6[i] = array8[1];
				}
				for (int i = 0; i < array.Length; i++)
				{
					bool flag = false;
					for (int j = 0; j < array2.Length; j++)
					{
						if (array4[i].Equals(array6[j]) && TrustMessage.AttributeNamesEqual(array3[i], array5[j]))
						{
							flag = true;
							break;
						}
					}
					if (!flag)
					{
						return false;
					}
				}
				result = true;
			}
			return result;
		}
		
		/// <summary>
		/// Names compare without case, and E/EMAIL, S/ST and T/TITLE count as equal in either
		/// direction; "e" matches "Email".
		/// </summary>
		private static bool AttributeNamesEqual(string att1, string att2)
		{
			att1 = att1.ToUpper();
			att2 = att2.ToUpper();
			bool result;
			if (att1.Equals(att2))
			{
				result = true;
			}
			else
			{
				if (att1.Equals("E") && att2.Equals("EMAIL"))
				{
					result = true;
				}
				else
				{
					if (att1.Equals("EMAIL") && att2.Equals("E"))
					{
						result = true;
					}
					else
					{
						if (att1.Equals("S") && att2.Equals("ST"))
						{
							result = true;
						}
						else
						{
							if (att1.Equals("ST") && att2.Equals("S"))
							{
								result = true;
							}
							else
							{
								if (att1.Equals("T") && att2.Equals("TITLE"))
								{
									result = true;
								}
								else
								{
									if (att1.Equals("TITLE") && att2.Equals("T"))
									{
										result = true;
									}
									else
									{
										result = false;
									}
								}
							}
						}
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// Returns false instead of throwing; on failure a close is still tried and any error from
		/// it is ignored.
		/// </summary>
		private bool TryWriteFile(string fileName, byte[] keyBytes)
		{
			LocalFileWriter sd = null;
			bool result;
			try
			{
				sd = new LocalFileWriter(fileName);
				sd.Write(keyBytes);
				sd.Flush();
				sd.Close();
				sd = null;
				result = true;
			}
			catch (Exception)
			{
				if (sd != null)
				{
					try
					{
						sd.Close();
						sd = null;
					}
					catch (Exception)
					{
					}
				}
				result = false;
			}
			return result;
		}
		
		/// <summary>
		/// Copies every field except parameters.Data, which keeps the empty array from the
		/// constructor, and overwrites the content ID the constructor generated; if anything
		/// throws, base.Clone is returned instead.
		/// </summary>
		public override object Clone()
		{
			object result;
			try
			{
				TrustMessage Q = new TrustMessage();
				Q.issuerName.L(this.issuerName.b());
				Q.s.L(base.s.b());
				Q.parameters.First.L(this.parameters.First.b());
				Q.parameters.Second.L(this.parameters.Second.b());
				Q.responseUrl.L(this.responseUrl.b());
				Q.parameters.Third.L(this.parameters.Third.b());
				Q.certUsage = this.certUsage;
				Q.certStatus = this.certStatus;
				Q.storeType = this.storeType;
				Q.a = CertificateCodec.CopyBytes(this.a);
				Q.storePassword = this.storePassword;
				Q.parameters.Label = this.parameters.Label;
				result = Q;
			}
			catch (Exception)
			{
				result = base.Clone();
			}
			return result;
		}
		
		/// <summary>
		/// Holds four name fields and has no behavior of its own.
		/// </summary>
		internal sealed class NameParts
		{
			internal string commonName;
			
			internal string organization;
			
			internal string locality;
			
			internal string country;
			
			internal NameParts()
			{
			}
		}
	}
}
