/*
 * Returns an assembly's Location path; the two int arguments are not read.
 */
namespace shared30l
{
	internal sealed class AssemblyLocator
	{
		public bool IsActive = false;
		internal static string GetAssemblyLocation(System.Reflection.Assembly assembly, int tokenA, int tokenB)
		{
			return assembly.Location;
		}
	}
}
