/*
 * Reads Windows DNS resolver data through the native dnsapi library, either by walking the local
 * resolver cache or by querying one name for one record type. The private GetDNSRecords runs
 * DnsQuery_W and follows the returned native record list. For each record it marshals the fixed
 * DNSRecord header and wraps it in DNSRecordWithData, which also reads the type-specific data
 * block that follows the header. The cache walk turns these wrappers into a text report and can
 * also send each record to a DNSEntryCallback with preformatted strings. The public name query
 * sends each record to the callback with a field list instead. On non-NT platforms every query
 * path throws NotSupportedException.
 */
using
System;
using System.Text;
using System.Runtime.InteropServices;
using System.Collections;
using System.ComponentModel;
using System.Net;

namespace nsoftware.Sys.Internal.Public
{
    //so the editor will not show this class
    [EditorBrowsable(EditorBrowsableState.Never)]
public sealed class CDNSAPIDLL
	{
		internal static char[] Delimiters;

		//private subclass used to store each DNS record
		private sealed class DNSRecordWithData
		{
			/// <summary>
			/// Managed copy of the native record header; wType decides how Data is read and how
			/// GetFields casts it.
			/// </summary>
			public DNSRecord Record;
			/// <summary>
			/// Boxed copy of the type-specific struct, or null for record types the constructor
			/// does not decode.
			/// </summary>
			public object Data = null;

			/// <summary>
			/// The native data block sits right after the fixed header, so its address is the
			/// header address plus the marshaled header size. For example, that size is 32 bytes in
			/// a 64-bit process and 24 in a 32-bit one.
			/// </summary>
			public DNSRecordWithData(DNSRecord record, System.IntPtr pRecord)
			{
				Record = record;
				pRecord = new System.IntPtr(pRecord.ToInt64() + Marshal.SizeOf(record));

				// Several record types share one layout, so they share one struct. Any type not
				// listed here, such as TEXT, KEY or NXT, leaves Data null; GetFields has no cast
				// for those types, so the null is never unboxed.
				switch ((DNSTypes) record.wType)
				{
					case DNSTypes.DNS_TYPE_A:
						Data = (DNS_A_DATA)Marshal.PtrToStructure(pRecord,typeof(DNS_A_DATA)); break;

					case DNSTypes.DNS_TYPE_AFSDB:
					case DNSTypes.DNS_TYPE_MX:
					case DNSTypes.DNS_TYPE_RT:
						Data = (DNS_MX_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_MX_DATA)); break;
							
					case DNSTypes.DNS_TYPE_AAAA:
						Data = (DNS_AAAA_DATA)Marshal.PtrToStructure(pRecord,typeof(DNS_AAAA_DATA)); break;
							
					case DNSTypes.DNS_TYPE_ATMA:
						Data = (DNS_ATMA_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_ATMA_DATA)); break;
							
					case DNSTypes.DNS_TYPE_CNAME:
					case DNSTypes.DNS_TYPE_MB:
					case DNSTypes.DNS_TYPE_MD:
					case DNSTypes.DNS_TYPE_MF:
					case DNSTypes.DNS_TYPE_MG:
					case DNSTypes.DNS_TYPE_MR:
					case DNSTypes.DNS_TYPE_NS:
					case DNSTypes.DNS_TYPE_PTR:
						Data = (DNS_PTR_DATA)Marshal.PtrToStructure(pRecord,typeof(DNS_PTR_DATA)); break;

					case DNSTypes.DNS_TYPE_HINFO:
					case DNSTypes.DNS_TYPE_ISDN:
					case DNSTypes.DNS_TYPE_X25:
						Data = (DNS_TXT_DATA)Marshal.PtrToStructure(pRecord,typeof(DNS_TXT_DATA)); break;
							
					case DNSTypes.DNS_TYPE_LOC:
						Data = (DNS_LOC_DATA)Marshal.PtrToStructure(pRecord,typeof(DNS_LOC_DATA)); break;

					case DNSTypes.DNS_TYPE_MINFO:
					case DNSTypes.DNS_TYPE_RP:
						Data = (DNS_MINFO_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_MINFO_DATA)); break;
							
					case DNSTypes.DNS_TYPE_NULL:
						Data = (DNS_NULL_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_NULL_DATA)); break;

					case DNSTypes.DNS_TYPE_SOA:
						Data = (DNS_SOA_DATA)Marshal.PtrToStructure(pRecord,typeof(DNS_SOA_DATA)); break;
							
