/*
 * Presents a list of RSBItem rows as a string-typed result set whose columns come from the
 * attribute names found across the rows. The constructor looks up the table's column metadata to
 * get sizes and then builds the column list. Callers step through the rows with CanEdit, which
 * advances the cursor, and read cells from the current row with GetValue. HasNext reports whether
 * the cursor is on a row, and Reset drops the rows.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Net.Mail;
using System.Net.Mime;

using MelmeTro;


namespace App.Metadata {
	#region Statement
	
	internal class RowReader : ResultSource {
		private CacheConnection connection;
		private ItemList<MelmeTro.RSBItem> columns = new ItemList<MelmeTro.RSBItem>();
		private ItemList<MelmeTro.RSBItem> rows = null;
		private ItemList<MelmeTro.RSBItem> tableColumns = new ItemList<MelmeTro.RSBItem>();
		/// <summary>
		/// Starts before the first row, so HasNext is false and GetValue must not be called until
		/// CanEdit has advanced the cursor.
		/// </summary>
		private int position = - 1;
		
		private string separator = ";";
		private ItemMap<int, int> indexMap = new ItemMap<int, int>();
		
		#region [Constructor zone]
		
		public RowReader(string table, ItemList<string> columnNames, ItemList<MelmeTro.RSBItem> items, CacheConnection cacheConnection) {
			rows = items;
			connection = cacheConnection;
			
			try {
				// A failed lookup is ignored and leaves the list empty, so every column then falls
				// back to MetadataHelper.DefaultLength.
				tableColumns = cacheConnection.GetTableItems(table);
			} catch (System.Exception) {
			}		
			
			this.BuildColumns(table, columnNames, cacheConnection.IsMetadataSynced());
		}

		private void BuildColumns(string table, ItemList<string> columnNames, bool singleValue) {
			bool selectAll = false;
			
			columns.Clear();
			
			// An empty name list, or one that contains "*", counts as select-all, and "*" together
			// with other names is rejected.
			if (columnNames.Nu() == 0 || columnNames.IndexOf("*") >= 0) {
				selectAll = true;
			}
			
			if (selectAll) {
				if (columnNames.Nu() > 1) {
					throw new MelmeTro.RSBException("", "'*' must be the only column in the query when used.");
				}
			}
			
			this.AddColumns(table, singleValue);
		}		
		
		/// <summary>
		/// Walks every attribute of every row in order, so columns appear in first-seen order,
		/// ordinals count across all of them, and the added list drops duplicates. An attribute
		/// with 3 values becomes the columns "tag#", "tag#1", "tag#2" and "tag#3". When singleValue
		/// is set the count is clamped to 1, giving just "tag".
		/// </summary>
		private void AddColumns(string table, bool singleValue) {
			if (rows.Nu() == 0) {
				return;
			}
			
			int ordinal = 0;
			ItemList<string> added = new ItemList<string>();
			
			for (int i = 0; i < rows.Nu(); i ++) {
				MelmeTro.RSBItem row = rows.uk(i);
				string[] attrs = row.ListAttrs();
				
				for (int j = 0; j < attrs.Length; j ++) {
					string attr = attrs[j];
					
					int count = row.GetAttrCount(attr);
					
					if (singleValue) {
						count = count > 0 ? 1 : 0;
					}
					
					if (count > 1) {
						string joinedName = attr + "#";
						
						if (!added.Contains(joinedName)) {
							MelmeTro.RSBItem column = this.CreateColumn(table, joinedName, ordinal ++);
							columns.Add(column);
							added.Add(joinedName);
						}
					}
					
					for (int k = 0; k < count; k ++) {
						string name;
						
						if (count > 1) {
							name = attr + "#" + Utility.IntToString(k + 1);
						} else {
							name = attr;
						}
						
						if (!added.Contains(name)) {
							MelmeTro.RSBItem column = this.CreateColumn(table, name, ordinal ++);
							columns.Add(column);
							added.Add(name);
						}
					}
				}
			}
		}

		private MelmeTro.RSBItem CreateColumn(string table, string name, int ordinal) {
			MelmeTro.RSBItem existing = FindColumn(name);
			string size = null;
			
			// The size comes from the table column whose info:name matches through
			// StringHelper.ut, or from MetadataHelper.DefaultLength when that value is missing or
			// empty.
			if (existing != null) {
				size = existing.GetAttr("info:columnsize");
			}
			
			if (size == null || size.Length <= 0) {
				size = MetadataHelper.DefaultLength;
			}
			
			MelmeTro.RSBItem column = MetadataHelper.BuildColumnItemFull(table, name, size, ordinal, "string", false, true, null, "", "", "");
			
			return column;
		}
	
		private MelmeTro.RSBItem FindColumn(string name) {
			foreach (MelmeTro.RSBItem column in tableColumns) {
				if (StringHelper.ut(name, column.GetAttr("info:name")))
					return column;
			}
			
			return null;
		}
		#endregion
		
		#region [Functions]
		
		public override System.Collections.Generic.List<MelmeTro.RSBItem> GetItems() {
			System.Collections.Generic.List<MelmeTro.RSBItem> items = columns;
			return items;
		}
		
		public override System.Data.DataTable ToTable() {
			System.Data.DataTable table = MetadataTableBuilder.CreateTable(columns);
			return table;
		}
		
		/// <summary>
		/// Advances the cursor before testing it, so the first call moves it from -1 to 0 and
		/// returns whether that position is below rows.Nu().
		/// </summary>
		public override bool CanEdit() {
			bool result;
			
			if (rows == null) {
				result = false;
			} else {
				position ++;
				
				result = position < rows.Nu();
			}
			
			return result;
		}
		
		public override bool HasNext() {
			bool result;
			
			if (rows == null) {
				result = false;
			} else if (position < 0) {
				result = false;
			} else if (position >= rows.Nu()) {
				result = false;
			} else {
				result = true;
			}
			
			return result;
		}
		
		public override object GetValue(int index) {
			if (index < 0 || index >= columns.Nu()) {
				throw new System.Exception("IndexOutOfRangeException");
			}
			
			MelmeTro.RSBItem column = columns.uk(index);
			
			string name = column.GetAttr(MetadataHelper.ColumnNameAttr, 0);
			MelmeTro.RSBItem row = rows.uk(position);
			
			object value = null;
			int count = row.GetAttrCount(name);
			// A missing attribute yields null, and multiple values are concatenated with the
			// separator after each one, so values a and b give "a;b;".
			if (count == 0) {
				value = null;
			} else if (count == 1) {
				value = row.GetAttr(name);
			} else {
				System.Text.StringBuilder builder = new System.Text.StringBuilder();
				
				for (int i = 0; i < count; i ++) {
					builder.Append(row.GetAttr(name, i));
					builder.Append(this.separator);
				}
				
				value = builder.ToString();
			}
			
			return value;
		}
		
		public override void Reset() {
			rows = null;
			position = - 1;
		}
		
		public override bool IsValid() {
			bool result = rows.Nu() > 0;
			return result;
		}
		
		#endregion
	}
	#endregion
}
