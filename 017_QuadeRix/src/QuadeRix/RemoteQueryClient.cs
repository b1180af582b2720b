/*
 * Wraps several remote query functions behind a stateful client that keeps the query name, user
 * group, variant, workspace mode, selection parameters, field list and a result table between
 * calls. LoadFieldList must run after the query name is set and before ExecuteQuery. It fills the
 * field and selection lists and sets isOpen, which ExecuteQuery requires and which setting a new
 * query name clears. ExecuteQuery writes one selection-table row per selection option, runs the
 * call, rebuilds the field list from LISTDESC and splits the LDATA lines into result rows.
 * Callbacks from the base connection go on to the owner when it implements IQueryListener.
 */
using System;
using System.Collections;

namespace QuadeRix
{
	internal sealed class RemoteQueryClient : RfcConnection2
	{
		
		/// <summary>
		/// StandardArea and GlobalArea match the two workspace values SetFieldLength accepts; value
		/// 1 makes each remote call carry WORKSPACE=X.
		/// </summary>
		private const int StandardArea = 0;

		
		private const int GlobalArea = 1;

		
		/// <summary>
		/// Error code of the ConnectionException that ExecuteQuery throws when the LISTDESC or
		/// LDATA table is not among the response tables.
		/// </summary>
		public const int ExecuteErrorCode = 833;

		
		/// <summary>
		/// Set only when the owner passed to the constructor implements IQueryListener; while it is
		/// null, the four callback overrides below do nothing.
		/// </summary>
		private IQueryListener listener;

		
		/// <summary>
		/// Workspace mode, kept to 0 or 1 by SetFieldLength and set back to 0 by InitializeState.
		/// </summary>
		private int workspace;

		
		/// <summary>
		/// Index into selectionParameters used by the selected-row accessors. It is -1 after
		/// InitializeState, so those accessors throw until SetSelectionIndex picks a valid entry.
		/// </summary>
		private int selectionIndex;

		
		/// <summary>
		/// Sent as QUERY. An empty name makes LoadFieldList and ExecuteQuery throw, while
		/// LoadQueryCatalog sends "*" in its place.
		/// </summary>
		private TextBuffer2 queryName;

		
		/// <summary>
		/// Filled by LoadFieldList from FIELDS and replaced by ExecuteQuery from LISTDESC; its
		/// count decides how many LDATA values make up one result row.
		/// </summary>
		private ElementList fieldList;

		
		private ElementList queryCatalog;

		
		/// <summary>
		/// Filled by LoadFieldList from SEL_FIELDS; ExecuteQuery turns each option of each entry
		/// into one SELECTION_TABLE row.
		/// </summary>
		private ElementList selectionParameters;

		
		private ResultTable resultTable;

		
		private TextBuffer2 userGroupList;

		
		private TextBuffer2 userGroup;

		
		private TextBuffer2 variant;

		
		/// <summary>
		/// ItemIndex is sent as the DBACC parameter by ExecuteQuery. ItemCount holds the selected
		/// result row and is -1 until SelectRow accepts an index.
		/// </summary>
		private ScanContext rowState;

		
		public RemoteQueryClient(object owner, object context) : base(owner, context)
		{
			rowState = new ScanContext();
			listener = null;
			queryName = new TextBuffer2();
			fieldList = new ElementList();
			queryCatalog = new ElementList();
			selectionParameters = new ElementList();
			resultTable = new ResultTable();
			userGroupList = new TextBuffer2();
			userGroup = new TextBuffer2();
			variant = new TextBuffer2();
			// Without this cast the listener stays null and every callback from the base
			// connection is dropped.
			if (owner is IQueryListener)
			{
				listener = (IQueryListener)owner;
			}
			InitializeState();
		}

		
		/// <summary>
		/// Passes the result code and message on to the listener when there is one.
		/// </summary>
		public override void OnResult(int code, string message)
		{
			if (listener != null)
			{
				listener.Yt(code, message);
			}
		}

		public override void WriteLog(string message)
		{
			if (listener != null)
			{
				listener.du(message);
			}
		}

		public override void SetName(string name)
		{
			if (listener != null)
			{
				listener.uN(name);
			}
		}

