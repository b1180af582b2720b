/*
 * Abstract base over RuntimeInfo that adds shallow cloning and a way to obtain the current Windows
 * identity.
 */
using System; using System.Diagnostics; using System.Runtime.InteropServices; using System.Drawing; using System.Windows.Forms; using System.Security.Principal;

namespace shared30l
{
    abstract class CertificateBase: RuntimeInfo, System.ICloneable
	{

		public virtual object Clone ()
		{
			return MemberwiseClone();
		}
		public override bool Equals (object K)
		{
			return base.Equals( K );
		}
		public override int GetHashCode ()
		{
			return base.GetHashCode();
		}
		protected CertificateBase()
        {
        }
		/// <summary>
		/// Returns the current Windows identity when first XOR second equals 61, for example first
		/// 60 and second 1.
		/// </summary>
		internal static System.Security.Principal.WindowsIdentity ResolveIdentity(int first, int second)
        {
			for (;;) {
				switch (second^first) {
					case 61: return System.Security.Principal.WindowsIdentity.GetCurrent();
				}
			}
        }
	}
}
