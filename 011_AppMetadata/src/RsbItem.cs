using System;
using System.Collections;

using MelmeTro;

namespace App.Metadata
{
	/// <summary>
	/// Holds a named set of multi-valued attributes together with namespace
	/// mappings, lookup prefixes and child items.
	/// </summary>
	internal class RsbItem
	{
		/// <summary>
		/// Builds an independent item carrying the source's namespaces and per-attribute copies of
		/// its value lists; children are shared by reference, not cloned. A null source yields
		/// null.
		/// </summary>
		public static RsbItem Duplicate(RsbItem source, bool includeChildren)
		{
			if (source == null)
			{
				return null;
			}
			RsbItem copy = new RsbItem(source.IsCaseSensitive());
			DatePartMap sourceNamespaces = source.GetNamespaces();
			ObjectEnumerator keys = sourceNamespaces.uZ();
			while (keys.HasNext())
			{
				string prefix = (string)keys.NextItem();
				copy.AddNamespace(prefix, (string)sourceNamespaces.uk(prefix));
			}
			keys = source.attributes.uZ();
			while (keys.HasNext())
			{
				string name = (string)keys.NextItem();
				// The value list is copied so that appending to the copy never changes the
				// source's attribute.
				ObjectList values = new ObjectList((ICollection)source.attributes.uk(name));
				copy.SetValues(name, values);
			}
			if (includeChildren)
			{
				for (int i = 0; i < source.children.GetCount(); i++)
				{
					RsbItem child = (RsbItem)source.children.GetAt(i);
					// The child objects themselves are shared, so changes made to a child through
					// either item show up in both.
					copy.children.Add((object)child);
				}
			}
			return copy;
		}
		
		private DatePartMap attributes = new DatePartMap();
		private ObjectList children = new ObjectList();
		
		/// <summary>
		/// The identifier name for this RSBItem object.
		/// </summary>
		internal string itemName = "";
		private FormulaStack namespacePrefixes = new FormulaStack();
		
		/// <summary>
		/// Reentrancy guard for the tree walks: an item already being visited returns at once, so a
		/// child list that leads back to an ancestor cannot loop forever.
		/// </summary>
		private bool visiting = false;
		private bool caseSensitive = false;

		private DatePartMap namespaces = new DatePartMap();
		private ObjectList searchPrefixes = new ObjectList();
		
		/// <summary>
		/// Creates an item whose attributes can hold any name/value pair.
		/// </summary>
		public RsbItem() 
		{
			itemName = "anonymous";
		}

		/// <summary>
		/// Creates an item whose attributes can hold any name/value pair.
		/// </summary>
		/// <param name="caseSensitive">Case sensitive if caseSensitive = true</param>
		public RsbItem(bool caseSensitive) 
		{
			itemName = "anonymous";
			this.caseSensitive = caseSensitive;
		}

		/// <summary>
		/// Creates an item whose attributes can hold any name/value pair.
		/// </summary>
		/// <param name="name">The name of the item being created.</param>
		public RsbItem(string name) 
		{
			itemName = name;
		}
		
		
		/// <param name="prefix">The alias (prefix) used for the attribute namespace URI</param>
		/// <param name="uri">Attribute namespace URI</param>
		public virtual void AddNamespace(string prefix, string uri)
		{
			// The assignment inside the condition replaces the prefix with its safe form; empty or
			// null inputs, or a prefix with no safe form, are ignored silently instead of
			// throwing.
			bool invalid = prefix == null || prefix.Equals("") || uri == null || uri.Equals("") || (prefix = WebUtils.ToSafeIdentifier(prefix)) == null;
			if (!invalid) {
				namespaces.ue(prefix, uri);
			}
		}
		
		/// <summary>
		/// Indicates whether the attribute names are case-sensitive.
		/// </summary>
		/// <returns>true if the attribute names are case-sensitive.</returns>
		public bool IsCaseSensitive()
		{
			return caseSensitive;
		}
		
		/// <summary>
		/// Enables case-sensitive checking of the attribute names. It is only possible to switch
		/// from case-sensitive to case-insensitive if the RSBItem object does not contain any attributes.
		/// </summary>
		/// <param name="caseSensitive">Set true if the attribute names are to be case sensitive.</param>
		public void SetCaseSensitive(bool caseSensitive)
		{
			// Only the change to case-insensitive is refused once attributes exist, because stored
			// names may then differ only by case; turning case sensitivity on is always allowed.
			if (!caseSensitive && attributes.ux() > 0) {
				throw new RSBException("RSBItem", "An item that already has attributes cannot be changed from case-sensitive to case-insensitive.");
			}
			this.caseSensitive = caseSensitive;
		}
		
