using System.Collections;
using System.Net;

namespace QuadeRix
{
	/// <summary>
	/// The OLAP (BW cube) session of RemoteSession, on an SAP connection. It reads a cube's
	/// dimensions, measures and variables (BAPI_MDPROVIDER_*) and runs MDX statements
	/// (BAPI_MDDATASET_*), keeping the axis tuples or cells read as rows of columns. Members that
	/// share a name with one of RfcConnection2's are this session's own; RemoteSession reaches the
	/// connection's through a cast. It also holds the host-entry helper that address resolution
	/// calls (AddressResolver, TraceClient, SocketServer).
	/// </summary>
	internal class OlapCubeCommand : RfcConnection2
	{
		internal sealed class OlapCommandState {
			internal string CubeName, DataSetId, Dimensions, Measures, Variables;
			internal UntypedList Options;
			internal int Position;
		}

		private ISessionService listener;
		private string cube, command, dataSetId;
		private int axis, windowSize, dimensionIndex, measureIndex, variableIndex, rowIndex;
		private bool loadDetails, fetchCells;
		// One Hashtable (column name to text) per dimension, measure and variable read.
		private ArrayList dimensions, measures, variables;
		// Each row is an ElementList of DbColumn copies.
		private ArrayList rows;

		public OlapCubeCommand(object owner, object context)
			: base(owner, context)
		{
			listener = owner as ISessionService;
			windowSize = 1000;
			Clear();
		}

		private void Clear()
		{
			cube = command = dataSetId = "";
			axis = 0;
			dimensionIndex = measureIndex = variableIndex = rowIndex = -1;
			dimensions = new ArrayList();
			measures = new ArrayList();
			variables = new ArrayList();
			rows = new ArrayList();
		}

		public override int Reset()
		{
			Clear();
			return base.Reset();
		}

		public override void OnResult(int code, string message)
		{
			if (listener != null) listener.OnSettingChanged(code, message);
		}

		public override void WriteLog(string message)
		{
			if (listener != null) listener.OnNotify(message);
		}

		public override void SetName(string text)
		{
			if (listener != null) listener.uN(text);
		}

		public override void SendBuffer(byte[] data, string first, string second, string third, bool[] flags)
		{
			if (listener != null) listener.J(data, first, second, third, flags);
		}

		// ----- settings -----

		public new string ThrowPendingErrors() { return cube; }
		public new void SetResponseText(string value) { cube = value; }
		public new string GetHashAlgorithm() { return command; }
		public new void LogProcess(string value) { command = value; }
		public int GetCurrentAxisIndex() { return axis; }
		public void SetCurrentAxisIndex(int value) { axis = value; }
		public int GetWindowSize() { return windowSize; }
		public void SetWindowSize(int value) { windowSize = value; }
		public bool IsDimensionHierarchical() { return loadDetails; }
		public void SetDimensionVisible(bool value) { loadDetails = value; }
		public bool IsMeasureVisible() { return fetchCells; }
		public new void BoolToString(bool value) { fetchCells = value; }
		public int GetCurrentColumnIndex() { return GetTransactionMode(); }
		public void Ih() { WaitShort(); }

		// ----- dimensions -----

		public int qq() { return dimensions.Count; }
		public int GetCurrentDimensionIndex() { return dimensionIndex; }
		public void SetCurrentDimensionIndex(int value) { dimensionIndex = CheckIndex(dimensions, value, "Dimension"); }
		public string GetDimensionName() { return Text(dimensions, dimensionIndex, "DIMENSION_NAM"); }
		public string GetDimensionUniqueName() { return Text(dimensions, dimensionIndex, "DIMENSION_UNAM"); }
		public string GetDimensionKey() { return Text(dimensions, dimensionIndex, "DIMENSION_CAPTION"); }
		public int GetDimensionKind() { return Number(dimensions, dimensionIndex, "DIMENSION_TYPE"); }
		public string GetDimensionDescription() { return Text(dimensions, dimensionIndex, "DESCRIPTION"); }
		public string GetDimensionHierarchyName() { return Text(dimensions, dimensionIndex, "DEF_HIERARCHY"); }

		/// <summary>The hierarchies (NameTextHolder) of the current dimension.</summary>
		public new ArrayList GetSigningCertificate() { return List(dimensions, dimensionIndex, "#HIERARCHIES"); }

