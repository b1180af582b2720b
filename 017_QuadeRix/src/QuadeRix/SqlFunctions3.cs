/*
 * Builds formula-tree nodes for a spreadsheet engine: single-cell and two-ended range references,
 * text and array literals, evaluation flags, and a few one-argument scalar functions. A
 * RangeOperator takes two CellReference ends, either bare or wrapped in a StringLiteral, and
 * resolves them to a normalised CellRange2 on one sheet. A CellReference resolves one cell against
 * a formula position: a base for the row axis, a base for the column axis, and the output sheet.
 * Both print as R1C1 or A1 text depending on Context.InParsePass. Bind shifts their NumericOperand
 * axes for the change from Context.GetCurrentChange, and VisitFirst/VisitLast register or drop a
 * formula cell as a dependent. ScalarFunction subclasses receive already-evaluated arguments in an
 * array and return an ExcelError argument unchanged.
 */
using System;

namespace QuadeRix
{
    /// <summary>
    /// Range node built from two reference ends; the Subtract operator passed to the base only
    /// fills the binary slot, while evaluation and text come from the overrides below.
    /// </summary>
    internal sealed class RangeOperator : BinaryExpression
	{
		// Methods
		public RangeOperator(Expression2 fromField, Expression2 toField, SheetEngine rsFolder) : base(BinaryOperator.Subtract, fromField, toField, rsFolder)
		{
		}

		protected internal override object EvaluateCore(int domainIndex, int rowIndex, int outputDomainIndex, EvalState evalContext)
		{
			// The first index argument is the base for the row axis and the second the base for
			// the column axis, matching how ComputeRange adjusts FirstAxis and SecondAxis.
			CellRange2 fromTR = this.ComputeRange(domainIndex, rowIndex, outputDomainIndex);
			object result;
			// The Empty check must come first: Contains is only meaningful on a resolved range,
			// and any unresolvable end (wrong operand kind, mismatched sheets, off-sheet bounds)
			// ends up as #VALUE here.
			if ((object)fromTR == (object)CellRange2.Empty)
			{
				result = ExcelError.Value;
			}
			else if (fromTR.Contains(outputDomainIndex, domainIndex, rowIndex) && !evalContext.IsStrict())
			{
				// A range that covers the formula's own output cell gives #CIRCULAR unless the
				// state is strict; EvalState starts non-strict, so this is the default outcome.
				result = ExcelError.Circular;
			}
			else
			{
				// A good range is returned lazily as a DataGrid over the cell area rather than as
				// evaluated values.
				result = new DataGrid(fromTR, this.Context);
			}
			return result;
		}

		/// <summary>
		/// The bounds come back normalised so that from &lt;= to on both axes. An axis missing on
		/// both ends covers the whole sheet; for example, a range of columns alone gets rows
		/// 0..RowCount()-1.
		/// </summary>
		public CellRange2 ComputeRange(int domIndex, int rowIndex, int outputDI)
		{
			CellReference fromPart = null;
			CellReference toPart = null;
			// Each end may be a CellReference or a StringLiteral whose operand is a CellReference;
			// any other pairing leaves an end null and yields Empty below.
			if (this.GetLeft() is CellReference && this.GetRight() is CellReference)
			{
				fromPart = (CellReference)this.GetLeft();
				toPart = (CellReference)this.GetRight();
			}
			else if (this.GetLeft() is CellReference && this.GetRight() is StringLiteral)
			{
				if (((StringLiteral)this.GetRight()).GetOperand() is CellReference)
				{
					fromPart = (CellReference)this.GetLeft();
					toPart = (CellReference)((StringLiteral)this.GetRight()).GetOperand();
				}
			}
			else if (this.GetLeft() is StringLiteral && this.GetRight() is CellReference)
			{
				if (((StringLiteral)this.GetLeft()).GetOperand() is CellReference)
				{
					fromPart = (CellReference)((StringLiteral)this.GetLeft()).GetOperand();
					toPart = (CellReference)this.GetRight();
				}
			}
			else if (this.GetLeft() is StringLiteral && this.GetRight() is StringLiteral)
			{
				if (((StringLiteral)this.GetLeft()).GetOperand() is CellReference && ((StringLiteral)this.GetRight()).GetOperand() is CellReference)
				{
					fromPart = (CellReference)((StringLiteral)this.GetLeft()).GetOperand();
					toPart = (CellReference)((StringLiteral)this.GetRight()).GetOperand();
				}
			}
			if (fromPart == null || toPart == null)
			{
				return CellRange2.Empty;
			}
			// A sheet index of -1 means no explicit sheet; the from end then falls back to the
			// output sheet, and the result is always built on the from end's sheet.
			int num = fromPart.GetSheet();
			if (num == -1)
			{
				num = outputDI;
			}
			int num2 = toPart.GetSheet();
			// Only an explicit sheet on both ends that differs rejects the range; for example 2
			// and -1 is accepted and lands on sheet 2.
			if (!(num == -1 || num2 == -1 || num == num2))
			{
				return CellRange2.Empty;
			}
			// If the sheet lookup for num yields no Worksheet, the range cannot be bounded, so it
			// is treated as unresolvable.
			Worksheet obj = this.Context.CellTypes.j(num) as Worksheet;
			if (obj == null)
			{
				return CellRange2.Empty;
			}
			int fromr = fromPart.FirstAxis().GetAdjusted(domIndex);
			int fromc = fromPart.SecondAxis().GetAdjusted(rowIndex);
			int tor = toPart.FirstAxis().GetAdjusted(domIndex);
			int toc = toPart.SecondAxis().GetAdjusted(rowIndex);
			// An adjusted index of -1 on both ends of an axis means that axis was left out, so it
			// spans every row (or column) of the sheet.
			if (fromr == -1 && tor == -1)
			{
				fromr = 0;
				tor = obj.RowCount() - 1;
			}
			if (fromc == -1 && toc == -1)
			{
				fromc = 0;
				toc = obj.ColumnCount() - 1;
			}
			// Swapping keeps from <= to. For example, ends at row 4, column 1 and row 1, column 0
			// become rows 1..4 and columns 0..1.
			if (fromr > tor)
			{
				int num3 = fromr;
				fromr = tor;
				tor = num3;
			}
			if (fromc > toc)
			{
				int num4 = fromc;
				fromc = toc;
				toc = num4;
			}
			// Both corners are checked after normalising, so one corner off the sheet makes the
			// whole range Empty rather than clipping it.
			if (!ExcelFormatting.IsInSheet(obj, fromr, fromc) || !ExcelFormatting.IsInSheet(obj, tor, toc))
			{
				return CellRange2.Empty;
			}
			return new CellRange2(num, fromr, fromc, tor, toc);
		}

