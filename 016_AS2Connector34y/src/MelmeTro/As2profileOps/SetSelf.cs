/*
 * Copies the local organization's settings from operation inputs into properties of a qS instance
 * opened on the data directory and set to the "self" profile. Info returns the XML description of
 * the accepted inputs and the warning output. Exec resolves the data directory when it is unset
 * and hands off to UpdateInfo. UpdateInfo selects the profile, writes each supplied input through
 * SetProperty, and finishes by calling dP with the same profile name. Any failure is rethrown as
 * an "a2p:SetSelf" exception, and an item is pushed to the context whether or not the update
 * succeeded.
 */
using System;
using MelmeTro;
using AS2Connector32g;

namespace MelmeTro.As2profileOps
{
	public class SetSelf : SelfOperationBase, RSBOperation, AS2Connector32g.ql
	{
    private AS2Connector32g.Fe headersTable;

    /// <summary>Sets configuration for the local organization</summary>
    public string  Info()
    {
        // The description starts with the NS and DDIN fragments from Util and adds one input
        // element per setting; inputs ending in # repeat, and headername# and headervalue# are
        // read in pairs by index in UpdateInfo.
        string info = "<rsb:info desc='Sets configuration for the local organization'>";
        info += Util.NS;
        info += Util.DDIN;
        info += "<input name='orgname' desc='The organization Name.(AS2 identifier)'/>";
        info += "<input name='email' desc='The Email Address' />";
        info += "<input name='sendurl' desc='The automated send url' />";
        info += "<input name='certpfx' desc='Path for personal certificate PFX file' />";
        info += "<input name='certpassword' desc='Personal Certificate password' />";
        info += "<input name='encryptioncertsubject' desc='The encryption cert subject' />";
        info += "<input name='publiccert' desc='The public certificate.' />";
        info += "<input name='asyncmdnurl' desc='URL where asynchronous MDNs should be posted' />";
        info += "<input name='recvurl' desc='The Receiving URL' />";
        info += "<input name='enablepublicprofile' desc='Enable public profile.' />";
        info += "<input name='publicprofilebanner' desc='The public welcome banner.' />";
        info += "<input name='smtpserver' desc='The SMTP server hostname or IP address.' />";
        info += "<input name='smtpuser' desc='The SMTP username.' />";
        info += "<input name='smtppassword' desc='The SMTP password.' />";
        info += "<input name='headername#' desc='The custom header name.' />";
        info += "<input name='headervalue#' desc='The custom header value.' />";
        info += "<input name='fwtype' desc='Firewall Type. none,tunnel,socks4,socks5,http' />";
        info += "<input name='fwhost' desc='Firewall host name' />";
        info += "<input name='fwport' desc='Firewall port' />";
        info += "<input name='fwuser' desc='Firewall user name' />";
        info += "<input name='fwpassword' desc='Firewall password' />";
        info += "<input name='isreliability' desc='Transfer reliability for as2 transofer' />";
        info += "<input name='allownonfipscompliantalgorithms' desc='Allows the application to use algorithms that are not FIPS compliant, such as MD5 and AES.' />";
        info += "<input name='extensionmap' desc='A set of name value pairs for content-types to match to a given extension (Ex: .ext=value,.ext=value,.ext=value).'  />";
        info += "<input name='receviedfilenameformat'  desc='Received file name format.'/>";
        info += "<input name='clientssidcode' desc='The client SSID code.'/>";
        info += "<input name='clientpassword' desc='The client password.'/>";
        info += "<input name='oftpserverport' desc='The port for incoming OFTP connections.'/>";
        info += "<input name='usesslincoming' desc='Require SSL for incoming connections.'/>";
        info += "<input name='sslservercert' desc='Path for ssl server certificate PFX file.'/>";
        info += "<input name='sslpublicert' desc='Path for ssl server public certificate file.'/>";
        info += "<input name='sslcertpassword' desc='SSL Server Certificate password.'/>";
        info += "<input name='authchallengepfx' desc='Certificate used for the OFTP authentication challenge.'/>";
        info += "<input name='authchallengepfxpassword' desc='Authentication challenge certificate password.'/>";
        info += "<input name='authchallengepubliccert' desc='Authentication challenge public certificate.'/>";
        info += "<input name='signpfx' desc='OFTP data verification certificate.'/>";
        info += "<input name='signpfxpassword' desc='Data signing certificate password.'/>";
        info += "<input name='signpubliccert' desc='Data signing public certificate.'/>";
        info += "<input name='rolloverdecryptionpfx' desc='OFTP rollover decryption certificate.'/>";
        info += "<input name='rolloverdecryptionpfxpassword' desc='Rollover decryption certificate password.'/>";
        info += "<input name='rolloverdecryptionpubliccert' desc='Rollover decryption public certificate.'/>";
        info += "<input name='verifycerts' desc='Enable certificate verification.'/>";
        info += "<input name='certtslfile' desc='Certificate TSL file.' />";
        info += "<input name='useplatformsecurityapi' desc='Use platform security api.' />";
        // The warning# output matches the name that Warning writes to.
        info += "<output name='warning#' desc='Any warning messages during an update'  />";
        info += "</rsb:info>";
        return info;
    }