		/// <summary>
		/// Adds another RSBItem as a child unless it is already one.
		/// </summary>
		/// <param name="child">The RSBItem to append.</param>
		public virtual void AddChild(RsbItem child)
		{
			// Duplicates are found by reference identity, so two distinct items with equal
			// contents are both kept.
			for (int i = 0; i < children.GetCount(); i++)
			{
				RsbItem existing = (RsbItem)children.GetItem(i);
				if ((object)existing == (object)child) {
					return;
				}
			}
			children.Add((object)child);
		}
		
		/// <summary>
		/// Gets the namespace prefixes followed by the search prefixes of this RSBItem.
		/// </summary>
		/// <returns>A list of prefixes.</returns>
		public ObjectList GetPrefixes()
		{
			ObjectList prefixes = new ObjectList();
			// Namespace prefixes come first, so GetValues tries them in the same order they are
			// listed here.
			for (int i = 0; i < namespacePrefixes.uZ(); i++)
			{
				prefixes.Add(namespacePrefixes.ua(i));
			}
			for (int i = 0; i < searchPrefixes.GetCount(); i++)
			{
				prefixes.Add(searchPrefixes.GetAt(i));
			}
			return prefixes;
		}
		
		/// <summary>
		/// Gets the child elements of this RSBItem.
		/// </summary>
		/// <returns>An ArrayList of RSBItem objects.</returns>
		public virtual ObjectList GetChildren()
		{
			return children;
		}
		
		/// <summary>
		/// Sets the child elements of this item.
		/// </summary>
		/// <param name="items">An ArrayList of RSBItem objects.</param>
		public virtual void SetChildren(ObjectList items)
		{
			// The list is stored, not copied, so later changes to the caller's list change this
			// item's children.
			children = items;
		}
		
		/// <summary>
		/// Appends a value to a specific attribute in this RSBItem.
		/// </summary>
		/// <param name="name">The name of the attribute.</param>
		/// <param name="value">The value to append to the attribute.</param>
		/// <exception cref="RSBException">Thrown if the attribute name is invalid, is a meta attribute or the value is null.</exception>
		public virtual void AppendAttribute(string name, string value)
		{
			ParseState state = WebUtils.ParseQualifiedNameWithCase(name, caseSensitive);
			if (state == null)
			{
				throw new RSBException("rsb:item", "Invalid attribute name: '" + name + "'.");
			}
			// Names flagged IsValid or IsEnabled (meta or indexed forms such as attrname#1) are
			// refused here; use SetAttribute for indexed writes.
			if (state.IsValid || state.IsEnabled)
			{
				throw new RSBException("rsb:item", "Attribute '" + name + "' is a meta attribute used to find the number of values available. It cannot be set.");
			}
			if (value == null)
			{
				throw new RSBException("rsb:item", "The value must not be null if it is to be added to the attribute '" + name + "'.");
			}
			// The stored key is either the local name alone or "prefix:local", matching the keys
			// that GetValues looks up.
			if (state.Guid == null)
			{
				name = state.Link;
			}
			else
			{
				name = state.Guid + ":" + state.Link;
			}
			ObjectList values = (ObjectList)attributes.uk(name);
			if (values == null)
			{
				values = new ObjectList();
			}
			values.Add((object)value);
			attributes.ue(name, values);
		}
		
		/// <summary>
		/// Clears the specified attribute value or all attribute values if not specified.
		/// </summary>
		/// <param name="name">The name of the attribute to clear all values for.</param>
		public virtual void RemoveAttributes(string name)
		{
			// A null name, "*" or "*:*" clears everything by swapping in a new map, so a map
			// earlier returned by GetAttributes keeps the old entries.
			if (name == null || name.Equals("*") || name.Equals("*:*"))
			{
				attributes = new DatePartMap();
			}
			else
			{
				// Only this item's own attributes are matched (no recursion), because removal
				// works only on this item's map.
				ObjectList names = GetMatchingNames(name, false);
				for (int i = 0; i < names.GetCount(); i++)
				{
					attributes.ua(names.GetAt(i));
				}
			}
		}
		
		/// <summary>
		/// Gets the attribute map of this RSBItem.
		/// </summary>
		/// <returns>The map of attribute names to their values.</returns>
		public DatePartMap GetAttributes()
		{
			return attributes;
		}
		
		/// <summary>
		/// Clears all RSBItem elements inside of this RSBItem object.
		/// </summary>
		public virtual void ClearChildren()
		{
			children.Clear();
		}
		
		/// <summary>
		/// Sets the prefixes that are tried when an unqualified attribute name is looked up.
		/// </summary>
		/// <param name="prefixes">A list of prefix strings.</param>
		public void SetSearchPrefixes(ObjectList prefixes)
		{
			searchPrefixes = prefixes;
		}

