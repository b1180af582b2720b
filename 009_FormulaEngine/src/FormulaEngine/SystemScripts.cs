/*
 * Keeps the text of the connector's built-in scripts in one shared table and hands it out by name.
 * The static constructor fills the table once. Names ending in .RSD hold the system tables for
 * connecting, disconnecting, listing tables, views and columns, and reading or writing rows; names
 * ending in .RSB hold workbook operations that add or remove a named range or create a worksheet.
 * Most scripts copy connection settings and inputs into the global item, then call one named
 * operation with it. In SYS_DATA the body is picked by request method: GET queries with the
 * request's criteria, order and limit, MERGE and DELETE throw code 500 without an ID, and MERGE
 * and Post send every input except table, @x-http-method and id as cell and value pairs, so an
 * input of table, id 3 and Name Bob sends just Name and Bob, with Id 3 held separately. GetScript
 * returns one script's text, or null for an unknown name, and GetScriptNames lists the names.
 */
using System;
using System.Xml.XPath;

namespace FormulaEngine
{
	//scripts for the connector.
	internal class SystemScripts
	{
		/// <summary>
		/// Maps each script name, such as SYS_DATA.RSD, to its full script text. It is static, so
		/// every caller shares the same entries, and only the static constructor writes to it;
		/// nothing else in this class adds or removes entries afterwards.
		/// </summary>
		private static GenericTable<string, string> scripts; //used to store a hashtable of scripts.

		/// <summary>
		/// Private, so the class cannot be instantiated and all access goes through the static
		/// members.
		/// </summary>
		private SystemScripts() { }

