/*
 * Replays a saved feed whose URL is basePath plus pathSuffix. A "mem/" marker reads the item list
 * from the context's store, and a "disk/" marker reads it from a feed file. The first item is
 * merged into the feed header, and each remaining item is merged into the shared current item and
 * passed to the context one at a time.
 */
using System;
using MelmeTro;

// This provides access to saved feeds.
namespace App.Operations
{
	internal sealed class SavedFeedSource : IFeedSource
	{
		// Data Members.
		private string url;
		private string pathSuffix = "";
		private string basePath = "";

		// Constructor.
		public SavedFeedSource(string basePath)
		{
			this.basePath = basePath;
		}

		public void SetPathSuffix(string pathSuffix) {
			this.pathSuffix = pathSuffix;
		}

		public void Resolve(RequestContext context, bool option) 
		{
			this.url = this.basePath + this.pathSuffix;
			FeedFile file = null;
			ObjectList items = null;

			string path = "";
			int mode = 0;
			// The "mem/" marker is checked first, so a URL containing both markers is read from
			// memory.
			if (url.IndexOf(global::Constants.E + "mem/") != -1) {
				items = (ObjectList) context.asm.sj(this.url);
			} else if (url.IndexOf(global::Constants.E + "disk/") != -1) {
				path = StringHelper.sI(this.url, (global::Constants.E + "disk/").Length);
				mode = FeedFile.g;
				file = new FeedFile(context.atb.ng(), WebHelpers.UrlDecodeIfPresent(path));
				file.L = mode;
				file.j = FeedFile.n;
				file.sL(context);
				items = file.sF();
			} else {
				throw new MelmeTro.RSBException("rsb:saved_feed", "The URL specified '" + url + "', is not a valid MelmeTro saved feed URL.");
			}

			if (items != null) {
				if (items.ItemCount() > 0) {
					InfoElement header = context.nL();
					InfoElement current = context.nj();
					// Item 0 is always treated as the header, so entries start at index 1.
					header.sE((InfoElement)items.ItemAt(0), true);

					for (int i = 1; i < items.ItemCount(); i++) {
						InfoElement entry = (InfoElement)items.ItemAt(i);
						// The same current object is used for every entry; sg("*") is called on it
						// before each merge.
						current.sg("*");
						current.sE(entry, true);
						context.sF(current);
					}
				}
			} else {
				// A null list means the feed was not found and throws; an empty list adds nothing.
				throw new MelmeTro.RSBException("rsb:saved_feed", "The feed '" + url + "' is not one of the saved feeds.");
			}
		}


		/// <summary>
		/// Always throws, because saved feeds carry no operation info.
		/// </summary>
		public OperationService GetInfo(RequestContext context)
		{
			throw new MelmeTro.RSBException("info_not_available", "Info is not available for cached calls.");
		}
	}
}
