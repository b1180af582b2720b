/*
 * Sequence element holding static wrappers over type lookup, OS version, SortedList key checks and
 * TimeSpan days.
 */
using System;

namespace SFTPConnector10U {

internal sealed class TypeHelpers : SequenceEncoder {
  public TypeHelpers() {
  }

  /// <summary>
  /// Type.GetType returns null when the name cannot be resolved.
  /// </summary>
  internal static System.Type ResolveType<T0>(T0 typeName, int key1, char key2) where T0 : class {
    return System.Type.GetType((string)(object)typeName);
  }

  internal static System.OperatingSystem GetOperatingSystem(short key1, int key2) {
    return System.Environment.OSVersion;
  }

  internal static bool HasKey<T0, T1>(T1 list, T0 key, short key1, char key2) where T1 : System.Collections.SortedList {
    return list.ContainsKey((object)key);
  }

  /// <summary>
  /// For example, a span of 36 hours gives 1.5.
  /// </summary>
  internal static double GetTotalDays(ref System.TimeSpan span, short key1, int key2) {
    return span.TotalDays;
  }
}
}
