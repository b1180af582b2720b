using System;

using System.IO;

namespace shared30l {
	#region FeedCache
	/// <summary>
	/// Holds the items of a feed and keeps a cached copy of it.
	/// </summary>
	internal sealed class FeedCache : IApplier
	{
		#region Static helper functions
		/// <summary>
		/// Writes the provided feed into a file with the given file name in the backup location.
		/// </summary>
		/// <param name="session">The session to use for source.</param>
		/// <param name="feeds">The feed to write to the backup file.</param>
		/// <param name="strFileName">The file name to use for the file on the backup location.</param>
		public static void CacheFeed(QuerySession session, StringList feeds, string strFileName) {
			// Nothing is written for a null or empty list, so an existing cache file is left
			// untouched in that case.
			if (feeds == null || feeds.nU() == 0) {
				return;
			}

			if (strFileName == null) {
				throw new MelmeTro.RSBException("rsb:cache", "A file name should be specified to use feed caching.");
			}

			// Element 0 is the feed header, not an item; it becomes the writer's header and the
			// loop below starts at index 1.
			ItemAttributes header = (ItemAttributes) feeds.y(0);
			DateTime today = ClockHelper.K(559, 638);
			string strDateModified = ExtendedChoice.FormatDate(ref today, "r", 927, 1001);
			MelmeTro.RSBFileService fs = (MelmeTro.RSBFileService) session.CreateFormatter(ConfigKeys.FileService);
			ByteStream file = null;
			RssFeedWriter gen = null;
			try {
				// The cached date is stamped on the caller's header object itself, so the change
				// stays visible in the list that was passed in.
				header.SetAttr("rsb:cached_date", strDateModified);
				file = (ByteStream) fs.Open(strFileName, "wf", true);
				gen = new RssFeedWriter();
				gen.css = header;
				gen.responseStream = file;

				for (int i = 1; i < feeds.nU(); i++) {
					gen.Apply(null, (ItemAttributes) feeds.y(i));
				}
			}
			catch (IOException e) {
				throw new MelmeTro.RSBException("rsb:cache", "Failed to cache the feed due to the following error. " + ServiceException.DescribeException(e));
			}
			catch (MelmeTro.RSBException e) {
				if (gen != null) {
					gen.Fail(null, e);
				}
				else {
					throw;
				}
			}
			finally {
				// Start is called on every path once the writer exists, including after a failure,
				// and runs before the file is closed.
				if (gen != null) {
					gen.Start(null);
				}
				if (file != null) {
					// Errors from closing are ignored so they cannot hide an exception already
					// thrown from the try block.
					try {
						file.Close();
					}
					catch(Exception) {}
				}
			}
		}

		#endregion
	
		#region Constants and fields
		/// <summary>
		/// The date of the cached copy of the feed.
		/// </summary>
		public string CacheDate = null;

		/// <summary>
		/// The file to cache the feed in.
		/// </summary>
		public string strCacheFile = null;

		/// <summary>
		/// A numeric code that controls reading from the cache file.
		/// </summary>
		public int State = ModeDefault;

		/// <summary>
		/// Determines if items are also matched by their links.
		/// </summary>
		public bool MatchByLink = false;

		/// <summary>
		/// A vector containing the rows in the dataset.
		/// </summary>
		private StringList m_rows = new StringList();

		/// <summary>
		/// A numeric code that specifies where to obtain the items.
		/// </summary>
		public int CacheMode = ModeStore;

		/// <summary>
		/// The header read from the store.
		/// </summary>
		public ItemAttributes CurrentEntry = null;

		/// <summary>
		/// A vector containing the rows read before.
		/// </summary>
		private StringList m_rowsOld = new StringList();

		/// <summary>
		/// The store that the feed is read from.
		/// </summary>
		private IContentStore _feed = null;

		public int Version = 0;

		private string strUserInfo = "";

		/// <summary>
		/// Determines if no item is pushed while reading from the store.
		/// </summary>
		public bool SkipHeader = false;
		#endregion 

		#region Constructors
		/// <summary>
		/// Constructs an instance of Feed given a URL.
		/// </summary>
		public FeedCache(string url, string userInfo) {
			strUserInfo = userInfo;
			_feed = WebUtils.OpenUrl(url, userInfo);
		}
		#endregion 

