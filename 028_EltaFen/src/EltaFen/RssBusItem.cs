using System;
using System.Security.Principal;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using MelmeTro;
namespace EltaFen
{
	/// <summary>
	/// Provides simple data access for a single item in the feed.
	/// </summary>
	/// <remarks>
	/// Attribute names without a prefix are qualified with the default
	/// namespace prefix when one has been set.  Changes are only allowed
	/// while the item is writable.
	/// </remarks>
	internal sealed class RssBusItem : RSBItem
	{
		private String m_szDefNamespace = null;
		private bool _bIsInternal = false;
		private bool use_def_ns = true;
		private MelmeTro.BeldeVio.GetInfo.InfoState u_state = new MelmeTro.BeldeVio.GetInfo.InfoState();

		public RssBusItem(FeedData item)
		{
			u_state.Profile = item;
		}

		public RssBusItem(FeedData item, bool isInternal)
		{
			u_state.Profile = item;
			_bIsInternal = isInternal;
		}

		/// <summary>
		/// Gets the first value of every attribute, keyed by attribute name.
		/// </summary>
		public System.Collections.Generic.Dictionary<string, string> AttributeMap
		{
            get
            {
                Dictionary<String, String> headers = new Dictionary<String, String>();

                String[] attrs = (String[])ListAttrs();
                for (int i = 0; i < attrs.Length; i++)
                {
                    String val;
                    try
                    {
                        val = GetAttr(attrs[i], 0);
                    }
                    catch (Exception) { continue; }
                    headers.Add(attrs[i], val);
                }

                return headers;
            }
        }

		public void SetIncludeEmpty(bool include)
		{
			use_def_ns = include;
		}

		/// <summary>
		/// Append an attribute value onto the end of the list already defined.
		/// </summary>
		/// <param name="attr">The attribute name to modify.</param>
		/// <param name="val">The attribute value to append.</param>
		public void AppendAttr(String attr, String val)
		{
            if (!_bIsInternal)
				throw new ReadOnlyItemException();

            if (attr.IndexOf(':') == -1 && m_szDefNamespace != null)
				attr = m_szDefNamespace + ":" + attr;

			u_state.Profile.yB(attr, val);
		}

		/// <summary>
		/// Sets the values of this attribute to the specified list.
		/// </summary>
		public void SetAttrValueList(String attr, ObjectList val)
		{
            if (!_bIsInternal)
				throw new ReadOnlyItemException();

            if (attr.IndexOf(':') == -1 && m_szDefNamespace != null)
				attr = m_szDefNamespace + ":" + attr;

			u_state.Profile.J(attr, val);
		}

		/// <summary>
		/// Sets the value of this attribute to the specified values.
		/// </summary>
		/// <param name="attr">The attribute to operate on.</param>
		/// <param name="val">The new set of values to set.</param>
		public void SetAttrValues(String attr, System.Collections.ArrayList val)
		{
			if (val == null)
				return;

			ObjectList lvals = null;

			if (val is ObjectList)
				lvals = (ObjectList)val;
			else
				lvals = new ObjectList((System.Collections.ICollection)val);

			SetAttrValueList(attr, lvals);
		}

		/// <summary>
		/// Removes all attributes of this item.
		/// </summary>
		public void ClearAllAttrs()
		{
			ClearAttrs(null);
		} 
		/// <summary>
		/// Clears the values of an attribute.
		/// </summary>
		/// <param name="attr">The attribute to clear; null to clear all attributes.</param>
		public void ClearAttrs(String attr)
		{
            if (!_bIsInternal)
				throw new ReadOnlyItemException();

            u_state.Profile.qw(attr);
        }

