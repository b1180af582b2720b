/*
 * Builds, saves and restores a catalog of connector metadata held in three sorted lists: modules
 * in mlist, operations in olist, and formatters in elist. generateCache fills the lists from the
 * binding manager's definitions. serialize turns one connector's entries into XML, and cacheToFile
 * writes that XML to one .info file per configuration name. updateFromFile and updateFromString
 * feed such XML to an event parser, whose Fire* callbacks rebuild the lists using the shared
 * current field. cacheToMem and updateFromMem share the lists between instances through a static
 * table guarded by a lock and keyed by the consumer string.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Collections;
using MelmeTro.FileOps;
using MelmeTro.BeldeVio;
using MelmeTro.AppServer;

namespace MelmeTro.BeldeVio
{
    public class OpCache : OpParser
    {
        /// <summary>
        /// Returns the XML for the connector named conname, or null when no module has that name
        /// among its Config keys. Only then are the operations and formatters looked up, so a name
        /// that matches operations but no Config key still yields null.
        /// </summary>
        public String serialize(string conname)
        {
            bool rtv = false;
            // The opening tag is left unclosed so the module's attributes can be appended; the
            // closing ">" is added only once a module matches.
            string res = "<rsb:connector xmlns:rsb=\"http://ns.example/ns?BeldeVio/v2/\"";
            if (mlist.Count > 0)
            {
                foreach (string key in mlist.Keys)
                {
                    ModuleInfo mi = (ModuleInfo)mlist[key];
                    // The attributes come from the first module whose Config has the name; the
                    // search stops there.
                    foreach (string idx in mi.Config.Keys)
                    {
                        // Matching ignores case. For example, conname "Abc" matches a Config key
                        // "abc" that generateCache took from an operation named "abc.get".
                        if (idx.ToLower() == conname.ToLower())
                        {
                            res += " company=\"" + MU.Escape(mi.Company) + "\"";
                            res += " configuration=\"" + MU.Escape(mi.Configuration) + "\"";
                            res += " copyright=\"" + MU.Escape(mi.Copyright) + "\"";
                            res += " description=\"" + MU.Escape(mi.Description) + "\"";
                            res += " product=\"" + MU.Escape(mi.Product) + "\"";
                            res += " title=\"" + MU.Escape(mi.Title) + "\"";
                            res += " version=\"" + MU.Escape(mi.Version) + "\"";
                            res += " platforms=\"" + MU.Escape(mi.Platforms) + "\"";
                            // The jar name is the library name up to the first ".dll", with ".jar"
                            // added. For example, "Foo.dll" gives "Foo.jar".
                            if (mi.Platforms.IndexOf("JAVA") >= 0)
                                res += " jar=\"" + MU.Escape(mi.Library.Substring(0, mi.Library.IndexOf(".dll")) + ".jar") + "\"";
                            res += " library=\"" + MU.Escape(mi.Library) + "\"";
                            res += " keywords=\"" + MU.Escape(mi.Keywords) + "\"";
                            res += " url=\"" + MU.Escape(mi.URL) + "\"";
                            // A newline follows each start tag and end tag, so each child element
                            // begins on its own line.
                            res += ">\n";
                            rtv = true;
                            break;
                        }
                    }
                    if (rtv)
                        break;
                }
            }
            if (!rtv)
            {
                return null;
            }

            // Operations go before formatters in the output, and each group comes out in its
            // list's sorted key order.
            if (this.olist.Count > 0)
            {
                foreach (string key in this.olist.Keys)
                {
                    OperationInfo op = (OperationInfo)this.olist[key];
                    // Operations, like formatters below, are picked when the name starts with the
                    // connector name.
                    if (op.Name.ToLower().StartsWith(conname.ToLower()))
                    {
                        // Names are escaped before they are placed in attribute values. The
                        // parameter text, though, goes through XmlMarkup for operations and is
                        // added raw for formatters.
                        res += "<rsb:operation name=\"" + MU.Escape(op.Name) + "\" shortname=\"" + MU.Escape(op.ShortName) + "\" modname=\"" + MU.Escape(op.ModuleName) + "\">\n";
                        XmlMarkup xml = new XmlMarkup(op.Name);
                        xml.Text(op.Params);
                        res += xml;
                        res += "\n</rsb:operation>\n";
                    }
                }
            }
            if (this.elist.Count > 0)
            {
                foreach (string key in this.elist.Keys)
                {
                    OperationInfo f = (OperationInfo)this.elist[key];

                    // The prefix test ignores case. With conname "abc", a formatter named
                    // "abc.rss" is included.
                    if (f.Name.ToLower().StartsWith(conname.ToLower()))
                    {
                        res += "<rsb:formatter name=\"" + MU.Escape(f.Name) + "\" shortname=\"" + MU.Escape(f.ShortName) + "\" modname=\"" + MU.Escape(f.ModuleName) + "\" type=\"" + MU.Escape(f.Type) + "\">\n";
                        // Formatter Params are expected to already be markup, because they are
                        // pasted into the document without escaping.
                        res += f.Params;
                        res += "\n</rsb:formatter>\n";
                    }
                }
            }

            res += "</rsb:connector>\n\n";
            return res;
        }
        /// <summary>
        /// Writes the serialized connector for info_file to "&lt;path&gt;/&lt;info_file&gt;.info"
        /// as UTF-8, and creates the directory first if needed. When serialize returns null, the
        /// directory may still be created but no file is written.
        /// </summary>
        private void cacheCnfFile(string path, string info_file)
        {
            Stream imageStream = null;
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
                // Serializing before the stream is opened means an unknown name never creates or
                // truncates a file.
                string tmp = serialize(info_file);
                if (tmp == null) return;

                // FileMode.Create replaces any earlier file with the same name.
                imageStream = new FileStream(Path.Combine(path, info_file + ".info"), FileMode.Create, FileAccess.Write);
                byte[] xml_bytes = enc.GetBytes(tmp);
                imageStream.Write(xml_bytes, 0, xml_bytes.Length);
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (imageStream != null)
                {
                    imageStream.Close();
                }
            }
        }

        /// <summary>
        /// Parses an XML file in 1024-byte chunks and adds what it finds to the current lists. It
        /// returns true only if the whole file was read and parsed without an exception. After a
        /// failure, the lists may still hold the entries that were parsed before the error.
        /// </summary>
        public bool updateFromFile(string file)
        {

            bool rtv = false;
            try
            {
                // A new parser for each call, with this object acting as both event handler
                // arguments, so the Fire* methods receive every event.
                this.parser = new XmlEventsParser(this, this);
                this.parser.PreserveSpace = true;
                FileInfo fi = new FileInfo(file);

                this.info_fs = new FileStream(file, FileMode.Open, FileAccess.Read);

                // One Decoder is kept across reads, so a multi-byte UTF-8 character split between
                // two chunks is held back and decoded whole with the next chunk.
                Decoder decoder = this.enc.GetDecoder();
                // The buffer is sized for the most characters 1024 bytes can produce, so GetChars
                // never runs out of room.
                char[] chars = new char[this.enc.GetMaxCharCount(bytes.Length)];
                int bytesread = 0;
                while ((bytesread = this.info_fs.Read(bytes, 0, bytes.Length)) != 0)
                {
                    int nchars = decoder.GetChars(bytes, 0, bytesread, chars, 0);
                    this.parser.Parse(new string(chars, 0, nchars));
                }
                // The loop ends when Read returns 0 at end of file.
                rtv = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                // The stream is closed on both success and failure.
                if (this.info_fs != null) this.info_fs.Close();
            }
            return rtv;
        }
        /// <summary>
        /// The public constructors leave bm null, and generateCache reads it, so only the internal
        /// constructors set up an instance that can generate a cache.
        /// </summary>
        public OpCache(string cpath) : base()
        {
            this.cpath = cpath;
        }
        /// <summary>
        /// With no cache path, cacheToFile has no directory to write to.
        /// </summary>
        public OpCache() : base()
        {
            this.cpath = null;
        }
        internal OpCache(string cpath, AppServer.BindingManager bm) : base()
        {
            this.cpath = cpath;
            this.bm = bm;
        }
        /// <summary>
        /// Each longer internal constructor chains to the shorter one and then sets one more field.
        /// </summary>
        internal OpCache(string cpath, AppServer.BindingManager bm, MelmeTro.AppServer.Diag d) : this(cpath, bm)
        {
            this.diag = d;
        }
        /// <summary>
        /// The consumer string becomes the suffix of the memory-cache keys, so different consumers
        /// keep separate entries in the static table.
        /// </summary>
        internal OpCache(string cpath, AppServer.BindingManager bm, MelmeTro.AppServer.Diag d, string consumer) : this(cpath, bm, d)
        {
            this.consumer = consumer;
        }

        /// <summary>
        /// Collects module, operation and formatter metadata from every definition in bm and
        /// returns how many types were added. For example, a module with three operations and two
        /// formatters that all succeed adds 5. A failure is reported to diag when one is set, and
        /// only the failing module or type is skipped.
        /// </summary>
        public int generateCache()
        {
            int ntype = 0;
            foreach (IOpdef od in this.bm.Values())
            {
                ModuleInfo mi = null;
                try
                {
                    mi = od.GetModuleInfo();
                    // SortedList.Add throws on a duplicate lower-cased library name. The catch
                    // then skips all of that definition's types.
                    mlist.Add(mi.Library.ToLower(), mi);
                }
                catch (Exception e)
                {
                    if (this.diag != null)
                    {
                        this.diag.Report("error", "Failed to get the assembly information of a connector assembly." + e.Message);
                    }
                    continue;
                }
                // Kind 1 is operations, which go to olist. Kinds 2, 3 and 4 are formatters, which
                // go to elist with Type set to "Attribute", "Item" or "Feed".
                foreach (TypeInfo ti in od.GetTypes(1))
                {
                    try
                    {
                        OperationInfo i = new OperationInfo();
                        i.Name = ti.Name;
                        i.ShortName = ti.ShortName;
                        i.Params = ti.GetParams();
                        // ModuleName is only the lower-cased file name of the module's location,
                        // with no directory.
                        i.ModuleName = Path.GetFileName(mi.Location).ToLower();
                        olist.Add(i.Name, i);
                        // The text before the first dot of an operation name becomes a Config key
                        // of the module. That key is the connector name that serialize and
                        // cacheToFile later use. For example, "abc.get" adds "abc", and a name
                        // with no dot adds nothing.
                        int idx = ti.Name.IndexOf(".");
                        if (idx != -1)
                        {
                            mi.Config[ti.Name.Substring(0, idx)] = ti.Name.Substring(0, idx);
                        }
                        ntype++;
                    }
                    catch (Exception e)
                    {
                        if (this.diag != null)
                        {
                            this.diag.Report("error", "Failed to get the meta data for the type:" + ti.Name + ". Error: " + e.Message);
                        }
                        continue;
                    }
                }
                foreach (TypeInfo ti in od.GetTypes(2))
                {
                    try
                    {
                        OperationInfo i = new OperationInfo();
                        i.Name = ti.Name;
                        i.ShortName = ti.ShortName;
                        i.Params = ti.GetParams();
                        i.ModuleName = Path.GetFileName(mi.Location).ToLower();
                        // Formatter kinds differ only in this Type value. It is written as the
                        // type attribute and read back by FireEndElement.
                        i.Type = "Attribute";
                        elist.Add(i.Name, i);
                        ntype++;
                    }
                    catch (Exception e)
                    {
                        if (this.diag != null)
                        {
                            this.diag.Report("error", "Failed to get the meta data for the type:" + ti.Name + ". Error: " + e.Message);
                        }
                        continue;
                    }
                }
                foreach (TypeInfo ti in od.GetTypes(3))
                {
                    try
                    {
                        OperationInfo i = new OperationInfo();
                        i.Name = ti.Name;
                        i.ShortName = ti.ShortName;
                        i.Params = ti.GetParams();
                        i.ModuleName = Path.GetFileName(mi.Location).ToLower();
                        i.Type = "Item";
                        elist.Add(i.Name, i);
                        ntype++;
                    }
                    catch (Exception e)
                    {
                        if (this.diag != null)
                        {
                            this.diag.Report("error", "Failed to get the meta data for the type:" + ti.Name + ". Error: " + e.Message);
                        }
                        continue;
                    }
                }
                foreach (TypeInfo ti in od.GetTypes(4))
                {
                    try
                    {
                        OperationInfo i = new OperationInfo();
                        i.Name = ti.Name;
                        i.ShortName = ti.ShortName;
                        i.Params = ti.GetParams();
                        i.ModuleName = Path.GetFileName(mi.Location).ToLower();
                        i.Type = "Feed";
                        elist.Add(i.Name, i);
                        ntype++;
                    }
                    catch (Exception e)
                    {
                        if (this.diag != null)
                        {
                            this.diag.Report("error", "Failed to get the meta data for the type:" + ti.Name + ". Error: " + e.Message);
                        }
                        continue;
                    }
                }
            }
            // Only types that were added are counted. Module failures and type failures add
            // nothing.
            return ntype;
        }
        /// <summary>
        /// Writes one .info file into cpath for each Config key of each module. Because serialize
        /// takes the first module holding a name, a name found in several modules is written more
        /// than once, each time from that first module.
        /// </summary>
        public void cacheToFile(string pat)
        {
            foreach (ModuleInfo mi in mlist.Values)
            {
                foreach (string nm in mi.Config.Keys)
                {
                    this.cacheCnfFile(this.cpath, nm);
                }
            }
        }
        /// <summary>
        /// Stores references to this instance's three lists under consumer-specific keys, so later
        /// changes to these lists show in the cache. Hashtable.Add throws if a key is already
        /// present, and the catch swallows it. As a result, a repeat call for the same consumer
        /// stores nothing new, and any lists added before the throw remain.
        /// </summary>
        public void cacheToMem()
        {
            try
            {
                Monitor.Enter(memLock);
                // The lock makes the three additions one step with respect to updateFromMem, so a
                // reader never sees only part of a set that was being added.
                memCache.Add("_opcache" + consumer, this.olist);
                memCache.Add("_formatcache" + consumer, this.elist);
                memCache.Add("_modcache" + consumer, this.mlist);
            }
            catch (Exception)
            {

            }
            finally
            {
                Monitor.Exit(memLock);
            }
        }
        /// <summary>
        /// Adopts the three lists cached for this consumer and returns true only when all three are
        /// found. The adopted lists are the same objects other instances of that consumer use, so
        /// changes made here show up there too.
        /// </summary>
        public bool updateFromMem()
        {

            // Fresh lists replace whatever lists this instance holds, so lists shared with the
            // store after an earlier restore are left untouched.
            this.olist = new SortedList();
            this.elist = new SortedList();
            this.mlist = new SortedList();

            int rtv = 0;
            try
            {
                Monitor.Enter(memLock);
                // restore olist, elist and mlist from the memory
                object sl = (SortedList)memCache["_modcache" + consumer];
                // A missing key gives null from the Hashtable indexer. Null passes the cast but
                // fails the "is" test, so the count is not raised.
                if (sl is SortedList)
                {
                    mlist = (SortedList)sl;
                    rtv++;
                }
                sl = (SortedList)memCache["_opcache" + consumer];
                if (sl is SortedList)
                {
                    olist = (SortedList)sl;
                    rtv++;
                }
                sl = (SortedList)memCache["_formatcache" + consumer];
                if (sl is SortedList)
                {
                    elist = (SortedList)sl;
                    rtv++;
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                Monitor.Exit(memLock);
            }

            // Exactly three hits are needed. Any other count empties the lists and returns false.
            if (rtv != 3)
            {
                // On partial success the lists are replaced with empty ones, so the shared entries
                // already taken from the store stay as they are.
                this.olist = new SortedList();
                this.elist = new SortedList();
                this.mlist = new SortedList();
                return false;
            }
            else
                return true;
        }
        /// <summary>
        /// Parses a whole XML string in one call and adds to the current lists. Unlike
        /// updateFromFile, it sets trim on the parser. Any exception results in false.
        /// </summary>
        public bool updateFromString(string info_xml)
        {
            bool rtv = false;
            try
            {
                parser = new XmlEventsParser(this, this);
                parser.trim = true;
                parser.PreserveSpace = true;
                parser.Parse(info_xml);
                rtv = true;
            }
            catch (Exception)
            {
            }
            return rtv;
        }

        /* This function is called when characters (element text) is parsed.  */
        public void FireCharacters(string text)
        {
            // Text is kept only while an operation or formatter is open. Outside one, current is
            // null, so the text of connector elements is dropped.
            if (current != null)
            {
                current.Params = current.Params + text;
            }
        }

        /* This function is called when a comment is parsed.  */
        public void FireComment(string text)
        {

        }

        /* This function is called when an XML tag finishes being parsed.  */
        public void FireEndElement(string nameSpace, string element, string QName, bool isEmpty)
        {
            // Attribute names and values are copied into two parallel lists, so the index of a
            // name in one list picks its value in the other.
            XmlEventsParser.Node node = this.parser.current;
            ArrayList value = new ArrayList();
            ArrayList name = new ArrayList();

            for (int i = 0; i < node.attributes.Count; i++)
            {
                XmlEventsParser.Attribute attr = (XmlEventsParser.Attribute)node.attributes[i];
                name.Add(attr.GetName());
                value.Add(attr.GetValue());
            }

            // A connector element becomes a ModuleInfo whose fields are filled from its
            // attributes. Attributes that are absent leave the fields unset.
            if (element.Equals("connector") ) {
                    ModuleInfo mi = new ModuleInfo();
                    int idx = -1;

                    // jar is read first and library second, so when both are present the library
                    // value wins.
                    if ( (idx = name.IndexOf("jar")) != -1 )
                        mi.Library = (string)value[idx];
                    if ( (idx = name.IndexOf("library")) != -1 )
                        mi.Library = (string)value[idx];
                    if ( (idx = name.IndexOf("product")) != -1 ) 
                        mi.Product = (string)value[idx];
                    if ( (idx = name.IndexOf("configuration")) != -1 ) 
                        mi.Configuration = (string)value[idx];
                    if ( (idx = name.IndexOf("company")) != -1 ) 
                        mi.Company = (string)value[idx];
                    if ( (idx = name.IndexOf("copyright")) != -1 ) 
                        mi.Copyright = (string)value[idx];
                    if ( (idx = name.IndexOf("description")) != -1 ) 
                        mi.Description = (string)value[idx];
                    if ( (idx = name.IndexOf("title")) != -1 ) 
                        mi.Title = (string)value[idx];
                    if ( (idx = name.IndexOf("version")) != -1 ) 
                        mi.Version = (string)value[idx];
                    if ( (idx = name.IndexOf("keywords")) != -1 ) 
                        mi.Keywords = (string)value[idx];
                    if ( (idx = name.IndexOf("url")) != -1 ) 
                        mi.URL = (string)value[idx];
                    if ( (idx = name.IndexOf("platforms")) != -1 ) 
                        mi.Platforms = (string)value[idx];
                    // A connector with no library or jar attribute is dropped, since the library
                    // name is the list key.
                    if (!String.IsNullOrEmpty(mi.Library))
                    {
                        // The key is the library name as written, without lower-casing.
                        // SortedList.Add throws if that key is already present.
                        this.mlist.Add(mi.Library, mi);
                    }
            }
            // If this element is the operation we are looking for, get all information.
            if (element.Equals("operation") || element.Equals("formatter")) {
                int idx = -1;

                // current was created by FireStartElement for this same element and has been
                // collecting text since then.
                if ((idx = name.IndexOf("name")) != -1)
                    this.current.Name = (string)value[idx];
                if ((idx = name.IndexOf("shortname")) != -1)
                    this.current.ShortName = (string)value[idx];

                if ((idx = name.IndexOf("modname")) != -1)
                    this.current.ModuleName = (string)value[idx];
                if ((idx = name.IndexOf("type")) != -1)
                    this.current.Type = (string)value[idx];

                    XmlEventsParser.Node xnode = null;
                    // When an info child exists, its text replaces the Params gathered from
                    // character and CDATA events.
                    xnode = node.FindChild("info");
                    if (xnode != null)
                    {
                        this.current.Params = xnode.text.Substring(xnode.start, xnode.end);
                    }
                    // The indexer replaces any entry with the same name, so the last operation or
                    // formatter with a given name is the one kept.
                    if (element.Equals("operation"))
                        olist[this.current.Name] = this.current;
                    else
                        elist[this.current.Name] = this.current;
                    // Clearing current stops text after the end tag from being added to this
                    // entry.
                    this.current = null;
            }
        }

        /* This function is called when an end 'xmlns:prefix' tag is found. */
        public void FireEndPrefixMapping(string prefix)
        {
        }

        /* This function is called when an error occure. */
        public void FireError(int errorCode, string description)
        {
        }

        /* This function is called when entity is parsed. */
        public void FireEvalEntity(string entity, string[] value)
        {
        }

        /* This function gets called by the parser during a whitespace that's
         * part of an element's data instead of markup.
         */
        public void FireIgnorableWhitespace(string text)
        {
        }

        /* This function is called when meta tag, such as <?xml version="1.0"?>  is parsed. */
        public void FireMeta(string text)
        {

        }

        /* This function is called when processing instructions directive is parsed. */
        public void FirePI(string text)
        {
        }

        /* FireSpecialSection is called when a special section directive, such as
         * CDATA is parsed.
         */
        public void FireSpecialSection(string sectionId, string text)
        {
            // CDATA text is added to Params just like plain character text. Other special sections
            // are ignored.
            if (sectionId.Equals("CDATA"))
            {
                if (current != null)
                {
                    current.Params = current.Params + text;
                }
            }
        }

        /* This function is called when XmlParser parses an open element tag. */
        public void FireStartElement(string nameSpace, string element, string QName, bool isEmpty)
        {
            // Only these two elements start an entry. The nested elements inside them add their
            // text to the entry instead of creating new ones.
            if (element.Equals("operation") || element.Equals("formatter"))
            {
                this.current = new OperationInfo();
            }

        }
        /* This function is called when 'xmlns:prefix' tags are parsed. */
        public void FireStartPrefixMapping(string prefix, string URI)
        {
        }

        /// <summary>
        /// Source of the definitions for generateCache. It is set only by the internal
        /// constructors.
        /// </summary>
        private AppServer.BindingManager bm = null;

        /// <summary>
        /// Directory for the .info files. It is used by cacheToFile in place of that method's
        /// argument.
        /// </summary>
        private string cpath = null;

        /// <summary>
        /// Operations keyed by full name. The list may be swapped for a shared one by
        /// updateFromMem.
        /// </summary>
        public SortedList olist = new SortedList();

        /// <summary>
        /// Formatters of every kind keyed by full name. Their Type field tells the kinds apart.
        /// </summary>
        public SortedList elist = new SortedList();

        // Connector's Meta Data List
        public SortedList mlist = new SortedList();

        private XmlEventsParser parser = null;

        /// <summary>
        /// The read buffer for updateFromFile. Its length also sets the size of the char buffer
        /// there.
        /// </summary>
        private byte[] bytes = new byte[1024];

        private string ns = "http://ns.example/ns?BeldeVio/v2/";

        /// <summary>
        /// Used both to encode files when writing and to decode them when reading, so both sides
        /// use UTF-8.
        /// </summary>
        private UTF8Encoding enc = new UTF8Encoding();

        /// <summary>
        /// The operation or formatter being parsed. It is non-null only between its start and end
        /// events.
        /// </summary>
        private OperationInfo current = null;

        /// <summary>
        /// Optional error sink. When it is null, errors in generateCache are skipped without a
        /// report.
        /// </summary>
        private MelmeTro.AppServer.Diag diag = null;

        /// <summary>
        /// Defaults to empty, so every instance created without a consumer uses the same set of
        /// memory-cache keys.
        /// </summary>
        private string consumer = "";

        private FileStream info_fs = null;

        /// <summary>
        /// Static, so all OpCache instances share one table.
        /// </summary>
        private static Hashtable memCache = new Hashtable();
        /// <summary>
        /// Static lock that orders every access to memCache made by cacheToMem and updateFromMem.
        /// </summary>
        private static object memLock = new object();
    }
}
