/*
 * Defines the operators and punctuation tokens of a spreadsheet-style formula evaluator. Each one
 * gives its symbol through GetName and a numeric code through GetFlags. Binary operators implement
 * Evaluate. The single-argument operators derive from ComparisonOperator, implement Apply and read
 * only args[0]. The strict flag is passed on to CellValueConverter.TryGetDouble. Arithmetic
 * operators convert operands to double, return ExcelError.Value when a conversion fails, and wrap
 * results with CellValueConverter.ToCellValue. Comparisons take a text path when either operand is
 * a string and a numeric path otherwise.
 */
using System;
using System.Runtime.InteropServices;

namespace QuadeRix {
  /// <summary>
  /// Punctuation token with name "," and flag 0. It shares its name with ArgumentSeparatorOperator,
  /// so a lookup by name alone cannot tell the two apart.
  /// </summary>
  internal sealed class CommaToken : BuiltinFunction {
    public override string GetName() { return ","; }
    public override int GetFlags() { return 0; }

    [StructLayout(LayoutKind.Auto)]
    internal struct EntryInfo {
      internal string Key;
      internal string Value;
      internal string Label;
      internal Int64 Offset;
      internal string Tag;
    }
  }

  internal sealed class GreaterThanOperator : BinaryOperator {
    public override object Evaluate(object[] args, bool strict) {
      // One string operand is enough to send both operands down the text path. A number paired
      // with a string is turned into its display string rather than parsed.
      bool numeric = !(args[0] is string) && !(args[1] is string);
      // The text path is true only when the helper's result is above zero. The other comparison
      // operators test the same helper's result against zero with >=, <, <=, != or ==.
      if (!numeric) return MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(CellValueConverter.ToDisplayString(args[0]), CellValueConverter.ToDisplayString(args[1]), 185, 'Å') > 0;
      double[] left = new double[1], right = new double[1];
      // Both conversions must succeed. The && skips the right conversion once the left one fails,
      // and either failure yields ExcelError.Value.
      numeric = CellValueConverter.TryGetDouble(args[0], left, strict) && CellValueConverter.TryGetDouble(args[1], right, strict);
      if (!numeric) return ExcelError.Value;
      // Plain double comparison: 7 and 3 give true, while 3 and 3 give false.
      return left[0] > right[0];
    }

    public override string GetName() { return ">"; }
    public override int GetFlags() { return 0; }

    internal sealed class ExpressionContext {
      internal ElementList Left;
      internal AtomFeed2 Right;
      internal AtomEntry2 Operands;
      internal string Text;
      internal string Source;
      internal int Count;
    }

    [StructLayout(LayoutKind.Auto)]
    internal struct ExpressionNodes {
      internal TextBuffer2 LeftNode;
      internal TextBuffer2 RightNode;
      internal TextBuffer2 FirstNode;
      internal TextBuffer2 SecondNode;
      internal TextBuffer2 ThirdNode;
      internal TextBuffer2 FourthNode;
      internal DigestPipe ResultNode;
    }
  }

  internal sealed class DivideOperator : BinaryOperator {
    /// <summary>
    /// The left operand is converted and checked first, so an unconvertible left gives
    /// ExcelError.Value even when the divisor is zero.
    /// </summary>
    public override object Evaluate(object[] args, bool strict) {
      double[] left = new double[1], right = new double[1];
      bool ok = CellValueConverter.TryGetDouble(args[0], left, strict);
      if (!ok) return ExcelError.Value;
      ok = CellValueConverter.TryGetDouble(args[1], right, strict);
      if (!ok) return ExcelError.Value;
      // Only an exact zero divisor is caught. 1/0 gives ExcelError.DivZero, while 1/0.5 goes on to
      // ToCellValue(2).
      if (right[0] == 0) return ExcelError.DivZero;
      return CellValueConverter.ToCellValue(left[0] / right[0]);
    }

    public override string GetName() { return "/"; }
    /// <summary>
    /// Shares flag value 3 with MultiplyOperator.
    /// </summary>
    public override int GetFlags() { return 3; }
  }