		public override string ToText(int domainIndex, int rowIndex, int outputDomainIndex)
		{
			string result;
			// Only two bare CellReference ends get the custom text; StringLiteral-wrapped ends
			// fall back to the base binary printing.
			if (this.GetLeft() is CellReference && this.GetRight() is CellReference)
			{
				CellReference obj = (CellReference)this.GetLeft();
				CellReference toGen = (CellReference)this.GetRight();
				// NumericOperand.Pick chooses which end's row axis is printed first and the other
				// end's goes second; the column axes are paired the same way. Rows and columns are
				// chosen separately, so the printed corners can mix the two ends.
				NumericOperand _rowIndex = NumericOperand.Pick(obj.FirstAxis(), toGen.FirstAxis(), domainIndex, this.Context.InParsePass);
				NumericOperand _toRowIndexes = ((object)_rowIndex == (object)obj.FirstAxis()) ? toGen.FirstAxis() : obj.FirstAxis();
				NumericOperand _colIndex = NumericOperand.Pick(obj.SecondAxis(), toGen.SecondAxis(), rowIndex, this.Context.InParsePass);
				NumericOperand _toColIndexes = ((object)_colIndex == (object)obj.SecondAxis()) ? toGen.SecondAxis() : obj.SecondAxis();
				TextBuffer3 sb_obj = new TextBuffer3();
				// Only the first corner carries the sheet prefix; the second passes -1 so the
				// sheet name appears once, as in Sheet!A1:B2.
				sb_obj.AppendString(CellReference.FormatReference(_rowIndex, _colIndex, domainIndex, rowIndex, obj.GetSheet(), outputDomainIndex, this.Context));
				sb_obj.AppendString(":");
				sb_obj.AppendString(CellReference.FormatReference(_toRowIndexes, _toColIndexes, domainIndex, rowIndex, -1, outputDomainIndex, this.Context));
				result = sb_obj.ToText();
			}
			else
			{
				result = base.ToText(domainIndex, rowIndex, outputDomainIndex);
			}
			return result;
		}

		/// <summary>
		/// Returns the explicit sheet of the left end, looking through a StringLiteral wrapper and
		/// one nested RangeOperator's left end. If none is set, it falls back to outputDI.
		/// </summary>
		public int GetSheetIndex(int outputDI)
		{
			int domIndex = -1;
			if (this.GetLeft() is CellReference)
			{
				CellReference fromCp = (CellReference)this.GetLeft();
				domIndex = fromCp.GetSheet();
			}
			else if (this.GetLeft() is StringLiteral)
			{
				Expression2 operand = ((StringLiteral)this.GetLeft()).GetOperand();
				if (operand is CellReference)
				{
					domIndex = ((CellReference)operand).GetSheet();
				}
				else if (operand is RangeOperator)
				{
					Expression2 obj = ((RangeOperator)operand).GetLeft();
					if (obj is CellReference)
					{
						domIndex = ((CellReference)obj).GetSheet();
					}
				}
			}
			if (domIndex == -1)
			{
				domIndex = outputDI;
			}
			return domIndex;
		}

