/*
 * Reads a PKCS #7 certificate bundle and looks its certificates up by name or public key.
 * OpenStore may first swap the input for a file's contents and strip a BEGIN/END PKCS7 text
 * wrapper. LoadCertificates then decodes the signedData structure and hands one CertificateInfo
 * per certificate, named by issuer, to SessionHandler.CollectState with the inherited entries
 * list. Lookup and FindUniqueCertificate read entries, so OpenStore must run first.
 * CreateSignedData and AddContent build the same structure the other way.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Collections;
using System.Security.Cryptography;
using System.Linq;
namespace QuadeRix
{
internal sealed class Pkcs7CertificateReader : QuadeRix.KeyStore, QuadeRix.IFileSession
{
		/// <summary>Parses a date; false when the text is none. The last two arguments are not used.</summary>
		internal static bool ParseDateValue<T0>(T0 text, ref System.DateTime value, int key1, int key2) where T0 : class
		{
			// The double cast lets a generic class argument reach TryParse; a non-string argument
			// throws InvalidCastException, and null gives false.
			return System.DateTime.TryParse((string)(object)text, out value);
		}

	protected  internal Pkcs7CertificateReader()
	{
	}
	public override void OpenStore(int storeType, byte[] store, string password)
	{
		// When storeType is 11, store holds a file name rather than data; the file is read whole
		// in MaxBufferSize chunks and replaces store for the steps below.
		if (storeType == 11)
		{
			QuadeRix.FileWrapper file = new QuadeRix.FileWrapper(QuadeRix.EncodingHelper.DecodeBytesToText(store));
			if (!file.Exists())
				throw new QuadeRix.ConnectionException(QuadeRix.SessionBase.CodeRecordError, TransferPump.ReplaceText<string,string,string>("Could not open file (", file.GetName(), ").", '\u0004', '\u000f'));
			QuadeRix.ByteBuffer5 buffer = new QuadeRix.ByteBuffer5();
			byte[] chunk = new byte[MaxBufferSize];
			int read;
			try
			{
				QuadeRix.FileReadStream input = new QuadeRix.FileReadStream(file);
				while ((read = input.Read(chunk)) > 0)
					buffer.AppendRange(chunk, 0, read);
				input.Close();
			}
			catch (System.Exception)
			{
				// A failure in opening, reading or closing is reported as a read error, and the
				// original exception is dropped.
				throw new QuadeRix.ConnectionException(QuadeRix.SessionBase.CodeReadError, TransferPump.ReplaceText<string,string,string>("Could not read file (", file.GetName(), ").", '\u0090', '\u009b'));
			}
			store = buffer.ToArray();
		}
		byte[] beginMarker = QuadeRix.EncodingHelper.EncodePlatformText("-----BEGIN PKCS7-----");
		byte[] endMarker = QuadeRix.EncodingHelper.EncodePlatformText("-----END PKCS7-----");
		// Only input that starts with the begin marker is unwrapped; anything else goes to
		// LoadCertificates as is.
		if (QuadeRix.ByteBuffer5.RangeEquals(beginMarker, 0, store, 0, beginMarker.Length))
		{
			int start = beginMarker.Length;
			// Skip line breaks after the marker: the 21-byte marker followed by CR LF leaves start
			// at 23.
			while (start < store.Length && (store[start] == 13 || store[start] == 10))
				start++;
			int end = QuadeRix.ByteBuffer5.LastIndexOfBytes(store, endMarker);
			if (end < 0)
			{
				throw new QuadeRix.ConnectionException(0, "Can note find '-----END PKCS7-----' in the P7B file.");
			}
			// Step back from the returned position and over any CR or LF before it, so end is the
			// last payload byte; with the marker at 100 and LF at 99, end is 98 and the slice from
			// 23 is 76 bytes.
			end--;
			while (end >= 0 && (store[end] == 13 || store[end] == 10))
				end--;
			store = QuadeRix.EncodingHelper.ToPemBytes(QuadeRix.EncodingHelper.SliceBytes(store, start, end - start + 1));
		}
		LoadCertificates(store);
	}
	private  void LoadCertificates(byte[] blob)
	{
		QuadeRix.ContentInfoParser parser = new QuadeRix.ContentInfoParser();
		parser.DecodeExact(blob);
		// Any other inner content type is rejected with code 271.
		if (!(parser.ContentHandler.InnerCodec is QuadeRix.SignedData))
		{
			throw new QuadeRix.ConnectionException(271, "Blob is not a correct PKCS7 structure.");
		}
		QuadeRix.SignedData signedData = (QuadeRix.SignedData)parser.ContentHandler.InnerCodec;
		int index;
		QuadeRix.CertificateInfo info;
		for (index = 0; index < signedData.Certificates.GetChildCount(); index++)
		{
			info = new QuadeRix.CertificateInfo();
			info.Certificate = (QuadeRix.CertificateChoice)signedData.Certificates.GetChild(index);
			info.Name = KeyStore.GetIssuerName(info.Certificate);
			SessionHandler.CollectState<System.Collections.ArrayList, object>(entries, info, 733, 696);
		}
	}
	public override ConnectionSettings14 Lookup(string name, byte[] encoded)
	{
		QuadeRix.CertificateInfo match = null;
		int index;
		// A later entry passing the wildcard test or an exact case-insensitive issuer match
		// replaces an earlier match, the FindTextIndex test only fills an empty match, and a
		// public key equal to encoded ends the search at once.
		for (index = 0; index < entries.F(); index++)
		{
			QuadeRix.CertificateInfo info = (QuadeRix.CertificateInfo)entries.k(index);
			string issuer = KeyStore.GetIssuerName(info.Certificate);
			if (TextHelper2.Matches<string,string>(name, "*", 587, 636))
			{
				match = info;
			}
			else
			{
				if (QuadeRix.EncodingHelper.EqualsIgnoreCaseText(issuer, name))
				{
					match = info;
				}
				else
				{
					if (match == null && ConnectionHandlerBase2.FindTextIndex<string,string>(TransferEventsBase.EncodeValue<string>(issuer, 'ǆ', 477), TransferEventsBase.EncodeValue<string>(name, 'M', 86), 472, 432) > -1)
					{
						match = info;
					}
				}
			}
			if (QuadeRix.EncodingHelper.BytesEqual(encoded, this.GetPublicKeyBytes(info.Certificate)))
			{
				match = info;
				break;
			}
		}
		QuadeRix.ConnectionSettings14 settings;
		if (match != null)
		{
			// subject and encodedKey are inherited fields set as a side effect, so they reflect
			// the last successful lookup.
			subject = KeyStore.GetIssuerName(match.Certificate);
			byte[] data = this.GetPublicKeyBytes(match.Certificate);
			settings = new QuadeRix.ConnectionSettings14();
			settings.SetData(data);
			settings.SetLabel(this.GetNotBefore(match.Certificate));
			settings.SetUserName(this.GetNotAfter(match.Certificate));
			settings.SetItems(this.GetAttributes(match.Certificate));
			settings.SetTitle(this.GetSubjectName(match.Certificate));
			settings.SetOwner(match.Name);
			settings.SetNote(this.GetSignatureAlgorithmName(match.Certificate));
			settings.SetSequence(this.GetKeySize(match.Certificate));
			settings.SetHost(this.GetSerialNumber(match.Certificate));
			settings.SetPath(this.GetHashAlgorithm(match.Certificate));
			settings.SetUser(subject);
			// The three fingerprints hash the same bytes passed to SetData, not the whole
			// certificate.
			settings.SetPassword(QuadeRix.CryptoKeyCodec.ComputeHashHex("MD5", data));
			settings.SetDomain(QuadeRix.CryptoKeyCodec.ComputeHashHex("SHA1", data));
			settings.SetHint(QuadeRix.CryptoKeyCodec.ComputeHashHex("SHA256", data));
			settings.SetTag(GetVersion(match.Certificate));
			settings.SetKey(match.Label);
		}
		else
		{
			throw new QuadeRix.ConnectionException(272, "Cannot find specified certificate.");
		}
		encodedKey = settings.GetData();
		return settings;
	}
	/// <summary>
	/// Content type is the signedData OID and the inner content type the data OID, with lengths
	/// marked unknown; AddContent adds certificates.
	/// </summary>
	public static QuadeRix.ContentInfoParser CreateSignedData()
	{
		QuadeRix.ContentInfoParser contentInfo = new QuadeRix.ContentInfoParser();
		contentInfo.ContentHandler = new QuadeRix.TaggedParameterCodec();
		QuadeRix.SignedData signedData = new QuadeRix.SignedData();
		contentInfo.ContentHandler.InnerCodec = signedData;
		signedData.ContentData.ContentInfo.b = "1.2.840.113549.1.7.1";
		signedData.ContentData.ContentInfo.SetLengthKnown(false);
		signedData.ContentData.ContentHandler.SetLengthKnown(false);
		contentInfo.ContentInfo.b = "1.2.840.113549.1.7.2";
		return contentInfo;
	}
	public static void AddContent(QuadeRix.ContentInfoParser contentInfo, byte[] certificate)
	{
		// Missing parts are created as in CreateSignedData, so a bare parser can be passed; an
		// inner codec of another type makes the cast throw.
		if (contentInfo.ContentHandler == null)
		{
			contentInfo.ContentHandler = new QuadeRix.TaggedParameterCodec();
		}
		QuadeRix.SignedData signedData = (QuadeRix.SignedData)contentInfo.ContentHandler.InnerCodec;
		if (signedData == null)
		{
			signedData = new QuadeRix.SignedData();
			contentInfo.ContentHandler.InnerCodec = signedData;
			signedData.ContentData.ContentInfo.b = "1.2.840.113549.1.7.1";
			signedData.ContentData.ContentInfo.SetLengthKnown(false);
			signedData.ContentData.ContentHandler.SetLengthKnown(false);
		}
		QuadeRix.CertificateChoice choice = new QuadeRix.CertificateChoice();
		QuadeRix.ContentSequenceParser parser = new QuadeRix.ContentSequenceParser();
		parser.DecodeExact(certificate);
		choice.Certificate = parser;
		signedData.Certificates.A(choice);
	}
	public byte[] FindUniqueCertificate()
	{
		if (entries.F() == 0)
		{
			return null;
		}
		try
		{
			string[] subjects = new string[entries.F()];
			string[] issuers = new string[entries.F()];
			int index;
			for (index = 0; index < entries.F(); index++)
			{
				subjects[index] = GetSubjectName(((QuadeRix.CertificateInfo)entries.k(index)).Certificate);
				issuers[index] = KeyStore.GetIssuerName(((QuadeRix.CertificateInfo)entries.k(index)).Certificate);
			}
			for (index = 0; index < entries.F(); index++)
			{
				bool issuesOther = false;
				bool issuedByOther = false;
				int other;
				for (other = 0; other < entries.F(); other++)
				{
					if (other == index)
					{
						continue;
					}
					if (!issuesOther)
					{
						if (TextHelper2.Matches<string,string>(subjects[index], issuers[other], 509, 458))
						{
							issuesOther = true;
						}
					}
					if (!issuedByOther)
					{
						if (TextHelper2.Matches<string,string>(issuers[index], subjects[other], 302, 281))
						{
							issuedByOther = true;
						}
					}
				}
				if (issuesOther && !issuedByOther)
				{
					return this.GetPublicKeyBytes(((QuadeRix.CertificateInfo)entries.k(index)).Certificate);
				}
			}
			return null;
		}
		catch (System.Exception)
		{
			return null;
		}
	}
}
}
