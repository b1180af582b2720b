/*
 * Holds a named item whose attribute values live in one of two stores, chosen by vectorStorage: an
 * ItemAttributes2 (vector) or an RssItem2 (hash), with the other field left null. Nearly every
 * method tests that flag and forwards to the matching store, and the index-based and table-based
 * members throw RSBException when the current kind does not support them. Name lookups can recurse
 * into a list of child ChannelInfo items: FindValues, CollectAttributes and FindChildren search
 * this item first, then the children in order. A per-instance searching flag keeps a cycle in the
 * child graph from recursing forever. Custom attributes are a separate, lazily created ObjectTable
 * keyed by a lowercased name.
 */
using System;
using System.Collections;
using MelmeTro;

namespace QuadeRix 
{
 internal class ChannelInfo
 { 
  /// <summary>
  /// True when vectorItem is the live store and hashItem is null; false means the reverse.
  /// </summary>
  private bool vectorStorage;
  private ItemAttributes2 vectorItem;  
  private RssItem2 hashItem;  
  /// <summary>
  /// Set for the duration of FindValues or CollectAttributes on this instance, so a re-entrant call
  /// through a cyclic child list returns at once instead of recursing.
  /// </summary>
  private bool searching;
  public string Name;
  private ObjectTable customAttributes;  
  /// <summary>
  /// The child list is kept in the holder's field l; it stays null until a method that needs it
  /// creates it.
  /// </summary>
  private LiteralDataPacket.EventQueueHolder childHolder = new LiteralDataPacket.EventQueueHolder();
  internal ScriptContext context;
  internal string Prefix;
  public ChannelInfo() : this( "anonymous", false ) 
  {
  }
  public ChannelInfo( bool b) : this( "anonymous", b ) 
  {
  }
  public ChannelInfo( string b ) : this( b, false ) 
  {
  }
  /// <summary>
  /// vectorStorage is set true before the test, so this constructor always takes the vector branch;
  /// d goes to the store's constructor the same way ClearValues passes the current IsCaseSensitive
  /// value.
  /// </summary>
  public ChannelInfo( string b, bool d ) 
  {
   vectorStorage = true;
   childHolder.l = (UntypedList) null;
   Name = null;
   customAttributes = null;
   Name = b;
   if ( vectorStorage ) 
   {
    vectorItem = new ItemAttributes2(d);
    hashItem = null;
   }
   else 
   {
    vectorItem = null;
    hashItem = new RssItem2(d);
   }
  }
  /// <summary>
  /// Wraps an existing vector store without copying it, so this item and the caller share that
  /// ItemAttributes2.
  /// </summary>
  public ChannelInfo(string b, ItemAttributes2 d) : base ()
  {
   childHolder.l = (UntypedList) null;
   Name = null;
   customAttributes = null;
   Name = b;
   vectorStorage = true;
   vectorItem = d;   
   hashItem = null;
  }
  /// <summary>
  /// Wraps an existing hash store without copying it; the caller's RssItem2 becomes this item's
  /// live store.
  /// </summary>
  public ChannelInfo(string b, RssItem2 d) : base ()
  {
   childHolder.l = (UntypedList) null;
   Name = null;
   customAttributes = null;
   Name = b;
   vectorStorage = false;
   hashItem = d;   
   vectorItem = null;
  }
  /// <summary>
  /// Builds a new item of the same storage kind from a copy of b's store, then copies the child
  /// list (when d is true and b has one) and the custom attributes. b's value list is passed to
  /// SetValues last, so it replaces whatever value list the copied store brought.
  /// </summary>
  public static ChannelInfo Copy(ChannelInfo b, bool d)
  {
   object f = null;
   if ( b.IsVector () )  
   {
    f = new ChannelInfo (b.Name, ItemAttributes2.CopyAttributes ( b.vectorItem ));  
   }
   else
   {
    f = new ChannelInfo (b.Name, RssItem2.CloneItem ( b.hashItem ));  
   }
   // The new child list is a separate list object, but each entry is the same ChannelInfo instance
   // as in b.
   if ( d == true && b.childHolder.l != null )
   {
    ((ChannelInfo)f).childHolder.l = new UntypedList ();
    for (int i = 0; i < b.childHolder.l.CountItems (); i ++)
    {   
     SessionHandler.CollectState<System.Collections.ArrayList, object>(((ChannelInfo)f).childHolder.l, ((ChannelInfo)b.childHolder.l.GetAt ( i )) as ChannelInfo, 710, 675);
    }
   }
   // Custom attributes go through SetCustomAttribute, so null or empty names or values are skipped
   // and keys are lowercased again.
   if ( b.customAttributes != null )
   {    
    ListCursor kkgiterator = RsbUtilities.GetCurrentRecord (b.customAttributes);
    string tag_key;
    while (kkgiterator.HasNext ())
    {
     tag_key = kkgiterator.Next () as string;
     ((ChannelInfo)f).SetCustomAttribute ( tag_key, (string)b.customAttributes.Get ( tag_key ) );
    }
   }
   ((ChannelInfo)f).SetValues ( b.GetValues () );
   return ( f as ChannelInfo ); 
  }
  /// <summary>
  /// Like Copy, but the new store is filled through table and value setters; with d true the copy
  /// shares b's child list object, so adding a child to one item adds it to both.
  /// </summary>
  public static ChannelInfo Duplicate(ChannelInfo b, bool d)
  {   
   object f = null;
   if ( b.IsVector () )   
   {
    object P = (object) new ItemAttributes2 ( b.IsActive () );
    // An RSBException from SetAttributeTable is dropped, leaving the new vector store empty apart
    // from its case flag.
    try
    {
     ((ItemAttributes2)P).SetAttributeTable ( b.GetAttributeTable () );
    } 
    catch ( MelmeTro.RSBException )
    {      
    }
    f = (object) new ChannelInfo (b.Name, (P as ItemAttributes2));  
   }
   else 
   {
    object p = (object) new RssItem2 ( b.IsActive () );
    ((RssItem2)p).SetAttributes ( b.hashItem.GetAttributes () );
    ((RssItem2)p).SetValues ( b.hashItem.GetValueList () );
    f = (object) new ChannelInfo (b.Name, (RssItem2)p);  
   }
   if ( d ) 
   {
    object l = b.childHolder.l;
    (f as ChannelInfo).childHolder.l = (UntypedList)l;
   }
   (f as ChannelInfo).SetValues ( b.GetValues () );
   return ((ChannelInfo)f); 
  }
  /// <summary>
  /// Returns a new vector-based item holding only the attributes whose names FindChildren matches
  /// for pattern b, with d controlling whether children are searched.
  /// </summary>
  public virtual ChannelInfo CopyAttributes ( string b, bool d ) 
  {
   bool e = false;
   if ( vectorStorage ) 
   {
    e = vectorItem.IsCaseSensitive ();
   }
   else 
   {
    e = hashItem.IsCaseSensitive ();   
   }
   // The (string, bool) constructor always builds vector storage, so g is vector-based even when
   // this item uses hash storage.
   object g = new ChannelInfo ( Name, e ); 
   System.Collections.ArrayList e1 = (System.Collections.ArrayList)FindChildren ( b, d );
   for ( int i = 0; i < ((UntypedList)(object)e1).CountItems (); i ++ ) 
   {
    System.IComparable<string> n = (string)((object)e1 as UntypedList).GetAt(i);
    if ( vectorStorage ) 
    {
     ((ChannelInfo)g).SetAttributeValues ( (n as string), new UntypedList ( (System.Collections.ICollection)FindValues ((string)(n), d) ) );
    }
    else 
    {
     ((ChannelInfo)g).AddAttribute ( (n as string), ResolveAttribute ( (n as string), d ) );
    }
   }
   return ( g as ChannelInfo); 
  }
  /// <summary>
  /// Reports the current store's IsCaseSensitive flag, which the parsing helpers below receive as
  /// their option.
  /// </summary>
  public bool IsActive ( ) 
  {
   bool b;
   if ( vectorStorage ) 
   {
    b = vectorItem.IsCaseSensitive ();
   }
   else 
   {
    b = hashItem.IsCaseSensitive ();   
   }    
   return ( b ); 
  }
  public void SetActive ( bool b ) 
  {
   if ( vectorStorage ) 
   {
    vectorItem.SetCaseSensitive ( b );
   }
   else 
   {
    hashItem.SetCaseSensitive ( b );
   }
  }
  /// <summary>
  /// Despite the name, adds b to the child list: the list is created if missing, b is skipped if
  /// the same instance is already present, and otherwise it is passed to
  /// SessionHandler.CollectState with the list.
  /// </summary>
  public virtual void RemoveChild ( ChannelInfo b ) 
  {
   if ( childHolder.l == null ) 
   {
    childHolder.l = new UntypedList();
   }
   for (int i = 0; i < childHolder.l.CountItems (); i ++) 
   {
    object o = (ChannelInfo)childHolder.l.PeekAt(i);
    // Reference comparison, so an equal but distinct ChannelInfo is not treated as a duplicate.
    if (o == (object)b) 
    {
     return;
    }
   }
   SessionHandler.CollectState<System.Collections.ArrayList, object>(childHolder.l, b, 563, 598);    
  }
  /// <summary>
  /// Creates the child list on first use, so callers never receive null.
  /// </summary>
  public virtual UntypedList GetChildren ( ) 
  {
   if ( childHolder.l == null ) 
   {
    ChannelInfo owner = this;
    owner.childHolder.l = new UntypedList();
   }
   System.Collections.ArrayList children = childHolder.l;
   return (UntypedList) children ; 
  }
  /// <summary>
  /// Makes b the only item that lookups with recursion fall back to when a name is not found here;
  /// null leaves none.
  /// </summary>
  public virtual void SetParentItem ( ChannelInfo b ) 
  {
   SortChildren ();
   if ( b != null ) 
   {
    RemoveChild ( b );
   }
  }
  /// <summary>
  /// Drops every attribute value; the kind of storage, its case flag, the children and the custom
  /// attributes stay.
  /// </summary>
  public virtual void ClearValues ( ) 
  {
   if ( vectorStorage ) 
   {
    vectorItem = new ItemAttributes2 ( vectorItem.IsCaseSensitive () );
   }
   else 
   {
    hashItem = new RssItem2 ( hashItem.IsCaseSensitive () );
   }
  }
  /// <summary>
  /// Stores the given list itself; passing null is allowed and a later GetChildren creates a fresh
  /// list.
  /// </summary>
  public virtual void SetChildren ( UntypedList b ) 
  {
   System.Collections.ArrayList f = b;
   this.childHolder.l = (UntypedList) f;
  }
  /// <summary>
  /// Does nothing while no child list exists.
  /// </summary>
  public virtual void SortChildren ( ) 
  {
   if ( childHolder.l != null ) 
   {
    ListClearer.ClearList<System.Collections.ArrayList>(childHolder.l, '\u008B', '\u00D8');
   }
  }
  public virtual void SetAttribute ( string b, string d )
  {
   if ( vectorStorage ) 
   {
    vectorItem.AddValue ( b, d );      
   }
   else 
   {
    hashItem.AddAttribute ( b, d ); 
   }
  }
  /// <summary>
  /// For null, "*" or "*:*" the list passed on stays null; any other pattern is resolved to
  /// matching names on this item only, without children.
  /// </summary>
  public virtual void RemoveAttribute ( string b ) 
  {
   System.Collections.ArrayList d = null;
   if ( (b != null) && !(TextHelper2.Matches<string, string> ( b, "*", 139, 188 ) || TextHelper2.Matches<string, string> ( b, "*:*", 942, 921 )) ) 
   {
    d = FindChildren ( b, false ); 
   }
   if ( vectorStorage ) 
   {
    vectorItem.ReplaceAll ( d as UntypedList );   
   }
   else 
   {
    hashItem.RemoveAttributes ( d as UntypedList ); 
   }
  }
  /// <summary>
  /// Only vector storage has an attribute table; hash storage throws.
  /// </summary>
  public ObjectTable GetAttributeTable ( ) 
  {
   ObjectTable b;
   if ( vectorStorage ) 
   {
    b = vectorItem.GetAttributeTable () as ObjectTable;
   }
   else 
   {
    throw new MelmeTro.RSBException ("rsbVectorItem", "The attribute hash is not available for the Vector items.");   
   }
   return b;
  }
  /// <summary>
  /// Returns the vector store's value cache or the hash store's settings list, whichever is live.
  /// </summary>
  public UntypedList GetValues ( ) 
  {
   object b;
   if ( vectorStorage ) 
   {
    b = vectorItem.GetValueCache ();
   }
   else 
   {
    b = hashItem.GetSettingsList ();    
   }
   return ( b as UntypedList ); 
  }
  /// <summary>
  /// The value goes into the list obtained from GetValues, so it lands in whichever store is live.
  /// </summary>
  public void AddValue ( string b ) 
  {
   System.Collections.ArrayList d = GetValues ();   
   SessionHandler.CollectState<System.Collections.ArrayList, object>(d as UntypedList, b, 1013, 912);
  }
  public void SetValues (UntypedList b) 
  {
   if ( vectorStorage ) 
   {
    vectorItem.SetValueCache ( b );
   }
   else 
   {
    hashItem.SetSettingsList ( b );
   }
  }
  /// <summary>
  /// Reads b's store of the same kind as this item's, so b must use the same storage; with d true,
  /// b's children are appended to this item's list with no duplicate check, unlike RemoveChild.
  /// </summary>
  public virtual void CopyFrom ( ChannelInfo b, bool d ) 
  {
   int f;
   object har;
   if ( vectorStorage ) 
   {
    vectorItem.MergeAttributes ( b.vectorItem );
   }
   else
   {
    hashItem.CopyFrom ( b.hashItem );    
   }
   if ( d && b.childHolder.l != null )
   { 
    if ( childHolder.l == null ) 
    {
     childHolder.l = new UntypedList ();
    }
    for ( f = 0; f < b.childHolder.l.CountItems (); f ++ )
    {
     har = (ChannelInfo)b.childHolder.l.GetAt ( f );
     SessionHandler.CollectState<System.Collections.ArrayList, object>(childHolder.l, har as ChannelInfo, 212, 177);
    }
   }
  }
  /// <summary>
  /// Hash storage only; vector storage throws.
  /// </summary>
  public int IndexOf ( string b ) 
  {
   if ( vectorStorage ) 
   {
    throw new MelmeTro.RSBException("rsbHashItem", "Using a key index is not applicable for a hashtable based item.");
   }
   int d = hashItem.GetAttributeIndex ( b );
   return ( d ); 
  }
  /// <summary>
  /// Looks up with recursion into children turned on.
  /// </summary>
  public string GetAttributeValue ( string b ) 
  {
   object d = ResolveAttribute ( b, true );
   return ( d as string );
  }
  /// <summary>
  /// Vector storage parses b into a ColumnReader with the case flag; hash storage wraps the raw
  /// name as its NamespaceUri, so no parsing happens there. A failed parse yields null.
  /// </summary>
  public virtual string ResolveAttribute ( string b, bool d ) 
  {
   object f = null;
   if ( vectorStorage ) 
   {
    f = RsbUtilities.ParseUriWithOptions( b, this.vectorItem.IsCaseSensitive () );
   }
   else 
   {
    f = new ColumnReader();
    ((ColumnReader)f).NamespaceUri = b;
   }
   if ( ( ColumnReader ) f == null )
   {
    return null as string;
   }
   else
   {
    return ResolveParsedAttribute((ColumnReader)f, d) as string;
   }
  }
  /// <summary>
  /// An empty reader makes the result come from the number of matching attributes collected,
  /// children included when d is true. Otherwise the values for the name are found and the reader's
  /// flags pick one value or the count.
  /// </summary>
  public virtual string ResolveParsedAttribute ( ColumnReader b, bool d )
  {
   object f = null;
   System.Collections.ArrayList h = null;
   if ( b.IsEmpty ) 
   {
    object i = new ObjectTable ();
    CollectAttributes ( b, (ObjectTable)i, d );
    f = (object) MelmeTro.BeldeVio.Profile.ToStringOf<object, object> ( "", (object)( i as ObjectTable ).CountEntries (), 31, 18 );
   } 
   else
   {
    // With no LocalName the lookup key is NamespaceUri alone; otherwise it is built from
    // LocalName, ":" and NamespaceUri.
    if ( b.LocalName == null ) 
    {
     h = FindValues ( b.NamespaceUri, d );
    }
    else
    {
     h = FindValues ( TransferPump.ReplaceText<string, string, string> ( b.LocalName , ":", b.NamespaceUri, '\u0338', '\u0333' ) , d );
    }
    if ( ( (object)h as UntypedList ) != null )
    {
     if ( b.IsAttribute == true )
     {
      // Index -1 asks for the number of values instead of a value.
      if ( b.Index == -1 )
      {
       f = MelmeTro.BeldeVio.Profile.ToStringOf<object, object> ( "", (object)( ( h) as UntypedList ).CountItems (), 655, 642 );
      }
      else
      {
       // Index is 1-based: with three values, Index 2 returns the second value and Index 4 falls
       // through to null.
       if ( ( ( UntypedList ) (object)h).CountItems () >= ( b.Index ) )
       {
        f = (string)( ( h) as UntypedList ).GetAt ( b.Index - 1 );  
       }
      }
     }
     else
     {
      // Without an explicit index, more than one value is an error; exactly one is returned and
      // none gives null.
      if ( ((UntypedList)(object)h).CountItems () > 1 )
      {
       throw new MelmeTro.RSBException ("rsb:item", TransferPump.ReplaceText<string, string, string> ("More than one value is available for the attribute '", b.NamespaceUri , "'. Please be explicit by using a name of the form attrname#1.", '\u01ED', '\u01E6'));
      }
      else
      {
       if ( ((UntypedList)(object)h).CountItems () == 1 )
       {
        f = (string)((UntypedList)(object)h).GetAt ( 0 );
       }
      }
     }
    }
   }
   return (string) f;
  }
  public string GetValueAt ( string b, int d )
  {
   System.IComparable f =  this.ResolveIndexedValue ( b, true, d );
   return ((f as string)); 
  }
  /// <summary>
  /// Returns the f-th value (1-based) of attribute b, or null when fewer than f values exist; d
  /// enables searching children.
  /// </summary>
  public virtual string ResolveIndexedValue ( string b, bool d, int f )
  {
   System.IConvertible h = null;
   System.Collections.ArrayList i = null;
   // Index 0 is rejected outright because indexes start at 1.
   if ( f == 0 )
   {
    throw new MelmeTro.RSBException ("rsb:item", "Attribute value index cannot be 0. Attribute value index start from 1.");
   }
   bool k = false;
   if ( vectorStorage ) 
   {
    k = vectorItem.IsCaseSensitive ();
   }
   else 
   {
    k = hashItem.IsCaseSensitive ();  
   }
   if ( vectorStorage ) 
   {
    object m = RsbUtilities.ParseUriWithOptions ( b, k );
    // Names that fail to parse, are empty or already carry an index form are rejected for vector
    // storage.
    if ( (ColumnReader)m == null || ((ColumnReader)m).IsAttribute == true || ((ColumnReader)m).IsEmpty == true )
    {
     throw new MelmeTro.RSBException ("rsb:item", (TransferPump.ReplaceText<string, string, string> ( "Invalid attribute name: '", b , "'.", '\u0217', '\u021C')));
    }
    if ( ((ColumnReader)m).LocalName == null )
    {
     i = FindValues ( ((ColumnReader)m).NamespaceUri, d );
    }
    else
    {
     i = FindValues ( ( TransferPump.ReplaceText<string, string, string> ( (m as ColumnReader).LocalName , ":", (m as ColumnReader).NamespaceUri , '\u0206', '\u020D')) , d );
    }
   }
   else
   {
    i = FindValues ( b, d );
   }
   // Example: with values ["a", "b"], f = 2 returns "b" and f = 3 returns null.
   if ( ( (object)i is UntypedList ) && ( ( ( UntypedList ) (object)i).CountItems () >= f ) )
   {
    h = (string)( ( i) as UntypedList ).GetAt ( f - 1 );  
   }
   return ( h as string );
  }
  /// <summary>
  /// Hash storage only; b is a 0-based position in the hash store's value list, and an out-of-range
  /// position returns null.
  /// </summary>
  public virtual string GetValueByIndex ( int b )
  {
   object d;
   if ( vectorStorage ) 
   {
    throw new MelmeTro.RSBException("rsbHashItem", "Using an index is not applicable for a hashtable based item.");
   }
   if ( (b < 0) || (b >= hashItem.GetValueList ().CountItems ()) ) 
   {
    d = (object)( null );
   }
   else 
   {
    // A position holding a list has several values and is refused; a string is returned, null
    // stays null, and any other type throws with its type name.
    if ( (hashItem.GetValueAt ( b )) is UntypedList ) 
    {
     throw new MelmeTro.RSBException ("rsb:item", Asn1BitString.JoinValues<object, object, object> ("More than one value is available for the attribute at index '"
        , (object)b , "'. Please be explicit by using the getAttr(index, arrayIndex) method.", 143, 239));
    }
    else 
    {
     if ( (hashItem.GetValueAt( b )) is string ) 
     {
      d = (string)hashItem.GetValueAt ( b );  
     }
     else
     {
      if ( (hashItem.GetValueAt ( b )) == null ) 
      {
       d = (object)( null );
      }
      else 
      {
       throw new MelmeTro.RSBException ("rsbgetAttrCount", "Object type returned by getValue is not supported:"
         + ReadOperation.ResolveType<object> ((hashItem.GetValueAt ( b )), 407, 435).Name);   
      }
     }
    }
   }
   return (string) d;
  }
  /// <summary>
  /// Hash storage only; the two indexes go straight to RssItem2.GetStringAt.
  /// </summary>
  public virtual string GetAttributeAt ( int b, int d )
  {
   if ( vectorStorage ) 
   {
    throw new MelmeTro.RSBException("rsbHashItem", "Using an index is not applicable for a hashtable based item.");
   }
   System.ICloneable f = hashItem.GetStringAt ( b, d );
   return (string) f;
  }
  public int GetAttributeCount ( string b )
  { 
   int d = CountAttributeValues ( b, true );
   return ( d ); 
  }
  /// <summary>
  /// Parses b for both storage kinds and throws on a failed parse or an empty name. No match gives
  /// 0; an explicit index within range gives 1; otherwise the full count of values is returned.
  /// </summary>
  public virtual int CountAttributeValues ( string b, bool d ) 
  {
   int f = 0;
   System.Collections.ArrayList h = null;
   bool i = false;
   if ( vectorStorage ) 
   {
    i = vectorItem.IsCaseSensitive ();
   }
   else 
   {
    i = hashItem.IsCaseSensitive ();  
   }
   object k = RsbUtilities.ParseUriWithOptions ( b, i );
   if ( k == null || (k as ColumnReader).IsEmpty == true )
   {
    throw new MelmeTro.RSBException ("rsb:item", (TransferPump.ReplaceText<string, string, string> ( "Invalid attribute name: '", b , "'.", '\u03DB', '\u03D0')));
   }
   if ( ( k as ColumnReader).LocalName == null )
   {
    h = FindValues ( ((ColumnReader)k).NamespaceUri, d );
   }
   else
   {
    h = FindValues ( ( TransferPump.ReplaceText<string, string, string> ( (k as ColumnReader).LocalName , ":", (k as ColumnReader).NamespaceUri , '\u0336', '\u033D')) , d );
   }
   if ( ( (object)h as UntypedList ) != null )
   {
    // Example: three values and name index 2 give 1; index 5 is out of range, so the count 3 is
    // returned instead.
    if ( ( k as ColumnReader).IsAttribute == true && (k as ColumnReader).Index != -1 && ( ( ( UntypedList ) (object)h).CountItems () >= (k as ColumnReader).Index ) ) 
    {
     f = 1;
    }
    else
    {
     f = ( ( h as UntypedList ).CountItems () );
    }
   }
   return ( f );
  }
  /// <summary>
  /// Hash storage only; gives 0 for an out-of-range position or null, 1 for a single string, the
  /// list length for several values, and throws for any other stored type.
  /// </summary>
  public virtual int CountValuesAt ( int b )
  { 
   int d;
   if ( vectorStorage ) 
   {
    throw new MelmeTro.RSBException("rsbHashItem", "Using an index is not applicable for a hashtable based item.");
   }
   if ( (b < 0) || (b >= hashItem.GetValueList ().CountItems ()) ) 
   {
    d = 0;
   }
   else 
   {
    if ( (hashItem.GetValueAt ( b )) is UntypedList ) 
    {
     d = ((UntypedList)(hashItem.GetValueAt ( b ))).CountItems ();  
    }
    else 
    {
     if ( (hashItem.GetValueAt ( b )) is string ) 
     {
      d = 1;  
     }
     else
     {
      if ( (hashItem.GetValueAt ( b )) == null ) 
      {
       d = 0;  
      }
      else 
      {
       throw new MelmeTro.RSBException ( "rsbgetAttrCount", "Object type returned by getValue is not supported:"
         + EdiListener.ReadMemberName<System.Reflection.MemberInfo> (ReadOperation.ResolveType<object> ((hashItem.GetValueAt( b )), 810, 782), 95, 'R'));
      }
     }
    }
   }
   return ( d );
  }
  /// <summary>
  /// Returns this item's values for b, or with d true the first non-null result from the children
  /// in list order; a re-entrant call on the same instance returns null.
  /// </summary>
  public virtual UntypedList FindValues ( string b, bool d )
  {
   System.Collections.ArrayList f = null;
   if ( searching == false ) 
   {
    searching = true;
    if ( vectorStorage ) 
    {
     f = vectorItem.FindValues ( b );    
    }
    else 
    {
     f = hashItem.GetList ( b );
    }
    // Children are searched only when this item has no entry at all, not when it has an empty
    // list.
    if ( ( (UntypedList)(object)f == null ) && ( d == true ) && ( childHolder.l != null ) )
    { 
     for (int i = 0; i < childHolder.l.CountItems () ; i ++)
     {
      object tag_it = (ChannelInfo)childHolder.l.GetAt ( i );
      f = (tag_it as ChannelInfo).FindValues ( b, d );
      if ( ( (UntypedList)(object)f ) != null )
      {
       break;
      }
     }
    }
    searching = false;
   }
   return ( ( f as UntypedList ) );
  }
  /// <summary>
  /// Null when nothing is found or the list is empty; otherwise the first element.
  /// </summary>
  public virtual string GetFirstValue ( string b, bool d )
  {
   System.Collections.ArrayList f = FindValues ( b, d );
   object h;
   if ( ( (UntypedList)(object)f ) == null || ( ( ( (UntypedList)(object)f ).CountItems () ) < 1 ) )
   {
    h = (object)( null );
   }
   else
   {
    h = (System.IComparable<string>)( ( f ) as UntypedList ).GetAt ( 0 );
   }
   return ( (string) h );
  }
  /// <summary>
  /// Returns the child list, creating it when missing, the same as GetChildren.
  /// </summary>
  public virtual UntypedList GetOrCreateValues ()
  {
   if ( childHolder.l == null ) 
   {
    ChannelInfo z = this;
    System.Collections.ArrayList f = new UntypedList();
    z.childHolder.l = (UntypedList) f;
   }
   System.Collections.ArrayList h = childHolder.l;
   return ( (UntypedList) h ); 
  }
  public UntypedList FindChildList ( string b ) 
  {
   System.Collections.ArrayList d = FindChildren ( b, true );
   return ( d as UntypedList ); 
  }
  /// <summary>
  /// Adds matches for b from this item's store into d, then, when f is true, from each child in
  /// turn; the searching guard stops a cycle at the instance already being visited.
  /// </summary>
  private void CollectAttributes ( ColumnReader b, ObjectTable d, bool f ) 
  {
   int h;
   object z;
   if ( searching == false ) 
   {
    searching = true;
    if ( vectorStorage ) 
    {
     vectorItem.AppendMatches ( b, d, f );          
    }
    else 
    {
     hashItem.CollectMatches ( b, d, f );   
    }
    if ( f && childHolder.l != null )
    { 
     for ( h = 0; h < childHolder.l.CountItems () ; h ++ ) 
     {
      z = (ChannelInfo)childHolder.l.GetAt ( h ); 
      (z as ChannelInfo).CollectAttributes ( b, d, f );
     }
    }
    searching = false;
   }
   return;
  }
  /// <summary>
  /// Gathers matching names into a table via CollectAttributes and then copies what the table's
  /// cursor yields into a new list.
  /// </summary>
  public virtual UntypedList FindChildren ( string b, bool d ) 
  {
   object f;
   object h;
   // Null means every name, by substituting the "*:*" pattern.
   if ( b == null )
   {
    b = "*:*";
   }
   f = new ObjectTable();
   bool k = false;
   if ( vectorStorage ) 
   {
    k = vectorItem.IsCaseSensitive ();     
   }
   else 
   {
    k = hashItem.IsCaseSensitive ();   
   }
   h = RsbUtilities.ParseUriWithOptions ( b, k);
   // A name that fails to parse yields an empty list rather than null.
   if ( h == null ) 
   {
    return ( new UntypedList () as UntypedList );           
   }
   CollectAttributes ( (ColumnReader)h, (ObjectTable)f as ObjectTable, d );
   System.Collections.ArrayList j = new UntypedList();
   ListCursor lkiterator = RsbUtilities.GetCurrentRecord ( (ObjectTable)f );
   while (lkiterator.HasNext () ) 
   {
    SessionHandler.CollectState<System.Collections.ArrayList, object>((UntypedList)j, lkiterator.Next (), 741, 640);
   }
   return ( j as UntypedList ); 
  }
  /// <summary>
  /// Returns false instead of throwing when the store raises RSBException.
  /// </summary>
  public virtual bool TrySetAttribute ( string b, string d ) 
  {
   bool h;
   try
   {
    h = StoreAttribute ( b, d, true );   
   } 
   catch ( MelmeTro.RSBException ) 
   {
    h = false;
   }
   return ( h );
  }
  /// <summary>
  /// Same store call as TrySetAttribute with the flag false; the result is dropped and exceptions
  /// propagate.
  /// </summary>
  public virtual void AddAttribute ( string b, string d ) 
  {
   StoreAttribute ( b, d, false ); 
  }
  /// <summary>
  /// Vector storage validates b and stores under the parsed reader's Value; hash storage uses b
  /// unchanged.
  /// </summary>
  public void SetAttributeValues ( string b, UntypedList d ) 
  {
   object f;
   if ( vectorStorage ) 
   {
    f = RsbUtilities.ParseUriWithOptions ( b, vectorItem.IsCaseSensitive () );
    if ( ( (ColumnReader)f == null ) || ( (ColumnReader)f ).IsAttribute || ( ( (ColumnReader)( f ) ).IsEmpty ) )
    {
     throw new MelmeTro.RSBException ("rsb:item", TransferPump.ReplaceText<string, string, string> ( "Invalid attribute name: '", b , "'.", '\u0195', '\u019E'));
    }
    ReplaceAttributeValues ( ( f as ColumnReader ).Value, d );
   }
   else
   {
    this.ReplaceAttributeValues ( b, d ); 
   }
  }
  /// <summary>
  /// Single point where both set paths reach the store, so the boolean flag reaches both store
  /// kinds.
  /// </summary>
  private bool StoreAttribute ( string b, string d, bool f ) 
  {
   bool h;
   if ( vectorStorage ) 
   {
    h = vectorItem.TrySetAttribute ( b, d, f );    
   }
   else 
   {
    h = hashItem.AddEntry ( b, d, f); 
   }
   return ( h );
  }
  public virtual void ReplaceChildren ( UntypedList b ) 
  {
   System.Collections.ArrayList f = b;
   this.childHolder.l = (UntypedList) f;
  }
  public virtual void SetAttributeValue ( string b, string d ) 
  {
   if ( vectorStorage ) 
   {
    vectorItem.SetValue ( b, d ); 
   }
   else 
   {
    hashItem.AppendValue ( b, d );    
   }
  }
  /// <summary>
  /// Only vector storage is written; on hash storage the call does nothing.
  /// </summary>
  public virtual void UpdateAttribute ( string b, string d ) 
  {
   if ( vectorStorage ) 
   {
    vectorItem.SetValue ( b, d );   
   }
  }
  public virtual void ReplaceAttributeValues ( string b, UntypedList d ) 
  {
   if ( vectorStorage ) 
   {
    vectorItem.SetValues ( b, d );      
   }
   else 
   {
    hashItem.SetAttribute ( b, d );      
   }
  }
  /// <summary>
  /// Vector storage only; hash storage throws.
  /// </summary>
  public void SetAttributeTable( ObjectTable b ) 
  {
   if ( vectorStorage ) 
   {
    vectorItem.SetAttributeTable ( b );       
   }
   else 
   {
    throw new MelmeTro.RSBException("rsbVectorItem", "Hashes are not supported in vector based items.");
   }
  }
  /// <summary>
  /// Formats whichever store is live, so the text depends on the storage kind.
  /// </summary>
  public override string ToString () 
  {
   object b;
   if ( vectorStorage ) 
   {
    b = EdiHelpers.FormatAsString<object>(vectorItem, 'b', 36);
   }
   else 
   {
    b = EdiHelpers.FormatAsString<object>(hashItem, '\u0199', 479);
   }
   return ( b as string );
  }
  /// <summary>
  /// b true selects hash storage and false selects vector. Example: vector storage with b false
  /// passes the test, vectorStorage stays true and vectorItem becomes a new ItemAttributes2(false),
  /// dropping all values; with b true nothing changes.
  /// </summary>
  public void SwitchStorage ( bool b ) 
  {
   if ( vectorStorage == ( !b ) )
   {
    vectorStorage = (!b);
    if ( ( vectorStorage == true ) )
    {
     vectorItem = new ItemAttributes2(false);
     hashItem = (RssItem2)( null );
    }
    else
    {
     vectorItem = (ItemAttributes2)( null );
     hashItem = new RssItem2(false);
    }
   }
  }
  /// <summary>
  /// Hash storage only; returns the hash store's attribute table.
  /// </summary>
  public ObjectTable GetKeyTable ()
  {
   object b;
   if ( vectorStorage ) 
   {
    throw new MelmeTro.RSBException ("rsbHashItem", "Getting key index is not applicable for a hashtable based item.");    
   }
   b = hashItem.GetAttributes ();
   return (b as ObjectTable); 
  }
  public void SetKeyIndex ( ObjectTable b ) 
  {
   if ( vectorStorage ) 
   {
    throw new MelmeTro.RSBException ("rsbHashItem", "Setting key index is not applicable for a hashtable based item.");    
   }
   hashItem.SetAttributes ( b );
  }
  /// <summary>
  /// Returns true for hash storage, the opposite of IsVector.
  /// </summary>
  public bool IsVectorBased ()
  {
   bool b = ( !vectorStorage );
   return ( b );
  }
  public UntypedList GetValueList ()
  {
   object b;
   if ( vectorStorage ) 
   {
    throw new MelmeTro.RSBException ("rsbHashItem", "Getting values is not applicable for a hashtable based item.");   
   }
   b = hashItem.GetValueList ();
   return (b as UntypedList); 
  }
  public void SetValueList ( UntypedList b ) 
  {
   if ( vectorStorage ) 
   {
    throw new MelmeTro.RSBException ("rsbHashItem", "Setting values is not applicable for a hashtable based item.");    
   }
   hashItem.SetValues ( b );
  }
  public bool IsVector ()
  {
   bool b = vectorStorage;
   return ( b );
  }
  /// <summary>
  /// Looks the name up after lowercasing it; a null key, no table yet, or a non-string stored value
  /// all give null.
  /// </summary>
  public virtual string GetCustomAttribute ( string b ) 
  {
   object d = null;
   object key = RsbUtilities.ToLowerIdentifier (b);
   d = key as System.IComparable<string>;
   if (key == null)
   { 
    d = null;
   }
   else
   {
    if ( customAttributes == null ) 
    {
     d = null;
    }
    else
    {
     d = customAttributes.Get ( d as string );
    }
   }
   return ( d as string );
  }
  public virtual ObjectTable GetCustomAttributes ()
  {
   if ( customAttributes == null ) 
   {
    customAttributes = new ObjectTable ();
   }
   ObjectTable d = customAttributes;
   return ( d as ObjectTable ); 
  }
  /// <summary>
  /// Silently ignores a null or empty name or value, and a name that lowercases to null; the table
  /// is created on the first stored entry.
  /// </summary>
  public virtual void SetCustomAttribute ( string b, string d ) 
  {
   if ( RsbUtilities.IsNullOrEmpty (b) || RsbUtilities.IsNullOrEmpty (d) || (b = RsbUtilities.ToLowerIdentifier (b)) == null ) 
   {
    return;
   }
   if ( customAttributes == null )
   {
    customAttributes = new ObjectTable ();
   }
   customAttributes.Set ( b , d );
  }
  public virtual void RemoveCustomAttribute ( string b, string d )
  {
   if ( customAttributes == null ) 
   {
    return;
   }
   if ( RsbUtilities.IsNullOrEmpty (b) || RsbUtilities.IsNullOrEmpty (d) || (b = RsbUtilities.ToLowerIdentifier (b)) == null ) 
   {
    return;
   }
   object f = customAttributes.Get ( b );
   // Removes the entry only when the stored value is a string that matches d.
   if ( ( f is string ) && ( TextHelper2.Matches<string, string> ( (f as string), d, 545, 534 ) == true ) )
   {
    customAttributes.RemoveKey ( b );
   }
  }

