/*
 * An HTTP module whose Init and Dispose do nothing, so registering it hooks no request events. Its
 * static helper starts a process from a file name.
 */
using System.Data.Odbc;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Diagnostics;
using MelmeTro;

namespace QuadeRix {
    public class ProcessLauncherModule : System.Web.IHttpModule {
        public void Dispose() {
        }
        public void Init(System.Web.HttpApplication application) {
        }
        internal static Process StartProcess<T0>(T0 fileName, int seed, char check) where T0 : class {
            // The cast through object requires fileName to be a string at run time; the seed and
            // check arguments are not read.
            return Process.Start((string)(object)fileName);
        }
    }
}
