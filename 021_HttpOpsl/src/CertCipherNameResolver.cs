/*
 * Declares a ListAccessor subclass whose constructors only hand an argument to the base, plus two
 * nested holders: one for record fields, one wrapping a CertificateManager.
 */
using nsoftware.HttpOps;
namespace HttpOpsl {
	internal class CertCipherNameResolver : ListAccessor	{
		/// <summary>
		/// Chains to the other constructor with null, so the base always receives null here.
		/// </summary>
		public CertCipherNameResolver() : this( null ) {
		}


		public CertCipherNameResolver( pr c ) : base( c ) {
		}


		internal sealed class CipherRecord {
			internal int Flags;
			internal string Name;
			internal object Tag;
			internal byte[] Data;
			internal string Label;

			internal CipherRecord() {
			}
		}

		[System.Runtime.InteropServices.StructLayout( System.Runtime.InteropServices.LayoutKind.Auto )]
		internal struct CipherBlock {
			internal CertificateManager Payload;
		}
	}
}
