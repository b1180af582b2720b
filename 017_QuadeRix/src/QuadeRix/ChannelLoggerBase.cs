namespace QuadeRix
{
    /// <summary>
    /// The role a ProxyClient plays as one of FTP's connections; FTP holds its connections under
    /// this type and casts back to ProxyClient to use them.
    /// </summary>
    internal interface ChannelLoggerBase
    {
    }
}
