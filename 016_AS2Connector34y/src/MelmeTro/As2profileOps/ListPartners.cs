/*
 * Lists AS2 trading partners with their friendly name, partner type and automate-send setting,
 * using an optional database as a cache. Exec first counts whether both the partners and
 * properties tables are already listed. Unless both are found, it loads each partner through qS,
 * fills the in-memory partners map and writes rows to the two tables. When both tables exist, it
 * reads the properties table instead. Either way, the final loop emits one output item per entry
 * of partnersid, which is handed to BH.G both from FirePartner and from the database branch.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
using System.Web;

using MelmeTro;
using MelmeTro.As2Ops;

using AS2Connector32g;

namespace MelmeTro.As2profileOps
{
	/// <summary>
	///Summary description for ListPartners.
	/// </summary>
	public class ListPartners : PartnerOperationBase, RSBOperation, ql
	{

    /// <summary>
    /// Returns the operation's metadata as an rsb:info XML string; updatecache defaults to false.
    /// </summary>
    public string Info()
    {
      return "<rsb:info desc='List all trading partners'>"
        + Util.NS
        + Util.DDIN
        + NA.C
        + "<input name='updatecache' desc='When true, the cache will be updated.' def='false' />" 
        + "<output name='orgname' desc='The organization Name.' />" + "<output name='friendlyname' desc='The friendly name.' />"
        + "<output name='type' desc='Partner type'/>" + "<output name='automationenabled' desc='If true, enable automation'/>"
        + "</rsb:info>";
    }
    /// <summary>
    /// Neither field is reset in Exec, so entries persist across calls on the same instance;
    /// partners maps each partner name to its own property map.
    /// </summary>
    private Fj partnersid = new Fj();
    private Fe partners = new Fe();

    public void Exec(RSBContext ctx)
    {
      try
      {
        // Resolved only when empty, so later calls on the same instance reuse the stored path.
        if (dataDir == null || dataDir.Equals(""))
        {
          dataDir = ctx.MapPath(ctx.GetInput(Util.DATA_DIR));
        }
        string db = ctx.GetInput(NA.B);
        int count = 0;//we use this to find out which tables already exist
        // When ku.Iu(db) returns true, count stays 0 and the rebuild below runs, skipping every
        // database statement because the same check guards them.
        if (!ku.Iu(db))
        {
          // Dropping both tables leaves count at 0, which forces a rebuild.
          if (ku.Gu(ctx.GetInput("updatecache"), false))
          {
            NA.F(ctx, db, "DROP TABLE IF EXISTS partners", 1);
            NA.F(ctx, db, "DROP TABLE IF EXISTS properties", 1);
          }
          else
          {
            RSBItem[] items = NA.BW(ctx, db, 1);
            for (int i = 0; i < items.Length; i++)
            {
              String tableName = nsoftware.Sys.Internal.Public.CSystemCrypto.B(items[i].GetAttr("name"), 404, 469);
              // count reaches 2 only when both table-name checks pass across the listed items; any
              // other count takes the rebuild path.
              if (As2Info.B(tableName, "partners", 165, 192) || As2Info.B(tableName, "properties", 499, 406))
              {
                count++;
              }
            }
          }
        }
        // Rebuild path: the tables are created if needed and refilled from the data loaded through
        // qS.
        if (count != 2)
        {
          StringBuilder propInsertQuery = new StringBuilder();//we use these to create the sql query to insert data in the db
          StringBuilder partnerInsertQuery = new StringBuilder();
          if (!ku.Iu(db))
          {//create the columns if the tables don't exist
            NA.F(ctx, db, "CREATE TABLE IF NOT EXISTS partners(name TEXT NOT NULL PRIMARY KEY, UNIQUE (name))", 1);
            NA.F(ctx, db, "CREATE TABLE IF NOT EXISTS properties(partner TEXT NOT NULL, name TEXT NOT NULL, value TEXT, PRIMARY KEY (partner, name), UNIQUE (partner, name), FOREIGN KEY (partner) REFERENCES partners(name))", 1);
          }
          qS partnerId = new qS((ql)this);
          partnerId.dH(base.dataDir);
          partnerId.dA();
          for (int i = 0; i < partnersid.dM(); i++)
          {
            String name = (string)partnersid.dq(i);
            partnerId.dj(name);
            String friendlyName = ku.GG(partnerId.dT(FRIENDLY_NAME), (string)partnersid.dq(i));
            String partnerType = ku.GG(partnerId.dT(PARTNER_TYPE), "AS2");
            String automateSend = partnerId.dT(AUTOMATE_SEND);
            Fe cache = new Fe();
            partners.uF(name, cache);
            cache.uF(FRIENDLY_NAME, friendlyName);
            cache.uF(PARTNER_TYPE, partnerType);
            cache.uF(AUTOMATE_SEND, automateSend);

            // Rows are joined as SELECT ... UNION ALL SELECT ..., so two partners a and b give "
            // SELECT 'a' UNION ALL SELECT 'b'", and one INSERT covers all rows.
            if (i != 0)
            {
              partnerInsertQuery.Append(" UNION ALL");
            }
            partnerInsertQuery.Append(" SELECT '").Append(WT.C(name, "'", "''", 1010, 1007)).Append("'");

            if (i != 0)
            {
              propInsertQuery.Append(" UNION ALL");
            }
            // Each partner adds three property rows: friendly name, type and automate-send. Single
            // quotes in values are doubled, so ab'c becomes 'ab''c'.
            propInsertQuery.Append(" SELECT '").Append(WT.C(name, "'", "''", 975, 978)).Append("', '").Append(FRIENDLY_NAME).Append("', '").Append(WT.C(friendlyName, "'", "''", 110, 115)).Append("'");
            propInsertQuery.Append(" UNION ALL SELECT '").Append(WT.C(name, "'", "''", 47, 50)).Append("', '").Append(PARTNER_TYPE).Append("', '").Append(WT.C(partnerType, "'", "''", 287, 258)).Append("'");
            // A null automateSend appends nothing, so it is stored as an empty string ''.
            propInsertQuery.Append(" UNION ALL SELECT '").Append(WT.C(name, "'", "''", 143, 146)).Append("', '").Append(AUTOMATE_SEND).Append("', '").Append(automateSend == null ? null : automateSend.Replace("'", "''")).Append("'");
          }
          // Both builders are empty only when the loop ran zero times; in that case no insert is
          // issued.
          if (propInsertQuery.Length > 0 && partnerInsertQuery.Length > 0)
          {
            if (!ku.Iu(db))
            {
              // The partners rows go in first because properties.partner references
              // partners(name).
              NA.F(ctx, db, "INSERT OR REPLACE INTO partners(name) " + partnerInsertQuery.ToString(), 1);
              try
              {
                NA.F(ctx, db, "INSERT OR REPLACE INTO properties(partner, name, value) " + propInsertQuery.ToString(), 1);
              }
              catch (RSBException e)
              {// drop the columns if the insertion fails because the table was just created
                // With partners gone, the next call finds fewer than two tables and rebuilds
                // again; the exception still reaches the outer handler.
                NA.F(ctx, db, "DROP TABLE IF EXISTS partners", 1);
                throw e;
              }
            }
          }
        }
        else
        {
          // Cached path: only the three known property names are read, ordered by partner so each
          // partner's rows arrive together.
          RSBItem[] properties = NA.F(ctx, db, "SELECT * FROM properties WHERE name='" + FRIENDLY_NAME + "' OR name='" + PARTNER_TYPE + "' OR name='" + AUTOMATE_SEND + "' ORDER BY partner", 1);
          foreach (RSBItem property in properties)
          {
            string name = property.GetAttr("partner");
            Fe cache;
            // The first row for a partner creates its map and passes the name to BH.G with
            // partnersid; later rows reuse that map.
            if (MelmeTro.As2connectorOps.As2profileListPartners.C(partners, name, 383, 375))
            {
              cache = (Fe)partners.de(name);
            }
            else
            {
              cache = new Fe();
              BH.G(partnersid, name, 927, 903);
              partners.uF(name, cache);
            }
            string propName = property.GetAttr("name");
            string value = property.GetAttr("value");
            cache.uF(propName, value);
          }
        }
        //generate the results
        for (int i = 0; i < partnersid.dM(); i++)
        {
          string name = BG.C(partnersid.dq(i), 684, 747);//the name cannot be null
          ctx.SetOutput(Ne.GB, name);
          Fe cache = (Fe)partners.de(name);

          // A missing friendly name gives null as the first argument to ku.GG, with the partner
          // name as the second.
          ctx.SetOutput(Ne.r, ku.GG(cache.de(FRIENDLY_NAME) == null ? null : BG.C(cache.de(FRIENDLY_NAME), 560, 631), name));
          ctx.SetOutput(Ne.GC, cache.de(PARTNER_TYPE) == null ? null : cache.de(PARTNER_TYPE).ToString());
          ctx.SetOutput(Ne.oe, cache.de(AUTOMATE_SEND) == null ? null : cache.de(AUTOMATE_SEND).ToString());
          // The item is pushed only after all four outputs for this partner are set.
          ctx.PushItem(name, (string)null);
        }
      }
      catch (Exception e)
      {
        // Every failure is rethrown as an exception from Util.CreateException labelled
        // ListPartners.
        throw Util.CreateException("ListPartners", ku.II(e));
      }
    }
    /// <summary>
    /// Errors reported through this callback are ignored.
    /// </summary>
    public void FireError(int i, string s)
    {
    }

    public void FirePartner(string id, string url)
    {
      // Each reported id goes to BH.G with partnersid, the list that the loops in Exec read; the
      // url is unused.
      BH.G(partnersid, id, 826, 802);
    }

    /// <summary>
    /// Directory and property callbacks are ignored.
    /// </summary>
    public void FirePartnerDirectory(string s, string[] strings)
    {
    }

    public void FireProperty(string s, string s1)
    {
    }
	} //ListPartners
}