		/// <summary>
		/// Copies the values from the specified item into this instance.
		/// </summary>
		/// <param name="rssObj">The item to get the values from.</param>
		public void CopyFrom(RSBItem rssObj)
		{
            RssBusItem sitem = null;

            if (!_bIsInternal)
				throw new ReadOnlyItemException();

            if (rssObj is RssBusItem)
                sitem = (RssBusItem)rssObj;
            else
                throw new MelmeTro.RSBException("rsb:item", "The item specified to copy the values from is not an RSSBus item.");


            FeedData rhitem = sitem.GetItem();
			if (u_state.Profile.R() != rhitem.R())
				throw new MelmeTro.RSBException("rsb:item", "You can only copy from similar items.");

			if (rhitem.R())
			{
				u_state.Profile.d(rhitem.i());
				u_state.Profile.uL(rhitem.G());

				ObjectList v = u_state.Profile.ql() as ObjectList;
				ObjectList al = (ObjectList)rhitem.ql();

				if (v != al)
				{
					for (int i = 0; i < al.t(); i++)
					{
						FeedData val = (FeedData)al.v(i);
						ArchiveStreamService.StorageUri.AddEntry<System.Collections.ArrayList, object>(v, val, 864, 870);
					}
				}
			}
			else
				u_state.Profile.ye(rhitem, true);
		}

		/// <summary>
		/// Returns the attribute index for the named attribute.
		/// </summary>
		/// <param name="attr">The name of the attribute to retrieve an index for.</param>
		public int GetAttrIndex(String attr)
		{
			int ndx = u_state.Profile.p(attr);
			return ndx;
		} 

		public string GetAttr(String attr)
		{
			String dt = (String)u_state.Profile.yK(attr, use_def_ns);

			return dt;
		}

		/// <summary>
		/// Gets the value of the specified attribute at the given index.
		/// </summary>
		/// <param name="attr">The attribute to retrieve.</param>
		/// <param name="index">The value index; indices start from 0.</param> 
		public string GetAttr(String attr, int index)
		{
			String dt = u_state.Profile.C(attr, use_def_ns, index + 1) as String;

			return dt;
		}

		/// <summary>
		/// Returns the value of the attribute at the given attribute index.
		/// </summary>
		/// <param name="index">The attribute index.</param>
		public string GetAttr(int index)
		{
			String dt = u_state.Profile.b(index) as String;

			return dt;
		}

		/// <summary>
		/// Gets a value of the attribute at the given attribute index.
		/// </summary>
		/// <param name="attr">The attribute index to read.</param>
		/// <param name="index">The value index.</param>
		public string GetAttr(int attr, int index)
		{
			String dt = u_state.Profile.yK(attr, index) as String;

			return dt;
		}

		public int GetAttrCount(String attr)
		{
			int iCnt = u_state.Profile.yg(attr, use_def_ns);

			return iCnt;
		}

		public int GetAttrCount(int ndxAttr)
		{
			int iCnt = u_state.Profile.c(ndxAttr);
			return iCnt;
		}

		/// <summary>
		/// Returns the underlying item of this instance.
		/// </summary>
		public FeedData GetItem()
		{
			FeedData item = u_state.Profile;
			return item;
		}

		public string GetNamespace(String pre)
		{
			String s = u_state.Profile.qF(pre) as String;
			return s;

		}

		public bool IsWritable()
		{
			bool b = _bIsInternal;
			return b;
		}


		/// <summary>
		/// Gets an array of attribute names defined in this item.
		/// </summary>
		public String[] ListAttrs() 
		{
			String[] strings = ListAttrs((String)null);
			return strings;
		}

		/// <summary>
		/// Gets the attribute names defined in this item that match the specified parameter.
		/// </summary>
		public string[] ListAttrs(String pre) 
		{
			ObjectList al = (ObjectList)u_state.Profile.yF(pre, use_def_ns);

			String[] strings = new String[al.t()];
			for (int i = 0; i < al.t(); i++) 
			{
				strings[i] = (String)al.v(i);
			}

			return strings;
		}

		/// <summary>
		/// Assigns a string value to the specified attribute in this item.
		/// </summary>
		/// <param name="attr">The attribute to set the value on.</param>
		/// <param name="value">The value to set.</param>
		public void SetAttr(string attr, string value)
		{
			if (!_bIsInternal)
				throw new ReadOnlyItemException();

            if (attr.IndexOf(':') == -1 && m_szDefNamespace != null)
				attr = m_szDefNamespace + ":" + attr;

			u_state.Profile.yO(attr, value);
		} 


