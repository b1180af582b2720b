/*
 * Wraps a named item whose values live in one of two backends: an RsbItemAttributes when
 * vectorBased is true, or an ItemData otherwise. Each call is routed to the active backend, and
 * several operations throw RSBException on the other kind. An item can hold a list of child
 * FeedData objects, and FindValues and setValueHt descend into them, using pushingHierarchy so
 * that a node already being searched adds nothing if reached again. Path-style names are parsed
 * into StreamInfo by ValueConverter.dN and then resolved against the values found. A lazily
 * created metadata table, separate from the values, is copied by DeepCopy but not by CopyItem.
 */
using System;
using System.Collections;
using MelmeTro;

namespace EltaFen
{
	internal class FeedData
	{    
		/// <summary>
		/// Selects the active backend: true means vectorItem is used, false means hashItem is used;
		/// every data method branches on it and touches only the matching field.
		/// </summary>
		private bool vectorBased;
         
        private RsbItemAttributes vectorItem;
        private ItemData hashItem;
        
        /// <summary>
        /// Guard for FindValues and setValueHt, set while this node searches itself and its
        /// children, so a re-entrant call on the same node (for example through a child list that
        /// contains an ancestor) returns null or adds nothing instead of recursing without end.
        /// </summary>
        private bool pushingHierarchy;
 
		/// <summary>
		/// Child items, created lazily by GetChildren, EnsureChildren, RemoveChild and MergeFrom;
		/// CopyItem, SetChildren and AssignChildren can leave several items holding the same list
		/// object.
		/// </summary>
		private ObjectList		        hierarchy;
        public string name;

        /// <summary>
        /// Namespaces stays null until SetMetadataValue or GetMetadata first creates it; the
        /// readers treat null as having no metadata.
        /// </summary>
        private FeedBuilder.NamespaceHolder metadataHolder;

        internal BusContext context;

        public FeedData() : this ("anonymous", false)
		{
		}

        public FeedData(bool isArray) : this ("anonymous", isArray)
        {
        }

        public FeedData(string resourceName)
            : this(resourceName, false)
        {
        }

		/// <summary>
		/// vectorBased is already true when the branch below runs, so this constructor produces a
		/// vector-based item whose RsbItemAttributes receives nameIsNumber; the shorter
		/// constructors chain here with "anonymous" when no name is given.
		/// </summary>
		public FeedData(string resourceName, bool nameIsNumber)
		{
            metadataHolder = new FeedBuilder.NamespaceHolder();

            vectorBased = true;

            /* initialize the variables */
            vectorItem = null;
            hashItem = null;
            
           	pushingHierarchy = false;

			hierarchy =  null;
            this.name = null;

            metadataHolder.Namespaces = null;
			
			/* keep the resource name in the item */
			this.name = resourceName;
			
			if (vectorBased)
			{
               vectorItem = new RsbItemAttributes (nameIsNumber);
			}
			else
			{
                 hashItem = new ItemData(nameIsNumber);
			} 
		}


        /// <summary>
        /// Adopts the given RsbItemAttributes as the backend instead of constructing one; DeepCopy
        /// and CopyItem use it to attach a prepared backend.
        /// </summary>
        public FeedData (String resourceName, RsbItemAttributes vectorItem)
        {
            metadataHolder = new FeedBuilder.NamespaceHolder();

            vectorBased = true;

            /* initialize the variables */
            this.vectorItem = null;
            hashItem = null;

            pushingHierarchy = false;

            hierarchy = null;
            this.name = null;

            metadataHolder.Namespaces = null;

            /* keep the resource name in the item */
            this.name = resourceName;
            vectorBased = true;
            this.vectorItem = vectorItem;

        }

        /// <summary>
        /// The only constructor that yields a hash-based item: vectorBased ends false and the
        /// supplied ItemData becomes the backend.
        /// </summary>
        public FeedData(string resourceName, ItemData hashItem)
        {
            metadataHolder = new FeedBuilder.NamespaceHolder();

            vectorBased = true;

            /* initialize the variables */
            vectorItem = null;
            this.hashItem = null;

            pushingHierarchy = false;

            hierarchy = null;
            this.name = null;

            metadataHolder.Namespaces = null;

            /* keep the resource name in the item */
            this.name = resourceName;
            vectorBased = false;
            this.hashItem = hashItem;

        }

