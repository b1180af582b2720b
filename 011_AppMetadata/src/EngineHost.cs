using MelmeTro;
using System;
using System.Collections;
using System.Collections.Generic;

namespace App.Metadata
{
    /// <summary>
    /// This class wraps the functionality of the engine.
    /// </summary>
    sealed internal class EngineHost
    {
        /// <summary>
        /// The empty string
        /// </summary>
        static internal string EmptyPath = "";
        /// <summary>
        /// The default cache directory extension.
        /// </summary>
        static internal string CacheExtension = ".cache";
        /// <summary>
        /// A reserved marker.
        /// </summary>
        static internal string ReservedMarker = "x";
        /// <summary>
        /// The scheme of the local cache.
        /// </summary>
        static internal string LocalCacheScheme = "rsbcache://local/";
        /// <summary>
        /// The version of the engine
        /// </summary>
        static public string ProtocolVersion = "v2";
        /// <summary>
        /// An internal token that represents a case that shouldn't ever happen.
        /// </summary>
        static internal string InvalidSnoValue = "INVALID_UNDEFINED_SNO";
        /// <summary>
        /// The root namespace of the operations.
        /// </summary>
        public static string NamespaceRoot = "http://www.melmetro.com/ns?BeldeVio/" + ProtocolVersion + "/";
        /// <summary>
        /// The variable describing the user namespace.
        /// </summary>
        public static string AnonymousNamespace = NamespaceRoot + "anonymous/";
        /// <summary>
        /// Debug flag.
        /// </summary>
        public static bool DebugEnabled = false;
        /// <summary>
        /// The name of the platform.
        /// </summary>
        public static string PlatformName = ".NET";

        /// <summary>
        /// Stores the query link of the used input in the context.
        /// </summary>
        private static void UpdateLink(RequestContext currctx)
        {
            // The link is built from the input on top of the input stack, which after construction
            // is the output item holding the input.
            RsbItem usedInput = currctx.PeekInput();
            string link = WebUtils.BuildQueryString(usedInput);

            RsbItem meta = currctx.GetOrAddItem(RequestContext.MetaKey);
            // The rss link always points to the current URL with "?@html", whatever format the
            // request used.
            meta.ReplaceAttribute("rss:link", WebUtils.GetCurrentUrl() + "?@html");

            // Save the link
            currctx.outputOptions.Region = link;
        }

        /// <summary>
        /// The root path of the provider.
        /// </summary>
        private string rootPath = null;
        /// <summary>
        /// The current cache directory used for this provider.
        /// </summary>
        private string cacheDir = null;
        /// <summary>
        /// The cache store of the host.
        /// </summary>
        private TimeUtil cacheStore = null;
        /// <summary>
        /// Class to hold message handler information.
        /// </summary>
        private EventManager eventManager = null;
        /// <summary>
        /// The value passed on to each context.
        /// </summary>
        private string snoValue = InvalidSnoValue;
        /// <summary>
        /// The type resolver of the host.
        /// </summary>
        private ITypeResolver typeResolver = null;

        /// <summary>
        /// The constructor of the wrapper.
        /// </summary>
        public EngineHost(string currUrl, string cacheBaseDir)
        {
            // A null or empty root becomes ".", so the check below on the last character never
            // sees an empty string.
            if (currUrl == null || currUrl.Equals(""))
                rootPath = ".";
            else
                rootPath = currUrl;

            // A separator is appended only when missing, so "a/" stays "a/" and "a" becomes "a/".
            if (rootPath[rootPath.Length - 1] != FileEntry2.SeparatorChar())
                rootPath += FileEntry2.SeparatorChar();
            cacheDir = cacheBaseDir;

            eventManager = new EventManager(this);
            // The event manager is created before the cache store because the cache store is built
            // from it.
            cacheStore = new TimeUtil(eventManager);

            typeResolver = new TypeLoader(cacheDir, cacheStore);
        }

        /// <summary>
        /// Returns the type resolver instantiated for this provider.
        /// </summary>
        public ITypeResolver GetHost()
        {
            ITypeResolver avjm = typeResolver;
            return avjm;
        }

        /// <summary>
        /// This method returns the base root of the provider.
        /// </summary>
        /// <returns>Returns the root of the current provider.</returns>
        public string GetRootPath()
        {
            string root = rootPath;
            return root;
        }

        /// <summary>
        /// This function returns the cache store.
        /// </summary>
        /// <returns>Returns the cache store.</returns>
        public TimeUtil GetCacheStore()
        {
            TimeUtil retval = cacheStore;
            return retval;
        }

        /// <summary>
        /// This function returns the current message handler.
        /// </summary>
        /// <returns>Returns the current message handler.</returns>
        public EventManager GetStoreContext()
        {
            EventManager retv = eventManager;
            return retv;
        }

