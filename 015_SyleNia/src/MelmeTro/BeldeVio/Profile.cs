/*
 * Serves profile attributes from a static cache shared by every Profile instance. Entries are
 * keyed by authenticated user name, and anonymous callers use the "_global" entry. GetValue reads
 * one "profile:" attribute under a reader lock. Exec copies a cached entry into the output item
 * when the action is "get" and an entry exists. Otherwise it takes the writer lock, queries the
 * "profile" agent, filters the results into the output item and stores a copy in the cache. Last,
 * Exec overlays the entries from ls.Y() and pushes the item.
 */
using System;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using MelmeTro;
using MelmeTro.FileOps;

namespace MelmeTro.BeldeVio
{
	public class Profile : RSBOperation
	{
		/// <summary>
		/// Guards pcache across threads and requests. Each acquire waits at most 1000 ms, and
		/// ReaderWriterLock throws ApplicationException when that time runs out.
		/// </summary>
		static private ReaderWriterLock rwlock = new ReaderWriterLock();

        /// <summary>
        /// Maps a user name to that user's RSBItem, and the "_global" key to the entry used when
        /// there is no identity.
        /// </summary>
        static private Hashtable pcache = new Hashtable();
		
		/// <summary>
		/// Returns a name only when a current HTTP context holds an authenticated user. Outside a
		/// web request it returns null, which callers treat the same as an empty name.
		/// </summary>
		private string GetIdentity()
		{
			if(System.Web.HttpContext.Current != null 
				&& System.Web.HttpContext.Current.User != null
				&& System.Web.HttpContext.Current.User.Identity != null
				&& System.Web.HttpContext.Current.User.Identity.IsAuthenticated)
			{
				object o = System.Web.HttpContext.Current.User.Identity.Name;
				return o as string;
			}

			return null;
		}

		//
		//	info()
		//
		public string Info()
		{
			return "<rsb:info desc='Manages MelmeTro profile settings.'>"
				+ IntProfile.j
				+ IntProfile.d
				+ IntProfile.G
				+ IntProfile.Y
				+ "</rsb:info>";
		}
		//
		//	getValue()
		//
		public string GetValue(string attr)
		{
            object identity = GetIdentity();
            rwlock.AcquireReaderLock(1000);
            try 
            {
                // An authenticated user with no entry gets null here, with no fallback to
                // "_global". For example, "alice" returns null while uncached even if "_global"
                // exists.
                if(identity is string && ((string)identity).Length > 0 && ((System.Collections.Hashtable)pcache).ContainsKey(identity))
                {
                    return ((MelmeTro.RSBItem)((System.Collections.Hashtable)pcache)[identity]).GetAttr("profile:" + attr);
                }
			    else if((!(identity is string) || ((string)identity).Length == 0) && ((System.Collections.Hashtable)pcache).ContainsKey("_global"))
			    {
				    return ((MelmeTro.RSBItem)((System.Collections.Hashtable)pcache)["_global"]).GetAttr("profile:" + attr);
			    }
            }
            finally
            {
                rwlock.ReleaseReaderLock();
            }
			// Also reached when the matching entry is missing, so null means "not cached" as well
			// as "attribute absent".
			return null;
		}
		//
		//	exec()
		//
		public void Exec(MelmeTro.RSBContext ctx)
		{
			shared30f.Am ec = ((shared30f.jG)(object)ctx).C() as shared30f.Am;
			
			shared30f.zm ls = new shared30f.zm(ec.blv.bhk);

			IEnumerable stored = ls.Y();

			MelmeTro.RSBItem input = ctx.GetOutputItem();
			MelmeTro.RSBItem globalItem = ctx.CreateItem();

			object identity = GetIdentity();

			object action = ctx.GetInput("action");
			bool wrote = false;

            // READER LOCK
            rwlock.AcquireReaderLock(1000);
            try 
            {
			    // if we're doing a get
			    if(action.ToString().ToLower()=="get")
			    {
				    // and its a user get and there's a cache
				    if(identity is string && ((string)identity).Length > 0 
					    && ((System.Collections.Hashtable)pcache).ContainsKey(identity))
				    {
					    RSBItem item = (RSBItem)((System.Collections.Hashtable)pcache)[identity];
					    input.CopyFrom( item );
					    wrote = true;
				    }
				    // or we need a global and theres a cache
				    else if((!(identity is string) || ((string)identity).Length == 0)
					    && ((System.Collections.Hashtable)pcache).ContainsKey("_global"))
				    {
					    RSBItem item = (RSBItem)pcache["_global"];
					    input.CopyFrom( item );
					    wrote = true;
				    }
			    }
            }
            finally 
            {
                rwlock.ReleaseReaderLock();
            }

			// if we didn't use cache we better query
			if(!wrote)
			{
                // WRITER LOCK
                rwlock.AcquireWriterLock(1000);
                try 
                {
				    shared30f.zf agent = new shared30f.zf(ec.blv.bhk, ec.blv.m);

				    if(agent.LL("profile"))
				    {
					    RSBItem param = agent.yF();

					    param.CopyFrom( ctx.GetInputItem() );
					    param.SetAttr("user", identity as string);
					    param.SetAttr("action", action as string);
						
					    // send params
					    agent.E("profile", param);
					    RSBItem[] items = agent.yk() as RSBItem[];

					    // A null result aborts with RSBException. An empty array copies nothing
					    // but still leads to a cache write below.
					    if(items == null)
						    throw new RSBException("rsbProfile", "An unexpected exception happened in profile event.");

					    if(items!=null && items.Length>0)
					    {
						    RSBItem store = items[0];

						    string[] names = store.ListAttrs();
						    foreach(object name in names)
						    {
							    // Only "profile:" attributes reach the output. For example,
							    // "profile:theme_global" goes into input and globalItem,
							    // "profile:theme" goes only into input, and "user" is dropped.
							    if(Regex.IsMatch(name as string, @"^profile:"))
							    {
								    input.SetAttr(name as string, store.GetAttr((string)name));
								    // Attributes that also end with "_global" are kept aside in
								    // globalItem for the shared entry.
								    if(Regex.IsMatch((string)name, @"_global$") )
								    {
									    globalItem.SetAttr(name as string,store.GetAttr((string)name));
								    }
							    }
						    }
					    }
                    }

					// The copy is taken before the ls.Y() entries are merged below, so those
					// entries never enter the cache. The entry is stored even when LL returns
					// false.
					RSBItem output = ctx.CreateItem();
					output.CopyFrom(input);

					if(identity is string && ((string)identity).Length > 0)
					{
						((System.Collections.Hashtable)pcache)[identity] = output;
						// After the user's entry is stored, an existing "_global" entry receives
						// the "_global"-suffixed attributes. If no "_global" entry exists, none is
						// created.
						output = (RSBItem)((System.Collections.Hashtable)pcache)["_global"];
						if(output != null)
							output.CopyFrom(globalItem);
					}
					else
					{
						((System.Collections.Hashtable)pcache)["_global"] = output;
					}

                }
                finally
                {
                    rwlock.ReleaseWriterLock();
                }
			}

			// stored must be a Hashtable with string values, or the casts throw. Each key k
			// becomes "profile:k" and is applied last, so it overrides a cached or queried value
			// of the same name.
			IEnumerator cenum = ((Hashtable)stored).Keys.GetEnumerator();
			if(cenum!=null)
			{
				while(cenum.MoveNext())
				{
					object key = (string)cenum.Current;
					input.SetAttr("profile:"+key, (string)((IDictionary)stored)[key]);
				}
			}

			ctx.PushItem();
		}
	}
}
