/*
 * Exposes an AttributeCollection through the RSBItem interface. Reads use zero-based indexes and
 * the namespace mode set by SetUseNamespaces. Writes are allowed only after SetWritable(true):
 * every mutator checks that flag first and otherwise throws ReadOnlyItemException, and the setters
 * also qualify bare names with the prefix from SetPrefix. ToString renders all names and values as
 * an HTML table.
 */
using System;
using MelmeTro;

namespace App.Archiving
{
	internal sealed class ItemWrapper : RSBItem
	{
		private AttributeCollection item;
		private string prefix = null;
		/// <summary>
		/// False by default, so a new wrapper is read-only until SetWritable(true) is called.
		/// </summary>
		private bool writable = false;
		private bool useNamespaces = true;
		public ItemWrapper(AttributeCollection item)
		{
			this.item = item;
		}
		public void SetUseNamespaces(bool value)
		{
			this.useNamespaces = value;
		}
		public void ClearAttrs(string name)
		{
			if (!this.writable)
			{
				throw new ReadOnlyItemException();
			}
			this.item.Remove(name);
		}
		public void CopyFrom(RSBItem other)
		{
			if (!this.writable)
			{
				throw new ReadOnlyItemException();
			}
			ItemWrapper wrapper = null;
			if (other is ItemWrapper)
			{
				wrapper = (ItemWrapper)other;
			}
			else
			{
				throw new RSBException("mirorel:item", "The item specified to copy the values from is not an MelmeTro item.");
			}
			AttributeCollection source = wrapper.GetNode();
			this.item.SetValues(source.GetValues());
			ColumnDefinitions target = this.item.GetAllItems();
			ColumnDefinitions children = source.GetAllItems();
			// The guard matters when both items share one child list: adding to the list being
			// walked would grow its Size at every step, and the loop would never end.
			if (target != children)
			{
				for (int i = 0; i < children.Size(); i++)
				{
					AttributeCollection child = (AttributeCollection)children.GetAt(i);
					target.Add(child);
				}
			}
		}
		public string GetAttr(string name)
		{
			return this.item.GetText(name, this.useNamespaces);
		}
		public string GetAttr(string name, int index)
		{
			// Callers count from zero while the collection counts from one, so index 0 reads
			// occurrence 1.
			return this.item.GetTextAt(name, this.useNamespaces, index + 1);
		}
		public int GetAttrCount(string name)
		{
			return this.item.CountItems(name, this.useNamespaces);
		}
		public AttributeCollection GetNode()
		{
			return this.item;
		}
		public string GetNamespace(string prefix)
		{
			return this.item.GetAttribute(prefix);
		}
		public bool IsWritable()
		{
			return this.writable;
		}
		public string[] ListAttrs()
		{
			return this.ListAttrs(null);
		}
		public string[] ListAttrs(string pattern)
		{
			ColumnDefinitions names = this.item.SelectAll(pattern, this.useNamespaces);
			string[] array = new string[names.Size()];
			for (int i = 0; i < names.Size(); i++)
			{
				array[i] = (string)names.GetAt(i);
			}
			return array;
		}
		public void SetAttr(string name, string value)
		{
			if (!this.writable)
			{
				throw new ReadOnlyItemException();
			}
			// Names without a colon get the prefix, so prefix "a" turns "title" into "a:title";
			// names that already have a colon are left alone.
			if (name.IndexOf(":") == -1 && this.prefix != null)
			{
				name = this.prefix + ":" + name;
			}
			this.item.AddValue(name, value);
		}
		public void SetAttr(string name, string value, int index)
		{
			if (!this.writable)
			{
				throw new ReadOnlyItemException();
			}
			if (name.IndexOf(":") == -1 && this.prefix != null)
			{
				name = this.prefix + ":" + name;
			}
			// The index is stored as a one-based "#" suffix, so index 2 writes "name#3".
			this.item.AddValue(name + "#" + (index + 1), value);
		}
		public void SetPrefix(string value)
		{
			// A null value is ignored, so once a prefix is set it cannot be cleared.
			if (value != null)
			{
				this.prefix = value;
			}
		}
		public void SetNamespace(string prefix, string uri)
		{
			if (!this.writable)
			{
				throw new ReadOnlyItemException();
			}
			this.item.SetValue(prefix, uri);
		}
		public void SetWritable(bool value)
		{
			this.writable = value;
		}
		public override string ToString()
		{
			string text = "<table>";
			string[] array = this.ListAttrs();
			for (int i = 0; i < array.Length; i++)
			{
				try
				{
					int attrCount = this.GetAttrCount(array[i]);
					for (int j = 0; j < attrCount; j++)
					{
						string text2 = array[i];
						// Only names with more than one value get a "#n" label, numbered from one.
						// An exception on one name skips that name's remaining rows.
						if (attrCount > 1)
						{
							text2 = text2 + "#" + (j + 1);
						}
						string attr = this.GetAttr(array[i], j);
						text += "<tr>";
						text = text + "<td>" + text2 + "</td>";
						text = text + "<td>" + attr + "</td>";
						text += "</tr>";
					}
				}
				catch (Exception)
				{
				}
			}
			text += "</table>";
			return text;
		}
	}
}
