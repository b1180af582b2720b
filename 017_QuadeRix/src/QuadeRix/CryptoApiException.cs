/*
 * Turns CryptoAPI numeric error codes into exceptions that carry a readable message. The codes are
 * named as integer constants, and GetErrorMessage uses a switch to map each of them to a fixed
 * English sentence, falling back to a generic text for any other value. The single-argument
 * constructor calls GetErrorMessage first and then hands the code and the text to the
 * ConnectionException base. The two-argument constructor passes a caller-supplied message through
 * unchanged. The class is internal and sealed, so it is used only inside this assembly and cannot
 * be subclassed.
 */
namespace QuadeRix  {





    /* ------------------------------------------------------------*/

    /* Class definition                                            */
    /*                                                             */
    /* CryptoApiException Class                                    */
    /*                                                             */
    /* Contains exception codes and helper methods.                */
    /*                                                             */
    /*-------------------------------------------------------------*/
    internal sealed class CryptoApiException : ConnectionException {

        // Public constants

        // Constants representing error codes
        public  const int BadUid = -2146893823 ;  // Bad UID.
        /// <summary>
        /// The codes form one contiguous run of 33 values, from BadUid at -2146893823 up to
        /// BaseError at -2146893791, and each constant is exactly one greater than the one before
        /// it.
        /// </summary>
        public  const int BadHash = -2146893822 ;  // Bad hash.
        public  const int BadKey = -2146893821 ;  // Bad key.
        public  const int BadLength = -2146893820 ;  // Bad length.
        public  const int BadData = -2146893819 ;  // Bad data.
        public  const int InvalidSignature = -2146893818 ;  // Invalid signature.
        public  const int BadProviderVersion = -2146893817 ;  // Bad version of provider.
        public  const int InvalidAlgorithm = -2146893816 ;  // Invalid algorithm specified.
        public  const int InvalidFlags = -2146893815 ;  // Invalid flags specified.
        public  const int InvalidType = -2146893814 ;  // Invalid type specified.
        public  const int KeyInvalidState = -2146893813 ;  // Key not valid for use in specified state.
        public  const int HashInvalidState = -2146893812 ;  // Hash not valid for use in specified state.
        public  const int KeyNotFound = -2146893811 ;  // Key does not exist.
        public  const int InsufficientMemory = -2146893810 ;  // Insufficient memory available for the operation.
        public  const int ObjectExists = -2146893809 ;  // Object already exists.
        /// <summary>
        /// These are compile-time constants, so their values are copied into every use site. The
        /// switch in GetErrorMessage repeats each value as a literal rather than naming the
        /// constant, so if a value here changes without the matching case changing, that code's
        /// message falls through to the default text.
        /// </summary>
        public  const int AccessDenied = -2146893808 ;  // Access denied.
        public  const int ObjectNotFound = -2146893807 ;  // Object was not found.
        public  const int DataAlreadyEncrypted = -2146893806 ;  // Data already encrypted.
        public  const int InvalidProvider = -2146893805 ;  // Invalid provider specified.
        public  const int InvalidProviderType = -2146893804 ;  // Invalid provider type specified.
        public  const int ProviderKeyInvalid = -2146893803 ;  // Provider's public key is invalid.
        public  const int KeysetNotFound = -2146893802 ;  // Keyset does not exist
        public  const int ProviderTypeUndefined = -2146893801 ;  // Provider type not defined.
        public  const int ProviderTypeRegistrationInvalid = -2146893800 ;  // Provider type as registered is invalid.
        public  const int KeysetUndefined = -2146893799 ;  // The keyset is not defined.
        public  const int KeysetRegistrationInvalid = -2146893798 ;  // Keyset as registered is invalid.
        public  const int ProviderTypeMismatch = -2146893797 ;  // Provider type does not match registered value.
        public  const int SignatureFileCorrupt = -2146893796 ;  // The digital signature file is corrupt.
        public  const int ProviderDllInitFailed = -2146893795 ;  // Provider DLL failed to initialize correctly.
        public  const int ProviderDllNotFound = -2146893794 ;  // Provider DLL could not be found.
        public  const int KeysetParameterInvalid = -2146893793 ;  // The keyset parameter is invalid.
        public  const int InternalError = -2146893792 ;  // An internal error occurred.
        /// <summary>
        /// BaseError is the highest code in the run. A new code needs both a constant here and a
        /// case in GetErrorMessage, or GetErrorMessage will report it as unknown.
        /// </summary>
        public  const int BaseError = -2146893791 ;  // A base error occurred.



        // Public methods

        // Constructor
        public CryptoApiException ( int id , string message ) : base ( id , message   ) {
            // The id and message go to ConnectionException exactly as given, and nothing here
            // checks that the text belongs to the code, so a caller may pair any code with any
            // message. The single-argument overload below derives the message from the code
            // instead.
            return   ;
        } //CryptoApiException