		/// <summary>
		/// Reads the pending change, rebinds both ends for it, and patches one end when the change
		/// removed it. The axis objects are shared with the original ends, so every SetValue here
		/// or in CellReference.Bind also changes what GetLeft and GetRight hold in the returned
		/// node.
		/// </summary>
		public override Expression2 Bind(int domainIndex, int rowIndex, int outputDomainIndex)
		{
			object mc = this.Context.GetCurrentChange();
			CellReference _fromPart = null;
			CellReference toPart = null;
			bool zserMode = this.Context.InParsePass;
			if (this.GetLeft() is CellReference)
			{
				_fromPart = (CellReference)this.GetLeft();
			}
			else if (this.GetLeft() is StringLiteral)
			{
				Expression2 _field = ((StringLiteral)this.GetLeft()).GetOperand();
				if (_field is CellReference)
				{
					_fromPart = (CellReference)_field;
				}
			}
			if (this.GetRight() is CellReference)
			{
				toPart = (CellReference)this.GetRight();
			}
			else if (this.GetRight() is StringLiteral)
			{
				Expression2 _field = ((StringLiteral)this.GetRight()).GetOperand();
				if (_field is CellReference)
				{
					toPart = (CellReference)_field;
				}
			}
			if (_fromPart != null && toPart != null)
			{
				NumericOperand _fromIndexes = _fromPart.FirstAxis();
				NumericOperand _fromColIndex = _fromPart.SecondAxis();
				NumericOperand _toIndexes = toPart.FirstAxis();
				NumericOperand _toColIndex = toPart.SecondAxis();
				// As in ToText, Pick decides which end's row axis counts as "from"; if it picked
				// the to end, the two row axes are swapped so the from variables hold the picked
				// one.
				NumericOperand _resultFromIndex = NumericOperand.Pick(_fromIndexes, _toIndexes, domainIndex, zserMode);
				int num = this.GetSheetIndex(outputDomainIndex);
				if ((object)_fromIndexes != (object)_resultFromIndex)
				{
					NumericOperand _t = _fromIndexes;
					_fromIndexes = _toIndexes;
					_toIndexes = _t;
				}
				NumericOperand _resultFromColIndex = NumericOperand.Pick(_fromColIndex, _toColIndex, rowIndex, zserMode);
				if ((object)_fromColIndex != (object)_resultFromColIndex)
				{
					NumericOperand _t = _fromColIndex;
					_fromColIndex = _toColIndex;
					_toColIndex = _t;
				}
				// Both rebuilt ends carry the sheet from GetSheetIndex, so an end without an
				// explicit sheet binds on the same sheet as the other end. They wrap the same
				// NumericOperand objects, not copies.
				_fromPart = new CellReference(_fromIndexes, _fromColIndex, num, this.Context);
				toPart = new CellReference(_toIndexes, _toColIndex, num, this.Context);
				Expression2 _from = _fromPart.Bind(domainIndex, rowIndex, outputDomainIndex);
				Expression2 _to = toPart.Bind(domainIndex, rowIndex, outputDomainIndex);
				// CellReference.Bind returns a ValueLiteral of ExcelError.Reference when its cell
				// falls inside a removed span, and it returns before changing that end's axes.
				bool _isError = this.IsReferenceError(_from);
				bool _isError2 = this.IsReferenceError(_to);
				// When both ends are lost, the whole range collapses to the #REF literal.
				if (_isError && _isError2)
				{
					return _from;
				}
				if (_isError)
				{
					// Tag 1 is handled as a column span starting at GetFlags. A lost from end is
					// moved to the span's start, which the following columns now occupy. For
					// example, from column 3 inside span 3..4 (length 2) with the to end at 6: the
					// to end shifts to 4, the from end is set to 3, giving columns 3..4.
					TagHeader change = (TagHeader)mc;
					if (change.GetTagNumber() == 1)
					{
						// A flagged axis stores an offset from its base, so the base (rowIndex for
						// columns, domainIndex for rows) is subtracted; an unflagged axis stores
						// the absolute index.
						if (_fromColIndex.IsFlagged())
						{
							_fromColIndex.SetValue(change.GetFlags() - rowIndex);
						}
						else
						{
							_fromColIndex.SetValue(change.GetFlags());
						}
					}
					else if (change.GetTagNumber() == 4)
					{
						if (_fromIndexes.IsFlagged())
						{
							_fromIndexes.SetValue(change.GetFlags() - domainIndex);
						}
						else
						{
							_fromIndexes.SetValue(change.GetFlags());
						}
					}
				}
				else if (_isError2)
				{
					TagHeader change = (TagHeader)mc;
					if (change.GetTagNumber() == 1)
					{
						if (_toColIndex.IsFlagged())
						{
							// A lost to end is moved to the last index before the span (GetFlags -
							// 1), so the range ends just before the removed cells.
							_toColIndex.SetValue(change.GetFlags() - 1 - rowIndex);
						}
						else
						{
							_toColIndex.SetValue(change.GetFlags() - 1);
						}
					}
					else if (change.GetTagNumber() == 4)
					{
						if (_toIndexes.IsFlagged())
						{
							_toIndexes.SetValue(change.GetFlags() - 1 - domainIndex);
						}
						else
						{
							_toIndexes.SetValue(change.GetFlags() - 1);
						}
					}
				}
			}
			// The new node reuses the original left and right expressions, which already carry the
			// axis changes made above through the shared operand objects.
			return new RangeOperator(this.GetLeft(), this.GetRight(), this.Context);
		}

		/// <summary>
		/// Compares by reference to the shared ExcelError.Reference instance, so only that exact
		/// error object counts.
		/// </summary>
		private bool IsReferenceError(Expression2 _result)
		{
			return _result is ValueLiteral && (object)((ValueLiteral)_result).GetValue() == (object)ExcelError.Reference;
		}

		public override void VisitFirst(SheetEngine.Cell2 cell)
		{
			// A range that cannot be resolved registers no dependency; otherwise the whole area is
			// added as one rule for the cell.
			CellRange2 obj = this.ComputeRange(cell.Column, cell.Row, cell.SheetIndex);
			if ((object)obj != (object)CellRange2.Empty)
			{
				this.Context.Dependencies.AddRule(cell, obj);
			}
		}

