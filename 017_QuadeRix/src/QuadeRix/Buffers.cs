namespace QuadeRix
{
	/// <summary>
	/// This class registers the TAN function, with exactly one argument.
	/// </summary>
	internal sealed class Buffers : ScalarFunction
	{
		/// <summary>The groups of a match; the last two arguments are not used.</summary>
		internal static System.Text.RegularExpressions.GroupCollection R<T0>(T0 match, int key1, int key2) where T0 : class
		{
			return ((System.Text.RegularExpressions.Match)(object)match).Groups;
		}

		/// <summary>The groups of a match; the last two arguments are not used.</summary>
		internal static System.Text.RegularExpressions.GroupCollection GetGroups<T0>(T0 match, int key1, int key2) where T0 : class
		{
			return ((System.Text.RegularExpressions.Match)(object)match).Groups;
		}

		public override object Evaluate(object[] args, bool coerce)
		{
			double[] number = new double[1];
			bool flag = CellValueConverter.TryGetDouble(args[0], number, coerce);
			object result;
			if (!flag)
			{
				result = ExcelError.Value;
			}
			else
			{
				result = CellValueConverter.ToCellValue(System.Math.Tan(number[0]));
			}
			return result;
		}

		public override int GetMinArgs()
		{
			int count = 1;
			return count;
		}

		public override int GetMaxArgs()
		{
			int count = 1;
			return count;
		}

		public override string GetName()
		{
			string name = "TAN";
			return name;
		}

		internal sealed class PacketBuffer
		{
			internal byte[] t;
		}
	}
}