		/// <summary>
		/// Runs once, before the first use of GetScript or GetScriptNames, so the table is complete
		/// by the time either one reads it. SYS_CONNECT, registered first, throws code 501 when the
		/// connection has no ExcelFile and copies the optional version. It then calls
		/// exceladoListTables with the global item and pushes no rows, so a connection test reports
		/// only whether the checks and that call complete.
		/// </summary>
		static SystemScripts()
		{
			// SYS_DATA, registered next, fills in defaults for settings the connection leaves out:
			// AllowFormula true, Header true, Orientation Vertical, Recalculate true and
			// IgnoreCalcError false, while ExcelFile is required (code 501). Header and
			// Orientation then choose headerlocation with case-insensitive checks: true with
			// Vertical gives TOP, true with any other orientation gives LEFT, false with Vertical
			// gives NONE, and otherwise NONEVERTICAL. With none of these settings given, the
			// defaults lead to TOP. The sheet comes from the Table input, and Id starts empty and
			// is replaced by the ID input when one is present.
			scripts = new GenericTable<string, string>();

			//add all scripts.
			scripts.Exchange("SYS_CONNECT.RSD", "<rsb:script xmlns:rsb=\"http://www.melmetro.com/ns/rsbscript/2\">" + 
			"  <rsb:info title=\"Sys_Connect\" description=\"This is a system table that allows you to test a connection.\">" + 
			"    <input name=\"ExcelFile\" desc=\"The name of the Excel file to connect.\" />" + 
			"  </rsb:info>" + 
			"  <rsb:check attr=\"_connection.ExcelFile\">" + 
			"    <rsb:set attr=\"global.excelfile\" value=\"[_connection.ExcelFile]\" />" + 
			"    <rsb:else>" + 
			"      <rsb:throw code=\"501\" desc=\"You must specify an Excel file to connect.\" />" + 
			"    </rsb:else>" + 
			"  </rsb:check>" + 
			"  " + 
			"  <rsb:check attr=\"_connection.version\">" + 
			"    <rsb:set attr=\"global.version\" value=\"[_connection.version]\"/>" + 
			"  </rsb:check>" + 
			"  " +  
			"  <rsb:call op=\"exceladoListTables\" input=\"global\"/>" + 
			"</rsb:script>"
			);


			//add all scripts.
			scripts.Exchange("SYS_DATA.RSD", "<rsb:script xmlns:rsb=\"http://www.melmetro.com/ns/rsbscript/2\">" + 
			"    <rsb:info title=\"sys_data\" description=\"This is a system table which provides data from the specified Excel Spreadsheet. Normally you do not use this table directly. It is used when you access data from custom lists.\">" + 
			"        <attr name=\"Id\" desc=\"Name of the item being passed in.\" key=\"true\"/>" + 
			"        <input name=\"*\" desc=\"Input varies depending on the table.\"/>" +
			"        <input name=\"Table\" desc=\"The name of the table.\" required=\"true\"/>" + 
			"    </rsb:info>" + 
			"    <rsb:check attr=\"_connection.AllowFormula\">" + 
			"	    <rsb:set attr=\"global.AllowFormula\" value=\"[_connection.AllowFormula]\"/>" + 
			"        <rsb:else>" + 
			"            <rsb:set attr=\"global.AllowFormula\" value=\"true\"/>" + 
			"        </rsb:else>" + 
			"    </rsb:check>" + 
			"    <rsb:check attr=\"_connection.Header\">" + 
			"        <rsb:set attr=\"global.Header\" value=\"[_connection.Header]\"/>" +
			"        <rsb:else>" +
			"            <rsb:set attr=\"global.Header\" value=\"true\"/>" +
			"        </rsb:else>" +
			"    </rsb:check>" +
			"    <rsb:check attr=\"_connection.Orientation\">" +
			"        <rsb:set attr=\"global.Orientation\" value=\"[_connection.Orientation]\"/>" + 
			"        <rsb:else>" + 
			"            <rsb:set attr=\"global.Orientation\" value=\"Vertical\" />" + 
			"        </rsb:else>" + 
			"    </rsb:check>" + 
			"    <rsb:check attr=\"_connection.Recalculate\">" + 
			"        <rsb:set attr=\"global.Recalculate\" value=\"[_connection.Recalculate]\"/>" + 
			"        <rsb:else>" + 
			"            <rsb:set attr=\"global.Recalculate\" value=\"true\"/>" + 
			"        </rsb:else>" +  
			"    </rsb:check>" +
			"    <rsb:check attr=\"_connection.IgnoreCalcError\">" + 
			"        <rsb:set attr=\"global.IgnoreCalcError\" value=\"[_connection.IgnoreCalcError]\"/>" + 
			"        <rsb:else>" + 
			"            <rsb:set attr=\"global.IgnoreCalcError\" value=\"false\"/>" + 
			"        </rsb:else>" + 
			"    </rsb:check>" + 
			"    <rsb:check attr=\"_connection.Logfile\">" + 
			"        <rsb:set attr=\"global.Logfile\" value=\"[_connection.Logfile]\"/>" + 
			"    </rsb:check>" + 
			"    <rsb:check attr=\"_connection.ExcelFile\">" + 
			"        <rsb:set attr=\"global.file\" value=\"[_connection.ExcelFile]\"/>" + 
			"        <rsb:else>" + 
			"            <rsb:throw code=\"501\" desc=\"You must specify an Excel file to connect.\"/>" + 
			"        </rsb:else>" + 
			"    </rsb:check>" + 		
			"    <rsb:check attr=\"_connection.version\">" + 
			"        <rsb:set attr=\"global.version\" value=\"[_connection.version]\"/>" + 
			"    </rsb:check>" +
				"\t\t<rsb:check attr=\"_connection._hashcode\">" +
					"        <rsb:set attr=\"global.ConnectionId\" value=\"[_connection._hashcode]\"/>" +
				"\t</rsb:check>" +
				"\t\t<rsb:check attr=\"_connection.PageSize\">" +
					"\t\t<rsb:set attr=\"global.PageSize\" value=\"[_connection.PageSize]\"/>" +
				"\t</rsb:check>" +
				"\t\t<rsb:check attr=\"_connection.TempDb\">" +
					"\t\t<rsb:set attr=\"global.TempDb\" value=\"[_connection.TempDb]\"/>" +
				"\t</rsb:check>" +
			"    <rsb:check attr=\"_connection.AutoDiscoverColumnType\">" + 
			"        <rsb:set attr=\"global.AutoDiscoverColumnType\" value=\"[_connection.AutoDiscoverColumnType]\"/>" + 
			"    </rsb:check>    " + 		
			"    <rsb:check attr=\"_connection.FormulaExtension\">" + 
			"        <rsb:set attr=\"global.FormulaExtension\" value=\"[_connection.FormulaExtension]\"/>" + 
			"    </rsb:check>" + 	
			"    <rsb:set attr=\"global.EmptyValueReadMode\" value=\"[_connection.EmptyValueReadMode]\"/>" + 		
			"    <rsb:set attr=\"global.NullValueReadMode\" value=\"[_connection.NullValueReadMode]\"/>" + 		
			"        <rsb:set attr=\"global.excelfile\" value=\"[_connection.ExcelFile]\"/>" +
			"    <rsb:set attr=\"global.sheet\" value=\"[_input.Table]\"/>" + 
	
			"    <rsb:equals attr=\"global.Header\" value=\"true\" case=\"ignore\">" + 
			"        <rsb:equals attr=\"global.Orientation\" value=\"vertical\" case=\"ignore\">" + 
			"            <rsb:set attr=\"global.headerlocation\" value=\"TOP\" />" + 
			"            <rsb:else>" + 
			"                <rsb:set attr=\"global.headerlocation\" value=\"LEFT\"/>" + 
			"            </rsb:else>" + 
			"        </rsb:equals>" + 
			"        <rsb:else>" + 
			"            <rsb:equals attr=\"global.Orientation\" value=\"vertical\" case=\"ignore\">" + 
			"                <rsb:set attr=\"global.headerlocation\" value=\"NONE\" />" + 
			"                <rsb:else>" + 
			"                    <rsb:set attr=\"global.headerlocation\" value=\"NONEVERTICAL\"/>" + 
			"                </rsb:else>" + 
			"            </rsb:equals>" + 
			"        </rsb:else>" + 
			"    </rsb:equals>" + 
			"    <rsb:set attr=\"global.Id\" value=\"\"/>" + 
			"    <rsb:check attr=\"_input.ID\">" + 
			"        <rsb:set attr=\"global.Id\" value=\"[_input.ID]\"/>" + 
			"    </rsb:check>" + 
			"    <rsb:script method=\"GET\">" + 
			"        <rsb:set attr=\"_meta.sys:attr@name#1\" value=\"id\"/>" + 
			"        <rsb:set attr=\"_meta.sys:attr@key#1\" value=\"true\"/>" + 
			"        <rsb:set attr=\"global.query\" value=\"\"/>" + 
			"        <rsb:set attr=\"global.criteria\" value=\"[_query.Criteriaq]\"/>" +
			"        <rsb:set attr=\"global.orderby\" value=\"[_query.OrderByq]\"/>" +
			"        <rsb:set attr=\"global.limit\" value=\"[_query.Limit]\"/>" +
			"        <rsb:call op=\"excelQuery\" input=\"global\" ignoreprefix=\"excel\" out=\"out\">" + 
			"            <rsb:push item=\"out\"/>" + 
			"        </rsb:call>" + 
			"    </rsb:script>" + 
			"    <rsb:script method=\"MERGE\">" + 
			"        <rsb:check attr=\"_input.ID\">" + 
			"            <rsb:else>" + 
			"                <rsb:throw code=\"500\" desc=\"Id must be provided to do the operation.\"/>" + 
			"            </rsb:else>" + 
			"        </rsb:check>" + 
			"        <rsb:enum item=\"_input\" attr=\"*\">" + 
			"            <rsb:set attr=\"global.bflag\" value=\"true\"/>" + 
			"            <rsb:equals attr=\"_attr\" value=\"table\">" + 
			"                <rsb:set attr=\"global.bflag\" value=\"false\"/>" + 
			"            </rsb:equals>" + 
			"            <rsb:equals attr=\"_attr\" value=\"@x-http-method\">" + 
			"                <rsb:set attr=\"global.bflag\" value=\"false\"/>" + 
			"            </rsb:equals>" + 
			"            <rsb:equals attr=\"_attr\" value=\"id\">" + 
			"                <rsb:set attr=\"global.Id\" value=\"[_value]\"/>" + 
			"                <rsb:set attr=\"global.bflag\" value=\"false\"/>" + 
			"            </rsb:equals>" + 
			"            <rsb:equals attr=\"global.bflag\" value=\"true\">" + 
			"                <rsb:set attr=\"global.cell#\" value=\"[_attr]\"/>" +
			"				<rsb:set attr=\"global.value#\" value=\"[_value]\" />" + 
			"            </rsb:equals>" + 
			"        </rsb:enum>" + 
			"        <rsb:call op=\"excelUpdateRow\" input=\"global\" output=\"outi\">" + 
			"            <rsb:set attr=\"toout.Id\" value=\"[global.Id]\"/>" + 
			"            <rsb:push item=\"toout\"/>" + 
			"        </rsb:call>" + 
			"    </rsb:script>" + 
			"    <rsb:script method=\"Post\">" + 
			"        <rsb:enum item=\"_input\" attr=\"*\">" + 
			"            <rsb:set attr=\"global.bflag\" value=\"true\"/>" + 
			"            <rsb:equals attr=\"_attr\" value=\"table\">" + 
			"                <rsb:set attr=\"global.bflag\" value=\"false\"/>" + 
			"            </rsb:equals>" + 
			"            <rsb:equals attr=\"_attr\" value=\"@x-http-method\">" + 
			"                <rsb:set attr=\"global.bflag\" value=\"false\"/>" + 
			"            </rsb:equals>" + 
			"            <rsb:equals attr=\"_attr\" value=\"id\">" + 
			"                <rsb:set attr=\"global.Id\" value=\"[_value]\"/>" + 
			"                <rsb:set attr=\"global.bflag\" value=\"false\"/>" + 
			"            </rsb:equals>" + 
			"            <rsb:equals attr=\"global.bflag\" value=\"true\">" + 
			"                <rsb:set attr=\"global.cell#\" value=\"[_attr]\"/>" +
			"				<rsb:set attr=\"global.value#\" value=\"[_value]\" />" + 
			"            </rsb:equals>" + 
			"        </rsb:enum>" + 
			"        <rsb:call op=\"excelAppend\" input=\"global\" output=\"outi\">" + 
			"            <rsb:set attr=\"toout.Id\" value=\"[outi.Id]\"/>" + 
			"            <rsb:push item=\"toout\"/>" + 
			"        </rsb:call>" + 
			"    </rsb:script>" + 
			"    <rsb:script method=\"DELETE\">" + 
			"        <rsb:check attr=\"_input.ID\">" + 
			"            <rsb:else>" + 
			"                <rsb:throw code=\"500\" desc=\"Id must be provided to do the operation.\"/>" + 
			"            </rsb:else>" + 
			"        </rsb:check>" + 
			"        <rsb:set attr=\"global.count\" value=\"1\"/>" + 
			"        <rsb:call op=\"excelDeleteRow\" input=\"global\" output=\"outi\">" + 
			"            <rsb:set attr=\"toout.Id\" value=\"[global.Id]\"/>" + 
			"            <rsb:push item=\"toout\"/>" + 
			"        </rsb:call>" + 
			"    </rsb:script>" +
			"</rsb:script>"
			);

			// The disconnect script declares no inputs. It sets a ConnectionId attribute from the
			// connection and calls excelCloseConnection without naming an input item, unlike every
			// other call registered here.
			scripts.Exchange("SYS_DISCONNECT.RSD", "<rsb:script xmlns:rsb=\"http://www.melmetro.com/ns/rsbscript/2\">" + 
			"  <rsb:info title=\"sys_disconnect\" description=\"This is a system table that allows you to disconnect a connection.\">" +
			"  </rsb:info>" + 
			"  <rsb:set attr=\"ConnectionId\" value=\"[_connection._hashCode]\"/>" + 
			"  <rsb:call op=\"excelCloseConnection\"/>" +  
			"  </rsb:script>"
			);

			// Describes one sheet's columns by reading only its header: headeronly is true, limit
			// is 1, recalculation is off and calculation errors are ignored. ExcelFile is required
			// (code 501). headerlocation is set only when the connection has a Header setting,
			// using the same four-way choice as SYS_DATA but read straight from the connection.
			// Each column the call returns becomes one row with its data type and the requested
			// TableName. A column named Id, in any letter case, is reported as the read-only key;
			// every other column is reported as writable and not a key.
			scripts.Exchange("SYS_TABLECOLUMNS.RSD", "<rsb:script xmlns:rsb=\"http://www.melmetro.com/ns/rsbscript/2\">" + 
			"    <rsb:info title=\"sys_tablecolumns\" description=\"This scripts lists the table-columns.\">" + 
			"        <attr name=\"ColumnName\" desc=\"The name of the column.\"/>" + 
			"        <attr name=\"IsKey\" desc=\"Whether or no the column is a key.\" xs:type=\"boolean\"/>" + 
			"        <attr name=\"SystemDataType\" desc=\"The datatype of the column.\"/>" + 
			"        <attr name=\"IsReadOnly\" desc=\"Whether or not the column is read-only.\" xs:type=\"boolean\"/>" + 
			"        <attr name=\"Description\" desc=\"The description of the column.\"/>" + 
			"        <input name=\"TableName\" desc=\"The name of the table to describe.\"/>" + 
			"    </rsb:info>" + 
			"    <rsb:check attr=\"_connection.ExcelFile\">" + 
			"        <rsb:set attr=\"global.file\" value=\"[_connection.ExcelFile]\"/>" + 
			"        <rsb:else>" + 
			"            <rsb:throw code=\"501\" desc=\"You must specify an Excel file to connect.\"/>" + 
			"        </rsb:else>" + 
			"    </rsb:check>" + 
			"    <rsb:check attr=\"_connection.version\">" + 
			"        <rsb:set attr=\"global.version\" value=\"[_connection.version]\"/>" + 
			"    </rsb:check>" + 
			"    <rsb:check attr=\"_connection.AutoDiscoverColumnType\">" + 
			"        <rsb:set attr=\"global.AutoDiscoverColumnType\" value=\"[_connection.AutoDiscoverColumnType]\"/>" + 
			"    </rsb:check>" + 
			"    <rsb:check attr=\"_connection.EmptyTextMode\">" + 
			"        <rsb:set attr=\"global.EmptyTextMode\" value=\"[_connection.EmptyTextMode]\"/>" + 
			"    </rsb:check>" + 
			"    <rsb:set attr=\"global.excelfile\" value=\"[_connection.ExcelFile]\"/>" +
			"	<rsb:set attr=\"global.recalculate\" value=\"false\"/>" + 
			"    <rsb:set attr=\"global.ignorecalcerror\" value=\"true\"/>" + 
			"    <rsb:set attr=\"global.sheet\" value=\"[_input.TableName]\"/>" + 
			"    <rsb:set attr=\"global.limit\" value=\"1\"/>" +  //limit 1, so that we do not read everything.
			"    <rsb:check attr=\"_connection.Header\">" + 
			"        <rsb:equals attr=\"_connection.Header\" value=\"true\" case=\"ignore\">" + 
			"            <rsb:equals attr=\"_connection.Orientation\" value=\"Vertical\" case=\"ignore\">" + 
			"                <rsb:set attr=\"global.headerlocation\" value=\"TOP\"/>" + 
			"                <rsb:else>" + 
			"                    <rsb:set attr=\"global.headerlocation\" value=\"LEFT\"/>" + 
			"                </rsb:else>" + 
			"            </rsb:equals>" + 
			"            <rsb:else>" + 
			"                <rsb:equals attr=\"_connection.Orientation\" value=\"Vertical\" case=\"ignore\">" + 
			"                    <rsb:set attr=\"global.headerlocation\" value=\"NONE\"/>" + 
			"                    <rsb:else>" + 
			"                        <rsb:set attr=\"global.headerlocation\" value=\"NONEVERTICAL\"/>" + 
			"                    </rsb:else>" + 
			"                </rsb:equals>" + 
			"            </rsb:else>" + 
			"        </rsb:equals>" + 
			"    </rsb:check>" + 
			"        <rsb:check attr=\"_connection.FormulaExtension\">" + 
			"        <rsb:set attr=\"global.FormulaExtension\" value=\"[_connection.FormulaExtension]\"/>" + 
			"    </rsb:check>" + 
			"    <rsb:set attr=\"global.headeronly\" value=\"true\"/>" + 
			"    <rsb:call op=\"excelGet\" input=\"global\" output=\"out\">" + 
			"        <!--push the primary key column-->" + 
			"        <rsb:set attr=\"column.ColumnName\" value=\"[out.ColumnName]\"/>" + 
			"        <rsb:set attr=\"column.SystemDataType\" value=\"[out.DataType]\"/>" + 
			"        <rsb:set attr=\"column.TableName\" value=\"[_input.TableName]\"/>" + 
			"        <rsb:set attr=\"column.IsKey\" value=\"false\"/>" + 
			"        <rsb:set attr=\"column.IsReadOnly\" value=\"false\"/>" + 
			"        <rsb:set attr=\"column.Description\" value=\"The column is auto generated mapped to a column in the worksheet.\"/>" + 
			"        " + 
			"        <rsb:equals attr=\"column.ColumnName\"  value=\"Id\" case=\"ignore\">" + 
			"            <rsb:set attr=\"column.IsKey\" value=\"true\"/>" + 
			"            <rsb:set attr=\"column.IsReadOnly\" value=\"true\"/>" +
			"            <rsb:set attr=\"column.Description\" value=\"The primary key of the table.\"/>" + 
			"        </rsb:equals>" + 
			"        <rsb:push item=\"column\"/>" + 
			"    </rsb:call>" + 
			"</rsb:script>"
			);

			// When a TableName input is given, it is pushed back as the only row and the list
			// operation is not called. Otherwise each table that exceladoListTables returns is
			// pushed as one row carrying its name. A missing ExcelFile throws code 501 before
			// either branch runs.
			scripts.Exchange("SYS_TABLES.RSD", "<rsb:script xmlns:rsb=\"http://www.melmetro.com/ns/rsbscript/2\">" + 
			"  <rsb:info title=\"sys_tables\" description=\"This is a system table which provides a list of tables.\">" + 
			"    <attr name=\"TableName\" desc=\"The name of the table.\" />" + 
			"  </rsb:info>" + 
			"  <rsb:check attr=_connection.ExcelFile>" + 
			"    <rsb:set attr=global.excelfile value=[_connection.ExcelFile] />" + 
			"    <rsb:else>" + 
			"      <rsb:throw code=\"501\" desc=\"You must specify an Excel file to connect.\" />" + 
			"    </rsb:else>" + 
			"  </rsb:check>" + 
			"  " + 
			"  <rsb:check attr=_connection.version>" + 
			"    <rsb:set attr=\"global.version\" value=\"[_connection.version]\"/>" + 
			"  </rsb:check>" + 
			"  " + 
			"  <rsb:check attr=\"_input.TableName\">" + 
			"    <rsb:set attr=\"table.TableName\" value=\"[_input.TableName]\" />" + 
			"    <rsb:push item=\"table\" />" + 
			"    <rsb:else>" + 
			"      <rsb:call op=\"exceladoListTables\" output=\"outTable\" input=\"global\">" + 
			"        <rsb:set attr=\"table.TableName\" value=\"[outTable.tablename]\" />" + 
			"        <rsb:push item=\"table\" />" + 
			"      </rsb:call>" + 
			"    </rsb:else>" + 
			"  </rsb:check>" + 
			"" + 
			"</rsb:script>"
			);

			// Holds only an info block with no statements, so it declares a TableName input but
			// yields no rows.
			scripts.Exchange("SYS_VIEWS.RSD", "<rsb:script xmlns:rsb=\"http://www.melmetro.com/ns/rsbscript/2\">" + 
			"  <rsb:info title=\"Sys_Views\" description=\"This is a system table which provides a listing of views.  By default, there are no views for the Excel Data Provider.\">" + 
			"    <input name=\"TableName\" desc=\"The name of the table to filter.\" default=\"\" />" + 
			"  </rsb:info>" + 
			"</rsb:script>"
			);
			
			
			//custom script.
			scripts.Exchange("ADDNAMEDRANGE.RSB", "<rsb:script xmlns:rsb=\"http://www.melmetro.com/ns/rsbscript/2\">" +
			"  <rsb:info title=\"AddNamedRange\" description=\"Add a new named range in an excel workbook.\">" +
			"    <input name=\"file\"        desc=\"The path to the Excel workbook.\" required=\"true\" />" +
			"    <input name=\"sheet\"       desc=\"The name of the Excel worksheet you want to create the Named Range in.\" default=\"sheet1\" required=\"true\"/>" +
			"    <input name=\"range\"       desc=\"The range that you want to name (for example: A1:C4).\" required=\"true\" />" + 
			"	<input name=\"name\"        desc=\"The name you want to set for the range.\" required=\"true\" />" + 
			"        <output name=\"name\"       desc=\"The custom name created.\" />" + 
			"    <output name=\"range\"      desc=\"The range specified by the name.\" />" + 
			"  </rsb:info>" + 			
			"  <rsb:set attr=\"global.file\"  value=\"[_input.file]\" />" + 
			"  <rsb:set attr=\"global.sheet\" value=\"[_input.sheet]\" />" + 
			"  <rsb:set attr=\"global.range\" value=\"[_input.range]\" />" + 
			"  <rsb:set attr=\"global.name\"  value=\"[_input.name]\" />" + 
		
			"    <rsb:check attr=_connection.version>" +
			"    <rsb:set attr=\"global.version\" value=\"[_connection.version]\"/>" +
			"  </rsb:check>" +
			
			"\t\t" + 
			"  <rsb:call op=\"excelAddNamedRange\" input=global output=\"out\" ignoreprefix=\"excel\">" + 
			"    <rsb:push item=out />" + 
			"  </rsb:call>" + 
			"</rsb:script>"
			);

			// Copies file and sheet every time, columnnames and overwrite only when they are
			// supplied, and the connection's version when it is set, then calls excelCreate with
			// the global item. Inside the call it reads the file and sheet names from the
			// operation's output, since the sheet actually created may have a different name from
			// the one asked for.
			scripts.Exchange("CREATEWORKSHEET.RSB", "<rsb:script xmlns:rsb=\"http://www.melmetro.com/ns/rsbscript/2\">" +
			"  <rsb:info title=\"CreateWorksheet\" description=\"Creates a new worksheet in an excel workbook. If the workbook does not exist, the workbook will also be created.\">" +
			"    <input name=\"file\"        desc=\"The path to the Excel workbook.\" required=\"true\" />" +
			"    <input name=\"sheet\"       desc=\"The name of the Excel worksheet to create inside the workbook.\" default=\"sheet1\" required=\"true\"/>" +
			"    <input name=\"columnnames\" desc=\"Comma-separated list of column names to add to the new spreadsheet. Column names cannot contain whitespace.\" />" + 
			"	<input name=\"overwrite\"   desc=\"If true, the file will get overwritten if it already exists.\" />" + 
			"        <output name=\"file\"       desc=\"The name of Excel workbook that has been updated.\" />" + 
			"    <output name=\"sheet\"      desc=\"The name of the Excel worksheet created inside the workbook. May be different from the 'sheet' specified if the name conflicts with an existing sheet.\" />" + 
			"  </rsb:info>" + 
			
			"  <rsb:set attr=global.file value=\"[_input.file]\" />" + 
			"  <rsb:set attr=global.sheet value=\"[_input.sheet]\" />" + 
			"  <rsb:check attr=\"_input.columnnames\">" + 
			"	<rsb:set attr=global.columnnames value=\"[_input.columnnames]\" />" + 
			"  </rsb:check>" + 
			"  <rsb:check attr=\"_input.overwrite\">" + 
			"	<rsb:set attr=global.overwrite value=\"[_input.overwrite]\" />" + 
			"  </rsb:check>" + 
		
			"  <rsb:check attr=_connection.version>" +
			"    <rsb:set attr=\"global.version\" value=\"[_connection.version]\"/>" +
			"  </rsb:check>" +
			
			"\t\t" + 
			"  <rsb:call op=\"excelCreate\" input=global output=\"out\">" + 
			"    <rsb:set attr=\"file\" value=\"[excel:file]\"/>" + 
			"    <rsb:set attr=\"sheet\" value=\"[excel:sheet]\"/>" + 
			"  </rsb:call>" + 
			"</rsb:script>"
			);

			// Passes the file, sheet and name inputs plus the connection's version to
			// excelRemoveNamedRange and pushes the operation's output item. Unlike the other
			// inputs here, file is not marked as required in the info block.
			scripts.Exchange("REMOVENAMEDRANGE.RSB", "<rsb:script xmlns:rsb=\"http://www.melmetro.com/ns/rsbscript/2\">" +
			"  <rsb:info title=\"RemoveNamedRange\" description=\"Remove a named range from an excel workbook.\">" +
			"    <input name=\"file\"        desc=\"The path to the Excel workbook.\" />" +
			"    <input name=\"sheet\"       desc=\"The name of the Excel worksheet where the Named Range is located.\" default=\"sheet1\" required=\"true\"/>" +
			"	<input name=\"name\"        desc=\"The named range you want to delete from the workbook.\" required=\"true\" />" + 
			"    <output name=\"name\"       desc=\"The name range that was deleted.\" />" + 
			"  </rsb:info>" + 			
			
			"  <rsb:set attr=\"global.file\" value=\"[_input.file]\" />" + 
			"  <rsb:set attr=\"global.sheet\" value=\"[_input.sheet]\" />" + 
			"  <rsb:set attr=\"global.name\"  value=\"[_input.name]\" />" +
		
			"    <rsb:check attr=_connection.version>" +
			"    <rsb:set attr=\"global.version\" value=\"[_connection.version]\"/>" +
			"  </rsb:check>" +
			
			"\t\t" + 
			"  <rsb:call op=\"excelRemoveNamedRange\" input=global output=\"out\" ignoreprefix=\"excel\">" + 
			"    <rsb:push item=out />" + 
			"  </rsb:call>" + 
			"</rsb:script>");
		}

		//Read a Script from hash table and return null if it doesn't exist.
		public static string GetScript(string name) 
		{
			// Stays null unless the name is found in the table.
			string script=null;
			string result;

			// ContainsKey runs first, so Lookup is called only for registered names; any other
			// name leaves script null, and null is what the caller gets back.
			if(SystemScripts.scripts.ContainsKey(name))
				script = SystemScripts.scripts.Lookup(name);

			result = script;
			return result; 
		}

		//Returns an array of names of all scripts.
		public static string[] GetScriptNames() 
		{  
			// Takes a cursor over the table's keys, which are the script names.
			ArrayListCursor cursor = SystemScripts.scripts.KeyList();
			// Sized from the entry count, giving one slot for each registered script.
			string[] names = new string[SystemScripts.scripts.CountEntries()];
			int index = 0;
			while (cursor.IsAtEnd()) 
			{
				names[index++] = (string)cursor.NextItem();
			}
			string[] result = names;
			return result; 
		}
	}
}
