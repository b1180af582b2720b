/*
 * Answers a profile request by building one output item from three sources: the program's data
 * folder, the profile:* attributes returned by a synchronous profile event, and the settings
 * loaded through ProfileManager2 after it applies the request. IntProfile holds the XML fragments
 * that Info joins into the operation's description. GetUser and GetWinUser supply the web and
 * Windows identities passed to the event.
 */
using System;
using System.Web;
using System.Collections;
using System.Security.Principal;
using System.Web.Security;
using shared30l;
using QuadeRix;

namespace MelmeTro.BeldeVio {
  /// <summary>
  /// Static XML fragments used by Info; the action input lists get, update, delete and replace as
  /// its values, with get as the default.
  /// </summary>
  public class IntProfile {
    public IntProfile ()  {}
    internal static string NamespaceDeclaration = @"<ns prefix='profile' name='http://www.melmetro.com/ns?ProfileOps/v1'/>";
    internal static string ActionInputDeclaration = "<input name=action desc='The action to be performed on the profile.' values='get, update, delete, replace' default='get' req='true'/>";
    internal static string ProfileInputDeclaration = "<input name=profile:* desc='The profile attribute to be manipulated.'/>";
    internal static string ProfileOutputDeclaration = "<output name=profile:* desc='The profile as a result of the action.'/>";
  }

  public partial class Profile : RSBOperation {
    public Profile () {}

    /// <summary>
    /// Returns the ASP.NET user's name only when the current context, its user and an authenticated
    /// identity are all present; outside a web request or for an anonymous user it returns null.
    /// </summary>
    string GetUser () {
      string us = null;
      if(System.Web.HttpContext.Current != null                     &&
        System.Web.HttpContext.Current.User != null                &&                     
        System.Web.HttpContext.Current.User.Identity != null       &&
        System.Web.HttpContext.Current.User.Identity.IsAuthenticated)
      us = System.Web.HttpContext.Current.User.Identity.Name;

      return us;
    }
    
    /// <summary>
    /// Reads the Windows identity of the running thread or process; returns null when that identity
    /// is not authenticated.
    /// </summary>
    string GetWinUser ()
    {
      string us = null;
      WindowsIdentity winId = WindowsIdentity.GetCurrent ();
      
      if(winId != null && winId.IsAuthenticated) 
        us = winId.Name;
      return us;
    }

    /// <summary>
    /// Wraps the four fragments in one rsb:info element, in the order namespace, action input,
    /// profile input, output.
    /// </summary>
    public string Info() {
      return "<rsb:info desc='Manages MelmeTro profile settings.'>" + IntProfile.NamespaceDeclaration + IntProfile.ActionInputDeclaration + IntProfile.ProfileInputDeclaration + IntProfile.ProfileOutputDeclaration + "</rsb:info>";
    }

    /// <summary>
    /// Applies the action to the stored settings (MelmeTro.config), runs the "profile" event
    /// (~/events/profile.rsb) with the request inputs plus user, winuser and action, then outputs
    /// the program's data folder as default_datadir_global, the event's profile:* results and the
    /// stored settings, each overriding the one before.
    /// </summary>
    public void Exec (RSBContext ctx) {
      // Apply runs before LoadProfile, so the loaded table already reflects the requested action.
      ProfileManager2 pr = new ProfileManager2 (ctx.MapPath ("~"));
      pr.Apply (ctx);
      Hashtable prof = pr.LoadProfile ();

      RSBItem it = ctx.GetOutputItem ();
      RSBEventService eng = (RSBEventService)ctx.GetService ("event.service");
      RSBItem res;
      
      RSBItem inp = ctx.CreateItem();
      // The event works on a copy of the input item, so the user, winuser and action attributes
      // added below are not written onto the request's own input.
      inp.CopyFrom (ctx.GetInputItem());
      
      inp.SetAttr ("user", GetUser ());
      inp.SetAttr ("winuser", GetWinUser ());
      inp.SetAttr ("action", ctx.GetInput ("action")); 
      RSBItem[] ri = eng.FireEventSync ("~/events/profile", inp);
      it.SetAttr ("profile:default_datadir_global", DbHelper.ReadDataPath (ctx));
      // Only the first returned item is read, and only its attributes with the profile: prefix are
      // copied; any other attributes or items from the event are dropped.
      if(ri != null && ri.Length > 0) {
        res = ri[0];
        string[] names = res.ListAttrs ();
        for (int i=0; i<names.Length; i++)
        {
          string attrname = names[i];
          if (attrname.StartsWith ("profile:")) {
            it.SetAttr (attrname, res.GetAttr (attrname));
          }
        }
      }
      
      // The prefix is added here, so a stored key such as theme overwrites a profile:theme that
      // the event set.
      foreach(string attrname in prof.Keys)
      {
        it.SetAttr ("profile:" + attrname, (string)prof[attrname]);
      }

      // Emits the single assembled item.
      ctx.PushItem ();
    }
  }
}
