/*
 * Lists the local DNS resolver cache as readable text by calling the native dnsapi library through
 * P/Invoke. DnsGetCacheDataTable walks the linked list of cache entries that the native call
 * returns, queries each entry's name and record type again through GetDNSRecords, and appends one
 * block of text per entry. GetDNSRecords turns the native linked list of query results into
 * DNSRecordWithData objects before the native list is freed. Each object copies the fixed header
 * and then the type-specific data that follows it in memory. ToString on each record, helped by
 * GetTypeText and GetSectionText, formats one labelled block of lines.
 */
using System;
using System.Text;
using System.Net;
using System.ComponentModel;
using System.Collections;
using System.Runtime.InteropServices;

using nsoftware.Sys.Internal.Public;


namespace nsoftware.Sys.Internal.Public {
    /// <summary>
    /// Holds the native declarations, marshalling structs and formatting helpers; every method of
    /// the outer class is static, and only the nested classes have instance state.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)] 
    internal sealed class CDNSAPIDLL
    {
        /// <summary>
        /// Section codes carried in the low two bits of a record's flags; GetSectionText tests the
        /// same values with literal masks rather than through this enum.
        /// </summary>
        private enum DNSRecordFlags: int {
            DNSREC_QUESTION	= 0x00000000,
            DNSREC_ANSWER	= 0x00000001,
            DNSREC_AUTHORITY = 0x00000002,
            DNSREC_ADDITIONAL = 0x00000003
        }
        
        /// <summary>
        /// Managed copy of the fixed header at the start of each native result record. pNext links
        /// to the following record, and pName is copied into a managed string when the struct is
        /// marshalled. Field order and types decide Marshal.SizeOf, which DNSRecordWithData uses as
        /// the offset of the type-specific data. Reordering or resizing fields therefore moves
        /// where that data is read from.
        /// </summary>
        struct DNSRecord {
            public IntPtr pNext;
            [MarshalAs(UnmanagedType.LPWStr)] public string pName;
            public ushort wType;
            public ushort wDataLength;
            public uint flags;
            public uint dwTtl;
            public uint dwReserved;
        }
        
        
        /// <summary>
        /// Record type codes passed to the query and compared against wType. ALL and ANY share the
        /// value 255, so formatting that value by name yields only one of the two names.
        /// </summary>
        enum DNSTypes: int {
            DNS_TYPE_A		   = 0x0001,	//	1
            DNS_TYPE_NS		   = 0x0002,	//	2
            DNS_TYPE_MD		   = 0x0003,	//	3
            DNS_TYPE_MF		   = 0x0004,	//	4
            DNS_TYPE_CNAME	   = 0x0005,	//	5
            DNS_TYPE_SOA	   = 0x0006,	//	6
            DNS_TYPE_MB		   = 0x0007,	//	7
            DNS_TYPE_MG		   = 0x0008,	//	8
            DNS_TYPE_MR		   = 0x0009,	//	9
            DNS_TYPE_NULL	   = 0x000a,	//	10
            DNS_TYPE_WKS	   = 0x000b,	//	11
            DNS_TYPE_PTR	   = 0x000c,	//	12
            DNS_TYPE_HINFO	   = 0x000d,	//	13
            DNS_TYPE_MINFO	   = 0x000e,	//	14
            DNS_TYPE_MX		   = 0x000f,	//	15
            DNS_TYPE_TEXT	   = 0x0010,	//	16
            DNS_TYPE_RP		   = 0x0011,	//	17
            DNS_TYPE_AFSDB	   = 0x0012,	//	18
            DNS_TYPE_X25	   = 0x0013,	//	19
            DNS_TYPE_ISDN	   = 0x0014,	//	20
            DNS_TYPE_RT		   = 0x0015,	//	21
            DNS_TYPE_NSAP	   = 0x0016,	//	22
            DNS_TYPE_NSAPPTR   = 0x0017,	//	23
            DNS_TYPE_SIG	   = 0x0018,	//	24
            DNS_TYPE_KEY	   = 0x0019,	//	25
            DNS_TYPE_PX		   = 0x001a,	//	26
            DNS_TYPE_GPOS	   = 0x001b,	//	27
            DNS_TYPE_AAAA	   = 0x001c,	//	28
            DNS_TYPE_LOC	   = 0x001d,	//	29
            DNS_TYPE_NXT	   = 0x001e,	//	30
            DNS_TYPE_EID	   = 0x001f,	//	31
            DNS_TYPE_NIMLOC	   = 0x0020,	//	32
            DNS_TYPE_SRV	   = 0x0021,	//	33
            DNS_TYPE_ATMA	   = 0x0022,	//	34
            DNS_TYPE_NAPTR	   = 0x0023,	//	35
            DNS_TYPE_KX		   = 0x0024,	//	36
            DNS_TYPE_CERT	   = 0x0025,	//	37
            DNS_TYPE_A6		   = 0x0026,	//	38
            DNS_TYPE_DNAME	   = 0x0027,	//	39
            DNS_TYPE_SINK	   = 0x0028,	//	40
            DNS_TYPE_OPT	   = 0x0029,	//	41
            DNS_TYPE_DS		   = 0x002B,	//	43
            DNS_TYPE_RRSIG	   = 0x002E,	//	46
            DNS_TYPE_NSEC	   = 0x002F,	//	47
            DNS_TYPE_DNSKEY	   = 0x0030,	//	48
            DNS_TYPE_DHCID	   = 0x0031,	//	49
            DNS_TYPE_UINFO	   = 0x0064,	//	100
            DNS_TYPE_UID	   = 0x0065,	//	101
            DNS_TYPE_GID	   = 0x0066,	//	102
            DNS_TYPE_UNSPEC	   = 0x0067,	//	103
            DNS_TYPE_ADDRS	   = 0x00f8,	//	248
            DNS_TYPE_TKEY	   = 0x00f9,	//	249
            DNS_TYPE_TSIG	   = 0x00fa,	//	250
            DNS_TYPE_IXFR	   = 0x00fb,	//	251
            DNS_TYPE_AXFR	   = 0x00fc,	//	252
            DNS_TYPE_MAILB	   = 0x00fd,	//	253
            DNS_TYPE_MAILA	   = 0x00fe,	//	254
            DNS_TYPE_ALL	   = 0x00ff,	//	255
            DNS_TYPE_ANY	   = 0x00ff,	//	255
            DNS_TYPE_WINS	   = 0xff01,	//	65281
            DNS_TYPE_WINSR	   = 0xff02		//	65282
        }
        
