/*
 * Parses a URI string once in the constructor and returns its parts through short accessors. A
 * private helper maps the scheme to a well-known port. The file also holds two static helpers that
 * act on an HttpWebRequest or an SSL handle only when their numeric arguments XOR to a fixed
 * value, plus a small Holder class.
 */
using System;
namespace shared30f
{
 class IQr {
 private Uri uri;
public IQr ( string address ) {
 // new Uri throws for a null, relative or malformed address, so every instance holds a parsed uri.
 this . uri = new Uri ( address );
}
public string l ( ) {
 string value = this . uri . LocalPath;
return value;
}

public string P ( ) {
 string value = this . uri . Query;
return value;
}
public string E ( ) {
 string value = this . uri . AbsolutePath;
return value;
}
public int M ( ) {
 int value = this . uri . Port;
return value;
}
/// <summary>
/// The scheme is compared case-insensitively, so "HTTPS" yields 443; unlisted schemes yield -1.
/// </summary>
private int GetDefaultPort ( ) {
 string scheme = this . q ( );
int port = ( -1 );
if ( StringComparer . OrdinalIgnoreCase . Equals ( scheme, "http" ) )
 {
 port = 80;
 } else
 if ( StringComparer . OrdinalIgnoreCase . Equals ( scheme, "https" ) )
 {
 port = 443;
 } else
 if ( StringComparer . OrdinalIgnoreCase . Equals ( scheme, "ftp" ) )
 {
 port = 21;
 } else
 if ( StringComparer . OrdinalIgnoreCase . Equals ( scheme, "ssh" ) )
 {
 port = 22;
 }
return port;
}
public string q ( ) {
 string value = this . uri . Scheme;
return value;
}
public bool w ( ) {
 bool value = YP . I < System . Uri > ( this . uri, 657, 743 );
return value;
}
internal static void D<T0>(T0 request, bool keepAlive, int key, short check)
where T0 : System . Net . HttpWebRequest {
 // KeepAlive is set only when key XOR check is 94, for example key 100 and check 58; otherwise the
 // request is untouched.
 if ( ( key ^ check ) - 94 == 0 )
 {
 request . KeepAlive = keepAlive;
 }
}
internal static int R<T0>(T0 handle, ref global :: nsoftware . Sys . Internal . Public . SecPkgContext_StreamSizes sizes, int code, char key)
where T0 : global :: nsoftware. Sys . Internal . Public . SecHandle {
 int result;
 // The context query runs only when key XOR code is 112; otherwise code itself is returned and
 // sizes is not written.
 if ( ( key ^ code ) - 112 == 0 )
 {
 result = nsoftware . Sys . Internal . Public . SSLSockFilter . QueryContextAttributes ( handle, ref sizes);
 }
 else
 {
 result = code;
 }
return result;
}
internal sealed class Holder {
 internal Am value;
 internal Holder ( ) {
 }
}
}
}
