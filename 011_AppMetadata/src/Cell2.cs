/*
 * Holds one worksheet cell's value, its formula in parsed form or as A1, R1C1 or pending text, and
 * the state used to recalculate and serialize it. Formula text enters through SetFormula or
 * SetPendingFormula into pendingFormula, is parsed lazily by ResolveFormula and installed by
 * AssignFormula, which registers the cell with the calc engine reached through sheet.Np().
 * Evaluate runs the formula guarded by evalState, and SetValueAndNotify stores results and queues
 * dependent cells on the engine's calcQueue. ToXml writes the cell as a c element, taking the t
 * attribute from kind and converting text when parseDates or parseNumbers is set.
 */
using System;
using MelmeTro.ExcelOps.calc;

namespace App.Metadata
{
	/// <summary>
	/// 每一个<see cref="Cell2"/>对象代表一个Cell.
	/// 此类包含Cell的相关信息:
	/// 1.Cell的值(<see cref="object"/>)
	/// </summary>
	internal sealed class Cell2 : CellBase
	{
		private static string EmptyText = "";

		private Worksheet sheet;
		private object cellValue;
		private Formula2 formula;
		private MelmeTro.ExcelOps.calc.CellKind kind = MelmeTro.ExcelOps.calc.CellKind.General;

		/// <summary>
		/// Cells queued for recalculation whenever this cell's value changes, in addition to those
		/// found through the engine's cellSet.
		/// </summary>
		internal MyHashtable<long, Cell2> dependents;
		/// <summary>
		/// 0 means nothing to evaluate, 1 queued (set by CellWalker.Enqueue and restored when a
		/// formula returns Pending), 2 evaluation in progress; Evaluate reads and updates it.
		/// </summary>
		internal byte evalState;
		/// <summary>
		/// Cached or pending formula text in A1 and R1C1 form; AssignFormula clears both and
		/// GetFormulaA1 and GetFormulaR1C1 refill them from formula.
		/// </summary>
		private string formulaA1;
		private string formulaR1C1;
		/// <summary>
		/// Formula text not yet parsed; ResolveFormula turns it into formula.
		/// </summary>
		private string pendingFormula;
		private PartContext xmlContext = null;
		/// <summary>
		/// Zero-based row (GetReference prints row + 1); col is a short, so shifts must keep it
		/// within short range.
		/// </summary>
		internal int row;
		internal short col;
		private string cachedText = EmptyText;
		/// <summary>
		/// Starts at -1; only SetStyleIndex changes it.
		/// </summary>
		private int styleIndex = -1;
		/// <summary>
		/// When set, ToXml tries to convert a cell of kind Unkown to a number (parseNumbers) or a
		/// serial date (parseDates, checked first) before writing it.
		/// </summary>
		internal bool parseNumbers;
		internal bool parseDates;

		public Cell2(Worksheet sheet, int row, short col)
		{
			this.sheet = sheet;
			this.row = row;
			this.col = col;
		}

		/// <summary>
		/// Moves the cell by count when it sits at or after column start; cells before start keep
		/// their column. The formula is not touched here; RelocateFormula rebuilds it for the new
		/// position.
		/// </summary>
		public void ShiftColumn(int start, int count)
		{
			if ((col >= start))
			{
				col = (short)(col + count);
			}
		}

		public void ShiftRow(int start, int count)
		{
			if ((row >= start))
			{
				row = row + count;
			}
		}

		/// <summary>
		/// Asks the engine's cellSet index for cells that refer to this sheet, row and column;
		/// SetValueAndNotify queues them.
		/// </summary>
		public ItemList<Cell2> GetDependents()
		{
			CellDependencyIndex index = sheet.Np().GetCalcEngine().cellSet;
			ItemList<Cell2> list = index.FindDependents(sheet, row, col);
			return list;
		}

		public Worksheet GetSheet()
		{
			Worksheet ptr = sheet;
			return ptr;
		}

