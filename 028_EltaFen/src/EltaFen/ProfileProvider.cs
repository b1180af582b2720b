/*
 * Presents profile values as attributes under "_profile" by calling the bus operation
 * "rsbProfile". Each read, write and listing builds a fresh input item with an action attribute,
 * then invokes the operation with this provider and two empty items. Reads and listings then take
 * their values from ResultTable. CopyProfile is the member that refills ResultTable from a feed
 * item's "profile:" attributes.
 */
using System;
using System.Collections;
using MelmeTro;

namespace EltaFen
{
	internal sealed class ProfileProvider : AttributeAccessor, FeedBase
	{
		private const string ProfileOperation = "rsbProfile";

		public static string ProfileKey = "_profile";

		public string Key;

		public ProfileProvider(BusContext conn)
		{
			Key = "*";
			TargetAttributes = null;

			ResultTable = new ArgumentTable();

			TargetAttributes = conn;

			DynamicTempName = ProfileKey;
		}



		public override FeedData WithKey(string key, bool flag)
		{
			FeedBase provider = new ProfileProvider(TargetAttributes);

			(provider as ProfileProvider).Key = key;

			object a = (object)provider as ProfileProvider;

			return (FeedData)a;
		}



		/// <summary>
		/// The value is looked up in ResultTable after the get call, so it depends on that table
		/// having been refilled during the invocation.
		/// </summary>
		public override string GetAttr(string name, bool flag)
		{
			FeedData a = TargetAttributes.CreateItem();

			a.SetAttr("action", "get");

			FeedData b = TargetAttributes.CreateItem();

			FeedData c = TargetAttributes.CreateItem();

			TargetAttributes.InvokeNamed(ProfileOperation, a, this, b, c);

			string h = (string)ResultTable.X(name);

			return (string)h;
		}



		public override void SetAttr(string name, string value)
		{
			FeedData a = TargetAttributes.CreateItem();

			// A null value maps to a delete with an empty "profile:name". Any other value, e.g.
			// name "theme" with "dark", sends action "update" with "profile:theme" = "dark".
			if (value == null)
			{
				a.SetAttr("action", "delete");

				(a as FeedData).SetAttr("profile:" + name, "");


			}
			
			else
			
			{
				a.SetAttr("action", "update");

				(a as FeedData).SetAttr("profile:" + name, value);
			}

			FeedData b = TargetAttributes.CreateItem();

			FeedData c = TargetAttributes.CreateItem();

			TargetAttributes.InvokeNamed(ProfileOperation, a, this, b, c);
		}



		public override ObjectList GetEmptyList(string filter, bool flag)
		{
			ObjectList a = new ObjectList();

			if (filter == null)
				filter = "*";

			// A Key other than "*" replaces the filter, and entries must still match Key below.
			if (!Key.Equals("*", StringComparison.CurrentCultureIgnoreCase))
			{
				filter = Key;

			}

			// Failures of the get call are swallowed, so the listing falls back to whatever
			// ResultTable already holds.
			try
			{
				FeedData b = TargetAttributes.CreateItem();

				b.SetAttr("action", "get");

				FeedData c = TargetAttributes.CreateItem();

				FeedData d = TargetAttributes.CreateItem();

				TargetAttributes.InvokeNamed(ProfileOperation, b, this, c, d);
			}
			catch (Exception)
			{ }

			ListCursor cursor = (ListCursor)ResultTable.i();
			while (cursor.HasNext())
			{
				object e = (string)cursor.Next();

				if (WildcardMatcher2.MatchCore(e as string, filter) && WildcardMatcher2.MatchCore(e as string, Key))
				{
					ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(a, (string)e, 8, 14);
				}
			}

			FeedRequest.SortList<ArrayList>(a, 512, 'ɬ');

			return (ObjectList)a;
		}



		public void CopyProfile(BusContext context, FeedData data)
		{
			object a = data.a("profile:*");

			// ResultTable is cleared first, so only the profile attributes of this data item
			// remain.
			HtmlTableWriter.ClearTable<Hashtable>(ResultTable, 493, 397);

			for (int c = 0, count = ((ObjectList)a).t(); c < count; c++)
			{
				object b = (string)((ObjectList)a).v(c);

				string z = data.o((object)b as string);

				// Strips the "profile:" prefix; e.g. "profile:theme" is stored as "theme" with its
				// value.
				b = ByteConverter.SubstringFrom((string)b, ConnectionBase.MeasureLength<string>("profile:", 454, 'ǒ'));

				ResultTable.p((string)b, z);
			}
		}
	}
}
