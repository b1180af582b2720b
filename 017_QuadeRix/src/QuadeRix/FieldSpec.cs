namespace QuadeRix
{
	/// <summary>
	/// Describes a field by name, width and length, plus whether it is required.
	/// </summary>
	internal sealed class FieldSpec : EdiNodeBase
	{
		/// <summary>The character at an index of a builder; the last two arguments are not used.</summary>
		internal static char CharAt<T0>(T0 builder, int index, int key1, int key2) where T0 : class
		{
			return ((System.Text.StringBuilder)(object)builder)[index];
		}

		private bool required;
		private string name;
		private int width;
		private int length;

		public FieldSpec(string name, int width, int length,
			bool required)
		{
			this.name = name;
			this.width = width;
			this.length = length;
			this.required = required;
		}

		public FieldSpec()
		{
			name = "";
			width = 0;
			length = 0;
			required = false;
		}

		public string GetName()
		{
			return name;
		}

		public int GetWidth()
		{
			return width;
		}

		public int GetLength()
		{
			return length;
		}

		public bool IsRequired2()
		{
			return required;
		}

		/// <summary>
		/// A shallow copy is enough because every field is a string or a value type.
		/// </summary>
		public override object Clone()
		{
			object copy;
			copy = MemberwiseClone();
			return copy;
		}
	}
}
