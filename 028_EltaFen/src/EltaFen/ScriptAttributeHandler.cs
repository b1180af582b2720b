/*
 * Serves the rsb object: reads return authuser, the script path, or the cache file path and cache
 * key of a cache-teeing scope. Writes can change only the cache file path and cache key. Clone
 * copies the handler over the same context, with the requested name as its NameFilter.
 */
using System;
using System.Collections;
using MelmeTro;

namespace EltaFen
{
	/// <summary>
	/// rsb:rsb object
	/// </summary>
	internal sealed partial class ScriptAttributeHandler : AttributeAccessor
	{
		public const string RsbKey = "_rsb";
		public string NameFilter;
		public string DefaultAuthUser;
		public ScriptAttributeHandler(BusContext vm)
		{
			this.Context = new AssemblyCompanyReader.x(); NameFilter = "*";
			Context.k = null;
			DefaultAuthUser = "";
			Context.k = vm;
			DynamicTempName = RsbKey;
		}

		public override FeedData Clone(string name, bool bCaseSensitive)
		{
			ScriptAttributeHandler pr = new ScriptAttributeHandler(this.Context.k);
			pr.NameFilter = name;
			return pr;
		}

		public override string GetAttr(string name, bool bCaseSensitive)
		{
			String ret = null;
			// This cast runs before the name is checked, so it happens on every read.
			TemplateResult pc = (TemplateResult)Context.k.Options.I.m();
			if( String.Compare("authuser", name, true ) == 0 )
			{
				Session helper = (Session)SessionHost.W();
				if( helper != null && helper.qM() != null && helper.qM().Length > 0	)
					return helper.qM();
				return DefaultAuthUser;
			}
			else if( String.Compare("script", name, false ) == 0 )
			{
				String s = ValueConverter.bA(ValueConverter.bO(pc.G()));
				Session c = (Session)SessionHost.W();
				if( c != null )
				{
					String q = ValueConverter.bA(Context.k.Options.C);
					// This only applies when a session exists. If the converted Options.C value is
					// found in the path and is shorter, the path is made relative, so "/app/" and
					// "/app/pages/a.rsb" give "~/pages/a.rsb".
					if( s.IndexOf(q) != -1 && q.Length < s.Length )
						s = "~/" + s.Substring(q.Length);
				}
				return s;
			}
			else if (String.Compare("templateCacheFile", name, true) == 0)
			{
				// With any other scope the cache names read as null.
				if( Context.k.Scope is CacheTeeStream )
				{

					CacheTeeStream pcd = (CacheTeeStream)Context.k.Scope;
					CacheWriteStream fg = pcd.GetCacheStream();
					return fg.GetFilePath();
				}
			}
			else if (String.Compare("templateCacheKey", name, true) == 0)
			{
				if( Context.k.Scope is CacheTeeStream )
				{

					CacheTeeStream pcd = (CacheTeeStream)Context.k.Scope;
					CacheWriteStream fg = pcd.GetCacheStream();
					return fg.GetCacheKey();
				}
			}
			return ret;
		}

		public override void SetAttr(string name, string val)
		{
			// Only the two cache names can be set, compared without case; any other name throws.
			if (String.Compare("templateCacheFile", name, true)==0)
			{
				if( Context.k.Scope is CacheTeeStream )
				{

					CacheTeeStream pcd = (CacheTeeStream)Context.k.Scope;
					CacheWriteStream fg = pcd.GetCacheStream();
					// The literal "NULL", compared with case, clears the path; with a scope that
					// is not a cache tee the write is ignored.
					if(String.Compare("NULL", val, false) == 0)
						fg.SetFilePath(null);
					else 
						fg.SetFilePath(val);
				}
			}
			else if (String.Compare("templateCacheKey", name, true)==0)
			{

				if( Context.k.Scope is CacheTeeStream )
				{

					CacheTeeStream pcd = (CacheTeeStream)Context.k.Scope;
					CacheWriteStream fg = pcd.GetCacheStream();
					if(String.Compare("NULL", val, false) == 0)
						fg.SetCacheKey(null);
					else 
						fg.SetCacheKey(val);
				}

			}
			else
					throw new RSBException("rsb", "The attribute " + name + " cannot be set.");
		}

		public override ObjectList GetEmptyList(string name, bool bCaseSensitive)
		{
			ArrayList list = new ObjectList();
			
			// authuser is readable but not listed, and the name argument is not used.
			String[] vals = new String[] { "script", "templateCacheFile", "templateCacheKey" };
			for( int i = 0; i < vals.Length; i++ )
				list.Add(vals[i]);

			return list as ObjectList;
		}



	}

}
