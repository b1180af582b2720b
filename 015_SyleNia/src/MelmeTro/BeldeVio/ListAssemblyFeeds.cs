/*
 * Lists the feed scripts embedded as manifest resources in a .NET assembly, producing one output
 * item per feed. Exec picks the assembly, either the one named by the assembly input or the
 * executing assembly, and reads as text each resource whose name contains "rsb". It then hands the
 * text to listAssemblyFeed, which compiles it to get its metadata and pushes a list item. The _ctx
 * field carries the context from Exec into listAssemblyFeed, so Exec must run first.
 */
using System;
using System.Text;
using System.IO;
using System.Resources;
using System.Reflection;
using MelmeTro;

namespace MelmeTro.BeldeVio
{
	public class ListAssemblyFeeds : RSBOperation
	{
        string baseURL;
        string path;
        bool recurse;
        bool listInfo;

        /// <summary>
        /// Set at the start of Exec so that listAssemblyFeed can write outputs and push items
        /// without taking the context as a parameter.
        /// </summary>
        RSBContext _ctx;

		public string Info()
		{
			return 
				@"
				<rsb:info desc='Lists the feeds installed within an Assembly.' treatas='list'>
                    " + Constants.GENERALINPUTS + Constants.FEEDINPUTS + @"
                    <input name=listinfo desc='To optionally list the info of the script.' def='true' values='false, true'/>
                    <input name=assembly desc='The assembly to be probed for feeds. If none is specified the operation looks into the currently executing assembly.'/>
                    <output name=title desc='The title of the script.'/> 
                    <output name=description desc='The description of the script.'/>     
                    <output name=url desc='The URL of the script.'/>    
                    <output name=infoxml desc='The metadata for the feed.'/>     
               </rsb:info>";
		}

        public void Exec(RSBContext ctx)
        {
            _ctx = ctx;
            
            string[] resourceNames = new string[0];

            // A missing assembly input means null, which selects the executing assembly; a given
            // value is parsed as an assembly display name and loaded.
            object inputAssembly = ctx.GetInput("assembly");
            object assembly = null;
            if (inputAssembly != null)
            {
                AssemblyName an = new AssemblyName((string) inputAssembly);
                assembly = Assembly.Load(an);
            }
            else
            {
                assembly = Assembly.GetExecutingAssembly();
            }
            
            // resourceNames starts as an empty array, so with no assembly the loop below has
            // nothing to do.
            if ( (Assembly) assembly != null)
                resourceNames = ((Assembly) assembly).GetManifestResourceNames();

            listInfo = Convert.ToBoolean(ctx.GetInput("listinfo"));

			jobContext jCtx = ((opContext) ctx).getJobContext();

			baseURL = jCtx.policy.siteURL;


            

            foreach (string resName in resourceNames)
            {
                try
                {
				    // This is an ordinal, case-sensitive substring test, so "rsb" may appear
				    // anywhere in the resource name, not only as an extension.
				    if (resName.Contains("rsb"))
                    {

                        string infoXml = "";

                        Stream stream = ListOperations.getXmlResourceStream((Assembly) assembly, resName);
                        using (BinaryReader b = new BinaryReader(stream))
                        {
                            // The stream is read in blocks of up to 2048 bytes, and each block is
                            // decoded as UTF-8 and appended until Read returns 0.
                            byte[] bytes = new byte[2048];

                            int count;
                            while ((count = b.Read(bytes, 0, bytes.Length)) > 0)
                            {
                                infoXml = infoXml + Encoding.UTF8.GetString(bytes, 0, count);
                            }

                        }

                        string feedName;

                            // Names from another assembly get that assembly's name as a prefix;
                            // for example, input "Foo" and resource "Foo.a.rsb" give
                            // "Foo::Foo.a.rsb". Names from the executing assembly stay as they
                            // are.
                            if (inputAssembly is string) 

                                feedName = (string) inputAssembly + "::" + (string) resName;

                            else
                                feedName = (string) resName;
                     
                    
					    listAssemblyFeed(feedName, infoXml, listInfo );

                    }
                }
                catch (Exception ex) {}
            }
        }



		/// <summary>
		/// Any exception from compiling or writing outputs is caught here, so that feed produces no
		/// item and the remaining resources are still listed.
		/// </summary>
		private void listAssemblyFeed(string feedName, string infoXml, bool listInfo)
        {
 

			JobInfo jInfo;

			try {
                Compiler compiler = new Compiler((string) null);
 
				compiler.updateFromString(null, feedName, infoXml, null, null);
 
				jInfo = compiler.script.compile();
 
                
                string baseFeedUrl = "";
                  
				// The URL uses the feed name from Exec, so an assembly prefix "Foo::" shows up in
				// it too.
				baseFeedUrl = @"resource://" + feedName;
 


                _ctx.SetOutput("url", baseFeedUrl);

                // The feed name serves as the fallback title, and it is replaced by the compiled
                // title when compile returns info.
                _ctx.SetOutput("rss:title", feedName);

                if (jInfo != null)
                {
                    _ctx.SetOutput("title", jInfo.title);
                    _ctx.SetOutput("rss:title", jInfo.title);
                    _ctx.SetOutput("description", jInfo.description);
                    _ctx.SetOutput("methods", jInfo.opsString);

                    if ( listInfo )
                        _ctx.SetOutput("infoxml", jInfo.serialize());

					if ( jInfo.title == "" ) 
                        _ctx.SetOutput("rss:title", jInfo.title);
                }

                // Each call pushes exactly one list item, made of all the outputs set above.
                _ctx.PushItem();

            }
			catch (Exception ex) {}
        }
    }
}
