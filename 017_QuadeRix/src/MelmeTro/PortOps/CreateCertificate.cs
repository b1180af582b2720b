/*
 * Creates a password-protected .pfx certificate and a matching .cer file under the data path from
 * RSB inputs. Exec builds a subject string from the optional name fields and checks the file name
 * and password. It then hands a KeyStoreClient a fixed sequence of settings (validity, key length,
 * optional provider, signature algorithm), followed by the subject and serial number, and writes
 * both files. KeyStoreClient errors are rewrapped as BusException.
 */
using System;
using System.IO;
using System.Security;


using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

using MelmeTro;

using MelmeTro.OpenpgpportOps;
using MelmeTro.PortOps;
using QuadeRix;

namespace MelmeTro.PortOps 
{
	public class CreateCertificate: RSBOperation 
	{
		/// <summary>
		/// The defaults advertised here (1 year, 1024, SHA256) are repeated as literals in Exec, so
		/// a change must be made in both places.
		/// </summary>
		public string Info ()
		{
			return @"<rsb:info desc='Create a certificate.'><input name='serialnumber' desc='The serial number.'/><input name='password' desc='The password.'/><input name='filename' desc='The file name.'/><input name='commonname' desc='The common name.' /><input name='organization' desc='The organization.' /><input name='organizationalunit' desc='The organizational unit.' /><input name='locality' desc='The locality.' /><input name='state' desc='The state.' /><input name='country' desc='The country.' /><input name='email' desc='The email.' /><input name='expiration' desc='The expiration (in years).' default='1'/><input name='keysize' desc='The key size.' values='512,1024,2048' default='1024' /><input name='signaturealgorithm' desc='The signature algorithm.' values='MD2,MD5,SHA1,SHA256,SHA384,SHA512' default='SHA256' /><output name='name' desc='The file name.'/><output name='password' desc='The password.'/><output name='pubname' desc='The public cert file name.'/></rsb:info>";
		} // Info
		