  internal sealed class ConcatenateOperator : BinaryOperator {
    public override object Evaluate(object[] args, bool strict) {
      // Both operands go through ToDisplayString first, so numbers and other values are joined as
      // their text. No conversion error arises here, and the helper's result is returned
      // unchanged.
      object result = PathAndCryptoSupport.JoinPaths<string, string>(CellValueConverter.ToDisplayString(args[0]), CellValueConverter.ToDisplayString(args[1]), 135, 160);
      return result;
    }

    public override string GetName() { return "&"; }
    public override int GetFlags() { return 1; }
  }

  internal sealed class GreaterOrEqualOperator : BinaryOperator {
    public override object Evaluate(object[] args, bool strict) {
      bool numeric = !(args[0] is string) && !(args[1] is string);
      if (!numeric) return MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(CellValueConverter.ToDisplayString(args[0]), CellValueConverter.ToDisplayString(args[1]), 990, '\u03A2') >= 0;
      double[] left = new double[1], right = new double[1];
      numeric = CellValueConverter.TryGetDouble(args[0], left, strict) && CellValueConverter.TryGetDouble(args[1], right, strict);
      if (!numeric) return ExcelError.Value;
      return left[0] >= right[0];
    }

    public override string GetName() { return ">="; }
    public override int GetFlags() { return 0; }
  }

  internal sealed class NoOpOperator : BinaryOperator {
    public override object Evaluate(object[] args, bool strict) {
      // Returns ExcelError.Value for any arguments.
      return ExcelError.Value;
    }

    public override string GetName() { return " "; }
    public override int GetFlags() { return 8; }
  }

  internal sealed class PercentOperator : ComparisonOperator {
    /// <summary>
    /// Reads only args[0]. For example, 50 becomes ToCellValue(0.5), and a value TryGetDouble
    /// rejects yields ExcelError.Value.
    /// </summary>
    public override object Apply(object[] args, bool strict) {
      double[] value = new double[1];
      if (!CellValueConverter.TryGetDouble(args[0], value, strict)) return ExcelError.Value;
      return CellValueConverter.ToCellValue(value[0] * 0.01);
    }

    public override string GetName() { return "%"; }
    public override int GetFlags() { return 5; }
    internal static System.IntPtr CreateContext(int encodingType, byte[] encoded, int length, int key1, int key2) { return nsoftware.Sys.Internal.Public.WinSSL.CertCreateCertificateContext(encodingType, encoded, length); }
  }

  internal sealed class UnaryPlusOperator : ComparisonOperator {
    public override object Apply(object[] args, bool strict) {
      // Returns the operand as given, with no numeric conversion, so a string stays a string.
      // NegateOperator, by contrast, sends its operand through TryGetDouble.
      return args[0];
    }

    public override string GetName() { return "+"; }
    /// <summary>
    /// Shares flag value 6 with NegateOperator, the other single-operand sign operator.
    /// </summary>
    public override int GetFlags() { return 6; }
  }

  internal sealed class ClosingParenToken : BuiltinFunction {
    public override string GetName() { return ")"; }
    public override int GetFlags() { return 0; }
  }

  internal sealed class MultiplyOperator : BinaryOperator {
    internal sealed class TokenDetails {
      internal CertificateRecord Owner;
      internal int StartIndex;
      internal int EndIndex;
      internal int Depth;
      internal int Rank;
      internal string Prefix;
      internal string Suffix;
      internal string Middle;
      internal string Infix;
      internal byte[] Payload;
      internal string[] Parts;
      internal string Description;
    }

    public override object Evaluate(object[] args, bool strict) {
      double[] left = new double[1], right = new double[1];
      // Same order as DivideOperator: the left conversion is checked before the right one is
      // attempted.
      bool ok = CellValueConverter.TryGetDouble(args[0], left, strict);
      if (!ok) return ExcelError.Value;
      ok = CellValueConverter.TryGetDouble(args[1], right, strict);
      if (!ok) return ExcelError.Value;
      // No range or zero check is made. For example, 3 * 4 gives ToCellValue(12).
      return CellValueConverter.ToCellValue(left[0] * right[0]);
    }

    public override string GetName() { return "*"; }
    public override int GetFlags() { return 3; }
  }

