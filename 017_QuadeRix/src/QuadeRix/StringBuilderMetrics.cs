namespace QuadeRix {
	/// <summary>Reads the length of a string builder; the last two arguments are not used.</summary>
	internal static class StringBuilderMetrics {
		internal static int GetLength<T0>(System.Text.StringBuilder builder, char key1, int key2) { return builder.Length; }
	}
}
