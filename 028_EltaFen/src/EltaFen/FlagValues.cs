/*
 * Names the integer values 0 and 1 as First and Second.
 */
namespace EltaFen {
	using System.Data.Common;
	
	using System.Management;
	internal sealed class FlagValues {
		internal const int First = 0;
		internal const int Second = 1;
		public FlagValues() {
		}
	}
}
