/*
 * Builds connector, operation and formatter metadata in three SortedLists, filled from discovered
 * assembly types, from a process-wide static cache, or by parsing serialized XML. Parsing drives
 * the Fire* handlers, which share currDetail: FireStartElement creates it for an operation or
 * formatter, character and CDATA events append to its Title, and FireEndElement sets its
 * attributes and files it into olist or elist. The serialize methods write the lists back out as
 * XML, one .info file per connector prefix. The static memCache is guarded by cacheLock, and its
 * keys carry binDir so separate bin directories keep separate entries.
 */
using MelmeTro.FeedOps;
using MelmeTro.FileOps;
using MelmeTro.BeldeVio;
using EltaFen;
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Text;

namespace MelmeTro.BeldeVio {
	
	public class OpCache : EltaFen.CertOptions {
		/// <summary>
		/// Gets the detail (which is serialized xml) of the connector
		/// </summary>
		/// <param name="conname">Name of the connector</param>
		/// <returns>the detail of the connector</returns>
		public String serialize(String conname) {
			bool f = false;
			String str = "<rsb:connector xmlns:rsb=\"http://www.connector-meta.example/ns?BeldeVio/v2/\"";
			if (mlist.Count > 0) {
				foreach(string conn in mlist.Keys) {
                    ExportOptions ni = (ExportOptions) mlist[conn];
                    foreach (String str2 in ni.Extensions.Keys) {
						if (str2.ToLower().StartsWith(conname.ToLower())) {
							str += " company=\"" + ValueConverter.Q(ni.Name) + "\"";
							str += " configuration=\"" + ValueConverter.Q(ni.Description) + "\"";
							str += " copyright=\"" + ValueConverter.Q(ni.Category) + "\"";
							str += " description=\"" + ValueConverter.Q(ni.Author) + "\"";
							str += " product=\"" + ValueConverter.Q(ni.Copyright) + "\"";
							str += " title=\"" + ValueConverter.Q(ni.Tags) + "\"";
							str += " version=\"" + ValueConverter.Q(ni.Source) + "\"";
							str += " platforms=\"" + ValueConverter.Q(ni.Path) + "\"";
							// For Java platforms the jar name replaces everything from ".dll" in
							// Language, e.g. "Foo.Bar.dll" becomes "Foo.Bar.jar". A Language
							// without ".dll" makes IndexOf return -1, and Substring then throws.
							if (ni.Path.IndexOf("JAVA") >= 0)
								str += " jar=\"" + ValueConverter.Q(ni.Language.Substring(0, ni.Language.IndexOf(".dll")) + ".jar") + "\"";
							str += " library=\"" + ValueConverter.Q(ni.Language) + "\"";
							str += " keywords=\"" + ValueConverter.Q(ni.Guid) + "\"";
							str += " url=\"" + ValueConverter.Q(ni.Comments) + "\"";
							str += ">\n";
							f = true;
							break;
						}
					}
					// Leaves the outer loop too, so only one connector header is written.
					if (f)
						break;
				}
			}
			string s;
			if (!f)
				s = null;
			else {
				if (olist.Count > 0) {
                    foreach (object key in olist.Keys) {
                        CertificateHelper2 re = (CertificateHelper2) olist[key];
						if (re.Thumbprint.ToLower().StartsWith(conname.ToLower())) {
							str += "<rsb:operation name=\"" + ValueConverter.Q(re.Thumbprint) + "\" shortname=\"" + ValueConverter.Q(re.Issuer) + "\" modname=\"" + ValueConverter.Q(re.Subject) + "\">\n";
                            // The operation body is the text that ServiceCatalog.GetRequestUrl
                            // builds from an OperationInfo loaded from the stored Title.
                            OperationInfo opinfo = new OperationInfo(re.Thumbprint);
							opinfo.LoadFromUrl(re.Title);
							str += ServiceCatalog.GetRequestUrl(opinfo);
							str += "\n</rsb:operation>\n";
						}
					}
				}
				if (elist.Count > 0) {
                    foreach (object key in elist.Keys) {
                        CertificateHelper2 re = (CertificateHelper2) elist[key];
                        if (re.Thumbprint.ToLower().StartsWith(conname.ToLower())) {
							str += "<rsb:formatter name=\"" + ValueConverter.Q(re.Thumbprint) + "\" shortname=\"" + ValueConverter.Q(re.Issuer) + "\" modname=\"" + ValueConverter.Q(re.Subject) + "\" type=\"" + ValueConverter.Q(re.StoreName) + "\">\n";
							// The formatter's Title is written as is, without the ValueConverter.Q
							// applied to attribute values.
							str += re.Title;
							str += "\n</rsb:formatter>\n";
						}
					}
				}
				str += "</rsb:connector>\n\n";
				s = str;
			}
			return s;
		}

