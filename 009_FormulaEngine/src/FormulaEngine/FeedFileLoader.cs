/*
 * Loads feed descriptions from the script files of one directory. The constructor fixes the
 * directory and the list of file names in it. LoadFeeds parses each file in turn. For every file
 * whose root is a ConnectorElement it builds a FeedResult: Info holds the connector's metadata,
 * the file name and the full path, and Entries holds the connector's scripts. A file that throws
 * while loading is reported to the optional logger and skipped, so the result can be shorter than
 * the file list.
 */
using MelmeTro;
using System;
using System.Windows.Forms;

namespace FormulaEngine
{
	internal sealed class FeedFileLoader
	{
		private ErrorLogger logger = null;

		private string directory = null;

		private ObjectList3 files = new ObjectList3();

		public FeedFileLoader(string path)
		{
			this.directory = path;
			// File names come from RequestHelpers.FilterKeysNotMatching with the "*.rsb" pattern,
			// and they are joined to the directory only when LoadFeeds reads them.
			this.files = RequestHelpers.FilterKeysNotMatching(path, "*.rsb");
		}
		/// <summary>
		/// Without this overload the logger stays null, so load failures are dropped without any
		/// record.
		/// </summary>
		public FeedFileLoader(string path, ErrorLogger logger) : this(path)
		{
			this.logger = logger;
		}
		public ObjectList3 LoadFeeds()
		{
			ObjectList3 results = new ObjectList3();
			for (int j = 0; j < this.files.CountItems(); j++)
			{
				try
				{
					FeedResult feed = new FeedResult();
					string path = RequestHelpers.CombinePath(this.directory, (string)this.files.GetObject(j));
					FileEntry2 entry = new FileEntry2(path);
					ScriptParser parser = new ScriptParser(path);
					parser.WrapInScript = false;
					parser.ParseFile();
					if (parser.Script is ConnectorElement)
					{
						ConnectorElement connector = (ConnectorElement)parser.Script;
						for (ArrayListCursor cursor = connector.Metadata.KeyList(); cursor.IsAtEnd(); )
						{
							// Keys are lowercased, so "Title" and "TITLE" both match. "title"
							// needs an exact match while the other keys match by prefix, e.g. both
							// "description" and "desc" set Footer. Keys that match nothing are
							// ignored.
							string text = ((string)cursor.NextItem()).ToLower();
							string value = (string)connector.Metadata.Lookup(text);
							if (text.Equals("title"))
							{
								feed.Info.Source = value;
							}
							else
							{
								if (text.StartsWith("desc"))
								{
									feed.Info.Footer = value;
								}
								else
								{
									if (text.StartsWith("ver"))
									{
										feed.Info.Key = value;
									}
									else
									{
										if (text.StartsWith("prod"))
										{
											feed.Info.Template = value;
										}
										else
										{
											if (text.StartsWith("conf"))
											{
												feed.Info.Body = value;
											}
											else
											{
												if (text.StartsWith("comp"))
												{
													feed.Info.Title = value;
												}
												else
												{
													if (text.StartsWith("copy"))
													{
														feed.Info.Header = value;
													}
													else
													{
														if (text.StartsWith("keyword"))
														{
															feed.Info.Prefix = value;
														}
														else
														{
															if (text.StartsWith("url"))
															{
																feed.Info.Target = value;
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
						feed.Info.Suffix = entry.GetFileName();
						feed.Info.Separator = path;
						// Before it is stored, each script's operation is renamed to that script's
						// AllowedHost, and scripts are added in parser order.
						for (int k = 0; k < parser.Script.Scripts.CountItems(); k++)
						{
							ScriptElement script = (ScriptElement)parser.Script.Scripts.GetObject(k);
							script.GetOperation().OperationName = script.AllowedHost;
							feed.Entries.Add(script);
						}
						results.Add(feed);
					}
				}
				catch (System.Exception ex)
				{
					// Any exception from one file, whether in parsing or in reading metadata, is
					// caught so the remaining files still load.
					if (this.logger != null)
					{
						this.logger.LogException("script_connector_failed_to_load", ex);
					}
				}
			}
			ObjectList3 result = results;
			return result;
		}
	}
}
