/*
 * Item named "_log" that keeps the last info and error message. Each write is also passed to the
 * context's cacheStore together with the output clock. Reads return the stored message for "info"
 * or "error" and null for any other name. CopyMatching returns this same instance, so every copy
 * shares the stored messages.
 */
using System;
using MelmeTro;

namespace App.Metadata {
  sealed class LogProvider : UnsupportedItem {
  // [ Declarations ]
    public static string ProviderName = "_log";

    internal TimeUtil Logger = null;
    internal RequestContext Context = null;
    internal string InfoMessage = "";
    internal string ErrorMessage = "";


  // [ Constructors ]
    public LogProvider(RequestContext f_Brisaro) {
      base.DynamicTempName = ProviderName;
      this.Context = f_Brisaro;
    }

  // [ Methods ]

    public override RsbItem CopyMatching(string u, bool hideAttributes) {
      RsbItem retVal = this;

      return retVal;
    }

    public override string GetAttr(string u, bool hideAttributes) {
      string retVal;
      if (u.ToLower().Equals("info")) {
          retVal = this.InfoMessage;
      } else if (u.ToLower().Equals("error")) {
          retVal = this.ErrorMessage;
      } else {
          retVal = null;
      }
      return retVal;
    }

    public override void SetAttribute(string u, string v) {
      if (Logger == null) {
        // Logger is fetched from the context on the first write. While it stays null, writes are
        // dropped and the stored messages do not change.
        Logger = Context.cacheStore;
      }
      if (Logger != null) {
        // Names are compared case-insensitively, and names other than info and error are ignored.
        if (u.ToLower().Equals("info")) {
          this.InfoMessage = v;
          Logger.Write(Context.outputOptions.Clock, "info", v);
        } else if (u.ToLower().Equals("error")) {
          this.ErrorMessage = v;
          Logger.Write(Context.outputOptions.Clock, "error", v);
        }
      }
    }

    public override ObjectList GetMatchingNames(string u, bool hideAttributes) {
      // The list is always these two names, whatever pattern is passed.
      ObjectList t_KeysCollection = new ObjectList();

      t_KeysCollection.Add("error");
      t_KeysCollection.Add("info");

      return t_KeysCollection;
    }
  }
}