		/// <summary>
		/// Creates a new RSBItem object with the namespaces of this RSBItem object and copies
		/// of the values of the attributes that match the selector.
		/// </summary>
		/// <param name="name">The attribute name selector.</param>
		/// <param name="recurse">Set to true to include attributes from child elements.</param>
		/// <returns>An RSBItem containing the matching attributes and no children.</returns>
		public virtual RsbItem CopyMatching(string name, bool recurse)
		{
			RsbItem copy = new RsbItem(caseSensitive);
			ObjectEnumerator keys = namespaces.uZ();
			while (keys.HasNext())
			{
				string prefix = (string)keys.NextItem();
				copy.AddNamespace(prefix, (string)namespaces.uk(prefix));
			}
			ObjectList names = GetMatchingNames(name, recurse);
			for (int i = 0; i < names.GetCount(); i++)
			{
				string attributeName = (string)names.GetAt(i);
				// Values are gathered with the same recurse flag, so a name found only in a child
				// gets the child's values copied into the flat result.
				copy.SetValues(attributeName, new ObjectList((ICollection)GetValues(attributeName, recurse)));
			}
			return copy;
		}
		
		/// <summary>
		/// Adds the names of the attributes whose prefix is mapped to the given namespace URI to the supplied map.
		/// </summary>
		/// <param name="uri">The namespace URI.</param>
		/// <param name="result">The attribute map to be populated.</param>
		/// <param name="recurse">true to recursively travel the object tree.</param>
		private void CollectByNamespace(string uri, DatePartMap result, bool recurse)
		{
			if (visiting)
			{
				return;
			}
			// This runs before the guard flag is set, since it reads only this item's own
			// namespace map.
			ObjectList prefixes = GetPrefixesForUri(uri);
			visiting = true;
			if (prefixes.GetCount() > 0)
			{
				ObjectEnumerator keys = attributes.uZ();
				while (keys.HasNext())
				{
					string key = (string)keys.NextItem();
					// Keys starting with '_' are skipped, so such attributes are never matched by
					// namespace URI.
					if (key[0] == '_')
						continue;
					int colon = key.IndexOf(":");
					if (colon == -1)
						continue;
					string prefix = StringHelper.L(key, 0, colon);
					for (int i = 0; i < prefixes.GetCount(); i++)
					{
						if (prefix.Equals(prefixes.GetAt(i)))
						{
							// Only the keys matter here; the map acts as a set, so a name found in
							// several items is listed once.
							result.ue(key, null);
						}
					}
				}
			}
			if (recurse)
			{
				for (int i = 0; i < children.GetCount(); i++)
				{
					RsbItem child = (RsbItem)children.GetAt(i);
					child.CollectByNamespace(uri, result, recurse);
				}
			}
			visiting = false;
		}
		
		/// <summary>
		/// Adds the attributes in this item that match the attribute selector to the supplied attribute map.
		/// </summary>
		/// <param name="selector">The attribute selector.</param>
		/// <param name="result">The attribute map to be populated.</param>
		/// <param name="recurse">true to recursively travel the object tree.</param>
		public virtual void CollectByName(ParseState selector, DatePartMap result, bool recurse)
		{
			if (visiting)
			{
				return;
			}
			visiting = true;
			ObjectEnumerator keys = attributes.uZ();
			while (keys.HasNext())
			{
				bool prefixMatches = false;
				bool nameMatches = false;
				string key = (string)keys.NextItem();
				string prefix = "";
				string localName = "";
				int colon = key.IndexOf(":");
				if (colon != -1)
				{
					// A colon that appears after an '@' does not count as a prefix separator, so
					// such a key is treated as unprefixed.
					int at = key.IndexOf("@");
					if (at >= 0 && colon > at)
					{
						colon = -1;
					}
				}
				if (colon != -1)
				{
					prefix = StringHelper.L(key, 0, colon);
					localName = StringHelper.uS(key, colon + 1);
				}
				else
				{
					localName = key;
				}
				if (selector.Guid != null)
				{
					if (GlobMatcher.uS(prefix, selector.Guid))
					{
						prefixMatches = true;
					}
				}
				else
				{
					// An unqualified selector matches only unprefixed keys, unless gate 5 is
					// enabled and the local selector is "*", in which case every prefix matches.
					if (prefix.Equals(""))
					{
						prefixMatches = true;
					}
					if (ServerGate.IsEnabledFor(5) && selector.Link.Equals("*"))
					{
						prefixMatches = true;
					}
				}
				if (selector.Link != null)
				{
					if (selector.IsValid)
					{
						if (GlobMatcher.uS(localName, selector.Link))
						{
							nameMatches = true;
						}
					}
					else
					{
						if (selector.Link.Equals(localName))
						{
							nameMatches = true;
						}
					}
				}
				if (prefixMatches && nameMatches)
				{
					ObjectList values = (ObjectList)attributes.uk(key);
					// An indexed selector with no explicit index expands to one entry per value,
					// e.g. a key with 3 values adds key#1, key#2, key#3.
					if (selector.IsEnabled && selector.ItemIndex == -1)
					{
						for (int i = 0; i < values.GetCount(); i++)
						{
							result.ue(key + "#" + (i + 1), "");
						}
					}
					else
					{
						result.ue(key, "");
					}
				}
			}
			if (recurse)
			{
				for (int i = 0; i < children.GetCount(); i++)
				{
					RsbItem child = (RsbItem)children.GetAt(i);
					child.CollectByName(selector, result, recurse);
				}
			}
			visiting = false;
		}
		
