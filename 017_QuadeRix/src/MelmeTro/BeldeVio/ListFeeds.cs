/*
 * Lists the .rsb and .rsd feed scripts in a mapped directory as output items. Exec stores the
 * context and the recurse and listinfo flags in fields, works out a base URL and the application
 * folder, and returns with no items if the requested directory lies outside that folder.
 * processDirectory then hands each script to RsbUtilities.WriteFeedOutputs, .rsb files before .rsd
 * files, and descends into subdirectories when recurse is set. IsWithinBaseDir is also used by
 * ListConnectors to check its info file path.
 */
using System;
using System.Web;
using System.IO;
using QuadeRix;

namespace MelmeTro.BeldeVio
{ 
    /// <summary>
    /// This is an RSBOperation. 
    /// 
    /// This operation lists the feed scripts (.rsb and .rsd files) found in a directory. 
    /// </summary>
    public class ListFeeds : RSBOperation
    {
        string baseDir   = null;
        string baseURL   = null;
        bool   recurse   = false;
        bool   listInfo  = false;
        /// <summary>
        /// Set by Exec and read by processDirectory when writing each feed's outputs.
        /// </summary>
        RSBContext cx    = null; 

        public string Info()
        {
            return 
				@"
				<rsb:info desc='Lists the feeds currently installed in MelmeTro.' treatas='list'>
                    " + ProfileHelper.RsbNamespaceDecl + ProfileHelper.RfcNamespaceDecl + @"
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

		public void Exec( RSBContext cx ) 
		{
			this.cx             =   cx;
			// This local holds the mapped target directory and hides the field of the same name,
			// which is set to the application folder further down.
			Object baseDir      =   cx.MapPath (cx.GetInput ("path"));
            recurse             =   ReadOnlyItemException.ParseBool(cx.GetInput ("recurse"), 238, 182);
            listInfo            =   ReadOnlyItemException.ParseBool(cx.GetInput ("listinfo"), 632, 544);
            baseURL             =   cx.GetInput ("baseURL");

            Object tcx = (cx as OperationContext).GetServerContext();
            // With no baseURL input and a current HTTP request, the URL is built from the scheme,
            // "://", the host, ":" plus the port unless it is the default one, and the application
            // path.
            if (baseURL == null) 
			{
                if (HttpContext.Current != null) 
				{
                    Object request = HttpContext.Current.Request;
                    Object port2 = ((HttpRequest)request).Url.IsDefaultPort ? "" : ":" + ((HttpRequest)request).Url.Port;
				
                    this.baseURL =  ((HttpRequest)request).Url.Scheme + "://" + (request as HttpRequest).Url.Host  + (port2 as String) + ((HttpRequest)request).ApplicationPath;
                }
            }
			// The application folder from the script context bounds which directories may be
			// listed.
			this.baseDir       =   (tcx as ScriptContext).Format.D;
			
			// A path outside the folder yields an empty list, not an error.
			if (!IsWithinBaseDir (this.baseDir, (string) baseDir))
			{
				return;
			}
			processDirectory ((string) baseDir);
            
        }
        /// <summary>
        /// Compares full paths, so "." and ".." segments are resolved first; a null or empty root
        /// allows any directory.
        /// </summary>
        internal static bool IsWithinBaseDir (string root, string directory)
        {
            if (String.IsNullOrEmpty (root))
            {
                return true;
            }
            char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            // Both paths end in exactly one separator, so root "C:\site" admits "C:\site\feeds"
            // but not "C:\site2", because "C:\site2\" does not start with "C:\site\".
            string rootFull = Path.GetFullPath (root).TrimEnd (separators) + Path.DirectorySeparatorChar;
            string dirFull = Path.GetFullPath (directory).TrimEnd (separators) + Path.DirectorySeparatorChar;
            // Ordinal, case-insensitive comparison; a directory equal to the root also passes.
            return dirFull.StartsWith (rootFull, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Writes outputs for each .rsb file and then each .rsd file directly in the directory,
        /// then, if recurse is set, does the same for each subdirectory depth-first.
        /// </summary>
        private void  processDirectory (string directory)
        {
            System.IO.FileSystemInfo dir= new DirectoryInfo(directory);
            Object files  =  (dir as DirectoryInfo).GetFiles ("*.rsb");
            for (int i=0;i<(files as FileInfo[]).Length;i++)
            {
                Object o1 =  (files as FileInfo[])[i];
                RsbUtilities.WriteFeedOutputs ((o1 as FileInfo).FullName, cx, listInfo);
            }
            files  =  ((DirectoryInfo)dir).GetFiles ("*.rsd");
            for (int i=0;i<((FileInfo[])files).Length;i++)
            {
                Object o1 =  ((FileInfo[])files)[i];
                RsbUtilities.WriteFeedOutputs ((o1 as FileInfo).FullName, cx, listInfo);
            }
            // Recursion has no depth limit and visits subdirectories in the order GetDirectories
            // returns them.
            if (recurse) 
			{
                object subs  =  (dir as DirectoryInfo).GetDirectories ();
                for (int i=0;i<((DirectoryInfo[])subs).Length;i++)
                {
                    Object o1 =  (subs as DirectoryInfo[])[i];
                     processDirectory((o1 as DirectoryInfo).FullName);
                }
            }
        }
    }
}
