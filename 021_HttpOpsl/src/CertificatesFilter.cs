/*
 * Splits a property-style path into segments and hands them out one at a time: SetPath runs Parse
 * and rewinds the cursor, then callers loop on HasNext and Next until Next returns null. IsPath is
 * a separate static check that decides whether a string looks like such a path at all. The parsed
 * list lives in the KeyMaterial of the KeyHolder held in segments, and index is the cursor into
 * it, so the two must be reset together.
 */
namespace HttpOpsl
{
    internal sealed class CertificatesFilter 
    {
        private int index;
        private XxteaAlgorithm.KeyHolder segments;

        /// <summary>
        /// Replaces any earlier list and rewinds the cursor, so a position from a previous path
        /// cannot carry over; an empty path yields an empty list, making HasNext false at once.
        /// </summary>
        public void SetPath( string path )
        {
            this.segments.KeyMaterial = Parse( path );
            this.index = 0;
        }

        public string Next( )
        {
            string result;
            if( segments.KeyMaterial == null || !HasNext() )
            {
                result = null;
            }
            else
            {
                // Post-increment returns the current segment and advances, so after the last
                // segment HasNext turns false and later calls return null.
                result = (string)segments.KeyMaterial.GetItem( this.index++ );
            }

            return result;
        }

        public bool HasNext( )
        {
            return segments.KeyMaterial != null && this.index < segments.KeyMaterial.GetCount();
        }

        /// <summary>
        /// Checks run in order: index 0 giving '$' accepts, index 0 giving '/' rejects, then a
        /// ['...'] pair accepts, and last a dot that is not first and is followed by something
        /// other than '.' or '/' accepts; for example a.b is a path, while ../x and a./b are not.
        /// </summary>
        public static bool IsPath( string a )
        {
            bool result;
            if( CertificateCodec.IsNullOrEmpty( a ) )
            {
                result = false;
            }
            else
            {
                if( CharAccessor.m<string>( a, 0, 447, 415 ) == '$' )
                {
                    result = true;
                }
                else
                {
                    if( CharAccessor.m<string>( a, 0, 210, 242 ) == '/' )
                    {
                        result = false;
                    }
                    else
                    {
                        if( GcmAes.GcmEncryptor.FindSubstringIndex<string, string>( a, "['", 280, 379 ) >= 0 && GcmAes.GcmEncryptor.FindSubstringIndex<string, string>( a, "']", 444, 479 ) > 0 )
                        {
                            result = true;
                        }
                        else
                        {
                            // Only the first dot is tested, so a string whose first dot fails the
                            // test is rejected even if a later dot would pass.
                            int dot = EcKeyBase.IndexOfChar<string>( a, '.', 934, 989 );
                            if( dot > 0 && FileReadStream.GetStringLength<string>( a, 947, '\u03A2' ) > dot + 1 && CharAccessor.m<string>( a, dot + 1, 691, 659 ) != '.' && a[dot+1] != '/' )
                            {
                                result = true;
                            }
                            else
                            {
                                result = false;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Walks the string once, cutting at '.', '[' and ']'; start marks where the pending
        /// segment begins and previous holds the prior character so '..' and quoted brackets can be
        /// recognised. Tracing a.b['c'].d gives a, b and c in the loop, then d from the tail.
        /// </summary>
        private static BracketList Parse( string a )
        {
            BracketList list = new BracketList();
            int start = 0;
            int length = FileReadStream.GetStringLength<string>( a, 777, '\u0318' );
            char previous = '0';
            if( length <= 0 )
            {
                return list;
            }

            for( int I = 0; I < length; I++ )
            {
                char current = CharAccessor.m<string>( a, I, 639, 607 );
                switch( current )
                {
                    case '.':
                        // A second consecutive dot emits a literal '..' segment; the text before
                        // the first dot was already emitted when that dot was seen.
                        if( previous == '.' )
                        {
                            SequencePipeline.AddUnique<object, System.Collections.ArrayList>( list, "..", 804, '\u0307' );
                        }
                        else
                        {
                            // Skipping zero-length spans keeps a dot right after ']' or at the
                            // very start from adding an empty segment.
                            if( I - start > 0 )
                            {
                                SequencePipeline.AddUnique<object, System.Collections.ArrayList>( list, CertificateCodec.Substring( a, start, I ), 863, '\u037C' );
                            }
                        }

                        start = I + 1;
                        break;
                    case '[':
                        if( I - start > 0 )
                        {
                            SequencePipeline.AddUnique<object, System.Collections.ArrayList>( list, CertificateCodec.Substring( a, start, I ), 119, 'T' );
                        }

                        // start stays on the '[' itself so the closing branch can either strip or
                        // keep the brackets.
                        start = I;
                        break;
                    case ']':
                        // After a quote the segment runs from start+2 to I-1, dropping [' and '];
                        // any other bracketed segment such as [0] is kept whole, brackets
                        // included.
                        if( previous == '\'' )
                        {
                            SequencePipeline.AddUnique<object, System.Collections.ArrayList>( list, CertificateCodec.Substring( a, start + 2, I - 1 ), 507, '\u01D8' );
                        }
                        else
                        {
                            SequencePipeline.AddUnique<object, System.Collections.ArrayList>( list, CertificateCodec.Substring( a, start, I + 1 ), 649, '\u02AA' );
                        }

                        start = I + 1;
                        break;
                    // A backslash adds nothing by itself, but it still becomes previous below.
                    case '\\':
                        break;
                }

                previous = current;
            }

            // Text after the last separator is appended here with list.Add directly rather than
            // through AddUnique.
            if( start < length )
            {
                list.Add( (object)CertificateCodec.SubstringFrom( a, start ) );
            }

            return list;
        }

        /// <summary>
        /// Starts with no list, so Next returns null and HasNext false until SetPath is called.
        /// </summary>
        public CertificatesFilter()
        {
            this.segments = new XxteaAlgorithm.KeyHolder();
            this.segments.KeyMaterial = null;
            this.index = 0;
        }

        /// <summary>
        /// The collection indexer throws for a position outside its range.
        /// </summary>
        internal static System.Security.Cryptography.X509Certificates.X509Certificate2 GetCertificateAt<T0>( T0 certificates, int position, short key1, int key2 ) where T0 : System.Security.Cryptography.X509Certificates.X509Certificate2Collection
        {
            return ((System.Security.Cryptography.X509Certificates.X509Certificate2Collection)certificates)[position];
        }
    }
}
