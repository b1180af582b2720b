/*
 * Defines an exception for CryptoAPI failures that carries a numeric error code and a message,
 * with named constants for 33 codes and a lookup that turns a code into readable text. The
 * single-argument constructor fills in the message from that lookup, while the two-argument one
 * keeps the caller's text. The code and message are handed to the ArchiveException base, and this
 * class keeps no fields of its own. Two small generic helpers also live here: one opens a web
 * response's body stream, and the other reports whether a regex group matched.
 */
using System.IO;
using System.Net;
using System.Text.RegularExpressions;

namespace EltaFen {
    internal sealed class CryptoApiException : ArchiveException {
        /// <summary>
        /// The codes run consecutively, each one greater than the last, from BadUidError here to
        /// BaseError. GetMessage keys on the same literal values, so changing a constant means
        /// changing its switch arm too.
        /// </summary>
        public const int BadUidError = -2146893823;
        public const int BadHashError = -2146893822;
        public const int BadKeyError = -2146893821;
        public const int BadLengthError = -2146893820;
        public const int BadDataError = -2146893819;
        public const int InvalidSignatureError = -2146893818;
        public const int BadProviderVersionError = -2146893817;
        public const int InvalidAlgorithmError = -2146893816;
        public const int InvalidFlagsError = -2146893815;
        public const int InvalidTypeError = -2146893814;
        public const int KeyNotValidForStateError = -2146893813;
        public const int HashNotValidForStateError = -2146893812;
        public const int KeyDoesNotExistError = -2146893811;
        public const int InsufficientMemoryError = -2146893810;
        public const int ObjectAlreadyExistsError = -2146893809;
        public const int AccessDeniedError = -2146893808;
        public const int ObjectNotFoundError = -2146893807;
        public const int DataAlreadyEncryptedError = -2146893806;
        public const int InvalidProviderError = -2146893805;
        public const int InvalidProviderTypeError = -2146893804;
        public const int ProviderPublicKeyInvalidError = -2146893803;
        public const int KeysetDoesNotExistError = -2146893802;
        public const int ProviderTypeNotDefinedError = -2146893801;
        public const int ProviderTypeRegisteredInvalidError = -2146893800;
        public const int KeysetNotDefinedError = -2146893799;
        public const int KeysetRegisteredInvalidError = -2146893798;
        public const int ProviderTypeMismatchError = -2146893797;
        public const int SignatureFileCorruptError = -2146893796;
        public const int ProviderDllInitFailedError = -2146893795;
        public const int ProviderDllNotFoundError = -2146893794;
        public const int KeysetParameterInvalidError = -2146893793;
        public const int InternalError = -2146893792;
        public const int BaseError = -2146893791;

        /// <summary>
        /// Passes the caller's text through unchanged, so the message need not match what
        /// GetMessage would give for the code.
        /// </summary>
        public CryptoApiException(int number, string msg) : base(number, msg) { }
        /// <summary>
        /// The text is looked up before the base constructor runs. For example, new
        /// CryptoApiException(BadKeyError) gets "Bad key.", while a code outside the table gets
        /// "Unknown CryptoAPI error.".
        /// </summary>
        public CryptoApiException(int number) : base(number, GetMessage(number)) { }

        /// <summary>
        /// Matches literal values rather than the constants above. Any number not listed, including
        /// zero or a positive value, falls to the default arm, so the method never throws and never
        /// returns null.
        /// </summary>
        public static string GetMessage(int number) => number switch
        {
            -2146893823 => "Bad UID.",
            -2146893822 => "Bad hash.",
            -2146893821 => "Bad key.",
            -2146893820 => "Bad length.",
            -2146893819 => "Bad data.",
            -2146893818 => "Invalid signature.",
            -2146893817 => "Bad version of provider.",
            -2146893816 => "Invalid algorithm specified.",
            -2146893815 => "Invalid flags specified.",
            -2146893814 => "Invalid type specified.",
            -2146893813 => "Key not valid for use in specified state.",
            -2146893812 => "Hash not valid for use in specified state.",
            -2146893811 => "Key does not exist.",
            -2146893810 => "Insufficient memory available for the operation.",
            -2146893809 => "Object already exists.",
            -2146893808 => "Access denied.",
            -2146893807 => "Object was not found.",
            -2146893806 => "Data already encrypted.",
            -2146893805 => "Invalid provider specified.",
            -2146893804 => "Invalid provider type specified.",
            -2146893803 => "Provider's public key is invalid.",
            -2146893802 => "Keyset does not exist",
            -2146893801 => "Provider type not defined.",
            -2146893800 => "Provider type as registered is invalid.",
            -2146893799 => "The keyset is not defined.",
            -2146893798 => "Keyset as registered is invalid.",
            -2146893797 => "Provider type does not match registered value.",
            -2146893796 => "The digital signature file is corrupt.",
            -2146893795 => "Provider DLL failed to initialize correctly.",
            -2146893794 => "Provider DLL could not be found.",
            -2146893793 => "The keyset parameter is invalid.",
            -2146893792 => "An internal error occurred.",
            -2146893791 => "A base error occurred.",
            _ => "Unknown CryptoAPI error."
        };

        /// <summary>
        /// Returns the stream from GetResponseStream as is, with no wrapping or buffering, so
        /// disposing it is left to the caller.
        /// </summary>
        internal static Stream OpenResponseStream<T0>(T0 webr, char d, char e) where T0 : WebResponse {
            Stream response = webr.GetResponseStream();
            return response;
        }

        /// <summary>
        /// Group.Success is true only when the group took part in the match. An optional group that
        /// did not take part has an empty Value, so check this before reading it.
        /// </summary>
        internal static bool IsGroupSuccessful<T0>(T0 group, char d, char e) where T0 : Group {
            bool success = group.Success;
            return success;
        }
    }
}