		public object GetValue()
		{
			object obj1 = cellValue;
			return obj1;
		}

		internal void SetCachedText(string text)
		{
			this.cachedText = text;
		}

		/// <summary>
		/// Errors W and a give an empty string, other errors their NN() text; a ValueGrid wider
		/// than one column gives ErrorValue.k's text, otherwise its first flattened value or empty;
		/// anything else goes through StringUtil.uI.
		/// </summary>
		public string GetText()
		{
			string str3;
			if ((cellValue is ErrorValue))
			{
				if ((cellValue == (object)ErrorValue.W || cellValue == (object)ErrorValue.a))
				{
					str3 = "";
				}
				else {
					str3 = ((ErrorValue)cellValue).NN();
				}
			}
			else {
				if ((cellValue is ValueGrid))
				{
					ValueGrid grid = (ValueGrid)cellValue;
					if ((grid.ColumnCount() > 1))
					{
						str3 = ErrorValue.k.NN();
					}
					else {
						object[] values = grid.Flatten(false);
						if ((values.Length <= 0))
						{
							str3 = "";
						}
						else {
							str3 = ((values[0] == null) ? "" : values[0].ToString());
						}
					}
				}
				else {
					str3 = StringUtil.uI(cellValue);
				}
			}
			return str3;
		}

		/// <summary>
		/// Returns the stored value unless a real formula is queued. evalState 2 on entry means
		/// evaluation came back to this cell while it was still running, so the cell gets
		/// ErrorValue.a.
		/// </summary>
		public object Evaluate(){
			object result;
			if ((((formula == null) || (evalState == 0)) || (formula == Formula2.Placeholder))){
				result = cellValue;
				return result;
			}
			switch (evalState){            
                case 2:
					SetValueAndNotify(ErrorValue.a);
				    result = cellValue;
                    return result;
                case 1:
                    // Set before evaluating so a reference cycle back to this cell hits case 2
                    // instead of recursing without end.
                    evalState = 2;
                    object obj1 = formula.Evaluate(row, col, sheet);
				    // Pending is a marker compared by reference; it leaves the cell queued at
				    // state 1 and is returned without being stored, while any other result is
				    // stored and the state drops to 0.
				    if ((obj1 != Formula2.Pending)){
					    SetValueAndNotify(obj1);
					    evalState = 0;
				    }else{
					    evalState = 1;
					    result = obj1;
					    return result;
				    }
				    break;
				
			}
		    result = cellValue;
			return result;
		}

		/// <summary>
		/// With clearFormula set, AssignFormula(null) first removes the cell from the engine's
		/// registries, then the new value is stored and propagated.
		/// </summary>
		public void SetValue(object newValue, bool clearFormula)
		{
			if (((formula != null) && clearFormula))
			{
				AssignFormula(null);
			}
			SetValueAndNotify(newValue);
		}

		public bool HasFormula()
		{
			bool flag = !(formula == null);
			return flag;
		}

		/// <summary>
		/// Stores newValue only when it differs from the current value (null equals null, otherwise
		/// Equals), so repeated identical writes queue no recalculation.
		/// </summary>
		internal void SetValueAndNotify(object newValue)
		{
			if ((((newValue != null) || (newValue != cellValue)) && ((newValue == null) || (!newValue.Equals(cellValue)))))
			{
				cellValue = newValue;
				// With sheet.dci set, kind is reset to Unkown so ToXml derives the type again,
				// sheet.No is called for the cell, and every dependent from both the dependents
				// table and GetDependents is queued on calcQueue.
				if ((sheet.dci))
				{
					kind = MelmeTro.ExcelOps.calc.CellKind.Unkown;
					sheet.No(row, col);
					if ((dependents != null))
					{
						using (System.Collections.Generic.IEnumerator<Cell2> enumerator = dependents.Values().GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								Cell2 dependent = enumerator.Current;
								sheet.Np().GetCalcEngine().calcQueue.Enqueue(dependent);
							}
						}
					}
					using (ItemEnumerator<Cell2> enumerator2 = this.GetDependents().uZ())
					{
						while (enumerator2.MoveNext())
						{
							Cell2 dependent2 = enumerator2.get_Current();
							sheet.Np().GetCalcEngine().calcQueue.Enqueue(dependent2);
						}
					}
				}
			}
		}

