using System;
using System.Collections;
using System.Reflection;

namespace QuadeRix
{
	/// <summary>
	/// The spreadsheet functions a formula may call, looked up by name without regard to case
	/// (H), and the handler that a sheet engine reports formula errors to (GetHost, SetHost).
	/// Every function class of the formula engine registers under the name it gives; the shared
	/// instances below are the ones SUBTOTAL, DOLLAR and FIXED call directly.
	/// </summary>
	internal sealed class FunctionRegistry
	{
		public static ScalarFunction AverageFunction = new AverageFunction();
		public static ScalarFunction CountFunction = new CountFunction();
		public static ScalarFunction CountAFunction = new CountAFunction();
		public static ScalarFunction MaxFunction = new MaxFunction();
		public static ScalarFunction MinFunction = new MinFunction();
		public static ScalarFunction ProductFunction = new ProductImplementation();
		public static ScalarFunction SpareFunctionOne = new StdevFunction();
		public static ScalarFunction SpareFunctionTwo = new StdevPFunction();
		public static ScalarFunction SumFunction = new SumImplementation();
		public static ScalarFunction IntTable = new VarFunction();
		public static ScalarFunction VarPFunction = new VarPFunction();
		public static ScalarFunction RoundFunction = new RoundImplementation();

		private static Hashtable builtInFunctions = LoadFunctions();

		private IFactory host;

		private static Hashtable LoadFunctions()
		{
			Hashtable table = new Hashtable();
			foreach (Type type in typeof(ScalarFunction).Assembly.GetTypes())
			{
				if (type.IsAbstract || !type.IsSubclassOf(typeof(ScalarFunction)) || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
				{
					continue;
				}
				ScalarFunction function = (ScalarFunction)Activator.CreateInstance(type, true);
				string name = function.GetName();
				if (name != null && !table.ContainsKey(name.ToUpper()))
				{
					table[name.ToUpper()] = function;
				}
			}
			return table;
		}

		/// <summary>
		/// The function of that name, or null when there is none.
		/// </summary>
		public ScalarFunction H(string name)
		{
			return (ScalarFunction)builtInFunctions[name.ToUpper()];
		}

		public IFactory GetHost()
		{
			return this.host;
		}

		public void SetHost(IFactory host)
		{
			this.host = host;
		}
	}
}
