/*
 * Holds one signer certificate object with a text label, and offers static helpers that pass
 * through to other calls: a date's year, a handle's public key algorithm, a chain-policy check, or
 * an X509Certificate's key algorithm.
 */
using System;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
namespace FenreNix {
/// <summary>
/// Label starts empty and Signer null; Pkcs7SignatureBuilder sets only Signer. The helpers never
/// use their trailing tag parameters, and CheckChainPolicy passes null when policy is not a string.
/// </summary>
internal sealed class CertificateEntry2 {internal string Label = "" ;internal ExtendedCertificateOrCertificate Signer = null ;public CertificateEntry2 () {}internal static int GetYear(ref System.DateTime date, short tag1, short tag2)
	{return date.Year;}internal static string GetPublicKeyAlgorithm(nint handle, char tag1, short tag2)
	{return nsoftware.Sys.Internal.Public.CertLib.GetPublicKeyAlgorithm(handle);}internal static bool CheckChainPolicy<T0>(T0 policy, nint chainContext, uint flags, int options, ref nsoftware.Sys.Internal.Public.CERT_CHAIN_POLICY_STATUS status, short tag1, char tag2) where T0 : class
	{return nsoftware.Sys.Internal.Public.SSLSockFilter.VerifyCertificateChainPolicy(policy as string, chainContext, flags, options, ref status);}internal static string GetCertKeyAlgorithm<T0>(T0 certificate, char tag1, int tag2) where T0 : System.Security.Cryptography.X509Certificates.X509Certificate
	{return certificate.GetKeyAlgorithm();}}}