		public override void SendBuffer(byte[] buffer, string first, string second, string third, bool[] flags)
		{
			if (listener != null)
			{
				listener.J(buffer, first, second, third, flags);
			}
		}

		
		/// <summary>
		/// Shared by the constructor and Reset. Clearing isOpen here means LoadFieldList has to run
		/// again before ExecuteQuery will proceed.
		/// </summary>
		private void InitializeState()
		{
			rowState.ItemIndex = 0;
			selectionIndex = -1;
			rowState.ItemCount = -1;
			workspace = 0;
			isOpen = false;
			queryName.Reset();
			ListClearer.ClearList<ArrayList>(fieldList, 'ϻ', 'Ψ');
			ListClearer.ClearList<ArrayList>(queryCatalog, 'Β', 'ρ');
			resultTable.ClearRows();
			resultTable.SetFireRows(false);
			userGroupList.Reset();
			userGroup.Reset();
			variant.Reset();
			selectionParameters.Clear();
		}

		/// <summary>
		/// No range check: ItemIndex is only read back and sent as DBACC.
		/// </summary>
		public void SetRowCursor(int index)
		{
			rowState.ItemIndex = index;
		}

		public int ExecuteUnsupportedSoap()
		{
			int result = rowState.ItemIndex;
			return result;
		}

		/// <summary>
		/// Clears isOpen along with setting the query name, so a new query needs LoadFieldList
		/// again before ExecuteQuery.
		/// </summary>
		public void AddSignedElementId(string value)
		{
			isOpen = false;
			queryName.Set(value);
		}

		public string ExecuteTransactional()
		{
			return queryName.GetText();
		}

		public void SetUserGroup(string value)
		{
			userGroup.Set(value);
		}

		public string GetUserGroup()
		{
			return userGroup.GetText();
		}

		public void ParseInt(string value)
		{
			variant.Set(value);
		}

		public string GetExportParams()
		{
			return variant.GetText();
		}

		/// <summary>
		/// Only 0 and 1 are accepted; any other value throws ConnectionException 804 and leaves
		/// workspace unchanged.
		/// </summary>
		public void SetFieldLength(int value)
		{
			if (value == 0 || value == 1)
			{
				workspace = value;
				return;
			}
			throw new ConnectionException(804, "Invalid WorkSpace.");
		}

		public int GetWorkspaceMode()
		{
			int result = workspace;
			return result;
		}

		public string GetUserGroupList()
		{
			return userGroupList.GetText() as string;
		}

		/// <summary>
		/// The check runs before the assignment, so a rejected index leaves selectionIndex as it
		/// was.
		/// </summary>
		public void SetSelectionIndex(int index)
		{
			CheckSelectionIndex(index);
			selectionIndex = index;
		}

		public int GetAttachments()
		{
			int result = selectionIndex;
			return result;
		}

		/// <summary>
		/// Returns 0 for a valid current selection and throws otherwise; with the initial -1 it
		/// throws until SetSelectionIndex succeeds.
		/// </summary>
		public int GetCurrentTable()
		{
			int result = CheckSelectionIndex(selectionIndex);
			return result;
		}

		/// <summary>
		/// Valid range is 0 to count-1. For example, with 3 parameters, indexes 0 to 2 return 0,
		/// while -1 or 3 throw with ErrorTableIndexRange.
		/// </summary>
		public int CheckSelectionIndex(int index)
		{
			if (index >= 0 && index < selectionParameters.GetCount())
			{
				return 0;
			}
			throw new ConnectionException(RfcConnection.ErrorTableIndexRange, "Invalid Selection Parameter Index (out of bounds).");
		}

		/// <summary>
		/// Applies CheckQueryRowIndex to the selected result row held in ItemCount, so it throws
		/// while that is -1.
		/// </summary>
		public int GetTimeoutValue()
		{
			int result = CheckQueryRowIndex(rowState.ItemCount);
			return result;
		}

		public int CheckQueryRowIndex(int index)
		{
			if (index >= 0 && index < resultTable.GetRowCount())
			{
				return 0;
			}
			throw new ConnectionException(RfcConnection.ErrorTableIndexRange, "Invalid Query Result Row Index (out of bounds).");
		}

		public ElementList GetImportParams()
		{
			return fieldList;
		}

		public ElementList GenerateKeyParameters()
		{
			return queryCatalog;
		}

		/// <summary>
		/// GetTimeoutValue runs first, so a selected row outside the result table throws before
		/// GetRow is reached.
		/// </summary>
		public ElementList GetSignatureAlgorithm()
		{
			GetTimeoutValue();
			object obj = resultTable.GetRow(rowState.ItemCount).GetValues();
			return (ElementList)obj;
		}

		/// <summary>
		/// Validates the selected row the same way and then passes it to GetRowBytes together with
		/// this connection.
		/// </summary>
		public byte[] ThrowPendingErrors()
		{
			GetTimeoutValue();
			object obj = resultTable.GetRowBytes(rowState.ItemCount, (SapRfcNative)this);
			return obj as byte[];
		}