		/// <summary>
		/// Copies the namespaces and attributes from another RSBItem to this RSBItem.
		/// </summary>
		/// <param name="source">The RSBItem object to copy from.</param>
		/// <param name="includeChildren">Set to true to copy the child elements as well.</param>
		public virtual void CopyFrom(RsbItem source, bool includeChildren)
		{
			if (source == null)
			{
				return;
			}
			DatePartMap sourceNamespaces = source.GetNamespaces();
			ObjectEnumerator keys = sourceNamespaces.uZ();
			while (keys.HasNext())
			{
				string prefix = (string)keys.NextItem();
				AddNamespace(prefix, (string)sourceNamespaces.uk(prefix));
			}
			keys = source.attributes.uZ();
			while (keys.HasNext())
			{
				string name = (string)keys.NextItem();
				ObjectList values = new ObjectList((ICollection)source.attributes.uk(name));
				// When the case modes differ, the values go through SetAttribute one index at a
				// time so that each name is parsed again under this item's rules.
				if (source.IsCaseSensitive() == IsCaseSensitive())
				{
					SetValues(name, values);
				}
				else
				{
					for (int i = 0; i < values.GetCount(); i++)
					{
						SetAttribute(name + "#" + (i + 1), (string)values.GetAt(i));
					}
				}
			}
			// The check prevents adding this item's own children back to itself when both items
			// share one list, which would double the list while it is read.
			if (includeChildren && (object)children != (object)source.children)
			{
				for (int i = 0; i < source.children.GetCount(); i++)
				{
					RsbItem child = (RsbItem)source.children.GetAt(i);
					children.Add((object)child);
				}
			}
		}
		
		/// <summary>
		/// Gets the prefixes that are mapped to the given namespace URI.
		/// </summary>
		/// <param name="uri">The URI of the namespace to which we are looking for matching prefixes.</param>
		/// <returns>An ArrayList containing the matching prefixes.</returns>
		private ObjectList GetPrefixesForUri(string uri)
		{
			ObjectList prefixes = new ObjectList();
			ObjectEnumerator keys = namespaces.uZ();
			while (keys.HasNext())
			{
				string prefix = (string)keys.NextItem();
				string mapped = (string)namespaces.uk(prefix);
				// Values are assumed non-null here, and AddNamespace never stores null or empty
				// URIs.
				if (mapped.Equals(uri))
				{
					prefixes.Add((object)prefix);
				}
			}
			return prefixes;
		}
		
		/// <summary>
		/// Gets the string value of an attribute in this RSBItem.
		/// </summary>
		/// <param name="name">The name of the attribute.</param>
		/// <returns>The string value of the attribute.</returns>
		public string GetAttribute(string name)
		{
			return GetAttr(name, true);
		}
		
		/// <summary>
		/// Gets the string value of a given attribute of this RSBItem object, optionally recursing
		/// children and children of children.
		/// </summary>
		/// <param name="name">The attribute name.</param>
		/// <param name="recurse">Whether or not to check this element's children.</param>
		/// <returns>The value of the attribute, or null if the name is invalid or not found.</returns>
		public virtual string GetAttr(string name, bool recurse)
		{
			ParseState state = WebUtils.ParseQualifiedNameWithCase(name, caseSensitive);
			string value;
			if (state == null)
			{
				value = null;
			}
			else
			{
				value = GetAttrByName(state, recurse);
			}
			return value;
		}
		
