/*
 * Exposes the current RequestContext as an item named "_context". Reading an attribute named after
 * an entry in the context's item table returns that entry's attributes flattened into one
 * comma-separated string. Listing names returns the table's keys, filtered by the call's pattern
 * and by Filter. Writing is accepted only for the outputformat setting. CopyMatching returns a
 * fresh instance bound to the same context, with the requested pattern stored as Filter.
 */
using System;
using MelmeTro;

namespace App.Metadata {
  sealed class ContextProvider : UnsupportedItem {
  // [ Declarations ]
    public static string ProviderName = "_context";

    /// <summary>
    /// Pattern kept by copies made through CopyMatching; GetMatchingNames requires each key to
    /// match it as well as the per-call pattern.
    /// </summary>
    public string Filter = "*";

    RequestContext f_Brisaro = null;


  // [ Constructors ]
    public ContextProvider(RequestContext f_Brisaro) {
      this.f_Brisaro = f_Brisaro;
      base.DynamicTempName = ProviderName;
    }

  // [ Methods ]

    public override RsbItem CopyMatching(string u, bool hideAttributes) {
      ContextProvider t_Context = new ContextProvider(f_Brisaro);

      t_Context.Filter = u;
      RsbItem retVal = t_Context;

      return retVal;
    }

    public override string GetAttr(string u, bool hideAttributes) {
      RsbItem t_Source;
      string t_Value = "";

      // Asking for the provider's own name yields a fixed tag rather than a lookup in the item
      // table.
      if (u.Equals(ProviderName)) {
        return "CONTEXT";
      }
      // When no item is found under this name, the result stays the empty string.
      t_Source = f_Brisaro.TryFindItem(u);

      if (t_Source != null) {
        ObjectList t_Collection = t_Source.FindNames("*");
        // Sorting the names keeps the flattened output in a stable order from call to call.
        t_Collection.Sort();
        for(int i = 0 ; i < t_Collection.GetCount() ; i++ ) {
          if (i!=0) { t_Value += ","; } ;
          String t_Key = (string)t_Collection.GetItem(i);
          int ttl = t_Source.CountAttrValues( t_Key ) ;
          // Zero or one value gives "key=value", with a null value written as empty. Several
          // values are numbered from 1. Example: a="x" and b holding "p","q" gives
          // "a=x,b#1=p,b#2=q".
          if (ttl <= 1) {
            string t_String = t_Source.GetAttribute( t_Key );
            if (t_String == null) {
              t_String = "";
            }
            t_Value = t_Value + t_Key + "=" + t_String;
          } 
          else {
            for( int j = 1; j <= ttl ; j++ ) {
              if (j!=1) { t_Value += "," ; } ;
              string t_String = t_Source.GetAttrValueAt( t_Key, j );
              if (t_String == null) {
                t_String = "";
              }

              t_Value += t_Key + "#" + j + "=" + t_String;
            }
          }
        }
      }
      return t_Value;
    }

    public override ObjectList GetMatchingNames( String u, bool hideAttributes ) {
      if (u == null) {
        // A null pattern means every key is a candidate; Filter still applies.
        u = "*";
      }

      ObjectList t_KeysCollection = new ObjectList();

      for( ObjectEnumerator iter = f_Brisaro.GetItemTable().CreateEnumerator(); iter.HasNext() ; ) {
          string t_Key = (string)iter.NextItem();
        if (GlobMatcher.IsMatch(t_Key, u) && GlobMatcher.IsMatch(t_Key, this.Filter)) {
          t_KeysCollection.Add(t_Key);
        }
      }

      t_KeysCollection.Sort();
      return t_KeysCollection;
    }

    public override void SetAttribute( string u, string v ) {
        // The name is cut after the length of "settings:" and lowercased, so
        // "settings:OutputFormat" sets the output format. Any other setting, or a name without
        // "settings:", throws.
        int u_DotIndex = u.IndexOf("settings:");
            if( u_DotIndex > -1 ) {
                string t_Item = StringHelper.SubstringFrom(u, "settings:".Length);
                t_Item = t_Item.ToLower();
                if( t_Item.Equals("outputformat") ) {
                    f_Brisaro.outputOptions.OutputFormat = v;
                }
                else {
                    throw new MelmeTro.RSBException("rsb:context", "Invalid setting " + u);
                }
            }
            else {
                throw new MelmeTro.RSBException("rsb:context", "You can only change the settings using the context object.");
            }
    }
  }
}