    /// <summary>Sets configuration for the local organization</summary>
        public void Exec(RSBContext ctx)
        {
            try {
                // The datadir input is read only while dataDir is null or empty; once it holds a
                // value, later calls reuse it and ignore that input.
                if((dataDir == null) || (dataDir.Length == 0)) {
                    dataDir = ctx.MapPath(ctx.GetInput(Util.DATA_DIR));
                }

                UpdateInfo(dataDir, ctx);
            }
            catch(System.Exception ex)
            {
                // ex.ToString() puts the exception type, message and stack trace into the message
                // of the new exception, whose code becomes "a2p:SetSelf".
                throw Util.CreateException("SetSelf", ex.ToString());
            } 
            finally
            {
                // Runs on success and on failure, so an item is pushed even when the exception
                // above is thrown.
                ctx.PushItem();
            }


        }

    private void UpdateInfo(String dataDir, RSBContext ctx) {
      // qS receives this object as its constructor argument; the Fire* methods below have empty
      // bodies, so anything passed to them is dropped.
      AS2Connector32g.qS profileMgr = new AS2Connector32g.qS(this);

        // dH gets the resolved data directory and dj the profile name "self"; both run before any
        // property is written, and the same name is passed to dP at the end.
        profileMgr.dH(dataDir);
        profileMgr.dj(Util.PROFILE_SELF);

        String organization = ctx.GetInput(Ne.GB);
        // Organization and email are skipped when null or empty, so an empty input keeps the
        // stored value; most settings below are written whenever the input is not null, so an
        // empty string replaces the stored value.
        if(!(organization == null || organization.Length == 0)) {
        SetProperty(profileMgr, SelfOperationBase.ORGANIZATION, organization);
        }

        String email = ctx.GetInput(Ne.q);
        if (!(email == null || email.Length == 0))
        {
          SetProperty(profileMgr, SelfOperationBase.EMAIL, email);
        }

        // For example, an automated send url input of "" is written as "", while an orgname input
        // of "" leaves that property unchanged.
        SetProperty(profileMgr, SelfOperationBase.AUTOMATED_SEND_URL,
        ctx.GetInput(Ne.bhu));

        // Values read under Ne keys are stored under NN keys unchanged.
        SetProperty(profileMgr, NN.u, ctx.GetInput(Ne.bhv));
        SetProperty(profileMgr, NN.G, ctx.GetInput(Ne.bhw));
        SetProperty(profileMgr, NN.o, ctx.GetInput(Ne.bhx));
        SetProperty(profileMgr, SelfOperationBase.PUBLIC_CERT, ctx.GetInput(Ne.bhy));
        SetProperty(profileMgr, NN.C, ctx.GetInput(Ne.bhz));

        SetProperty(profileMgr, SelfOperationBase.RECEIVE_URL, ctx.GetInput(Ne.bhs));
        SetProperty(profileMgr, SelfOperationBase.ENABLE_PUBLIC_PROFILE, ctx.GetInput(Ne.bif));
        SetProperty(profileMgr, SelfOperationBase.PUBLIC_PROFILE_BANNER, ctx.GetInput(Ne.big)); 
        SetProperty(profileMgr, SelfOperationBase.SMTP_SERVER, ctx.GetInput(Ne.BC));
        SetProperty(profileMgr, SelfOperationBase.SMTP_USER, ctx.GetInput(Ne.BB));
        SetProperty(profileMgr, SelfOperationBase.SMTP_PASSWORD, ctx.GetInput(Ne.Bu));

        SetProperty(profileMgr, SelfOperationBase.IS_RELIABILITY, ctx.GetInput(Ne.BY));

        // The headername inputs set the count; index i reads the name and the value at the same
        // position, so a value is paired with its name by index only.
        int headerCount = ctx.GetInputCount("headername");
        for(int i = 0; i < headerCount; i++)
        {
        // An RSBException from either read abandons only the current pair and the loop moves on to
        // the next index; other exceptions escape to Exec.
        try
        {
            String headerName = ctx.GetInput("headername",i);
            String headerValue = ctx.GetInput("headervalue",i);
            // Pairs with a null or empty name are skipped and a null value is dropped by
            // SetProperty; for example name "X-Id" with value "7" is stored as HEADHERS_PREFIX +
            // "X-Id" = "7".
            if(!(headerName == null || headerName.Length == 0))
            {
                SetProperty(profileMgr, SelfOperationBase.HEADHERS_PREFIX + headerName, headerValue);
            }
        }
        catch(RSBException) {

        }
        }

        String fwType = ctx.GetInput(Ne.BG);
        // Firewall host, port, user, password and the proxy auth scheme are written only when a
        // firewall type is given; with no fwtype input their stored values are left untouched.
        if (!(fwType == null || fwType.Length == 0))
        {
          // Lower-casing makes the comparison case-insensitive; a value equal to one of the five
          // Ne constants becomes a digit from "0" to "4", and any other value is stored in its
          // lower-cased form.
          fwType = fwType.ToLower();
          if (Ne.WP.Equals(fwType))
          {
            fwType = "0";
          }
          else if (Ne.Wx.Equals(fwType))
          {
            fwType = "1";
          }
          else if (Ne.WM.Equals(fwType))
          {
            fwType = "2";
          }
          else if (Ne.We.Equals(fwType))
          {
            fwType = "3";
          }
          else if (Ne.WY.Equals(fwType))
          {
            fwType = "4";
          }
          SetProperty(profileMgr, SelfOperationBase.FIREWALL_TYPE, fwType);

          SetProperty(profileMgr, SelfOperationBase.FIREWALL_HOST, ctx.GetInput(Ne.Bo));
          SetProperty(profileMgr, SelfOperationBase.FIREWALL_PORT, ctx.GetInput(Ne.Bd));
          SetProperty(profileMgr, SelfOperationBase.FIREWALL_USER, ctx.GetInput(Ne.BI));
          SetProperty(profileMgr, SelfOperationBase.FIREWALL_PASSWORD, ctx.GetInput(Ne.BH));

          String proxyAuthScheme = ctx.GetInput(Ne.bia);
          // An empty scheme skips the mapping but is still written as "" below, while a null
          // scheme is dropped by SetProperty; non-empty values map to "0" to "4" the same way as
          // fwType.
          if (!(proxyAuthScheme == null || proxyAuthScheme.Length == 0))
          {
            proxyAuthScheme = proxyAuthScheme.ToLower();
            if (Ne.Wq.Equals(proxyAuthScheme))
            {
              proxyAuthScheme = "0";
            }
            else if (Ne.WF.Equals(proxyAuthScheme))
            {
              proxyAuthScheme = "1";
            }
            else if (Ne.WN.Equals(proxyAuthScheme))
            {
              proxyAuthScheme = "2";
            }
            else if (Ne.Wr.Equals(proxyAuthScheme))
            {
              proxyAuthScheme = "3";
            }
            else if (Ne.Wk.Equals(proxyAuthScheme))
            {
              proxyAuthScheme = "4";
            }
          }
          SetProperty(profileMgr, SelfOperationBase.PROXY_AUTH_SCHEME, proxyAuthScheme);
        }

        // These and the OFTP settings below are written whenever their inputs are not null,
        // whether or not a firewall type was given.
        SetProperty(profileMgr, SelfOperationBase.ALLOW_NON_FIPS_COMPLIANT_ALGORITHMS, ctx.GetInput(Ne.bib));
        SetProperty(profileMgr, SelfOperationBase.USE_PLATFORM_SECURITY_API, ctx.GetInput(Ne.bim));
        SetProperty(profileMgr, SelfOperationBase.EXTENSION_MAP, ctx.GetInput(Ne.bic));
        SetProperty(profileMgr, SelfOperationBase.SIGN_NERP_CREATOR, ctx.GetInput(Ne.bid));

        //OFTP
    SetProperty(profileMgr, SelfOperationBase.CLIENT_SSID_CODE, ctx.GetInput(Ne.Br));
    SetProperty(profileMgr, SelfOperationBase.CLIENT_PASSWORD, ctx.GetInput(Ne.Bq));
    SetProperty(profileMgr, SelfOperationBase.OFTP_SERVER_PORT, ctx.GetInput(Ne.BF));
    SetProperty(profileMgr, SelfOperationBase.OFTP_DECRPTION_CERT, ctx.GetInput(Ne.BN));
    SetProperty(profileMgr, SelfOperationBase.OFTP_DECRPTION_PASSWORD, ctx.GetInput(Ne.Bk));
    SetProperty(profileMgr, SelfOperationBase.OFTP_DECRPTION_PUBLIC_CERT, ctx.GetInput(Ne.Bl));
    SetProperty(profileMgr, SelfOperationBase.OFTP_USE_SSL_INCOMING, ctx.GetInput(Ne.BS));
    SetProperty(profileMgr, SelfOperationBase.OFTP_SSL_SERVER_CERT, ctx.GetInput(Ne.BV));
    SetProperty(profileMgr, SelfOperationBase.OFTP_SSL_CERT_PASSWORD, ctx.GetInput(Ne.BZ));
    // Only this path goes through SmartFixPath, so a relative SSL public certificate path is
    // resolved against dataDir; the other certificate paths are stored as given.
    SetProperty(profileMgr, SelfOperationBase.OFTP_SSL_PUBLIC_CERT, Util.SmartFixPath(dataDir, ctx.GetInput(Ne.uB)));
    SetProperty(profileMgr, SelfOperationBase.OFTP_AUTH_CHALLENGE_PFX, ctx.GetInput(Ne.uu));
    SetProperty(profileMgr, SelfOperationBase.OFTP_AUTH_CHALLENGE_PFX_PASSWORD, ctx.GetInput(Ne.uG));
    SetProperty(profileMgr, SelfOperationBase.OFTP_AUTH_CHALLENGE_PUBLIC_CERT, ctx.GetInput(Ne.ud));
    SetProperty(profileMgr, SelfOperationBase.OFTP_SIGN_PFX, ctx.GetInput(Ne.uI));
    SetProperty(profileMgr, SelfOperationBase.OFTP_SIGN_PFX_PASSWORD, ctx.GetInput(Ne.uH));
    SetProperty(profileMgr, SelfOperationBase.OFTP_SIGN_PUBLIC_CERT, ctx.GetInput(Ne.uT));
    SetProperty(profileMgr, SelfOperationBase.OFTP_RECEIPT_SIGN_PFX, ctx.GetInput(Ne.uj));
    SetProperty(profileMgr, SelfOperationBase.OFTP_RECEIPT_SIGN_PFX_PASSWORD, ctx.GetInput(Ne.uP));
    SetProperty(profileMgr, SelfOperationBase.OFTP_RECEIPT_SIGN_PUBLIC_CERT, ctx.GetInput(Ne.uM));
    SetProperty(profileMgr, SelfOperationBase.OFTP_ROLLOVER_DECRYPTION_PFX, ctx.GetInput(Ne.ue));
    SetProperty(profileMgr, SelfOperationBase.OFTP_ROLLOVER_DECRYPTION_PFX_PASSWORD, ctx.GetInput(Ne.ur));
    SetProperty(profileMgr, SelfOperationBase.OFTP_ROLLOVER_DECRYPTION_PUBLIC_CERT, ctx.GetInput(Ne.uq));

    SetProperty(profileMgr, SelfOperationBase.OFTP_VERIFY_CERTS, ctx.GetInput(Ne.bih));
    SetProperty(profileMgr, SelfOperationBase.OFTP_CERT_TSL_FILE, ctx.GetInput(Ne.bil));

    SetProperty(profileMgr, SelfOperationBase.OFTP_RECEIVED_FILENAME_FORMAT, ctx.GetInput(Ne.bik));

        // Reached only when every earlier step succeeded; an exception in any step skips dP and
        // propagates to Exec.
        profileMgr.dP(Util.PROFILE_SELF);
    }


    private void Warning(RSBContext ctx, String warning) {
        // Messages go to the repeating warning# output declared in Info.
        ctx.SetOutput("warning#",warning);
    }

    private void SetProperty(AS2Connector32g.qS profileMgr, String name, String value) {
        // A null value leaves the property untouched; an empty string is not filtered here and is
        // passed to ux.
        if(value == null) {
        return;
        }
        profileMgr.ux(name,value);
    }

    /// <summary>
    /// The Fire* handlers have empty bodies, so any error, partner, directory or property value
    /// they are called with is discarded.
    /// </summary>
    public void FireError(int i, String s) {
    }

    public void FirePartner(string s, string s1) {
    }

    public void FirePartnerDirectory(string s, string[] strings) {
    }

    public void FireProperty(string name, string value) {
    }
	}
}