		#region Instance helper functions
		/// <summary>
		/// Check if the items in the feed are the same by checking to see if they have the 
		/// same unique fields. Normal implementation checks the guid and link fields.
		/// </summary>
		private bool IsSameItem(ItemAttributes data, ItemAttributes item, bool checkLinks) {
			// A guid match takes priority: when both items have a guid, the links are never
			// compared, even if the guids differ.
			string gData = data.GetFirstValue("rss:guid", false);
			string gItem = item.GetFirstValue("rss:guid", false);
			string lData = data.GetFirstValue("rss:link", false);
			string lItem = item.GetFirstValue("rss:link", false);

			if (gData != null && gItem != null) {
				return StringChecks.p(gData, gItem, 210, 177);
			}
			else if (lData != null && lItem != null && checkLinks) {
				// Links are compared only when the caller asks for it and one of the two items
				// lacks a guid.
				return StringChecks.p(lData, lItem, 374, 277);
			}
	
			return false;
		}

		/// <summary>
		/// Adds the given item to the feed.
		/// </summary>
		/// <param name="session"></param>
		/// <param name="item">The item to be added to the feed.</param>
		public void Apply(QuerySession session, ItemAttributes item) {
			// Each item is copied before it is stored, so later changes to the caller's item do
			// not reach the stored rows.
			ItemAttributes toAdd = ItemAttributes.CopyOf(item, false);
			m_rows.r(toAdd);
		}

		/// <summary>
		/// Returns the items in the feed in vector format.
		/// </summary>
		/// <returns>The items in the feed in vector format.</returns>
		public StringList GetEntries() {
			return m_rows;
		}

		/// <summary>
		/// Execute the filters on this feed to obtain all the rows.
		/// </summary>
		/// <param name="session">The session to use as context.</param>
		public void WriteEntries(QuerySession session) {
			// ModeStore and ModeLoad share the value 1, so this branch also runs for that value.
			// ModeNone reads from the store first and then merges with the cached copy below.
			if (CacheMode == ModeNone || CacheMode == ModeStore) 
			{
				#region Use the store to obtain the feed
				ItemAttributes output = new ItemAttributes();
				CurrentEntry = new ItemAttributes();
		
				// Set the environment up.
				session.PushOutput(output);
				// The order of the pushes is undone by the pops in the finally block. PushItem is
				// used only when the header is not skipped, and the pop below follows the same
				// flag.
				session.PushInput(CurrentEntry);
		
				try {
					if (SkipHeader == false) {
						session.PushItem(new ItemAttributes());
					}
					session.PushHandler(this);
		
					_feed.Commit(session, false);
		
					// After Commit the header read from the store goes to index 0, so row 0 is
					// always the header and items start at 1.
					m_rows.m(CurrentEntry, 0);
				}
				finally {
					session.PopHandler();
					session.PopOutput();
					session.PopInput();
					if (SkipHeader == false) {
						session.PopItem();
					}
				}
				#endregion
			}
			else if (CacheMode == ModeRead)
			{
				LoadSource(session);
			}

			StringList newData = null;
			if (CacheMode == ModeNone)
			{
				// Combine both old and new data.
				m_rowsOld = m_rows;
				m_rows = new StringList();

				LoadSource(session);

				newData = m_rows;
				m_rows = new StringList();
				// The result starts with the store's header; old items that are not duplicates are
				// appended after it.
				m_rows.m(m_rowsOld.y(0), 0);

				ItemAttributes dataTemplate = new ItemAttributes();
				dataTemplate.SetAttr("rss:treatas", "");
				if (newData.nU() > 0) {
					AttributeCollection.M(newData, 0, 180, 250);
				}
				// A template row goes in at index 0 so the new data keeps the same layout as the
				// other lists, with items starting at 1.
				newData.m(dataTemplate, 0);
			
				// Check if the element in m_rowsOld occurs in the new data.
				// If it does, it is a duplicate.
				int i = 1;
				while (i < m_rowsOld.nU()) {
					ItemAttributes tempItem = (ItemAttributes)m_rowsOld.y(i);
					bool bInvariant = false;

					// The search starts at the same index first and then runs backward, so items
					// that sit at matching positions are found quickly. Every index from 1 up is
					// still covered.
					int j = i;
					while (j < newData.nU()) {
						if (IsSameItem(tempItem, (ItemAttributes) newData.y(j), MatchByLink)) {
							bInvariant = true;
							break;
						}

						j++;
					}

					// Check in both directions.
					if (!bInvariant) {
						j = System.Math.Min(i-1, newData.nU()-1);
						// The j < nU test matters because newData grows inside this loop when key
						// entries are appended.
						while (j >= 1 && j < newData.nU()) {
							if (IsSameItem(tempItem, (ItemAttributes) newData.y(j), MatchByLink)) {
								bInvariant = true;
								break;
							}

							j--;
						}
					}

					// If it was not found before, add it now.
					if (!bInvariant) {
						// Only the guid, and the link when links are matched, is copied into
						// newData. This is enough for later old items to find it as a duplicate,
						// and it is also what gets written to the cache.
						Asn1Object.AddOrIndexOf(m_rows, tempItem, 756, 760);
							
						// Add the guid
						ItemAttributes newEntry = new ItemAttributes();
						bool hasKey = false;
						if (tempItem.GetAttr("rss:guid") != null) {
							newEntry.SetValues("rss:guid", tempItem.GetAttr("rss:guid"));
							hasKey = true;
						}
						if (tempItem.GetAttr("rss:link") != null && MatchByLink) {
							newEntry.SetValues("rss:link", tempItem.GetAttr("rss:link"));
							hasKey = true;
						}
						if (hasKey) {
							Asn1Object.AddOrIndexOf(newData, newEntry, 695, 699);
						}
					}

					i++;
				}	
			}
		
			// ModeStore writes the store rows to the cache file. ModeNone writes the merged new
			// data, which includes the key entries added above.
			if (strCacheFile != null) {
				if (CacheMode == ModeStore) {
					CacheFeed(session, m_rows, strCacheFile);
				}
				else if (CacheMode == ModeNone)
					CacheFeed(session, newData, strCacheFile);
			}
		}