		/// <summary>
		/// Gets the string value of a given attribute of this RSBItem object, optionally recursing
		/// children and children of children.
		/// </summary>
		/// <param name="selector">The parsed attribute name.</param>
		/// <param name="recurse">Whether or not to check this element's children.</param>
		/// <returns>The value of the attribute, or the number of matching values for meta attributes.</returns>
		public virtual string GetAttrByName(ParseState selector, bool recurse)
		{
			string value = null;
			ObjectList values = null;
			if (selector.IsValid)
			{
				if (selector.IsFinished)
				{
					// An IsValid meta selector that is also IsFinished cannot be counted and is
					// rejected.
					throw new RSBException("rsb:item", "Invalid attribute name: '" + selector.Link + "'.");
				}
				DatePartMap names = new DatePartMap();
				CollectByName(selector, names, recurse);
				// For a meta selector the result is the number of matching names as a string, e.g.
				// "3", not a value.
				value = "" + names.ux();
			}
			else
			{
				if (selector.Guid == null)
				{
					values = GetValues(selector.Link, recurse);
				}
				else if (selector.IsFinished)
				{
					// In this branch the selector's Guid is passed as the first argument of
					// GetValuesInNamespace.
					values = GetValuesInNamespace(selector.Guid, selector.Link, recurse);
				}
				else
				{
					values = GetValues(selector.Guid + ":" + selector.Link, recurse);
				}
				if (values != null)
				{
					if (selector.IsEnabled)
					{
						if (selector.ItemIndex == -1)
						{
							value = "" + values.GetCount();
						}
						else if (values.GetCount() >= selector.ItemIndex)
						{
							value = (string)values.GetAt(selector.ItemIndex - 1);
						}
					}
					else
					{
						// An unindexed read of a multi-valued attribute throws rather than picking
						// one value silently.
						if (values.GetCount() > 1)
						{
							throw new RSBException("rsb:item", "More than one value is available for the attribute '" + selector.Link + "'. Please be explicit by using a name of the form attrname#1.");
						}
						if (values.GetCount() == 1)
						{
							value = (string)values.GetAt(0);
						}
					}
				}
			}
			return value;
		}
		
		/// <summary>
		/// Gets the string value of a given attribute of this RSBItem object, optionally recursing
		/// children and children of children.
		/// </summary>
		/// <param name="name">The attribute name.</param>
		/// <param name="recurse">Whether or not to check this element's children.</param>
		/// <param name="index">The 1-based index of the attribute value to retrieve.</param>
		/// <returns>The string value of the specified attribute.</returns>
		public virtual string GetAttrValueIndexed(string name, bool recurse, int index)
		{
			string value = null;
			ObjectList values = null;
			ParseState state = WebUtils.ParseQualifiedNameWithCase(name, caseSensitive);
			if (state == null || state.IsEnabled || state.IsValid)
			{
				throw new RSBException("rsb:item", "Invalid attribute name: '" + name + "'.");
			}
			// Only 0 is refused explicitly; a negative index fails the count check below only if
			// the list is empty.
			if (index == 0)
			{
				throw new RSBException("rsb:item", "Attribute value index cannot be 0. Attribute value index start from 1.");
			}
			if (state.Guid == null)
			{
				values = GetValues(state.Link, recurse);
			}
			else if (state.IsFinished)
			{
				values = GetValuesInNamespace(state.Guid, state.Link, recurse);
			}
			else
			{
				values = GetValues(state.Guid + ":" + state.Link, recurse);
			}
			if (values != null && values.GetCount() >= index)
			{
				value = (string)values.GetAt(index - 1);
			}
			return value;
		}
		
		/// <summary>
		/// Gets the string value of a given attribute of this RSBItem object, recursing
		/// children and children of children.
		/// </summary>
		/// <param name="name">The attribute name.</param>
		/// <param name="index">The 1-based index of the attribute value to retrieve.</param>
		/// <returns>The string value of the specified attribute.</returns>
		public string GetAttrValueAt(string name, int index)
		{
			return GetAttrValueIndexed(name, true, index);
		}
		
		/// <summary>
		/// Gets the number of values the specified attribute has. Will return 1 or 0 if a single
		/// value index is given, and the number of values otherwise.
		/// </summary>
		/// <param name="name">The name of the attribute.</param>
		/// <returns>The number of values for the search attribute.</returns>
		public int CountAttrValues(string name)
		{
			return CountValues(name, true);
		}
		
		/// <summary>
		/// Gets the number of values the specified attribute has. Will return 1 or 0 if a single
		/// value index is given, and the number of values otherwise.
		/// </summary>
		/// <param name="name">The name of the attribute.</param>
		/// <param name="recurse">Whether or not to check this element's children.</param>
		/// <returns>The number of values for the search attribute.</returns>
		public virtual int CountValues(string name, bool recurse)
		{
			int count = 0;
			ObjectList values = null;
			ParseState state = WebUtils.ParseQualifiedNameWithCase(name, caseSensitive);
			if (state == null || state.IsValid)
			{
				throw new RSBException("rsb:item", "Invalid attribute name: '" + name + "'.");
			}
			if (state.Guid == null)
			{
				values = GetValues(state.Link, recurse);
			}
			else if (state.IsFinished)
			{
				values = GetValuesInNamespace(state.Guid, state.Link, recurse);
			}
			else
			{
				values = GetValues(state.Guid + ":" + state.Link, recurse);
			}
			if (values != null)
			{
				if (state.IsEnabled)
				{
					if (state.ItemIndex == -1)
					{
						count = values.GetCount();
					}
					// With an explicit index the count is 1 when that position exists and 0
					// otherwise.
					else if (values.GetCount() >= state.ItemIndex)
					{
						count = 1;
					}
				}
				else
				{
					count = values.GetCount();
				}
			}
			return count;
		}
		
