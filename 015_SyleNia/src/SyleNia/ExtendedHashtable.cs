/*
 * Extends Hashtable with accessors that return the previous value, key and value snapshots wrapped
 * in ListEnumerator, and a Clone that copies entries into a new ExtendedHashtable. A group of
 * static wrappers forward to string, marshalling and certificate-chain calls.
 */
using nsoftware.Sys.Internal.Public;
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace SyleNia
{
	internal class ExtendedHashtable : Hashtable
	{
		public ExtendedHashtable()
		{
		}
		public ExtendedHashtable(Hashtable source) : base(source)
		{
		}
		public ExtendedHashtable(int capacity) : base(capacity)
		{
		}
		public object GetValue(object key)
		{
			object result = base[key];
			return result;
		}
		/// <summary>
		/// Returns the value stored before the write, or null when the key was absent, because the
		/// Hashtable indexer yields null for missing keys.
		/// </summary>
		public object SetValue(object key, object value)
		{
			object result = base[key];
			base[key] = value;
			return result;
		}
		public object RemoveAndGet(object key)
		{
			// Read before removal so the caller gets the removed value, or null if there was none.
			object result = base[key];
			base.Remove(key);
			return result;
		}
		public int GetCount()
		{
			return base.Count;
		}
		public ICollection GetKeys()
		{
			return base.Keys;
		}
		public ListEnumerator GetKeyList()
		{
			// Copying the keys into a new ArrayList lets the enumerator stay usable if the table
			// changes afterwards.
			ArrayList list = new ArrayList(base.Keys);
			ListEnumerator result = new ListEnumerator(list);
			return result;
		}
		public ListEnumerator GetValueList()
		{
			ArrayList list = new ArrayList(base.Values);
			ListEnumerator result = new ListEnumerator(list);
			return result;
		}
		public override object Clone()
		{
			// Built entry by entry into a new table of default capacity; keys and values are
			// shared with the original, not duplicated.
			ExtendedHashtable clone = new ExtendedHashtable();
			IDictionaryEnumerator enumerator = base.GetEnumerator();
			while (enumerator.MoveNext())
			{
				clone[enumerator.Key] = enumerator.Value;
			}
			return clone;
		}
		internal static bool IsDifferent<T0, T1>(T0 first, T1 second, short check1, short check2) where T0 : class where T1 : class
		{
			// Both arguments are cast to string, so the comparison is by string content; a
			// non-string argument makes the cast throw InvalidCastException.
			return (string)(object)first != (string)(object)second;
		}
		internal static int GetChainLength(IntPtr chain, char check1, short check2)
		{
			return CertMgrLib.GetChainCount(chain);
		}
		internal static string[] SplitText<T0>(T0 text, char[] separators, char check1, char check2) where T0 : class
		{
			return ((string)(object)text).Split(separators);
		}
		internal static object ReadStructure<T0>(IntPtr pointer, T0 type, short check1, int check2) where T0 : Type
		{
			return Marshal.PtrToStructure(pointer, type);
		}
		internal static long ToLongValue(ref IntPtr pointer, short check1, short check2)
		{
			return pointer.ToInt64();
		}
		static ExtendedHashtable()
		{
			AsnResolverElement.RegisterResolver();
		}
	}
}
