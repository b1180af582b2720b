using System;
using System.Collections;

namespace FormulaEngine
{
	/// <summary> Stores the attribute values and child items of the data being retrieved or manipulated.
	/// 
	/// <br><strong>Note: </strong> Attribute names may carry XML namespace prefixes. This affects the 
	/// interpretation of attribute names passed to the API.
	/// </summary>
	internal class AttributeItem
	{
		/// <summary> Makes and returns a clone of an item.</summary>
		/// <param name="item">The item to be cloned.
		/// </param>
		/// <param name="cloneChildren">true if the child items must also be included in the clone
		/// </param>
		/// <returns> A cloned item, or null if the item is null.
		/// </returns>
		public static AttributeItem CloneItem(AttributeItem item, bool cloneChildren)
		{
			// Returns null for a null item, so callers may pass an unchecked reference.
			bool flag = !(item == null);
			if (!flag){
				return null;
			}
			AttributeItem clone = new AttributeItem(item.GetCaseSensitive());
			ObjectTable namespaceMap = item.GetNamespaceMap();
			ArrayListCursor cursor = namespaceMap.KeyList();
			// Every cursor loop in this file runs while IsAtEnd() is true, so in this code that
			// call works as a "has more items" test.
			while (cursor.IsAtEnd()){
				string prefix = (string) cursor.NextItem();
				clone.AddNamespace(prefix, (string) namespaceMap.Lookup(prefix));
			}
			// Each value list is copied into a new ObjectList3, so appending to the clone's lists
			// leaves the source's lists unchanged.
			cursor = item.attributes.KeyList();
			while (cursor.IsAtEnd()){
				string name = (string) cursor.NextItem();
				ObjectList3 values = new ObjectList3((System.Collections.ICollection) (ObjectList3) item.attributes.Lookup(name));
				// The clone takes the source's case setting, so the keys are copied as they stand.
				clone.ReplaceAttrValues(name, values);
			}
			flag = !cloneChildren;
			if (!flag){
				// Only the child references are copied, not the children themselves, so the clone
				// and the source share the same child objects.
				for (int i = 0; i < item.children.CountItems(); i++){
					AttributeItem child = (AttributeItem) item.children.GetObject(i);
					clone.children.Add(child);
				}
			}
			return clone;
		}
		/// <summary> The attribute values of this item, keyed by attribute name.</summary>
		private ObjectTable attributes = new ObjectTable();
		/// <summary> Any children of this item.</summary>
		private ObjectList3 children = new ObjectList3();
		/// <summary> The name of this item.</summary>
		internal string ItemName = "";
		/// <summary> Prefixes pushed while items are iterated; they are also tried when looking up unprefixed names.</summary>
		private ObjectStack prefixStack = new ObjectStack();
		private NamespaceDeclaration namespaceDeclaration = new NamespaceDeclaration();
		/// <summary> This is needed to avoid circular loops when searching child items.</summary>
		private bool visiting = false;
		/// <summary> default is false for case-insensitive item</summary>
		private bool preserveCase = false;
		/// <summary> Mappings from namespace prefixes to namespace URIs.</summary>
		private ObjectTable namespaces = new ObjectTable();
		/// <summary> Prefixes that are tried when looking up unprefixed attribute names.</summary>
		private ObjectList3 defaultPrefixes = new ObjectList3();
		/// <summary> Creates a case-insensitive item named "anonymous".</summary>
		public AttributeItem()
		{
			ItemName = "anonymous";
		}
		/// <summary> Creates an item named "anonymous".
		/// </summary>
		/// <param name="preserveCase">true if attribute names should be case-sensitive
		/// </param>
		public AttributeItem(bool preserveCase)
		{
			ItemName = "anonymous";
			this.preserveCase = preserveCase;
		}
		/// <summary> Creates a case-insensitive item.
		/// </summary>
		/// <param name="name">Name of the item.
		/// </param>
		public AttributeItem(string name)
		{
			ItemName = name;
		}
		/// <summary> Specifies a namespace to be used.</summary>
		/// <param name="prefix">the prefix of the namespace that is being added
		/// </param>
		/// <param name="uri">     the URI associated with this prefix.
		/// </param>
		public virtual void AddNamespace(string prefix, string uri)
		{
			// An empty or null prefix or URI, or a prefix that ToSafeKey rejects, is ignored
			// without an error. Because of the assignment inside the condition, the key that is
			// stored is the ToSafeKey form of the prefix.
			bool skip = prefix == null || prefix.Equals("") || uri == null || uri.Equals("") || (prefix = RequestHelpers.ToSafeKey(prefix)) == null;
			if (!skip)
			{
				// An existing mapping for the same prefix is overwritten.
				namespaces.Exchange(prefix, uri);
			}				
		}

		/// <summary> Returns true if attribute names of this item are case-sensitive.</summary>
		public bool GetCaseSensitive()
		{
			bool result = this.preserveCase;
			return result;
		}
		/// <summary> Sets whether attribute names are case-sensitive. An item that already has attributes
		/// cannot be made case-insensitive.</summary>
		public void SetCaseSensitive(bool caseSensitive)
		{
			// Switching to case-sensitive is always allowed. Switching to case-insensitive is
			// allowed only while the item has no attributes, since names already stored could then
			// collide.
			bool allowed = caseSensitive || !(this.attributes.CountEntries() > 0);
			if (!allowed)
			{
				throw new MelmeTro.RSBException("RSBItem", "An item that already has attributes cannot be changed from case-sensitive to case-insensitive.");
			}
			this.preserveCase = caseSensitive;
		}
		/// <summary> Adds a child item, unless the same item is already a child.
		/// </summary>
		/// <param name="child">the item to add as a child.
		/// </param>
		public virtual void AddChild(AttributeItem child)
		{
			int i;
			for (i = 0; i < children.CountItems(); i++)
			{
				AttributeItem existing = (AttributeItem) children.GetItem(i);
				// Duplicates are found by reference, so an equal but distinct item is still added.
				// The check is linear in the number of children.
				bool different = !((object) existing == (object) child);
				if (!different)
				{
					return;
				}
			}
			children.Add(child);
		}
		
		/// <summary> Lists the prefixes in use: the pushed prefixes followed by the default prefixes.
		/// </summary>
		/// <returns> a list of prefixes
		/// </returns>
		public ObjectList3 GetPrefixes()
		{
			ObjectList3 result = new ObjectList3();
			int i;
			// Pushed prefixes come before the default prefixes here. FindValues tries them in the
			// opposite order.
			for (i = 0; i < prefixStack.GetCount(); i++)
				result.Add(prefixStack.GetAt(i));
			ObjectList3 prefixes;
			for (i = 0; i < defaultPrefixes.CountItems(); i++)
				result.Add(defaultPrefixes.GetObject(i));
			prefixes = result;
			return prefixes;			
		}
		