		/// <summary>
		/// Gets a list of all of the string values of the specified attribute name.
		/// </summary>
		/// <param name="name">The attribute name to be retrieved.</param>
		/// <param name="recurse">Whether or not to check this element's children.</param>
		/// <returns>A list of attribute values that match the search attribute name.</returns>
		public virtual ObjectList GetValues(string name, bool recurse)
		{
			ObjectList values = null;
			// If the guard is set the method returns null, so a cycle reads as "not found" on the
			// repeated item.
			if (!visiting)
			{
				visiting = true;
				int colon = name.IndexOf(":");
				values = (ObjectList)attributes.uk(name);
				// Search prefixes are tried only for unprefixed names and only after an exact key
				// match fails; the first hit wins.
				if (values == null && colon == -1)
				{
					for (int i = 0; i < searchPrefixes.GetCount(); i++)
					{
						string prefix = (string)searchPrefixes.GetAt(i);
						values = (ObjectList)attributes.uk(prefix + ":" + name);
						if (values != null)
						{
							break;
						}
					}
				}
				if (values == null && colon == -1)
				{
					for (int i = 0; i < namespacePrefixes.uZ(); i++)
					{
						string prefix = (string)namespacePrefixes.ua(i);
						values = (ObjectList)attributes.uk(prefix + ":" + name);
						if (values != null)
						{
							break;
						}
					}
				}
				// Children are tried only when nothing is found locally, depth-first, and the
				// first child that returns a list wins.
				if (values == null && recurse)
				{
					for (int i = 0; i < children.GetCount(); i++)
					{
						RsbItem child = (RsbItem)children.GetAt(i);
						values = child.GetValues(name, recurse);
						if (values != null)
						{
							break;
						}
					}
				}
				visiting = false;
			}
			return values;
		}
		
		/// <summary>
		/// Gets a list of all of the string values of the specified attribute name.
		/// </summary>
		/// <param name="name">The attribute name to be retrieved.</param>
		/// <param name="uri">The namespace URI of the attribute.</param>
		/// <param name="recurse">Whether or not to check this element's children.</param>
		/// <returns>A list of attribute values that match the search attribute name.</returns>
		public virtual ObjectList GetValuesInNamespace(string name, string uri, bool recurse)
		{
			ObjectList values = null;
			if (!visiting)
			{
				visiting = true;
				ObjectList prefixes = GetPrefixesForUri(uri);
				for (int i = 0; i < prefixes.GetCount(); i++)
				{
					string prefix = (string)prefixes.GetAt(i);
					values = (ObjectList)attributes.uk(prefix + ":" + name);
					if (values != null)
					{
						break;
					}
				}
				if (values == null && recurse)
				{
					for (int i = 0; i < children.GetCount(); i++)
					{
						RsbItem child = (RsbItem)children.GetAt(i);
						values = child.GetValuesInNamespace(name, uri, recurse);
						if (values != null)
						{
							break;
						}
					}
				}
				visiting = false;
			}
			return values;
		}
		
		/// <summary>
		/// Gets the first value of the attribute with the given name by recursively
		/// looking through the tree until the first matching attribute is found.
		/// </summary>
		/// <param name="name">The attribute name to be retrieved.</param>
		/// <param name="recurse">Whether or not to check this element's children.</param>
		/// <returns>An attribute value.</returns>
		public virtual string GetFirstValue(string name, bool recurse)
		{
			ObjectList values = GetValues(name, recurse);
			string value;
			if (values == null || values.GetCount() < 1)
			{
				value = null;
			}
			else
			{
				value = (string)values.GetAt(0);
			}
			return value;
		}
		
		/// <summary>
		/// Gets all children of this item.
		/// </summary>
		public virtual ObjectList GetChildItems()
		{
			return children;
		}
		
		/// <summary>
		/// Gets the namespace uri that matches the prefix.
		/// </summary>
		/// <param name="prefix">The prefix of the desired namespace URI</param>
		/// <returns>The namespace URI which corresponds to the prefix.</returns>
		public virtual string GetNamespaceUri(string prefix)
		{
			string safePrefix = null;
			string uri;
			if ((safePrefix = WebUtils.ToSafeIdentifier(prefix)) == null)
			{
				uri = null;
			}
			else
			{
				uri = (string)namespaces.uk(safePrefix);
			}
			return uri;
		}
		
		/// <summary>
		/// Gets the prefix to namespace URI mappings of this RSBItem.
		/// </summary>
		public virtual DatePartMap GetNamespaces()
		{
			return namespaces;
		}
		
