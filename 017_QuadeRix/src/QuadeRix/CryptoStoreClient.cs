namespace QuadeRix
{
	using System;
	using System.Collections;
	using System.Data;
	using System.IO;
	using System.Text;

	using MelmeTro;
	using static MelmeTro.help.mft.pg_edifactacks_rst;

	internal class CryptoStoreClient : IQueryCallbacks, System.IDisposable
	{
		public const int  C14N = 0;
		public const int  C14NComments = 1;
		public const int  C14N11 = 2;
		public const int  C14N11Comments = 3;
		public const int  ExcC14N = 4;
		public const int  ExcC14NComments = 5;
		private AckEndpointPair	pair;

		public CryptoStoreClient():
			this((IDiagnosticsSink)null)
		{
		}

		public CryptoStoreClient(IDiagnosticsSink eventSink)
		{
			pair = new AckEndpointPair();
			pair.Source = null;
			pair.Target = null;
			pair.Target = (IDiagnosticsSink)eventSink;
			try {
				pair.Source = new SoapSecurityEncoder(this, this);
				pair.Source.SetEncryptionAlgorithm("3DES");
				pair.Source.SetSignatureAlgorithm("sha256");
			} catch (ConnectionException ex) {
			}
		}

		public void Dispose()
		{
			if (pair.Source != null) {
				pair.Source.Dispose();
				pair.Source = null;
			}
		}

		public void SetEventSink (IDiagnosticsSink eventSink) {
			pair.Target = (IDiagnosticsSink)eventSink;
		}

		public void RemoveAt (int index) {
			BusException.RemoveItemAt<System.Collections.ArrayList>(pair.Source.GetParts(), index, '͈', '̎');
		}

		public void Clear ()
		{
			ListClearer.ClearList<System.Collections.ArrayList>(pair.Source.GetParts(), 'ɿ', 'Ȭ');
		}

		public void AddEmptyEntry ()
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(pair.Source.GetParts(), new MimeAttachment(), 445, 472);
		}

		public void AddText (string storeName)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(pair.Source.GetParts(), new MimeAttachment(storeName), 609, 516);
		}

		public void AddPair (string storeName, string subject)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(pair.Source.GetParts(), new MimeAttachment(storeName, subject), 803, 838);
		}

		public void AddTriple (string storeName, string subject, string storeType)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(pair.Source.GetParts(), new MimeAttachment(storeName, subject, storeType), 765, 664);
		}

		public int GetCount()
		{
			int ret = Pop3Connection.CountItems<System.Collections.ArrayList>(pair.Source.GetParts(), 891, '̷');
			return ret;
		}

		public string GetString(int index)
		{
			object pArr;
			pArr = ((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'χ', 1014)).GetDisposition();
			return pArr as string;
		}

		public void SetString(int index, string v)
		{
			try {
				((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'ί', 926)).SetDisposition((string)(object)v);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public string GetEnumText(int index)
		{
			object pArr;
			pArr = ((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'Ű', 321)).GetContentId();
			return pArr as string;
		}

		public void SetLabel(int index, string v)
		{
			try {
				((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'â', 211)).SetContentId((string)(object)v);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public string GetLabel(int index)
		{
			object pArr;
			pArr = ((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'ʅ', 692)).GetLookupText();
			return pArr as string;
		}

		public void SetNote(int index, string v)
		{
			try {
				((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, '˥', 724)).SetContentLocation((string)(object)v);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public string GetNote(int index)
		{
			object pArr;
			pArr = ((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'ȼ', 525)).GetContentType();
			return pArr as string;
		}

		public void SetTag(int index, string v)
		{
			try {
				((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'î', 223)).SetContentType((string)(object)v);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public string GetTag(int index)
		{
			object pArr;
			pArr = ((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'Þ', 239)).GetHeaderLocation();
			return pArr as string;
		}

		public string GetDescription(int index)
		{
			object pArr;
			pArr = ((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'ɵ', 580)).GetFileName();
			return pArr as string;
		}

		public void SetComment(int index, string v)
		{
			try {
				((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'ʝ', 684)).SetFileName((string)(object)v);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public byte[] GetBytes(int index)
		{
			object pArr;
			pArr = ((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, '̘', 809)).GetDotNetLabelText();
			return pArr as byte[];
		}

		public string GetDecodedText(int index)
		{
			object pArr;
			try {
				pArr = CodecHelper.GetString(((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'E', 116)).GetDotNetLabelText(), ((SessionBase)pair.Source).GetSigningCertificate());
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
			return pArr as string;
		}

		public void SetBytes(int index, byte[] v)
		{
			try {
				((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'Ύ', 959)).WriteBytes(v != null ? (byte[])SinkBase.CloneObject<System.Array>(v, 893, 'Ͱ') : null);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public void SetBytesRange(int index, byte[] v, int offset, int length)
		{
			try {
				((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'Ŧ', 343)).WriteBytes(EncodingHelper.SliceBytes(v, offset, length));
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public void SetEncodedText(int index, string v)
		{
			try {
				((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'ρ', 1008)).WriteBytes(EncodingHelper.EncodeDefault(v));
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public int GetSize(int index)
		{
			int pArr;
			pArr = ((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'Ɨ', 422)).GetContentMode();
			return pArr;
		}

		public void SetNumber(int index, int v)
		{
			try {
				((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'ˈ', 761)).SetContentMode(v);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public string GetChars(int index)
		{
			object pArr;
			pArr = ((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'Ê', 251)).GetFileNameHeader();
			return pArr as string;
		}

		public void SetAddress(int index, string v)
		{
			try {
				((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, '͆', 887)).SetFileNameHeader((string)(object)v);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public string GetClone(int index)
		{
			object pArr;
			pArr = ((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'ĝ', 300)).GetFrameworkLabel();
			return pArr as string;
		}

		public void SetUri(int index, string v)
		{
			try {
				((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'ĝ', 300)).SetDescription((string)(object)v);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
		}

		public System.IO.Stream GetStream(int index)
		{
			System.IO.Stream pArr;
			pArr = (System.IO.Stream)((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'i', 88)).GetPendingFile();
			return pArr;
		}

		public void SetStream(int index, System.IO.Stream value)
		{
			try {
				((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'q', 64)).SetPendingFile((StreamWrapper)value);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public string GetLocation(int index)
		{
			object pArr;
			pArr = ((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, '\u009A', 171)).GetContentName();
			return pArr as string;
		}

		public void SetName(int index, string v)
		{
			try {
				((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'é', 216)).SetContentName((string)(object)v);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public System.IO.Stream GetPayload(int index)
		{
			System.IO.Stream pArr;
			pArr = (System.IO.Stream)((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'Ȅ', 565)).GetAttachmentFile();
			return pArr;
		}

		public void SetPayload(int index, System.IO.Stream value)
		{
			try {
				((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'Ϣ', 979)).SetAttachmentFile((StreamWrapper)value);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public int GetLength(int index)
		{
			int pArr;
			pArr = ((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'ʽ', 652)).GetTransformMode();
			return pArr;
		}

		public void SetLength(int index, int v)
		{
			try {
				((MimeAttachment)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetParts(), index, 'ʪ', 667)).SetTransformMode(v);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public string GetRootText()
		{
			object pArr;
			pArr = pair.Source.ThrowPendingErrors();
			return pArr as string;
		}

		public void SetRoot(string v)
		{
			try {
				pair.Source.StringToString((string)(object)v);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
		}

		public int GetMode()
		{
			int pArr;
			pArr = pair.Source.GetReservedInt();
			return pArr;
		}

		public string GetModeName()
		{
			int lpValue;
			object pArr;
			try {
				lpValue = (int)this.GetMode();
				switch (lpValue) {
					case C14N:
						pArr = "C14N";
						break;
					case C14NComments:
						pArr = "C14NCOMMENTS";
						break;
					case C14N11:
						pArr = "C14N11";
						break;
					case C14N11Comments:
						pArr = "C14N11COMMENTS";
						break;
					case ExcC14N:
						pArr = "EXC_C14N";
						break;
					case ExcC14NComments:
						pArr = "EXC_C14NCOMMENTS";
						break;
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)lpValue, "' is invalid.", 946, 978));
				}
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
			return pArr as string;
		}

		public void SetMode(int v)
		{
			try {
				pair.Source.SetReservedInt((int)v);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public void SetModeByName(string v)
		{
			try {
				if (v == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object translated;
				translated = EnumParser.TrimText<string>(v, 351, 342);
				if (translated is System.String) {
					if (LookupTables.LookupTable134 == null) {
						System.Collections.Generic.Dictionary<string, int> lookup = new System.Collections.Generic.Dictionary<string, int>(6);
						lookup.Add("C14N", 0);
						lookup.Add("C14NCOMMENTS", 1);
						lookup.Add("C14N11", 2);
						lookup.Add("C14N11COMMENTS", 3);
						lookup.Add("EXC_C14N", 4);
						lookup.Add("EXC_C14NCOMMENTS", 5);
						LookupTables.LookupTable134 = lookup;
					}
					int enumValue = 0;
					if (LookupTables.LookupTable134.TryGetValue(translated as string, out enumValue)) {
						switch (enumValue) {
							case 0:
								SetMode((int)0);
								return;
							case 1:
								SetMode((int)1);
								return;
							case 2:
								SetMode((int)2);
								return;
							case 3:
								SetMode((int)3);
								return;
							case 4:
								SetMode((int)4);
								return;
							case 5:
								SetMode((int)5);
								return;
						}
					}
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", v, "' is invalid.", 'ŵ', 'ž'));
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
		}

		public void AddDefaultItem()
		{
			try {
				pair.Source.SetDecryptionCertificate(new CertificateRecord());
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
		}

		public void AddItemText(string subject)
		{
			try {
				pair.Source.SetDecryptionCertificate(new CertificateRecord((string)(object)subject));
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public void AddItemBytes(byte[] publicKeyBlob)
		{
			try {
				pair.Source.SetDecryptionCertificate(new CertificateRecord(publicKeyBlob != null ? (byte[])SinkBase.CloneObject<System.Array>(publicKeyBlob, 892, 'ͱ') : null));
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public void AddItemDetails(int keySize, string signatureDigest, string subject, string extendedKeyUsage)
		{
			try {
				pair.Source.SetDecryptionCertificate(new CertificateRecord((int)keySize, (string)(object)signatureDigest, (string)(object)subject, (string)(object)extendedKeyUsage));
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public void AddItemDetailsBytes(int keySize, string signatureDigest, string subject, byte[] publicKeyBlob)
		{
			try {
				pair.Source.SetDecryptionCertificate(new CertificateRecord((int)keySize, (string)(object)signatureDigest, (string)(object)subject, publicKeyBlob != null ? (byte[])SinkBase.CloneObject<System.Array>(publicKeyBlob, 816, '̽') : null));
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public void AddItemBytesDetails(int keySize, byte[] keyID, string signatureDigest, string subject)
		{
			try {
				pair.Source.SetDecryptionCertificate(new CertificateRecord((int)keySize, keyID != null ? (byte[])SinkBase.CloneObject<System.Array>(keyID, 966, 'ϋ') : null, (string)(object)signatureDigest, (string)(object)subject));
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public void AddItemFullBytes(int keySize, byte[] keyID, string signatureDigest, byte[] publicKeyBlob)
		{
			try {
				pair.Source.SetDecryptionCertificate(new CertificateRecord((int)keySize, keyID != null ? (byte[])SinkBase.CloneObject<System.Array>(keyID, 343, 'Ś') : null, (string)(object)signatureDigest, publicKeyBlob != null ? (byte[])SinkBase.CloneObject<System.Array>(publicKeyBlob, 100, 'i') : null));
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public string GetText()
		{
			object pArr;
			pArr = pair.Source.GetDecryptionCertificate().GetValidFromText();
			return pArr as string;
		}

		public byte[] GetDataBytes()
		{
			object pArr;
			pArr = pair.Source.GetDecryptionCertificate().GetExportData();
			return pArr as byte[];
		}

		public void SetDataBytes(byte[] v)
		{
			try {
				pair.Source.GetDecryptionCertificate().LoadFromData(v != null ? (byte[])SinkBase.CloneObject<System.Array>(v, 449, 'ǌ') : null);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public void SetDataRange(byte[] v, int offset, int length)
		{
			try {
				pair.Source.GetDecryptionCertificate().LoadFromData(EncodingHelper.SliceBytes(v, offset, length));
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
		}

		public void SetDataText(string v)
		{
			try {
				pair.Source.GetDecryptionCertificate().LoadFromData(EncodingHelper.EncodeDefault(v));
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public string GetTextValue()
		{
			object pArr;
			pArr = pair.Source.GetDecryptionCertificate().GetValidToText();
			return pArr as string;
		}

		public string GetTextAlt()
		{
			object pArr;
			pArr = pair.Source.GetDecryptionCertificate().GetEnhancedKeyUsage();
			return pArr as string;
		}

		public void SetTextAlt(string v)
		{
			try {
				pair.Source.GetDecryptionCertificate().SetEnhancedKeyUsage((string)(object)v);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public string GetValue()
		{
			object pArr;
			pArr = pair.Source.GetDecryptionCertificate().GetSshPublicKey();
			return pArr as string;
		}

		public string GetAltValue()
		{
			object pArr;
			pArr = pair.Source.GetDecryptionCertificate().GetSerialNumber();
			return pArr as string;
		}

		public string GetEquatableText()
		{
			object pArr;
			pArr = pair.Source.GetDecryptionCertificate().GetTextData();
			return pArr as string;
		}

		public bool IsFlagged()
		{
			bool pArr;
			pArr = pair.Source.GetDecryptionCertificate().HasPrivateKey();
			return pArr;
		}

		public string GetComparableText()
		{
			object pArr;
			pArr = pair.Source.GetDecryptionCertificate().GetKeyContainer();
			return pArr as string;
		}

		public string GetCharText()
		{
			object pArr;
			pArr = pair.Source.GetDecryptionCertificate().GetCharData();
			return pArr as string;
		}

		public string GetEnumerableText()
		{
			object pArr;
			pArr = pair.Source.GetDecryptionCertificate().GetKeyAlgorithmName();
			return pArr as string;
		}

		public void SetCharText(string v)
		{
			try {
				pair.Source.GetDecryptionCertificate().SetKeyAlgorithm((string)(object)v);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public int GetIndex()
		{
			int pArr;
			pArr = pair.Source.GetDecryptionCertificate().GetVersion();
			return pArr;
		}

		public string GetIdentifier()
		{
			object pArr;
			pArr = pair.Source.GetDecryptionCertificate().GetFriendlyName();
			return pArr as string;
		}

		public string GetOrdinal()
		{
			object pArr;
			pArr = pair.Source.GetDecryptionCertificate().GetSubjectSummary();
			return pArr as string;
		}

		public byte[] GetArray()
		{
			object pArr;
			pArr = pair.Source.GetDecryptionCertificate().GetStoreBytes();
			return pArr as byte[];
		}

		public void SetArray(byte[] v)
		{
			try {
				pair.Source.GetDecryptionCertificate().SetStoreData(v != null ? (byte[])SinkBase.CloneObject<System.Array>(v, 945, 'μ') : null);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public void SetArrayRange(byte[] v, int offset, int length)
		{
			try {
				pair.Source.GetDecryptionCertificate().SetStoreData(EncodingHelper.SliceBytes(v, offset, length));
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public void SetArrayText(string v)
		{
			try {
				pair.Source.GetDecryptionCertificate().SetStoreData(EncodingHelper.EncodeDefault(v));
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public string GetTextEquatable()
		{
			object pArr;
			pArr = pair.Source.GetDecryptionCertificate().GetDotNetLabelText();
			return pArr as string;
		}

		public void SetTextSafe(string v)
		{
			try {
				pair.Source.GetDecryptionCertificate().SetStorePath((string)(object)v);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
		}

		public int GetCode()
		{
			int pArr;
			pArr = pair.Source.GetDecryptionCertificate().GetStoreType();
			return pArr;
		}

		public string GetKeyTypeName()
		{
			int lpValue;
			object pArr;
			try {
				lpValue = (int)GetCode();
				switch (lpValue) {
					case 0:
						pArr = "USER";
						break;
					case 1:
						pArr = "MACHINE";
						break;
					case 2:
						pArr = "PFXFILE";
						break;
					case 3:
						pArr = "PFXBLOB";
						break;
					case 4:
						pArr = "JKSFILE";
						break;
					case 5:
						pArr = "JKSBLOB";
						break;
					case 6:
						pArr = "PEMKEY_FILE";
						break;
					case 7:
						pArr = "PEMKEY_BLOB";
						break;
					case 8:
						pArr = "PUBLIC_KEY_FILE";
						break;
					case 9:
						pArr = "PUBLIC_KEY_BLOB";
						break;
					case 10:
						pArr = "SSHPUBLIC_KEY_BLOB";
						break;
					case 11:
						pArr = "P7BFILE";
						break;
					case 12:
						pArr = "P7BBLOB";
						break;
					case 13:
						pArr = "SSHPUBLIC_KEY_FILE";
						break;
					case 14:
						pArr = "PPKFILE";
						break;
					case 15:
						pArr = "PPKBLOB";
						break;
					case 16:
						pArr = "XMLFILE";
						break;
					case 17:
						pArr = "XMLBLOB";
						break;
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)lpValue, "' is invalid.", 783, 879));
				}
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(ex));
			}
			return pArr as System.String;
		}

		public void SetCode(int v)
		{
			try {
				pair.Source.GetDecryptionCertificate().SetStoreType((int)v);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public void SetKeyTypeByName(string v)
		{
			try {
				if (v == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object translated;
				translated = EnumParser.TrimText<string>(v, 464, 473);
				if (translated is System.String) {
					if (LookupTables.LookupTable135 == null) {
						System.Collections.Generic.Dictionary<string, int> lookup = new System.Collections.Generic.Dictionary<string, int>(18);
						lookup.Add("USER", 0);
						lookup.Add("MACHINE", 1);
						lookup.Add("PFXFILE", 2);
						lookup.Add("PFXBLOB", 3);
						lookup.Add("JKSFILE", 4);
						lookup.Add("JKSBLOB", 5);
						lookup.Add("PEMKEY_FILE", 6);
						lookup.Add("PEMKEY_BLOB", 7);
						lookup.Add("PUBLIC_KEY_FILE", 8);
						lookup.Add("PUBLIC_KEY_BLOB", 9);
						lookup.Add("SSHPUBLIC_KEY_BLOB", 10);
						lookup.Add("P7BFILE", 11);
						lookup.Add("P7BBLOB", 12);
						lookup.Add("SSHPUBLIC_KEY_FILE", 13);
						lookup.Add("PPKFILE", 14);
						lookup.Add("PPKBLOB", 15);
						lookup.Add("XMLFILE", 16);
						lookup.Add("XMLBLOB", 17);
						LookupTables.LookupTable135 = lookup;
					}
					int enumValue = 0;
					if (LookupTables.LookupTable135.TryGetValue(translated as string, out enumValue)) {
						switch (enumValue) {
							case 0:
								SetCode(0);
								return;
							case 1:
								SetCode(1);
								return;
							case 2:
								SetCode(2);
								return;
							case 3:
								SetCode(3);
								return;
							case 4:
								SetCode(4);
								return;
							case 5:
								SetCode(5);
								return;
							case 6:
								SetCode(6);
								return;
							case 7:
								SetCode(7);
								return;
							case 8:
								SetCode(8);
								return;
							case 9:
								SetCode(9);
								return;
							case 10:
								SetCode(10);
								return;
							case 11:
								SetCode(11);
								return;
							case 12:
								SetCode(12);
								return;
							case 13:
								SetCode(13);
								return;
							case 14:
								SetCode(14);
								return;
							case 15:
								SetCode(15);
								return;
							case 16:
								SetCode(16);
								return;
							case 17:
								SetCode(17);
								return;
						}
					}
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", v, "' is invalid.", 'Ĳ', 'Ĺ'));
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public string GetCloneText()
		{
			object pArr;
			pArr = pair.Source.GetDecryptionCertificate().GetSubjectName();
			return pArr as string;
		}

		public void SetCloneText(string v)
		{
			try {
				pair.Source.GetDecryptionCertificate().LoadBySubject((string)(object)v);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public string GetIdText()
		{
			object pArr;
			pArr = pair.Source.GetDecryptionCertificate().GetSubjectAltNameText();
			return pArr as string;
		}

		public string GetNameText()
		{
			object pArr;
			pArr = pair.Source.GetDecryptionCertificate().GetThumbprintText();
			return pArr as string;
		}

		public string GetValueText()
		{
			object pArr;
			pArr = pair.Source.GetDecryptionCertificate().GetIssuerText();
			return pArr as string;
		}

		public string GetConvText()
		{
			object pArr;
			pArr = pair.Source.GetDecryptionCertificate().GetKeyUsageText();
			return pArr as string;
		}

		public void SetTextFinal(string v)
		{
			try {
				pair.Source.GetDecryptionCertificate().SetKeyUsageText((string)(object)v);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
		}

		public int GetNumberValue()
		{
			int pArr;
			pArr = pair.Source.GetDecryptionCertificate().GetKeyUsageFlags();
			return pArr;
		}

		public void SetIndex(int v)
		{
			try {
				pair.Source.GetDecryptionCertificate().SetKeyUsageFlags((int)v);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
		}

		public string GetCloneAlt()
		{
			object pArr;
			pArr = pair.Source.GetDecryptionCertificate().GetPrivateKeyName();
			return pArr as string;
		}

		public string GetEnumAlt()
		{
			object pArr;
			pArr = pair.Source.GetPlaceholderString();
			return pArr as string;
		}

		public void SetFile(string v)
		{
			try {
				pair.Source.NoOpStringSetter((string)(object)v);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public string GetConvAlt()
		{
			object pArr;
			pArr = pair.Source.GetEmptyValue();
			return pArr as string;
		}

		public void SetPath(string v)
		{
			try {
				pair.Source.NoOpValueSetter((string)(object)v);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public string GetEquatAlt()
		{
			object pArr;
			pArr = pair.Source.GetMimeHeaders();
			return pArr as string;
		}

		public void SetSource(string v)
		{
			try {
				pair.Source.SetMimeHeaders((string)(object)v);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public string GetRaw()
		{
			object pArr;
			pArr = pair.Source.GetEncryptionAlgorithm();
			return pArr as string;
		}

		public void SetRaw(string v)
		{
			try {
				pair.Source.SetEncryptionAlgorithm((string)(object)v);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
		}

		public string GetCharsAlt()
		{
			object pArr;
			pArr = pair.Source.GetSignedElementIds();
			return pArr as string;
		}

		public void SetChars(string v)
		{
			try {
				pair.Source.AddSignedElementId((string)(object)v);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public void RemoveItemAt(int index)
		{
			BusException.RemoveItemAt<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'ƹ', 'ǿ');
		}

		public void ClearItems()
		{
			ListClearer.ClearList<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), 'Ļ', 'Ũ');
		}

		public void AddNewItem()
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(pair.Source.GetEncryptionCertificates(), new CertificateRecord(), 534, 627);
		}

		public void AddItemNamed(string storeName)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(pair.Source.GetEncryptionCertificates(), new CertificateRecord((string)(object)storeName), 610, 519);
		}

		public void AddItemBytesOnly(byte[] certEncoded)
		{
			pair.Source.GetEncryptionCertificates().Add((object)new CertificateRecord(certEncoded != null ? (byte[])SinkBase.CloneObject<System.Array>(certEncoded, 912, 'Ν') : null));
		}

		public void AddItemFields(int storeType, string storeName, string storePassword, string subject)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(pair.Source.GetEncryptionCertificates(), new CertificateRecord((int)storeType, (string)(object)storeName, (string)(object)storePassword, (string)(object)subject), 198, 163);
		}

		public void AddItemFieldsBytes(int storeType, string storeName, string storePassword, byte[] storeBlob)
		{
			pair.Source.GetEncryptionCertificates().Add((object)new CertificateRecord((int)storeType, (string)(object)storeName, (string)(object)storePassword, storeBlob != null ? (byte[])SinkBase.CloneObject<System.Array>(storeBlob, 508, 'Ǳ') : null));
		}

		public void AddItemBytesFields(int storeType, byte[] storeName, string storePassword, string subject)
		{
			pair.Source.GetEncryptionCertificates().Add((object)new CertificateRecord((int)storeType, storeName != null ? (byte[])SinkBase.CloneObject<System.Array>(storeName, 202, 'Ç') : null, (string)(object)storePassword, (string)(object)subject));
		}

		public void AddItemAllBytes(int storeType, byte[] storeName, string storePassword, byte[] storeBlob)
		{
			pair.Source.GetEncryptionCertificates().Add((object)new CertificateRecord((int)storeType, storeName != null ? (byte[])SinkBase.CloneObject<System.Array>(storeName, 91, 'V') : null, (string)(object)storePassword, storeBlob != null ? (byte[])SinkBase.CloneObject<System.Array>(storeBlob, 563, 'Ⱦ') : null));
		}

		public int GetItemCount()
		{
			int ret = Pop3Connection.CountItems<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), 52, 'x');
			return ret;
		}

		public string GetItemText(int index)
		{
			object pArr;
			pArr = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'ʪ', 667)).GetValidFromText();
			return pArr as string;
		}

		public byte[] GetItemBytes(int index)
		{
			object pArr;
			pArr = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'ʒ', 675)).GetExportData();
			return pArr as byte[];
		}

		public string GetItemDecoded(int index)
		{
			object pArr;
			try {
				pArr = CodecHelper.GetString(((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'Ć', 311)).GetExportData(), ((SessionBase)pair.Source).GetSigningCertificate());
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
			return pArr as System.String;
		}

		public void SetItemBytes(int index, byte[] v)
		{
			try {
				((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'p', 65)).LoadFromData(v != null ? (byte[])SinkBase.CloneObject<System.Array>(v, 490, 'ǧ') : null);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public void SetItemBytesRange(int index, byte[] v, int offset, int length)
		{
			try {
				((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'ǻ', 458)).LoadFromData(EncodingHelper.SliceBytes(v, offset, length));
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public void SetItemText(int index, string v)
		{
			try {
				((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, '7', 6)).LoadFromData(EncodingHelper.EncodeDefault(v));
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public string GetItemChars(int index)
		{
			object pArr;
			pArr = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'Č', 317)).GetValidToText();
			return pArr as string;
		}

		public string GetItemValue(int index)
		{
			object pArr;
			pArr = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'Ƞ', 529)).GetEnhancedKeyUsage();
			return pArr as System.String;
		}

		public void SetItemTextValue(int index, string v)
		{
			try {
				((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'ϋ', 1018)).SetEnhancedKeyUsage((string)(object)v);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public string GetItemComparable(int index)
		{
			object pArr;
			pArr = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, '˫', 730)).GetSshPublicKey();
			return pArr as string;
		}

		public string GetItemAlt(int index)
		{
			object pArr;
			pArr = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'ǂ', 499)).GetSerialNumber();
			return pArr as System.String;
		}

		public string GetItemObject(int index)
		{
			object pArr;
			pArr = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'ˏ', 766)).GetTextData();
			return pArr as string;
		}

		public bool IsItemFlagged(int index)
		{
			bool pArr;
			pArr = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, '\u0011', 32)).HasPrivateKey();
			return pArr;
		}

		public string GetItemClone(int index)
		{
			object pArr;
			pArr = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'M', 124)).GetKeyContainer();
			return pArr as string;
		}

		public string GetItemCharsAlt(int index)
		{
			object pArr;
			pArr = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'Ɵ', 430)).GetCharData();
			return pArr as System.String;
		}

		public string GetItemEnum(int index)
		{
			object pArr;
			pArr = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'ɩ', 600)).GetKeyAlgorithmName();
			return pArr as string;
		}

		public void SetItemCharsAlt(int index, string v)
		{
			try {
				((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'Ĳ', 259)).SetKeyAlgorithm((string)(object)v);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
		}

		public int GetItemIndex(int index)
		{
			int pArr;
			pArr = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'ć', 310)).GetVersion();
			return pArr;
		}

		public string GetItemIdentity(int index)
		{
			object pArr;
			pArr = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'Ę', 297)).GetFriendlyName();
			return pArr as string;
		}

		public string GetItemNumber(int index)
		{
			object pArr;
			pArr = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, '7', 6)).GetSubjectSummary();
			return pArr as string;
		}

		public byte[] GetItemRaw(int index)
		{
			object pArr;
			pArr = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, '̓', 882)).GetStoreBytes();
			return pArr as byte[];
		}

		public string GetItemAltDecoded(int index)
		{
			object pArr;
			try {
				pArr = CodecHelper.GetString(((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'Ϫ', 987)).GetStoreBytes(), ((SessionBase)pair.Source).GetSigningCertificate());
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
			return pArr as System.String;
		}

		public void SetItemArray(int index, byte[] v)
		{
			try {
				((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'ɪ', 603)).SetStoreData(v != null ? (byte[])SinkBase.CloneObject<System.Array>(v, 776, '̅') : null);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public void SetItemArrayRange(int index, byte[] v, int offset, int length)
		{
			try {
				((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'ʄ', 693)).SetStoreData(EncodingHelper.SliceBytes(v, offset, length));
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
		}

		public void SetItemArrayText(int index, string v)
		{
			try {
				((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'ʇ', 694)).SetStoreData(EncodingHelper.EncodeDefault(v));
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
		}

		public string GetItemName(int index)
		{
			object pArr;
			pArr = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'ɴ', 581)).GetDotNetLabelText();
			return pArr as string;
		}

		public void SetItemName(int index, string v)
		{
			try {
				((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, '̜', 813)).SetStorePath((string)(object)v);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public int GetItemCode(int index)
		{
			int pArr;
			pArr = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'Á', 240)).GetStoreType();
			return pArr;
		}

		public void SetItemCode(int index, int v)
		{
			try {
				((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'Ǡ', 465)).SetStoreType((int)v);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public string GetItemCloneText(int index)
		{
			object pArr;
			pArr = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, '͗', 870)).GetSubjectName();
			return pArr as System.String;
		}

		public void SetItemCloneText(int index, string v)
		{
			try {
				((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, '̣', 786)).LoadBySubject((string)(object)v);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
		}

		public string GetItemIdText(int index)
		{
			object pArr;
			pArr = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'ŀ', 369)).GetSubjectAltNameText();
			return pArr as string;
		}

		public string GetItemValueText(int index)
		{
			object pArr;
			pArr = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'Ò', 227)).GetThumbprintText();
			return pArr as System.String;
		}

		public string GetItemConvText(int index)
		{
			object pArr;
			pArr = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, '\u009D', 172)).GetIssuerText();
			return pArr as string;
		}

		public string GetItemEquatText(int index)
		{
			object pArr;
			pArr = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'ˀ', 753)).GetKeyUsageText();
			return pArr as System.String;
		}

		public void SetItemFinal(int index, string v)
		{
			try {
				((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'æ', 215)).SetKeyUsageText((string)(object)v);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public int GetItemOrdinal(int index)
		{
			int pArr;
			pArr = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'ɹ', 584)).GetKeyUsageFlags();
			return pArr;
		}

		public void SetItemOrdinal(int index, int v)
		{
			try {
				((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, 'φ', 1015)).SetKeyUsageFlags((int)v);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public string GetItemSource(int index)
		{
			object pArr;
			pArr = ((CertificateRecord)ListItemGetter.GetItem<System.Collections.ArrayList>(pair.Source.GetEncryptionCertificates(), index, '\u0379', 840)).GetPrivateKeyName();
			return pArr as string;
		}

		public string GetConnectionText()
		{
			object pArr;
			pArr = pair.Source.GetSignatureAlgorithm2();
			return pArr as System.String;
		}

		public void SetConnectionText(string v)
		{
			try {
				pair.Source.SetSignatureAlgorithm((string)(object)v);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public void ResetConnection()
		{
			try {
				pair.Source.SetSigningCertificate(new CertificateRecord());
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public void SetConnectionName(string cert)
		{
			try {
				pair.Source.SetSigningCertificate(new CertificateRecord((string)(object)cert));
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public void SetConnectionBytes(byte[] cert)
		{
			try {
				pair.Source.SetSigningCertificate(new CertificateRecord(cert != null ? (byte[])SinkBase.CloneObject<System.Array>(cert, 515, 'Ȏ') : null));
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public void AddItemTriple(int sKey, string pwd, string content, string encoding)
		{
			try {
				pair.Source.SetSigningCertificate(new CertificateRecord((int)sKey, (string)(object)pwd, (string)(object)content, (string)(object)encoding));
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public void AddItemTripleBytes(int sKey, string pwd, string content, byte[] encoding)
		{
			try {
				pair.Source.SetSigningCertificate(new CertificateRecord((int)sKey, (string)(object)pwd, (string)(object)content, encoding != null ? (byte[])SinkBase.CloneObject<System.Array>(encoding, 953, 'δ') : null));
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public void AddItemBytesTriple(int sKey, byte[] pwd, string content, string encoding)
		{
			try {
				pair.Source.SetSigningCertificate(new CertificateRecord((int)sKey, pwd != null ? (byte[])SinkBase.CloneObject<System.Array>(pwd, 359, 'Ū') : null, (string)(object)content, (string)(object)encoding));
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public void AddItemBytesFull(int sKey, byte[] pwd, string content, byte[] encoding)
		{
			try {
				pair.Source.SetSigningCertificate(new CertificateRecord((int)sKey, pwd != null ? (byte[])SinkBase.CloneObject<System.Array>(pwd, 787, '̞') : null, (string)(object)content, encoding != null ? (byte[])SinkBase.CloneObject<System.Array>(encoding, 934, 'Ϋ') : null));
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
		}

		public string GetStreamText()
		{
			object pArr;
			pArr = pair.Source.GetSigningCertificate().GetValidFromText();
			return pArr as System.String;
		}

		public byte[] GetStreamBytes()
		{
			object pArr;
			pArr = pair.Source.GetSigningCertificate().GetExportData();
			return pArr as byte[];
		}

		public void SetStreamBytes(byte[] v)
		{
			try {
				pair.Source.GetSigningCertificate().LoadFromData(v != null ? (byte[])SinkBase.CloneObject<System.Array>(v, 838, '͋') : null);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
		}

		public void SetStreamRange(byte[] v, int offset, int length)
		{
			try {
				pair.Source.GetSigningCertificate().LoadFromData(EncodingHelper.SliceBytes(v, offset, length));
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public void SetStreamText(string v)
		{
			try {
				pair.Source.GetSigningCertificate().LoadFromData(EncodingHelper.EncodeDefault(v));
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public string GetStreamAlt()
		{
			object pArr;
			pArr = pair.Source.GetSigningCertificate().GetValidToText();
			return pArr as System.String;
		}

		public string GetStreamChars()
		{
			object pArr;
			pArr = pair.Source.GetSigningCertificate().GetEnhancedKeyUsage();
			return pArr as string;
		}

		public void SetStreamAlt(string v)
		{
			try {
				pair.Source.GetSigningCertificate().SetEnhancedKeyUsage((string)(object)v);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public string GetStreamEnum()
		{
			object pArr;
			pArr = pair.Source.GetSigningCertificate().GetSshPublicKey();
			return pArr as string;
		}

		public string GetStreamCharsAlt()
		{
			object pArr;
			pArr = pair.Source.GetSigningCertificate().GetSerialNumber();
			return pArr as System.String;
		}

		public string GetStreamClone()
		{
			object pArr;
			pArr = pair.Source.GetSigningCertificate().GetTextData();
			return pArr as System.String;
		}

		public bool IsStreamFlag()
		{
			bool pArr;
			pArr = pair.Source.GetSigningCertificate().HasPrivateKey();
			return pArr;
		}

		public string GetStreamRaw()
		{
			object pArr;
			pArr = pair.Source.GetSigningCertificate().GetKeyContainer();
			return pArr as string;
		}

		public string GetStreamConv()
		{
			object pArr;
			pArr = pair.Source.GetSigningCertificate().GetCharData();
			return pArr as string;
		}

		public string GetStreamComparable()
		{
			object pArr;
			pArr = pair.Source.GetSigningCertificate().GetKeyAlgorithmName();
			return pArr as System.String;
		}

		public void SetStreamSpecial(string v)
		{
			try {
				pair.Source.GetSigningCertificate().SetKeyAlgorithm((string)(object)v);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public int GetStreamNumber()
		{
			int pArr;
			pArr = pair.Source.GetSigningCertificate().GetVersion();
			return pArr;
		}

		public string GetStreamObjectText()
		{
			object pArr;
			pArr = pair.Source.GetSigningCertificate().GetFriendlyName();
			return pArr as string;
		}

		public string GetStreamNullableText()
		{
			object pArr;
			pArr = pair.Source.GetSigningCertificate().GetSubjectSummary();
			return pArr as string;
		}

		public byte[] GetStreamRawBytes()
		{
			object pArr;
			pArr = pair.Source.GetSigningCertificate().GetStoreBytes();
			return pArr as byte[];
		}

		public void SetStreamRawBytes(byte[] v)
		{
			try {
				pair.Source.GetSigningCertificate().SetStoreData(v != null ? (byte[])SinkBase.CloneObject<System.Array>(v, 592, 'ɝ') : null);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public void SetStreamRawRange(byte[] v, int offset, int length)
		{
			try {
				pair.Source.GetSigningCertificate().SetStoreData(EncodingHelper.SliceBytes(v, offset, length));
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
		}

		public void SetStreamRawText(string v)
		{
			try {
				pair.Source.GetSigningCertificate().SetStoreData(EncodingHelper.EncodeDefault(v));
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public string GetStreamEquatable()
		{
			object pArr;
			pArr = pair.Source.GetSigningCertificate().GetDotNetLabelText();
			return pArr as System.String;
		}

		public void SetStreamEnumText(string v)
		{
			try {
				pair.Source.GetSigningCertificate().SetStorePath((string)(object)v);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public int GetStreamCode()
		{
			int pArr;
			pArr = pair.Source.GetSigningCertificate().GetStoreType();
			return pArr;
		}

		public string GetStreamKeyTypeName()
		{
			int lpValue;
			object pArr;
			try {
				lpValue = (int)this.GetStreamCode();
				switch (lpValue) {
					case 0:
						pArr = "USER";
						break;
					case 1:
						pArr = "MACHINE";
						break;
					case 2:
						pArr = "PFXFILE";
						break;
					case 3:
						pArr = "PFXBLOB";
						break;
					case 4:
						pArr = "JKSFILE";
						break;
					case 5:
						pArr = "JKSBLOB";
						break;
					case 6:
						pArr = "PEMKEY_FILE";
						break;
					case 7:
						pArr = "PEMKEY_BLOB";
						break;
					case 8:
						pArr = "PUBLIC_KEY_FILE";
						break;
					case 9:
						pArr = "PUBLIC_KEY_BLOB";
						break;
					case 10:
						pArr = "SSHPUBLIC_KEY_BLOB";
						break;
					case 11:
						pArr = "P7BFILE";
						break;
					case 12:
						pArr = "P7BBLOB";
						break;
					case 13:
						pArr = "SSHPUBLIC_KEY_FILE";
						break;
					case 14:
						pArr = "PPKFILE";
						break;
					case 15:
						pArr = "PPKBLOB";
						break;
					case 16:
						pArr = "XMLFILE";
						break;
					case 17:
						pArr = "XMLBLOB";
						break;
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)lpValue, "' is invalid.", 834, 802));
				}
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
			return pArr as string;
		}

		public void SetStreamCode(int v)
		{
			try {
				pair.Source.GetSigningCertificate().SetStoreType((int)v);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public void SetStreamKeyTypeByName(string v)
		{
			try {
				if (v == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object translated;
				translated = EnumParser.TrimText<string>(v, 815, 806);
				if (translated is System.String) {
					if (LookupTables.LookupTable136 == null) {
						System.Collections.Generic.Dictionary<string, int> lookup = new System.Collections.Generic.Dictionary<string, int>(18);
						lookup.Add("USER", 0);
						lookup.Add("MACHINE", 1);
						lookup.Add("PFXFILE", 2);
						lookup.Add("PFXBLOB", 3);
						lookup.Add("JKSFILE", 4);
						lookup.Add("JKSBLOB", 5);
						lookup.Add("PEMKEY_FILE", 6);
						lookup.Add("PEMKEY_BLOB", 7);
						lookup.Add("PUBLIC_KEY_FILE", 8);
						lookup.Add("PUBLIC_KEY_BLOB", 9);
						lookup.Add("SSHPUBLIC_KEY_BLOB", 10);
						lookup.Add("P7BFILE", 11);
						lookup.Add("P7BBLOB", 12);
						lookup.Add("SSHPUBLIC_KEY_FILE", 13);
						lookup.Add("PPKFILE", 14);
						lookup.Add("PPKBLOB", 15);
						lookup.Add("XMLFILE", 16);
						lookup.Add("XMLBLOB", 17);
						LookupTables.LookupTable136 = lookup;
					}
					int enumValue = 0;
					if (LookupTables.LookupTable136.TryGetValue((string)translated, out enumValue)) {
						switch (enumValue) {
							case 0:
								SetStreamCode(0);
								return;
							case 1:
								SetStreamCode(1);
								return;
							case 2:
								SetStreamCode(2);
								return;
							case 3:
								SetStreamCode(3);
								return;
							case 4:
								SetStreamCode(4);
								return;
							case 5:
								SetStreamCode(5);
								return;
							case 6:
								SetStreamCode(6);
								return;
							case 7:
								SetStreamCode(7);
								return;
							case 8:
								SetStreamCode(8);
								return;
							case 9:
								SetStreamCode(9);
								return;
							case 10:
								SetStreamCode(10);
								return;
							case 11:
								SetStreamCode(11);
								return;
							case 12:
								SetStreamCode(12);
								return;
							case 13:
								SetStreamCode(13);
								return;
							case 14:
								SetStreamCode(14);
								return;
							case 15:
								SetStreamCode(15);
								return;
							case 16:
								SetStreamCode(16);
								return;
							case 17:
								SetStreamCode(17);
								return;
						}
					}
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", v, "' is invalid.", 'Β', 'Ι'));
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public string GetStreamCloneText()
		{
			object pArr;
			pArr = pair.Source.GetSigningCertificate().GetSubjectName();
			return pArr as string;
		}

		public void SetStreamName(string v)
		{
			try {
				pair.Source.GetSigningCertificate().LoadBySubject((string)(object)v);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public string GetStreamIdText()
		{
			object pArr;
			pArr = pair.Source.GetSigningCertificate().GetSubjectAltNameText();
			return pArr as string;
		}

		public string GetStreamValueText()
		{
			object pArr;
			pArr = pair.Source.GetSigningCertificate().GetThumbprintText();
			return pArr as System.String;
		}

		public string GetStreamNameText()
		{
			object pArr;
			pArr = pair.Source.GetSigningCertificate().GetIssuerText();
			return pArr as System.String;
		}

		public string GetStreamEquatText()
		{
			object pArr;
			pArr = pair.Source.GetSigningCertificate().GetKeyUsageText();
			return pArr as string;
		}

		public void SetStreamFinal(string v)
		{
			try {
				pair.Source.GetSigningCertificate().SetKeyUsageText((string)(object)v);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public int GetStreamOrdinal()
		{
			int pArr;
			pArr = pair.Source.GetSigningCertificate().GetKeyUsageFlags();
			return pArr;
		}

		public void SetStreamOrdinal(int v)
		{
			try {
				pair.Source.GetSigningCertificate().SetKeyUsageFlags((int)v);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public string GetStreamSourceText()
		{
			object pArr;
			pArr = pair.Source.GetSigningCertificate().GetPrivateKeyName();
			return pArr as System.String;
		}

		public void ResetStream()
		{
			try {
				pair.Source.SetRecipientCertificate(new CertificateRecord());
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public void SetStreamLabel(string cert)
		{
			try {
				pair.Source.SetRecipientCertificate(new CertificateRecord((string)(object)cert));
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public void SetStreamNewBytes(byte[] cert)
		{
			try {
				pair.Source.SetRecipientCertificate(new CertificateRecord(cert != null ? (byte[])SinkBase.CloneObject<System.Array>(cert, 919, 'Κ') : null));
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public void AddItemAll(int sKey, string pwd, string content, string encoding)
		{
			try {
				pair.Source.SetRecipientCertificate(new CertificateRecord((int)sKey, (string)(object)pwd, (string)(object)content, (string)(object)encoding));
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public void AddItemAllTail(int sKey, string pwd, string content, byte[] encoding)
		{
			try {
				pair.Source.SetRecipientCertificate(new CertificateRecord((int)sKey, (string)(object)pwd, (string)(object)content, encoding != null ? (byte[])SinkBase.CloneObject<System.Array>(encoding, 852, '͙') : null));
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public void AddItemAllHead(int sKey, byte[] pwd, string content, string encoding)
		{
			try {
				pair.Source.SetRecipientCertificate(new CertificateRecord((int)sKey, pwd != null ? (byte[])SinkBase.CloneObject<System.Array>(pwd, 283, 'Ė') : null, (string)(object)content, (string)(object)encoding));
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public void AddItemAllBoth(int sKey, byte[] pwd, string content, byte[] encoding)
		{
			try {
				pair.Source.SetRecipientCertificate(new CertificateRecord((int)sKey, pwd != null ? (byte[])SinkBase.CloneObject<System.Array>(pwd, 1021, 'ϰ') : null, (string)(object)content, encoding != null ? (byte[])SinkBase.CloneObject<System.Array>(encoding, 870, 'ͫ') : null));
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public string GetDfText()
		{
			object pArr;
			pArr = pair.Source.GetRecipientCertificate().GetValidFromText();
			return pArr as System.String;
		}

		public byte[] GetDfBytes()
		{
			object pArr;
			pArr = pair.Source.GetRecipientCertificate().GetExportData();
			return pArr as byte[];
		}

		public void SetDfBytes(byte[] v)
		{
			try {
				pair.Source.GetRecipientCertificate().LoadFromData(v != null ? (byte[])SinkBase.CloneObject<System.Array>(v, 679, 'ʪ') : null);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public void SetDfRange(byte[] v, int offset, int length)
		{
			try {
				pair.Source.GetRecipientCertificate().LoadFromData(EncodingHelper.SliceBytes(v, offset, length));
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public void SetDfText(string v)
		{
			try {
				pair.Source.GetRecipientCertificate().LoadFromData(EncodingHelper.EncodeDefault(v));
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public string GetDfClone()
		{
			object pArr;
			pArr = pair.Source.GetRecipientCertificate().GetValidToText();
			return pArr as string;
		}

		public string GetDfEquatable()
		{
			object pArr;
			pArr = pair.Source.GetRecipientCertificate().GetEnhancedKeyUsage();
			return pArr as System.String;
		}

		public void SetDfAlt(string v)
		{
			try {
				pair.Source.GetRecipientCertificate().SetEnhancedKeyUsage((string)(object)v);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
		}

		public string GetDfChars()
		{
			object pArr;
			pArr = pair.Source.GetRecipientCertificate().GetSshPublicKey();
			return pArr as string;
		}

		public string GetDfCloneAlt()
		{
			object pArr;
			pArr = pair.Source.GetRecipientCertificate().GetSerialNumber();
			return pArr as string;
		}

		public string GetDfRaw()
		{
			object pArr;
			pArr = pair.Source.GetRecipientCertificate().GetTextData();
			return pArr as string;
		}

		public bool IsDfFlag()
		{
			bool pArr;
			pArr = pair.Source.GetRecipientCertificate().HasPrivateKey();
			return pArr;
		}

		public string GetDfObject()
		{
			object pArr;
			pArr = pair.Source.GetRecipientCertificate().GetKeyContainer();
			return pArr as string;
		}

		public string GetDfComparable()
		{
			object pArr;
			pArr = pair.Source.GetRecipientCertificate().GetCharData();
			return pArr as System.String;
		}

		public string GetDfObjectText()
		{
			object pArr;
			pArr = pair.Source.GetRecipientCertificate().GetKeyAlgorithmName();
			return pArr as string;
		}

		public void SetDfSpecial(string v)
		{
			try {
				pair.Source.GetRecipientCertificate().SetKeyAlgorithm((string)(object)v);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public int GetDfNumber()
		{
			int pArr;
			pArr = pair.Source.GetRecipientCertificate().GetVersion();
			return pArr;
		}

		public string GetDfCharsAlt()
		{
			object pArr;
			pArr = pair.Source.GetRecipientCertificate().GetFriendlyName();
			return pArr as System.String;
		}

		public string GetDfComparableAlt()
		{
			object pArr;
			pArr = pair.Source.GetRecipientCertificate().GetSubjectSummary();
			return pArr as System.String;
		}

		public byte[] GetDfBytesAlt()
		{
			object pArr;
			pArr = pair.Source.GetRecipientCertificate().GetStoreBytes();
			return pArr as byte[];
		}

		public void SetDfBytesAlt(byte[] v)
		{
			try {
				pair.Source.GetRecipientCertificate().SetStoreData(v != null ? (byte[])SinkBase.CloneObject<System.Array>(v, 667, 'ʖ') : null);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public void SetDfRangeAlt(byte[] v, int offset, int length)
		{
			try {
				pair.Source.GetRecipientCertificate().SetStoreData(EncodingHelper.SliceBytes(v, offset, length));
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
		}

		public void SetDfTextAlt(string v)
		{
			try {
				pair.Source.GetRecipientCertificate().SetStoreData(EncodingHelper.EncodeDefault(v));
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public string GetDfCloneText()
		{
			object pArr;
			pArr = pair.Source.GetRecipientCertificate().GetDotNetLabelText();
			return pArr as string;
		}

		public void SetDfName(string v)
		{
			try {
				pair.Source.GetRecipientCertificate().SetStorePath((string)(object)v);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public int GetDfCode()
		{
			int pArr;
			pArr = pair.Source.GetRecipientCertificate().GetStoreType();
			return pArr;
		}

		public string GetDfKeyTypeName()
		{
			int lpValue;
			object pArr;
			try {
				lpValue = (int)this.GetDfCode();
				switch (lpValue) {
					case 0:
						pArr = "USER";
						break;
					case 1:
						pArr = "MACHINE";
						break;
					case 2:
						pArr = "PFXFILE";
						break;
					case 3:
						pArr = "PFXBLOB";
						break;
					case 4:
						pArr = "JKSFILE";
						break;
					case 5:
						pArr = "JKSBLOB";
						break;
					case 6:
						pArr = "PEMKEY_FILE";
						break;
					case 7:
						pArr = "PEMKEY_BLOB";
						break;
					case 8:
						pArr = "PUBLIC_KEY_FILE";
						break;
					case 9:
						pArr = "PUBLIC_KEY_BLOB";
						break;
					case 10:
						pArr = "SSHPUBLIC_KEY_BLOB";
						break;
					case 11:
						pArr = "P7BFILE";
						break;
					case 12:
						pArr = "P7BBLOB";
						break;
					case 13:
						pArr = "SSHPUBLIC_KEY_FILE";
						break;
					case 14:
						pArr = "PPKFILE";
						break;
					case 15:
						pArr = "PPKBLOB";
						break;
					case 16:
						pArr = "XMLFILE";
						break;
					case 17:
						pArr = "XMLBLOB";
						break;
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)lpValue, "' is invalid.", 360, 264));
				}
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
			return pArr as System.String;
		}

		public void SetDfCode(int v)
		{
			try {
				pair.Source.GetRecipientCertificate().SetStoreType((int)v);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
		}

		public void SetDfKeyTypeByName(string v)
		{
			try {
				if (v == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object translated;
				translated = EnumParser.TrimText<string>(v, 879, 870);
				if ((string)translated != null) {
					if (LookupTables.LookupTable137 == null) {
						System.Collections.Generic.Dictionary<string, int> lookup = new System.Collections.Generic.Dictionary<string, int>(18);
						lookup.Add("USER", 0);
						lookup.Add("MACHINE", 1);
						lookup.Add("PFXFILE", 2);
						lookup.Add("PFXBLOB", 3);
						lookup.Add("JKSFILE", 4);
						lookup.Add("JKSBLOB", 5);
						lookup.Add("PEMKEY_FILE", 6);
						lookup.Add("PEMKEY_BLOB", 7);
						lookup.Add("PUBLIC_KEY_FILE", 8);
						lookup.Add("PUBLIC_KEY_BLOB", 9);
						lookup.Add("SSHPUBLIC_KEY_BLOB", 10);
						lookup.Add("P7BFILE", 11);
						lookup.Add("P7BBLOB", 12);
						lookup.Add("SSHPUBLIC_KEY_FILE", 13);
						lookup.Add("PPKFILE", 14);
						lookup.Add("PPKBLOB", 15);
						lookup.Add("XMLFILE", 16);
						lookup.Add("XMLBLOB", 17);
						LookupTables.LookupTable137 = lookup;
					}
					int enumValue = 0;
					if (LookupTables.LookupTable137.TryGetValue(translated as string, out enumValue)) {
						switch (enumValue) {
							case 0:
								SetDfCode(0);
								return;
							case 1:
								SetDfCode(1);
								return;
							case 2:
								SetDfCode(2);
								return;
							case 3:
								SetDfCode(3);
								return;
							case 4:
								SetDfCode(4);
								return;
							case 5:
								SetDfCode(5);
								return;
							case 6:
								SetDfCode(6);
								return;
							case 7:
								SetDfCode(7);
								return;
							case 8:
								SetDfCode(8);
								return;
							case 9:
								SetDfCode(9);
								return;
							case 10:
								SetDfCode(10);
								return;
							case 11:
								SetDfCode(11);
								return;
							case 12:
								SetDfCode(12);
								return;
							case 13:
								SetDfCode(13);
								return;
							case 14:
								SetDfCode(14);
								return;
							case 15:
								SetDfCode(15);
								return;
							case 16:
								SetDfCode(16);
								return;
							case 17:
								SetDfCode(17);
								return;
						}
					}
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", v, "' is invalid.", 'ͳ', '\u0378'));
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
		}

		public string GetDfEnum()
		{
			object pArr;
			pArr = pair.Source.GetRecipientCertificate().GetSubjectName();
			return pArr as System.String;
		}

		public void SetDfFinal(string v)
		{
			try {
				pair.Source.GetRecipientCertificate().LoadBySubject((string)(object)v);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public string GetDfIdText()
		{
			object pArr;
			pArr = pair.Source.GetRecipientCertificate().GetSubjectAltNameText();
			return pArr as string;
		}

		public string GetDfRawText()
		{
			object pArr;
			pArr = pair.Source.GetRecipientCertificate().GetThumbprintText();
			return pArr as string;
		}

		public string GetDfValueText()
		{
			object pArr;
			pArr = pair.Source.GetRecipientCertificate().GetIssuerText();
			return pArr as System.String;
		}

		public string GetDfComparableText()
		{
			object pArr;
			pArr = pair.Source.GetRecipientCertificate().GetKeyUsageText();
			return pArr as string;
		}

		public void SetDfFinalText(string v)
		{
			try {
				pair.Source.GetRecipientCertificate().SetKeyUsageText((string)(object)v);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public int GetDfOrdinal()
		{
			int pArr;
			pArr = pair.Source.GetRecipientCertificate().GetKeyUsageFlags();
			return pArr;
		}

		public void SetDfOrdinal(int v)
		{
			try {
				pair.Source.GetRecipientCertificate().SetKeyUsageFlags((int)v);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public string GetDfCharsText()
		{
			object pArr;
			pArr = pair.Source.GetRecipientCertificate().GetPrivateKeyName();
			return pArr as System.String;
		}

		public string ComputeText(string input)
		{
			object pArr;
			try {
				pArr = pair.Source.ComputeText((string)(System.Object)input);
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
			return pArr as string;
		}

		public void Flush()
		{
			try {
				pair.Source.StartDecoding();
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public void Close()
		{
			try {
				pair.Source.FinishDecoding();
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)ex);
			}
		}

		public void Commit()
		{
			try {
				pair.Source.StartEncoding();
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public void Rollback()
		{
			try {
				pair.Source.ResetState();
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public void Import(System.IO.Stream input)
		{
			try {
				pair.Source.SetInputStream((StreamWrapper)input);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public void Export(System.IO.Stream input)
		{
			try {
				pair.Source.SetOutputStream((StreamWrapper)input);
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public void Finish()
		{
			try {
				pair.Source.EncodeBody();
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((object)(System.Object)ex as ConnectionException);
			}
		}

		public void Seal()
		{
			try {
				pair.Source.FinishEncoding();
			} catch (ConnectionException __ex__) {
				object ex = __ex__;
				throw new MelmeTroErrorException(ex as ConnectionException);
			}
		}

		public void Verify()
		{
			try {
				pair.Source.DecodeBody();
			} catch (ConnectionException __ex__) {
				System.Exception ex = __ex__;
				throw new MelmeTroErrorException((ConnectionException)(System.Object)ex);
			}
		}

		public virtual void SetOption (int ErrorCode, string Description)
		{
			if (pair.Target != null) {
				pair.Target.NotifyStatus((int)ErrorCode, (string)Description);
			}
		}

		public virtual void CancelQuery (string KeyName, string Pwd)
		{
			if (pair.Target != null) {
				pair.Target.NotifyPair((string)KeyName, (string)Pwd);
			}
		}

		public virtual void ExecuteQuery (string KeyName, string PrivateKey, string Passphrase, string PubKey)
		{
			if (pair.Target != null) {
				pair.Target.NotifyQuad((string)KeyName, (string)PrivateKey, (string)Passphrase, (string)PubKey);
			}
		}

		public virtual void BeginQuery (string KeyName, string PrivateKey, string Passphrase)
		{
			if (pair.Target != null) {
				pair.Target.NotifyTriple((string)KeyName, (string)PrivateKey, (string)Passphrase);
			}
		}

		public virtual void BindParameters (string KeyName, string[] PrivateKey, string Passphrase, bool[] New)
		{
			if (pair.Target != null) {
				pair.Target.NotifyArrays((string)KeyName, (string[])PrivateKey, (string)Passphrase, (bool[])New);
			}
		}

		internal sealed class ParseState
		{
			internal StreamWrapper Stream;
			internal int Offset;
			internal int Length;
			internal int Index;
			internal string Name;
			internal ZlibDeflater Processor;

			internal ParseState()
			{
			}
		}
	}
}