		/// <summary>
		/// clearValue empties the current value first. Text equal to the current A1, R1C1 or
		/// pending formula is ignored; otherwise it becomes pendingFormula and the cell is queued,
		/// with parsing left to ResolveFormula. The comparison itself may format and cache the
		/// current formula texts.
		/// </summary>
		public void SetFormula(string text, bool clearValue)
		{
			if (((cellValue != null) && clearValue))
			{
				SetValueAndNotify(null);
			}
			if ((((text != null) || (formula != null)) && ((text == null) || ((!text.Equals(GetFormulaA1()) && !text.Equals(GetFormulaR1C1())) && !text.Equals(pendingFormula)))))
			{
				pendingFormula = text;
				sheet.Np().GetCalcEngine().calcQueue.Enqueue(this);
			    ExcelWorkbook workbook = sheet.Np();
                // Each accepted formula change also sets the workbook's verbose and readOnly
                // settings to false.
                workbook.GetSettings().verbose = false;
                workbook.GetSettings().readOnly = false;
			}
		}

		/// <summary>
		/// Parses pendingFormula, if any. Strict mode is switched off when the text came in as A1
		/// and on when only R1C1 text exists, matching GetFormulaA1 and GetFormulaR1C1, and
		/// restored after Parse; e.g. after SetPendingFormula formulaA1 is set, so parsing runs
		/// with strict mode off.
		/// </summary>
		internal void ResolveFormula()
		{
			if (((pendingFormula == null) || (pendingFormula.Length <= 0)))
			{
				return;
			}
			ExcelWorkbook ctx = sheet.Np();
			bool flag = ctx.GetSettings().GetStrictMode();
			if (((formulaA1 == null) || (formulaA1.Length <= 0)))
			{
				if (((formulaR1C1 != null) && (formulaR1C1.Length > 0)))
				{
					ctx.GetSettings().SetStrictMode(true);
				}
			}
			else
			{
				ctx.GetSettings().SetStrictMode(false);
			}
			FormulaParser parser = ctx.GetCalcEngine().GetDependencyTracker();
			Formula2 parsed = parser.Parse(row, col, sheet.Np(), pendingFormula);
			ctx.GetSettings().SetStrictMode(flag);
			AssignFormula(parsed);
			if ((parsed != Formula2.Placeholder))
			{
				pendingFormula = null;
				formulaA1 = null;
				formulaR1C1 = null;
			}
		}

		/// <summary>
		/// Runs ResolveFormula so pending text is parsed first; the result may be null or
		/// Formula2.Placeholder.
		/// </summary>
		public Formula2 GetFormula()
		{
			ResolveFormula();
			Formula2 result = formula;
			return result;
		}

		/// <summary>
		/// Rewires the cell to newFormula: removes it from the engine's pendingFormulas and
		/// cellSet, detaches it from the old formula, attaches it to the new one and drops cached
		/// and pending texts. A formula other than Placeholder is queued, and a volatile
		/// FunctionCall is also registered in pendingFormulas under the cell's key.
		/// </summary>
		internal void AssignFormula(Formula2 newFormula)
		{
			CalcEngine engine = sheet.Np().GetCalcEngine();
			// NI() starts at bit 34, row fills bits 14 to 33 and col the low 14 bits, so keys stay
			// distinct while col is below 16384 and row below 1048576; e.g. NI() 1, row 2, col 3
			// gives 17179869184 + 32768 + 3 = 17179901955. CellWalker builds the same key.
			long key = ((long)sheet.NI() << 0x22) + ((long)row << 0xe) + col;
			if (engine.pendingFormulas.ContainsKey(key))
			{
				engine.pendingFormulas.Remove(key);
			}
			engine.cellSet.Remove(this);
			if ((formula != null))
			{
				formula.DetachCell(this);
			}
			formula = newFormula;
			if ((formula != null))
			{
				formula.AttachCell(this);
			}
			formulaA1 = null;
			formulaR1C1 = null;
			pendingFormula = null;
			if (((formula != null) && (formula != Formula2.Placeholder)))
			{
				engine.calcQueue.Enqueue(this);
				if (((object)formula is FunctionCall) && ((FunctionCall)(object)formula).IsVolatile())
				{
					engine.pendingFormulas.Put(key, this);
				}
			}
		}

