using System.Windows.Forms;

namespace ZalroRex
{
	abstract class ServerForm : Form
	{
        public abstract void OpenBrowser(string urlpath);
    }
}
