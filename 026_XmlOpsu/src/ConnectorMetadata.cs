/*
 * Holds the static vocabulary for connectors: XML-like fragments that declare the inputs a
 * connector accepts and the outputs it returns, plain name keys used to read those inputs, and
 * integer option codes. Each fragment gives an entry's name and description and, where set, a
 * default, allowed values or source; several fragments bundle more than one entry in a single
 * string. SslOutputs is the only field built from other fields at load time.
 */
using System;
namespace XmlOpsu {
public class ConnectorMetadata {
  /// <summary>
  /// The private constructor allows no instances; every member is static.
  /// </summary>
  private ConnectorMetadata() {}
  /// <summary>
  /// The fields are public and not readonly, so any code can replace these strings at run time.
  /// </summary>
  public static String SslNamespaceDef = "<ns prefix='ssl' name='http://www.northwind.example/ns?ssl/' />";
  public static String MetaNamespaceDef = "<ns prefix='meta' name='http://www.northwind.example/ns?meta/' />";
  public static String SslModeInput = "<input name=sslmode              desc='The SSL mode to use while connecting to your server.' default='NONE' values='NONE,IMPLICIT,EXPLICIT,AUTO' />";
  public static String TransferModeInput = "<input name=transfermode         desc='The mode to be used to transfer the file.' values='DEFAULT,ASCII,BINARY' default='DEFAULT'/>";
  /// <summary>
  /// Holds two input elements in one string; both are marked required, and the second is styled as
  /// a password.
  /// </summary>
  public static String AwsCredentialInputs = "<input name=accesskey           desc='The Amazon Web Services access key.' required=true source='aws_accesskey'/><input name=secretkey           desc='The Amazon Web Services secret key.' required=true source='aws_secretkey' style='password'/>";
  /// <summary>
  /// These input names end in '#'; HeaderNameKey and HeaderValueKey below hold the same names
  /// without it.
  /// </summary>
  public static String CustomHeaderInputs = "<input name=header:name#            desc='The name for each custom header to pass with the request.' /><input name=header:value#           desc='The value for each custom header to pass with the request.' />";
  public static String SslIssuerOutput = "<output name=ssl:issuer          desc='The issuer of the SSL certificate.' />";
  public static String SslSubjectOutput = "<output name=ssl:subject         desc='The subject of the SSL certificate.' />";
  /// <summary>
  /// Static field initializers run in textual order, so SslIssuerOutput and SslSubjectOutput must
  /// stay declared above this field; placed below it, they would still be null when this
  /// concatenation runs.
  /// </summary>
  public static String SslOutputs = NoMoreElementsException.ConcatStrings(SslIssuerOutput, SslSubjectOutput, "<output name=ssl:effectivedate    desc='A date before which the certificate is not valid.'/><output name=ssl:expirationdate   desc='A date after which the certificate is not valid.'/><output name=ssl:issuer           desc='The issuer of the SSL certificate.' /><output name=ssl:publickey        desc='The public key of the certificate.'/><output name=ssl:serialnum        desc='The serial number of the certificate encoded as a String.'/><output name=ssl:status#          desc='Shows the progress of the secure connection. Only returned if &apos;showsslstatus&apos; is TRUE.'/><output name=ssl:subject          desc='The subject of the SSL certificate.' />", 537, 545);
  public static String LogOutput = "<output name=log#                desc='The log for all the communication between the client and the server. Only returned if &apos;showlog&apos; is TRUE.'/>";
  public static String ErrorOutput = "<output name=error#              desc='List of any non-fatal errors encountered during the operation.'/>";
  public static String SslCertInput = "<input name=sslcert             desc='The SSL certificate to be accepted from the server. Any other certificate will be rejected. This can take the form of a full PEM certificate, the path to a file containing the certificate, the public key, the MD5 thunbprint or the SHA1 thumbprint. If not specified any valid certificate will be accepted.' def='TRUSTED'/>";
  public static String ShowSslStatusInput = "<input name=showsslstatus       desc='Whether to return the list of SSL status messages.' values='FALSE,TRUE' default='FALSE'/>";
  public static String ShowLogInput = "<input name=showlog             desc='Whether to return the list of log messages generated during the operation.' value='FALSE,TRUE' default='FALSE'/>";
  /// <summary>
  /// Equals the input name declared in SslCertInput.
  /// </summary>
  public static String SslCertName = "sslcert";
  public static String CharsetInput = "<input name='charset'           desc='The charset of exchange/transferred data.' default='UTF-8'/>";
  public static String LogFileInput = "<input name='logfile'           desc='The connector will log the exchange/transferred data to this file.'/>";
  public static String VerbosityInput = "<input name='verbosity'         desc='The detail level that the connector will use when logging the exchange/transferred data to the LogFile.'/>";
  /// <summary>
  /// TimeoutName below equals this input's name.
  /// </summary>
  public static String TimeoutInput = "<input name='timeout'           desc='Timeout, in seconds, for the operation to complete. Zero (0) means no timeout.' default='60' />";
  public static String InternalConfigInput = "<input name=internalconfig#     desc='Sets a configuration setting on component.'/>";
  /// <summary>
  /// Five firewall inputs; their name attributes equal FirewallTypeName, FirewallServerName,
  /// FirewallPortName, FirewallUserName and FirewallPasswordName below.
  /// </summary>
  public static String FirewallInputs = "<input name='firewall_server'   desc='IP Address or host name of the firewall.' source='firewall_host' /><input name='firewall_port'     desc='Port number of the firewall.' source='firewall_port' /><input name='firewall_user'     desc='User ID used to authenticate with the firewall.' source='firewall_user' /><input name='firewall_password' desc='Password used to authenticate with the firewall.' source='firewall_password' /><input name='firewall_type'     desc='The type of the firewall.' values='TUNNEL,SOCKS4,SOCKS5' source='firewall_type' default='TUNNEL'/>";
  /// <summary>
  /// The proxy inputs; each name equals one of the Proxy...Name constants below, e.g.
  /// proxy_authscheme is ProxyAuthSchemeName.
  /// </summary>
  public static String ProxyInputs = "<input name='proxy_server'      desc='IP Address or host name of the proxy server used for the request.' source='proxy_server' /><input name='proxy_auto'        desc='Whether or not Proxy should be detected from Windows system settings. This takes precedence over other proxy settings and is not available in Java.' source='proxy_auto' value='TRUE,FALSE' default='FALSE' /><input name='proxy_port'        desc='Port number of the proxy server.' source='proxy_port' /><input name='proxy_user'        desc='User ID used to authenticate with the proxy server.' source='proxy_user' /><input name='proxy_password'    desc='Password used to authenticate with the proxy server.' source='proxy_password' /><input name='proxy_authscheme'  desc='The proxy server's authentication scheme.'  values='BASIC, DIGEST, PROPRIETARY, NONE, NTLM' def='BASIC' /><input name='proxy_authtoken'   desc='The proxy authentication token.' /><input name='proxy_ssltype'     desc='The proxy server's SSL type.'  values='AUTO, ALWAYS, NEVER, TUNNEL' def='AUTO'/>";
  /// <summary>
  /// These keys repeat the name attributes from the fragments above, so a rename has to change both
  /// places.
  /// </summary>
  public static String FirewallTypeName = "firewall_type";
  public static String FirewallServerName = "firewall_server";
  public static String FirewallPortName = "firewall_port";
  public static String FirewallUserName = "firewall_user";
  public static String FirewallPasswordName = "firewall_password";
  public static String ProxyServerName = "proxy_server";
  public static String ProxyAutoName = "proxy_auto";
  public static String ProxyPortName = "proxy_port";
  public static String ProxyUserName = "proxy_user";
  public static String ProxyPasswordName = "proxy_password";
  public static String ProxySslTypeName = "proxy_ssltype";
  public static String ProxyAuthSchemeName = "proxy_authscheme";
  public static String ProxyAuthTokenName = "proxy_authtoken";
  public static String TimeoutName = "timeout";
  public static String TransferModeName = "transfermode";
  public static String HeaderNameKey = "header:name";
  public static String HeaderValueKey = "header:value";
  /// <summary>
  /// The internalconfig# input name without its '#'.
  /// </summary>
  public static String InternalConfigName = "internalconfig";
  /// <summary>
  /// Integer codes grouped by prefix, each group starting at 0. The firewall group is declared out
  /// of numeric order (0, 3, 2, 4, 1), so read these values by name, not by position.
  /// </summary>
  public static int SslModeOptionZero = 0;
  public static int SslModeOptionOne = 1;
  public static int SslModeOptionTwo = 2;
  public static int SslModeOptionThree = 3;
  public static int TransferOptionZero = 0;
  public static int TransferOptionOne = 1;
  public static int TransferOptionTwo = 2;
  public static int TransferOptionThree = 3;
  public static int FirewallOptionZero = 0;
  public static int FirewallOptionThree = 3;
  public static int FirewallOptionTwo = 2;
  public static int FirewallOptionFour = 4;
  public static int FirewallOptionOne = 1;
  public static int ProxyOptionZero = 0;
  public static int ProxyOptionOne = 1;
  public static int ProxyOptionTwo = 2;
  public static int ProxyOptionThree = 3;
  /// <summary>
  /// A fixed text constant that is not part of the input or output markup.
  /// </summary>
  public static string ProductBannerText = "Northwind Data Provider Engine - www.northwind.example";
}
}
