using System;
using MelmeTro;

namespace QuadeRix
{
    class ODataFeedParser
    {        
        private static long EPOCH_BEG = 621355968000000000L;
        private static string D = "__metadata";
        private static string DNet = "/Date(";

        public void ReadEntry(ChannelInfo node, string val)
        {
            this.ReadEntryWithOptions(node, val, false);
        }

        public void ReadEntryWithOptions(ChannelInfo node, string val, bool wasMapped)
        {
            try
            {
                JsonParser3 reader = new JsonParser3(null, new object());
                reader.SetSilent(true);
                reader.TryParseInt(val);

                object root = reader.FindNode("/");
                TreeNode2 data = (TreeNode2)root;

                if (TextCodec.EqualsIgnoreCase(data.GetName(), "json"))
                    ParseItem(node, data, wasMapped);
            }
            catch (Exception)
            {
                throw new RSBException("rsb:feed_parser", "RSSBus feed parser could not parse an item in the feed.");
            }
        }

        void ParseItem(ChannelInfo node, TreeNode2 data, bool wasMapped)
        {
            UntypedList children = data.ToNodeList();

            for (int i = 0; i < children.CountItems(); i++)
            {
                TreeNode2 obj = (TreeNode2)children.GetAt(i);

                string key = obj.GetName();

                if (!wasMapped && !FileUtils.IsNullOrEmpty(key))
                    key = key.ToLower();

                if (TextCodec.EqualsIgnoreCase(key, D))
                    continue;

                if (obj.GetSize() > 0)
                    continue;

                string value = GetValue(obj.GetBufferText());

                if (key == "@odata.type")
                    key = "odata:type";
                else if (key == "@odata.context")
                    key = "odata:context";

                node.UpdateAttribute(key, value);
            }
        }

        static string GetValue(string value)
        {
            string retVal = value;

            if (retVal == null)
                return null;

            if (retVal.Length > 1)
            {
                char f = retVal[0];
                char l = retVal[retVal.Length - 1];

                if (f == '"' && l == '"')
                    retVal = TextCodec.Substring(retVal, 1, retVal.Length - 1);
            }

            int dotnet = retVal.IndexOf(DNet);

            if (dotnet > -1)
            {
                int end = retVal.IndexOf(')');

                if (end > dotnet)
                {
                    retVal = TextCodec.Substring(retVal, dotnet + DNet.Length, end);

                    long millis = EPOCH_BEG;

                    try
                    {
                        millis += DataCodec.ParseLong(retVal) * 10000L;
                    }
                    catch (Exception)
                    {
                    }

                    retVal = new FlexibleDateTime(millis).ToString();
                }
            }

            return retVal;
        }
    }
}
