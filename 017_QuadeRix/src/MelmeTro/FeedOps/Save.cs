/*
 * Calls one feed and writes its items to a file through a feed writer, then reports the file name,
 * item count and file size. Exec opens the output stream and starts the writer. It then hands
 * itself to the feed call as the callback, so FireItem receives each item and adds it to the
 * writer while maxItems allows. Exec and FireItem share itemCount, maxItems, writer and
 * scriptContext. Exec sets writer and stream back to null once they are finished, so the finally
 * block only ends or closes what a failure left open before it restores the proxy settings.
 */
using System;
using System.IO;
using MelmeTro;
namespace MelmeTro.FeedOps
{
	/// <summary> The Save class implements RSBOperation. It calls a feed
	/// and writes its items to a file.
	/// </summary>
	public class Save : RSBOperation,RSBCallback
	{
		/// <summary>
		/// Counts every item FireItem receives, including those past the limit, so the items output
		/// can be compared against maxItems.
		/// </summary>
		private int itemCount = 0;
		
		/// <summary>
		/// A value of -1 means no limit; Exec resets it before parsing the maxitems input.
		/// </summary>
		private long maxItems = - 1;
		
		/// <summary>
		/// Non-null only between writer setup and a successful WriteEnd; the finally block relies
		/// on this to end a writer that a failure left open.
		/// </summary>
		private QuadeRix.RssFeedWriter writer = null;
		
		/// <summary>
		/// Set in Exec and passed to every writer call, including the calls FireItem makes during
		/// the feed call.
		/// </summary>
		private QuadeRix.ScriptContext scriptContext = null;
		
		/// <summary> Return operation info.  This method returns information about
		/// the RSB operation.  </summary>
		public System.String Info()
		{
			// The maxitems input defaults to -1, which Exec treats as no limit.
			return "<rsb:info desc=\'Saves a feed to a file.\'><ns prefix=\'feed\' name=\'http://www.melmetro.com/ns?BeldeVio/v2/\'/><input name=user desc=\'The user requesting authentication.\'/><input name=password desc=\'The password to use for authentication.\'/><input name=auth desc=\'The authentication scheme to use.\' values=\'BASIC,DIGEST,NTLM\'/><input name=authtoken desc=\'The authentication token to use for authentication.\'/><input name=http_headers desc=\'Other headers to be used with an HTTP request. Separate multiple headers with CRLF.\'/><input name=proxy_user desc=\'The proxy user requesting authentication.\'/><input name=proxy_password desc=\'The proxy password to use for authentication.\'/><input name=proxy_server desc=\'The proxy server to use.\'/><input name=proxy_port desc=\'The proxy port to use.\'/><input name=proxy_auto desc=\'If the proxy settings should automatically be detected from the system.\' values=\'TRUE,FALSE\'/><input name=proxy_authscheme desc=\'The authscheme to be used to authenticate with the proxy.\' values=\'BASIC,DIGEST,NTLM\'/><input name=proxy_ssl desc=\'If SSL should be used while connecting to the proxy.\' values=\'AUTO,ALWAYS,NEVER,TUNNEL\'/><input name=proxy_type desc=\'The type of firewall or proxy.\' values=\'HTTP,TUNNEL,SOCKS4,SOCKS5\' defaul=\'HTTP\'/><input name=\'nolocal\' desc=\'Prevent access to local feeds, operations, and files.\' def=\'false\' values=\'true, false\'/><input name=feed desc=\'The url of the feed to save.\' required=true/><input name=file desc=\'The file that the feed will be saved to.\' required=\'true\'/><input name=maxitems desc=\'Maximum number of items to save to the file.\' default=\'-1\'/><output name=file desc=\'The name of the file that the feed was saved to.\'/><output name=items desc=\'The number of items saved in the file.\'/><output name=size desc=\'The size of the file.\'/></rsb:info>";
		}
		
