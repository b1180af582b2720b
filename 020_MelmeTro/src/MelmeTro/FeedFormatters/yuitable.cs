/*
 * Renders a feed as an HTML fragment that shows a YUI DataTable. FeedStart reads the options from
 * the meta item, picks the div id in Name, and returns the script and stylesheet includes plus an
 * empty div. FormatItem runs once per item: on the first item it builds the default column and
 * field definitions, and on every item it appends a JSON row to dataVals while returning an empty
 * string. FeedEnd then writes one script block that declares the data, the DataSource and the
 * DataTable. The calls must come in the order FeedStart, FormatItem for each item, FeedEnd,
 * because all state passes through the instance fields.
 */
using System;
using System.Text;
using MelmeTro;
using MelmeTro.Formatters;
using MelmeTro.ItemFormatters;
using Formattersu;

namespace MelmeTro.FeedFormatters
{
	public class yuitable : GalveMexFormatter 
	{
		/// <summary>
		/// JavaScript source text for the column definitions, the field schema and the table
		/// configuration; while null, FormatItem or FeedEnd generates a default.
		/// </summary>
		internal string dcoldefs = null, dfields = null, dconfigs = null;
		/// <summary>
		/// dattrs holds the lower-case attributes to show as columns, dlabels holds the labels
		/// matched to them by position, and jattrs, when set, replaces dattrs as the filter for the
		/// attributes written into each row.
		/// </summary>
		internal JsonArrayList dattrs= null, dlabels = null, jattrs = null;

		/// <summary>
		/// Row object literals built so far; every row after the first starts with a comma.
		/// </summary>
		internal string dataVals = "";
		internal bool removeEmptyRows = false;
		/// <summary>
		/// Used as the div id and as the prefix of the JavaScript variable names that FeedEnd
		/// declares.
		/// </summary>
		internal string Name = "MelmeTroTable";
		/// <summary>
		/// Kept so that FormatItem can read the provider attributes; FeedEnd clears it.
		/// </summary>
		private RSBItem _metaItem = null;
		/// <summary>
		/// Counts the calls to FormatItem; a value of 1 marks the first item, which builds the
		/// defaults and gets no leading comma.
		/// </summary>
		internal int itemCount = 0;


		public string Info() 
		{
			return "<rsb:info title='[" + FormatterUtil.FormatterTypeName(this) + "]' desc='Converts a feed into a YUI datatable. Several overrides are available that allow you to format the data as you would like.'>" +
						"<ns prefix='Feed' name='http://www.melmetro.com/ns?FeedFormatter/v1'/>" +
						"<input name='YUIDivName' desc='ID of the div to be updated. This name is also used as a prefix to derive other names.' def='The name of the operation being formatted.'/>" +
						"<input name='YUITableAttrs' desc='Comma separated list of item attributes that should be rendered in the YUI table. If YUIDataColDefs is used to explicitly define fields, this is ignored.' def='A default definition containing all attributes is created.'/>" +
						"<input name='JsonAttrs' desc='Comma separated list of item attributes that should be included in the JSON object.' def='A default definition containing all attributes needed by the YUI table is created.'/>" +
						"<input name='YUITableLabels' desc='Comma separated list of labels to be used with the YUI table. These should be in the same sequence as YUITableAttrs. If YUIDataColDeds is used to explicitly define fields this is ignored.' def='A default definition containing all attributes is created.'/>" +
						"<input name='YUIRemoveEmptyRows' desc='If set to true, this setting removes rows that do not have a value (or an empty string) for all the columns in a row.' def='false'/>" +
						"<input name='YUIDataColDefs' desc='Name of a javascript object (list of hashtables) that defines the column definitions. You can use this to define formatting, resizing, sorting, etc.' def='A default definition containing all attributes is created.'/>" +
						"<input name='YUIDataFields' desc='Name of a javascript object (list of hashtables) that defines the column types.' def='A default definition containing all attributes is created.'/>" +
						"<input name='YUIDataTableConfigs' desc='Configuration object for YUI data table.' def='Default configs are used if none is specified.'/>" +
					"</rsb:info>";
		}

