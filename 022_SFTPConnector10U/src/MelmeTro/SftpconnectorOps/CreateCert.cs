/*
 * Creates a self-signed certificate store in the data directory from bus inputs. Exec requires the
 * license, builds a distinguished name from the optional name fields, checks serial number, file
 * name and password, and keeps both output files inside the data directory. It then configures
 * validity, key size and signature algorithm and writes the store plus a matching .cer file. Input
 * problems become an "error" output; manager failures are rethrown as connector exceptions, and
 * one output item is pushed whenever nothing is thrown.
 */
using System;
using MelmeTro;
using nsoftware.InTransaction;
using System.Security.Cryptography;
using System.Web;
using System.IO;

namespace MelmeTro.SftpconnectorOps
{
	public class CreateCert: RSBOperation
	{
		public string Info()
		{
            string info = @"<rsb:info desc='Create a certificate.'><ns prefix='fa' name='http://www.rssbus.com/ns?As2connectorOps/v2/'/><input name='serialnumber' desc='The serial number.'/><input name='password' desc='The password.'/><input name='filename' desc='The filename.'/><input name='commonname' desc='The common name.' /><input name='organization' desc='The organization.' /><input name='organizationalunit' desc='The organizational unit.' /><input name='locality' desc='The locality.' /><input name='state' desc='The state.' /><input name='country' desc='The country.' /><input name='email' desc='The email.' /><input name='expiration' desc='The expiration (in year).' default='1'/><input name='keysize' desc='The key size.' values='512,1024,2048' default='1024' /><input name='signaturealgorithm' desc='The signature algorithem' values='MD2,MD5,SHA1,SHA256,SHA384,SHA512' default='SHA256' /><output name='error' desc='The error message.' /></rsb:info>";
            return info;
		}

		public void Exec(RSBContext ctx)
		{
            SFTPConnector10U.LicenseManager.CheckLicense(ctx);
			string subject = "";

			// Each non-empty field adds ", KEY=value"; with commonname "a" and country "US" the
			// result is ", CN=a, C=US".
			if (!Util.IsEmpty(ctx.GetInput("commonname")))
				subject += ", CN=" + ctx.GetInput("commonname");

			if (!Util.IsEmpty(ctx.GetInput("organization")))
				subject += ", O=" + ctx.GetInput("organization");

			if (!Util.IsEmpty(ctx.GetInput("organizationalunit")))
				subject += ", OU=" + ctx.GetInput("organizationalunit");

			if (!Util.IsEmpty(ctx.GetInput("locality")))
				subject += ", L=" + ctx.GetInput("locality");

			if (!Util.IsEmpty(ctx.GetInput("state")))
				subject += ", S=" + ctx.GetInput("state");

			if (!Util.IsEmpty(ctx.GetInput("country")))
				subject += ", C=" + ctx.GetInput("country");

			if (!Util.IsEmpty(ctx.GetInput("email")))
				subject += ", E=" + ctx.GetInput("email");

			// An empty subject means none of the seven name fields were given, which goes to the
			// error branch below.
			if (!Util.IsEmpty(subject))
			{
				subject = subject.Substring(2); //Remove leading ", "
			
				string serialNumber = ctx.GetInput("serialnumber");
				string filename = ctx.GetInput("filename");
				string password = ctx.GetInput("password");

				if (Util.IsEmpty(serialNumber) || Util.IsEmpty(filename) || Util.IsEmpty(password))
				{
					ctx.SetOutput("error", "Please specify all the details in order to create a certificate.");
				}
				else
				{
					SFTPConnector10U.CertificateInfo oCertMgr = new SFTPConnector10U.CertificateInfo();
					try
					{
						oCertMgr.Config("usePlatformSecurityAPI=false");
						// Store type 2 is what SetCertStore below uses for the file path.
						oCertMgr.SetCertStoreType(2);

						string directory = Util.GetDataDirectory(ctx);
						string path = Path.Combine(directory, filename);
						// The .cer name replaces the last ".pfx" in the path, so "dir/x.pfx" gives
						// "dir/x.cer"; without ".pfx", "dir/x" gives "dir/x.cer".
						int fileIndex = path.LastIndexOf(".pfx");
						string certfile = fileIndex >= 0 ? path.Substring(0, fileIndex) : path;
						certfile = certfile + ".cer";

						// Both the store and the .cer file are checked, as each is written from a
						// name the caller controls.
						if (!IsInsideDirectory(directory, path) || !IsInsideDirectory(directory, certfile))
						{
							ctx.SetOutput("error", "The filename must refer to a file inside the data directory.");
						}
						else
						{
							oCertMgr.SetCertStore(path);
							oCertMgr.SetCertStorePassword(password);

							//make cert valid for the cert expiration property (years to days)
							int days = Util.GetIntegerValue(ctx.GetInput("expiration"), 1) * 365;
							oCertMgr.Config("CertValidityTime=" + Convert.ToString(days));

							//set key size
							string keySize = Util.GetStringValue(ctx.GetInput("keysize"), "1024");
							oCertMgr.Config("CertKeyLength=" + keySize);

							//set signature algorithm
							string signatureAlgorithm = Util.GetStringValue(ctx.GetInput("signaturealgorithm"), "SHA256");
							oCertMgr.Config("CertSignatureAlgorithm=" + signatureAlgorithm);

							try
							{
								int serialValue = Util.GetIntegerValue(serialNumber, 0);
								// A serial that is empty or unparsed falls back to 0 here; an
								// RSBException from this block is reported as a non-integer serial
								// instead of being thrown.
								oCertMgr.CreateCertificate(subject, serialValue);
								oCertMgr.SaveCertificate(certfile);
							}
							catch (RSBException)
							{
								ctx.SetOutput("error", "The serial number must be an integer value.");
							}
						}
					}
					catch (Exception ex)
					{
						if (ex is QuadeRix.BusConnectException)
						{
							QuadeRix.BusConnectException cmEx = ((QuadeRix.BusConnectException)ex);
							//221 is a permission error even though it does not clearly seem like it.
							if (cmEx.GetCode() == 221)
							{
								throw new SFTPConnector10U.SftpConnectorException(cmEx.Message + Util.LineSeparator + "The application pool does not have sufficient permission to create a certificate. Suggestion: Configure the application pool to run as the Network Service account, or create the certificate on the standalone web server. provided.");
							}
							else
							{
								throw new SFTPConnector10U.SftpConnectorException(Util.GetStringValue(cmEx.GetCode()) + ":" + cmEx.Message);
							}
						}
						else
						{
							throw new SFTPConnector10U.SftpConnectorException(ex);
						}
					}
					finally
					{
						// The platform security setting is switched back on whether creation
						// succeeded or threw.
						oCertMgr.Config("usePlatformSecurityAPI=true");
					}
				}
			}
			else
			{
				ctx.SetOutput("error", "Please specify at least one of the following elements in the certificate: Common Name, Organization, Organizational Unit, Locality, State, Country, Email");
			}

			// Reached on success and on every input error, so the caller always gets one item,
			// with "error" set only when something was missing or rejected.
			ctx.PushItem();
		}

		/// <summary>
		/// The base directory gets a trailing separator before the prefix test, so "/data2/x" does
		/// not pass for "/data"; an empty directory means the current one.
		/// </summary>
		private static bool IsInsideDirectory(string directory, string path)
		{
			string baseDir = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory);
			if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
				baseDir += Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(path);
			// Matching is case-insensitive on fully resolved paths, so "../x.pfx" resolved from
			// "/data" falls outside and returns false.
			return fullPath.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase);
		}
	}
}