        // Overload of constructor
        public CryptoApiException ( int id ) : base ( id , CryptoApiException.GetErrorMessage ( id )) {}


        // Returns the message for a CryptoAPI error code
        public static string GetErrorMessage ( int id ) {
            // GetErrorMessage is a static, stateless lookup on the exact value of id. Being static
            // lets the single-argument constructor call it inside its base initializer, where
            // instance members cannot yet be used. For example, GetErrorMessage(-2146893808)
            // matches the AccessDenied case and returns "Access denied.", so new
            // CryptoApiException(-2146893808) passes that code and that text to the base.
            System.IComparable comparable ;
            int num = id ;
            checked {
                // The cases run in descending order, from -2146893791 down to -2146893823. This
                // order has no effect on the result, because every label is a distinct constant,
                // and C# rejects a duplicate label at compile time.
                switch (num) {
                    // BaseError is the highest code; each following case is one lower.
                    case -2146893791: {
                            comparable = "A base error occurred." ;
                            break;
                        }
                    case -2146893792: {
                            comparable = "An internal error occurred." ;
                            break;
                        }
                    case -2146893793: {
                            comparable = "The keyset parameter is invalid." ;
                            break;
                        }
                    case -2146893794: {
                            comparable = "Provider DLL could not be found." ;
                            break;
                        }
                    case -2146893795: {
                            comparable = "Provider DLL failed to initialize correctly." ;
                            break;
                        }
                    case -2146893796: {
                            comparable = "The digital signature file is corrupt." ;
                            break;
                        }
                    case -2146893797: {
                            comparable = "Provider type does not match registered value." ;
                            break;
                        }
                    case -2146893798: {
                            comparable = "Keyset as registered is invalid." ;
                            break;
                        }
                    case -2146893799: {
                            comparable = "The keyset is not defined." ;
                            break;
                        }
                    case -2146893800: {
                            comparable = "Provider type as registered is invalid." ;
                            break;
                        }
                    case -2146893801: {
                            comparable = "Provider type not defined." ;
                            break;
                        }
                    case -2146893802: {
                            // Each message is returned verbatim and matches the trailing comment
                            // on its constant, so any caller that compares message text must use
                            // exactly this wording.
                            comparable = "Keyset does not exist";
                            break;
                        }
                    case -2146893803: {
                            comparable = "Provider's public key is invalid." ;
                            break;
                        }
                    case -2146893804: {
                            comparable = "Invalid provider type specified." ;
                            break;
                        }
                    case -2146893805: {
                            comparable = "Invalid provider specified." ;
                            break;
                        }
                    case -2146893806: {
                            comparable = "Data already encrypted." ;
                            break;
                        }
                    case -2146893807: {
                            comparable = "Object was not found." ;
                            break;
                        }
                    // This is the AccessDenied code, the value used in the worked example above.
                    case -2146893808: {
                            comparable = "Access denied." ;
                            break;
                        }
                    case -2146893809: {
                            comparable = "Object already exists." ;
                            break;
                        }
                    case -2146893810: {
                            comparable = "Insufficient memory available for the operation." ;
                            break;
                        }
                    case -2146893811: {
                            comparable = "Key does not exist." ;
                            break;
                        }
                    case -2146893812: {
                            comparable = "Hash not valid for use in specified state." ;
                            break;
                        }
                    case -2146893813: {
                            comparable = "Key not valid for use in specified state." ;
                            break;
                        }
                    case -2146893814: {
                            comparable = "Invalid type specified." ;
                            break;
                        }
                    case -2146893815: {
                            comparable = "Invalid flags specified." ;
                            break;
                        }
                    case -2146893816: {
                            comparable = "Invalid algorithm specified." ;
                            break;
                        }
                    case -2146893817: {
                            comparable = "Bad version of provider." ;
                            break;
                        }
                    case -2146893818: {
                            comparable = "Invalid signature." ;
                            break;
                        }
                    case -2146893819: {
                            comparable = "Bad data." ;
                            break;
                        }
                    case -2146893820: {
                            comparable = "Bad length." ;
                            break;
                        }
                    case -2146893821: {
                            comparable = "Bad key." ;
                            break;
                        }
                    case -2146893822: {
                            comparable = "Bad hash." ;
                            break;
                        }
                    // BadUid, the lowest code in the run, is the last explicit case.
                    case -2146893823: {
                            comparable = "Bad UID." ;
                            break;
                        }
                    // Any id not listed above lands here, including 0, positive values and
                    // -2146893790, one above BaseError. As a result, the method never returns null
                    // and never throws for an unknown code.
                    default: {
                            comparable = "Unknown CryptoAPI error." ;
                            break;
                        }
                }

            }
            // Every path through the switch assigns comparable one of the string literals above,
            // and ToString on a string returns that same text, so the result is exactly the chosen
            // message.
            return comparable.ToString();
        } //GetErrorMessage


    }
}
