using System;

using MelmeTro;

namespace App.Metadata
{
	/// <summary>
	/// This class represents a read-only RSBItem that acts as a proxy to
	/// any RSBMessage implementation that can expose the RSBMessage.HTTPHEADERS,
	/// RSBMessage.COOKIES, or RSBMessage.ABOUT.
	/// </summary>
	internal class UnsupportedItem : RsbItem
	{
		/// <summary>
		/// Override of base method is blocked in this class.
		/// </summary>
		public override void AddNamespacePrefix(string prefix)
		{
		}
		
		/// <summary>
		/// Override of base method is blocked in this class.
		/// </summary>
		/// <param name="count"></param>
		public override void RemoveNamespacePrefixes(int count)
		{
		}
		
		/// <summary>
		/// Proxies have no stored attributes to merge into, so copying is refused outright.
		/// </summary>
		public override void CopyFrom(RsbItem source, bool includeChildren)
		{
			throw new RSBException("rsb:item", "CopyFrom operation is not supported by " + DynamicTempName);
		}
		
		/// <summary>
		/// Gets the string value of a given attribute of this RSBItem object, optionally recursing
		/// children and children of children.
		/// </summary>
		/// <param name="name">The id attribute</param>
		/// <param name="recurse">include children</param>
		/// <param name="index">The 1-based attribute index value to retrieve.</param>
		public override string GetAttrValueIndexed(string name, bool recurse, int index)
		{
			string value;
			// Proxies expose one value per name, so only index 1 is accepted.
			if (index == 1)
			{
				value = GetAttr(name, recurse);
			}
			else
			{
				throw new RSBException("rsb:item", "Invalid index, there is only a single value for the attribute " + name + " in item " + DynamicTempName);
			}
			return value;
		}
		
		public override int CountValues(string name, bool recurse)
		{
			int count = 1;
			if (GetAttr(name, recurse) == null)
			{
				count = 0;
			}
			return count;
		}

		/// <summary>
		/// Not supported
		/// </summary>
		/// <param name="name">the attribute name</param>
		/// <param name="recurse">include children</param>
		public override string GetAttr(string name, bool recurse)
		{
			throw new RSBException("rsb:item", "getAttr operation is not supported by " + DynamicTempName);
		}
		
		/// <summary>
		/// Errors from GetAttr are swallowed so that lookups on proxies read as "absent" (null)
		/// rather than throwing.
		/// </summary>
		public override ObjectList GetValues(string name, bool recurse)
		{
			ObjectList values = new ObjectList();
			string value = null;
			try
			{
				value = GetAttr(name, recurse);
			}
			catch (Exception)
			{
			}
			if (value != null)
			{
				values.Add((object)value);
			}
			else
			{
				values = null;
			}
			return values;
		}

		/// <summary>
		/// Sets the first of the given values on the attribute specified.
		/// </summary>
		/// <param name="name">The attribute id.</param>
		/// <param name="values">A list of values.</param>
		public override void SetValues(string name, ObjectList values)
		{
			// Only the first value is kept; failures are ignored so that generic copy code does
			// not stop on read-only proxies.
			if (values != null && values.GetCount() > 0)
			{
				try
				{
					SetAttribute(name, (string)values.GetAt(0));
				}
				catch (Exception)
				{
				}
			}
		}
		
		public override void ReplaceAttribute(string name, string value)
		{
			try
			{
				SetAttribute(name, value);
			}
			catch (Exception)
			{
			}
		}
		
		public override ObjectList GetMatchingNames(string name, bool recurse)
		{
			ObjectList names = new ObjectList();
			return names;
		}
		
		public override void AddNamespace(string prefix, string uri)
		{
			throw new RSBException("rsb:item", "addNamespace operation is not supported by " + DynamicTempName);
		}
		
		public override void RemoveNamespace(string prefix, string uri)
		{
		}
		
		/// <summary>
		/// Any exception, not only RSBException, results in false.
		/// </summary>
		public override bool TrySetAttribute(string name, string value)
		{
			try
			{
				SetAttribute(name, value);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
		
		/// <summary>
		/// This is not supported on this implementation. It is a read-only
		/// implementation that is backed by a Request object in the underlying
		/// Data Access Layer.
		/// </summary>
		public override void SetAttribute(string name, string value)
		{
			throw new RSBException("rsb:item", "setAttr operation is not supported by " + DynamicTempName);
		}
		
		public override void AppendAttribute(string name, string value)
		{
			throw new RSBException("rsb:item", "AppendAttr operation is not supported by " + DynamicTempName);
		}
		
		/// <summary>
		/// Proxies report no namespaces, so qualified lookups through GetValuesInNamespace find
		/// nothing.
		/// </summary>
		public override string GetNamespaceUri(string prefix)
		{
			string uri = null;
			return uri;
		}
		
		public override void RemoveAttributes(string name)
		{
			throw new RSBException("rsb:item", "ClearAttr operation is not supported by " + DynamicTempName);
		}
		
		public override DatePartMap GetNamespaces()
		{
			DatePartMap map = new DatePartMap();
			return map;
		}
		
		/// <summary>
		/// The tag name of the RSBItem object.
		/// </summary>
		public string DynamicTempName = "_dyntemp";
		
		/// <summary>
		/// Creates a dynamic item that supports none of the item operations.
		/// </summary>
		public UnsupportedItem()
		{
		}
	}
}
