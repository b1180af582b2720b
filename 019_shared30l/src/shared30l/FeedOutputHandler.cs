/*
 * Routes query result items either to a caller-supplied callback or to a response writer chosen
 * from the session's requested format. Apply, Finish and HandleError share one lazy start step.
 * When no callback is set, InitWriter picks the writer, and the first of these calls to reach a
 * writer invokes its Finish once, guarded by the started flag. Items can also be copied into a
 * NodeList when collecting is on. At the end, Finish reports any deferred format error through the
 * writer and then calls the writer's Start.
 */
using System;

namespace shared30l
{
	using MelmeTro;

	internal sealed class FeedOutputHandler: IApplier {
		/// <summary>
		/// When non-null, items go to this callback and InitWriter is never called, so writer stays
		/// null and started stays false.
		/// </summary>
		private MelmeTro.RSBCallback callback = null;
        private Boolean started = false;
		/// <summary>
		/// Set by InitWriter when a format name has no formatter, and reported later by Finish once
		/// the fallback writer exists.
		/// </summary>
		private MelmeTro.RSBException formatError = null;
		private IPhaseHandler writer = null;
		private NodeList items = null;
		private FeedInfo operation = null;

		public FeedOutputHandler(MelmeTro.RSBCallback callback)
		{
			this.callback = callback;
		}

		/// <summary>
		/// Passing false leaves any existing list in place; true replaces it with a fresh empty
		/// list and discards earlier items.
		/// </summary>
		public void SetCollecting(Boolean collect) {
			if (collect) {
				items = new NodeList();
			}
		}

		public NodeList GetItems() {
			return items;
		}

        public void Apply(QuerySession session, ItemAttributes item)
        {
			// With a callback there is no writer, so this block runs again on every item and
			// re-applies the _opname operation each time.
			if (started == false) {
				if (this.callback == null) {
					InitWriter(session);
				}

				ItemAttributes attrs = session.PeekInput();

				string opname = attrs.GetFirstValue("_opname", false);

				if (opname != null) {
					operation = (FeedInfo)session.settings.Links.nq(opname);
				}

				if (operation != null) {
					operation.ni(attrs);
				}

				if (writer != null) {
					started = true;
					writer.Finish(session);
				}
			}

			if (items != null) {
					// The collected entry wraps a new ItemAttributes filled by CopyFrom, while the
					// callback below wraps the passed item itself.
					ItemAttributes copy = new ItemAttributes();
					copy.CopyFrom(item, false);
					RssItemWrapper itm = new RssItemWrapper(copy);
					items.Add(itm);
			}

			if (this.callback != null) {
				RssItemWrapper itm = new RssItemWrapper(item);
					this.callback.FireItem(itm);
			}else if (writer != null) {
					writer.Apply(session, item);
			}
        }

		public void Finish(QuerySession session) {
			if (started == false) {
					if (this.callback == null) {
							InitWriter(session);
					}

					if (writer != null) {
							started = true;
							writer.Finish(session);
					}
			}

			// Sends the deferred format error through HandleError, which passes it to the writer's
			// Fail.
			if (formatError != null && writer != null) {
					this.HandleError(session, formatError);
			}

			if (writer != null) {
					this.writer.Start(session);
			}
		}
        
		private void InitWriter(QuerySession session) {
			// Runs only when no writer exists yet, the session has a default scope and the
			// settings are not published; otherwise writer can stay null and HandleError rethrows.
			if (writer == null && session.defaultScope != null && !session.settings.IsPublished) {
				String format = session.settings.Link;

				if (format != null && !format.Equals("")) {
					if (format.Equals("html")) {
						writer = new HtmlRenderer();
					}else if (format.Equals("json")) {
						writer = new JsonResponseWriter();
					}else if (format.Equals("atom")) {
						writer = new RssFeedWriter2();
					}else if (format.Equals("rss")) {
						writer = new RssFeedWriter();
					} else if (format.Equals("iqy")) {
						writer = new RawFormatter();
					} else if (format.Equals("infoxml")) {
						writer = new RawFormatter();
					} else if (format.Equals("console")) {
						writer = new ConsoleResponseWriter();
					} else if (format.Equals(ConfigKeys.DsMetadata)) {
						writer = new MetadataWriter();
					} else if (format.Equals("wsdl")) {
						writer = new RawFormatter();
					} else if (format.Equals("googlegadgetinfo")) {
						writer = new RawFormatter();
					} else if (format.Equals("csv") || format.Equals("tsv")) {
						writer = new CsvResponseWriter();
					} else if (format.Equals("soap")) {
						writer = new SoapFormatter();
					} else if (format.Equals(ConfigKeys.Odata)) {
						writer = new AtomFeedWriter();
					} else if (format.Equals(ConfigKeys.DsDefault)) {
						writer = new ServiceDocumentWriter();
					} else if (format.Equals(ConfigKeys.Phone)) {
						writer = new GadgetFormatter();
					} else if (format.Equals(ConfigKeys.PhoneInfo) || format.Equals(ConfigKeys.NullValue)) {
						writer = new RawFormatter();
					} else {
						// Any other format name is looked up as a named formatter, and a lookup
						// exception is treated the same as a null result.
						MelmeTro.GalveMexFormatter formatter = null;
						try {
							formatter = session.GetFeedFormatter(format);
						}catch (Exception) {
							// might not be able to find something, pick default
						}

						if (formatter != null) {
							writer = new FormattedFeedWriter(formatter);
						}else {
							// no suitable formatter found.
							formatError = new MelmeTro.RSBException("format", "Feed formatter " + format + " could not be found. Using rss to report error.");
						}
					}
				}

				// The fallback also covers a null or empty format and a failed lookup: a mobile
				// user agent gets GadgetFormatter, anything else gets RssFeedWriter, and Link is
				// rewritten to match.
				if (writer == null) {
					if (WebUtils.IsMobileAgent(session.PeekInput().GetAttr(ConfigKeys.DataUriPrefix + "useragent"))) {
						writer = new GadgetFormatter();
						session.settings.Link = ConfigKeys.Phone;
					} else {
						writer = new RssFeedWriter();
						session.settings.Link = "rss";
					}
				}

				WebUtils.SetContentType(session);
			}
		}

		public void HandleError(QuerySession session, MelmeTro.RSBException error) {
			if (started == false) {
				if (this.callback == null) {
						InitWriter(session);
				}

				if (writer != null) {
						started = true;
						writer.Finish(session);
				}
			}

			if (writer != null) {
					writer.Fail(session, error);
			}else {
					throw error;
			}
		}    
	}

}