        /// <summary>
        /// Option bits for the query; the shown code only passes DNS_QUERY_STANDARD, which is zero
        /// and sets no bits.
        /// </summary>
        [Flags]
        private enum QueryOptions: int {
            DNS_QUERY_ACCEPT_TRUNCATED_RESPONSE = 0x00000001,
            DNS_QUERY_BYPASS_CACHE = 0x00000008,
            DNS_QUERY_DONT_RESET_TTL_VALUES = 0x00100000,
            DNS_QUERY_NO_HOSTS_FILE = 0x00000040,
            DNS_QUERY_NO_LOCAL_NAME = 0x00000020,
            DNS_QUERY_NO_NETBT = 0x00000080,
            DNS_QUERY_NO_RECURSION = 0x00000004,
            DNS_QUERY_NO_WIRE_QUERY = 0x00000010,
            DNS_QUERY_RESERVED = unchecked((int)0xff000000),
            DNS_QUERY_RETURN_MESSAGE = 0x00000200,
            DNS_QUERY_STANDARD = 0x00000000,
            DNS_QUERY_TREAT_AS_FQDN = 0x00001000,
            DNS_QUERY_USE_TCP_ONLY = 0x00000002,
            DNS_QUERY_WIRE_ONLY = 0x00000100
        }
        
        /// <summary>
        /// Each *_DATA struct below is a managed layout for the data that follows the header of one
        /// record type; DNSRecordWithData picks which one to read from wType.
        /// </summary>
        struct DNS_A_DATA {
            public uint IpAddress;
        }
        
