/*
 * Item "_rsb" with a single readable attribute, "script". It returns the full path of the root
 * script being run, with slashes normalized. When a server path exists and the normalized
 * application path occurs in that path and is shorter, the result is rewritten to start with "~/".
 * Any other name reads as null.
 */
using System;
using MelmeTro;

namespace App.Metadata {
  sealed class ScriptProvider : UnsupportedItem {
  // [ Declarations ]
    public static string ProviderName = "_rsb";

    public string Filter = "*";

    RequestContext c_MelmeTro = null;


  // [ Constructors ]
    public ScriptProvider(RequestContext c_MelmeTro) {
      this.c_MelmeTro = c_MelmeTro;
      base.DynamicTempName = ProviderName;
    }

  // [ Methods ]

    public override RsbItem CopyMatching(string u, bool hideAttributes) {
      ScriptProvider t_Context = new ScriptProvider(c_MelmeTro);

      t_Context.Filter = u;
      RsbItem retVal = t_Context;

      return retVal;
    }

    public override string GetAttr(string u, bool hideAttributes) {
      string retVal = null;
      // The root provider's root is cast to ScriptBlock, so it must be one.
      ScriptBlock t_Script = (ScriptBlock)c_MelmeTro.outputOptions.RootApiProvider.GetRoot();
      string t_ReleaseDir;

      if (u.Equals("script")) {
        t_ReleaseDir = WebUtils.NormalizeSlashes(WebUtils.ToFullPath(t_Script.GetRequestPath()));
        ServerPath page = AppContext.GetServerPath();
        retVal = t_ReleaseDir;
        if (page != null) {
          string applicationPath = WebUtils.NormalizeSlashes(c_MelmeTro.outputOptions.ApplicationPath);
          // For example, the path "/site/app/pages/a.rsb" with application path "/site/app/"
          // becomes "~/pages/a.rsb".
          if (t_ReleaseDir.IndexOf(applicationPath) != -1 && applicationPath.Length < t_ReleaseDir.Length) {
            retVal = "~/"+StringHelper.SubstringFrom(t_ReleaseDir, applicationPath.Length);
          }
        }
      }

      return retVal;
    }

    public override ObjectList GetMatchingNames(string u, bool hideAttributes) {
      // A fixed list that ignores the pattern and Filter.
      ObjectList t_KeysCollection = new ObjectList();

      string[] request_keys = new string[]{"script"};
      for(int i = 0; i < request_keys.Length; i++) {
        t_KeysCollection.Add(request_keys[i]);
      }

      return t_KeysCollection;
    }
  }
}
