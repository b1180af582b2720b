/*
 * Formatter that shortens a file path. With no parameter, it cuts the web application's physical
 * root out of the value and turns backslashes into slashes. With a parameter, it keeps the part of
 * the value's base that follows the parameter's base, when the one starts with the other. One
 * leading slash is always trimmed before returning.
 */
using System;
using System.Web;
using MelmeTro.FeedOps;
using MelmeTro.Providers;
using System.Xml.XPath;

namespace MelmeTro.Formatters
{
  public class torelativepath : SingleValueNotNullFormatter, RSBFormatter
  {
    public String Info()
    {
      return "<rsb:info title='[rss:attr | " + RSBProviders.GetProviderName(this) + "([path])]' desc='Make an absolute file path relative to the web application root.'>" +
                Core.FPATHNS +
                "<input value='path' desc='The path will be used to get relative path.'/>" +
                "<output desc='Relative URL path.'/>" +
                "</rsb:info>";
    }

    public override String Format(String aval, String[] param)
    {
      // Only values that RSBProviders.IsValid rejects are rewritten. The rest go straight to the
      // leading-slash trim at the end.
      if(!RSBProviders.IsValid(aval)) {
        if(param.Length < 1)
        {
          //Nothing was passed in, 
          if(HttpContext.Current == null)
          {
            throw new RSBException(RSBProviders.GetProviderName(this), "The formatter " + RSBProviders.GetProviderName(this) + " can only be called from a web server containing a valid HTTP Context.");
          }

         
          String nfo = "";
          try
          {
            // Reading PhysicalApplicationPath inside a try makes any failure report the same
            // missing-context error as a null HttpContext.
            nfo = HttpContext.Current.Request.PhysicalApplicationPath;
          }
          catch (Exception nfoEx)
          {
            throw new RSBException(RSBProviders.GetProviderName(this), "The formatter " + RSBProviders.GetProviderName(this) + " can only be called from a web server containing a valid HTTP Context.");
          }

          // Example: with root C:\site\ and value C:\site\img\a.png, the root is cut out to give
          // img\a.png, then img/a.png. Only the first occurrence is removed, wherever it appears
          // in the value.
          int pos = aval.IndexOf( nfo );
          if(pos > -1)
          {
            aval = aval.Substring(0, pos) + aval.Substring(pos + nfo.Length);

            //Replace "\" with "/" for all OS
            aval = aval.Replace("\\", "/");
          }
          else
          {
            //This is only relevant to absolute paths
            throw new RSBException(RSBProviders.GetProviderName(this), "Path cannot be made relative to the web application root.");
          }
        }
        else
        {
          //ok, use one that was passed in.
          Object dir, relTo;
          try
          {
            // Both paths pass through RSBFilePath.Base before comparison. Any failure there is
            // reported as a single relative-path error.
            dir = new RSBFilePath(aval).Base();
            relTo = new RSBFilePath(param[0]).Base();
          }
          catch (Exception fileEx)
          {
            throw new RSBException(RSBProviders.GetProviderName(this), "Path cannot be made relative to the specific path.");
          }
          // If the value's base does not start with the parameter's base, aval keeps its original
          // text rather than dir.
          if(((String)dir).StartsWith((String)relTo))
          {
            //It does start with it, make them relative
            aval = RSBProviders.After((String)dir, (String)relTo, "");
            // After is called with "" as its third argument. Only one leading
            // RSBFilePath.Separator is dropped, so the result does not begin with a separator.
            if(((String)aval).StartsWith(RSBFilePath.Separator))
              //Drop the leading separator
              aval = ((String)aval).Substring(1);
          }
        }
      }

      //Make sure it does not start with "/", so that it can be called with the application path.
      if(((String)aval).StartsWith("/"))
        aval = ((String)aval).Substring(1);
      
      return (String)aval;
    }

  }
}