		public string FeedStart(RSBItem metaItem, String[] param){
			_metaItem = metaItem;
			string scripts = "";
			// An explicit YUIDivName wins. Otherwise the leading letters and digits of the
			// operation are kept up to the first other character, and the tick count is appended:
			// "getOrders.rsb" gives "getOrders_" followed by the ticks. If neither attribute is
			// present, Name keeps its current value.
			if(metaItem.GetAttr("YUIDivName") != null)
				Name = metaItem.GetAttr("YUIDivName");
			else if(metaItem.GetAttr("operation") != null){
				string op = metaItem.GetAttr("operation"), nm = "";
				for(int i = 0; i < op.Length; i++){
					char c = op[i];
					if((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9'))
						nm += c;
					else break;
				}
				nm = nm + "_" + FormatterUtil.CurrentTime().Ticks;
				Name = nm;
			}

			dcoldefs = metaItem.GetAttr("YUIDataColDefs");
			dfields = metaItem.GetAttr("YUIDataFields");
			removeEmptyRows = FormatterUtil.ParseBool(metaItem.GetAttr("YUIRemoveEmptyRows"), false);

			string tAttrs = metaItem.GetAttr("YUITableAttrs");
			string tLabels = metaItem.GetAttr("YUITableLabels");
			// Labels are matched to attributes by position, so they have no meaning without an
			// attribute list.
			if(tLabels != null && tAttrs == null)
				throw new RSBException("yuitable", "To use YUITableLabels should should also specify YUITableAttrs.");

			// Attribute names are lower-cased so that they match the lower-cased item names in
			// FormatItem; labels keep their case.
			if(tAttrs != null)
				dattrs = ReadList(tAttrs, ",", true);
			if(tLabels != null)
				dlabels = ReadList(tLabels, ",", false);
			// If either list is missing, columndefinitions (when non-empty) replaces both lists.
			// Each attribute is then passed back to InsertValue at its own index, trimmed and
			// lower-cased, with null becoming an empty string.
			if(dattrs == null || dlabels == null){
				string colDefs = metaItem.GetAttr("columndefinitions");
				if(colDefs != null && colDefs.Length > 0 )
				{
					dattrs = new JsonArrayList();
					dlabels = new JsonArrayList();

					FormatterUtil.ReadColumnDefinitions(colDefs, dlabels, dattrs);
					for(int i = 0; i < dattrs.CountItems(); i++)
					{
						object o = dattrs.ReadItem(i);
						dattrs.InsertValue(o == null ? "": Trim(o.ToString()).ToLower(), i);
					}
				}
			}
			string joAttrs = metaItem.GetAttr("JsonAttrs");
			if(joAttrs != null)
				jattrs = ReadList(joAttrs.ToLower(), ",", false);

			dconfigs = metaItem.GetAttr("YUIDataTableConfigs");

			// The div appended last must carry the id Name, because the DataTable that FeedEnd
			// creates renders into it.
			scripts = yuicore.GetScripts("/build/yahoo-dom-event/yahoo-dom-event.js,/build/dragdrop/dragdrop-min.js,/build/element/element-min.js,/build/datasource/datasource-min.js,/build/datatable/datatable-min.js", "javascript");
			scripts += yuicore.GetScripts("/build/fonts/fonts-min.css,/build/datatable/assets/skins/sam/datatable.css", "css");
			scripts += yuicore.GetScripts("clearBody", "clearBody");
			scripts += "<div id='" + Name + "'></div>";
			return scripts;
		}

		public string FormatItem(RSBItem item)
		{
			#region get tableattrs from the combination of provider and rss attributes
			// With no attribute list, the columns come from meta attributes of the form
			// "prov:NAME@...". NAME is taken from between "prov:" and the first "@", lower-cased
			// and de-duplicated: "prov:Price@ordinal" gives "price". Only names whose
			// prov:name@ordinal parses as an integer are kept, and they are sorted by that number.
			if(_metaItem != null && (dattrs == null || dattrs.CountItems() <= 0)){
				string[] attrs = _metaItem.ListAttrs("prov:*");
				if(attrs.Length > 0){
					JsonArrayList ordinals = new JsonArrayList();
					int idx = "prov:".Length;
					for(int i = 0; i < attrs.Length; i++){
						string s = attrs[i];
						int ei = s.IndexOf("@");
						// Requires an "@" that comes after the prefix; otherwise the attribute is
						// skipped.
						if(s != null && s.Length > idx && idx < ei){
							String val = EncodingHelper.Substring(s, idx, ei).ToLower();
							if(!ordinals.Contains(val))
								ordinals.Add(val);
						}
					}

					dattrs = new JsonArrayList();
					JsonArrayList props = new JsonArrayList();

					//finally, sort according to the ordinal
					for(int i = 0; i < ordinals.CountItems(); i++){
						string s = (String)ordinals.ReadItem(i);
						if(s != null && s.Length > 0){
							String val = _metaItem.GetAttr("prov:"+s+"@ordinal");
							int j = -1;
							if(!Int32.TryParse(val, out j))
								continue;
							dattrs.Add(s);
							props.Add(j);
						} 
					}

					dattrs = FormatterUtil.SortByOrdinals(dattrs, props);
				}
			}
			#endregion

			string keyVals = "";
			itemCount ++;

			// Item attribute names, sorted by SortNames, fix the column order when no dattrs
			// exists and the key order inside each row.
			String[] props1 = item.ListAttrs("*");
			props1 = FormatterUtil.SortNames(props1);


			// Only the first item defines the default columns and fields, from its own attributes;
			// each later item only adds the separating comma.
			if (itemCount == 1)
			{
				if (dcoldefs == null)
				{
					
					int h=0;
					// Columns follow dattrs in order, and label h goes with attribute h. For
					// dattrs [price, qty] and labels [Price], the result is {key:"price",
					// label:"Price",sortable:true} followed by {key:"qty",sortable:true}.
					if (dattrs != null)
					{
						for (int k = 0; k < dattrs.CountItems(); k++)
						{
							string d = (string)dattrs.GetJsonItem(k);
							if(dcoldefs == null)
								dcoldefs = "[\n";
							else
								dcoldefs = dcoldefs + ",\n";
							
							if (dlabels != null && dlabels.CountItems() > h)
							{
								dcoldefs = dcoldefs + "{key:\""+JsString(d)+"\", label:\"" + JsString(Convert.ToString(dlabels.GetJsonItem(h))) + "\",sortable:true}";
							}
							else
							{
								dcoldefs = dcoldefs + "{key:\""+JsString(d)+"\",sortable:true}";
							}
							
							h = h + 1;
						}
					}
					else
					{
						// With no dattrs, every attribute of the item becomes a column except
						// those that start with "_" or "rss:".
						for (int i = 0; i < props1.Length; i++)
						{
							if (props1[i].StartsWith("_") || props1[i].StartsWith("rss:"))
								continue;
							
							if(dcoldefs == null)
								dcoldefs = "[\n";
							else
								dcoldefs = dcoldefs + ",\n";
							
							if (dlabels != null && dlabels.CountItems() > h)
							{
								dcoldefs = dcoldefs + "{key:\""+JsString(props1[i])+"\", label:\"" + JsString(Convert.ToString(dlabels.GetJsonItem(h))) + "\",sortable:true}";
							}
							else
							{
								dcoldefs = dcoldefs + "{key:\""+JsString(props1[i])+"\",sortable:true}";
							}
							
							h = h + 1;
						}
					}
					
					// Closes the array; when no column was added, the result is "[\n]".
					dcoldefs = (dcoldefs == null ? "[" : dcoldefs) + "\n]";
				}
				if(dfields == null)
				{
					for (int i = 0; i < props1.Length; i++)
					{
						if (props1[i].StartsWith("_") || props1[i].StartsWith("rss:"))
							continue;
						
						// When dattrs is set, only item attributes whose lower-cased name is in it
						// become fields, each parsed as a string.
						if (dattrs != null && dattrs.IndexOf(props1[i].ToLower()) == -1)
							continue;

						if(dfields == null)
							dfields = "[\n";
						else
							dfields = dfields + ",\n";

						dfields = dfields + "{key:\""+JsString(props1[i])+"\",parser:\"string\"}";
					}
					dfields = (dfields == null ? "[" : dfields) + "\n]"; 
				}
			}
			else
			{
				keyVals = keyVals + ",";
			}

			keyVals = keyVals + "\n\t{";

			bool noComma=true;
			bool noRemove = false;
			for (int i = 0; i < props1.Length; i++)
			{
				if (props1[i].StartsWith("_") || props1[i].StartsWith("rss:"))
					continue;

				// jattrs, when present, alone decides which attributes enter the row; otherwise
				// dattrs does, and with neither list every non-internal attribute is written.
				if ((dattrs != null && jattrs == null && dattrs.IndexOf(props1[i].ToLower()) == -1) || (jattrs != null && jattrs.IndexOf(props1[i].ToLower()) == -1))
					continue;

				if (noComma)
				{
					noComma = false;
				}
				else
				{
					keyVals = keyVals + ",";
					
				}
				keyVals = keyVals + "\"" + JsString(props1[i]) + "\":";
				// Each value is wrapped in double quotes; a single non-empty value marks the row
				// as kept.
				string jval = tojsonlist.GetJSONValue(item, props1[i], false);

				if (jval != "")
				{
					noRemove = true;
				}
				keyVals = keyVals + "\"" + jval + "\"";
			}
			
			keyVals = keyVals + "}";

			// A row is dropped only when removeEmptyRows is on and every included value is empty,
			// which also covers a row with no included attributes.
			if(!removeEmptyRows || noRemove)
				dataVals = dataVals + keyVals;
			return "";
		}

		/// <summary>
		/// Emits the whole table: the data object, a DataSource over its items array, and a
		/// window-load handler that creates the column definitions, the schema and the DataTable.
		/// If no item was formatted, the definitions fall back to [].
		/// </summary>
		public string FeedEnd() 
		{
			
			string out1 = "<script>\n\n";
			
			string dss = Name+"DataSource";
			string cdn = Name+"ColumnDefs";
			
			out1 = out1 + "var " + Name + " = {\n items:\n[\n" + dataVals + "\n]};\n";
			out1 = out1 + "var " + dss + " = new YAHOO.util.DataSource(" + Name + ".items);  \n";
			
			
			out1 = out1 + "YAHOO.util.Event.addListener(window, 'load', function() {\n";
			
			out1 = out1 + "   YAHOO.example.Basic = function() {\n";
			
			out1 = out1 + "   var " + cdn + " = " + (dcoldefs == null ? "[]" : dcoldefs) + ";\n";
			

			out1 = out1 + dss + ".responseType =  YAHOO.util.DataSource.TYPE_JSARRAY;\n";
			out1 = out1 + dss + ".responseSchema = {\n";
			out1 = out1 + "   resultNode:\"items\",fields:" + (dfields == null ? "[]" : dfields) + "};\n";
			
			if (dconfigs == null)
			{
				out1 = out1 + "var myDataTable = new YAHOO.widget.DataTable(\"" + Name + "\"," + cdn + "," + dss + ");\n";
			} 
			else {
				// A configuration given in YUIDataTableConfigs goes in as the fourth DataTable
				// argument.
				out1 = out1 + "var myDataTable = new YAHOO.widget.DataTable(\"" + Name + "\"," + cdn + "," + dss + "," + dconfigs + ");\n";
			}
			out1 = out1 + "return { oDS: " + dss + ", oDT: myDataTable };\n";
			out1 += "}();\n";
			out1 += "});\n\n</script>\n\n";
			
			_metaItem = null;
			return out1;
			
		}

		private static string RemoveCRLF(string str)
		{
			return str.Replace("\n","").Replace("\r","");
		}

		private static string JsString(string str)
		{
			if(str == null) return "";
			StringBuilder sb = new StringBuilder(str.Length);
			foreach(char c in str)
			{
				if(c == '\\') sb.Append("\\\\");
				else if(c == '"' || c == '\'' || c == '<' || c == '>' || c == '&' || c < 0x20 || c == '\u2028' || c == '\u2029')
					sb.Append("\\u").Append(((int)c).ToString("x4"));
				else sb.Append(c);
			}
			return sb.ToString();
		}

		private static JsonArrayList ReadList(string str, string sep, bool ToLower)
		{
			// Null and empty input both return null, so callers treat an empty option the same as
			// a missing one; each entry is trimmed and, if asked, lower-cased.
			if(str == null || str.Length <= 0) return null;
			string[] arr = FormatterUtil.SplitValue(str, true, sep);
			JsonArrayList list = new JsonArrayList();
			for(int i = 0; i < arr.Length; i++)
				list.Add(ToLower ? Trim(arr[i]).ToLower() : Trim(arr[i]));
			return list;
		}

		private static string Trim(string str)
		{
			// Maps null and empty to an empty string, so callers can chain ToLower without a null
			// check.
			return str != null && str.Length > 0 ? str.Trim() : "";
		}

		internal static System.Collections.IDictionaryEnumerator GetHashtableEnumerator<T0>(T0 table, int key, char check) where T0 : System.Collections.Hashtable
		{
			return table.GetEnumerator();
		}
	}

	/// <summary>
	/// Exposes the same formatter under a second type name, with no behaviour of its own.
	/// </summary>
	public class toyuitable : yuitable
	{
		public toyuitable():base(){}
	}
}
