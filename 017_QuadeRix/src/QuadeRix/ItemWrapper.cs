using System;
using System.Collections;
using System.Collections.Generic;
using MelmeTro;
namespace QuadeRix
{
	/// <summary>
	/// Internal use RSS Connect RSBItem implementation.
	/// 
	/// This class is designed to wrap up a ChannelInfo record for basic use.
	/// </summary>
	/// 
	internal sealed class ItemWrapper : RSBItem
	{
		private bool caseSensitive;
		private MelmeTro.help.mft.pg_as4resend_rst.HelpState state;

		#region Builders

		/// <summary>
		/// Construct an item with a ChannelInfo record as the storage 
		/// mechanism.  The prefix is null, the item is not writable and
		/// attribute lookups are case sensitive by default.
		/// </summary>
		/// <param name="item">Record to be the storage for this Item.</param>
		/// 
		public ItemWrapper(ChannelInfo item)
		{
			this.state = new MelmeTro.help.mft.pg_as4resend_rst.HelpState();
			this.state.Label = null;
			this.state.IsEnabled = false;
			this.caseSensitive = true;
			this.state.Target = item;
		}

		/// <summary>
		/// Construct an item with a ChannelInfo record as the storage 
		/// mechanism.  The writable flag is specified.
		/// </summary>
		/// <param name="item">Record to be the storage for this item.</param>
		/// <param name="writable">Whether the item may be modified.</param>
		/// 
		public ItemWrapper(ChannelInfo item, bool writable)
		{
			this.state = new MelmeTro.help.mft.pg_as4resend_rst.HelpState();
			this.state.Label = null;
			this.state.IsEnabled = false;
			this.caseSensitive = true;
			this.state.Target = item;
			this.state.IsEnabled = writable;
		}
		#endregion

		#region Attributes
		/// <summary>
		/// Retrieve a dictionary of all attributes and their first values from the item.
		/// </summary>
		public Dictionary<string, string> Attributes
		{
			get
			{
				Dictionary<string, string> result = new Dictionary<string, string>();
				string[] names = this.ListAttrs();

				for (int index = 0; index < names.Length; index++)
				{
					string value;

					try
					{
						value = this.GetAttr(names[index], 0);
					}
					catch (Exception)
					{
						continue;
					}

					result.Add(names[index], value);
				}

				return result;
			}
		}

		/// <summary>
		/// Add a new value to an attribute that may have multiple values.
		/// Attributes will not be replaced when appending.
		/// </summary>
		/// <param name="attr">Attribute name for value.</param>
		/// <param name="value">Simple or complex content to be stored as an Attribute.</param>
		/// 
		public void AppendAttr(string attr, string value)
		{
			if (!this.state.IsEnabled)
			{
				throw new ReadOnlyItemException();
			}

			if (SocketSupport.IndexOfChar<string>(attr, ':', 167, 225) == -1 && this.state.Label != null)
			{
				attr = TransferPump.ReplaceText<string, string, string>(this.state.Label, ":", attr, 'ƕ', 'ƞ');
			}

			this.state.Target.SetAttribute(attr, value);
		}

		/// <summary>
		/// Set all of the values of an attribute to a list.
		/// </summary>
		/// <param name="attr">Attribute name for value.</param>
		/// <param name="value">Values to be stored for the Attribute.</param>
		/// 
		public void SetAttrList(string attr, UntypedList value)
		{
			if (!this.state.IsEnabled)
			{
				throw new ReadOnlyItemException();
			}

			if (ConnectionHandlerBase2.FindTextIndex<string, string>(attr, ":", 543, 631) == -1 && this.state.Label != null)
			{
				attr = TransferPump.ReplaceText<string, string, string>(this.state.Label, ":", attr, 'ɰ', 'ɻ');
			}

			this.state.Target.SetAttributeValues(attr, value);
		}

		/// <summary>
		/// Set all of the values for an attribute to an ArrayList.
		/// </summary>
		/// <param name="Attr">Attribute name to amend.</param>
		/// <param name="Values">Vector of values to be placed in storage.</param>
		public void SetAttrValues(string Attr, ArrayList Values)
		{
			if (Values != null)
			{
				UntypedList list;

				if (Values is UntypedList)
				{
					list = (UntypedList)Values;
				}
				else
				{
					list = new UntypedList((ICollection)Values);
				}

				this.SetAttrList(Attr, list);
			}
		}

		/// <summary>
		/// Clear all of the attribute values from the item.
		/// </summary>
		/// 
		public void ClearAllAttrs()
		{
			this.ClearAttrs(null);
		}

