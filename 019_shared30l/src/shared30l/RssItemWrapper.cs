/*
 * Exposes an ItemAttributes set as an RSBItem. Every mutating call except SetAttrSet, SetActive,
 * SetInherit and SetNamespacePrefix throws ReadOnlyItemException unless SetActive(true) was
 * called, while reads work either way. Names without a colon get the namespace prefix when one is
 * set, and reads pass the inherit flag through to the set. Indexes given to callers are zero-based
 * and are converted to the set's one-based form.
 */
using System;



using MelmeTro;







namespace shared30l
{
    internal sealed class RssItemWrapper : RSBItem
    {
        private ItemAttributes attrs = null;
        private string namespacePrefix = null;
        private bool active = false;
        /// <summary>
        /// Passed as the inherit argument to every attribute read, count and listing; it defaults
        /// to true.
        /// </summary>
        private bool inherit = true;
        
        public RssItemWrapper(ItemAttributes pw)
        {
            attrs = pw;
        }
        
        public void SetInherit(bool pv)
        {
            this.inherit = pv;
        }
        
        public void SetPrefixedAttr(string px, string pu)
        {
            if (!active)
            {
                throw new ReadOnlyItemException();
            }
            // A name is prefixed only when StringSearch.M returns -1 for ":" and a prefix exists,
            // so "title" with prefix "rss" becomes "rss:title" while "dc:title" is kept. The value
            // then goes to AppendAttr rather than SetAttr.
            if (StringSearch.M(px, ":",958,1007) == - 1 && !(this.namespacePrefix == null))
            {
                px = this.namespacePrefix + ":" + px;
            }
            attrs.AppendAttr(px, pu);
        }
        
        
        public void ClearAllAttrs()
        {
            ClearAttrs((string) null);
        }
        
        public void ClearAttrs(string pw)
        {
            if (!active)
            {
                throw new ReadOnlyItemException();
            }
            attrs.ClearAttr(pw);
        }

        
        /// <summary>
        /// Requires an active item and a source that is also an RssItemWrapper; an inactive item
        /// throws ReadOnlyItemException, and any other source type throws RSBException. Values come
        /// from the source's attribute set through CopyFrom with true.
        /// </summary>
        public void CopyFrom(RSBItem p)
        {
            RssItemWrapper p_ = null;
            if (active)
            {
                if (p is RssItemWrapper)
                {
                    p_ = (RssItemWrapper) p;
                }
                else
                {
                    throw new RSBException("rsb:item", "The item specified to copy the values from is not an MelmeTro item.");
                }
                ItemAttributes tn = p_.GetAttrSet();
                attrs.CopyFrom(tn, true);
                return ;
            }
            throw new ReadOnlyItemException();
        }
        
        public string GetAttr(string pw)
        {
            string ret = attrs.ReadAttr(pw, this.inherit);
            return ret;
        }
        
        /// <summary>
        /// Index 0 reads the first value: pv + 1 turns the zero-based index into the set's
        /// one-based position.
        /// </summary>
        public string GetAttr(string pw, int pv)
        {
            string ret = attrs.ReadAttrAt(pw, this.inherit, pv + 1);
            return ret;
        }
        
        public int GetAttrCount(string pw)
        {
            int ret = attrs.CountAttrValues(pw, this.inherit);
            return ret;
        }

        
        public ItemAttributes GetAttrSet()
        {
            ItemAttributes top = attrs;
            return top;
        }

        
        public string GetNamespace(string pw)
        {
            string str = attrs.GetNamespaceUri(pw);
            return str;
        }
        
        public bool IsActive()
        {
            bool flg = active;
            return flg;
        }
        
        
        public string[] ListAttrs()
        {
            string[] ret = this.ListAttrs((string) null);
            return ret;
        }
        
        
        public string[] ListAttrs(string pw)
        {
            NodeList bv = attrs.ListAttrNames(pw, this.inherit);
            string[] a = new string[bv.nU()];
            for (int n = 0; n < bv.nU(); n++)
            {
                a[n] = (string) bv.y(n);
            }
            string[] ret = a;
            return ret;
        }
        
        
        public void SetAttr(string px, string pu)
        {
            if (!active)
            {
                throw new ReadOnlyItemException();
            }
            if (StringSearch.M(px, ":",1003,954) == - 1 && !(this.namespacePrefix == null))
            {
                px = this.namespacePrefix + ":" + px;
            }
            attrs.SetAttr(px, pu);
        }
        
        public void SetAttr(string px, string pu, int pv)
        {
            if (!active)
            {
                throw new ReadOnlyItemException();
            }
            if (StringSearch.M(px, ":",202,155) == - 1 && !(this.namespacePrefix == null))
            {
                px = this.namespacePrefix + ":" + px;
            }
            // Indexed writes encode the position in the name, so ("title", "x", 0) with prefix
            // "rss" stores "rss:title#1".
            attrs.SetAttr(px + "#" + (pv + 1), pu);
        }
        
        
        /// <summary>
        /// A null prefix is ignored, so once a prefix is set it cannot be cleared through this
        /// method.
        /// </summary>
        public void SetNamespacePrefix(string pw)
        {
            if (!(pw == null))
            {
                this.namespacePrefix = pw;
            }
        }
        
        /// <summary>
        /// Replaces the wrapped set without the active check.
        /// </summary>
        public void SetAttrSet(ItemAttributes pw)
        {
            attrs = pw;
        }
        
        public void SetNamespace(string pC, string pB)
        {
            if (!active)
            {
                throw new ReadOnlyItemException();
            }
            attrs.AddNamespace(pC, pB);
        }
        
        public void SetActive(bool pv)
        {
            active = pv;
        }
        
        /// <summary>
        /// Builds an HTML table with one row per listed name, holding the name and its first value;
        /// a name whose read throws gets no cells.
        /// </summary>
        public override string ToString()
        {
            string ret = "<table>";
            string[] attrs = ListAttrs();
            for (int n = 0; n < attrs.Length; n++)
            {
                ret += "<tr>";
                string attrval;
                try
                {
                    attrval = GetAttr(attrs[n], 0);
                }
                catch (Exception)
                {
                    continue;
                }
                ret += "<td>" + attrs[n] + "</td>";
                ret += "<td>" + attrval + "</td>";
                ret += "</tr>";
            }
            ret += "</table>";
            return ret;
        }

        /// <summary>
        /// Returns groups[index]; the two integer arguments are ignored.
        /// </summary>
        internal static System.Text.RegularExpressions.Group GetGroup(System.Text.RegularExpressions.GroupCollection groups, int index, int check1, int check2)
		{

			return groups[index];

		}

        /// <summary>
        /// Formats value with the given format; value is passed by ref but not changed, and the
        /// integer arguments are ignored.
        /// </summary>
        internal static string FormatUnsigned(ref uint value, string format, int check1, int check2)
		{

			return value.ToString(format);

		}
    }
}