		/// <summary>
		/// With no formula this returns formulaA1 as is, which may hold text from
		/// SetPendingFormula. Otherwise it formats with strict mode off, caches the text and
		/// restores the earlier mode.
		/// </summary>
		public string GetFormulaA1()
		{
			string str;
			if (((formulaA1 != null) || (formula == null)))
			{
				str = formulaA1;
				return formulaA1;
			}
			bool flag = sheet.Np().GetSettings().GetStrictMode();
			sheet.Np().GetSettings().SetStrictMode(false);
			formulaA1 = formula.FormatText(row, col, sheet.Np().GetSettings());
			sheet.Np().GetSettings().SetStrictMode(flag);
			str = formulaA1;
			return str;
		}

		/// <summary>
		/// Sets both pending and A1 text, so ResolveFormula parses it with strict mode off and
		/// IsBlank stops treating the cell as empty.
		/// </summary>
		public void SetPendingFormula(string text)
		{
			formulaA1 = (pendingFormula = text);
		}

		/// <summary>
		/// R1C1 counterpart of GetFormulaA1: formats with strict mode on and caches the result.
		/// </summary>
		public string GetFormulaR1C1()
		{
			string str;
			if (((formulaR1C1 != null) || (formula == null)))
			{
				str = formulaR1C1;
				return str;
			}
			bool flag = sheet.Np().GetSettings().GetStrictMode();
			sheet.Np().GetSettings().SetStrictMode(true);
			formulaR1C1 = formula.FormatText(row, col, sheet.Np().GetSettings());
			sheet.Np().GetSettings().SetStrictMode(flag);
			str = formulaR1C1;
			return str;
		}

		/// <summary>
		/// Column text from StringUtil.ub followed by row + 1, so row 0 prints as 1.
		/// </summary>
		public string GetReference()
		{
			string text1 = (StringUtil.ub(col) + (row + 1));
			return text1;
		}

		/// <summary>
		/// Clones the formula so the old object stays unchanged, lets Relocate adapt the clone to
		/// the current row and column, and installs it through AssignFormula, which re-queues the
		/// cell.
		/// </summary>
		internal void RelocateFormula()
		{
			if ((formula != null))
			{
				Formula2 relocated = (Formula2)formula.Clone();
				relocated = relocated.Relocate(row, col, sheet, sheet.Np());
				AssignFormula(relocated);
			}
		}

		/// <summary>
		/// Only detaches the cell; the formula field and engine registries are left as they are.
		/// </summary>
		public void DetachFromFormula()
		{
			if ((formula != null))
			{
				formula.DetachCell(this);
			}
		}

		internal string GetPendingFormula()
		{
			string str = pendingFormula;
			return pendingFormula;
		}

		public MelmeTro.ExcelOps.calc.CellKind GetKind()
		{
			MelmeTro.ExcelOps.calc.CellKind result = kind;
			return kind;
		}

		public void SetKind(MelmeTro.ExcelOps.calc.CellKind newKind)
		{
			kind = newKind;
		}

		public void SetXmlWriter(PartContext context)
		{
			xmlContext = context;
		}