		/// <summary>
		/// Clear attribute values from the item.  
		/// If Attr is null, Clear all values from the Item.
		/// Otherwise, Clear only the specified item.
		/// </summary>
		/// <param name="attr">Name of the attribute to clear, or null to clear all attributes.</param>
		public void ClearAttrs(string attr)
		{
			if (!this.state.IsEnabled)
			{
				throw new ReadOnlyItemException();
			}

			this.state.Target.RemoveAttribute(attr);
		}

		/// <summary>
		/// Copy attributes from another item.
		/// This call will copy all attribute names, number of values, and 
		/// values from the item specified.
		/// 
		/// Both items must be of the same kind (vector or not).
		/// </summary>
		/// <param name="rsbitem">RSS Item to copy values from.</param>
		public void CopyFrom(RSBItem rsbitem)
		{
			if (!this.state.IsEnabled)
			{
				throw new ReadOnlyItemException();
			}

			if (!(rsbitem is ItemWrapper))
			{
				throw new RSBException(
				    "rsb:item", 
				    "The item specified to copy the values from is not an MelmeTro item."
				   );
			}

			ItemWrapper source = (ItemWrapper)rsbitem;
			ChannelInfo other = source.GetRecord();

			if (this.state.Target.IsVectorBased() ^ other.IsVectorBased())
			{
				throw new RSBException(
				    "rsb:item", 
				    "You can only copy from similar items."
				   );
			}

			if (other.IsVectorBased())
			{
				this.state.Target.SetKeyIndex(other.GetKeyTable());
				this.state.Target.SetValueList(other.GetValueList());
				UntypedList keys = this.state.Target.GetChildren();
				UntypedList otherKeys = other.GetChildren();

				if ((object)keys != (object)otherKeys)
				{
					for (int index = 0; index < otherKeys.CountItems(); index++)
					{
						ChannelInfo key = (ChannelInfo)otherKeys.GetAt(index);
						SessionHandler.CollectState<ArrayList, object>(keys, key, 447, 474);
					}
				}
			}
			else
			{
				this.state.Target.CopyFrom(other, true);
			}
		}

		/// <summary>
		/// Get an index of the attribute specified.  The index is the first occurrence
		/// of the attribute in the item.
		/// </summary>
		/// <param name="attr">Attribute to get its index.</param>
		/// <returns>Index of the attribute, or -1 if attribute is not found in item.</returns>
		public int GetAttrIndex(string attr)
		{
			int index = this.state.Target.IndexOf(attr);
			return index;
		}

		/// <summary>
		/// Get the first attribute value for the specified attribute.
		/// </summary>
		/// <param name="attr">Attribute to retrieve value.</param>
		/// <returns>Value of the attribute, String, or null.</returns>
		public string GetAttr(string attr)
		{
			object value = this.state.Target.GetFirstValue(attr, this.caseSensitive);
			return (string)value;
		}

		/// <summary>
		/// Get a specific attribute occurrence value.
		/// </summary>
		/// <param name="attr">Name of attribute to retrieve.</param>
		/// <param name="pos">Value to retrieve from the attribute.</param>
		/// <returns>Value, String, or null.</returns>
		/// 
		public string GetAttr(string attr, int pos)
		{
			object value = this.state.Target.ResolveIndexedValue(attr, this.caseSensitive, pos + 1);
			return (string)value;
		}

		/// <summary>
		/// Get the first value for a specified index.
		/// </summary>
		/// <param name="index">Index of attribute in the storage.</param>
		/// <returns>String, or null of index is out-of-bounds.</returns>
		/// 
		public string GetAttr(int index)
		{
			object value = this.state.Target.GetValueByIndex(index);
			return value as string;
		}

		/// <summary>
		/// Retrieve a single indexed value from an attribute.
		/// </summary>
		/// <param name="index">Index of the attribute.</param>
		/// <param name="pos">Occurrence of attribute value.</param>
		/// <returns>Value of the attribute.</returns>
		/// 
		public string GetAttr(int index, int pos)
		{
			object value = this.state.Target.GetAttributeAt(index, pos);
			return (string)value;
		}

		/// <summary>
		/// Attempts to get the number of attribute occurences for a given name.
		/// If occurences are found, the value returned is the number or occurences for the given name.
		/// Otherwise, the return value is 0.
		/// </summary>
		/// <param name="attr">Attribute to count the occurrences.</param>
		/// <returns>Number of occurrences of the given attribute, or 0 if the attribute is not found.</returns>
		/// 
		public int GetAttrCount(string attr)
		{
			int count = this.state.Target.CountAttributeValues(attr, this.caseSensitive);
			return count;
		}