        /// <summary>
        /// The backend comes from the kind-specific Clone. With cloneChildren, a fresh child list
        /// receives the source's child objects themselves, which are not cloned here. Metadata
        /// entries go through SetMetadataValue one by one, so each key passes the same checks
        /// again. The value list is copied last through SetValues.
        /// </summary>
        public static FeedData DeepCopy(FeedData item, bool cloneChildren)
		{
            FeedData newClone = null;

            /* first check to see if the this is vector based or not */
            if (item.IsVectorBased())
            {
                newClone = new FeedData(item.name, RsbItemAttributes.Clone(item.vectorItem));
            }
            else
            {
                newClone = new FeedData(item.name, ItemData.Clone(item.hashItem));
            }

            /* check if we need to copy the children or not */
            if ((cloneChildren) && (item.hierarchy != null))
            {
                newClone.hierarchy = new ObjectList();
                for (int i = 0; i < item.hierarchy.t(); i++)
                {
                    FeedData child = (FeedData)item.hierarchy.v(i);
                    ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(newClone.hierarchy, child, 52, 50);
                }
            }

            if (item.metadataHolder.Namespaces != null)
            {
                ListCursor keys = (ListCursor)ValueConverter.Gm(item.metadataHolder.Namespaces);
                while (keys.HasNext())
                {
                    string key = (string)keys.Next();
                    newClone.SetMetadataValue(key, (string)item.metadataHolder.Namespaces.X(key));
                }
            }
            newClone.SetValues(item.GetValues());

            return newClone;
		}

        /// <summary>
        /// Rebuilds the backend from the source's parts instead of cloning it: a vector item gets a
        /// new RsbItemAttributes with the source's HasContent flag and attribute map, and a hash
        /// item gets a new ItemData with the same attributes and item list. Unlike DeepCopy, the
        /// child list is shared by reference and metadata is not carried over.
        /// </summary>
        public static FeedData CopyItem(FeedData item, bool cloneChildren)
        {
            FeedData newClone = null;

            /* first check to see if the this is vector based or not */
            if (item.IsVectorBased())
            {
                RsbItemAttributes attributes = new RsbItemAttributes(item.HasContent());

                try
                {
                    // An RSBException from SetAttributeMap is swallowed, so a copy is still
                    // returned with whatever the new attribute object holds at that point.
                    attributes.SetAttributeMap(item.GetAttributeTable());
                }
                catch (RSBException)
                {
                }
                newClone = new FeedData(item.name, attributes);
            }
            else
            {
                ItemData data = new ItemData(item.HasContent());
                data.SetAttributes(item.hashItem.GetAttributes());
                data.SetItems(item.hashItem.GetItemList());
                newClone = new FeedData(item.name, data);
            }

            /* check if we need to share the children or not */
            if (cloneChildren)
            {
                newClone.hierarchy = item.hierarchy;
            }
            newClone.SetValues(item.GetValues());

            return newClone;
        }

		
		/// <summary>
		/// Builds a new item with this item's name and HasContent flag, holding the names
		/// SelectValues matches for xpath, with children searched when createNodes is true. The new
		/// item is always vector-based because it comes from the string/bool constructor. A vector
		/// source copies each name's whole value list; a hash source sets only the single string
		/// ResolveValue yields.
		/// </summary>
		public virtual FeedData CloneNamedAttributes(string xpath, bool createNodes)
		{
			bool   collectionBased  = false;
            
			if (vectorBased)
            {
                collectionBased = vectorItem.IsCaseSensitive();
            }
			else
			{
                collectionBased = hashItem.GetCaseSensitive();
            }

			FeedData node = new FeedData(name, collectionBased);
			
			ObjectList nodes = SelectValues(xpath, createNodes);
					
			for (int i = 0; i < nodes.t(); i++)
			{
                string childResourceName = (string)nodes.v(i);
				if (vectorBased)
                {
                    node.PutValues(childResourceName, new ObjectList(FindValues(childResourceName, createNodes)));
                }
				else
				{
                   node.SetAttributeValue(childResourceName, ResolveValue(childResourceName, createNodes));
				}
			}
			
			return node;
		}

        /// <summary>
        /// Reports the active backend's case-sensitivity flag; SetFlag writes the same flag, and
        /// CopyItem and CloneNamedAttributes carry it into new items.
        /// </summary>
        public bool HasContent()
        {
            bool tmpValue;
            if (vectorBased == true)
            {
                tmpValue = vectorItem.IsCaseSensitive();
            }
            else
            {
                tmpValue = hashItem.GetCaseSensitive();
            }
            return tmpValue;
        }

        public void SetFlag(bool value)
        {
            if (vectorBased == true)
            {
                vectorItem.SetCaseSensitive(value);
            }
            else
            {
                hashItem.SetCaseSensitive(value);
            }
        }

