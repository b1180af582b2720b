/*
 * Gathers the local addresses of one address family by issuing a socket control request and
 * walking the records it returns, and adds small helpers for byte parsing, fixed-width date
 * parsing and formatting, and a plain IAsyncResult holder. ResolveAddresses fills a managed
 * buffer, copies it into a native block, reads a record count and then one record per step,
 * building IPv4 or IPv6 addresses from raw bytes. DateFormatter2 keeps a single pattern string,
 * set by a constructor or SetPattern, that both ParseDateTime and FormatDate read, so changing it
 * changes both. AsyncResult takes its state and flags only through its constructors.
 */
namespace QuadeRix
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Net;
    using System.Net.Sockets;
    using System.Runtime.InteropServices;
    using uint08 = System.Byte;
    internal sealed class AddressResolver2
    {
        /// <summary>
        /// Control code handed to PerformSocketControl in ResolveAddresses.
        /// </summary>
        private const uint InterfaceListControlCode = 1207959574u;
        /// <summary>
        /// Returns one IPAddress per record reported for the chosen family, in the order the
        /// records appear; the list is created as an ArrayList, so the final cast never yields
        /// null.
        /// </summary>
        internal static ArrayList ResolveAddresses(bool isIPv6)
        {
            // The native block is 2048 bytes, the same size as the managed buffer, so copying
            // buffer.Length bytes into it stays in bounds; it is released with Marshal.FreeHGlobal
            // after the loop.
            var block = HopRecord.AllocateNativeBlock(2048, 379, 281);
            IList addressList = new ArrayList();
            Socket socket = null;
            if (isIPv6)
            {
#pragma warning disable CA1416 // Validate platform compatibility
                socket = new Socket(AddressFamily.InterNetworkV6, SocketType.Stream, ProtocolType.IP);
#pragma warning restore CA1416 // Validate platform compatibility
            }
            else
            {
                socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.IP);
            }
            var buffer = new uint08[2048];
            GCHandle pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            // An empty input array is sent and the reply lands in the 2048-byte buffer, which caps
            // how many records can be read.
            HttpConnectionFacade.PerformSocketControl<Socket>(socket, unchecked((int)InterfaceListControlCode), new uint08[0], buffer, 'ɮ', 'ɸ');
            LocalFileService.CopyBuffer(buffer, 0, block, buffer.Length, 1000, 'π');
            // The Int32 at offset 0 of the copied block is the record count; a count of zero skips
            // the loop and returns an empty list.
            var count = MySqlKeys.ReadInt32At(block, 0, 'ɼ', 563);
            for (int counter = 0, offset = ProtocolHandler.ReadPointerSize('C', 37); counter < count; counter++)
            {
                // Block address plus the current offset is passed to ResolveCertHandle to obtain
                // entry, the location the address bytes are read from.
                var entry = BreakOutsideLoopException.ResolveCertHandle(new IntPtr(PointerSupport.PointerToLong(ref block, 'Ρ', 970) + offset), 468, 'Ǭ');
                var entryValue = MySqlKeys.ReadInt32At(block, offset + ProtocolHandler.ReadPointerSize('ɪ', 524), 'ϖ', 921);
                IPAddress readAddress;
                if (isIPv6)
                {
                    var ipBytes = new uint08[16];
                    for (int i = 0; i < ipBytes.Length; i++)
                    {
                        // For IPv6, bytes 8 through 23 of entry form the 16-byte address.
                        ipBytes[i] = ConnectionWrapper4.ReadByteAt(entry, 8 + i, 'Ǝ', 432);
                    }
                    readAddress = new IPAddress(ipBytes);
                    // The Int32 at offset 24 of entry is passed to ApplyScopeId with the new
                    // address.
                    MelmeTro.includes.databaseSettingsFormEnd_rst.ApplyScopeId<IPAddress>(readAddress, MySqlKeys.ReadInt32At(entry, 24, '˥', 682), 115, '(');
                    ConnectionFacade5.ValuesEqual<object, object>(IPAddress.IPv6Loopback, readAddress, 725, 652);
                }
                else
                {
                    var ipBytes = new uint08[4];
                    for (int i = 0; i < ipBytes.Length; i++)
                    {
                        // For IPv4, bytes 4 through 7 of entry form the 4-byte address.
                        ipBytes[i] = ConnectionWrapper4.ReadByteAt(entry, 4 + i, 'ȴ', 522);
                    }
                    readAddress = new IPAddress(ipBytes);
                }
                addressList.Add(readAddress);
                // Each record spans two pointer widths, so on a 64-bit process the offset grows by
                // 16 per record.
                offset += IntPtr.Size * 2;
            }
            pin.Free();
            Marshal.FreeHGlobal(block);
            var result = addressList as ArrayList;
            return result;
        }
        /// <summary>
        /// Casts value through object to string, so a non-string T1 throws InvalidCastException,
        /// while a null value makes byte.TryParse return false.
        /// </summary>
        internal static bool TryParseByte<T0, T1>(T1 value, NumberStyles styles, T0 provider, ref byte result, short f, char i) where T0 : IFormatProvider where T1 : class
        {
            return byte.TryParse((string)(object)value, styles, provider, out result);
        }
        /// <summary>
        /// Auto layout lets the runtime order the three strings, so this struct cannot be marshaled
        /// to native code.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct AddressRecord
        {
            internal string Host;
            internal string Label;
            internal string Detail;
        }
    }
    internal sealed class DateFormatter2
    {
        internal DateFormatter2() : this("")
        {
        }
        private string pattern = "";
        internal DateFormatter2(string dateFormat)
        {
            pattern = dateFormat;
        }
        public DateTime ParseDateTime(string dateString)
        {
            // The input must be exactly as long as the pattern, because each pattern position is
            // matched to the character at the same index; otherwise a plain Exception is thrown.
            if (EncodeStream.GetStringLength<string>(dateString, 524, 571) != EncodeStream.GetStringLength<string>(pattern, 211, 228))
            {
                throw new Exception();
            }
            int _year;
            int _month;
            int _day;
            int _hour;
            int _minute;
            int _second;
            int _millisecond;
            _year = 0;
            _month = 0;
            _day = 0;
            _hour = 0;
            _minute = 0;
            _second = 0;
            _millisecond = 0;
            // Each pattern letter adds the digit at the same index to its field, and any other
            // character, such as a separator, is skipped; pattern "HH:mm" with "09:30" gives hour
            // 9 and minute 30.
            for (int i = 0; i < pattern.Length; i++)
            {
                var _where = DotStuffedReader.CharAt<string>(pattern, i, '˻', 747);
                switch (_where)
                {
                    case 'y':
                        _year = _year * 10 + NumberParser.ParseIntValue<string>(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", DotStuffedReader.CharAt<string>(dateString, i, 'ɑ', 577), 523, 518), 867, 818);
                        break;
                    case 'M':
                        _month = _month * 10 + NumberParser.ParseIntValue<string>(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", DotStuffedReader.CharAt<string>(dateString, i, '\u0084', 148), 8, 5), 592, 513);
                        break;
                    case 'd':
                        _day = _day * 10 + NumberParser.ParseIntValue<string>(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", DotStuffedReader.CharAt<string>(dateString, i, 'ɏ', 607), 40, 37), 918, 967);
                        break;
                    case 'H':
                        _hour = _hour * 10 + NumberParser.ParseIntValue<string>(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", DotStuffedReader.CharAt<string>(dateString, i, '\u008B', 155), 406, 411), 522, 603);
                        break;
                    case 'm':
                        _minute = _minute * 10 + NumberParser.ParseIntValue<string>(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", DotStuffedReader.CharAt<string>(dateString, i, 'ʞ', 654), 775, 778), 26, 75);
                        break;
                    case 's':
                        // Seconds and milliseconds use int.Parse directly, so a non-digit there
                        // throws FormatException.
                        _second = _second * 10 + int.Parse("" + dateString[i]);
                        break;
                    case 'S':
                        _millisecond = _millisecond * 10 + int.Parse("" + dateString[i]);
                        break;
                }
            }
            // Fields the pattern lacks stay 0, so a pattern without y, M or d makes this
            // constructor throw ArgumentOutOfRangeException, as does any out-of-range value such
            // as month 13.
            var _value = new DateTime(_year, _month, _day, _hour, _minute, _second, _millisecond);
            return _value;
        }
        public void SetPattern(string dateFormat)
        {
            pattern = dateFormat;
        }
        public string FormatDate(DateTime date)
        {
            // The pattern goes through ReplaceCharacters with 'S' and 'f' and is joined with "{0:"
            // and "}", and string.Format then applies it to date, so 'S' positions come out as the
            // .NET fraction-of-second specifier.
            var formatted = string.Format(TransferPump.ReplaceText<string, string, string>("{0:", ServiceClient.ReplaceCharacters<string>(pattern, 'S', 'f', 691, 'ʛ'), "}", '˨', 'ˣ'), (object)date);
            return formatted as string;
        }
    }
    internal class AsyncResult : IAsyncResult
    {
        /// <summary>CharBuilder's buffer: the characters, the count used and the capacity.</summary>
        internal sealed class ReadState
        {
            internal char[] chars;
            internal int index;
            internal int count;
        }
        internal object StateObject;
        internal bool CompletedFlag;
        internal bool FinishedFlag;
        /// <summary>
        /// The constructors chain, each setting one more value, so the flags default to false when
        /// omitted.
        /// </summary>
        internal AsyncResult(object stateObject)
        {
            StateObject = stateObject;
        }
        internal AsyncResult(object stateObject, bool completedSynchronously) : this(stateObject)
        {
            CompletedFlag = completedSynchronously;
        }
        internal AsyncResult(object stateObject, bool completedSynchronously, bool isCompleted) : this(stateObject, completedSynchronously)
        {
            FinishedFlag = isCompleted;
        }
        public object AsyncState => StateObject;
        public bool CompletedSynchronously => CompletedFlag;
        public bool IsCompleted => FinishedFlag;
        /// <summary>
        /// Always null, so callers cannot block on this result and must check IsCompleted instead.
        /// </summary>
        public System.Threading.WaitHandle AsyncWaitHandle => (System.Threading.WaitHandle)(System.MarshalByRefObject)null;
    }
}