		/// <summary>
		/// Serializes the specified connector's operations
		/// </summary>
		/// <param name="conname">the connector</param>
		private void serialize(String cdir, String conname) {

			FileStream fos = null;
			try {
				if (!Directory.Exists(cdir))
					Directory.CreateDirectory(cdir);
				String str = serialize(conname);
				if (str == null)
					return;
				fos = new FileStream(System.IO.Path.Combine(cdir, conname + ".info"), FileMode.Create, FileAccess.Write);
                byte[] bytes = enc.GetBytes(str);
				fos.Write(bytes, 0, bytes.Length);
			} catch (Exception e) {
				throw e;
			} finally {
				if (fos != null)
					fos.Close();
			}
		}

		/// <summary>
		/// Update the mapping from a file which is serialized XML data
		/// </summary>
		/// <param name="file">an xml file</param>
		/// <returns>true if update OK</returns>
		public bool updateFromFile(String file) {
			bool ret = false;
			FileInfo fi;
			int n;
			try {
				// The reader receives this instance; the Fire* handlers below read
				// xmlp.currentNode, so xmlp must be set before parsing starts.
				xmlp = new SgmlMarkupReader(this, this);
				xmlp.QA(true);
				fi = new FileInfo(file);
				fstream = new FileStream(file, FileMode.Open, FileAccess.Read);
				while ((n = fstream.Read(fdata, 0, fdata.Length)) != 0) {
					xmlp.H(enc.GetString(fdata, 0, n));
				}
				ret = true;
			} catch (Exception) {
			} finally {
				if (fstream != null)
					fstream.Dispose();
			}
			return ret;
		}

		/** Current meta data. */
		private CertificateHelper2 currDetail = null;

		/** Operation meta data. */
		public SortedList olist = new SortedList();

		/** Extension meta data. */
		public SortedList elist = new SortedList();

		/** Connector meta data. */
		public SortedList mlist = new SortedList();
			

		/** DOM parser. */
		private SgmlMarkupReader xmlp = null;

		/** file buffer. */
		private byte[] fdata = new byte[1024];

		/* namespace for operations */
		private String OPNMS = "http://www.connector-meta.example/ns?BeldeVio/v2/";

		/// <summary>
		/// Needed by generateCache; the constructors that take no type source leave it null.
		/// </summary>
		private AssemblyTypeDiscoverer types = null;

		private Logger rlog = null;

		/* UTF8 */
		private UTF8Encoding enc = new UTF8Encoding();

		private FileStream fstream = null;

		/* operation cache directory */
		private String cpath = null;

		/// <summary>
		/// Suffix for memCache keys; the empty default gives plain "_opcache", "_formatcache" and
		/// "_modcache".
		/// </summary>
		private String binDir = "";

		/// <summary>
		/// Shared by every instance in the process, so lists stored here are the same objects later
		/// loaded by updateFromMem.
		/// </summary>
		private static Hashtable memCache = new Hashtable();

		private static Object cacheLock = new Object();

		/// <summary>
		/// Construct a operation mertadata repository
		/// with a specified cache dir.
		/// </summary>
		public OpCache(String cpath) {
			this.cpath = cpath;
		}