        /// <summary>
        /// This method puts the given values into the input of the context.
        /// </summary>
        /// <param name="curCtx">The context to use.</param>
        /// <param name="vals">The variables to pass along to the provider.</param>
        public void ApplyParameters(RSBContext curCtx, Hashtable vals)
        {
            RequestContext curctx = ((OperationContext)curCtx).GetContext();
            RsbItem input = curctx.GetOrAddItem(RequestContext.InputKey);
            // All earlier inputs are removed first, so the input holds only the values from this
            // call.
            input.RemoveAttributes("*");

            if (vals != null)
            {
                System.Collections.IEnumerator keyEnum = vals.Keys.GetEnumerator();
                while (keyEnum.MoveNext())
                {
                    string item = (string)keyEnum.Current;
                    string nwname = item;

                    // If the name cannot be parsed as a qualified name
                    if (WebUtils.ParseQualifiedName(item) == null)
                    {
                        // A name that cannot be parsed as a qualified name is changed into a safe
                        // identifier before it is stored.
                        nwname = Utility.ToSafeIdentifier(item);
                    }

                    object obj = vals[item];

                    // Values that are neither strings nor string sequences are skipped without an
                    // error.
                    if (obj is string)
                    {
                        input.SetAttribute(nwname, (string)obj);
                    }
                    else if (obj is IEnumerable<string>)
                    {
                        IEnumerable<string> multiVals = (IEnumerable<string>)obj;
                        foreach (string multiItem in multiVals)
                        {
                            // Each value is stored under the name followed by "#", giving one
                            // entry per element of the sequence.
                            input.SetAttribute(nwname + "#", multiItem);
                        }
                    }
                }
            }

            // Directives are applied before the link is built, so clearing the unknown @ names
            // affects the stored query string.
            curctx.ApplyDirectives();

            UpdateLink(curctx);
        }

        /// <summary>
        /// This method puts the values of an item into the input of the context.
        /// </summary>
        /// <param name="curCtx">The context to use.</param>
        /// <param name="val">The object to put.</param>
        public void ApplyItem(RSBContext curCtx, RSBItem val)
        {
            RequestContext curctx = ((OperationContext)curCtx).GetContext();
            RsbItem input = curctx.GetOrAddItem(RequestContext.InputKey);
            input.RemoveAttributes("*");

            RsbItem newOne = ((ItemWrapper)val).GetItemData();
            // The copy replaces the cleared input; the false flag is passed unchanged to CopyFrom.
            input.CopyFrom(newOne, false);

            curctx.ApplyDirectives();

            UpdateLink(curctx);
        }

        /// <summary>
        /// This method creates a new context.
        /// </summary>
        public RSBContext CreateContext(CallContext pds, OutputStreamWrapper ccon, OutputStreamWrapper ucon)
        {
            RequestContext context = null;
            context = new RequestContext(this, pds, ccon, ucon);

            ServerPath factory = AppContext.Nu();
            if (factory != null)
            {
                factory.u();
            }

            // The cache directory and the root path are stored in fields named Encoding and
            // Format; this is where those values come from.
            context.outputOptions.Encoding = cacheDir;

            FieldResolver main = new FieldResolver(rootPath);

            String nC;

            // Each value is copied only when the resolver returns one, so a missing entry leaves
            // the default in place.
            nC = main.uf(ExportConstants.e);
            if (nC != null)
            {
                context.outputOptions.Tags = nC;
            }

            nC = main.uf(ExportConstants.p);
            if (nC != null)
            {
                context.outputOptions.Version = nC;
            }

            nC = main.uf(ExportConstants.t);
            if (nC != null)
            {
                context.outputOptions.Revision = nC;
            }

            nC = main.uf(ExportConstants.Y);
            if (nC != null)
            {
                context.outputOptions.Source = nC;
            }

            nC = main.uf(ExportConstants.I);
            if (nC != null)
            {
                context.outputOptions.Status = nC;
            }

            nC = main.uf(ExportConstants.M);
            if (nC != null)
            {
                context.outputOptions.Mode = nC;
            }

            nC = main.uf(ExportConstants.D);
            if (nC != null)
            {
                context.outputOptions.Origin = nC;
            }

            nC = main.uf(ExportConstants.Z);
            if (nC != null)
            {
                context.outputOptions.Timeout = nC;
            }

            context.outputOptions.Format = rootPath;
            // The sno value is never changed from its initial token in this class, so every
            // context receives that token.
            context.outputOptions.Keywords = snoValue;

            RSBContext RSSBc = new OperationContext(context);
            return RSSBc;
        }

        /// <summary>
        /// This method cleans up and closes the connection.
        /// </summary>
        public void Dispose()
        {
            if (eventManager != null)
            {
                eventManager.Stop();
            }

            // The fields are set to null after stopping, so a second call from the finalizer does
            // nothing.
            eventManager = null;
            cacheStore = null;
        }

        ~EngineHost()
        {
            try
            {
                // Errors are swallowed so that an exception is never thrown from the finalizer.
                Dispose();
            }
            catch
            {
            }
        }
    }
}
