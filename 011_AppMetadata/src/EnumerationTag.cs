/*
 * Runs a tag's child elements once per value of a list, a range or an item's attributes, and
 * exposes each value to the children through a scratch item. The constructor turns the node's
 * attributes into FormatTemplates and rejects conflicting combinations, and AttachChild pulls
 * first and last blocks out of the child list. Enumerate picks the source item and pushes the
 * scratch item as both input and output. It then hands off to EnumerateRange, EnumerateList or the
 * attribute walk, where each pass sets _value and related attributes before RunChildren executes
 * the children. After every call the scratch item is cleared and the context stacks are popped.
 */
using System;

namespace App.Metadata
{
    internal sealed class EnumerationTag : IRsbElement, IRsbContainer
    {
        /// <summary>
        /// Names of the attributes written on the scratch item for the children to read during each
        /// pass.
        /// </summary>
        private static System.String kSuffix = "_suffix";
        private static System.String kAttr = "_attr";
        private static System.String kValue = "_value";
        private static System.String kEnum = "_enum";
        private static System.String kIndex = "_index";
        private static System.String kAltSuffix = "_suffix";

        private static System.String kCount = "_count";
        private FormatTemplate attrTemplate;
        private FormatTemplate itemTemplate;
        /// <summary>
        /// Scratch item created once per tag through the context and reused by every later
        /// Enumerate call; its name is kept in enumItemName.
        /// </summary>
        private RsbItem enumItem = null;
        private XmlNode node;
        private FormatTemplate nsTemplate;
        private FormatTemplate recurseTemplate = null;
        private FormatTemplate listTemplate = null;
        private System.String enumItemName = null;
        private FormatTemplate rangeTemplate = null;
        private FormatTemplate separatorTemplate = null;
        /// <summary>
        /// Reset at the start of each Enumerate and set by the first RunChildren call. This lets
        /// the first block run at most once per enumeration and lets the last block tell whether
        /// any pass ran.
        /// </summary>
        private bool firstDone = false;
        private bool expand = false;
        private FirstBlock firstBlock = null;
        private RsbItem sourceItem = null;
        private LastBlock lastBlock = null;

        /// <summary>
        /// Defaults to a newline and is overwritten whenever a separator template is rendered, so a
        /// rendered value persists into later calls on this instance.
        /// </summary>
        internal System.String Separator = "\n";
        private System.String reserved = null;

        /// <summary>
        /// Each attribute of the node selects one template. "prefix" is handled the same as "attr",
        /// any name starting with "sep" sets the separator, and an unrecognised name throws a
        /// ScriptException.
        /// </summary>
        public EnumerationTag(XmlNode node)
        {
            this.node = node;

            int t = 0;
            ObjectEnumerator n = this.node.Attributes.CreateEnumerator();
            while (n.HasNext())
            {
                XmlAttribute tag = (XmlAttribute) n.NextItem();
                System.String t_name = tag.GetLocalName();
                System.String val = tag.GetValue();

                if (StringHelper.ut(t_name, "item"))
                    itemTemplate = new FormatTemplate(val, this.node);
                else if (StringHelper.ut(t_name, "attr") || StringHelper.ut(t_name, "prefix"))
                    attrTemplate = new FormatTemplate(val, this.node);
                else if (StringHelper.ut(t_name, "ns"))
                    nsTemplate = new FormatTemplate(val, this.node);
                else if (t_name.StartsWith("sep"))
                    separatorTemplate = new FormatTemplate(val, this.node);
                else if (StringHelper.ut(t_name, "range"))
                    rangeTemplate = new FormatTemplate(val, this.node);
                else if (StringHelper.ut(t_name, "list"))
                    listTemplate = new FormatTemplate(val, this.node);
                else if (StringHelper.ut(t_name, "recurse"))
                    recurseTemplate = new FormatTemplate(val, this.node);
                else if (StringHelper.ut(t_name, "expand"))
                {
                    // Unlike the other attributes, expand is not a template; it is decided once
                    // here from the literal attribute value.
                    expand = StringHelper.ut(val, "true");
                }
                else
                    throw new ScriptException("rsb:enum", @"Unknown attribute " + t_name + ".", this.node);
                t++;    // t for tag :)
            }


            // These checks run after all attributes are read, so attribute order on the node does
            // not matter. attr and ns exclude each other, a list cannot be combined with item,
            // attr, ns or range, and a range excludes item, attr and ns.
            if (nsTemplate != null && attrTemplate != null)
                throw new ScriptException("rsb:enum", @"An item can be enumerated based on a prefix OR a namespace, not both.", this.node);

            if ((listTemplate != null) && (itemTemplate != null || attrTemplate != null || nsTemplate != null || rangeTemplate != null))
                throw new ScriptException("rsb:enum", @"Only list and separator may be specified when enumerating through a list.", this.node);

            if ((rangeTemplate != null) && (itemTemplate != null || attrTemplate != null || nsTemplate != null))
                throw new ScriptException("rsb:enum", @"Item, prefix or separator should not be specified while enumerating through a range", this.node);
        }