        struct DNS_AAAA_DATA {
            public DNS_IP6_ADDRESS Ip6Address;
        }
        /// <summary>
        /// Eight 16-bit words that together make up the 128-bit address; ToString splits each word
        /// into its low and high byte.
        /// </summary>
        struct DNS_IP6_ADDRESS {
            public ushort IP6Word1;
            public ushort IP6Word2;
            public ushort IP6Word3;
            public ushort IP6Word4;
            public ushort IP6Word5;
            public ushort IP6Word6;
            public ushort IP6Word7;
            public ushort IP6Word8;
        }
        
        
        struct DNS_ATMA_DATA {
            public byte AddressType;
            [MarshalAs(UnmanagedType.LPWStr)] public string Address;
        }
        
        
        struct DNS_KEY_DATA {
            public ushort wFlags;
            public byte chProtocol;
            public byte chAlgorithm;
            public byte Key;
        }
        
        struct DNS_LOC_DATA {
            public ushort wVersion;
            public ushort wSize;
            public ushort wHorPrec;
            public uint dwLatitude;
            public uint dwLongitude;
            public uint dwAltitude;
        }
        
        struct DNS_MINFO_DATA {
            [MarshalAs(UnmanagedType.LPWStr)] public string pNameMailbox;
            [MarshalAs(UnmanagedType.LPWStr)] public string pNameErrorsMailbox;
        }
        
        struct DNS_MX_DATA {
			[MarshalAs(UnmanagedType.LPWStr)] public string pNameExchange;
            public ushort wPreference;
            public ushort wPad;
        }
        
        struct DNS_NULL_DATA {
            public uint dwByteCount;
            [MarshalAs(UnmanagedType.LPWStr)] public string pData;
        }
        
        struct DNS_NXT_DATA {
            [MarshalAs(UnmanagedType.LPWStr)] public string pNameNext;
            public byte bTypeBitMap;
        }
        
        struct DNS_PTR_DATA {
            [MarshalAs(UnmanagedType.LPWStr)] public string pNameHost;
        }
        
        
        struct DNS_SIG_DATA {
            [MarshalAs(UnmanagedType.LPWStr)] public string pNameSigner;
            public ushort wTypeCovered;
            public byte chAlgorithm;
            public byte chLabelCount;
            public uint dwOriginalTtl;
            public uint dwExpiration;
            public uint dwTimeSigned;
            public ushort wKeyTag;
            public ushort Pad;
            public byte Signature;
        }
        
        
        struct DNS_SOA_DATA {
            [MarshalAs(UnmanagedType.LPWStr)] public string pNamePrimaryServer;
            [MarshalAs(UnmanagedType.LPWStr)] public string pNameAdministrator;
            public uint dwSerialNo;
            public uint dwRefresh;
            public uint dwRetry;
            public uint dwExpire;
            public uint dwDefaultTtl;
        }
        
        struct DNS_SRV_DATA {
            [MarshalAs(UnmanagedType.LPWStr)] public string pNameNext;
            public ushort wPriority;
            public ushort wWeight;
            public ushort wPort;
            public ushort Pad;
        }
        
        struct DNS_TKEY_DATA {
            [MarshalAs(UnmanagedType.LPWStr)] public string pNameAlgorithm;
            public IntPtr pAlgorithmPacket;
            public IntPtr pKey;
            public IntPtr pOtherData;
            public uint dwCreateTime;
            public uint ExpireTime;
            public ushort wMode;
            public ushort wError;
            public ushort wKeyLength;
            public ushort wOtherLength;
            public char cAlgNameLength;
            public bool bPacketPointers;
        }
        
        struct DNS_TSIG_DATA {
            [MarshalAs(UnmanagedType.LPWStr)] public string pNameAlgorithm;
            public IntPtr pAlgorithmPacket;
            public IntPtr pKey;
            public IntPtr pOtherData;
            public ulong i64CreateTime;
            public ushort wFudgeTime;
            public ushort wOriginalXid;
            public ushort wError;
            public ushort wKeyLength;
            public ushort wOtherLength;
            public char cAlgNameLength;
            public bool bPacketPointers;
        }
        