		/// <summary>
		/// Checks the range itself, so an invalid selection yields a new empty list instead of the
		/// exception the other selection accessors raise.
		/// </summary>
		public ElementList GetSystemAttributes()
		{
			if (selectionIndex >= 0 && selectionIndex < selectionParameters.GetCount())
			{
				SelectionParameter parameter = GetSelectedParameter();
				if (parameter != null)
				{
					return (ElementList)parameter.GetItems();
				}
			}
			return new ElementList();
		}

		public int GetHashAlgorithm()
		{
			int result = resultTable.GetRowCount();
			return result;
		}

		public int GetCurrentQueryRow()
		{
			int result = rowState.ItemCount;
			return result;
		}

		/// <summary>
		/// On a rejected index the exception comes before the assignment, so ItemCount keeps its
		/// previous row.
		/// </summary>
		public void SelectRow(int index)
		{
			CheckQueryRowIndex(index);
			rowState.ItemCount = index;
		}

		public int GetSelectionRowCount()
		{
			int result = selectionParameters.GetCount();
			return result;
		}

		
		/// <summary>
		/// GetCurrentTable either returns 0 or throws, so an invalid selectionIndex comes out of
		/// here, and out of each accessor below, as a ConnectionException.
		/// </summary>
		private SelectionParameter GetSelectedParameter()
		{
			object obj;
			if (GetCurrentTable() == 0)
			{
				obj = (SelectionParameter)selectionParameters.GetItem(selectionIndex);
			}
			else
			{
				obj = null;
			}
			return obj as SelectionParameter;
		}

		public string GetSelectedRowName()
		{
			SelectionParameter parameter = GetSelectedParameter();
			object result;
			if (parameter != null)
			{
				result = parameter.GetFrameworkLabel();
			}
			else
			{
				result = "";
			}
			return result as string;
		}

		public string GetSelectedRowValue()
		{
			SelectionParameter parameter = GetSelectedParameter();
			object result;
			if (parameter != null)
			{
				result = parameter.GetLookupText();
			}
			else
			{
				result = "";
			}
			return (string)result;
		}

		public string GetSelectedRowTitle()
		{
			SelectionParameter parameter = GetSelectedParameter();
			object result;
			if (parameter != null)
			{
				result = parameter.GetDotNetLabelText();
			}
			else
			{
				result = "";
			}
			return (string)result;
		}

		public int GetSelectedRowLength()
		{
			SelectionParameter parameter = GetSelectedParameter();
			int result;
			if (parameter != null)
			{
				result = parameter.GetCount();
			}
			else
			{
				result = 0;
			}
			return result;
		}

		public int GetSelectedRowDecimals()
		{
			SelectionParameter parameter = GetSelectedParameter();
			int result;
			if (parameter != null)
			{
				result = parameter.GetIndex();
			}
			else
			{
				result = 0;
			}
			return result;
		}

		public int GetSelectedRowType()
		{
			SelectionParameter parameter = GetSelectedParameter();
			int result;
			if (parameter != null)
			{
				result = parameter.GetOsMajorVersion();
			}
			else
			{
				result = 0;
			}
			return result;
		}

		/// <summary>
		/// Clears this client's query state first and then returns whatever the base Reset returns.
		/// </summary>
		public override int Reset()
		{
			InitializeState();
			int result = base.Reset();
			return result;
		}

