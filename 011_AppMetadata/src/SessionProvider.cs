/*
 * Item "_session" backed by the HTTP session of the current request. Names are lowercased on both
 * read and write, so "UserId" and "userid" refer to the same entry. Reads and writes throw
 * RSBException when there is no server path or no session, while listing then returns an empty
 * list.
 */
using System;
using MelmeTro;

namespace App.Metadata {
  sealed class SessionProvider : UnsupportedItem {
  // [ Declarations ]
    public static string ProviderName = "_session";

    public string Filter = "*";
    ServerPath c_OUTPUTFormatter = null;


  // [ Constructors ]
    public SessionProvider() {
      // The server path is captured at construction and re-captured by each copy.
      c_OUTPUTFormatter = AppContext.GetServerPath();
      base.DynamicTempName = ProviderName;
    }

  // [ Methods ]

    public override RsbItem CopyMatching(string u, bool hideAttributes) {
      SessionProvider t_Context = new SessionProvider();

      t_Context.Filter = u;
      RsbItem retVal = t_Context;

      return retVal;
    }

    public override string GetAttr(string u, bool hideAttributes) {
      string retVal = null;
      if (c_OUTPUTFormatter != null && c_OUTPUTFormatter.GetSession() != null) {
          retVal = c_OUTPUTFormatter.GetSession().GetAttribute(u.ToLower());
      } else {
          throw new MelmeTro.RSBException("rsb:session", "An http session is not associated with the current request.");
      }

      return retVal;
    }

    public override ObjectList GetMatchingNames( string u, bool hideAttributes ) {
      if (u == null) {
        u = "*";
      }

      ObjectList t_KeysCollection = new ObjectList();

      if (c_OUTPUTFormatter != null && c_OUTPUTFormatter.GetSession() != null) {
        string[] t_Keys = c_OUTPUTFormatter.GetSession().GetAttributeNames();
        for (int i = 0; i < t_Keys.Length; i++) {
          // A session key is kept only when it matches both the call's pattern, defaulting to "*",
          // and Filter.
          if (GlobMatcher.IsMatch(t_Keys[i], u) && GlobMatcher.IsMatch(t_Keys[i], this.Filter)) {
            t_KeysCollection.Add(t_Keys[i]);
          }
        }
      }

      return t_KeysCollection;
    }

    public override void SetAttribute( string u, string v ) {
      if (c_OUTPUTFormatter != null && c_OUTPUTFormatter.GetSession() != null) {
          c_OUTPUTFormatter.GetSession().SetAttribute(u.ToLower(), v);
      } else {
          throw new MelmeTro.RSBException("rsb:session", "An http session is not associated with the current request.");
      }
    }
  }
}