		/// <summary>The properties (SettingsEditor) of the current dimension.</summary>
		public ArrayList GetDimensionProperties() { return List(dimensions, dimensionIndex, "#PROPERTIES"); }

		// ----- measures -----

		public int qF() { return measures.Count; }
		public int GetCurrentMeasureIndex() { return measureIndex; }
		public new void SelectRow(int value) { measureIndex = CheckIndex(measures, value, "Measure"); }
		public string GetMeasureName() { return Text(measures, measureIndex, "MEASURE_NAM"); }
		public string GetMeasureUniqueName() { return Text(measures, measureIndex, "MEASURE_UNAM"); }
		public string GetMeasureCaption() { return Text(measures, measureIndex, "MEASURE_CAPTION"); }
		public int GetMeasureKind() { return Number(measures, measureIndex, "MEASURE_AGGREGATOR"); }
		public string GetMeasureDescription() { return Text(measures, measureIndex, "DESCRIPTION"); }
		public string GetMeasureFormat() { return Text(measures, measureIndex, "DEFAULT_FORMAT_STRING"); }

		// ----- variables -----

		public int GetVariableCount() { return variables.Count; }
		public int GetCurrentVariableIndex() { return variableIndex; }
		public void SetCurrentVariableIndex(int value) { variableIndex = CheckIndex(variables, value, "Variable"); }
		public string GetVariableName() { return Text(variables, variableIndex, "VARIABLE_NAM"); }
		public string GetVariableCaption() { return Text(variables, variableIndex, "VARIABLE_CAPTION"); }
		public string GetVariableLabel() { return Text(variables, variableIndex, "DESCRIPTION"); }
		public string GetVariableReference() { return Text(variables, variableIndex, "REFERENCE_DIMENSION"); }
		public int GetVariableType() { return Number(variables, variableIndex, "VARIABLE_TYPE"); }
		public int GetVariableSelectionType() { return Number(variables, variableIndex, "VARIABLE_SELECTION_TYPE"); }

		/// <summary>Complex (2) and multiple-single (3) variables take several values.</summary>
		public bool IsVariableMultiValue() { return GetVariableSelectionType() >= 2; }

		/// <summary>The values (SelectionOption) the current variable is sent with.</summary>
		public new ArrayList GetSyncObject() { return List(variables, variableIndex, "#VALUES"); }

		/// <summary>The single value of the current variable, made empty when it has none.</summary>
		public new SelectionOption GetTransactionId()
		{
			ArrayList values = GetSyncObject();
			if (values.Count == 0) values.Add(new SelectionOption());
			return (SelectionOption)values[0];
		}

		public void SetVariableRange(SelectionOption value)
		{
			ArrayList values = GetSyncObject();
			values.Clear();
			values.Add(value);
		}

		// ----- result rows -----

		public int GetRowCount2() { return rows.Count; }
		public int GetCurrentRowIndex2() { return rowIndex; }
		public new void SetCurrentRowIndex(int value) { rowIndex = CheckIndex(rows, value, "Row"); }
		public new ArrayList GetSystemAttributes() { return (ArrayList)rows[CheckIndex(rows, rowIndex, "Row")]; }

		// ----- actions -----