		/// <summary>
		/// Requires a query name and a prior LoadFieldList (isOpen) and checks both before building
		/// any request parameter.
		/// </summary>
		public void ExecuteQuery()
		{
			if (queryName.GetLength() == 0)
			{
				throw new ConnectionException(-1, "QueryName not specified.");
			}
			if (!isOpen)
			{
				throw new ConnectionException(-1, "Missing query information. Call GetQueryInfo before attempting this operation.");
			}
			TextBuffer2 dbAccess = new TextBuffer2();
			dbAccess.v(rowState.ItemIndex);
			SetFieldName("RSAQ_REMOTE_QUERY_CALL");
			GetTransactionId();
			GetRequestParameter("QUERY", queryName.GetText());
			GetRequestParameter("USERGROUP", userGroup.GetText());
			GetRequestParameter("VARIANT", variant.GetText());
			// SKIP_SELSCREEN and DATA_TO_MEMORY are always sent as X, whatever the other settings
			// are.
			GetRequestParameter("SKIP_SELSCREEN", "X");
			GetRequestParameter("DATA_TO_MEMORY", "X");
			GetRequestParameter("DBACC", dbAccess.GetText());
			if (workspace == 1)
			{
				GetRequestParameter("WORKSPACE", "X");
			}
			// Finds SELECTION_TABLE by name; the loop stops at the first match, which stays
			// selected while the rows below are written.
			for (int t = 0; t < ((RfcConnection)this).GetTableCount(); t++)
			{
				SelectTable(t);
				if (CompareOrdinal(GetCurrentTableName(), "SELECTION_TABLE") == 0)
				{
					break;
				}
			}
			// Each option of each selection parameter becomes one row, and a parameter with no
			// options adds none. For example, two parameters with 3 and 1 options give 4 rows.
			for (int i = 0; i < selectionParameters.GetCount(); i++)
			{
				SelectionParameter parameter = (SelectionParameter)selectionParameters.GetItem(i);
				TextBuffer2 selName = new TextBuffer2();
				TextBuffer2 kind = new TextBuffer2();
				selName.Set(parameter.GetLookupText());
				SelectionParameter.GetKindCode(parameter.GetOsMajorVersion(), kind);
				for (int o = 0; o < ((ElementList)parameter.GetItems()).GetCount(); o++)
				{
					SelectionOption option = (SelectionOption)((ElementList)parameter.GetItems()).GetItem(o);
					TextBuffer2 sign = new TextBuffer2();
					TextBuffer2 optionCode = new TextBuffer2();
					TextBuffer2 highValue = new TextBuffer2();
					TextBuffer2 lowValue = new TextBuffer2();
					highValue.Set(option.GetOsMajorVersion());
					lowValue.Set(option.GetHighValue());
					SelectionOption.GetSignCode(option.GetOption(), sign);
					SelectionOption.GetOptionCode(option.GetIndex(), optionCode);
					// The new row index equals the current row count. For example, with 2 rows
					// present, SetFieldOffset(3) is called and row 2 is selected and filled.
					int row = GetRowCount();
					SetFieldOffset(row + 1);
					base.SelectRow(row);
					// Columns are matched by name, so their order does not matter and columns with
					// other names stay unset.
					for (int k = 0; k < GetColumnInfos().GetCount(); k++)
					{
						TextBuffer2 columnName = new TextBuffer2();
						DbColumn column = (DbColumn)GetColumnInfos().GetItem(k);
						columnName.Set(column.GetName());
						if (CompareOrdinal(columnName.GetText(), "SELNAME") == 0)
						{
							SetColumnValue(k, selName.GetText(), selName.GetLength());
						}
						else if (CompareOrdinal(columnName.GetText(), "KIND") == 0)
						{
							SetColumnValue(k, kind.GetText(), kind.GetLength());
						}
						else if (CompareOrdinal(columnName.GetText(), "SIGN") == 0)
						{
							SetColumnValue(k, sign.GetText(), sign.GetLength());
						}
						else if (CompareOrdinal(columnName.GetText(), "OPTION") == 0)
						{
							SetColumnValue(k, optionCode.GetText(), optionCode.GetLength());
						}
						else if (CompareOrdinal(columnName.GetText(), "LOW") == 0)
						{
							SetColumnValue(k, lowValue.GetText(), lowValue.GetLength());
						}
						else if (CompareOrdinal(columnName.GetText(), "HIGH") == 0)
						{
							SetColumnValue(k, highValue.GetText(), highValue.GetLength());
						}
					}
				}
			}
			// Any connection type other than 1 counts as wide. That doubles the unit sizes in the
			// LDATA parsing below, and SetColumnStrIncluded is on only around the call.
			bool wideChars = Settings.GetConnectionType() != 1;
			if (wideChars)
			{
				SetColumnStrIncluded(true);
			}
			// All request parameters and selection rows must be in place before this call; the
			// tables read after it are LISTDESC and LDATA.
			base.GenerateKeyParameters();
			if (wideChars)
			{
				SetColumnStrIncluded(false);
			}
			for (int t = 0; t < ((RfcConnection)this).GetTableCount(); t++)
			{
				SelectTable(t);
				if (CompareOrdinal(GetCurrentTableName(), "LISTDESC") == 0)
				{
					break;
				}
			}
			// The name is checked again because the search loop leaves the last table selected
			// when nothing matched; a missing LISTDESC throws ExecuteErrorCode.
			if (CompareOrdinal(GetCurrentTableName(), "LISTDESC") != 0)
			{
				throw new ConnectionException(ExecuteErrorCode, "Execute Query error, can't get LISTDESC table parameter.");
			}
			// Field list and result rows are rebuilt from LISTDESC, replacing what LoadFieldList
			// stored.
			ListClearer.ClearList<ArrayList>(fieldList, 'ı', 'Ţ');
			resultTable.ClearRows();
			for (int r = 0; r < GetRowCount(); r++)
			{
				base.SelectRow(r);
				ListFilter field = new ListFilter();
				TextBuffer2 internalName = new TextBuffer2();
				TextBuffer2 newName = new TextBuffer2();
				TextBuffer2 type = new TextBuffer2();
				TextBuffer2 length = new TextBuffer2();
				TextBuffer2 decimals = new TextBuffer2();
				TextBuffer2 description = new TextBuffer2();
				for (int k = 0; k < GetColumnInfos().GetCount(); k++)
				{
					TextBuffer2 columnName = new TextBuffer2();
					ByteBuffer value = new ByteBuffer();
					DbColumn column = (DbColumn)GetColumnInfos().GetItem(k);
					columnName.Set(column.GetName());
					value.j(column.GetData());
					if (CompareOrdinal(columnName.GetText(), "FNAMEINT") == 0)
					{
						internalName.Set(value.F());
					}
					else if (CompareOrdinal(columnName.GetText(), "FNAMENEW") == 0)
					{
						newName.Set(value.F());
					}
					else if (CompareOrdinal(columnName.GetText(), "FTYP") == 0)
					{
						type.Set(value.F());
					}
					else if (CompareOrdinal(columnName.GetText(), "FLEN") == 0)
					{
						length.Set(value.F());
					}
					else if (CompareOrdinal(columnName.GetText(), "FDEC") == 0)
					{
						decimals.Set(value.F());
					}
					else if (CompareOrdinal(columnName.GetText(), "FDESC") == 0)
					{
						description.Set(value.F());
					}
				}
				// FNAMEINT becomes the title and column name, FDEC the position and FLEN the sort
				// order. FDESC becomes the name, FNAMENEW the description that ApplyConfigProperty
				// returns, and the first FTYP character gives the type code.
				field.SetTitle(internalName.GetText());
				field.SetPosition(decimals.iy());
				field.SetSortOrder(length.iy());
				field.SetName(description.GetText());
				field.SetDescription(newName.GetText());
				field.SetLength(ResultTable.TypeCodeOf(type.CharAt(0)));
				SessionHandler.CollectState<ArrayList, object>(fieldList, field, 406, 499);
				// Each field also adds a result column in the same order, so fieldIndex in the
				// LDATA loop lines up with both fieldList and the row's columns.
				resultTable.AddColumnOfType(field.GetTitle(), 0, field.GetSortOrder(), field.GetPosition(), field.GetLength(), "");
			}
			for (int t = 0; t < ((RfcConnection)this).GetTableCount(); t++)
			{
				SelectTable(t);
				if (CompareOrdinal(GetCurrentTableName(), "LDATA") == 0)
				{
					break;
				}
			}
			if (CompareOrdinal(GetCurrentTableName(), "LDATA") != 0)
			{
				throw new ConnectionException(ExecuteErrorCode, "Execute Query Error (Table parameter LDATA not found).");
			}
			// fieldIndex carries over between LDATA rows, so the values of one result row may span
			// several LDATA lines.
			int fieldCount = fieldList.GetCount();
			int fieldIndex = 0;
			object currentRow = null;
			for (int r = 0; r < GetRowCount(); r++)
			{
				base.SelectRow(r);
				TextBuffer2 line = new TextBuffer2();
				// Only the first column of each LDATA row is read; in wide mode its text value is
				// appended as well.
				DbColumn dataColumn = (DbColumn)GetColumnInfos().GetItem(0);
				line.P(dataColumn.GetData());
				if (wideChars)
				{
					object text = dataColumn.GetTextValue();
					line.P(EndianConverter.GetStringBytes(text as string, true));
				}
				// Each pass takes one value. Parsing stops when 4 units or fewer remain (8 when
				// wide), or when the header text is empty or lengthText.dn("/") holds.
				while (line.GetLength() > (wideChars ? 8 : 4))
				{
					TextBuffer2 lengthText = new TextBuffer2();
					ByteBuffer value = new ByteBuffer();
					lengthText.bo(line);
					value.Us(line);
					// The header covers the first 3 units of the line, or 6 when wide.
					lengthText.H(0, wideChars ? 6 : 3);
					if (wideChars)
					{
						lengthText.Set(EndianConverter.DecodeString(lengthText.ToArray(), 0, lengthText.GetLength(), true));
					}
					lengthText.bb(' ');
					if (lengthText.GetLength() == 0 || lengthText.dn("/"))
					{
						break;
					}
					// With n from lengthText.iy(), the arguments are 4 and 4+n in single-byte
					// mode, or 8 and (4+n)*2 when wide. For example, n=5 gives 4 and 9, or 8 and
					// 18.
					value.w(wideChars ? 8 : 4, (4 + lengthText.iy()) * (wideChars ? 2 : 1));
					if (wideChars)
					{
						string decoded = EndianConverter.DecodeString(value.o(), 0, value.r(), true);
						value.j(EncodingHelper.EncodeDefault(decoded));
					}
					StripLeadingZeros(fieldIndex, value);
					// Header, value and one separator unit are consumed. For example, n=5 gives 10
					// units, or 20 when wide. If that reaches the end of the line, the line is
					// reset and the loop ends.
					int consumed = (4 + lengthText.iy() + 1) * (wideChars ? 2 : 1);
					if (consumed < line.GetLength())
					{
						line.db(consumed);
					}
					else
					{
						line.Reset();
					}
					// A new result row starts whenever fieldIndex wraps to 0. For example, with 3
					// fields, six values fill two rows, and the modulo turns index 3 back into 0.
					if (fieldIndex == 0)
					{
						resultTable.AddBlankRow();
						currentRow = resultTable.GetRow(resultTable.GetRowCount() - 1);
					}
					(currentRow as TableRow).SetData(fieldIndex, value.o());
					fieldIndex++;
					fieldIndex %= fieldCount;
				}
			}
		}

		
		/// <summary>
		/// Only fields whose stored type code is 6 are changed; the value of any other field passes
		/// through as it is, and the return value is 0 in every case.
		/// </summary>
		private int StripLeadingZeros(int fieldIndex, ByteBuffer value)
		{
			int result = 0;
			ListFilter field = (ListFilter)fieldList.GetItem(fieldIndex);
			if (field.GetLength() == 6)
			{
				while (value.Uq("0") && value.r() > 1)
				{
					value.I(1);
				}
			}
			return result;
		}

