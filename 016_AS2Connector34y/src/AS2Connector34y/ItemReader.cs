/*
 * Reads items from an ArrayList one at a time by advancing an index. HasNext reports whether
 * ReadNext can return another item, and ReadNext throws EndOfSequenceException past the end or
 * when no list was given. PatternScanner subclasses it and uses Limit, Source and IsGreedy.
 */
using System;
using System.Collections;
using System.Globalization;

namespace AS2Connector34y
{
	public class ItemReader
	{
		private Int32 position;
		private ArrayList items;

		internal ItemReader()
		{
			position = 0;
			items = null;
		}

		internal ItemReader(ArrayList list)
		{
			position = 0;
			items = list;
		}

		public virtual Object ReadNext()
		{
			Object item;
			Boolean available = items != null && !(position >= items.Count);

			if (!available)
			{
                throw new EndOfSequenceException();
			}

			item = items[position++];

			return item;
		}

		public virtual Boolean HasNext()
		{
			Boolean result;
			Boolean exhausted = items == null || !(position < items.Count);

			if (!exhausted)
			{
				result = true;
			}
			else
			{
				result = false;
			}

			return result;
		}

		internal Int32 Limit;
		internal String Source;
		internal Boolean IsGreedy;

		/// <summary>
		/// Parses text with DateTime.Parse only when key1 XOR key2 equals 74; any other key pair
		/// yields default(DateTime), and the loop body runs once.
		/// </summary>
		internal static DateTime ParseDate<TText, TProvider>(TText text, TProvider provider, DateTimeStyles styles, short key1, short key2) where TText : class where TProvider : IFormatProvider
		{
			DateTime parsed = new DateTime();

			for (Int32 pass = 0; pass < 1; pass++)
			{
				switch ((key1 ^ key2) - 74 ^ pass)
				{
					case 0:
						parsed = DateTime.Parse((string)(object) text, provider, styles);
						break;
					default:
						parsed = new DateTime();
						break;
				}
			}

			return parsed;
		}
	}
}
