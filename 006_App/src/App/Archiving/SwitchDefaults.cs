/*
 * Provides AlwaysFalse, which returns false on every call.
 */
namespace App.Archiving
{
	internal static class SwitchDefaults
	{
		public static bool AlwaysFalse()
		{
			bool b = false;
			return b;
		}
	}
}
