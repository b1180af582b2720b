/*
 * Exposes a ConnectionHandle's settings as a named attribute item. GetAttr maps a few reserved
 * names to dedicated handle members or mode objects and passes every other name to provider.A.
 * SetAttr writes back only underscore-prefixed names, and ListAttrs reports the handle's names
 * plus ConnectionHandle.qu.
 */
namespace App.Archiving
{
	using System;
	using System.Data.Common;
	using System.Data.OleDb;
	using System.Transactions;
	using System.Windows.Forms;

	using MelmeTro;

	internal class CacheMetaItem : RSBBasicItem
	{
		internal ConnectionHandle provider;

		private static string EmptyReadModeName = "emptyvaluereadmode";

		private static string EmptyUpdateModeName = "emptyvalueupdatemode";

		private static string EmptyInsertModeName = "emptyvalueinsertmode";

		private static string NullReadModeName = "nullvaluereadmode";

		private static string NullUpdateModeName = "nullvalueupdatemode";

		private static string NullInsertModeName = "nullvalueinsertmode";

		public CacheMetaItem(ConnectionHandle provider)
		{
			this.provider = provider;
		}

		public string GetAttr(string name)
		{
			string value = null;
			string result;
			// "_hashcode" and "_defaultlocation" are compared with exact, case-sensitive Equals,
			// while the other reserved names go through StringUtil.mF.
			if (name.Equals("_hashcode"))
			{
				value = provider.rj;
			}
			else if (StringUtil.mF(name, ConnectionHandle.qu))
			{
				value = provider.s(true);
			}
			else if (name.Equals("_defaultlocation"))
			{
				value = provider.A("Location");
				// When no "Location" is set, a location is derived from provider.s() through
				// FilterExpression. If that throws, the exception is swallowed and the null or
				// empty value from A is returned.
				if (value == null || value.Length <= 0)
				{
					try
					{
						value = new FilterExpression(provider.s()).mp();
					}
					catch (Exception)
					{
					}
				}
			}
			else if (StringUtil.mF(name, EmptyReadModeName))
			{
				// The three empty-value modes are read from provider.rh and the three null-value
				// modes from provider.ri, one call per read, update or insert group.
				value = provider.rh.ReadMode();
			}
			else if (StringUtil.mF(name, EmptyUpdateModeName))
			{
				value = provider.rh.UpdateMode();
			}
			else if (StringUtil.mF(name, EmptyInsertModeName))
			{
				value = provider.rh.InsertMode();
			}
			else if (StringUtil.mF(name, NullReadModeName))
			{
				value = provider.ri.ReadMode();
			}
			else if (StringUtil.mF(name, NullUpdateModeName))
			{
				value = provider.ri.UpdateMode();
			}
			else if (StringUtil.mF(name, NullInsertModeName))
			{
				value = provider.ri.InsertMode();
			}
			else
			{
				value = provider.A(name);
			}
			result = value;
			return result;
		}

		public string SetAttr(string name, string value)
		{
			string result;
			// Names without a leading underscore, and the reserved "_hashcode", are refused with
			// null. Any other name is forwarded to provider.l and echoed back.
			if (!name.StartsWith("_") || name.Equals("_hashcode"))
			{
				result = null;
			}
			else
			{
				provider.l(name, value);
				result = value;
			}
			return result;
		}

		public string[] ListAttrs()
		{
			ParamList<string> names = provider.mB();
			// ConnectionHandle.qu is appended so that the name GetAttr answers through
			// provider.s(true) is listed as well.
			names.Add(ConnectionHandle.qu);
			string[] result = names.mI(typeof(string));
			return result;
		}

		public string GetName()
		{
			string name = RequestProcessor.ConnectionItemName;
			return name;
		}
	}
}