  internal sealed class OpeningParenToken : BuiltinFunction {
    public override string GetName() { return "("; }
    public override int GetFlags() { return 0; }

      /// <summary>
      /// Casts text to string and returns the index of the last occurrence of value, or -1 if it
      /// does not occur. A T0 instance that is not a string fails the cast, and a null text throws
      /// when LastIndexOf is called on it.
      /// </summary>
      internal static int FindLastIndex<T0>(T0 text, char value, int key1, int key2) where T0 : class
      {
          return ((string)(object)text).LastIndexOf(value);
      }
  }

  internal sealed class NegateOperator : ComparisonOperator {
    public override object Apply(object[] args, bool strict) {
      double[] value = new double[1];
      bool ok = CellValueConverter.TryGetDouble(args[0], value, strict);
      if (!ok) return ExcelError.Value;
      // Multiplying by -1 flips the sign, so 4 becomes -4 and -2.5 becomes 2.5.
      return CellValueConverter.ToCellValue(value[0] * -1);
    }

    /// <summary>
    /// Same name as SubtractOperator. The two differ in base class (ComparisonOperator here) and in
    /// flags (6 here, 2 there).
    /// </summary>
    public override string GetName() { return "-"; }
    public override int GetFlags() { return 6; }
  }

  internal sealed class LessThanOperator : BinaryOperator {
    public override object Evaluate(object[] args, bool strict) {
      bool numeric = !(args[0] is string) && !(args[1] is string);
      // Text path: true only when the helper's result is below zero.
      if (!numeric) return MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(CellValueConverter.ToDisplayString(args[0]), CellValueConverter.ToDisplayString(args[1]), 591, 'ȳ') < 0;
      double[] left = new double[1], right = new double[1];
      numeric = CellValueConverter.TryGetDouble(args[0], left, strict) && CellValueConverter.TryGetDouble(args[1], right, strict);
      if (!numeric) return ExcelError.Value;
      // Numeric path, reached only when neither operand is a string and both convert.
      return left[0] < right[0];
    }

    public override string GetName() { return "<"; }
    public override int GetFlags() { return 0; }
  }

  internal sealed class LessOrEqualOperator : BinaryOperator {
    public override object Evaluate(object[] args, bool strict) {
      bool numeric = !(args[0] is string) && !(args[1] is string);
      // Text path: true when the helper's result is zero or below.
      if (!numeric) return MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(CellValueConverter.ToDisplayString(args[0]), CellValueConverter.ToDisplayString(args[1]), 501, 'Ɖ') <= 0;
      double[] left = new double[1], right = new double[1];
      numeric = CellValueConverter.TryGetDouble(args[0], left, strict) && CellValueConverter.TryGetDouble(args[1], right, strict);
      if (!numeric) return ExcelError.Value;
      return left[0] <= right[0];
    }

    public override string GetName() { return "<="; }
    public override int GetFlags() { return 0; }
  }

  internal sealed class ArgumentSeparatorOperator : BinaryOperator {
    public override object Evaluate(object[] args, bool strict) {
      // Evaluating the separator always throws NotSupportedException, so any caller that reaches
      // Evaluate with this operator fails.
      throw new System.NotSupportedException();
    }

    public override string GetName() { return ","; }
    public override int GetFlags() { return 7; }
  }

  internal sealed class SubtractOperator : BinaryOperator {
    internal sealed class SymbolInfo {
      internal string Symbol;
      internal FeedParser Handler;
      internal string Label;
    }

    [StructLayout(LayoutKind.Auto)]
    internal struct NameParts {
      internal string First;
      internal string Second;
      internal string Third;
      internal string Fourth;
    }

    public override object Evaluate(object[] args, bool strict) {
      double[] left = new double[1], right = new double[1];
      bool ok = CellValueConverter.TryGetDouble(args[0], left, strict);
      if (!ok) return ExcelError.Value;
      ok = CellValueConverter.TryGetDouble(args[1], right, strict);
      if (!ok) return ExcelError.Value;
      // Converts left then right, as DivideOperator does. For example, 10 - 4 gives
      // ToCellValue(6).
      return CellValueConverter.ToCellValue(left[0] - right[0]);
    }

