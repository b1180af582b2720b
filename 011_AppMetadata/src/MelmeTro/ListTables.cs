/*
 * Lists the sheets of one spreadsheet file as table names. Exec checks the excelfile input,
 * records the file's full path and short name, then calls the excelListSheets operation with
 * itself as callback. FireItem gathers the returned items into results, and Exec pushes one
 * tablename output per item. Exec must run before FireItem, which relies on inContext.
 */
using System;
using System.IO;

using MelmeTro;

namespace MelmeTro {
	namespace ExceladoOps {
		public class ListTables : RSBOperation, RSBCallback {

			/// <summary>
			/// Reused as the callback buffer: cleared before each excelListSheets call and refilled
			/// by FireItem.
			/// </summary>
			private App.Metadata.ItemList<RSBItem> results = new App.Metadata.ItemList<RSBItem>();
			private RSBContext inContext = null;
			public void Exec(RSBContext ctx) {
				inContext = ctx;
				results.Clear();

				RSBItem item = inContext.CreateItem();
				String excelFile = ctx.GetInput("excelfile");
				if (excelFile == null || excelFile.Equals("")) {
					throw new RSBException("file:name", "An excel file must be specified.");
				}

				App.Metadata.FileEntry2 excel = new App.Metadata.FileEntry2(excelFile);
				if (!excel.Exists() || !excel.IsFile()) {
					throw new RSBException("file:name", "The excel file does not exist.");
				}

				item = inContext.CreateItem();
				item.SetAttr("file:fullname", excelFile);
				string excelFileName = GetFileName(excelFile);
				item.SetAttr("file:name", excelFileName);
				results.Add(item);

				App.Metadata.ItemList<RSBItem> verboseResults = new App.Metadata.ItemList<RSBItem>();
				// results is copied out because the loop below clears it and refills it with sheet
				// items.
				for (int i = 0; i < results.Nu(); i++) {
					verboseResults.Add(results.uk(i));
				}

				using (App.Metadata.ItemEnumerator<RSBItem> fileItems = verboseResults.uZ()) {
					while (fileItems.MoveNext()) {
						RSBItem result = fileItems.Current;
						results.Clear();
						string file = result.GetAttr("file:name");
						try {
							file = App.Metadata.Utility.GetFileNameWithoutExtension(inContext, file);
						}
						catch (IOException) { }
						item = inContext.CreateItem();
						item.SetAttr("file", result.GetAttr("file:fullname"));
						item.SetAttr("includecustomnames", "true");
						ctx.Call("excelListSheets", item, this);

						using (App.Metadata.ItemEnumerator<RSBItem> sheets = results.uZ()) {
							while (sheets.MoveNext()) {
								RSBItem result2 = sheets.Current;
								string sheetName = result2.GetAttr("excel:sheet");
								// Items with no excel:sheet value use excel:customname instead.
								if (App.Metadata.Utility.IsNullOrEmpty(sheetName)) {
									sheetName = result2.GetAttr("excel:customname");
								}
								ctx.SetOutput("tablename", sheetName);
								ctx.PushItem();
							}
						}
					}
				}

				results.Clear();
			}

			public static string GetFileName(string excelfile) {
				String f = excelfile;
				bool t = true;

				// Repeats until neither separator occurs past index 0, cutting at the last
				// backslash and the last slash with StringHelper.L; a separator at index 0 starts
				// no pass.
				while (t) {
					t = false;
					int bulk;

					if (( bulk = f.LastIndexOf("\\") ) > 0) {
						f = App.Metadata.StringHelper.L(f, bulk + 1, f.Length);
						t = true;
					}
					if (( bulk = f.LastIndexOf("/") ) > 0) {
						f = App.Metadata.StringHelper.L(f, bulk + 1, f.Length);
						t = true;
					}
				}
				return f;
			}

			/// <summary>
			/// Returns a fixed descriptor with one required excelfile input and one tablename
			/// output.
			/// </summary>
			public string Info() {
				System.String info = "<rsb:info" + "                     desc='Returns a list of Excel tables for ADO.NET.'>" + "<ns prefix='excelado'         name='http://www.melmetro.com/ns?ExceladoOps/v2/' />" + "<input name='excelfile'       desc='The location of the excel file.' required='true' />\r\n"
						+ "<output name='tablename'      desc='The name of the table as it will appear ADO.NET.' /></rsb:info>";

				return info;
			}

			/// <summary>
			/// Copies each callback item into a fresh item from inContext before storing it in
			/// results.
			/// </summary>
			public void FireItem(RSBItem item) {
				RSBItem tempItem = inContext.CreateItem();
				App.Metadata.Utility.CopyAttributes(item, tempItem, false);
				results.Add(tempItem);
			}
		}
	}
}
