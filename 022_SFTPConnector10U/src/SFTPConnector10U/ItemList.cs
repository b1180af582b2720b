/*
 * Extends ArrayList with named wrappers for counting, inserting, replacing, reading and removing.
 * Each wrapper forwards to a helper with this list, holds no state of its own and takes no lock.
 * The class also adds an ItemEnumerator factory, a bracketed ToString and a Clone that keeps the
 * ItemList type.
 */
using System;
using System.Collections;
using System.Text;

namespace SFTPConnector10U
{
	public class ItemList : System.Collections.ArrayList
	{
		public ItemList()
		{
		}
		public ItemList(System.Collections.ICollection items)
		: base(items)
		{
		}
		internal int CountItems()
		{
			int count = PbkdfKeyDeriver.CountElements<System.Collections.ArrayList>(this, '\u0308', '\u0317');
			
			return count;
		}
		/// <summary>
		/// Takes value before index, the reverse of ArrayList.Insert. InsertValueAt offers the
		/// index-first order and forwards here.
		/// </summary>
		internal virtual void InsertItem(object value, int index)
		{
			MelmeTro.SftpconnectorOps.As2profileSetPartner.InsertItem<System.Collections.ArrayList, object>(this, index, value, 419, 423);
		}
		internal virtual void AppendItem(object value)
		{
			CipherDecryptor.AppendItem<System.Collections.ArrayList, object>(this, value, '\u03A7', '\u0399');
		}
		internal virtual void AppendRange(System.Collections.ICollection items)
		{
			CipherDecryptor2.AppendCollection<System.Collections.ICollection, System.Collections.ArrayList>(this, items, 980, '\u03BD');
		}
		internal virtual void InsertValueAt(int index, object value)
		{
			InsertItem(value, index);
		}
		/// <summary>
		/// Index-first form of SetAt.
		/// </summary>
		internal virtual void ReplaceAt(int index, object value)
		{
			SetAt(value, index);
		}
		internal virtual void SetAt(object value, int index)
		{
			EncodedValue.L<object, System.Collections.ArrayList>(this, index, value, 431, 494);
		}
		/// <summary>
		/// ItemAt and ValueAt both read through PreAuthenticationHelper.GetItem and differ only in
		/// their constant arguments.
		/// </summary>
		internal object ItemAt(int index)
		{
			object item = PreAuthenticationHelper.GetItem<System.Collections.ArrayList>(this, index, '\u00CB', '\u009B');
			
			return item;
		}
		internal object ValueAt(int index)
		{
			object item = PreAuthenticationHelper.GetItem<System.Collections.ArrayList>(this, index, '\u000C', '\\');
			
			return item;
		}
		internal virtual bool RemoveItem(object value)
		{
			// Searches once to learn whether value is present and, when it is, searches again for
			// the index to remove. When value is absent, the list is left unchanged and false is
			// returned.
			int index = CertificateStore3.IndexOfEntry<object, System.Collections.ArrayList>(this, value, 1004, '\u03F7');
			
			bool found = index != -1;
			
			if (found)
			{
				HashDigest.RemoveItemAt<System.Collections.ArrayList>(this, CertificateStore3.IndexOfEntry<object, System.Collections.ArrayList>(this, value, 253, '\u00E6'), '\u0002', 111);
			}
			
			return found;
		}
		internal virtual void RemoveAtIndex(int index)
		{
			HashDigest.RemoveItemAt<System.Collections.ArrayList>(this, index, '\u033A', 855);
		}
		/// <summary>
		/// The enumerator shares this list; it is not a snapshot.
		/// </summary>
		public ItemEnumerator CreateEnumerator()
		{
			object enumerator = new ItemEnumerator((System.Collections.ArrayList)this);
			
			return enumerator as ItemEnumerator;
		}
		public override string ToString()
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			
			ElGamalCipher.M<System.Text.StringBuilder>(builder, '[', 823, '\u0337');
			
			// Each item's text comes from ObjectStack.ConvertToStringOrNull. The ", " literal is
			// passed before every item except the first, and ']' is appended after the loop even
			// for an empty list.
			for (int index = 0; index < this.Count; index++)
			{
				if (index > 0)
				{
					nsoftware.Sys.Internal.Public.CDNSAPIDLL.J<string, System.Text.StringBuilder>(builder, ", ", 506, 398);
				}
				
				nsoftware.Sys.Internal.Public.CDNSAPIDLL.J<string, System.Text.StringBuilder>(builder, ObjectStack.ConvertToStringOrNull<object>(PreAuthenticationHelper.GetItem<System.Collections.ArrayList>(this, index, '\u02B5', '\u02E5'), 644, '\u02BA'), 855, 803);
			}
			
			builder.Append(']');
			
			object text = builder.ToString();
			
			return text as string;
		}
		public override object Clone()
		{
			// ArrayList's collection constructor copies the element references. Adding to or
			// removing from one list leaves the other alone, but a change to a shared item shows
			// through both.
			object copy = new ItemList((System.Collections.ICollection)this);
			
			return copy;
		}
		internal static string FormatValue<T>(ref ushort value, T format, int tag, short mark) where T : class
		{
			// format is cast to string. For example, 255 with "X4" gives "00FF", and an invalid
			// format string throws FormatException.
			System.IConvertible text = value.ToString((string)(object)format);
			
			return text as string;
		}
	}
}
