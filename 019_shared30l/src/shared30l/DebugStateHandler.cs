/*
 * Produces debug output for a query session, but only when session.settings.n is non-null and
 * StringChecks.p matches it against "debug"; otherwise it returns at once. When active, it peeks
 * the session's current item, output and input attribute sets and passes each to
 * DispatchFirstHandler in that order. Two static helpers forward to Stream.SetLength and
 * Hashtable.Clear.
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
using System.IO;
using System.Collections;

namespace shared30l
{
    internal sealed class DebugStateHandler : IEntryWriter
    {
        public void WriteEntry(QuerySession session)
        {

            string mode = session.settings.n;
            
            if (!(mode != null && StringChecks.p(mode, "debug", 394, 489)))
            {
                return;
            }
            else
            {
                ItemAttributes item = session.PeekItem();
                ItemAttributes output = session.PeekOutput();
                ItemAttributes input = session.PeekInput();

                try
                {
                    // All three dispatches share one try block. If an earlier dispatch throws
                    // RSBException, the later ones are skipped, and the exception is then
                    // discarded.
                    session.DispatchFirstHandler(item);
                    session.DispatchFirstHandler(output);
                    session.DispatchFirstHandler(input);
                }
                catch (sbscore30.RSBException)
                {
                }
            }
        }

        internal static void TruncateStream(Stream stream, long length, int key, int check)
        {
            // SetLength truncates the stream when length is below its current length and extends
            // it when above.
            stream.SetLength(length);
        }

        internal static void ClearTable(Hashtable table, int key, int check)
        {
            table.Clear();
        }
    }
}
