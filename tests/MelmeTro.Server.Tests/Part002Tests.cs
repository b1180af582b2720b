using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Data.RSSBus.Excel;
using System.Diagnostics;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace MelmeTro.Server.Tests
{
    public class Part002Tests : IClassFixture<Part002Tests.XvfbDisplay>
    {
        /// <summary>An Xvfb server of this test class on a free display, which DISPLAY names before WinForms first loads.</summary>
        public sealed class XvfbDisplay : IDisposable
        {
            readonly Process x;
            readonly int n;
            readonly string old = Environment.GetEnvironmentVariable("DISPLAY");

            public XvfbDisplay()
            {
                for (n = 120; n < 400; n++)
                {
                    if (File.Exists("/tmp/.X" + n + "-lock") || File.Exists("/tmp/.X11-unix/X" + n)) continue;
                    // with -displayfd the server writes its number once the display is its own
                    x = Process.Start(new ProcessStartInfo("Xvfb", ":" + n + " -nolisten tcp -noreset -displayfd 1") { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
                    x.ErrorDataReceived += (s, e) => { };
                    x.BeginErrorReadLine();
                    if (x.StandardOutput.ReadLine() != n.ToString()) continue;
                    // and is ready once a client can open it
                    for (int i = 0; i < 200; i++, Thread.Sleep(50))
                    {
                        IntPtr d = XOpenDisplay(":" + n);
                        if (d != IntPtr.Zero && XCloseDisplay(d) == 0) break;
                    }
                    break;
                }
                Environment.SetEnvironmentVariable("DISPLAY", ":" + n);
            }

            [System.Runtime.InteropServices.DllImport("libX11.so.6")] static extern IntPtr XOpenDisplay(string name);
            [System.Runtime.InteropServices.DllImport("libX11.so.6")] static extern int XCloseDisplay(IntPtr display);

            public void Dispose()
            {
                if (!x.HasExited) x.Kill();
                x.WaitForExit();
                File.Delete("/tmp/.X" + n + "-lock");
                File.Delete("/tmp/.X11-unix/X" + n);
                Environment.SetEnvironmentVariable("DISPLAY", old);
            }
        }

        /// <summary>Runs a designer job on an STA thread in a design surface (the designer host), as Visual Studio's designer does.</summary>
        static void InDesigner(Action<IDesignerHost> job)
        {
            Exception error = null;
            Thread t = new Thread(() =>
            {
                try
                {
                    using (DesignSurface surface = new DesignSurface())
                    {
                        surface.BeginLoad(typeof(UserControl));
                        job((IDesignerHost)surface.GetService(typeof(IDesignerHost)));
                    }
                }
                catch (Exception e) { error = e; }
            });
            t.IsBackground = true;  // a hung window does not keep the runner from exiting
            t.SetApartmentState(ApartmentState.STA);
            t.Start();
            Assert.True(t.Join(120000), "designer job hung");
            if (error != null) throw new Exception("designer job failed", error);
        }

        /// <summary>Runs show, which opens the connection-string editor modally, and works the editor's controls while it is open.</summary>
        static void WithEditor(Action show, Action<ExcelConnectionStringEditor, PropertyGrid> edit)
        {
            Exception error = null;
            ExcelConnectionStringEditor editor = null;
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    editor = Application.OpenForms.OfType<ExcelConnectionStringEditor>().FirstOrDefault(f => f.Visible);
                    if (editor == null) return;
                    timer.Stop();
                    try { edit(editor, (PropertyGrid)Find(editor, c => c is PropertyGrid)); }
                    catch (Exception ex) { error = ex; editor.DialogResult = DialogResult.Abort; }
                };
                timer.Start();
                show();
            }
            if (editor != null) editor.Dispose();
            if (error != null) throw new Exception("editing failed", error);
            Assert.NotNull(editor);
        }

        static Control Find(Control c, Func<Control, bool> match)
        {
            if (match(c)) return c;
            foreach (Control child in c.Controls)
            {
                Control found = Find(child, match);
                if (found != null) return found;
            }
            return null;
        }

        static GridItem[] Rows(PropertyGrid grid)
        {
            GridItem root = grid.SelectedGridItem;
            while (root.Parent != null) root = root.Parent;
            return root.GridItems.Cast<GridItem>().SelectMany(c => c.GridItems.Cast<GridItem>()).ToArray();
        }

        /// <summary>Selects a row of the grid, types text in its value box and presses Enter.</summary>
        static void Type(PropertyGrid grid, string label, string text)
        {
            Assert.True(Rows(grid).Single(r => r.Label == label).Select());
            TextBox box = (TextBox)Find(grid, c => c is TextBox && c.Visible);
            box.Focus();
            box.Text = text;
            Message enter = Message.Create(box.Handle, 0x100 /* WM_KEYDOWN */, (IntPtr)Keys.Enter, IntPtr.Zero);
            Assert.True(box.PreProcessMessage(ref enter));
        }

        static void Press(Form form, string text)
        {
            ((Button)Find(form, c => c is Button && c.Text == text)).PerformClick();
        }

        [Fact]
        public void ConnectionDesignerAndToolboxItemEditTheConnectionStringInTheEditor()
        {
            InDesigner(host =>
            {
                // the connection designer's "ConnectionString..." verb: the editor opens on the connection's string
                ExcelConnection conn = (ExcelConnection)host.CreateComponent(typeof(ExcelConnection));
                conn.ConnectionString = "Excel File=/tmp/book.xlsx;Header=True";
                DesignerVerb verb = host.GetDesigner(conn).Verbs.Cast<DesignerVerb>().Single(v => v.Text == "ConnectionString...");
                WithEditor(verb.Invoke, (editor, grid) =>
                {
                    Assert.Equal("/tmp/book.xlsx", Rows(grid).Single(r => r.Label == "Excel File").Value);
                    // Show Required lists only the required properties, Show All all of them again
                    ToolStrip strip = (ToolStrip)Find(grid, c => c is ToolStrip);
                    strip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Show Required").PerformClick();
                    Assert.Equal(new[] { "Excel File" }, Rows(grid).Select(r => r.Label));
                    strip.Items.Cast<ToolStripItem>().Single(i => i.Text == "Show All").PerformClick();
                    Type(grid, "Header", "False");
                    Press(editor, "OK");
                });
                Assert.Equal("Excel File=/tmp/book.xlsx;Header=False", conn.ConnectionString);
                // Cancel leaves the string as it was
                WithEditor(verb.Invoke, (editor, grid) => { Type(grid, "Header", "True"); Press(editor, "Cancel"); });
                Assert.Equal("Excel File=/tmp/book.xlsx;Header=False", conn.ConnectionString);

                // the toolbox item that the connection names makes a connection with the string built in the editor
                ToolboxItemAttribute toolbox = (ToolboxItemAttribute)TypeDescriptor.GetAttributes(typeof(ExcelConnection))[typeof(ToolboxItemAttribute)];
                ToolboxItem item = (ToolboxItem)Activator.CreateInstance(toolbox.ToolboxItemType);
                IComponent[] made = null;
                WithEditor(() => made = item.CreateComponents(host, new System.Collections.Hashtable()), (editor, grid) => { Type(grid, "Excel File", "/tmp/other.xlsx"); Press(editor, "OK"); });
                Assert.Equal("Excel File=/tmp/other.xlsx;Offline=False", ((ExcelConnection)made.Single()).ConnectionString);
            });
        }

        [Fact]
        public void CommandDesignerClearsParametersWithTheTextAndDropsARemovedConnection()
        {
            InDesigner(host =>
            {
                ExcelConnection conn = (ExcelConnection)host.CreateComponent(typeof(ExcelConnection));
                conn.ConnectionString = "Excel File=/tmp/book.xlsx";
                ExcelCommand cmd = (ExcelCommand)host.CreateComponent(typeof(ExcelCommand));
                Assert.IsType<ExcelCommandDesigner>(host.GetDesigner(cmd));
                PropertyDescriptorCollection props = TypeDescriptor.GetProperties(cmd);
                props["Connection"].SetValue(cmd, conn);
                props["CommandText"].SetValue(cmd, "SELECT * FROM Sheet1 WHERE ID = @id");
                cmd.Parameters.Add(new ExcelParameter("@id", 1));
                props["CommandText"].SetValue(cmd, "SELECT * FROM Sheet1 WHERE ID = @id AND 1 = 1");
                Assert.Equal(1, cmd.Parameters.Count);
                props["CommandText"].SetValue(cmd, "");
                Assert.Equal(0, cmd.Parameters.Count);
                host.DestroyComponent(conn);
                Assert.Null(cmd.Connection);
            });
        }

        [Fact]
        public void DataAdapterDesignerRemovesTheHiddenCommandsItLets()
        {
            InDesigner(host =>
            {
                // ExcelDataAdapter names no designer, so it is given its own; the commands are hidden and
                // sited as the adapter's toolbox item makes them
                Func<string, ExcelCommand> hidden = name =>
                {
                    ExcelCommand c = new ExcelCommand { DesignTimeVisible = false };
                    host.Container.Add(c, name);
                    // Mono's TypeDescriptor keeps the attributes it read before the command designer existed
                    TypeDescriptor.Refresh(c);
                    return c;
                };
                ExcelDataAdapter adapter = (ExcelDataAdapter)host.CreateComponent(typeof(ExcelDataAdapter));
                ExcelDataAdapterDesigner designer = new ExcelDataAdapterDesigner();
                designer.Initialize(adapter);
                adapter.SelectCommand = hidden("select1");
                adapter.UpdateCommand = hidden("update1");
                TypeDescriptor.GetProperties(adapter)["SelectCommand"].SetValue(adapter, hidden("select2"));
                Assert.Null(host.Container.Components["select1"]);
                host.DestroyComponent(adapter.SelectCommand);
                Assert.Null(adapter.SelectCommand);
                designer.Dispose();
                Assert.Null(adapter.UpdateCommand);
                Assert.Null(host.Container.Components["update1"]);
            });
        }

        [Fact]
        public void ComparerMatchesConnectionsThatDifferOnlyInCaseOrUnlistedProperties()
        {
            ExcelConnectionEquivalencyComparer comparer = new ExcelConnectionEquivalencyComparer();
            Assert.True(comparer.Equals(@"Excel File=C:\Data.xlsx;Header=true;Timeout=5", @"excel file=c:\data.XLSX;HEADER=True"));
            Assert.False(comparer.Equals(@"Excel File=C:\Data.xlsx;Header=true", @"Excel File=C:\Data.xlsx;Header=false"));
            Assert.False(comparer.Equals(@"Excel File=C:\a.xlsx", @"Excel File=C:/a.xlsx"));
        }
    }
}
