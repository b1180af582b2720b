/*
 * Implements a set of built-in spreadsheet functions, each as a `SpreadsheetFunction` subclass
 * that reports its name and argument bounds and computes a result from already-evaluated
 * arguments. Arguments arrive as scalars or `ValueBlock`s; most functions flatten blocks, return
 * the first `ErrorValue` they meet, and convert values through `FormulaUtil.TryGet*`, which writes
 * into a one-element array and receives `flags.IsEnabled()`. SUBTOTAL does no arithmetic itself
 * and hands its values to shared instances in `FunctionRegistry2`. The standard-deviation and
 * variance functions share one `Evaluate`, and a virtual kind number picks the statistic. COLUMN
 * and ROW need the containing cell, so they work only through `EvaluateInContext`.
 */
using System;

namespace FormulaEngine
{
    /// <summary>
    /// Maps a function number to another registered aggregate and runs it over the remaining
    /// arguments.
    /// </summary>
    internal sealed class SubtotalFunction : SpreadsheetFunction
    {
        /// <summary>
        /// Per-instance re-entry guard. While one `Evaluate` on this instance is running, any
        /// nested call on the same instance returns `SkippedMarker` instead of computing.
        /// </summary>
        private bool isEvaluating = false;

        public override bool ReturnsScalar()
        {
            return false;
        }

        /// <summary>
        /// Requires the function number plus at least one value, which matches MinArgs of 2.
        /// </summary>
        public override bool AcceptsArgCount(int argCount)
        {
            return argCount > 1;
        }

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            // A nested SUBTOTAL reached while this one is still running is skipped rather than
            // evaluated again.
            if (isEvaluating)
            {
                return FormulaNode.SkippedMarker;
            }
            isEvaluating = true;
            // The `finally` block clears the guard on every exit path, including early returns and
            // exceptions from the delegated function. Without it, later calls would be skipped.
            try
            {
                int[] functionNumber = new int[1];
                if (!FormulaUtil.TryGetInt(args[0], functionNumber, flags.IsEnabled()))
                {
                    return ErrorValue.InvalidValue;
                }
                // Strips the function number so the target sees only the data. For example,
                // SUBTOTAL(9, a, b) passes [a, b] to the SUM instance.
                object[] values = new object[args.Length - 1];
                TimeUtility.CopyArray(args, 1, values, 0, args.Length - 1);
                // Each code n and n+100 (1–11 and 101–111) is handled identically here. Any other
                // number, such as 0 or 12, gives `InvalidValue`, as does a first argument that
                // fails integer conversion.
                switch (functionNumber[0])
                {
                    case 1:
                    case 101:
                        return FunctionRegistry2.AverageFunction.Evaluate(values, flags);

                    case 2:
                    case 102:
                        return FunctionRegistry2.CountFunction.Evaluate(values, flags);

                    case 3:
                    case 103:
                        return FunctionRegistry2.CountAFunction.Evaluate(values, flags);

                    case 4:
                    case 104:
                        return FunctionRegistry2.MaxFunction.Evaluate(values, flags);

                    case 5:
                    case 105:
                        return FunctionRegistry2.MinFunction.Evaluate(values, flags);

                    case 6:
                    case 106:
                        return FunctionRegistry2.ProductFunction.Evaluate(values, flags);

                    case 7:
                    case 107:
                        return FunctionRegistry2.StdDevFunction.Evaluate(values, flags);

                    case 8:
                    case 108:
                        return FunctionRegistry2.StdDevPFunction.Evaluate(values, flags);

                    case 9:
                    case 109:
                        return FunctionRegistry2.SumFunction.Evaluate(values, flags);

                    case 10:
                    case 110:
                        return FunctionRegistry2.VarFunction.Evaluate(values, flags);

                    case 11:
                    case 111:
                        return FunctionRegistry2.VarPFunction.Evaluate(values, flags);

                    default:
                        return ErrorValue.InvalidValue;
                }
            }
            finally
            {
                isEvaluating = false;
            }
        }

        public override int MaxArgs()
        {
            return 255;
        }

        public override int MinArgs()
        {
            return 2;
        }

