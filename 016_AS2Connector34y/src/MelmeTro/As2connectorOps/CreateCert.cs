/*
 * Builds a distinguished-name subject from the optional name inputs, then hands it to the
 * certificate helper, which writes a password-protected file under the data directory and a .cer
 * file beside it. Info returns fixed metadata, and Exec does the work after a license check. Input
 * problems are reported through the "error" output rather than thrown. Errors from the certificate
 * helper are rethrown as TaskException, and code 221 gets its own message.
 */
using System;
using MelmeTro;

namespace MelmeTro.As2connectorOps
{
	/// <summary>
	/// Create a certificate.
	/// 

	/// <rsb:operation name="CreateCert">
	/// <rsb:input name="serialnumber" desc="The serial number.">
	/// <rsb:input name="password" desc="The password.">
	/// <rsb:input name="filename" desc="The filename.">
	/// <rsb:input name="commonname" desc="The common name.">
	/// <rsb:input name="organization" desc="The organization.">
	/// <rsb:input name="organizationalunit" desc="The organizational unit.">
	/// <rsb:input name="locality" desc="The locality.">
	/// <rsb:input name="state" desc="The state.">
	/// <rsb:input name="country" desc="The country.">
	/// <rsb:input name="email" desc="The email.">
	/// <rsb:input name="expiration" desc="The expiration (in year)." default="1">
	/// <rsb:input name="keysize" desc="The key size." values="512,1024,2048" default="1024">
	/// <rsb:input name="signaturealgorithm" desc="The signature algorithem" values="MD2,MD5,SHA1,SHA256,SHA384,SHA512" default="SHA256">
	/// <rsb:output name="error" desc="The error message.">
	///
	/// </rsb:operation>
	///	</summary>
	public class CreateCert : RSBOperation
	{

    public string Info()
    {
      // This markup repeats the inputs listed in the class's doc comment, so a new or renamed
      // input has to be edited in both places.
      var rs = "<rsb:info desc='Create a certificate.'><ns prefix='fa' name='http://www.melmetro.com/ns?As2connectorOps/v2/'/>" +
      		     "<input name='serialnumber' desc='The serial number.'/>" +
               "<input name='password' desc='The password.'/>" +
               "<input name='filename' desc='The filename.'/>" +
               "<input name='commonname' desc='The common name.' />" +
               "<input name='organization' desc='The organization.' />" +
               "<input name='organizationalunit' desc='The organizational unit.' />" +
               "<input name='locality' desc='The locality.' />" +
               "<input name='state' desc='The state.' />" +
               "<input name='country' desc='The country.' />" +
               "<input name='email' desc='The email.' />" +
               "<input name='expiration' desc='The expiration (in year).' default='1'/>" +
               "<input name='keysize' desc='The key size.' values='512,1024,2048' default='1024' />" +
               "<input name='signaturealgorithm' desc='The signature algorithem' values='MD2,MD5,SHA1,SHA256,SHA384,SHA512' default='SHA256' />" +
               "<output name='error' desc='The error message.' />" +
               "</rsb:info>";
      return rs;
    }

