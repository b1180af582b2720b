/*
 * Holds an assembly-level attribute with three string settings, keywords, URL and platform list,
 * each a plain property over a private field that starts with a default. It also has two static
 * helpers: one reads the minute of a DateTime and one reads a format's universal sortable
 * date-time pattern.
 */
using System;
using System.Web;
using System.Globalization;
using System.Xml.XPath;
using MelmeTro;
using MelmeTro.core.j2cs;

namespace MelmeTro
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class ConnectorAttribute : Attribute
    {
        public string Keywords
        {
            get
            {
                return keywords;
            }
            set
            {
                keywords = value;
            }
        }
        public string URL
        {
            get
            {
                return url;
            }
            set
            {
                url = value;
            }
        }
        public string Platforms
        {
            get
            {
                return platforms;
            }
            set
            {
                platforms = value;
            }
        }
        /// <summary>
        /// These initial values stay in place for any property the attribute usage does not set by
        /// name.
        /// </summary>
        private string keywords = "Unlisted";
        private string url = "http://www.vendor.example";
        private string platforms = "Linux,MacOS9,MacOSX,OS/2,Solaris,Windows,Amiga,AS/400,OS390";

        /// <summary>
        /// The DateTime is passed by ref but only read, so the caller's value is unchanged.
        /// </summary>
        internal static int getMinute(ref DateTime value)
        {
            int data = value.Minute;
            return data;
        }

        internal static string getUniversalSortableDateTimePattern(DateTimeFormatInfo info)
        {
            string data = info.UniversalSortableDateTimePattern;
            return data;
        }
    }
}
