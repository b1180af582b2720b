namespace App.Operations {
    using System;
    using System.IO;
    using System.Data.Common;
    using System.Runtime.InteropServices;
	using System.Security.Cryptography;
	using System.Text.RegularExpressions;

    internal sealed class WebHelpers  {
		public static bool IsNullOrEmpty(String g) {
			return (g == null || g.Length <= 0);
		}

		public static String ToOpsName(String k) {
			return ConvertName(k, ModeOps);
		}

		public static String ToNamespacedKey(String k) {
			return ConvertName(k, ModeLowerCase);
		}

		/**
		 * Converts a camel-cased name into its operations form or its lower-case key form
		 */
		internal static String ConvertName(String k, int s) {
			int length = 0;
			char[] ncharr = null;
			int i = 0;
			char c;

			if (k == null || k.Length == 0) {
				return null;
			}
			
			// name can't contain a dot or start with a capital letter
			length = k.LastIndexOf('.');
			ncharr = k.ToCharArray();
			// A dot anywhere or a leading capital rejects the name. For example, "fooBar" yields
			// "FooOps.Bar" in operations mode and "foo:bar" in lower-case mode.
			if (length != -1 || (ncharr[0] >= 'A' && ncharr[0] <= 'Z')) {
				return null;
			}

			// find the start of the actual class name
			for (length = -1, i = 0; i < ncharr.Length; i++) {
				c = ncharr[i];
				if (c >= 'A' && c <= 'Z') {
					length = i;
					break;
				}
			}
			
			// The name needs an upper-case letter after position 0 to mark where the class part
			// starts; all lower-case names return null.
			if (length == -1 || length == 0) {
				return null;
			}

			// capitalize the first letter
			ncharr[0] = (char)(ncharr[0] - 32);
			
			if (s == ModeOps )
				return new String(ncharr, 0, length) + "Ops." + ReadModeOptions.sI(k, length);
			else if ( s == ModeLowerCase ) 
				return new String(ncharr, 0, length).ToLower() + ":" + ReadModeOptions.sI(k, length).ToLower();
			
			return null;
		}

		public static String NormalizeFormatterName(String filename, int fileType) {
			String tmpname = filename;
			String[] temparr = ReadModeOptions.sQ(filename,".");

			// Needs at least one dot. For "x.fooOps.json", the part before "Ops" has its first
			// letter lowered and the last segment is appended straight on with no dot.
			if (temparr.Length > 1) { 
				int tempint = temparr[temparr.Length - 2].IndexOf("Ops");

				if (tempint != -1) {
					char[] namechars = temparr[temparr.Length - 2].Substring(0, tempint).ToCharArray();
					// namechars.Length > 1 means a single-letter prefix before "Ops" is left
					// unchanged.
					if (namechars.Length > 1 && namechars[0] >= 'A' && namechars[0] <= 'Z') {
						namechars[0] = (char)(namechars[0] + 32);
						tmpname = new String(namechars) + temparr[temparr.Length -1];
					}
				}
			}
			
			int offset = 0;
			// For file types 2, 3 and 4 only, everything up to and including the formatter
			// namespace is dropped and the rest is lower-cased.
			if (fileType == 2 || fileType == 3 || fileType == 4 ) {
				if ((offset = tmpname.IndexOf("MelmeTro.Formatters.")) != -1) {
					tmpname = ReadModeOptions.sI(tmpname, offset + "MelmeTro.Formatters.".Length).ToLower();
				}
			}

			return tmpname;
		}

        /// <summary>
        /// Setup the prefix so that we can keep track and know the history of commands for console mode
        ///
        /// <param name="p0">the string to prefix.</param>
        /// <param name="p1">the context object.</param>
        /// <returns>void</returns>
        /// </summary>	
        internal static void AppendLine(String newmsg, TextSink ctxt) {
            if (newmsg == null || ctxt == null)
            {
                return;
            }
            
            if (ctxt.t == null)
            {
                ctxt.t = "";
            }
            // Each entry is preceded by a tab, so the history always starts with "\t" after the
            // first append.
            ctxt.t = ctxt.t + "\t" + newmsg;
        }

        /// <summary>
        /// Check to see if a command has already been executed
        ///
        /// <param name="p0">key to find in the prefix.</param>
        /// <param name="p1">the context object.</param>
        /// <returns>bool if the key is found in the prefix</returns>
        /// </summary>	
        internal static bool ContainsText(string key, TextSink contextr) {
            if (key == null || contextr == null || contextr.t == null)
            {
                return false;
            }

            string test = contextr.t.ToLower();
            // This is a substring test, so a short key also matches inside longer recorded
            // commands.
            if (test.IndexOf(key.ToLower()) != -1)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// <param name="p0">the string to escape.</param>
        /// <param name="p1">characters to search for.</param>
        /// <param name="p2">the escape character to insert.</param>
        /// <returns>string with every character in p1 and every p2 preceded by p2</returns>
        /// </summary>	
        internal static string EscapeCharacters(string s, char[] chArray, char delimiter)
        {
            string sReplaceStr = "";

            for (int i = 0; i < s.Length; ++i)
            {
                char chArrayMain = s[i];
				// The escape character itself is doubled, so with delimiter '\\' and chArray
				// {'"'}, a"b\\ becomes a\\"b\\\\.
				if (chArrayMain == delimiter)
					sReplaceStr += delimiter;
				else
				{

					for (int j = 0; j < chArray.Length; j++)
					{
						if (chArrayMain == chArray[j])
						{
							sReplaceStr += delimiter;
							break;
						}
					}

				}
				sReplaceStr += chArrayMain;

			}

			return sReplaceStr;
		}

		/// <summary>
		/// <param name="p0">the string to encode.</param>
		/// <returns>String encoded as XML text</returns>
		/// </summary>	
		internal static string XmlEncode(String s) {
			if (s == null)
				return null;
			ExecutionLog builder = new ExecutionLog(s.Length);
			for (int i = 0; i < s.Length; i++) {
				char c = s[i];
				if (c > 127) {
					// Characters from 128 to 255, and a non-ASCII final character, become numeric
					// references such as "&#233;". Valid surrogate pairs above that range are
					// written raw, and a lone surrogate becomes a numeric reference.
					if (c < 256 || i >= s.Length - 1) {
						builder.sj("&#" + ((int)c) + ";");
					} else {
						// Check for surrogates
						if (i < s.Length - 1) {
							char h = s[i + 1];
							if (Char.IsSurrogatePair(c, h)) {
								builder.sj(c);
								builder.sj(h);
								i++;
							} else {
								builder.sj("&#" + ((int)c) + ";");
							}
						}
					}
				} else if (c == '\t' || c == '\n' || c == '\r') {
					builder.sj(c);
				} else {
					switch(c) {
						case '&':
							builder.sj("&amp;");
							break;
						case '"':
							builder.sj("&quot;");
							break;
						case '\'':
							builder.sj("&apos;");
							break;
						case '<':
							builder.sj("&lt;");
							break;
						case '>':
							builder.sj("&gt;");
							break;
						default:
							builder.sj(c);
							break;
					}
				}			
			}
			return builder.ng();
		}

		/// <summary>
		/// <param name="p0">the name to look up.</param>
		/// <returns>the matching resource, or null</returns>
		/// </summary>	
		public static string LookupResource(String s) {
			return SchemaRegistry.EH(s);
        }

        /// <summary>
        /// Parses the query string into the given element
        /// </summary>
		public static void ParseQueryString(String p0, InfoElement p1, String[] p2) {
			String temp = "";
			if (p2 != null && p2.Length > 0) {
				p2[0] = p0;
			}

			int val = p0.IndexOf('?');
			
			int fragment = p0.IndexOf('#');
			// A fragment counts only when '#' comes before '?' with at least one character between
			// them; otherwise fragment is reset to -1 so later steps ignore it.
			if (fragment != -1 && fragment + 1< val) {
				String doc = ReadModeOptions.M(p0, fragment + 1, val);
				if (p2 != null && p2.Length > 1) {
					p2[1] = doc;
				}
			}
			else {
				fragment = -1;
			}
			if (val != -1) {
				if (p2 != null && p2.Length > 0) {
					// With a fragment, slot 0 receives the text before '#'.
					if (fragment != -1 && p2.Length > 1)
						p2[0] = ReadModeOptions.M(p0, 0, fragment);
					else
						p2[0] = ReadModeOptions.M(p0, 0, val);
				}	
				temp = ReadModeOptions.sI(p0, val + 1);
				String[] sQ_Array = temp.Split('&');
			   
				for (int i = 0; i < sQ_Array.Length; i++) {
					String tmpArray = sQ_Array[i];
					// Splitting with a limit of 2 keeps any further '=' inside the value, so
					// "a=b=c" yields key "a" and value "b=c".
					String[] nsArr = tmpArray.Split(new Char[] {'='}, 2);

					String key = NameComparer.sI(3, nsArr[0]);
					String value = "";
					// Pairs with an empty key, such as from "&&" or "=x", are skipped. Keys are
					// stored with a trailing '#'.
					if (!key.Equals("")) {
						if (nsArr.Length > 1) {
							value = NameComparer.su(3, nsArr[1]);
						}
						p1.sM(key + "#", value);
					}
				}
			}
		}

		internal static String GetTimestamp() {
			String sg = "";

			sg = System.DateTime.Now.ToString( "yyyy-MM-dd'T'HH:mm:sszzz" );
			return sg;
		}

		/*
		 * Get the requestdata back as a URL parameter string
		 */
		internal static String BuildQueryString(InfoElement request) {
			ExecutionLog sb = new ExecutionLog();

			ObjectList keys = request.sa(null, false);
			// Keys are sorted so the same request always produces the same parameter string.
			keys.Sort();

			for (int i = 0; i < keys.ItemCount(); i++) {
				String key = (String)keys.GetAt(i);
				String value = request.sK(key, false);

				if (i != 0) {
					sb.sj('&');
				}

				sb.sj(NameComparer.sC(3, key));
				sb.sj('=');
				sb.sj(NameComparer.sC(3, value));
			}
			return sb.ng();
		}

		#region constructFileObject
		public static IFeedSource OpenResourceUrl ( String g, String s) {
			return ResolveResource(null, g, s);	
		}

		public static IFeedSource CreateResourceHandler(RequestContext g, String s)
		{
			if (g != null && g.nr().ahj)
			{
				return new DirectResourceHandler(s);
			}
			return new ResourceHandler(s);
		}

		public static IFeedSource ResolveResource(RequestContext g, String s, String n)
		{
			IFeedSource nsISimpleExtension = null;

			if (n == null || n.Length <= 0)
			{
				throw new MelmeTro.RSBException("rsb:url_check", "The URL was null or empty.");
			}

			int pos_quest = n.IndexOf("?");
			int pos_hash = n.IndexOf("#");
			// pos takes whichever of '#' or '?' comes first; note that when '#' appears with no
			// '?', pos_hash < -1 is false, so pos falls back to pos_quest.
			int pos = (pos_hash != -1 && pos_hash < pos_quest ? pos_hash : pos_quest);
			
			String tmpString = n.ToLower();
			if (pos != -1) {
				tmpString = tmpString.Substring(0, pos);
			}
			
			// Check for a resource string
			if (g != null && g.nr().ahi) {
				Boolean found = false;
				
				// Check explicit "domains"
				if (g.nr().K != null && g.nr().K.Length > 0) {
					String formsfound = ResolveRelativePath(g.nr().K, tmpString);
					FileEntry entry = new FileEntry(formsfound);
					if (entry.Exists()) {
						found = true;
					}
				}

				// Check if it's a URL or driver
				if (!found) {
					if (SchemaRegistry.EH(tmpString.ToUpper()) != null ) {
						n = "resource://" + n.ToUpper();
						tmpString = n.ToLower();
					}
				}
			} // Ok as far as we can tell, it's not a driver.
			
			// resources don't do remote URL's.
			if ( tmpString.StartsWith("http://") ||tmpString.StartsWith("https://") ) 
			{
				throw new MelmeTro.RSBException("rsb:engine", "This version of the MelmeTro Engine does not support remote (http) calls.");
			}

			if ( tmpString.StartsWith(global::Constants.E) ) {
				nsISimpleExtension = new SavedFeedSource(n);	
			}
			else if ( tmpString.StartsWith("file://") ) 
			{
				String filename = ResolvePathAgainst(g, s, ReadModeOptions.sI(tmpString, "file://".Length));
				nsISimpleExtension = new FileUrlResource("file://"+filename);
			} else if ( tmpString.StartsWith("resource://") ) {
				if (tmpString.EndsWith(".rsb") || tmpString.EndsWith(".rsd")) {
 					nsISimpleExtension = CreateResourceHandler(g, n);
				} else {
					throw new MelmeTro.RSBException("rsb:call", "Only .rsb resources can be executed using a resource:// call.");
				}
			} else {
				// Other addresses with a script extension become file handlers resolved against s;
				// anything else is treated as an operation name.
				if (tmpString.EndsWith(".rsb") || tmpString.EndsWith(".rst") || tmpString.EndsWith(".rsd")  || tmpString.EndsWith(".torratia"))
				{
					String filename = ResolvePathAgainst(g, s, n);

					if (nsISimpleExtension == null)
					{ 
						nsISimpleExtension = CreateResourceHandler(g, filename);
					}
				}
				else 
				{
					nsISimpleExtension = new OperationStatement(n);
				}
			}

			return nsISimpleExtension;
		}    

		#endregion

		/**
		 * Get the full path of the directory that holds the file
		 */
		public static String GetDirectoryFullPath( String s ) {
			String nsStr_TB = s;
			nsStr_TB = System.IO.Path.GetDirectoryName( s );
			nsStr_TB = System.IO.Path.GetFullPath(nsStr_TB);
			return nsStr_TB;
		}

        /// <summary> 
        /// Determines the root URL of the current server from the host registry
        /// and returns it as a string.
        /// <returns>the server URL is returned as a string.</returns>
        /// </summary>
        public static String GetCurrentServerUrl()
        {
            String result = "";
            if (HostRegistry.ns() != null)
            {
                try
                {
                    ServerInfo l = HostRegistry.ns().s();
                    UriComponents uri = new UriComponents(l.M());
                    // The port is omitted when uri.sX() is true. Any failure leaves the result as
                    // an empty string.
                    String su_Str = uri.sX() ? "" : ":" + uri.sH();

                    result = uri.sr() + "://" + uri.sV() + su_Str + uri.sM();
                }
                catch (Exception)
                {
                }
            }

            return result;
        }

        /// <summary>
        /// Passes the given name to the file service
        /// <param name="p0">the name of the file.</param>
        /// <returns>the result of the file service on success, null on failure.</returns>
        /// </summary>
        public static String TryReadFile(String g)
        {
            FileReader d = new FileService(null);
            try {
                return d.r(g);
            } catch ( Exception ) {
                return null;
            }
        }

		/// <summary>
		/// get an RSB or RST file as a string
		/// <param name="p0">the context object.</param>
		/// <param name="p1">the path.</param>
		/// <returns>the file as a string</returns>
		/// </summary>
		public static String ReadAllText(MelmeTro.RSBContext g, String path) {
            String str = "";
			System.IO.Stream inputStream = null;
			
			try {
				RequestContext provider = null;
				if (g != null) {
					provider = ((ContextProvider)(object)g).sw();
				}
				MelmeTro.RSBFileService files = new FileService(provider);

				inputStream = files.Open(path, "r", false);
				// The file is read in 10240-byte chunks and the bytes are decoded together once
				// reading ends, so a multi-byte character is never split.
				byte[] b_arr = new byte[10240]; // Reads the information in 10 KB chunks
				System.IO.MemoryStream bytes = new System.IO.MemoryStream();
				int nCount;

				while ( ( nCount = inputStream.Read( b_arr , 0 , 10240)) > 0) {
					bytes.Write(b_arr, 0, nCount);
				}
				str = NameComparer.w(bytes.ToArray(), 0, (int)bytes.Length);
			} catch ( System.IO.IOException ex ) {
 				throw new MelmeTro.RSBException("CDortaRo", "Could not read the file "+path+". " + ExceptionFormatter.sM(ex));
			} finally {
				
				// Errors while closing are swallowed so they do not hide the read result or the
				// IOException already thrown.
				try {
					if (inputStream != null) {
						inputStream.Close();
					}
				} catch(Exception) {}
			}
			
			return str;
		}

        /// <summary>
        /// Resolves a path starting with "~" and returns only its file name
        /// <param name="p0">the filename which will be converted</param>
        /// <returns>the file name</returns>
        /// </summary>
        public static String GetFileName(String g)
        {
            ResponseContext d = HostRegistry.ns();
            String n;
            if (d != null && g.StartsWith("~")) {
                g = d.s(g);
            }
            g = System.IO.Path.GetFileName(g);
            n = g;
            return n;
        }

		/// <summary>
		/// Returns the absolute path
		/// <param name="p0">the string to convert</param>
		/// <returns>the absolute path</returns>
		/// </summary>
		public static String GetFullPath(String g) {
			g = System.IO.Path.GetFullPath(g);

			return g;
		}

        /// <summary>
        /// attempts to convert a given string into an integer
        /// </summary>
        internal static int TryParseInt(String s) {
            // Unparsable or null input returns 0, which cannot be told apart from a real "0".
            int ret = 0;
            try {
                ret = int.Parse(s);
            }
            catch (Exception) {}
            return ret;
        }

        /// <summary>
        /// <param name="p0">the file name to have its extension replaced</param>
        /// <param name="p1">the new extension to replace the old file extension of p0</param>
        /// replaces the .rsb extension of the file name
        /// <returns>file name with its extension replaced</returns>
        /// </summary>
        public static String ReplaceRsbExtension(String g, String s)
		{
			String rdir = null;

			String filename = GetFileName(g);

			// Only a trailing ".rsb" is replaced; any other name returns null.
			if (filename != null && filename.EndsWith(".rsb")){
				rdir = filename.Substring(0, filename.Length - 4) + "."+s;
			}

			return rdir ;
		}

		/// <summary>
		/// <param name="p0">the query string to manipulate</param>
		/// returns the string without its query portion, which starts at the "?"
		/// <returns>the part before the "?", or the string itself if it has none</returns>
		/// </summary>
		public static String StripQueryString(String qs) {
			int pos = qs.IndexOf("?");
			if (pos != -1) {
				qs = qs.Substring(0, pos);
			}

			return qs;
		}

		/// <summary>
		/// <param name="p0">the string to encode</param>
		/// <returns>the encoded string</returns>
		/// </summary>		
		internal static String EncodeValue(String s) {
			return NameComparer.sC(8, s);
		}

		/// <summary>
		/// <param name="p0">the string to decode</param>
		/// <returns>the decoded string</returns>
		/// </summary>
		internal static String DecodeValue(String s) {
			return NameComparer.sI(1, s);
		}

		/// <summary>
		/// <param name="p0">the string to lowercase</param>
		/// <returns>the lowercased string, or null if it holds anything but letters and digits</returns>
		/// </summary>
		public static String ToSafeIdentifier(String s) {
			if (s == null)
				return null;
			String temp = "";
			// Any character other than an ASCII letter or digit makes the whole result null.
			for (int i = 0; i < s.Length; i++) {
					char c = s[i];
					if (c >= 'A' && c <= 'Z')
						temp += (char)(c + 32);
					else if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9'))
						temp += c;
					else
						return null;
			}
			return temp;
		}

		/// <summary>
		/// <param name="p0">the string to convert</param>
		/// <returns>true if the string is an integer, false if it isn't</returns>
		/// </summary>
		internal static bool IsInteger(String s) {
			bool ret = false;
			try {
				Int32.Parse(s);
				ret = true;
			}
			catch (Exception) {}
			return ret;
		}

		/// <summary>
		/// <param name="p0">the string to check</param>
		/// <returns>true if the string is neither null nor empty</returns>
		/// </summary>
		internal static bool HasValue(String test) {
			if (test == null || test.Equals("")) {
				return false;
			}

			return true;
		}
		
		/// <summary>
		/// <param name="p0">the String to convert into an item name record</param>
		/// <returns>an item name record</returns>
		/// </summary>
		internal static AttributeDefinition ParseNameOnly(String w) {
			return ParseQualifiedName(w, false);
		}

		/// <summary>
		/// Convert a string into a item_name structure
		/// <param name="p0">the String to convert into an item name record</param>
		/// <param name="p1">true if we should preserve case, false if we shouldn't</param>		
		/// <returns>an item name record</returns>
		/// </summary>
		internal static AttributeDefinition ParseQualifiedName(String g, bool s) {
			ExecutionLog d = new ExecutionLog(32);
			AttributeDefinition e = new AttributeDefinition();

			int pid_vname_pars_cur_stat = StateInitial;
			int i;
			char c;

			if ( g == null || g.Equals("") )
				return null;

			// State machine over the characters. StateInitial collects a name; ':' moves to
			// StateAfterColon after storing the prefix; '#' moves to StateHash after storing the
			// name; a leading '@' enters StateAtSign, where almost any character is kept
			// literally.
			for ( i = 0; i < g.Length; i++) {
				c = g[i];

				if ( (c >= 'a' && c <= 'z') || c == '_' || c == '-' || c == '@' ) {
					// '@' only opens attribute mode at index 0; anywhere else it is kept as an
					// ordinary name character.
					if (i == 0 && c == '@' ) {
						pid_vname_pars_cur_stat = StateAtSign;	
						e.agv = true;
					} else {
						// Once '#' is seen, only digits may follow, so letters, '_', '-', '@' and
						// '*' all reject the name.
						if ( pid_vname_pars_cur_stat == StateHash ) {
							return null;
						}
						d.sj(c);
					}
				}
				else if ( c >= 'A' && c <= 'Z' ) {
					if ( pid_vname_pars_cur_stat == StateHash ) {
						return null;
					}
					if ( pid_vname_pars_cur_stat != StateAtSign) {
						// Upper-case letters are lowered by adding 32 unless case is preserved; in
						// attribute mode they are always kept as written.
						d.sj( (char) ( s ? c : (ushort) ( c + 32 ) ) );
					} else {
						d.sj(c);
					}
				}
				else if ( c >= '0' && c <= '9') {
					d.sj(c);
				}
				else if ( c == ':' ) {
					// Only one ':' is allowed. An empty prefix, as in ":name", leaves e.E null
					// rather than an empty string.
					if ( pid_vname_pars_cur_stat == StateInitial || pid_vname_pars_cur_stat == StateAtSign) {
						e.E = (d.sy() > 0) ? d.ng() : null;
						d.sV(0);
						pid_vname_pars_cur_stat = StateAfterColon;
					} else {
						return null;
					}
				}
				else if ( c == '#') {
					if ( pid_vname_pars_cur_stat == StateAtSign) {
						d.sj(c);
					} else {
						// A '#' needs a non-empty name before it, cannot repeat, and cannot follow
						// a '*' wildcard.
						if ( d.sy() == 0 ) {
							return null;
						}
						if ( pid_vname_pars_cur_stat == StateHash)
							return null;
						if ( e.agx)
							return null;
						e.n = d.ng();
						e.agw = true;
						// The buffer is replaced rather than cleared, so e.n keeps its own string
						// and the index digits start fresh.
						d = new ExecutionLog();
						pid_vname_pars_cur_stat = StateHash;
					}
				}
				else if ( c == '*' ) {
					if ( pid_vname_pars_cur_stat == StateHash ) {
						return null;
					}
					if (pid_vname_pars_cur_stat == StateAtSign) {
						d.sj(c);
					} else {
						e.agx = true;
						d.sj( c);
					}
				} else {
					if (pid_vname_pars_cur_stat == StateAtSign) {
						d.sj(c);
					} else {
						return null;
					}
				}
			}

			// Whatever is left in the buffer is assigned by state: after '@' it is reparsed as a
			// plain name and prefixed with '@'; after '#' it must parse as a non-zero integer;
			// otherwise it becomes the name.
			if ( d.sy() > 0 ) {
				if ( pid_vname_pars_cur_stat == StateAtSign) {
					AttributeDefinition temp = ParseNameOnly(d.ng());
					if ( temp == null ) {
						return null;
					}
					e.n = '@' + temp.n;
				} else if ( pid_vname_pars_cur_stat == StateHash ) {
					e.agu = d.ng();
					try {
						e.g = Int32.Parse(e.agu);
						// An index of zero is rejected, so "name#0" yields null, while "name#3"
						// gives e.g = 3 and e.s = "name#3".
						if ( e.g == 0) {
							return null;
						}
					} catch (Exception) {
						return null;
					}
				} else {
					e.n = d.ng();
				}
			}      

			// e.s rebuilds the canonical form; for example "Ns:Item#2" without case preservation
			// gives "ns:item#2". A prefix with no name, such as "ns:", has a null e.n and returns
			// null.
			if ( e.n != null) {
				e.s = (e.E == null ? "" : e.E + ":");
				e.s += e.n;
				e.s += ( e.agu == null ?  "" : "#" + e.agu );
				return e;
			}

			return null;
		}

		/// <summary>
		/// <param name="p0">the string to convert into item name representation</param>
		/// <returns>a valid item name</returns>		
		/// </summary>
		internal static string ToItemName(String p0) {
			ExecutionLog sb = new ExecutionLog();
			int i = 0;
			char c;
			
			if (p0 == null || p0.Equals("")) {
				throw new MelmeTro.RSBException("rsb:name_check", "The item name was null or empty.");
			}
			
			for (i = 0; i < p0.Length; i++) {
				c = p0[i];
				if (c >= 'A' && c <= 'Z') {
					sb.sj((char)(c+32));
				} else if ((c >= 'a' && c <= 'z') || (c >= '0' && c <= '9')) {
					sb.sj(c);
				} else if ( c == '_') {
					sb.sj(c);
				} else {
					// Only ASCII letters, digits and '_' are allowed; upper case is lowered.
					throw new MelmeTro.RSBException("rsb:name_check", "The item name '" + p0 + "' is not a valid MelmeTro item name.");
				}
			}	
			String s = sb.ng();
			return s;
		}

		/// <summary>
		/// Returns the names of the entries under a path that match a pattern
		/// </summary>
        public static ObjectList SelectMatchingNames(String g, String s)
		{
            ObjectList d = new ObjectList();
			FileEntry e = new FileEntry(g);

			String[] test = e.ListEntryNames();
			if (test == null) {
				return d;
			} 

			for (int i = 0; i < test.Length; i++) {
				String val = test[i];
				if (StringMatcher.sI(val, s)) {
					d.Add(val);
				}
			}
			
			return d;
		}

        /// <summary>
        /// <param name="p0">the directory string to convert into its full path</param>
        /// <returns>the directory's full path or p0 itself if it's already a full path</returns>
        /// </summary>
        public static string ResolvePath(RequestContext g, string s)
        {
            string tmpFullPath = s;

            if (tmpFullPath == null || tmpFullPath.Length <= 0) {
                return "";
            }
            
            if (tmpFullPath[0] == '~') { 
                ResponseContext provider = HostRegistry.ns();
                if (provider != null) {
                    tmpFullPath = provider.s(tmpFullPath);
                } else {
                    if (g != null) {
                        tmpFullPath = ResolvePathAgainst(g, (string)g.atb.ng(), tmpFullPath);
                    }
                }
            } else if (g != null && !s.StartsWith("http://") && !s.StartsWith("https://")) {
                    tmpFullPath = ResolvePathAgainst(g, (string)g.atb.ng(), tmpFullPath);
            }
            
            // The original s decides whether the path is remote, so an http address is never
            // passed to GetFullPath.
            if (!s.StartsWith("http://") && !s.StartsWith("https://") && !System.IO.Path.IsPathRooted(tmpFullPath)) { 
                tmpFullPath = System.IO.Path.GetFullPath(tmpFullPath);
            }
            
            return tmpFullPath;
        }

        /// <summary>
        /// Removes the application root path from the string
        /// <param name="p0">the string which to manipulate</param>
        /// <returns>the passed in string with the root path removed</returns>
        /// </summary>
        public static string StripAppPath(string s)
        {
            string n = "";

            ResponseContext provider = HostRegistry.ns();
            if (s.Length <= 0)
            {
                return s;
            }

            String toRemove = "";
            if (provider != null)
            {
                toRemove = provider.s("~");
            }
            else
            {
                toRemove = LogFormats.nL();
            }

            // If toRemove is not found in s, an empty string is returned instead of s.
            if (toRemove.Length > 0)
            {
                int pos = s.IndexOf(toRemove);
                if (pos != -1)
                {
                    n = ReadModeOptions.M(s, 0, pos) + ReadModeOptions.sI(s, pos + toRemove.Length);
                }
                return n;
            }

            return s;
        }

		/// <summary>
		/// <param name="p0">the string to use as a base to making p1 absolute</param>
		/// <param name="p1">the string to convert into absolute</param>
		/// </summary>
		public static string ResolveRelativePath(String s, String c)
		{
            return ResolvePathAgainst(null, s, c);
		}

        public static string ResolvePathAgainst(RequestContext p0, String root, String inputPath)
        {
            String newpath;

            if (inputPath == null)
            {
                return null;
            }
            newpath = inputPath;

            // Throws on an empty string because the first character is read before any length
            // check.
            if (newpath[0] == '~')
            {
                ResponseContext provider = HostRegistry.ns();
                if (provider != null)
                {
                    String param = "";
                    int pos = -1;
                    // The query part is split off before the host maps the '~' path and added back
                    // afterward, so the mapping never sees it.
                    if ((pos = newpath.IndexOf("?")) != -1)
                    {
                        param = ReadModeOptions.sI(newpath, pos);
                        newpath = ReadModeOptions.M(newpath, 0, pos);
                    }
                    newpath = provider.s(newpath);
                    newpath += param;
                    return newpath;
                }
                else if (p0 != null && inputPath.Length > 1)
                {
                    // Without a host, "~/" is removed wherever it occurs and the rest is resolved
                    // against p0.aso.w. A lone "~" falls through and is combined with root.
                    return ResolvePathAgainst(null, p0.aso.w, inputPath.Replace("~/", ""));
                }
            }
            // Rooted paths and calls with an empty root come back unchanged.
            if (!System.IO.Path.IsPathRooted(inputPath) && !IsNullOrEmpty(root))
            {
                newpath = System.IO.Path.Combine(root, inputPath);
            }

            return newpath;
        }
        /// <summary>
		/// Replaces "\\" with "/" in the path
		/// <param name="p0">the path string</param>
		/// <returns>the path string with "/" instead of "\\"</returns>
		/// </summary>
        public static string ToForwardSlashes(String p0)
        {
            string nsStr_NA = p0.Replace("\\", "/");
            return nsStr_NA;
        }

        /// <summary>
        /// Sets the namespace options for occurrences in an ObjectSet
        /// <param name="p0">the ObjectSet to set the attribute for </param>
        /// <param name="p1">the namespace options.</param>
        /// <returns>the attribute with namespaces applied to it</returns>
        /// </summary>
        public static string BuildNamespaceDeclarations(InfoElement oset, ValueCollector namespaces, bool uriExists)
        {
            String ret = "";
            NamespaceDeclaration temp = new NamespaceDeclaration();
            ObjectList keys = oset.sa(null, false);
            for (int i = 0; i < keys.ItemCount(); i++)
            {
                String key = (String) keys.GetAt(i);
                int pos = 0;
                if ((pos = key.IndexOf(":")) != -1)
                {
                    String prefix = ReadModeOptions.M(key, 0, pos);
                    // "rss" and prefixes already declared are skipped, so each prefix is declared
                    // only once across calls that share the collector.
                    if (prefix.Equals("rss") || namespaces.sj(prefix) != null)
                    {
                        continue;
                    }

                    String ns = "";
                    if (uriExists)
                    {
                        ns = FeedConstants.n;
                    }
                    else
                    {
                        ns = oset.ss(prefix);
                    }
                    if (ns != null)
                    {
						temp.X(prefix, ns);
                        namespaces.sQ(prefix, temp.s);
                        ret = ret + " " + temp.s;
                    } else {
                        namespaces.sQ(prefix, "xmlns:" + prefix + "=\"" + global::Constants.atf + "\"");
                        ret = ret + " xmlns:" + prefix + "=\"" + global::Constants.atf + "\"";
                    }
                } else {
                    // Unprefixed keys add the default x declaration once.
                    if (namespaces.sj("x") == null)
                    {
                        namespaces.sQ("x", FeedRewriter.xmlnsDeclaration);
                        ret = ret + " " + FeedRewriter.xmlnsDeclaration;
                    }
                }
            }
            return ret;
        }

        /// <summary>
		/// Tokenize a string based on delimiterSet
        /// <param name="p0">the string to tokenize</param>
        /// <param name="p1">the String Of delimiters to tokenize on. can be null</param>       
        /// <returns>the vector of tokenized strings</returns>
        /// </summary>
        public static ObjectList SplitTokens(String s, String delimiterSet)
		{
            ObjectList v;
            String currentToken;
            int i, j;
			char tmpChar;
			char delimiterChar;
            
            if (delimiterSet == null) {
                // With a null delimiter set, tokens split on space, comma and tab; runs of
                // delimiters do not create empty tokens.
                delimiterSet = " ,\t"; //Default delimiter is comma with white space
            }
			
            v = new ObjectList(); //result tokens
            currentToken = "";
            
            for (i = 0; i < s.Length; i++) {
				tmpChar = s[i];

				for (j = 0; j < delimiterSet.Length; j++) {
					delimiterChar = delimiterSet[j];
					if (tmpChar == delimiterChar) {
						if (!currentToken.Equals("")) {
							v.Add(currentToken.Trim());
							currentToken = "";
						}
						break;
					}
				}

				// j equals the length only when no delimiter matched, so the character joins the
				// current token.
				if (j == delimiterSet.Length) {
					currentToken = currentToken + tmpChar;
				}				
            }

            if (!currentToken.Equals("")) {
                v.Add(currentToken.Trim());
            }

            return v;
        }

        /// <summary>
        /// <param name="p0">the request context to set the content type in</param>
        /// Sets the content type in the request context </summary>
        internal static void SetContentType(RequestContext g)
        {
            string type;

            // Nothing is set without a header collection, or when aso.j is already set.
            if (g.sM(ContentHeaders.g) == null) {
                return;
            }

            if (g.aso.j != null) {
                return;
            }

            type = g.aso.n;
            if (type == null) {
                return;
            }

            if (type.Equals("rss"))
            {
                g.sM(ContentHeaders.g).so("Content-Type", RssMediaType.s);
            }
            else if (type.Equals("json") || type.Equals(Constants.ng) || type.Equals(Constants.ns))
            {
                g.sM(ContentHeaders.g).so("Content-Type", JsonResponseWriter.ContentType);
            }
            else if (type.Equals("jsonp"))
            {
                g.sM(ContentHeaders.g).so("Content-Type", JsonpDataWriter.ContentType);
            }
            else if (type.Equals("atom") || type.Equals(Constants.sD))
            {
                g.sM(ContentHeaders.g).so("Content-Type", AtomFeedWriter.ContentType);
            }
            else if (type.Equals("html") || type.Equals(Constants.nn) || type.Equals(Constants.nE))
            {
                g.sM(ContentHeaders.g).so("Content-Type", HtmlMediaType.g);
            }
            else if (type.Equals("csv"))
            {
                g.sM(ContentHeaders.g).so("Content-Type", DelimitedMediaType.g);
            }
            else if (type.Equals("tsv"))
            {
                g.sM(ContentHeaders.g).so("Content-Type", DelimitedMediaType.s);
            }
            else if (type.Equals("infoxml") || type.Equals(Constants.sy) || type.Equals(Constants.sz))
            {
                g.sM(ContentHeaders.g).so("Content-Type", "application/xml");
            }
            else if (type.Equals("iqy"))
            {
                g.sM(ContentHeaders.g).so("Content-Type", "application/force-download");
            }
            else if (type.Equals("wsdl"))
            {
                g.sM(ContentHeaders.g).so("Content-Type", "text/xml");
            }
            else if (type.Equals("soap"))
            {
                g.sM(ContentHeaders.g).so("Content-Type", "text/xml");
            }
		}

		/// <summary>
		/// <param name="l">the value to decode.</param>
		/// <returns>the decoded value.</returns>
		/// </summary>
		public static string UrlDecodeIfPresent(string p0) {
			string ret;
			if (p0 != null && p0.Length > 0) {
				ret = NameComparer.su(3, p0);
			} else {
				ret = p0;
			}
			return ret;
		}

		/// <summary>
		/// URL encodes a given string.
		/// </summary>
		public static string UrlEncodeIfPresent(string p0) {
			string lastBitsFilename;
			if (p0 != null && p0.Length > 0) {
				lastBitsFilename = NameComparer.sB(3, p0);
			} else {
				lastBitsFilename = p0;
			}
			return lastBitsFilename;
		}

        /// <summary>
        /// Removes the prefix from a string
        /// <param name="p0">the string to remove the prefix</param>
        /// <returns>the input string with the prefix removed</returns>
        /// </summary>
        public static String StripSchemePrefix(String p0)
		{
			String nsStr_RW = p0;

			int pos = p0.IndexOf(":");
			if (pos > -1) {
				nsStr_RW = ReadModeOptions.sI(p0, pos + 1);
			}

            return nsStr_RW;
		}

		/// <summary>
		/// Is the input a custom operation call?
		/// <param name="p0">the operation</param>
		/// <param name="p1">the object set to parse</param>
		/// <returns>true if the operation is custom, false otherwise</returns>
		/// </summary>
		public static bool ParseCallArguments(String p0, InfoElement p1) {
			bool ret = false;
            int pos_a, pos_b;

            if (p0 == null)
            {
                return false;
            }

            pos_a = p0.LastIndexOf("(");
            pos_b = p0.LastIndexOf(")");
            // Needs at least one character between the last '(' and last ')'.
            if (pos_a != -1 && pos_b != -1 && (pos_b > pos_a+1))
            {
                ret = true;
                string rest = ReadModeOptions.M(p0, pos_a + 1, pos_b);

                // Single quotes are removed before splitting, so commas inside quoted values still
                // split the arguments.
                if (rest.IndexOf('\'') != -1) {
                    String[] param = rest.Split('\'');
                    rest = "";
                    for (int i = 0; i < param.Length; i++)
                    {
                        rest += param[i];
                    }
                }

                String[] params_arr = null;
                if (rest.IndexOf(',') > -1)
                 {
                    params_arr = rest.Split(',');
                } else {
                    params_arr = new String[]{rest};
                }

                for (int i = 0; i < params_arr.Length; i++)
                {
                    pos_a = params_arr[i].IndexOf("=");
                    if (pos_a != -1)
                    {
                        p1.sH(params_arr[i].Substring(0, pos_a), params_arr[i].Substring(pos_a + 1));
                    }
                    else
                    {
                        // An argument without '=' is stored under "_defaultVALUE".
                        p1.sH("_defaultVALUE", params_arr[i]);
                    }
                }
            }
            return ret;
        }

		/// <summary>
		/// Maps the request data with odata namespace.
		/// <param name="p0">the request context.</param>
		/// <param name="p1">the ObjectSet to get the request data from.</param>
		/// <param name="p2">the request data to be mapped.</param>
		/// <param name="p3">flag for post mapping ObjectSet</param>
		/// </summary>
		public static void ApplyODataBinding(RequestContext g, InfoElement oset, String genericRequestData, bool postMapping)
		{
            if (genericRequestData != null && !genericRequestData.Equals(""))
            {
                try {
                    if (postMapping) {
                        new ParameterBinder().i(oset, genericRequestData);
                    } else {
                        new ChunkWriter().Q(oset, genericRequestData);
                    }
                } catch (MelmeTro.RSBException ex) {
                    // Bad POST data is reported, and OData prefix mapping still runs on whatever
                    // was parsed.
                    g.ata.sr("InvalidPOSTData", ex);
                }

                try {
                    ObjectEnumerator nsINodeIterator = oset.sB().CreateReader();
                    while (nsINodeIterator.HasNext()) {
                        String prefix = (String) nsINodeIterator.Next();
                        String ns = oset.ss(prefix);
                        // For prefixes bound to the OData namespace, each "prefix:name" entry is
                        // moved to plain "name", so OData-qualified properties become unprefixed
                        // keys.
                        if (ns.Equals(FeedConstants.n))
                        {
                            // could be an odata prefix
                            ObjectList al = oset.so("*");
                            for (int i = 0; i < al.ItemCount(); i++)
                            {
                                String alCur = (String) al.GetAt(i);
                                if (alCur.StartsWith(prefix + ":"))
                                {
                                    ObjectList nsobj = oset.sj(alCur, false);
                                    String key = ReadModeOptions.sI(alCur, prefix.Length + 1);
                                    oset.sg(alCur);
                                    oset.sH(key, nsobj);
                                }
                            }
                        }
                    }
                } catch (MelmeTro.RSBException ex) {
                    g.ata.sr("FailedToMapOdataProperties", ex);
                }
            }
        }

		/// <summary>
		/// Compares two strings case-insensitively
		/// <param name="p0">the string to check</param>
		/// <param name="p1">the string to compare to</param>
		/// <returns>true if they match, false otherwise</returns>
		/// </summary>
		public static bool EqualsIgnoreCase(String g, String s) {
            return StringMatcher.sI(g.ToLower(), s.ToLower());
        }

        public static bool IsDisabled() {
            return false;
        }

        #region isMobileSite

        public static bool IsMobileBrowser(string p0)
        {
            if (WebHelpers.IsNullOrEmpty(p0))
            {
                return false;
            }
            // Both regexes are built on first use and cached in static fields; two threads racing
            // here may each build one, and the last assignment wins.
            if (regexmobile_mobileb == null)
            {
                regexmobile_mobileb = new Regex(regexmobile_mobileb_str, RegexOptions.Multiline | RegexOptions.Compiled);
            }
            if (regexmobile_mobileb.IsMatch(p0))
            {
                return true;
            }
            // The vendor-prefix test looks only at the first six characters, so a string of six or
            // fewer characters that failed the first pattern is never treated as mobile.
            if (p0.Length <= 6)
            {
                return false;
            }
            if (regexmobile_mobilev == null)
            {
                regexmobile_mobilev = new Regex(regexmobile_mobilev_str, RegexOptions.Multiline | RegexOptions.Compiled);
            }
            // The second pattern is matched against a six-character prefix, so "samsun" and
            // "sonyer" fit within that window; longer vendor names would be cut off before
            // matching.
            return regexmobile_mobilev.IsMatch(p0.Substring(0, 6));
        }

		internal static int StateHash = 2;
        internal static int StateAfterColon = 1;
        internal static int StateAtSign = 3;
        internal static int StateInitial = 0;
        internal static int ModeOps = 0;
        internal static int ModeLowerCase = 1;
        public static bool UsesFallback = false;
		private static String regexmobile_mobileb_str = ".*(android|avantgo|blackberry|blazer|compal|elaine|fennec|hiptop|iemobile|ip(hone|od|ad)|iris|kindle|lge |maemo|midp|mmp|opera m(ob|in)i|palm( os)?|phone|p(ixi|re)\\/|plucker|pocket|psp|symbian|treo|up\\.(browser|link)|vodafone|wap|windows (ce|phone)|xda|xiino).*";
		private static String regexmobile_mobilev_str = "(htc|lg|mot|nokia|samsun|sonyer|zte).*";
		private static System.Text.RegularExpressions.Regex regexmobile_mobileb = null;
		private static System.Text.RegularExpressions.Regex regexmobile_mobilev = null;
		#endregion
	}
}
