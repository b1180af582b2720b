/*
 * Lists profile attributes together with the connectors and operations that reference them. Exec
 * reads every attribute name and value from the profile channel into h_items, then calls
 * rsbListOperations with this instance as the callback, so FireItem handles the returned operation
 * items. FireItem splits each item's source attribute into names and attaches that item's
 * connector and short name to the matching entry, creating entries in missingItems for names the
 * profile does not hold. Exec then outputs one row per entry whose name passes the mask, taken
 * from either h_items or missingItems.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;

using MelmeTro.api;
using MelmeTro.includes;
using MelmeTro.PortOps;
using QuadeRix;

namespace MelmeTro.BeldeVio
{
	/// <summary>
	/// Lists the attributes held in the profile.
	/// </summary>
	public class GetProfile: RSBOperation, RSBCallback
	{
		internal sealed class LoopState {
			internal QuadeRix.PathParser Cursor;
			internal int Position;
		}
		/// <summary>
		/// Entries for the attributes set in the profile, keyed by attribute name; replaced at the
		/// start of each Exec.
		/// </summary>
		private SortedList h_items = new SortedList();
		private sealed class ProfileEntry
		{
			public ArrayList Connectors = new ArrayList();
			public ArrayList Operations = new ArrayList();
			public string Value = "";
			public string Name = "";
			public ProfileEntry() {}
		};
		/// <summary>
		/// Entries for names referenced by operations but absent from h_items; only FireItem adds
		/// to it.
		/// </summary>
		private SortedList missingItems = new SortedList();



		#region RSBOperation Members

		/// <summary>
		/// Return the operation definition XML.
		/// </summary>
		/// <returns>The operation definition.</returns>
		public string Info()
		{
			//Build the operation definition.
			string _def = @"
				<rsb:info desc='Shows the attributes held in the profile.'>
                     " + ProfileHelper.RsbNamespaceDecl + @"
					<input name=mask desc='The pattern to use to filter profile attributes.' default='*'/>
                    <input name=source desc='The profile to be listed. Options are set and missing.' default='set'/>
					<output name=name desc='The name of the profile attribute.'/>
                    <output name=value desc='The current value of the profile attribute.'/>
                    <output name=connector# desc='The connectors that use this profile entry.'/>
                    <output name=operation# desc='The operations that use this profile entry.'/>
				</rsb:info>";

			return _def;
		}

		/// <summary>
		/// List the profile attributes.
		/// </summary>
		public void Exec (RSBContext context)
		{
			
			ScriptContext server = ((OperationContext) context).GetServerContext();

			
			//Get the request inputs
			string mask      = context.GetInput("mask");

			object source = context.GetInput("source");



			ChannelInfo profile = (ChannelInfo) server.TryGetItem(ProfileStore.ProfileAlias);

			h_items = new SortedList();
			
			// All names are read here; the mask is applied only when rows are output.
			object config_items = profile.GetAttrNames("*");
			for(int i=0; i < ((UntypedList)config_items).CountItems(); i++)
			{
				GetProfile.ProfileEntry item = new GetProfile.ProfileEntry();
				string key = (string) ((UntypedList)config_items).PeekAt(i);
				item.Name = key;
				item.Value = profile.GetValue(key);
				refreshTransactions_rsb.AddSortedEntry<object, object, SortedList>(h_items, key, item, 144, 151);
			}
			
			//Get the operations
			context.Call("rsbListOperations?listsource=true", null, this, null);



			// With source "missing", rows come from a copy of the entries FireItem created for
			// unset names; any other value keeps the set attributes.
			if(  SendFileOpBase.AreEqual<string, string>((string) source, "missing", 'ʫ', 'ʖ')  )
				h_items = new SortedList(missingItems);

			
			IEnumerator items = excelPortSettingsForm_rst.GetKeyCollection<SortedList>(h_items, 507, 'Ʋ').GetEnumerator();
			try
			{
				while(  items.MoveNext()  )
				{
					string name = (string) items.Current;
					// Only names the helper reports as matching the mask produce a row.
					if(  RsbUtilities.EqualsInvariant(name, mask)  )
					{
						
						GetProfile.ProfileEntry item = (GetProfile.ProfileEntry) RssOperationIterator.LookupValue<object, SortedList>(h_items, name, '˭', 686);
						context.SetOutput("name", item.Name);
						context.SetOutput("value", item.Value);
						// Every connector and operation goes to the repeating connector# and
						// operation# outputs before PushItem emits the row.
						for(int j=0; j < Pop3Connection.CountItems<ArrayList>(item.Connectors, 707, 'ʏ'); j++)
						{
							context.SetOutput("connector#", (string)ListItemGetter.GetValueAt<ArrayList>(item.Connectors, j, 'ƌ', 445));
						}
						for(int k=0; k < Pop3Connection.CountItems<ArrayList>(item.Operations, 589, 'ȁ'); k++)
						{
							context.SetOutput("operation#", (string)ListItemGetter.GetValueAt<ArrayList>(item.Operations, k, 'œ', 354));
						}
						context.PushItem();
					}
				}
			}
			finally
			{
				// Disposes the enumerator when it supports it, as a foreach loop would.
				IDisposable disposable = items as IDisposable;
				if(  disposable != null  )
					disposable.Dispose();
			}
		}

		/**
		*  Fire and Item. This is called in response
		*  to handling feedback from the rsbListOperations Call. Refer
		*  to Exec() method to see how this object instance
		*  is passed in.
		**/
		public void FireItem(RSBItem item)
		{
			

			// FireItem must be implemented for the Callback Interface
			
			object j;
			
			
			
			// Items without a string rsb:source name no profile entries and are ignored.
			if(  (object)item.GetAttr("rsb:source") is string  )
			{
				object keys = RsbUtilities.SplitTokens((string)item.GetAttr("rsb:source"), null);
				for(int i=0; i < ((UntypedList)keys).CountItems(); i++)
				{
					{
						GetProfile.ProfileEntry item2 = (GetProfile.ProfileEntry) RssOperationIterator.LookupValue<object, SortedList>(h_items, (string)((UntypedList)keys).PeekAt(i), 'ɞ', 541);
						// Set attributes are checked first, then missing ones, so a name already
						// present is not registered again in missingItems.
						if(  (j = item2) == null  )
						{
							j = (GetProfile.ProfileEntry) RssOperationIterator.LookupValue<object, SortedList>(missingItems, (string)((UntypedList)keys).PeekAt(i), 'Ι', 986);
						}
						
						
						if(  j == null  )
						{
							// First reference to a name the profile lacks: a new entry with an
							// empty value is registered so later operations append to that same
							// entry.
							j = new GetProfile.ProfileEntry();
							WordBlockTransform.SetSortedListEntry<object, SortedList, object>(missingItems, (string)((UntypedList)keys).PeekAt(i), (GetProfile.ProfileEntry) j, 'ͤ', 801);
							
						}
						
						
						item2 = (GetProfile.ProfileEntry) j;
						item2.Name = (string) ((UntypedList)keys).PeekAt(i);
					}
					// The connector and short name are added to every entry named in the source,
					// whether set or missing.
					SessionHandler.AddToList<ArrayList, object>(((GetProfile.ProfileEntry)j).Connectors, item.GetAttr("rsb:connector"), 835, 806);
					SessionHandler.AddToList<ArrayList, object>(((GetProfile.ProfileEntry) j).Operations, item.GetAttr("rsb:shortname"), 975, 938);
				}
			}
		}	

		#endregion
	}
}