		/// <summary>
		/// Writes into the column at columnIndex of the currently selected row and returns what
		/// SetTextData returns.
		/// </summary>
		private int SetColumnValue(int columnIndex, string value, int length)
		{
			DbColumn column = (DbColumn)GetColumnInfos().GetItem(columnIndex);
			int result = column.SetTextData(value, length);
			return result;
		}

		public void LoadFieldList()
		{
			if (queryName.GetLength() == 0)
			{
				throw new ConnectionException(-1, "QueryName not specified.");
			}
			SetFieldName("RSAQ_REMOTE_QUERY_FIELDLIST");
			GetTransactionId();
			// Field list, result rows and selection parameters are all cleared before the new
			// request is built.
			ListClearer.ClearList<ArrayList>(fieldList, 'ƅ', 'ǖ');
			resultTable.ClearRows();
			ListClearer.ClearList<ArrayList>(selectionParameters, 'ʯ', '˼');
			GetRequestParameter("QUERY", queryName.GetText());
			GetRequestParameter("USERGROUP", userGroup.GetText());
			if (workspace == 1)
			{
				GetRequestParameter("WORKSPACE", "X");
			}
			base.GenerateKeyParameters();
			for (int i = 0; i < ((RfcConnection)this).GetTableCount(); i++)
			{
				SelectTable(i);
				// Tables are matched by name in any order, and tables with other names are
				// ignored.
				if (CompareOrdinal(GetCurrentTableName(), "FIELDS") == 0)
				{
					for (int j = 0; j < GetRowCount(); j++)
					{
						base.SelectRow(j);
						ListFilter field = new ListFilter();
						TextBuffer2 listId = new TextBuffer2();
						TextBuffer2 line = new TextBuffer2();
						TextBuffer2 position = new TextBuffer2();
						TextBuffer2 name = new TextBuffer2();
						TextBuffer2 outputLength = new TextBuffer2();
						TextBuffer2 decimals = new TextBuffer2();
						TextBuffer2 currency = new TextBuffer2();
						TextBuffer2 type = new TextBuffer2();
						for (int k = 0; k < GetColumnInfos().GetCount(); k++)
						{
							TextBuffer2 columnName = new TextBuffer2();
							ByteBuffer value = new ByteBuffer();
							DbColumn column = (DbColumn)GetColumnInfos().GetItem(k);
							columnName.Set(column.GetName());
							value.j(column.GetData());
							if (CompareOrdinal(columnName.GetText(), "LID") == 0)
							{
								listId.Set(value.F());
							}
							else if (CompareOrdinal(columnName.GetText(), "LINE") == 0)
							{
								line.Set(value.F());
							}
							else if (CompareOrdinal(columnName.GetText(), "POS") == 0)
							{
								position.Set(value.F());
							}
							else if (CompareOrdinal(columnName.GetText(), "NAME") == 0)
							{
								name.Set(value.F());
							}
							else if (CompareOrdinal(columnName.GetText(), "OLENG") == 0)
							{
								outputLength.Set(value.F());
							}
							else if (CompareOrdinal(columnName.GetText(), "DECIMALS") == 0)
							{
								decimals.Set(value.F());
							}
							else if (CompareOrdinal(columnName.GetText(), "CURRY") == 0)
							{
								currency.Set(value.F());
							}
							else if (CompareOrdinal(columnName.GetText(), "TYPE") == 0)
							{
								type.Set(value.F());
							}
						}
						// From FIELDS: NAME gives the title, OLENG the sort order, DECIMALS the
						// position and the first TYPE character the type code; no description is
						// set here.
						field.SetTitle(name.GetText());
						field.SetSortOrder(outputLength.iy());
						field.SetPosition(decimals.iy());
						field.SetLength(ResultTable.TypeCodeOf(type.CharAt(0)));
						SessionHandler.CollectState<ArrayList, object>(fieldList, field, 128, 229);
					}
				}
				else if (CompareOrdinal(GetCurrentTableName(), "SEL_FIELDS") == 0)
				{
					for (int l = 0; l < GetRowCount(); l++)
					{
						base.SelectRow(l);
						SelectionParameter parameter = new SelectionParameter();
						TextBuffer2 selectionName = new TextBuffer2();
						TextBuffer2 fieldName = new TextBuffer2();
						TextBuffer2 fieldText = new TextBuffer2();
						TextBuffer2 length = new TextBuffer2();
						TextBuffer2 kind = new TextBuffer2();
						TextBuffer2 type = new TextBuffer2();
						for (int m = 0; m < GetColumnInfos().GetCount(); m++)
						{
							TextBuffer2 columnName = new TextBuffer2();
							ByteBuffer value = new ByteBuffer();
							DbColumn column = (DbColumn)GetColumnInfos().GetItem(m);
							columnName.Set(column.GetName());
							value.j(column.GetData());
							if (CompareOrdinal(columnName.GetText(), "KIND") == 0)
							{
								kind.Set(value.F());
							}
							else if (CompareOrdinal(columnName.GetText(), "SPNAME") == 0)
							{
								selectionName.Set(value.F());
							}
							else if (CompareOrdinal(columnName.GetText(), "FTEXT") == 0)
							{
								fieldText.Set(value.F());
							}
							else if (CompareOrdinal(columnName.GetText(), "FNAME") == 0)
							{
								fieldName.Set(value.F());
							}
							else if (CompareOrdinal(columnName.GetText(), "LENGTH") == 0)
							{
								length.Set(value.F());
							}
							else if (CompareOrdinal(columnName.GetText(), "TYPE") == 0)
							{
								type.Set(value.F());
							}
						}
						// Rows for which selectionName.dE("%") holds are skipped and add no
						// parameter.
						if (!selectionName.dE("%"))
						{
							parameter.SetCount(ResultTable.TypeCodeOf(type.CharAt(0)));
							parameter.SetName(fieldText.GetText());
							parameter.SetTitle(selectionName.GetText());
							parameter.SetSelectValue(fieldName.GetText());
							parameter.SetIndex(length.iy());
							// Mode 0 when kind.dn("S") holds, mode 1 for anything else.
							if (kind.dn("S"))
							{
								parameter.SetMode(0);
							}
							else
							{
								parameter.SetMode(1);
							}
							SessionHandler.CollectState<ArrayList, object>(selectionParameters, parameter, 266, 367);
						}
					}
				}
			}
			// Set only after every table has been read; ExecuteQuery checks it.
			isOpen = true;
		}