        struct DNS_TXT_DATA {
            public uint dwStringCount;
            [MarshalAs(UnmanagedType.LPWStr)] public string pStringArray;
        }
        
        struct DNS_WINSR_DATA {
            public uint dwMappingFlag;
            public uint dwLookupTimeout;
            public uint dwCacheTimeout;
            [MarshalAs(UnmanagedType.LPWStr)] public string pNameResultDomain;
        }
        
        struct DNS_WINS_DATA {
            public uint dwMappingFlag;
            public uint dwLookupTimeout;
            public uint dwCacheTimeout;
            public uint cWinsServerCount;
            public uint WinsServers;
        }
        
        struct DNS_WKS_DATA {
            public uint IpAddress;
            public char chProtocol;
            public byte BitMask;
        }
        
        /// <summary>
        /// Node of the native cache table list. A zero pNext ends DnsGetCacheDataTable's walk, and
        /// a zero wType makes the walk skip the node.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)] 
        private struct DNS_CACHE_ENTRY {
           public IntPtr  pNext;
           [MarshalAs(UnmanagedType.LPWStr)] public string pszName;
           public ushort wType;
           public ushort wDataLength;
           public uint     dwFlags;
        }

        /// <summary>
        /// Plain holder of a byte array with an offset and length; it has no behaviour of its own.
        /// </summary>
        internal sealed class ByteSpan {
            internal byte[] Bytes;
            internal int Offset;
            internal int Length;
            internal ByteSpan() {
            }
        }

        /// <summary>
        /// DllImport resolves this bare library name to dnsapi.dll on Windows.
        /// </summary>
        private const String DNSAPI = "dnsapi";
        /// <summary>
        /// The only public extern here; the native result comes back as a bool.
        /// </summary>
        [DllImport(DNSAPI, SetLastError=false)]
        public static extern bool DnsFlushResolverCache();
        /// <summary>
        /// Imported under another name so that the public managed method can use
        /// DnsGetCacheDataTable; pEntry receives the head of the cache entry list.
        /// </summary>
        [DllImport(DNSAPI, SetLastError=false, EntryPoint="DnsGetCacheDataTable")]
        private static extern int    _DnsGetCacheDataTable(ref IntPtr pEntry);
        
        /// <summary>
        /// Unicode entry point, so pszName is passed as a UTF-16 string. A zero status means
        /// success, and ppQueryResults then receives the head of a linked list of records.
        /// </summary>
        [DllImport(DNSAPI, SetLastError=false, CharSet=CharSet.Unicode, EntryPoint="DnsQuery_W")]
        private static extern int DnsQuery(
            string pszName,
            DNSTypes wType,
            QueryOptions options,
            int aipServers,
            ref IntPtr ppQueryResults,
            int pReserved
            );
            
        /// <summary>
        /// Releases a record list obtained from the native calls; freeType selects how the list is
        /// freed, and the two callers pass different values.
        /// </summary>
        [DllImport(DNSAPI, SetLastError=false, CharSet=CharSet.Auto)]
        private static extern void DnsRecordListFree(
            IntPtr pRecordList,
            int freeType
            );

