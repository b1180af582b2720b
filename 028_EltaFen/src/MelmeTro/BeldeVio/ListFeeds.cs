/*
 * Lists feed scripts on disk, emitting file properties for each .rsb and .rsd file under a
 * directory. Exec maps the path input and reads the recurse and listinfo flags. When no base URL
 * is supplied, it derives one from the current HTTP request. It stops without output when the
 * mapped path lies outside the session's base path. Otherwise listFeeds walks the directory, and
 * its subdirectories when recurse is set, passing each file to ValueConverter.ShowFileProperties
 * with the shared context.
 */
using System;
using System.IO;
using MelmeTro.FileOps;
using System.Web;
using EltaFen;

namespace MelmeTro.BeldeVio
{
  public class ListFeeds : RSBOperation
  {
    private string baseURL = null;
    private string basePath = null;
    private bool recurse = false;
    private bool listinfo = false;
    RSBContext ctx = null;

    public string Info()
    {
      string info = @"
				<rsb:info desc='Lists the feeds currently installed in MelmeTro.' treatas='list'>
                    " + ServiceCatalog.RsbNamespaceDeclaration + ServiceCatalog.RfcNamespaceDeclaration + @"
                    <input name=recurse desc='To selectively recurse through sub-directories.' default='false' values='true, false'/>
                    <input name=listinfo desc='To optionally list the info of the script.' def='true' values='false, true'/>
                    <input name=path desc='List the feeds at the path specified. Ideally you should leave the default unchanged so that the path changes as you drop the .rsb in different directories.' def='.'/>
                    <input name=siteurl desc='The operation will use the siteURL to form the complete URL to be advertized for the scripts.'/>
                    <output name=title desc='The title of the script.'/> 
                    <output name=description desc='The description of the script.'/>     
                    <output name=url desc='The URL of the script.'/>    
                    <output name=infourl desc='The URL of the info (meta-data) of the script.'/>
                    <output name=cdate desc='The date on which this feed was created.'/> 
                    <output name=mdate desc='The date on which this feed was modified.'/>
                    <output name=filename desc='The filename of the script.'/>
                    <output name=infoxml desc='The metadata for the feed.'/>     
               </rsb:info>";

      return info;
    }

    public void Exec(RSBContext ctx)
    {
      this.ctx = ctx;

      string path = ctx.MapPath(ctx.GetInput("path"));

      recurse = ListFormatters.TryGetBool(ctx.GetInput("recurse"));
      listinfo = ListFormatters.TryGetBool(ctx.GetInput("listinfo"));

      baseURL = ctx.GetInput("baseURL");


      if (baseURL == null)
      {
        if (HttpContext.Current != null)
        {
          HttpRequest r = HttpContext.Current.Request;
          // The port is included only when it is not the scheme's default, so the base URL is the
          // scheme, the host, an optional :port and the application path.
          string port = r.Url.IsDefaultPort ? "" : ":" + r.Url.Port;

          baseURL = r.Url.Scheme + "://" + r.Url.Host + port + r.ApplicationPath;
        }
      }

      BusContext c = ((OperationContext)ctx).GetSession();

      basePath = c.Options.BasePath;

      // A path outside the base directory produces no items.
      if (path != null && !IsWithinBase(path, basePath))
        return;

      listFeeds(path);
    }

    private static bool IsWithinBase(string path, string baseDir)
    {
      char[] seps = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
      // Both sides are made absolute and stripped of trailing separators so that a directory
      // written with or without a final slash compares equal.
      string full = Path.GetFullPath(path).TrimEnd(seps);
      // An empty or null base directory is treated as the current directory.
      string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir).TrimEnd(seps);
      // Appending the separator to root stops a sibling that shares a prefix from passing: with
      // base /srv/feeds, /srv/feeds/a is inside but /srv/feeds2 is not. The comparison ignores
      // case.
      return full.Equals(root, StringComparison.OrdinalIgnoreCase) ||
        full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
    }

    private void listFeeds(string path)
    {
      DirectoryInfo d = new DirectoryInfo(path);
      // In each directory all .rsb files are emitted before any .rsd files, and both come before
      // subdirectories.
      FileInfo[] files1 = d.GetFiles("*.rsb");
      foreach (FileInfo file in files1)
      {
        ValueConverter.ShowFileProperties(file.FullName, ctx, listinfo);
      }

      FileInfo[] files2 = d.GetFiles("*.rsd");
      foreach (FileInfo file in files2)
      {
        ValueConverter.ShowFileProperties(file.FullName, ctx, listinfo);
      }

      // Recursion is depth-first, so a subdirectory's feeds, including those of its own
      // subdirectories, appear before those of the next sibling directory.
      if (recurse)
      {
        DirectoryInfo[] nd = d.GetDirectories();
        foreach (DirectoryInfo dd in nd)
        {
          listFeeds(dd.FullName);
        }
      }
    }
  }

}
