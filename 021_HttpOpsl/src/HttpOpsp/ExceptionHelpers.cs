using System;
using System.Runtime.Serialization;

namespace HttpOpsp {
	/// <summary>
	/// Stores a named value beside an exception's base fields when it is serialized.
	/// </summary>
	internal static class SerializationHelper {
		internal static void t(SerializationInfo info, string name, int value, int key1, int key2) {
			info.AddValue(name, value);
		}
	}

	/// <summary>
	/// Steps one layer down an exception chain: the inner exception, or null.
	/// </summary>
	internal static class ExceptionMapper {
		internal static Exception D(Exception ex, int key1, int key2) {
			return ex.InnerException;
		}
	}
}