		/// <summary>Reads the dimensions, measures and variables of the cube, with each dimension's
		/// hierarchies and properties when IsDimensionHierarchical is set.</summary>
		public void LoadCubeMetadata()
		{
			if (cube.Length == 0) throw new ConnectionException(-1, "Cube not specified.");
			dimensions = Call("BAPI_MDPROVIDER_GET_DIMENSIONS", "DIMENSIONS", "CUBE_NAM", cube);
			measures = Call("BAPI_MDPROVIDER_GET_MEASURES", "MEASURES", "CUBE_NAM", cube);
			variables = Call("BAPI_MDPROVIDER_GET_VARIABLES", "VARIABLES", "CUBE_NAM", cube);
			dimensionIndex = dimensions.Count > 0 ? 0 : -1;
			measureIndex = measures.Count > 0 ? 0 : -1;
			variableIndex = variables.Count > 0 ? 0 : -1;
			foreach (Hashtable dimension in dimensions)
			{
				dimension["#HIERARCHIES"] = new ArrayList();
				dimension["#PROPERTIES"] = new ArrayList();
				if (!loadDetails) continue;
				string unique = (string)dimension["DIMENSION_UNAM"];
				foreach (Hashtable h in Call("BAPI_MDPROVIDER_GET_HIERARCHYS", "HIERARCHIES", "CUBE_NAM", cube, "DIMENSION_UNAM", unique))
				{
					NameTextHolder hierarchy = new NameTextHolder();
					hierarchy.SetHint((string)h["HIERARCHY_NAM"]);
					hierarchy.SetName((string)h["HIERARCHY_CAPTION"]);
					hierarchy.SetText((string)h["HIERARCHY_UNAM"]);
					((ArrayList)dimension["#HIERARCHIES"]).Add(hierarchy);
				}
				foreach (Hashtable p in Call("BAPI_MDPROVIDER_GET_PROPERTIES", "PROPERTIES", "CUBE_NAM", cube, "DIMENSION_UNAM", unique))
				{
					SettingsEditor property = new SettingsEditor();
					property.SetName((string)p["PROPERTY_NAM"]);
					property.SetDescription((string)p["DESCRIPTION"]);
					property.SetComment((string)p["PROPERTY_CAPTION"]);
					property.SetStatus(ToInt((string)p["DATA_TYPE"]));
					property.SetLimit(ToInt((string)p["CHARACTER_MAXIMUM_LENGTH"]));
					property.SetEnabled(true);
					((ArrayList)dimension["#PROPERTIES"]).Add(property);
				}
			}
			foreach (Hashtable variable in variables)
			{
				variable["#VALUES"] = new ArrayList();
			}
		}

		/// <summary>
		/// Runs the MDX statement with the variables' values (SAP VARIABLES clause), then reads the
		/// tuples of the current axis as the rows, or all the cells when IsMeasureVisible is set.
		/// </summary>
		public void ExecuteCurrentQuery()
		{
			if (command.Length == 0) throw new ConnectionException(-1, "MDX statement not specified.");
			DeleteDataSet();
			string text = command + VariableClause();
			SetFieldName("BAPI_MDDATASET_CREATE_OBJECT");
			base.GetTransactionId();
			SelectTableNamed("COMMAND_TEXT");
			for (int i = 0; i < text.Length; i += 72)
			{
				int row = GetRowCount();
				SetFieldOffset(row + 1);
				base.SelectRow(row);
				((DbColumn)GetColumnInfos().GetItem(0)).SetTextData(text.Substring(i, System.Math.Min(72, text.Length - i)), 72);
			}
			Run();
			dataSetId = Export("DATASETID");
			Call("BAPI_MDDATASET_SELECT_DATA", null, "DATASETID", dataSetId);
			rows = new ArrayList();
			rowIndex = -1;
			if (fetchCells)
			{
				FetchAllRows();
				return;
			}
			foreach (ElementList tuple in Rows("BAPI_MDDATASET_GET_AXIS_DATA", "AXIS_TUPLES", "DATASETID", dataSetId))
			{
				if (ToInt(ColumnText(tuple, "AXIS")) == axis) rows.Add(tuple);
			}
			rowIndex = rows.Count > 0 ? 0 : -1;
			if (listener != null) listener.OnStop();
		}

		/// <summary>Reads all the cells of the last result, GetWindowSize cells a call.</summary>
		public void FetchAllRows()
		{
			if (dataSetId.Length == 0) throw new ConnectionException(-1, "No query executed.");
			int window = windowSize > 0 ? windowSize : 1000;
			rows = new ArrayList();
			for (int start = 0; ; start += window)
			{
				ArrayList cells = Rows("BAPI_MDDATASET_GET_CELL_DATA", "CELL_DATA", "DATASETID", dataSetId,
					"START_ORDINAL", start.ToString(), "END_ORDINAL", (start + window - 1).ToString());
				rows.AddRange(cells);
				if (cells.Count < window) break;
			}
			rowIndex = rows.Count > 0 ? 0 : -1;
			if (listener != null) listener.OnStop();
		}

		// ----- helpers -----

		private void DeleteDataSet()
		{
			if (dataSetId.Length == 0) return;
			string id = dataSetId;
			dataSetId = "";
			Call("BAPI_MDDATASET_DELETE_OBJECT", null, "DATASETID", id);
		}

