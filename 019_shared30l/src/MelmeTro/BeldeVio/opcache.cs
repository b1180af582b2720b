using System;
using System.IO;
using System.Text;
using System.Collections;

using MelmeTro;
using MelmeTro.FileOps;
using MelmeTro.FeedOps;
using shared30l;


namespace MelmeTro.BeldeVio 
{
   public class OpCache : IParserEvents
   {
      /// <summary>
      /// Finds the first mlist record that has an Entries name starting with conname, compared
      /// case-insensitively, and writes that record's fields as connector attributes. It then adds
      /// an element for each olist and elist entry whose AssemblyName starts with conname. The
      /// match is a prefix match, so "acme" also matches "acmeExtra". It returns null when no
      /// record matches. The attribute names do not follow the property names (company holds Title,
      /// for example), and FireEndElement reads them back with the same mapping.
      /// </summary>
      public string serialize(string conname)
      {
         bool found = false;
         string info = "<rsb:connector xmlns:rsb=\"" + RssRequestProcessor.OpsNamespace + "\"";

         foreach (string key in mlist.Keys)
         {
            var r = (FeedOptions)mlist[key];
            foreach (string type in r.Entries.nt())
            {
               if (type.ToLower().StartsWith(conname.ToLower()))
               {
                  info = string.Concat(info," company=\"",WebUtils.HtmlEncode(r.Title),"\"");
                  info = string.Concat(info," configuration=\"",WebUtils.HtmlEncode(r.Description),"\"");
                  info = string.Concat(info," copyright=\"",WebUtils.HtmlEncode(r.Link),"\"");
                  info = string.Concat(info," description=\"",WebUtils.HtmlEncode(r.Author),"\"");
                  info = string.Concat(info," product=\"",WebUtils.HtmlEncode(r.Generator),"\"");
                  info = string.Concat(info," title=\"",WebUtils.HtmlEncode(r.Summary),"\"");
                  info = string.Concat(info," version=\"",WebUtils.HtmlEncode(r.Header),"\"");
                  info = string.Concat(info," platforms=\"",WebUtils.HtmlEncode(r.Identifier),"\"");
                  
                  if (r.Identifier.IndexOf("JAVA")>=0)
                  {
                     info = string.Concat(info," jar=\"",WebUtils.HtmlEncode(r.Copyright.Substring(0,r.Copyright.LastIndexOf(".dll")) + ".jar"),"\"");
                  }
                  info = string.Concat(info," library=\"",WebUtils.HtmlEncode(r.Copyright),"\"");
                  info = string.Concat(info," keywords=\"",WebUtils.HtmlEncode(r.Language),"\"");
                  info = string.Concat(info," url=\"",WebUtils.HtmlEncode(r.Footer),"\"");
                  info = string.Concat(info, ">\n");
                  found = true;
                  // The break stops the inner loop, and the found check below stops the outer
                  // loop, so only the first matching record is written.
                  break;
               }
            }
            if (found)
               break;
         }
         if (!found)
         {
            return null;
         }

         // SortedList keeps its keys in order, so the operation and formatter elements come out
         // sorted by AssemblyName.
         if (olist.Count > 0)
         {
            foreach (string key in olist.Keys)
            {
               OperationEntry o = (OperationEntry)olist[key];
               if (o.AssemblyName.ToLower().StartsWith(conname.ToLower()))
               {
                  info = string.Concat(info,"<rsb:operation name=\"",WebUtils.HtmlEncode(o.AssemblyName),"\" shortname=\"",WebUtils.HtmlEncode(o.TypeName),"\" modname=\"",WebUtils.HtmlEncode(o.MapKey),"\">\n");
                  // The operation body is built by loading the entry's Label into an
                  // OperationDocument and rendering it with ScriptHelpers.GetInfoText.
                  var sig = new OperationDocument(o.AssemblyName);
                  sig.nl(o.Label);
                  info = string.Concat(info, ScriptHelpers.GetInfoText(sig));
                  info = string.Concat(info, "\n</rsb:operation>\n");
               }
            }
         }

         if (elist.Count > 0)
         {
            foreach (string key in elist.Keys)
            {
               OperationEntry e = (elist[key] as OperationEntry);
               if (e.AssemblyName.ToLower().StartsWith(conname.ToLower()))
               {
                  info = string.Concat(new string[] {info,"<rsb:formatter name=\"",WebUtils.HtmlEncode(e.AssemblyName),"\" shortname=\"",WebUtils.HtmlEncode(e.TypeName),"\" modname=\"",WebUtils.HtmlEncode(e.MapKey),"\" type=\"",WebUtils.HtmlEncode(e.Summary),"\">\n"});
                  // Formatter bodies are appended unchanged, while every attribute value above is
                  // HTML-encoded.
                  info += e.Label;
                  info += "\n</rsb:formatter>\n";
               }
            }
         }
         info += "</rsb:connector>\n\n";
         return info;
      }


