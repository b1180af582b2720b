/*
 * Fetches a feed from a handler built from a name and an address, collects the entries into a list
 * whose index 0 is the channel item, and can read and write an RSS cache file. ProcessFeed drives
 * the work. With UpdateMode ModeNone or ModeAppend it pushes this object as the context handler
 * and calls ReadFile on the source; AddItem stores a clone of each entry it receives. With
 * ModeReplace it fills the list from the cache file through LoadCache instead. In ModeNone it
 * keeps only the fetched entries that are not in the cache, appends key stubs for them to the
 * cached list and saves that list with SaveToFile.
 */
using System;
using System.Data;

using MelmeTro;

namespace FormulaEngine
{
    class CachedFeedWriter : IFeedHost
    {
        /// <summary>
        /// The mode constants share values in pairs: ModeLoadCache and ModeAppend are both 1, and
        /// ModeNone and ModeDefault are both 0. A field set to one constant of a pair therefore
        /// also compares equal to the other. They are mutable statics, so changing one affects
        /// every instance.
        /// </summary>
        public static int ModeLoadCache = 1;
        public static int ModeAppend = 1;
        public static int ModeReplace = 2;
        public static int ModeNone = 0;
        public static int ModeDefault = 0;
        public string CachedDate = null;
        public string CacheFileName = null;
        /// <summary>
        /// CacheMode starts at ModeDefault (0), so LoadCache reads the cache file only after
        /// CacheMode has been set to ModeLoadCache.
        /// </summary>
        public int CacheMode = ModeDefault;
        public bool UseLinkMatching = false;
        /// <summary>
        /// Every list built here keeps the channel item at index 0 and the feed entries from index
        /// 1 on. The merge loop in ProcessFeed and SaveToFile both depend on this layout.
        /// </summary>
        ObjectList3 items = new ObjectList3();
        public int UpdateMode = ModeAppend;
        /// <summary>
        /// SnapshotFeed is pushed as the context item while the source is read, and is then
        /// inserted at index 0 of items as the channel.
        /// </summary>
        public AttributeItem SnapshotFeed = null;
        ObjectList3 previousItems = new ObjectList3();
        OperationSpec source = null;
        public int Counter = 0;
        string address = "";
        public bool UseQueryString = false;