		/// <summary>
		/// Gets the names of the attributes that match the selector, including those of the children. Attributes can be asterisks.
		/// </summary>
		/// <param name="name">The attribute name selector. Can be asterisks.</param>
		/// <returns>An ArrayList of attribute names.</returns>
		public ObjectList FindNames(string name)
		{
			return GetMatchingNames(name, true);
		}
		
		/// <summary>
		/// Gets the names of the attributes that match the selector, optionally recursing into
		/// children and children of children. Attributes can be asterisks; a selector starting with '@'
		/// selects the attributes in the namespace with the given URI.
		/// </summary>
		/// <param name="name">The attribute name selector. Can be asterisks.</param>
		/// <param name="recurse">Whether or not to check this element's children.</param>
		public virtual ObjectList GetMatchingNames(string name, bool recurse)
		{
			if (name == null)
			{
				name = "*:*";
			}
			DatePartMap found = new DatePartMap();
			// A null name was replaced above; an empty string would fail at this index.
			if (name[0] == '@')
			{
				CollectByNamespace(StringHelper.uS(name, 1), found, recurse);
			}
			else
			{
				ParseState selector = WebUtils.ParseQualifiedNameWithCase(name, caseSensitive);
				if (selector == null)
				{
					return new ObjectList();
				}
				CollectByName(selector, found, recurse);
			}
			ObjectList names = new ObjectList();
			ObjectEnumerator keys = found.uZ();
			while (keys.HasNext())
			{
				names.Add(keys.NextItem());
			}
			return names;
		}
		
		/// <summary>
		/// Removes the given number of the most recently added namespace prefixes.
		/// </summary>
		/// <param name="count">The number of prefixes to remove.</param>
		public virtual void RemoveNamespacePrefixes(int count)
		{
			for (int i = 0; i < count; i++)
			{
				namespacePrefixes.ux();
			}
		}
		
		/// <summary>
		/// Adds a namespace prefix that is tried when an unqualified attribute name is looked up.
		/// </summary>
		/// <param name="prefix">The prefix to add.</param>
		public virtual void AddNamespacePrefix(string prefix)
		{
			// This pushes the prefix; RemoveNamespacePrefixes pops from the same stack, so calls
			// must pair up.
			namespacePrefixes.uk(prefix);
		}

		/// <summary>
		/// Removes the mapping of the given prefix if it is mapped to the given namespace URI.
		/// </summary>
		/// <param name="prefix">The prefix used for the namespace URI</param>
		/// <param name="uri">The namespace URI to which the prefix should be associated.</param>
		public virtual void RemoveNamespace(string prefix, string uri)
		{
			bool invalid = prefix == null || prefix.Equals("") || uri == null || uri.Equals("") || (prefix = WebUtils.ToSafeIdentifier(prefix)) == null;
			if (!invalid)
			{
				string current = (string)namespaces.uk(prefix);
				if (current != null && current.Equals(uri))
				{
					namespaces.ua(prefix);
				}
			}
		}
		
		/// <summary>
		/// Attempts to set an attribute value.
		/// </summary>
		/// <param name="name">The attribute name.</param>
		/// <param name="value">The attribute value.</param>
		/// <returns>true if the value was set, false if the value could not be set.</returns>
		public virtual bool TrySetAttribute(string name, string value)
		{
			try
			{
				return SetAttributeCore(name, value, true);
			}
			catch(RSBException)
			{
				return false;
			}
		}
		
		/// <summary>
		/// Sets an attribute value; a null value removes it. If the attribute name is invalid
		/// then it will throw an RSBException.
		/// </summary>
		/// <param name="name">The attribute name.</param>
		/// <param name="value">The attribute value.</param>
		public virtual void SetAttribute(string name, string value)
		{
			SetAttributeCore(name, value, false);
		}
		