      /// <summary>
      /// Writes the serialized connector to "&lt;connectorName&gt;.info" under path and creates the
      /// directory first if needed. FileMode.Create truncates any existing file. Nothing is written
      /// when serialize finds no matching connector. The finally block closes the stream on both
      /// success and error.
      /// </summary>
      private void WriteInfoFile(string path,string connectorName)
      {
         FileStream fs = null;
         try
         {
            if (!Directory.Exists(path)) 
               Directory.CreateDirectory(path);

            string info = this.serialize(connectorName);
            if (info == null) return;

            fs = new FileStream(Path.Combine(path,connectorName+".info"),FileMode.Create,FileAccess.Write);
            byte[] bytes = encoder.GetBytes(info);
            fs.Write(bytes,0,bytes.Length);
         }
         catch(Exception e)
         {
            throw e;
         }
         finally
         {
            if (fs != null) fs.Close();
         }
      }

      /// <summary>
      /// Holds the entry being built between the start and end events of an operation or formatter
      /// element, and is null outside them.
      /// </summary>
      private OperationEntry currentEntry = null;



      private string cachePath = null;
      private AssemblyOperationFinder finder = null;
      private Logger logger = null;
      /// <summary>
      /// Added to the memory-cache keys so that caches built with different suffixes stay separate.
      /// </summary>
      private string cacheSuffix = "";

      /// <summary>
      /// Operations keyed by AssemblyName.
      /// </summary>
      public SortedList olist = new SortedList();
      /// <summary>
      /// Formatter-type entries (Attribute, Item, Feed) keyed by AssemblyName.
      /// </summary>
      public SortedList elist = new SortedList();
      public SortedList mlist = new SortedList();

      private Archive parser = null;
      /// <summary>
      /// Files are read in chunks of this 1024-byte size.
      /// </summary>
      private byte[] readBuffer = new byte[1024];
      private string opsNamespace = RssRequestProcessor.OpsNamespace;
      /// <summary>
      /// Used for decoding input and for encoding the .info files.
      /// </summary>
      private UTF8Encoding encoder = new UTF8Encoding();
      private FileStream fileStream = null;

      /// <summary>
      /// Creates a new parser that calls back into this instance, then reads the file in 1024-byte
      /// chunks and passes each chunk's UTF-8 text to the parser. The callbacks fill the lists. It
      /// returns true only when no exception occurs; any exception is caught and gives false.
      /// </summary>
      public bool updateFromFile(string file)
      {
         bool res = false;
         FileInfo finfo;
         int count;
         try 
         {
            parser = new Archive(this,this);
            parser.YW(true);
            finfo = new FileInfo(file);
            fileStream = new FileStream(file,FileMode.Open,FileAccess.Read);
            while ((count = fileStream.Read(readBuffer,0,readBuffer.Length)) != 0) 
            {
               parser.YY(encoder.GetString(readBuffer,0,count));
            }
            res = true;
         }
         catch (Exception) 
         {
         } 
         finally 
         {
            if (fileStream != null) fileStream.Close();
         }
         return res;
      }

      /// <summary>
      /// cachePath is the directory that cacheToFile writes into.
      /// </summary>
      public OpCache(string cpath)
      {
         cachePath = cpath;
      }
      
      public OpCache()
      {
         cachePath = null;
      }

      /// <summary>
      /// navigator must be an AssemblyOperationFinder or the cast throws. Only these constructors
      /// set finder, which generateCache needs.
      /// </summary>
      internal OpCache(string path,INavigator navigator)
      {
         cachePath = path;
         finder = (AssemblyOperationFinder)navigator;
      }

