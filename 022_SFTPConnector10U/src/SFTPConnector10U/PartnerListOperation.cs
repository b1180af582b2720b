/*
 * Lists trading partners either by reading them through a QuadeRix.ProfileManager and writing them
 * into SQL cache tables, or by reading those cache tables back. Exec picks the path from the
 * updatecache and rebuildcache inputs, then fills two shared fields: partnerNames (the order of
 * partners) and state.Payload (one PropertyTable of settings per partner name). SortPartners reads
 * both fields to order the partners, and Exec then emits one output item per partner.
 * SetInputValue is the only shown member besides Exec that adds partner names.
 */
using System;
using System.Collections;
using MelmeTro;

namespace SFTPConnector10U {

/// <summary>
/// Serves as an RSB operation that lists partners, and as an IDirectoryOps so it can be passed to
/// the ProfileManager it creates.
/// </summary>
public class PartnerListOperation : PathHelper, RSBOperation, IDirectoryOps  {
  

  /// <summary>
  /// Wraps the per-partner payload table that Exec fills and SortPartners reads; it is created once
  /// in the constructor.
  /// </summary>
  private StateHolder state;
  
  /// <summary>
  /// Partner names in the order they were added; SortPartners returns this list unchanged when no
  /// sorting applies.
  /// </summary>
  private ItemList partnerNames;

  /// <summary>
  /// Describes the inputs and outputs that Exec reads and sets, as one concatenated info string.
  /// </summary>
  public string Info() {
    return "<rsb:info desc='List all trading partners'><ns prefix='a2p' name='http://www.vendor.example/ns?As2profileOps/v1/'/>" +

    // Inputs
    "<input name='datadir' source='tp_datadir' desc='Directory where the trading partner data is stored' default=''/>" +
    "<input name='conn' desc='The connection string' />" +
    "<input name='app' desc='The app name of settings.' req='true'/>" +
    "<input name='updatecache' desc='When true, the cache will be updated.' def='false' />" +
    "<input name='rebuildcache' desc='When true, the cache will be rebuilt.' def='false' />" +
    "<input name='sortattr' desc='The attribute to sort on' value='orgname, friendlyname, type, automationenabled' />" +

    // Outputs
    "<output name='orgname' desc='The organization Name.' />" +
    "<output name='friendlyname' desc='The friendly name.' />" +
    "<output name='type' desc='Partner type'/>" +
    "<output name='automationenabled' desc='If true, enable automation'/>" +

    "</rsb:info>";
  }

