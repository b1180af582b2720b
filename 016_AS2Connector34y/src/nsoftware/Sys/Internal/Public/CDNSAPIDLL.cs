/*
 * Reads the Windows DNS resolver cache through dnsapi P/Invoke calls and renders it as plain text.
 * DnsGetCacheDataTable walks the native list of cache entries and re-queries each name and type
 * through GetDNSRecords. GetDNSRecords walks the returned DNS_RECORD list and copies each node,
 * with its type-specific data, into a DNSRecordWithData. Each DNSRecordWithData.ToString formats
 * the header fields, the section from GetSectionText, a short type label from GetTypeText and one
 * data value. Both native lists are copied into managed objects before they are freed, so the free
 * calls come after each walk.
 */
using System;
using System.Net;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace nsoftware.Sys.Internal.Public {
#region Some P/Invoke definitions

  /// <summary>
  /// Static wrapper over dnsapi with no instance state. Only DnsFlushResolverCache and
  /// DnsGetCacheDataTable are public; the other helpers, enums and marshalling layouts are private
  /// to it.
  /// </summary>
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  internal sealed class CDNSAPIDLL {
    /// <summary>
    /// Library name shared by every DllImport below.
    /// </summary>
    private const String DNSAPI = "dnsapi";

    /// <summary>
    /// Clears the local resolver cache and returns the native success flag as a bool.
    /// </summary>
    [System.Runtime.InteropServices.DllImport(DNSAPI, EntryPoint = "DnsFlushResolverCache")]
    public static extern bool DnsFlushResolverCache();

    /// <summary>
    /// Fills pEntry with the head of a native linked list of DNS_CACHE_ENTRY nodes.
    /// DnsGetCacheDataTable follows that list by pNext and then releases it with DnsRecordListFree.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [System.Runtime.InteropServices.DllImport(DNSAPI, EntryPoint = "DnsGetCacheDataTable")]
    private static extern int _DnsGetCacheDataTable(ref IntPtr pEntry);

    // Entry point of DnsQuery* functions
    [System.Runtime.InteropServices.DllImport(DNSAPI, EntryPoint = "DnsQuery_W", CharSet = CharSet.Unicode)]
    private static extern int DnsQuery(string pszName, DNSTypes wType, QueryOptions options,
    int aipServers, ref IntPtr ppQueryResults, int pReserved);

    // Entry to free results
    [System.Runtime.InteropServices.DllImport(DNSAPI, EntryPoint = "DnsRecordListFree", CharSet = CharSet.Auto)]
    private static extern void DnsRecordListFree(IntPtr pRecordList, int freeType);
    [System.Runtime.InteropServices.DllImport(DNSAPI, EntryPoint = "DnsFree", CharSet = CharSet.Auto)]
    private static extern void DnsFree(IntPtr pVoid, int freeType);

    // Retrieving the local DNS cache
    public static string DnsGetCacheDataTable() {
      // Get pointer to start of cache table
      IntPtr table = IntPtr.Zero;
      // Output accumulates here. A null table pointer, or a cache where every entry is skipped,
      // returns an empty string.
      StringBuilder result = new StringBuilder();
      // The native status return is discarded; only whether table was set decides if anything is
      // read.
      _DnsGetCacheDataTable(ref table);
      if (table != IntPtr.Zero) {
        IntPtr current = table;
        DNS_CACHE_ENTRY structCurrent;

        // A do-while is used because table was already checked non-null. Each pass copies one
        // node, including its name string, into managed memory before moving on.
        do {
          structCurrent = (DNS_CACHE_ENTRY)Marshal.PtrToStructure(current, typeof(DNS_CACHE_ENTRY));
          // Entries with a zero type have no queryable type and are skipped, but their pNext is
          // still followed below.
          if (structCurrent.wType != 0) {
            DNSRecordWithData[] records = null;

            // A failed query throws Win32Exception, which is swallowed, so records stays null and
            // the entry is left out of the output. A NotSupportedException from a non-NT platform
            // is not caught here and reaches the caller.
            try {
              records = GetDNSRecords(structCurrent.pszName, (DNSTypes)structCurrent.wType,
                QueryOptions.DNS_QUERY_STANDARD);
            } catch (Win32Exception) {
            }

            if (records != null) {
              // Write domain
              string crlf = System.Environment.NewLine;
              // Entries after the first are preceded by an extra newline, which leaves a blank
              // line between entry blocks. The lines themselves end with a literal CRLF on every
              // platform.
              if (result.Length > 0) {
                result.Append(crlf);
              }
              // Block header: the cached name, then a 40-dash underline.
              result.Append(structCurrent.pszName).Append("\r\n");

              // Write domain underline
              result.Append("----------------------------------------").Append("\r\n");

              // An empty array means the query succeeded with no records. This is reported with
              // the short type name, e.g. "No records of type AAAA".
              if (records.Length > 0) {
                for (int r=0; r < records.Length; r++) {
                  // Records after the first get an extra newline. Each record's text already ends
                  // with Environment.NewLine from ToString, plus the CRLF appended below.
                  if (r > 0)
                    result.Append(crlf);
                  DNSRecordWithData record = records[r];
                  result.Append(record).Append("\r\n");
                }
              } else {
                result.Append("No records of type " + GetTypeText((DNSTypes)structCurrent.wType)).Append("\r\n");
              }
            }
          }
          // The next pointer comes from the managed copy of the current node. The native list is
          // freed only after the loop has reached a null pNext.
          current = structCurrent.pNext;
        } while (current != IntPtr.Zero);
        // Releases the whole cache table after the walk. freeType 0 is DnsFreeFlat; GetDNSRecords
        // passes 1, DnsFreeRecordList, for its query results.
        DnsRecordListFree(table, 0);
      }

      return result.ToString();
    }

    /// <summary>
    /// Shortens an enum name by keeping the text after its last underscore, so DNS_TYPE_MX gives
    /// "MX". A value with no enum member, such as 42, prints as its number "42"; it has no
    /// underscore and is returned unchanged.
    /// </summary>
    static string GetTypeText(DNSTypes dType) {
      string dTypeShort = dType.ToString();
      int seperator = dTypeShort.LastIndexOf("_");
      if (seperator >= 0) dTypeShort = dTypeShort.Substring(seperator+1);
      return dTypeShort;
    }

    /// <summary>
    /// Maps the section bits of a record's flags to a label. ADDITIONAL (3) is tested first because
    /// its mask contains both other bits. Flags 3 give "Additional", 2 "Authority", 1 "Answer" and
    /// 0 "Question". Only the low two bits count, so flags 0x6 also give "Authority".
    /// </summary>
    static string GetSectionText(uint flags) {
      if ((flags & (int)DNSRecordFlags.DNSREC_ADDITIONAL) == (int)DNSRecordFlags.DNSREC_ADDITIONAL) {
        return "Additional";
      } else if ((flags & (int)DNSRecordFlags.DNSREC_AUTHORITY) == (int)DNSRecordFlags.DNSREC_AUTHORITY) {
        return "Authority";
      } else if ((flags & (int)DNSRecordFlags.DNSREC_ANSWER) == (int)DNSRecordFlags.DNSREC_ANSWER) {
        return "Answer";
      } else {
        return "Question";
      }
    }

    /// <summary>
    /// Runs one DnsQuery_W for domain and type, with the default server list, and returns managed
    /// copies of the records in list order. It throws NotSupportedException on non-NT platforms
    /// before any native call, and Win32Exception carrying the status for any nonzero return. A
    /// null result pointer gives an empty array.
    /// </summary>
    private static DNSRecordWithData[] GetDNSRecords(string domain, DNSTypes dType, QueryOptions options) {
      IntPtr result = IntPtr.Zero, current = IntPtr.Zero;

      if (Environment.OSVersion.Platform != PlatformID.Win32NT) {
        throw new NotSupportedException();
      }

      ArrayList list = new ArrayList();

      int rv = DnsQuery(domain, dType, options, 0, ref result, 0);
      if (rv != 0) {
        throw new Win32Exception(rv);
      }

      if (result != IntPtr.Zero) {
        current = result;

        DNSRecord rec;
        // Each node is wrapped while the native list is still allocated, because the
        // DNSRecordWithData constructor reads the type-specific data from the same address.
        while (current != IntPtr.Zero) {
          rec = (DNSRecord)Marshal.PtrToStructure(current, typeof(DNSRecord));
          list.Add(new DNSRecordWithData(rec, current));
          current = rec.pNext;
        }

        // Freed only after every node has been marshalled. String fields marshalled by
        // PtrToStructure are managed copies and stay valid after this call.
        DnsRecordListFree(result, 1);
      }

      // ToArray with the element type gives a typed array. An empty list becomes a zero-length
      // array, which DnsGetCacheDataTable reports as "No records of type".
      return (DNSRecordWithData[])list.ToArray(typeof(DNSRecordWithData));
    }

    /// <summary>
    /// Pairs a copied DNS_RECORD header with its type-specific data. That data is boxed in Data as
    /// the *_DATA struct that wType selects, or null when the type has no mapping.
    /// </summary>
    private sealed class DNSRecordWithData {
      public DNSRecord Record;
      public object Data = null;   // type of data depends on record type

      public DNSRecordWithData(DNSRecord record, IntPtr pRecord) {
        Record = record;

        // The data union follows the fixed header directly, so its address is the record address
        // plus the header's marshalled size. That size is 24 bytes in a 32-bit process
        // (4+4+2+2+4+4+4) and 32 in a 64-bit process (8+8+2+2+4+4+4). DNSRecord's field order and
        // types therefore have to match the native header.
        pRecord = new IntPtr(pRecord.ToInt64() + Marshal.SizeOf(record));

        // Types that share a native data layout share a case. The struct stored here must be the
        // one ToString later casts Data to for the same type.
        switch ((DNSTypes)record.wType) {
          // A
          case DNSTypes.DNS_TYPE_A:
            Data = (DNS_A_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_A_DATA));
            break;

          // PTR and other single name struct types
          case DNSTypes.DNS_TYPE_NS:
          case DNSTypes.DNS_TYPE_MD:
          case DNSTypes.DNS_TYPE_MF:
          case DNSTypes.DNS_TYPE_CNAME:
          case DNSTypes.DNS_TYPE_MB:
          case DNSTypes.DNS_TYPE_MG:
          case DNSTypes.DNS_TYPE_MR:
          case DNSTypes.DNS_TYPE_PTR:
            // Each of these eight types stores a single host-name pointer, so all are read as
            // DNS_PTR_DATA.
            Data = (DNS_PTR_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_PTR_DATA));
            break;

        // HINFO and strings record types

        case DNSTypes.DNS_TYPE_HINFO:
        case DNSTypes.DNS_TYPE_X25:
        case DNSTypes.DNS_TYPE_ISDN:

            // Reads the string count and only the first string pointer of the array.
            Data = (DNS_TXT_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_TXT_DATA));

            break;


        // two name record type structures

        case DNSTypes.DNS_TYPE_MINFO:
        case DNSTypes.DNS_TYPE_RP:

            // MINFO and RP both hold two name pointers.
            Data = (DNS_MINFO_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_MINFO_DATA));
            break;

        case DNSTypes.DNS_TYPE_MX:
        case DNSTypes.DNS_TYPE_AFSDB:
        case DNSTypes.DNS_TYPE_RT:

            // MX, AFSDB and RT share one layout: a name followed by a 16-bit preference.
            Data = (DNS_MX_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_MX_DATA));
            break;


        // Empty NULL types

        case DNSTypes.DNS_TYPE_NULL:

            Data = (DNS_NULL_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_NULL_DATA));
            break;


        case DNSTypes.DNS_TYPE_SOA:

            Data = (DNS_SOA_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_SOA_DATA));
            break;


        case DNSTypes.DNS_TYPE_WKS:

            Data = (DNS_WKS_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_WKS_DATA));
            break;


        case DNSTypes.DNS_TYPE_AAAA:

            Data = (DNS_AAAA_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_AAAA_DATA));
            break;


        case DNSTypes.DNS_TYPE_ATMA:

            Data = (DNS_ATMA_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_ATMA_DATA));
            break;


        case DNSTypes.DNS_TYPE_WINSR:

            Data = (DNS_WINSR_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_WINSR_DATA));
            break;


        case DNSTypes.DNS_TYPE_SRV:
            Data = (DNS_SRV_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_SRV_DATA));
            break;

        case DNSTypes.DNS_TYPE_TKEY:

            Data = (DNS_TKEY_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_TKEY_DATA));
            break;

        case DNSTypes.DNS_TYPE_TSIG:

            Data = (DNS_TSIG_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_TSIG_DATA));
            break;

        case DNSTypes.DNS_TYPE_WINS:

            Data = (DNS_WINS_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_WINS_DATA));
            break;

        case DNSTypes.DNS_TYPE_LOC:

            Data = (DNS_LOC_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_LOC_DATA));
            break;

            default:
                // Every type without a case keeps Data null. ToString casts Data only for types
                // that have a case here, so a null Data is never cast.
                Data = null;
                break;
        }
      }

      // Overridden for direct use in TextBox or ListBox
      public override string ToString() {
        // Builds a block of dotted, fixed-width label lines: header fields first, then one line
        // with the type label and a single value taken from Data.
        StringBuilder b = new StringBuilder();

        b.Append("Record Name . . . . . : " + this.Record.pName).Append("\r\n");
        // The type is shown as its number followed by its short name, e.g. 15(MX).
        b.Append("Record Type . . . . . : " + this.Record.wType + "(" + GetTypeText((DNSTypes)this.Record.wType) + ")").Append("\r\n");
        b.Append("Time To Live  . . . . : " + this.Record.dwTtl).Append("\r\n");
        b.Append("Data Length . . . . . : " + this.Record.wDataLength).Append("\r\n");
        b.Append("Section . . . . . . . : " + GetSectionText(this.Record.flags)).Append("\r\n");

        string dTypeShort = GetTypeText((DNSTypes)this.Record.wType);
        dTypeShort += " Record ";
        // Pads the label to 22 characters, with "." at even positions and " " at odd ones, before
        // ": " is added. For example, "MX Record " (10 chars) gains ". . . . . . " at positions 10
        // to 21. A label already 22 or more characters long is left as is.
        for (int i=0; i < 22; i++) {
          if (i >= dTypeShort.Length)
            dTypeShort += (i%2 == 0 ? "." : " ");
        }
        dTypeShort += ": ";
        b.Append(dTypeShort);
        // Each case casts Data to the struct the constructor stored for the same type. Only one
        // field of it is printed, e.g. the exchange name for MX but not the preference.
        switch ((DNSTypes)this.Record.wType) {
            case DNSTypes.DNS_TYPE_A:
              // The raw 32-bit value, as read from memory, is passed to the IPAddress(long)
              // constructor.
              b.Append(new IPAddress(((DNS_A_DATA)Data).IpAddress));
              break;

            case DNSTypes.DNS_TYPE_NS:
            case DNSTypes.DNS_TYPE_MD:
            case DNSTypes.DNS_TYPE_MF:
            case DNSTypes.DNS_TYPE_CNAME:
            case DNSTypes.DNS_TYPE_MB:
            case DNSTypes.DNS_TYPE_MG:
            case DNSTypes.DNS_TYPE_MR:
            case DNSTypes.DNS_TYPE_PTR:

              b.Append(((DNS_PTR_DATA)Data).pNameHost);

              break;


            // HINFO and strings record types

            case DNSTypes.DNS_TYPE_HINFO:
            case DNSTypes.DNS_TYPE_X25:
            case DNSTypes.DNS_TYPE_ISDN:

              // Only the first string is shown; dwStringCount is not consulted.
              b.Append(((DNS_TXT_DATA)Data).pStringArray);

              break;

            // two name record type structures

            case DNSTypes.DNS_TYPE_MINFO:
            case DNSTypes.DNS_TYPE_RP:

              // Only the mailbox name is printed; the errors mailbox is ignored.
              b.Append(((DNS_MINFO_DATA)Data).pNameMailbox);

              break;

            case DNSTypes.DNS_TYPE_AFSDB:
            case DNSTypes.DNS_TYPE_RT:
            case DNSTypes.DNS_TYPE_MX:

              b.Append(((DNS_MX_DATA)Data).pNameExchange);

              break;


            // Empty NULL types
            case DNSTypes.DNS_TYPE_NULL:

              b.Append(((DNS_NULL_DATA)Data).pData);
              break;

            case DNSTypes.DNS_TYPE_SOA:
              // Only the primary server name of the SOA data is printed.
              DNS_SOA_DATA soaInfo = (DNS_SOA_DATA)Data;

              b.Append(soaInfo.pNamePrimaryServer);

              break;


            case DNSTypes.DNS_TYPE_WKS:
              DNS_WKS_DATA wksInfo = (DNS_WKS_DATA)Data;
              // The WKS address is shown the same way as an A record; the protocol and bitmask are
              // not printed.
              b.Append(new IPAddress(wksInfo.IpAddress));

              break;


            case DNSTypes.DNS_TYPE_AAAA:
              // Each 16-bit word holds two address bytes read little-endian from network-order
              // memory, so it is split low byte first, giving the 16 bytes that IPAddress expects in order.
              DNS_IP6_ADDRESS dnsIP6 = ((DNS_AAAA_DATA)Data).Ip6Address;
              byte[] ipBuff = new byte[16];
              // Example: 2001:db8::1 begins with bytes 0x20, 0x01, which are read as IP6Word1 =
              // 0x0120. The low byte 0x20 goes to ipBuff[0] and 0x01 to ipBuff[1], which restores
              // the original order.
              ipBuff[0] = (byte)(dnsIP6.IP6Word1 & 0xFF);
              ipBuff[1] = (byte)((dnsIP6.IP6Word1 >> 8) & 0xFF);
              ipBuff[2] = (byte)(dnsIP6.IP6Word2 & 0xFF);
              ipBuff[3] = (byte)((dnsIP6.IP6Word2 >> 8) & 0xFF);
              ipBuff[4] = (byte)(dnsIP6.IP6Word3 & 0xFF);
              ipBuff[5] = (byte)((dnsIP6.IP6Word3 >> 8) & 0xFF);
              ipBuff[6] = (byte)(dnsIP6.IP6Word4 & 0xFF);
              ipBuff[7] = (byte)((dnsIP6.IP6Word4 >> 8) & 0xFF);
              ipBuff[8] = (byte)(dnsIP6.IP6Word5 & 0xFF);
              ipBuff[9] = (byte)((dnsIP6.IP6Word5 >> 8) & 0xFF);
              ipBuff[10] = (byte)(dnsIP6.IP6Word6 & 0xFF);
              ipBuff[11] = (byte)((dnsIP6.IP6Word6 >> 8) & 0xFF);
              ipBuff[12] = (byte)(dnsIP6.IP6Word7 & 0xFF);
              ipBuff[13] = (byte)((dnsIP6.IP6Word7 >> 8) & 0xFF);
              ipBuff[14] = (byte)(dnsIP6.IP6Word8 & 0xFF);
              ipBuff[15] = (byte)((dnsIP6.IP6Word8 >> 8) & 0xFF);

              // A 16-byte array makes IPAddress build an IPv6 address.
              b.Append(new IPAddress(ipBuff));

              break;

            case DNSTypes.DNS_TYPE_ATMA:
              // Only the ATM address string is printed; AddressType is not shown.
              b.Append(((DNS_ATMA_DATA)Data).Address);
              break;

            case DNSTypes.DNS_TYPE_WINSR:
              b.Append(((DNS_WINSR_DATA)Data).pNameResultDomain);
              break;

            case DNSTypes.DNS_TYPE_SRV:
              // Only the SRV target host is printed; priority, weight and port are not shown.
              b.Append(((DNS_SRV_DATA)Data).pNameNext);
              break;

            // The constructor has no case for these types, so Data is null and nothing follows the
            // label.
            case DNSTypes.DNS_TYPE_TEXT:
            case DNSTypes.DNS_TYPE_NSAP:
            case DNSTypes.DNS_TYPE_NSAPPTR:
            case DNSTypes.DNS_TYPE_SIG:
            case DNSTypes.DNS_TYPE_KEY:
            case DNSTypes.DNS_TYPE_PX:
            case DNSTypes.DNS_TYPE_GPOS:
            case DNSTypes.DNS_TYPE_NXT:
            case DNSTypes.DNS_TYPE_EID:
            case DNSTypes.DNS_TYPE_NIMLOC:
                // not currently implemented
                break;

            // LOC data is decoded in the constructor, but no value is printed for it.
            case DNSTypes.DNS_TYPE_LOC:
              break;

            default:
              break;
        }
        // Every record block ends with Environment.NewLine, which DnsGetCacheDataTable follows
        // with its own CRLF.
        b.Append(Environment.NewLine);
        return b.ToString();
      }
    }