      internal OpCache(string path,INavigator navigator,Logger log):this(path,navigator)
      {
         logger = log;
      }

      internal OpCache(string path,INavigator navigator,Logger log,string suffix):this(path,navigator,log)
      {
         this.cacheSuffix = suffix;
      }

      /// <summary>
      /// For each assembly from the finder, stores its FeedOptions in mlist. If that step throws,
      /// the error is logged and the whole assembly is skipped. Types from group 1 go to olist;
      /// groups 2, 3 and 4 go to elist with Summary "Attribute", "Item" and "Feed". Each type that
      /// fails is logged and skipped on its own. The return value counts every stored entry,
      /// including ones that overwrote an existing key.
      /// </summary>
      public int generateCache()
      {
         int cnt = 0;
         var manifest = finder.nl();
         foreach (AssemblyEntry u in manifest)
         {
            FeedOptions cinfo = null;
            try 
            {
               cinfo = u.nO();
               mlist[cinfo.Copyright] =  cinfo;
            } 
            catch (Exception ex)
            {
               if (logger != null)
               {
                  logger.r("error","Failed to get the assembly information of a connector assembly." + ex.ToString());
               }
               continue;
            }

            var list3 = u.m(1);
            foreach (TypeEntry o in list3)
            {
               try 
               {
                  OperationEntry oinfo = new OperationEntry();
                  oinfo.AssemblyName = o.r;
                  oinfo.TypeName = o.m;
                  oinfo.Label = o.nU();
                  // MapKey is derived from the connector's Category and then lowercased.
                  oinfo.MapKey = OperationEntry.ExtractFileName(cinfo.Category,425,498).ToLower();
                  olist[oinfo.AssemblyName] =  oinfo;
                  // Records the part of the type name before the first dot in the connector's
                  // Entries, so "acme.Get" adds "acme". Only operations do this, and these names
                  // are what cacheToFile and serialize look up.
                  var idx = o.r.IndexOf('.');
                  if (idx != -1)
                  {
                     cinfo.Entries[o.r.Substring(0,idx)] = o.r.Substring(0,idx);
                  }
                  cnt++;
               } 
               catch (Exception ex2) 
               {
                  if (logger != null)
                  {
                     logger.r("error","Failed to get the meta data for the type:"+o.r+". Error: "+ex2.ToString());
                  }
               }
            }
            
            var list = u.m(2);
            foreach (TypeEntry e in list)
            {
               try 
               {
                  OperationEntry finfo = new OperationEntry();
                  finfo.AssemblyName = e.r;
                  finfo.TypeName = e.m;
                  finfo.Label = e.nU();
                  finfo.MapKey = OperationEntry.ExtractFileName(cinfo.Category,208,139).ToLower();
                  finfo.Summary = "Attribute";
                  elist[finfo.AssemblyName] = finfo;
                  cnt++;
               } 
               catch (Exception ex2) 
               {
                  if (logger != null)
                  {
                     logger.r("error","Failed to get the meta data for the type:"+e.r+". Error: "+ex2.ToString());
                  }
               }
            }
            
            var list2 = u.m(3);
            foreach(TypeEntry e in list2)
            {
               try 
               {
                  OperationEntry finfo = new OperationEntry();
                  finfo.AssemblyName = e.r;
                  finfo.TypeName = e.m;
                  finfo.Label = e.nU();
                  finfo.MapKey = OperationEntry.ExtractFileName(cinfo.Category,975,916).ToLower();
                  finfo.Summary = "Item";
                  elist[finfo.AssemblyName] = finfo;
                  cnt++;
               } 
               catch (Exception ex2) 
               {
                  if (logger != null)
                  {
                     logger.r("error","Failed to get the meta data for the type:"+e.r+". Error: "+ex2.ToString());
                  }
               }
            }

            var list4 = u.m(4);
            foreach(TypeEntry e in list4)
            {
               try 
               {
                  OperationEntry finfo = new OperationEntry();
                  finfo.AssemblyName = e.r;
                  finfo.TypeName = e.m;
                  finfo.Label = e.nU();
                  finfo.MapKey = OperationEntry.ExtractFileName(cinfo.Category,593,522).ToLower();
                  finfo.Summary = "Feed";
                  elist[finfo.AssemblyName] = finfo;
                  cnt++;
               } 
               catch (Exception ex2) 
               {
                  if (logger != null)
                  {
                     logger.r("error","Failed to get the meta data for the type:"+e.r+". Error: "+ex2.ToString());
                  }
               }
            }
         }
         return cnt;
      }

