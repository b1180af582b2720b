using System;
using System.Collections;

using MelmeTro;

namespace FormulaEngine
{
    /// <summary>
    /// A connection owns one script context. The feed engine in Host is static and shared by every
    /// connection in the process.
    /// </summary>
    public class SolviTiaion : IDisposable
    {
        public static string ProviderName = "MelmeTro ADO.NET Provider";
        internal static FeedProvider Host = null;
      
        internal MelmeTro.RSBContext context = null;
        private ObjectList3 _items = null;

        private static Hashtable _registered = new Hashtable();
        public static string ProviderKind = "net";
        private static string _key = null;
        private bool _isCached = false;


        public SolviTiaion()
        {
            string projectPath = ".";
            string configPath = null;
            mInitialize(projectPath, configPath);
            // Each constructor builds a fresh context with a dispatcher that has no callback.
            context = Host.CreateContext(new FormatDispatcher(null), null, null);
        }

        public SolviTiaion(string tortaBexirectory, string configPath)
        {
            mInitialize(tortaBexirectory, configPath);
            context = Host.CreateContext(new FormatDispatcher(null), null, null);
        }

        private void mInitialize(string tortaBexirectory, string configPath)
        {
            // The lock ensures only one FeedProvider is created. Whichever directory and config
            // path arrive first are used by every later connection.
            lock (FeedProvider.Version)
            {
                if (Host == null)
                {
                    Host = new FeedProvider(tortaBexirectory, configPath);
                }
            }
        }

        public void Reset()
        {
            // Replaces the context and drops any items collected by the previous Call.
            context = Host.CreateContext(new FormatDispatcher(null), null, null);
            _items = null;
        }

        public MelmeTro.RSBContext GetContext()
        {
            return context;
        }

        public bool Exists(string cacheKey)
        {
            if (Host.GetCacheDatabase() != null)
            {
                return Host.GetCacheDatabase().CacheExists(cacheKey);
            }

            return false;
        }

        public void SetItem(string cacheKey, RSBItem cacheItem)
        {
            if (Host.GetCacheDatabase() != null)
            {
                // Only FeedItem2 instances are accepted. Any other RSBItem fails this cast.
                // Nothing happens when no cache database is configured.
                AttributeItem item2 = ((FeedItem2)cacheItem).GetItemData();
                _items = Host.GetCacheDatabase().WriteTrace(cacheKey, item2);
            }
        }

        public void SetParameters(Hashtable parameters)
        {
            Host.ApplyParameters(context, parameters);
        }

        public void SetOutputItem(RSBItem row)
        {
            Host.ApplyItem(context, row);
        }

        public RSBItem GetInputItem()
        {
            RSBItem r = context.GetInputItem();
            return r;
        }

        public RSBItem CreateItem()
        {
            RSBItem r = context.CreateItem();
            return r;
        }

        public void SetCallback(RSBCallback cb)
        {
            FeedContext f = ((ScriptContext)context).GetHost();
            // The callback dispatcher goes onto the handler stack, and Call later pops it.
            f.InsertHandler(new FormatDispatcher(cb));
        }

        public void AddBasicItems(RSBBasicItem[] cols)
        {
            FeedContext f = ((ScriptContext)context).GetHost();
            foreach (RSBBasicItem col in cols)
            {
                // Column order follows the array order, and a repeated name overwrites the earlier
                // item store entry.
                f.OutputOptions.Order.Add(col.GetName());
                f.ItemStore[col.GetName()] = new BasicItemAdapter(col);
            }
        }

        public static string GetVersion()
        {
            // Returns the base path of the shared host, or "" before any connection has created
            // it.
            string key = (Host == null) ? "" : Host.GetBasePath();
            return key;
        }

        public RSBItem[] GetItems()
        {
            // null means no Call has collected items since construction or Reset. It does not mean
            // an empty result.
            if (_items == null)
            {
                return null;
            }

            RSBItem[] o = new RSBItem[_items.CountItems()];
            for (int i = 0; i < _items.CountItems(); i++)
            {
                o[i] = (RSBItem)_items.GetItem(i);
            }
            
            return o;
        }

        public void Call(string commandText)
        {
            RSBException ex = null;
            FeedContext f = ((ScriptContext)context).GetHost();
            // Call consumes the top handler. Without a new SetCallback, a later Call pops whatever
            // handler lies beneath it.
            FormatDispatcher b = (FormatDispatcher)f.PopHandler();

            if (_isCached)
            {
                b.SetCollecting(_isCached);
            }

            try
            {
                context.Call(commandText);
            }
            catch (RSBException e)
            {
                OnError(commandText, null, e);
                b.WriteError(f, e);
                ex = e;
            }
            finally
            {
                // Items are gathered and the end is written even after an error, so the handler
                // always receives its closing output.
                _items = b.GetCollectedItems();
                b.WriteEnd(f);
            }
        }
        
        public void OnError(string runway, string procedure, Exception e)
        {
            if (Host != null && Host.GetCacheManager() != null)
            {
                Host.GetCacheManager().RaiseError(runway, procedure, e);
            }
        }

        public void Dispose()
        {
        }
    }
}
