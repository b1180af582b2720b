/*
 * Static helpers for operation profiles. They ensure a directory exists and compare the timestamps
 * of an info file and its binary. They also produce info XML and hold the namespace-declaration
 * fragments and list file names used when assembling info markup. The ListAssemblyFeeds.Info
 * method splices RsbNamespaceDecl and RfcNamespaceDecl into its metadata this way.
 */
using System;
using System.IO;

namespace QuadeRix
{
    internal sealed class ProfileHelper
    {
        /// <summary>
        /// Treats the path as a directory and creates it when absent; any failure is only written
        /// to the console and is not passed to the caller.
        /// </summary>
        internal static void ValidateFile(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Returns true when name.info under infoDir was written later than name.dll, or name.exe
        /// if there is no dll, under binaryDir. The .info and .dll paths are built by plain
        /// concatenation, so both directory strings need a trailing separator.
        /// </summary>
        internal static bool IsOutdated(string infoDir, string binaryDir, string name)
        {
            try
            {
                // For a missing info file, File.GetLastWriteTime returns a fixed early time
                // instead of throwing, so the comparison below yields false.
                DateTime infoTime = File.GetLastWriteTime(infoDir + (name + ".info"));
                DateTime binaryTime = default(DateTime);
                if (File.Exists(binaryDir + (name + ".dll")))
                {
                    binaryTime = File.GetLastWriteTime(binaryDir + (name + ".dll"));
                }
                else if (File.Exists(binaryDir + (name + ".exe")))
                {
                    binaryTime = File.GetLastWriteTime(Path.Combine(binaryDir, name + ".exe"));
                }
                else
                {
                    // When there is neither a .dll nor a .exe, the result is false.
                    return false;
                }
                // Only a strictly newer info file gives true; for example, info at 10:05 against
                // dll at 10:00 returns true, and equal times return false.
                if (infoTime.CompareTo(binaryTime) > 0)
                {
                    return true;
                }
            }
            catch (Exception)
            {
            }
            // Reached for an older or equal info file and after any exception, which both give
            // false.
            return false;
        }

        internal static string GetInfoXml(OperationInfo info)
        {
            return info.BuildInfoXml();
        }

        /// <summary>
        /// Markup fragments that declare namespace prefixes; callers concatenate them into info
        /// strings.
        /// </summary>
        internal static string RfcNamespaceDecl = "<ns prefix='rfc' name=http://www.melmetro.com/ns?rfc1123/>";
        internal static string RsbNamespaceDecl = "<ns prefix='rsb' name='http://www.melmetro.com/ns?BeldeVio/v2/'/>";
        internal static string InfoNamespaceDecl = "<ns prefix='info' name='http://www.melmetro.com/ns?BeldeVio/v2/'/>";
        internal static string FileNamespaceDecl = "<ns prefix='file' name='http://www.melmetro.com/ns?BeldeVio/v2/'/>";
        internal static string FeedNamespaceDecl = "<ns prefix='feed' name='http://www.melmetro.com/ns?BeldeVio/v2/'/>";
        internal static string DateFormatterDecl = "<ns prefix='date' name='http://www.melmetro.com/formatters/date' />";
        internal static string HtmlFormatterDecl = "<ns prefix='html' name='http://www.melmetro.com/formatters/html' />";
        internal static string MiscFormatterDecl = "<ns prefix='misc' name='http://www.melmetro.com/formatters/misc' />";
        internal static string MathFormatterDecl = "<ns prefix='math' name='http://www.melmetro.com/formatters/math' />";
        internal static string FormatFormatterDecl = "<ns prefix='format' name='http://www.melmetro.com/formatters/format' />";
        internal static string StringFormatterDecl = "<ns prefix='string' name='http://www.melmetro.com/formatters/string' />";
        internal static string OpListFileName = "oplist.xml";
        internal static string EvalListFileName = "evallist.xml";
    }
}
