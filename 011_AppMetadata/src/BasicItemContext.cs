namespace App.Metadata
{
    using MelmeTro;
	
    /// <summary>
    /// Makes an RSBBasicItem usable as an RsbItem; each attribute holds exactly one value and
    /// namespaces are not supported.
    /// </summary>
    internal sealed class BasicItemContext : RsbItem
    {
        public string displayName = "_dyntemp";

        internal RSBBasicItem item = null;

        public BasicItemContext(MelmeTro.RSBBasicItem item)
        {
            this.item = item;
            displayName = item.GetName();
        }

        /// <summary>
        /// No-op
        /// </summary>
        /// <param name="prefix"></param>
        public override void AddNamespacePrefix(string prefix)
        {
        }

        /// <summary>
        /// No-op
        /// </summary>
        /// <param name="index"></param>
        public override void RemoveNamespacePrefixes(int index)
        {
        }

        /// <summary>
        /// This operation is not supported by the dynamic item interface and
        /// will always cause an exception
        /// </summary>
        /// <param name="source"></param>
        /// <param name="flag"></param>
        /// <exception cref="MelmeTro.RSBException">The operation is always unsupported, and will cause an exception
        /// </exception>
        public override void CopyFrom(RsbItem source, bool flag)
        {
            throw new MelmeTro.RSBException("rsb:item", "CopyFrom operation is not supported by " + displayName);
        }

        /// <summary> Performs the SVC_GETATTR operation</summary>
        /// <param name="name">
        /// </param>
        /// <param name="lookForNamespaces">
        /// </param>
        /// <param name="index">
        /// </param>
        /// <returns> dynamic item values are always single valued, hence will always cause an
        /// invalid index exception to be thrown if an index other than 1 is specified
        /// </returns>
        /// <exception cref="MelmeTro.RSBException">for invalid indexes
        /// </exception>
        public override string GetAttrValueIndexed(string name, bool lookForNamespaces, int index)
        {
            string tmp;
            // Only index 1 exists, since the wrapped item keeps a single value per attribute.
            if (index == 1)
                tmp = this.item.GetAttr(name);
            else
                throw new MelmeTro.RSBException("rsb:item", "Invalid index, there is only a single value for the attribute " + name + " in item " + displayName);
            return tmp;
        }

        /// <summary> Returns the number of values that an attribute has</summary>
        /// <param name="name">attribute to return
        /// </param>
        /// <returns> count
        /// 
        /// </returns>
        public override int CountValues(string name, bool lookForNamespaces)
        {
            int tmp = 0;
            if (this.item.GetAttr(name) != null)
                tmp = 1;
            return tmp;
        }


        /// <summary> Performs the SVC_GETFIRST operation
        /// 
        /// </summary>
        /// <param name="name">attribute name
        /// </param>
        /// <param name="lookForNamespaces">
        /// </param>
        /// <returns> first value of the specified attribute
        /// </returns>
        public override string GetAttr(string name, bool lookForNamespaces)
        {
            string tmp = null;

            tmp = this.item.GetAttr(name);

            return tmp;
        }

        /// <summary> performs the SVC_GETVALS operation
        /// 
        /// </summary>
        /// <param name="name">attribute name
        /// </param>
        /// <param name="lookForNamespaces">
        /// </param>
        /// <returns> list of all values of the specified attribute
        /// </returns>
        public override ObjectList GetValues(string name, bool lookForNamespaces)
        {
            ObjectList tmp = new ObjectList();
            string tmp_value = null;
            // A failed read counts as a missing attribute and gives an empty list, not an error.
            try
            {
                tmp_value = this.item.GetAttr(name);
            }
            catch (MelmeTro.RSBException)
            {
            }
            if (tmp_value != null)
            {
                tmp.Add(tmp_value);
            }
            return tmp;
        }

        /// <summary>
        /// performs the SVC_SETVALS
        /// </summary>
        /// <param name="name"></param>
        /// <param name="values"></param>
        public override void SetValues(string name, ObjectList values)
        {
            // Only the first value is stored; the rest are dropped, as is any failure from
            // SetAttr.
            if (values != null && values.GetCount() > 0)
            {
                try
                {
                    this.item.SetAttr(name, (string)values.GetAt(0));
                }
                catch (RSBException)
                {
                }
            }
        }

        /// <summary>
        /// Sets the value of a attribute. This operation is provided to be
        /// compatible with setFirstAttributeVal which has always been used to
        /// program the data connectors.
        /// 
        /// </summary>
        /// <param name="name">
        /// </param>
        /// <param name="value">
        /// 
        /// </param>
        public override void ReplaceAttribute(string name, string value)
        {
            // Failures are swallowed here, unlike SetAttribute, which lets them propagate.
            try
            {
                this.item.SetAttr(name, value);
            }
            catch (MelmeTro.RSBException)
            {
            }
        }

        /// <summary> performs the SVC_GETMATCHINGATTRS operation
        /// 
        /// </summary>
        /// <param name="pattern">
        /// </param>
        /// <param name="lookForNamespaces">
        /// </param>
        /// <returns> list of attributes that match the specified prefix
        /// </returns>
        public override ObjectList GetMatchingNames(string pattern, bool lookForNamespaces)
        {
            // A null pattern matches every attribute; matching ignores case.
            if (pattern == null)
                pattern = "*";

            string[] attrs = this.item.ListAttrs();
            ObjectList tmp = new ObjectList();

            for (int i = 0; i < attrs.Length; i++)
            {
                string attr = attrs[i];
                if (WebUtils.MatchesIgnoreCase(attr, pattern))
                    tmp.Add(attr);
            }

            return tmp;
        }

        /// <summary> performs the SVC_ADDNAMESPACE operation</summary>
        /// <param name="prefix">attribute to be added
        /// </param>
        /// <param name="uri">value
        /// 
        /// </param>
        /// <exception cref="MelmeTro.RSBException">add namespace is not supported
        /// 
        /// </exception>
        public override void AddNamespace(string prefix, string uri)
        {
            throw new MelmeTro.RSBException("rsb:item", "addNamespace operation is not supported by " + displayName);
        }

        /// <summary>
        /// No-op
        /// </summary>
        /// <param name="prefix"></param>
        /// <param name="uri"></param>
        public override void RemoveNamespace(string prefix, string uri)
        {
        }

        /// <summary>
        /// performs the SVC_SETATTRIBUTE operation
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override bool TrySetAttribute(string name, string value)
        {

            try
            {
                this.item.SetAttr(name, value);
                return true;
            }
            catch (MelmeTro.RSBException)
            {
                return false;
            }

        }

        public override void SetAttribute(string name, string value)
        {
            this.item.SetAttr(name, value);
        }

        public override void AppendAttribute(string name, string value)
        {
            throw new MelmeTro.RSBException("rsb:item", "appendAttr operation is not supported by " + displayName);
        }

        public override string GetNamespaceUri(string prefix)
        {
            string tmp = null;
            return tmp;
        }

        /// <summary>
        /// performs the removeAttribute operation
        /// </summary>
        /// <param name="name"></param>
        public override void RemoveAttributes(string name)
        {
            // The attribute is set to null; a null name, as EnumerationTag passes, goes straight
            // to SetAttr.
            this.item.SetAttr(name, null);
        }

        /// <summary>
        /// returns an empty namespace map
        /// </summary>
        /// <returns></returns>
        public override DatePartMap GetNamespaces()
        {
            DatePartMap tmp = new DatePartMap();
            return tmp;
        }
    }
}