		/// <summary> Getter method for the children of this item.
		/// </summary>
		/// <returns> Returns all the children of this item.
		/// </returns>
		public virtual ObjectList3 GetChildren()
		{
			// This returns the live list, so changes the caller makes to it change this item.
			ObjectList3 result = children;
			return result;
		}
		/// <summary> Setter method for children of this item.
		/// </summary>
		/// <param name="items">All the children that need to be set on this item.
		/// </param>
		public virtual void SetChildren(ObjectList3 items)
		{
			// The list is stored by reference and not copied. ReplaceChildren does the same thing.
			children = items;
		}
		/// <summary> Appends a value to an attribute.
		/// </summary>
		/// <param name="name">   the name of the attribute
		/// </param>
		/// <param name="value">  the value to append; must not be null
		/// </param>
		public virtual void AppendAttr(string name, string value)
		{
			// The name goes through the same case-aware parsing as SetAttr, so the stored key
			// matches the key that the getters look up.
			FeedItemState parsed = RequestHelpers.ParseIdentifierWithCase(name, this.preserveCase);
			ObjectList3 values;
			bool flag = !(parsed == null);
			if (!flag)
			{
				throw new MelmeTro.RSBException("rsb:item", "Invalid attribute name: '" + name + "'.");
			}
			// Wildcard (closed) and counted (dirty) names are only read forms and can never be
			// appended to.
			flag = !parsed.IsClosed && !parsed.IsDirty;
			if (!flag)
			{
				throw new MelmeTro.RSBException("rsb:item", "Attribute '" + name + "' is a meta attribute used to find the number of values available. It cannot be set.");
			}
			flag = !(value == null);
			if (!flag)
			{
				throw new MelmeTro.RSBException("rsb:item", "The value must not be null if it is to be added to the attribute '" + name + "'.");
			}
			flag = !(parsed.Author == null);
			if (!flag)
			{
				name = parsed.Content;
			}
			else
			{
				name = parsed.Author + ":" + parsed.Content;
			}			
			// The key is rebuilt from the parsed parts, as prefix:local, or as local alone when
			// there is no prefix.
			values = (ObjectList3) this.attributes.Lookup(name);
			flag = !(values == null);
			if (!flag){
				values = new ObjectList3();
			}
			values.Add(value);
			this.attributes.Exchange(name, values);			
		}
		
		/// <summary> This method allows you to clear set values.
		/// 
		/// </summary>
		/// <param name="name">   the name of the attributes to clear; null, "*" or "*:*" clears all
		/// </param>
		public virtual void ClearAttr(string name)
		{
			ObjectList3 names;
			int i;
			// A null name, "*" or "*:*" drops the whole table at once. Any other name is expanded
			// through ListAttributeNames on this item only.
			bool selective = name != null && !name.Equals("*") && !name.Equals("*:*");
			if (!selective)
			{
				this.attributes = new ObjectTable();
			}
			else
			{
				// For a counted name, ListAttributeNames returns keys with a "#n" suffix, and
				// TakeValue is given those keys as they stand.
				names = this.ListAttributeNames(name, false);
				for (i = 0; i < names.CountItems(); i++)
				{
					this.attributes.TakeValue(names.GetObject(i));
				}
			}			
		}
		
		/// <summary> Getter method for all attributes set on this item.
		/// 
		/// </summary>
		/// <returns> all attributes
		/// </returns>
		public ObjectTable GetAttributes()
		{
			// This returns the live table, not a copy.
			ObjectTable result = this.attributes;
			return result;
		}
		
		/// <summary> Clears all children of this item.</summary>
		public virtual void ClearChildren()
		{
			children.Clear();
		}
		/// <summary> Sets the list of namespace prefixes being used.
		/// 
		/// </summary>
		/// <param name="prefixes">All the prefixes, one per element.
		/// </param>
		public void SetDefaultPrefixes(ObjectList3 prefixes)
		{
			defaultPrefixes = prefixes;
		}

