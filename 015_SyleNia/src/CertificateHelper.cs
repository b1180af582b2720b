/*
 * Static helpers that forward to certificate, SSL context and connection-string APIs; the generic
 * methods ignore their trailing parameters.
 */
using System.Data.Common;
using System.Security.Cryptography.X509Certificates;
using nsoftware.Sys.Internal.Public;
/// <summary>
/// IsDisabled always returns false.
/// </summary>
static class CertificateHelper{public static bool IsDisabled(){bool a=false;
return a;}
internal static string GetCertificateIssuer<T>(T a,short b,char c)
where T:X509Certificate{return a.Issuer;
}internal static int QueryConnectionInfo<T>(T a,ref SecPkgContext_ConnectionInfo b,int c,char d)
where T:SecHandle{return SSLSockFilter.QueryContextAttributes(a,ref b);
}internal static bool HasConnectionKey<T,S>(T a,S b,char c,int d)
where T:DbConnectionStringBuilder where S:class{return a.ContainsKey(b as string);
}}