        /// <summary>
        /// One pass: the first block runs if this enumeration has not run it yet, then every child
        /// node whose UserData holds an element runs in document order. A BreakStatementException
        /// ends the remaining children of this pass and is swallowed here.
        /// </summary>
        private void RunChildren(RequestContext context)
        {
            try
            {
                if (firstBlock != null && firstDone == false)
                {
                    firstBlock.M(context);
                }
                firstDone = true;

                ObjectList tmp_loops = node.GetChildren();
                ObjectEnumerator children = tmp_loops.CreateEnumerator();
                while (children.HasNext())
                {
                    XmlNode ym = (XmlNode) children.NextItem();
                    IRsbElement ks = (IRsbElement) ym.UserData;
                    if (ks != null)
                    {
                        ks.M(context);
                    }
                }
            }
            catch (BreakStatementException)
            {
                // Just break out, nothing needs to be done..
            }
        }

        /// <summary>
        /// Splits on any one of the separator's characters, not on the whole string. For example
        /// "a, ,b" with separator "," yields three parts, so _count is 3. The blank middle part is
        /// skipped after trimming, and the two passes get _index 1 and 3.
        /// </summary>
        private void EnumerateList(RequestContext context)
        {
            System.String tmp = listTemplate.Render(context);
            if (separatorTemplate != null)
                Separator = separatorTemplate.Render(context);

            System.String[] list = tmp.Split(Separator.ToCharArray());

            enumItem.ReplaceAttribute(kCount, "" + list.Length);
            for (int i = 0; i < list.Length; i++)
            {
                System.String val = list[i].Trim();
                if (val.Equals(""))
                    continue;

                enumItem.ReplaceAttribute(kIndex, "" + (i + 1));
                enumItem.ReplaceAttribute(kValue, val);
                RunChildren(context);

            }
        }

        /// <summary>
        /// Ranges set only _value on the scratch item; _index and _count are not written.
        /// </summary>
        private void EnumerateRange(RequestContext context)
        {
            System.String tmp = rangeTemplate.Render(context);
            int i = -1;
            System.String start = null;
            System.String end = null;
            // Without "..", the whole text is the end, and the start defaults to 1 for an integer
            // end or 'a' otherwise, so "3" runs 1, 2, 3.
            if ((i = tmp.IndexOf("..")) != -1)
            {
                start = StringHelper.L(tmp, 0, i);
                end = StringHelper.uS(tmp, i + 2);
            }
            else
            {
                end = tmp;
                if (WebUtils.IsInteger(end))
                    start = "1";
                else
                    start = "a";
            }
            
            if (WebUtils.IsInteger(end))
            {
                int inc = 1, s = 0, e = WebUtils.ParseIntSafe(end);
                
                if (WebUtils.IsInteger(start))
                    s = WebUtils.ParseIntSafe(start);
                else
                    throw new ScriptException("rsb:enum", @"Invalid range, e.g of valid ranges are 1..20, a..z, A..z, z..a etc :", node);
                // The end is inclusive in both directions. For 5..2, inc is -1 and j takes 5, 4,
                // 3, 2, stopping when it reaches 1.
                if (e < s)
                    inc = -1;
                
                for (int j = s; j != e + inc; j += inc)
                {
                    enumItem.ReplaceAttribute(kValue, "" + j);
                    RunChildren(context);
                }
            }
            else if ((end.Length == 1) && (start.Length == 1))
            {
                // Single characters step by code point, so "a..c" gives a, b, c and "z..x" gives
                // z, y, x; any other non-integer range throws.
                char start_c = start[0], end_c = end[0];
                int inc = 1;
                if (end_c < start_c)
                    inc = -1;
                for (int j = start_c; j != end_c + inc; j += inc)
                {
                    enumItem.ReplaceAttribute(kValue, "" + (Char)j);
                    RunChildren(context);
                }
            }
            else
                throw new ScriptException("rsb:enum", @"Invalid range, e.g of valid ranges are 1..20, a..z, A..z, z..a etc :", node);
        }