      /// <summary>
      /// Writes one .info file into cachePath for every name in every record's Entries. A name
      /// listed under several records is written once per record, and each time serialize uses the
      /// first prefix match.
      /// </summary>
      public void cacheToFile(string pat)
      {
         foreach (FeedOptions r in mlist.Values)
         {
            foreach (string typename in r.Entries.nt())
            {
               WriteInfoFile(cachePath,typename);
            }
         }
      }


      /// <summary>
      /// This static table is shared by every OpCache in the process. memCacheLock guards all reads
      /// and writes to it.
      /// </summary>
      private static System.Collections.Hashtable memCache = new System.Collections.Hashtable();
      private static object memCacheLock = new object();

      /// <summary>
      /// Stores references to the three lists, so later changes to this instance's lists are seen
      /// by readers. Hashtable.Add throws on a key that already exists, and the exception is
      /// swallowed. If the first key is already present, none of the three lists is stored.
      /// </summary>
      public void cacheToMem()
      {
         try
         {
            lock(memCacheLock)
            {
               memCache.Add("_opcache"+cacheSuffix,olist);
               memCache.Add("_formatcache"+cacheSuffix,elist);
               memCache.Add("_modcache"+cacheSuffix,mlist);
            }
         }
         catch (Exception) {}
      }

      /// <summary>
      /// Replaces the lists with the cached ones for this suffix. If any of the three is missing,
      /// it resets all lists to empty and returns false, so a partial cache is never used. The
      /// loaded lists are shared with every other instance that loads the same suffix.
      /// </summary>
      public bool updateFromMem()
      {
         olist = new SortedList();
         elist = new SortedList();
         mlist = new SortedList();

         int count=0;
         SortedList templist;
         try
         {
            lock(memCacheLock)
            {
               templist = (SortedList)memCache["_modcache"+cacheSuffix];
               if (templist != null)
               {
                  mlist = templist;
                  count++;
               }
               templist = (SortedList)memCache["_opcache"+cacheSuffix];
               if (templist != null)
               {
                  olist = templist;
                  count++;
               }
               templist = (SortedList)memCache["_formatcache"+cacheSuffix];
               if (templist != null)
               {
                  elist = templist;
                  count++;
               }
            }
         }
         catch (Exception) {}

         if (count != 3)
         {
            olist = new SortedList();
            elist = new SortedList();
            mlist = new SortedList();
            return false;
         }
         return true;
      }

      /// <summary>
      /// Same as updateFromFile, except the whole string is given to a fresh parser in one call.
      /// </summary>
      public bool updateFromString(string info_xml)
      {
         bool res = false;
         try 
         {
            parser = new Archive(this,this);
            parser.YW(true);	
            parser.YY(info_xml);
            res = true;
         }
         catch (Exception) 
         {
         } 
         return res;
      }

      //SAX

      /// <summary>
      /// Get call back events.
      /// </summary>
      /// <param name="text">Char text from startElement.</param>
      public void FireCharacters(byte[] text)
      {
         // Character data counts only inside an operation or formatter element; text anywhere else
         // is dropped.
         if (currentEntry != null)
         {
            currentEntry.Label += encoder.GetString(text,0,text.Length);
         }
      }
    
      public void FireComment(string text)
      {
      }

