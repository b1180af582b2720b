/*
 * Copies OData request details into the session's input item: the source and target paths, the
 * Atom post body and link from the current request channel, and each $-prefixed parameter under an
 * odata: key. It returns null rather than an item.
 */
using System;

namespace shared30l
{
	internal sealed class ODataQueryWriter : IResolver
	{
		public ItemAttributes ResolveItem(QuerySession session, IAttributeSet parameters)
		{
			String path = parameters.GetSource();
			String query = parameters.GetTarget();
			ItemAttributes input = session.PeekInput();
			input.SetAttr("odata:path", path);
			input.SetAttr("odata:query", query);
			IFeedNode context = RequestContextFactory.CreateRequestContext();
			if (context != null && context.GetChannel() != null)
			{
				String contentType = context.GetChannel().nc("Content-Type");
				try
				{
					if (contentType != null && contentType.Equals("application/atom+xml"))
					{
						String postData = context.GetChannel().nc();
						input.SetValue("odata:postdata", postData);
						input.SetValue("atom:postdata", postData);
					}
					input.SetValue("odata:link", context.GetChannel().nx());
				}
				catch (System.IO.IOException)
				{
				}
			}
			// Example: parameter $top with values 5 and 10 sets odata:top to 5 and odata:top# to
			// 10, and with no values the key gets an empty string. Names without a leading $ are
			// skipped.
			String[] names = parameters.GetPairs();
			for (int i = 0; i < names.Length; i++)
			{
				String name = names[i];
				if (name == null || name[0] != '$')
				{
					continue;
				}
				String[] values = parameters.GetPairs(name);
				String key = "odata:" + name.Substring(1);
				if (values.Length == 0)
				{
					input.SetAttr(key, "");
				}
				else
				{
					for (int j = 0; j < values.Length; j++)
					{
						try
						{
							if (j == 0)
							{
								input.SetAttr(key, values[j]);
							}
							else
							{
								input.SetAttr(key + "#", values[j]);
							}
						}
						catch (Exception)
						{
						}
					}
				}
			}
			ItemAttributes result = null;
			return result;
		}
	}
	
}
