/*
 * Base type for parsed formulas. Evaluate forwards to EvaluateCore with fresh EvalOptions, and
 * EvaluateCore, FormatText and Clone throw NotSupportedException here, so subclasses that Cell2
 * evaluates, formats or relocates must override them. Placeholder is a shared instance Cell2
 * treats as no real formula; Pending is a marker result, compared by reference, meaning evaluation
 * is not finished.
 */
using System;

namespace App.Metadata
{
	internal class Formula2 : System.ICloneable
	{
		public static Formula2 Placeholder = new Formula2();
		public static object Sentinel = new object();
		public static object Pending = new object();

		protected internal Formula2()
		{
		}

		public virtual object Evaluate(int row, int col, Worksheet sheet)
		{
			object result = this.EvaluateCore(row, col, sheet, new EvalOptions());
			return result;
		}

		protected internal virtual object EvaluateCore(int row, int col, Worksheet sheet, EvalOptions options)
		{
			throw new System.NotSupportedException();
		}

		public virtual string FormatText(int row, int col, ScanOptions options)
		{
			throw new System.NotSupportedException();
		}

		public virtual Formula2 Relocate(int row, int col, Worksheet sheet, ExcelWorkbook workbook)
		{
			Formula2 result = this;
			return result;
		}

		public virtual void AttachCell(Cell2 cell)
		{
		}

		public virtual void DetachCell(Cell2 cell)
		{
		}

		public virtual object Clone()
		{
			throw new System.NotSupportedException();
		}

		public virtual void Refresh()
		{
		}
	}
}
