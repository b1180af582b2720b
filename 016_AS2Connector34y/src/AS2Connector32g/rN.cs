/*
 * Declares a sealed GF subclass whose static constructor sets C, B and u to 0, 1 and 2.
 */
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
namespace AS2Connector32g
{
		internal sealed class rN : GF {static rN(){C = 0;B = 1;u = 2;}}}