		/// <summary> Makes a new item holding only the attributes that match the given name.</summary>
		public virtual AttributeItem CreateFiltered(string filter, bool inDepth)
		{
			// The filtered item keeps this item's case setting and namespace mappings, so prefixed
			// names stay resolvable in it.
			AttributeItem filtered = new AttributeItem(this.preserveCase);
			ArrayListCursor cursor = namespaces.KeyList();
			while (cursor.IsAtEnd())
			{
				string prefix = (string)cursor.NextItem();
				filtered.AddNamespace(prefix, (string)namespaces.Lookup(prefix));
			}
			ObjectList3 names = this.ListAttributeNames(filter, inDepth);
			for (int i = 0; i < names.CountItems(); i++)
			{
				string name = (string)names.GetObject(i);
				// The values are looked up again with FindValues, so with inDepth the list may
				// come from a child. The list is copied before it is stored.
				filtered.ReplaceAttrValues(name, new ObjectList3((System.Collections.ICollection) this.FindValues(name, inDepth)));
			}
			AttributeItem result = filtered;
			return result;
		}		
		/// <summary> Fills the output table with the names of the attributes of this item (and optionally
		/// of its children) whose prefix is mapped to the given namespace URI.
		/// </summary>
		/// <param name="uri">the namespace URI.
		/// </param>
		/// <param name="result">the output table.
		/// </param>
		/// <param name="deep">true if child items are to be processed.
		/// </param>
		private void CollectNamespaceAttributes(string uri, ObjectTable result, bool deep)
		{
			// The prefixes are looked up in this item's own mappings. A child with no matching
			// mapping adds nothing, even when its parent maps the URI.
			if (!this.visiting)
			{
				ObjectList3 prefixes = this.FindPrefixesForUri(uri);
				this.visiting = true;
				if (prefixes.CountItems() > 0)
				{
					ArrayListCursor cursor = this.attributes.KeyList();
					while (cursor.IsAtEnd())
					{
						int index = 0;
						string key = (string)cursor.NextItem();
						// skip internal attributes
						if (key[0] != '_')
						{
							string prefix = "";
							// Unprefixed keys can never belong to a namespace, so they are
							// skipped.
							if ((index = key.IndexOf(":")) != -1)
								prefix = TextHelper.Slice(key, 0, index);
							else
							{
								continue;
							}
							for (int i = 0; i < prefixes.CountItems(); i++)
							{
								if (prefix.Equals(prefixes.GetObject(i)))
								{
									// The output table is used as a set. Only the keys matter, and
									// duplicates from several children collapse into one.
									result.Exchange(key, null);
								}
							}
						}
					}
				}
				if (deep)
				{
					for (int i = 0; i < children.CountItems(); i++)
					{
						AttributeItem child = (AttributeItem) children.GetObject(i);
						child.CollectNamespaceAttributes(uri, result, deep);
					}
				}
				visiting = false;
			}
		}		
		/// <summary> Fills the output table with the attribute names of this item (and optionally of
		/// its children) that match the given name.
		/// </summary>
		/// <param name="name">the parsed attribute name; prefix and local name may hold wildcards.
		/// </param>
		/// <param name="result">the output table. this will be filled with all the matching attributes.
		/// </param>
		/// <param name="deep">true  if child items are to be processed.
		/// false if only this item is to be processed.
		/// </param>
		public virtual void CollectAttributes(FeedItemState name, ObjectTable result, bool deep)
		{
			if (!visiting)
			{
				visiting = true;
				ArrayListCursor cursor = this.attributes.KeyList();
				while (cursor.IsAtEnd())
				{
					int colon = 0;
					bool prefixMatches = false;
					bool nameMatches = false;
					string key = (string)cursor.NextItem();
					string prefix = "";
					string localName = "";
					colon = key.IndexOf(":");
					// A colon that comes after an "@" is not treated as a prefix separator. For
					// example "a@b:c" is all local name, while "p:x" splits into "p" and "x".
					if (colon != -1)
					{
						int at = key.IndexOf("@");
						if (at >= 0 && colon > at)
						{
							colon = -1;
						}
					}
					if (colon != -1)
					{
						prefix = TextHelper.Slice(key, 0, colon);
						localName = TextHelper.Tail(key, colon + 1);
					}
					else
					{
						localName = key;
					}
					if (name.Author != null)
					{
						if (WildcardMatcher2.IsMatch(prefix, name.Author))
						{
							prefixMatches = true;
						}
					}
					else
					{

						// A name with no prefix matches only unprefixed keys, unless feature 5 is
						// on and the local name is "*", which then matches keys under any prefix.
						if (prefix.Equals(""))
						{
							prefixMatches = true;
						}
						if (FeatureGate.IsFeatureEnabled(5) && name.Content.Equals("*"))
						{
							prefixMatches = true;
						}
					}
					if (name.Content != null)
					{
						// Only closed names are matched as wildcard patterns. Other names must
						// match the local name exactly, compared with String.Equals, which is
						// case-sensitive.
						if (name.IsClosed)
						{
							if (WildcardMatcher2.IsMatch(localName, name.Content))
							{
								nameMatches = true;
							}
						}
						else if (name.Content.Equals(localName))
						{
							nameMatches = true;
						}
					}

					if (prefixMatches && nameMatches)
					{
						ObjectList3 values = (ObjectList3) this.attributes.Lookup(key);
						// A counted name with no index expands into one key per value, for example
						// "a" with 3 values gives "a#1", "a#2" and "a#3".
						if (name.IsDirty && name.Index == -1)
						{
							for (int i = 0; i < values.CountItems(); i++)
							{
								// Here the value is "", while CollectNamespaceAttributes stores
								// null. Only the keys are read afterwards.
								result.Exchange(key + "#" + (i + 1), "");
							}
						}
						else
						{
							result.Exchange(key, "");
						}
					}					
				}
				if (deep)
				{
					for (int i = 0; i < children.CountItems(); i++)
					{
						AttributeItem child = (AttributeItem) children.GetObject(i);
						child.CollectAttributes(name, result, deep);
					}
				}
				visiting = false;
			}			
		}
		/// <summary> Copies the namespaces and all attributes (and optionally the children)
		/// from another item in a case-sensitivity aware manner.
		/// </summary>
		/// <param name="source">item whose attributes and children (depending
		/// on the value of copyChildren) are being copied.
		/// </param>
		/// <param name="copyChildren">true if the children of source must also be added to this item.
		/// </param>
		public virtual void CopyFrom(AttributeItem source, bool copyChildren)
		{
			if (source != null){
				ObjectTable namespaceMap = source.GetNamespaceMap();
				ArrayListCursor cursor = namespaceMap.KeyList();
				while (cursor.IsAtEnd()){
					string prefix = (string) cursor.NextItem();
					this.AddNamespace(prefix, (string) namespaceMap.Lookup(prefix));
				}
				cursor = source.attributes.KeyList();
				while (cursor.IsAtEnd()){
					string name = (string) cursor.NextItem();
					ObjectList3 values = new ObjectList3((System.Collections.ICollection) (ObjectList3) source.attributes.Lookup(name));
					// When the case settings match, the lists are copied straight across.
					// Otherwise each value goes through SetAttr as name#n, so the name is parsed
					// again under this item's case rules.
					if (source.GetCaseSensitive() == this.GetCaseSensitive()){
						this.ReplaceAttrValues(name, values);
					} else{
						for (int i = 0; i < values.CountItems(); i++){
							this.SetAttr(name + "#" + (i + 1), (string) values.GetObject(i));
						}
					}
				}
				if (copyChildren){
					// This guard keeps an item, or two items that share one child list, from
					// adding the same list to itself while looping over it.
					if ((object) children != (object) source.children){
						for (int i = 0; i < source.children.CountItems(); i++){
							AttributeItem child = (AttributeItem) source.children.GetObject(i);
							children.Add(child);
						}
					}
				}
			}
		}
		/// <summary> Finds the prefixes that are mapped to the given namespace URI.</summary>
		private ObjectList3 FindPrefixesForUri(string uri)
		{
			ObjectList3 result = new ObjectList3();
			ArrayListCursor cursor = namespaces.KeyList();
			while (cursor.IsAtEnd()){
				string prefix = (string) cursor.NextItem();
				string mappedUri = (string) namespaces.Lookup(prefix);
				// This throws if a mapped URI is null. AddNamespace never stores a null URI.
				bool different = !mappedUri.Equals(uri);
				if (!different){
					result.Add(prefix);
				}
			}
			ObjectList3 prefixes = result;
			return prefixes;
		}
		/// <summary> Gets the first value of a specified attribute. This is same as
		/// GetAttr(name, true).
		/// 
		/// </summary>
		/// <param name="name">the name of the attribute being retrieved.
		/// 
		/// </param>
		/// <returns> the value of the specified attribute.
		/// </returns>
		public string GetValue(string name)
		{
			string result = this.GetAttr(name, true);
			return result;
		}
		/// <summary> Gets the value of a specified attribute, or null if the name is not valid.
		/// </summary>
		/// <param name="name">   Name of the attribute
		/// </param>
		/// <param name="inDepth"> If true, child items are searched as well.
		/// 
		/// </param>
		/// <returns> Returns the value of a specified attribute 
		/// </returns>
		public virtual string GetAttr(string name, bool inDepth)
		{
			FeedItemState parsed = RequestHelpers.ParseIdentifierWithCase(name, this.preserveCase);
			string result;
			bool flag = !(parsed == null);
			if (!flag)
			{
				result = null;
			}
			else
			{
				result = this.GetAttrByName(parsed, inDepth);
			}
			return result;
		}
		/// <summary> Gets the value of a specified attribute. For wildcard names the number of matching
		/// attributes is returned; for counted names the indexed value or the number of values.
		/// </summary>
		/// <param name="name">   the parsed name of the attribute
		/// </param>
		/// <param name="inDepth"> If true, child items are searched as well.
		/// 
		/// </param>
		/// <returns> Returns the value of a specified attribute 
		/// </returns>
		public virtual string GetAttrByName(FeedItemState name, bool inDepth)
		{
			string result = null;
			ObjectList3 values = null;
			ObjectTable matches;
			string value;
			bool flag = !name.IsClosed;
			// A closed name returns the number of matching attribute keys as a string. For example
			// "*" over keys a, b and c gives "3".
			if (!flag)
			{
				// A closed name with IsComplete set is rejected here, and the same flag picks
				// namespace lookup in the other branch.
				flag = !name.IsComplete;
				if (!flag)
				{
					throw new MelmeTro.RSBException("rsb:item", "Invalid attribute name: '" + name.Content + "'.");
				}
				matches = new ObjectTable();
				this.CollectAttributes(name, matches, inDepth);
				result = "" + matches.CountEntries();
			}
			else
			{
				flag = !(name.Author == null);
				if (!flag)
				{
					values = this.FindValues(name.Content, inDepth);
				}
				else
				{
					flag = !name.IsComplete;
					if (!flag)
					{
						// When IsComplete is set, Author is passed as FindValuesInNamespace's
						// first parameter and Content as its second, so the parameter names do not
						// line up with the parsed parts.
						values = this.FindValuesInNamespace(name.Author, name.Content, inDepth);
					}
					else
					{
						values = this.FindValues(name.Author + ":" + name.Content, inDepth);
					}
				}
				flag = values == null;
				if (!flag)
				{
					flag = !name.IsDirty;
					if (!flag)
					{
						// An index of -1 means a count was asked for. For example "a#" with 2
						// values gives "2".
						flag = !(name.Index == -1);
						if (!flag)
						{
							result = "" + values.CountItems();
						}
						else
						{
							// An index past the end gives null rather than an error.
							flag = values.CountItems() < name.Index;
							if (!flag)
							{
								result = (string) values.GetObject(name.Index - 1);
							}
						}							
					}
					else
					{
						// A plain read of a multi-valued attribute throws, so the caller has to
						// pick a value with #n.
						flag = values.CountItems() <= 1;
						if (!flag)
						{
							throw new MelmeTro.RSBException("rsb:item", "More than one value is available for the attribute '" + name.Content + "'. Please be explicit by using a name of the form attrname#1.");
						}
						flag = !(values.CountItems() == 1);
						if (!flag)
						{
							result = (string) values.GetObject(0);
						}
					}
				}
			}
			value = result;
			return value;
		}