      /// <summary>
      /// Get end elements events.
      /// </summary>
      public void FireEndElement(string nameSpace, string element, string QName, bool isEmpty)
      {
         // Copies the current element's attributes into parallel name and value lists, so the same
         // index gives a name and its value.
         var al = parser.aqh;
         var attrnames = new StringList();
         var attrvalues = new StringList();
         for (int i = 0; i < al.Attributes.nU();i++)
         {
            var detail = (PrefixedEntry)al.Attributes.y(i);
            attrnames.Add(detail.GetName());
            attrvalues.Add(detail.GetValue());
         }

         if (element.Equals("connector")) 
         {
            var r = new FeedOptions();
            int index = -1;
            if ((index = attrnames.IndexOf("jar")) != -1) 
            {
               r.Copyright = (string)attrvalues.y(index);
            }
            if ((index = attrnames.IndexOf("library")) != -1) 
            {
               r.Copyright = (string)attrvalues.y(index);
            }
            if ((index = attrnames.IndexOf("product")) != -1) 
            {
               r.Generator = (string)attrvalues.y(index);
            }
            if ((index = attrnames.IndexOf("configuration")) != -1) 
            {
               r.Description = (string)attrvalues.y(index);
            }
            if ((index = attrnames.IndexOf("company")) != -1) 
            {
               r.Title = (string)attrvalues.y(index);
            }
            if ((index = attrnames.IndexOf("copyright")) != -1) 
            {
               r.Link = (string)attrvalues.y(index);
            }
            if ((index = attrnames.IndexOf("description")) != -1) 
            {
               r.Author = (string)attrvalues.y(index);
            }
            if ((index = attrnames.IndexOf("title")) != -1) 
            {
               r.Summary = (string)attrvalues.y(index);
            }
            if ((index = attrnames.IndexOf("version")) != -1) 
            {
               r.Header = (string)attrvalues.y(index);
            }
            if ((index = attrnames.IndexOf("keywords")) != -1) 
            {
               r.Language = (string)attrvalues.y(index);
            }
            if ((index = attrnames.IndexOf("url")) != -1) 
            {
               r.Footer = (string)attrvalues.y(index);
            }
            if ((index = attrnames.IndexOf("platforms")) != -1) 
            {
               r.Identifier = (string)attrvalues.y(index);
            }
            if (r.Copyright != "") 
            {
               mlist[r.Copyright] = r;
            }
         }
         else if (element.Equals("operation") || element.Equals("formatter"))
         {
            int index = -1;
            if ((index = attrnames.IndexOf("name")) != -1) 
            {
               currentEntry.AssemblyName = (string)attrvalues.y(index);
            }
            if ((index = attrnames.IndexOf("shortname")) != -1) 
            {
               currentEntry.TypeName = (string)attrvalues.y(index);
            }
            if ((index = attrnames.IndexOf("modname")) != -1) 
            {
               currentEntry.MapKey = (string)attrvalues.y(index);
            }
            if ((index = attrnames.IndexOf("type")) != -1) 
            {
               currentEntry.Summary = (string)attrvalues.y(index);
            }
            // If an info child is found, its text slice replaces the Label, which discards the
            // text gathered by FireCharacters and CDATA.
            var txt = al.FindChild("info");
            if (txt != null)
            {
               currentEntry.Label = txt.Context.x(txt.StartOffset,txt.EndOffset2);
            }
            // The element name chooses the list: operations go to olist and formatters to elist.
            // currentEntry is then cleared for the next element.
            if (element.Equals("operation")) 
            {
               olist[currentEntry.AssemblyName] = currentEntry;
            }
            else 
            {
               elist[currentEntry.AssemblyName] = currentEntry;
            }
            currentEntry = null;
         }
      }

      public void FireEndPrefixMapping(string prefix)
      {
      }
    
      public void FireError(int errorCode, string description)
      {
      }

      public void FireEvalEntity(string entity, string[] value)
      {
      }

      public void FireIgnorableWhitespace(string text)
      {
      }

      public void FireMeta(string text)
      {
      }

      public void FirePI(string text)
      {
      }

      public void FireSpecialSection(string sectionId, string text)
      {
         // CDATA content is appended to the Label of the current entry.
         if (sectionId.Equals("CDATA"))
         {
            currentEntry.Label += text;
         }
      }

      /// <summary>
      /// Get a start elements events.
      /// </summary>
      public void FireStartElement(string nameSpace, string element, string QName, bool isEmpty)
      {
         // Only operation and formatter elements start a new entry, and other elements leave
         // currentEntry as it is.
         if (element.Equals("operation") || element.Equals("formatter")) 
         {
            currentEntry = new OperationEntry();
         }
      }
    
      public void FireStartPrefixMapping(string prefix, string URI)
      {
      }
   }
}