  /// <summary>
  /// Any exception from either branch or from the output loop is wrapped into a ListPartners error
  /// at the end.
  /// </summary>
  public void Exec(RSBContext ctx) {
    try {
      // When Path is unset or its length check returns zero, it falls back to the datadir input
      // mapped through the context.
      if (Path == null || HttpFileReceiver.GetStringLength<string>(Path, 355, 'Ķ') == 0)
        Path = ctx.MapPath(ctx.GetInput("datadir"));
      string app = ctx.GetInput("app");

      bool updatecache = StringHelper.ParseBool(ctx.GetInput("updatecache"), false);
      bool rebuildcache = StringHelper.ParseBool(ctx.GetInput("rebuildcache"), false);
      string conn = ctx.GetInput("conn");
      string provider = ctx.GetInput("provider");
      // Either flag makes this call reload partners and write the cache; when both are false, the
      // cached values are read without a transaction.
      if (updatecache || rebuildcache) {
        QuadeRix.ProfileManager ftr = new QuadeRix.ProfileManager(this, this);
        ftr.GetConfigValue(Path);
        ftr.LoadAllPartners();

        // The transaction id stays empty unless BeginTransaction returns at least one item, and
        // that id is passed to every later query.
        object results = SqliteCommands.BeginTransaction(ctx, provider, conn, "");
        string tranid = "";
        if (results is RSBItem[] && ((RSBItem[])results).Length > 0)
          tranid = ((RSBItem[])results)[0].GetAttr("transactionid");

        // Set to true only after every partner has been written, so the finally block passes false
        // to EndTransaction if any step throws.
        bool commit = false;
        try {
          RSBItem paramApp = ctx.CreateItem();
          paramApp.SetAttr("paramname", "app", 0);
          paramApp.SetAttr("paramvalue", StringJoiner2.K<string, string, string>(app, "'", "''", 662, 643), 0);
          SqliteCommands.CreateAppTables(ctx, provider, conn, tranid);
          RSBItem[] rows = SqliteCommands.Query(ctx, provider, conn, "SELECT id FROM cdata_apps WHERE app_name=@app", tranid, paramApp) as RSBItem[];
          
          // Creates the app row on first use and selects it again to get its generated id.
          if (rows.Length == 0) {
            SqliteCommands.Query(ctx, provider, conn, "INSERT INTO cdata_apps (app_name) VALUES (@app)", tranid, paramApp);
            rows = SqliteCommands.Query(ctx, provider, conn, "SELECT id FROM cdata_apps WHERE app_name=@app", tranid, paramApp) as RSBItem[];
          }
          string appid = rows[0].GetAttr("id");
          // A rebuild first deletes the properties of each group in this app, then the groups
          // themselves, so the loop below re-creates them from scratch.
          if (rebuildcache) {
            paramApp = ctx.CreateItem();
            paramApp.SetAttr("paramname", "app", 0);
            paramApp.SetAttr("paramvalue", appid, 0);
            rows = SqliteCommands.Query(ctx, provider, conn, "SELECT id FROM cdata_groups WHERE app_id=@app", tranid, paramApp) as RSBItem[];
            if (rows.Length > 0) {
              for (int j = 0; j < rows.Length; j++) {
                RSBItem id = rows[j];
                paramApp = ctx.CreateItem();
                paramApp.SetAttr("paramname#", "group");
                paramApp.SetAttr("paramvalue#", id.GetAttr("id"));
                SqliteCommands.Query(ctx, provider, conn, "DELETE FROM cdata_properties WHERE group_id=@group", tranid, paramApp);
              }
            }
            paramApp = ctx.CreateItem();
            paramApp.SetAttr("paramname#", "app");
            paramApp.SetAttr("paramvalue#", appid);
            SqliteCommands.Query(ctx, provider, conn, "DELETE FROM cdata_groups WHERE app_id=@app", tranid, paramApp);
          }

          // Uses the names held in partnerNames at this point, selecting or inserting one
          // cdata_groups row per name in this app.
          for (int i = 0; i < partnerNames.CountItems(); i++) {
            string key = (string)partnerNames.ValueAt(i);
            ftr.SetPartnerName(key);
            paramApp = ctx.CreateItem();
            paramApp.SetAttr("paramname", "group", 0);
            paramApp.SetAttr("paramvalue", StringJoiner2.K<string, string, string>(key, "'", "''", 680, 701), 0);
            paramApp.SetAttr("paramname", "appid", 1);
            paramApp.SetAttr("paramvalue", StringJoiner2.K<string, string, string>(appid, "'", "''", 228, 241), 1);
            rows = SqliteCommands.Query(ctx, provider, conn, "SELECT id FROM cdata_groups WHERE group_name=@group AND app_id=@appid", tranid, paramApp) as RSBItem[];
            
            if (rows.Length == 0) {
              SqliteCommands.Query(ctx, provider, conn, "INSERT INTO cdata_groups (group_name, app_id) VALUES (@group, @appid)", tranid, paramApp);
              rows = SqliteCommands.Query(ctx, provider, conn, "SELECT id FROM cdata_groups WHERE group_name=@group AND app_id=@appid", tranid, paramApp) as RSBItem[];
            }
            string id1 = rows[0].GetAttr("id");
            
            // A missing friendly name falls back to the partner name, and a missing partner type
            // falls back to "AS2".
            string friendlyname = StringHelper.DefaultIfEmpty(ftr.GetSetting("FriendlyName"), (string)partnerNames.ValueAt(i));
            string type = StringHelper.DefaultIfEmpty(ftr.GetSetting("PartnerType"), "AS2");
            string automsend = ftr.GetSetting("AutomateSend");

            PropertyTable group = new PropertyTable();
            // Replaces any earlier table for this key, so state.Payload keeps only the latest
            // settings per partner.
            state.Payload.ReplaceValue(key, group);
            group.ReplaceValue("orgname", key);
            group.ReplaceValue("FriendlyName", friendlyname);
            group.ReplaceValue("PartnerType", type);
            group.ReplaceValue("AutomateSend", automsend);

            RSBItem paramProps = ctx.CreateItem();
            paramProps.SetAttr("paramname", "group_id", 0);
            paramProps.SetAttr("paramvalue", id1, 0);
            paramProps.SetAttr("paramname", "name1", 1);
            paramProps.SetAttr("paramvalue", "FriendlyName", 1);
            paramProps.SetAttr("paramname", "value1", 2);
            paramProps.SetAttr("paramvalue", friendlyname == null ? "" : friendlyname, 2);
            paramProps.SetAttr("paramname", "name2", 3);
            paramProps.SetAttr("paramvalue", "PartnerType", 3);
            paramProps.SetAttr("paramname", "value2", 4);
            paramProps.SetAttr("paramvalue", type == null ? "" : type, 4);
            paramProps.SetAttr("paramname", "name3", 5);
            paramProps.SetAttr("paramvalue", "AutomateSend", 5);
            paramProps.SetAttr("paramname", "value3", 6);
            paramProps.SetAttr("paramvalue", automsend == null ? "" : automsend, 6);
            // Writes all three properties in one REPLACE statement built from three UNION ALL
            // selects that share the same group_id.
            SqliteCommands.Query(ctx, provider, conn, "REPLACE INTO cdata_properties(group_id, prop_name, prop_value) SELECT @group_id, @name1, @value1 UNION ALL SELECT @group_id, @name2, @value2 UNION ALL SELECT @group_id, @name3, @value3", tranid, paramProps);
          }
          commit = true;
        }
        finally {
          SqliteCommands.EndTransaction(ctx, provider, conn, tranid, commit);
        }
      }
      else {
        // The read path needs the app row to exist already, because it reads rows[0] without
        // inserting.
        RSBItem paramApp = ctx.CreateItem();
        paramApp.SetAttr("paramname", "app", 0);
        paramApp.SetAttr("paramvalue", StringJoiner2.K<string, string, string>(app, "'", "''", 72, 93), 0);
        RSBItem[] rows = SqliteCommands.Query(ctx, provider, conn, "SELECT id FROM cdata_apps WHERE app_name=@app", "", paramApp) as RSBItem[];
        string appid = rows[0].GetAttr("id");
        paramApp = ctx.CreateItem();
        paramApp.SetAttr("paramname", "appid", 0);
        paramApp.SetAttr("paramvalue", appid, 0);
        rows = SqliteCommands.Query(ctx, provider, conn, "SELECT * FROM cdata_groups WHERE app_id=@appid ORDER BY group_name", "", paramApp) as RSBItem[];
        // Walks groups in group_name order; a group shows up in partnerNames only if at least one
        // of its three properties has a row.
        for (int i = 0; i < rows.Length; i++) {
          paramApp = ctx.CreateItem();
          string key = rows[i].GetAttr("id");
          string orgname = rows[i].GetAttr("group_name");
          paramApp.SetAttr("paramname", "group_id", 0);
          paramApp.SetAttr("paramvalue", key, 0);
          paramApp.SetAttr("paramname", "name1", 1);
          paramApp.SetAttr("paramvalue", "FriendlyName", 1);
          paramApp.SetAttr("paramname", "name2", 2);
          paramApp.SetAttr("paramvalue", "PartnerType", 2);
          paramApp.SetAttr("paramname", "name3", 3);
          paramApp.SetAttr("paramvalue", "AutomateSend", 3);
          RSBItem[] groupInfo = SqliteCommands.Query(ctx, provider, conn, "SELECT * FROM cdata_properties WHERE group_id=@group_id AND (prop_name=@name1 OR prop_name=@name2 OR prop_name=@name3)", "", paramApp) as RSBItem[];
          for (int j = 0; j < groupInfo.Length;  j++) {
            RSBItem item = groupInfo[j];
            PropertyTable group;
            // The first property row for a group creates its table and records the name; later
            // rows for the same group add to that table.
            if (state.Payload.ContainsKey(orgname))
              group = (PropertyTable)state.Payload.GetValue(orgname);
            else {
              group = new PropertyTable();
              group.ReplaceValue("orgname", orgname);
              partnerNames.AppendItem(orgname);
              state.Payload.ReplaceValue(orgname, group);
            }
            string propname = item.GetAttr("prop_name");
            string propval = item.GetAttr("prop_value");
            group.ReplaceValue(propname, propval);
          }
        }
      }
      // Sorts by the sortattr input; the outputs below are emitted in the order it returns.
      ItemList lstGroups = SortPartners(ctx.GetInput("sortattr"));
      for (int i = 0; i < lstGroups.CountItems(); i++) {
        string key = ObjectStack.ConvertToStringOrNull<object>(lstGroups.ValueAt(i), 679, 'ʙ');
        ctx.SetOutput("orgname", key);
        PropertyTable group = (PropertyTable)state.Payload.GetValue(key);
        // An empty or missing friendly name falls back to the partner name, in the same way the
        // write path falls back.
        ctx.SetOutput("friendlyname", StringHelper.DefaultIfEmpty(group.GetValue("FriendlyName") == null ? null : ObjectStack.ConvertToStringOrNull<object>(group.GetValue("FriendlyName"), 345, 'ŧ'), key));
        ctx.SetOutput("type", group.GetValue("PartnerType") == null ? null : group.GetValue("PartnerType").ToString());
        ctx.SetOutput("automationenabled", group.GetValue("AutomateSend") == null ? null : group.GetValue("AutomateSend").ToString());
        // Emits one item per partner, keyed by the partner name, after its four outputs have been
        // set.
        ctx.PushItem(key, (string)null);
      }
    } catch (Exception e) {
      throw As2Helpers.CreateError("ListPartners", StringHelper.ExceptionMessage(e));
    }
  }
  public void SetIndexedInput(int index, string value){}
  public void SetHeaderInput(string name, string value){}
  /// <summary>
  /// Only the name is kept and the value is ignored; each call appends a partner name to
  /// partnerNames.
  /// </summary>
  public void SetInputValue(string name, string value){partnerNames.AppendItem(name);}
  public void SetInputValues(string name, string[] values){}
  /// <summary>
  /// Maps the public sort names to payload keys and builds a sorted list of partner names keyed by
  /// that attribute.
  /// </summary>
  private ItemList SortPartners(string sortattr) {
    ItemList lstGroups = new ItemList();
    if (!StringHelper.IsNullOrEmpty(sortattr)) {
      sortattr = QuadeRix.TransferEventsBase.EncodeValue<string>(sortattr, 367, 283);
      // "orgname" maps to the empty string, which skips the sort below and leaves partnerNames in
      // its existing order.
      if (CodeLengthEncoder.AreStringsEqual<string, string>(sortattr, "orgname", 'Ā', 308))
        sortattr = "";
      else if (CodeLengthEncoder.AreStringsEqual<string, string>(sortattr, "friendlyname", 'A', 117))
        sortattr = "FriendlyName";
      else if (CodeLengthEncoder.AreStringsEqual<string, string>(sortattr, "type", '̟', 811))
        sortattr = "PartnerType";
      else if (CodeLengthEncoder.AreStringsEqual<string, string>(sortattr, "automationenabled", 'ƽ', 393))
        sortattr = "AutomateSend";
      // Unrecognized sort names pass through unchanged and are used as the payload key directly.
      if (!StringHelper.IsNullOrEmpty(sortattr)) {
        SortedList hash = new QuadeRix.ObjectSortedList();
        for (int i = 0; i < partnerNames.CountItems(); i++) {
          string key = ObjectStack.ConvertToStringOrNull<object>(partnerNames.ValueAt(i), 492, 'ǒ');
          PropertyTable group = (PropertyTable)state.Payload.GetValue(key);
          // A partner with no value for the sort attribute is sorted by its orgname instead.
          string value = (string)group.GetValue("orgname");
          if (group.GetValue(sortattr) != null)
            value = (string)group.GetValue(sortattr);
          // When two partners share a value, for example both of type "AS2", the later one has its
          // loop index (such as 1) joined to the key so that AddUnique gets a different key.
          if (hash.ContainsKey(value))
            value = StringJoiner.JoinStrings<string, string>(value, StringHelper.IntToString(i), 735, 'ʭ');
          ((QuadeRix.ObjectSortedList)hash).AddUnique(value, ObjectStack.ConvertToStringOrNull<object>(partnerNames.ValueAt(i), 863, '͡'));
        }
        IEnumerator enumerator = hash.GetValueList().GetEnumerator();
        while (enumerator.MoveNext())
          lstGroups.Add((string)enumerator.Current);
      }
    }
    // Falls back to partnerNames when sortattr was empty, mapped to "", or produced no entries.
    ItemList returnArray = lstGroups.CountItems() > 0 ? lstGroups : partnerNames;
    return returnArray;
  }

    /// <summary>
    /// Creates empty state for each instance, so the partner list and payload start empty on every
    /// new operation.
    /// </summary>
    public PartnerListOperation()
    {
      state = new StateHolder();
      partnerNames = new ItemList();
      Hashtable m = new PropertyTable();
            state.Payload = (object)m as PropertyTable;
    }

    /// <summary>
    /// Holds the per-partner payload table (one PropertyTable per partner name).
    /// </summary>
    internal sealed class StateHolder
    {
      internal PropertyTable Payload;
    }
}

}