		public override object Clone()
		{
			// Both ends are deep-cloned so later Bind mutations on the clone's axes don't reach
			// this node.
			object result = new RangeOperator((Expression2)this.GetLeft().Clone(), (Expression2)this.GetRight().Clone(), this.Context);
			return result;
		}

		public override void Reset()
		{
			if (this.GetLeft() != null)
			{
				this.GetLeft().Reset();
			}
			if (this.GetRight() != null)
			{
				this.GetRight().Reset();
			}
		}
	}

	/// <summary>
	/// Single-cell reference. Source holds the row axis and columnIndex the column axis; sheetIndex
	/// -1 means the formula's own sheet.
	/// </summary>
	internal sealed class CellReference : Expression2
	{
		private NumericOperand columnIndex;

		private int sheetIndex = -1;

		// Methods
		public CellReference(NumericOperand rIdx, NumericOperand cIdx, int domIdx, SheetEngine rsFolder) : base(rsFolder)
		{
			this.Source = rIdx;
			this.columnIndex = cIdx;
			this.sheetIndex = domIdx;
			this.Context = rsFolder;
		}

		protected internal override object EvaluateCore(int domainIndex, int rowIndex, int outputDomainIndex, EvalState evalContext)
		{
			// A missing sheet resolves to the sheet the formula is being evaluated for.
			int iDomIdx = this.sheetIndex;
			if (iDomIdx == -1)
			{
				iDomIdx = outputDomainIndex;
			}
			CellRange2 a1tr = this.ResolveArea(domainIndex, rowIndex, iDomIdx);
			object result;
			if ((object)a1tr == (object)CellRange2.Empty)
			{
				result = ExcelError.Reference;
			}
			else if (evalContext.IsEnabled())
			{
				SheetEngine.Cell2 sf = (SheetEngine.Cell2)this.Context.FindCell(iDomIdx, a1tr.GetFirstRow(), a1tr.GetFirstColumn(), false);
				if (sf == null)
				{
					result = this.Context.CellTypes.I(iDomIdx, a1tr.GetFirstRow(), a1tr.GetFirstColumn());
				}
				else
				{
					result = sf.Evaluate();
				}
			}
			else
			{
				result = new DataGrid(a1tr, this.Context);
			}
			return result;
		}

		public CellRange2 ResolveArea(int domIndex, int rowIndex, int outputDI)
		{
			if (outputDI == -1)
			{
				return CellRange2.Empty;
			}
			// GetAdjusted turns the stored row and column values into absolute indexes using the
			// two bases; an index off the sheet gives Empty, which EvaluateCore turns into #REF.
			int r = this.Source.GetAdjusted(domIndex);
			int c = this.columnIndex.GetAdjusted(rowIndex);
			if (ExcelFormatting.IsInSheet(this.Context.CellTypes.j(outputDI), r, c))
			{
				return new CellRange2(outputDI, r, c, r, c);
			}
			return CellRange2.Empty;
		}

		public override string ToText(int domainIndex, int rowIndex, int outputDomainIndex)
		{
			return CellReference.FormatReference(this.Source, this.columnIndex, domainIndex, rowIndex, this.sheetIndex, outputDomainIndex, this.Context);
		}

		public NumericOperand FirstAxis()
		{
			return this.Source;
		}

		public NumericOperand SecondAxis()
		{
			return this.columnIndex;
		}

		public int GetSheet()
		{
			return this.sheetIndex;
		}

		/// <summary>
		/// Despite the parameter names, rowIndex is the base for the row axis, outputDomainIndex
		/// the base for the column axis, _domIndex the explicit sheet or -1, and curDomainIndex the
		/// sheet used for bounds when no sheet is given.
		/// </summary>
		public static string FormatReference(NumericOperand rIdx, NumericOperand cIdx, int rowIndex, int outputDomainIndex, int _domIndex, int curDomainIndex, SheetEngine rsFolder)
		{
			TextBuffer3 sb = new TextBuffer3();
			int tmpr = rIdx.GetAdjusted(rowIndex);
			int tmpc = cIdx.GetAdjusted(outputDomainIndex);
			// A negative adjusted index on a set operand prints as the #REF error text;
			// NumericOperand.Unset is allowed to be negative and that part is left out of the
			// text.
			if (((object)rIdx != (object)NumericOperand.Unset && tmpr < 0) || ((object)cIdx != (object)NumericOperand.Unset && tmpc < 0))
			{
				return ExcelError.Reference.GetText();
			}
			if (_domIndex != -1)
			{
				Worksheet obj = (Worksheet)rsFolder.CellTypes.j(_domIndex);
				if (obj == null)
				{
					return ExcelError.Reference.GetText();
				}
				if (tmpr >= obj.RowCount() || tmpc >= obj.ColumnCount())
				{
					return ExcelError.Reference.GetText();
				}
				string n = obj.GetSheetName();
				bool needQuotes = true;
				// Sheet names that fail CellValueConverter.IsIdentifier are wrapped in single
				// quotes before the "!" separator.
				if (CellValueConverter.IsIdentifier(n))
				{
					needQuotes = false;
				}
				if (needQuotes)
				{
					sb.AppendString("'");
				}
				sb.AppendString(n);
				if (needQuotes)
				{
					sb.AppendString("'");
				}
				sb.AppendString("!");
			}
			else
			{
				Worksheet obj2 = rsFolder.CellTypes.j(curDomainIndex) as Worksheet;
				if (obj2 != null)
				{
					if (tmpr >= obj2.RowCount() || tmpc >= obj2.ColumnCount())
					{
						return ExcelError.Reference.GetText();
					}
				}
			}
			// In the parse pass the output is R1C1. A flagged axis prints its stored offset in
			// brackets, or a bare R/C when the offset is 0; an unflagged one prints index+1. For
			// example, flagged row offset -1 with absolute column 2 gives R[-1]C3.
			if (rsFolder.InParsePass)
			{
				if (tmpr >= 0)
				{
					sb.AppendString("R");
					if (rIdx.IsFlagged())
					{
						if (rIdx.GetValue() != 0)
						{
							sb.AppendString("[");
							sb.AppendObject((object)rIdx.GetValue());
							sb.AppendString("]");
						}
					}
					else
					{
						sb.AppendObject((object)(tmpr + 1));
					}
				}
				if (tmpc >= 0)
				{
					sb.AppendString("C");
					if (cIdx.IsFlagged())
					{
						if (cIdx.GetValue() != 0)
						{
							sb.AppendString("[");
							sb.AppendObject((object)cIdx.GetValue());
							sb.AppendString("]");
						}
					}
					else
					{
						sb.AppendObject((object)(tmpc + 1));
					}
				}
			}
			else
			{
				// Outside the parse pass the output is A1: column letters then row number, with
				// "$" before each unflagged (absolute) part. For example, unflagged row 0 and
				// column 2 give "$" + IndexToColumnLetters(2) + "$1".
				if (tmpc >= 0)
				{
					if (!cIdx.IsFlagged())
					{
						sb.AppendString("$");
					}
					sb.AppendString(CellValueConverter.IndexToColumnLetters(tmpc));
				}
				if (tmpr >= 0)
				{
					if (!rIdx.IsFlagged())
					{
						sb.AppendString("$");
					}
					sb.AppendObject((object)(tmpr + 1));
				}
			}
			return sb.ToText();
		}

