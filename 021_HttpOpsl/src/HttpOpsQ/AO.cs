using System.Reflection.Emit;
using System.Web;
using System.Windows.Forms;

namespace HttpOpsQ{
    internal sealed class AO : Ri{
        /// <summary>
        /// Runs once, before AO is first used; assigns inherited codes 0, 1, 2.
        /// </summary>
        static AO() {
            T = 0;
            E = 1;
            x = 2;
        }
    }
}
