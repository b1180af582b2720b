using System;
using System.IO;
using System.Data.SqlTypes;
using System.Text.RegularExpressions;
using MelmeTro;

namespace App.Metadata
{
	internal sealed class WebUtils
	{
		public static bool IsNullOrEmpty(string value)
		{
            return value == null || value.Length <= 0;
		}
		
		public static string ToOpsName(string name)
		{
			return FormatName(name,ModeOps);
		}
		
		public static string ToPrefixedName(string name)
		{
			return FormatName(name,ModeLower);
		}

        /// <summary>
        /// Converts a lower-first name such as "getItems" by splitting it at its first capital
        /// letter. ModeOps gives "Get" + "Ops." + StringHelper.uS(name, 3), and ModeLower gives
        /// "get:" + the lower-cased uS result. Any other mode returns null.
        /// </summary>
        internal static string FormatName(string name, int mode)
		{
			if (name == null || name.Length == 0)
			{
				return null;
			}

			int i= name.LastIndexOf(".");
			char[] ca=name.ToCharArray();
			
			// Only names with no '.' whose first character is not 'A'..'Z' are converted; every
			// other name returns null.
			if (!((i ==-1)&&((ca[0]<'A')||(ca[0]>'Z'))))
				return null;
			
			int z=-1;
			for (i = 0; i < ca.Length; i++)
			{
				char ch = ca[i];
				if ((ch >= 'A') && (ch <= 'Z') )
				{
					z=i;
					break;
				}
				
			}

			// When z stays -1, meaning no capital letter, the result is null. z cannot be 0 here,
			// because the first character was already rejected if it was a capital.
			if ((z!=-1)&&(z!=0))
			{
				// Subtracting 32 turns an ASCII lower-case letter into its capital, so "g" becomes
				// "G".
				ca[0]=(char)(ca[0]-32);
				if (mode==ModeOps)
				{
					return new string(ca,0,z) + "Ops." +  StringHelper.uS(name,z);
				}
				else if (mode==ModeLower)
				{
					return new string(ca,0,z).ToLower() + ":" + StringHelper.uS(name,z).ToLower();
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Builds a name from the pieces that StringHelper.ue returns for ".". When the
		/// second-to-last piece contains "Ops" after at least two characters that start with a
		/// capital, that prefix gets a lower-case first letter and is joined to the last piece. For
		/// example, pieces ending "GetOps", "Items" give "getItems"; otherwise the input is kept.
		/// </summary>
		public static string NormalizeFormatterName(string name, int kind)
		{
			
			string s=name;
			String[] l=StringHelper.ue(name,".");
			if (l.Length>1)
			{
				int u1=l[l.Length-2].IndexOf("Ops");
				
				if (u1!=-1)
				{
					char[]y=l[l.Length-2].Substring(0,u1).ToCharArray();
					if ((y.Length>1)&&(y[0]>='A')&&(y[0]<='Z'))
					{
						// Adding 32 turns an ASCII capital into its lower-case letter.
						y[0]=(char)(y[0]+32);

						s=new string(y) + l[l.Length-1];
					}
				}
			}
			
			int p=0;
			// Only kinds 2, 3 and 4 drop the "MelmeTro.Formatters." namespace and lower-case the
			// remainder.
			if ((kind==2)||(kind==3)||(kind==4))
			{
				if ((p=s.IndexOf("MelmeTro.Formatters."))!=-1)
				{
					s=StringHelper.uS(s,p+"MelmeTro.Formatters.".Length).ToLower();
				}
			}
			
			return s;
		}

		/// <summary>
		/// Category grows as a tab-separated list. A null Category starts as "", so appending "a"
		/// and then "b" gives "\ta\tb". A null str or a null rs changes nothing.
		/// </summary>
		internal static void AppendTabbedLine(string str, FeedOptions rs)
		{
			if ((str != null) && (rs != null))
			{
				if (rs.Category == null)
				{
					rs.Category = "";
				}
				rs.Category = rs.Category + "\t" + str;
			}
		}

		/// <summary>
		/// This is a case-insensitive substring test on the whole Category, not a per-entry match:
		/// "ab" is found in "\tabc".
		/// </summary>
		internal static bool ContainsTabbedLine(string str, FeedOptions rs)
		{
			
			if ((str == null) || (rs == null) || (rs.Category == null))
			{
				return false;
			}
			String local = rs.Category.ToLower();
			String input=str.ToLower();
			
			if (local.IndexOf(input) != -1)
			{
				return true;
			}

            return false ;
		}

        /// <summary>
        /// Puts the escape character before every occurrence of itself and of any character in
        /// chars. With chars {','} and escape '\', "a,b" becomes "a\,b" and "a\b" becomes "a\\b".
        /// </summary>
        internal static string ReplaceAnyChars(string text, char[] chars, char escape)
		{
			String rc = "";

		  	for (int z=0;z<text.Length;z++)
			{
				char @do = text[z];
				if (@do == escape)
				{
					rc = rc + escape;
				}
				else
				{
			  		for (int u2 = 0; u2 < chars.Length; u2++)
			  		{
			     		if (@do == chars[u2])
				 		{
							rc = rc + escape;	
						  break;
				 		}
			  		}
				}
		   		rc = rc + @do;
		  	}
  	   		return rc;
   		}

		/// <summary>
		/// Produces XML-safe text. Tab, newline and carriage return pass through, and other control
		/// characters below space fall to the default branch unchanged. A null input gives null.
		/// </summary>
		internal static String XmlEscape(String text)
		{
			if (text == null)
			{
				return null;
			}

			TextBuilder local = new TextBuilder(text.Length);

			for (int i = 0; i < text.Length; i++)
			{
				char c1 = text[i];
				// Characters above 0x7F below 256, and the last character of the text, become
				// numeric references such as "&#233;". A valid surrogate pair is copied raw as one
				// character, and any other unpaired char becomes a reference.
				if (c1 > '\x007F')
				{
					if (c1 < 256 || i >= text.Length - 1)
					{
						local.uk("&#" + (int) c1 + ";");
					}
					else
					{
						if (i < text.Length - 1)
						{
							char c2 = text[(i + 1)];
							if (char.IsSurrogatePair(c1, c2))
							{
									local.uk(c1).uk(c2);
									i++;
							}
							else
							{
								local.uk("&#" + (int)c1 + ";");
							}
						}
					}
				}
				else if ( (c1 < ' ') && ( c1 == '\t' || c1 == '\n' || c1 == '\r'))
				{
					local.uk(c1);
				}
				else
				{
					// These five characters become their XML entities. Every other character up to
					// 0x7F is kept as is.
					switch (c1)
					{
						case '<':
							local.uk("&lt;");
							break;
						case '>':
							local.uk("&gt;");
							break;
						case '\'':
							local.uk("&apos;");
							break;
						case '"':
							local.uk("&quot;");
							break;
						case '&':
							local.uk("&amp;");
							break;
						default:
							local.uk(c1);
							break;
					}
				}
			}
			return local.Nq();
		}

		/// <summary>
		/// Returns whatever ScriptStore.GetScript gives for the name, including null.
		/// </summary>
		public static String NormalizeName(String name)
		{
			String rc = ScriptStore.GetScript(name);
			return rc;
		}

		/// <summary>
		/// Fills values from the query part of url, storing each name with "#" appended. parts[0]
		/// gets the URL without its query or fragment, and parts[1] gets the fragment. With
		/// "x=1&amp;y", "x#" gets the NameMatcher.ut form of "1", and "y#" gets "".
		/// </summary>
		public static void ParseUrlParameters(String url, RsbItem values, String[] parts)
		{
			string query="";
			if (parts!=null && parts.Length>0)
				parts[0]=url;

			int e=url.IndexOf('?');
            int p=url.IndexOf('#');

			// A '#' counts only when it comes before a '?' with at least one character between
			// them. In "a#f?x=1", p=1 and e=3, so 2<3 and the fragment is kept. A '#' with no '?'
			// is dropped.
			if ((p!=-1)&&(p+1<e))
			{
				String r = StringHelper.L(url, p + 1, e);
				if (parts!=null && parts.Length>1)
                    parts[1] = r;			
			}
			else
			{
				p = -1;
			}
			
			if (e!=-1)
			{
				if (parts!=null && parts.Length>0)
				{
					// When a fragment was found, parts[0] receives the path before it.
					if ((p!=-1) && (parts.Length>1))
                        parts[0] = StringHelper.L(url, 0, p);				
					else
						parts[0]=StringHelper.L(url,0,e);				
				
				}
				query=StringHelper.uS(url,e+1);
				String[] i=query.Split(new char[]{'&'});

				for (int k=0;k<i.Length;k++)
				{
					String el=i[k];

					// Each pair splits only at its first '=', so "a=b=c" keeps "b=c" as the value.
					// A pair whose name is empty after NameMatcher.uS is skipped.
					String[] al=el.Split(new char[]{'='},2);

					string n=NameMatcher.uS(3,al[0]);
					string v="";

					if (!n.Equals(""))
					{
						if (al.Length>1)
						{
							v=NameMatcher.ut(3,al[1]);
						}
					
						values.TrySetAttribute(n +"#" ,v);
					}
				}
			}
		}

		internal static string GetTimestamp()
		{
			
			string rc ="";
	
				// Uses local time in ISO 8601 form with the UTC offset from "zzz", such as
				// "+02:00".
				rc = System.DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:sszzz");

			return rc;
		}
		
		internal static string BuildQueryString(RsbItem item)
		{
			//we need to build a query string from the 
			//arbitrary list of values, encode the keys and values
			
			TextBuilder local= new TextBuilder();
			// Names are sorted so the same attributes always give the same query. Only the first
			// value of each name is written, and pairs are joined with '&'.
			ObjectList items=item.GetMatchingNames(null, false);
			items.Sort();
			
			for(int j=0;j<items.GetCount();j++)
			{		
				String key=(String) items.GetAt(j);
				String value=item.GetFirstValue(key,false);
				if (j!=0)
				{				
					local.uk('&');
				}

				local.uk(NameMatcher.uI(3,key));
				local.uk('=');
				local.uk(NameMatcher.uI(3,value));
			}
			
			return local.Nq();
		}

		/// <summary>
		/// With a null context, CreateUrlHandler skips the published-resource rewrite. Any handler
		/// it builds through CreateHandler is then a ClientHandler.
		/// </summary>
		public static OperationInvoker ResolveHandler(string basePath, string url)
		{
			OperationInvoker rc=CreateUrlHandler(null,basePath,url);
		   	return rc;
		}
            
		/// <summary>
		/// A ServerHandler is used only when a context exists and its output options are public.
		/// </summary>
		public static OperationInvoker CreateHandler(RequestContext ctx, string url)
		{
			if((ctx!=null)&&(ctx.GetOutputOptions().IsPublic))
               return new ServerHandler(url);
            else
            	return new ClientHandler(url);
		}

		/// <summary>
		/// Chooses the handler type for a URL. Matching uses z, a lower-cased copy cut at the
		/// fragment or query, while handlers are built from url in its original case. Null or empty
		/// input throws.
		/// </summary>
		public static OperationInvoker CreateUrlHandler(RequestContext ctx, string basePath, string url)
		{
			OperationInvoker rc=null;

			if ((url==null)||(url.Length==0))
			{
				throw new MelmeTro.RSBException("rsb:url_check","The URL was null or empty.");
			}

			int i = url.IndexOf("?");
            int m = url.IndexOf("#");

			int j = -1;

			// j is the '#' when it comes before the '?', else the '?', and the cut below uses it;
			// a '#' with no '?' is not cut.
			if (m!=-1 && m<i)
				j=m;
			else
				j=i;


			String z = url.ToLower();

			if (j!=-1)
			{
				z=StringHelper.L(z,0,j);
			}
			
			
			if ((ctx!=null)&&(ctx.GetOutputOptions().IsPublished))
			{
				//need to check to see if we have a call to resource:// 
				bool found=false;
				
				if ((ctx.GetOutputOptions().Id!=null)&&(ctx.GetOutputOptions().Id.Length>0))
				{
				
					String mapped=MapPath(ctx.GetOutputOptions().Id,z);
					
					FileEntry2 entry=new FileEntry2(mapped);
					if(entry.Exists())
					{
						found=true;
					}
				}
				
				if(!found)
				{
					if (ScriptStore.GetScript(z.ToUpper())!=null)
					{
						//do the lookup 
						url="resource://" +  url.ToUpper();
						z=url.ToLower();
					}
				}
			}

			// Remote http and https URLs are rejected with an exception rather than loaded.
			if (z.StartsWith("http://") || z.StartsWith("https://"))
			{
				throw new MelmeTro.RSBException("rsb:engine","This version of the MelmeTro Engine does not support remote (http) calls.");
			}
			else if (z.StartsWith(EngineHost.LocalCacheScheme))
			{
				rc = new SavedFeedSource(url);
			}
			else if (z.StartsWith("file://"))
			{
				String s = MapContextPath(ctx, basePath, StringHelper.uS(z,"file://".Length));
				rc = new FileHandler("file://" + s);
			}
			else if (z.StartsWith("resource://"))
			{
				if (z.EndsWith(".rsb")||z.EndsWith(".rsd"))
				{
					rc = CreateHandler(ctx, url);
				}
				else
				{
					throw new MelmeTro.RSBException("rsb:call","Only .rsb resources can be executed using a resource:// call.");
				}
			}
			else if (z.EndsWith(".rsb")||z.EndsWith(".rst")||z.EndsWith(".rsd")||z.EndsWith(".torratia"))
			{
				//load the resource from the local file system 
				String s = MapContextPath(ctx, basePath, url);
				if (rc == null)
				{
					rc = CreateHandler(ctx, s);
				}
			}
			else
			{
				rc = new ScriptHandler(url);
			}
			return rc;
		}
	
		/// <summary>
		/// Takes the directory part of path and makes it absolute against the process's current
		/// directory, so "a/b.txt" gives the full path of "a".
		/// </summary>
		public static String GetDirectoryFullPath(String path)
		{
			String rc = System.IO.Path.GetDirectoryName(path);
			rc = System.IO.Path.GetFullPath(rc);
			return rc;
		}

		public static String GetCurrentUrl()
		{
			String rc="";
			if (AppContext.Nu() != null) 
			{
				try 
				{
					ServerConfig f = AppContext.Nu().u();
					UriInfo p = new UriInfo(f.L());
					String port = p.IsDefaultPort() ? "" : ":" + p.GetPort(); 
					rc = p.GetScheme() + "://" + p.GetHost() + port + p.GetAbsolutePath();
				} 
				catch (Exception) 
				{
				}
			}
			return rc;
		}

		/// <summary>
		/// Any exception from GetParentPath is swallowed and reported as null.
		/// </summary>
		public static String TryEvaluate(String path)
		{
			FileServiceRouter rc2 = new FileServiceRouter(null);
			try
			{
				return rc2.GetParentPath(path);
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// The file is opened through a FileServiceRouter built on the caller's request context, or
		/// on null when context is null. Only IOException is wrapped in an RSBException; the stream
		/// is closed in finally and any error from that close is ignored.
		/// </summary>
		public static String ReadFileText(RSBContext context, String path)
		{
			string rc="";

			System.IO.Stream f = null;					
			try
			{
					RequestContext k=null;
					if (context!=null)
						k=((OperationContext)context).GetContext();
					RSBFileService i=  new FileServiceRouter(k);

					f = i.Open(path,"r",false);					
					// Reads in 10 KB blocks and decodes all bytes together once reading ends, so
					// a multi-byte character is never split.
					byte[] b = new byte[10240];
					System.IO.MemoryStream ms = new System.IO.MemoryStream();
					
					int p=0;

					while( (p=f.Read(b,0,10240))  > 0)
					{
						ms.Write(b,0,p);
					}
					rc = NameMatcher.M(ms.ToArray(),0,(int)ms.Length);
										
					return rc;																				
			}
			catch(System.IO.IOException e)
			{
				throw new MelmeTro.RSBException("CDortaRo", "Could not read the file " + path + ". " + ExceptionFormatter.uL(e));
			}
			finally 
			{
				try 
				{
					if (f!=null) f.Close();
				} catch (Exception) {}
			}
		}

		/// <summary>
		/// Returns the last path segment. A path starting with "~" first goes through the
		/// application context's u mapping, and is left unmapped when there is no context.
		/// </summary>
		public static String GetFileName(String path)
		{
			//remove the directory part
			//of a file!
			ServerPath local1= AppContext.Nu();
			if (local1!= null && path.StartsWith("~")){
				path=local1.u(path);
			}
			path=System.IO.Path.GetFileName(path);
			return path;
		}

        public static string ToFullPath(string path)
		{
				// A relative path resolves against the process's current directory.
				path=System.IO.Path.GetFullPath(path);			
				return path;
		    }
        
			
		/// <summary>
		/// Returns 0 for null, non-numeric or overflowing text, so a failed parse cannot be told
		/// apart from "0".
		/// </summary>
		internal static int ParseIntSafe(String text)
		{
			int rc = 0;
			try
			{
				rc = int.Parse(text);
			}
			catch(Exception)
			{
			}
			return rc;
		}

		/// <summary>
		/// Returns just the file name with its ".rsb" ending replaced by "." + extension, dropping
		/// the directory. A name not ending in lower-case ".rsb" gives null.
		/// </summary>
		public static String ChangeRsbExtension(String path, String extension)
		{
			String rc=null;
			String name=GetFileName(path);
			if ( (name!=null)&&(name.EndsWith(".rsb"))) 
			{
 				rc=StringHelper.L(name,0,name.Length-4) + "." + extension;
			}
			return rc;
		}

		public static String StripQueryString(String url)
		{
			int zK=url.IndexOf("?");
			if (zK!=-1)
			{
				// The result keeps the text before '?', for example "a?x=1" gives "a".
				url=StringHelper.L(url,0,zK);
			}
			return url;
		}
		
		internal static String EncodeComponent(String text)
		{
			String zK=NameMatcher.uI(8,text);
			return zK;
		}

		internal static String DecodeComponent(String text)
		{
			String zK=NameMatcher.uS(1,text);
			return zK;
		}

		/// <summary>
		/// Lower-cases ASCII capitals and keeps lower-case letters and digits, so "Ab1" gives
		/// "ab1". Any other character, such as the '-' in "a-b", makes the whole result null. Empty
		/// text gives "".
		/// </summary>
		public static String ToSafeIdentifier(String text)
		{			
			if (text==null)
			{
				return null;
			}
			
			String rc="";
			
			for (int i=0;i<text.Length;i++)
			{
				char x=text[i];

				if ((x>='A')&&(x<='Z'))
				{
					rc=rc + (char) (x+32);
					continue;
				}

				if ((x>='a')&&(x<='z'))
					{
						rc=rc+x;
						continue;
					}

				if ((x>='0')&&(x<='9'))
				{
					rc=rc+x;
					continue;
				}

				rc= null;
                break;
			}
			return rc;
		}

		/// <summary>
		/// Uses int.Parse's default style, so surrounding whitespace and a leading sign are
		/// accepted. Values outside the int range give false.
		/// </summary>
		internal static bool IsInteger(String text)
		{
			bool rc=false;
			try
			{
				int.Parse(text);
				rc=true;
			}
			catch(Exception){}

			return rc;

		}
		
		internal static bool IsNotNullOrEmpty(String text)
		{
			if ((text == null) || text.Equals(""))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Same parse as ParseQualifiedNameWithCase, but capitals outside an '@' name are folded to
		/// lower case.
		/// </summary>
		internal static ParseState ParseQualifiedName(String name)
		{
			return ParseQualifiedNameWithCase(name, false);
		}		

		/// <summary>
		/// Parses "[guid:]link[#index]" with a small state machine: StateStart, StateNamespace
		/// after ':', StateName after '#', and StateAt for a leading '@'. It returns null on any
		/// rule break. "ns:Item#2" gives Guid "ns", Link "item" and ItemIndex 2, with ErrorMessage
		/// rebuilt as "ns:item#2".
		/// </summary>
		internal static ParseState ParseQualifiedNameWithCase(String name, bool keepCase)
		{
			if ((name == null) || name.Equals(""))
				return null;
			
			TextBuilder local = new TextBuilder(32);
			ParseState state = new ParseState();
			int k = StateStart;
			for (int i = 0; i < name.Length; i++)
			{
				char c1 = name[i];
				if (((c1 >= 'a') && (c1 <= 'z')) || (c1 == '_') || (c1 =='-')  || (c1=='@'))
				{
					// '@' is special only as the first character. Later it is kept like a letter,
					// except after '#', where letters, '_', '-' and '@' all fail.
					if ((i==0) && (c1=='@'))
					{
						k=StateAt;
						state.IsFinished=true;
					}
					else if (k == StateName)
					{                    
						return null;
					}
					else
					{
						local.uk(c1);
					}
				}
				else if ((c1 >= 'A') && (c1 <= 'Z'))
				{
					if (k == StateName)
					{
						return null;
					}                   
					else if (k==StateAt)
					{
						local.uk(c1);
					}
					else
					{
						local.uk((char)(keepCase?c1:(c1 + ' ')));
					}
				}
				else if ((c1 >= '0') && (c1 <= '9'))
				{
					local.uk(c1);
				}			
				else if (c1 == ':')
				{   
					// Only one ':' is allowed, and only before any '#'. An empty prefix leaves
					// Guid null.
					if ((k == StateStart) || (k==StateAt))
					{              
						state.Guid = (local.ux() > 0) ? local.Nq() : null;
						local.uH(0);                    
						k = StateNamespace;
					}
					else
					{
						return null;
					}
				} 
				else if (c1 == '#')
				{
					// A '#' fails when nothing comes before it, when it is the second '#', or when
					// a '*' has already set IsValid.
					if (k == StateAt)
					{
						local.uk(c1);
					}
					else if (local.ux() == 0)
					{
						return null;
					}
					else if (k == StateName)
					{
						return null;
					}
					else if (state.IsValid)
					{
						return null;
					}
					else
					{
						state.Link = local.Nq();
						state.IsEnabled = true;
						local= new TextBuilder();    
						k = StateName;
					}
				}
                else if (c1 == '*')
				{									
					if (k == StateName)
					{
                        return null;
					} 
					else if (k==StateAt)
					{
						local.uk(c1);
					} 
					else 
					{
						// '*' marks the name as a wildcard through IsValid, which later forbids an
						// index.
						state.IsValid= true ;
						local.uk(c1);
					}
                }				
				else if (k == StateAt)
				{
					local.uk(c1);
				}
				else
				{
					return null;
				}
			}

			// Trailing text after '#' must parse to a non-zero int, so "a#0" and "a#x" give null,
			// while "a#" is accepted with no index. Text after a leading '@' is parsed again and
			// must itself be valid.
			if (local.ux() > 0)
			{
				if (k == StateAt) 
				{
  					ParseState r = ParseQualifiedName(local.Nq());
					if (r == null)
					{
						return null;
					}
					state.Link = '@' + r.Link;
				} 
				else if (k == StateName)
				{
					state.ErrorCode = local.Nq();
					try
					{
						state.ItemIndex= int.Parse(state.ErrorCode);
                        if (state.ItemIndex==0)
							return null;
					} catch(Exception){ return null;}																	
				}
				else
				{
					state.Link = local.Nq();
				}
			}

			if (state.Link != null)
			{				
				state.ErrorMessage= (state.Guid == null) ? "" :  state.Guid +":";
				state.ErrorMessage+= state.Link;
				state.ErrorMessage+= ((state.ErrorCode == null) ? "" : "#" + state.ErrorCode);	
				return state;
			}
			return null;
		}


		/// <summary>
		/// Lower-cases ASCII capitals and accepts only letters, digits and '_'. Anything else, or a
		/// null or empty name, throws rsb:name_check, so "My_Item1" gives "my_item1".
		/// </summary>
		internal static String NormalizeItemName(String name)
		{
			TextBuilder local = new TextBuilder();
			if (name == null || name.Equals(""))
			{
				throw new MelmeTro.RSBException("rsb:name_check","The item name was null or empty.");
			}
			for (int i = 0; i < name.Length; i++)
			{
				char c2 = name[i];
				if ((c2 >= 'A') && (c2 <= 'Z'))
				{
					local.uk((char)(c2 + '\x0020'));
				}
				else if (((c2 >= 'a') && (c2 <= 'z')) || ((c2 >= '0') && (c2 <= '9')))
				{
					local.uk(c2);
				}
				else if (c2 == '_')
				{
					local.uk(c2);
				}
				else
				{
					throw new MelmeTro.RSBException("rsb:name_check","The item name '" + name + "' is not a valid MelmeTro item name.");								
				}
			}
			String rc = local.Nq();
			return rc;
		}

		/// <summary>
		/// Lists the directory's entries and keeps those for which GlobMatcher.uS returns true.
		/// When no names come back, the list is empty.
		/// </summary>
		public static ObjectList GetMatchingNames(string directory, string pattern)
		{
			ObjectList items=new ObjectList();
			FileEntry2 zp=new FileEntry2(directory);
			string[] names = zp.ListEntryNames();
			if (names!=null)
			{
				for (int im=0;im<names.Length; im++)
				{
					string itert=names[im];
					if(GlobMatcher.uS(itert,pattern))
					{
						items.Add(itert);
					}
				}
			}
			return items;
		}

        /// <summary>
        /// Maps "~" paths through the application context, or through the context's key stack base
        /// when there is none. Other non-http paths with a context are mapped against that base. A
        /// non-http result that is still relative becomes a full path against the current
        /// directory. Null or empty input gives "".
        /// </summary>
        public static String ResolvePath(RequestContext ctx, String p)
		{
			string uri = p;
			if ((uri == null) || (uri.Length == 0))
			{
				return "";
			}
			if (uri[0] == '~')
			{
				ServerPath local1 = AppContext.Nu();
				if (local1 != null)
				{
					uri = local1.u(uri);
				}
                else if(ctx!=null)
				{
					uri=MapContextPath(ctx,(string)ctx.keyStack.Nq(),uri);
				}
			}
			else if ((ctx!=null)&&(!p.StartsWith("http://"))&&(!p.StartsWith("https://")))
			{
				uri=MapContextPath(ctx,(string)ctx.keyStack.Nq(),uri);
			}
			if ((!p.StartsWith("http://"))&&(!p.StartsWith("https://"))&&(!System.IO.Path.IsPathRooted(uri)))
			{
				uri=System.IO.Path.GetFullPath(uri);
			}
			return uri;
		}

		/// <summary>
		/// Removes the first occurrence of the application root, taken from the "~" mapping or from
		/// CacheProvider2.NJ. When the root is non-empty but not found, the result is "". When the
		/// root is empty, the path comes back unchanged.
		/// </summary>
		public static String StripAppPath(String path)
		{
			string s="";
			ServerPath local1 = AppContext.Nu();
			if (path.Length>0)
			{
				string str="";
				if (local1!=null)
				{
					str=local1.u("~");
				}else
				{
					str=CacheProvider2.NJ();
				}

				if (str.Length>0)
				{
					int i=path.IndexOf(str);
					if (i!=-1)
					{
						s=StringHelper.L(path,0,i) + StringHelper.uS(path,i+str.Length);
					}
					return s;
				}
				return path;
			}
			return s;
		}

		/// <summary>
		/// With no request context, a "~" path is mapped only when an application context exists.
		/// </summary>
		public static String MapPath(String basePath, String path)
		{
			string rc = MapContextPath(null, basePath, path);
			return rc;
		}

		/// <summary>
		/// Maps p against basePath. A null p gives null, and a rooted p, or an empty basePath,
		/// leaves p as it is.
		/// </summary>
		public static String MapContextPath(RequestContext ctx, String basePath, String p)
		{
			if (p == null)
			{
				return null;
			}
			string uri = p;
			if (uri[0] == '~')
			{
				ServerPath local1 = AppContext.Nu();
				if (local1!= null)
				{
					string str1 = "";
					int z = -1;
					// The query is split off before the "~" mapping and added back after it, so
					// "~/a.rsb?x=1" keeps "?x=1".
					if ((z = uri.IndexOf("?")) != -1)
					{
						str1 = StringHelper.uS(uri, z);
						uri = StringHelper.L(uri, 0, z);
					}
					uri = local1.u(uri);
					uri = uri + str1;
					return uri;
				}
				else if((ctx!=null)&&(p.Length>1))
				{
					// Without an application context, every "~/" is removed and the rest is mapped
					// against the context's output Format, so "~/a/b.rsb" becomes "a/b.rsb" joined
					// to that base.
					return MapContextPath(null,ctx.outputOptions.Format,p.Replace("~/",""));

				}
			}
			if ((!System.IO.Path.IsPathRooted(p))&&(!IsNullOrEmpty(basePath)))
			{
				uri = System.IO.Path.Combine(basePath, p);
			}
			return uri;
		}

		public static String NormalizeSlashes(String path)
		{
			String rc= path.Replace("\\","/");
			return rc;
		}

		/// <summary>
		/// Builds xmlns declarations, each with a leading space, for the prefixes used by the
		/// item's attribute names. "rss" and prefixes for which declared.uk is non-null are
		/// skipped. Each emitted declaration is also handed to declared.ue. Unprefixed names add
		/// FeedBuilder.XmlnsAttribute once under the key "x".
		/// </summary>
		public static String BuildNamespaceDeclarations(RsbItem item, DatePartMap declared, bool useDataServices)
		{
			String rc="";	
			XmlNamespaceDeclaration plk=new XmlNamespaceDeclaration();

			ObjectList l = item.GetMatchingNames(null, false);

			for(int z=0;z<l.GetCount();z++)
			{
				String ig = (String) l.GetAt(z);
				int i=0;

				if ((i=ig.IndexOf(":"))!=-1)
				{
					string p= StringHelper.L(ig,0,i);
					if (p.Equals("rss")||declared.uk(p)!=null)
						continue;
					string r="";

					// With useDataServices, every prefix is bound to the data-services namespace.
					// A prefix the item cannot resolve gets EngineHost.AnonymousNamespace.
					if (useDataServices)
					{
						r=AtomFeedWriter.DataServicesNamespace;
					}else
					{
						r=item.GetNamespaceUri(p);
					}

					if (r!=null)
					{
						plk.BuildDeclaration(p,r);	
						declared.ue(p,plk.Declaration);
						rc=rc + " " + plk.Declaration;
					}else
					{
						declared.ue(p,"xmlns:" + p +"=\"" + EngineHost.AnonymousNamespace +"\"");
						rc=rc + " xmlns:" + p +"=\"" +  EngineHost.AnonymousNamespace+"\"";
					}											
				}
				else
				{
					if (declared.uk("x")==null)
					{
						declared.ue("x",FeedBuilder.XmlnsAttribute);
						rc=rc + " " + FeedBuilder.XmlnsAttribute;
					}
				}					
			}
            return rc;					
		}
		
		/// <summary>
		/// Splits text on any separator character, with " ,\t" as the default, dropping empty
		/// tokens and trimming the rest. "a, b,,c" gives "a", "b", "c".
		/// </summary>
		public static ObjectList SplitOnSeparators(String text, String separators)
		{
			ObjectList rc=new ObjectList();
			String m="";
			if (separators == null)
			{
				separators = " ,\t";
			}
			for (int i = 0; i < text.Length; i++)
			{
				char ch = text[i];
				int k;
				
					for (k = 0; k < separators.Length; k++)
					{
						char ch2 = separators[k];
						
						if (ch == ch2)
						{
							if (!m.Equals(""))
							{
							 	rc.Add(m.Trim());
							 	m="";
							}
						break;
						}
					}
	
				// k reaching separators.Length means no separator matched, so the character
				// belongs to the current token.
				if (k == separators.Length)
				{
						m = m + ch;
				}
			}

			if (!m.Equals(""))
			{
				rc.Add(m.Trim());
			}
			return rc;
		}

		/// <summary>
		/// Sets Content-Type on the temporary HTTP headers item from the output format. Nothing
		/// changes when that item is missing, when Content is already set, or when the format is
		/// not one listed here.
		/// </summary>
		internal static void SetContentType(RequestContext ctx)
		{
			if (ctx.FindItem(HttpHeadersItem.HttpHeadersTempName)==null)
			{
				return;
			}
			if (ctx.outputOptions.Content != null)
			{
				return;
			}
			String format=ctx.outputOptions.Description;
			if (format!=null)
			{
				if (format.Equals("rss")) 
				{
					ctx.FindItem(HttpHeadersItem.HttpHeadersTempName).SetAttribute("Content-Type",RssContentType.u);
				} 
				else if (format.Equals("json") || format.Equals(ExportConstants.Nq) || format.Equals(ExportConstants.Nu)) 
				{
					ctx.FindItem(HttpHeadersItem.HttpHeadersTempName).SetAttribute("Content-Type",JsonContentType.q);
				} 
				else if (format.Equals("jsonp")) 
				{
					ctx.FindItem(HttpHeadersItem.HttpHeadersTempName).SetAttribute("Content-Type",JsonpContentType.q);
				} 
				else if (format.Equals("atom") || format.Equals(ExportConstants.ub)) 
				{
					ctx.FindItem(HttpHeadersItem.HttpHeadersTempName).SetAttribute("Content-Type", AtomFeedWriter2.AtomMediaType);
				} 
				else if (format.Equals("html") || format.Equals(ExportConstants.NN) || format.Equals(ExportConstants.Nc)) 
				{
					ctx.FindItem(HttpHeadersItem.HttpHeadersTempName).SetAttribute("Content-Type", HtmlContentType.q);
				} 
				else if (format.Equals("csv")) 
				{
					ctx.FindItem(HttpHeadersItem.HttpHeadersTempName).SetAttribute("Content-Type", CsvResponseWriter.ContentTypeExcel);
				} 
				else if (format.Equals("tsv")) 
				{
					ctx.FindItem(HttpHeadersItem.HttpHeadersTempName).SetAttribute("Content-Type", CsvResponseWriter.ContentTypeTsv);
				} 
				else if (format.Equals("infoxml") || format.Equals(ExportConstants.ux) || format.Equals(ExportConstants.uZ)) 
				{
					ctx.FindItem(HttpHeadersItem.HttpHeadersTempName).SetAttribute("Content-Type", "application/xml");
				}
				else if (format.Equals("iqy"))
				{
					ctx.FindItem(HttpHeadersItem.HttpHeadersTempName).SetAttribute("Content-Type", "application/force-download");
				}
				else if (format.Equals("wsdl"))
				{
					ctx.FindItem(HttpHeadersItem.HttpHeadersTempName).SetAttribute("Content-Type", "text/xml");
				}
				else if (format.Equals("soap"))
				{
					ctx.FindItem(HttpHeadersItem.HttpHeadersTempName).SetAttribute("Content-Type", "text/xml");
				}
			}
		}

		/// <summary>
		/// Null or empty text is returned as is; otherwise it goes through the same NameMatcher.ut
		/// mode 3 call that ParseUrlParameters uses for query values.
		/// </summary>
		public static String DecodeValue(String text)
		{
			if (text != null && text.Length > 0) 
			{
				return NameMatcher.ut(3,text);
			}
			return text;
		}

		/// <summary>
		/// Null or empty text is returned as is; otherwise it goes through NameMatcher.uD with mode
		/// 3.
		/// </summary>
		public static String EncodeValue(String text)
		{
			if ((text != null) && (text.Length > 0))
			{
				return NameMatcher.uD(3,text);
			}
			return text;
		}
		
		/// <summary>
		/// Keeps what follows the first ':'; a name without a colon is returned unchanged.
		/// </summary>
		public static String StripPrefix(String name)
		{
			String rc=name;
			int i=name.IndexOf(":");
			if (i>-1)
			{
				rc=StringHelper.uS(name,i+1);
			}
			return rc;
		}

		/// <summary>
		/// Reads the text between the last '(' and the last ')', removes every single quote and
		/// splits on ','. "k=v" pieces set k, and bare pieces set "_defaultVALUE". "f(a='1', 2)"
		/// sets a to "1" and _defaultVALUE to " 2", untrimmed. It returns false for null input or
		/// an empty argument list.
		/// </summary>
		public static bool ParseCallArguments(string call, RsbItem item)
		{
			bool rc=false;
			if(call==null)
			{
				return false;
			}
			int u1=call.LastIndexOf("(");
			int m=call.LastIndexOf(")");
			if((u1!=-1)&&(m!=-1)&&(m>u1+1))
			{
				rc=true;
				String n = StringHelper.L(call,u1+1,m);
				if(n.IndexOf('\'')!=-1)
				{
					String[] ch=n.Split(new char[]{'\''});
					n="";
					for(int i=0;i<ch.Length;i++)
						n+=ch[i];
				}
				String[] z;
				if (n.IndexOf(',')>-1)
				{
					z=n.Split(new char[]{','});
				}
				else
				{
					z=new String[]{n};
				}

				for(int i=0;i<z.Length;i++)
				{
					u1=z[i].IndexOf("=");
					if(u1!=-1)
					{
						item.ReplaceAttribute(z[i].Substring(0,u1),z[i].Substring(u1+1));	
					}else
					{
						item.ReplaceAttribute("_defaultVALUE",z[i]);
					}
				}
			}
			return rc;
		}

		public static void ApplyPostData(RequestContext ctx, RsbItem item, String data, bool asFeedItem)
		{
			if ((data != null) && (!data.Equals("")))
			{
				try
				{
					if (asFeedItem)
						new FeedItemParser().Parse(item,data);
					else
						new FeedReader().ParseItem(item, data);
				}
				catch (MelmeTro.RSBException e1)
				{
					// A parse error is handed to ctx.cacheStore.uY under "InvalidPOSTData" instead
					// of propagating. The renaming below still runs on whatever was parsed.
					ctx.cacheStore.uY("InvalidPOSTData", e1);
				}

				try {
					// For each prefix bound to the data-services namespace, every attribute named
					// "prefix:..." is moved, with all its values, to the same name without the
					// prefix.
					ObjectEnumerator i = item.GetNamespaces().CreateEnumerator();
					while (i.HasNext()) {
						String k = (String) i.NextItem();
						String plk = item.GetNamespaceUri(k);
						if (plk.Equals(AtomFeedWriter.DataServicesNamespace)) {
							ObjectList es = item.FindNames("*");
							for (int j = 0; j < es.GetCount(); j++) {
								String af = (String) es.GetAt(j);
								if (af.StartsWith(k + ":")) {
									ObjectList items = item.GetValues(af, false);				
									String ir=StringHelper.uS(af, k.Length + 1);
									//remove the old key.
									item.RemoveAttributes(af);
									//add the new key.
									item.SetValues(ir, items);																									
								}
							}
						}
					}

				} catch(MelmeTro.RSBException e2) {
					ctx.cacheStore.uY("FailedToMapOdataProperties", e2);
				}
			}
		}

		public static bool MatchesIgnoreCase(string text, string pattern)
		{
			// Both sides are lower-cased before GlobMatcher.uS, so case does not affect the match.
			bool rc=GlobMatcher.uS(text.ToLower(),pattern.ToLower());
			return rc;
		}

		public static bool AlwaysFalse()
		{
			bool rc=false;

			return rc;
		}

		/// <summary>
		/// Returns true when the general device pattern matches the agent anywhere. Matching is
		/// case-sensitive, because no IgnoreCase option is set. Otherwise, for agents longer than
		/// six characters, only the first six are tested against the vendor pattern, so "nokia6230"
		/// matches through "nokia6". Both regexes are compiled on first use and kept in static
		/// fields.
		/// </summary>
		public static bool IsMobileAgent(string agent)
		{
			if (IsNullOrEmpty(agent))
			{
				return false;
			}
			if (mobileRegex == null)
			{
				mobileRegex = new Regex(MobilePattern, RegexOptions.Multiline | RegexOptions.Compiled);
			}
			if (mobileRegex.IsMatch(agent))
			{
				return true;
			}
			if (agent.Length > 6)
			{
				if (mobileVendorRegex == null)
				{
					mobileVendorRegex = new Regex(MobileVendorPattern, RegexOptions.Multiline | RegexOptions.Compiled);
				}
				agent = StringHelper.L(agent, 0, 6);
				if (mobileVendorRegex.IsMatch(agent))
				{
					return true;
				}
			}
			return false;
		}

		internal static int StateName = 2;
		internal static int StateNamespace = 1;
		internal static int StateAt = 3;
		internal static int StateStart = 0;
		internal static int ModeOps = 0;
		internal static int ModeLower = 1;
		public static bool MobileDetectionEnabled = false;
		private static string MobilePattern = ".*(android|avantgo|blackberry|blazer|compal|elaine|fennec|hiptop|iemobile|ip(hone|od|ad)|iris|kindle|lge |maemo|midp|mmp|opera m(ob|in)i|palm( os)?|phone|p(ixi|re)\\/|plucker|pocket|psp|symbian|treo|up\\.(browser|link)|vodafone|wap|windows (ce|phone)|xda|xiino).*";
		private static string MobileVendorPattern = "(htc|lg|mot|nokia|samsun|sonyer|zte).*";
		private static Regex mobileRegex = null;
		private static Regex mobileVendorRegex = null;
	}
}