		/// <summary>
		/// Adjusts this reference's axes in place for the current change and returns a new node
		/// sharing the same operands, or a #REF literal if the cell is off the sheet or inside a
		/// span the change removes. Tags 1/2 act on columns and 4/3 on rows: 1 and 4 shift indexes
		/// down by GetLength, while 2 and 3 shift them up.
		/// </summary>
		public override Expression2 Bind(int domainIndex, int rowIndex, int outputDomainIndex)
		{
			object mc = this.Context.GetCurrentChange();
			// With no output sheet, the reference's own sheet stands in for it, so a reference
			// without a sheet then binds against -1.
			if (outputDomainIndex == -1)
			{
				outputDomainIndex = this.sheetIndex;
			}
			int iDomIndex = this.sheetIndex;
			if (iDomIndex == -1)
			{
				iDomIndex = outputDomainIndex;
			}
			int r1tmp = this.Source.GetAdjusted(domainIndex);
			int c1tmp = this.columnIndex.GetAdjusted(rowIndex);
			if (!ExcelFormatting.IsInSheet(this.Context.CellTypes.j(iDomIndex), r1tmp, c1tmp))
			{
				return new ValueLiteral(ExcelError.Reference, this.Context);
			}
			TagHeader change = (TagHeader)mc;
			if (change.GetTagNumber() == 1)
			{
				int mc_col = change.GetFlags();
				int mc_cnt = change.GetLength();
				// GetTagClass names the sheet the change applies to; only a reference on that
				// sheet whose column lies in [GetFlags, GetFlags+GetLength) is lost.
				if (iDomIndex == change.GetTagClass() && c1tmp >= mc_col && c1tmp < mc_col + mc_cnt)
				{
					return new ValueLiteral(ExcelError.Reference, this.Context);
				}
				// Reference and formula on the same sheet. A relative offset shrinks toward zero
				// by the count when the span between the reference and its base (move_s..move_e)
				// overlaps the changed columns. An absolute index past the span start moves back,
				// for example column 7 with start 3 and count 2 becomes 5.
				if (iDomIndex == outputDomainIndex)
				{
					if (this.columnIndex.IsFlagged())
					{
						int move_s = MathHelper.ComputeMinimum(c1tmp, rowIndex, 48, 54);
						int move_e = Math.Max(c1tmp, rowIndex);
						if (move_s < mc_col + mc_cnt && move_e > mc_col)
						{
							int dp = this.columnIndex.GetValue();
							this.columnIndex.SetValue((dp >= 0) ? (dp - mc_cnt) : (dp + mc_cnt));
						}
					}
					else if (c1tmp > mc_col)
					{
						this.columnIndex.SetValue(c1tmp - mc_cnt);
					}
				}
				else if (outputDomainIndex == change.GetTagClass())
				{
					if (this.columnIndex.IsFlagged() && change.GetFlags() < rowIndex)
					{
						this.columnIndex.SetValue(this.columnIndex.GetValue() + mc_cnt);
					}
				}
				else if (change.GetFlags() < c1tmp)
				{
					this.columnIndex.SetValue(this.columnIndex.GetValue() - mc_cnt);
				}
			}
			else if (change.GetTagNumber() == 2)
			{
				int mc_col = change.GetFlags();
				int mc_cnt = change.GetLength();
				// Same three cases as tag 1 with the signs reversed, and no #REF case. An index at
				// or past the start moves up, for example column 3 with start 3 and count 2
				// becomes 5.
				if (iDomIndex == outputDomainIndex)
				{
					if (this.columnIndex.IsFlagged())
					{
						int move_s = MathHelper.ComputeMinimum(c1tmp, rowIndex, 352, 358);
						int move_e = Math.Max(c1tmp, rowIndex);
						if (mc_col > move_s && mc_col <= move_e)
						{
							int dp = this.columnIndex.GetValue();
							this.columnIndex.SetValue((dp >= 0) ? (dp + mc_cnt) : (dp - mc_cnt));
						}
					}
					else if (c1tmp >= mc_col)
					{
						this.columnIndex.SetValue(c1tmp + mc_cnt);
					}
				}
				else if (outputDomainIndex == change.GetTagClass())
				{
					if (this.columnIndex.IsFlagged() && change.GetFlags() <= rowIndex)
					{
						this.columnIndex.SetValue(this.columnIndex.GetValue() - mc_cnt);
					}
				}
				else if (change.GetFlags() <= c1tmp)
				{
					this.columnIndex.SetValue(this.columnIndex.GetValue() + mc_cnt);
				}
			}
			else if (change.GetTagNumber() == 4)
			{
				int mc_row = change.GetFlags();
				int mc_cnt = change.GetLength();
				// Row counterpart of tag 1, using Source and domainIndex as the base.
				if (iDomIndex == change.GetTagClass() && r1tmp >= mc_row && r1tmp < mc_row + mc_cnt)
				{
					return new ValueLiteral(ExcelError.Reference, this.Context);
				}
				if (iDomIndex == outputDomainIndex)
				{
					if (this.Source.IsFlagged())
					{
						int move_s = MathHelper.ComputeMinimum(r1tmp, domainIndex, 545, 551);
						int move_e = Math.Max(r1tmp, domainIndex);
						if (move_s < mc_row + mc_cnt && move_e > mc_row)
						{
							int dp = this.Source.GetValue();
							this.Source.SetValue((dp >= 0) ? (dp - mc_cnt) : (dp + mc_cnt));
						}
					}
					else if (r1tmp > mc_row)
					{
						this.Source.SetValue(r1tmp - mc_cnt);
					}
				}
				else if (outputDomainIndex == change.GetTagClass())
				{
					if (this.Source.IsFlagged() && change.GetFlags() < domainIndex)
					{
						this.Source.SetValue(this.Source.GetValue() + mc_cnt);
					}
				}
				else if (change.GetFlags() < r1tmp)
				{
					this.Source.SetValue(this.Source.GetValue() - mc_cnt);
				}
			}
			else if (change.GetTagNumber() == 3)
			{
				int mc_row = change.GetFlags();
				int mc_cnt = change.GetLength();
				// Row counterpart of tag 2.
				if (iDomIndex == outputDomainIndex)
				{
					if (this.Source.IsFlagged())
					{
						int move_s = MathHelper.ComputeMinimum(r1tmp, domainIndex, 415, 409);
						int move_e = Math.Max(r1tmp, domainIndex);
						if (mc_row > move_s && mc_row <= move_e)
						{
							int dp = this.Source.GetValue();
							this.Source.SetValue((dp >= 0) ? (dp + mc_cnt) : (dp - mc_cnt));
						}
					}
					else if (r1tmp >= mc_row)
					{
						this.Source.SetValue(r1tmp + mc_cnt);
					}
				}
				else if (outputDomainIndex == change.GetTagClass())
				{
					if (this.Source.IsFlagged() && change.GetFlags() <= domainIndex)
					{
						this.Source.SetValue(this.Source.GetValue() - mc_cnt);
					}
				}
				else if (change.GetFlags() <= r1tmp)
				{
					this.Source.SetValue(this.Source.GetValue() + mc_cnt);
				}
			}
			// The returned node shares Source and columnIndex with this one, so the changes above
			// also affect every holder of these operands.
			return new CellReference(this.Source, this.columnIndex, this.sheetIndex, this.Context);
		}

