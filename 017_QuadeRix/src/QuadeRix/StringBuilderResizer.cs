namespace QuadeRix {
	/// <summary>Sets the length of a string builder; the last two arguments are not used.</summary>
	internal static class StringBuilderResizer {
		internal static void SetLength<T0>(System.Text.StringBuilder builder, int length, char key1, int key2) { builder.Length = length; }
	}
}
