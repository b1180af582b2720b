/*
 * Reads RSA private keys into key structures from two encodings: a fixed-layout binary blob copied
 * into unmanaged memory and a BER sequence. It also wraps a native cryptographic provider context
 * and its key handle, opens system certificate stores, and converts between tick counts and
 * millisecond offsets. Failures surface as SslChainException or CryptoException with a numeric
 * code and a message. Each of the four top-level classes runs AsnResolverElement.RegisterResolver
 * from its static constructor, so that registration happens before any member of the class is
 * first used.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
namespace SyleNia
    {
    
    internal sealed class EventQueue 
        {
        static  EventQueue ( ) 
            {
            AsnResolverElement. RegisterResolver ( ) ;
            }
        /// <summary>
        /// Reads the blob in stored byte order; the overload below can reverse each key field.
        /// </summary>
        internal static nsoftware.Sys.Internal.Public.KEYBLOB  ReadKeyBlob ( byte [] data , int length ) 
            {
            return ReadKeyBlob ( data , length , false );
            }
        /// <summary>
        /// Parses the blob as a BLOBHEADER, then an RSAPUBKEY, then seven key fields whose sizes
        /// come from bitlen. For bitlen 2048 the modulus and private exponent take 256 bytes each
        /// and the other five fields take 128 bytes each, so 1152 bytes follow the two headers. The
        /// caller's length must cover the headers plus these fields.
        /// </summary>
        internal static nsoftware.Sys.Internal.Public.KEYBLOB  ReadKeyBlob ( byte [] data , int length , bool reverse ) 
            {
            // The input is copied to an unmanaged buffer so the header structures can be read at
            // pointer offsets; the buffer is freed before returning.
            IntPtr  buffer = MelmeTroSerializer. AllocateUnmanaged ( length , 'ǘ' , 453 ) ;
            AsnElementBase. CopyBuffer ( data , 0 , buffer , length , 'ʕ' , 724 ) ;
            int offset = 0 ;
            nsoftware.Sys.Internal.Public.KEYBLOB  blob = new  nsoftware.Sys.Internal.Public.KEYBLOB ( ) ;
            blob. blobheader = (nsoftware.Sys.Internal.Public.BLOBHEADER) ExtendedHashtable. ReadStructure < Type > ( new IntPtr ( buffer. ToInt64 ( ) + offset ) , typeof ( nsoftware.Sys.Internal.Public.BLOBHEADER ) , 790 , 868 ) ;
            // Advances offset by the marshalled size of the header, so the RSAPUBKEY is read from
            // the bytes right after it.
            offset +=  CertificateCodec. GetMarshalSize < object > ( (object) blob. blobheader , 22 , 13 ) ;
            blob. rsapubkey = (nsoftware.Sys.Internal.Public.RSAPUBKEY) ExtendedHashtable. ReadStructure < Type > ( new IntPtr ( buffer. ToInt64 ( ) + offset ) , typeof ( nsoftware.Sys.Internal.Public.RSAPUBKEY ) , 521 , 635 ) ;
            offset +=  CertificateCodec. GetMarshalSize < object > ( (object) blob. rsapubkey , 132 , 159 ) ;
            // Any magic value other than this constant rejects the blob with code 280 before any
            // field is read.
            if ( blob. rsapubkey. magic != 843141970)
                {
                string message ;
                message = "The certificate could not be decoded: corrupt RSA key blob.";
                throw new SslChainException ( 280 , message ) ;
                }
            // Fields are read in a fixed order, and each call moves offset forward, so this order
            // must match the blob layout.
            ReadField ( buffer , ref offset  , ref blob. modulus , blob. rsapubkey. bitlen / 8, reverse ) ;
            ReadField ( buffer , ref offset  , ref blob. prime1 , blob. rsapubkey. bitlen / 16, reverse ) ;
            ReadField ( buffer , ref offset  , ref blob. prime2 , blob. rsapubkey. bitlen / 16, reverse ) ;
            ReadField ( buffer , ref offset  , ref blob. exponent1 , blob. rsapubkey. bitlen / 16, reverse ) ;
            ReadField ( buffer , ref offset  , ref blob. exponent2 , blob. rsapubkey. bitlen / 16, reverse ) ;
            ReadField ( buffer , ref offset  , ref blob. coefficient , blob. rsapubkey. bitlen / 16, reverse ) ;
            ReadField ( buffer , ref offset  , ref blob. privateExponent , blob. rsapubkey. bitlen / 8, reverse ) ;
            Marshal. FreeHGlobal ( buffer ) ;
            return blob ;
            }
        /// <summary>
        /// Copies size bytes at buffer plus offset into a new array and moves offset past them.
        /// When reverse is set, it flips the array's byte order.
        /// </summary>
        private static void ReadField ( IntPtr buffer , ref int offset , ref byte [] field , int size , bool reverse ) 
            {
            field = new byte [ size ];
            Md5HmacKey. CopyFromPointer ( new IntPtr ( buffer. ToInt64 ( ) + offset ) ,  field , 0 , size , 445 , 402 ) ;
            offset +=  size ;
            if ( reverse )
                StringBuilderWrapper. ReverseArrayRange < Array > (  field , 0 , size , '̆' , 825 ) ;
            }
        /// <summary>
        /// Reads a BER sequence by element index. Element 0 is read and discarded, and elements 1
        /// to 8 fill the key fields. The public exponent is read as a long value and cast to uint.
        /// Every other field stays a byte array.
        /// </summary>
        internal static nsoftware.Sys.Internal.Public.RsaKey  DecodeRsaKey ( byte [] data , bool reverse ) 
            {
            try
                {
                BerStream stream ;
                stream = new  BerStream ( data ) ;
                stream. ExtractContent ( ) ;
                stream. ReadBytes ( 0) ;
                nsoftware.Sys.Internal.Public.RsaKey  key ;
                key = new  nsoftware.Sys.Internal.Public.RsaKey ( ) ;
                key. modulus = stream. ReadBytes ( 1) ;
                key. publicExponent = (uint)stream. ReadLongValue ( 2) ;
                key. privateExponent = stream. ReadBytes ( 3) ;
                key. prime1 = stream. ReadBytes ( 4) ;
                key. prime2 = stream. ReadBytes ( 5) ;
                key. exponent1 = stream. ReadBytes ( 6) ;
                key. exponent2 = stream. ReadBytes ( 7) ;
                key. coefficient = stream. ReadBytes ( 8) ;
                // Only the byte-array fields are reversed; publicExponent is a number, so it has
                // no byte order to flip here.
                if ( reverse )
                    {
                    RelativeDistinguishedName.ReverseArray<Array>( key.modulus , 838, 784);
                    RelativeDistinguishedName.ReverseArray<Array>( key.privateExponent , 15, 89);
                    RelativeDistinguishedName.ReverseArray<Array>( key.prime1 , 858, 780);
                    RelativeDistinguishedName.ReverseArray<Array>( key.prime2 , 528, 582);
                    RelativeDistinguishedName.ReverseArray<Array>( key.exponent1 , 375, 289);
                    RelativeDistinguishedName.ReverseArray<Array>( key.exponent2 , 216, 142);
                    RelativeDistinguishedName.ReverseArray<Array>( key.coefficient , 434, 484);
                    }
                return key ;
                }
            catch ( SslChainException exception )
                {
                string message ;
                message = string.Format("The certificate could not be decoded: {0}." , (object) exception.GetDetail());
                throw new SslChainException ( 280 , message ) ;
                }
            }
        /// <summary>
        /// Returns the native store handle; a zero handle is turned into an SslChainException with
        /// code 271 and the last error text.
        /// </summary>
        internal static IntPtr  OpenSystemStore ( int flags , string storeName ) 
            {
            IntPtr  store = DeflateStreamBase. OpenCertStore <string>( 10, 0, IntPtr.Zero, flags, storeName, 246, 178);
            if ( WrapperCodec.PointersEqual ( store , IntPtr.Zero , 343 , 365 ) )
                {
                string message = DsaKeyBase. JoinStrings <string,string>( "Cannot open certificate store: ", CacheManager.GetLastErrorText( 748, 681), 360, 'Ŝ');
                throw new SslChainException ( 271 , message ) ;
                }
            return store ;
            }
        /// <summary>
        /// The tag arguments are ignored; the result is always the system window color.
        /// </summary>
        internal static Color  GetWindowColor ( int tag1 , char tag2 ) 
            {
            return SystemColors.Window ;
            }
        }
    
    /// <summary>
    /// Holds one native provider context and at most one key handle at a time. AcquireContext must
    /// succeed before the key methods are called, because they all pass the provider handle. A
    /// finalizer calls Release, so both handles are released on collection if Release was not
    /// already called.
    /// </summary>
    internal sealed class CryptoProvider 
        {
        /// <summary>
        /// Provider type values; AcquireContext always requests type 1, the value of ProvRsaFull.
        /// </summary>
        internal const uint ProvRsaFull = 1u;
        internal const uint ProvRsaSig = 2u;
        internal const uint ProvDss = 3u;
        internal const uint ProvFortezza = 4u;
        internal const uint ProvMsExchange = 5u;
        internal const uint ProvSsl = 6u;
        internal const uint ProvRsaSchannel = 12u;
        internal const uint ProvDssDh = 13u;
        internal const uint ProvEcEcdsaSig = 14u;
        internal const uint ProvEcEcnraSig = 15u;
        internal const uint ProvEcEcdsaFull = 16u;
        internal const uint ProvEcEcnraFull = 17u;
        internal const uint ProvDhSchannel = 18u;
        internal const uint ProvSpyrusLynks = 20u;
        internal const uint ProvRng = 21u;
        internal const uint ProvIntelSec = 22u;
        private IntPtr  keyHandle;
        private PathNode.Handle providerHandle;
        static  CryptoProvider ( ) 
            {
            AsnResolverElement. RegisterResolver ( ) ;
            }
        internal CryptoProvider ( ) 
            {
            providerHandle. Address = IntPtr.Zero;
            keyHandle = IntPtr.Zero;
            }
        ~CryptoProvider ( ) 
            {
            Release ( ) ;
            }
        internal IntPtr  GetProviderHandle ( ) 
            {
            return providerHandle. Address ;
            }
        internal IntPtr  GetKeyHandle ( ) 
            {
            return keyHandle ;
            }
        /// <summary>
        /// Releases the context before destroying the key. Each step sets its handle back to zero,
        /// so the fields never keep a released handle.
        /// </summary>
        internal void  Release ( ) 
            {
            ReleaseContext ( ) ;
            DestroyKey ( ) ;
            }
        private void  ReleaseContext ( ) 
            {
            if ( Transcoder. MatchChars ( providerHandle. Address , IntPtr.Zero , 'Œ' , 'Č' ) )
                {
                nsoftware.Sys.Internal.Public.WinSSL.CryptReleaseContext.Invoke ( providerHandle. Address , 0 ) ;
                providerHandle. Address = IntPtr.Zero;
                }
            }
        private void  DestroyKey ( ) 
            {
            if ( Transcoder. MatchChars ( keyHandle , IntPtr.Zero , 'ν' , 'ϣ' ) )
                {
                nsoftware.Sys.Internal.Public.WinSSL.CryptDestroyKey.Invoke ( keyHandle ) ;
                keyHandle = IntPtr.Zero;
                }
            }
        internal  void  AcquireContext ( string containerName ) 
            {
            AcquireContext ( containerName , (string)null, 0 ) ;
            }
        internal  void  AcquireContext ( string containerName , string providerName ) 
            {
            AcquireContext ( containerName , providerName , 0 ) ;
            }
        /// <summary>
        /// Drops any earlier context and key first, so one instance never holds two contexts. An
        /// empty container name is passed as null.
        /// </summary>
        internal  void  AcquireContext ( string containerName , string providerName , uint flags ) 
            {
            Release ( ) ;
            object message;
            if ( containerName != null && CharReader. GetStringLength <string> ( containerName, 871, '̦') == 0)
                {
                containerName = null;
                }
            uint providerType ;
            providerType = 1 ;
            if ( ! nsoftware.Sys.Internal.Public.WinSSL.CryptAcquireContext.Invoke ( ref providerHandle. Address , providerName , containerName , providerType , flags ))
                {
                // When flag bit 16 is set, a failed acquire is not reported and no retry is made.
                if ( ( flags & (uint)(16))!= (uint)(16) )
                    {
                    // Only this specific last-error code triggers a second attempt with bit 8
                    // added to the flags. Its failure message refers to creating a new keyset. Any
                    // other error throws code 221 with the formatted system error.
                    if ( SignerInfo.GetLastErrorCode(577, 'ɒ') == -2146893802)
                        {
                        if ( ! nsoftware.Sys.Internal.Public.WinSSL.CryptAcquireContext.Invoke ( ref providerHandle. Address , providerName , containerName , providerType , 8 | flags ) )
                            {
                            message = string.Format("Could not create new keyset: {0}" , CacheManager . GetLastErrorText( 684, 745));
                            throw new SslChainException ( 221 , (string)message ) ;
                            }
                        }
                    else
                        {
                        message = string.Format("Could not acquire CSP: {0}" ,  nsoftware.Sys.Internal.Public.NSSystem.FormatLastError ( ));
                        throw new SslChainException ( 221 , (string)message ) ;
                        }
                    }
                }
            }
        internal IntPtr  GetUserKey ( int keySpec ) 
            {
            if ( ! TryGetUserKey( keySpec ) )
                {
                throw new SslChainException ( 221 , "Cannot find user key." ) ;
                }
            return keyHandle ;
            }
        /// <summary>
        /// Destroys the current key before asking for the user key, so keyHandle never keeps an
        /// older key. Returns false rather than throwing when the native call fails.
        /// </summary>
        internal bool  TryGetUserKey ( int keySpec ) 
            {
            DestroyKey ( ) ;
            return nsoftware.Sys.Internal.Public.WinSSL.CryptGetUserKey.Invoke ( providerHandle. Address , keySpec , ref keyHandle ) ;
            }
        internal  void  GenerateKey ( int algorithmId , uint keySize ) 
            {
            GenerateKey ( algorithmId , keySize , 1 ) ;
            }
        /// <summary>
        /// Packs the key size into the high 16 bits and flags into the low bits. For example,
        /// keySize 2048 with flags 1 gives 134217729.
        /// </summary>
        internal  void  GenerateKey ( int algorithmId , uint keySize , int flags ) 
            {
            if ( ! nsoftware.Sys.Internal.Public.WinSSL.CryptGenKey.Invoke ( providerHandle. Address , algorithmId , (uint)( ( keySize << 16) | flags ) , ref keyHandle ) )
                {
                throw new SslChainException ( 222 , "Could not generate key." ) ;
                }
            }
        internal  void  ImportKey ( byte [] keyData ) 
            {
            ImportKey ( keyData , 1 ) ;
            }
        internal  void  ImportKey ( byte [] keyData , uint flags ) 
            {
            // No import key is supplied, and the last error code is carried into the
            // CryptoException.
            if ( ! nsoftware.Sys.Internal.Public.WinSSL.CryptImportKey.Invoke ( providerHandle. Address , keyData , keyData. Length , IntPtr.Zero , flags , ref keyHandle ) )
                {
                throw new CryptoException ( SignerInfo. GetLastErrorCode(442, 'Ʃ'), "Could not import key." ) ;
                }
            }
        internal static string  GetLocation < T0 >(T0 assembly , short tag1 , short tag2) 
           where T0 : Assembly
            {
            return assembly.Location ;
            }
        internal static decimal  ToDecimal ( int value , short tag1 , int tag2) 
            {
            return (decimal)value ;
            }
        /// <summary>
        /// Holds a single BitWriter reference and no behavior.
        /// </summary>
        internal sealed class TreeLink 
            {
            internal BitWriter Writer;
            }
        }
    
    internal sealed class ArrayUtil 
        {
        static  ArrayUtil ( ) 
            {
            AsnResolverElement. RegisterResolver ( ) ;
            }
        /// <summary>
        /// Converts the current UTC time from 100-nanosecond ticks to milliseconds. It first
        /// subtracts a fixed tick count, then divides by 10000 ticks per millisecond.
        /// </summary>
        internal static long  CurrentTimeMillis ( ) 
            {
            DateTime  now = BerStream.GetCurrentUtc('Ƕ', 454);
            return (TimeRecord.GetTicks(ref now, 'j', 91) - 621355968000000000L) / 10000L ;
            }
        internal static void  Copy ( Array source , int sourceIndex , Array destination , int destinationIndex , int length ) 
            {
            Cookie. CopyArray < Array , Array > ( source ,  sourceIndex ,  destination ,  destinationIndex ,  length , 656 , 759 ) ;
            }
        /// <summary>
        /// Replaces the listener's output writer; the tag arguments are ignored.
        /// </summary>
        internal static void  SetWriter < T0 , T1 >(T0 listener , T1 writer , char tag1 , short tag2)
            where T0 : TextWriterTraceListener
            where T1 : TextWriter
            {
            listener.Writer = writer;
            }
        }
    
    /// <summary>
    /// Converts between DateTime ticks and milliseconds counted from 1970-01-01, shifting between
    /// local time and UTC along the way.
    /// </summary>
    internal sealed class AttributeConverter 
        {
        private static long epochOffsetMillis;
        static  AttributeConverter ( ) 
            {
            AsnResolverElement. RegisterResolver ( ) ;
            DateTime  epoch;
            epoch = new  DateTime ( 1970 , 1 , 1 ) ;
            DateTime  minimum;
            minimum = new  DateTime ( 1 , 1 , 1 ) ;
            TimeSpan  offset;
            // The offset is the tick span from 0001-01-01 to 1970-01-01, computed once and stored
            // in milliseconds.
            offset = new  TimeSpan ( epoch.Ticks- minimum.Ticks);
            epochOffsetMillis = offset.Ticks / 10000L;
            }
        /// <summary>
        /// The DateTime built from ticks has unspecified kind, so ToLocalTime treats it as UTC and
        /// shifts it to local time. The integer division then drops any part below a millisecond.
        /// </summary>
        public static long  ToEpochMilliseconds ( long ticks ) 
            {
            DateTime  time;
            time = new  DateTime ( ticks);
            time = time.ToLocalTime ( );
            return TimeRecord.GetTicks(ref time, 'ɉ', 632)/ 10000L - epochOffsetMillis;
            }
        /// <summary>
        /// Reverses the conversion above. An input of 0 gives the ticks of 1970-01-01, which
        /// ToUniversalTime treats as local time and shifts by the local UTC offset.
        /// </summary>
        public static long  FromEpochMilliseconds ( long milliseconds ) 
            {
            DateTime  time;
            time = new  DateTime ( ( milliseconds+ epochOffsetMillis)* 10000L);
            time = time.ToUniversalTime ( );
            return TimeRecord.GetTicks(ref time, 'Ő', 353) ;
            }
        }
    }