        /// <summary>
        /// Creates the child list if needed, then returns before AddEntry when that exact instance
        /// is already listed; == compares references because FeedData defines no operator.
        /// </summary>
        public virtual void RemoveChild(FeedData newChild)
		{
			if (hierarchy == null)
                hierarchy = new ObjectList();
			
			// here we simply checking to see it was already added
            for (int i = 0; i < hierarchy.t(); i++)
            {
                FeedData child = (FeedData)hierarchy.G(i);
                if (child == newChild)
                    return;
            }

            ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(hierarchy, newChild, 326, 320);
		}


        /// <summary>
        /// Never returns null: the list is created on first access and handed out directly, so
        /// callers change this item's children through it.
        /// </summary>
        public virtual ObjectList GetChildren()
        {
            if (hierarchy == null)
            {
                hierarchy = new ObjectList();
            }
            return hierarchy;
        }

        /// <summary>
        /// Replaces the list reference without copying it; passing null restores the lazy state, in
        /// which the next accessor creates an empty list.
        /// </summary>
        public virtual void SetChildren(ObjectList hierarchy)
        {
            this.hierarchy = hierarchy;
        }
        

        /// <summary>
        /// Pop/detach all child items.
        /// </summary>
        public virtual void ClearChildren()
		{
			// Does nothing when no child list was ever created.
			if (hierarchy != null)
                PropertyBag.ClearItems<ArrayList>(hierarchy, 632, 603);
		}


        public virtual void ReplaceValue(string attrName, string attrValue)
        {
            if (vectorBased == true)
            {
                vectorItem.AddValue(attrName, attrValue);
            }
            else
            {
                hashItem.AddValue(attrName, attrValue);
            }
        }

        /// <summary>
        /// For null, "*" or "*:*" the backend receives null instead of a name list. Any other
        /// pattern is first expanded by SelectValues with child search off, so only names found on
        /// this item itself reach ResetAttributes or CopyItems.
        /// </summary>
        public virtual void RemoveAttribute(string attrName)
        {
            ObjectList names = null;
            if (!(attrName == null
                || S3FileService.S3Location.StringEquals<string, string>(attrName, "*", 133, 255)
                || S3FileService.S3Location.StringEquals<string, string>(attrName, "*:*", 633, 515)))
            {
                names = SelectValues(attrName, false);
            }
            if (vectorBased == true)
            {
                vectorItem.ResetAttributes(names);
            }
            else
            {
                hashItem.CopyItems(names);
            }
        }

        /// <summary>
        /// Vector-only; hash items throw. The backend's Hashtable is cast to ArgumentTable, so the
        /// runtime object must be compatible with that cast.
        /// </summary>
        public ArgumentTable GetAttributeTable()
        {
            Hashtable ht = null;
            if (vectorBased == true)
            {
                ht = vectorItem.GetAttributeMap();
            }
            else
            {
                throw new RSBException("rsbVectorItem", "The attribute hash is not available for the Vector items.");
            }

            ArgumentTable result = (ArgumentTable)ht;
            return result;
        }

		/// <summary>
		/// Vector items return their value list, hash items their scope names; the as-cast yields
		/// null if the backend's list is not an ObjectList.
		/// </summary>
		public ObjectList GetValues()
		{
			ArrayList returnValue;
			if (vectorBased == true)
			{
				returnValue = vectorItem.GetValueList();
			}
			else
			{
				returnValue = hashItem.GetScopeNames();
			}
			return returnValue as ObjectList;
		}

        /// <summary>
        /// The value goes to AddEntry together with the list GetValues returns; no backend setter
        /// is called, and a null list from GetValues is passed on as is.
        /// </summary>
        public void AppendValue(string value)
        {
            ObjectList items = GetValues();
            ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(items, value, 251, 253);
        }

        public void SetValues(ObjectList value)
        {
            if (vectorBased == true)
            {
                vectorItem.ReplaceValueList(value);
            }
            else
            {
                hashItem.SetScopeNames(value);
            }
        }

        /// <summary>
        /// Merges the other item's backend field of the same kind as this item's. With
        /// includeChildren, each of its children is then passed to AddEntry with this list, without
        /// the duplicate check RemoveChild makes.
        /// </summary>
        public virtual void MergeFrom(FeedData rsbItem, bool includeChildren)
        {
            if (vectorBased == true)
            {
                vectorItem.MergeFrom(rsbItem.vectorItem);
            }
            else
            {
                hashItem.CopyFrom(rsbItem.hashItem);
            }
            if (includeChildren && !(rsbItem.hierarchy == null))
            {
                if (hierarchy == null)
                {
                    hierarchy = new ObjectList();
                }
                for (int i = 0; i < rsbItem.hierarchy.t(); i++)
                {
                    FeedData childNode = (FeedData)rsbItem.hierarchy.v(i);
                    ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(hierarchy, childNode, 1022, 1016);
                }
            }
        }
    