		/// <summary>
		/// The function area is always "*", and an empty user group or query name is sent as "*" as
		/// well. Only the first response table is read.
		/// </summary>
		public void LoadQueryCatalog()
		{
			SetFieldName("RSAQ_REMOTE_QUERY_CALL_CATALOG");
			GetTransactionId();
			GetRequestParameter("GENERIC_FUNCAREA", "*");
			if (workspace == 1)
			{
				GetRequestParameter("WORKSPACE", "X");
			}
			if (userGroup.GetLength() != 0)
			{
				GetRequestParameter("GENERIC_USERGROUP", userGroup.GetText());
			}
			else
			{
				GetRequestParameter("GENERIC_USERGROUP", "*");
			}
			if (queryName.GetLength() != 0)
			{
				GetRequestParameter("GENERIC_QUERYNAME", queryName.GetText());
			}
			else
			{
				GetRequestParameter("GENERIC_QUERYNAME", "*");
			}
			base.GenerateKeyParameters();
			// Cleared after the call, so earlier catalog entries are replaced by the new ones.
			ListClearer.ClearList<ArrayList>(queryCatalog, 'ǋ', 'Ƙ');
			SelectTable(0);
			for (int i = 0; i < GetRowCount(); i++)
			{
				base.SelectRow(i);
				ConnectionInfo entry = new ConnectionInfo();
				for (int j = 0; j < GetColumnInfos().GetCount(); j++)
				{
					TextBuffer2 columnName = new TextBuffer2();
					ByteBuffer value = new ByteBuffer();
					DbColumn column = (DbColumn)GetColumnInfos().GetItem(j);
					columnName.Set(column.GetName());
					value.j(column.GetData());
					if (CompareOrdinal(columnName.GetText(), "NUM") == 0)
					{
						entry.SetPrimary(value.F());
					}
					else if (CompareOrdinal(columnName.GetText(), "QUERY") == 0)
					{
						entry.SetTitle(value.F());
					}
					else if (CompareOrdinal(columnName.GetText(), "VARIANT") == 0)
					{
						entry.SetSecondary(value.F());
					}
				}
				SessionHandler.CollectState<ArrayList, object>(queryCatalog, entry, 793, 892);
			}
		}