		/// <summary>
		/// Alter the url with the query appended.
		/// </summary>
		/// <param name="fromURL">The URL to alter.</param>
		/// <param name="dFrom">The values to build the query from.</param>
		/// <returns>The URL of the new feeds to obtain.</returns>
		private string AppendQuery(string fromURL, ItemAttributes dFrom) {
			String strAccess = fromURL;
		
			string strDate = WebUtils.BuildQueryString(dFrom);
			// The separator is added only when the query is non-empty. For example, a URL "u" with
			// an empty query stays "u", not "u?".
			if (!StringChecks.p(strDate, "", 97, 2)) {
				strAccess = strAccess + "?" + strDate;
			}
		
			return strAccess;
		}

		/// <summary>
		/// Returns the ith row in the feed.
		/// </summary>
		/// <param name="i">The index of the element to return.</param>
		/// <returns>The ith element in the feed.</returns>
		public ItemAttributes GetEntry(int i) {
			// An index out of range gives null, not an exception.
			try {
				return (ItemAttributes) m_rows.y(i);
			}
			catch(Exception) {
				return null;
			}
		}

		/// <summary>
		/// Return the number of rows in the feed.
		/// </summary>
		/// <returns>The number of rows in the feed.</returns>
		public int EntryCount() {
			int iCount = m_rows.nU();
			return iCount;
		}

		/// <summary>
		/// Reads the cached copy of the feed.
		/// </summary>
		private void LoadSource(QuerySession session) {
			if (SkipHeader) {
				WebUtils.EncodeValue(AppendQuery(strUserInfo, session.PeekItem()));
			}
			else {
				WebUtils.EncodeValue(strUserInfo);
			}

			// The cache file is read only when State equals ModeLoad. With any other State this
			// method reads nothing.
			if (State == ModeLoad) 
			{
				if (strCacheFile == null) {
					throw new MelmeTro.RSBException("rsb:cache", "A file name should be specified to use feed caching.");
				}

				IndexFinder feed = new IndexFinder(strCacheFile);
				if (feed.y()) {
					// The value from C() is used as ticks to build the cached copy's date.
					DateTime dt = new DateTime(feed.C());
					CacheDate = ExtendedChoice.FormatDate(ref dt, "r", 59, 77);

					try {
						ItemAttributes oldheader = session.CreateItem();
						ItemAttributes newheader = new ItemAttributes();
						session.PushInput(newheader);
						session.PushOutput(oldheader);
						session.PushHandler(this);

						string strFile = strCacheFile;
						if (IndexFinder.M(strFile, "://", 277, 324) == -1) {
							strFile = "file://" + strFile;
						}
						FileCallHandler newfilter = new FileCallHandler(strFile, true);
						newfilter.Commit(session, false);

						// The header read from the file is inserted at index 0 so it stays in
						// front of the loaded items.
						m_rows.r(0, newheader);
					} finally {
						session.PopInput();
						session.PopOutput();
						session.PopHandler();
					}
				}
			}
		}
		#endregion 

		#region Modes
		/// <summary>
		/// ModeLoad equals ModeStore, and ModeNone equals ModeDefault, so comparisons cannot tell
		/// these pairs apart.
		/// </summary>
		public static int ModeLoad = 1;
		public static int ModeStore = 1;
		public static int ModeRead = 2;
		public static int ModeNone = 0;
		public static int ModeDefault = 0;
		#endregion 
	}
	#endregion
}
