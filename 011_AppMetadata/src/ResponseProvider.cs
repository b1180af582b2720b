/*
 * Item "_response" that acts on the current HTTP response. It can add headers under a "header:"
 * category and set the status code and description. It can also redirect, write a file and switch
 * buffering. The category is split off at the first colon, and the remaining item name picks the
 * action case-sensitively. Only redirect and buffer can be read back. Without a server path,
 * nothing happens.
 */
using System;
using MelmeTro;

namespace App.Metadata {
  sealed class ResponseProvider : UnsupportedItem {
  // [ Declarations ]
    public static string ProviderName = "_response";

    public string Filter = "*";

    RequestContext v_MelmeTro = null;
    ServerPath c_OUTPUTFormatter = null;


  // [ Constructors ]

    public ResponseProvider(RequestContext v_MelmeTro) {
      this.v_MelmeTro = v_MelmeTro;
      // Both the context and the server path are captured here; the context is later used to
      // resolve file paths.
      this.c_OUTPUTFormatter = AppContext.GetServerPath();
      base.DynamicTempName = ProviderName;
    }

  // [ Methods ]

    public override RsbItem CopyMatching(string u, bool hideAttributes) {
      ResponseProvider t_Context = new ResponseProvider(v_MelmeTro);

      t_Context.Filter = u;
      RsbItem retVal = t_Context;

      return retVal;
    }

    public override string GetAttr( string u, bool hideAttributes ) {
      string t_Item, t_Category = "";
      string retVal = null;
      t_Item = u;

      int u_DotIndex = u.IndexOf(":");
      if (u_DotIndex == -1) {
        // No dot notation found.
        t_Item = u;
      } else {
        // Found dot notation.
        t_Category = StringHelper.SubstringRange(u, 0, u_DotIndex).ToLower();
        t_Item = StringHelper.SubstringFrom(u, u_DotIndex+1);
      }

      // The category is ignored on reads; names other than redirect and buffer give null.
      if (t_Item.Equals("redirect")) {
        if (c_OUTPUTFormatter != null) {
          retVal = c_OUTPUTFormatter.GetResponse().GetRedirect();
        }
      } else if (t_Item.Equals("buffer")) {
        if (c_OUTPUTFormatter != null) {
          retVal = ""+c_OUTPUTFormatter.GetResponse().GetUseBuffer();
        }
      }

      return retVal;
    }

    public override ObjectList GetMatchingNames( string u, bool hideAttributes ) {
      if (u == null) {
        u = "*";
      }

      ObjectList t_KeysCollection = new ObjectList();

      // A fixed list returned regardless of the pattern or Filter.
      string[] request_keys = new string[]{"writefile","header","redirect","statuscode"};
      for(int i = 0; i < request_keys.Length; i++) {
        t_KeysCollection.Add(request_keys[i]);
      }

      return t_KeysCollection;
    }

    public override void SetAttribute( string u, string v ) {
      string t_Item, t_Category = "";
      t_Item = u;

      int u_DotIndex = u.IndexOf(":");
      if (u_DotIndex == -1) {
        // No dot notation found.
        t_Item = u;
      } else {
        // Found dot notation.
        t_Category = StringHelper.SubstringRange(u, 0, u_DotIndex).ToLower();
        t_Item = StringHelper.SubstringFrom(u, u_DotIndex+1);
      }

      if (t_Category.Equals("header")) {
        if (c_OUTPUTFormatter != null) {
          // "header:X-Test" adds header X-Test with the value. The item checks below still run
          // afterwards, so a header named like one of those actions triggers that action too.
          c_OUTPUTFormatter.GetResponse().AddHeader(t_Item, v);
        }
      }
      if (t_Item.Equals("statuscode")) {
        if (c_OUTPUTFormatter != null) {
          // The value is converted with DortaRo.GetAsLong and cast to int.
          c_OUTPUTFormatter.GetResponse().SetStatusCode((int)DortaRo.GetAsLong( v ));
        }
      } else if (t_Item.Equals("statusdescription")) {
        if (c_OUTPUTFormatter != null) {
          c_OUTPUTFormatter.GetResponse().SetStatusDescription(v);
        }
      } else if (t_Item.Equals("redirect")) {
        if (c_OUTPUTFormatter != null) {
          try {
            c_OUTPUTFormatter.GetResponse().Redirect(v);
          } catch (System.IO.IOException t_Ex) {
            throw new MelmeTro.RSBException( "_response.redirect", "Could not redirect." + ExceptionFormatter.GetStackTrace(t_Ex));
          }
        }
      } else if (t_Item.Equals("writefile")) {
        if (c_OUTPUTFormatter != null) {
          // The path is resolved against the request context before writing; IO failures are
          // wrapped in RSBException.
          string t_FileName = WebUtils.ResolvePath(v_MelmeTro, v);

          try {
            c_OUTPUTFormatter.GetResponse().WriteFile(t_FileName);
          } catch (System.IO.IOException t_Ex) {
            throw new MelmeTro.RSBException( "_response.writefile", "Could not write the file to response." + ExceptionFormatter.GetStackTrace(t_Ex));
          }
        }
      } else if (t_Item.Equals("buffer")) {
        if (c_OUTPUTFormatter != null) {
          c_OUTPUTFormatter.GetResponse().SetUseBuffer(DortaRo.GetAsBool(v));
        }
      }

    }
  }
}
