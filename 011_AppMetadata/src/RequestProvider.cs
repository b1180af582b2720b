/*
 * Read-only view of the current HTTP request, published as "_request", with transfer as the only
 * write. A name may carry a category before its first colon. With no category it is a general
 * parameter or "body"; the categories are qstring or querystring, form, server,
 * auth:isauthenticated and other:applicationpath. When there is no server path, reads return null,
 * listings are empty and transfer does nothing.
 */
using System;
using MelmeTro;

namespace App.Metadata {
  sealed class RequestProvider : UnsupportedItem {
  // [ Declarations ]
    public static string ProviderName = "_request";

    public string Filter = "*";

    ServerPath c_OUTPUTFormatter = null;


  // [ Constructors ]
    public RequestProvider() {
      // The server path is captured once at construction; each copy made by CopyMatching captures
      // it again.
      c_OUTPUTFormatter = AppContext.GetServerPath();
      base.DynamicTempName = ProviderName;
    }

  // [ Methods ]

    public override RsbItem CopyMatching(string u, bool hideAttributes) {
      RequestProvider t_Context = new RequestProvider();

      t_Context.Filter = u;
      RsbItem retVal = t_Context;

      return retVal;
    }

    public override string GetAttr( string u, bool hideAttributes ) {
      string retVal = null;
      string t_Item = u;
      string t_Category = "";

      // Only the category is lowercased. "Form:Name" gives category "form" and item "Name", and
      // "a:b:c" gives "a" and "b:c".
      int u_DotIndex = u.IndexOf(":");
      if (u_DotIndex == -1) {
        // No dot notation found.
        t_Item = u;
      } else {
        // Found dot notation.
        t_Category = StringHelper.SubstringRange(u, 0, u_DotIndex).ToLower();
        t_Item = StringHelper.SubstringFrom(u, u_DotIndex+1);
      }

      if (c_OUTPUTFormatter != null) {
        ServerConfig t_Request = c_OUTPUTFormatter.GetRequest();
        if (t_Category.Equals("")) {
          // "body" is matched case-insensitively and only without a category; read failures are
          // wrapped in RSBException.
          if (u.ToLower().Equals("body")) {
            try {
              return t_Request.ReadBody();
            } catch (System.IO.IOException t_Ex) {
              throw new MelmeTro.RSBException( "_request.body", "Could not read request body." + ExceptionFormatter.GetStackTrace(t_Ex));
            }
          }
          retVal = t_Request.GetParam(t_Item);
        } else if (t_Category.Equals("qstring") || t_Category.Equals("querystring")) {
          retVal = t_Request.GetQueryString(t_Item);
        } else if (t_Category.Equals("form")) {
          retVal = t_Request.GetForm(t_Item);
        } else if (t_Category.Equals("server")) {
          retVal = t_Request.GetServerVariable(t_Item);
        } else if (t_Category.Equals("auth")) {
          if (t_Item.ToLower().Equals("isauthenticated")) {
            // The boolean is turned into text by concatenation, giving "True" or "False".
            retVal = "" + t_Request.IsAuthenticated();
          }
        } else if (t_Category.Equals("other")) {
          if (t_Item.ToLower().Equals("applicationpath")) {
            // A null application path is returned as the empty string.
            retVal = t_Request.GetApplicationPath() ?? "";
          }
        }
      }

      // Unknown categories, and unknown names within auth or other, leave the result null.
      return retVal;
    }

    public override void SetAttribute( string u, string v ) {

      string t_Category = "";
      string t_Item = u;

      int u_DotIndex = u.IndexOf(":");
      if (u_DotIndex == -1) {
        // No dot notation found.
        t_Item = u;
      } else {
        // Found dot notation.
        t_Category = StringHelper.SubstringRange(u, 0, u_DotIndex).ToLower();
        t_Item = StringHelper.SubstringFrom(u, u_DotIndex+1);

      }

      // The category is ignored, so "x:transfer" also transfers; the name is matched
      // case-sensitively.
      if (t_Item.Equals("transfer")) {
        if (c_OUTPUTFormatter != null) {
          c_OUTPUTFormatter.GetRequest().Transfer(v);
        }
      } else {
        throw new MelmeTro.RSBException( "rsb:item", "You cannot set this attribute of the http request.");
      }

    }

    public override ObjectList GetMatchingNames( string u, bool hideAttributes ) {
      if (u == null) {
        u = "*";
      }
      ObjectList t_KeysCollection = new ObjectList();
      string t_Attribute = "";
      string[] request_keys = new string[]{"body"};

      if (c_OUTPUTFormatter != null) {
        //Query String
        string[] t_QueryString_Keys = c_OUTPUTFormatter.GetRequest().GetQueryStringKeys();
        for( int i = 0 ; i < t_QueryString_Keys.Length ; i++ ) {
          // Listed names carry their category prefix, for example "qstring:id", so they can be
          // passed straight back to GetAttr.
          t_Attribute = "qstring:"+t_QueryString_Keys[i];
          if (GlobMatcher.IsMatch(t_Attribute, u) && GlobMatcher.IsMatch(t_Attribute, this.Filter)) { t_KeysCollection.Add(t_Attribute); } ;
        }
        //Form
        string[] t_Form_Keys = c_OUTPUTFormatter.GetRequest().GetFormKeys();
        for( int i = 0 ; i < t_Form_Keys.Length ; i++ ) {
          t_Attribute = "form:"+t_Form_Keys[i];
          if (GlobMatcher.IsMatch(t_Attribute, u) && GlobMatcher.IsMatch(t_Attribute, this.Filter)) { t_KeysCollection.Add(t_Attribute); } ;
        }
        //Server
        string[] t_Server_Keys = c_OUTPUTFormatter.GetRequest().GetServerVariableKeys();
        for( int i = 0 ; i < t_Server_Keys.Length ; i++ ) {
          t_Attribute = "server:"+t_Server_Keys[i];
          if (GlobMatcher.IsMatch(t_Attribute, u) && GlobMatcher.IsMatch(t_Attribute, this.Filter)) { t_KeysCollection.Add(t_Attribute); } ;
        }
        for( int i = 0 ; i < request_keys.Length ; i++ ) {
          t_Attribute = (string)request_keys[i];
          // "body" is tested only against Filter, not the call's pattern. The listing is unsorted:
          // query names, form names, server variables, then body.
          if (GlobMatcher.IsMatch(t_Attribute, this.Filter)) { t_KeysCollection.Add(t_Attribute); } ;
        }
      }

      return t_KeysCollection;
    }
  }
}
