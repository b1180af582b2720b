/*
 * Implements spreadsheet formula functions as ScalarFunction subclasses: counting by criteria,
 * maximum and minimum, standard deviation and variance, building a cell address, picking one
 * argument, reporting row and column positions and range sizes, slicing a range, and vertical or
 * horizontal table lookup. Each Evaluate receives arguments that are already evaluated, with
 * ranges arriving as DataGrid, converts scalars through CellValueConverter, and returns a value or
 * an ExcelError. The aggregates flatten grids with ToArray and stop at the first error they meet.
 * ROW and COLUMN need the host cell, so only EvaluateWithContext works for them. The STDEV family
 * and HLOOKUP reuse their base class's Evaluate, changing only GetStatisticKind or GetName.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Xml.Serialization;
using System.Xml.Serialization.Advanced;
using System.Xml.XPath;
using System.ComponentModel.Design;

namespace QuadeRix {
  /// <exclude/>
  internal sealed class CountIfFunction : ScalarFunction
  {
    #region ScalarFunction Implementation

    public override object Evaluate(object[] args, bool strict)
    {
      // The criteria object is built once from the second argument and reused for every item, so
      // each comparison goes through the same IEqualityChecker.
      object criteria = CriteriaFactory.Create(args[1], strict);
      // if we get an array we need to count all matches
      bool matched = args[0] is DataGrid;
      // A grid argument is flattened and every item is tested. For example, a grid holding 1, 5, 5
      // with a criteria of 5 returns 2.
      if (matched) {
        int count = 0;
        object values = ((DataGrid)args[0]).ToArray(false);
        Array items = (Array)values;
        for (int i = 0; i < items.Length; i += 1) {
          object item = items.GetValue(i);
          matched = ((IEqualityChecker)criteria).Matches(item);
          if (matched) {
            count++;
          }
        }
        return count;
      }
      // A scalar first argument counts as a range of one cell, so the result is only ever 1 or 0.
      return ((IEqualityChecker)criteria).Matches(args[0]) ? 1 : 0;
    }

    public override int GetMinArgs()
    {
      return 2;
    }

    public override int GetMaxArgs()
    {
      return 2;
    }

    public override string GetName()
    {
      return "COUNTIF";
    }

    #endregion
  }

  /// <exclude/>
  internal sealed class MaxFunction : ScalarFunction
  {
    #region ScalarFunction Implementation

    public override object Evaluate(object[] args, bool strict)
    {
      // This one-element array is the output slot for TryGetDouble and is reused for every
      // converted value.
      double[] number = new double[1];
      double max = 0;
      // The flag lets the first convertible value replace the initial 0 even when it is smaller.
      // For example, -3 and -7 give -3 rather than 0.
      bool first = true;
      // iterate over all values
      for (int i = 0; i < args.Length; i += 1) {
        // if array - iterate over its items
        if (args[i] is DataGrid) {
          object values = ((DataGrid)args[i]).ToArray(true);
          object[] items = (object[])values;
          for (int j = 0; j < items.Length; j += 1) {
            object item = items[j];
            // if it's error - return the error
            if (item is ExcelError) return item;
            // Values that fail conversion are skipped silently rather than raising an error.
            if (CellValueConverter.TryGetDouble(item, number, strict)) {
              if (first || number[0] > max) {
                max = number[0];
                first = false;
              }
            }
          }
          // Grid arguments are fully handled above, so the scalar checks below are skipped for
          // them.
          continue;
        }
        // if it's error - return the error
        if (args[i] is ExcelError) return args[i];
        if (CellValueConverter.TryGetDouble(args[i], number, strict)) {
          if (first || number[0] > max) {
            max = number[0];
            first = false;
          }
        }
      }

      // Returns 0 when no argument or grid item converted to a number.
      return max;
    }

    public override int GetMinArgs()
    {
      return 255;
    }

    public override int GetMaxArgs()
    {
      return 1;
    }

    public override string GetName()
    {
      return "MAX";
    }

    #endregion
  }

  /// <exclude/>
  internal sealed class MinFunction : ScalarFunction
  {
    #region ScalarFunction Implementation

    public override object Evaluate(object[] args, bool strict)
    {
      // Serves as the shared output slot for TryGetDouble, as in MaxFunction.
      double[] number = new double[1];
      double min = 0;
      // As in MaxFunction, the first convertible value always becomes the running minimum. For
      // example, 4 and 9 give 4 rather than the initial 0.
      bool first = true;
      // iterate over all values
      for (int i = 0; i < args.Length; i += 1) {
        // if array - iterate over its items
        if (args[i] is DataGrid) {
          object values = ((DataGrid)args[i]).ToArray(true);
          // Items are read through Array.GetValue, so this loop works whatever element type
          // ToArray returns.
          Array items = (Array)values;
          for (int j = 0; j < items.Length; j += 1) {
            object item = items.GetValue(j);
            // if it's error - return the error
            if (item is ExcelError) return item;
            if (CellValueConverter.TryGetDouble(item, number, strict)) {
              if (first || number[0] < min) {
                min = number[0];
                first = false;
              }
            }
          }
          continue;
        }
        // if it's error - return the error
        if (args[i] is ExcelError) return args[i];
        if (CellValueConverter.TryGetDouble(args[i], number, strict)) {
          if (first || number[0] < min) {
            min = number[0];
            first = false;
          }
        }
      }

      // Returns 0 when nothing converted to a number.
      return min;
    }

    public override int GetMinArgs()
    {
      return 255;
    }

    public override int GetMaxArgs()
    {
      return 1;
    }

    public override string GetName()
    {
      return "MIN";
    }

    #endregion
  }

  /// <exclude/>
  internal class StdevFunction : ScalarFunction
  {
    #region ScalarFunction Implementation

    /// <summary>
    /// These codes are returned by GetStatisticKind and select the computation in the switch inside
    /// Evaluate.
    /// </summary>
    internal const int StdevSampleKind = 0;
    
    internal const int StdevPopulationKind = 1;
    
    internal const int VarSampleKind = 2;

    internal const int VarPopulationKind = 3;

    public override object Evaluate(object[] args, bool strict)
    {
      double[] number = new double[1];
      // Every convertible number from every argument and grid is collected first, in argument
      // order, and the statistic is computed once at the end.
      List<double> numbers = new List<double>();
      object result;
      // iterate over all parameters
      for (int i = 0; i < args.Length; i += 1) {
        // if array - iterate over it
        if (args[i] is DataGrid) {
          object values = ((DataGrid)args[i]).ToArray(true);
          object[] items = (object[])values;
          for (int j = 0; j < items.Length; j += 1) {
            object item = items[j];
            // if we met an error - return it
            if (item is ExcelError) return item;
            if (CellValueConverter.TryGetDouble(item, number, strict)) {
              numbers.Add(number[0]);
            }
          }

          continue;
        }

        // if we met an error - return it
        if (args[i] is ExcelError) return args[i];
        if (CellValueConverter.TryGetDouble(args[i], number, strict)) {
          numbers.Add(number[0]);
        }
      }

      // With fewer than two numbers, every kind returns DivZero, the population kinds included.
      // For example, STDEVP over the single value 5 gives DivZero.
      if (numbers.Count < 2) {
        result = ExcelError.DivZero;
      } else {
        // Copies the list into an array because the Statistics methods are called with double[].
        double[] data = new double[numbers.Count];
        for (int j = 0; j < numbers.Count; j += 1) {
          data[j] = numbers[j];
        }

        // The kind comes from a virtual call, so each subclass picks its statistic here; an
        // unknown code falls through to a Value error.
        switch (GetStatisticKind()) {
          case StdevSampleKind:
            result = CellValueConverter.ToCellValue(Statistics.SampleStandardDeviation(data));
            break;
          case StdevPopulationKind:
            result = CellValueConverter.ToCellValue(Statistics.PopulationStandardDeviation(data));
            break;
          case VarSampleKind:
            result = CellValueConverter.ToCellValue(Statistics.SampleVariance(data));
            break;
          case VarPopulationKind:
            result = CellValueConverter.ToCellValue(Statistics.PopulationVariance(data));
            break;
          default:
            result = ExcelError.Value;
            break;
        }
      }

      return result;
    }

    public override int GetMinArgs()
    {
      return 255;
    }

    public override int GetMaxArgs()
    {
      return 1;
    }

    public override string GetName()
    {
      return "STDEV";
    }

    /// <summary>
    /// The first argument is reported as not being a reference argument and every later one as
    /// being one.
    /// </summary>
    public override bool IsArgumentRef(int index)
    {
      return index > 0;
    }

    #endregion

    /// <summary>
    /// Subclasses override this to change the statistic; the base class yields the sample standard
    /// deviation.
    /// </summary>
    protected internal virtual int GetStatisticKind()
    {
      return StdevSampleKind;
    }
  }

  /// <exclude/>
  internal sealed class StdevPFunction : StdevFunction
  {
    #region StdevFunction Members

    /// <summary>
    /// Selects the population standard deviation branch of the inherited Evaluate.
    /// </summary>
    protected internal override int GetStatisticKind()
    {
      return StdevPopulationKind;
    }

    public override string GetName()
    {
      return "STDEVP";
    }

    #endregion
  }

  /// <exclude/>
  internal sealed class VarFunction : StdevFunction
  {
    #region StdevFunction Members

    /// <summary>
    /// Selects the sample variance branch of the inherited Evaluate.
    /// </summary>
    protected internal override int GetStatisticKind()
    {
      return VarSampleKind;
    }

    public override string GetName()
    {
      return "VAR";
    }

    internal sealed class ListViewState
    {
      internal XPathNode x;

      internal FormatParser u;

      internal FormatParser W;

      internal UntypedList t;

      internal UntypedList I;
    }
    #endregion
  }

  /// <exclude/>
  internal sealed class VarPFunction : StdevFunction
  {
    #region StdevFunction Members

    /// <summary>
    /// Selects the population variance branch of the inherited Evaluate.
    /// </summary>
    protected internal override int GetStatisticKind()
    {
      return VarPopulationKind;
    }

    public override string GetName()
    {
      return "VARP";
    }

    #endregion
  }

  /// <exclude/>
  internal sealed class AddressFunction : ScalarFunction
  {
    #region ScalarFunction Members

    private const int Absolute = 1;
    
    private const int AbsoluteRow = 2;
    
    private const int AbsoluteColumn = 3;
    
    private const int Relative = 4;

    /// <summary>
    /// The row and column arguments are not reference arguments; the kind, style and sheet
    /// arguments are.
    /// </summary>
    public override bool IsArgumentRef(int index)
    {
      return index > 1;
    }

    public override object Evaluate(object[] args, bool strict)
    {
      int[] intValue = new int[1];
      // get row, column and optional abs flag
      bool ok = CellValueConverter.TryGetInt(args[0], intValue, strict) && intValue[0] >= 0;
      if (!ok) {
        return ExcelError.Value;
      }
      int row = intValue[0];
      ok = CellValueConverter.TryGetInt(args[1], intValue, strict) && intValue[0] >= 0;
      if (!ok) {
        return ExcelError.Value;
      }
      int column = intValue[0];
      // Without a third argument, the address is fully absolute.
      int kind = Absolute;
      ok = args.Length > 2;
      if (ok) {
        ok = CellValueConverter.TryGetInt(args[2], intValue, strict);
        if (!ok) {
          return ExcelError.Value;
        }
        kind = intValue[0];
      }
      // The fourth argument chooses A1 style when true and R1C1 style when false; A1 is the
      // default.
      bool a1Style = true;
      ok = args.Length > 3;
      if (ok) {
        bool[] boolValue = new bool[1];
        ok = CellValueConverter.TryGetBool(args[3], boolValue, strict);
        if (!ok) {
          return ExcelError.Value;
        }
        a1Style = boolValue[0];
      }
      // get worksheet name if any
      object sheet = null;
      ok = args.Length > 4;
      if (ok) {
        sheet = CellValueConverter.ToDisplayString(args[4]);
        // A sheet name containing a square bracket is used unchanged. Any other name is wrapped in
        // single quotes with inner quotes doubled, so it's becomes 'it''s'.
        ok = ((string)sheet).IndexOf("[") != -1 || ((string)sheet).IndexOf("]") != -1;
        if (!ok) {
          // escape the sheet name
          sheet = "\'" + ((string)sheet).Replace("\'", "\'\'") + "\'";
        }
      }

      // Kind codes outside 1 to 4 set neither flag, so they produce the same output as Absolute.
      bool relativeColumn = kind == Relative || kind == AbsoluteRow;
      bool relativeRow = kind == Relative || kind == AbsoluteColumn;
      // A zero row or column is allowed only for a relative part in R1C1 style, where it becomes a
      // bare R or C.
      if (row < 1 && (a1Style || !relativeRow)) {
        return ExcelError.Value;
      }

      if (column < 1 && (a1Style || !relativeColumn)) {
        return ExcelError.Value;
      }

      string rowPart = "";
      string columnPart = "";
      string address = "";
      if (a1Style) {
        // The 1-based column is shifted to a 0-based index before it is converted to letters.
        string letters = (string)CellValueConverter.IndexToColumnLetters(column - 1);
        if (relativeColumn) {
          columnPart = letters;
        } else {
          columnPart = "$" + letters;
        }

        if (relativeRow) {
          rowPart = row.ToString();
        } else {
          rowPart = "$" + row;
        }

        address = columnPart + rowPart;
      } else {
        if (relativeColumn) {
          // Only zero or positive values reach this point, so a positive offset gets brackets and
          // zero gives a bare C. For example, column 2 relative gives C[2].
          if (column > 0) {
            columnPart = "C[" + column + "]";
          } else {
            columnPart = "C";
          }
        } else {
          // Absolute R1C1 parts carry the plain number. For example, row 3, column 2, kind 1 and
          // style false give R3C2.
          columnPart = "C" + column;
        }

        if (relativeRow) {
          if (row > 0) {
            rowPart = "R[" + row + "]";
          } else {
            rowPart = "R";
          }
        } else {
          rowPart = "R" + row;
        }

        // R1C1 puts the row part before the column part, while A1 puts the column letters first.
        address = rowPart + columnPart;
      }

      ok = !CellValueConverter.IsBlankText((string)sheet);
      if (ok) {
        // The sheet prefix is joined with an exclamation mark, for example 'Q1'!R3C2.
        address = (string)sheet + "!" + address;
      }

      return address;
    }

    public override int GetMinArgs()
    {
      return 5;
    }

    public override int GetMaxArgs()
    {
      return 2;
    }

    public override string GetName()
    {
      return "ADDRESS";
    }

    #endregion
  }

  /// <exclude/>
  internal sealed class ChooseFunction : ScalarFunction
  {
    #region ScalarFunction Implementation

    public override bool IsArgumentRef(int index)
    {
      // The index argument is not a reference argument; the choices after it are.
      return index > 0;
    }

    public override object Evaluate(object[] args, bool strict)
    {
      int[] intValue = new int[1];
      object result;
      int index;
      bool ok = CellValueConverter.TryGetInt(args[0], intValue, strict);
      if (!ok) {
        return ExcelError.Value;
      }
      index = intValue[0];
      // args[0] is the index itself, so the valid range is 1 to args.Length - 1. For example, with
      // three arguments only 1 or 2 pass.
      ok = index >= 1 && index < args.Length;
      if (!ok) {
        return ExcelError.Value;
      }
      // A null chosen argument is returned as 0.0 instead of null.
      result = args[index] != null ? args[index] : 0d;
      return result;
    }

    public override int GetMinArgs()
    {
      return 30;
    }

    public override int GetMaxArgs()
    {
      return 2;
    }

    public override string GetName()
    {
      return "CHOOSE";
    }

    #endregion
  }

  /// <exclude/>
  internal sealed class ColumnFunction : ScalarFunction
  {
    #region ScalarFunction Implementation

    public override bool IsArgumentRef(int index)
    {
      return true;
    }

    /// <summary>
    /// With no arguments, the 0-based host column is returned as 1-based. With a range, the result
    /// is the first column of its cursor plus one.
    /// </summary>
    public override object EvaluateWithContext(object[] args, int row, int column)
    {
      object cursor, result;
      bool ok = args.Length == 0;
      if (ok) {
        return column + 1;
      }

      ok = args[0] is ExcelError;
      if (ok) {
        return args[0];
      }

      ok = args[0] is DataGrid;
      if (!ok) {
        return ExcelError.Value;
      }

      cursor = ((DataGrid)args[0]).GetCursor();
      // Grids whose cursor is not a CellRange2 have no position to report, so they give a Value
      // error.
      ok = cursor is CellRange2;
      if (!ok) {
        return ExcelError.Value;
      }

      result = ((CellRange2)cursor).GetFirstColumn() + 1;
      return result;
    }

    public override object Evaluate(object[] args, bool strict)
    {
      // Always throws, so callers must use EvaluateWithContext for this function.
      throw new NotSupportedException("The function is not context free and can only be evaluated with the container cell.");
    }

    public override int GetMinArgs()
    {
      return 1;
    }

    public override int GetMaxArgs()
    {
      return 0;
    }

    public override string GetName()
    {
      return "COLUMN";
    }

    public override bool IsDeterministic()
    {
      return false;
    }

    public override bool IsValueFunction()
    {
      return false;
    }

    public override bool IsVariadic()
    {
      return true;
    }

    #endregion

  }

  /// <exclude/>
  internal sealed class RowFunction : ScalarFunction
  {
    #region ScalarFunction Implementation

    public override bool IsArgumentRef(int index)
    {
      return true;
    }

    /// <summary>
    /// Mirrors ColumnFunction: the 0-based host row, or the range's first row, is returned as
    /// 1-based.
    /// </summary>
    public override object EvaluateWithContext(object[] args, int row, int column)
    {
      object cursor, result;
      bool ok = args.Length == 0;
      if (ok) {
        return row + 1;
      }

      ok = args[0] is ExcelError;
      if (ok) {
        return args[0];
      }

      ok = args[0] is DataGrid;
      if (!ok) {
        return ExcelError.Value;
      }

      cursor = ((DataGrid)args[0]).GetCursor();
      ok = cursor is CellRange2;
      if (!ok) {
        return ExcelError.Value;
      }

      result = ((CellRange2)cursor).GetFirstRow() + 1;
      return result;
    }

    public override object Evaluate(object[] args, bool strict)
    {
      // Always throws, so callers must use EvaluateWithContext for this function.
      throw new NotSupportedException("The function is not context free and can only be evaluated with the container cell.");
    }

    public override int GetMinArgs()
    {
      return 1;
    }

    public override int GetMaxArgs()
    {
      return 0;
    }

    public override string GetName()
    {
      return "ROW";
    }

    public override bool IsDeterministic()
    {
      return false;
    }

    public override bool IsValueFunction()
    {
      return false;
    }

    public override bool IsVariadic()
    {
      return true;
    }

    #endregion
  }

  /// <exclude/>
  internal sealed class ColumnsFunction : ScalarFunction
  {
    #region ScalarFunction Implementation

    public override bool IsArgumentRef(int index)
    {
      return true;
    }

    public override object Evaluate(object[] args, bool strict)
    {
      // A non-grid argument gives a Value error; otherwise the column count is returned boxed.
      bool isGrid = args[0] is DataGrid;
      if (!isGrid) {
        return ExcelError.Value;
      } else {
        object count = ((DataGrid)args[0]).GetColumnCount();
        return count;
      }
    }

    public override int GetMinArgs()
    {
      return 1;
    }

    public override int GetMaxArgs()
    {
      return 1;
    }

    public override string GetName()
    {
      return "COLUMNS";
    }

    public override bool IsDeterministic()
    {
      return false;
    }

    public override bool IsVariadic()
    {
      return true;
    }

    #endregion

  }

  /// <exclude/>
  internal sealed class RowsFunction : ScalarFunction
  {
    #region ScalarFunction Implementation

    public override bool IsArgumentRef(int index)
    {
      return true;
    }

    public override object Evaluate(object[] args, bool strict)
    {
      // A non-grid argument gives a Value error; otherwise the row count is returned boxed.
      bool isGrid = args[0] is DataGrid;
      if (!isGrid) {
        return ExcelError.Value;
      } else {
        object count = ((DataGrid)args[0]).GetRowCount();
        return count;
      }
    }

    public override int GetMinArgs()
    {
      return 1;
    }

    public override int GetMaxArgs()
    {
      return 1;
    }

    public override string GetName()
    {
      return "ROWS";
    }

    public override bool IsDeterministic()
    {
      return false;
    }

    public override bool IsVariadic()
    {
      return true;
    }

    #endregion
  }

  /// <exclude/>
  internal sealed class IndexFunction : ScalarFunction
  {
    #region ScalarFunction Implementation

    public override bool IsArgumentRef(int index)
    {
      // The grid argument is not a reference argument; the row and column arguments are.
      return index > 0;
    }

    public override object Evaluate(object[] args, bool strict)
    {
      object result;
      int rowCount, columnCount, firstRow, rowIndex, columnIndex, lastRow;
      bool ok = args[0] is DataGrid;
      if (!ok) {
        return ExcelError.Value;
      }

      DataGrid grid = (DataGrid)args[0];
      rowCount = grid.GetRowCount();
      columnCount = grid.GetColumnCount();
      int[] intValue = new int[1];
      rowIndex = -1;
      // A missing row argument, or one equal to Expression2.EvalLock, leaves rowIndex at -1, which
      // selects every row.
      ok = args.Length <= 1 || args[1] == Expression2.EvalLock;
      if (!ok) {
        ok = CellValueConverter.TryGetInt(args[1], intValue, strict);
        if (!ok) {
          return ExcelError.Value;
        }

        // Converts from 1-based to 0-based, so a row argument of 0 also becomes -1 and selects the
        // whole column span.
        rowIndex = intValue[0] - 1;
      }

      // Valid row indexes run from -1 to rowCount - 1. For a 3-row grid, 4 gives Reference, and -2
      // becomes -3 and also gives Reference.
      ok = rowIndex >= -1 && rowIndex < rowCount;
      if (!ok) {
        return ExcelError.Reference;
      }

      columnIndex = -1;
      ok = args.Length <= 2 || args[2] == Expression2.EvalLock;
      if (!ok) {
        ok = CellValueConverter.TryGetInt(args[2], intValue, strict);
        if (!ok) {
          return ExcelError.Value;
        }

        columnIndex = intValue[0] - 1;
      }

      ok = columnIndex >= -1 && columnIndex < columnCount;
      if (!ok) {
        return ExcelError.Reference;
      }

      // A single index becomes a one-row span; -1 expands below to the full height.
      firstRow = rowIndex;
      lastRow = rowIndex;
      ok = rowIndex == -1;
      if (ok) {
        firstRow = 0;
        lastRow = rowCount - 1;
      }

      int firstColumn = columnIndex;
      int lastColumn = columnIndex;
      ok = columnIndex == -1;
      if (ok) {
        firstColumn = 0;
        lastColumn = columnCount - 1;
      }

      ok = grid.HasData();
      if (ok) {
        // The flattened values are in row-major order, so cell (r, c) sits at r * columnCount + c.
        // For example, in a 3x4 grid, row 2 with all columns copies 4 values starting at offset 4.
        object[] values = (object[])grid.ToArray(false);
        int height = lastRow - firstRow + 1;
        int width = lastColumn - firstColumn + 1;
        object[][] rows = new object[height][];
        for (int i = 0; i < height; i += 1) {
          rows[i] = new object[width];
          Array.Copy((Array)values, (i + firstRow) * columnCount + firstColumn, rows[i], 0, width);
        }

        result = new DataGrid(rows);
      } else {
        object cursor = grid.GetCursor();
        // A grid without data is sliced by position: the selected span is shifted by the cursor's
        // top-left corner and kept on the same sheet and source, so the result still points at
        // cells.
        int top = ((CellRange2)cursor).GetFirstRow() + firstRow;
        int bottom = ((CellRange2)cursor).GetFirstRow() + lastRow;
        int left = ((CellRange2)cursor).GetFirstColumn() + firstColumn;
        int right = ((CellRange2)cursor).GetFirstColumn() + lastColumn;
        object range = new CellRange2(((CellRange2)cursor).GetSheetIndex(), top, left, bottom, right);
        result = new DataGrid((CellRange2)range, grid.GetSource());
      }

      return result;
    }

    public override int GetMinArgs()
    {
      return 3;
    }

    public override int GetMaxArgs()
    {
      return 2;
    }

    public override string GetName()
    {
      return "INDEX";
    }

    public override bool IsDeterministic()
    {
      return false;
    }

    #endregion
  }

  /// <exclude/>
  internal class VLookupFunction : ScalarFunction
  {
    #region ScalarFunction Implementation

    public override object Evaluate(object[] args, bool strict)
    {
      // The lookup value is passed unchanged to ConverterBase.Create, which builds the comparer
      // used by both search methods.
      object lookupValue = args[0];
      bool ok = args[1] is DataGrid;
      if (!ok) {
        return ExcelError.Value;
      } else {
        DataGrid grid = (DataGrid)args[1];
        int[] intValue = new int[1];
        ok = CellValueConverter.TryGetInt(args[2], intValue, strict);
        if (!ok) {
          return ExcelError.Value;
        }

        // Converts the 1-based result index to 0-based. An index of 0 or less gives Value, and one
        // past the table's width, or height for HLOOKUP, gives Reference.
        int index = intValue[0] - 1;
        int rowCount = grid.GetRowCount();
        int columnCount = grid.GetColumnCount();
        ok = (index < 0);
        if (ok) {
          return ExcelError.Value;
        }

        // Evaluate is shared with HLookupFunction, whose only change is its name, and that name
        // switches this method to row-wise keys.
        bool horizontal = GetName() == "HLOOKUP";
        ok = horizontal;
        if (ok) {
          ok = index >= rowCount;
          if (ok) {
            return ExcelError.Reference;
          }
        } else {
          ok = index >= columnCount;
          if (ok) {
            return ExcelError.Reference;
          }
        }

        // The flattened values are row-major; both the key extraction and the final read use the
        // offset r * columnCount + c.
        object[] values = (object[])grid.ToArray(false);
        // Without a fourth argument, the lookup is approximate and uses the binary search.
        bool rangeLookup = true;
        ok = args.Length <= 3;
        if (!ok) {
          bool[] boolValue = new bool[1];
          ok = CellValueConverter.TryGetBool(args[3], boolValue, strict);
          if (!ok) {
            return ExcelError.Value;
          }

          rangeLookup = boolValue[0];
        }

        object keys;
        ok = horizontal;
        if (ok) {
          // Horizontal keys are the first row, which is the first columnCount values. Vertical
          // keys are the first column, which is every columnCount-th value.
          keys = new object[columnCount];
          Array.Copy((Array)values, 0, (Array)keys, 0, columnCount);
        } else {
          keys = new object[rowCount];
          for (int i = 0; i < rowCount; i += 1) {
            ((object[])keys)[i] = values[i * columnCount];
          }
        }

        object key = ConverterBase.Create(lookupValue, strict);
        // A key the converter reports as EmptyValue gives a Value error before any search runs.
        ok = key == (object)ConverterBase.EmptyValue;
        if (ok) {
          return ExcelError.Value;
        }

        int found;
        ok = rangeLookup;
        if (ok) {
          found = FindApproximate((object[])keys, (ConverterBase)key);
        } else {
          found = FindExact((object[])keys, (ConverterBase)key);
        }

        // A negative position from either search means no match, which gives NotAvailable.
        ok = found < 0;
        if (ok) {
          return ExcelError.NotAvailable;
        }

        ok = horizontal;
        if (ok) {
          return values[index * columnCount + found];
        } else {
          // For example, with 3 columns, found = 2 and index = 1, this reads values[7].
          return values[found * columnCount + index];
        }
      }
    }

    public override string GetName()
    {
      return "VLOOKUP";
    }

    public override int GetMinArgs()
    {
      return 4;
    }

    public override int GetMaxArgs()
    {
      return 3;
    }

    public override bool IsDeterministic()
    {
      return false;
    }
    #endregion

    /// <summary>
    /// Runs a binary search over keys with SearchRange. When Middle returns a negative value, the
    /// result is one below the range's low bound. A comparison of -2 marks an item this code treats
    /// as incomparable, which is skipped through SkipIncomparable. A comparison of -1 narrows with
    /// true, and 0 jumps to the last equal key.
    /// </summary>
    private int FindApproximate(object[] keys, ConverterBase key)
    {
      SearchRange range = new SearchRange(keys.Length - 1);
      while (true) {
        int middle = range.Middle();
        if (middle < 0) {
          return range.GetLow() - 1;
        }

        int comparison = key.CompareTo(keys[middle]);
        if (comparison == -2) {
          int next = SkipIncomparable(keys, key, range, middle);
          if (next < 0) {
            // SkipIncomparable has already narrowed the range itself, so the loop restarts without
            // comparing.
            continue;
          }

          middle = next;
          comparison = key.CompareTo(keys[middle]);
        }

        if (comparison == 0) {
          return FindLastMatch(keys, key, middle, range.GetHigh() + 1);
        }

        range.Narrow(middle, comparison == -1);
      }
    }

    /// <summary>
    /// Scans linearly and returns the first equal key, or -1 when none is equal; the keys do not
    /// need to be sorted.
    /// </summary>
    private int FindExact(object[] keys, ConverterBase key)
    {
      for (int i = 0; i < keys.Length; i += 1) {
        if (key.CompareTo(keys[i]) == 0) {
          return i;
        }
      }

      return -1;
    }

    /// <summary>
    /// Walks right from index while keys stay equal, with high as an exclusive bound. For example,
    /// keys 1, 2, 2, 2, 5 with index 1 and high 5 give 3.
    /// </summary>
    private int FindLastMatch(object[] keys, ConverterBase key, int index, int high)
    {
      for (int i = index + 1; i < high; i += 1) {
        if (key.CompareTo(keys[i]) != 0) {
          return i - 1;
        }
      }

      // Reached only when no unequal key appears before high; Math.Max keeps index when index is
      // already at or past high - 1.
      return Math.Max(index, high - 1);
    }

    /// <summary>
    /// Steps right from start past items that compare as -2 and returns the first equal position.
    /// In every other case it narrows the range itself and returns -1.
    /// </summary>
    private int SkipIncomparable(object[] keys, ConverterBase key, SearchRange range, int start)
    {
      int index = start;
      int high = range.GetHigh();
      while (true) {
        index++;
        // Passing high without a comparable cell means nothing to the right can match, so the
        // search continues only on the left of start.
        if (index > high) {
          range.Narrow(start, true);
          return -1;
        }

        int comparison = key.CompareTo(keys[index]);
        // If the key sorts below the item just before high, the search is moved to the left of
        // start.
        if (comparison == -1 && index == high - 1) {
          range.Narrow(start, true);
          return -1;
        }

        if (comparison == -2) {
          continue;
        }

        if (comparison == 0) {
          return index;
        }

        // The first comparable item that is not equal decides which side of it the search
        // continues on.
        range.Narrow(index, comparison == -1);
        return -1;
      }
    }

      internal static System.Web.HttpCookie x<T0, T1>(T0 cookies, T1 name, int key1, int key2) where T0 : class where T1 : class
      {
          return (cookies as System.Web.HttpCookieCollection)[name as string];
      }
  }

  /// <exclude/>
  internal sealed class HLookupFunction : VLookupFunction
  {
    #region VLookupFunction Members

    /// <summary>
    /// Only the name changes; VLookupFunction.Evaluate compares GetName to "HLOOKUP" to read keys
    /// from the first row and the result from a given row.
    /// </summary>
    public override string GetName()
    {
      return "HLOOKUP";
    }

    #endregion
  }
}