        /// <summary>
        /// The address is kept for LoadCache, and the source handler is created once here and
        /// reused by every ProcessFeed call.
        /// </summary>
        public CachedFeedWriter(string handlerName, string address)
        {
            this.address = address;
            source = RequestHelpers.CreateHandler(handlerName, address);
        }
        /// <summary>
        /// A guid takes priority: when both items have one, only the guids decide, even if the
        /// links match. Links are compared only when a guid is missing on either side, both links
        /// exist and matchLinks is true. In every other case the result is false.
        /// </summary>
        bool IsSameItem(AttributeItem first, AttributeItem second, bool matchLinks)
        {
            string firstGuid = first.FindFirstValue("rss:guid", false);
            string secondGuid = second.FindFirstValue("rss:guid", false);
            string firstLink = first.FindFirstValue("rss:link", false);
            string secondLink = second.FindFirstValue("rss:link", false);
            bool same;
            if (firstGuid != null && secondGuid != null)
            {
                same = firstGuid.Equals(secondGuid);
            }
            else
            {
                if (firstLink != null && secondLink != null && matchLinks)
                {
                    same = firstLink.Equals(secondLink);
                }
                else
                {
                    same = false;
                }
            }
            return same;
        }
        /// <summary>
        /// The item is cloned before it is stored, so later changes the caller makes to its own
        /// object do not reach the stored entry.
        /// </summary>
        public void AddItem(FeedContext context, AttributeItem item)
        {
            AttributeItem copy = AttributeItem.CloneItem(item, false);
            items.AppendItem(copy);
        }
        /// <summary>
        /// Returns the live list rather than a copy. It is replaced by a new list during a ModeNone
        /// merge.
        /// </summary>
        public ObjectList3 GetItems()
        {
            ObjectList3 result = items;
            return result;
        }
        /// <summary>
        /// The fetch branch must run before the merge, because the ModeNone merge reads the freshly
        /// fetched list through previousItems.
        /// </summary>
        public void ProcessFeed(FeedContext context)
        {
            AttributeItem output;
            ObjectList3 cached;
            AttributeItem marker;
            AttributeItem item;
            bool found;
            AttributeItem stub;
            bool hasKey;
            if (this.UpdateMode == ModeNone || this.UpdateMode == ModeAppend)
            {
                output = new AttributeItem();
                SnapshotFeed = new AttributeItem();
                context.PushOutput(output);
                context.PushItem(SnapshotFeed);
                // Each context push is undone by a TryPop in the finally block, so the context
                // stacks are restored even when ReadFile throws.
                try
                {
                    if (!UseQueryString) context.PushInput(new AttributeItem());
                    context.PushHandler(this);
                    source.ReadFile(context, false);
                    // SnapshotFeed goes to index 0 only after reading, so any entries delivered
                    // through AddItem end up after it.
                    items.InsertObject(SnapshotFeed, 0);
                }
                finally
                {
                    context.TryPopHandler();
                    context.TryPopOutput();
                    context.TryPopItem();
                    if (!UseQueryString) context.TryPopInput();
                }
            }
            else if (this.UpdateMode == ModeReplace)
            {
                // ModeReplace fills items from the cache only and never saves, because the save
                // step below handles only ModeAppend and ModeNone.
                LoadCache(context);
            }
            cached = null;
            // In the merge, previousItems holds the fetched list and cached holds the list loaded
            // from the file. items is rebuilt to hold the fetched channel and the new entries
            // only.
            if (this.UpdateMode == ModeNone)
            {
                previousItems = items;
                items = new ObjectList3();
                LoadCache(context);
                cached = items;
                items = new ObjectList3();
                items.InsertObject(previousItems.GetObject(0), 0);
                // The marker takes the place of the cached channel at index 0, or is inserted at
                // index 0 when no cache file was loaded. It becomes the channel that SaveToFile
                // stamps with the cached date.
                marker = new AttributeItem();
                marker.SetAttr("rss:treatas", "");
                if (cached.CountItems() > 0)
                {
                    cached.RemoveAtIndex(0);
                }
                cached.InsertObject(marker, 0);
                // Example: fetched [ch, A, B, C] and cached [m, B, A]. A is found at position 1 by
                // the forward scan. B is found at position 1 by the backward scan, which starts at
                // min(1, 2). C is missed by both scans. The result is items [ch, C] and cached [m,
                // B, A, stubC].
                for (int index = 1; index < previousItems.CountItems(); index++)
                {
                    item = (AttributeItem)previousItems.GetObject(index);
                    found = false;
                    // The forward scan starts at the entry's own index, and the backward scan
                    // covers positions index-1 down to 1. Position 0, the marker, is never
                    // compared.
                    for (int position = index; position < cached.CountItems(); position++)
                    {
                        if (this.IsSameItem(item, (AttributeItem)cached.GetObject(position), UseLinkMatching))
                        {
                            found = true;
                            break;
                        }
                    }
                    if (!found)
                    {
                        for (int position = System.Math.Min(index - 1, cached.CountItems() - 1); position >= 1 && position < cached.CountItems(); position--)
                        {
                            if (this.IsSameItem(item, (AttributeItem)cached.GetObject(position), UseLinkMatching))
                            {
                                found = true;
                                break;
                            }
                        }
                    }
                    // A new entry is added to items, and a stub carrying only its guid, and its
                    // link when link matching is on, is appended to the cache list.
                    if (!found)
                    {
                        items.Add(item);
                        stub = new AttributeItem();
                        hasKey = false;
                        if (item.GetValue("rss:guid") != null)
                        {
                            stub.ReplaceAttr("rss:guid", item.GetValue("rss:guid"));
                            hasKey = true;
                        }
                        if (item.GetValue("rss:link") != null && UseLinkMatching)
                        {
                            stub.ReplaceAttr("rss:link", item.GetValue("rss:link"));
                            hasKey = true;
                        }
                        // An entry with no guid, and no usable link, gets no stub, so it will be
                        // reported as new again on the next merge.
                        if (hasKey)
                        {
                            cached.Add(stub);
                        }
                    }
                }
            }
            // Nothing is written when CacheFileName is null. ModeAppend saves the whole fetched
            // list, and ModeNone saves the merged cache list.
            if (CacheFileName != null)
            {
                if (this.UpdateMode == ModeAppend)
                {
                    SaveToFile(context, items, CacheFileName);
                }
                else
                {
                    if (this.UpdateMode == ModeNone)
                    {
                        SaveToFile(context, cached, CacheFileName);
                    }
                }
            }
        }