		/// <summary>
		/// Builds userGroupList from the first response table, sending "*" when no user group is
		/// set.
		/// </summary>
		public void LoadUserGroupCatalog()
		{
			SetFieldName("RSAQ_REMOTE_USERGROUP_CATALOG");
			GetTransactionId();
			if (workspace == 1)
			{
				GetRequestParameter("WORKSPACE", "X");
			}
			if (userGroup.GetLength() == 0)
			{
				GetRequestParameter("GENERIC_USERGROUP", "*");
			}
			else
			{
				GetRequestParameter("GENERIC_USERGROUP", userGroup.GetText());
			}
			base.GenerateKeyParameters();
			userGroupList.Reset();
			SelectTable(0);
			for (int i = 0; i < GetRowCount(); i++)
			{
				base.SelectRow(i);
				for (int j = 0; j < GetColumnInfos().GetCount(); j++)
				{
					TextBuffer2 columnName = new TextBuffer2();
					ByteBuffer value = new ByteBuffer();
					DbColumn column = (DbColumn)GetColumnInfos().GetItem(j);
					columnName.Set(column.GetName());
					value.j(column.GetData());
					if (CompareOrdinal(columnName.GetText(), "NUM") == 0)
					{
						// Only the first NUM column of a row is taken; the break skips the
						// remaining columns.
						userGroupList.Append(value.F());
						break;
					}
				}
				// The comma goes between rows, not after the last one: rows A, B, C give "A,B,C".
				// A row without NUM still gets its comma, giving for example "A,,C".
				if (i != GetRowCount() - 1)
				{
					userGroupList.Append(',');
				}
			}
		}