		/// <summary>
		/// Assigns a string value to an attribute in this item at the specified index.
		/// </summary>
		/// <remarks>
		/// For vector items the value is appended instead.
		/// </remarks>
		/// <param name="attr">The attribute to set the value for.</param>
		/// <param name="value">The value to set.</param>
		/// <param name="index">The value index; indices start from 0.</param> 
		public void SetAttr(String attr, String value, int index)
		{
			if (!_bIsInternal)
				throw new ReadOnlyItemException();

            if (attr.IndexOf(':') == -1 && m_szDefNamespace != null)
				attr = m_szDefNamespace + ":" + attr;

			if (u_state.Profile.R())
				u_state.Profile.yB(attr, value);
			else
				u_state.Profile.yO(attr + "#" + (index + 1), value);
		}
		/// <summary>
		/// Sets the default namespace prefix for the item.
		/// </summary>
		/// <param name="ns">Namespace prefix; null leaves the current one.</param>
		public void SetNamespacePrefix(String ns)
		{
			if (ns != null)
				m_szDefNamespace = ns;
		} 

		/// <summary>
		/// Sets the underlying item of this instance.
		/// </summary>
		/// <param name="ri">The item to set internally.</param>
		public void SetItem(FeedData ri)
		{
			u_state.Profile = ri;
		}

		/// <summary>
		/// Adds a qualifying namespace for this item.
		/// </summary>
		/// <param name="prefix">Namespace prefix.</param>
		/// <param name="uri">Namespace URI.</param>
		public void SetNamespace(String prefix, String uri)
		{
			if (!_bIsInternal)
				throw new ReadOnlyItemException();

			u_state.Profile.yz(prefix, uri);
		}

		/// <summary>
		/// Sets whether the item may be changed.
		/// </summary>
		/// <param name="b">Set to true to allow changes.</param>      
		public void SetWritable(bool b)
		{
			_bIsInternal = b;
		}

		/// <summary>
		/// Returns an HTML table representation of this item.
		/// </summary>
		public override String ToString()
		{
			String sVal = "<table>";

			String[] strings = (String[])ListAttrs();
			for (int i = 0; i < strings.Length; i++)
			{
				try
				{
					int cnt = GetAttrCount(strings[i]);
					for (int j = 0; j < cnt; j++)
					{
						string sz = strings[i];

						if (cnt > 1)
							sz = (String)(strings[i] + "#" + (j + 1));

						String val = (String)GetAttr(strings[i], j);
						sVal += "<tr>";
						sVal += "<td>" + sz + "</td>";
						sVal += "<td>" + val + "</td>";
						sVal += "</tr>";
					}
				}
				catch (Exception) { }
			}

			sVal = sVal + "</table>";

			return sVal;
		}
		public void UseVectorItem(bool useVectorItem)
		{
			u_state.Profile.k(useVectorItem);
		}

		public bool IsVectorItem()
		{
			bool bIsVectorItem;
			bIsVectorItem = u_state.Profile.R();
			return (bIsVectorItem);

		}

		public Hashtable GetKeyIndex()
		{
			Hashtable h;
			h = u_state.Profile.i() as Hashtable;

			return (h);
		}

		public void SetKeyIndex(Hashtable h)
		{
            ArgumentTable sd = null;

            if (h is ArgumentTable)
				sd = (ArgumentTable)h;
			else 
				sd = new ArgumentTable(h);

			u_state.Profile.d(sd);
		}

		public ArrayList GetValues()
		{
            ArrayList al = (ArrayList)u_state.Profile.G();
			return al;
		}

		public void SetValues(ArrayList v)
		{
            ObjectList al = null;

            if (v is ObjectList)
				al = (ObjectList)v;
			else 
				al = new ObjectList((System.Collections.ICollection)v);

			u_state.Profile.uL(al);

		}

		internal sealed class ItemFieldSet
		{
			internal BigNumber PrimaryValue;
			internal BigNumber SecondaryValue;
			internal BigNumber TertiaryValue;
			internal BigNumber QuaternaryValue;
			internal bool IsActive;

			internal ItemFieldSet()
			{
			}
		}
	}
}