		/// <summary>
		/// Construct a operation metadata repository
		/// without a specified filesystem cache.
		/// </summary>
		public OpCache() {
			this.cpath = null;
		}

        internal OpCache(String cpath, ITypeSource types)
        {
			this.cpath = cpath;
            // A type source that is not an AssemblyTypeDiscoverer makes this cast throw
            // InvalidCastException.
            this.types = (AssemblyTypeDiscoverer)types;
		}

        internal OpCache(String cpath, ITypeSource types, Logger rlog)
            : this(cpath, types)
        {
			this.rlog = rlog;
		}


        internal OpCache(String cpath, ITypeSource types, Logger rlog, String appBinDir)
            : this(cpath, types, rlog)
        {
			binDir = appBinDir;
		}

        /// <summary>
        /// For each discovered assembly, records its connector info, then the entries from cs.k(1)
        /// as operations and cs.k(2), cs.k(3) and cs.k(4) as formatters. Returns the number of type
        /// entries recorded successfully; connector entries are not counted.
        /// </summary>
        public int generateCache() {
			int InfoCounter = 0;
			foreach (AssemblyEntry cs in this.types.GetDiscoveredTypes()) {
				ExportOptions ni = null;
				try {

					ni = cs.TA();
					mlist[ni.Language.ToLower()] = ni;
				} catch (Exception e2) {
					if (rlog != null)
						rlog.LogMessage("error", "Failed to get the assembly information of a connector assembly." + e2.Message);
					// Without connector info, every type in that assembly is skipped, because each
					// entry needs ni.Url.
					continue;
				}

				foreach (FormatterTypeInfo mi in cs.k(1)) {
					try {
						CertificateHelper2 re = new CertificateHelper2();
						re.Thumbprint = mi.Identifier;
						re.Issuer = mi.Alias;
						re.Title = mi.ResolveName();
                        re.Subject = ni.Url.Trim().ToLower();
                        olist[re.Thumbprint] = re;

                        // Registers the identifier's namespace in the connector's Extensions, e.g.
                        // "Foo.Bar.Get" adds "Foo.Bar". cacheToFile uses these keys as file names,
                        // and serialize matches them by prefix. An identifier without a dot adds
                        // nothing.
                        int lind = mi.Identifier.LastIndexOf('.');
                        if (lind != -1) {
                            ni.Extensions[mi.Identifier.Substring(0, lind)] = mi.Identifier.Substring(0, lind);
						}
						InfoCounter++;
					} catch (Exception e2) {
						if (rlog != null)
							rlog.LogMessage("error", "Failed to get the meta data for the type:" + mi.Identifier + ". Error: " + e2.Message);
					}
				}

				foreach (FormatterTypeInfo mi in cs.k(2))
                {
					try {
						CertificateHelper2 re = new CertificateHelper2();
						re.Thumbprint = mi.Identifier;
						re.Issuer = mi.Alias;
						re.Title = mi.ResolveName();
                        re.Subject = ni.Url.Trim().ToLower();
						re.StoreName = "Attribute";

						elist[re.Thumbprint] = re;
						InfoCounter++;
					} catch (Exception e2) {
						if (rlog != null)
							rlog.LogMessage("error", "Failed to get the meta data for the type:" + mi.Identifier + ". Error: " + e2.Message);
					}
				}

				foreach (FormatterTypeInfo mi in cs.k(3))
                {
					try {
						CertificateHelper2 re = new CertificateHelper2();
						re.Thumbprint = mi.Identifier;
						re.Issuer = mi.Alias;
						re.Title = mi.ResolveName();
                        re.Subject = ni.Url.Trim().ToLower();
						re.StoreName = "Item";

						elist[re.Thumbprint] = re;
						InfoCounter++;
					} catch (Exception e2) {
						if (rlog != null)
							rlog.LogMessage("error", "Failed to get the meta data for the type:" + mi.Identifier + ". Error: " + e2.Message);
					}
				}

				foreach (FormatterTypeInfo mi in cs.k(4))
                {
					try {
						CertificateHelper2 re = new CertificateHelper2();
						re.Thumbprint = mi.Identifier;
						re.Issuer = mi.Alias;
						re.Title = mi.ResolveName();
                        re.Subject = ni.Url.Trim().ToLower();
						re.StoreName = "Feed";
						elist[re.Thumbprint] = re;
						InfoCounter++;
					} catch (Exception e2) {
						if (rlog != null)
							rlog.LogMessage("error", "Failed to get the meta data for the type:" + mi.Identifier + ". Error: " + e2.Message);
					}
				}
			}
			return InfoCounter;
		}

