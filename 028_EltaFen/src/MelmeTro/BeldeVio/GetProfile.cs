/*
 * Lists profile attributes together with the connectors and operations that use them. Exec copies
 * every attribute of the session profile into hpush, keyed by name. It then calls
 * rsbListOperations with listsource=true and passes itself as the callback, so FireItem receives
 * each operation item. FireItem records each item's connector and short name on the entries named
 * in its rsb:source, placing names the profile lacks in hmiss. Exec finally emits the entries from
 * hpush, or from hmiss for source=missing, filtered by the mask.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using System.Timers;
using System.Web;
using System.Xml.Serialization;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.Security;


using System.Security.Principal;
using System.Security.Cryptography;
using System.Collections.Generic;

using System.Security.Policy;


using System.Data.SqlClient;



using System.Security.Cryptography.X509Certificates;

using System.Data.Common;

using MelmeTro.BeldeVio;
using EltaFen;


namespace MelmeTro.BeldeVio
{
	public class GetProfile : RSBOperation, RSBCallback
	{
		public string Info()
		{
            string inf = @"
				<rsb:info desc='Shows the attributes held in the profile.'>
                     " + ServiceCatalog.RsbNamespaceDeclaration + @"
					<input name=mask desc='The pattern to use to filter profile attributes.' default='*'/>
                    <input name=source desc='The profile to be listed. Options are set and missing.' default='set'/>
					<output name=name desc='The name of the profile attribute.'/>
                    <output name=value desc='The current value of the profile attribute.'/>
                    <output name=connector# desc='The connectors that use this profile entry.'/>
                    <output name=operation# desc='The operations that use this profile entry.'/>
				</rsb:info>";
			return inf;
		}

		public void Exec(RSBContext ctx)
		{
            BusContext sess = ((OperationContext)ctx).GetSession();
            string mask = ctx.GetInput("mask");
            string source = ctx.GetInput("source");
            FeedData profile = sess.LookupItem(ProfileProvider.ProfileKey);

            // hpush is rebuilt on each call and must be filled before the Call below, because
            // FireItem looks keys up in it.
            hpush = new SortedList();
            ObjectList names = profile.GetAttrNames("*");
            for (int i = 0; i < names.Count(); i++)
            {
                ProfileEntry entry = new ProfileEntry();
                string attr = (string)names.GetAt(i);
                entry.Name = attr;
                entry.Value = profile.GetAttr(attr);
                hpush.Add(attr, entry);
            }

            // collect the profile entries used by the operations
            ctx.Call("rsbListOperations?listsource=true", null, this, null);

            // Any source other than missing, including the default set, lists the entries held in
            // the profile.
            if (source == "missing")
                hpush = new SortedList(hmiss);

            foreach (string key in hpush.Keys)
            {
                if (ValueConverter.MatchesMask(key, mask))
                {
                    ProfileEntry entry = (ProfileEntry)hpush[key];
                    ctx.SetOutput("name", entry.Name);
                    ctx.SetOutput("value", entry.Value);
                    // Connectors and operations are written under the repeated connector# and
                    // operation# outputs before PushItem emits one item per attribute.
                    for (int i = 0; i < entry.Connectors.Count; i++)
                        ctx.SetOutput("connector#", (string)entry.Connectors[i]);
                    for (int i = 0; i < entry.Operations.Count; i++)
                        ctx.SetOutput("operation#", (string)entry.Operations[i]);
                    ctx.PushItem();
                }
            }
        }

        public void FireItem(RSBItem item)
        {
            string source = item.GetAttr("rsb:source");
            // Items without an rsb:source attribute add nothing.
            if (source != null)
            {
                ObjectList names = ValueConverter.SplitList(source, null);
                for (int i = 0; i < names.Count(); i++)
                {
                    string key = (string)names.GetAt(i);
                    ProfileEntry entry = (ProfileEntry)hpush[key];
                    // A key that is not in the profile gets one hmiss entry, however many
                    // operations use it. Its Value stays empty, and each later use appends another
                    // connector and operation.
                    if (entry == null)
                    {
                        entry = (ProfileEntry)hmiss[key];
                        if (entry == null)
                        {
                            entry = new ProfileEntry();
                            hmiss[key] = entry;
                        }
                    }
                    entry.Name = key;
                    entry.Connectors.Add(item.GetAttr("rsb:connector"));
                    entry.Operations.Add(item.GetAttr("rsb:shortname"));
                }
            }
        }

		private SortedList hpush = new SortedList();
		private SortedList hmiss = new SortedList();

		/// <summary>
		/// One attribute's value together with the parallel lists of connectors and operations that
		/// reference it.
		/// </summary>
		private sealed class ProfileEntry
		{
			public ArrayList Connectors = new ArrayList();
			public ArrayList Operations = new ArrayList();
			public String Value = "";
			public String Name = "";

			public ProfileEntry()
			{
			}
		}
	}
}
