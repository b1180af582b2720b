/*
 * Reads values from an XML document through XPath. Exec resolves the reader from the handle input
 * and collects base paths from the repeatelement inputs. It then evaluates every map:* XPath under
 * each base path. In ITEM mode each base path pushes its own item and null results are left out.
 * In any other mode one item is pushed at the end, holding values indexed by base-path position,
 * with null results set to empty.
 */
using System;
using System.Collections;
using MelmeTro.includes;
using MelmeTro.DatabaseOps;
using QuadeRix;

namespace MelmeTro.XmlOps
{
    public class DOMGet : RSBOperation
    {
        public string Info() {
            return "<rsb:info desc='Get values from an XML document.'><input name='uri' desc='An XML file URI. ' /><input name='handle' desc='The handle of the specified XML reader.' /><input name='map:*' desc='This set of inputs contains one or more mappings of an attribute name and an XPath that specifies the value or values to retrieve from the XML document. For example, the attribute name map:item that has a value of /rss/channel/item will push an attribute named item with the value or values of the items returned from the XPath.' required='true'/><input name='repeatelement#' desc='The XPath to an element that is repeated in the document (for example, /rss/channel/item).'/><input name='repeatmode' desc='The push mode.' values='ITEM,ARRAY' def='ITEM'/><output name='*' desc='The elements and the attributes found within each item element.' /></rsb:info>";
        }

        /// <summary>
        ///  \brief
        ///  Exec
        /// </summary>
        public void Exec(RSBContext c)
        {
            object handle = HandleRegistry.GetReader(c, (c.GetInput("handle")));
            // The keys of this map become the output attribute names, and the values are the
            // XPaths to evaluate.
            object map = FileUtils.GetAttributeMap(c.GetInputItem(), ("map:*"));
            object Items = new TypedList<string>();
            // Each repeatelement input appends every path its XPath selects. Example: two inputs
            // matching 3 and 2 nodes give 5 base paths, handled in that order.
            if (c.GetInputCount("repeatelement") > 0) {
                for (int j = 0; j < c.GetInputCount("repeatelement"); j = j + 1) {
                    object iNameparent = FileUtils.DefaultIfEmpty(c.GetInput("repeatelement", j), (""));
                    if (!FileUtils.IsNullOrEmpty((iNameparent as string))) {
                        (Items as TypedList<string>).AppendAll(HandleRegistry.SelectXPathList((handle as XmlReaderHandle), (iNameparent as string)));
                    } else {
                        SessionHandler.CollectState<System.Collections.ArrayList, object>((Items as TypedList<string>), (""), 1, 100);
                    }
                }
            } else {
                SessionHandler.CollectState<System.Collections.ArrayList, object>((Items as TypedList<string>), (""), 828, 857);
            }
            var repeatmode = ("ITEM");

            // An empty repeatmode counts as ITEM. Any other value, compared without regard to
            // case, selects array mode.
            bool bItemMode = FileUtils.EqualsIgnoreCase(FileUtils.DefaultIfEmpty(c.GetInput("repeatmode"), (repeatmode as string)), ("ITEM"));
            for (int i = 0; i < (Items as TypedList<string>).CountItems(); i = (i + 1)) {
                object Item = (Items as TypedList<string>).PeekAt(i);
                // A non-empty base path that MatchesSuffix does not report as ending in / is
                // joined with /, so each mapped XPath is appended beneath it.
                if ((!FileUtils.IsNullOrEmpty((Item as string)) && !GetTemplate.MatchesSuffix<string, string>((Item as string), ("/"), 416, 'ƽ'))) {
                    Item = PathAndCryptoSupport.JoinPaths<string, string>((Item as string), ("/"), 782, 809);
                }
                object map_reader = ((map as ObjectTable).KeyList());
                while ((map_reader as ListCursor).HasNext()) {
                    object XPathName = (((map_reader as ListCursor).Next()) as string);
                    object XPathValue = (((map as ObjectTable).Get((XPathName as string))) as string);

                    // Load the text
                    var txt = HandleRegistry.SelectXPathValue((handle as XmlReaderHandle), PathAndCryptoSupport.JoinPaths<string, string>((Item as string), (XPathValue as string), 398, 425));

                    // Add in the proper order
                    if (bItemMode) {
                        // In ITEM mode a null result sets nothing, so that attribute is missing
                        // from the item.
                        if (!((txt as string) == null)) {
                            c.SetOutput((XPathName as string), (txt as string));
                        }
                    } else {
                        // The index i ties each value to its base path. Null becomes an empty
                        // string, which keeps the positions of all attributes aligned.
                        c.SetOutput((XPathName as string), ((txt as string) == null ? ("") : (txt as string)), i);
                    }
                }

                if (bItemMode) {
                    // One item per base path, pushed after all map entries for it are set.
                    c.PushItem();
                }
            }

            if (!bItemMode) {
                // In array mode all values go out in a single item after the loop.
                c.PushItem();
            }
        }

        internal sealed class DomGetState
        {
            internal ElementList Document;
            internal byte[] Buffer;
            internal bool IsEnabled;
            internal string Name;
            internal string Value;
            internal string Path;
            internal string Prefix;
            internal string Suffix;
            internal BusComponent Cursor;
        }
    }
}