		/// <summary>
		/// Gets the key index of the given key.
		/// </summary>
		public int IndexOfKey(string key)
		{
			int returnValue;
			// Only hash-based items answer; a vector-based item throws RSBException before the
			// backend is consulted.
			if(vectorBased == true)
			{
				throw new RSBException("rsbHashItem", "Using a key index is not applicable for a hashtable based item.");
			}
			else
			{
				returnValue = hashItem.IndexOf(key);
			}
			return returnValue;
		}
		
        public string GetValue(string path)
        {
            // Passes true for createAttributesWhereNeeded, which also turns on child search in
            // FindValues and setValueHt.
            string value = ResolveValue(path, true);
            return value;
        }

        /// <summary>
        /// Vector items parse the path with ValueConverter.dN using the backend's case-sensitivity
        /// flag, and a null parse gives null. Hash items skip parsing and put the raw path into the
        /// Tag of a new StreamInfo. Either way the StreamInfo is resolved by ResolveAttributeValue.
        /// </summary>
        public virtual string ResolveValue(string path, bool createAttributesWhereNeeded)
        {
            string returnValue = null;
            StreamInfo value = null;
            if (vectorBased == true)
            {
                value = (StreamInfo)ValueConverter.dN(path, vectorItem.IsCaseSensitive());
            }
            else
            {
                value = new StreamInfo();
                value.Tag = path;
            }
            if (value == null)
            {
                returnValue = null;
            }
            else
            {
                returnValue = ResolveAttributeValue(value, createAttributesWhereNeeded);
            }
            return returnValue;
        }
    
		
		/// <summary>
		/// Gets a value according to svpath.
		/// </summary>
		public virtual string ResolveAttributeValue(StreamInfo attrSvMap, bool createAttributesWhereNeeded)
		{
			object returnValue = null;
			
			// Three outcomes by the parsed flags: IsClosed gathers matching entries into a table
			// and returns the string form of valuesHt.o(), IsReady selects by Position, and
			// otherwise exactly one value is expected.
			if (attrSvMap.IsClosed == true)
			{
				ArgumentTable valuesHt = new ArgumentTable();
				setValueHt(attrSvMap, valuesHt, createAttributesWhereNeeded);
				returnValue = "" + valuesHt.o();
			}
			else
			{
				ObjectList foundValues = null;
				
				// A Source part is joined to Tag with a colon, so the lookup name takes the form
				// source:tag.
				if (attrSvMap.Source == null)
				{
					foundValues = FindValues(attrSvMap.Tag, createAttributesWhereNeeded);
				}
				else
				{
					foundValues = FindValues(attrSvMap.Source + ":" + attrSvMap.Tag, createAttributesWhereNeeded);
				}
				
				if (!(foundValues == null))
				{
					if (attrSvMap.IsReady == true)
					{
						// Position -1 asks for the count as text: with three values found the
						// result is "3".
						if (attrSvMap.Position == -1)
						{
							returnValue = (string) (foundValues.t() + "");
						}
						else if (foundValues.t() >= attrSvMap.Position)
						{
							// Position counts from 1: Position 2 over values a, b, c reads index 1
							// and returns b; a Position larger than foundValues.t() leaves the
							// result null.
							returnValue = (string) foundValues.v(attrSvMap.Position - 1);
						}
					}
					else
					{
						// Without an explicit position, two or more values throw, a single value
						// is returned, and none gives null.
						if (foundValues.t() > 1)
						{
							throw new RSBException("rsb:item", "More than one value is available for the attribute '" + attrSvMap.Tag + "'. Please be explicit by using a name of the form attrname#1.");
						}
						else if (foundValues.t() == 1)
						{
							returnValue = (string) foundValues.v(0);
						}
					}
				}
			}
			return (string) returnValue;
		}
    