		/// <summary> Method to get a specific value of an attribute.  Valid value index starts
		/// from 1.
		/// 
		/// </summary>
		/// <param name="name">name of the attribute
		/// 
		/// </param>
		/// <param name="inDepth"> true to search attribute recursively in sub items too. This is a 
		/// slow operation!
		/// </param>
		/// <param name="index">   index of the attribute value in the item
		/// 
		/// </param>
		/// <returns> returns the attribute value at given index, or null if there is none
		/// 
		/// </returns>
		public virtual string GetIndexedValue(string name, bool inDepth, int index)
		{
			string result = null;
			ObjectList3 values = null;
			FeedItemState parsed = RequestHelpers.ParseIdentifierWithCase(name, this.preserveCase);
			bool flag = parsed != null && !parsed.IsDirty && !parsed.IsClosed;
			if (!flag)
			{
				throw new MelmeTro.RSBException("rsb:item", "Invalid attribute name: '" + name + "'.");
			}
			// A negative index other than 0 is not rejected here, and the GetObject call below
			// would then fail.
			flag = !(index == 0);
			if (!flag)
			{
				throw new MelmeTro.RSBException("rsb:item", "Attribute value index cannot be 0. Attribute value index start from 1.");
			}
			flag = !(parsed.Author == null);
			if (!flag)
			{
				values = this.FindValues(parsed.Content, inDepth);
			}
			else
			{
				flag = !parsed.IsComplete;
				if (!flag)
				{
					values = this.FindValuesInNamespace(parsed.Author, parsed.Content, inDepth);
				}
				else
				{
					values = this.FindValues(parsed.Author + ":" + parsed.Content, inDepth);
				}
			}
			// For example, index 3 on a list of 2 values gives null.
			flag = values == null || values.CountItems() < index;
			if (!flag)
			{
				result = (string) values.GetObject(index - 1);
			}
			string value = result;
			return value;
		}
		/// <summary> Method to get a specific value of an attribute. Valid value index starts at 1.
		/// </summary>
		/// <param name="name">name of the attribute
		/// 
		/// </param>
		/// <param name="index">   index of the attribute value in the item
		/// 
		/// </param>
		/// <returns> returns the attribute value at given index, or null if there is none.
		/// </returns>
		public string GetNthValue(string name, int index)
		{
			string result = this.GetIndexedValue(name, true, index);
			return result;
		}
		
		/// <summary> Returns the number of values assigned to given attribute, searching child items too.
		/// 
		/// </summary>
		/// <param name="name">name of the attribute
		/// 
		/// </param>
		/// <returns> the number of values assigned to given attribute.
		/// </returns>
		public int CountValues(string name)
		{
			int result = this.CountAttrValues(name, true);
			return result;
		}
		
