/*
 * Lists feed script files (.rsb and .rsd) found under a mapped directory, optionally including
 * subdirectories. Exec reads the inputs into fields, works out a base URL when none was supplied,
 * and starts listDirectory at the mapped path. listDirectory passes each matching file, with the
 * shared context and listinfo flag, to Common.processFile, which produces the output for that
 * file. The _ctx and listInfo fields must be set by Exec before listDirectory runs.
 */
using System;
using System.IO;
using System.Resources;
using MelmeTro;

namespace MelmeTro.BeldeVio
{
    public class ListFeeds : RSBOperation
    {
        string baseURL;
        bool recurse;
        string siteURL;
        bool listInfo;

        RSBContext _ctx;

        public string Info()
        {
            return 
                @"
				<rsb:info desc='Lists the feeds currently installed in MelmeTro.' treatas='list'>
                    " + Constants.GENERALINPUTS + Constants.FEEDINPUTS + @"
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
        }

        public void Exec(RSBContext ctx)
        {
            _ctx = ctx;

            // The path input is mapped to a physical directory, which listDirectory then opens.
            string path = ctx.MapPath(ctx.GetInput("path"));
            recurse = Convert.ToBoolean(ctx.GetInput("recurse"));
            listInfo = Convert.ToBoolean(ctx.GetInput("listinfo"));

            baseURL = ctx.GetInput("baseURL");

			jobContext jCtx = ((opContext) ctx).getJobContext();

            // Without a baseURL input, the URL is built from the current HTTP request, when one
            // exists, as scheme, host, optional port and application path. Outside a web request
            // it stays null.
            if (baseURL == null)
            {
                if (System.Web.HttpContext.Current != null)
                {
                    System.Web.HttpRequest r = System.Web.HttpContext.Current.Request;

                    // The port is added only when it is not the scheme's default: port 8080 gives
                    // ":8080", while port 80 on http gives nothing.
                    string port = r.Url.IsDefaultPort ? "" : ":" + r.Url.Port;

                    baseURL = r.Url.Scheme + "://" + r.Url.Host + port + r.ApplicationPath;
                }
            }
        
            siteURL = jCtx.policy.siteURL;
            listDirectory(path);
        }

        private  void listDirectory(string path)
        {
            // In each directory, all .rsb files are processed before all .rsd files, and the
            // directory's own files come before any subdirectory.
            DirectoryInfo di = new DirectoryInfo(path);


            //Custom feeds
            foreach (FileInfo f in di.GetFiles("*.rsb"))
            {
                Common.processFile(f.FullName, _ctx, listInfo);
            }

            foreach (FileInfo f in di.GetFiles("*.rsd"))
            {
                Common.processFile(f.FullName, _ctx, listInfo);
            }
            

            // Recursion is depth-first, with each subdirectory fully listed before the next one,
            // and it uses the same context and listInfo flag throughout.
            if (recurse)
            {
                //Process subdirectories
                foreach (DirectoryInfo subdi in di.GetDirectories())
                {
                    listDirectory(subdi.FullName);
                }
            }
        }
    }
}
