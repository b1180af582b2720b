namespace EltaFen {
    using MelmeTro;
    using System;
    using System.Collections;

    /// <summary>
    /// Turns a flat JSON object into item attributes, renaming OData annotations and converting
    /// JSON dates.
    /// </summary>
    internal sealed class FeedParser {
        private static string META = "__metadata";

        public FeedParser() : base () {}

        private void Parse(FeedData item, ResourceNode json, bool ignore) {
            ArrayList array2 = json.CopyChildren();
            string str2;
            int num2 = 0;
            while (num2 < ((ObjectList)array2).t()) {
                ResourceNode value2 = (ResourceNode)((ObjectList)array2).v(num2);
                object key = value2.GetName();

                // Unless ignore is set, names are lowercased except those the settings check
                // exempts.
                if (!ignore && !LogSettings.EX((string)key))
                    key = ObjectStack.ToLowerText<string>((string)key,896,957);

                // The __metadata member and any member with children are skipped; only leaf values
                // become attributes.
                if (!ByteConverter.EqualsIgnoreCase(key as string, META) && value2.GetChildTotal() <= 0) {
                    str2 = ParseDateValue(value2.ReadText());
                    // The "@odata.type" and "@odata.context" names are mapped into the "odata:"
                    // prefix form before storing.
                    if (((string)key).Equals("@odata.type"))
                        key = "odata:type";
                    else if (((string)key).Equals("@odata.context"))
                        key = "odata:context";
                    item.yB((string)key, str2 as string);
                }
                num2++;
            }
        }

        public void ParseItem(FeedData item, string json) {
            ParseJsonItem(item, json, false);
        }

        public void ParseJsonItem(FeedData item, string json, bool ignore) {
            try {
                JsonDomReader parser = new JsonDomReader(null, new object());
                parser.SetSkipRecording(true);
                parser.AppendText(json);
                // Only a root named "json" is parsed; any other root leaves the item unchanged.
                ResourceNode node = (ResourceNode)parser.FindNode("/");
                object name = node.GetName();

                if (ByteConverter.EqualsIgnoreCase(name as string, "json"))
                    Parse(item,node,ignore);

            } catch (Exception) {
                throw new RSBException("rsb:feed_parser", "RSSBus feed parser could not parse an item in the feed.");
            }
        }

        /// <summary>
        /// Ticks at 1970-01-01 UTC, the base for JSON millisecond dates.
        /// </summary>
        private static long UnixEpochTicks = 621355968000000000L;
        private static string DatePrefix = "/Date(";

        /// <summary>
        /// Strips one pair of surrounding quotes, then converts "/Date(ms)/" to a date string;
        /// other values pass through unchanged and null stays null.
        /// </summary>
        private static string ParseDateValue(string value) {
            object iV = value;
            char first, last;
            int i, feedPtr;
            long dtTick;
            if ((string)iV != null) {
                if (ConnectionBase.MeasureLength<string>((string)iV, 878, '\u037a') > 1) {
                    first = CharAccessor.V<string>(iV as string, 0, '\u01f8', 435);
                    last = CharAccessor.V<string>(iV as string, ConnectionBase.MeasureLength<string>(iV as string, 461, '\u01d9') - 1, '\u01df', 404);
                    if (first == '"' && last == '"')
                        iV = ByteConverter.SubstringRange((string)iV, 1, ConnectionBase.MeasureLength<string>(iV as string, 732, '\u02c8') - 1);
                }
                i = ConnectionOptions.IndexOfText<string, string>(iV as string, DatePrefix, 112, 121);
                if (i > -1) {
                    // The first ')' must fall after the prefix, or the value is left as is.
                    feedPtr = ItemFilter.IndexOfChar<string>((string)iV, ')', 861, 855);
                    if (feedPtr > i) {
                        iV = ByteConverter.SubstringRange((string)iV, i + ConnectionBase.MeasureLength<string>(DatePrefix, 93, 'I'), feedPtr);
                        dtTick = UnixEpochTicks;
                        try {
                            // Milliseconds times 10,000 gives ticks; for example "/Date(1000)/"
                            // adds 10,000,000 ticks, one second past the epoch. If the number
                            // cannot be parsed, the epoch itself is used.
                            dtTick += CertificateCodec.ParseLongDecimal((string)iV) * 10000L;
                        } catch (Exception) {
                        }
                        iV = new FeedDate(dtTick).ToString();
                    }
                }
            }
            return (string)iV;
        }
    }
}
