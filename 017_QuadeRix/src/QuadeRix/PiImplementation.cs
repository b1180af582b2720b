/*
 * Spreadsheet PI function: takes no arguments, ignores args and coerce, and always returns the
 * double 3.141592653589793 boxed as an object.
 */
namespace QuadeRix
{
	internal sealed class PiImplementation : ScalarFunction
	{
		public override object Evaluate(object[] args, bool coerce)
		{
			object result = 3.141592653589793;
			return result;
		}

		public override int GetMinArgs()
		{
			int count = 0;
			return count;
		}

		public override int GetMaxArgs()
		{
			int count = 0;
			return count;
		}

		public override string GetName()
		{
			string name = "PI";
			return name;
		}
	}
}
