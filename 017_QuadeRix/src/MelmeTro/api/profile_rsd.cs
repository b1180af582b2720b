/*
 * Serves the profile.rsd settings endpoint. The constructor declares the endpoint's inputs,
 * setting attributes and output, lists the methods it accepts, and adds an admin-role restriction.
 * Exec runs a referer check that can end the call with a 403. Otherwise it sets a framing header
 * and applies two blocks to the same context: one built for get that runs portGetProfile, and one
 * built for put, merge and patch that runs portSetProfile. The static helpers at the end each wrap
 * one library call and ignore their trailing parameters.
 */
namespace MelmeTro.api {
  using System.Web;
  using System.Web.UI.Design;
  using System.Data.Common;
  using System.Collections;
  using Microsoft.Win32;
  using System.Security.Cryptography;
  using QuadeRix;

  sealed class profile_rsd : HelpPageBase, IKeywordResolver {
      /// <summary>
      /// Holds a single TemplateGroupCollection field and has no other members.
      /// </summary>
      internal sealed class TemplateGroupsHolder {
          internal System.Web.UI.Design.TemplateGroupCollection TemplateGroups;
      }
    public profile_rsd () : base(null, null, null, @"*") {
      // The operation is named after the endpoint path, and default validation is switched on
      // before the description is attached.
      OperationInfo t_rsd = new OperationInfo(@"profile.rsd");
      t_rsd.SetDefaultValidate(true);
      // The resource is marked as a singleton list. It accepts an optional type input, and the *
      // wildcard accepts any other named input. Every setting attribute is optional:
      // HeartbeatInterval is typed int, NotifyWindowsEvent and NotifyStopStart are bool, and
      // ProxyType is limited to None, Tunnel, SOCKS4, SOCKS5 and HTTP.
      t_rsd.Connect(@"<rsb:info title=""Profile"" description=""The configuration settings for your personal profile."" treatas=""list"" properties=""singleton"" >
<input name=""type"" description=""The profile type."" required=""False"" />
<input name=""*"" description=""The profile properties."" required=""False"" />
<attr name=""HeartbeatInterval"" description=""The interval in which the application will perform scheduled tasks such as sending files to your trading partners."" xs:type=""int"" required=""False"" />
<attr name=""NotifyEmail"" description=""Send an email to the specified email addresses when an error is encountered."" xs:type=""string"" required=""False"" />
<attr name=""NotifyEmailFrom"" description=""The sender of notification emails."" xs:type=""string"" required=""False"" />
<attr name=""NotifyEmailTo"" description=""The receiver of notification emails."" xs:type=""string"" required=""False"" />
<attr name=""NotifyEmailSubject"" description=""The subject of notification emails."" xs:type=""string"" required=""False"" />
<attr name=""NotifyEmailServer"" description=""The host name or IP address of your SMTP server."" xs:type=""string"" required=""False"" />
<attr name=""NotifyEmailUser"" description=""The username to authenticate to your SMTP server."" xs:type=""string"" required=""False"" />
<attr name=""NotifyEmailPassword"" description=""The password to authenticate to your SMTP server."" xs:type=""string"" required=""False"" />
<attr name=""NotifyEmailPort"" description=""The port of your SMTP server."" xs:type=""string"" required=""False"" />
<attr name=""NotifyEmailSSLMode"" description=""The SSL mode of your SMTP server."" xs:type=""string"" required=""False"" />
<attr name=""NotifyWindowsEvent"" description=""Write error messages to the Windows Application Event Log."" xs:type=""bool"" required=""False"" />
<attr name=""NotifyStopStart"" description=""Log when the application starts and stops in the event log."" xs:type=""bool"" required=""False"" />
<attr name=""ProxyType"" description=""The type of proxy to connect through."" xs:type=""string"" values=""None,Tunnel,SOCKS4,SOCKS5,HTTP"" required=""False"" />
<attr name=""ProxyHost"" description=""The host name or IP address of the proxy."" xs:type=""string"" required=""False"" />
<attr name=""ProxyPort"" description=""The port of your proxy."" xs:type=""string"" required=""False"" />
<attr name=""ProxyUser"" description=""The username to use when authenticating to your proxy."" xs:type=""string"" required=""False"" />
<attr name=""ProxyPassword"" description=""The password to use when authenticating to your proxy."" xs:type=""string"" required=""False"" />
<attr name=""ProxyAuthscheme"" description=""The auth scheme to use when authenticating to your proxy."" xs:type=""string"" required=""False"" />
<output name=""*"" description=""The profile properties.""/>
</rsb:info>");
      // These are the method names the two blocks in Exec are created with: get for reading, and
      // put, merge and patch for writing.
      t_rsd.SetMethods("get, put,merge,patch");
      D(t_rsd);
      // Access is limited to the listed roles, melmetro_admin and Administrators.
      RestrictKeyword restriction = new RestrictKeyword(0, @"admin", @"melmetro_admin,Administrators", null, true, b());
      S(restriction);
    }

    protected internal override void Exec (ScriptContext ctxi) {
      IFileAccessor accessor = ContextFactory.CreateWrapper();
      if ((accessor != null && ctxi.Format.Validity.Depth() <= 1)) {
        IFileInfoReader request = accessor.CreateRequest();
        if ((request != null)) {
          string referer = request.GetFormValue("referer");
          string host = request.GetFormValue("host");
          // The request gets a 403 unless the referer form value is non-empty and its host and
          // port are the host value. The check runs only
          // when a wrapper and a request exist and the format check passes.
          if (!(!RsbUtilities.IsNullOrEmpty(referer) && RsbUtilities.IsRefererFromHost(referer, host))) {
            IDirectoryWriter forbiddenResponse = accessor.CreateResponse();
            if ((forbiddenResponse != null)) {
              forbiddenResponse.SetStatusCode2(403);
            }
            // Returning here also skips the X-Frame-Options header and both blocks below. The
            // return happens even when no response object was created to carry the 403.
            return;
          }
        }
      }
      // A fresh wrapper is created instead of reusing the first one. The same depth condition
      // gates the header, so a depth of 2 leaves it unset.
      IFileAccessor headerAccessor = ContextFactory.CreateWrapper();
      if ((headerAccessor != null && ctxi.Format.Validity.Depth() <= 1)) {
        IDirectoryWriter response = headerAccessor.CreateResponse();
        response.SetHeader("X-Frame-Options", "SAMEORIGIN");
      }
      // The first argument is the method list for this block. The callback runs portGetProfile
      // with _meta and passes the same I() and b() values that are then handed to the block
      // itself.
      HelpPageBase getBlock = new HelpPageBase("get", null, null, "*", new ItemCallback(delegate (ScriptContext ctxi_1) { RSBCallKeyWord.Execute(new RSBCallKeyWord(@"portGetProfile", null, null, @"_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, true, (ItemCallback)null, (ItemCallback)null, (ItemCallback)null, (ItemCallback)null, (ErrorCallback)null), ctxi_1); return; }), (ErrorCallback)null, (ItemCallback)null);
      getBlock.v(b());
      getBlock.L(I());
      // The get block is applied before the set block, and both receive the same context on every
      // call that passes the referer check.
      HelpPageBase.ApplyContext(getBlock, ctxi);
      // Mirrors the get block for put, merge and patch, calling portSetProfile instead; every
      // other argument is the same.
      HelpPageBase setBlock = new HelpPageBase("put,merge,patch", null, null, "*", new ItemCallback(delegate (ScriptContext ctxi_1) { RSBCallKeyWord.Execute(new RSBCallKeyWord(@"portSetProfile", null, null, @"_meta", null, null, null, null, null, null, null, null, null, null, null, null, null, I(), b(), null, null, null, null, null, null, true, (ItemCallback)null, (ItemCallback)null, (ItemCallback)null, (ItemCallback)null, (ErrorCallback)null), ctxi_1); return; }), (ErrorCallback)null, (ItemCallback)null);
      setBlock.v(b());
      setBlock.L(I());
      HelpPageBase.ApplyContext(setBlock, ctxi);
    }

    /// <summary>
    /// Returns this instance, so the page is its own root keyword.
    /// </summary>
    public HelpPageBase GetRootKeyWord () { return this; }
    public void ExecRSB (ScriptContext ctxi) { HelpPageBase.ApplyContext(this, ctxi); }
    /// <summary>
    /// Both parameters are ignored. Each call returns a new generator from
    /// RandomNumberGenerator.Create, which the caller owns and disposes.
    /// </summary>
    internal static RandomNumberGenerator CreateRandomGenerator (short unusedShort, char unusedChar) {
      return RandomNumberGenerator.Create();
    }
    /// <summary>
    /// Scans the table's values, not its keys, comparing with Equals, so a null value matches a
    /// null entry. The two numeric parameters are ignored.
    /// </summary>
    internal static bool ContainsTableValue<T0, T1> (T1 table, T0 value, short unusedShort, int unusedInt) where T1 : Hashtable {
      return table.ContainsValue(value);
    }
    /// <summary>
    /// The key is cast through object to string, so any T1 other than string throws
    /// InvalidCastException at run time.
    /// </summary>
    internal static void SetConnectionValue<T0, T1, T2> (T2 builder, T1 key, T0 value, short unusedShort, int unusedInt) where T1 : class where T2 : DbConnectionStringBuilder {
      builder[(string)(object)key] = value;
    }
    /// <summary>
    /// Has the same single field as TemplateGroupsHolder, plus an explicit empty internal
    /// constructor.
    /// </summary>
    internal sealed class TemplateHolder { internal TemplateGroupCollection TemplateGroups; internal TemplateHolder() {  } }

      internal static System.Collections.Specialized.NameValueCollection GetHeaders<T0>(T0 request, int key1, int key2) where T0 : class
      {
          // The as cast yields null for anything that is not an HttpRequest, and reading Headers
          // on null then throws NullReferenceException. key1 and key2 are ignored.
          return (request as System.Web.HttpRequest).Headers;
      }
  }
}
