/*
 * Exposes an IRemoteSettings object as a ChannelInfo item in which each attribute holds at most
 * one value. Reads and writes go straight to the settings' GetValue and SetValue. Copying,
 * appending and custom attributes are not supported, and several writers swallow RSBException.
 */
using System;
using System.Collections;
using MelmeTro;

namespace QuadeRix
{
	internal sealed class TempItem : ChannelInfo
	{
		internal IRemoteSettings Source = null;
		public string TempName = "_dyntemp";

		/// <summary>
		/// TempName takes the settings' name in place of the default and labels error messages.
		/// </summary>
		public TempItem(IRemoteSettings settings)
		{
			Source = settings;
			TempName = settings.GetName();
		}

		public override void CopyFrom(ChannelInfo item, bool deep)
		{
			throw new RSBException("rsb:item", PathAndCryptoSupport.JoinPaths<string, string>("CopyFrom operation is not supported by ", TempName, 87, 112));
		}

		/// <summary>
		/// Indexes are 1-based and only index 1 exists, so asking for 2 throws.
		/// </summary>
		public override string ResolveIndexedValue(string name, bool recurse, int index)
		{
			string value;

			if (index == 1)
			{
				value = Source.GetValue(name);
			}
			else
			{
				throw new RSBException("rsb:item", MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("Invalid index, there is only a single value for the attribute ", name, " in item ", TempName, '\u03b3', 919));
			}

			return value;
		}

		/// <summary>
		/// Returns 1 when the settings hold a non-null value for the name and 0 otherwise; recurse
		/// is ignored.
		/// </summary>
		public override int CountAttributeValues(string name, bool recurse)
		{
			int count = 0;

			if (Source.GetValue(name) != null)
			{
				count = 1;
			}

			return count;
		}

		public override string ResolveAttribute(string name, bool recurse)
		{
			string value = Source.GetValue(name);
			return value;
		}

		/// <summary>
		/// Returns an empty list when the value is null or reading it throws RSBException, and a
		/// one-element list otherwise.
		/// </summary>
		public override UntypedList FindValues(string name, bool recurse)
		{
			ArrayList values = new UntypedList();

			string value = null;

			try
			{
				value = Source.GetValue(name);
			}
			catch (RSBException)
			{
			}

			if (value != null)
			{
				SessionHandler.CollectState<ArrayList, object>(values, value, 438, 467);
			}

			return values as UntypedList;
		}

		/// <summary>
		/// Only the first value is stored. A null or empty list changes nothing, and write failures
		/// are ignored.
		/// </summary>
		public override void ReplaceAttributeValues(string name, UntypedList values)
		{
			if (values != null && values.CountItems() > 0)
			{
				try
				{
					Source.SetValue(name, (string)values.GetAt(0));
				}
				catch (RSBException)
				{
				}
			}
		}

		public override void SetAttributeValue(string name, string value)
		{
			try
			{
				Source.SetValue(name, value);
			}
			catch (RSBException)
			{
			}
		}

		/// <summary>
		/// A null pattern becomes "*". A name is kept only when EqualsInvariant matches it to the
		/// pattern.
		/// </summary>
		public override UntypedList FindChildren(string pattern, bool recurse)
		{
			if (pattern == null)
			{
				pattern = "*";
			}

			string[] names = (string[])Source.GetNames();
			UntypedList result = new UntypedList();
			for (int index = 0; index < names.Length; index++)
			{
				string attrName = names[index];

				if (RsbUtilities.EqualsInvariant(attrName, pattern))
				{
					SessionHandler.CollectState<ArrayList, object>(result, attrName, 376, 285);
				}
			}

			return result;
		}

		public override void SetCustomAttribute(string name, string value)
		{
		}

		public override void RemoveCustomAttribute(string name, string value)
		{
		}

		/// <summary>
		/// Unlike SetAttributeValue, this reports a failed write by returning false;
		/// UpdateAttribute below lets the exception propagate.
		/// </summary>
		public override bool TrySetAttribute(string name, string value)
		{
			try
			{
				Source.SetValue(name, value);
				return true;
			}
			catch (RSBException)
			{
				return false;
			}
		}

		public override void UpdateAttribute(string name, string value)
		{
			Source.SetValue(name, value);
		}

		/// <summary>
		/// Always throws, whatever the arguments.
		/// </summary>
		public override void SetAttribute(string name, string value)
		{
			throw new RSBException("rsb:item", PathAndCryptoSupport.JoinPaths<string, string>("appendAttr operation is not supported by ", TempName, 989, 1018));
		}

		public override string GetCustomAttribute(string name)
		{
			IComparable value = null;
			return (string)value;
		}

		/// <summary>
		/// Removal is done by writing null for the name.
		/// </summary>
		public override void RemoveAttribute(string name)
		{
			Source.SetValue(name, null);
		}

		public override ObjectTable GetCustomAttributes()
		{
			return new ObjectTable();
		}
	}
}
