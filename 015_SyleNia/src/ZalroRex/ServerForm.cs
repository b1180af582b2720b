/*
 * Abstract base form for server windows that can open a browser path.
 */
namespace ZalroRex
{
    using System.Windows.Forms;

    internal abstract class ServerForm : Form
    {
        protected ServerForm()
        {
        }

        public abstract void OpenBrowser(string urlpath);
    }
}