		/// <summary>
		/// Update the mapping from the cache, if one exists
		/// </summary>
		/// <returns>true if update OK</returns>
		public bool updateFromMem() {
			// The lists are replaced only when all three cache keys are present. A partial hit,
			// such as two of three, is treated as a miss: the lists are left empty and false is
			// returned.
			olist = new SortedList();
			elist = new SortedList();
            mlist = new SortedList();

			int i = 0;
			SortedList l;
			try {
				lock (cacheLock) {
					l = (SortedList) memCache["_modcache" + binDir];
					if (l != null) {
						// This takes the shared cached object itself, so later changes to mlist
						// also change the cache.
						mlist = l;
						i++;
					}
					l = (SortedList) memCache["_opcache" + binDir];
					if (l != null) {
						olist = l;
						i++;
					}
					l = (SortedList) memCache["_formatcache" + binDir];
					if (l != null) {
						elist = l;
						i++;
					}
				}
			} catch (Exception) {
			}

			if (i != 3) {
				olist = new SortedList();
				elist = new SortedList();
				mlist = new SortedList();
			    return false;
			} else
			    return true;
		}

		/// <summary>
		/// Pushes the meta data cached in the memory to a file on the disk
		/// </summary>
		/// <param name="pat">the path to save the cached information to</param>
		public void cacheToFile(String pat) {
			// Writes one .info file into cpath for every Extensions key of every connector.
			IEnumerator enumeration = mlist.Values.GetEnumerator();
			while (enumeration.MoveNext()) {
                ExportOptions ni = (ExportOptions) enumeration.Current;
                IEnumerator enumeration1 = ni.Extensions.Keys.GetEnumerator();
				while (enumeration1.MoveNext()) {
					String core = (String) enumeration1.Current;
					serialize(cpath, core);
				}
			}
		}

		/// <summary>
		/// Caches the meta data to the memory
		/// </summary>
		public void cacheToMem() {
			try {
				lock (cacheLock) {
					// Hashtable.Add throws on an existing key, and the catch ignores it, so
					// entries already stored for this binDir are kept.
					memCache.Add("_opcache" + binDir, olist);
					memCache.Add("_formatcache" + binDir, elist);
					memCache.Add("_modcache" + binDir, mlist);
				}
			} catch (Exception) {
			}
		}

		/// <summary>
		/// Update the mapping from a String which is serialized XML data
		/// </summary>
		/// <returns>true if update OK</returns>
		public bool updateFromString(String info_xml) {
			// Returns false if parsing throws; entries handled before the failure remain.
			bool result = false;
			try {
				xmlp = new SgmlMarkupReader(this, this);
				xmlp.EnableCapture(true);
				xmlp.QA(true);
				xmlp.H(info_xml);
				result = true;
			} catch (Exception) {
			}
			return result;
		}

        public void FireCharacters(String text)
        {
			// Text outside an operation or formatter element is ignored.
			if (currDetail != null) {
				CertificateHelper2 re = currDetail;
				re.Title += text;
			}
		}

		public void FireComment(String text) {
		}

