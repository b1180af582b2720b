/*
 * Maps numeric error codes for crypto operations to readable text and carries them as an exception
 * derived from CodecException. Callers either pass a code with their own message, or pass only the
 * code and let GetErrorMessage pick the text. The named constants and the switch cases in
 * GetErrorMessage use the same literal values, so the two lists must be kept in step by hand.
 */
namespace FenreNix {
    using System;
    using System.Runtime.CompilerServices;
    using FenreNix;

    /// <summary>
    /// Sealed and internal, so it is thrown only from this assembly; its code and message both go
    /// straight to the CodecException constructor.
    /// </summary>
    internal sealed class CryptoApiException : CodecException
    {
        /// <summary>
        /// The 33 constants form one unbroken run that rises by exactly one per name, from
        /// BadUidError at -2146893823 up to BaseError at -2146893791.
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

        public const int KeyStateError = -2146893813;

        public const int HashStateError = -2146893812;

        public const int KeyNotFoundError = -2146893811;

        public const int OutOfMemoryError = -2146893810;

        public const int ObjectExistsError = -2146893809;

        public const int AccessDeniedError = -2146893808;

        /// <summary>
        /// Each value in this run sits one above the previous constant, so inserting a name in the
        /// middle would break the run and the matching switch case.
        /// </summary>
        public const int ObjectNotFoundError = -2146893807;

        public const int DataEncryptedError = -2146893806;

        public const int InvalidProviderError = -2146893805;

        public const int InvalidProviderTypeError = -2146893804;

        public const int ProviderPublicKeyInvalidError = -2146893803;

        public const int KeysetNotFoundError = -2146893802;

        public const int ProviderTypeUndefinedError = -2146893801;

        public const int ProviderTypeRegisteredInvalidError = -2146893800;

        public const int KeysetUndefinedError = -2146893799;

        public const int KeysetRegisteredInvalidError = -2146893798;

        public const int ProviderTypeMismatchError = -2146893797;

        public const int SignatureFileCorruptError = -2146893796;

        public const int ProviderInitFailedError = -2146893795;

        public const int ProviderDllNotFoundError = -2146893794;

        public const int KeysetParameterInvalidError = -2146893793;

        public const int InternalError = -2146893792;

        /// <summary>
        /// BaseError is the highest value in the run; any code above it falls to the default
        /// message in GetErrorMessage.
        /// </summary>
        public const int BaseError = -2146893791;

        /// <summary>
        /// The caller's message is used as given and is never checked against the code, so the two
        /// can disagree.
        /// </summary>
        public CryptoApiException(int code, string message) : base(code, message)
        {
        }

        /// <summary>
        /// GetErrorMessage runs before the base constructor, so even an unrecognised code arrives
        /// with a non-null fallback message.
        /// </summary>
        public CryptoApiException(int code) : base(code, GetErrorMessage(code))
        {
        }

        /// <summary>
        /// Static and pure, with no shared state, so it can be called without an instance, as the
        /// second constructor does during base initialisation.
        /// </summary>
        public static string GetErrorMessage(int code)
        {
            object message;
            // The code is copied into a local and only that copy is switched on; the parameter
            // itself is never changed.
            int value = code;
            // Each case label repeats one constant's literal. For example, -2146893808 matches
            // AccessDeniedError and yields "Access denied.", while 0 or 5 matches nothing and
            // reaches the default.
            switch (value)
            {
                case -2146893823:
                    message = "Bad UID.";
                    break;
                case -2146893822:
                    message = "Bad hash.";
                    break;
                case -2146893821:
                    message = "Bad key.";
                    break;
                case -2146893820:
                    message = "Bad length.";
                    break;
                case -2146893819:
                    message = "Bad data.";
                    break;
                case -2146893818:
                    message = "Invalid signature.";
                    break;
                case -2146893817:
                    message = "Bad version of provider.";
                    break;
                case -2146893816:
                    message = "Invalid algorithm specified.";
                    break;
                case -2146893815:
                    message = "Invalid flags specified.";
                    break;
                case -2146893814:
                    message = "Invalid type specified.";
                    break;
                case -2146893813:
                    message = "Key not valid for use in specified state.";
                    break;
                case -2146893812:
                    message = "Hash not valid for use in specified state.";
                    break;
                case -2146893811:
                    message = "Key does not exist.";
                    break;
                case -2146893810:
                    message = "Insufficient memory available for the operation.";
                    break;
                case -2146893809:
                    message = "Object already exists.";
                    break;
                case -2146893808:
                    message = "Access denied.";
                    break;
                case -2146893807:
                    message = "Object was not found.";
                    break;
                case -2146893806:
                    message = "Data already encrypted.";
                    break;
                case -2146893805:
                    message = "Invalid provider specified.";
                    break;
                case -2146893804:
                    message = "Invalid provider type specified.";
                    break;
                case -2146893803:
                    message = "Provider's public key is invalid.";
                    break;
                case -2146893802:
                    message = "Keyset does not exist";
                    break;
                case -2146893801:
                    message = "Provider type not defined.";
                    break;
                case -2146893800:
                    message = "Provider type as registered is invalid.";
                    break;
                case -2146893799:
                    message = "The keyset is not defined.";
                    break;
                case -2146893798:
                    message = "Keyset as registered is invalid.";
                    break;
                case -2146893797:
                    message = "Provider type does not match registered value.";
                    break;
                case -2146893796:
                    message = "The digital signature file is corrupt.";
                    break;
                case -2146893795:
                    message = "Provider DLL failed to initialize correctly.";
                    break;
                case -2146893794:
                    message = "Provider DLL could not be found.";
                    break;
                case -2146893793:
                    message = "The keyset parameter is invalid.";
                    break;
                case -2146893792:
                    message = "An internal error occurred.";
                    break;
                case -2146893791:
                    message = "A base error occurred.";
                    break;
                // Any value outside the 33 listed codes, including zero and positive numbers, ends
                // here, so the method never throws for an unknown code.
                default:
                    message = "Unknown CryptoAPI error.";
                    break;
            }

            // Every branch assigns a string literal, so the cast back from object always succeeds
            // and the result is never null.
            return message as string;
        }
    }
}