		/// <summary>
		/// Records the formula cell in the SpillCells list of the cell it reads. The list is
		/// created on first use and the formula cell is not added twice.
		/// </summary>
		public override void VisitFirst(SheetEngine.Cell2 cell)
		{
			int r = this.Source.GetAdjusted(cell.Column);
			int c = this.columnIndex.GetAdjusted(cell.Row);
			int iValidDomIdx = this.sheetIndex;
			if (iValidDomIdx == -1)
			{
				iValidDomIdx = cell.SheetIndex;
			}
			if (ExcelFormatting.IsInSheet(this.Context.CellTypes.j(iValidDomIdx), r, c))
			{
				SheetEngine.Cell2 sf = (SheetEngine.Cell2)this.Context.FindCell(iValidDomIdx, r, c, false);
				// A missing target cell is created by the second lookup, which passes true and is
				// used without a null check, and seeded with the value from CellTypes.I so it has
				// a value to report.
				if (sf == null)
				{
					sf = (SheetEngine.Cell2)this.Context.FindCell(iValidDomIdx, r, c, true);
					object dt = this.Context.CellTypes.I(iValidDomIdx, r, c);
					sf.SetValue(dt);
				}
				if (sf.SpillCells == null)
				{
					sf.SpillCells = new ElementList();
				}
				if (!NameTextHolder.ContainsValue<object, System.Collections.ArrayList>(sf.SpillCells, cell, 'à', 227))
				{
					sf.SpillCells.AddItem(cell);
				}
			}
		}

