/*
 * Formatters that turn a path string into a server file path or a URL for the current web request.
 * toabsolutepath maps an application-relative path through Server.MapPath, and pathtoabsolute
 * inherits it unchanged. tourl builds a full URL from the request's scheme, user info, host, port
 * and directory, and urlresolve resolves a path with Control.ResolveUrl. Each Info method returns
 * an XML-like description of the formatter's parameters and output. toabsolutepath and tourl throw
 * RSBException when MIRORELHttpModule.Current is null or when building the result fails.
 */
namespace MelmeTro.Formatters {
  using System;
  using System.Web;
  using System.Web.UI;

  public class toabsolutepath : SingleValueNotNullFormatter, RSBFormatter {
    private string formatterName = "toabsolutepath";

    public String Info() {
      return "<mirorel:info title='[rss:attr | " + formatterName + "()]' desc='Makes a relative web application file path absolute.'><ns prefix='Path'           name=http://www.melmetro.com/formatters/path /><output desc='Absolute file path.'/></mirorel:info>";
    }

    public override string Format(string aval, string[] param) {
      if (MIRORELHttpModule.Current == null)
        throw new RSBException(formatterName, "The formatter " + formatterName + " can only be called from a web server containing a valid HTTP Context.");

      // Null, empty or slash-rooted input gets a "~" prefix so MapPath treats it as
      // application-relative, e.g. "/img/a.png" becomes "~/img/a.png", and null becomes "~".
      if ((aval == null) || (aval.Length == 0) || (aval.StartsWith(@"/")))
        aval = "~" + aval;

      string serverpath;
      try {
        serverpath = System.Web.HttpContext.Current.Server.MapPath(aval);
      } catch {
        throw new RSBException(formatterName, "The formatter " + formatterName + " can only be called from a web server containing a valid HTTP Context.");
      }

      return serverpath;
    }
  }

  /// <summary>
  /// Alias name with identical behaviour, since it adds nothing to its base class.
  /// </summary>
  public class pathtoabsolute: toabsolutepath, RSBFormatter {}

  public class tourl : RSBFormatter {
    public string Info() {
      return "<mirorel:info title='[rss:attr | tourl([encodeslashes][,host])]' desc='Converts the path represented by the attribute value into a valid url.'><ns prefix='Path'           name=http://www.melmetro.com/formatters/path /><input name='encodeslashes' desc='Whether to encode slashes' default='true'/><input name='host' desc='The host of url.'/><output desc='A valid url for the current excecution.'/></mirorel:info>";
    }
    public string Format(string[] aval, string[] param) {
      bool encodeSlashes = true;
      // Slash encoding stays on unless param[0] is given and is not "true" after trimming,
      // compared without case.
      if ((param != null) && (param.Length > 0) && !VarUtils.IsNullOrEmpty(param[0]))
        encodeSlashes = StringUtils.EqualsIgnoreCase("true", StringUtils.Trim(param[0]));

      //The formatter can only be called from a web server containing a valid HTTP Context.
      if (MIRORELHttpModule.Current == null)
        throw new RSBException(this.GetType().Name, "The formatter " + this.GetType().Name + " can only be called from a web server containing a valid HTTP Context.");

      try {
        //Get the host.
        string host = "";
        string portHttp = "80";
        string portHttps = "443";
        string url = "";

        string scheme = HttpContext.Current.Request.Url.Scheme;
        string url_port = HttpContext.Current.Request.Url.Port.ToString();
        string userInfo = HttpContext.Current.Request.Url.UserInfo;
        string hostName = HttpContext.Current.Request.Url.Host;
        string requestPath = HttpContext.Current.Request.Path;

        // param[1] replaces only the host name; scheme, user info and port still come from the
        // request.
        if ((param != null) && (param.Length > 1) && !VarUtils.IsNullOrEmpty(param[1]))
          hostName = param[1];

        // The current request directory including its trailing slash, e.g. "/app/sub/page.aspx"
        // gives "/app/sub/".
        var u = requestPath.Substring(0, requestPath.LastIndexOf('/') + 1);

        // The port is appended only when it is neither 80 nor 443, whichever scheme is in use.
        host = scheme + Uri.SchemeDelimiter;

        //If userInfo has been specified add that too
        if (!VarUtils.IsNullOrEmpty(userInfo))
          host += userInfo + "@";

        //Add host.
        host += hostName;

        //Add the port unless it is a default one.
        if (!StringUtils.EqualsIgnoreCase(url_port, portHttp) && !StringUtils.EqualsIgnoreCase(url_port, portHttps))
          host += ":" + url_port;

        //If no url is specified, return the url of the current directory.
        if ((aval == null) || (aval.Length == 0) || (aval[0] == null)) {
          url = host + u;
          return url;
        }

        string hrefPath = aval[0];
        // "~" paths are rooted at the application path with a trailing slash, and "~/" is removed,
        // e.g. "~/a/b.aspx" under "/app" yields host "…/app/" and path "a/b.aspx".
        if (hrefPath.StartsWith("~")) {
          host += HttpContext.Current.Request.ApplicationPath;

          //Make sure there's a "/" path to represent the root of the application
          if (!host.EndsWith("/"))
            host += "/";

          hrefPath = VarUtils.Replace(hrefPath, "~/", "");
        }
        else {
          // Any other path, even one starting with a slash, is taken relative to the current
          // directory: "/x.aspx" requested from "/app/sub/page.aspx" becomes "…/app/sub/x.aspx".
          if (hrefPath.StartsWith("/"))
            hrefPath = StringUtils.Substring(hrefPath, 1);
          host += u;
        }

          // paths[0] is treated as the path to encode, and paths[1], if present, is appended after
          // "?" without encoding.
          string[] paths = DataBinder.SplitPath(hrefPath, '?');

          url = host;
          // With encodeSlashes off, each character but '/' is encoded on its own so slashes
          // survive; otherwise the whole path is encoded and '/' becomes "%2f".
          if (!encodeSlashes) {
            for (int i = 0; i < paths[0].Length; i++) {
              if (paths[0][i] != '/')
                url += HttpUtility.UrlEncode(Convert.ToString(paths[0][i]));
              else
                url += paths[0][i];
            }
          }
          else {
            url += HttpUtility.UrlEncode(paths[0]);
          }

          if (paths.Length > 1)
            url += "?" + paths[1];

        return url;
      }
      catch {
        // Every failure inside the block is reported as a missing HTTP context, whatever its real
        // cause.
        throw new RSBException(this.GetType().Name, "The formatter " + this.GetType().Name + " can only be called from a web server containing a valid HTTP Context.");
      }
    }
  }

  public class urlresolve : SingleValueNotNullFormatter, RSBFormatter {
    public string Info() {
      return "<mirorel:info title='[rss:attr | urlresolve()]' desc='Makes a relative path relative to the application root.'><ns prefix=HTML             name=http://www.melmetro.com/formatters/html /><output desc='Relative file path.'/></mirorel:info>";
    }

    public override string Format(string aval, string[] param) {
      // Same "~" prefixing as toabsolutepath, so slash-rooted or empty paths resolve against the
      // application root.
      if ((VarUtils.IsNullOrEmpty(aval)) || (aval.StartsWith(@"/"))) {
        aval = "~" + aval;
      }

      Control control = new Control();

      return control.ResolveUrl(aval);
    }
  }
}
