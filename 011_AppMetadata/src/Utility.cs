/*
 * Static helpers for file access through a file service that an RSBContext supplies, for parsing
 * and formatting numbers, booleans and dates, and for cleaning, escaping, splitting, joining and
 * re-encoding strings. The file-writing methods find the service through GetFileService, which
 * looks it up under FileServiceName. WriteFile and WriteFileWithMode pass fixed flags down to
 * WriteFileInternal. Many failures from the framework or the file service are rethrown as
 * InvalidDatePartException, so callers can catch one type. The only shared state is the static
 * string fields, which act as fixed names, formats and separators; nothing is cached between
 * calls.
 */
#pragma warning disable 1591

namespace App.Metadata
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using MelmeTro;
    
    internal class Utility
    {
        /// <summary>
        /// The platform line separator, taken from Environment.NewLine when the class is first
        /// used.
        /// </summary>
        public static string NewLine = System.Environment.NewLine;
        
        /// <summary>
        /// Encoding name passed to Encoding.GetEncoding by WriteEncodedFile, so that text is
        /// written as 7-bit ASCII.
        /// </summary>
        public static string AsciiEncodingName = "US-ASCII";
        
        /// <summary>
        /// Encoding name used by the Base64 string helpers to turn text into bytes and back.
        /// </summary>
        public static string Utf8EncodingName = "utf-8";
        
        /// <summary>
        /// Returned by JoinRange, EncodeBase64 and DecodeBase64 when they have nothing to produce.
        /// </summary>
        private static string Empty = "";
        
        /// <summary>
        /// Custom DateTime pattern that ToStringWithCulture uses: four-digit year, 24-hour clock,
        /// no fractions and no offset.
        /// </summary>
        public static string DefaultDateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        
        /// <summary>
        /// Pattern with a literal T between the date and the time, milliseconds, and the zzzz
        /// offset specifier.
        /// </summary>
        public static string IsoDateTimeFormat = "yyyy-MM-dd\'T\'HH:mm:ss.fffzzzz";
        
        /// <summary>
        /// Key that GetFileService passes to RSBContext.GetService.
        /// </summary>
        private static string FileServiceName = "file.service";
        
        /// <summary>
        /// Asks the context's file service for the file name of path u; if any exception occurs,
        /// including a missing service, it falls back to taking the text after the last separator.
        /// </summary>
        public static string GetFileName(RSBContext q, string u)
        {
            try
            {
                RSBFileService d = Utility.GetFileService(q);
                return d.GetFileName(u);
            }
            catch (System.Exception)
            {
                // The fallback scans from the end for the last '\\', '/' or ':'. For
                // "C:\\dir\\a.txt" it returns "a.txt", for "x:" it returns "", and with no
                // separator the whole string is returned. A null u throws NullReferenceException
                // here, inside the catch block.
                int n = u.Length;
                for (int s = (n - 1); (s >= 0); s = (s - 1))
                {
                    char w = u[s];
                    if (((((w != '\\')) 
                                && ((w != '/'))) 
                                && ((w != ':'))))
                    {
                        continue;
                    }
                    else
                    {
                        return u.Substring((s + 1), ((n - s) - 1));
                    }
                }
                return u;
            }
        }
        
        /// <summary>
        /// Writes all of u to path N with the third OpenWrite argument set to true and without the
        /// "+" mode suffix.
        /// </summary>
        public static void WriteFile(RSBContext q, byte[] u, string N)
        {
            Utility.WriteFileWithMode(q, u, N, true);
        }
        
        /// <summary>
        /// Passes c through and always writes without the "+" mode suffix.
        /// </summary>
        public static void WriteFileWithMode(RSBContext q, byte[] u, string N, bool c)
        {
            Utility.WriteFileInternal(q, u, N, c, false);
        }
        
        /// <summary>
        /// Opens N through the file service in mode "fw", or "fw+" when o is true, and passes c as
        /// the third OpenWrite argument. It then writes the whole byte array u.
        /// </summary>
        public static void WriteFileInternal(RSBContext q, byte[] u, string N, bool c, bool o)
        {
            System.IO.Stream d = null;
            try
            {
                RSBFileService m = Utility.GetFileService(q);
                string n = "fw";
                if (o)
                {
                    n = (n + "+");
                }
                d = m.OpenWrite(N, n, c);
                d.Write(u, 0, u.Length);
            }
            catch (System.IO.IOException s)
            {
                // Only IOException is wrapped here. Other exceptions, such as a missing service or
                // a null u, propagate unchanged once the finally block has run.
                throw new InvalidDatePartException(s);
            }
            finally
            {
                // Errors from Close are swallowed, so a failure while closing never replaces the
                // original exception and never turns a successful write into a failure.
                try
                {
                    if ((d != null))
                    {
                        d.Close();
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }
        
        /// <summary>
        /// Reads the whole file at local path q with StreamReader, which detects a byte-order mark
        /// and otherwise reads UTF-8. It bypasses the context file service.
        /// </summary>
        public static string ReadAllText(string q)
        {
            string d = null;
            System.IO.TextReader m = null;
            try
            {
                m = new StreamReader(q);
                d = m.ReadToEnd();
            }
            catch (System.Exception n)
            {
                // Any failure, such as a missing file or denied access, is rethrown carrying only
                // the original message text, not the original exception.
                throw new InvalidDatePartException(n.Message);
            }
            finally
            {
                if ((m != null))
                {
                    m.Close();
                }
            }
            return d;
        }
        
        /// <summary>
        /// Encodes u as ASCII before any file is opened, so an encoding failure throws before N is
        /// touched. Characters outside ASCII are handled by the encoder's default replacement.
        /// </summary>
        public static void WriteEncodedFile(RSBContext q, string u, string N, bool c)
        {
            byte[] d = Utility.GetBytesWithEncoding(u, Utility.AsciiEncodingName);
            System.IO.Stream m = null;
            try
            {
                RSBFileService n = Utility.GetFileService(q);
                string s = "fw";
                // Here c both selects the "fw+" mode and is negated for the third OpenWrite
                // argument. With c true the call is OpenWrite(N, "fw+", false); with c false it is
                // OpenWrite(N, "fw", true).
                if (c)
                {
                    s = (s + "+");
                }
                m = n.OpenWrite(N, s, (c == false));
                // If u was null, d is null and this line throws NullReferenceException, which the
                // IOException handler below does not catch.
                m.Write(d, 0, d.Length);
            }
            catch (System.IO.IOException w)
            {
                throw new InvalidDatePartException(w);
            }
            finally
            {
                try
                {
                    if ((m != null))
                    {
                        m.Close();
                    }
                }
                catch (System.Exception)
                {
                }
            }
        }
        
        /// <summary>
        /// Appends q and a line terminator to the local file at path u; StreamWriter with append
        /// set to true creates the file if it does not exist.
        /// </summary>
        public static void AppendLine(string q, string u)
        {
            System.IO.TextWriter d = null;
            try
            {
                d = new StreamWriter(u, true);
                d.WriteLine(q);
            }
            catch (System.Exception m)
            {
                throw new InvalidDatePartException(m.Message);
            }
            finally
            {
                if ((d != null))
                {
                    d.Close();
                }
            }
        }
        
        /// <summary>
        /// Resolves u against base directory q. A null u gives null, an empty or null q returns u
        /// unchanged, and a rooted u is returned as is. For example, q = "data" and u = "a.txt"
        /// give "data\\a.txt" on Windows.
        /// </summary>
        public static string CombinePath(string q, string u)
        {
            if ((u == null))
            {
                return null;
            }
            else
            {
                if (Utility.IsNullOrEmpty(q))
                {
                    return u;
                }
                else
                {
                    string d = u;
                    if (((System.IO.Path.IsPathRooted(u) == false) 
                                && (q != null)))
                    {
                        d = System.IO.Path.Combine(q, u);
                    }
                    return d;
                }
            }
        }
        
        /// <summary>
        /// Returns the extension with its leading dot, for example ".txt" for "a.txt", or "" when
        /// the path has none.
        /// </summary>
        public static string GetExtensionOrEmpty(string q)
        {
            if (System.IO.Path.HasExtension(q))
            {
                return System.IO.Path.GetExtension(q);
            }
            else
            {
                return "";
            }
        }
        
        /// <summary>
        /// Reports the result of Exists on a FileEntry2 for path q; any exception thrown while
        /// building or querying the entry is reported as false.
        /// </summary>
        public static bool IsValidFile(string q)
        {
            try
            {
                FileEntry2 d = new FileEntry2(q);
                return d.Exists();
            }
            catch (System.Exception)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Takes the directory part of q and makes it absolute against the current directory. For a
        /// root path, GetDirectoryName returns null and GetFullPath then throws
        /// ArgumentNullException.
        /// </summary>
        public static string GetParentFullPath(string q)
        {
            string d = System.IO.Path.GetDirectoryName(q);
            string m = System.IO.Path.GetFullPath(d);
            return m;
        }
        
        /// <summary>
        /// The context q is not consulted; the result comes only from
        /// Path.GetFileNameWithoutExtension, so "dir/a.b.txt" gives "a.b".
        /// </summary>
        public static string GetFileNameWithoutExtension(RSBContext q, string u)
        {
            string d = System.IO.Path.GetFileNameWithoutExtension(u);
            return d;
        }
        
        /// <summary>
        /// u is a search pattern such as "*.xml"; only files directly in directory q are returned,
        /// with their paths.
        /// </summary>
        public static string[] GetFilesInDirectory(string q, string u)
        {
            string[] d = System.IO.Directory.GetFiles(q, u);
            return d;
        }
        
        public static void DeleteFile(string q)
        {
            System.IO.File.Delete(q);
        }
        
        /// <summary>
        /// Returns whatever IsDirectory reports for a FileEntry2 built from q; no exception is
        /// caught here.
        /// </summary>
        public static bool CanAccessFile(string q)
        {
            bool d = new FileEntry2(q).IsDirectory();
            return d;
        }
        
        /// <summary>
        /// Returns q made absolute. Null or empty input, and any path that GetFullPath rejects, are
        /// returned unchanged instead of throwing.
        /// </summary>
        public static string GetFullPathSafe(string q)
        {
            if (((q == null) 
                        || (q.Length <= 0)))
            {
                return q;
            }
            else
            {
                try
                {
                    q = System.IO.Path.GetFullPath(q);
                }
                catch (System.Exception)
                {
                }
                return q;
            }
        }
        
        public static string GetPathRoot(string q)
        {
            q = System.IO.Path.GetPathRoot(q);
            string d = q;
            return d;
        }
        
        public static bool IsRooted(string q)
        {
            bool d = System.IO.Path.IsPathRooted(q);
            return d;
        }
        
        public static bool IsDouble(string q)
        {
            try
            {
                System.Convert.ToDouble(q);
                return true;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
        
        /// <summary>
        /// int.Parse uses the current culture. Every failure, whether null, bad format or overflow,
        /// becomes InvalidDatePartException with the value in the message.
        /// </summary>
        public static int ParseInt(string q)
        {
            try
            {
                return int.Parse(q);
            }
            catch (System.Exception)
            {
                throw new InvalidDatePartException("The value " + (q + " is not a valid integer."));
            }
        }
        
        /// <summary>
        /// Null or empty input returns the default u. Any other text must parse, or
        /// InvalidDatePartException is thrown; whitespace-only text such as "  " is not empty, so
        /// it throws rather than falling back.
        /// </summary>
        public static double ParseDoubleOrDefault(string q, double u)
        {
            if (Utility.IsNullOrEmpty(q))
            {
                return u;
            }
            else
            {
                double d;
                if ((double.TryParse(q, out d) == false))
                {
                    throw new InvalidDatePartException(("Error parsing double value [" + (q + "].")));
                }
                return d;
            }
        }
        
        /// <summary>
        /// Same contract as ParseDoubleOrDefault: null or empty gives u, and unparsable or
        /// overflowing text such as "3000000000" throws.
        /// </summary>
        public static int ParseIntOrDefault(string q, int u)
        {
            if (Utility.IsNullOrEmpty(q))
            {
                return u;
            }
            else
            {
                int d;
                if ((int.TryParse(q, out d) == false))
                {
                    throw new InvalidDatePartException(("Error parsing int value [" + (q + "].")));
                }
                return d;
            }
        }
        
        /// <summary>
        /// Same contract for long. ParseDateTimeCore relies on the throw for digit strings that are
        /// too long, and catches it there.
        /// </summary>
        public static long ParseLongOrDefault(string q, long u)
        {
            if (Utility.IsNullOrEmpty(q))
            {
                return u;
            }
            else
            {
                long d;
                if ((long.TryParse(q, out d) == false))
                {
                    throw new InvalidDatePartException(("Error parsing long value [" + (q + "].")));
                }
                return d;
            }
        }
        
        /// <summary>
        /// Null or empty gives u. Otherwise the text is trimmed and lower-cased, so " Yes " gives
        /// true and "FALSE" gives false. Anything else, including "2" or whitespace-only text
        /// (which trims to ""), throws.
        /// </summary>
        public static bool ParseBoolOrDefault(string q, bool u)
        {
            if (Utility.IsNullOrEmpty(q))
            {
                return u;
            }
            else
            {
                q = q.Trim().ToLower();
                if (((q.Equals("1") 
                            || (q.Equals("y") 
                            || (q.Equals("yes") 
                            || q.Equals("true"))))))
                {
                    return true;
                }
                else
                {
                    if (((q.Equals("0") 
                                || (q.Equals("n") 
                                || (q.Equals("no") 
                                || q.Equals("false")))) == false))
                    {
                        throw new InvalidDatePartException(("Error parsing boolean value [" + (q + "].")));
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }
        
        /// <summary>
        /// Calls GetConfigValueFormatted with a null format.
        /// </summary>
        public static DateParser GetConfigValue(string q, DateParser u)
        {
            DateParser d = Utility.GetConfigValueFormatted(q, u, null);
            return d;
        }
        
        /// <summary>
        /// Calls GetConfigValueFull with the flag set to false.
        /// </summary>
        public static DateParser GetConfigValueFormatted(string q, DateParser u, string N)
        {
            DateParser d = Utility.GetConfigValueFull(q, u, N, false);
            return d;
        }
        
        /// <summary>
        /// Null or empty q returns the default u without calling DateParser.Y; otherwise the text,
        /// format N and flag c are passed to DateParser.Y.
        /// </summary>
        public static DateParser GetConfigValueFull(string q, DateParser u, string N, bool c)
        {
            if (Utility.IsNullOrEmpty(q))
            {
                return u;
            }
            else
            {
                return DateParser.Y(q, N, c);
            }
        }
        
        /// <summary>
        /// Returns u when q is null or "", otherwise q; whitespace-only q is kept.
        /// </summary>
        public static string IfEmpty(string q, string u)
        {
            string d = Utility.IsNullOrEmpty(q) ? u : q;
            return d;
        }
        
        /// <summary>
        /// Formats q with the invariant culture, so the output does not depend on the machine's
        /// regional settings.
        /// </summary>
        public static string ToInvariantString(object q)
        {
            string d = Utility.ToStringWithCulture(q, System.Globalization.CultureInfo.InvariantCulture);
            return d;
        }
        
        /// <summary>
        /// Null gives "". A DateTime uses DefaultDateTimeFormat; any other IFormattable uses its
        /// general format in culture u, so 1.5 gives "1.5" with the invariant culture. Everything
        /// else falls back to ToString().
        /// </summary>
        public static string ToStringWithCulture(object q, System.Globalization.CultureInfo u)
        {
            if ((q == null))
            {
                return "";
            }
            else
            {
                string d;
                if ((q is System.DateTime))
                {
                    d = ((System.DateTime)(q)).ToString(Utility.DefaultDateTimeFormat, u);
                }
                else
                {
                    if ((q is System.IFormattable))
                    {
                        d = ((System.IFormattable)(q)).ToString(null, u);
                    }
                    else
                    {
                        d = q.ToString();
                    }
                }
                return d;
            }
        }
        
        /// <summary>
        /// Returns "True" or "False" with a fixed capital letter, the same text bool.ToString
        /// gives.
        /// </summary>
        public static string BoolToString(bool q)
        {
            string d = (q ? "True" : "False");
            return d;
        }
        
        /// <summary>
        /// Uses the current culture, unlike ToInvariantString; the culture's negative sign applies.
        /// </summary>
        public static string IntToString(int q)
        {
            string d = q.ToString();
            return d;
        }
        
        public static string LongToString(long q)
        {
            string d = q.ToString();
            return d;
        }
        
        /// <summary>
        /// Uses the current culture, so 1.5 may come out as "1,5"; use ToInvariantString for text
        /// that must parse back the same on every machine.
        /// </summary>
        public static string DoubleToString(double q)
        {
            string d = q.ToString();
            return d;
        }
        
        /// <summary>
        /// Same test as string.IsNullOrEmpty; whitespace-only strings count as non-empty.
        /// </summary>
        public static bool IsNullOrEmpty(string q)
        {
            bool d = ((q == null) 
                        || (q.Length <= 0));
            return d;
        }
        
        /// <summary>
        /// After UrlEncoder.ua, every apostrophe is replaced with %27.
        /// </summary>
        public static string EncodeUrlValue(string q)
        {
            string d = UrlEncoder.ua(q).Replace("\'", "%27");
            return d;
        }
        
        public static string EncodeUrlPath(string q)
        {
            string d = UrlEncoder.uW(q);
            return d;
        }
        
        /// <summary>
        /// Keeps ASCII letters, digits, '-', '_' and ':'. s holds the last character passed to
        /// d.uk, starting at '.' for none yet, and m records that a colon has already been kept. n
        /// is true when the current trailing underscore came from the input and false when it
        /// stands in for other characters.
        /// </summary>
        public static string ToSafeIdentifier(string q)
        {
            TextBuilder d = new TextBuilder();
            bool m = false;
            bool n = false;
            char s = '.';
            for (int w = 0; (w < q.Length); w = (w + 1))
            {
                char y = q[w];
                if ((((((((((y >= 'a') 
                                && (y <= 'z')) 
                                || ((y >= 'A') 
                                && (y <= 'Z'))) 
                                || ((y >= '0') 
                                && (y <= '9'))) 
                                || (y == '-')) 
                                || (y == '_')) 
                                || (y == ':')))))
                {
                    // Only the first colon is kept. Later colons act like disallowed characters
                    // and become one '_', unless an underscore was just passed.
                    if ((y == ':'))
                    {
                        if ((m == false))
                        {
                            s = y;
                            d.uk(y);
                            m = true;
                        }
                        else
                        {
                            if ((s != '_'))
                            {
                                d.uk('_');
                                s = '_';
                                n = false;
                            }
                        }
                    }
                    else
                    {
                        if ((y == '_'))
                        {
                            // An input underscore is dropped only when it directly follows an
                            // underscore that stood in for other characters. So "a__b" passes a,
                            // _, _, b, but "a _b" passes a, _, b.
                            if (((s != '_') 
                                        || n))
                            {
                                d.uk(y);
                            }
                            n = true;
                            s = '_';
                        }
                        else
                        {
                            s = y;
                            d.uk(y);
                        }
                    }
                }
                else
                {
                    // Each run of disallowed characters, such as spaces or non-ASCII letters,
                    // becomes one '_'. For "a b::c" the characters passed to d.uk are a, _, b, :,
                    // _, c. A null q throws NullReferenceException at q.Length.
                    if ((s != '_'))
                    {
                        d.uk('_');
                        s = '_';
                        n = false;
                    }
                }
            }
            string @as = d.Nq();
            return @as;
        }
        
        /// <summary>
        /// Keeps ASCII letters, digits and '_'. m is the last character passed to d.uk, starting at
        /// '.'. Any underscore that follows another underscore is dropped, whether it came from the
        /// input or stood in for other characters.
        /// </summary>
        public static string ToSafeName(string q)
        {
            TextBuilder d = new TextBuilder();
            char m = '.';
            for (int n = 0; (n < q.Length); n = (n + 1))
            {
                char s = q[n];
                if ((((((s >= 'a') 
                                && (s <= 'z')) 
                                || ((s >= 'A') 
                                && (s <= 'Z'))) 
                                || ((s >= '0') 
                                && (s <= '9'))) 
                                || (s == '_')))
                {
                    if (((m != '_') 
                                || (s != '_')))
                    {
                        d.uk(s);
                    }
                    m = s;
                }
                else
                {
                    // Each run of other characters, colons and hyphens included, becomes one '_',
                    // so "a-_b" and "a__b" both pass a, _, b.
                    if ((m != '_'))
                    {
                        d.uk('_');
                        m = '_';
                    }
                }
            }
            string w = d.Nq();
            return w;
        }
        
        /// <summary>
        /// Null becomes ""; otherwise leading and trailing white space is removed.
        /// </summary>
        public static string TrimOrEmpty(string q)
        {
            if ((q == null))
            {
                return "";
            }
            else
            {
                return q.Trim();
            }
        }
        
        /// <summary>
        /// Null or empty input is returned as is; otherwise every match of pattern u is replaced by
        /// N, and an invalid pattern throws ArgumentException.
        /// </summary>
        public static string RegexReplace(string q, string u, string N)
        {
            if (((q == null) 
                        || (q.Length <= 0)))
            {
                return q;
            }
            else
            {
                return Regex.Replace(q, u, N);
            }
        }
        
        /// <summary>
        /// Splits on separator u, keeps empty entries, and trims each piece.
        /// </summary>
        public static string[] SplitTrimmed(string q, string u)
        {
            string[] d = Utility.SplitTrimmedBy(q, false, u);
            return d;
        }
        
        /// <summary>
        /// Splits on commas; u controls whether empty entries are removed.
        /// </summary>
        public static string[] SplitCommaList(string q, bool u)
        {
            string[] d = Utility.SplitTrimmedBy(q, u, ",");
            return d;
        }
        
        /// <summary>
        /// The whole string is trimmed first, then split on N. Removing empty entries happens
        /// before each piece is trimmed, so with u true "a, ,b" still yields "a", "", "b". An empty
        /// string gives one "" piece when u is false and no pieces when it is true.
        /// </summary>
        public static string[] SplitTrimmedBy(string q, bool u, string N)
        {
            if ((q == null))
            {
                return null;
            }
            else
            {
                q = Utility.TrimOrEmpty(q);
                string[] m = q.Split(new string[] {
                            N}, (u ? StringSplitOptions.RemoveEmptyEntries : StringSplitOptions.None));
                for (int n = 0; (n < m.Length); n = (n + 1))
                {
                    m[n] = Utility.TrimOrEmpty(m[n]);
                }
                return m;
            }
        }
        
        /// <summary>
        /// Joins every element of u with separator q; a null u gives a count of 0, and JoinRange
        /// then returns Empty.
        /// </summary>
        public static string JoinStrings(string q, string[] u)
        {
            string d = Utility.JoinRange(q, u, 0, ((u != null) ? u.Length : 0));
            return d;
        }
        
        /// <summary>
        /// N is the start index and c the count. The count is clamped to the elements left after N,
        /// and c then holds the end index. With u.Length 5, N 3 and c 10, the end is 5, so elements
        /// 3 and 4 are joined. When N is past the end, the end index falls below N and the result
        /// is empty.
        /// </summary>
        public static string JoinRange(string q, string[] u, int N, int c)
        {
            if ((u == null))
            {
                return Utility.Empty;
            }
            else
            {
                c = (N + System.Math.Min(c, (u.Length - N)));
                int start = N;
                TextBuilder d = new TextBuilder();
                while ((N < c))
                {
                    // The separator is passed only before the second and later elements, so it
                    // never leads or trails.
                    if ((N > start))
                    {
                        d.uk(q);
                    }
                    d.uk(u[N]);
                    N = (N + 1);
                }
                return d.Nq();
            }
        }
        
        /// <summary>
        /// Escapes the double quote, '&amp;', '&lt;' and '&gt;' as entities and turns each UTF-16
        /// unit at 0xA0 or above into a decimal reference, such as "&amp;#233;" for 'é'.
        /// Apostrophes and characters below 0xA0 pass unchanged. A null q throws
        /// NullReferenceException at q.Length.
        /// </summary>
        public static string EscapeXmlAttribute(string q)
        {
            TextBuilder d = new TextBuilder(q.Length);
            bool m = false;
            int n = q.Length;
            for (int s = 0; (s < n); s = (s + 1))
            {
                char w = q[s];
                if ((w == ' '))
                {
                    // m is true just after a space was passed. In a run of spaces the second one
                    // passes "" and resets m, so every second space is dropped: three spaces pass
                    // ' ', "", ' '.
                    if (m)
                    {
                        m = false;
                        d.uk("");
                    }
                    else
                    {
                        m = true;
                        d.uk(' ');
                    }
                }
                else
                {
                    m = false;
                    if ((w == '"'))
                    {
                        d.uk("&quot;");
                    }
                    else
                    {
                        if ((w == '&'))
                        {
                            d.uk("&amp;");
                        }
                        else
                        {
                            if ((w == '<'))
                            {
                                d.uk("&lt;");
                            }
                            else
                            {
                                if ((w == '>'))
                                {
                                    d.uk("&gt;");
                                }
                                else
                                {
                                    // A char already lies in 0 to 65535, so the mask leaves the
                                    // code unchanged; the 0xA0 test decides between the raw
                                    // character and a numeric reference.
                                    int y = (65535 & ((int)(w)));
                                    if ((y < 0xA0))
                                    {
                                        d.uk(w);
                                    }
                                    else
                                    {
                                        d.uk("&#");
                                        d.uk(Utility.IntToString(y));
                                        d.uk(';');
                                    }
                                }
                            }
                        }
                    }
                }
            }
            string @as = d.Nq();
            return @as;
        }
        
        /// <summary>
        /// Scans q and, after each '&amp;', hands characters to m until ';'. n is true while inside
        /// such a reference, and characters outside a reference go straight to d.
        /// </summary>
        public static string UnescapeXml(string q)
        {
            TextBuilder d = new TextBuilder();
            TextBuilder m = new TextBuilder();
            bool n = false;
            for (int s = 0; (s < q.Length); s = (s + 1))
            {
                char w = q[s];
                if (n)
                {
                    if ((w == ';'))
                    {
                        string y = m.Nq();
                        // For a name starting with '#', the result of StringHelper.uS(y, 1) is
                        // parsed with int.Parse as a decimal number and cast to char. Text that
                        // does not parse throws FormatException here.
                        if (y.StartsWith("#"))
                        {
                            d.uk(((char)(int.Parse(StringHelper.uS(y, 1)))));
                        }
                        else
                        {
                            // Names lt, gt, apos, quot and amp are matched through
                            // StringHelper.ut. Any other name passes nothing to d, so an unknown
                            // reference such as "&nbsp;" produces no output.
                            if (StringHelper.ut(y, "lt"))
                            {
                                d.uk('<');
                            }
                            else
                            {
                                if (StringHelper.ut(y, "gt"))
                                {
                                    d.uk('>');
                                }
                                else
                                {
                                    if (StringHelper.ut(y, "apos"))
                                    {
                                        d.uk('\'');
                                    }
                                    else
                                    {
                                        if (StringHelper.ut(y, "quot"))
                                        {
                                            d.uk('"');
                                        }
                                        else
                                        {
                                            if (StringHelper.ut(y, "amp"))
                                            {
                                                d.uk('&');
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // m.uH(0) is called before the next reference starts collecting.
                        n = false;
                        m.uH(0);
                    }
                    else
                    {
                        m.uk(w);
                    }
                }
                else
                {
                    if ((w == '&'))
                    {
                        n = true;
                    }
                    else
                    {
                        d.uk(w);
                    }
                }
            }
            // When m.ux() is positive after the loop, such as for "a&b" with no closing ';',
            // m.Nq() is passed to d. The '&' that opened the reference was never passed.
            if ((m.ux() > 0))
            {
                d.uk(m.Nq());
            }
            string @as = d.Nq();
            return @as;
        }
        
        /// <summary>
        /// Encodes q as UTF-8 and then as Base64. A null q gives null bytes, and EncodeBase64 then
        /// returns Empty.
        /// </summary>
        public static string ToBase64String(string q)
        {
            string d = Utility.EncodeBase64(Utility.GetBytesWithEncoding(q, Utility.Utf8EncodingName));
            return d;
        }
        
        /// <summary>
        /// Null or zero-length input gives Empty instead of throwing.
        /// </summary>
        public static string EncodeBase64(byte[] q)
        {
            if (((q == null) 
                        || (q.Length <= 0)))
            {
                return Utility.Empty;
            }
            else
            {
                return Convert.ToBase64String(q);
            }
        }
        
        /// <summary>
        /// Reverses ToBase64String: Base64 to bytes, then UTF-8 to text. Null or empty input gives
        /// Empty.
        /// </summary>
        public static string DecodeBase64(string q)
        {
            if (Utility.IsNullOrEmpty(q))
            {
                return Utility.Empty;
            }
            else
            {
                byte[] d = Utility.DecodeBase64Bytes(q);
                string m = Utility.GetStringWithEncoding(d, Utility.Utf8EncodingName);
                return m;
            }
        }
        
        /// <summary>
        /// Null or empty input gives null. Malformed Base64, such as a wrong length or invalid
        /// characters, is rethrown as InvalidDatePartException wrapping the FormatException.
        /// </summary>
        public static byte[] DecodeBase64Bytes(string q)
        {
            if (Utility.IsNullOrEmpty(q))
            {
                return null;
            }
            else
            {
                try
                {
                    byte[] d = Convert.FromBase64String(q);
                    return d;
                }
                catch (System.Exception m)
                {
                    throw new InvalidDatePartException(m);
                }
            }
        }
        
        /// <summary>
        /// Null or empty q is returned unchanged; otherwise every occurrence of u is replaced by N.
        /// </summary>
        public static string ReplaceIfNotEmpty(string q, string u, string N)
        {
            if (Utility.IsNullOrEmpty(q))
            {
                return q;
            }
            else
            {
                return q.Replace(u, N);
            }
        }
        
        public static string TrimEndSafe(string q)
        {
            if (Utility.IsNullOrEmpty(q))
            {
                return q;
            }
            else
            {
                return q.TrimEnd();
            }
        }
        
        public static string TrimStartSafe(string q)
        {
            if (Utility.IsNullOrEmpty(q))
            {
                return q;
            }
            else
            {
                return q.TrimStart();
            }
        }
        
        /// <summary>
        /// Null or empty input is returned as is; otherwise regex metacharacters are escaped so
        /// that q matches literally as a pattern.
        /// </summary>
        public static string RegexEscape(string q)
        {
            if (Utility.IsNullOrEmpty(q))
            {
                return q;
            }
            else
            {
                return Regex.Escape(q);
            }
        }
        
        /// <summary>
        /// u fills the numbered placeholders, so "{0}-{1}" with "a" and "b" gives "a-b". A
        /// placeholder beyond the array throws FormatException, and null or empty q gives "".
        /// </summary>
        public static string FormatString(string q, string[] u)
        {
            if (Utility.IsNullOrEmpty(q))
            {
                return "";
            }
            else
            {
                return string.Format(q, u);
            }
        }
        
        /// <summary>
        /// Null text gives null. An unknown encoding name u makes GetEncoding throw, and that is
        /// rethrown as InvalidDatePartException.
        /// </summary>
        public static byte[] GetBytesWithEncoding(string q, string u)
        {
            if ((q == null))
            {
                return null;
            }
            else
            {
                try
                {
                    return System.Text.Encoding.GetEncoding(u).GetBytes(q);
                }
                catch (System.Exception d)
                {
                    throw new InvalidDatePartException(d);
                }
            }
        }
        
        /// <summary>
        /// Decodes all of q with the named encoding, by calling GetStringRange over the full
        /// length.
        /// </summary>
        public static string GetStringWithEncoding(byte[] q, string u)
        {
            if ((q == null))
            {
                return null;
            }
            else
            {
                return Utility.GetStringRange(q, 0, q.Length, u);
            }
        }
        
        /// <summary>
        /// Decodes N bytes starting at index u. A bad range or unknown encoding name c is rethrown
        /// as InvalidDatePartException.
        /// </summary>
        public static string GetStringRange(byte[] q, int u, int N, string c)
        {
            if ((q == null))
            {
                return null;
            }
            else
            {
                try
                {
                    return System.Text.Encoding.GetEncoding(c).GetString(q, u, N);
                }
                catch (System.Exception d)
                {
                    throw new InvalidDatePartException(d);
                }
            }
        }
        
        public static string GetExceptionMessage(System.Exception K)
        {
            string d = K.Message;
            return d;
        }
        
        /// <summary>
        /// Looks the service up under FileServiceName and casts it. A null result throws
        /// InvalidDatePartException naming the key; a service of another type throws
        /// InvalidCastException from the cast, which is not wrapped.
        /// </summary>
        public static RSBFileService GetFileService(RSBContext q)
        {
            RSBFileService d = ((RSBFileService)(q.GetService(Utility.FileServiceName)));
            if ((d == null))
            {
                throw new InvalidDatePartException(("The Service \'" + (Utility.FileServiceName + "\' can not be found.")));
            }
            return d;
        }
        
        /// <summary>
        /// Calls ParseDateTimeWithFlag with false.
        /// </summary>
        public static System.DateTime ParseDateTime(string q)
        {
            System.DateTime d = Utility.ParseDateTimeWithFlag(q, false);
            return d;
        }
        
        /// <summary>
        /// Parses with the invariant culture.
        /// </summary>
        public static System.DateTime ParseDateTimeWithFlag(string q, bool u)
        {
            System.DateTime d = Utility.ParseDateTimeCore(q, u, System.Globalization.CultureInfo.InvariantCulture);
            return d;
        }
        
        /// <summary>
        /// Tries DateTime.TryParse with provider N first. Text it rejects that is all digits and
        /// positive is read as a Windows file time, which counts 100-nanosecond intervals since
        /// 1601 in UTC, and converted to local time. Everything else goes to DateParser.uS.
        /// </summary>
        public static System.DateTime ParseDateTimeCore(string q, bool u, System.IFormatProvider N)
        {
            System.DateTime d;
            if ((System.DateTime.TryParse(q, N, System.Globalization.DateTimeStyles.None, out d) == true))
            {
                return d;
            }
            else
            {
                // Digit strings too long for a long make ParseLongOrDefault throw, and file times
                // out of range make FromFileTimeUtc throw. Both are swallowed here so
                // DateParser.uS gets a chance; "0" also falls through because only values above 0
                // qualify.
                try
                {
                    if ((Utility.IsAllDigits(q) == true))
                    {
                        long m = Utility.ParseLongOrDefault(q, -1);
                        if ((m > 0))
                        {
                            return System.DateTime.FromFileTimeUtc(m).ToLocalTime();
                        }
                    }
                }
                catch (System.Exception)
                {
                }
                return global::DateParser.uS(q, N);
            }
        }
        
        /// <summary>
        /// Char.IsDigit accepts any Unicode decimal digit, not only 0 to 9. Such text then fails
        /// long.TryParse, and the caller's catch handles it.
        /// </summary>
        private static bool IsAllDigits(string q)
        {
            if (Utility.IsNullOrEmpty(q))
            {
                return false;
            }
            else
            {
                for (int d = 0; (d < q.Length); d = (d + 1))
                {
                    if ((Char.IsDigit(q[d]) == false))
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        
        /// <summary>
        /// Converts to UTC first, because the "r" pattern prints the value with a GMT label but
        /// does not convert it. A value of kind Unspecified is treated as local time by
        /// ToUniversalTime.
        /// </summary>
        public static string ToRfc1123(System.DateTime q)
        {
            string d = q.ToUniversalTime().ToString("r");
            return d;
        }
        
        /// <summary>
        /// A null or empty format gives the current culture's default text. "file" in any letter
        /// case gives the UTC file time as a decimal number; "r" or "R" goes through ToRfc1123 so
        /// the value is converted to UTC. Any other format goes to DateTime.ToString with the
        /// current culture.
        /// </summary>
        public static string FormatDateTime(System.DateTime q, string u)
        {
            if (((u == null) 
                        || (u.Length <= 0)))
            {
                return q.ToString();
            }
            else
            {
                if (u.ToLower().Equals("file"))
                {
                    return Utility.LongToString(q.ToUniversalTime().ToFileTimeUtc());
                }
                else
                {
                    if ((u.Equals("r") 
                                || u.Equals("R")))
                    {
                        return Utility.ToRfc1123(q);
                    }
                    else
                    {
                        return q.ToString(u);
                    }
                }
            }
        }
        
        /// <summary>
        /// Returns the namespace-qualified type name, such as "System.Int32" for a boxed int, or ""
        /// for null.
        /// </summary>
        public static string GetTypeName(object q)
        {
            string d;
            if ((q == null))
            {
                d = "";
            }
            else
            {
                d = q.GetType().ToString();
            }
            return d;
        }
        
        /// <summary>
        /// Copies every attribute that q.ListAttrs("*") returns from q to u, one indexed value at a
        /// time, keeping each value's index.
        /// </summary>
        public static void CopyAttributes(RSBItem q, RSBItem u, bool N)
        {
            string[] d = q.ListAttrs("*");
            string[] dq = d;
            for (int ds = 0; (ds < dq.Length); ds = (ds + 1))
            {
                string m = dq[ds];
                int n = q.GetAttrCount(m);
                string s = m;
                // When N is true and the name contains a colon, the target name comes from
                // StringHelper.uS applied at the index just past the first colon, such as for
                // "ns:title". Two names that share the same text after the colon then write to the
                // same target attribute.
                if ((N == true))
                {
                    int w = m.IndexOf(":");
                    if ((w != -1))
                    {
                        s = StringHelper.uS(m, (w + 1));
                    }
                }
                for (int y = 0; (y < n); y = (y + 1))
                {
                    u.SetAttr(s, q.GetAttr(m, y), y);
                }
            }
        }
    }
}
