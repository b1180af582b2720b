/*
 * Exposes a bus context as a named feed. Reading "_context" gives a fixed marker, and reading any
 * other name joins the sorted attributes of the item the context finds under that name. Writing
 * accepts only the output-format setting. Clone makes a copy over the same context whose
 * NameFilter narrows the item names GetEmptyList reports.
 */
using System;
using System.CodeDom;
using System.Collections;
using MelmeTro;
namespace EltaFen
{
	/// <summary>
	/// rsb:context
	/// </summary>
	internal sealed class ContextSettingHandler : AttributeAccessor
	{
		public const string ContextKey = "_context";
		public string NameFilter;

		public override void SetAttr(string name, string value)
		{
			// Names must contain "settings:". The text after that prefix's length is compared
			// without case, so "settings:OutputFormat" is stored and any other setting throws.
			if (name.IndexOf("settings:") == -1)
			{
				throw new RSBException("rsb:context", "You can only change the settings using the context object.");
			}
			else
			{
				String sName = name.Substring("settings:".Length);
				if (String.Compare(sName, "outputformat", true) == 0)
				{
					this.L.k.Options.E = value;
				}
				else
				{
					throw new RSBException("rsb:context", "Invalid setting " + name);
				}
			}
		}


		public ContextSettingHandler(BusContext vm)
		{
			this.L = new AssemblyCompanyReader.x(); NameFilter = "*";
			L.k = null; L.k = vm;
			DynamicTempName = ContextKey;
		}

		/// <summary>
		/// The copy shares this context, the requested name becomes its filter, and bCaseSensitive
		/// is not used.
		/// </summary>
		public override FeedData Clone(string name, bool bCaseSensitive)
		{
			ContextSettingHandler c = new ContextSettingHandler(this.L.k);
			c.NameFilter = name;
			return c;
		}

		public override string GetAttr(string name, bool bCaseSensitive)
		{
			// The match is case-sensitive; a name the context cannot find yields an empty string.
			if (String.Compare(name, ContextKey, false) == 0)
			{
				return "CONTEXT";

			}
			else
			{
				String ret = "";
				FeedData pr = L.k.TryFindItem(name) as FeedData;
				if (pr != null)
				{
					ObjectList keys = pr.a("*") as ObjectList;
					keys.Sort();
					for (int i = 0; i < keys.t(); i++)
					{
						if (i > 0)
						{
							ret += ",";
						}
						String item;

						item = keys.G(i).ToString();
						int iCnt = pr.E(item);
						// A key whose returned number is at most one gives key=value, and a larger
						// number gives key#n=value for n from 1. With keys sorted, b (values p, q)
						// and a (value x) give "a=x,b#1=p,b#2=q", and null values become empty.
						if (iCnt <= 1)
						{
							String val = pr.o(item);
							if (val == null)
							{
								val = "";
							}
							ret += item + "=" + val;
						}
						else
						{
							for (int ii = 1; ii <= iCnt; ii++)
							{
								if (ii > 1)
								{
									ret += ",";
								}
								String val = pr.E(item, ii);
								if (val == null)
								{
									val = "";
								}
								ret += item + "#" + ii + "=" + val;
							}
						}
					}
				}
				return ret;
			}
		}

		public override ObjectList GetEmptyList(string name, bool bCaseSensitive)
		{
			if (name == null)
			{
				name = "*";
			}
			
			ArrayList list = new ObjectList();
			IEnumerator items = L.k.GetItems().GetEnumerator();
			
			while (items.MoveNext())
			{
				String nextElement = items.Current as String;
				// An item is kept only if it matches both the requested pattern (null meaning "*")
				// and the filter set by Clone.
				if (WildcardMatcher2.MatchCore(nextElement, name) &&
					WildcardMatcher2.MatchCore(nextElement, NameFilter))
				{
					list.Add(nextElement);
				}
			}

			list.Sort();
			return list as ObjectList;
		}

		internal sealed class HandlerState
		{
			internal string Key;
			internal Logger Connection;
			internal ITypeSource Template;

			internal HandlerState()
			{
			}
		}
	}
}
