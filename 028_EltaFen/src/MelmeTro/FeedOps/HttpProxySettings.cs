/*
 * Holds proxy values as strings, returned by ProcessProxyParamInput and later passed to
 * RestoreProxySettings.
 */
namespace MelmeTro.FeedOps
{
  public class HttpProxySettings
  {
    public string server;
    public string port;
    public string user;
    public string password;
    public string type;
    public string auto;
    public string auth;
    public string ssl;
	}
}