		public string GetIndexedValue(string name, int index)
		{
			string returnValue = ResolveIndexedValue(name, true, index);
			return returnValue;
		}
		
		
		/// <summary>
		/// Gets a attribute value of this RSB item by name.
		/// </summary>
		/// <param name="name"> a name of a attribute
		/// </param>
		/// <returns> a value of this attribute
		/// </returns>
		public virtual string ResolveIndexedValue(string name, bool isCaseSensitive, int attrArrayIndex)
		{
			string returnValue = null;
            ObjectList attrValue = null;
			bool hasAttrSplitDelimeter;
			
			// Index 0 is rejected explicitly; index n returns the n-th value when attrValue.t() is
			// at least n, otherwise null.
			if (attrArrayIndex == 0)
				throw new RSBException("rsb:item", "Attribute value index cannot be 0. Attribute value index start from 1.");
			
            hasAttrSplitDelimeter = vectorBased ? vectorItem.IsCaseSensitive() : hashItem.GetCaseSensitive();
            if (vectorBased == true)
			{
                StreamInfo parsedAttrMap = ValueConverter.dN(name, hasAttrSplitDelimeter) as StreamInfo;
				
				// Vector names must be plain: a positional (IsReady) or collecting (IsClosed)
				// parse is refused, because attrArrayIndex supplies the position.
				if ((parsedAttrMap == null) || parsedAttrMap.IsReady || parsedAttrMap.IsClosed)
				{
					throw new RSBException("rsb:item", "Invalid attribute name: '" + name + "'.");
				}
				
				if (parsedAttrMap.Source == null)
				{
					attrValue = FindValues(parsedAttrMap.Tag, isCaseSensitive);
				}
				else
				{
					attrValue = FindValues(parsedAttrMap.Source + ":" + parsedAttrMap.Tag, isCaseSensitive);
				}
			}
			else
			{
                // Hash items look up the name unparsed.
                attrValue = FindValues(name, isCaseSensitive);
			}
			
			if ((attrValue != null) && (attrValue.t() >= attrArrayIndex))
			{
				returnValue = (string) attrValue.v(attrArrayIndex - 1);
			}

            return returnValue;
		}
		
		
		/// <summary>
		/// Gets a value located at specified index of a item.
		/// </summary>
		/// <param name="index">index</param>
        /// <returns>an item value.</returns>
		public virtual string GetRawValue(int index)
		{
			string returnValue = null ;
			// Hash-only. An out-of-range index returns null. In range, a list entry throws because
			// it holds several values, a string is returned, null stays null, and any other type
			// throws with its runtime type name.
			if (vectorBased == true)
			{
				throw new RSBException("rsbHashItem", "Using an index is not applicable for a hashtable based item.");
			}
			else if ((index >=0) && (index < hashItem.GetItemList().t()))
			{
				if (hashItem.GetItemAt(index) is ObjectList)
				{
					throw new RSBException("rsb:item", "More than one value is available for the attribute at index '" + index + "'. Please be explicit by using the getAttr(index, arrayIndex) method.");
				}
				else if (hashItem.GetItemAt(index) is string)
				{
					returnValue = (string)hashItem.GetItemAt(index);
				}
				else if (hashItem.GetItemAt(index) == null)
				{
					returnValue = null;
				}
				else
				{
					throw new RSBException("rsbgetAttrCount", "Object type returned by getValue is not supported:" + SoapResponseWriter.GetRuntimeType<object>(hashItem.GetItemAt(index), 'Ϡ', 945).Name);
				}
			}
		
			return returnValue;
		}
		
		

		public virtual string GetValueAt(int index, int arrayIndex)
		{
			object returnValue = null;
			
			// Hash-only; ItemData.GetStringAt does the lookup by item and array index, and a
			// non-string result becomes null.
			if(vectorBased == true)
			{
				throw new RSBException("rsbHashItem", "Using an index is not applicable for a hashtable based item.");
			}
			else
			{
                returnValue = hashItem.GetStringAt(index, arrayIndex);
			}
		
			return returnValue as string;
		}
		
        public int CountAttributeValues(string name)
        {
            int tmp;
            // Passes true, so children are searched when this item has no values for the name.
            tmp = CountValues(name, true);
            return tmp;
        }
    
