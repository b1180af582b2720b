/*
 * Converts between DateTime values and fixed-width digit strings. The pattern letters y, M, d, H,
 * m, s and S each stand for one digit of year, month, day, hour, minute, second and millisecond.
 * Parse reads the value against the pattern, and Format passes the same pattern to .NET custom
 * formatting, so SetFormat changes both.
 */
using System;

namespace EltaFen {
    internal sealed class DateTimeFormatter {
        internal DateTimeFormatter() : this("") {}

        string format = "";

        internal DateTimeFormatter(string pFormat) : base() {
            this.format = pFormat;
        }

        /// <summary>
        /// Each pattern letter takes the digit at the same index and appends it to its field in
        /// base ten: y digits 2 then 0 give 0*10+2=2, then 2*10+0=20. Other pattern characters skip
        /// their value character without checking it. A non-digit under a letter makes int.Parse
        /// throw, and a zero year, month or day makes the constructor throw.
        /// </summary>
        public DateTime Parse(string value) {
            if (value.Length != this.format.Length) {
                throw new Exception();
            }

            int year = 0, month = 0, day = 0, hour = 0, minute = 0,
                second = 0, millisecond = 0;

            for (int i = 0; i < this.format.Length; i++) {
                char c = this.format[i];
                switch (c) {
                    case 'y':
                        year = (year * 10) + int.Parse ("" + value[i]);
                        break;
                    case 'M':
                        month = (month * 10) + int.Parse ("" + value[i]);
                        break;
                    case 'd':
                        day = (day * 10) + int.Parse ("" + value[i]);
                        break;
                    case 'H':
                        hour = (hour * 10) + int.Parse ("" + value[i]);
                        break;
                    case 'm':
                        minute = (minute * 10) + int.Parse ("" + value[i]);
                        break;
                    case 's':
                        second = (second * 10) + int.Parse ("" + value[i]);
                        break;
                    case 'S':
                        millisecond = (millisecond * 10) + int.Parse ("" + value[i]);
                        break;
                }
            }

            var result = new DateTime(year, month, day, hour, minute, second, millisecond);
            return result;
        }

        public void SetFormat(string pFormat) {
            this.format = pFormat;
        }

        public string Format(DateTime dt) {
            // Swapping S for f lets the millisecond letter map onto the .NET fractional-second
            // specifier.
            var result = string.Format("{0:" + this.format.Replace('S', 'f') + "}", dt);
            return result;
        }
    }
}
