/*
 * Holds one feed entry as plain public fields: identity, text content, metadata strings, state
 * flags and a raw byte payload. It also has three collections created empty with each instance, so
 * callers can add to them without null checks. Nothing here validates the fields or ties them to
 * one another. A static helper returns the big-endian UTF-16 encoding.
 */
using sysnet30 = System.Net;
using sysio30 = System.IO;
using sys30 = System;
using sbscore30 = MelmeTro;
using sysRSBTML30 = MelmeTro.RSBTemplatePanel;
using sysc30 = System.Collections;
using sysu30 = System.Uri;
using sysconv30 = System.Convert;
using sysglb30 = System.Globalization;
using sysrand30 = System.Random;
using sysrflx30 = System.Reflection;
using sysstring30 = System.String;
using sysstrings30 = System.Collections.Specialized;
using systext30 = System.Text;
using sysnint30 = System.IntPtr;
using sysfrmwrk30 = System.Web;
using sysime30 = System.DateTime;
using sysscp30 = System.IO.Stream;
using sysreq30 = System.Web.HttpRequest;

using System;
using System.Text;

namespace shared30l
{
    internal sealed class FeedEntry
    {
        public string Id;
        public IItemStore FeedSource;
        public string Title;
        public string Link;
        public string Summary;
        public string Category;
        public bool IsNew = false;
        /// <summary>
        /// Attributes, Links and Children are allocated per instance, so two entries never share
        /// these collections.
        /// </summary>
        public AttributeCollection Attributes = new AttributeCollection();
        public AttributeMap Links = new AttributeMap();
        public StringList Children = new StringList();
        public byte[] Payload;
        public bool IsDeleted;
        public bool IsRead;
        public string Author;
        public string Language;
        public bool IsPublished;
        public string Guid;
        public string Updated;
        public string Published;
        public string Rights;
        public string Contributor;
        public string Generator;
        public string Icon;
        public string Logo;
        public string Subtitle;
        public string Permalink;
        public string Comments;
        public string Enclosure;
        public string Duration;
        public string Version;
        public bool IsDirty;

        public FeedEntry()
        {
        }

        internal static sys30.Text.Encoding GetBigEndianEncoding(int key, int check)
        {
            // Encoding.BigEndianUnicode is UTF-16 with the high-order byte of each code unit
            // first.
            return systext30.Encoding.BigEndianUnicode;
        }
    }
}