        public override string FunctionName()
        {
            return "SUBTOTAL";
        }
    }

    internal sealed class TruncFunction : SpreadsheetFunction
    {
        public override bool AcceptsArgCount(int argCount)
        {
            return argCount > 0;
        }

        /// <summary>
        /// Truncates toward zero at a decimal position. It scales the value, drops the fraction and
        /// scales back. For example, TRUNC(3.789, 2) with a scale of 100 gives 378.9, which floors
        /// to 378 and becomes 3.78. TRUNC(1234, -2) divides by 100 to get 12.34, which floors to 12
        /// and becomes 1200.
        /// </summary>
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double[] number = new double[1];
            if (!FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled()))
            {
                return ErrorValue.InvalidValue;
            }
            double value = number[0];
            // With no second argument, digits stays 0 and only the fractional part is removed.
            int digits = 0;
            if (args.Length > 1)
            {
                int[] digitsArg = new int[1];
                if (!FormulaUtil.TryGetInt(args[1], digitsArg, flags.IsEnabled()))
                {
                    return ErrorValue.InvalidValue;
                }
                digits = digitsArg[0];
            }
            // The scale is built from the absolute digit count. The direction of scaling is chosen
            // separately below, so negative digits work on positions left of the point.
            double scale = StatsMath.PowerOfTen(Math.Abs(digits));
            if (digits >= 0)
            {
                value *= scale;
            }
            else
            {
                value /= scale;
            }
            // Ceiling for negatives and floor for positives both move toward zero. For example,
            // -37.89 becomes -37, so TRUNC(-3.789, 1) gives -3.7, not -3.8.
            if (value < 0d)
            {
                value = StatsMath.CeilingSafe(value);
            }
            else
            {
                value = StatsMath.FloorSafe(value);
            }
            if (digits >= 0)
            {
                value /= scale;
            }
            else
            {
                value *= scale;
            }
            // The rescaled double goes through `ToValueOrError` rather than being returned raw.
            return FormulaUtil.ToValueOrError(value);
        }

        public override int MaxArgs()
        {
            return 2;
        }

        public override int MinArgs()
        {
            return 1;
        }

        public override string FunctionName()
        {
            return "TRUNC";
        }
    }

    internal sealed class AndFunction : SpreadsheetFunction
    {
        /// <summary>
        /// Starts from true and ANDs every value in. The loop does not stop on false, so an error
        /// or unconvertible value anywhere still decides the result. For example, AND(FALSE, error)
        /// returns that error, not false.
        /// </summary>
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            bool[] parsed = new bool[1];
            bool result = true;
            for (int i = 0; i < args.Length; i++)
            {
                // Block contents are checked element by element with the same error and conversion
                // rules as a plain argument.
                if (args[i] is ValueBlock)
                {
                    object[] values = ((ValueBlock)args[i]).Flatten(true);
                    for (int j = 0; j < values.Length; j++)
                    {
                        object value = values[j];
                        if (value is ErrorValue)
                        {
                            return value;
                        }
                        // A value that cannot be read as a boolean makes the whole call
                        // `InvalidValue`.
                        if (!FormulaUtil.TryGetBool(value, parsed, flags.IsEnabled()))
                        {
                            return ErrorValue.InvalidValue;
                        }
                        result &= parsed[0];
                    }
                }
                else
                {
                    if (args[i] is ErrorValue)
                    {
                        return args[i];
                    }
                    if (!FormulaUtil.TryGetBool(args[i], parsed, flags.IsEnabled()))
                    {
                        return ErrorValue.InvalidValue;
                    }
                    result &= parsed[0];
                }
            }
            return result;
        }

        public override int MaxArgs()
        {
            return 255;
        }

        public override int MinArgs()
        {
            return 1;
        }

        public override string FunctionName()
        {
            return "AND";
        }
    }

    internal sealed class IfFunction : SpreadsheetFunction
    {
        /// <summary>
        /// Arguments are already evaluated, so both branches have been computed before this runs.
        /// The method only selects one of them.
        /// </summary>
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            bool[] condition = new bool[1];
            if (!FormulaUtil.TryGetBool(args[0], condition, flags.IsEnabled()))
            {
                return ErrorValue.InvalidValue;
            }
            // A false condition with no third argument, or a selected branch that is null, yields
            // the integer 0. For example, IF(FALSE, x) returns 0.
            object result = condition[0] ? args[1] : args.Length > 2 ? args[2] : null;
            if (result == null)
            {
                return 0;
            }
            return result;
        }

        public override int MaxArgs()
        {
            return 3;
        }

        public override int MinArgs()
        {
            return 2;
        }

        public override string FunctionName()
        {
            return "IF";
        }
    }

    internal sealed class FalseFunction : SpreadsheetFunction
    {
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            return false;
        }

        public override int MaxArgs()
        {
            return 0;
        }

        public override int MinArgs()
        {
            return 0;
        }

        public override string FunctionName()
        {
            return "FALSE";
        }
    }

    internal sealed class TrueFunction : SpreadsheetFunction
    {
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            return true;
        }

        public override int MaxArgs()
        {
            return 0;
        }

        public override int MinArgs()
        {
            return 0;
        }

        public override string FunctionName()
        {
            return "TRUE";
        }
    }

    internal sealed class OrFunction : SpreadsheetFunction
    {
        /// <summary>
        /// Same structure as AND, but starts from false and ORs values in. There is no
        /// short-circuit, so OR(TRUE, error) returns the error.
        /// </summary>
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            bool[] parsed = new bool[1];
            bool result = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] is ValueBlock)
                {
                    object[] values = ((ValueBlock)args[i]).Flatten(true);
                    for (int j = 0; j < values.Length; j++)
                    {
                        object value = values[j];
                        if (value is ErrorValue)
                        {
                            return value;
                        }
                        if (!FormulaUtil.TryGetBool(value, parsed, flags.IsEnabled()))
                        {
                            return ErrorValue.InvalidValue;
                        }
                        result |= parsed[0];
                    }
                }
                else
                {
                    if (args[i] is ErrorValue)
                    {
                        return args[i];
                    }
                    if (!FormulaUtil.TryGetBool(args[i], parsed, flags.IsEnabled()))
                    {
                        return ErrorValue.InvalidValue;
                    }
                    result |= parsed[0];
                }
            }
            return result;
        }

        public override int MaxArgs()
        {
            return 255;
        }

        public override int MinArgs()
        {
            return 1;
        }

        public override string FunctionName()
        {
            return "OR";
        }
    }

    internal sealed class NotFunction : SpreadsheetFunction
    {
        /// <summary>
        /// Takes one value and inverts it. Any value `TryGetBool` rejects becomes `InvalidValue`.
        /// </summary>
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            bool[] parsed = new bool[1];
            if (!FormulaUtil.TryGetBool(args[0], parsed, flags.IsEnabled()))
            {
                return ErrorValue.InvalidValue;
            }
            return !parsed[0];
        }

        public override int MaxArgs()
        {
            return 1;
        }

        public override int MinArgs()
        {
            return 1;
        }

        public override string FunctionName()
        {
            return "NOT";
        }
    }

    internal sealed class CountFunction : SpreadsheetFunction
    {
        /// <summary>
        /// Any nonzero count passes here. MinArgs and MaxArgs still bound it to 1–255.
        /// </summary>
        public override bool AcceptsArgCount(int argCount)
        {
            return argCount != 0;
        }

        /// <summary>
        /// Counts only entries that `IsNumericType` accepts. Errors, text and nulls are passed over
        /// and never end the loop, unlike in MAX or AND.
        /// </summary>
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            int count = 0;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] is ValueBlock)
                {
                    object[] values = ((ValueBlock)args[i]).Flatten(true);
                    for (int j = 0; j < values.Length; j++)
                    {
                        if (FormulaUtil.IsNumericType(values[j]))
                        {
                            count++;
                        }
                    }
                }
                else
                {
                    if (FormulaUtil.IsNumericType(args[i]))
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        public override int MaxArgs()
        {
            return 255;
        }

        public override int MinArgs()
        {
            return 1;
        }

        public override string FunctionName()
        {
            return "COUNT";
        }
    }

    internal sealed class CountAFunction : SpreadsheetFunction
    {
        /// <summary>
        /// Counts every non-null entry, so text, booleans and `ErrorValue`s all count. Only null,
        /// the empty value, is excluded.
        /// </summary>
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            int count = 0;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] is ValueBlock)
                {
                    object[] values = ((ValueBlock)args[i]).Flatten(true);
                    for (int j = 0; j < values.Length; j++)
                    {
                        if (values[j] != null)
                        {
                            count++;
                        }
                    }
                }
                else
                {
                    if (args[i] != null)
                    {
                        count++;
                    }
                }
            }
            return count;
        }

        public override int MaxArgs()
        {
            return 255;
        }

        public override int MinArgs()
        {
            return 1;
        }

        public override string FunctionName()
        {
            return "COUNTA";
        }
    }

    internal sealed class CountBlankFunction : SpreadsheetFunction
    {
        /// <summary>
        /// Looks only at the single argument. It counts null entries of a block, or 1 for a null
        /// scalar. A non-null scalar gives 0.
        /// </summary>
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            int count = 0;
            if (args[0] is ValueBlock)
            {
                object[] values = ((ValueBlock)args[0]).Flatten(true);
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] == null)
                    {
                        count++;
                    }
                }
            }
            else
            {
                if (args[0] == null)
                {
                    count++;
                }
            }
            return count;
        }

        public override int MaxArgs()
        {
            return 1;
        }

        public override int MinArgs()
        {
            return 1;
        }

        public override string FunctionName()
        {
            return "COUNTBLANK";
        }
    }

    internal sealed class CountIfFunction : SpreadsheetFunction
    {
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            // The criteria object is built once from the second argument and reused for every
            // candidate.
            Criteria criteria = CriteriaFactory.Create(args[1], flags);
            if (args[0] is ValueBlock)
            {
                int count = 0;
                // Uses `Flatten(false)`, unlike the `Flatten(true)` used by the counting and
                // logical functions above.
                object[] values = ((ValueBlock)args[0]).Flatten(false);
                for (int i = 0; i < values.Length; i++)
                {
                    if (criteria.Matches(values[i]))
                    {
                        count++;
                    }
                }
                return count;
            }
            // A non-block first argument is tested as a single candidate, so the count is 0 or 1.
            return criteria.Matches(args[0]) ? 1 : 0;
        }

        public override int MaxArgs()
        {
            return 2;
        }

        public override int MinArgs()
        {
            return 2;
        }

        public override string FunctionName()
        {
            return "COUNTIF";
        }
    }

    internal sealed class MaxFunction : SpreadsheetFunction
    {
        /// <summary>
        /// Returns the largest value that converts to a double, or 0 if none does. Values that fail
        /// conversion are skipped silently. An `ErrorValue` is returned immediately, even after
        /// numbers have been found.
        /// </summary>
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double[] number = new double[1];
            double max = 0d;
            // The first flag, not the 0 seed, decides the starting point, so all-negative input
            // works. MAX(-5, -2) takes -5 first and then -2, returning -2 rather than 0.
            bool first = true;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] is ValueBlock)
                {
                    object[] values = ((ValueBlock)args[i]).Flatten(true);
                    for (int j = 0; j < values.Length; j++)
                    {
                        object value = values[j];
                        if (value is ErrorValue)
                        {
                            return value;
                        }
                        if (FormulaUtil.TryGetDouble(value, number, flags.IsEnabled()) && (first || number[0] > max))
                        {
                            max = number[0];
                            first = false;
                        }
                    }
                }
                else
                {
                    if (args[i] is ErrorValue)
                    {
                        return args[i];
                    }
                    if (FormulaUtil.TryGetDouble(args[i], number, flags.IsEnabled()) && (first || number[0] > max))
                    {
                        max = number[0];
                        first = false;
                    }
                }
            }
            return max;
        }

        public override int MaxArgs()
        {
            return 255;
        }

        public override int MinArgs()
        {
            return 1;
        }

        public override string FunctionName()
        {
            return "MAX";
        }
    }

    internal sealed class MinFunction : SpreadsheetFunction
    {
        /// <summary>
        /// Mirror of MAX with the comparison reversed. It returns 0 when nothing converts, and the
        /// first `ErrorValue` wins over any numbers.
        /// </summary>
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double[] number = new double[1];
            double min = 0d;
            bool first = true;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] is ValueBlock)
                {
                    object[] values = ((ValueBlock)args[i]).Flatten(true);
                    for (int j = 0; j < values.Length; j++)
                    {
                        object value = values[j];
                        if (value is ErrorValue)
                        {
                            return value;
                        }
                        if (FormulaUtil.TryGetDouble(value, number, flags.IsEnabled()) && (first || number[0] < min))
                        {
                            min = number[0];
                            first = false;
                        }
                    }
                }
                else
                {
                    if (args[i] is ErrorValue)
                    {
                        return args[i];
                    }
                    if (FormulaUtil.TryGetDouble(args[i], number, flags.IsEnabled()) && (first || number[0] < min))
                    {
                        min = number[0];
                        first = false;
                    }
                }
            }
            return min;
        }

        public override int MaxArgs()
        {
            return 255;
        }

        public override int MinArgs()
        {
            return 1;
        }

        public override string FunctionName()
        {
            return "MIN";
        }
    }

    /// <summary>
    /// Not sealed. The three subclasses change only `GetDeviationKind` and `FunctionName`,
    /// inheriting this `Evaluate` and the argument bounds.
    /// </summary>
    internal class StdDevFunction : SpreadsheetFunction
    {
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double[] number = new double[1];
            // Collects every convertible number as a boxed double. Errors end the call, and
            // unconvertible values are dropped, as in MAX.
            ObjectList numbers = new ObjectList();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] is ValueBlock)
                {
                    object[] values = ((ValueBlock)args[i]).Flatten(true);
                    for (int j = 0; j < values.Length; j++)
                    {
                        object value = values[j];
                        if (value is ErrorValue)
                        {
                            return value;
                        }
                        if (FormulaUtil.TryGetDouble(value, number, flags.IsEnabled()))
                        {
                            numbers.Add(number[0]);
                        }
                    }
                }
                else
                {
                    if (args[i] is ErrorValue)
                    {
                        return args[i];
                    }
                    if (FormulaUtil.TryGetDouble(args[i], number, flags.IsEnabled()))
                    {
                        numbers.Add(number[0]);
                    }
                }
            }
            // Fewer than two numbers gives `DivideByZero` for every kind, including the population
            // ones. For example, STDEVP(5) returns `DivideByZero` rather than 0.
            if (numbers.CountItems() <= 1)
            {
                return ErrorValue.DivideByZero;
            }
            // The boxed list is copied into a plain double array for the `StatsMath` routines. The
            // cast assumes only doubles were added above.
            double[] samples = new double[numbers.CountItems()];
            for (int i = 0; i < numbers.CountItems(); i++)
            {
                samples[i] = (double)numbers.GetAt(i);
            }
            // Kind 0 is sample standard deviation (STDEV), 1 is population standard deviation, 2
            // is sample variance and 3 is population variance. Any other kind from a subclass
            // falls through to `InvalidValue`.
            switch (GetDeviationKind())
            {
                case 1:
                    return FormulaUtil.ToValueOrError(StatsMath.PopulationStandardDeviation(samples));
                case 2:
                    return FormulaUtil.ToValueOrError(StatsMath.SampleVariance(samples));
                case 3:
                    return FormulaUtil.ToValueOrError(StatsMath.PopulationVariance(samples));
                case 0:
                    return FormulaUtil.ToValueOrError(StatsMath.SampleStandardDeviation(samples));
            }
            return ErrorValue.InvalidValue;
        }

        public override int MaxArgs()
        {
            return 255;
        }

        public override int MinArgs()
        {
            return 1;
        }

        public override string FunctionName()
        {
            return "STDEV";
        }

        public virtual bool AcceptsArgCount(int argCount)
        {
            return argCount > 0;
        }

        /// <summary>
        /// The base returns 0 (sample standard deviation). Overrides pick the other statistics in
        /// the switch above.
        /// </summary>
        protected internal virtual int GetDeviationKind()
        {
            return 0;
        }
    }

    internal sealed class StdDevPFunction : StdDevFunction
    {
        protected internal override int GetDeviationKind()
        {
            return 1;
        }

        public override string FunctionName()
        {
            return "STDEVP";
        }
    }

    internal sealed class VarFunction : StdDevFunction
    {
        protected internal override int GetDeviationKind()
        {
            return 2;
        }

        public override string FunctionName()
        {
            return "VAR";
        }
    }

    internal sealed class VarPFunction : StdDevFunction
    {
        protected internal override int GetDeviationKind()
        {
            return 3;
        }

        public override string FunctionName()
        {
            return "VARP";
        }
    }

    internal sealed class AddressFunction : SpreadsheetFunction
    {
        public override bool AcceptsArgCount(int argCount)
        {
            return argCount > 1;
        }

        /// <summary>
        /// Builds a cell address as text from a row and column number. Both must convert to
        /// integers of at least 0. The reference type defaults to 1, the style flag defaults to A1,
        /// and the sheet name is optional.
        /// </summary>
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            int[] number = new int[1];
            if (!FormulaUtil.TryGetInt(args[0], number, flags.IsEnabled()) || number[0] < 0)
            {
                return ErrorValue.InvalidValue;
            }
            int row = number[0];
            if (!FormulaUtil.TryGetInt(args[1], number, flags.IsEnabled()) || number[0] < 0)
            {
                return ErrorValue.InvalidValue;
            }
            int column = number[0];
            int referenceType = 1;
            if (args.Length > 2)
            {
                if (!FormulaUtil.TryGetInt(args[2], number, flags.IsEnabled()))
                {
                    return ErrorValue.InvalidValue;
                }
                referenceType = number[0];
            }
            bool a1Style = true;
            if (args.Length > 3)
            {
                bool[] style = new bool[1];
                if (!FormulaUtil.TryGetBool(args[3], style, flags.IsEnabled()))
                {
                    return ErrorValue.InvalidValue;
                }
                a1Style = style[0];
            }
            string sheetName = null;
            if (args.Length > 4)
            {
                sheetName = FormulaUtil.ToText(args[4]);
                // Unless the name contains a square bracket, it is wrapped in single quotes and
                // inner quotes are doubled. For example, It's becomes 'It''s'.
                if (sheetName.IndexOf("[") == -1 && sheetName.IndexOf("]") == -1)
                {
                    sheetName = "'" + sheetName.Replace("'", "''") + "'";
                }
            }
            // Type 2 makes only the column relative, type 3 only the row, and type 4 both. Type 1
            // or any other number leaves both absolute.
            bool relativeColumn = referenceType == 4 || referenceType == 2;
            bool relativeRow = referenceType == 4 || referenceType == 3;
            // A zero row or column is rejected in A1 style and for absolute R1C1 parts. It is
            // allowed only as a relative R1C1 part, where it becomes a bare R or C.
            if (row < 1 && (a1Style || !relativeRow))
            {
                return ErrorValue.InvalidValue;
            }
            if (column < 1 && (a1Style || !relativeColumn))
            {
                return ErrorValue.InvalidValue;
            }
            string rowPart;
            string columnPart;
            string address;
            if (a1Style)
            {
                // The column is passed to `ColumnToLetters` as zero-based, hence `column - 1`.
                // Absolute parts get a "$" prefix. For example, row 3 with type 1 yields "$" +
                // letters + "$3", and type 4 yields letters + "3".
                string letters = FormulaUtil.ColumnToLetters(column - 1);
                columnPart = relativeColumn ? letters : "$" + letters;
                rowPart = relativeRow ? row.ToString() : "$" + row;
                address = columnPart + rowPart;
            }
            else
            {
                // Relative R1C1 parts put the number in brackets, and absolute parts append it
                // directly. Row comes first, so row 2, column 5 gives R[2]C[5] with type 4 and
                // R2C5 with type 1.
                if (relativeColumn)
                {
                    columnPart = column > 0 ? "C[" + column + "]" : "C";
                }
                else
                {
                    columnPart = "C" + column;
                }
                if (relativeRow)
                {
                    rowPart = row > 0 ? "R[" + row + "]" : "R";
                }
                else
                {
                    rowPart = "R" + row;
                }
                address = rowPart + columnPart;
            }
            // `sheetName` stays null when no fifth argument was given, so the "!" prefix is added
            // only when a name was supplied.
            if (!FormulaUtil.IsNullOrEmpty(sheetName))
            {
                address = sheetName + "!" + address;
            }
            return address;
        }

        public override int MaxArgs()
        {
            return 5;
        }

        public override int MinArgs()
        {
            return 2;
        }

        public override string FunctionName()
        {
            return "ADDRESS";
        }
    }

    internal sealed class ChooseFunction : SpreadsheetFunction
    {
        public override bool AcceptsArgCount(int argCount)
        {
            return argCount > 0;
        }

        /// <summary>
        /// Returns the argument at the 1-based choice. For example, CHOOSE(2, "a", "b", "c") gives
        /// "b". A choice below 1 or past the last option, as in CHOOSE(4, "a", "b", "c"), gives
        /// `InvalidValue`. A chosen null becomes the double 0.
        /// </summary>
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            int[] index = new int[1];
            if (!FormulaUtil.TryGetInt(args[0], index, flags.IsEnabled()))
            {
                return ErrorValue.InvalidValue;
            }
            int choice = index[0];
            if (choice < 1 || choice >= args.Length)
            {
                return ErrorValue.InvalidValue;
            }
            return args[choice] == null ? (object)0d : args[choice];
        }

        /// <summary>
        /// Counting the index argument, at most 29 options can be supplied.
        /// </summary>
        public override int MaxArgs()
        {
            return 30;
        }

        public override int MinArgs()
        {
            return 2;
        }

        public override string FunctionName()
        {
            return "CHOOSE";
        }
    }

    internal sealed class ColumnFunction : SpreadsheetFunction
    {
        public override bool AcceptsArgCount(int argCount)
        {
            return true;
        }

        /// <summary>
        /// With no argument, it returns the containing cell's column converted to 1-based. With a
        /// reference, it returns the 1-based first column of the range, even when the range spans
        /// several columns. Errors pass through, and non-block arguments give `InvalidValue`.
        /// </summary>
        public override object EvaluateInContext(object[] args, int row, int column, Worksheet sheet)
        {
            if (args.Length == 0)
            {
                return column + 1;
            }
            if (args[0] is ErrorValue)
            {
                return args[0];
            }
            if (!(args[0] is ValueBlock))
            {
                return ErrorValue.InvalidValue;
            }
            // A block without a range cannot report a column and yields `InvalidValue`.
            CellRange range = ((ValueBlock)args[0]).GetRange();
            if (range == null)
            {
                return ErrorValue.InvalidValue;
            }
            return range.GetFirstColumn() + 1;
        }

        /// <summary>
        /// Cannot compute without the containing cell, so callers must use `EvaluateInContext`
        /// instead.
        /// </summary>
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            throw new NotSupportedException(
                "The function is not context free and can only be evaluated with the container cell.");
        }

        public override int MaxArgs()
        {
            return 1;
        }

        public override int MinArgs()
        {
            return 0;
        }

        public override string FunctionName()
        {
            return "COLUMN";
        }

        public override bool ReturnsScalar()
        {
            return false;
        }

        /// <summary>
        /// Reports false; with no argument the result depends on which cell holds the formula.
        /// </summary>
        public override bool IsCacheable()
        {
            return false;
        }

        public override bool AcceptsReferences()
        {
            return true;
        }
    }

    internal sealed class RowFunction : SpreadsheetFunction
    {
        public override bool AcceptsArgCount(int argCount)
        {
            return true;
        }

        /// <summary>
        /// Row counterpart of COLUMN. It returns the containing cell's row converted to 1-based
        /// when there is no argument, or the 1-based first row of the referenced range otherwise.
        /// </summary>
        public override object EvaluateInContext(object[] args, int row, int column, Worksheet sheet)
        {
            if (args.Length == 0)
            {
                return row + 1;
            }
            if (args[0] is ErrorValue)
            {
                return args[0];
            }
            if (!(args[0] is ValueBlock))
            {
                return ErrorValue.InvalidValue;
            }
            // A block without a range yields `InvalidValue`, as in COLUMN.
            CellRange range = ((ValueBlock)args[0]).GetRange();
            if (range == null)
            {
                return ErrorValue.InvalidValue;
            }
            return range.GetFirstRow() + 1;
        }

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            throw new NotSupportedException(
                "The function is not context free and can only be evaluated with the container cell.");
        }

        public override int MaxArgs()
        {
            return 1;
        }

        public override int MinArgs()
        {
            return 0;
        }

        public override string FunctionName()
        {
            return "ROW";
        }

        public override bool ReturnsScalar()
        {
            return false;
        }

        public override bool IsCacheable()
        {
            return false;
        }

        public override bool AcceptsReferences()
        {
            return true;
        }
    }

    internal sealed class ColumnsFunction : SpreadsheetFunction
    {
        public override bool AcceptsArgCount(int argCount)
        {
            return true;
        }

        /// <summary>
        /// Returns the column count of a block argument. Any other argument, including an
        /// `ErrorValue`, yields `InvalidValue` rather than being passed through.
        /// </summary>
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            if (args[0] is ValueBlock)
            {
                return ((ValueBlock)args[0]).ColumnCount();
            }
            return ErrorValue.InvalidValue;
        }

        public override int MaxArgs()
        {
            return 1;
        }

        public override int MinArgs()
        {
            return 1;
        }

        public override string FunctionName()
        {
            return "COLUMNS";
        }

        public override bool ReturnsScalar()
        {
            return false;
        }

        public override bool AcceptsReferences()
        {
            return true;
        }
    }

    internal sealed class RowsFunction : SpreadsheetFunction
    {
        public override bool AcceptsArgCount(int argCount)
        {
            return true;
        }

        /// <summary>
        /// Returns the row count of a block argument. Any non-block argument, errors included,
        /// yields `InvalidValue`.
        /// </summary>
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            if (args[0] is ValueBlock)
            {
                return ((ValueBlock)args[0]).RowCount();
            }
            return ErrorValue.InvalidValue;
        }

        public override int MaxArgs()
        {
            return 1;
        }

        public override int MinArgs()
        {
            return 1;
        }

        public override string FunctionName()
        {
            return "ROWS";
        }

        public override bool ReturnsScalar()
        {
            return false;
        }

        public override bool AcceptsReferences()
        {
            return true;
        }
    }

    internal sealed class IndexFunction : SpreadsheetFunction
    {
        public override bool AcceptsArgCount(int argCount)
        {
            return argCount > 0;
        }

        /// <summary>
        /// Selects a cell, row, column or whole block from the first argument and always returns a
        /// `ValueBlock`. Row and column arguments are 1-based and converted to 0-based. An internal
        /// index of -1 means the entire dimension, which happens when the argument is absent, is
        /// `UnsetMarker` or is given as 0.
        /// </summary>
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            if (!(args[0] is ValueBlock))
            {
                return ErrorValue.InvalidValue;
            }
            ValueBlock block = (ValueBlock)args[0];
            int rowCount = block.RowCount();
            int columnCount = block.ColumnCount();
            int[] number = new int[1];
            int rowIndex = -1;
            if (args.Length > 1 && args[1] != FormulaNode.UnsetMarker)
            {
                if (!FormulaUtil.TryGetInt(args[1], number, flags.IsEnabled()))
                {
                    return ErrorValue.InvalidValue;
                }
                rowIndex = number[0] - 1;
            }
            // After conversion, a row below 0 or beyond the block gives `InvalidReference`. A row
            // that fails integer conversion gives `InvalidValue` instead.
            if (rowIndex < -1 || rowIndex >= rowCount)
            {
                return ErrorValue.InvalidReference;
            }
            int columnIndex = -1;
            if (args.Length > 2 && args[2] != FormulaNode.UnsetMarker)
            {
                if (!FormulaUtil.TryGetInt(args[2], number, flags.IsEnabled()))
                {
                    return ErrorValue.InvalidValue;
                }
                columnIndex = number[0] - 1;
            }
            if (columnIndex < -1 || columnIndex >= columnCount)
            {
                return ErrorValue.InvalidReference;
            }
            // These set inclusive bounds for the selection. For example, INDEX(block, 0, 2) on a
            // 3×4 block selects rows 0–2 of column 1, a three-row single column.
            int firstRow = rowIndex;
            int lastRow = rowIndex;
            if (rowIndex == -1)
            {
                firstRow = 0;
                lastRow = rowCount - 1;
            }
            int firstColumn = columnIndex;
            int lastColumn = columnIndex;
            if (columnIndex == -1)
            {
                firstColumn = 0;
                lastColumn = columnCount - 1;
            }
            // A block holding values is sliced by copying. The offset math treats `Flatten(false)`
            // as row-major with `columnCount` entries per row. For example, row 2 and column 3 of
            // a 3×4 block start at offset 1*4 + 2 = 6.
            if (block.HasValues())
            {
                object[] values = block.Flatten(false);
                int rows = lastRow - firstRow + 1;
                int columns = lastColumn - firstColumn + 1;
                object[][] result = new object[rows][];
                for (int i = 0; i < rows; i++)
                {
                    result[i] = new object[columns];
                    TimeUtility.CopyArray(values, (i + firstRow) * columnCount + firstColumn, result[i], 0, columns);
                }
                return new ValueBlock(result);
            }
            // A reference block is not copied. Instead, the selection is offset from the range's
            // top-left corner on the same sheet and returned as a new range-backed block.
            CellRange range = block.GetRange();
            CellRange target = new CellRange(range.GetSheet(),
                                             range.GetFirstRow() + firstRow,
                                             range.GetFirstColumn() + firstColumn,
                                             range.GetFirstRow() + lastRow,
                                             range.GetFirstColumn() + lastColumn);
            return new ValueBlock(target);
        }

        public override int MaxArgs()
        {
            return 3;
        }

        public override int MinArgs()
        {
            return 2;
        }

        public override string FunctionName()
        {
            return "INDEX";
        }

        public override bool ReturnsScalar()
        {
            return false;
        }
    }
}