#region Structures and Enums
    /// <summary>
    /// Bit flags for DnsQuery_W's options argument. DNS_QUERY_STANDARD (0), meaning no flags, is
    /// the only value this class passes.
    /// </summary>
    private enum QueryOptions {
      DNS_QUERY_ACCEPT_TRUNCATED_RESPONSE = 1,
      DNS_QUERY_BYPASS_CACHE = 8,
      DNS_QUERY_DONT_RESET_TTL_VALUES = 0x100000,
      DNS_QUERY_NO_HOSTS_FILE = 0x40,
      DNS_QUERY_NO_LOCAL_NAME = 0x20,
      DNS_QUERY_NO_NETBT = 0x80,
      DNS_QUERY_NO_RECURSION = 4,
      DNS_QUERY_NO_WIRE_QUERY = 0x10,
      DNS_QUERY_RESERVED = -16777216,
      DNS_QUERY_RETURN_MESSAGE = 0x200,
      DNS_QUERY_STANDARD = 0,
      DNS_QUERY_TREAT_AS_FQDN = 0x1000,
      DNS_QUERY_USE_TCP_ONLY = 2,
      DNS_QUERY_WIRE_ONLY = 0x100,
    }

    /// <summary>
    /// Values of the two-bit section field in a record's flags. GetSectionText tests them from 3
    /// down.
    /// </summary>
    private enum DNSRecordFlags {
      DNSREC_QUESTION = 0,
      DNSREC_ANSWER = 1,
      DNSREC_AUTHORITY = 2,
      DNSREC_ADDITIONAL = 3,
    }

    /// <summary>
    /// Record type codes, cast to and from the ushort wType fields. ALL and ANY share 255, so
    /// Enum.ToString may return either name for that value.
    /// </summary>
    private enum DNSTypes {
      DNS_TYPE_A = 1,
      DNS_TYPE_NS = 2,
      DNS_TYPE_MD = 3,
      DNS_TYPE_MF = 4,
      DNS_TYPE_CNAME = 5,
      DNS_TYPE_SOA = 6,
      DNS_TYPE_MB = 7,
      DNS_TYPE_MG = 8,
      DNS_TYPE_MR = 9,
      DNS_TYPE_NULL = 10,
      DNS_TYPE_WKS = 11,
      DNS_TYPE_PTR = 12,
      DNS_TYPE_HINFO = 13,
      DNS_TYPE_MINFO = 14,
      DNS_TYPE_MX = 15,
      DNS_TYPE_TEXT = 16,
      DNS_TYPE_RP = 17,
      DNS_TYPE_AFSDB = 18,
      DNS_TYPE_X25 = 19,
      DNS_TYPE_ISDN = 20,
      DNS_TYPE_RT = 21,
      DNS_TYPE_NSAP = 22,
      DNS_TYPE_NSAPPTR = 23,
      DNS_TYPE_SIG = 24,
      DNS_TYPE_KEY = 25,
      DNS_TYPE_PX = 26,
      DNS_TYPE_GPOS = 27,
      DNS_TYPE_AAAA = 28,
      DNS_TYPE_LOC = 29,
      DNS_TYPE_NXT = 30,
      DNS_TYPE_EID = 31,
      DNS_TYPE_NIMLOC = 32,
      DNS_TYPE_SRV = 33,
      DNS_TYPE_ATMA = 34,
      DNS_TYPE_NAPTR = 35,
      DNS_TYPE_KX = 36,
      DNS_TYPE_CERT = 37,
      DNS_TYPE_A6 = 38,
      DNS_TYPE_DNAME = 39,
      DNS_TYPE_SINK = 40,
      DNS_TYPE_OPT = 41,
      DNS_TYPE_DS = 43,
      DNS_TYPE_RRSIG = 46,
      DNS_TYPE_NSEC = 47,
      DNS_TYPE_DNSKEY = 48,
      DNS_TYPE_DHCID = 49,
      DNS_TYPE_UINFO = 100,
      DNS_TYPE_UID = 0x65,
      DNS_TYPE_GID = 0x66,
      DNS_TYPE_UNSPEC = 0x67,
      DNS_TYPE_ADDRS = 0xf8,
      DNS_TYPE_TKEY = 0xf9,
      DNS_TYPE_TSIG = 250,
      DNS_TYPE_IXFR = 251,
      DNS_TYPE_AXFR = 252,
      DNS_TYPE_MAILB = 253,
      DNS_TYPE_MAILA = 254,
      DNS_TYPE_ALL = 255,
      DNS_TYPE_ANY = 255,
      DNS_TYPE_WINS = 0xff01,
      DNS_TYPE_WINSR = 0xff02,
    }

    /// <summary>
    /// Marshalling layout of the native record header. Its marshalled size is the offset
    /// DNSRecordWithData uses to find the data union, and PtrToStructure copies pName into a
    /// managed string.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DNSRecord {
      public IntPtr pNext;                           // Pointer to the next record structure in the list.
      [MarshalAs(UnmanagedType.LPWStr)] public string pName;               // A pointer to a null-terminated string that contains the record name.
      public ushort wType;                             // A SHORT value that contains an integer value that identifies the record type.
      public ushort wDataLength;
      /// <summary>
      /// Holds the section in its low two bits; GetSectionText decodes them.
      /// </summary>
      public uint flags;
      public uint dwTtl;
      public uint dwReserved;
    } // DNSRecord

    /// <summary>
    /// Node of the native cache table list, with fields packed on 4-byte boundaries.
    /// DnsGetCacheDataTable skips a node whose wType is zero and uses pszName and wType as the
    /// query input.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack=4)]
    private struct DNS_CACHE_ENTRY {
      public IntPtr pNext;
      [MarshalAs(UnmanagedType.LPWStr)] public string pszName;
      public ushort wType;
      public ushort wDataLength;
      public uint dwFlags;
    }

    #region structures
    //----------------------------------------------------------------
    // STANDARD RR STRUCTURES
    //----------------------------------------------------------------
    private struct DNS_A_DATA {
      /// <summary>
      /// Raw address value as stored by the resolver. ToString passes it to IPAddress(long).
      /// </summary>
      public uint IpAddress;
    }

    private struct DNS_PTR_DATA {
      [MarshalAs(UnmanagedType.LPWStr)] public string pNameHost;
    }

      private struct DNS_TXT_DATA {
          public uint dwStringCount;
          [MarshalAs(UnmanagedType.LPWStr)] public string pStringArray;
      }

      private struct DNS_MINFO_DATA {
          [MarshalAs(UnmanagedType.LPWStr)] public string pNameMailbox;
          [MarshalAs(UnmanagedType.LPWStr)] public string pNameErrorsMailbox;
      }

      private struct DNS_MX_DATA {
          [MarshalAs(UnmanagedType.LPWStr)] public string pNameExchange;
          public ushort wPreference;
          public ushort wPad;
      }

      private struct DNS_NULL_DATA {
          public uint dwByteCount;
          [MarshalAs(UnmanagedType.LPWStr)] public string pData;
      }

      private struct DNS_SOA_DATA {
          [MarshalAs(UnmanagedType.LPWStr)] public string pNamePrimaryServer;
          [MarshalAs(UnmanagedType.LPWStr)] public string pNameAdministrator;
          public uint  dwSerialNo;
          public uint  dwRefresh;
          public uint  dwRetry;
          public uint  dwExpire;
          public uint  dwDefaultTtl;
      }

      private struct DNS_WKS_DATA {
          public uint IpAddress;
          public char chProtocol;
          public byte BitMask;
      }

    //----------------------------------------------------------------
    // DNSSEC STANDARD RR STRUCTURES
    //----------------------------------------------------------------
    private struct DNS_KEY_DATA {
      public ushort wFlags;      // flags, extended flags
      public byte   chProtocol;  // protocol
      public byte   chAlgorithm; // algorithm
      public byte   Key;         // start of variable length key data
    }

    private struct DNS_SIG_DATA {
      [MarshalAs(UnmanagedType.LPWStr)] public string pNameSigner; // signer's FQDN
      public ushort wTypeCovered;  // RR TYPE covered
      public byte   chAlgorithm;   // algorithm of the signing key
      public byte   chLabelCount;  // # of labels in signed domain name
      public uint   dwOriginalTtl;  // original TTL of the data
      public uint   dwExpiration;   // sig expires in X seconds since 1/1/1970
      public uint   dwTimeSigned;   // sig is created X seconds since 1/1/1970
      public ushort wKeyTag;       // key tag useful for finding key in
                         // a cache
      public ushort Pad;           // alignment padding
      public byte   Signature;    // start of variable length signature
    }


    private struct DNS_NXT_DATA {
      [MarshalAs(UnmanagedType.LPWStr)] public string pNameNext;
      public byte bTypeBitMap;
    }

    private struct DNS_LOC_DATA {
      public ushort wVersion;
      public ushort wSize;
      public ushort wHorPrec;
      public uint dwLatitude;
      public uint dwLongitude;
      public uint dwAltitude;
    }

    //----------------------------------------------------------------
    // ATMA STANDARD RR STRUCTURES
    //----------------------------------------------------------------
      private struct DNS_ATMA_DATA {
          public byte AddressType;  // BYTE value identifying the ATM
                                // address format as AESA(0) or
                                // E.164(1)
          [MarshalAs(UnmanagedType.LPWStr)] public string Address;      // ATM address.
      }

      //----------------------------------------------------------------
      // AAAA STANDARD RR STRUCTURES
      //----------------------------------------------------------------

      // AAAA addresses are stored in network byte order (big-endian).

      private struct DNS_IP6_ADDRESS {
          public ushort IP6Word1;     // 16-bit word #1 of IP6 address
          public ushort IP6Word2;     // 16-bit word #2 of IP6 address
          public ushort IP6Word3;     // 16-bit word #3 of IP6 address
          public ushort IP6Word4;     // 16-bit word #4 of IP6 address
          public ushort IP6Word5;     // 16-bit word #5 of IP6 address
          public ushort IP6Word6;     // 16-bit word #6 of IP6 address
          public ushort IP6Word7;     // 16-bit word #7 of IP6 address
          public ushort IP6Word8;     // 16-bit word #8 of IP6 address
      }


    private struct DNS_AAAA_DATA {
        public DNS_IP6_ADDRESS Ip6Address;
    }


    private struct DNS_SRV_DATA {
      [MarshalAs(UnmanagedType.LPWStr)] public string  pNameNext;       // name of target host
      public ushort wPriority;     // server priority
      public ushort wWeight;       // server weight
      public ushort wPort;         // port # for service
      public ushort Pad;           // pad for alignment
    }


    #region TKEY/TSIG
    /// <summary>
    /// The pointers to packet, key and other data are kept as raw IntPtr values and are not read
    /// here. bPacketPointers uses the default 4-byte BOOL marshalling for bool.
    /// </summary>
    private struct DNS_TKEY_DATA {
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

    private struct DNS_TSIG_DATA {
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
    #endregion

    //----------------------------------------------------------------
    // WINS STANDARD RR STRUCTURES
    //----------------------------------------------------------------

    private struct DNS_WINS_DATA {
      public uint   dwMappingFlag;
      public uint   dwLookupTimeout;  // WINS server lookup timeout
      public uint   dwCacheTimeout;   // record cache timeout
      public uint   cWinsServerCount;  // count of WINS servers IP addrs
      /// <summary>
      /// Maps only the first entry of the native server address array; cWinsServerCount gives the
      /// real count.
      /// </summary>
      public uint WinsServers;      // list of IP addrs of WINS servers
    }

    private struct DNS_WINSR_DATA {
      public uint dwMappingFlag;
      public uint dwLookupTimeout;
      public uint dwCacheTimeout;
      [MarshalAs(UnmanagedType.LPWStr)] public string pNameResultDomain;
    }

    #endregion
#endregion // Structures and Enums
  }

#endregion
}
