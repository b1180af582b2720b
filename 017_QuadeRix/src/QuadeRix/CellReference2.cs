using System;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;

using FileAccess = System.IO.FileAccess;
using MelmeTro;
using MelmeTro.ExcelOps;

namespace QuadeRix {
    public class CellReference2 {
        public const int MaxRowIndex = 1048575;
        /// <summary>
        /// Largest column index supported in an Excel worksheet
        /// </summary>
        public const int MaxColumnIndex = 16383;
        private static Regex cellNamePattern = new Regex("^[a-zA-Z]{1,3}[0-9]+$");

        /// <summary>
        /// Converts an excel column name to an index
        /// </summary>
        /// <param name="column"> the column name </param>
        /// <returns> the numeric index </returns>
        public static int ColumnNameToIndex(string column) {
            int index = 0;

            for (int i = 0; i < EncodeStream.GetStringLength<string>(column, 456, 511); i++) {
                index = index * 26 + DotStuffedReader.CharAt<string>(column, i, '\u0003', 19) - 65 + 1;
            }

            index--;
            return index;
        }

        /// <summary>
        /// Converts an index to a character column heading
        /// </summary>
        /// <param name="index"> the index </param>
        /// <returns> the char column heading </returns>
        public static string ColumnIndexToName(int index) {
            TextBuilder name = new TextBuilder();
            index++;

            while (index > 0) {
                int remainder = index % 26;
                remainder = remainder == 0 ? 26 : remainder;
                index = (index - remainder) / 26;
                name.InsertAt(0, MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((char) (65 + remainder - 1), "", 159, 146));
            }

            return EdiHelpers.FormatAsString<object>(name, 'Ȼ', 637) as string;
        }

        /// <summary>
        /// Checks whether the cellName is a legal Excel name (e.g., A2 is valid, but Q100000 is not)
        /// </summary>
        /// <param name="cellName"> the name to test </param>
        /// <returns> true if the name is legal </returns>
        public static bool IsValidCellReference(string cellName) {
            if (cellName == null || EncodeStream.GetStringLength<string>(cellName, 796, 811) <= 0) {
                return false;
            }

            return LicenseData.IsMatch<string, Regex>(cellNamePattern, cellName, 28, 'W');
        }

        /// <summary>
        /// Converts an Excel name to a long that encodes both the column and row index.  Columns are stored
        /// in the lower 32 bits, rows are stored in the upper 32 bits
        /// </summary>
        /// <param name="cell"> the cell name </param>
        /// <returns> the long the represents both the row and column index </returns>
        public static long ParseCellReference(string cell) {
            int column = 0;
            int row = 0;
            int position = 0;

            for (; position < EncodeStream.GetStringLength<string>(cell, 420, 403); position++) {
                int ch = DotStuffedReader.CharAt<string>(cell, position, 'ʹ', 681);

                if (ch >= 97 && ch <= 122) {
                    column = column * 26 + ch - 97 + 1;
                } else if (ch >= 65 && ch <= 90) {
                    column = column * 26 + ch - 65 + 1;
                } else {
                    break;
                }
            }

            column--;

            while (position < EncodeStream.GetStringLength<string>(cell, 593, 614)) {
                int ch = DotStuffedReader.CharAt<string>(cell, position, '͋', 859);
                position++;

                if (ch >= 48 && ch <= 57) {
                    row = row * 10 + ch - 48;
                }
            }

            row--;
            return (row & 4294967295L) << 32 | column & 4294967295L;
        }

        /// <summary>
        /// converts a cell index into a name
        /// </summary>
        /// <param name="row"> the row </param>
        /// <param name="column"> the column </param>
        /// <returns> the name (e.g., A1) </returns>
        public static string CellAddress(int row, int column) {
            string name = ColumnIndexToName(column);
            name = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(name, row + 1, 114, 127);
            return name;
        }

        /// <summary>
        /// Converts start row and col and stop row and col to a range (e.g., A1:B1)
        /// </summary>
        /// <param name="startRow"> start row </param>
        /// <param name="startCol"> start col </param>
        /// <param name="endRow"> end row </param>
        /// <param name="endCol"> end col </param>
        /// <returns> the range </returns>
        public static string RangeAddress(int startRow, int startCol, int endRow, int endCol) {
            return TransferPump.ReplaceText<string, string, string>(CellAddress(startRow, startCol), ":", CellAddress(endRow, endCol), '\u0094', '\u009F');
        }

        /// <summary>
        /// Converts an Excel date to a DateTime
        /// </summary>
        /// <param name="serial"> the excel date </param>
        /// <param name="is1904"> whether the date is 1904-based or not </param>
        /// <returns> the date </returns>
        public static DateTime ToDateTimeFromSerial(double serial, bool is1904) {
            if (serial > 2.95846599e+06) {
                return DateTime.MaxValue;
            }

            if (is1904) {
                serial += 1462;
            }

            if (serial < 60) {
                serial++;
            }

            return SerialToDateTime(serial);
        }

        private static long UnixEpochTicks = 621355968000000000L;
        private static long TicksPerMillisecond = 10000L;

        /// <summary>
        /// converts the excel double value to a datetime ticks value
        /// </summary>
        /// <param name="value"> date value in double, counting days after December 1899.
        ///               NOTE: if the value is outside the supported datetime range, -1 is returned.
        /// </param>
        /// <returns> ticks </returns>
        private static long OleDateToTicks(double value) {
            if (value >= 2.958466e+06 || value <= -657435) {
                return -1;
            }

            long millis = (long) (value * 8.64e+07 + (value >= 0 ? 0.5 : -0.5));

            if (millis < 0) {
                millis -= millis % 86400000L * 2L; // 86400000L = 1 day in milliseconds.
            }

            millis += 59926435200000L; // milliseconds counted from 01/01/0001.

            if (millis < 0L || millis >= 315537897600000L) {
                return -1;
            }

            return millis * TicksPerMillisecond;
        }

        public static bool TryParseNumber(string text, double[] values) {
            return HostUnknownException.TryParseDouble<string, IFormatProvider>(text, NumberStyles.Any, MelmeTro.ExcelOps.Open.GetInvariantCulture('œ', 'ū'), ref values[0], 780, 818);
        }

        private static long TicksToUnixMilliseconds(long ticks) {
            return (ticks - UnixEpochTicks) / TicksPerMillisecond;
        }

        /// <summary>
        /// Converts an OLE date to a .NET Date
        /// </summary>
        /// <param name="serial"> the OLE date </param>
        /// <returns> the date </returns>
        public static DateTime SerialToDateTime(double serial) {
            int millisPerDay = 86400000;
            long ticksPerMillisecond = 10000L;
            long ticksPerDay = 864000000000L;
            int daysTo1899 = 693593;
            long offset = daysTo1899 * ticksPerDay;
            long millis = (long) (serial * millisPerDay + (serial >= 0 ? 0.5 : -0.5));

            if (millis < 0) {
                millis -= millis % millisPerDay * 2;
            }

            millis += offset / ticksPerMillisecond;
            millis *= ticksPerMillisecond;
            return new DateTime(millis);
        }
    }
}
