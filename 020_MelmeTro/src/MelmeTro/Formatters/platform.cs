/*
 * Reports a detail about the running process or machine, chosen by the first parameter, and
 * ignores the attribute value itself. The parameter is lower-cased and matched against a fixed set
 * of keywords read from System.Environment. Anything unrecognised, an empty parameter or no
 * parameter at all yields ".net". Info returns a fixed descriptor string listing the keywords.
 */
using System;
using Formattersu;

namespace MelmeTro.Formatters
{
    // Usage: <rss:attr formatter="rss:platform(detail)"/>
    public class platform : SingleValueFormatter, RSBFormatter
    {
        #region "RSBFormatter Members"

        public string Info()
        {
            string info = "<rsb:info title='platform([detail])' desc='Returns various aspects of the current runtime.'><input name='detail' desc='The optional information sought about the platform. If detail is not specified, Java or .NET is returned. The allowed values are osname, osversion, version, username.' values='osname, osversion, version, username'/><output desc='The platform information.'/></rsb:info>";
            return info;
        }

        #endregion

        #region "SingleValueFormatter Members"

        public override string Format(string aval, string[] param)
        {
            string replacedStr = "";

            // Requires a non-null param array; an empty array gives the ".net" default.
            if (param.Length >= 1)
            {
                string invokeType = param[0];
                if (!FormatterUtil.isEmpty(invokeType))
                {
                    // Lower-casing makes the keywords case-insensitive, so "OSName" matches
                    // "osname".
                    invokeType = invokeType.ToLower();

                    if ("version".Equals(invokeType))
                    {
                        // The common language runtime version, written as dotted numeric parts.
                        replacedStr = System.Environment.Version.ToString();
                    }
                    else if ("osversion".Equals(invokeType))
                    {
                        // Only the numeric OS version, with no platform name.
                        replacedStr = System.Environment.OSVersion.Version.ToString();
                    }
                    else if ("osname".Equals(invokeType))
                    {
                        // The PlatformID enum name, such as Win32NT or Unix, rather than a full OS
                        // product name.
                        replacedStr = System.Environment.OSVersion.Platform.ToString();
                    }
                    else if ("username".Equals(invokeType))
                    {
                        replacedStr = System.Environment.UserName;
                    }
                    else if (invokeType.Equals("majorversion"))
                    {
                        // This keyword is accepted even though it is not listed in Info; it
                        // returns only the runtime's major version number.
                        replacedStr = System.Environment.Version.Major.ToString();
                    }
                    else
                    {
                        // Unknown keywords fall back to the same default as a missing parameter
                        // instead of raising an error.
                        replacedStr = ".net";
                    }
                }
                else
                {
                    replacedStr = ".net";
                }
            }
            else
            {
                replacedStr = ".net";
            }
            return replacedStr;
        }

        #endregion

        /// <summary>
        /// Casts both arguments to string and joins them. A non-string argument makes the cast
        /// throw, and a null argument counts as empty.
        /// </summary>
        internal static string ConcatStrings<T0, T1>(T0 first, T1 second, char key, int check) where T0 : class where T1 : class
        {
            return (string)(object)first + (string)(object)second;
        }

        internal static double ApplyMathOperation(double value, int key, int check)
        {
            // Returns the absolute value of value.
            return Math.Abs(value);
        }
    }

}
