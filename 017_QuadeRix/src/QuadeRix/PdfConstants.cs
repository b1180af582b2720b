/*
 * Shared numeric codes and PDF syntax tokens: error codes that equal the numbers FormFiller passes
 * to ConnectionException, object type and flag codes, and the keywords and markers of the PDF file
 * format.
 */
namespace QuadeRix
{
    internal sealed class PdfConstants
    {
        public const int ErrorBusy = 3000;

        public const int ErrorInvalidState = 3001;

        public const int ErrorIo = 3002;

        public const int ErrorWrite = 3003;

        public const int ErrorMissingFields = 3004;

        public const int ErrorUnknown = 3005;

        public const int TypeNull = 0;

        public const int TypeBoolean = 1;

        public const int TypeNumber = 2;

        /// <summary>
        /// FormFiller keeps an existing V as the default, or updates it in place, only when its
        /// type is this one.
        /// </summary>
        public const int TypeString = 3;

        public const int FlagNone = 0;

        public const int FlagInvert = 1;

        public const int FlagMulti = 2;

        public const int FlagSet = 3;

        /// <summary>
        /// The six characters PDF treats as whitespace. WhitespaceBytes holds the same set as an
        /// array in a different order.
        /// </summary>
        public const string WhitespaceChars = "\t\n\f\r \0";

        public const string ObjectKeyword = "obj";

        public const string EndObjectKeyword = "endobj";

        public const string StreamKeyword = "stream";

        public const string EndStreamKeyword = "endstream";

        public const char CommentChar = '%';

        public const string HeaderMarker = "%PDF-";

        public const string EofMarker = "%%EOF";

        public const string XrefKeyword = "xref";

        public const string TrailerKeyword = "trailer";

        public const string InUseFlag = "n";

        public const string FreeFlag = "f";

        public const string StartXrefKeyword = "startxref";

        public const string FlateFilterName = "FlateDecode";

        public const string XrefStreamKeyword = "XRefStm";

        public static char[] WhitespaceBytes = new char[] { '\0', '\t', '\n', '\f', '\r', ' ' };
    }
}
