/*
 * Gathers OAuth, JWT, proxy and firewall settings for the HTTP operations, and supplies helpers
 * that write results back to a context. OAuthSettings.FromContext reads named inputs from an
 * RSBContext and routes each one through a setter. Each setter stores its value either in a
 * private field or in a slot of a shared request record, and every getter reads the same slot its
 * setter wrote. Core holds the input and output descriptor strings and turns response cookies and
 * headers into context outputs. OAuthMessages translates error texts and builds exceptions through
 * one static instance, and OAuthParameter is an immutable triple of name, value and encode flag.
 */
using System;
using System.Text;
using MelmeTro;
using HttpOpsl;
namespace HttpOpsl {
/// <summary>
/// Holds one request's authentication settings. Most string setters replace null with an empty
/// string (SetVersion uses "1.0"), so their getters do not return null. The option, log, SSL,
/// firewall, proxy and record setters store null as given.
/// </summary>
public class OAuthSettings
{
private string password;
private string scope;
private string callbackUrl;
private string tokenSecret;
private bool useJwt;
private string jwtIssuer;
private string jwtSubject;
private string jwtCertStore;
private string jwtCertSubject;
private string jwtSignatureAlgorithm;
private int jwtValidityTime;
/// <summary>
/// Signature method code: SetSignatureMethod sets 0 for HMAC-SHA1, 1 for RSA-SHA1 and 2 for
/// PLAINTEXT, and the constructor starts it at 0.
/// </summary>
private int signatureMethod;
/// <summary>
/// Extra request parameters. FromContext fills this from the param:* inputs plus an optional state
/// entry, and neither the constructor nor SetParameters leaves it null.
/// </summary>
private QuadeRix.ObjectTable parameters;
private string authorizationCode;
private string successMessage;
private string otherOptions;
private string refreshToken;
/// <summary>
/// The context these settings were read from; it is null until SetContext runs, which FromContext
/// does last.
/// </summary>
private MelmeTro.RSBContext context;
private string launchBrowserCommand;
private bool hideRequestFromLogFile;
/// <summary>
/// Set by setContentType and read by GetContentType; it starts empty, and its setter turns null
/// into an empty string.
/// </summary>
private string contentType;
private string requestMessage;
private int webServerTimeout;
private string firewallType;
private string firewallPort;
private string proxyServer;
private string proxyPort;
private string recordToFile;
/// <summary>
/// Shared record whose slots hold many of the settings under slot names that differ from the
/// settings, for instance the access token URL in Method and the client id in Cookies. Each getter
/// and setter pair uses the same slot.
/// </summary>
private QuadeRix.TextBuilder.RequestInfo request;
public void SetAccessTokenUrl(string value)
{
    if (value == null)
    {
        value = "";
    }
    this.request.Method = value;
}
public void SetRequestTokenUrl(string value)
{
    if (value == null)
    {
        value = "";
    }
    this.request.Url = value;
}
public void SetAuthorizeUrl(string value)
{
    if (value == null)
    {
        value = "";
    }
    this.request.ProtocolVersion = value;
}
public void SetVerifier(string value)
{
    if (value == null)
    {
        value = "";
    }
    this.request.Status = value;
}
public string GetVersion()
{
    return this.request.Reason;
}
/// <summary>
/// Null falls back to "1.0", the constructor's default, rather than to the empty string the other
/// setters use.
/// </summary>
public void SetVersion(string value)
{
    if (value == null)
    {
        value = "1.0";
    }
    this.request.Reason = value;
}
public void SetUser(string value)
{
    if (value == null)
    {
        value = "";
    }
    this.request.Referer = value;
}
public void SetPassword(string value)
{
    if (value == null)
    {
        value = "";
    }
    this.password = value;
}
public void SetScope(string value)
{
    if (value == null)
    {
        value = "";
    }
    this.scope = value;
}
public string GetClientId()
{
    return this.request.Cookies;
}
public void SetClientId(string value)
{
    if (value == null)
    {
        value = "";
    }
    this.request.Cookies = value;
}
public string GetClientSecret()
{
    return this.request.UserAgent;
}
public void SetClientSecret(string value)
{
    if (value == null)
    {
        value = "";
    }
    this.request.UserAgent = value;
}
public void SetLaunchBrowserCommand(string value)
{
    if (value == null)
    {
        value = "";
    }
    this.launchBrowserCommand = value;
}
public string GetCallbackUrl()
{
    return this.callbackUrl;
}
public void SetCallbackUrl(string value)
{
    if (value == null)
    {
        value = "";
    }
    this.callbackUrl = value;
}
public string GetToken()
{
    return this.request.Accept;
}
public void SetToken(string value)
{
    if (value == null)
    {
        value = "";
    }
    this.request.Accept = value;
}
public string GetTokenSecret()
{
    return this.tokenSecret;
}
public void SetTokenSecret(string value)
{
    if (value == null)
    {
        value = "";
    }
    this.tokenSecret = value;
}
public int GetSignatureMethod()
{
    return this.signatureMethod;
}
/// <summary>
/// Passes the value through FilterCriteria.ToUpperString and then picks a code: HMAC-SHA1 gives 0,
/// RSA-SHA1 gives 1 and PLAINTEXT gives 2. If none of the three checks passes, the current code
/// stays, so "md5" right after construction keeps 0.
/// </summary>
public void SetSignatureMethod(string value)
{
    if (value == null)
    {
        value = "";
    }
    // A null or empty value skips every check, which also keeps the earlier code.
    if (!OAuthValidator.IsNullOrEmpty(value))
    {
        value = FilterCriteria.ToUpperString<string>(value, 732, (char)767);
        if (CharsetComparer.y<string, string>(value, "HMAC-SHA1", (char)935, 996))
        {
            this.signatureMethod = 0;
        }
        else if (CharsetComparer.y<string, string>(value, "RSA-SHA1", (char)726, 661))
        {
            this.signatureMethod = 1;
        }
        else if (CharsetComparer.y<string, string>(value, "PLAINTEXT", (char)138, 201))
        {
            this.signatureMethod = 2;
        }
    }
}
public void SetGrantType(string value)
{
    if (value == null)
    {
        value = "";
    }
    this.request.Realm = value;
}
public string GetPostData()
{
    return this.request.Nonce;
}
public void SetPostData(string value)
{
    if (value == null)
    {
        value = "";
    }
    this.request.Nonce = value;
}
public QuadeRix.ObjectTable GetParameters()
{
    return this.parameters;
}
/// <summary>
/// Null is replaced by a fresh empty table, so the GetParameters().Set call in FromContext always
/// has a table to write to.
/// </summary>
public void SetParameters(QuadeRix.ObjectTable value)
{
    if (value == null)
    {
        value = new QuadeRix.ObjectTable();
    }
    this.parameters = value;
}
public string GetAuthorizationCode()
{
    return this.authorizationCode;
}
public void SetAuthorizationCode(string value)
{
    if (value == null)
    {
        value = "";
    }
    this.authorizationCode = value;
}
public void SetUseJwt(bool value)
{
    this.useJwt = value;
}
public void SetJwtIssuer(string value)
{
    if (value == null)
    {
        value = "";
    }
    this.jwtIssuer = value;
}
public void SetJwtSubject(string value)
{
    if (value == null)
    {
        value = "";
    }
    this.jwtSubject = value;
}
public void SetJwtAudience(string value)
{
    if (value == null)
    {
        value = "";
    }
    this.request.ContentEncoding = value;
}
public void SetJwtScope(string value)
{
    if (value == null)
    {
        value = "";
    }
    this.request.Charset = value;
}
/// <summary>
/// Stores "RS256" when the transformed value passes the check against "RSA-SHA256". Any other
/// value, including the empty string made from null, is stored exactly as
/// FilterCriteria.ToUpperString returned it.
/// </summary>
public void SetJwtSignatureAlgorithm(string value)
{
    if (value == null)
    {
        value = "";
    }
    value = FilterCriteria.ToUpperString<string>(value, 700, (char)671);
    if (CharsetComparer.y<string, string>(value, "RSA-SHA256", (char)1001, 938))
    {
        this.jwtSignatureAlgorithm = "RS256";
    }
    else
    {
        this.jwtSignatureAlgorithm = value;
    }
}
public void SetJwtValidityTime(int value)
{
    this.jwtValidityTime = value;
}
public void SetJwtCertStore(string value)
{
    if (value == null)
    {
        value = "";
    }
    this.jwtCertStore = value;
}
/// <summary>
/// Stores the raw code in request.Retries without any range check. SetJwtCertStoreType calls it
/// only with codes other than -1.
/// </summary>
public void SetJwtCertStoreTypeValue(int value)
{
    this.request.Retries = value;
}
/// <summary>
/// Looks up the store type code first, even for null. A null value then leaves the current code
/// unchanged (0 from the constructor). A non-null value whose lookup gives -1 throws an
/// OAuthContextException that names the value.
/// </summary>
public void SetJwtCertStoreType(string value)
{
    int storeType = OAuthValidator.GetCertificateStoreType(value);
    if (value != null)
    {
        if (storeType == -1)
        {
            throw OAuthMessages.CreateException("OAuthContextException", string.Concat("The OAuthJWTCertType value '", value, "' is invalid."));
        }
        this.SetJwtCertStoreTypeValue(storeType);
    }
}
public void SetJwtCertStorePassword(string value)
{
    if (value == null)
    {
        this.request.Proxy = "";
    }
    this.request.Proxy = value;
}
public void SetJwtCertSubject(string value)
{
    if (value == null)
    {
        value = "";
    }
    this.jwtCertSubject = value;
}
public string GetOtherOptions()
{
    return this.otherOptions;
}
/// <summary>
/// From here on, the setters store null as given, so after FromContext these getters can return
/// null for absent inputs.
/// </summary>
public void SetOtherOptions(string value)
{
    this.otherOptions = value;
}
public void SetRefreshToken(string value)
{
    this.refreshToken = value;
}
public string GetLogFile()
{
    return this.request.Salt;
}
public void SetLogFile(string value)
{
    this.request.Salt = value;
}
public string GetVerbosity()
{
    return this.request.Digest;
}
public void SetVerbosity(string value)
{
    this.request.Digest = value;
}
public void SetHideRequestFromLogFile(bool value)
{
    this.hideRequestFromLogFile = value;
}
public void SetWebServerTimeout(int value)
{
    this.webServerTimeout = value;
}
public string GetSslCert()
{
    return this.request.Prefix;
}
public void SetSslCert(string value)
{
    this.request.Prefix = value;
}
public string GetFirewallServer()
{
    return this.request.Suffix;
}
public void SetFirewallServer(string value)
{
    this.request.Suffix = value;
}
public string GetFirewallType()
{
    return this.firewallType;
}
public void SetFirewallType(string value)
{
    this.firewallType = value;
}
public string GetFirewallUser()
{
    return this.request.Note;
}
public void SetFirewallUser(string value)
{
    this.request.Note = value;
}
public string GetFirewallPassword()
{
    return this.request.Tag;
}
public void SetFirewallPassword(string value)
{
    this.request.Tag = value;
}
public string GetFirewallPort()
{
    return this.firewallPort;
}
public void SetFirewallPort(string value)
{
    this.firewallPort = value;
}
public string GetProxyAuto()
{
    return this.request.Alias;
}
public void SetProxyAuto(string value)
{
    this.request.Alias = value;
}
public string GetProxyAuthScheme()
{
    return this.request.Path;
}
public void SetProxyAuthScheme(string value)
{
    this.request.Path = value;
}
public string GetProxySslType()
{
    return this.request.Query;
}
public void SetProxySslType(string value)
{
    this.request.Query = value;
}
public string GetProxyServer()
{
    return this.proxyServer;
}
public void SetProxyServer(string value)
{
    this.proxyServer = value;
}
public string GetProxyUser()
{
    return this.request.Fragment;
}
public void SetProxyUser(string value)
{
    this.request.Fragment = value;
}
public string GetProxyPassword()
{
    return this.request.Session;
}
public void SetProxyPassword(string value)
{
    this.request.Session = value;
}
public string GetProxyPort()
{
    return this.proxyPort;
}
public void SetProxyPort(string value)
{
    this.proxyPort = value;
}
public string GetRecordToFile()
{
    return this.recordToFile;
}
public void SetRecordToFile(string value)
{
    this.recordToFile = value;
}
/// <summary>
/// Builds settings from the context's inputs in a fixed order, running each input through its
/// setter so that null inputs get that setter's default. If SetJwtCertStoreType throws, no settings
/// object is returned.
/// </summary>
public static OAuthSettings FromContext(MelmeTro.RSBContext ctx)
{
    OAuthSettings settings = new OAuthSettings();
    settings.SetAccessTokenUrl(ctx.GetInput("access_token_url"));
    settings.SetVerifier(ctx.GetInput("verifier"));
    settings.SetVersion(ctx.GetInput("version"));
    settings.SetUser(ctx.GetInput("user"));
    settings.SetPassword(ctx.GetInput("password"));
    settings.SetScope(ctx.GetInput("scope"));
    settings.SetClientId(ctx.GetInput("client_id"));
    settings.SetClientSecret(ctx.GetInput("client_secret"));
    settings.SetLaunchBrowserCommand(ctx.GetInput("launch_browser_cmd"));
    settings.SetCallbackUrl(ctx.GetInput("callback_url"));
    settings.SetToken(ctx.GetInput("token"));
    settings.SetTokenSecret(ctx.GetInput("token_secret"));
    settings.SetSignatureMethod(ctx.GetInput("sign_method"));
    settings.SetGrantType(ctx.GetInput("grant_type"));
    settings.SetPostData(ctx.GetInput("post_data"));
    // The parameters are set from the param:* attributes before state is added. Reversing the two
    // steps would let SetParameters replace the table and drop the state entry.
    settings.SetParameters(OAuthValidator.GetAttributeMap(ctx.GetInputItem(), "param:*"));
    // State is added only when the input is non-empty, so an empty state input adds no key.
    if (!OAuthValidator.IsNullOrEmpty(ctx.GetInput("state")))
    {
        settings.GetParameters().Set("state", ctx.GetInput("state"));
    }
    settings.SetAuthorizeUrl(ctx.GetInput("authorize_url"));
    settings.SetRequestTokenUrl(ctx.GetInput("request_token_url"));
    settings.SetOtherOptions(ctx.GetInput("other_options"));
    settings.SetRefreshToken(ctx.GetInput("refresh_token"));
    settings.SetLogFile(ctx.GetInput("logfile"));
    settings.SetVerbosity(ctx.GetInput("verbosity"));
    // The second arguments false, 3600 and 120 equal the constructor's starting values for the
    // hide-request flag, the JWT validity time and the web server timeout.
    settings.SetHideRequestFromLogFile(OAuthValidator.ParseBool(ctx.GetInput("hiderequestfromlogfile"), false));
    settings.SetUseJwt(OAuthValidator.ParseBool(ctx.GetInput("oauth_use_jwt"), false));
    settings.SetJwtIssuer(ctx.GetInput("jwt_issuer"));
    settings.SetJwtSubject(ctx.GetInput("jwt_subject"));
    settings.SetJwtAudience(ctx.GetInput("jwt_audience"));
    settings.SetJwtScope(ctx.GetInput("jwt_scope"));
    settings.SetJwtSignatureAlgorithm(ctx.GetInput("jwt_signature_algorithm"));
    settings.SetJwtCertStoreType(ctx.GetInput("jwt_cert_store_type"));
    settings.SetJwtCertStore(ctx.GetInput("jwt_cert_store"));
    settings.SetJwtCertStorePassword(ctx.GetInput("jwt_cert_store_password"));
    settings.SetJwtCertSubject(ctx.GetInput("jwt_cert_subject"));
    settings.SetJwtValidityTime(OAuthValidator.ParseInt(ctx.GetInput("jwt_validity_time"), 3600));
    settings.SetWebServerTimeout(OAuthValidator.ParseInt(ctx.GetInput("webservertimeout"), 120));
    settings.SetSslCert(ctx.GetInput("SSLCert"));
    settings.SetFirewallServer(ctx.GetInput("firewall_server"));
    settings.SetFirewallType(ctx.GetInput("firewall_type"));
    settings.SetFirewallUser(ctx.GetInput("firewall_user"));
    settings.SetFirewallPassword(ctx.GetInput("firewall_password"));
    settings.SetFirewallPort(ctx.GetInput("firewall_port"));
    settings.SetProxyAuto(ctx.GetInput("proxy_auto"));
    settings.SetProxyAuthScheme(ctx.GetInput("proxy_authscheme"));
    settings.SetProxySslType(ctx.GetInput("proxy_ssltype"));
    settings.SetProxyServer(ctx.GetInput("proxy_server"));
    settings.SetProxyUser(ctx.GetInput("proxy_user"));
    settings.SetProxyPassword(ctx.GetInput("proxy_password"));
    settings.SetProxyPort(ctx.GetInput("proxy_port"));
    settings.SetRecordToFile(ctx.GetInput("recordtofile"));
    // The context is stored last, after every input has been read from it.
    settings.SetContext(ctx);
    return settings;
}
/// <summary>FromContext under the name the HTTP operations call.</summary>
public static OAuthSettings getAuth(MelmeTro.RSBContext ctx) { return FromContext(ctx); }
/// <summary>The content type and body of the request to sign, as the post and put operations hand them.</summary>
public void setContentType(string value) { this.contentType = value ?? ""; }
public void setRequestMessage(string value) { this.requestMessage = value ?? ""; }
/// <summary>The content type and body of the request to sign, as AuthHeaderBuilder hands them to the signer.</summary>
public string GetContentType() { return this.contentType; }
public string GetRequestMessage() { return this.requestMessage; }
/// <summary>
/// Returns request.Payload only when it is a byte array; any other object, or no object, gives null
/// through the as cast.
/// </summary>
public byte[] GetPayload()
{
    return this.request.Payload as byte[];
}
public MelmeTro.RSBContext GetContext()
{
    return this.context;
}
public void SetContext(MelmeTro.RSBContext value)
{
    this.context = value;
}
/// <summary>
/// Seeds every setting so that getters return empty strings rather than null before FromContext
/// runs. Notable defaults are version "1.0", signature code 0, JWT validity 3600, web server
/// timeout 120 and request timeout -1. It also creates fresh tables for the parameters and for the
/// request's header, body and trailer slots.
/// </summary>
public OAuthSettings()
{
    this.request.Method = "";
    this.request.Url = "";
    this.request.ProtocolVersion = "";
    this.request.Status = "";
    this.request.Reason = "1.0";
    this.request.Referer = "";
    this.password = "";
    this.scope = "";
    this.request.Cookies = "";
    this.request.UserAgent = "";
    this.callbackUrl = "";
    this.request.Accept = "";
    this.tokenSecret = "";
    this.useJwt = false;
    this.jwtIssuer = "";
    this.jwtSubject = "";
    this.request.ContentEncoding = "";
    this.request.Charset = "";
    this.request.Retries = 0;
    this.jwtCertStore = "";
    this.request.Proxy = "";
    this.jwtCertSubject = "";
    this.jwtSignatureAlgorithm = "";
    this.jwtValidityTime = 3600;
    this.signatureMethod = 0;
    this.request.Realm = "";
    this.request.Nonce = "";
    this.parameters = new QuadeRix.ObjectTable();
    this.request.RequestHeaders = new QuadeRix.ObjectTable();
    this.request.ResponseHeaders = new QuadeRix.ObjectTable();
    this.request.Headers = new QuadeRix.ObjectTable();
    this.request.Body = new QuadeRix.ObjectTable();
    this.request.Trailers = new QuadeRix.ObjectTable();
    this.authorizationCode = "";
    // The success text is kept in a field, while the matching failure text is kept in
    // request.Boundary.
    this.successMessage = "OAuth Authorization Successful!";
    this.request.Boundary = "OAuth Authorization Failed!";
    this.otherOptions = "";
    this.refreshToken = "";
    this.request.Salt = "";
    this.request.Digest = "";
    this.request.Timeout = -1;
    this.launchBrowserCommand = "";
    this.hideRequestFromLogFile = false;
    this.contentType = "";
    this.requestMessage = "";
    this.webServerTimeout = 120;
    this.request.Prefix = "";
    this.request.Suffix = "";
    this.firewallType = "";
    this.request.Note = "";
    this.request.Tag = "";
    this.firewallPort = "";
    this.request.Alias = "";
    this.request.Path = "";
    this.request.Query = "";
    this.proxyServer = "";
    this.request.Fragment = "";
    this.request.Session = "";
    this.proxyPort = "";
    this.recordToFile = "";
    this.request.IsSecure = false;
}
}
}
namespace MelmeTro.HttpOps {
/// <summary>
/// Static helpers and descriptor strings for the HTTP operations; nothing here keeps per-call
/// state.
/// </summary>
internal sealed class Core
{
    /// <summary>
    /// Descriptor text for single inputs. COMMON repeats the same text inline rather than
    /// referencing these constants.
    /// </summary>
    public const string FOLLOWREDIRECTS= "<input name=followredirects  desc='Whether or not to follow HTTP redirects.' values='TRUE,FALSE' default='TRUE' />";
    public const string HTTPVERSION= "<input name=httpversion      desc='Version of the HTTP protocol to use.' values='1.0,1.1' default='1.1' />";
    public const string COOKIES= "<input name=cookie:*         desc='Any cookies to add to the request.' />";
    /// <summary>
    /// Declared before COMMON because static field initializers run in textual order. If it came
    /// later, COMMON would concatenate a null here and lose the output descriptors without any
    /// error.
    /// </summary>
    public static string OUTPUTS= "<output name=statuscode     desc='The HTTP status code returned from the request.' /><output name=content        desc='The content of the HTTP response.' /><output name=cookie:*       desc='The cookies returned with the response.' /><output name=allcookies     desc='All of the cookies from the response, returned as a single string.' /><output name=header:*       desc='The headers returned with the response.' />";
    public static string AUTH= "<input name=user            desc='The username to authenticate with if the authscheme parameter is set to something other than None.' /><input name=password        desc='The password to authenticate with if the authscheme parameter is set to something other than None.' /><input name=authscheme      desc='The authorization mechanism to use. Only relevant if user and password are provided. Valid values are BASIC, DIGEST, and NTLM. Defaults to BASIC.' values='BASIC,DIGEST,NTLM' default='BASIC' />";
    public static string OAUTH_INPUTS= "<input name='version' values='Disabled,1.0,2.0' default='Disabled' desc='The OAuth version. Use OAuth to authorize the request. Default is Disabled.'/><input name='token' desc='The request token for OAuth.'/><input name='token_secret' desc='The request token secret. OAuth 1.0 only.'/><input name='sign_method' values='HMAC-SHA1,PLAINTEXT' default='HMAC-SHA1' desc='The signature method used to calculate the signature for OAuth 1.0.' /><input name='client_id' desc='The client Id. OAuth 1.0 only.'/><input name='client_secret' desc='The client secret. OAuth 1.0 only.'/>";
    public static string PARAM= "<input name=paramname#  desc='The name for each parameter to pass with the request.'/><input name=paramvalue# desc='The value for each parameter to pass with the request.'/>";
    /// <summary>
    /// Joins the results of three HttpOptionNames calls, the literal common input and SSL output
    /// descriptors, and then OUTPUTS into one descriptor string.
    /// </summary>
    public static string COMMON= String.Concat(new string[] {
        HttpOptionNames.GetNamespace("http"),
        HttpOptionNames.GetNamespace("http", "header"),
        HttpOptionNames.y("http", "cookie"),
        "<ns prefix='ssl' name='http://www.melmetro.com/ns?ssl/' /><input name='timeout'           desc='The timeout, in seconds, for the operation to complete. Zero (0) means no timeout.' default='60' /><input name='proxy_server'      desc='The IP address or host name of the proxy server used for the request.' source='proxy_server' /><input name='proxy_auto'        desc='Whether or not the proxy should be detected from Windows system settings. This takes precedence over other proxy settings and is not available in Java.' source='proxy_auto' value='TRUE,FALSE' default='FALSE' /><input name='proxy_port'        desc='The port number of the proxy server.' source='proxy_port' /><input name='proxy_user'        desc='The user Id used to authenticate with the proxy server.' source='proxy_user' /><input name='proxy_password'    desc='The password used to authenticate with the proxy server.' source='proxy_password' /><input name='proxy_authscheme'  desc='The authentication scheme of the proxy server.'  values='BASIC, DIGEST, PROPRIETARY, NONE, NTLM' def='BASIC' /><input name='proxy_authtoken'   desc='The proxy authentication token.' /><input name='proxy_ssltype'     desc='The SSL type of the proxy server.'  values='AUTO, ALWAYS, NEVER, TUNNEL' def='AUTO'/><input name='firewall_server'   desc='The IP address or host name of the firewall.' source='firewall_host' /><input name='firewall_port'     desc='The port number of the firewall.' source='firewall_port' /><input name='firewall_user'     desc='The user Id used to authenticate with the firewall.' source='firewall_user' /><input name='firewall_password' desc='The password used to authenticate with the firewall.' source='firewall_password' /><input name='firewall_type'     desc='The type of the firewall.' values='NONE,TUNNEL,SOCKS4,SOCKS5' source='firewall_type' default='NONE'/><input name='kerberoskdc'       desc='The KDC setting of Kerberos, available when authscheme is Negotiate. '/><input name='kerberosrealm'     desc='The Realm setting of Kerberos, available when authscheme is Negotiate. '/><input name=internalconfig#     desc='Sets an internal configuration setting.'/><input name='charset'           desc='The charset of the exchanged/transferred data.' default='UTF-8'/><input name=httpversion      desc='Version of the HTTP protocol to use.' values='1.0,1.1' default='1.1' /><input name=cookie:*         desc='Any cookies to add to the request.' /><input name=followredirects  desc='Whether or not to follow HTTP redirects.' values='TRUE,FALSE' default='TRUE' /><input name=sslcert             desc='The SSL certificate to be accepted from the server. Any other certificate will be rejected. This can take the form of a full PEM certificate, the path to a file containing the certificate, the public key, the MD5 thumbprint, or the SHA-1 thumbprint. If not specified any valid certificate will be accepted.' def='TRUSTED'/><input name='sslclientcert'     desc='The name of the certificate store for the client certificate.' /><input name='sslclientcerttype' desc='The store type of the client certificate.' values='USER,MACHINE,PFXFILE,PFXBLOB,JKSFILE,JKSBLOB,PEMKEY_FILE,PEMKEY_BLOB,PUBLIC_KEY_FILE,PUBLIC_KEY_BLOB,SSHPUBLIC_KEY_BLOB,P7BFILE,P7BBLOB,SSHPUBLIC_KEY_FILE,PPKFILE,PPKBLOB,XMLFILE,XMLBLOB' /><input name='sslclientcertpassword' desc='The password of the client certificate.' /><input name='sslclientcertsubject' desc='The subject of the client certificate. Using an asterisk will find the first certificate in the store.' /><output name=ssl:issuer          desc='The issuer of the SSL certificate.' /><output name=ssl:subject         desc='The subject of the SSL certificate.' />",
        OUTPUTS});
    /// <summary>
    /// Keeps only '@', ASCII digits and ASCII letters and drops every other character. For example,
    /// "Set-Cookie_2" becomes "SetCookie2", a name with none of these characters becomes empty, and
    /// a null input throws when Length is read.
    /// </summary>
    private static string MakeValidAttributeName(string input)
    {
        string result= "";
        for (int i= 0; i < input.Length; i++)
        {
            char c= input[i];
            bool skip;
            if (c == '@')
            {
                skip= false;
            }
            else if (c >= '0' && c <= '9')
            {
                skip= false;
            }
            else if (c >= 'A' && c <= 'Z')
            {
                skip= false;
            }
            else
            {
                // Reached only for characters not matched above; of these, only 'a' to 'z' are
                // kept.
                skip= c < 'a' || c > 'z';
            }
            if (!skip)
            {
                // Builds the result by repeated concatenation, creating one new string per kept
                // character.
                result= string.Concat(result, c);
            }
        }
        return result;
    }
    /// <summary>
    /// Writes each cookie as a cookie: output under its cleaned name, adding a trailing # for
    /// cookies that hold an ArrayList of values. It also collects every pair into allcookies: a
    /// single a=1 and a list b=[x, y] give "a=1;b=x;b=y;", in the order KeyList returns.
    /// </summary>
    public static void PrintCookies(RSBContext ctx, QuadeRix.ObjectTable Cookies)
    {
        string allCookies= "";
        QuadeRix.ListCursor keys= Cookies.KeyList();
        while (keys.HasNext())
        {
            string name= (string)keys.Next();
            string value;
            if (Cookies.Get(name) is System.Collections.ArrayList)
            {
                System.Collections.ArrayList values= (System.Collections.ArrayList)Cookies.Get(name);
                for (int i= 0; i < values.Count; i++)
                {
                    value= (string)values[i];
                    ctx.SetOutput(string.Concat("cookie:", MakeValidAttributeName(name), "#"), value);
                    // The aggregate keeps the raw name rather than the cleaned one, so allcookies
                    // shows names exactly as received.
                    allCookies= string.Concat(new string[] { allCookies, name, "=", value, ";" });
                }
            }
            else
            {
                // A value that is not a string makes this cast throw InvalidCastException.
                value= (string)Cookies.Get(name);
                ctx.SetOutput(string.Concat("cookie:", MakeValidAttributeName(name)), value);
                allCookies= string.Concat(new string[] { allCookies, name, "=", value, ";" });
            }
        }
        // Written even for an empty table, which gives an empty allcookies output.
        ctx.SetOutput("allcookies", allCookies);
    }
    /// <summary>
    /// Names its outputs like PrintCookies, but under header: and without an aggregate. Two header
    /// names that clean to the same text write to the same output name.
    /// </summary>
    public static void PrintHeaders(RSBContext ctx, QuadeRix.ObjectTable Headers)
    {
        QuadeRix.ListCursor keys= Headers.KeyList();
        while (keys.HasNext())
        {
            string name= (string)keys.Next();
            string value;
            if (Headers.Get(name) is System.Collections.ArrayList)
            {
                System.Collections.ArrayList values= (System.Collections.ArrayList)Headers.Get(name);
                for (int i= 0; i < values.Count; i++)
                {
                    value= (string)values[i];
                    ctx.SetOutput(string.Concat("header:", MakeValidAttributeName(name), "#"), value);
                }
            }
            else
            {
                value= (string)Headers.Get(name);
                ctx.SetOutput(string.Concat("header:", MakeValidAttributeName(name)), value);
            }
        }
    }
    /// <summary>
    /// Encodes Input with the encoding returned by FastPacketBuffer.GetEncoding, passes the bytes
    /// to OAuthValidator.ComputeMd5, and returns OAuthValidator.ToBase64 of the result.
    /// </summary>
    public static string Hash(string Input)
    {
        string hash= OAuthValidator.ToBase64(OAuthValidator.ComputeMd5(FastPacketBuffer.GetEncoding((char)1005, 958).GetBytes(Input)));
        return hash;
    }
}
}
namespace HttpOpsl {
/// <summary>
/// Resource provider that maps English messages to Japanese and builds localized messages and
/// exceptions; callers reach it through the static Instance.
/// </summary>
public class OAuthMessages : ResourceProvider
{
private OAuthMessageHolder.MessageStore messages;
/// <summary>
/// Protected internal, so outside code goes through Instance. Each construction fills its own
/// translation table keyed by the English text.
/// </summary>
protected internal OAuthMessages()
{
    this.messages= new OAuthMessageHolder.MessageStore();
    this.messages.Translations= new QuadeRix.TypedTable<string, string>();
    this.messages.Translations.Put("Timeout. Please try again.", "タイムアウトしました。再度試してください。");
    this.messages.Translations.Put("The verifier property must be set before calling this method.", "このメソッドを呼び出す前にVerifierプロパティを設定する必要があります。");
    this.messages.Translations.Put("Unknown signature method.", "不明な署名方法。");
    this.messages.Translations.Put("Cryptographic packages not available, unable to compute HMAC.", "暗号パッケージは利用不可能です。HMACを計算できません。。");
    this.messages.Translations.Put("oauth signature must be specified.", "oauth_signatureを指定する必要があります。");
    this.messages.Translations.Put("Unable to set the oauth signature.", "oauth_signatureを設定できません。");
    this.messages.Translations.Put("No access token URL specified.", "アクセストークンURLは指定されていません。");
    this.messages.Translations.Put("No client Id specified in ClientId property.", "ClientIdプロパティにクライアントIDは指定されていません。");
    this.messages.Translations.Put("No client secret specified in ClientSecret property.", "ClientSecretプロパティにクライアントコードは指定されていません。");
    this.messages.Translations.Put("Invalid authorization grant type.", "無効な承認許可タイプ。");
    this.messages.Translations.Put("RefreshToken is required to refresh the access token.", "アクセストークンを更新するにはRefreshTokenが必要です。");
    this.messages.Translations.Put("No request token URL specified.", "リクエストトークンURLは指定されていません。");
    this.messages.Translations.Put("No authorization URL specified.", "承認URLは指定されていません。");
    this.messages.Translations.Put("No token specified in Token property.", "Tokenプロパティにトークンは指定されていません。");
    this.messages.Translations.Put("Invalid URL.", "無効なURL。");
    this.messages.Translations.Put("Invalid CallbackURL \'{0}\'. Protocol scheme must be specified.", "無効なCallbackURL \'{0}\'。プロトコルスキームを指定する必要があります。");
    this.messages.Translations.Put("Unknown JWT signature algorithm.", "不明なJWT署名アルゴリズム。");
    this.messages.Translations.Put("The OAuth JWT Issuer, OAuth JWT Scope, OAuth JWT Audience properties must be specified.", "OAuth JWT Issuer、OAuth JWT Scope、OAuth JWT Audienceプロパティを指定する必要があります。");
    this.messages.Translations.Put("The OAuth JWT Store Path, OAuth JWT Store Password, OAuth JWT Scope properties must be specified.", "OAuth JWT Store Path、OAuth JWT Store Password、OAuth JWT Scopeプロパティを指定する必要があります。");
    this.messages.Translations.Put("Invalid URL.", "無効なURL。");
    this.messages.Translations.Put("The RSA-SHA1 oauth signature must be specified.", "RSA-SHA1 oauth_signatureを指定する必要があります。");
    this.messages.Translations.Put("Unable to set the oauth signature.", "OAuth署名を設定できません。");
    this.messages.Translations.Put("No AuthorizationCode specified.", "No AuthorizationCode specified.");
}
/// <summary>
/// Returns the translation only when culture passes the check against ErrorFactory.JapaneseCulture
/// and the message has an entry. Otherwise the message comes back unchanged, so untranslated texts
/// pass through.
/// </summary>
public string Localize(string culture, string message)
{
    string result= message;
    if (CharsetComparer.y<string, string>(culture, ErrorFactory.JapaneseCulture, (char)259, 320))
    {
        // The as cast gives null for a missing key or a non-string entry, and that keeps the
        // original message.
        string translated= this.messages.Translations.Get(message) as string;
        if (translated != null)
        {
            result= translated;
        }
    }
    return result;
}
/// <summary>
/// Passes Instance to ErrorFactory; the as cast returns null when the result is not a string.
/// </summary>
public static string FormatMessage(string message, params object[] args)
{
    return ErrorFactory.GetLocalizedMessage(OAuthMessages.Instance, message, args) as string;
}
/// <summary>
/// The direct cast throws InvalidCastException if ErrorFactory returns anything other than an
/// RSBException.
/// </summary>
public static MelmeTro.RSBException CreateException(string code, string message, params object[] args)
{
    return (MelmeTro.RSBException)ErrorFactory.CreateException(OAuthMessages.Instance, code, message, args);
}
/// <summary>
/// Created once during type initialization, so all the static helpers share one translation table.
/// </summary>
public static OAuthMessages Instance= new OAuthMessages();
}
}
namespace HttpOpsl {
/// <summary>
/// Immutable name, value and encode flag. The parameterless and two-argument constructors chain to
/// the full one with shouldEncode set to true.
/// </summary>
public class OAuthParameter
{
private string name;
private string value;
/// <summary>
/// True unless the three-argument constructor is given false; callers read it through ShouldEncode.
/// </summary>
private bool shouldEncode;
public OAuthParameter() : this("", "", true)
{
}

public OAuthParameter(string name, string value) : this(name, value, true)
{
}

public OAuthParameter(string name, string value, bool shouldEncode)
{
    this.name= name;
    this.value= value;
    this.shouldEncode= shouldEncode;
}
public string GetName()
{
    return this.name;
}
public string GetValue()
{
    return this.value;
}
public bool ShouldEncode()
{
    return this.shouldEncode;
}
}
}
