/*
 * Base type for nodes that carry an Index and a Title, and it inherits the shared mode and kind
 * codes from StatusCodes. It also holds a single-argument string.Format helper and two small state
 * holders used elsewhere.
 */
using System;
using System.Resources;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using nsoftware.Sys.Internal.Public;
using System.Text;
using System.Web;
using MimeEncoder = QuadeRix.ListClearer;
using Certificate = QuadeRix.CertificateRecord;

namespace SFTPConnector10U
{
    internal class FormatBase : StatusCodes
    {
        public int Index;

        public string Title;

        public FormatBase()
        {
        }

        internal static string FormatText<T0, T1>(T0 format, T1 argument, char key1, short key2) where T0 : class
        {
            // The format must be a string at runtime or the cast throws. Only {0} can be filled,
            // because a {1} item makes string.Format throw a FormatException.
            return string.Format((string)(object)format, (object)argument);
        }

        internal sealed class FlagBox
        {
            internal bool Value;

            internal FlagBox()
            {
            }
        }

        internal sealed class ParseState
        {
            internal MimeEncoder Encoder;

            internal bool IsOpen;

            internal bool IsDone;

            internal bool IsUsed;

            internal int Count;

            internal Certificate Certificate;

            internal ParseState()
            {
            }
        }
    }
}