		/// <summary>
		/// Gets a attribute count of this RSB item by name.
		/// </summary>
		/// <param name="name"> a name of a attribute
		/// </param>
		/// <returns>  a count of value of this attribute
		/// </returns>
		public virtual int CountValues(string name, bool isCaseSensitive)
		{
			int returnValue = 0;
            ObjectList attrValues = null;
			bool hasAttrSplitDelimeter;

			hasAttrSplitDelimeter = vectorBased==true?vectorItem.IsCaseSensitive():hashItem.GetCaseSensitive();
			
            // Unlike ResolveIndexedValue, this parses names for hash items too, and only the
            // IsClosed form is refused.
            StreamInfo parsedAttrMap = ValueConverter.dN(name, hasAttrSplitDelimeter) as StreamInfo;
				
			if ((parsedAttrMap == null) || parsedAttrMap.IsClosed)
			{
				throw new RSBException("rsb:item", "Invalid attribute name: '" + name + "'.");
			}
				
			if (parsedAttrMap.Source == null)
			{
				attrValues = FindValues(parsedAttrMap.Tag, isCaseSensitive);
			}
			else
			{
				attrValues = FindValues(parsedAttrMap.Source + ":" + parsedAttrMap.Tag, isCaseSensitive);
			}

            if (attrValues != null)
            {
                // An explicit position that exists counts as 1, and anything else returns the
                // total. For three values, Position 2 gives 1, while Position 5 and Position -1
                // both give 3; a name with no values gives 0.
                if (parsedAttrMap.IsReady && parsedAttrMap.Position != -1 && (attrValues.t() >= parsedAttrMap.Position))
                {
                    returnValue = 1;
                }
                else
                {
                    returnValue = attrValues.t();
                }
            }

            return returnValue;
		}
		
		
		public virtual int CountRawValues(int index)
		{
			int returnValue = 0;

            // Hash-only; uses the same type checks as GetRawValue but counts: a list gives its
            // t(), a string 1, and null or an out-of-range index 0.
            if (vectorBased == true)
            {
                throw new RSBException("rsbHashItem", "Using an index is not applicable for a hashtable based item.");
            }
            else if ((index >= 0) && (index < hashItem.GetItemList().t()))
            {
                if (hashItem.GetItemAt(index) is ObjectList)
                {
                    returnValue = ((ObjectList)hashItem.GetItemAt(index)).t();
                }
                else if (hashItem.GetItemAt(index) is string)
                {
                    returnValue = 1;
                }
                else if (hashItem.GetItemAt(index) == null)
                {
                    returnValue = 0;
                }
                else
                {
                    throw new RSBException("rsbgetAttrCount", "Object type returned by getValue is not supported:" + ProcessorFactory.GetMemberName<System.Reflection.MemberInfo>(SoapResponseWriter.GetRuntimeType<object>(hashItem.GetItemAt(index), '˿', 686), 'ɚ', 533));
                }
            }

            return returnValue;
		}
		
		
		public virtual ObjectList FindValues(string var, bool isCaseSensitive)
		{
            ArrayList array = null;
			
			// A node already in the middle of a search returns null at once, so a cyclic child
			// list cannot recurse forever.
			if (!pushingHierarchy)
			{
				pushingHierarchy = true;
                if (vectorBased)
                    array = vectorItem.FindValues(var);
                else
                {
                    array = hashItem.GetListOf(var);
                }
				
                // Children are consulted only when this node found no ObjectList and the flag is
                // true. They are tried in list order and the first list returned wins, so a name
                // present here hides the same name on children.
                if (!(array is ObjectList) && isCaseSensitive && hierarchy != null)
				{
					for (int i = 0; i < hierarchy.t(); i++)
					{
						FeedData item = (FeedData) hierarchy.v(i);
						
						array = item.FindValues(var, isCaseSensitive);
						if (array as ObjectList != null)
							break;
					}
				}
				
				pushingHierarchy = false;
			}

            // If the last child tried returned something other than an ObjectList, the as-cast
            // turns it into null.
            return array as ObjectList;
		}
		
		
		public virtual string GetFirstValue(string name, bool isCaseSensitive)
		{
            ObjectList value = FindValues(name, isCaseSensitive);
            string tempReturn;
            // Null when nothing was found or the list is empty; otherwise the first entry, cast to
            // string.
            if ((!(value is ObjectList) || (value.t() < 1)))
            {
                tempReturn = null;
            }
            else
            {
                tempReturn = (string)value.v(0);
            }
            return tempReturn;
		}
		
		
		public virtual ObjectList EnsureChildren()
		{
			// Same lazy creation as GetChildren.
			if (hierarchy == null)
			{
				hierarchy = new ObjectList();
			}
            return hierarchy;
		}
		
		/// <summary>
		/// Gets all attribute names matching the given name.
		/// </summary>
        public ObjectList FindAllValues(string name)
        {
            ObjectList tempValue;
            // Passes true, so matching names from child items are included.
            tempValue = SelectValues(name, true);
            return tempValue;
        }