		/// <summary>
		/// Undoes VisitFirst by removing the formula cell from the target's SpillCells; a target
		/// with no cell or no list is left alone.
		/// </summary>
		public override void VisitLast(SheetEngine.Cell2 cell)
		{
			int r = this.Source.GetAdjusted(cell.Column);
			int c = this.columnIndex.GetAdjusted(cell.Row);
			int iValidDomIdx = this.sheetIndex;
			if (iValidDomIdx == -1)
			{
				iValidDomIdx = cell.SheetIndex;
			}
			if (ExcelFormatting.IsInSheet(this.Context.CellTypes.j(iValidDomIdx), r, c))
			{
				SheetEngine.Cell2 sf = (SheetEngine.Cell2)this.Context.FindCell(iValidDomIdx, r, c, false);
				if (!(sf == null || sf.SpillCells == null))
				{
					AlgorithmSequence.RemoveItem<object, System.Collections.ArrayList>(sf.SpillCells, cell, '¬', '\u008E');
				}
			}
		}

		public override object Clone()
		{
			// Axis operands are cloned because Bind mutates them with SetValue; the sheet index is
			// copied as is.
			object o = new CellReference((NumericOperand)this.Source.Clone(), (NumericOperand)this.columnIndex.Clone(), this.sheetIndex, this.Context);
			return o;
		}

		/// <summary>
		/// Clears the flag on both axes, skipping any that are null.
		/// </summary>
		public override void Reset()
		{
			if (this.Source != null)
			{
				this.Source.SetFlagged(false);
			}
			if (this.columnIndex != null)
			{
				this.columnIndex.SetFlagged(false);
			}
		}
	}

	internal sealed class TextLiteral : Expression2
    {
        private string text;
        
        public TextLiteral(string s, SheetEngine rsFolder) : base(rsFolder)
        {
            this.text = s;
            this.Context = rsFolder;
        }

        protected internal override object EvaluateCore(int domainIndex, int rowIndex, int outputDomainIndex, EvalState evalContext)
        {
            object result = this.text;
            return result;
        }

        /// <summary>
        /// Prints the text between double quotes; ReplaceText is given the quote and the doubled
        /// quote, so an embedded quote comes out doubled.
        /// </summary>
        public override string ToText(int domainIndex, int rowIndex, int outputDomainIndex)
		{
			TextBuffer3 obj = new TextBuffer3();
			obj.AppendString("\"");
			obj.AppendString(TransferPump.ReplaceText<string, string, string>(this.text, "\"", "\"\"", '˛', '˗'));
			obj.AppendString("\"");
			return obj.ToText();
		}

        public override object Clone()
        {
            object result = new TextLiteral(this.text, this.Context);
            return result;
        }

        internal sealed class BinaryRecord
        {
            internal byte[] Payload;
            internal int Index;
            internal long Stamp;
            internal string Tag;

            internal BinaryRecord()
            {
            }
        }
    }

	/// <summary>
	/// Literal 2-D array of constants stored in Values, one inner array per row.
	/// </summary>
	internal sealed class ArrayLiteral : Expression2
    {
		public ArrayLiteral(object[][] u, SheetEngine rsFolder) : base(rsFolder)
        {
            this.Values = u;
            this.Context = rsFolder;
        }

        protected internal override object EvaluateCore(int domainIndex, int rowIndex, int outputDomainIndex, EvalState evalContext)
        {
            object result = new DataGrid(this.Values);
            return result;
        }

        /// <summary>
        /// Rows are joined with ";" and items within a row with ","; string items are quoted like
        /// TextLiteral and everything else goes through ToDisplayString. For example {1,2;"a",3}.
        /// </summary>
        public override string ToText(int domainIndex, int rowIndex, int outputDomainIndex)
		{
			TextBuffer3 obj = new TextBuffer3();
			obj.AppendString("{");
			for (int i = 0; i < this.Values.Length; i++)
			{
				if (i > 0)
				{
					obj.AppendString(";");
				}
				object[] obj2 = this.Values[i];
				for (int j = 0; j < obj2.Length; j++)
				{
					if (j > 0)
					{
						obj.AppendString(",");
					}
					if (obj2[j] as string == null)
					{
						obj.AppendString(CellValueConverter.ToDisplayString(obj2[j]));
					}
					else
					{
						obj.AppendString("\"");
						obj.AppendString(TransferPump.ReplaceText<string, string, string>((string)obj2[j], "\"", "\"\"", 'ʳ', 'ʿ'));
						obj.AppendString("\"");
					}
				}
			}
			obj.AppendString("}");
			return obj.ToText();
		}

        public override object Clone()
        {
			// Builds new outer and row arrays, so the clone's rows can be replaced without
			// touching this literal.
			object[][] copy = new object[this.Values.Length][];
			for (int i = 0; i < copy.Length; i++)
			{
				copy[i] = new object[this.Values[i].Length];
				UtilityHelpers.CopyArray(this.Values[i], 0, copy[i], 0, this.Values[i].Length);
			}
			object result = new ArrayLiteral(copy, this.Context);
			return result;
		}
	}

	/// <summary>
	/// Two evaluation switches: IsEnabled (default true) makes CellReference compute values rather
	/// than return a grid, and IsStrict (default false) turns off RangeOperator's circular check.
	/// </summary>
	internal sealed class EvalState
    {
        public bool IsEnabled()
        {
			object result = this.enabled;
			return (bool)result;
        }