		/// <summary>
		/// Sets or removes an attribute value, optionally at a given value index.
		/// </summary>
		/// <param name="name">The attribute name.</param>
		/// <param name="value">The attribute value, or null to remove it.</param>
		/// <param name="quiet">Whether to return false instead of throwing when the value cannot be set.</param>
		/// <returns>true if the attribute was changed.</returns>
		private bool SetAttributeCore(string name, string value, bool quiet)
		{
			ParseState state = WebUtils.ParseQualifiedNameWithCase(name, caseSensitive);
			if (state == null)
			{
				if (quiet)
				{
					return false;
				}
				throw new RSBException("rsb:item", "Invalid attribute name: '" + name + "'.");
			}
			if (state.IsValid)
			{
				if (quiet)
				{
					return false;
				}
				throw new RSBException("rsb:item", "Attribute '" + name + "' is a meta attribute used to find the number of values available. It cannot be set.");
			}
			if (state.Guid == null)
			{
				name = state.Link;
			}
			else
			{
				name = state.Guid + ":" + state.Link;
			}
			if (state.IsEnabled)
			{
				ObjectList values = (ObjectList)attributes.uk(name);
				if (values == null)
				{
					if (value == null)
					{
						return false;
					}
					values = new ObjectList();
				}
				if (value != null)
				{
					if (state.ItemIndex == -1)
					{
						values.Add((object)value);
					}
					else
					{
						// Writing at index n fills the gap with empty strings first, so the cap of
						// 4096 bounds how much one write can allocate.
						if (state.ItemIndex > 4096)
						{
							if (quiet)
							{
								return false;
							}
							throw new RSBException("rsb:item", "An attribute cannot hold more than 4096 values.");
						}
						// Example: 2 stored values and attr#5 give two "" fillers at positions 3
						// and 4, then position 5 is set.
						for (int i = values.GetCount(); i < state.ItemIndex; i++)
						{
							values.InsertAt("", values.GetCount());
						}
						values.ReplaceAt(value, state.ItemIndex - 1);
					}
					attributes.ue(name, values);
				}
				else
				{
					// Removing by index removes the attribute entirely once its last value is
					// gone; an index outside range does nothing.
					if (values.GetCount() >= state.ItemIndex && state.ItemIndex > 0)
					{
						values.RemoveAtIndex(state.ItemIndex - 1);
						if (values.GetCount() == 0)
						{
							attributes.ua(name);
						}
					}
				}
			}
			else
			{
				// An unindexed set replaces every existing value with a single one.
				if (value != null)
				{
					ObjectList values = new ObjectList();
					values.InsertAt(value, 0);
					attributes.ue(name, values);
				}
				else
				{
					attributes.ua(name);
				}
			}
			return true;
		}
		
		/// <summary>
		/// Sets the specified attribute name to the specified value.
		/// </summary>
		/// <param name="name">The attribute name.</param>
		/// <param name="value">The attribute value.</param>
		public virtual void ReplaceAttribute(string name, string value)
		{
			// The name is used as the key without parsing, so no prefix normalisation or case
			// handling is applied.
			if (value != null)
			{
				ObjectList values = new ObjectList();
				values.InsertAt(value, 0);
				attributes.ue(name, values);
			}
			else
			{
				attributes.ua(name);
			}
		}
		
		/// <summary>
		/// Adds the specified value to the specified attribute name.
		/// </summary>
		/// <param name="name">The attribute name.</param>
		/// <param name="value">The attribute value.</param>
		public virtual void AddAttribute(string name, string value)
		{
			if (value != null)
			{
				ObjectList values = (ObjectList)attributes.uk(name);
				if (values == null)
				{
					values = new ObjectList();
				}
				values.Add((object)value);
				attributes.ue(name, values);
			}
		}
		
		/// <summary>
		/// Sets an array of string as multiple values for the specified attribute.
		/// </summary>
		/// <param name="name">The attribute name.</param>
		/// <param name="values">The attribute values.</param>
		public virtual void SetValues(string name, ObjectList values)
		{
			if (values != null)
			{
				attributes.ue(name, values);
			}
			else
			{
				attributes.ua(name);
			}
		}
		
		/// <summary>
		/// Sets the ArrayList of RSBItem objects.
		/// </summary>
		/// <param name="items">The objects to set inside of this RSBItem.</param>
		public virtual void ReplaceChildren(ObjectList items)
		{
			children = items;
		}

		/// <summary>
		/// Gets the prefixes that are tried when an unqualified attribute name is looked up.
		/// </summary>
		/// <returns>An ArrayList of prefix strings.</returns>
		public ObjectList GetSearchPrefixes()
		{
			return searchPrefixes;
		}
		
		/// <summary>
		/// Sets the attribute map of this RSBItem.
		/// </summary>
		/// <param name="attributes">A map of attribute names to their values.</param>
		public void SetAttributes(DatePartMap attributes)
		{
			this.attributes = attributes;
		}
		
		/// <summary>
		/// Generate the string representation of the rsb item in the format of
		/// Name = Value
		/// for each of the attributes inside of the item.
		/// </summary>
		public override string ToString()
		{
			TextBuilder text = new TextBuilder();
			ObjectList names = FindNames("*");
			for (int i = 0; i < names.GetCount(); i++)
			{
				string name = (string)names.GetItem(i);
				text.uk(name).uk("=");
				// GetValues recurses, so a name found in a child prints that child's values; an
				// item whose GetValues returns null would fail here.
				ObjectList values = GetValues(name, true);
				for (int j = 0; j < values.GetCount(); j++)
				{
					string value = (string)values.GetItem(j);
					text.uk(value);
					if (j != values.GetCount() - 1)
					{
						text.uk(", ");
					}
				}
				text.uk(" \r\n");
			}
			return text.Nq();
		}
	}
}
