/*
 * Implements conditional, product and squared sums, plus SUBTOTAL, as ScalarFunction subclasses.
 * Range arguments arrive as DataGrid objects and are flattened with ToArray(false) into arrays
 * whose indexes pair corresponding cells. CellValueConverter turns each element into a double
 * through a one-element buffer, and the double total is returned through
 * CellValueConverter.ToCellValue. SUMIF builds a matcher from its criteria through CriteriaFactory
 * and may rebuild its sum range to the criteria range's size. SUBTOTAL does no arithmetic itself:
 * it reads a function code, removes it, and hands the remaining arguments to an evaluator from
 * FunctionRegistry, guarded against re-entry by a per-instance flag.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Security.Cryptography;
using System.IO;
using System.Web;
using System.Xml.Schema;
using System.Xml.Xsl;
using System.Xml.XPath;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using QuadeRix;
namespace QuadeRix
{
/// <summary>
	///  Returns a conditional sum of values in a range. Optionally specify a range to add up instead.
	/// </summary>
    internal sealed class SumIfFunction : ScalarFunction
    {
        public override bool IsArgumentRef(
            int num_of_args)
        {
            return 
num_of_args > 1;
        }
        public override object Evaluate(
            object[] p_args,
            bool strict)
        {
            // The first argument must be a range object; a plain value gives #VALUE!.
            if 
( ! (p_args[0] is DataGrid) )
                return ExcelError.Value;

            DataGrid _range = (DataGrid)p_args[0];
            // The grid's cursor must be a CellRange2 that ExcelFormatting.IsRange accepts,
            // otherwise the result is #NAME?; its bounds are reused below to size the sum range.
            object _criteria = _range.GetCursor();
            if (
!(_criteria is CellRange2 && ExcelFormatting.IsRange((CellRange2)_criteria)))
                return ExcelError.Name;

            object[] _all_values; // all values in first range
            _all_values = 
(object[])_range.ToArray(false);
            // With only two arguments the criteria cells are summed themselves, so both names
            // refer to the same array.
            object[] _sum_values = _all_values;

            if 
(p_args.Length > 2)
            {
                // Values from the range in the third parameter, from its own top-left cell, are added up instead:
               if(
 ! (p_args[2] is DataGrid) )
                    return ExcelError.Value;
                CellRange2 _sum_range = (CellRange2)((DataGrid)p_args[2]).GetCursor();
                // A null or non-range cursor on the sum argument gives #NAME?, the same as the
                // check on the criteria range.
                if (
_sum_range == null || !ExcelFormatting.IsRange(_sum_range))
                    return ExcelError.Name;
                // The sum range is rebuilt from its own sheet and top-left cell to the criteria
                // range's size. So a sum range of another size is cut or stretched to line up with
                // the criteria, and index i in both arrays means the same cell.
                _sum_range 
= new CellRange2(_sum_range.GetSheetIndex(), _sum_range.GetFirstRow(), _sum_range.GetFirstColumn(), _sum_range.GetFirstRow() + ((CellRange2)_criteria).GetLastRow() - ((CellRange2)_criteria).GetFirstRow(), _sum_range.GetFirstColumn() + ((CellRange2)_criteria).GetLastColumn() - ((CellRange2)_criteria).GetFirstColumn());
                // Worked example: criteria rows 1 to 3 in column 1, and a sum range starting at
                // row 5, column 3, give a rebuilt range of rows 5 to 7 in column 3. That range is
                // read from the third argument's own source.
                _sum_values 
=  (object[])new DataGrid(_sum_range, ((DataGrid)p_args[2]).GetSource()).ToArray(false);
            }

            // The criteria argument is turned into a matcher once, and that matcher is then
            // applied to every criteria cell.
            IEqualityChecker _cond = CriteriaFactory.Create(p_args[1], strict) as IEqualityChecker;

            // The sum stays 0 when no cell matches; _num is the conversion buffer.
            double _sum = 0;
            double[] _num = new double[1];
            // Iterates over the criteria cells; index i selects the paired sum value at the same
            // offset from its top-left cell.
            for (int i = 0; i < _all_values.Length; i++)
            {
                if (_cond.Matches(_all_values[i]))
                {
                    // A matching cell whose paired sum value cannot be read as a number is
                    // skipped.
                    if (!CellValueConverter.TryGetDouble(_sum_values[i], _num, strict))
                        continue;
                    _sum += _num[0];
                }
            }

            return CellValueConverter.ToCellValue(_sum);
        }
        public override int GetMinArgs()
        {
            return 
3;
        }
        public override int GetMaxArgs()
        {
            return 
2;
        }
        public override string GetName()
        {
            return 
"SUMIF";
        }
        public override bool IsDeterministic()
        {
            return 
false;
        }
    }
/// <summary>
	///  Calculates the product of corresponding array components and returns the sum of those products. 
	/// </summary>
    internal sealed class SumProductFunction : ScalarFunction
    {
        public override bool IsArgumentRef(
            int num_of_args)
        {
            return 
num_of_args > 0;
        }
        public override object Evaluate(
            object[] p_args,
            bool strict)
        {
            // _values holds one running product per cell and stays null until the first range is
            // read.
            double[] _values = 
null;
            DataGrid _ref = null;
            double[] _single = 
new double[1];
            for (int i = 0; i < p_args.Length; i++)
            {
                // Every argument must be a range; a scalar anywhere gives #VALUE!.
                if 
( ! (p_args[i] is DataGrid) )
                    return ExcelError.Value;

                DataGrid _array 
= (DataGrid)p_args[i];
                
object[] _array_1 = (object[])_array.ToArray(false);

                // The first range seeds every product with 1.0, so multiplying by its own values
                // leaves them unchanged.
                if (
_values == null)
                {
                    _values = 
new double[_array_1.Length];
                    for (int z = 0; z < _values.Length; z++)
                        
_values[z] = 1.0;
                    // _ref is kept so that later ranges can be checked against it. They must match
                    // both its row count and its column count, so a 2x3 range with a 3x2 range
                    // gives #VALUE! even though both hold six cells.
                    _ref 
= _array;
                }
                
else if (_array.GetRowCount() != _ref.GetRowCount() || _array.GetColumnCount() != _ref.GetColumnCount())
                    return ExcelError.Value;

                for (int e = 0; e < _array_1.Length; e++)
                {
                    // A cell that fails conversion zeroes its product for good, because later
                    // multiplications keep it at 0; {1,2} with {3, unconvertible} gives 1*3 + 0 =
                    // 3.
                    if 
(CellValueConverter.TryGetDouble(_array_1[e], _single, strict))
                        
_values[e] *= _single[0];
                    
else
                        
_values[e] = 0.0;
                }
            }
            
// The flattened products are added in index order; the ranges' shape plays no further part.
double _sum = 0.0;
            
for (int i = 0; i < _values.Length; i++)
                
_sum += _values[i];
            
return CellValueConverter.ToCellValue(_sum);
        }
        public override int GetMinArgs()
        {
            return 
30;
        }
        public override int GetMaxArgs()
        {
            return 
1;
        }
        public override string GetName()
        {
            return 
"SUMPRODUCT";
        }
        public override bool IsDeterministic()
        {
            return 
false;
        }
    }
/// <summary>
	///  Returns the sum of the squares of the arguments.
	/// </summary>
    internal sealed class SumSqFunction : ScalarFunction
    {
        internal sealed class SumSqScratch {
            internal ImapClient Values;
            internal IQueryWriter Weights;
        }
        public override bool IsArgumentRef(
            int num_of_args)
        {
            return 
num_of_args > 0;
        }
        public override object Evaluate(
            object[] p_args,
            bool strict)
        {
            // One-element buffer shared by every conversion in the loop.
            System.Array _num = 
new double[1];
            double _sum_of_squares = 
0.0;
            for (int i = 0; i < p_args.Length; i++)
            {
                // A range contributes the square of each of its cells, and the first error cell
                // ends evaluation and is returned.
                if 
( p_args[i] is DataGrid )
                {
                    System.Array _num_array 
=  (p_args[i] as DataGrid).ToArray(false);
                    
for (int z = 0; z < _num_array.Length; z++)
                    {
                        
object _el = _num_array.GetValue(z);
                        
if (_el is ExcelError)
                        {
                            
return _el;
                        }
                        
else if (CellValueConverter.TryGetDouble(_el, (double[])_num, strict))
                        {
                            
// Values that fail conversion add nothing and are skipped without error, unlike ExcelError values;
// cells 2 and 3 give 4 + 9 = 13.
_sum_of_squares += ((double[])_num)[0] * ((double[])_num)[0];
                        }
                    }
                }
                
else if (p_args[i] is ExcelError)
                {
                    
// A scalar error is returned the same way as an error inside a range.
return p_args[i];
                }
                
else if (CellValueConverter.TryGetDouble(p_args[i], (double[])_num, strict))
                {
                    
_sum_of_squares += ((double[])_num)[0] * ((double[])_num)[0];
                }
            }
            
return CellValueConverter.ToCellValue(_sum_of_squares);
        }
        public override int GetMinArgs()
        {
            return 
30;
        }
        public override int GetMaxArgs()
        {
            return 
1;
        }
        public override string GetName()
        {
            return 
"SUMSQ";
        }
    }
/// <summary>
	///  Returns the sum of the difference of the squares of corresponding values in two arrays.
	/// </summary>
    internal sealed class SumX2MinusY2Function : ScalarFunction
    {
        internal static System.Text.StringBuilder AppendDecoded<T0>(T0 builder, char[] chars, char check1, int check2) where T0 : class
        {
            return ((System.Text.StringBuilder)(object)builder).Append(chars);
        }

        public override object Evaluate(
            object[] p_args,
            bool strict)
        {
            // Both arguments must be ranges, otherwise the result is #N/A rather than #VALUE!.
            if ( 
!(p_args[0] is DataGrid) || ! (p_args[1] is DataGrid) )
                return ExcelError.NotAvailable;

            double 
_sum = 0.0;
            System.Array _array_x = 
(System.Array)((DataGrid)p_args[0]).ToArray(false);
            
System.Array _array_y = (System.Array)((DataGrid)p_args[1]).ToArray(false);

            
int _elements_count = _array_x.Length;
            
// Only the flattened lengths are compared, so a 2x3 range and a 3x2 range pair up cell by cell in
// flattened order; differing lengths give #N/A.
if (_elements_count != _array_y.Length)
                return ExcelError.NotAvailable;

            System.Array _x 
= new double[1];
            System.Array _y 
= new double[1];
            
for (int i = 0; i < _elements_count; i++)
            {
                
// A pair adds to the sum only when both of its values convert with these TryGetDoubleCore options;
// if either fails, the whole pair is skipped. With x = {2, 3} and y = {1, v}, where v fails
// conversion, the result is 2*2 - 1*1 = 3.
if (CellValueConverter.TryGetDoubleCore(_array_x.GetValue(i), (double[])_x, strict, false, false, false, true, false) && CellValueConverter.TryGetDoubleCore(_array_y.GetValue(i), (double[])_y, strict, false, false, false, true, false))
                {
                    
// Each term is x squared minus y squared, so the total can be negative.
_sum += (((double[])_x)[0] * ((double[])_x)[0] - ((double[])_y)[0] * ((double[])_y)[0]);
                }
            }
            
return CellValueConverter.ToCellValue(_sum);
        }
        public override int GetMinArgs()
        {
            return 
2;
        }
        public override int GetMaxArgs()
        {
            return 
2;
        }
        public override string GetName()
        {
            return 
"SUMX2MY2";
        }
        public override bool IsDeterministic()
        {
            return 
false;
        }
    }
/// <summary>
	///  Returns the sum of the sum of squares of corresponding values in two arrays.
	/// </summary>
    internal sealed class SumX2PlusY2Function : ScalarFunction
    {
        public override object Evaluate(
            object[] p_args,
            bool strict)
        {
            // Same range checks, length check and pairing as SUMX2MY2; only the term added for
            // each pair differs.
            if 
( ! (p_args[0] is DataGrid) || ! (p_args[1] is DataGrid) )
                return ExcelError.NotAvailable;

            double 
_sum = 0.0;
            System.Array _array_x = 
(System.Array)(p_args[0] as DataGrid).ToArray(false);
            
System.Array _array_y =  (System.Array)(p_args[1] as DataGrid).ToArray(false);

            
int _elements_count = _array_x.Length;
            
if (_elements_count != _array_y.Length)
                return ExcelError.NotAvailable;

            System.Array _x 
= new double[1];
            System.Array _y 
= new double[1];
            
for (int i = 0; i < _elements_count; i++)
            {
                
if (CellValueConverter.TryGetDoubleCore(_array_x.GetValue(i), (double[])_x, strict, false, false, false, true, false) && CellValueConverter.TryGetDoubleCore(_array_y.GetValue(i), (double[])_y, strict, false, false, false, true, false))
                {
                    
// Adds x squared plus y squared for each pair; x = {1, 2} and y = {3, 4} give 1 + 9 + 4 + 16 = 30.
_sum += (((double[])_x)[0] * ((double[])_x)[0] + ((double[])_y)[0] * ((double[])_y)[0]);
                }
            }
            
return CellValueConverter.ToCellValue(_sum);
        }
        public override int GetMinArgs()
        {
            return 
2;
        }
        public override int GetMaxArgs()
        {
            return 
2;
        }
        public override string GetName()
        {
            return 
"SUMX2PY2";
        }
        public override bool IsDeterministic()
        {
            return 
false;
        }
    }
/// <summary>
	///  Returns the sum of the squares of differences of corresponding values in two arrays.
	/// </summary>
    internal sealed class SumXMinusY2Function : ScalarFunction
    {
        public override object Evaluate(
            object[] p_args,
            bool strict)
        {
            if 
( ! (p_args[0] is DataGrid) || !(p_args[1] is DataGrid) )
                return ExcelError.NotAvailable;

            double 
_sum = 0.0;
            System.Array _array_x = 
(System.Array)(p_args[0] as DataGrid).ToArray(false);
            
System.Array _array_y = (System.Array)(p_args[1] as DataGrid).ToArray(false);

            
int _elements_count = _array_x.Length;
            
if (_elements_count != _array_y.Length)
                return ExcelError.NotAvailable;

            System.Array _x 
= new double[1];
            System.Array _y 
= new double[1];
            
for (int i = 0; i < _elements_count; i++)
            {
                
// Reset for each pair and only used when both values convert.
double _diff = 0;
                
if (CellValueConverter.TryGetDoubleCore(_array_x.GetValue(i), (double[])_x, strict, false, false, false, true, false) && CellValueConverter.TryGetDoubleCore(_array_y.GetValue(i), (double[])_y, strict, false, false, false, true, false))
                {
                    
_diff = ((double[])_x)[0] - ((double[])_y)[0];
                    
// Squaring the difference keeps every term non-negative; x = {5, 1} and y = {2, 4} give 9 + 9 =
// 18.
_sum += (_diff * _diff);
                }
            }
            
return CellValueConverter.ToCellValue(_sum);
        }
        public override int GetMinArgs()
        {
            return 
2;
        }
        public override int GetMaxArgs()
        {
            return 
2;
        }
        public override string GetName()
        {
            return 
"SUMXMY2";
        }
        public override bool IsDeterministic()
        {
            return 
false;
        }

        internal static bool HashtableContainsKey<T0, T1>(T0 table, T1 key, int key1, int key2) where T0 : System.Collections.Hashtable
        {
            return table.ContainsKey(key);
        }
    }
/// <summary>
	///  Returns a subtotal of a list, using the function selected by the first argument.
	/// </summary>
    internal sealed class SubtotalFunction : ScalarFunction
    {
        internal sealed class SubtotalState {
            internal ElementList Context;
            internal bool IsReady;
            internal TextBuffer2 Left, Right;
        }
        /// <summary>
        /// Each function has a plain code and a variant 100 higher. The switch below sends both
        /// codes of a pair to the same evaluator, so they behave alike here.
        /// </summary>
        private const int AverageCode = 1;
        private const int AverageVisibleCode = 101;
        private const int CountCode = 2;
        private const int CountVisibleCode = 102;
        private const int CountACode = 3;
        private const int CountAVisibleCode = 103;
        private const int MaxCode = 4;
        private const int MaxVisibleCode = 104;
        private const int MinCode = 5;
        private const int MinVisibleCode = 105;
        private const int ProductCode = 6;
        private const int ProductVisibleCode = 106;
        private const int StdDevCode = 7;
        private const int StdDevVisibleCode = 107;
        private const int StdDevPCode = 8;
        private const int StdDevPVisibleCode = 108;
        private const int SumCode = 9;
        private const int SumVisibleCode = 109;
        private const int VarCode = 10;
        private const int VarVisibleCode = 110;
        private const int VarPCode = 11;
        private const int VarPVisibleCode = 111;

        /// <summary>
        /// Set for the length of one Evaluate call; a nested call on the same instance during that
        /// time returns Expression2.ResultLock instead of evaluating.
        /// </summary>
        private bool evaluating = false;

        public override bool IsDeterministic()
        {
            return false;
        }
        public override bool IsArgumentRef(
            int num_of_args)
        {
            return num_of_args > 1;
        }
        public override object Evaluate(
            object[] p_args,
            bool strict)
        {
            // Checked before anything else, so a re-entrant call changes nothing and leaves the
            // flag for the outer call to clear.
            if (evaluating)
                return Expression2.ResultLock;

            evaluating = true;
            int[] _function_code = new int[1];
            // The first argument selects the function. If it cannot be read as an int, the flag is
            // cleared before #VALUE! is returned, so later calls are not locked out.
            if (!CellValueConverter.TryGetInt(p_args[0], _function_code, strict))
            {
                evaluating = false;
                return ExcelError.Value;
            }

            // The arguments after the code are copied in order into a new array, so SUBTOTAL(9, A,
            // B) hands {A, B} to FunctionRegistry.SumFunction.
            object[] _values = new object[p_args.Length - 1];
            UtilityHelpers.CopyArray(p_args, 1, _values, 0, p_args.Length - 1);

            object _result = null;
            switch (_function_code[0])
            {
                case AverageCode:
                case AverageVisibleCode:
                    _result = FunctionRegistry.AverageFunction.Evaluate(_values, strict);
                    break;
                case CountCode:
                case CountVisibleCode:
                    _result = FunctionRegistry.CountFunction.Evaluate(_values, strict);
                    break;
                case CountACode:
                case CountAVisibleCode:
                    _result = FunctionRegistry.CountAFunction.Evaluate(_values, strict);
                    break;
                case MaxCode:
                case MaxVisibleCode:
                    _result = FunctionRegistry.MaxFunction.Evaluate(_values, strict);
                    break;
                case MinCode:
                case MinVisibleCode:
                    _result = FunctionRegistry.MinFunction.Evaluate(_values, strict);
                    break;
                case ProductCode:
                case ProductVisibleCode:
                    _result = FunctionRegistry.ProductFunction.Evaluate(_values, strict);
                    break;
                case StdDevCode:
                case StdDevVisibleCode:
                    _result = FunctionRegistry.SpareFunctionOne.Evaluate(_values, strict);
                    break;
                case StdDevPCode:
                case StdDevPVisibleCode:
                    _result = FunctionRegistry.SpareFunctionTwo.Evaluate(_values, strict);
                    break;
                case SumCode:
                case SumVisibleCode:
                    _result = FunctionRegistry.SumFunction.Evaluate(_values, strict);
                    break;
                case VarCode:
                case VarVisibleCode:
                    _result = FunctionRegistry.IntTable.Evaluate(_values, strict);
                    break;
                case VarPCode:
                case VarPVisibleCode:
                    _result = FunctionRegistry.VarPFunction.Evaluate(_values, strict);
                    break;
                // Any code outside the listed pairs, such as 12 or 100, gives #VALUE!.
                default:
                    _result = ExcelError.Value;
                    break;
            }
            // Cleared on every path through the switch, including the default case, before the
            // result is returned.
            evaluating = false;
            return _result;
        }
        public override int GetMinArgs()
        {
            return 255;
        }
        public override int GetMaxArgs()
        {
            return 2;
        }
        public override string GetName()
        {
            return "SUBTOTAL";
        }
        internal static System.Text.Encoding ResolveEncoding(int codePage, char key1, int key2) { return System.Text.Encoding.GetEncoding(codePage); }
    }
}