        /// <summary>
        /// Order matters here. The source item is resolved before anything is pushed, and the
        /// finally block mirrors the two pushes with two pops and resets sourceItem. That reset is
        /// needed because the fallback to the current input below applies only when no earlier step
        /// set sourceItem.
        /// </summary>
        public void Enumerate(RequestContext context)
        {
            context.FlushPending();

            context.SetDepth(node.Offset);

            firstDone = false;
            // The default "*" walks every attribute of the source item.
            System.String attr_suffix = "*";
            System.String ns = null;

            if (enumItemName == null || enumItem == null)
            {
                enumItemName = context.MakeUniqueName(kEnum);
                enumItem = context.GetOrAddItem(enumItemName);
            }

            // An attr value containing a dot also selects the source item, which is looked up with
            // TryFindItem, and the pattern after it is lowercased. A trailing dot throws, as does
            // naming the item both here and through the item parameter.
            if (attrTemplate != null)
            {
                attr_suffix = attrTemplate.Render(context);
                int i = attr_suffix.IndexOf(".");
                if ((itemTemplate != null) && (i != -1))
                    throw new ScriptException("rsb:enum", "You can either specify an item name using the item parameter or as part of the attr parameter but not both. Item parameter specified is " + itemTemplate.Render(context) + " and attr parameter specified is " + attr_suffix + ".", node);

                if (i != -1)
                {
                    if (i == attr_suffix.Length - 1)
                        throw new ScriptException("rsb:enum", "The attr paramter should not end in '.'", node);

                    sourceItem = context.TryFindItem(StringHelper.L(attr_suffix, 0, i));
                    attr_suffix = StringHelper.uS(attr_suffix, i + 1).ToLower();
                }
            }
            if (itemTemplate != null)
            {
                // The name "_" selects the current input item, and a name that resolves to no item
                // throws.
                System.String xml_item = itemTemplate.Render(context);
                if (xml_item.Equals("_"))
                    sourceItem = context.PeekInput();
                else
                    sourceItem = context.TryFindItem(xml_item);

                if (sourceItem == null)
                    throw new ScriptException("rsb:enum", "The item " + itemTemplate.Render(context) + " does not exist.", node);
            }
            else if (sourceItem == null)
                sourceItem = context.PeekInput();

            if (nsTemplate != null)
                ns = nsTemplate.Render(context);

            // For the duration of the enumeration, the source item becomes the scratch item's only
            // child.
            enumItem.ClearChildren();
            enumItem.AddChild(sourceItem);

            try
            {
                ObjectList tmp_list = null;
                bool look_for_nses = true;

                // Pushing the scratch item as both input and output makes it the default item for
                // the children, so they read _value, _attr, _index and _count from it.
                context.PushInput(enumItem);
                context.PushOutput(enumItem);

                if (rangeTemplate != null)
                    EnumerateRange(context);
                else if (listTemplate != null)
                    EnumerateList(context);
                else
                {
                    // Only a recurse value of "false", in any case, turns off namespace lookup for
                    // the wildcard match.
                    if (recurseTemplate != null && recurseTemplate.Render(context).ToLower().Equals("false"))
                        look_for_nses = false;

                    // A pattern ending in '#' or lacking a trailing '*' names a single attribute,
                    // and each of its values gets its own pass. For example, "tags" with values x
                    // and y gives _attr tags#1, _value x, _index 1, then tags#2, y, 2.
                    if (attr_suffix.EndsWith("#") || !attr_suffix.EndsWith("*"))
                    {
                        // we're done removing all the wildcards, lets just get the value.
                        if (attr_suffix.EndsWith("#"))
                            attr_suffix = StringHelper.L(attr_suffix, 0, attr_suffix.Length - 1);

                        ObjectList tmp_list_2 = sourceItem.GetValues(attr_suffix, true);

                        if (tmp_list_2 != null)
                        {
                            for (int x = 0; x < tmp_list_2.GetCount(); x++)
                            {
                                enumItem.ReplaceAttribute(kAttr, String.Concat(attr_suffix, "#", (x + 1)));
                                enumItem.ReplaceAttribute(kValue, (System.String) tmp_list_2.GetAt(x));
                                enumItem.ReplaceAttribute(kIndex, "" + (x + 1));
                                RunChildren(context);
                            }
                        }
                    }
                    else
                    { // We're dealing with a wildcard, so do the necessary
                        // A namespace is matched by prefixing it with '@'. The matched names are
                        // sorted, so passes run in sorted order rather than item order.
                        if (ns != null)
                            tmp_list = sourceItem.GetMatchingNames("@" + ns, look_for_nses);
                        else
                            tmp_list = sourceItem.GetMatchingNames(attr_suffix, look_for_nses);
                        tmp_list.Sort();

                        if (separatorTemplate != null)
                            Separator = separatorTemplate.Render(context);

                        for (int i = 0; i < tmp_list.GetCount(); i++)
                        {
                            System.String attr = (System.String) tmp_list.GetAt(i);
                            System.String val = "";

                            // Names starting with an underscore are skipped, but _index still
                            // counts them because it comes from the position in the sorted list.
                            if (attr.StartsWith("_"))
                                continue;

                            ObjectList tmp_list_2 = sourceItem.GetValues(attr, true);
                            // With expand on, a multi-valued attribute gives one pass per value,
                            // with _attr carrying the #n suffix and _index keeping the attribute's
                            // position. Single-valued attributes, or expand off, go to the joined
                            // form below.
                            if (expand && tmp_list_2.GetCount() > 1)
                            {
                                for (int j = 0; j < tmp_list_2.GetCount(); j++)
                                {
                                    enumItem.SetAttribute(kCount, String.Concat(tmp_list_2.GetCount()));

                                    enumItem.ReplaceAttribute(kAttr, String.Concat(attr, "#", (j + 1)));
                                    enumItem.ReplaceAttribute(kValue, (System.String) tmp_list_2.GetAt(j));
                                    enumItem.ReplaceAttribute(kIndex, "" + (i + 1));
                                    RunChildren(context);
                                }
                            }
                            else
                            {
                                // Values are joined with the separator, so values a and b with the
                                // default separator give _value "a\nb" and _count 2.
                                for (int j = 0; j < tmp_list_2.GetCount(); j++)
                                {
                                    if (j != 0)
                                        val += Separator;

                                    val += (System.String) tmp_list_2.GetAt(j);
                                }

                                enumItem.SetAttribute(kCount, String.Concat(tmp_list_2.GetCount()));
                                enumItem.SetAttribute(kAttr, attr);
                                enumItem.SetAttribute(kValue, val);
                                enumItem.SetAttribute(kIndex, "" + (i + 1));
                                RunChildren(context);
                            }
                        }
                    }
                }
            }
            catch (BreakOutsideLoopException)
            {
            }
            finally
            {
                // The scratch item is reused, so clearing all its attributes and its child link
                // keeps one enumeration's values from leaking into the next.
                enumItem.RemoveAttributes(null);
                enumItem.ClearChildren();
                context.PopOutput();
                context.PopInput();
                sourceItem = null;
            }

            // The last block runs only when at least one iteration ran.
            if (lastBlock != null && firstDone == true)
                lastBlock.M(context);
        }
        /// <summary>
        /// Builds a summary by joining each child element's uv() text, then appends first(...) and
        /// last(...) when those blocks give non-empty text.
        /// </summary>
        public System.String Describe()
        {
            System.String ret = "";
            ObjectList tmp_list = node.GetChildren();
            ObjectEnumerator children = tmp_list.CreateEnumerator();
            while (children.HasNext())
            {
                XmlNode tmp_ym = (XmlNode) children.NextItem();
                IRsbElement ks = (IRsbElement) tmp_ym.UserData;
                if (ks != null)
                {
                    ret += ks.uv();
                }
            }


            if (firstBlock != null && firstBlock.uv().Length > 0)
                ret += "first(" + firstBlock.uv() + ")";
            if (lastBlock != null && lastBlock.uv().Length > 0)
                ret += "last(" + lastBlock.uv() + ")";

            return ret;
        }

        /// <summary>
        /// First and last blocks are detached from the node so that RunChildren's child loop never
        /// runs them as ordinary children. They are kept in fields instead, and a later block of
        /// the same kind replaces an earlier one.
        /// </summary>
        public void AttachChild(XmlNode child)
        {
            if (child.UserData is FirstBlock)
            {
                node.RemoveChild(child);
                firstBlock = (FirstBlock)child.UserData;
            }
            else if (child.UserData is LastBlock)
            {
                node.RemoveChild(child);
                lastBlock = (LastBlock)child.UserData;
            }
        }
    }
}