		/// <summary> Returns the number of values assigned to given attribute.
		/// 
		/// </summary>
		/// <param name="name">name of the attribute
		/// 
		/// </param>
		/// <param name="inDepth"> true to search attribute recursively in sub items too. This is a 
		/// slow operation!
		/// 
		/// </param>
		/// <returns> the number of values assigned to given attribute.
		/// </returns>
		public virtual int CountAttrValues(string name, bool inDepth)
		{
			int count = 0;
			ObjectList3 values = null;
			FeedItemState parsed = RequestHelpers.ParseIdentifierWithCase(name, this.preserveCase);
			int result;
			// Counted names are allowed here, while wildcard names are rejected.
			bool flag = parsed != null && !parsed.IsClosed;
			if (!flag)
			{
				throw new MelmeTro.RSBException("rsb:item", "Invalid attribute name: '" + name + "'.");
			}
			flag = !(parsed.Author == null);
			if (!flag)
			{
				values = this.FindValues(parsed.Content, inDepth);
			}
			else
			{
				flag = !parsed.IsComplete;
				if (!flag)
				{
					values = this.FindValuesInNamespace(parsed.Author, parsed.Content, inDepth);
				}
				else
				{
					values = this.FindValues(parsed.Author + ":" + parsed.Content, inDepth);
				}
			}
			flag = values == null;
			if (!flag)
			{
				flag = !parsed.IsDirty || parsed.Index == -1;
				if (!flag)
				{
					// A counted name with an index counts as 1 when that index exists and 0
					// otherwise.
					flag = values.CountItems() < parsed.Index;
					if (!flag)
					{
						count = 1;
					}
				}
				else
				{
					count = values.CountItems();
				}
			}
			result = count;
			return result;
		}
		/// <summary> Gets all values of the named attribute. Unprefixed names are also tried with the
		/// default and pushed prefixes.
		/// 
		/// </summary>
		/// <param name="name">name of the attribute
		/// 
		/// </param>
		/// <param name="inDepth"> true if the search should be performed recursively in child items.
		/// 
		/// </param>
		/// <returns> list of attribute values, or null if none were found
		/// </returns>
		public virtual ObjectList3 FindValues(string name, bool inDepth)
		{
			ObjectList3 values = null;
			if (!visiting)
			{
				visiting = true;
				// This throws on a null name. The prefix fallbacks below are tried only for names
				// without a colon.
				int colon = name.IndexOf(":");
				// The first match wins in this order: the exact key, then the default prefixes,
				// then the pushed prefixes, then the children in order.
				values = (ObjectList3) this.attributes.Lookup(name);
				if (values == null && colon == -1)
				{
					for (int i = 0; i < defaultPrefixes.CountItems(); i++)
					{
						string prefix = (string) defaultPrefixes.GetObject(i);
						values = (ObjectList3) this.attributes.Lookup(prefix + ":" + name);
						if (values != null)
						{
							break;
						}
					}
				}
				if (values == null && colon == -1)
				{
					for (int i = 0; i < prefixStack.GetCount(); i++)
					{
						string prefix = (string) prefixStack.GetAt(i);
						values = (ObjectList3) this.attributes.Lookup(prefix + ":" + name);
						if (values != null)
						{
							break;
						}
					}
				}
				if (values == null && inDepth)
				{
					for (int i = 0; i < children.CountItems(); i++)
					{
						AttributeItem child = (AttributeItem) children.GetObject(i);
						values = child.FindValues(name, inDepth);
						if (values != null)
						{
							break;
						}
					}
				}
				visiting = false;
			}
			ObjectList3 result = values;
			return result;
		}
		/// <summary> Gets all values of the named attribute under any prefix mapped to the given namespace URI.</summary>
		public virtual ObjectList3 FindValuesInNamespace(string name, string uri, bool inDepth)
		{
			ObjectList3 values = null;
			if (!visiting)
			{
				visiting = true;
				ObjectList3 prefixes = this.FindPrefixesForUri(uri);
				for (int i = 0; i < prefixes.CountItems(); i++)
				{
					string prefix = (string) prefixes.GetObject(i);
					// The prefixes are tried in the order of the namespace table, and the first
					// one that has values wins.
					values = (ObjectList3) this.attributes.Lookup(prefix + ":" + name);
					if (values != null)
					{
						break;
					}
				}
				if (values == null && inDepth)
				{
					for (int i = 0; i < children.CountItems(); i++)
					{
						AttributeItem child = (AttributeItem) children.GetObject(i);
						values = child.FindValuesInNamespace(name, uri, inDepth);
						if (values != null)
						{
							break;
						}
					}
				}
				visiting = false;
			}
			ObjectList3 result = values;
			return result;
		}
		/// <summary> gets the first value of the named attribute.
		/// 
		/// </summary>
		/// <param name="name">the name of the attribute needed (e.g. instance:courseName )
		/// 
		/// </param>
		/// <param name="inDepth"> true if all children must also be searched.
		/// 
		/// </param>
		/// <returns> the requested value, or null if there is none.
		/// </returns>
		public virtual string FindFirstValue(string name, bool inDepth)
		{
			ObjectList3 values = this.FindValues(name, inDepth);
			string result;
			// Returns null both when the attribute is missing and when its list is empty.
			bool found = values != null && !(values.CountItems() < 1);
			if (!found)
			{
				result = null;
			}
			else
			{
				result = (string) values.GetObject(0);
			}
			return result;
		}
		/// <summary> returns the child items of this item.
		/// 
		/// </summary>
		/// <returns> the child items
		/// 
		/// </returns>
		public virtual ObjectList3 GetChildItems()
		{
			ObjectList3 result = children;
			return result;
		}

		/// <summary> Returns the namespace URI mapped to the given prefix, or null.</summary>
		public virtual string GetNamespaceUri(string prefix)
		{
			string key = null;
			string result;
			// A null or rejected prefix gives null instead of throwing.
			bool valid = !((key = RequestHelpers.ToSafeKey(prefix)) == null);
			if (!valid)
			{
				result = null;
			}
			else
			{
				result = (string) namespaces.Lookup(key);
			}
			return result;
		}

		/// <summary> Returns the mappings from namespace prefixes to URIs.</summary>
		public virtual ObjectTable GetNamespaceMap()
		{
			ObjectTable result = namespaces;
			return result;
		}