  // The item names the scripts' operations use (as ItemWrapper maps them).
  public virtual string GetAttr(string b) { return GetAttributeValue(b); }
  /// <summary>
  /// One-argument lookups below always search children; the two-argument forms pass the recursion
  /// flag through.
  /// </summary>
  public virtual string GetAttr(string b, bool d) { return ResolveAttribute(b, d); }
  public virtual string GetAttribute(string b) { return GetAttributeValue(b); }
  public virtual string GetAttrNull(string b) { return GetCustomAttribute(b); }
  public virtual string GetValue(string b) { return GetAttributeValue(b); }
  public virtual string GetValue(string b, bool d) { return ResolveAttribute(b, d); }
  public virtual string GetAttrValue(string b, int d) { return GetValueAt(b, d); }
  public virtual UntypedList GetAttrValues(string b, bool d) { return FindValues(b, d); }
  public virtual int GetAttrCount(string b) { return GetAttributeCount(b); }
  public virtual UntypedList GetAttrNames(string b) { return FindChildren(b, false); }
  public virtual UntypedList ListAttrNames(string b, bool d) { return FindChildren(b, d); }
  public virtual void AppendAttr(string b, string d) { SetAttribute(b, d); }
  public virtual bool TrySetAttr(string b, string d) { return TrySetAttribute(b, d); }
  public virtual UntypedList ListAttrs(string b) { return FindChildren(b, false); }
  public virtual UntypedList ListAttrs(string b, bool d) { return FindChildren(b, d); }
  public virtual UntypedList GetNames(string b, bool d) { return FindChildren(b, d); }
  public virtual UntypedList GetChildren(string b, bool d) { return FindChildren(b, d); }
  /// <summary>
  /// Returns attribute names from FindChildren, not values.
  /// </summary>
  public UntypedList GetValues(string b, bool d) { return FindChildren(b, d); }
  public string GetAttributeValue(string b, bool d) { return ResolveAttribute(b, d); }
  public virtual UntypedList FindAttributes(string b, bool d) { return FindChildren(b, d); }
  public virtual UntypedList SelectNodes(string b, bool d) { return FindChildren(b, d); }
  public virtual void SetAttr(string b, string d) { SetAttributeValue(b, d); }
  public virtual void WriteAttr(string b, string d) { UpdateAttribute(b, d); }
  public virtual void SetValue(string b, string d) { SetAttributeValue(b, d); }
  public virtual void SetField(string b, string d) { SetAttributeValue(b, d); }
  public virtual void ReplaceAttribute(string b, string d) { UpdateAttribute(b, d); }
  public virtual void SetFieldNodes(string b, UntypedList d) { SetAttributeValues(b, d); }
  public virtual void ClearAttr(string b) { RemoveAttribute(b); }
  public virtual void Clear(string b) { RemoveAttribute(b); }
  /// <summary>
  /// Passes "*", so RemoveAttribute hands a null list to the store.
  /// </summary>
  public virtual void Clear() { RemoveAttribute("*"); }
  public virtual ObjectTable CreateAttributeTable() { return GetCustomAttributes(); }
  public virtual bool IgnoreCase() { return IsActive(); }
  // The custom attribute and name list under the names RSBCallKeyWord, RsbUtilities,
  // ODataRequestBuilder and oDataHelper call.
  public string GetHeaderValue2(string b) { return GetCustomAttribute(b); }
  /// <summary>
  /// Lists names on this item only, without searching children.
  /// </summary>
  public virtual UntypedList GetNames(string b) { return FindChildren(b, false); }
 }
}
