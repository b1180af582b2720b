/*
 * Defines the "rsb:item" exception for changes to an unmodifiable item, with small static wrappers
 * for radix formatting, reading the system time and querying file attributes.
 */
using System;
using System.IO;

namespace EltaFen {
  internal sealed class ReadOnlyItemException : MelmeTro.RSBException {
    internal ReadOnlyItemException() : base("rsb:item", "This item cannot be modified.") {
    }
    internal static string ToRadixString(long value, int radix, int check1, char check2) {
      // Convert.ToString accepts only radix 2, 8, 10 or 16 and throws ArgumentException otherwise;
      // negative values in non-decimal radixes come out in two's complement.
      return Convert.ToString(value, radix);
    }
    internal static bool ReadSystemTime(ref nsoftware.Sys.Internal.Public.SYSTEMTIME time, int check1, short check2) {
      return nsoftware.Sys.Internal.Public.RtlLib.GetSystemTime(ref time);
    }
    internal static FileAttributes GetFileAttributes<T0>(T0 path, int check1, char check2) where T0 : class {
      return File.GetAttributes((string)(object)path);
    }
  }
}