		/// <summary>
		/// Blank cells yield an empty string. Otherwise builds c with the t attribute from kind and
		/// an r attribute from GetReference, then an optional f holding the escaped A1 or pending
		/// formula, then the value part.
		/// </summary>
		public string ToXml()
		{
			string str2;
			if (IsBlank())
			{
				str2 = "";
				return "";
			}
			XmlBuilder builder = new XmlBuilder("c");
			string value = EmptyText;
			// Created on first use and kept in xmlContext for later calls.
			if ((xmlContext == null))
			{
				xmlContext = PartContext.uZ("c");
			}
			switch (kind)
			{
				case MelmeTro.ExcelOps.calc.CellKind.InlineString:
					xmlContext.uZ("t", "inlineStr");
					// Inline and shared string cells write cachedText unescaped; for SharedString
					// it goes inside v.
					value = this.cachedText;
					break;

				case MelmeTro.ExcelOps.calc.CellKind.SharedString:
					xmlContext.uZ("t", "s");
					value = "<v>" + this.cachedText + "</v>";
					break;

				case MelmeTro.ExcelOps.calc.CellKind.Boolean:
					xmlContext.uZ("t", "b");
					value = "<v>" + (cellValue.Equals(true) ? "1" : "0") + "</v>";
					break;

				// A successful parse replaces cellValue itself, bypassing SetValueAndNotify so no
				// dependents are queued, and xmlContext.Nu("t") is called instead of setting t;
				// when parseDates is set parseNumbers is not tried. Failure writes escaped text
				// with t="str", and a null value writes no value part.
				case MelmeTro.ExcelOps.calc.CellKind.Unkown:
					if ((cellValue != null))
					{
						bool flag = true;
						if ((parseDates))
						{
							try
							{
								cellValue = DateCalculator.ToExcelSerial(DateParser.uL(cellValue.ToString()).Nv(), sheet.Np().GetSettings().GetSkipHeader());
								flag = false;
							}
							catch (Exception)
							{
							}
						}
						else if ((parseNumbers))
						{
							try
							{
								cellValue = double.Parse(cellValue.ToString());
								flag = false;
							}
							catch (Exception)
							{
							}
						}
						if (flag)
						{
							xmlContext.uZ("t", "str");
							value = "<v>" + System.Security.SecurityElement.Escape(cellValue.ToString()) + "</v>";
						}
						else
						{
							xmlContext.Nu("t");
							value = "<v>" + cellValue.ToString() + "</v>";
						}
						break;
					}
					break;
				
				// Other kinds write cachedText, or GetText() when cachedText is null or empty,
				// inside v without escaping.
				default:
					if (((this.cachedText == null) || this.cachedText.Equals(EmptyText)))
					{
						value = "<v>" + GetText() + "</v>";
						break;
					}
					value = "<v>" + this.cachedText + "</v>";
					break;
				
			}
			// Pending text is used when no A1 text exists.
			string formulaText = GetFormulaA1();
			if ((formulaText == null))
			{
				formulaText = GetPendingFormula();
			}
			xmlContext.uZ("r", GetReference());
			builder.WriteRaw(xmlContext.Nu());
			if (((formulaText != null) && ((formulaText.Length > 0))))
			{
				builder.WriteRaw("<f>" + System.Security.SecurityElement.Escape(formulaText) + "</f>");
			}
			builder.WriteRaw(value);
			builder.EndElement();
			string str = builder.ToString();
			return str;
		}

		public int GetStyleIndex()
		{
			int num = styleIndex;
			return styleIndex;
		}

		public void SetStyleIndex(int index)
		{
			styleIndex = index;
		}

		/// <summary>
		/// Blank means no value (null or empty string) and no formula in parsed, pending, A1 or
		/// R1C1 form.
		/// </summary>
		public bool IsBlank()
		{
			bool flag = (((cellValue == null) || cellValue.Equals("")) && ((pendingFormula == null) && (formulaR1C1 == null)) && (formulaA1 == null) && (formula == null));
			return flag;
		}
	}
}
