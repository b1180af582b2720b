/*
 * Callback that turns the items fired by an operation into column records in Rows. FireItem reads
 * each item's attribute set and branches on info:type. An untyped item adds a column built from
 * plain attributes, a summary item records the title, and a data item appends a column carrying
 * its value in Tag. Items with any other type are ignored. Rows and the titles accumulate across
 * calls and are never reset. The static helpers return the current UTC time, an encoding's
 * preamble and exported DSA parameters.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using MelmeTro;

namespace shared30l
{
	internal sealed class ItemResultCallback: RSBCallback
	{
		public StringList Rows   = new StringList();
		public String  SummaryTitle = "";
		public String Title = "";

		public void FireItem(RSBItem item)
		{
			// The cast requires each item to be an RssItemWrapper; any other item type throws
			// InvalidCastException.
			ItemAttributes attributes = ((RssItemWrapper)item).GetAttrSet();
			ColumnInfo column;

			if(attributes.GetAttr("info:type") == null)
			{
				column = new ColumnInfo();
				column.Name = WebUtils.StripScheme(attributes.GetFirstValue("columnname", false));
				column.DataType = attributes.GetFirstValue("datatype", false);
				column.Description = attributes.GetFirstValue("description", false);
				column.IsKey = attributes.GetFirstValue("iskey", false);
                // Untyped items go through Asn1Object.AddOrIndexOf, while data items below are
                // appended directly with Add.
                Asn1Object.AddOrIndexOf(this.Rows, column, 152, 148);
            }
            else if (StringChecks.AreEqual(attributes.GetAttr("info:type"), "summary", 826, 857))
            {
                // Both title fields get the same value, and a later summary item overwrites an
                // earlier one.
                this.SummaryTitle = attributes.GetAttr("info:title");
                this.Title = attributes.GetAttr("info:title");
            }
            else if (StringChecks.AreEqual(attributes.GetAttr("info:type"), "data", 485, 390))
            {
                column = new ColumnInfo();
                column.Name = WebUtils.StripScheme(attributes.GetFirstValue("info:name", false));
                column.DataType = attributes.GetFirstValue("info:datatype", false);
                column.Description = attributes.GetFirstValue("info:description", false);
                column.IsKey = attributes.GetFirstValue("info:iskey", false);
                column.Tag = attributes.GetFirstValue("info:value", false);
                this.Rows.Add(column);
            }
        }

        internal static DateTime CurrentUtcTime(int a, int b)
        {
            return DateTime.UtcNow;
        }

        internal static byte[] GetEncodingPreamble(Encoding encoding, int a, int b)
        {
            return encoding.GetPreamble();
        }

        internal static DSAParameters ExportDsaParameters(DSA dsa, bool includePrivate, int a, int b)
        {
            return dsa.ExportParameters(includePrivate);
        }
    }
}
