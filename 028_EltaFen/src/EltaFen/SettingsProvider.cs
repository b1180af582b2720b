/*
 * Exposes settings as an attribute provider whose reads and writes go through the "appSettings"
 * operation on the connection. Each key is prefixed with the "settings:" section. Reads call
 * getRequest, which sends GET, or GETIFNEW once a cached copy exists, and returns the static
 * cachedRequest; writes send SET or DELETE items and then drop the cache so the next read fetches
 * again. In this class the cache is set only by ApplyCachedSettings, and all instances share it
 * under one static lock.
 */
using System;
using System.Collections;
using System.Threading;
using MelmeTro;

namespace EltaFen
{
   /// <summary>
   ///  Encapsulates Settings as a Providers.  
   /// </summary>
   internal sealed class SettingsProvider: AttributeAccessor, FeedBase
   {
		// This provider encapsulates the protocol Settings.

		public const string SettingsFieldName   ="_settings";
		/// <summary>
		/// Operation name every request is sent to.
		/// </summary>
		private const string settingsProviderName="appSettings";
		/// <summary>
		/// Section prefix: "timeout" is addressed as "settings:timeout".
		/// </summary>
		private const string settingsSectionName="settings";
		
		/// <summary>
		/// Shared by all instances; null makes the next read send GET instead of GETIFNEW.
		/// </summary>
		static private FeedData cachedRequest=null;
		static object Lock = new object(); //just to have an object to lock against

		public SettingsProvider(BusContext cn):base()
        { 
			// The connection is kept in D.k and used by every send.
			D = new AssemblyCompanyReader.x();
			D.k = cn;
			DynamicTempName = SettingsFieldName;
		}
		
		public override FeedData Clone(string s1, bool b1)
        {
			// Arguments are ignored; the clone uses the same connection and the same static cache.
			return new SettingsProvider(D.k) as SettingsProvider;
		}

		public override string GetAttr(string tableName, bool fModified)
        {
			// shortcut 1 level but we may have table#level - support it
			int iLevel = 1;
			// A name like "timeout#2" is split into "timeout" and level 2; if the level part
			// cannot be read, the level stays 1.
			if(!LogSettings.EX(tableName))
			{
				string[] xx = LogSettings.wU(tableName, true, '#');
				tableName = xx[0];
				if(xx.Length > 1)
				{
					try {iLevel = LogSettings.qj(xx[1], 1);} catch(Exception ezz) {}
				}
			}
			return (string) this.GetValue(tableName, fModified, iLevel);
		}

        public override string GetValue(string tableName, bool fModified, int iLevel)
        {
            // A value that is not a string comes back as null through the as cast.
            return getRequest(D.k, this).E(settingsSectionName + ":" + tableName, iLevel) as string;
        }

        public override ObjectList GetAttrList(string tableName, bool fModified)
        {
            ArrayList result = null;
            try
            {
                result = getRequest(D.k, this).GetAttrList(settingsSectionName + ":" + tableName, fModified);
            }
            catch (RSBException ezz)
            {
                result = null;
            }
            return (ObjectList)result;
        }

        public override void SetAttr(string tableName, string value)
        {
            FeedData fo = D.k.CreateItem();
            object obj;

            fo.SetAttr("action", "SET");
            fo.SetAttr(settingsSectionName + ":" + tableName, value);
            Monitor.Enter(obj = Lock);
            try
            {
                send(D.k, settingsProviderName, fo, this);
                // ClearRequest takes Lock again while it is already held; Monitor is reentrant, so
                // this does not block.
                ClearRequest();
            }
            finally
            {
                Monitor.Exit(obj);
            }
        }

        public override ObjectList GetEmptyList(string node_prefix, bool fModified)
        {
            ArrayList arrayList = new ObjectList();
            // An empty prefix, as judged by LogSettings.EX, lists every setting.
            if (LogSettings.EX(node_prefix))
                node_prefix = "*";

            try
            {
                ArrayList keys = getRequest(D.k, this).a(settingsSectionName + ":" + node_prefix);
                foreach (object key in keys)
                {
                    // Strips "settings:" from each key, so "settings:timeout" is returned as
                    // "timeout".
                    arrayList.Add(((string)key).Substring(settingsSectionName.Length + 1));
                }
            }
            catch (Exception ezz)
            {
                ((RSBLogService)D.k.CreateServiceByName("log.service")).LogError(ezz);
            }
            return (ObjectList)arrayList;
        }

        public override void ClearAttr(string name)
        {
            // Names containing ':' are rejected before anything is sent.
            if (name.IndexOf(':') > -1)
            {
                throw new RSBException("clearAttr", "The Settings item only supports delete one attribute at one time.");
            }
            FeedData fo = D.k.CreateItem();
            object obj;

            fo.SetAttr("action", "DELETE");
            // A delete sends the prefixed name with an empty value.
            fo.SetAttr(settingsSectionName + ":" + name, "");
            Monitor.Enter(obj = Lock);
            try
            {
                send(D.k, settingsProviderName, fo, this);
                ClearRequest();
            }
            finally
            {
                Monitor.Exit(obj);
            }
        }

        public override void CopyFrom(FeedData values, bool b) // bool is unused
        {
            FeedData fo = D.k.CreateItem();
            object obj;

            fo.SetAttr("action", "SET");
            ArrayList keys = values.a("*");

            foreach (object k in keys)
            {
                string key = (string)k;
                // Every value of every key is sent under "settings:key#"; values are read 1-based,
                // so a key with two values adds two entries.
                for (int index = 0; index < values.E(key); ++index)
                {
                   string value = values.E(key, index + 1) as string;
                   fo.SetAttr("settings:" + key + "#", value);
                }
            }

            Monitor.Enter(obj = Lock);
            try
            {
                send(D.k, settingsProviderName, fo, this);
                ClearRequest();
            }
            finally
            {
                Monitor.Exit(obj);
            }
        }

        public override int GetCount(string key, bool b)
        {
            // Counts entries for the prefixed key in the freshly fetched section.
            int result = getRequest(D.k, this).E(settingsSectionName + ":" + key);
            return result;
        }

        public void ApplyCachedSettings(BusContext cnn, FeedData packet)
        {
            object obj;
            Monitor.Enter(obj = Lock);
            try
            {
                // Replaces the cache with a new item holding packet's attributes.
                cachedRequest = D.k.CreateItem();
                cachedRequest.CopyFrom(packet, false);
            }
            finally
            {
                Monitor.Exit(obj);
            }
        }

        private static void ClearRequest()
        {
            object obj;
            Monitor.Enter(obj = Lock);
            try
            {
                cachedRequest = null;
            }
            finally
            {
                Monitor.Exit(obj);
            }
        }

        /// <summary>
        /// The send runs under Lock, but the cache is read after the lock is released.
        /// </summary>
        private static FeedData getRequest(BusContext cnn, FeedBase provider)
        {
            object obj;
            FeedData result;
            Monitor.Enter(obj = Lock);
            try
            {
                FeedData fo = cnn.CreateItem();
                fo.SetAttr("action", (cachedRequest == null) ? "GET" : "GETIFNEW");
                send(cnn, settingsProviderName, fo, provider);
            }
            finally
            {
                Monitor.Exit(obj);
            }
            result = cachedRequest;
            return result;
        }

        private static void send(BusContext cnn, String name, FeedData request, FeedBase provider)
        {
            // A fresh response item is created for each send.
            cnn.InvokeNamed(name, request, provider, cnn.CreateItem(), null);
        }
	}
}
