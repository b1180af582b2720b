/*
 * Loads every .rsb script in a directory into ParsedFeed objects. The constructor lists the
 * matching file names once. LoadFeeds then parses each file, copies the root attributes to channel
 * fields by key prefix and adds each child node as an item. A file is skipped when its root is not
 * a ScriptElement or when loading it throws.
 */
using System;
namespace App.Operations
{
	internal sealed class ScriptFeedLoader
	{
		private TraceLogger logger = null;
		private string directory = null;
		private ObjectList fileNames = new ObjectList();
		public ScriptFeedLoader(string directory)
		{
			this.directory = directory;
			// The file list is fixed at construction, so files added later are not seen by
			// LoadFeeds.
			fileNames = WebHelpers.SelectMatchingNames(directory, "*.rsb");
		}
		public ScriptFeedLoader(string directory, TraceLogger logger) : this(directory)
		{
			this.logger = logger;
		}
		public ObjectList LoadFeeds()
		{
			ObjectList feeds = new ObjectList();
			for (int i = 0; i < fileNames.ItemCount(); i++)
			{
				try
				{
					ParsedFeed feed = new ParsedFeed();
					string path = WebHelpers.ResolveRelativePath(directory, (string)fileNames.GetAt(i));
					FileEntry file = new FileEntry(path);
					SourceParser parser = new SourceParser(path);
					parser.ResolveIncludes = false;
					parser.Parse();
					if (parser.Root is ScriptElement)
					{
						ScriptElement script = (ScriptElement)parser.Root;
						ObjectEnumerator enumerator = script.Attributes.GetKeyEnumerator();
						while (enumerator.HasNext())
						{
							string rawKey = (string)enumerator.Next();
							string key = rawKey.ToLower();
							// The original key is used for the lookup, so the value is found
							// whatever the case of the attribute key.
							string value = (string)script.Attributes.Get(rawKey);
							if (key.Equals("title"))
							{
								feed.Channel.Title = value;
							}
							else
							{
								if (key.StartsWith("desc"))
								{
									feed.Channel.Description = value;
								}
								else
								{
									if (key.StartsWith("ver"))
									{
										feed.Channel.Version = value;
									}
									else
									{
										if (key.StartsWith("prod"))
										{
											feed.Channel.Product = value;
										}
										else
										{
											if (key.StartsWith("conf"))
											{
												feed.Channel.Config = value;
											}
											else
											{
												if (key.StartsWith("comp"))
												{
													feed.Channel.Company = value;
												}
												else
												{
													if (key.StartsWith("copy"))
													{
														feed.Channel.Copyright = value;
													}
													else
													{
														if (key.StartsWith("keyword"))
														{
															feed.Channel.Keywords = value;
														}
														else
														{
															if (key.StartsWith("url"))
															{
																feed.Channel.Url = value;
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
						feed.Channel.Name = file.GetName();
						feed.Channel.Path = path;
						for (int j = 0; j < parser.Root.Children.ItemCount(); j++)
						{
							ScriptNode node = (ScriptNode)parser.Root.Children.GetAt(j);
							// Each node's service gets the node's name as its operation name
							// before the node is stored.
							node.GetService().OperationName = node.Name;
							feed.Items.Add(node);
						}
						feeds.Add(feed);
					}
				}
				catch (System.Exception ex)
				{
					// A failing file is logged when a logger was given and then skipped, so one
					// bad script does not stop the rest.
					if (this.logger != null)
					{
						this.logger.LogError("script_connector_failed_to_load", ex);
					}
				}
			}
			return feeds;
		}
	}
}
