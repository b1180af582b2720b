/*
 * Maps certificate file kinds to numeric type codes and display names, asks KeyStoreClient to
 * generate a certificate, and narrows file listings to certificate files. GetCertificateType
 * supplies the type code that GenerateCertificate writes. CertificateFileFilter plugs into
 * listings as an ICutoffChecker that keeps files by kind.
 */
using System.Management;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;

namespace QuadeRix
{
    public class CertificateHelper
    {
        /// <summary>
        /// Host value written into every generated certificate record.
        /// </summary>
        public const string AnyHost = "*";
        public const string TrustedType = "TRUSTED";

        /// <summary>The certificate is in the PFX format.</summary>
        public const int PfxType = 2;
        /// <summary>The certificate is in PEM format.</summary>
        public const int PemType = 6;
        /// <summary>The certificate is a public key with .crt, .cer and .der extensions.</summary>
        public const int PublicType = 8;
        /// <summary>The certificate is in .p7b format.</summary>
        public const int P7bType = 11;

        /// <summary>
        /// GetCertType
        /// </summary>
        /// <param name="fname">file name</param>
        public static int GetCertificateType(string fname)
        {
            object type;
            // The value is compared as a whole against each extension, ignoring case. For example,
            // .P12 gives 2 and .der gives 8, while anything unmatched, including an empty value,
            // falls back to PEM (6).
            var ext = FileUtils.ToStringOrEmpty(fname);
            if (TextCodec.EqualsIgnoreCase(ext as string, ".pfx") || TextCodec.EqualsIgnoreCase(ext as string, ".p12"))
            {
                type = 2;
            }
            else if (TextCodec.EqualsIgnoreCase(ext as string, ".crt") || TextCodec.EqualsIgnoreCase(ext as string, ".cer") || TextCodec.EqualsIgnoreCase(ext as string, ".der"))
            {
                type = 8;
            }
            else if (TextCodec.EqualsIgnoreCase(ext as string, ".p7b"))
            {
                type = 11;
            }
            else if (TextCodec.EqualsIgnoreCase(ext as string, ".pem"))
            {
                type = 6;
            }
            else
            {
                type = 6;
            }
            return (int)type;
        }

        /// <summary>
        /// Reverses the type codes: 2, 8, 6 and 11 give PFX, Public, PEM and P7B, and every other
        /// number gives Unknown.
        /// </summary>
        public static string GetCertificateTypeName(int b)
        {
            object r;
            if ((b as int? == 2))
            {
                r = "PFX";
            }
            else if ((b as int? == 8))
            {
                r = "Public";
            }
            else if ((b as int? == 6))
            {
                r = "PEM";
            }
            else if ((b as int? == 11))
            {
                r = "P7B";
            }
            else
            {
                r = "Unknown";
            }
            return r as string;
        }

        /// <summary>
        /// Writes a record with the type code derived from fname, the given subject and AnyHost.
        /// Returns an empty string when the CertIsGenerated entry parses as true, otherwise
        /// whatever ReadKeyComparableAlt returns. A missing or unparsable entry counts as false.
        /// </summary>
        public static string GenerateCertificate(string fname, string subject)
        {
            var gen = new KeyStoreClient();

            gen.WriteRecord(GetCertificateType(fname), fname, subject, AnyHost);
            var result = FileUtils.ParseBool(gen.ReadEntryEnumerable("CertIsGenerated"), false) ? "" : gen.ReadKeyComparableAlt();
            return result as string;
        }

        /// <summary>
        /// regular expression for fingerprint.
        /// </summary>
        public static Regex MacAddressPattern = new Regex(@"(\w{2}:){15}\w{2}", RegexOptions.Compiled);

        /// <summary>
        /// IsBeforeCutoff returns true when the file value matches an extension of the chosen kind,
        /// so a listing keeps only those files.
        /// </summary>
        public class CertificateFileFilter : ICutoffChecker
        {
            private static string[] PublicExtensions = new string[] { ".crt", ".cer", ".der", ".p7b", ".pem" };
            /// <summary>
            /// .pem is in both lists, so PEM files pass for the Public, Private and All kinds.
            /// </summary>
            private static string[] PrivateExtensions = new string[] { ".pfx", ".p12", ".pem" };

            private CertificateFilterKind filterKind;

            public CertificateFileFilter(CertificateFilterKind kind)
            {
                this.filterKind = kind;
            }

            public bool IsBeforeCutoff(FileInfoWrapper a, string path)
            {
                var file = FileUtils.ToStringOrEmpty(path);

                if (this.filterKind == CertificateFilterKind.All && (this.HasExtension(PrivateExtensions, file as string) || this.HasExtension(PublicExtensions, file as string))) return true;
                if (this.filterKind == CertificateFilterKind.Public && this.HasExtension(PublicExtensions, file as string)) return true;
                if (this.filterKind == CertificateFilterKind.Private && this.HasExtension(PrivateExtensions, file as string)) return true;

                return false;
            }

            /// <summary>
            /// Compares f as a whole to each entry, ignoring case, and stops at the first match.
            /// </summary>
            private bool HasExtension(string[] exts, string f)
            {
                foreach (string ext in exts)
                {
                    if (TextCodec.EqualsIgnoreCase(ext, f))
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// All accepts a match from either extension list.
        /// </summary>
        public enum CertificateFilterKind
        {
            All,
            Private,
            Public
        }
    }
}
