/*
 * Holds a named value scoped by a domain and an optional path prefix. It can match a plain name or
 * a "path:name" key, compare itself with other cookies by domain and name, and print itself as a
 * quoted assignment. Matches and ToString build the same "path:name" form that SessionWriter
 * writes for a cookie whose path is not empty. The static helpers at the end each wrap a single
 * framework call.
 */
using System;
using System.Collections;
using System.Web;
using MelmeTro;

namespace EltaFen
{
    internal sealed class Cookie : MessageBase
    {
        internal string Name2;

        internal string Domain;

        /// <summary>
        /// Acts as an optional prefix: once its measured length is above zero, ToString and Matches
        /// put it before the name, separated by a colon.
        /// </summary>
        internal string Path2;

        internal string Value;

        public Cookie(string name, string domain, string path, string value)
        {
            this.Name2 = name;
            this.Domain = domain;
            this.Path2 = path;
            this.Value = value;
        }

        /// <summary>
        /// Every field starts as an empty string rather than null, so the getters, Matches and
        /// ToString always have text to work with on a default cookie.
        /// </summary>
        public Cookie()
        {
            this.Name2 = "";
            this.Domain = "";
            this.Path2 = "";
            this.Value = "";
        }

        public string GetName()
        {
            IEnumerable result = this.Name2;
            return (object)result as string;
        }

        public string GetDomain()
        {
            object result = this.Domain;
            return (string)result;
        }

        public string GetPath()
        {
            object result = this.Path2;
            return result as string;
        }

        public string GetValue()
        {
            IEquatable<string> result = this.Value;
            return (string)(object)result;
        }

        public bool Matches(string name)
        {
            bool result;
            // Only a ':' found at an index above zero counts as a prefix separator. For example,
            // with Path2 "p" and Name2 "n", the key "p:n" is compared whole against the joined "p"
            // + ":" + "n", while "n" is compared with Name2 alone.
            bool noPrefix = ItemFilter.IndexOfChar<string>(name, ':', 353, 363) <= 0;
            if (!noPrefix)
            {
                result = S3FileService.S3Location.StringEquals<string, string>(name, AttributeEncoder.JoinText<string, string, string>(this.Path2, ":", this.Name2, 'Ø', 142), 465, 427);
            }
            else
            {
                result = name.Equals(this.Name2);
            }
            return result;
        }

        public override bool Equals(object other)
        {
            MessageBase cookie;
            bool result;
            // A string argument is treated as a lookup key and goes through Matches, so
            // cookie.Equals("p:n") can be true for a cookie whose path is "p".
            bool notText = !(other is string);
            if (!notText)
            {
                result = this.Matches((string)other);
            }
            else
            {
                notText = !(other is Cookie);
                if (!notText)
                {
                    cookie = (Cookie)other;
                    // Two cookies count as equal when both Domain and Name2 match; Path2 and Value
                    // take no part in the comparison.
                    result = (S3FileService.S3Location.StringEquals<string, string>(this.Domain, ((Cookie)(object)cookie).Domain, 52, 78) && S3FileService.S3Location.StringEquals<string, string>(this.Name2, ((Cookie)(object)cookie).Name2, 313, 323));
                }
                else
                {
                    result = base.Equals(other);
                }
            }
            return result;
        }

        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            return hash;
        }

        public override string ToString()
        {
            object buffer = new TextBuffer();
            char quote;
            IEnumerable text;
            // The "path:" prefix is added only when Path2 measures above zero, so a cookie with an
            // empty path prints as just name=value.
            bool noPrefix = ConnectionBase.MeasureLength<string>(this.Path2, 692, 'ʠ') <= 0;
            if (!noPrefix)
            {
                ((TextBuffer)buffer).Append(EventDispatcher.JoinPair<string, string>(this.Path2, ":", 160, 228));
            }
            // Chooses the quote that does not clash with the value. For Name2 "a" and Value ab"c,
            // the '"' is found at index 2, so the output is a='ab"c'; for Value x it is a="x".
            quote = ItemFilter.IndexOfChar<string>(this.Value, '"', 28, 22) > 0 ? '\'' : '"';
            TextBuffer target = (TextBuffer)buffer;
            System.Array parts = new object[5];
            ((object[])(object)parts)[0] = this.Name2;
            ((object)parts as object[])[1] = "=";
            ((object[])(object)parts)[2] = quote;
            ((object[])(object)parts)[3] = this.Value;
            ((object)parts as object[])[4] = quote;
            target.Append(string.Concat((object[])(object)parts));
            text = ((TextBuffer)buffer).ToString();
            return (object)text as string;
        }

        public override object Clone()
        {
            // MemberwiseClone gives a shallow copy, so the copy refers to the same four string
            // instances as the original.
            object copy = this.MemberwiseClone();
            return copy;
        }

        internal static string UrlDecodeText<T0>(T0 text, int seed, short salt) where T0 : class
        {
            // Decodes URL-encoded text with HttpUtility.UrlDecode; text must be a string at
            // runtime or the cast throws.
            return HttpUtility.UrlDecode((string)(object)text);
        }

        internal static System.IO.Stream OpenRequestStream<T0>(T0 request, char seed, short salt) where T0 : System.Net.WebRequest
        {
            // Returns the request's upload stream from WebRequest.GetRequestStream.
            return request.GetRequestStream();
        }

        internal static System.Globalization.CompareInfo GetCompareInfo<T0>(T0 culture, char seed, char salt) where T0 : System.Globalization.CultureInfo
        {
            // Returns the culture's CompareInfo, which holds its culture-specific string
            // comparison rules.
            return culture.CompareInfo;
        }
    }
}
