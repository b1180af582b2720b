/*
 * IA5String element: an octet string written and read with tag 22.
 */
using System.Runtime.CompilerServices;

namespace QuadeRix
{
	internal sealed class Ia5String : OctetString2
	{
		public Ia5String()
		{
			this.tag = 22;
		}
	}
}