    public override string GetName() { return "-"; }
    public override int GetFlags() { return 2; }
  }

  internal sealed class NotEqualOperator : BinaryOperator {
    internal sealed class ParseContext {
      internal int Attempts;
      internal long Position;
      internal bool IsNested;
      internal string Name;
      internal string Alias;
      internal string Prefix;
      internal string Suffix;
      internal string Namespace;
      internal string TypeName;
      internal string Parameters;
      internal bool IsStatic;
      internal string Owner;
      internal int Start;
      internal int End;
      internal int Version;
      internal byte[] Data;
      internal int Count;
      internal DecoderBase Reader;
      internal bool IsFinal;
    }

    public override object Evaluate(object[] args, bool strict) {
      bool numeric = !(args[0] is string) && !(args[1] is string);
      // Text path: any nonzero helper result counts as not equal.
      if (!numeric) return MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(CellValueConverter.ToDisplayString(args[0]), CellValueConverter.ToDisplayString(args[1]), 60, '@') != 0;
      double[] left = new double[1], right = new double[1];
      numeric = CellValueConverter.TryGetDouble(args[0], left, strict) && CellValueConverter.TryGetDouble(args[1], right, strict);
      if (!numeric) return ExcelError.Value;
      // Exact double comparison, so values that differ only in their lowest bits count as unequal.
      return left[0] != right[0];
    }

    public override string GetName() { return "<>"; }
    public override int GetFlags() { return 0; }
  }

  internal sealed class EqualOperator : BinaryOperator {
    public override object Evaluate(object[] args, bool strict) {
      bool numeric = !(args[0] is string) && !(args[1] is string);
      // Text path: only a zero helper result counts as equal.
      if (!numeric) return MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(CellValueConverter.ToDisplayString(args[0]), CellValueConverter.ToDisplayString(args[1]), 499, 'Ə') == 0;
      double[] left = new double[1], right = new double[1];
      numeric = CellValueConverter.TryGetDouble(args[0], left, strict) && CellValueConverter.TryGetDouble(args[1], right, strict);
      if (!numeric) return ExcelError.Value;
      return left[0] == right[0];
    }

    public override string GetName() { return "="; }
    public override int GetFlags() { return 0; }
  }

  internal sealed class PowerOperator : BinaryOperator {
    public override object Evaluate(object[] args, bool strict) {
      double[] left = new double[1], right = new double[1];
      // Both operands must convert. A failure on either side yields ExcelError.Value before any
      // zero check is made.
      bool ok = CellValueConverter.TryGetDouble(args[0], left, strict) && CellValueConverter.TryGetDouble(args[1], right, strict);
      if (!ok) return ExcelError.Value;
      // Only the 0^0 case is rejected, with ExcelError.Number. Cases such as 0^2 or 2^0 go on to
      // ComputePower.
      bool bothZero = (left[0] == 0) && (right[0] == 0);
      if (bothZero) return ExcelError.Number;
      // The two extra arguments are passed to ComputePower as given, and its result is wrapped by
      // ToCellValue.
      return CellValueConverter.ToCellValue(CryptoContext.ComputePower(left[0], right[0], 'Ħ', 323));
    }

    public override string GetName() { return "^"; }
    public override int GetFlags() { return 4; }
  }

  internal sealed class ColonToken : BinaryOperator {
    internal sealed class ReadBuffer {
      internal int Bits;
      internal long Length;
      internal bool IsFirst;
      internal bool IsCommitted;
      internal string[] Words;
      internal byte[] Bytes;
      internal int Width;
      internal int Height;
      internal int Kind;
      internal int Units;
      internal byte[] Extra;
      internal int Size;
      internal byte[] Block;
      internal bool IsValid;
      internal bool IsReady;
      internal bool IsAborted;
    }

    public override object Evaluate(object[] args, bool strict) {
      // The range token has no evaluation of its own here. Calling Evaluate always throws
      // NotSupportedException.
      throw new System.NotSupportedException();
    }

    public override string GetName() { return ":"; }
    /// <summary>
    /// Flag value 9 belongs to this class alone among the operators shown.
    /// </summary>
    public override int GetFlags() { return 9; }
  }
}