		/// <summary> Execute the operation. This method is used to execute the
		/// code for the operation.
		/// </summary>
		/// <param name="context">the RSB context used by the operation.
		/// </param>
		public void  Exec(RSBContext context)
		{
			System.Object stream = null;
			// The operation refuses to run when IsDisabled reports true.
			System.Boolean r = !QuadeRix.RsbUtilities.IsDisabled();
			if (!r)
			{
				throw new RSBException("", "Oops! This operation doesn\'t work in GAE platform.");
			}
			System.Object file = context.GetInput("file");
			System.Object proxyState = null;
			// The context must be an OperationContext; the cast throws otherwise.
			scriptContext = ((QuadeRix.OperationContext) context).GetServerContext();
			try
			{
				try
				{
					System.Object feeds = new System.String[1];
					((System.String[]) feeds)[0] = context.GetInput("feed");
					// When nolocal matches "true", the feed list goes through ValidateRemoteFeeds
					// before any file is opened.
					r = !QuadeRix.TextHelper2.Matches<System.String, System.String>("true", context.GetInput("nolocal"), 377, 334);
					if (!r)
					{
						QuadeRix.FeedRequestHelpers.ValidateRemoteFeeds((System.String[]) feeds);
					}
					maxItems = - 1;
					try
					{
						// A missing or unparsable maxitems falls back to -1 through the catch, so
						// a bad value means no limit rather than a failure.
						maxItems = MelmeTro.help.mft.pg_x12intro_rst.ParseAsLong<System.String>(context.GetInput("maxitems"), '2', 26);
					}
					catch (System.Exception)
					{
						maxItems = - 1;
					}
					System.Object service = (RSBFileService) scriptContext.CreateService("file.service");
					// The output file is opened before the feed is called, so a file that cannot
					// be opened fails the operation without fetching the feed.
					stream = (QuadeRix.InputStream) ((RSBFileService) service).OpenWrite((System.String) file, "wf", true);
					QuadeRix.FeedRequestHelpers.ApplyFeedAuth(context);
					// Kept so the finally block can restore the proxy settings; it stays null if a
					// failure comes before this line.
					proxyState = QuadeRix.FeedRequestHelpers.GetProxySettings(context);
					writer = new QuadeRix.RssFeedWriter();
					writer.Output = (QuadeRix.InputStream) stream;
					writer.ReadExNonRssFlag(scriptContext);
					((QuadeRix.OperationContext) context).Call(context.GetInput("feed"), context.CreateItem(), this);
					context.GetOutputItem().ClearAttrs("rsb");
					writer.WriteEnd(scriptContext);
					// Cleared right after WriteEnd so the finally block does not end the writer a
					// second time.
					writer = null;
					((QuadeRix.InputStream) stream).CloseStream();
					// Cleared for the same reason: the finally block only closes a stream that is
					// still open.
					stream = null;
					// Built only after the stream is closed, and its R value becomes the size
					// output.
					System.Object fileInfo = new QuadeRix.FileInfoWrapper((System.String) file);
					context.SetOutput("file", (System.String) file);
					// With a limit set, the smaller of itemCount and maxItems is reported: with
					// maxitems 10 and a feed of 25 items, FireItem counts 25 but writes 10, and
					// items is 10.
					context.SetOutput("items", MelmeTro.BeldeVio.Profile.ToStringOf<System.Object, System.Object>("", (System.Object) ((maxItems != - 1 && itemCount > maxItems)?maxItems:itemCount), 76, 65));
					context.SetOutput("size", MelmeTro.BeldeVio.Profile.ToStringOf<System.Object, System.Object>("", (System.Object) ((QuadeRix.FileInfoWrapper) fileInfo).R, 916, 921));
					context.PushItem(MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<System.String, System.String, System.String, System.String>("Feed ", context.GetInput("feed"), " saved to file ", (System.String) file, 'Š', 324), (System.String) null);
				}
				catch (System.IO.IOException ioError)
				{
					// I/O failures become an RSBException with the rsb:savefeed code and the file
					// name in the message.
					throw new RSBException("rsb:savefeed", MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<System.String, System.String, System.String, System.String>("Could not save the feed to the file \'", (System.String) file, "\' because of the following error.", QuadeRix.ProtocolException.GetMessage(ioError), 'F', 98));
				}
				catch (RSBException rsbError)
				{
					// Other RSB failures are rethrown with the same code, keeping only the
					// original message.
					throw new RSBException("rsb:savefeed", QuadeRix.ProtocolException.GetMessage(rsbError));
				}
			}
			finally
			{
				// The writer is still set here only when a failure came before the normal
				// WriteEnd.
				r = writer == null;
				if (!r)
				{
					writer.WriteEnd(scriptContext);
				}
				// stream is null after the normal close, or when a failure came before OpenWrite
				// returned.
				r = stream as QuadeRix.InputStream == null;
				if (!r)
				{
					try
					{
						((QuadeRix.InputStream) stream).CloseStream();
					}
					catch (System.IO.IOException closeError)
					{
						// A failure while closing is reported like a save failure, and it is
						// thrown before the proxy restore below runs.
						throw new RSBException("rsb:savefeed", "Could not save the feed to the file \'" + (System.String) file + "\' because of the following error." + QuadeRix.ProtocolException.GetMessage(closeError));
					}
				}
				// proxyState is null when a failure happened before GetProxySettings, and it is
				// passed on as is.
				QuadeRix.FeedRequestHelpers.RestoreProxySettings(context, proxyState as QuadeRix.RequestState);
			}
		}
		
		/// <summary> The interface used by the SDK to call back with events. </summary>
		public void  FireItem(RSBItem item)
		{
			// The count is raised before the limit test, so itemCount keeps growing past maxItems.
			itemCount++;
			// With maxItems 3, items 1 to 3 pass because 3 >= itemCount, and item 4 onward is
			// skipped; -1 lets every item through.
			if (maxItems == - 1 || maxItems >= itemCount)
			{
				// The callback item must be an ItemWrapper whose record is a ChannelInfo; the
				// writer receives the record, not the item.
				Object record = ((QuadeRix.ItemWrapper) item).GetRecord();
				writer.AddItem(scriptContext, (QuadeRix.ChannelInfo) record);
			}
		}
	}
}