        /// <summary>
        /// Fills tempValues with entries matching attrSvMap from this node's backend. Only when
        /// createAttributesWhereNeeded is true does each child add to the same table, and the guard
        /// makes a node reached twice in one traversal add nothing the second time.
        /// </summary>
        private void setValueHt(StreamInfo attrSvMap, ArgumentTable tempValues, bool createAttributesWhereNeeded)
        {
            if (!pushingHierarchy)
            {
                pushingHierarchy = true;
                if (vectorBased == true)
                {
                    vectorItem.CopyAttributesTo(attrSvMap, tempValues, createAttributesWhereNeeded);
                }
                else
                {
                    hashItem.CollectMatches(attrSvMap, tempValues, createAttributesWhereNeeded);
                }
                if (createAttributesWhereNeeded && !(hierarchy == null))
                {
                    for (int i = 0; i < hierarchy.t(); i++)
                    {
                        FeedData child = (FeedData)hierarchy.v(i);
                        child.setValueHt(attrSvMap, tempValues, createAttributesWhereNeeded);
                    }
                }
                pushingHierarchy = false;
            }
        }

        /// <summary>
        /// Gets the attribute names matching the given name.
        /// </summary>
        public virtual ObjectList SelectValues(string name, bool createAttributesWhereNeeded)
        {
            ArgumentTable values;
            ObjectList tempValueArray;
            if ((name == null))
            {
                // A null name is widened to "*:*", the same pattern RemoveAttribute handles
                // specially.
                name = "*:*";
            }
            values = new ArgumentTable();
            bool hasAttrSplitDelimeter = vectorBased == true ? vectorItem.IsCaseSensitive() : hashItem.GetCaseSensitive();
            StreamInfo svSearchPath = (StreamInfo)ValueConverter.dN(name, hasAttrSplitDelimeter);
            // A name that does not parse yields an empty list rather than null.
            if ((svSearchPath == null))
            {
                tempValueArray = new ObjectList();
            }
            else
            {
                setValueHt(svSearchPath, values, createAttributesWhereNeeded);
                tempValueArray = new ObjectList();
                // Only the keys of the collected table are copied into the result, not the table's
                // values.
                ListCursor keys = (ListCursor)ValueConverter.Gm(values);
                while (keys.HasNext())
                {
                    ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(tempValueArray, keys.Next(), 154, 156);
                }
            }
            return tempValueArray;
        }

        public virtual bool TrySetValue(string name, string value)
        {
            bool result;
            try
            {
                // tryOnly is true here, and an RSBException becomes false; other exception types
                // still propagate.
                result = StoreValue(name, value, true);
            }
            catch (RSBException)
            {
                result = false;
            }
            return result;
        }

        public virtual void SetAttributeValue(string name, string value)
        {
            // tryOnly is false and the backend's result is discarded, so failures surface only as
            // exceptions.
            StoreValue(name, value, false);
        }

        public void ReplaceValues(string name, ObjectList values)
        {
            if (vectorBased == true)
            {
                // Vector names must be plain; the list is stored under the parsed Text rather than
                // under the raw name.
                StreamInfo parsedAttrMap = (StreamInfo)ValueConverter.dN(name, vectorItem.IsCaseSensitive());
                if ((parsedAttrMap == null) || parsedAttrMap.IsReady || parsedAttrMap.IsClosed)
                {
                    throw new RSBException("rsb:item", "Invalid attribute name: '" + name + "'.");
                }
                PutValues(parsedAttrMap.Text, values);
            }
            else
            {
                // Hash items store under the raw name.
                PutValues(name, values);
            }
        }

        private bool StoreValue(string name, string value, bool tryOnly)
        {
            bool result;
            if (vectorBased == true)
            {
                result = vectorItem.SetAttribute(name, value, tryOnly);
            }
            else
            {
                result = hashItem.TrySetValue(name, value, tryOnly);
            }
            return result;
        }

        public virtual void AssignChildren(ObjectList hierarchy)
        {
            this.hierarchy = hierarchy;
        }

        public virtual void PutValue(string name, string value)
        {
            if (vectorBased == true)
            {
                vectorItem.SetValue(name, value);
            }
            else
            {
                hashItem.SetString(name, value);
            }
        }

        public virtual void SetVectorValue(string name, string value)
        {
            // Ignored for hash-based items, unlike PutValue.
            if (vectorBased == true)
            {
                vectorItem.SetValue(name, value);
            }
        }

        public virtual void PutValues(string name, ObjectList values)
        {
            if (vectorBased == true)
            {
                vectorItem.SetValues(name, values);
            }
            else
            {
                // Hash items store the whole list as a single object under the name.
                hashItem.SetObject(name, (object)values);
            }
        }

