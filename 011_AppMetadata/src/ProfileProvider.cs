/*
 * Item under RequestContext.ProfileKey whose attributes are profile values managed by the
 * "rsbProfile" operation. Each read and write runs that operation through ProcessRequest and
 * passes this instance to it. Reads send a "get" action and then look the name up in x_Cache.
 * Writes send "update", or "delete" when the value is null, with the name under the "profile:"
 * prefix. Only LoadProfiles fills x_Cache, so reads see values only after it has run.
 */
using System;
using MelmeTro;

namespace App.Metadata {
  sealed class ProfileProvider : UnsupportedItem, IItemWriter {
  // [ Declarations ]
    public static string ProviderName = RequestContext.ProfileKey;
    private static string x_ProfileOperation = "rsbProfile";

    public string Filter = "*";

    RequestContext c_MelmeTro = null;
    MelmeTro.RSBOperation c_Operation = null;
    /// <summary>
    /// Keys are stored without the "profile:" prefix.
    /// </summary>
    DatePartMap x_Cache = new DatePartMap();


  // [ Constructors ]
    public ProfileProvider(RequestContext c_MelmeTro)
      : base() {
      this.c_MelmeTro = c_MelmeTro;
      base.DynamicTempName = ProviderName;
    }

  // [ Methods ]

    public override RsbItem CopyMatching(string u, bool hideAttributes) {
      ProfileProvider t_Context = new ProfileProvider(c_MelmeTro);

      t_Context.Filter = u;
      RsbItem retVal = t_Context;

      return retVal;
    }

    public override string GetAttr(string u, bool hideAttributes) {
      RsbItem t_InputParams = c_MelmeTro.NewItem();
      t_InputParams.SetAttribute("action", "get");
      RsbItem t_OutputParams = c_MelmeTro.NewItem();
      RsbItem t_PriorOutputParams = c_MelmeTro.NewItem();
      // Passing this instance lets the operation reach LoadProfiles on the same cache that is read
      // next.
      c_MelmeTro.ProcessRequest(x_ProfileOperation, t_InputParams, this, t_OutputParams, t_PriorOutputParams);

      string retVal = (string)x_Cache.Get(u);

      return retVal;
    }

    public override void SetAttribute(string u, string v) {
      RsbItem t_InputParams = c_MelmeTro.NewItem();
      // A null value becomes a delete request that carries an empty value.
      if (v == null) {
        t_InputParams.SetAttribute("action", "delete");
        t_InputParams.SetAttribute("profile:"+u, "");
      } else {
        t_InputParams.SetAttribute("action", "update");
        t_InputParams.SetAttribute("profile:"+u, v);
      }
      RsbItem t_OutputParams = c_MelmeTro.NewItem();
      RsbItem t_PriorOutputParams = c_MelmeTro.NewItem();
      c_MelmeTro.ProcessRequest(x_ProfileOperation, t_InputParams, this, t_OutputParams, t_PriorOutputParams);
    }

    public override ObjectList GetMatchingNames(string u, bool hideAttributes) {
      ObjectList t_KeysCollection = new ObjectList();


      if (u == null) {
        u = "*";
      }

      if (!this.Filter.Equals("*")) {
        // Any Filter other than "*" replaces the caller's pattern entirely.
        u = this.Filter;
      }

      try {
        RsbItem t_InputParams = c_MelmeTro.NewItem();
        t_InputParams.SetAttribute("action", "get");   
        RsbItem t_OutputParams = c_MelmeTro.NewItem();
        RsbItem t_PriorOutputParams = c_MelmeTro.NewItem();
        // Failures of the get request are swallowed, so the listing falls back to whatever the
        // cache already holds.
        c_MelmeTro.ProcessRequest(x_ProfileOperation, t_InputParams, this, t_OutputParams, t_PriorOutputParams);
      } catch (System.Exception) {
      }

      for (ObjectEnumerator iter = x_Cache.CreateEnumerator(); iter.HasNext(); ) {
        string t_Key = (string)iter.NextItem();
        if (GlobMatcher.IsMatch(t_Key, u ) && GlobMatcher.IsMatch(t_Key, this.Filter )){
          t_KeysCollection.Add(t_Key);
        }
      }

      t_KeysCollection.Sort();
      return t_KeysCollection;
    }

    public void LoadProfiles( RequestContext u, RsbItem v ) {
      ObjectList t_Results = v.FindNames("profile:*");
      // The cache is cleared before refilling so that names no longer in the result disappear. For
      // example, "profile:theme"="dark" is cached as "theme"="dark".
      x_Cache.Clear();
      for (int i = 0; i < t_Results.GetCount(); i++) {
        string t_Key = (string)t_Results.GetAt(i);
        string t_Value = v.GetAttribute(t_Key);
        t_Key = StringHelper.SubstringFrom(t_Key, "profile:".Length);
        x_Cache.Set(t_Key,t_Value);
      }
    }
  }
}