		/// <summary>
		/// Fetch the number of attribute values for a given index.
		/// </summary>
		/// <param name="index">Index to count value occurences.</param>
		/// <returns>Number of occurrences of values for a given index.</returns>
		/// 
		public int GetAttrCount(int index)
		{
			int count = this.state.Target.CountValuesAt(index);
			return count;
		}

		/// <summary>
		/// Retrieve the underlying record.
		/// </summary>
		/// <returns>Record associated with this Item</returns>
		/// 
		public ChannelInfo GetRecord()
		{
			object record = this.state.Target;
			return record as ChannelInfo;
		}

		/// <summary>
		/// Get the namespace prefix for a namespace uri.
		/// </summary>
		/// <param name="uri">Namespace URI to retrieve the prefix.</param>
		/// <returns>Prefix in the message, or null if URI does not exist.</returns>
		/// 
		public string GetNamespace(string uri)
		{
			object prefix = this.state.Target.GetCustomAttribute(uri);
			return prefix as string;
		}

		/// <summary>
		/// Get whether the Item may be modified.
		/// </summary>
		/// <returns>Writable flag.</returns>
		/// 
		public bool IsWritable()
		{
			bool writable = this.state.IsEnabled;
			return writable;
		}

		/// <summary>
		///  Get the list of attributes that exist in the item.
		/// </summary>
		/// <returns>List of attributes.</returns>
		/// 
		public string[] ListAttrs()
		{
			return this.ListAttrs((string)null);
		}

		/// <summary>
		/// Retrieve a list of document attributes, with optional pattern matching.
		/// </summary>
		/// <param name="pattern">Pattern to match results, if null show all </param>
		/// <returns>Array of attributes.</returns>
		/// 
		public string[] ListAttrs(string pattern)
		{
			UntypedList names = (UntypedList)this.state.Target.FindChildren(pattern, this.caseSensitive);
			string[] result = new string[names.CountItems()];

			for (int index = 0; index < names.CountItems(); index++)
			{
				result[index] = (string)names.GetAt(index);
			}

			return result;
		}

		/// <summary>
		/// Replace one or more values with the new value.  If the attribute is 
		/// empty, the attribute will be created and the value added to the attribute.
		/// Attributes may be added with no values.
		/// </summary>
		/// <param name="attr">Attribute name for value.</param>
		/// <param name="value">Simple or complex content to be stored as an Attribute.</param>
		/// 
		public void SetAttr(string attr, string value)
		{
			if (!this.state.IsEnabled)
			{
				throw new ReadOnlyItemException();
			}

			if (SocketSupport.IndexOfChar<string>(attr, ':', 743, 673) == -1 && this.state.Label != null)
			{
				attr = TransferPump.ReplaceText<string, string, string>(this.state.Label, ":", attr, 'ǭ', 'Ǧ');
			}

			this.state.Target.AddAttribute(attr, value);
		}

		/// <summary>
		/// Replace the value at the specified position.  For vector items the
		/// value is appended to the attribute instead.
		/// </summary>
		/// <param name="attr">Attribute name for value.</param>
		/// <param name="_value">Simple or complex content to be stored as an Attribute.</param>
		/// <param name="pos">Position in the attribute list to be replaced.</param>
		/// 
		public void SetAttr(string attr, string _value, int pos)
		{
			if (!this.state.IsEnabled)
			{
				throw new ReadOnlyItemException();
			}

			if (SocketSupport.IndexOfChar<string>(attr, ':', 718, 648) == -1 && this.state.Label != null)
			{
				attr = TransferPump.ReplaceText<string, string, string>(this.state.Label, ":", attr, 'ͽ', 'Ͷ');
			}

			if (this.state.Target.IsVectorBased())
			{
				this.state.Target.SetAttribute(attr, _value);
			}
			else
			{
				this.state.Target.AddAttribute(
				 attr + "#" + (pos + 1), 
				 _value
				);
			}
		}

		/// <summary>
		/// Replace the values of the attribute at the given position in the order ListAttrs gives.
		/// </summary>
		public void SetAttr(int index, string value)
		{
			SetAttr(ListAttrs()[index], value);
		}

		/// <summary>
		/// Replace the value at the given position of the attribute at the given index.
		/// </summary>
		public void SetAttr(int index, string value, int pos)
		{
			SetAttr(ListAttrs()[index], value, pos);
		}
		#endregion

		#region Assignments

		/// <summary>
		/// Set a prefix value.  When a prefix is set, attribute names without a prefix
		/// that are set or appended on this item will have the prefix applied.
		/// A null prefix is ignored.
		/// </summary>
		/// <param name="prefix">Prefix value to apply on attribute calls.</param>
		/// 
		public void SetPrefix(string prefix)
		{
			if (prefix != null)
			{
				this.state.Label = prefix;
			}
		}

