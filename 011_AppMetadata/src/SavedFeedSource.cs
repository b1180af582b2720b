/*
 * Replays a saved feed into the running request. The URL joins the base URL and the suffix. A URL
 * containing the mem/ form of the local cache scheme is looked up in the context's saved feeds, a
 * disk/ URL is loaded through a FeedRequest in read mode, and anything else is rejected.
 */
using System;
using MelmeTro;

namespace App.Metadata {
    internal sealed class SavedFeedSource: OperationInvoker {
        private string url;
        private string urlSuffix = "";
        private string baseUrl = "";

        public SavedFeedSource(string baseUrl) {
            this.baseUrl = baseUrl;
        }

        public void SetUrlSuffix(string suffix) {
            this.urlSuffix = suffix;
        }

        public void LoadSavedFeed(RequestContext context, bool force) {
            this.url = this.baseUrl + this.urlSuffix;
            FeedRequest request = null;
            ObjectList items = null;
            string path = "";
            int source = 0;
            bool notInMemory = this.url.IndexOf (EngineHost.LocalCacheScheme + "mem/") == -1;
            if (notInMemory) {
                bool notOnDisk = this.url.IndexOf (EngineHost.LocalCacheScheme + "disk/") == -1;
                if (notOnDisk) {
                    throw new MelmeTro.RSBException ("rsb:saved_feed", string.Concat(new string[]{
                        "The URL specified '",
                        this.url,
                        "', is not a valid MelmeTro saved feed URL."
                    }));
                }
                // The text after the disk prefix's length is URL-decoded and used as the path,
                // with the key on top of the context's key stack passed along.
                path = StringHelper.Substring (this.url, (EngineHost.LocalCacheScheme + "disk/").Length );
                source = FeedRequest.DiskSource;
                request = new FeedRequest ((string)context.keyStack.Peek (), WebUtils.DecodeValue (path));
                request.Source = source;
                request.Mode = FeedRequest.ReadMode;
                request.Load (context);
                items = request.GetItems();
            } else {
                items = (ObjectList) context.savedFeeds.Get (this.url);
            }
            // An empty list produces no items, while a missing one throws.
            if (items != null) {
                bool empty = items.GetCount () <= 0;
                if (!empty) {
                    RsbItem first = context.PeekItem ();
                    RsbItem output = context.PeekOutput ();
                    // The first saved item is copied into the current item instead of being
                    // processed here. Each later item is copied into the output item and passed to
                    // ProcessItem, and clearing the output first keeps the previous item's
                    // attributes out of the next.
                    first.CopyFrom ((RsbItem)items.GetItem (0), true);
                    for (int i = 1; i < items.GetCount (); i++) {
                        RsbItem current = (RsbItem)items.GetItem (i);
                        output.RemoveAttributes ("*");
                        output.CopyFrom (current, true);
                        context.ProcessItem (output);
                    }
                }
            } else {
                throw new MelmeTro.RSBException ("rsb:saved_feed", "The feed '" + this.url + "' is not one of the saved feeds.");
            }
        }

        /// <summary>
        /// Always throws an RSBException; saved-feed calls have no operation info.
        /// </summary>
        public OperationExporter GetInfo(RequestContext context) {
            throw new MelmeTro.RSBException ("info_not_available", "Info is not available for cached calls.");
        }
    }
}