		/// <summary>Each variable with values, as " SAP VARIABLES [V] INCLUDING low:high ...".</summary>
		private string VariableClause()
		{
			System.Text.StringBuilder clause = new System.Text.StringBuilder();
			foreach (Hashtable variable in variables)
			{
				foreach (SelectionOption value in (ArrayList)variable["#VALUES"])
				{
					if (value.GetOsMajorVersion().Length == 0) continue;
					clause.Append(clause.Length == 0 ? " SAP VARIABLES " : " ");
					clause.Append('[').Append((string)variable["VARIABLE_NAM"]).Append(']');
					clause.Append(value.GetOption() == SelectionOption.SignExclude ? " EXCLUDING " : " INCLUDING ");
					clause.Append(value.GetOsMajorVersion());
					if (value.GetIndex() == SelectionOption.Between && value.GetHighValue().Length > 0)
					{
						clause.Append(':').Append(value.GetHighValue());
					}
				}
			}
			return clause.ToString();
		}

		/// <summary>Calls the function with the given import name/value pairs and returns the rows
		/// of the named table as Hashtables of column name to text.</summary>
		private ArrayList Call(string function, string table, params string[] imports)
		{
			ArrayList result = new ArrayList();
			foreach (ElementList row in Rows(function, table, imports))
			{
				Hashtable values = new Hashtable();
				foreach (DbColumn column in row) values[column.GetName()] = ColumnText(row, column.GetName());
				result.Add(values);
			}
			return result;
		}

		/// <summary>Calls the function and returns copies of the named table's rows.</summary>
		private ArrayList Rows(string function, string table, params string[] imports)
		{
			SetFieldName(function);
			base.GetTransactionId();
			for (int i = 0; i + 1 < imports.Length; i += 2) GetRequestParameter(imports[i], imports[i + 1]);
			Run();
			ArrayList result = new ArrayList();
			if (table == null || !SelectTableNamed(table)) return result;
			for (int r = 0; r < GetRowCount(); r++)
			{
				base.SelectRow(r);
				ElementList copy = new ElementList();
				foreach (DbColumn column in GetColumnInfos()) copy.Add(column.GetFrameworkLabel());
				result.Add(copy);
			}
			return result;
		}

		/// <summary>Runs the prepared call; an error or abort message in its RETURN table throws.</summary>
		private void Run()
		{
			base.GenerateKeyParameters();
			if (!SelectTableNamed("RETURN")) return;
			for (int r = 0; r < GetRowCount(); r++)
			{
				base.SelectRow(r);
				ElementList row = GetColumnInfos();
				string type = ColumnText(row, "TYPE");
				if (type == "E" || type == "A") throw new ConnectionException(-1, ColumnText(row, "MESSAGE"));
			}
		}

		private bool SelectTableNamed(string name)
		{
			for (int t = 0; t < ((RfcConnection)this).GetTableCount(); t++)
			{
				SelectTable(t);
				if (CompareOrdinal(GetCurrentTableName(), name) == 0) return true;
			}
			return false;
		}

		private string Export(string name)
		{
			foreach (BusMessage parameter in GetExportParams())
			{
				if (CompareOrdinal(parameter.GetLabel(), name) == 0) return parameter.GetOsMajorVersion();
			}
			return "";
		}

		private static string ColumnText(ArrayList row, string name)
		{
			foreach (DbColumn column in row)
			{
				if (column.GetName() != name) continue;
				ByteBuffer value = new ByteBuffer();
				value.j(column.GetData());
				return value.F();
			}
			return "";
		}

		private static int ToInt(string text)
		{
			int value;
			return int.TryParse(text, out value) ? value : 0;
		}

		private static int CheckIndex(ArrayList list, int index, string what)
		{
			if (index >= 0 && index < list.Count) return index;
			throw new ConnectionException(RfcConnection.ErrorTableIndexRange, "Invalid " + what + " Index (out of bounds).");
		}

		private static string Text(ArrayList list, int index, string name)
		{
			return ((Hashtable)list[CheckIndex(list, index, "Item")])[name] as string ?? "";
		}

		private static int Number(ArrayList list, int index, string name)
		{
			return ToInt(Text(list, index, name));
		}

		private static ArrayList List(ArrayList list, int index, string name)
		{
			return (ArrayList)((Hashtable)list[CheckIndex(list, index, "Item")])[name];
		}

		/// <summary>
		/// The addresses of a resolved host entry; the two marks are ignored.
		/// </summary>
		internal static IPAddress[] GetHostAddresses<T0>(T0 entry, char mark, char check) where T0 : IPHostEntry
		{
			return entry.AddressList;
		}
	}
}