		public void SetEnabled(bool Value)
		{
			this.enabled = Value;
		}
        
        public bool IsStrict()
        {
            object result = this.options.enabled;
            return (bool)result;
        }

        public void SetStrict(bool Value)
        {
            this.options.enabled = Value;
        }

        public EvalState()
        {
			this.options = new PdfDocument.PdfFlags();
			this.enabled = true;
			bool flag = false;
			this.options.enabled = flag;
        }

        private bool enabled;
        private PdfDocument.PdfFlags options;
    }

	internal abstract class BuiltinFunction
    {
        public const int NumberCode = 1;
        public const int TextCode = 2;
        public const int LogicalCode = 3;
        public const int ReferenceCode = 9;
        public const int ErrorKind = 8;
        public const int ArrayCode = 7;
        public const int BlankCode = 6;
        public const int MissingCode = 6;
        public const int RangeCode = 5;
        public const int UnionCode = 4;
        public const int IntegerCode = 3;
        public const int DecimalCode = 3;
        public const int StringCode = 2;
        public const int BoolCode = 2;
        public const int ByteCode = 1;
        public const int ZeroCode = 0;
        public const int NullCode = 0;
        public const int EmptyCode = 0;
        public const int UnknownCode = 0;
        public const int TrueCode = 0;
        public const int EmptyText = 0;
        public const int FalseCode = 0;
        public const int PadCode = 0;
        public const int NoneCode = 0;
        public const int GeneralCode = 0;

        public abstract string GetName();

        public abstract int GetFlags();
        
        public virtual bool IsDeterministic()
        {
            bool result = true;
            return result;
        }

        public virtual bool IsVariadic()
        {
            bool result = false;
            return result;
        }

        public static BuiltinFunction Sum = new OpeningParenToken();
        public static BuiltinFunction Count = new ClosingParenToken();
        public static BuiltinFunction Average = new CommaToken();
    }

    internal abstract class ScalarFunction : BuiltinFunction
    {
        public abstract object Evaluate(object[] p, bool zero);

        public abstract int GetMinArgs();
        
        public override int GetFlags()
		{
			int result = 0;
			return result;
		}

        public abstract int GetMaxArgs();

        public virtual bool IsArgumentRef(int p_iParam)
        {
            bool result = false;
            return result;
        }

        public virtual object EvaluateWithContext(object[] a_tA, int ipr, int outputDI)
        {
            throw new System.NotSupportedException("The method cannot work with context free functions.");
        }

        public virtual bool IsVolatile()
        {
            bool result = false;
            return result;
        }

        public virtual bool RequiresReference()
        {
            bool result = false;
            return result;
        }

        public virtual bool IsValueFunction()
        {
            bool result = true;
            return result;
        }

        internal System.Random random;
        internal IFactory context;
    }

    internal sealed class LenFunction : ScalarFunction
    {
        public override object Evaluate(object[] p_trData, bool Zero)
		{
			// Error inputs are returned unchanged; any other value is turned into display text and
			// its length is taken, so a number counts by its displayed characters.
			object result;
			if (p_trData[0] is ExcelError)
			{
				result = p_trData[0];
			}
			else
			{
				object text = CellValueConverter.ToDisplayString(p_trData[0]);
				result = EncodeStream.GetStringLength<string>((string)text, 844, 891);
			}
			return result;
		}

        public override string GetName()
        {
            object result = "LEN";
            return (string)result;
        }

        public override int GetMinArgs()
        {
            int result = 1;
            return result;
        }

        public override int GetMaxArgs()
        {
            int result = 1;
            return result;
        }

        public LenFunction()
        {
        }
    }

    internal sealed class LowerFunction : ScalarFunction
    {
        public override object Evaluate(object[] _trData, bool Zero)
        {
            object result;
            if (_trData[0] is ExcelError)
            {
                result = _trData[0];
            }
            else
            {
                // Non-error input is converted to display text before EncodeValue, so numbers and
                // booleans are handled as their text form.
                object text = CellValueConverter.ToDisplayString(_trData[0]);
                result = TransferEventsBase.EncodeValue<string>((string)text, 'ɍ', 598);
            }
            return result;
        }

        public override string GetName()
        {
            object result = "LOWER";
            return (string)result;
        }

        public override int GetMinArgs()
        {
            int result = 1;
            return result;
        }

        public override int GetMaxArgs()
        {
            int result = 1;
            return result;
        }
    }

    internal sealed class CharFunction : ScalarFunction
    {
        public override object Evaluate(object[] _trData, bool Zero)
        {
            object result;
            if (_trData[0] is ExcelError)
            {
                result = _trData[0];
            }
            else
            {
                // TryGetInt reports through the one-element array; failure gives #VALUE, with Zero
                // passed through to the conversion.
                int[] val = new int[1];
                if (!CellValueConverter.TryGetInt(_trData[0], val, Zero))
                {
                    result = ExcelError.Value;
                }
                else if (val[0] < 0 || val[0] >= 256)
                {
                    result = ExcelError.Value;
                }
                else
                {
                    char[] type = new char[1];
                    type[0] = (char)val[0];
                    result = new string(type);
                }
            }
            return result;
        }

        public override string GetName()
        {
            object result = "CHAR";
            return (string)result;
        }

        public override int GetMinArgs()
        {
            int result = 1;
            return result;
        }

        public override int GetMaxArgs()
        {
            int result = 1;
            return result;
        }
    }
}