		/// <summary>
		/// Assign a record to be the underlying storage for this Item.
		/// </summary>
		/// <param name="item">Record to contain the Item values.</param>
		/// 
		public void SetRecord(ChannelInfo item)
		{
			this.state.Target = item;
		}

		/// <summary>
		/// Set an alternate URI for a given prefix.
		/// </summary>
		/// <param name="prefix">Prefix used to uniquely identify a namespace.</param>
		/// <param name="uri">Namespace URI to associate with the given prefix.</param>
		/// 
		public void SetNamespace(string prefix, string uri)
		{
			if (!this.state.IsEnabled)
			{
				throw new ReadOnlyItemException();
			}

			this.state.Target.SetCustomAttribute(prefix, uri);
		}

		/// <summary>
		/// Set whether the item may be modified.  When false, calls that
		/// modify the item throw a ReadOnlyItemException.
		/// </summary>
		/// <param name="writable">Writable flag (On/Off)</param>
		/// 
		public void SetWritable(bool writable)
		{
			this.state.IsEnabled = writable;
		}

		/// <summary>
		/// Set whether attribute lookups are case sensitive.
		/// </summary>
		/// <param name="value">Case sensitivity flag.</param>
		/// 
		public void SetCaseSensitive(bool value)
		{
			this.caseSensitive = value;
		}
		#endregion

		#region Serialization/Printing
		/// <summary>
		/// Retrieve a string representation of the item contents.
		/// </summary>
		/// <returns>String representation of the item.</returns>
		/// 
		public override string ToString()
		{
			string value = "<table>";
			string[] attrlist = this.ListAttrs();

			for (int index = 0; index < attrlist.Length; index++)
			{
				try
				{
					int acount = this.GetAttrCount(attrlist[index]);

					for (int pos = 0; pos < acount; pos++)
					{
						object aname = attrlist[index];

						if (acount > 1)
						{
							aname = Asn1BitString.JoinValues<object, object, object>(
							    aname as string, "#", (object)(pos + 1), 49, 81);
						}

						string avalue = this.GetAttr(attrlist[index], pos);
						value = value + "<tr>";
						value = value + "<td>" + (aname as string) + "</td>";
						value = value + "<td>" + avalue + "</td>";
						value = value + "</tr>";
					}
				}
				catch (Exception)
				{
				}
			}

			value = value + "</table>";
			return value;
		}
		#endregion

		#region Miscellaneous Methods

		/// <summary>
		/// Use a single item as a vector item.
		/// 
		/// This method should be called before any values are assigned to the item.
		/// </summary>
		/// <param name="flag">Whether the item is used as a vector item.</param>
		/// 
		public void UseVectorItem(bool flag)
		{
			this.state.Target.SwitchStorage(flag);
		}

		/// <summary>
		/// Get the value of the flag that indicates whether or not this is a vector item.
		/// </summary>
		/// <returns>True if this is a vector item; else false.</returns>
		/// 
		public bool IsVectorItem()
		{
			bool vector = this.state.Target.IsVectorBased();
			return vector;
		}

		/// <summary>
		/// Retrieve the Hashtable that is used to map attribute names to values.
		/// </summary>
		/// <returns>Hashtable that is used in the Item to create key/value associations.</returns>
		/// 
		public Hashtable GetKeyIndex()
		{
			object map = this.state.Target.GetKeyTable();
			return map as Hashtable;
		}

		/// <summary>
		/// Set the Hashtable to be used as the key/value association map.
		/// </summary>
		/// <param name="map">Hashtable to be used as the map.</param>
		/// 
		public void SetKeyIndex(Hashtable map)
		{
			ObjectTable newMap = null;

			if (map is ObjectTable)
			{
				newMap = (ObjectTable)map;
			}
			else
			{
				newMap = new ObjectTable(map);
			}

			this.state.Target.SetKeyIndex(newMap);
		}

		/// <summary>
		/// Retrieve the list of values that are currently in use in the attribute mapping system.
		/// </summary>
		public ArrayList GetValues()
		{
			object values = this.state.Target.GetValueList();
			return values as ArrayList;
		}

		/// <summary>
		/// Set the values collection to be used as the value storage for the item.
		/// </summary>
		/// <param name="values">ArrayList of values to be used.</param>
		/// 
		public void SetValues(ArrayList values)
		{
			UntypedList newList = null;

			if (values is UntypedList)
			{
				newList = (UntypedList)values;
			}
			else
			{
				newList = new UntypedList((ICollection)values);
			}

			this.state.Target.SetValueList(newList);
		}
		#endregion
	}
}
