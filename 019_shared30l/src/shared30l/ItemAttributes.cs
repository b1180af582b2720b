/*
 * Holds a named item's attributes as lists of string values keyed by name, optionally qualified as
 * prefix:name, along with prefix-to-URI namespace bindings, a stack of default prefixes and a list
 * of child items that lookups can fall through to. The public accessors pass attribute names to
 * WebUtils.ParseAttributeName, and the resulting entry's Link, Description, Index and flags choose
 * plain, qualified, indexed or counting access. A per-instance visiting flag stops recursive walks
 * from re-entering a node that is already on the current path. ReadOnlyItemAttributes turns most
 * mutators into errors or no-ops and routes value reads through ReadAttr. HttpHeaderAttributes
 * answers ReadAttr from the current request's headers, and AboutAttributes answers it from a
 * lazily built table of installation details.
 */
using System;
using System.Security.Principal;
using System.Collections;
namespace shared30l{
	/// <summary>
	/// Values are kept per key as a StringList in attributes. The pattern-based collectors skip
	/// keys that begin with an underscore.
	/// </summary>
	internal class ItemAttributes{
		/// <summary>
		/// Returns null for a null source. Otherwise it returns a new anonymous item that has the
		/// source's namespaces passed through AddNamespace, so empty or unsanitizable prefixes are
		/// dropped, plus a new StringList built from each attribute's values. With deep set, the
		/// copy's child list receives the same child objects as the source, not copies of them.
		/// </summary>
		public static ItemAttributes CopyOf(ItemAttributes source, bool deep)
		{
			ItemAttributes copy;
			AttributeMap sourceNamespaces;
			AttributeEnumerator keys;
			string prefix, name;
			StringList values;
			int index;
			ItemAttributes child, result;
			if( source == null )
			{
				result = null;
			}
			else
			{
				copy = new ItemAttributes();
				sourceNamespaces = source.GetNamespaces();
				keys = sourceNamespaces.Keys();
				while( keys.HasMoreElements() )
				{
					prefix = (string)keys.NextElement();
					copy.AddNamespace( prefix, (string)sourceNamespaces.Get( prefix ) );
				}
				keys = source.attributes.Keys();
				while( keys.HasMoreElements() )
				{
					name = (string)keys.NextElement();
					values = new StringList( (ICollection)( StringList )source.attributes.Get( name ) );
					copy.SetValues( name, values );
				}
				if( deep )
				{
					for( index = 0; index < source.children.Size(); index++ )
					{
						child = (ItemAttributes)source.children.ElementAt( index );
						copy.children.Add( child );
					}
				}
				result = copy;
			}
			return result;
		}
		private AttributeMap attributes = new AttributeMap();
		private StringList children = new StringList();
		internal string Name = "";
		/// <summary>
		/// Stack of prefixes that GetValues uses to retry an unqualified name as prefix:name.
		/// PushPrefix and PopPrefixes maintain it.
		/// </summary>
		private AttributeCollection prefixes = new AttributeCollection();
		private NamespaceDeclaration declaration = new NamespaceDeclaration();
		/// <summary>
		/// Set while GetValues, GetValuesQualified or a collector is walking this node. A call that
		/// arrives while it is set returns null or adds nothing, which breaks cycles in the child
		/// graph.
		/// </summary>
		private bool visiting = false;
		private AttributeMap namespaces = new AttributeMap();
		public ItemAttributes(){
			// Default name for an item built without one.
			this.Name = "anonymous";
		}
		public ItemAttributes( string name){
			this.Name = name;
		}
		/// <summary>
		/// Parses the declaration and throws if no prefix comes out. It then binds that prefix to
		/// the parsed declaration value before setting the name.
		/// </summary>
		public ItemAttributes( string name, string namespaceDeclaration){
			this.declaration.ParseDeclaration( namespaceDeclaration );
			if( this.declaration.Prefix == null )
			{
				throw new MelmeTro.RSBException( "rsb:namespace_check", "The namespace specified '" + namespaceDeclaration + "' is not a valid namespace declaration" );
			}
			this.namespaces.Put( this.declaration.Prefix, this.declaration.Declaration );
			this.Name = name;
		}
		/// <summary>
		/// Ignores null or empty prefixes and URIs, and prefixes that SanitizeIdentifier turns into
		/// null. Otherwise it stores the sanitized prefix, replacing any URI already bound to it.
		/// </summary>
		public virtual void AddNamespace( string prefix, string uri){
			if( prefix != null && !prefix.Equals( "" ) && uri != null && !uri.Equals( "" ) && ( prefix = WebUtils.SanitizeIdentifier( prefix ) ) != null )
			{
				this.namespaces.Put( prefix, uri );
			}
		}
		/// <summary>
		/// Scans the children by reference identity and returns early if the given object is
		/// already present. Otherwise the object is appended, so this path never adds the same
		/// object twice.
		/// </summary>
		public virtual void RemoveChild( ItemAttributes child){
			int index = 0;
			while( index < this.children.Size() )
			{
				ItemAttributes existing = (ItemAttributes)this.children.Get( index );
				if( object.ReferenceEquals( existing, child ) )
				{
					return;
				}
				index++;
			}
			this.children.Add( child );
		}
		/// <summary>
		/// Normalizes the name to Description or Link:Description before appending, so names that
		/// parse the same share one value list. Counting or IsRequired name forms are rejected, as
		/// is a null value. For example, AppendAttr("x", "1") followed by AppendAttr("x", "2")
		/// leaves x holding two values.
		/// </summary>
		public virtual void AppendAttr( string name, string value){
			RegistryEntry entry = WebUtils.ParseAttributeName( name );
			if( entry == null )
			{
				throw new MelmeTro.RSBException( "rsb:item", "Invalid attribute name: '" + name + "'." );
			}
			if( entry.IsSelected || entry.IsRequired )
			{
				throw new MelmeTro.RSBException( "rsb:item", "Attribute '" + name + "' is a meta attribute used to find the number of values available. It cannot be set." );
			}
			if( value == null )
			{
				throw new MelmeTro.RSBException( "rsb:item", "The value must not be null if it is to be added to the attribute '" + name + "'." );
			}
			if( entry.Link == null )
			{
				name = entry.Description;
			}
			else
			{
				name = entry.Link + ":" + entry.Description;
			}
			StringList values = (StringList)this.attributes.Get( name );
			if( values == null )
			{
				values = new StringList();
			}
			values.Add( value );
			this.attributes.Put( name, values );
		}
		/// <summary>
		/// A null, "*" or "*:*" name drops every attribute of this node at once. Any other pattern
		/// is resolved through ListAttrNames on this node only, leaving children untouched, and
		/// each returned name is removed.
		/// </summary>
		public virtual void ClearAttr( string name){
			if( name == null || name.Equals( "*" ) || name.Equals( "*:*" ) )
			{
				this.attributes = new AttributeMap();
			}
			else
			{
				StringList names = this.ListAttrNames( name, false );
				for( int index = 0; index < names.Size(); index++ )
				{
					this.attributes.Remove( names.ElementAt( index ) );
				}
			}
		}
		public virtual void ClearChildren(){
			this.children.Clear();
		}
		/// <summary>
		/// Builds a detached item that holds this item's namespaces. For every name matching the
		/// pattern, it adds a new list built from GetValues for that name. With recurse, those
		/// values can come from the first child that has the name.
		/// </summary>
		public virtual ItemAttributes CreateView( string pattern, bool recurse){
			ItemAttributes view = new ItemAttributes();
			AttributeEnumerator keys = this.namespaces.Keys();
			while( keys.HasMoreElements() )
			{
				string prefix = (string)keys.NextElement();
				view.AddNamespace( prefix, (string)this.namespaces.Get( prefix ) );
			}
			StringList names = this.ListAttrNames( pattern, recurse );
			for( int index = 0; index < names.Size(); index++ )
			{
				string name = (string)names.ElementAt( index );
				view.SetValues( name, new StringList( (ICollection)this.GetValues( name, recurse ) ) );
			}
			ItemAttributes result = view;
			return result;
		}
		/// <summary>
		/// Adds to found each key of this node whose prefix is one of the prefixes bound to the URI
		/// here. Unprefixed keys never match. Prefixes are looked up per node, so a child matches
		/// through its own bindings.
		/// </summary>
		private void CollectPrefixedAttributes( string uri, AttributeMap found, bool recurse){
			if( !this.visiting )
			{
				StringList uriPrefixes = this.FindPrefixes( uri );
				this.visiting = true;
				if( uriPrefixes.Size() > 0 )
				{
					AttributeEnumerator keys = this.attributes.Keys();
					while( keys.HasMoreElements() )
					{
						int colon;
						string key = (string)keys.NextElement();
						// Keys beginning with an underscore are left out of pattern listings.
						if( key[0] == '_' )
						{
							continue;
						}
						string prefix = "";
						if( ( colon = key.IndexOf( ":" ) ) != -1 )
						{
							prefix = key.Substring( 0, colon );
						}
						else
						{
							continue;
						}
						for( int index = 0; index < uriPrefixes.Size(); index++ )
						{
							if( prefix.Equals( uriPrefixes.ElementAt( index ) ) == true )
							{
								found.Put( key, null );
							}
						}
					}
				}
				if( recurse )
				{
					for( int index = 0; index < this.children.Size(); index++ )
					{
						( (ItemAttributes)this.children.ElementAt( index ) ).CollectPrefixedAttributes( uri, found, recurse );
					}
				}
				this.visiting = false;
			}
		}
		/// <summary>
		/// Adds to found every key of this node, and of its children when recurse is set, that
		/// matches the parsed entry. The values in found are empty strings, because only the keys
		/// are used.
		/// </summary>
		public virtual void CollectAttributes( RegistryEntry entry, AttributeMap found, bool recurse){
			if( !this.visiting )
			{
				this.visiting = true;
				AttributeEnumerator keys = this.attributes.Keys();
				while( keys.HasMoreElements() )
				{
					int colon = 0;
					bool prefixMatches = false;
					bool nameMatches = false;
					string key = (string)keys.NextElement();
					if( key[0] == '_' )
					{
						continue;
					}
					string prefix = "";
					string localName = "";
					if( ( colon = key.IndexOf( ":" ) ) != -1 )
					{
						prefix = key.Substring( 0, colon );
						localName = key.Substring( colon + 1 );
					}
					else
					{
						localName = key;
					}
					// With a Link, the key's prefix must match it as a pattern. Without one, only
					// unprefixed keys match, unless ServerFeatures.IsModeEnabled(5) is true and
					// the description is "*", which lets any prefix through.
					if( entry.Link != null )
					{
						if( ( ErrorMatcher.Matches( prefix, entry.Link ) ) == true )
						{
							prefixMatches = true;
						}
					}
					else 
					{
						if( prefix.Equals( "" ) == true )
						{
							prefixMatches = true;
						}
						if( ServerFeatures.IsModeEnabled( 5 ) == true && entry.Description.Equals( "*" ) )
						{
							prefixMatches = true;
						}
					}
					// IsSelected entries compare the local name as a pattern; all other entries
					// need an exact match.
					if( entry.Description != null )
					{
						if( entry.IsSelected )
						{
							if( ( ErrorMatcher.Matches( localName, entry.Description ) ) == true )
							{
								nameMatches = true;
							}
						}
						else
						{
							if( entry.Description.Equals( localName ) == true )
							{
								nameMatches = true;
							}
						}
					}
					if( prefixMatches && nameMatches )
					{
						StringList values = (StringList)this.attributes.Get( key );
						// With IsRequired and no explicit index, each value becomes its own name.
						// For example, a key "a" holding three values adds "a#1", "a#2" and "a#3".
						if( entry.IsRequired && entry.Index == -1 )
						{
							for( int index = 0; index < values.Size(); index++ )
							{
								found.Put( key + "#" + ( index + 1 ), "" );
							}
						}
						else
						{
							found.Put( key, "" );
						}
					}
				}
				if( recurse )
				{
					for( int index = 0; index < this.children.Size(); index++ )
					{
						( (ItemAttributes)this.children.ElementAt( index ) ).CollectAttributes( entry, found, recurse );
					}
				}
				this.visiting = false;
			}
		}
		/// <summary>
		/// Merges the source into this item without clearing this item first. Namespaces go through
		/// AddNamespace. Each source attribute name replaces this item's list for that name with a
		/// new list built from the source's. With deep set, the source's child objects are appended
		/// after the existing children.
		/// </summary>
		public virtual void CopyFrom( ItemAttributes source, bool deep){
			if( source == null )
			{
				return;
			}
			AttributeMap sourceNamespaces = source.GetNamespaces();
			AttributeEnumerator keys = sourceNamespaces.Keys();
			while( keys.HasMoreElements() )
			{
				string prefix = (string)keys.NextElement();
				this.AddNamespace( prefix, (string)sourceNamespaces.Get( prefix ) );
			}
			keys = source.attributes.Keys();
			while( keys.HasMoreElements() )
			{
				string name = (string)keys.NextElement();
				StringList values = new StringList( (ICollection)( StringList )source.attributes.Get( name ) );
				this.SetValues( name, values );
			}
			if( deep )
			{
				for( int index = 0; index < source.children.Size(); index++ )
				{
					ItemAttributes child = (ItemAttributes)source.children.ElementAt( index );
					this.children.Add( child );
				}
			}
		}
		/// <summary>
		/// Returns every prefix of this node that is bound to exactly the given URI, in the map's
		/// key order. The list is empty when none match.
		/// </summary>
		private StringList FindPrefixes( string uri){
			StringList matches = new StringList();
			AttributeEnumerator keys = this.namespaces.Keys();
			while( keys.HasMoreElements() )
			{
				string prefix = (string)keys.NextElement();
				string namespaceUri = (string)this.namespaces.Get( prefix );
				if( namespaceUri.Equals( uri ) )
				{
					matches.Add( prefix );
				}
			}
			StringList result = matches;
			return result;
		}
		public string GetAttr( string name){
			string value = this.ReadAttr( name, true );
			return value;
		}
		/// <summary>
		/// Resolves a single string for the parsed name. IsSelected entries return the count of
		/// matching names as text, for example "3". Otherwise values come from GetValues on
		/// Description or Link:Description, or from GetValuesQualified by namespace URI when Link
		/// is set and IsHidden is true. An IsRequired entry without an index returns the value
		/// count; with Index n it returns the n-th value counting from 1, or null if there are
		/// fewer values. A plain name returns its only value, returns null when absent or empty,
		/// and throws when there are two or more values.
		/// </summary>
		public virtual string ReadAttr( string name, bool recurse){
			string value = null;
			StringList values = null;
			RegistryEntry entry = WebUtils.ParseAttributeName( name );
			if( entry == null )
			{
				return null;
			}
			if( entry.IsSelected )
			{
				// An IsSelected entry that is also IsHidden is refused.
				if( entry.IsHidden )
				{
					throw new MelmeTro.RSBException( "rsb:item", "Invalid attribute name: '" + name + "'." );
				}
				AttributeMap found = new AttributeMap();
				this.CollectAttributes( entry, found, recurse );
				value = "" + found.Size();
			}
			else
			{
				if( entry.Link == null )
				{
					values = this.GetValues( entry.Description, recurse );
				}
				else
				{
					if( entry.IsHidden )
					{
						values = this.GetValuesQualified( entry.Description, entry.Link, recurse );
					}
					else
					{
						values = this.GetValues( entry.Link + ":" + entry.Description, recurse );
					}
				}
				if( values != null )
				{
					if( entry.IsRequired )
					{
						if( entry.Index == -1 )
						{
							value = "" + values.Size();
						}
						else
						{
							if( values.Size() >= entry.Index )
							{
								value = (string)values.ElementAt( entry.Index - 1 );
							}
						}
					}
					else
					{
						if( values.Size() > 1 )
						{
							throw new MelmeTro.RSBException( "rsb:item", "More than one value is available for the attribute '" + name + "'. Please be explicit by using a name of the form attrname#1." );
						}
						if( values.Size() == 1 )
						{
							value = (string)values.ElementAt( 0 );
						}
					}
				}
			}
			return value;
		}
		/// <summary>
		/// Returns the value at a 1-based position, or null when the attribute is missing or has
		/// fewer values. Position 0 throws, as do counting and IsRequired name forms. For values
		/// [x, y], position 2 returns y and position 3 returns null.
		/// </summary>
		public virtual string ReadAttrAt( string name, bool recurse, int position){
			string value = null;
			StringList values = null;
			RegistryEntry entry = WebUtils.ParseAttributeName( name );
			if( entry == null || entry.IsRequired || entry.IsSelected )
			{
				throw new MelmeTro.RSBException( "rsb:item", "Invalid attribute name: '" + name + "'." );
			}
			if( position == 0 )
			{
				throw new MelmeTro.RSBException( "rsb:item", "Attribute value index cannot be 0. Attribute value index start from 1." );
			}
			if( entry.Link == null )
			{
				values = this.GetValues( entry.Description, recurse );
			}
			else
			{
				if( entry.IsHidden )
				{
					values = this.GetValuesQualified( entry.Description, entry.Link, recurse );
				}
				else
				{
					values = this.GetValues(  entry.Link + ":" + entry.Description, recurse );
				}
			}
			if( values != null && values.Size() >= position )
			{
				value = (string)values.ElementAt( position - 1 );
			}
			string result = value;
			return result;
		}
		public string GetAttrAt( string name, int position){
			string value = this.ReadAttrAt( name, true, position );
			return value;
		}
		public int CountAttr( string name){
			int count = this.CountAttrValues( name, true );
			return count;
		}
		/// <summary>
		/// Counts values for the parsed name using the same lookup as ReadAttr. An IsRequired entry
		/// with Index 2 on [x, y] counts 1, and with Index 3 counts 0. Any other form returns the
		/// list size, or 0 when the name is absent. IsSelected names throw.
		/// </summary>
		public virtual int CountAttrValues( string name, bool recurse){
			int count = 0;
			StringList values = null;
			RegistryEntry entry = WebUtils.ParseAttributeName( name );
			if( entry == null || entry.IsSelected )
			{
				throw new MelmeTro.RSBException( "rsb:item", "Invalid attribute name: '" + name + "'." );
			}
			if( entry.Link == null )
			{
				values = this.GetValues( entry.Description, recurse );
			}
			else
			{
				if( entry.IsHidden )
				{
					values = GetValuesQualified( entry.Description, entry.Link, recurse );
				}
				else
				{
					values = this.GetValues( entry.Link + ":" + entry.Description, recurse );
				}
			}
			if( values != null )
			{
				if( entry.IsRequired && entry.Index != -1 )
				{
					if( values.Size() >= entry.Index )
					{
						count = 1;
					}
				}
				else
				{
					count = values.Size();
				}
			}
			int result = count;
			return result;
		}
		/// <summary>
		/// Looks up the exact name first. If that fails and the name is unqualified, it tries
		/// prefix:name for each entry of prefixes in index order. With recurse, it then asks each
		/// child in order. The first non-null list wins, so a parent's value hides a child's.
		/// </summary>
		public virtual StringList GetValues( string name, bool recurse){
			StringList values = null;
			if( !this.visiting )
			{
				this.visiting = true;
				values = (StringList)this.attributes.Get( name );
				if( values == null && name.IndexOf( ":" ) == -1 )
				{
					int index;
					for( index = 0; index < this.prefixes.Size(); index++ )
					{
						string prefix = (string)this.prefixes.Get( index );
						values = (StringList)this.attributes.Get( prefix + ":" + name );
						if( values != null )
						{
							break;
						}
					}
				}
				if( values == null && recurse )
				{
					int childIndex;
					for( childIndex = 0; childIndex < this.children.Size(); childIndex++ )
					{
						ItemAttributes child = (ItemAttributes)this.children.ElementAt( childIndex );
						values = child.GetValues( name, recurse );
						if( values != null )
						{
							break;
						}
					}
				}
				this.visiting = false;
			}
			StringList result = values;
			return result;
		}
		/// <summary>
		/// Looks up name under each prefix this node binds to the URI and takes the first hit. It
		/// then falls back to the children, each of which checks against its own namespace
		/// bindings.
		/// </summary>
		public virtual StringList GetValuesQualified( string name, string uri, bool recurse){
			StringList values = null;
			if( !this.visiting )
			{
				this.visiting = true;
				StringList uriPrefixes = this.FindPrefixes( uri );
				int index;
				for( index = 0; index < uriPrefixes.Size(); index++ )
				{
					string prefix = (string)uriPrefixes.ElementAt( index );
					values = (StringList)this.attributes.Get( prefix + ":" + name );
					if( values != null )
					{
						break;
					}
				}
				if( values == null && recurse )
				{
					int childIndex;
					for( childIndex = 0; childIndex < this.children.Size(); childIndex++ )
					{
						ItemAttributes child = (ItemAttributes)this.children.ElementAt( childIndex );
						values = child.GetValuesQualified( name, uri, recurse );
						if( values != null )
						{
							break;
						}
					}
				}
				this.visiting = false;
			}
			StringList result = values;
			return result;
		}
		/// <summary>
		/// Returns the first value from GetValues, or null when there is none.
		/// </summary>
		public virtual string GetFirstValue( string name, bool recurse){
			StringList values = this.GetValues( name, recurse );
			string value;
			if( values != null && values.Size() >= 1 )
			{
				value = (string)values.ElementAt( 0 );
			}
			else
			{
				value = null;
			}
			return value;
		}
		public virtual StringList GetChildren(){
			StringList result = this.children;
			return result;
		}
		/// <summary>
		/// Sanitizes the prefix the same way AddNamespace does, so the lookup uses the stored key.
		/// A prefix that cannot be sanitized yields null.
		/// </summary>
		public virtual string GetNamespaceUri( string prefix){
			string sanitized = null;
			string uri;
			if( ( sanitized = WebUtils.SanitizeIdentifier( prefix ) ) == null )
			{
				uri = null;
			}
			else
			{
				uri = (string)this.namespaces.Get( sanitized );
			}
			return uri;
		}
		public virtual AttributeMap GetNamespaces(){
			AttributeMap result = this.namespaces;
			return result;
		}
		public StringList ListNames( string pattern){
			StringList names = this.ListAttrNames( pattern, true );
			return names;
		}
		/// <summary>
		/// A null pattern means every name. A pattern starting with '@' treats the rest as a
		/// namespace URI and lists names whose prefix is bound to it. Any other pattern is parsed
		/// and matched by CollectAttributes, and an unparseable one gives an empty list. The result
		/// holds the keys of found in the map's enumeration order.
		/// </summary>
		public virtual StringList ListAttrNames( string pattern, bool recurse){
			AttributeMap found;
			RegistryEntry entry;
			StringList names;
			AttributeEnumerator keys;
			if( pattern == null )
			{
				pattern = "*:*";
			}
			found = new AttributeMap();
			if( pattern[0] == '@' )
			{
				this.CollectPrefixedAttributes( pattern.Substring( 1 ), found, recurse );
			}
			else
			{
				entry = WebUtils.ParseAttributeName( pattern );
				if( entry == null )
				{
					return new StringList();
				}
				this.CollectAttributes( entry, found, recurse );
			}
			names = new StringList();
			keys = found.Keys();
			while( keys.HasMoreElements() )
			{
				names.Add( keys.NextElement() );
			}
			return names;
		}
		/// <summary>
		/// Each PushPrefix needs a matching pop. Otherwise later unqualified GetValues lookups keep
		/// trying the pushed prefix.
		/// </summary>
		public virtual void PopPrefixes( int count){
			for( int index = 0; index < count; index ++ )
			{
				this.prefixes.Pop();
			}
		}
		public virtual void PushPrefix( string prefix){
			this.prefixes.Push( prefix );
		}
		/// <summary>
		/// Removes the binding only when the sanitized prefix is currently bound to exactly this
		/// URI. Null or empty arguments do nothing.
		/// </summary>
		public virtual void RemoveNamespace( string prefix, string uri){
			if( prefix != null && !prefix.Equals( "" ) && uri != null && !uri.Equals( "" ) && ( prefix = WebUtils.SanitizeIdentifier( prefix ) ) != null )
			{
				string existing = (string)this.namespaces.Get( prefix );
				if( existing != null && existing.Equals( uri ) )
				{
					this.namespaces.Remove( prefix );
				}
			}
		}
		/// <summary>
		/// Writes through the parsed name, which is stored under Description or Link:Description.
		/// IsSelected names throw. A null value for a missing attribute returns without creating
		/// it.
		/// </summary>
		public virtual void SetAttr( string name, string value){
			RegistryEntry entry = WebUtils.ParseAttributeName( name );
			if( entry == null )
			{
				throw new MelmeTro.RSBException( "rsb:item", "Invalid attribute name: '" + name + "'." );
			}
			if( entry.IsSelected )
			{
				throw new MelmeTro.RSBException( "rsb:item", "Attribute '" + name + "' is a meta attribute used to find the number of values available. It cannot be set." );
			}
			if( entry.Link == null )
			{
				name = entry.Description;
			}
			else
			{
				name = entry.Link + ":" + entry.Description;
			}
			StringList values = (StringList)this.attributes.Get( name );
			if( values == null )
			{
				if( value != null )
				{
					values = new StringList();
				}
				else
				{
					return;
				}
			}
			// An IsRequired write with an index pads the list with empty strings up to the index
			// and then overwrites that 1-based slot. For example, [a] with Index 3 becomes [a, "",
			// ""] and then [a, "", v]. Indexes above 1024 throw. Without an index, the value is
			// appended.
			if( entry.IsRequired )
			{
				if( value != null )
				{
					if( entry.Index == -1 )
					{
						values.Add( value );
					}
					else 
					{
						if( entry.Index > 1024 )
						{
							throw new MelmeTro.RSBException( "rsb:item", "An attribute cannot hold more than 1024 values." );
						}
						for( int index = values.Size(); index < entry.Index; index++ )
						{
							values.InsertElementAt( "", values.Size() );
						}
						values.SetElementAt( value, entry.Index - 1 );
					}
					this.attributes.Put( name, values );
				}
				else
				{
					// A null value removes the slot at the index, shifting later values down, and
					// drops the attribute once its list is empty. An index of 0 or less, or one
					// past the end, does nothing.
					if( values.Size() >= entry.Index && entry.Index > 0 )
					{
						values.RemoveElementAt( entry.Index - 1 );
						if( values.Size() == 0 )
						{
							this.attributes.Remove( name );
						}
					}
				}
			}
			else
			{
				// A plain write replaces all values with the single new one; a null value removes
				// the attribute.
				if( value != null )
				{
					if( values.Size() > 0 )
					{
						values = new StringList();
					}
					values.InsertElementAt( value, 0 );
					this.attributes.Put( name, values );
				}
				else
				{
					this.attributes.Remove( name );
				}
			}
		}
		/// <summary>
		/// Unlike SetAttr, this method, AddValue and SetValues use the key exactly as given, with
		/// no name parsing or prefix normalization.
		/// </summary>
		public virtual void SetValue( string name, string value){
			if( value != null )
			{
				StringList values = new StringList();
				values.InsertElementAt( value, 0 );
				this.attributes.Put( name, values );
			}
			else
			{
				this.attributes.Remove( name );
			}
		}
		/// <summary>
		/// Appends to the list for the raw key, creating the list on first use. A null value is
		/// ignored.
		/// </summary>
		public virtual void AddValue( string name, string value){
			if( value != null )
			{
				StringList values = (StringList)this.attributes.Get( name );
				if( values == null )
				{
					values = new StringList();
				}
				values.Add( value );
				this.attributes.Put( name, values );
			}
		}
		/// <summary>
		/// A null list removes the key.
		/// </summary>
		public virtual void SetValues( string name, StringList values){
			if( values != null )
			{
				this.attributes.Put( name, values );
			}
			else
			{
				this.attributes.Remove( name );
			}
		}
		/// <summary>
		/// Replaces the child list with the list passed in.
		/// </summary>
		public virtual void SetChildren( StringList list){
			this.children = list;
		}
	}
	/// <summary>
	/// Reads go through ReadAttr, which throws here and is answered by subclasses. Most mutators
	/// throw or do nothing.
	/// </summary>
	internal class ReadOnlyItemAttributes : ItemAttributes{
		public override void PushPrefix( string prefix){
		}
		public override void PopPrefixes( int count){
		}
		public override void CopyFrom( ItemAttributes source, bool deep){
			throw new MelmeTro.RSBException( "rsb:item", "CopyFrom operation is not supported by " + this.ItemName );
		}
		/// <summary>
		/// Only position 1 exists and maps to ReadAttr; any other position throws.
		/// </summary>
		public override string ReadAttrAt( string name, bool recurse, int position){
			string value;
			if( position == 1 )
			{
				value = this.ReadAttr( name, recurse );
			}
			else
			{
				throw new MelmeTro.RSBException( "rsb:item", "Invalid index, there is only a single value for the attribute " + name + " in item " + this.ItemName );
			}
			return value;
		}
		/// <summary>
		/// Counts 1 when ReadAttr yields a value and 0 otherwise. Exceptions from ReadAttr
		/// propagate.
		/// </summary>
		public override int CountAttrValues( string name, bool recurse){
			int count = 1;
			int result;
			if( this.ReadAttr( name, recurse ) == null )
			{
				count = 0;
			}
			result = count;
			return result;
		}
		public override string ReadAttr( string name, bool recurse){
			throw new MelmeTro.RSBException( "rsb:item", "getAttr operation is not supported by " + this.ItemName );
		}
		/// <summary>
		/// Wraps ReadAttr's value in a one-element list. A null value, or any exception from
		/// ReadAttr, gives null instead. This lets the inherited GetFirstValue return the single
		/// value.
		/// </summary>
		public override StringList GetValues( string name, bool recurse){
			StringList values = new StringList();
			string value = null;
			try
			{
				value = this.ReadAttr( name, recurse );
			}
			catch( Exception )
			{
			}
			StringList result;
			if( value != null )
			{
				values.Add( value );
			}
			else
			{
				values = null;
			}
			result = values;
			return result;
		}
		/// <summary>
		/// Writes only the first value, through SetAttr. A null or empty list does nothing, and
		/// exceptions from SetAttr are discarded.
		/// </summary>
		public override void SetValues( string name, StringList values){
			if( values != null && values.Size() > 0 )
			{
				try
				{
					this.SetAttr( name, (string)values.ElementAt( 0 ) );
				}
				catch( Exception )
				{
				}
			}
		}
		/// <summary>
		/// Forwards to SetAttr and discards any exception, so on this class itself the call has no
		/// effect.
		/// </summary>
		public override void SetValue( string name, string value){
			try
			{
				this.SetAttr( name, value );
			}
			catch( Exception )
			{
			}
		}
		/// <summary>
		/// Lists no names, so pattern-driven operations see nothing unless a subclass overrides
		/// this.
		/// </summary>
		public override StringList ListAttrNames( string pattern, bool recurse){
			StringList names = new StringList();
			StringList result = names;
			return result;
		}
		public override void AddNamespace( string prefix, string uri){
			throw new MelmeTro.RSBException( "rsb:item", "addNamespace operation is not supported by " + this.ItemName );
		}
		public override void RemoveNamespace( string prefix, string uri){
		}
		public override void SetAttr( string name, string value){
			throw new MelmeTro.RSBException( "rsb:item", "setAttr operation is not supported by " + this.ItemName );
		}
		public override void AppendAttr( string name, string value){
			throw new MelmeTro.RSBException( "rsb:item", "AppendAttr operation is not supported by " + this.ItemName );
		}
		public override string GetNamespaceUri( string prefix){
			string uri = null;
			return uri;
		}
		public override void ClearAttr( string name){
			throw new MelmeTro.RSBException( "rsb:item", "ClearAttr operation is not supported by " + this.ItemName );
		}
		/// <summary>
		/// Returns a new empty map on each call, so CopyOf or CopyFrom taking this item as the
		/// source copies no namespaces.
		/// </summary>
		public override AttributeMap GetNamespaces(){
			AttributeMap result = new AttributeMap();
			return result;
		}
		/// <summary>
		/// Name used in this class's exception messages.
		/// </summary>
		public string ItemName = "_dyntemp";
		public ReadOnlyItemAttributes(){
		}
	}
	/// <summary>
	/// Exposes the current request's HTTP headers as single-valued attributes.
	/// </summary>
	internal sealed class HttpHeaderAttributes : ReadOnlyItemAttributes{
		private QuerySession session = null;
		private IFeedNode node = null;
		public string Pattern = "*";
		public static string HttpHeadersName = "_httpheaders";
		/// <summary>
		/// Obtains a request context at construction. If the context is null, reads return null and
		/// listings are empty.
		/// </summary>
		public HttpHeaderAttributes( QuerySession session){
			this.session = session;
			this.ItemName = HttpHeadersName;
			this.node = RequestContextFactory.CreateRequestContext();
		}
		/// <summary>
		/// Returns a fresh instance for the same session whose Pattern further filters the names it
		/// lists. The new instance obtains its own request context.
		/// </summary>
		public override ItemAttributes CreateView( string pattern, bool recurse){
			HttpHeaderAttributes view = new HttpHeaderAttributes( this.session );
			view.Pattern = pattern;
			ItemAttributes result = view;
			return result;
		}
		public override string ReadAttr( string name, bool recurse){
			string value;
			if( this.node != null )
			{
				value = this.node.GetChannel().GetHeader( name );
			}
			else
			{
				value = null;
			}
			return value;
		}
		/// <summary>
		/// Keeps only header names that match both the given pattern, with null meaning "*", and
		/// this view's Pattern.
		/// </summary>
		public override StringList ListAttrNames( string pattern, bool recurse){
			StringList names;
			if( pattern == null )
			{
				pattern = "*";
			}
			names = new StringList();
			if( this.node != null )
			{
				string[] headers;
				headers = this.node.GetChannel().GetHeaderNames();
				for( int index = 0; index < headers.Length; index++ )
				{
					string header = headers[index];
					if( ErrorMatcher.Matches( header, pattern ) && ErrorMatcher.Matches( header, this.Pattern ) )
					{
						names.Add( header );
					}
				}
			}
			StringList result = names;
			return result;
		}
		/// <summary>
		/// Passes name through EncodedSettingsSequence.TransformText with the given arguments and
		/// compares the result with "content-type". When they are equal, it also records the value
		/// as the session's content type. The header is then set on the context metadata if a
		/// context exists.
		/// </summary>
		public override void SetAttr( string name, string value){
			if( EncodedSettingsSequence.TransformText( name, 430, 474 ).Equals( "content-type" ) )
			{
				this.session.settings.ContentType = value;
			}
			if( this.node != null )
			{
				this.node.GetMetadata().SetHeader( name, value );
			}
		}
	}
	/// <summary>
	/// Exposes details of the running installation as read-only attributes: node id, serial number,
	/// app root, and the engine's version, product and environment values.
	/// </summary>
	internal sealed class AboutAttributes : ReadOnlyItemAttributes{
		private QuerySession session = null;
		public string Pattern = "*";
		private AttributeMap values = null;
		public static string AboutName = "_about";
		/// <summary>
		/// Builds the table on first read or listing, and the values stay cached for this instance.
		/// </summary>
		private void LoadValues(){
			this.values = new AttributeMap();
			this.values.Put( "nodeid", CryptoBase.GetNodeId() );
			this.values.Put( "sno", this.session.settings.SerialNumber );
			this.values.Put( "approot", this.session.settings.AppRoot );
			this.values.Put( "version", MelmeTro.RSBEngine.GetAbout().Get( "ABOUT_VERSION" ) );
			this.values.Put( "product", MelmeTro.RSBEngine.GetAbout().Get( "ABOUT_PRODUCT" ) );
			this.values.Put( "env", MelmeTro.RSBEngine.GetAbout().Get( "ABOUT_ENV" ) );
		}
		public AboutAttributes( QuerySession session){
			this.ItemName = AboutName;
			this.session = session;
		}
		/// <summary>
		/// A new view starts with no cached table, so it reloads on first use.
		/// </summary>
		public override ItemAttributes CreateView( string pattern, bool recurse){
			AboutAttributes view = new AboutAttributes( this.session );
			view.Pattern = pattern;
			ItemAttributes result = view;
			return result;
		}
		public override string ReadAttr( string name, bool recurse){
			string value;
			if( this.values == null )
			{
				this.LoadValues();
			}
			value = (string)this.values.Get( name );
			return value;
		}
		public override StringList ListAttrNames( string pattern, bool recurse){
			StringList names;
			if( this.values == null )
			{
				this.LoadValues();
			}
			if( pattern == null )
			{
				pattern = "*";
			}
			names = new StringList();
			AttributeEnumerator keys = this.values.Keys();
			while( keys.HasMoreElements() )
			{
				string key = (string)keys.NextElement();
				if( ErrorMatcher.Matches( key, pattern ) && ErrorMatcher.Matches( key, this.Pattern ) )
				{
					names.Add( key );
				}
			}
			StringList result = names;
			return result;
		}
		/// <summary>
		/// Writes are silently ignored.
		/// </summary>
		public override void SetAttr( string name, string value){
		}
	}
}
