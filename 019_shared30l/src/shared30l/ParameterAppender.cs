/*
 * Clears the session's input item with the "*" pattern, copies every named parameter into it and
 * returns that item.
 */
using System;

namespace shared30l
{
	internal sealed class ParameterAppender : IResolver
	{
		public ItemAttributes ResolveItem(QuerySession session, IAttributeSet parameters)
		{
			ItemAttributes item = session.EnsureItem(QuerySession.InputKey);
			item.ClearAttr("*");
			String[] names = parameters.GetPairs();
			for (int i = 0; i < names.Length; i++)
			{
				String name = names[i];
				if (name == null)
				{
					continue;
				}
				String[] values = parameters.GetPairs(name);
				// A name with no values still gets an empty attribute; the first value goes under
				// the name, later ones under the name plus #.
				if (values.Length == 0)
				{
					item.SetAttr(name, "");
				}
				else
				{
					for (int j = 0; j < values.Length; j++)
					{
						try
						{
							if (j == 0)
							{
								item.SetAttr(name, values[j]);
							}
							else
							{
								item.SetAttr(name + "#", values[j]);
							}
						}
						catch (Exception)
						{
						}
					}
				}
			}
			ItemAttributes result = item;
			return result;
		}
	}
}
