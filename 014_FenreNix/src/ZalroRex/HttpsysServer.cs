using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace ZalroRex
{
	/// <summary>
	/// The main window: starts the web server, shows where it answers and opens the console in the
	/// browser ("--omit-admin-console" keeps the browser closed, "--app path" picks the page).
	/// </summary>
	internal sealed class HttpsysServer : ServerForm
	{
		private AppEngineHost worker = new AppEngine();
		private Label status = new Label();
		private Button open = new Button();
		private bool openBrowser = true;
		private string urlpath = "";

		public HttpsysServer(string[] args) {
			for (int i = 0; i < args.Length; i++) {
				if (args[i] == "--omit-admin-console") openBrowser = false;
				else if (args[i] == "--app" && i + 1 < args.Length) urlpath = args[++i];
			}
			Text = Program.PRODUCT_NAME;
			ClientSize = new Size(420, 90);
			status.SetBounds(12, 12, 396, 36);
			open.SetBounds(12, 54, 140, 26);
			open.Text = "Open Admin Console";
			open.Click += delegate { OpenBrowser(""); };
			Controls.Add(status);
			Controls.Add(open);
			Load += OnLoad;
			FormClosed += delegate { worker.Shutdown(); };
		}

		private void OnLoad(object sender, EventArgs e) {
			if (worker.Initialize()) {
				status.Text = "The web server is running: " + Program.GetURL("");
				if (openBrowser) OpenBrowser(urlpath);
			} else {
				status.Text = "The web server could not be started; see the log.";
			}
		}

		public override void OpenBrowser(string urlpath) {
			try {
				Process.Start(Program.GetURL(urlpath));
			} catch (Exception ex) {
				FenreNix.Debugger.E("Could not open the browser.", ex);
			}
		}
	}
}
