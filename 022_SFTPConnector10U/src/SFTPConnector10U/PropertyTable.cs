/*
 * Extends Hashtable with named get, replace, remove, size and key-enumeration methods, and a Clone
 * that builds a new PropertyTable entry by entry.
 */
using System;
using System.Collections;

namespace SFTPConnector10U
{
	public class PropertyTable : System.Collections.Hashtable
	{
		public PropertyTable()
		{
		}
		public object GetValue(object key)
		{
			// Hashtable's indexer returns null for a missing key, so a null result can mean absent
			// or a stored null. A null key throws ArgumentNullException.
			object value = base[key];
			
			return value;
		}
		public object ReplaceValue(object key, object value)
		{
			// The old value is read before it is overwritten, so the caller gets the replaced
			// value, or null when the key was new.
			object previous = base[key];
			
			base[key] = value;
			
			return previous;
		}
		public object RemoveValue(object key)
		{
			object previous = base[key];
			
			base.Remove(key);
			
			return previous;
		}
		public int GetSize()
		{
			int size = base.Count;
			
			return size;
		}
		public ItemEnumerator GetKeyEnumerator()
		{
			// Keys are copied into a new ArrayList, so later changes to the table don't affect an
			// enumeration already under way.
			object enumerator = new ItemEnumerator(new System.Collections.ArrayList(base.Keys));
			
			return enumerator as ItemEnumerator;
		}
		public override object Clone()
		{
			PropertyTable copy = new PropertyTable();
			
			System.Collections.IDictionaryEnumerator entries = HuffmanNode.GetEntryEnumerator<System.Collections.Hashtable>(this, 7, '0') as System.Collections.IDictionaryEnumerator;
			
			// Keys and values are copied as references, which gives a shallow copy.
			while (entries.MoveNext())
			{
				QuadeRix.SolviTiaion3.PutEntry<System.Collections.Hashtable, object, object>(copy, entries.Key, entries.Value, 960, '\u03B5');
			}
			
			return copy;
		}
		internal static System.IntPtr ToIntPtr(int value, int tag, short mark)
		{
			System.IntPtr pointer = (System.IntPtr)value;
			
			return pointer;
		}
		internal static void DeleteDirectory<T>(T path, bool recursive, int tag, short mark) where T : class
		{
			// With recursive false, a non-empty directory makes Directory.Delete throw
			// IOException.
			System.IO.Directory.Delete((string)(object)path, recursive);
		}
	}
}