    public void Exec(RSBContext ctx)
    {
      MelmeTro.PortOps.GetLicenseInfo.Run(ctx);
      // Each non-empty input appends ", KEY=value" in a fixed order (CN, O, OU, L, S, C, E), so
      // the subject is either empty or starts with a leading ", ".
      string subject = "";
      if (!String.IsNullOrEmpty(ctx.GetInput("commonname")))
      {
        subject += ", CN=" + ctx.GetInput("commonname");
      }
      if (!String.IsNullOrEmpty(ctx.GetInput("organization")))
      {
        subject += ", O=" + ctx.GetInput("organization");
      }
      if (!String.IsNullOrEmpty(ctx.GetInput("organizationalunit")))
      {
        subject += ", OU=" + ctx.GetInput("organizationalunit");
      }
      if (!String.IsNullOrEmpty(ctx.GetInput("locality")))
      {
        subject += ", L=" + ctx.GetInput("locality");
      }
      if (!String.IsNullOrEmpty(ctx.GetInput("state")))
      {
        subject += ", S=" + ctx.GetInput("state");
      }
      if (!String.IsNullOrEmpty(ctx.GetInput("country")))
      {
        subject += ", C=" + ctx.GetInput("country");
      }
      if (!String.IsNullOrEmpty(ctx.GetInput("email")))
      {
        subject += ", E=" + ctx.GetInput("email");
      }

      if (!String.IsNullOrEmpty(subject))
      {
        // Drops the leading ", ". For example, commonname "host1" and country "US" give ",
        // CN=host1, C=US", which becomes "CN=host1, C=US".
        subject = subject.Substring(2);

        String serialnumber = ctx.GetInput("serialnumber");
        String filename = ctx.GetInput("filename");
        String password = ctx.GetInput("password");

        // Serial number, filename and password are all required once a subject exists. A missing
        // one only sets "error", and the item is still pushed at the end.
        if (String.IsNullOrEmpty(serialnumber) || String.IsNullOrEmpty(filename) || String.IsNullOrEmpty(password))
        {
          ctx.SetOutput("error", "Please specify all the details in order to create a certificate.");
        }
        else
        {
          SFTPConnector10U.CertificateInfo certMgr = new SFTPConnector10U.CertificateInfo();
          try
          {
            string DataDirectory = Util.GetDataDirectory(ctx);
            string fullFileName = SFTPConnector10U.StringHelper.CombinePath(DataDirectory, filename);
            // Derives the .cer path from the last ".pfx" occurrence. "certs/a.pfx" becomes
            // "certs/a.cer", while a name without ".pfx", such as "a.key", becomes "a.key.cer".
            int pos = fullFileName.LastIndexOf(".pfx");
            string filenamecer = ((pos >= 0) ? fullFileName.Substring(0, pos) : fullFileName) + ".cer";

            // Expiration is given in years and converted to days with 1 as the fallback. Input "2"
            // gives 730 days, and an empty input gives 365.
            int expiration = AS2Connector34y.FileHelper.ParseIntOrDefault(ctx.GetInput("expiration"), 1) * 365;
            certMgr.Config("CertValidityTime=" + SFTPConnector10U.StringHelper.IntToString(expiration));

            // An empty keysize becomes "1024". Only "2048", compared case-insensitively, adds the
            // CSP setting below; "512" and other values pass straight to CertKeyLength.
            string keysize = SFTPConnector10U.StringHelper.DefaultIfEmpty(ctx.GetInput("keysize"), "1024");
            certMgr.Config("CertKeyLength=" + keysize);
            if (String.Equals(keysize, "2048", StringComparison.InvariantCultureIgnoreCase))
            {
              // if the key length is above 1024, we need to use a CSP that support higher length
              // http://support.microsoft.com/kb/946438
              certMgr.Config("CSP=\"Microsoft Strong Cryptographic Provider\"");
            }
            String signaturealgorithm = SFTPConnector10U.StringHelper.DefaultIfEmpty(ctx.GetInput("signaturealgorithm"), "SHA256");
            certMgr.Config("CertSignatureAlgorithm=" + signaturealgorithm);

            try
            {
              // The serial falls back to 0 through the parse helper. Any RSBException from the
              // three certificate calls is reported as a non-integer serial number, even if it
              // came from saving the files.
              int serial = AS2Connector34y.FileHelper.ParseIntOrDefault(serialnumber, 0);
              certMgr.CreateCertificate(subject, serial);
              certMgr.MoveEntry(fullFileName, password);
              certMgr.SaveCertificate(filenamecer);
            }
            catch (RSBException)
            {
              ctx.SetOutput("error", "The serial number must be an integer value.");
            }
          }
          catch (Exception exception)
          {
            // Exceptions that escape the inner catch reach this handler. A BusConnectException
            // with code 221 gets the permission guidance. Other codes are prefixed as
            // "code:message", and any other exception is wrapped unchanged in a TaskException.
            if (exception is QuadeRix.BusConnectException)
            {
              QuadeRix.BusConnectException e = (QuadeRix.BusConnectException)exception;
              if (e.GetCode() == 221)
              {
                throw new AS2Connector34y.TaskException(AS2Connector34y.FileHelper.ExceptionMessage(e) + QuadeRix.FileUtils.ValueSeparator + "The application pool does not have sufficient permission to create a certificate. Suggestion: Configure the application pool to run as the Network Service account, or create the certificate on the standalone web server. provided.");
              }
              throw new AS2Connector34y.TaskException(SFTPConnector10U.StringHelper.IntToString(e.GetCode()) + ":" + AS2Connector34y.FileHelper.ExceptionMessage(e));
            }
            throw new AS2Connector34y.TaskException(exception);
          }
        }
      }
      else
      {
        ctx.SetOutput("error", "Please specify at least one of the following elements in the certificate: Common Name, Organization, Organizational Unit, Locality, State, Country, Email");
      }
      // Runs after success and after every "error" path, so callers always get one item. A thrown
      // exception skips it.
      ctx.PushItem();
    }
	}
}