		/// <summary> Gets the names of all attributes matching the given name, searching child items too.
		/// 
		/// </summary>
		/// <param name="name">the name of the attributes being retrieved.
		/// 
		/// </param>
		/// <returns> list of matching attribute names
		/// </returns>
		public ObjectList3 SelectValues(string name)
		{
			ObjectList3 result = this.ListAttributeNames(name, true);
			return result;
		}
		/// <summary> Lists the attribute names matching the given name. A name starting with '@' selects
		/// the attributes whose prefix is mapped to the namespace URI that follows it.
		/// 
		/// </summary>
		/// <param name="name">the name of the attributes; null selects all.
		/// </param>
		/// <param name="inDepth">true if all sub items are to be searched as well, 
		/// false if only this item is to be searched.
		/// 
		/// </param>
		/// <returns> the matching attribute names.
		/// </returns>
		public virtual ObjectList3 ListAttributeNames(string name, bool inDepth)
		{
			ObjectList3 result;
			bool flag = !(name == null);
			if (!flag)
			{
				name = "*:*";
			}
			ObjectTable matches = new ObjectTable();
			// This throws on an empty string. A name that starts with '@' is treated as a
			// namespace URI, not as an attribute name.
			flag = !(name[0] == '@');
			if (!flag)
			{
				this.CollectNamespaceAttributes(TextHelper.Tail(name, 1), matches, inDepth);
			}
			else
			{
				FeedItemState parsed = RequestHelpers.ParseIdentifierWithCase(name, this.preserveCase);
				flag = !(parsed == null);
				if (!flag)
				{
					// An unparseable name gives an empty list, not an error.
					result = new ObjectList3();
					return result;
				}
				this.CollectAttributes(parsed, matches, inDepth);
			}
			ObjectList3 names = new ObjectList3();
			ArrayListCursor cursor = matches.KeyList();
			while (cursor.IsAtEnd()){
				names.Add(cursor.NextItem());
			}
			result = names;
			return result;
		}
		/// <summary> Pops the given number of pushed prefixes.
		/// 
		/// </summary>
		/// <param name="level">the number of prefixes to pop
		/// </param>
		public virtual void TrimPendingValues(int level)
		{
			// Pops the same number of prefixes as were pushed. Popping more than were pushed
			// depends on ObjectStack.
			for (int i = 0; i < level; i++){
				prefixStack.Pop();
			}
		}
		/// <summary> Pushes a prefix.
		/// 
		/// </summary>
		/// <param name="name">the prefix being pushed.
		/// </param>
		public virtual void RemovePendingValue(string name)
		{
			// Despite the method's name, this pushes the name onto the prefix stack.
			// TrimPendingValues undoes it.
			prefixStack.Push(name);
		}
		/// <summary> Removes a namespace mapping if the prefix is mapped to the given URI.</summary>
		public virtual void RemoveNamespaceMapping(string prefix, string uri)
		{
			string mappedUri;
			bool skip = prefix == null || prefix.Equals("") || uri == null || uri.Equals("") || (prefix = RequestHelpers.ToSafeKey(prefix)) == null;
			if (!skip)
			{
				mappedUri = (string) namespaces.Lookup(prefix);
				// The mapping is removed only when the prefix still points at the same URI, so a
				// later remapping of the prefix is kept.
				skip = mappedUri == null || !mappedUri.Equals(uri);
				if (!skip)
				{
					namespaces.TakeValue(prefix);
				}
			}			
		}
		/// <summary> Sets the attribute without throwing.</summary>
		/// <param name="name">the name of the attribute to be set.
		/// </param>
		/// <param name="value">the value of the attribute.
		/// </param>
		/// <returns> true if attribute set, false if the name or value was not accepted.
		/// </returns>
		public virtual bool TrySetAttr(string name, string value)
		{
			try
			{
				// Quiet mode returns false for parse and rule failures. The catch also turns any
				// RSBException thrown deeper into false.
				return this.SetAttrCore(name, value, true);
			}
			catch (MelmeTro.RSBException)
			{
				return false;
			}			
		}		
		/// <summary> sets the value of the specified attribute. A null value removes it.</summary>
		/// <param name="name">the name of the attribute to be set.
		/// </param>
		/// <param name="value">the value of the attribute.
		/// </param>
		public virtual void SetAttr(string name, string value)
		{
			this.SetAttrCore(name, value, false);
		}		
		private bool SetAttrCore(string name, string value, bool quiet)
		{
			FeedItemState parsed = RequestHelpers.ParseIdentifierWithCase(name, this.preserveCase);
			ObjectList3 values;
			int count;
			bool result;
			bool flag = !(parsed == null);
			if (!flag)
			{
				flag = !quiet;
				if (!flag)
				{
					result = false;
				}
				else
				{
					throw new MelmeTro.RSBException("rsb:item", "Invalid attribute name: '" + name + "'.");
				}
			}
			else
			{
				flag = !parsed.IsClosed;
				if (!flag)
				{
					flag = !quiet;
					if (!flag)
					{
						result = false;
					}
					else
					{
						throw new MelmeTro.RSBException("rsb:item", "Attribute '" + name + "' is a meta attribute used to find the number of values available. It cannot be set.");
					}
				}
				else
				{
					flag = !(parsed.Author == null);
					if (!flag)
					{
						name = parsed.Content;
					}
					else
					{
						name = parsed.Author + ":" + parsed.Content;
					}				
				
					flag = !parsed.IsDirty;
					if (!flag)
					{
						values = (ObjectList3) this.attributes.Lookup(name);
						flag = !(values == null);
						if (!flag)
						{
							flag = value == null;
							if (!flag)
							{
								values = new ObjectList3();
							}
							else
							{
								// Removing a value from an attribute that does not exist is a
								// no-op that returns false, even outside quiet mode.
								return false;
							}
						}
						flag = value == null;
						if (!flag)
						{
							// A name ending in "#" with no index appends the value to the end of
							// the list.
							flag = !(parsed.Index == -1);
							if (!flag)
							{
								values.Add(value);
							}
							else
							{
								// The index is capped at 4096 so that a single large index cannot
								// pad the list with millions of empty values.
								flag = parsed.Index <= 4096;
								if (!flag)
								{
									flag = !quiet;
									if (!flag)
									{
										return false;
									}
									throw new MelmeTro.RSBException("rsb:item", "An attribute cannot hold more than 4096 values.");
								}
								count = values.CountItems();
								// Gaps are filled with "". For example, setting "a#3" on an empty
								// attribute gives ["", "", v].
								while (count < parsed.Index)
								{
									values.InsertObject("", values.CountItems());
									count++;
								}
								values.SetItem(value, parsed.Index - 1);
							}
							this.attributes.Exchange(name, values);											
						}
						else
						{
							// A null value removes only the value at that index, and the attribute
							// is dropped once its last value is gone. Out-of-range and
							// non-positive indexes are ignored.
							flag = values.CountItems() < parsed.Index || !(parsed.Index > 0);
							if (!flag)
							{
								values.RemoveAtIndex(parsed.Index - 1);
								flag = !(values.CountItems() == 0);
								if (!flag)
								{
									this.attributes.TakeValue(name);
								}
							}
						}						
					}
					else
					{
						// A plain name replaces all values with a single value, and a null value
						// removes the attribute.
						flag = value == null;
						if (!flag)
						{
							values = new ObjectList3();
							values.InsertObject(value, 0);
							this.attributes.Exchange(name, values);						
						}
						else
						{
							this.attributes.TakeValue(name);
						}					
					}					
					result = true;
				}
			}
			return result;
		}
		/// <summary> sets the 'value' as the only value of the attribute 'name'. A null value removes it.
		/// 
		/// </summary>
		/// <param name="name">  the name of the attribute that is being set. eg. instance:courseName
		/// 
		/// </param>
		/// <param name="value"> the value of the attribute to be set.
		/// 
		/// </param>
		public virtual void ReplaceAttr(string name, string value)
		{
			ObjectList3 values;
			bool isNull = value == null;
			if (!isNull)
			{
				values = new ObjectList3();
				values.InsertObject(value, 0);
				// Unlike SetAttr, the name is used as the key without parsing, so case and prefix
				// are not normalized here.
				this.attributes.Exchange(name, values);
			}
			else
			{
				this.attributes.TakeValue(name);
			}
		}
		
