/*
 * Connects a query session to the RSBEventService interface so events can be raised for items.
 * Both fire methods cast the incoming RSBItem to RssItemWrapper to get its attribute set, then
 * pass the event name and attributes to the session's responseBuilder. The async path calls q with
 * a new EventBridge as writer. The sync path calls MK and converts its result through
 * MaskGenerator.m into an RSBItem array. When WriteItem runs on such a writer, its stored callback
 * receives the items through OnComplete. The remaining static members are one-line forwarders to
 * framework properties and methods.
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

namespace shared30l
{
    internal sealed class EventBridge : sbscore30.RSBEventService, IItemWriter
    {
        private QuerySession session;
        /// <summary>
        /// This is set only on instances created inside FireEventAsync. An instance built by the
        /// public constructor keeps it null, so its WriteItem does nothing.
        /// </summary>
        private sbscore30.RSBEventCallback callback;

        public EventBridge(QuerySession session)
        {
            this.session = session;
        }

        public void FireEventAsync(string name, sbscore30.RSBItem item, sbscore30.RSBEventCallback callback)
        {
            // The cast throws InvalidCastException when item is not an RssItemWrapper, and the
            // same applies in FireEventSync.
            ItemAttributes attributes = ((RssItemWrapper)item).GetAttrSet();
            // Each call gets its own writer, so a later call does not take over this callback.
            EventBridge writer = new EventBridge(this.session);
            writer.callback = callback;
            this.session.responseBuilder.q(name, attributes, writer);
        }

        public sbscore30.RSBItem[] FireEventSync(string name, sbscore30.RSBItem item)
        {
            ItemAttributes attributes = ((RssItemWrapper)item).GetAttrSet();
            sbscore30.RSBItem[] results = (sbscore30.RSBItem[])MaskGenerator.m(this.session.responseBuilder.MK(name, attributes), TypeHandleHelper.m(typeof(sbscore30.RSBItem).TypeHandle, 394, 444), 116, 39);

            return results;
        }

        public void WriteItem(StringList items)
        {
            // With no callback stored, the items are dropped without notice.
            if (this.callback != null)
            {
                this.callback.OnComplete((sbscore30.RSBItem[])MaskGenerator.m(items, TypeHandleHelper.m(typeof(sbscore30.RSBItem).TypeHandle, 837, 883), 106, 57));
            }
        }

        internal static long GetPosition(sysscp30 stream, int key, int check)
        {
            return stream.Position;
        }

        internal static int GetMajorVersion(sys30.Version version, int key, int check)
        {
            return version.Major;
        }

        internal static sysglb30.DateTimeFormatInfo GetInvariantDateFormat(int key, int check)
        {
            return sysglb30.DateTimeFormatInfo.InvariantInfo;
        }

        internal static double NextRandomDouble(sysrand30 random, int key, int check)
        {
            return random.NextDouble();
        }
    }
}