        [DllImport(DNSAPI, SetLastError=false, CharSet=CharSet.Auto)]
        private static extern void DnsFree(
        							IntPtr pVoid,
        							int freeType);
		public static string DnsGetCacheDataTable()
		{
			IntPtr pE = IntPtr.Zero;
			StringBuilder sb = new StringBuilder();
			// The returned status is not checked; the walk below runs only when a list head was
			// written.
			int ret = _DnsGetCacheDataTable(ref pE);
			if(pE != IntPtr.Zero) {
				IntPtr pitm = pE;
				do {
				   // Copies the current node's header, including its name string, into managed
				   // memory so that its pNext can be followed.
				   DNS_CACHE_ENTRY dnsCacheEntry = (DNS_CACHE_ENTRY) Marshal.PtrToStructure(pitm, typeof(DNS_CACHE_ENTRY));
				   // A zero type gives nothing to query, so the node is skipped but still used to
				   // advance.
				   if (dnsCacheEntry.wType != 0) {
				   		DNSRecordWithData[] records = null;
						// A failed lookup raises Win32Exception with the DNS status and leaves
						// records null, so that entry is left out of the text.
						// NotSupportedException on non-NT platforms is not caught and ends the
						// whole call.
						try { records = GetDNSRecords(dnsCacheEntry.pszName, (DNSTypes) dnsCacheEntry.wType, QueryOptions.DNS_QUERY_STANDARD); } catch(Win32Exception){; }
						
						if(records != null) {
							string divider = "----------------------------------------";
							// The divider goes before every entry except the first, so the text
							// never starts with one.
							if(sb.Length > 0) sb.Append(divider);
							sb.Append(dnsCacheEntry.pszName).Append("\r\n");
							sb.Append(divider).Append("\r\n");
							if (records.Length > 0) {
								for(int i=0;i<records.Length;i++) {
									if(i > 0) sb.Append(divider);
									DNSRecordWithData record = records[i];
									sb.Append(record.ToString()).Append("\r\n");
								}
							}
							else {
								// A successful query that returns no records still produces a
								// block, e.g. "No records of type MX" for a cached MX entry.
								sb.Append("No records of type " + GetTypeText((DNSTypes) dnsCacheEntry.wType)).Append("\r\n");
							}
						} // end records!=null
				   } // end dnsCacheEntry.wType!=0
				   // Advancing uses the copied pNext, so it happens whether or not the entry was
				   // queried.
				   pitm = dnsCacheEntry.pNext;
				} while (pitm != IntPtr.Zero);
				// Freed only after the walk, because every node is read through pitm until then.
				DnsRecordListFree(pE, (int)0);
			}
			return sb.ToString();
		}
		/// <summary>
		/// Keeps the part of the enum name after the last underscore, e.g. DNS_TYPE_MX (15) gives
		/// "MX". A code with no named member, such as 42, formats with "g" as its decimal digits,
		/// which contain no underscore and are returned unchanged.
		/// </summary>
		private static String GetTypeText(DNSTypes dType)
		{
			string type = Enum.Format(typeof(DNSTypes), dType, "g");
			int pos = type.LastIndexOf("_");
			if (pos >= 0)
				type = type.Substring(pos + 1);
			return type;
		}
		
		/// <summary>
		/// Only the low two bits of flags matter. The tests run from 3 downward because 3 also
		/// passes the masks for 2 and 1. For example, flags 3 gives Additional and 2 gives
		/// Authority. 0x21 gives Answer, because 0x21 &amp; 2 is 0. A value of 0 gives Question.
		/// </summary>
		private static String GetSectionText(uint flags)
        {
			if((flags & 3) == 3) return "Additional";   else
            if((flags & 2) == 2) return "Authority";  else
            if((flags & 1) == 1) return "Answer";   else
                          return "Question";
        }
        
        /// <summary>
        /// Runs one query and returns its records in list order, or an empty array when no list
        /// came back. It throws NotSupportedException outside Windows NT and Win32Exception
        /// carrying the DNS status when the query fails.
        /// </summary>
        private static DNSRecordWithData[] GetDNSRecords(string domain, DNSTypes dType, QueryOptions options)
        {
			if (Environment.OSVersion.Platform != PlatformID.Win32NT) throw new NotSupportedException();
            IntPtr ppQueryResultsList = IntPtr.Zero;
            IntPtr pRecCur = IntPtr.Zero;
            ArrayList recList = new ArrayList();

            int queryResult = DnsQuery(domain, dType, options, 0, ref ppQueryResultsList, 0);
            if (queryResult != 0)
                throw new Win32Exception(queryResult);
            if (ppQueryResultsList != IntPtr.Zero)
            {
                // Each record's header and type-specific data are copied by the DNSRecordWithData
                // constructor while the native list is still allocated.
                for (pRecCur = ppQueryResultsList; pRecCur != IntPtr.Zero; )
                {
                    DNSRecord recData = (DNSRecord)Marshal.PtrToStructure(pRecCur, typeof(DNSRecord));
                    recList.Add(new DNSRecordWithData(recData, pRecCur));
                    pRecCur = recData.pNext;
                }
                // Freed only after every record has been copied. IntPtr fields copied into the
                // objects, such as pNext, must not be followed once the list is freed.
                DnsRecordListFree(ppQueryResultsList, 1);
            }
            // ArrayList.ToArray with an element type builds a strongly typed array, which is empty
            // when no list was returned.
            return (DNSRecordWithData[])(recList.ToArray(typeof(DNSRecordWithData)));
        }
        