		/// <summary> adds 'value' to the values of the attribute 'name'.
		/// 
		/// </summary>
		/// <param name="name">  the name of the attribute. e.g; instance:courseName.
		/// 
		/// </param>
		/// <param name="value"> the value of the attribute; null is ignored.
		/// </param>
		public virtual void AddAttrValue(string name, string value)
		{
			ObjectList3 values;
			bool flag = value == null;
			if (!flag)
			{
				// The key is taken raw, as in ReplaceAttr.
				values = (ObjectList3) this.attributes.Lookup(name);
				flag = !(values == null);
				if (!flag)
				{
					values = new ObjectList3();
				}
				values.Add(value);
				this.attributes.Exchange(name, values);
			}
		}

		/// <summary> sets 'values' as the values of the attribute 'name'. A null list removes it.
		/// 
		/// </summary>
		/// <param name="name">  the name of the attribute. e.g; instance:courseName.
		/// 
		/// </param>
		/// <param name="values"> the values of the attribute.
		/// </param>
		public virtual void ReplaceAttrValues(string name, ObjectList3 values)
		{
			bool isNull = values == null;
			if (!isNull){
				// The list is stored by reference, so the caller must not reuse it.
				this.attributes.Exchange(name, values);
			} else{
				this.attributes.TakeValue(name);
			}
		}
		/// <summary> Replaces the children of this item.</summary>
		/// <param name="items">All the children that need to be set on this item.
		/// </param>
		public virtual void ReplaceChildren(ObjectList3 items)
		{
			children = items;
		}
		
		/// <summary> The list of default prefixes being used.
		/// 
		/// </summary>
		/// <returns> the list of prefixes.
		/// </returns>
		public ObjectList3 GetDefaultPrefixes()
		{
			ObjectList3 result = defaultPrefixes;
			return result;
		}
		
		/// <summary> Replaces all attributes of this item.</summary>
		public void SetAttributes(ObjectTable table)
		{
			this.attributes = table;
		}

		
		
		/// <summary> Lists each attribute with its values, one attribute per line.</summary>
		public override string ToString()
		{
			TextBuilder builder = new TextBuilder();
			// This lists names from children as well, and the values for each name come from the
			// first item that has it.
			ObjectList3 names = this.SelectValues("*");
			int i;
			for (i = 0; i < names.CountItems(); i++)
			{
				string name = (string) names.GetItem(i);
				builder.Append(name).Append("=");
				ObjectList3 values = this.FindValues(name, true);
				// Values are printed in list order, separated by ", ", with one line per
				// attribute.
				for (int j = 0; j < values.CountItems(); j++)
				{
					string value = (string) values.GetItem(j);
					builder.Append(value);
					bool last = j == values.CountItems() - 1;
					if (!last)
					{
						builder.Append(", ");
					}
				}
				builder.Append(" \r\n");
			}
			string text = builder.Text();
			return text;
		}
	}
	/// <summary> Base class for items that expose a fixed set of values. Most modifying
	/// operations are not supported.
	/// </summary>
	internal class RestrictedItem : AttributeItem
	{
		public override void RemovePendingValue(string name)
		{
		}
		public override void TrimPendingValues(int level)
		{
		}
		public override void CopyFrom(AttributeItem source, bool copyChildren)
		{
			// These items have no backing table, so copying into them is refused instead of losing
			// data without notice.
			throw new MelmeTro.RSBException("rsb:item", "CopyFrom operation is not supported by " + this.ItemLabel);
		}
		public override string GetIndexedValue(string name, bool inDepth, int index)
		{
			string result;
			// These items hold one value per attribute, so only index 1 is valid.
			bool flag = !(index == 1);
			if (!flag){
				result = this.GetAttr(name, inDepth);
			} else{
				throw new MelmeTro.RSBException("rsb:item", "Invalid index, there is only a single value for the attribute " + name + " in item " + this.ItemLabel);
			}
			return result;
		}
		public override int CountAttrValues(string name, bool inDepth)
		{
			int count = 1;
			int result;
			// The count is 1 or 0 depending on whether GetAttr returns a value.
			bool found = !(this.GetAttr(name, inDepth) == null);
			if (!found)
			{
				count = 0;
			}
			result = count;
			return result;
		}
		public override string GetAttr(string name, bool inDepth)
		{
			throw new MelmeTro.RSBException("rsb:item", "getAttr operation is not supported by " + this.ItemLabel);
		}
		public override ObjectList3 FindValues(string name, bool inDepth)
		{
			ObjectList3 values = new ObjectList3();
			string value = null;
			try
			{
				// Every failure of the subclass lookup is swallowed and treated as not found.
				value = this.GetAttr(name, inDepth);
			}
			catch (System.Exception )
			{
			}
			ObjectList3 result;
			bool isNull = value == null;
			if (!isNull)
			{
				values.Add(value);
			}
			else
			{
				values = null;
			}
			result = values;
			return result;
		}
		public override void ReplaceAttrValues(string name, ObjectList3 values)
		{
			// Only the first value is kept, and an empty or null list does nothing instead of
			// removing the attribute.
			bool empty = values == null || !(values.CountItems() > 0);
			if (!empty)
			{
				try
				{
					this.SetAttr(name, (string) values.GetObject(0));
				}
				catch (System.Exception )
				{
				}
			}
		}
		public override void ReplaceAttr(string name, string value)
		{
			try
			{
				this.SetAttr(name, value);
			}
			catch (System.Exception )
			{
			}
		}
		public override ObjectList3 ListAttributeNames(string name, bool inDepth)
		{
			ObjectList3 names = new ObjectList3();
			ObjectList3 result = names;
			return result;
		}
		public override void AddNamespace(string prefix, string uri)
		{
			throw new MelmeTro.RSBException("rsb:item", "addNamespace operation is not supported by " + this.ItemLabel);
		}
		// this is just ignored. There shouldn't be any fatal implications (like an exception)
		public override void RemoveNamespaceMapping(string prefix, string uri)
		{
		}
		public override bool TrySetAttr(string name, string value)
		{
			try
			{
				this.SetAttr(name, value);
				return true;
			}
			catch (System.Exception )
			{
				return false;
			}			
		}
		public override void SetAttr(string name, string value)
		{
			throw new MelmeTro.RSBException("rsb:item", "setAttr operation is not supported by " + this.ItemLabel);
		}
		public override void AppendAttr(string name, string value)
		{
			throw new MelmeTro.RSBException("rsb:item", "AppendAttr operation is not supported by " + this.ItemLabel);
		}
		public override string GetNamespaceUri(string prefix)
		{
			string result = null;
			return result;
		}
		public override void ClearAttr(string name)
		{
			throw new MelmeTro.RSBException("rsb:item", "ClearAttr operation is not supported by " + this.ItemLabel);
		}
		public override ObjectTable GetNamespaceMap()
		{
			ObjectTable result = new ObjectTable();
			return result;
		}
		public string ItemLabel = "_dyntemp";
	}

