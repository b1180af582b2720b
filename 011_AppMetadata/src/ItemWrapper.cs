using System;
using MelmeTro;

namespace App.Metadata
{
    /// <summary>
    /// This is an implementation of an RSBItem.
    /// </summary>
    sealed internal class ItemWrapper : RSBItem
    {
        // Our actual matching item
        private RsbItem item;

        // Our effective prefix
        private string prefix = null;

        // Edit mode
        private bool writable = false;

        // Flag passed on to the attribute lookups
        private bool useNamespace = true;

        //
        // Constructor
        //
        public ItemWrapper(RsbItem q)
        {
            item = q;
            useNamespace = true;
        }

        //
        //  Property Accessor
        //  
        public void SetUseNamespace(bool q)
        {
            useNamespace = q;
        }

        // 
        // Clears all of the given attributes
        // 

        public void ClearAttrs(string attrName)
        {
            // New wrappers are read-only; every change fails until SetWritable(true) is called.
            if (writable == false)
            {
                throw new ReadOnlyItemException();
            }

            item.RemoveAttributes(attrName);
        }

        // 
        // Copies the attributes and child items of another item
        // 

        public void CopyFrom(RSBItem ic)
        {
            ItemWrapper xxx = null;

            if (writable == false)
            {
                throw new ReadOnlyItemException();
            }

            if (ic is ItemWrapper)
                xxx = ((ItemWrapper)ic);
            else
                throw new RSBException("rsb:item", "The item specified to copy the values from is not an MelmeTro item.");

            RsbItem atP = xxx.GetItemData();
            // Attributes are replaced as a set, while child items are appended to the ones already
            // present.
            item.SetAttributes(atP.GetAttributes());

            ObjectList atPs = item.GetChildItems();
            ObjectList atPsD = atP.GetChildItems();

            // Reference equality guards copying an item into itself, which would add items to the
            // same list while walking it.
            if ((object)atPs != (object)atPsD) //If they are equal, then there's no point!
            {
                for (int i = 0; i < atPsD.GetCount(); i++)
                {
                    RsbItem atPP = (RsbItem)atPsD.GetAt(i);
                    atPs.Add(atPP);
                }
            }
        }

        // 
        // This method fetches the value of the attribute name.
        // 
        public string GetAttr(string name)
        {
            string retx = item.GetAttr(name, useNamespace);
            return retx;
        }

        // 
        // This method fetches the value of the attribute name and the index.
        // 
        public string GetAttr(string name, int idx)
        {
            // Callers use indexes starting at 0 and the item uses indexes starting at 1, so idx 0
            // reads the first value.
            string retx = item.GetAttrValueIndexed(name, useNamespace, idx + 1);
            return retx;
        }

        // 
        // This method returns the number of occurences of the specified attribute
        // 

        public int GetAttrCount(string name)
        {
            int retx = item.CountValues(name, useNamespace);
            return retx;
        }

        // 
        // This method gets the item
        // 

        public RsbItem GetItemData()
        {
            RsbItem retx = item;
            return retx;
        }

        // 
        // This method takes a string prefix and converts it to an XML namespace
        // 
        public string GetNamespace(string name)
        {
            string retx = item.GetNamespaceUri(name);
            return retx;
        }

        // 
        // This method gets the edit mode
        // 
        public bool IsWritable()
        {
            bool retx = writable;
            return retx;
        }

        // 
        // This method lists all of the attribute names in the item.
        // 
        public string[] ListAttrs()
        {
            string[] retx = ListAttrs(null);
            return retx;
        }

        // 
        // This method lists the given attribute names in the item.
        // 
        public string[] ListAttrs(string name)
        {
            ObjectList attrs = item.GetMatchingNames(name, useNamespace);
            string[] realAttrs = new string[attrs.GetCount()];
            for (int i = 0; i < realAttrs.Length; i++)
            {
                realAttrs[i] = (string)attrs.GetAt(i);
            }

            string[] retx = realAttrs;
            return retx;
        }

        // 
        // This method sets the attribute value
        // 
        public void SetAttr(string name, string val)
        {
            if (writable == false)
            {
                throw new ReadOnlyItemException();
            }

            // The prefix is added only to names without a colon; a name that already has a prefix
            // is kept as it is.
            if (name.IndexOf(":") == -1 && prefix != null)
            {
                name = prefix + ":" + name;
            }

            item.SetAttribute(name, val);
        }

        // 
        // This method sets the attribute value
        // 
        public void SetAttr(string name, string val, int idx)
        {
            if (writable == false)
            {
                throw new ReadOnlyItemException();
            }

            if (name.IndexOf(":") == -1 && prefix != null)
            {
                name = prefix + ":" + name;
            }

            // The index is stored from 1, so idx 0 writes "name#1".
            item.SetAttribute(name + "#" + (idx + 1), val);
        }

        // 
        // This method sets the prefix of the attribute names
        // 
        public void SetPrefix(string name)
        {
            // A null prefix is ignored, so once a prefix is set it cannot be cleared.
            if (name != null)
            {
                prefix = name;
            }
        }

        // 
        // This method sets a namespace
        // 
        public void SetNamespace(string name, string url)
        {
            if (writable == false)
            {
                throw new ReadOnlyItemException();
            }

            item.AddNamespace(name, url);
        }

        // 
        // This method sets our edit mode (internal use only)
        // 
        public void SetWritable(bool val)
        {
            writable = val;
        }

        // 
        // This method converts our object to a string
        // 
        public override string ToString()
        {
            string retx = "<table>";
            string[] names = ListAttrs();

            for (int i = 0; i < names.Length; i++)
            {
                try
                {
                    int indCtr = GetAttrCount(names[i]);

                    for (int j = 0; j < indCtr; j++)
                    {
                        string realname = names[i];
                        // The "#n" suffix appears only when a name has more than one value; a name
                        // with a single value is shown without it.
                        if (indCtr > 1)
                        {
                            realname += "#" + (j + 1);
                        }
                        string val = GetAttr(names[i], j);

                        retx += "<tr>";
                        retx = retx + "<td>" + System.Net.WebUtility.HtmlEncode(realname) + "</td>";
                        retx = retx + "<td>" + System.Net.WebUtility.HtmlEncode(val) + "</td>";
                        retx += "</tr>";
                    }
                }
                catch (Exception)
                {
                }
            }

            retx += "</table>";

            string gg = retx;
            return gg;
        }
    }
}
