/*
 * Keeps a process-wide static registry of named entries, each holding the attributes an item had
 * at registration and optional child items. Names are unique, compared case-insensitively. Lookups
 * find an entry by name and read an encoded attribute key. ResolveAttributeValue parses a
 * semicolon-separated key=value list stored under a key joined from a name and "otherattrs".
 * BuildItemTable and BuildItemMap merge item columns and those extra attributes into one table.
 * ExpandTemplate reads ';'-separated template alternatives from the registry and fills
 * placeholders from the caller's segments.
 */
using System;
using System.Collections;
using MelmeTro;
namespace QuadeRix {
	internal class ItemAttributes {
		/// <summary>
		/// Shared by every caller. Entries are only ever appended, and lookups scan it in insertion
		/// order.
		/// </summary>
		static TypedList<ItemAttributes.RegistryEntry> registry=new TypedList<ItemAttributes.RegistryEntry>();
		static readonly object registryLock=new object();
		ItemAttributes(){
		}
		public static void RegisterItem(RSBItem item,string name){
			ItemAttributes.RegisterItemWithDetails(item,name,null);
		}
		public static void RegisterItemWithDetails(RSBItem item,string name,RSBItem[] children){
			// The first registration of a name wins: a later call with the same name in any letter
			// case returns without changing the stored entry.
			lock(registryLock){
				foreach(ItemAttributes.RegistryEntry entry in registry){
					if(FileUtils.EqualsIgnoreCase(entry.Name,name)){
						return;
					}
				}
				// Attribute values are read once here, so the entry keeps them as they were when
				// the item was registered.
				ObjectTable attributes=new ObjectTable();
				for(int i=0;i<item.ListAttrs().Length;i++){
					string attr=item.ListAttrs()[i];
					attributes.Set(attr,item.GetAttr(attr));
				}
				registry.Add(new ItemAttributes.RegistryEntry(name,attributes,children));
			}
		}
		/// <summary>
		/// Returns "" when no entry with this name holds the encoded attribute key.
		/// </summary>
		public static string GetItemAttribute(string name,string attr){
			for(int i=0;i<registry.CountItems();i++){
				ItemAttributes.RegistryEntry entry=(ItemAttributes.RegistryEntry)registry.PeekAt(i);
				if(FileUtils.EqualsIgnoreCase(entry.Name,name)){
					if(entry.Attributes.ContainsKey(TransferEventsBase.EncodeValue<string>(attr,(char)271,276))){
						return (string)entry.Attributes.Get(TransferEventsBase.EncodeValue<string>(attr,(char)381,358));
					}
				}
			}
			return "";
		}
		public static bool ContainsString(string[] values,string value){
			for(int i=0;i<values.Length;i++){
				if(FileUtils.EqualsIgnoreCase(values[i],value)){
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Only RSBException is swallowed and turned into ""; any other exception from GetAttr
		/// still propagates.
		/// </summary>
		public static string GetAttributeOrEmpty(string attr,RSBItem item){
			string value="";
			try {
				value=item.GetAttr(attr);
			}
			catch(RSBException) {
			}
			return value;
		}
		public static string FindAttributeValue(string name,string attr,string itemName){
			return ItemAttributes.ResolveAttributeValue(name,attr,null,itemName,null);
		}
		public static string ResolveAttribute(string name,string attr,RSBContext context,string itemName){
			return ItemAttributes.ResolveAttributeValue(name,attr,context,itemName,null);
		}
		/// <summary>
		/// Example: if the stored list is "width=10;label", then attr "WIDTH" gives "10", "label"
		/// gives "" and "height" gives "". If the stored list is empty and an item is given, the
		/// item's own attribute is returned instead. An RSBException raised during either read
		/// yields "".
		/// </summary>
		public static string ResolveAttributeValue(string name,string attr,RSBContext context,string itemName,RSBItem item){
			string otherAttrs="";
			try {
				otherAttrs=ItemAttributes.GetItemAttribute(itemName,PathAndCryptoSupport.JoinPaths<string,string>(name,"otherattrs",1004,971));
				if(FileUtils.IsNullOrEmpty(otherAttrs)&&item!=null) {
					return item.GetAttr(attr);
				}
			}
			catch(RSBException) {
				return "";
			}
			string[] pairs=FileUtils.SplitByString(otherAttrs,";");
			for(int i=0;i<pairs.Length;i++) {
				string pair=pairs[i];
				// A pair with no '=' has one part, so a match on it yields "".
				string[] parts=pair.Split(new char[] { '=' },2);
				if(FileUtils.EqualsIgnoreCase(attr,parts[0])) {
					return parts.Length>1?parts[1]:"";
				}
			}
			return "";
		}
		/// <summary>
		/// Returns the children of the matching entry. That is null when no name matches, and also
		/// when the entry was added through RegisterItem.
		/// </summary>
		public static RSBItem[] GetItemsByName(string name){
			foreach(ItemAttributes.RegistryEntry entry in registry) {
				if(FileUtils.EqualsIgnoreCase(name,entry.Name)) {
					return entry.Children;
				}
			}
			return null;
		}
		/// <summary>
		/// With a null context the table comes back empty. Any exception in the item loop is
		/// swallowed, so the items handled before the failure stay in the table and the otherattrs
		/// pass still runs.
		/// </summary>
		public static ObjectTable BuildItemTable(string attr,RSBContext context,RSBItem[] items,bool byColumn){
			ObjectTable table=new ObjectTable();
			if(context!=null) {
				try {
					for(int i=0;i<items.Length;i++) {
						RSBItem item=items[i];
						string column=item.GetAttr("columnname");
						string value="";
						if(!FileUtils.IsNullOrEmpty(item.GetAttr(attr))) {
							value=item.GetAttr(attr);
						}
						if(byColumn) {
							table.Set(column,TransferEventsBase.EncodeValue<string>(value,(char)716,727));
						} else {
							table.Set(TransferEventsBase.EncodeValue<string>(value,(char)303,308),column);
						}
					}
				}
				catch(Exception) {
				}
				string[] names=context.GetInputItem().ListAttrs("*otherattrs");
				for(int i=0;i<names.Length;i++) {
					string name=names[i];
					// The prefix is the text before "otherattrs", so an attribute named
					// "addrotherattrs" gives the prefix "addr".
					string prefix=TextCodec.Substring(name,0,name.IndexOf("otherattrs"));
					if(byColumn) {
						table.Set(prefix,ItemAttributes.ResolveAttribute(prefix,attr,context,null));
					}
					table.Set(ItemAttributes.ResolveAttribute(prefix,attr,context,null),prefix);
				}
			}
			return table;
		}
		/// <summary>
		/// Unlike BuildItemTable, this needs no context. The extra prefixes come from the
		/// registered entry called name, and each is resolved through FindAttributeValue against
		/// that entry.
		/// </summary>
		public static ObjectTable BuildItemMap(string name,string attr,ListWrapper<RSBItem> items,bool byColumn){
			ObjectTable table=new ObjectTable();
			try {
				ListWrapperEnumerator<RSBItem> enumerator=items.GetTypedEnumerator();
				try {
					while(enumerator.MoveNext()) {
						RSBItem item=enumerator.Current as RSBItem;
						string column=item.GetAttr("columnname");
						string value="";
						if(!FileUtils.IsNullOrEmpty(item.GetAttr(attr))) {
							value=item.GetAttr(attr);
						}
						if(byColumn) {
							table.Set(column,TransferEventsBase.EncodeValue<string>(value,(char)523,528));
						} else {
							table.Set(TransferEventsBase.EncodeValue<string>(value,(char)523,528),column);
						}
					}
				} finally {
					// Disposes the enumerator when it supports IDisposable, as a foreach would,
					// even when the loop throws.
					IDisposable disposable=enumerator as IDisposable;
					if(disposable!=null) {
						disposable.Dispose();
					}
				}
			}
			catch(Exception) {
			}
			foreach(ItemAttributes.RegistryEntry entry in registry) {
				if(FileUtils.EqualsIgnoreCase(entry.Name,name)) {
					foreach(DictionaryEntry pair in entry.Attributes) {
						string key=(string)pair.Key;
						// EndsWith here is case-sensitive, while names elsewhere are compared
						// ignoring case.
						if(key.EndsWith("otherattrs")) {
							string prefix=TextCodec.Substring(key,0,key.IndexOf("otherattrs"));
							if(byColumn) {
								table.Set(prefix,ItemAttributes.FindAttributeValue(prefix,attr,name));
							} else {
								table.Set(ItemAttributes.FindAttributeValue(prefix,attr,name),prefix);
							}
						}
					}
				}
			}
			return table;
		}
		public static string ResolveTablePath(string name,string column,ListWrapper<ItemAttributes.TemplateSegment> segments,string rootPath){
			return ItemAttributes.ExpandTemplate(name,column,segments,rootPath,"TablePath",";",true);
		}
		public static string ExpandTemplateWithSeparator(string name,string column,ListWrapper<ItemAttributes.TemplateSegment> segments,string rootPath,string kind,string separator){
			return ItemAttributes.ExpandTemplate(name,column,segments,rootPath,kind,separator,true);
		}
		public static string ExpandTemplateWithFlag(string name,string column,ListWrapper<ItemAttributes.TemplateSegment> segments,string rootPath,string kind,bool usePrefix){
			return ItemAttributes.ExpandTemplate(name,column,segments,rootPath,kind,";",usePrefix);
		}
		public static string ExpandTemplateDefault(string name,string column,ListWrapper<ItemAttributes.TemplateSegment> segments,string rootPath,string kind){
			return ItemAttributes.ExpandTemplate(name,column,segments,rootPath,kind,";",true);
		}
		/// <summary>
		/// On success the segments that were substituted stay removed from the caller's list. On
		/// failure every used segment is added back, at the end of the list.
		/// </summary>
		public static string ExpandTemplate(string name,string column,ListWrapper<ItemAttributes.TemplateSegment> segments,string rootPath,string kind,string separator,bool usePrefix){
			string result="";
			string template=ItemAttributes.GetItemAttribute(name,PathAndCryptoSupport.JoinPaths<string,string>(TransferEventsBase.EncodeValue<string>(kind,(char)854,845),TransferEventsBase.EncodeValue<string>(column,(char)311,300),68,99));
			string[] parts=FileUtils.SplitByString(template,separator);
			// Reorders the alternatives so that the ones with more '{' come first. Example:
			// alternatives with 1, 0 and 2 braces are tried in the order 2, 1, 0. Alternatives
			// with equal counts may change order among themselves.
			for(int t=0;t<parts.Length;t++) {
				for(int u=t+1;u<parts.Length;u++) {
					int firstCount=0;
					int secondCount=0;
					for(int c=0;c<parts[t].Length;c++) {
						if(parts[t][c]=='{') {
							firstCount++;
						}
					}
					for(int c=0;c<parts[u].Length;c++) {
						if(parts[u][c]=='{') {
							secondCount++;
						}
					}
					if(secondCount>firstCount) {
						string swap=parts[t];
						parts[t]=parts[u];
						parts[u]=swap;
					}
				}
			}
			// Each alternative starts from its raw text. The first one left with no '{' and no '}'
			// ends the search.
			for(int t=0;t<parts.Length;t++) {
				ListWrapper<ItemAttributes.TemplateSegment> used=new ListWrapper<ItemAttributes.TemplateSegment>();
				result=parts[t];
				int index=0;
				// index is not advanced after a replacement: the matched segment is taken out, so
				// the same index then holds the next segment.
				while(index<segments.GetItemCount()) {
					ItemAttributes.TemplateSegment segment=segments.GetAt(index);
					// usePrefix chooses whether a segment's Prefix or its Key names the
					// placeholder.
					string key=usePrefix?segment.Prefix:segment.Key;
					string placeholder="{"+TransferEventsBase.EncodeValue<string>(key,(char)575,548)+"}";
					if(result.Contains(placeholder)) {
						result=result.Replace(placeholder,segment.Value);
						used.Add(segment);
						segments.Remove(segment);
					} else {
						index++;
					}
				}
				if(result.IndexOf('{')==-1&&result.IndexOf('}')==-1) {
					break;
				}
				// Returns the segments taken by a failed alternative so that the next alternative
				// can use them too.
				ListWrapperEnumerator<ItemAttributes.TemplateSegment> enumerator=used.GetTypedEnumerator();
				try {
					while(enumerator.MoveNext()) {
						segments.Add(enumerator.Current as ItemAttributes.TemplateSegment);
					}
				} finally {
					IDisposable disposable=enumerator as IDisposable;
					if(disposable!=null) {
						disposable.Dispose();
					}
				}
			}
			// Needs only one kind of brace to be absent. When no alternative completed, the last
			// one tried is checked here; it gives "" only if it still has both '{' and '}'.
			if(result.IndexOf('{')==-1||result.IndexOf('}')==-1) {
				return rootPath+result;
			}
			return "";
		}
		/// <summary>
		/// Copies first's items and then second's. Position starts at -1 and is incremented before
		/// each write, so with lengths 2 and 3 the second array begins at index 2 of the 5 slots.
		/// </summary>
		public static RSBItem[] ConcatItems(RSBItem[] first,RSBItem[] second){
			RSBItem[] combined=new RSBItem[second.Length+first.Length];
			int position=-1;
			for(int n=0;n<first.Length;n++) {
				position++;
				combined[position]=first[n];
			}
			for(int n=0;n<second.Length;n++) {
				position++;
				combined[position]=second[n];
			}
			return combined;
		}
		/// <summary>
		/// One registered name with its attribute snapshot. Children may be null.
		/// </summary>
		public sealed class RegistryEntry {
			public ObjectTable Attributes;
			public string Name;
			public RSBItem[] Children;
			public RegistryEntry(string name,ObjectTable attributes,RSBItem[] children){
				Attributes=attributes;
				Name=name;
				Children=children;
			}
		}
		/// <summary>
		/// A named replacement value for ExpandTemplate. Constructors that take no prefix or suffix
		/// set it to "".
		/// </summary>
		public sealed class TemplateSegment {
			public string Key;
			public string Value;
			public string Prefix;
			public string Suffix;
			public TemplateSegment(string key,string value){
				Key=key;
				Value=value;
				Prefix="";
				Suffix="";
			}
			public TemplateSegment(string key,string value,string prefix,string suffix){
				Key=key;
				Value=value;
				Prefix=prefix;
				Suffix=suffix;
			}
			public TemplateSegment(string key,string value,string suffix){
				Key=key;
				Value=value;
				Prefix="";
				Suffix=suffix;
			}
		}
	}
}