					case DNSTypes.DNS_TYPE_SRV:
						Data = (DNS_SRV_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_SRV_DATA)); break;
							
					case DNSTypes.DNS_TYPE_TKEY:
						Data = (DNS_TKEY_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_TKEY_DATA)); break;
							
					case DNSTypes.DNS_TYPE_TSIG:
						Data = (DNS_TSIG_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_TSIG_DATA)); break;
							
					case DNSTypes.DNS_TYPE_WINS:
						Data = (DNS_WINS_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_WINS_DATA)); break;
							
					case DNSTypes.DNS_TYPE_WINSR:
						Data = (DNS_WINSR_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_WINSR_DATA)); break;
							
					case DNSTypes.DNS_TYPE_WKS:
						Data = (DNS_WKS_DATA)Marshal.PtrToStructure(pRecord, typeof(DNS_WKS_DATA));
						break;

					default:
						Data = null;
						break;
				}
			}

			//--------------------------------------------
			// ALREADY SET PUBLIC OVERRIDEN METHODS
			//--------------------------------------------
			#region outputString()
			/// <summary>
			/// A string representation of the object
			/// </summary>
			public override string ToString()
			{
				// Builds a multi-line block with one labelled line each for name, type, TTL, data
				// length and section. The last line carries the type-specific fields, and every
				// line ends in CRLF.
				StringBuilder output = new StringBuilder();
				string typeName = GetTypeText((DNSTypes) Record.wType);

				output.Append("Record Name . . . . . : ")
					.Append(Record.pName)
					.Append("\r\n");
				
				output.Append("Record Type . . . . . : ")
					.Append(Record.wType)
					.Append("(")
					.Append(typeName)
					.Append(")")
					.Append("\r\n");

				output.Append("Time To Live  . . . . : ")
					.Append(Record.dwTtl)
					.Append("\r\n");

				output.Append("Data Length . . . . . : ")
					.Append(Record.wDataLength)
					.Append("\r\n");

				output.Append("Section . . . . . . . : ")
					.Append(GetSectionText(Record.flags))
					.Append("\r\n");

				// Pads the label to 22 characters so the colon lines up with the fixed labels
				// above. Dots and spaces alternate by position: "A Record " is 9 long, so
				// positions 9 to 21 add " . . . . . . ." in turn. A label already 22 or more
				// characters long is left as it is.
				string line = typeName + " Record ";

				for (int i = 0; i < 22; i++)
				{
					if (i < line.Length) continue;
					line = line + ((i % 2 == 0) ? "." : " ");
				}

				line = line + ": ";
        
				output.Append(line);
				output.Append(GetFieldsString());
				output.Append(Environment.NewLine);

				return output.ToString();
			}
			#endregion

			#region GetFieldsString()
			/// <summary>
			/// returns a string representation of the fields contained in the record
			/// </summary>
			public string GetFieldsString()
			{
				// Joins the GetFields values with ", " using each value's ToString; a type that
				// yields no fields gives an empty string.
				StringBuilder sb = new StringBuilder();
				ArrayList fields = GetFields();

				for (int i = 0; i < fields.Count; i++)
				{
					if (i > 0) sb.Append(", ");
					sb.Append(fields[i]);
				}

				return sb.ToString();
			}
			#endregion

			#region GetFields
			/// <summary>
			/// returns an ArrayList of fields contained in the record
			/// </summary>
			public ArrayList GetFields()
			{
				// The cast in each case must match the struct the constructor chose for the same
				// type, or unboxing throws InvalidCastException. Types that have a case but add
				// nothing, and types with no case at all (TKEY, TSIG, WINS), return an empty list.
				ArrayList retVal = new ArrayList();

				switch ((DNSTypes) Record.wType)
				{
					case DNSTypes.DNS_TYPE_A:
						retVal.Add(new IPAddress(((DNS_A_DATA)Data).IpAddress).ToString());
						break;


					case DNSTypes.DNS_TYPE_AFSDB:
					case DNSTypes.DNS_TYPE_RT:
					case DNSTypes.DNS_TYPE_MX:
						retVal.Add(((DNS_MX_DATA)Data).pNameExchange);
						break;
							
					case DNSTypes.DNS_TYPE_AAAA:
						DNS_IP6_ADDRESS IPv6 = ((DNS_AAAA_DATA)Data).Ip6Address;
						byte[] address = new byte[16];
						
						// Each 16-bit word is read little-endian from network-order memory, so it is
						// split low byte first into the 16-byte array that IPAddress expects. For
						// example, the bytes 0x0D and 0xB8 are read as the word 0xB80D.
						address[0] = (byte)(IPv6.IP6Word1 & 0xff);
						address[1] = (byte)((IPv6.IP6Word1 >> 8) & 0xff);
						
						address[2] = (byte)(IPv6.IP6Word2 & 0xff);
						address[3] = (byte)((IPv6.IP6Word2 >> 8) & 0xff);
						
						address[4] = (byte)(IPv6.IP6Word3 & 0xff);
						address[5] = (byte)((IPv6.IP6Word3 >> 8) & 0xff);
						
						address[6] = (byte)(IPv6.IP6Word4 & 0xff);
						address[7] = (byte)((IPv6.IP6Word4 >> 8) & 0xff);
						
						address[8] = (byte)(IPv6.IP6Word5 & 0xff);
						address[9] = (byte)((IPv6.IP6Word5 >> 8) & 0xff);
						
						address[10] = (byte)(IPv6.IP6Word6 & 0xff);
						address[11] = (byte)((IPv6.IP6Word6 >> 8) & 0xff);
						
						address[12] = (byte)(IPv6.IP6Word7 & 0xff);
						address[13] = (byte)((IPv6.IP6Word7 >> 8) & 0xff);
						
						address[14] = (byte)(IPv6.IP6Word8 & 0xff);
						address[15] = (byte)((IPv6.IP6Word8 >> 8) & 0xff);

						retVal.Add(new IPAddress(address).ToString()); 
						break;
							
					case DNSTypes.DNS_TYPE_ATMA:
						// ATMA yields two entries, the address-type byte followed by the address
						// string.
						retVal.Add(((DNS_ATMA_DATA)Data).AddressType);
						retVal.Add(((DNS_ATMA_DATA)Data).Address);
						break;
							
					case DNSTypes.DNS_TYPE_CNAME:
					case DNSTypes.DNS_TYPE_MB:
					case DNSTypes.DNS_TYPE_MD:
					case DNSTypes.DNS_TYPE_MF:
					case DNSTypes.DNS_TYPE_MG:
					case DNSTypes.DNS_TYPE_MR:
					case DNSTypes.DNS_TYPE_NS:
					case DNSTypes.DNS_TYPE_PTR:
						retVal.Add(((DNS_PTR_DATA)Data).pNameHost);
						break;

					case DNSTypes.DNS_TYPE_HINFO:
					case DNSTypes.DNS_TYPE_ISDN:
					case DNSTypes.DNS_TYPE_X25:
						retVal.Add(((DNS_TXT_DATA)Data).pStringArray);
						break;
							
					case DNSTypes.DNS_TYPE_LOC:
						break;

					case DNSTypes.DNS_TYPE_MINFO:
					case DNSTypes.DNS_TYPE_RP:
						// MINFO and RP yield two entries in this order: the mailbox, then the
						// errors mailbox.
						retVal.Add(((DNS_MINFO_DATA)Data).pNameMailbox);
						retVal.Add(((DNS_MINFO_DATA)Data).pNameErrorsMailbox);
						break;
							
					case DNSTypes.DNS_TYPE_NULL:
						retVal.Add(((DNS_NULL_DATA)Data).pData);
						break;

					case DNSTypes.DNS_TYPE_NXT:
						break;

					case DNSTypes.DNS_TYPE_SOA:
						// Only the primary server name is reported; the administrator, serial and
						// timer fields of the SOA struct are not added.
						retVal.Add(((DNS_SOA_DATA)Data).pNamePrimaryServer);
						break;
							
					case DNSTypes.DNS_TYPE_SRV:
						// SRV yields five entries in this order: target name, priority, weight,
						// port and the padding word.
						DNS_SRV_DATA srv = (DNS_SRV_DATA)Data;
						retVal.Add(srv.pNameNext);
						retVal.Add(srv.wPriority);
						retVal.Add(srv.wWeight);
						retVal.Add(srv.wPort);
						retVal.Add(srv.Pad);
						break;
							
					case DNSTypes.DNS_TYPE_TEXT:
						break;
							
					case DNSTypes.DNS_TYPE_WINSR:
						// WINSR yields four entries: mapping flag, lookup timeout, cache timeout
						// and result domain.
						DNS_WINSR_DATA winsr = (DNS_WINSR_DATA)Data;
						retVal.Add(winsr.dwMappingFlag);
						retVal.Add(winsr.dwLookupTimeout);
						retVal.Add(winsr.dwCacheTimeout);
						retVal.Add(winsr.pNameResultDomain);
						break;

					case DNSTypes.DNS_TYPE_WKS:
						// WKS yields the dotted address, converted the same way as for A records,
						// then the protocol and the first bitmask byte.
						retVal.Add(new IPAddress(((DNS_WKS_DATA)Data).IpAddress).ToString());
						retVal.Add(((DNS_WKS_DATA)Data).chProtocol);
						retVal.Add(((DNS_WKS_DATA)Data).BitMask);
						break;

					case DNSTypes.DNS_TYPE_KEY: break;
					case DNSTypes.DNS_TYPE_EID: break;
					case DNSTypes.DNS_TYPE_GPOS: break;
					case DNSTypes.DNS_TYPE_NIMLOC: break;
					case DNSTypes.DNS_TYPE_NSAP: break;
					case DNSTypes.DNS_TYPE_NSAPPTR: break;
					case DNSTypes.DNS_TYPE_PX: break;
					case DNSTypes.DNS_TYPE_SIG: break;
				}

				return retVal;
			}
			#endregion
		}

		#region Delegates
		/// <summary>
		/// Describes the method used when DNSGetData is called
		/// </summary>
		public delegate void DNSEntryCallback(string recordName, int recordType, int timeToLive, int dataLength, string section, string recordValue, string recordInfo, ArrayList recordFieldList);
		#endregion

		//--------------------------------------
		// * API Declares 
		//--------------------------------------
		private const string DNSAPI = "dnsapi";

		/// <summary>
		/// Declared public so callers can clear the local resolver cache that DnsGetCacheDataTable
		/// reads.
		/// </summary>
		[DllImport(DNSAPI)] public static extern bool DnsFlushResolverCache();

		/// <summary>
		/// Stores the head of a linked list of DNS_CACHE_ENTRY structures in pEntry. The int result
		/// is not examined, so callers rely on pEntry staying zero when nothing is returned.
		/// </summary>
		[DllImport(DNSAPI, EntryPoint = "DnsGetCacheDataTable")] private static extern int _DnsGetCacheDataTable(ref IntPtr pEntry);

        /// <summary>
        /// Wide-character entry point, so names cross as UTF-16. Passing 0 for aipServers means no
        /// explicit server list is given. A non-zero return is a Win32 error code, and
        /// ppQueryResults receives the head of a DNS_RECORD list.
        /// </summary>
        [DllImport("dnsapi", EntryPoint = "DnsQuery_W", CharSet = CharSet.Unicode)]
      private static extern int DnsQuery(string pszName, DNSTypes wType, QueryOptions options, int aipServers, ref IntPtr ppQueryResults, int pReserved);
		
		/// <summary>
		/// freeType tells the native side how the list was allocated; both call sites pass a plain
		/// int.
		/// </summary>
		[DllImport(DNSAPI, CharSet=CharSet.Auto)] private static extern void DnsRecordListFree(System.IntPtr pRecordList, int freeType);
		[DllImport(DNSAPI, CharSet=CharSet.Auto)] private static extern void DnsFree(System.IntPtr pVoid, int freeType);

		//-------------------------------------------------
		// Public Methods
		//-------------------------------------------------
		#region DnsGetCacheDataTable()
        public static string DnsGetCacheDataTable()
        {
          // Report-only form: it returns the same text with no per-record callback.
          return DnsGetCacheDataTable(null);
        }

		/// <summary>
		/// reads the DNS Resolver Cache
		/// </summary>
		public static string DnsGetCacheDataTable(DNSEntryCallback callBack)
		{
			IntPtr pEntry = System.IntPtr.Zero;
			IntPtr pNext;
			DNS_CACHE_ENTRY entry;
			DNSRecordWithData[] records;
			StringBuilder output = new StringBuilder();
			
			// pEntry stays zero when the cache has no list to hand back; in that case the method
			// returns an empty string.
			_DnsGetCacheDataTable(ref pEntry);
			
			if (System.IntPtr.Zero != pEntry)
			{
				pNext = pEntry;
				do
				{
					//convert to type
					entry = (DNS_CACHE_ENTRY) Marshal.PtrToStructure(pNext, typeof(DNS_CACHE_ENTRY));	

					// Entries with type 0 add no output, but their pNext is still followed so the
					// walk reaches the rest of the list.
					if (entry.wType != 0)
					{	
						records = null;
						
						//get the records
						try
						{
							// NO_WIRE_QUERY keeps each lookup local, so reading the cache does not
							// send queries to a DNS server.
							records = GetDNSRecords(entry.pszName, (DNSTypes) entry.wType, QueryOptions.DNS_QUERY_NO_WIRE_QUERY);
						}
						catch (Win32Exception) { }

						if (records != null)
						{
							string newLine = "\r\n";

							// Separates each name's block from the previous one with a blank line;
							// the first block gets no leading separator.
							if (output.Length > 0) output.Append(newLine);

							output.Append(entry.pszName);
							output.Append("\r\n");

							output.Append("----------------------------------------");
							output.Append("\r\n");

							// A successful query can return an empty array when the native result
							// pointer is zero; that case prints a "No records of type" line
							// instead.
							if (records.Length > 0)
							{
								for (int i = 0; i < records.Length; i++)
								{
									if (i > 0) output.Append(newLine);
									DNSRecordWithData record = records[i];
									
									output.Append(record.ToString());
									output.Append("\r\n");

									// In this path the callback receives the joined field text and
									// the formatted block, and recordFieldList is null.
									if (callBack != null) callBack(record.Record.pName, record.Record.wType, (int)record.Record.dwTtl, record.Record.wDataLength, GetSectionText(record.Record.flags), record.GetFieldsString(), "\r\n" + record.ToString() + "\r\n",null);
								}
							}
							else
							{
								output.Append("No records of type " + GetTypeText((DNSTypes) entry.wType));
								output.Append("\r\n");
							}
						}
					}

					// The next pointer is taken from the managed copy, because the native list
					// stays alive until it is freed after the loop.
					pNext = entry.pNext;
				}
				while (pNext != System.IntPtr.Zero);
				
				// Releases the native cache list only after every node has been read.
				DnsRecordListFree(pEntry ,0);
				return output.ToString();
			}
			return output.ToString();
		}
		#endregion

		#region GetDNSRecords()
		/// <summary>
		/// Get each record for the specified domain
		/// </summary>
		public static void GetDNSRecords(string domain, int dType, DNSEntryCallback callBack)
		{
			DNSRecordWithData[] records = null;

			try
			{
				// STANDARD options let the resolver use its cache or query the network as it
				// normally would.
				records = GetDNSRecords(domain, (DNSTypes) dType, QueryOptions.DNS_QUERY_STANDARD);
			}
			catch (Win32Exception ex)
			{
				// The message has the form "[code] text". When the exception text is empty, the
				// code from zalvodor.NativeMethods.GetLastErrorCode is appended to it.
				string message = "[" + ex.NativeErrorCode + "] " + ex.Message;

				if (ex.Message == null || ex.Message.Length == 0)
					message = message + zalvodor.NativeMethods.GetLastErrorCode();

				// Only the text survives, so callers see a plain Exception rather than a
				// Win32Exception with its NativeErrorCode.
				throw new Exception(message);
			}

			if (records != null)
			{
				// Returns nothing, so without a callback a successful query has no visible effect.
				// Here the callback receives the field list, and the value and info strings are
				// null.
				if (records.Length > 0 && callBack != null)
				{
					for (int i = 0; i < records.Length; i++)
					{
						DNSRecordWithData record = records[i];
						if (callBack != null) callBack(record.Record.pName, record.Record.wType, (int)record.Record.dwTtl, record.Record.wDataLength, GetSectionText(record.Record.flags), null, null,record.GetFields());
					}
				}
			}
		}
		#endregion

		#region GetTypeText()
		/// <summary>
		/// Turns an enum value into its short name by cutting at the last underscore: DNS_TYPE_MX
		/// becomes "MX" and DNS_TYPE_WINSR becomes "WINSR". A value with no enum member, such as
		/// 42, comes back as "42".
		/// </summary>
		private static string GetTypeText(DNSTypes dType)
		{
			string typeName = DNSTypes.GetName(typeof(DNSTypes), dType);
			if (typeName == null) return ((int)dType).ToString();
			int index = typeName.LastIndexOf("_");
			if (index >= 0) typeName = typeName.Substring(index + 1);
			return typeName;
		}
		#endregion

		#region GetSectionText()
		/// <summary>
		/// Decodes the low two flag bits, whose values match DNSRecordFlags. The value 3 must be
		/// tested first because it also has bits 1 and 2 set; checking Authority or Answer first
		/// would mislabel it. For example, flags 0x2001 has low bits 01 and reads as "Answer".
		/// </summary>
		private static string GetSectionText(uint flags)
		{
			if ((flags & 3) == 0x03)
			{
				return "Additional";
			}
			else if ((flags & 2) == 0x02)
			{
				return "Authority";
			}
			else if ((flags & 1) == 1)
			{
				return "Answer";
			}
			return "Question";
		}
		#endregion

		#region GetDNSRecords()
		// local procedure for the public GetDNSRecords() methods
		private static DNSRecordWithData[] GetDNSRecords(string domain, DNSTypes dType, QueryOptions options)
		{
      // Guards every query path, including the cache walk, before any native call is made.
      if (Environment.OSVersion.Platform != PlatformID.Win32NT)
      {
        throw new NotSupportedException();
      }
			IntPtr ppQueryResults = IntPtr.Zero;
			IntPtr pRecord = IntPtr.Zero;
			DNSRecord record;
			ArrayList records = new ArrayList();
			int retval;

			// Passes 0 for both the server list and the reserved argument; the result list comes
			// back through ppQueryResults.
			retval = DnsQuery(domain, dType, options, 0 ,ref ppQueryResults, 0);

			if (retval != 0)
			{
				// Turns the native status into a Win32Exception; the two public callers either
				// swallow it or rewrap it.
				throw new Win32Exception(retval);
			}
			
			// A zero result pointer skips the loop and yields an empty array rather than null.
			if (System.IntPtr.Zero != ppQueryResults)
			{
				pRecord = ppQueryResults;
				do
				{
					record = (DNSRecord) Marshal.PtrToStructure(pRecord, typeof(DNSRecord));
					// The wrapper is built while pRecord still points at the live native record,
					// because its constructor reads the data block from native memory.
					records.Add(new DNSRecordWithData(record, pRecord));
					pRecord = record.pNext;
				}
				while (pRecord != System.IntPtr.Zero);

				// Freed only after the loop, since each step reads pNext and the data block from
				// the native list.
				DnsRecordListFree(ppQueryResults, (int) DNSRecordFlags.DNSREC_ANSWER);
			}
			// Copies into a typed array so callers can index DNSRecordWithData directly.
			return (DNSRecordWithData[]) records.ToArray(typeof(DNSRecordWithData));
		}
		#endregion

		//-------------------------------------------------
		// ENUMS
		//-------------------------------------------------
		#region Record Flags
		private enum DNSRecordFlags
		{ 
			/// <summary>
			/// Section values held in the low two bits of a record's flags; GetSectionText tests
			/// the same bit patterns.
			/// </summary>
			DNSREC_QUESTION = 0,
			DNSREC_ANSWER = 1,
			DNSREC_AUTHORITY = 2,
			DNSREC_ADDITIONAL = 3,
		}
		#endregion

		#region DNSTypes
		private enum DNSTypes
		{ 
			/// <summary>
			/// Numeric record type codes, passed to DnsQuery as wType and compared against each
			/// record's wType. DNS_TYPE_ALL and DNS_TYPE_ANY share the value 255.
			/// </summary>
			DNS_TYPE_A=1,
			DNS_TYPE_NS=2,			
			DNS_TYPE_MD=3,		
			DNS_TYPE_MF=4,
			DNS_TYPE_CNAME=5,		
			DNS_TYPE_SOA=6,	
			DNS_TYPE_MB=7,		
			DNS_TYPE_MG=8,		
			DNS_TYPE_MR=9,		
			DNS_TYPE_NULL=10,
			DNS_TYPE_WKS=11,		
			DNS_TYPE_PTR=12,		
			DNS_TYPE_HINFO=13,	
			DNS_TYPE_MINFO=14,	
			DNS_TYPE_MX=15,             
			DNS_TYPE_TEXT=16,		
			DNS_TYPE_RP=17,		
			DNS_TYPE_AFSDB=18,	
			DNS_TYPE_X25=19,		
			DNS_TYPE_ISDN=20,	
			DNS_TYPE_RT=21,		
			DNS_TYPE_NSAP=22,	
			DNS_TYPE_NSAPPTR=23,	
			DNS_TYPE_SIG=24,         
			DNS_TYPE_KEY=25,		
			DNS_TYPE_PX=26,		
			DNS_TYPE_GPOS=27,	
			DNS_TYPE_AAAA=28,	
			DNS_TYPE_LOC=29,		
			DNS_TYPE_NXT=30,		
			DNS_TYPE_EID=31,		
			DNS_TYPE_NIMLOC=32,	
			DNS_TYPE_SRV=33,
			DNS_TYPE_ATMA=34,
			DNS_TYPE_NAPTR=35,	
			DNS_TYPE_KX=36,
			DNS_TYPE_CERT=37,
			DNS_TYPE_A6=38,
			DNS_TYPE_DNAME=39,
			DNS_TYPE_SINK=40,
			DNS_TYPE_OPT=41,
			DNS_TYPE_DS=43,
			DNS_TYPE_RRSIG=46,
			DNS_TYPE_NSEC=47,	
			DNS_TYPE_DNSKEY=48,
			DNS_TYPE_DHCID=49,
			DNS_TYPE_UINFO=100,
			DNS_TYPE_UID=101,
			DNS_TYPE_GID=102,
			DNS_TYPE_UNSPEC=103,
			
			DNS_TYPE_ADDRS=248,
			DNS_TYPE_TKEY=249,
			DNS_TYPE_TSIG=250,
			DNS_TYPE_IXFR=251,
			DNS_TYPE_AXFR=252,
			DNS_TYPE_MAILB=253,
			DNS_TYPE_MAILA=254,
			DNS_TYPE_ALL=255,
			/// <summary>
			/// These two codes lie above the 8-bit range of the other types but still fit the
			/// ushort wType field.
			/// </summary>
			DNS_TYPE_WINS = 0xff01,
			DNS_TYPE_WINSR = 0xff02,
			
			DNS_TYPE_ANY=255
		}
		#endregion

		#region QueryOptions
		private enum QueryOptions
		{
			/// <summary>
			/// Bit flags for DnsQuery_W; this class passes only DNS_QUERY_STANDARD and
			/// DNS_QUERY_NO_WIRE_QUERY.
			/// </summary>
			DNS_QUERY_ACCEPT_TRUNCATED_RESPONSE = 1,
			DNS_QUERY_BYPASS_CACHE      = 0x00000008,
			DNS_QUERY_DONT_RESET_TTL_VALUES = 0x00100000,
			DNS_QUERY_NO_HOSTS_FILE     = 0x00000040,
			DNS_QUERY_NO_LOCAL_NAME     = 0x00000020,
			DNS_QUERY_NO_NETBT          = 0x00000080,
			DNS_QUERY_NO_RECURSION      = 0x00000004,
			DNS_QUERY_NO_WIRE_QUERY     = 0x00000010,
			/// <summary>
			/// unchecked is needed because 0xff000000 exceeds int.MaxValue, so it is stored as a
			/// negative int.
			/// </summary>
			DNS_QUERY_RESERVED          = unchecked((int)0xff000000),
			DNS_QUERY_RETURN_MESSAGE    = 0x00000200,
			DNS_QUERY_STANDARD          = 0x00000000,
			DNS_QUERY_TREAT_AS_FQDN     = 0x00001000,
			DNS_QUERY_USE_TCP_ONLY      = 0x00000002,
			DNS_QUERY_WIRE_ONLY         = 0x00000100
		}
		#endregion

		//-------------------------------------------------
		// Structs
		//-------------------------------------------------
		#region DNS_A_DATA
		[StructLayout(LayoutKind.Sequential)]
		private struct DNS_A_DATA
		{
			/// <summary>
			/// Holds the address in native byte order; GetFields passes it to IPAddress unchanged.
			/// </summary>
			public uint IpAddress;
		}
		#endregion

		#region DNS_AAAA_DATA
		/// <summary>
		/// In this struct and those below, field order and sizes must follow the native layout,
		/// because PtrToStructure reads each field at a fixed offset from the data pointer.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct DNS_AAAA_DATA	/* AAAA data */
		{
			/// <summary>
			/// Sixteen address bytes viewed as eight 16-bit words; GetFields splits them back into
			/// bytes.
			/// </summary>
			public DNS_IP6_ADDRESS Ip6Address;
		}
		#endregion

		#region DNS_ATMA_DATA
		[StructLayout(LayoutKind.Sequential)]
		private struct DNS_ATMA_DATA	/* ATM address data */
		{
			/// <summary>
			/// The address type is one byte, followed by a pointer to a wide string.
			/// </summary>
			public byte AddressType;	/* BYTE address type */
			[MarshalAs(UnmanagedType.LPWStr)]
			public string Address;		/* address of ATM address */
		}
		#endregion

		#region DNS_CACHE_ENTRY
		/// <summary>
		/// reads the structure for DNS caching
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		private struct DNS_CACHE_ENTRY
		{
			/// <summary>
			/// Next entry in the list
			/// </summary>
			public IntPtr pNext;

			/// <summary>
			/// Record Name
			/// </summary>
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pszName;

			/// <summary>
			/// Record Type
			/// </summary>
			public ushort wType;

			/// <summary>
			/// Data Length
			/// </summary>
			public ushort wDataLength;

			/// <summary>
			/// Flag Collection
			/// </summary>
			public uint dwFlags;
		}
		#endregion

		#region DNS_IP6_ADDRESS
		/// <summary>
		/// Eight consecutive ushorts give exactly 16 bytes, with no padding between them.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct DNS_IP6_ADDRESS
		{
			public ushort IP6Word1;
			public ushort IP6Word2;
			public ushort IP6Word3;
			public ushort IP6Word4;
			public ushort IP6Word5;
			public ushort IP6Word6;
			public ushort IP6Word7;
			public ushort IP6Word8;
		}
		#endregion

		#region DNS_KEY_DATA
		/// <summary>
		/// Only the first key byte is declared; the rest of the key is not read.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct DNS_KEY_DATA		/* Key */
		{
			public ushort wFlags;		/* flags in net-byte order */
			public byte chProtocol;			/* protocol */
			public byte chAlgorithm;		/* algorithm */
			public byte Key;				/* one byte of key */
		}
		#endregion

		#region DNS_LOC_DATA
		[StructLayout(LayoutKind.Sequential)]
		private struct DNS_LOC_DATA		/* 1 - Location info */
		{
			/// <summary>
			/// The version is a single byte in DNS, but it is held in a ushort here to keep the
			/// following fields at their offsets.
			/// </summary>
			public ushort wVersion;		/* byte, but use WORD for padding */
			public ushort wSize;
			public ushort wHorPrec;
			public uint dwLatitude;
			public uint dwLongitude;
			public uint dwAltitude;
		}
		#endregion

		#region DNS_MINFO_DATA
		/// <summary>
		/// MINFO and RP data
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct DNS_MINFO_DATA
		{
			/// <summary>
			/// Both mailbox names are native wide-string pointers that are copied into managed
			/// strings when the struct is marshaled.
			/// </summary>
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pNameMailbox;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pNameErrorsMailbox;
		}
		#endregion

		#region DNS_MX_DATA
		/// <summary>
		/// MX, AFSDB, and RT data
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct DNS_MX_DATA
		{
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pNameExchange;
			/// <summary>
			/// The preference is read but not reported; GetFields adds only the exchange name.
			/// </summary>
			public ushort wPreference;
			public ushort wPad;
		}
		#endregion

		#region DNS_NULL_DATA
		/// <summary>
		/// NULL data
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct DNS_NULL_DATA
		{
			/// <summary>
			/// The byte count is read, but pData is marshaled as a wide string, which stops at the
			/// first zero character.
			/// </summary>
			public uint dwByteCount;	/* length of Data[] */
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pData;
		}
		#endregion

		#region DNS_NXT_DATA
		/// <summary>
		/// No path in this class reads this layout; NXT records keep a null Data.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct DNS_NXT_DATA		/* NXT data */
		{
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pNameNext;	/* next name - uncompressed only! */
			public byte bTypeBitMap;		/* bit mask of defined types */
			
		}
		#endregion

		#region DNS_PTR_DATA
		/// <summary>
		/// PTR, NS, CNAME, MB, MD, MF, and MG data
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct DNS_PTR_DATA
		{
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pNameHost;
		}
		#endregion

		#region DNS_SIG_DATA
		/// <summary>
		/// No path in this class reads this layout; SIG records keep a null Data.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct DNS_SIG_DATA		/* SIG data - RFC 2535 */
		{
            [MarshalAs(UnmanagedType.LPWStr)]
			public string pNameSigner;
			public ushort wTypeCovered;	/* type covered in the rrset */
			public byte chAlgorithm;		/* algorithm used */
			public byte chLabelCount;		/* number of labels in original rrset owner name */
			public uint dwOriginalTtl;	/* original ttl of the rrset */
			public uint dwExpiration;	/* expiration date */
			public uint dwTimeSigned;	/* time of signature */
			public ushort wKeyTag;			/* 16 bit key tag */
			public ushort Pad;
			public byte Signature;			/* signature */
    }
		#endregion

		#region DNS_SOA_DATA
		/// <summary>
		/// Two name pointers followed by five 32-bit SOA timers and counters.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct DNS_SOA_DATA		/* SOA record data */
		{
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pNamePrimaryServer;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pNameAdministrator;
			public uint dwSerialNo;
			public uint dwRefresh;
			public uint dwRetry;
			public uint dwExpire;
			public uint dwDefaultTtl;
		}
		#endregion
		
		#region DNS_SRV_DATA
		/// <summary>
		/// SRV data for RFC 2052
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct DNS_SRV_DATA
		{
			/// <summary>
			/// Pad keeps the struct a multiple of four bytes, and GetFields reports it as the last
			/// SRV entry.
			/// </summary>
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pNameNext;
			public ushort wPriority;
			public ushort wWeight;
			public ushort wPort;
			public ushort Pad;				/* keep ptrs DWORD aligned */
		}
		#endregion

		#region DNS_TKEY_DATA
		/// <summary>
		/// TKEY data
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct DNS_TKEY_DATA
		{
			/// <summary>
			/// Algorithm name
			/// </summary>
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pNameAlgorithm;
			/// <summary>
			/// These pointer fields are copied as raw addresses and are never dereferenced in this
			/// class.
			/// </summary>
			public IntPtr pAlgorithmPacket; /* Packet only */
			public IntPtr pKey;
			public IntPtr pOtherData;
			public uint dwCreateTime;
			public uint ExpireTime;
			public ushort wMode; /* Packet only */
			public ushort wError;
			public ushort wKeyLength;
			public ushort wOtherLength;
			public char cAlgNameLength;	/* Packet only */
			public bool bPacketPointers;	/* Packet only */
		}
		#endregion

		#region DNS_TSIG_DATA
		/// <summary>
		/// TSIG data
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct DNS_TSIG_DATA
		{
			/// <summary>
			/// Algorithm name
			/// </summary>
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pNameAlgorithm;
			/// <summary>
			/// As in TKEY, the pointer fields are kept as raw addresses and not followed.
			/// </summary>
			public IntPtr pAlgorithmPacket;	/* Packet only */
			public IntPtr pKey;
			public IntPtr pOtherData;
			public ulong i64CreateTime;
			public ushort wFudgeTime;
			public ushort wOriginalXid;
			public ushort wError;		/* RCODE */
			public ushort wKeyLength;
			public ushort wOtherLength;	
			public char cAlgNameLength; /* Packet only */
			public bool bPacketPointers;    /* Packet only */
		}
		#endregion
		
		#region DNS_TXT_DATA
		/// <summary>
		/// TXT, HINFO, X25, and ISDN data
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct DNS_TXT_DATA
		{
			/// <summary>
			/// pStringArray is marshaled as a single wide string, so GetFields reports one value
			/// even when dwStringCount is larger.
			/// </summary>
			public uint dwStringCount;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pStringArray;
		}
		#endregion

		#region DNS_WINSR_DATA
		/// <summary>
		/// Three 32-bit settings, then a wide-string pointer to the result domain.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct DNS_WINSR_DATA	/* Windows Internet Name Service Reverse lookup record */
		{
			public uint dwMappingFlag;
			public uint dwLookupTimeout;
			public uint dwCacheTimeout;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pNameResultDomain;
		}
		#endregion

		#region DNS_WINS_DATA
		/// <summary>
		/// The server count is followed by a single uint for WinsServers; GetFields reports no WINS
		/// fields.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct DNS_WINS_DATA
		{
			public uint dwMappingFlag;
			public uint dwLookupTimeout;
			public uint dwCacheTimeout;
			public uint cWinsServerCount;
			public uint WinsServers;
		}
		#endregion

		#region DNS_WKS_DATA
		/// <summary>
		/// WKS record data
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct DNS_WKS_DATA
		{
			/// <summary>
			/// chProtocol is a managed char, and BitMask holds only the first bitmask byte.
			/// </summary>
			public uint IpAddress;
			public char chProtocol;
			public byte BitMask;
		}
		#endregion

		#region DNS_RECORD
		/// <summary>
		/// DNS Record Structure
		/// Handled by Subclass DNSRecordWithData
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		private struct DNSRecord
		{
			/// <summary>
			/// Fixed record header; its marshaled size is what the DNSRecordWithData constructor
			/// adds to reach the data block, so adding or resizing a field here shifts every data
			/// read.
			/// </summary>
			public IntPtr pNext;
			[MarshalAs(UnmanagedType.LPWStr)]
			public string pName;
			public ushort wType;
			public ushort wDataLength;
			public uint flags;
			public uint dwTtl;
			public uint dwReserved;
		}
		#endregion
	}

}
