/*
 * Holds small helpers for an HTTP layer: an ArrayList subclass with index and length utilities, a
 * date wrapper that parses and formats HTTP-style date strings, thin network wrappers, a Stream
 * adapter with byte-level read and write calls, and a named byte payload. HttpDate parses strings
 * by trying every pattern in its shared DateFormats table through ParseDateCore. It can shift the
 * result by an hour for daylight saving. It formats through FormatWithOffset, which removes the
 * colon from numeric offsets. StreamAdapter converts implicitly to and from Stream, so callers can
 * pass either form where the other is expected.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using nsoftware.Sys.Internal.Public;

namespace HttpOpsl
{
    /// <summary>
    /// ArrayList with helper methods that wrap indexer, insert and range calls, plus a bracketed
    /// ToString and a typed Clone.
    /// </summary>
    internal sealed class BracketList : ArrayList
    {
        public BracketList()
        {
        }

        public BracketList(ICollection items) : base(items)
        {
        }

        public BracketList(int capacity) : base(capacity)
        {
        }

        internal int GetCount()
        {
            int count = Count;
            return count;
        }

        /// <summary>
        /// Resizes the list to exactly length items. With Count 5 and length 3, the last 2 items
        /// are removed; with length 7, two null entries are appended. A negative length reaches
        /// RemoveRange and throws ArgumentOutOfRangeException.
        /// </summary>
        internal void TruncateFrom(int length)
        {
            bool grow = length >= Count;
            if (!grow)
            {
                RemoveRange(length, Count - length);
            }
            else
            {
                while (length > Count)
                {
                    Add(null);
                }
            }
        }

        /// <summary>
        /// Overwrites the slot at index through the indexer rather than shifting items, so index
        /// must already be below Count.
        /// </summary>
        internal void InsertItem(object value, int index)
        {
            this[index] = value;
        }

        internal void AddItem(object value)
        {
            Add(value);
        }

        internal void AppendRange(ICollection items)
        {
            AddRange(items);
        }

        /// <summary>
        /// Same as InsertItem with the arguments swapped: it replaces the item and does not insert.
        /// </summary>
        internal void InsertAtIndex(int index, object value)
        {
            InsertItem(value, index);
        }

        /// <summary>
        /// True insertion: items at index and above shift up by one, and index may equal Count to
        /// append.
        /// </summary>
        internal void InsertValue(object value, int index)
        {
            Insert(index, value);
        }

        /// <summary>
        /// Throws a bare Exception on an empty list instead of returning null, so callers should
        /// check IsEmpty first.
        /// </summary>
        internal object PeekLast()
        {
            object last;
            bool hasItems = !(Count == 0);
            if (!hasItems)
            {
                throw new Exception();
            }

            last = this[Count - 1];
            return last;
        }

        internal bool IsEmpty()
        {
            bool empty = Count == 0;
            return empty;
        }

        internal object ElementAt(int index)
        {
            object item = this[index];
            return item;
        }

        internal object GetItem(int index)
        {
            object item = this[index];
            return item;
        }

        internal new bool Contains(object value)
        {
            int index = IndexOf(value);
            bool found = !(index == -1);
            bool result;
            bool missing = !found;
            if (!missing)
            {
                RemoveAt(IndexOf(value));
            }

            result = found;
            return result;
        }

        internal new void RemoveAt(int index)
        {
            base.RemoveAt(index);
        }

        /// <summary>
        /// Produces text such as "[a, 2, b]". Convert.ToString turns a null element into an empty
        /// string, so a null middle item prints as "[a, , b]".
        /// </summary>
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append('[');
            for (int i = 0; i < Count; i++)
            {
                if (i > 0)
                {
                    builder.Append(", ");
                }

                builder.Append(Convert.ToString(this[i]));
            }

            builder.Append(']');
            string text = builder.ToString();
            return text;
        }

        /// <summary>
        /// The new list holds the same element references as this one; the elements themselves are
        /// not cloned.
        /// </summary>
        public override object Clone()
        {
            object copy = new BracketList(this);
            return copy;
        }

        internal static Type ResolveObjectType<T0>(T0 value, int key1, short key2)
        {
            return value.GetType();
        }

        /// <summary>
        /// Plain field holder with no behaviour of its own.
        /// </summary>
        internal sealed class EntryInfo
        {
            internal string Key;
            internal string Value;
            internal int Flags;
            internal CertificateInfo Owner;
            internal EntryInfo()
            {
            }
        }
    }
    /// <summary>
    /// Wraps a single DateTime and converts it to and from text using the en-US format info set up
    /// in the static constructor.
    /// </summary>
    internal sealed class HttpDate
    {
        public static string[] DateFormats;
        private static DateTimeFormatInfo formatInfo;
        /// <summary>
        /// Formats the moment of the call, because the parameterless constructor captures
        /// DateTime.Now.
        /// </summary>
        public static string FormatCurrent(string format)
        {
            string text = new HttpDate().FormatDate(format);
            return text;
        }

        internal static DateTime ParseRfcDate(string date)
        {
            DateTime result = ParseDateInternal(date, true);
            return result;
        }

        internal static DateTime ParseDateInternal(string date, bool adjustDaylight)
        {
            DateTime result = ParseDateCore(date, DateFormats, adjustDaylight);
            return result;
        }

        /// <summary>
        /// ParseExact accepts the first pattern in formats that matches, allowing extra whitespace.
        /// Any failure here, including a null date, surfaces as HttpOpsException 202. Exceptions
        /// from the daylight-saving step are swallowed, and the unadjusted parse is kept.
        /// </summary>
        internal static DateTime ParseDateCore(string date, string[] formats, bool adjustDaylight)
        {
            DateTime parsed;
            RegistryKey key;
            bool disabled;
            TimeZone zone;
            DateTime result;
            try
            {
                parsed = DateTime.ParseExact(date, formats, formatInfo, DateTimeStyles.AllowWhiteSpaces);
                bool skip = !adjustDaylight;
                if (!skip)
                {
                    try
                    {
                        // The adjustment runs only when this registry key exists and
                        // DisableAutoDaylightTimeSet is not 1. A value that is not an int makes
                        // the cast throw, which the inner catch absorbs.
                        key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\TimeZoneInformation");
                        skip = (key == null);
                        if (!skip)
                        {
                            disabled = (int)key.GetValue("DisableAutoDaylightTimeSet", 0) == 1;
                            skip = disabled;
                            if (!skip)
                            {
                                zone = TimeZone.CurrentTimeZone;
                                // Corrects the one-hour gap between the parsed time's season and
                                // the current one. If the parsed date is in daylight time but now
                                // is not, one hour is subtracted. If the parsed date is outside
                                // daylight time but now is inside it, one hour is added. Otherwise
                                // the value is left unchanged.
                                skip = !zone.IsDaylightSavingTime(parsed) || zone.IsDaylightSavingTime(DateTime.Now);
                                if (!skip)
                                {
                                    parsed = parsed.AddHours(-1d);
                                }
                                else
                                {
                                    skip = zone.IsDaylightSavingTime(parsed) || !zone.IsDaylightSavingTime(DateTime.Now);
                                    if (!skip)
                                    {
                                        parsed = parsed.AddHours(1d);
                                    }
                                }
                            }

                            key.Close();
                        }
                    }
                    catch
                    {
                    }
                }

                result = parsed;
            }
            catch (Exception)
            {
                throw new HttpOpsException(202, "Date string is in an unknown format.");
            }

            return result;
        }

        /// <summary>
        /// After formatting, the regex removes the colon from a numeric offset, so "12:00:00
        /// +05:30" becomes "12:00:00 +0530". Formatting errors are rethrown as HttpOpsException
        /// 202.
        /// </summary>
        internal static string FormatWithOffset(DateTime date, string format)
        {
            string text;
            string result;
            try
            {
                text = date.ToString(format, formatInfo);
                result = Regex.Replace(text, @"([+-]\d\d):(\d\d)", "$1$2");
            }
            catch (Exception)
            {
                throw new HttpOpsException(202, "Could not understand date format string.");
            }

            return result;
        }

        /// <summary>
        /// Captures local time at construction; later calls format that fixed moment, not the
        /// current time.
        /// </summary>
        public HttpDate() : this(DateTime.Now)
        {
        }

        /// <summary>
        /// Storage for the wrapped moment; ToDateTime reads it back unchanged.
        /// </summary>
        private CryptoKeyHandle.TimeHolder holder = new CryptoKeyHandle.TimeHolder();
        public HttpDate(DateTime date)
        {
            HttpDate self = this;
            DateTime value = date;
            self.holder.Time = value;
        }

        /// <summary>
        /// Starts from the Unix epoch in UTC and offsets it by milliseconds through TimeHelpers.
        /// The result passes through AttributeListCodec before it is stored.
        /// </summary>
        public HttpDate(long milliseconds)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            epoch = TimeHelpers.AddMilliseconds(ref epoch, milliseconds, 'ě', 311);
            HttpDate self = this;
            DateTime local = AttributeListCodec.ToLocalTimestamp(ref epoch, 579, 'ț');
            self.holder.Time = local;
        }

        public override string ToString()
        {
            // This pattern also appears in DateFormats, so ParseRfcDate can read this output back,
            // subject to its daylight-saving shift.
            string text = FormatDate("MM/dd/yyyy HH:mm:ss");
            return text;
        }

        public string FormatDate(string format)
        {
            string text = FormatWithOffset(ToDateTime(), format);
            return text;
        }

        public DateTime ToDateTime()
        {
            DateTime date = this.holder.Time;
            return date;
        }

        /// <summary>
        /// Fills the pattern table once per process. It mixes custom RFC-style patterns with
        /// single-letter standard specifiers such as "R", "s" and "u". The en-US format info makes
        /// day and month names parse and print in English whatever the current culture is.
        /// </summary>
        static HttpDate()
        {
            string[] formats = new string[28];
            formats[0] = "ddd, d MMM yy HH:mm:ss zzz";
            formats[1] = "ddd, d MMM yyyy HH:mm:ss zzz";
            formats[2] = "d MMM yy HH:mm:ss zzz";
            formats[3] = "d MMM yyyy HH:mm:ss zzz";
            formats[4] = "MM/dd/yyyy HH:mm:ss";
            formats[5] = "ddd, d MMM yy HH:mm:ss zz";
            formats[6] = "ddd, d MMM yyyy HH:mm:ss zz";
            formats[7] = "ddd, d MMM yy HH:mm:ss zzz";
            formats[8] = "ddd, d MMM yyyy HH:mm:ss zzz";
            formats[9] = "ddd, d MMM yy HH:mm:ss z";
            formats[10] = "ddd, d MMM yyyy HH:mm:ss z";
            formats[11] = "ddd, dd MMM yyyy HH:mm:ss 'GMT'";
            formats[12] = "dddd, MMMM dd, yyyy h:mm:ss tt";
            formats[13] = "dddd, MMMM dd yyyy h:mm tt";
            formats[14] = "R";
            formats[15] = "s";
            formats[16] = "U";
            formats[17] = "u";
            formats[18] = "G";
            formats[19] = "g";
            formats[20] = "F";
            formats[21] = "f";
            formats[22] = "yyMMddHHmmssZ";
            formats[23] = "yyyyMMddHHmmssZ";
            formats[24] = "yyMMddHHmmsszzzz";
            formats[25] = "yyyyMMddHHmmsszzzz";
            formats[26] = "yyyyMMddHHmmssffff";
            formats[27] = "dd-MMM-yyyy HH:mm:ss";
            DateFormats = formats;
            formatInfo = new CultureInfo("en-US").DateTimeFormat;
        }
    }
    internal sealed class NetworkHelpers2
    {
        /// <summary>
        /// WebRequest.Create picks the concrete request type from the URI scheme, for example an
        /// HttpWebRequest for an http URI.
        /// </summary>
        internal static WebRequest CreateRequest<T0>(T0 uri, char key1, char key2) where T0 : Uri
        {
            WebRequest request = WebRequest.Create(uri);
            return request;
        }

        internal static int GetChainElementCount(nint chain, int key1, char key2)
        {
            int count = CertMgrLib.GetChainElemCount(chain);
            return count;
        }
    }
    /// <summary>
    /// Forwards each call to the wrapped stream, so methods other than CloseStream throw
    /// NullReferenceException when the stream is null.
    /// </summary>
    internal class StreamAdapter
    {
        protected internal Stream stream;
        internal long basePosition;
        internal long baseLength;
        internal bool isDisposed;
        internal byte[] pendingBuffer;
        internal int bufferOffset;
        internal bool isMarked;
        internal IOException lastError;
        internal bool isAsync;
        internal long lengthHint;
        internal string label;
        internal StreamAdapter(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Defaults to an in-memory stream, which is the only case where ToArray returns data.
        /// </summary>
        internal StreamAdapter() : this(new MemoryStream())
        {
        }

        /// <summary>
        /// Both conversions map null to null. Converting a Stream creates a fresh adapter each
        /// time, so the adapter's other fields start at their defaults.
        /// </summary>
        public static implicit operator Stream(StreamAdapter adapter)
        {
            Stream inner = (adapter != null ? adapter.stream : null);
            return inner;
        }

        public static implicit operator StreamAdapter(Stream inner)
        {
            StreamAdapter adapter = (inner == null ? null : new StreamAdapter(inner));
            return adapter;
        }

        public virtual bool IsReady()
        {
            bool canSeek = this.stream.CanSeek;
            return canSeek;
        }

        /// <summary>
        /// Bytes left between Position and Length, masked to 31 bits so the result is non-negative.
        /// Length 10 and position 4 give 6; a remainder of 2^31 + 5 gives 5. A non-seekable stream
        /// throws NotSupportedException on Length.
        /// </summary>
        public virtual int GetLength32()
        {
            int length = (int)(this.stream.Length - this.stream.Position & 2147483647L);
            return length;
        }

        /// <summary>
        /// Moves relative to the current position, not the start, and returns the new absolute
        /// position.
        /// </summary>
        public virtual long SeekTo(long offset)
        {
            long position = this.stream.Seek(offset, SeekOrigin.Current);
            return position;
        }

        public virtual int ReadByteValue()
        {
            int value = this.stream.ReadByte();
            return value;
        }

        public virtual int ReadInto(byte[] buffer)
        {
            int read = ReadBlock(buffer, 0, buffer.Length);
            return read;
        }

        /// <summary>
        /// A zero result becomes -1, so end of data and a request for zero bytes both return -1; a
        /// positive count is returned as is.
        /// </summary>
        public virtual int ReadBlock(byte[] buffer, int offset, int count)
        {
            int read = CertificateDecoder.ReadFromStream(this.stream, buffer, offset, count, 777, 816);
            int result = ((read == 0 ? -1 : read));
            return result;
        }

        public virtual void WriteText(string text)
        {
            WriteBytes(CertificateCodec.EncodeUtf8(text));
        }

        /// <summary>
        /// Only the low 8 bits are written: 300 is stored as 44, and the same truncation applies to
        /// the long and char variants below.
        /// </summary>
        public virtual void WriteByte(int value)
        {
            this.stream.WriteByte((byte)value);
        }

        public virtual void WriteLongByte(long value)
        {
            this.stream.WriteByte((byte)value);
        }

        public virtual void WriteCharByte(char value)
        {
            this.stream.WriteByte((byte)value);
        }

        public virtual void WriteRange(byte[] buffer, int offset, int count)
        {
            this.stream.Write(buffer, offset, count);
        }

        public virtual void WriteBytes(byte[] buffer)
        {
            WriteRange(buffer, 0, buffer.Length);
        }

        public virtual byte[] ToArray()
        {
            // Returns null for any stream that is not a MemoryStream rather than reading the
            // stream out.
            byte[] data = (this.stream is MemoryStream ? ((MemoryStream)this.stream).ToArray() : null);
            return data;
        }

        /// <summary>
        /// The only member that tolerates a null stream, which makes it safe to call more than once
        /// in cleanup paths.
        /// </summary>
        public virtual void CloseStream()
        {
            bool missing = (this.stream == null);
            if (!missing)
            {
                this.stream.Close();
            }
        }

        public virtual void FlushStream()
        {
            this.stream.Flush();
        }

        internal static GroupCollection GetGroups<T0>(T0 match, int key1, char key2) where T0 : Match
        {
            GroupCollection groups = match.Groups;
            return groups;
        }
    }
    /// <summary>
    /// Pairs a label with a byte payload and a constructed flag, all supplied through the
    /// constructor.
    /// </summary>
    internal sealed class ContentBlob : EncodedValueBase
    {
        private String label;
        /// <summary>
        /// The defaults set in the first three lines are immediately overwritten. The data array is
        /// stored as given, unlike SetData, which passes through CertificateCodec.CopyOrEmptyBytes.
        /// </summary>
        public ContentBlob(String name, byte[] data, Boolean constructed)
        {
            this.label = "";
            this.ContentBytes = new byte[0];
            this.IsConstructed = false;
            this.label = name;
            this.ContentBytes = data;
            this.IsConstructed = constructed;
        }

        public String GetLabel2()
        {
            string name = this.label;
            return name;
        }

        public byte[] GetData()
        {
            byte[] data = this.ContentBytes;
            return data;
        }

        public Boolean GetOsMajorVersion()
        {
            bool constructed = this.IsConstructed;
            return constructed;
        }

        public void SetData(Byte[] data)
        {
            this.ContentBytes = CertificateCodec.CopyOrEmptyBytes(data);
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the clone and the original share the same ContentBytes
        /// array until SetData replaces it on one of them.
        /// </summary>
        public override Object Clone()
        {
            object copy = MemberwiseClone();
            return copy;
        }

        /// <summary>
        /// Each argument is cast with "as string", so a non-string becomes null. Regex.Replace then
        /// throws ArgumentNullException.
        /// </summary>
        internal static string ReplacePattern<T0, T1, T2>(T0 input, T2 pattern, T1 replacement, short key1, short key2) where T0 : class where T1 : class where T2 : class
        {
            string result = Regex.Replace(input as string, pattern as string, replacement as string);
            return result;
        }
    }
}
