namespace QuadeRix {
	/// <summary>Sets one character of a string builder; the last two arguments are not used.</summary>
	internal static class BuilderCharWriter {
		internal static void SetChar<T0>(System.Text.StringBuilder builder, int index, char value, int key1, int key2) { builder[index] = value; }
	}
}