        /// <summary>
        /// Pairs one record header with a boxed copy of its type-specific struct, or with null for
        /// types the constructor does not read.
        /// </summary>
        private sealed class DNSRecordWithData {
            public DNSRecord Record;
            public object Data = null;
            public DNSRecordWithData(DNSRecord record, IntPtr pRecord)
            {
                Record = record;
                // The type-specific data begins right after the header, so the pointer moves by
                // the marshalled header size. With the DNSRecord fields above, that size is 24
                // bytes in a 32-bit process and 32 in a 64-bit one.
                pRecord = new IntPtr(pRecord.ToInt64() + Marshal.SizeOf(record));
                // Several record types share one layout. The name-only types read DNS_PTR_DATA,
                // and HINFO, X25 and ISDN read DNS_TXT_DATA. RP reads DNS_MINFO_DATA, and AFSDB
                // and RT read DNS_MX_DATA.
                switch( (DNSTypes)record.wType) {
                    case DNSTypes.DNS_TYPE_A: Data = (DNS_A_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_A_DATA)); break;
                    case DNSTypes.DNS_TYPE_NS: case DNSTypes.DNS_TYPE_MD: case DNSTypes.DNS_TYPE_MF: case DNSTypes.DNS_TYPE_CNAME: case DNSTypes.DNS_TYPE_MB: case DNSTypes.DNS_TYPE_MG: case DNSTypes.DNS_TYPE_MR: case DNSTypes.DNS_TYPE_PTR: Data = (DNS_PTR_DATA )Marshal.PtrToStructure(pRecord, typeof(DNS_PTR_DATA)); break;
                    case DNSTypes.DNS_TYPE_HINFO: case DNSTypes.DNS_TYPE_X25: case DNSTypes.DNS_TYPE_ISDN: Data = (DNS_TXT_DATA )Marshal.PtrToStructure(pRecord, typeof(DNS_TXT_DATA)); break;
                    case DNSTypes.DNS_TYPE_MINFO: case DNSTypes.DNS_TYPE_RP: Data = (DNS_MINFO_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_MINFO_DATA)); break;
                    case DNSTypes.DNS_TYPE_MX: case DNSTypes.DNS_TYPE_AFSDB: case DNSTypes.DNS_TYPE_RT: Data = (DNS_MX_DATA )Marshal.PtrToStructure(pRecord, typeof(DNS_MX_DATA)); break;
                    case DNSTypes.DNS_TYPE_NULL: Data = (DNS_NULL_DATA )Marshal.PtrToStructure(pRecord, typeof(DNS_NULL_DATA)); break;
                    case DNSTypes.DNS_TYPE_SOA: Data = (DNS_SOA_DATA )Marshal.PtrToStructure(pRecord, typeof(DNS_SOA_DATA)); break;
                    case DNSTypes.DNS_TYPE_WKS: Data = (DNS_WKS_DATA )Marshal.PtrToStructure(pRecord, typeof(DNS_WKS_DATA)); break;
                    case DNSTypes.DNS_TYPE_AAAA: Data = (DNS_AAAA_DATA )Marshal.PtrToStructure(pRecord, typeof(DNS_AAAA_DATA)); break;
                    case DNSTypes.DNS_TYPE_ATMA: Data = (DNS_ATMA_DATA )Marshal.PtrToStructure(pRecord, typeof(DNS_ATMA_DATA)); break;
                    case DNSTypes.DNS_TYPE_WINSR: Data = (DNS_WINSR_DATA )Marshal.PtrToStructure(pRecord, typeof(DNS_WINSR_DATA)); break;
                    case DNSTypes.DNS_TYPE_SRV: Data = (DNS_SRV_DATA )Marshal.PtrToStructure(pRecord, typeof(DNS_SRV_DATA)); break;
                    case DNSTypes.DNS_TYPE_TKEY: Data = (DNS_TKEY_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_TKEY_DATA)); break;
                    case DNSTypes.DNS_TYPE_TSIG: Data = (DNS_TSIG_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_TSIG_DATA)); break;
                    case DNSTypes.DNS_TYPE_WINS: Data = (DNS_WINS_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_WINS_DATA)); break;
                    case DNSTypes.DNS_TYPE_LOC: Data = (DNS_LOC_DATA )Marshal.PtrToStructure(pRecord, typeof(DNS_LOC_DATA)); break;
                    // Every other type, including TEXT, KEY and SIG, keeps Data null, and ToString
                    // prints no value for it.
                    default: Data = null; break;
                }
            }

            /// <summary>
            /// Builds a block of labelled lines: name, type code with its short name, TTL, data
            /// length and section, then one value line whose content depends on the type.
            /// </summary>
            public override String ToString()
            {
				StringBuilder sb = new StringBuilder();
                sb.Append("Record Name . . . . . : " + Record.pName).Append("\r\n");
                sb.Append("Record Type . . . . . : " + Record.wType + "(" + GetTypeText((DNSTypes)Record.wType) + ")").Append("\r\n");
                sb.Append("Time To Live  . . . . : " + Record.dwTtl).Append("\r\n");
                sb.Append("Data Length . . . . . : " + Record.wDataLength).Append("\r\n");
                sb.Append("Section . . . . . . . : " + GetSectionText(Record.flags)).Append("\r\n");
                string RecordText = GetTypeText((DNSTypes)Record.wType) + " Record ";
                // Pads the label to 22 characters with a dot at even positions and a space at odd
                // ones. RecordText grows on each pass, so every index from its starting length on
                // adds one character. For example, "MX Record " has 10 characters and gains ". . .
                // . . . " to reach 22. A label that already has 22 or more characters is left
                // unchanged.
                for(int i=0;i<22;i++) { if(i >= RecordText.Length) RecordText += (i % 2 == 0) ? "." : " "; }
                RecordText += ": ";
                sb.Append(RecordText);

                // Only the cases whose Data the constructor filled are cast here, so this switch
                // and the constructor's must stay in step; unboxing a null Data to a struct throws
                // NullReferenceException.
                switch((DNSTypes)Record.wType) {
                    // The 32-bit value is handed to IPAddress(long) exactly as it was read from
                    // memory.
                    case DNSTypes.DNS_TYPE_A: sb.Append(new IPAddress(((DNS_A_DATA)Data).IpAddress)); break;
                    case DNSTypes.DNS_TYPE_NS: case DNSTypes.DNS_TYPE_MD: case DNSTypes.DNS_TYPE_MF: case DNSTypes.DNS_TYPE_CNAME: case DNSTypes.DNS_TYPE_MB: case DNSTypes.DNS_TYPE_MG: case DNSTypes.DNS_TYPE_MR: case DNSTypes.DNS_TYPE_PTR: sb.Append(((DNS_PTR_DATA )Data).pNameHost); break;
                    case DNSTypes.DNS_TYPE_HINFO: case DNSTypes.DNS_TYPE_X25: case DNSTypes.DNS_TYPE_ISDN: sb.Append(((DNS_TXT_DATA )Data).pStringArray); break;
                    // Only the mailbox name is printed; pNameErrorsMailbox is read but not shown.
                    case DNSTypes.DNS_TYPE_MINFO: case DNSTypes.DNS_TYPE_RP: sb.Append(((DNS_MINFO_DATA)Data).pNameMailbox); break;
                    // Only the exchange name is printed; wPreference is not shown.
                    case DNSTypes.DNS_TYPE_MX: case DNSTypes.DNS_TYPE_AFSDB: case DNSTypes.DNS_TYPE_RT: sb.Append(((DNS_MX_DATA )Data).pNameExchange); break;
                    case DNSTypes.DNS_TYPE_NULL: sb.Append(((DNS_NULL_DATA )Data).pData); break;
                    // Only the primary server name is printed; the administrator, serial and timer
                    // fields are read but not shown.
                    case DNSTypes.DNS_TYPE_SOA: sb.Append(((DNS_SOA_DATA )Data).pNamePrimaryServer); break;
                    case DNSTypes.DNS_TYPE_WKS: sb.Append(new IPAddress(((DNS_WKS_DATA )Data).IpAddress)); break;
                    case DNSTypes.DNS_TYPE_AAAA:
                        DNS_IP6_ADDRESS addr = ((DNS_AAAA_DATA)Data).Ip6Address;
                        byte[] bytes = new byte[16];
                        // Each word's low byte is written before its high byte. On a little-endian
                        // host this reproduces the 16 bytes in the order they sit in the native
                        // record.
                        bytes[0] = (byte)(addr.IP6Word1 & 0xff); 	bytes[1] = (byte)( (addr.IP6Word1 & 0xff00) >> 8);
                        bytes[2] = (byte)(addr.IP6Word2 & 0xff); 	bytes[3] = (byte)( (addr.IP6Word2 & 0xff00) >> 8);
                        bytes[4] = (byte)(addr.IP6Word3 & 0xff); 	bytes[5] = (byte)( (addr.IP6Word3 & 0xff00) >> 8);
                        bytes[6] = (byte)(addr.IP6Word4 & 0xff); 	bytes[7] = (byte)( (addr.IP6Word4 & 0xff00) >> 8);
                        bytes[8] = (byte)(addr.IP6Word5 & 0xff); 	bytes[9] = (byte)( (addr.IP6Word5 & 0xff00) >> 8);
                        bytes[10]= (byte)(addr.IP6Word6 & 0xff); 	bytes[11]= (byte)( (addr.IP6Word6 & 0xff00) >> 8);
                        bytes[12]= (byte)(addr.IP6Word7 & 0xff); 	bytes[13]= (byte)( (addr.IP6Word7 & 0xff00) >> 8);
                        bytes[14]= (byte)(addr.IP6Word8 & 0xff); 	bytes[15]= (byte)( (addr.IP6Word8 & 0xff00) >> 8);
                        sb.Append(new IPAddress(bytes)); break;
                    case DNSTypes.DNS_TYPE_ATMA: sb.Append(((DNS_ATMA_DATA )Data).Address); break;
                    case DNSTypes.DNS_TYPE_WINSR: sb.Append(((DNS_WINSR_DATA )Data).pNameResultDomain); break;
                    // Only the target name is printed; priority, weight and port are not shown.
                    case DNSTypes.DNS_TYPE_SRV: sb.Append(((DNS_SRV_DATA )Data).pNameNext); break;
                    case DNSTypes.DNS_TYPE_TEXT: break; 
                    case DNSTypes.DNS_TYPE_NSAP: break; 
                    case DNSTypes.DNS_TYPE_NSAPPTR: break; 
                    case DNSTypes.DNS_TYPE_SIG: break; 
                    case DNSTypes.DNS_TYPE_KEY: break; 
                    case DNSTypes.DNS_TYPE_PX: break; 
                    case DNSTypes.DNS_TYPE_GPOS: break; 
                    // LOC data is read by the constructor, but nothing is printed for it here.
                    case DNSTypes.DNS_TYPE_LOC: break; 
                    case DNSTypes.DNS_TYPE_NXT: break; 
                    case DNSTypes.DNS_TYPE_EID: break; 
                    case DNSTypes.DNS_TYPE_NIMLOC: break;
                    default: break;
                }
                // Ends the value line with Environment.NewLine, whereas the lines above end with
                // an explicit CR LF pair.
                sb.Append(Environment.NewLine);
                return sb.ToString();
            }
            
             
        }
	}
}
