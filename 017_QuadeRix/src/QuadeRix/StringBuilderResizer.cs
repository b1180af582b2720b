namespace QuadeRix {
	/// <summary>Sets the length of a string builder; the last two arguments are not used.</summary>
	internal static class StringBuilderResizer {
		internal static void SetLength<T0>(T0 builder, int length, char key1, int key2) where T0 : System.Text.StringBuilder { builder.Length = length; }
	}
}