		public void Exec(RSBContext pContext)
		{
			// Each non-empty field appends ", KEY=value" in the fixed order CN, O, OU, L, S, C, E;
			// the leading separator is stripped once all fields are added.
			string subject = "";
			if(!FileUtils.IsNullOrEmpty(pContext.GetInput("commonname")))
			{
				subject += ", CN=" + pContext.GetInput("commonname");
			}
			if(!FileUtils.IsNullOrEmpty(pContext.GetInput("organization")))
			{
				subject += ", O=" + pContext.GetInput("organization");
			}
			if(!FileUtils.IsNullOrEmpty(pContext.GetInput("organizationalunit")))
			{
				subject += ", OU=" + pContext.GetInput("organizationalunit");
			}
			if(!FileUtils.IsNullOrEmpty(pContext.GetInput("locality")))
			{
				subject += ", L=" + pContext.GetInput("locality");
			}
			if(!FileUtils.IsNullOrEmpty(pContext.GetInput("state")))
			{
				subject += ", S=" + pContext.GetInput("state");
			}
			if(!FileUtils.IsNullOrEmpty(pContext.GetInput("country")))
			{
				subject += ", C=" + pContext.GetInput("country");
			}
			if(!FileUtils.IsNullOrEmpty(pContext.GetInput("email")))
			{
				subject += ", E=" + pContext.GetInput("email");
			}

			if(!FileUtils.IsNullOrEmpty(subject))
			{
				// Drops the leading ", ": commonname "a" and country "US" give ", CN=a, C=US",
				// which becomes "CN=a, C=US".
				subject = subject.Substring(2);

				var serialNumber = pContext.GetInput("serialnumber");
				var fileName = pContext.GetInput("filename");
				var password = pContext.GetInput("password");
				
				if(FileUtils.IsNullOrEmpty(fileName))
				{
					throw( new RSBException("CreateCert", "File name is required to create the certificate."));			
				}
				if(FileUtils.IsNullOrEmpty((string)password))
				{
					throw( new RSBException("CreateCert", "Password is required to create the certificate.") );
				}
			
				var proc = new KeyStoreClient();
				try
				{
					var rootfs = DbHelper.ReadDataPath(pContext);
					
					// A name whose FileUtils.ToStringOrEmpty value is empty gets ".pfx" appended;
					// any other value must equal ".pfx" ignoring case or the call fails.
					var ext = FileUtils.ToStringOrEmpty(fileName);						
					if(FileUtils.IsNullOrEmpty(ext))
					{
						fileName = fileName + ".pfx";
					}
					else if(!TextCodec.EqualsIgnoreCase(ext, ".pfx"))
					{
						throw( new RSBException("CreateCert", "The extension of the certificate must be \".pfx\"."));
					}
					
					var certFile = FileUtils.CombineRelativePath(rootfs, fileName);
					
					var extensionPosition = MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(certFile, ".pfx", 1018, '\u0381');
					// The .cer path is cut at the position returned for ".pfx" when it is
					// non-negative, so ".../a.pfx" yields ".../a.cer"; otherwise ".cer" is
					// appended to the whole path.
					var pubFile = ((extensionPosition >= 0) ? certFile.Substring(0, extensionPosition) : certFile) + ".cer";


					// Years become days at 365 per year: no expiration input gives the fallback 1
					// and so 365, while "3" gives 1095.
					int validityPeriod = FileUtils.ParseIntOrDefault(pContext.GetInput("expiration"), 1) * 365;	
					
					proc.ReadEntryEnumerable("CertValidityTime=" + FileUtils.IntToString(validityPeriod));
					
					var keySize = FileUtils.DefaultIfEmpty(pContext.GetInput("keysize"), "1024");
					proc.ReadEntryEnumerable("CertKeyLength=" + keySize);
					// Only a key size matched to "2048" adds the provider setting; 512 and 1024
					// leave it out.
					if(TextHelper2.Matches<string, string>(keySize, "2048", 64, 119))
					{
						proc.ReadEntryEnumerable("CSP=\"Microsoft Strong Cryptographic Provider\"");
					}
					
					var signatureAlgorithm = FileUtils.DefaultIfEmpty(pContext.GetInput("signaturealgorithm"), "SHA256");
					proc.ReadEntryEnumerable("CertSignatureAlgorithm=" + signatureAlgorithm);
					
					// A missing or unparseable serial number falls back to 0, the default passed
					// in.
					Int32 sn = FileUtils.ParseIntOrDefault(serialNumber, 0);
					proc.SetEntry(subject, sn);

					// The .pfx is written with the password before the .cer, and the entries are
					// cleared only after both writes.
					proc.MoveEntry(certFile, password);
					proc.WriteKeyTag(pubFile);
					proc.ClearEntries();

					pContext.SetOutput("name", fileName);
					pContext.SetOutput("password", password);
					pContext.SetOutput("pubname", FileUtils.GetFileName3(pContext, pubFile));
					pContext.PushItem();
				}
				catch( Exception ex )
				{
					// Error code 221 gets a permissions hint appended, and other codes are
					// prefixed as "code:message". RSBExceptions thrown earlier inside the try also
					// land here and are rewrapped by the final throw unless they are
					// MelmeTroErrorException.
					if( ex is MelmeTroErrorException )
					{
						var rsbex = (MelmeTroErrorException)ex;
						if(rsbex.GetErrorCode() == 221)
						{
							throw( new BusException(FileUtils.ExceptionMessage(rsbex) + FileUtils.ValueSeparator + "The application pool does not have sufficient permissions to create a certificate. Suggestion: Configure the application pool to run as the Network Service account or create the certificate on the standalone Web server provided."));
						}
						
						throw(new BusException(FileUtils.IntToString(rsbex.GetErrorCode()) + ":" + FileUtils.ExceptionMessage(rsbex)));
					}
					
					throw( new BusException(ex) );
				}
			}
			else
			{
				// Reached when all seven subject fields are empty; file name and password are not
				// checked in this case.
				throw( new RSBException("CreateCert", "Specify at least one of the following elements in the certificate: Common Name, " +
					"Organization, Organizational Unit, Locality, State, Country, Email") );   
			}
		} // Exec

		/// <summary>
		/// Plain internal holder grouping a signing sink, a buffer, three hash algorithm slots, a
		/// ready flag, a label and an error sink, with no methods.
		/// </summary>
		internal sealed class CertificateState
		{
			internal IBlockSink Signing;
			internal byte[] Buffer;
			internal CertificateRecord KeyMaker;
			internal ElementList Store;
			internal HashAlgorithm PrimaryHash;
			internal HashAlgorithm SecondaryHash;
			internal HashAlgorithm TertiaryHash;
			internal bool Ready;
			internal string Label;
			internal IFileErrorSink Error;
		} // class CertificateState
	} // class CreateCertificate
} // namespace MelmeTro.PortOps