        public void FireEndElement(String nameSpace, String element, String QName, bool isEmpty)
        {
			ConfigNode node = xmlp.currentNode;
			ObjectList attrK = new ObjectList();
			ObjectList attrV = new ObjectList();

			// attrK and attrV are parallel lists, so one index refers to the same attribute in
			// both.
			for (int i = 0; i < node.bindings.t(); i++) {
				Cookie attr = (Cookie) node.bindings.v(i);
				attrK.Add(attr.GetName());
				attrV.Add(attr.GetValue());
			}

			if (element.Equals("connector")) {
                ExportOptions ni = new ExportOptions();
				int ind = -1;

				if ((ind = attrK.IndexOf("jar")) != -1)
					ni.Language = (String) attrV.v(ind);
				// Read after jar, so when both are present the library value wins.
				if ((ind = attrK.IndexOf("library")) != -1)
					ni.Language = (String) attrV.v(ind);
				if ((ind = attrK.IndexOf("product")) != -1)
					ni.Copyright = (String) attrV.v(ind);
				if ((ind = attrK.IndexOf("configuration")) != -1)
					ni.Description = (String) attrV.v(ind);
				if ((ind = attrK.IndexOf("company")) != -1)
					ni.Name = (String) attrV.v(ind);
				if ((ind = attrK.IndexOf("copyright")) != -1)
					ni.Category = (String) attrV.v(ind);
				if ((ind = attrK.IndexOf("description")) != -1)
					ni.Author = (String) attrV.v(ind);
				if ((ind = attrK.IndexOf("title")) != -1)
					ni.Tags = (String) attrV.v(ind);
				if ((ind = attrK.IndexOf("version")) != -1)
					ni.Source = (String) attrV.v(ind);
				if ((ind = attrK.IndexOf("keywords")) != -1)
					ni.Guid = (String) attrV.v(ind);
				if ((ind = attrK.IndexOf("url")) != -1)
					ni.Comments = (String) attrV.v(ind);
				if ((ind = attrK.IndexOf("platforms")) != -1)
					ni.Path = (String) attrV.v(ind);
				// A connector with an empty Language is not stored.
				if (!ni.Language.Equals(""))
					mlist[ni.Language] = ni;
			}

			// Relies on FireStartElement having created currDetail. If an info child exists, its
			// value replaces the Title built from character data.
			if (element.Equals("operation") || element.Equals("formatter")) {
				int ind = -1;
				if ((ind = attrK.IndexOf("name")) != -1)
					currDetail.Thumbprint = (String) attrV.v(ind);
				if ((ind = attrK.IndexOf("shortname")) != -1)
					currDetail.Issuer = (String) attrV.v(ind);
				if ((ind = attrK.IndexOf("modname")) != -1)
					currDetail.Subject = (String) attrV.v(ind);
				if ((ind = attrK.IndexOf("type")) != -1)
					currDetail.StoreName = (String) attrV.v(ind);
                ConfigNode bn = null;
				if ((bn = node.FindChild("info")) != null) {
					currDetail.Title = bn.source.n(bn.order, bn.rank);
				}
				if (element.Equals("operation"))
					olist[currDetail.Thumbprint] = currDetail;
				else
					elist[currDetail.Thumbprint] = currDetail;
				// Cleared so that text after the element is not appended to a finished entry.
				currDetail = null;
			}
		}


        public void FireEndPrefixMapping(String prefix)
        {
		}


        public void FireError(int errorCode, String description)
        {
		}


        public void FireEvalEntity(String entity, String[] value)
        {
		}


        public void FireIgnorableWhitespace(String text)
        {
		}


        public void FireMeta(String text)
        {
		}


        public void FirePI(String text)
        {
		}

		public void FireSpecialSection(String sectionId, String text)
		{
			// CDATA content is appended to the Title in the same way as character data.
			if(sectionId.Equals("CDATA") && currDetail != null){
				CertificateHelper2 info = currDetail;
				info.Title=info.Title + text;				
			}
		}

		public void FireStartElement(String nameSpace, String element, String QName, bool isEmpty)
        {
			if (element.Equals("operation") || element.Equals("formatter")) {
				currDetail = new CertificateHelper2();
			}
		}

        public void FireStartPrefixMapping(String prefix, String URI)
        {
		}

	}

}