        public void LoadAttributeTable(ArgumentTable table)
        {
            // Vector-only counterpart of GetAttributeTable; hash items throw.
            if (vectorBased == true)
            {
                vectorItem.SetAttributeMap(table);
            }
            else
            {
                throw new RSBException("rsbVectorItem", "Hashes are not supported in vector based items.");
            }
        }

        public override string ToString()
        {
            object result;
            if (vectorBased == true)
            {
                result = AesCounter.FormatValue<object>(vectorItem, 321, 260);
            }
            else
            {
                result = AesCounter.FormatValue<object>(hashItem, 254, 187);
            }
            // The formatted result is returned only if it is a string; otherwise null.
            return result as string;
        }

        public void SetStorageKind(bool hashBased)
        {
            // Asking for the current kind changes nothing. Switching discards the current backend
            // and its data for a newly constructed one with a false flag: a vector item given true
            // ends with vectorBased false and a new ItemData(false).
            if (vectorBased != !hashBased)
            {
                vectorBased = !hashBased;
                if (vectorBased)
                {
                    vectorItem = new RsbItemAttributes(false);
                    hashItem = null;
                }
                else
                {
                    vectorItem = null;
                    hashItem = new ItemData(false);
                }
            }
        }

        public ArgumentTable GetKeyIndexTable()
        {
            // Hash-only, like SetKeyIndex, GetValueList and SetValueList below.
            if (vectorBased == true)
            {
                throw new RSBException("rsbHashItem", "Getting key index is not applicable for a hashtable based item.");
            }
            return (ArgumentTable)hashItem.GetAttributes();
        }

        public void SetKeyIndex(ArgumentTable keyIndex)
        {
            if (vectorBased == true)
            {
                throw new RSBException("rsbHashItem", "Setting key index is not applicable for a hashtable based item.");
            }
            hashItem.SetAttributes(keyIndex);
        }

        public bool IsHashBased()
        {
            return !vectorBased;
        }

        public ObjectList GetValueList()
        {
            if (vectorBased == true)
            {
                throw new RSBException("rsbHashItem", "Getting values is not applicable for a hashtable based item.");
            }
            return (ObjectList)hashItem.GetItemList();
        }

        public void SetValueList(ObjectList values)
        {
            if (vectorBased == true)
            {
                throw new RSBException("rsbHashItem", "Setting values is not applicable for a hashtable based item.");
            }
            hashItem.SetItems(values);
        }

        public bool IsVectorBased()
        {
            return vectorBased;
        }

        public virtual string GetMetadataValue(string key)
        {
            // The key passes through ValueConverter.bl first; a null result, or no table yet,
            // returns null without creating the table.
            string normalizedKey = ValueConverter.bl(key);
            if (normalizedKey == null)
            {
                return null;
            }
            if (metadataHolder.Namespaces == null)
            {
                return null;
            }
            return metadataHolder.Namespaces.X(normalizedKey) as string;
        }

        public virtual ArgumentTable GetMetadata()
        {
            // Creates the table on first call, so the result is never null and edits to it act on
            // this item's metadata.
            if (metadataHolder.Namespaces == null)
            {
                metadataHolder.Namespaces = new ArgumentTable();
            }
            return metadataHolder.Namespaces;
        }

        public virtual void SetMetadataValue(string key, string value)
        {
            // The assignment inside the condition runs only when both b checks are false, so the
            // stored key is bl's result and nothing is stored if bl returns null.
            if (ValueConverter.b(key) || ValueConverter.b(value) || (key = ValueConverter.bl(key)) == null)
            {
                return;
            }
            if (metadataHolder.Namespaces == null)
            {
                metadataHolder.Namespaces = new ArgumentTable();
            }
            metadataHolder.Namespaces.p(key, value);
        }

        public virtual void RemoveMetadataValue(string key, string value)
        {
            // Uses the same key checks as SetMetadataValue, plus an early return when no table
            // exists.
            if (metadataHolder.Namespaces == null || ValueConverter.b(key) || ValueConverter.b(value) || (key = ValueConverter.bl(key)) == null)
            {
                return;
            }
            string current = metadataHolder.Namespaces.X(key) as string;
            // J is called on the key only when the stored value matches value according to
            // StringEquals; a different stored value skips the call.
            if (current != null && S3FileService.S3Location.StringEquals<string, string>(current, value, 879, 789))
            {
                metadataHolder.Namespaces.J(key);
            }
        }
	}
}