		/// <summary>
		/// Handles QueryFieldsOriginalName itself and hands every other option to the base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(OptionSet option)
		{
			object result;
			// QueryFieldsOriginalName returns the description of the field at the option's index.
			// An out-of-range index, or a failed IsValueRequest() check, gives "".
			if (option.Is("QueryFieldsOriginalName"))
			{
				int index = option.AsIndex();
				if (index >= 0 && index < fieldList.GetCount())
				{
					ListFilter field = (ListFilter)fieldList.GetItem(index);
					if (option.IsValueRequest())
					{
						result = field.GetDescription();
					}
					else
					{
						result = "";
					}
				}
				else
				{
					result = "";
				}
			}
			else
			{
				result = base.ApplyConfigProperty(option);
			}
			return (string)result;
		}

		/// <summary>
		/// Returns null unless key XOR check equals 43 (for example key 40 with check 3); only then
		/// is the issuer read from the certificate.
		/// </summary>
		internal static string GetIssuerName(nint certificate, int key, int check)
		{
			object issuer = null;
			if ((key ^ check) == 43)
			{
				issuer = nsoftware.Sys.Internal.Public.CertLib.GetIssuer(certificate);
			}
			return (string)issuer;
		}

		/// <summary>
		/// Holds a payload byte array and a BerCodec descriptor, with no behaviour of its own.
		/// </summary>
		internal sealed class BufferCarrier
		{
			internal byte[] Payload;
			internal BerCodec Descriptor;

			internal BufferCarrier()
			{
			}
		}
	}
}
