/*
 * An IHttpModule whose Init and Dispose do nothing, so registering it subscribes to no application
 * events; it also holds a helper that returns a symmetric algorithm's padding mode.
 */
using System.Web; 
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Security.Cryptography;
using System.Windows.Forms;
using System.ServiceProcess;
using System.ComponentModel.Design;
using System.Management;

namespace shared30f
{
    #region Class EmptyHttpModule

    class EmptyHttpModule : System.Web.IHttpModule
    {
        public void Dispose()
        {
        }

        public void Init(System.Web.HttpApplication application)
        {
        }

        /// <summary>
        /// Both short arguments are ignored, and the result is just the algorithm's current
        /// Padding.
        /// </summary>
        internal static System.Security.Cryptography.PaddingMode N<T0>(T0 algorithm, short key1, short key2) where T0: System.Security.Cryptography.SymmetricAlgorithm
        {
            return algorithm.Padding;
        }
    }

    #endregion
}
