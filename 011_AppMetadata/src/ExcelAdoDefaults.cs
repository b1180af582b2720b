/*
 * Holds shared static defaults; the static constructor seeds Settings with AutoPreloadData=true
 * and registers an ExcelQueryItemFactory with ExecutorPool before first use.
 */
using MelmeTro;

namespace App.Metadata {
	internal class ExcelAdoDefaults {
		public static bool IsInitialized = false;
		public static string DefaultOptions = "";
		public static string[] ExcludedSheets = null;
		public static ParameterRegistry Settings = new ParameterRegistry();

		static ExcelAdoDefaults() {
			Settings.Add("AutoPreloadData=true");
			ExecutorPool.Register(new ExcelQueryItemFactory());
		}
	}
}
