/*
 * Turns a user's server-list string into a list of computer names and supplies helpers for reading
 * values. An empty string gives the local machine name, which GetWhoAmI reads through WMI and the
 * caller passes in. A string with an asterisk asks the network API for all visible servers.
 * Otherwise the string is split on spaces, and double quotes keep names that contain spaces
 * together. Other helpers turn objects into strings or typed values, set up or write an event log
 * chosen by a key pair, and pass license data on to SignLicense.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Management;
using System.Text.RegularExpressions;

namespace MelmeTro.SysOps
{
   public class SystemOperation {

       /// <summary>
       /// Descriptor text for the computer parameter: an input holding the server list that
       /// GetServerList parses, and an output holding the source computer's name.
       /// </summary>
       public const string COMPUTER = "<input name=computer desc='Servers to query. Leave empty for this computer, otherwise separate names with spaces.  Use double-quotes for names with embedded spaces. Enter * for all servers.' default=''/>\r\n" +
               "                                         <output name=computer desc='The name of the computer from which this data was extracted.'/>";

       public const string NS = "<ns prefix=sys name=http://www.vendor.example/ns?SysOps/v1/>";


       /// <summary>
       /// Unicode marshalling sends the server and domain arguments as wide strings, matching the
       /// LPCWSTR parameters of the native call.
       /// </summary>
       [DllImport("netapi32.dll", CharSet = CharSet.Unicode)]

       public static extern int NetServerEnum(
       string SvrName,                    //_In_   LPCWSTR servername
       int Lvl,                        //_In_   DWORD level
       out IntPtr BuffPtr,              //_Out_  LPBYTE *bufptr
       int MaxPref,                    //_In_   DWORD prefmaxlen
       ref int nRead,                  //_Out_  LPDWORD entriesread
       ref int nEnt,                   //_Out_  LPDWORD totalentries
       uint SvrType,                   //_In_   DWORD servertype
       string Domain,                     //_In_   LPCWSTR domain
       int hResume                     //_Inout_DWORD *resume_handle
       );

       /// <summary>
       /// Releases the buffer that NetServerEnum allocated; it has to be called once the entries
       /// have been copied out.
       /// </summary>
       [DllImport("netapi32.dll")]
       public static extern int NetApiBufferFree(IntPtr Buff);

       /// <summary>
       /// computer must not be null, because its Length is read first. An asterisk anywhere in it,
       /// as in "a*b", triggers network enumeration instead of parsing.
       /// </summary>
       public ArrayList GetServerList(string computer, string WhoAmI) {
             ArrayList result = new ArrayList();

               if (computer.Length>0)
               {
                   if (computer.IndexOf("*")>=0)
                   {
                       IntPtr Ptr;
                       // A preferred maximum length of -1 lets the API allocate as much as it
                       // needs, so a single call returns every entry.
                       int MaxPref = -1;
                       int Read = 0;
                       int Ent = 0;
                       int Res = 0;

                       // Level 101 fills SERVER_INFO_101 records, and the all-ones server type
                       // matches servers of any type.
                       Res = NetServerEnum(null, 101, out Ptr, MaxPref, ref Read, ref Ent, 0xFFFFFFFF, null, 0);

                       int i;
                       long iter = Ptr.ToInt64();
                       for (i = 0; i < Read; i++)
                       {
                           // Entries sit one after another in the buffer, so each one is read at
                           // iter and then iter moves on by the managed size of the struct.
                           SERVER_INFO_101 ctlrInfo = (SERVER_INFO_101)Marshal.PtrToStructure(new IntPtr(iter), typeof(SERVER_INFO_101));
                           result.Add((ctlrInfo.Name));
                           iter += Marshal.SizeOf(ctlrInfo);
                       }

                       // PtrToStructure has already copied the names into managed strings, so
                       // freeing the buffer afterwards leaves the results valid.
                       NetApiBufferFree(Ptr);
                   }
                   else
                   {
                       if (computer.IndexOf("\"") < 0)
                       {
                           // Every match is a run of non-space characters plus the spaces before
                           // it. For "a  b" the matches are "a" and "  b", which trims to "b".
                           Regex r = new Regex("[ ]*[^ ]+");
                           foreach( Match m in r.Matches(computer))
                           {
                               result.Add(m.Value.Trim());
                           }
                       }
                       else
                       {
                           // Quote-aware scan. For "\"my srv\" b", the quoted token gives "my
                           // srv", the rest trims to "b", and "b" has no space, so it is added
                           // last and the loop ends.
                           String s = computer.Trim();
                           while (s.Length> 0)
                           {
                               if (s.Substring(0, 1) == "\"")
                               {
                                   int pos=s.IndexOf("\"",1);
                                   if (pos < 0)
                                   {
                                       // An opening quote with no closing quote stops parsing with
                                       // error code svr01.
                                       throw new RSBException("svr01", "Delimiter missing in server list");
                                   }
                                   result.Add( s.Substring(1, pos-1) );
                                   s = (s + " ").Substring(pos+1).Trim();
                               }
                               else
                               {
                                   int pos = s.IndexOf(" ");
                                   if (pos < 0)
                                   {
                                       result.Add(s);
                                       s = "";
                                   }
                                   else
                                   {
                                       result.Add(s.Substring(0, pos));
                                       s = s.Substring(pos).Trim();
                                   }
                               }
                           }

                       }
                   }

               }
               else
               {
                   result.Add(WhoAmI);
               }
               return result;
       }

       /// <summary>
       /// Any failure while connecting or querying returns "". If there are several records, the
       /// last Name wins, and an empty result also gives "".
       /// </summary>
       public string GetWhoAmI() {
           string result = "";
           ManagementObjectSearcher wqBus = new ManagementObjectSearcher();
           ManagementObjectCollection moc;
           try
           {
               ManagementScope ms1 = new ManagementScope(@"\\.\root\cimv2");
               ms1.Connect();
               ObjectQuery wq = new ObjectQuery("Select * from Win32_ComputerSystem");
               wqBus = new ManagementObjectSearcher(ms1, wq);
               moc = wqBus.Get();
           }
           catch (Exception)
           {
               wqBus.Dispose();
               return "";
           }
           foreach (ManagementObject record in moc)
           {
               result = Convert.ToString(record["Name"]);
           }
           wqBus.Dispose();
           return result;

       }

       /// <summary>
       /// Null becomes "", and any other value goes through Convert.ToString.
       /// </summary>
       public string GetValue( object obj) {
            string result = "";
            if (obj != null)
            {
                result = Convert.ToString(obj);
            }
            return result;
        }

        /// <summary>
        /// Reads a value as T, with null read as "".
        /// </summary>
        public T Get<T>(object obj) {
            // The value always passes through a string first, so null becomes "". For numeric T,
            // Convert.ChangeType("") then throws a FormatException.
            return (T)Convert.ChangeType(GetValue(obj), typeof(T));
        }

        /// <summary>
        /// Returns whatever SysOpsi.ByteTables.SignLicense produces for the data, with no change.
        /// </summary>
        public string CheckLicense(string data) {
            return SysOpsi.ByteTables.SignLicense(data);
        }

        /// <summary>
        /// The key pair picks what value sets: XOR 15 the source, 16 the log name, 17 writes it as
        /// an entry.
        /// </summary>
        internal static void WriteEventLogEntry<T0, T1>(T0 log, T1 value, int key, int salt) where T0 : System.Diagnostics.EventLog where T1 : class
        {
            // Example: key 5 and salt 10 give 15, and minus 15 gives case 0. Any value other than
            // 0 or 1 falls to default and writes an entry. A value that is not a string is passed
            // on as null.
            switch ((key ^ salt) - 15)
            {
                case 0:
                    log.Source = value as string;
                    break;
                case 1:
                    log.Log = value as string;
                    break;
                default:
                    log.WriteEntry(value as string);
                    break;
            }
        }

        /// <summary>
        /// Holds a host name and a description; no code here reads or writes it.
        /// </summary>
        internal sealed class ServerEntry
        {
            internal string Host;
            internal string Description;
        }

        /// <summary>
        /// Sequential layout makes the fields follow the native record's order, so PtrToStructure
        /// reads them at the right offsets and SizeOf gives the step between entries.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SERVER_INFO_101
        {
            [MarshalAs(UnmanagedType.U4)]
            public uint PlatformID;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Name;
            [MarshalAs(UnmanagedType.U4)]
            public uint VerMajor;
            [MarshalAs(UnmanagedType.U4)]
            public uint VerMinor;
            [MarshalAs(UnmanagedType.U4)]
            public uint Type;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string Note;
        }

   }
}
