/*
 * Lists the feed scripts stored as manifest resources in an assembly and emits one output item per
 * script. Exec resolves the assembly from the "assembly" input, or uses the executing assembly
 * when no name is given. It reads every resource whose name ends in "rsb" into a string and passes
 * it to back1. back1 parses the script and writes url, title, description, methods and optionally
 * infoxml to the context before pushing the item. back1 writes through the cx field, so it works
 * only after Exec has assigned that field.
 */
using System;
using System.Reflection;
using QuadeRix;

namespace MelmeTro.BeldeVio
{ 
    /// <summary>
    /// This is an RSBOperation. 
    /// 
    /// This operation lists the feed scripts embedded as resources in an assembly. 
    /// </summary>
    public class ListAssemblyFeeds : RSBOperation
    {
        string assemblyName = null;
        string baseURL      = null;
        bool   recurse      = false;
        bool   listInfo     = false;
        RSBContext cx       = null;

        public string Info()
        {
            // The markup lists the listinfo and assembly inputs and the title, description, url
            // and infoxml outputs, with namespace declarations spliced in from ProfileHelper.
            return 
				@"
				<rsb:info desc='Lists the feeds installed within an Assembly.' treatas='list'>
                    " + ProfileHelper.RsbNamespaceDecl + ProfileHelper.RfcNamespaceDecl + @"
                    <input name=listinfo desc='To optionally list the info of the script.' def='true' values='false, true'/>
                    <input name=assembly desc='The assembly to be probed for feeds. If none is specified the operation looks into the currently executing assembly.'/>
                    <output name=title desc='The title of the script.'/> 
                    <output name=description desc='The description of the script.'/>     
                    <output name=url desc='The URL of the script.'/>    
                    <output name=infoxml desc='The metadata for the feed.'/>     
               </rsb:info>"; 

		}

        /// <summary>
        /// This is the main function for the connector.
        /// </summary>
        public void Exec( RSBContext cx ) 
		{
            // Kept in a field because back1 sets outputs and pushes items through it rather than
            // taking the context as a parameter.
            this.cx     = cx;
            // Starts as an empty string array, so the loop below has nothing to visit when no
            // Assembly is obtained.
            object parameters = new string [0];
            Object assName  = cx.GetInput("assembly");
            object assembly = null;
            // Only a string input counts as an assembly name; a missing or non-string value falls
            // back to the executing assembly.
            if (assName as string != null) 
			{        
				// Assembly.Load throws when the name cannot be resolved, and nothing here catches
				// it, so Exec stops before listing any feed.
				assembly = Assembly.Load (new AssemblyName (assName as String) ) ;
            } 
			else 
			{
				assembly = Assembly.GetExecutingAssembly ();
            }

            if (assembly as Assembly != null) 
			{
                parameters = (assembly as Assembly).GetManifestResourceNames ();
            }
            
            // The parsed flag is passed to back1 for every feed and decides whether infoxml is
            // written.
            listInfo    =   ReadOnlyItemException.ParseBool(cx.GetInput ("listinfo"), 710, 670);
            baseURL     =   ((cx as OperationContext).GetServerContext() as ScriptContext).Format.D;

			// Each resource is handled inside its own try block, so an exception for one resource
			// skips only that resource and the loop continues.
			foreach (string feed in (string [])parameters) 
			{
                try 
				{
                    Object o3="";  
                    // EndsWith is case-sensitive here, so "news.rsb" is listed but "news.RSB" is
                    // skipped.
                    if (feed.EndsWith ("rsb"))
					{
                        object ts= new System.IO.BinaryReader ((assembly as Assembly).GetManifestResourceStream (feed));
                        try 
						{
                            // The stream is read in chunks of up to 2048 bytes, and each chunk is
                            // decoded and appended; a 5000-byte resource is read as 2048, 2048 and
                            // 904 bytes.
                            byte[] bytes = new byte[2048];
                            int cnt = 0;
                            while ((cnt = ((System.IO.BinaryReader)ts).Read (bytes, 0, bytes.Length)) > 0) 
							{
                                o3 = (o3 as string) + DataCodec.DecodeDefaultRange (bytes, 0, cnt);
                            }
                        } finally {
                            // Runs even when reading or decoding throws, so the resource stream is
                            // released before the exception reaches the outer catch.
                            if ((System.IO.BinaryReader)ts != null) 
							{
                                ((System.IO.BinaryReader)ts).Dispose ();
                            }
                        }
                        // The feed identifier is the bare resource name when no assembly was
                        // named, otherwise "assembly::resource", for example "Lib::Lib.news.rsb".
                        Object assName2 = assName as string == null ? feed : assName  + "::" + feed;
                        back1 (assName2 as string, o3 as string, listInfo);
                    }
                } 
				catch (Exception oe) 
				{
                }
            }
        }
        /// <summary>
        /// Parses one feed script and emits one item for it; any exception during parsing or output
        /// drops that item silently.
        /// </summary>
        private void back1 (string assemblyName, string feedXml, bool listInfo) 
		{
			try {
                RsbScript results = new RsbScript (null);
                results.Parse (null, assemblyName, feedXml, null, null);

				Object resScript = results.RootKeyWordNode.E();
				string url = null;
                url = "resource://" + assemblyName;
                cx.SetOutput ( "url", url);
                // This identifier is the default title, and it is replaced below only when the
                // script yields an OperationInfo.
                cx.SetOutput ( "rss:title", assemblyName );

                // When the parsed node is not an OperationInfo, the item carries only url and
                // rss:title.
                if (resScript != null && resScript as OperationInfo != null) 
				{
                    cx.SetOutput ( "title", ((OperationInfo) resScript).Title);
                    cx.SetOutput ( "rss:title", ((OperationInfo) resScript).Title);
                    cx.SetOutput ( "description", ((OperationInfo) resScript).GetDescription());
                    cx.SetOutput ( "methods", (resScript as OperationInfo).Methods);
                    if (listInfo) 
					{
                        cx.SetOutput( "infoxml", (resScript as OperationInfo).BuildInfoXml() );
                    }
                    if (! ((resScript as OperationInfo).Title == "")) 
					{
                        cx.SetOutput ( "rss:title", ((resScript as OperationInfo).Title));
                    }
                }
                // Called once per feed after all outputs are set, so every output written above
                // belongs to this feed's item.
                cx.PushItem();
            } 
			catch (Exception oe) 
			{
            }
        }
    }
}