	/// <summary> This class implements an item containing the HTTP headers of the current request.
	/// Setting a header sets it on the response.
	/// </summary>
	internal sealed class HttpHeadersItem : RestrictedItem
	{
		private FeedContext context = null;
		private HttpContextInfo httpContext = null;
		public string HeaderFilter = "*";
		public static string HttpHeadersLabel = "_httpheaders";
		public HttpHeadersItem(FeedContext context)
		{
			this.context = context;
			base.ItemLabel = HttpHeadersItem.HttpHeadersLabel;
			httpContext = AppInfo.fU();
		}
		public override AttributeItem CreateFiltered(string filter, bool inDepth)
		{
			HttpHeadersItem filtered = new HttpHeadersItem(context);
			filtered.HeaderFilter = filter;
			AttributeItem result = filtered;
			return result;
		}
		public override string GetAttr(string name, bool inDepth)
		{
			string result;
			bool noContext = httpContext == null;
			if (!noContext){
				result = httpContext.M().f(name);
			} else{
				result = null;
			}
			return result;
		}
		public override ObjectList3 ListAttributeNames(string name, bool inDepth)
		{
			bool flag = !(name == null);
			if (!flag){
				name = "*";
			}
			ObjectList3 names = new ObjectList3();
			flag = httpContext == null;
			if (!flag)
			{
				string[] headerNames = httpContext.M().I();
				for (int i = 0; i < headerNames.Length; i++){
					string header = headerNames[i];
					// A header is listed only when it matches both the requested pattern and the
					// filter set by CreateFiltered.
					flag = !WildcardMatcher2.IsMatch(header, name) || !WildcardMatcher2.IsMatch(header, this.HeaderFilter);
					if (!flag){
						names.Add(header);
					}
				}
			}
			ObjectList3 result = names;
			return result;
		}
		public override void SetAttr(string name, string value)
		{
			// A Content-Type header is also recorded in the output options before it is written to
			// the response.
			bool flag = !name.ToLower().Equals("content-type");
			if (!flag){
				context.OutputOptions.e = value;
			}
			flag = httpContext == null;
			if (!flag){
				httpContext.f().U(name, value);
			}
		}
	}
	/// <summary> This class implements an item containing information about the server and application.
	/// </summary>
	internal sealed class ServerInfoItem : RestrictedItem
	{
		private FeedContext context = null;
		internal ObjectList3 attributeNames = new ObjectList3();
		public string NameFilter = "*";
		public static string AboutLabel = "_about";
		public ServerInfoItem(FeedContext context)
		{
			base.ItemLabel = ServerInfoItem.AboutLabel;
			this.context = context;
			attributeNames.Add("nodeid");
			attributeNames.Add("ec2nodeid");
			attributeNames.Add("ec2instanceid");
			attributeNames.Add("sno");
			attributeNames.Add("approot");
			attributeNames.Add("appbin");
			attributeNames.Add("env");
		}
		public override AttributeItem CreateFiltered(string filter, bool inDepth)
		{
			ServerInfoItem filtered = new ServerInfoItem(this.context);
			filtered.NameFilter = filter;
			AttributeItem result = filtered;
			return result;
		}
		public override string GetAttr(string name, bool inDepth)
		{
			string result;
			bool flag = !TextHelper.EqualsIgnoreCase(name, "nodeid");
			if (!flag){
				// A missing value reads as "" instead of null, so CountAttrValues reports the
				// known names as present.
				result = NodeIdentity.s() == null ? "": NodeIdentity.s();
			} else{
				flag = !TextHelper.EqualsIgnoreCase(name, "sno");
				if (!flag){
					result = this.context.OutputOptions.Q == null ? "": this.context.OutputOptions.Q;
				} else{
					flag = !TextHelper.EqualsIgnoreCase(name, "approot");
					if (!flag){
						result = this.context.OutputOptions.B == null ? "": this.context.OutputOptions.B;
					} else{
						flag = !TextHelper.EqualsIgnoreCase(name, "appbin");
						if (!flag){
							result = this.context.OutputOptions.L == null ? "": this.context.OutputOptions.L;
						} else{
							flag = !TextHelper.EqualsIgnoreCase(name, "env");
							if (!flag){
								result = SolviTiaion.ProviderKind == null ? "": SolviTiaion.ProviderKind;
							} else{
								// An unknown name gives null, which the base class treats as
								// absent.
								result = null;
							}
						}
					}
				}
			}
			return result;
		}
		public override ObjectList3 ListAttributeNames(string name, bool inDepth)
		{
			bool flag = !(name == null);
			if (!flag){
				name = "*";
			}
			// The full fixed list is returned, without applying the name or NameFilter. The same
			// list object is returned every time.
			ObjectList3 result = attributeNames;
			return result;
		}
		public override void SetAttr(string name, string value)
		{
		}
	}
	/// <summary> This class implements an item containing the cookies of the current request.
	/// </summary>
	internal sealed class CookieItem : RestrictedItem
	{
		public static string CookiesLabel = "_cookies";
		private static string PrefixSeparator = "___";
		public string NameFilter = "*";
		private HttpContextInfo httpContext = null;
		private FeedContext context = null;
		public CookieItem(FeedContext context)
		{
			base.ItemLabel = CookieItem.CookiesLabel;
			httpContext = AppInfo.fU();
			this.context = context;
		}
		public override AttributeItem CreateFiltered(string filter, bool inDepth)
		{
			CookieItem filtered = new CookieItem(context);
			filtered.NameFilter = filter;
			AttributeItem result = filtered;
			return result;
		}
		public override string GetAttr(string name, bool inDepth)
		{
			string prefix = "";
			string localName = name;
			string value = "";
			int colon = name.IndexOf(":");
			string result;
			bool flag = colon == -1;
			if (!flag){
				prefix = TextHelper.Slice(name, 0, colon).ToLower();
				localName = TextHelper.Tail(name, colon + 1);
			}
			// Only unprefixed names are looked up. A prefixed name always gives "", never null.
			flag = prefix.Length > 0;
			if (!flag){
				// This throws when there is no HTTP context, because httpContext is not
				// null-checked.
				flag = httpContext.M().M(localName) == null;
				if (!flag){
					value = httpContext.M().M(localName);
				}
			}
			result = value;
			return result;
		}
		public override ObjectList3 ListAttributeNames(string name, bool inDepth)
		{
			bool flag = !(name == null);
			if (!flag){
				name = "*";
			}
			ObjectList3 names = new ObjectList3();
			ObjectList3 result = names;
			return result;
		}
		public override void SetAttr(string name, string value)
		{
			string prefix = "";
			string localName = name;
			int colon = name.IndexOf(":");
			bool flag = colon == -1;
			if (!flag){
				prefix = TextHelper.Slice(name, 0, colon).ToLower();
				localName = TextHelper.Tail(name, colon + 1);
			}
		}
	}
}