        /// <summary>
        /// A non-empty query q turns url into url + "?" + q. An empty query leaves url unchanged.
        /// </summary>
        string AppendQuery(string url, AttributeItem input)
        {
            string result = url;
            string query = RequestHelpers.BuildQueryString(input);
            string value;
            bool isEmpty = query.Equals("");
            if (!isEmpty)
            {
                result = result + "?" + query;
            }
            value = result;
            return value;
        }
        /// <summary>
        /// Returns null instead of throwing when GetObject throws for the given index.
        /// </summary>
        public AttributeItem GetItem(int index)
        {
            try
            {
                return (AttributeItem)items.GetObject(index);
            }
            catch (Exception)
            {
                return null;
            }

        }
        public int GetItemCount()
        {
            int count = items.CountItems();
            return count;
        }
        /// <summary>
        /// When the cache file exists, its entries are read with this object as the handler, and
        /// the channel is inserted at index 0 of items. A missing file leaves items unchanged.
        /// </summary>
        void LoadCache(FeedContext context)
        {
            FileEntry2 cacheFile;
            AttributeItem output, channel;
            string path;
            FileFeedSource reader;
            if (UseQueryString)
            {
                RequestHelpers.EncodeComponent(this.AppendQuery(address, context.GetInputItem()));
            }
            else
            {
                RequestHelpers.EncodeComponent(address);
            }
            if (CacheMode == ModeLoadCache)
            {
                if (CacheFileName == null)
                {
                    // Cache loading needs a file name, so a null name is reported as a cache
                    // error.
                    throw new RSBException("rsb:cache", "A file name should be specified to use feed caching.");
                }
                cacheFile = new FileEntry2(CacheFileName);
                if (cacheFile.ExistsOnDisk())
                {
                    // CachedDate records the file's last write time, formatted with the "r" (RFC
                    // 1123) pattern.
                    CachedDate = new System.DateTime(UnixTime.FromUnixMillis(cacheFile.GetLastWriteUnixMillis())).ToString("r");
                    try
                    {
                        output = context.CreateItem();
                        channel = new AttributeItem();
                        context.PushItem(channel);
                        context.PushOutput(output);
                        context.PushHandler(this);
                        path = CacheFileName;
                        if (path.IndexOf("://") != -1)
                        {
                            path = "file://" + path;
                        }
                        // The FileFeedSource gets the whole path as its base path, because its own
                        // file name part defaults to the empty string.
                        reader = new FileFeedSource(path, true);
                        reader.ReadFile(context, false);
                        items.InsertAtPosition(0, channel);
                    }
                    finally
                    {
                        context.TryPopItem();
                        context.TryPopOutput();
                        context.TryPopHandler();
                    }
                }
            }
        }
        /// <summary>
        /// Does nothing for a null or empty list. Otherwise index 0 is used as the channel and is
        /// stamped with rsb:cached_date, set to the current time in the "r" format, and the entries
        /// from index 1 on are written through an RssFormatter.
        /// </summary>
        public static void SaveToFile(FeedContext context, ObjectList3 feedItems, string fileName)
        {
            AttributeItem channel;
            string cachedDate;
            RSBFileService fileService;
            StreamWrapper3 stream;
            RssFormatter formatter;
            if (feedItems != null && feedItems.CountItems() != 0)
            {
                if (fileName == null)
                {
                    throw new RSBException("rsb:cache", "A file name should be specified to use feed caching.");
                }
                channel = (AttributeItem)feedItems.GetObject(0);
                cachedDate = System.DateTime.Now.ToString("r");
                fileService = (RSBFileService)context.CreateHandler(ConfigKeys.FileService);
                stream = null;
                formatter = null;
                try
                {
                    try
                    {
                        channel.SetAttr("rsb:cached_date", cachedDate != null ? cachedDate : "");
                        stream = (StreamWrapper3)fileService.Open(fileName, "wf", true);
                        formatter = new RssFormatter();
                        formatter.channelItem = channel;
                        formatter.outputStream = stream;
                        for (int index = 1; index < feedItems.CountItems(); index++)
                        {
                            formatter.WriteItem(null, (AttributeItem)feedItems.GetObject(index));
                        }
                    }
                    catch (System.IO.IOException ioError)
                    {
                        // I/O failures are rethrown as an rsb:cache RSBException that carries the
                        // original message.
                        throw new RSBException("rsb:cache", "Failed to cache the feed due to the following error. " + CodedException.GetExceptionMessage(ioError));
                    }
                    catch (RSBException feedError)
                    {
                        // Once the formatter exists, an RSBException is written into the output as
                        // an error item instead of being thrown. Before that point it is rethrown.
                        if (formatter != null)
                        {
                            formatter.WriteErrorItem(null, feedError);
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                finally
                {
                    // The footer is written, and the stream is closed, in every case where each
                    // was created. Errors from Close are ignored so they cannot replace an earlier
                    // exception.
                    if (formatter != null) formatter.WriteFooter(null);
                    if (stream != null)
                    {
                        try
                        {
                            stream.Close();
                        }
                        catch (Exception) { }
                    }
                }
            }
        }
    }
}
