/*
 * Opens MainForm, clicks its two tool-strip buttons and checks that they open Form1 and
 * ListsWebService as owned, visible windows. It then drives the hosted SPSiteExplorer's context
 * menu over a farm loaded from farm.xml. Status changes raised by the explorer are observed
 * through the main window's status label. Cancelling answers each modal dialog that a click opens
 * by recording its title and returning Cancel, using a WinForms timer that ticks inside the
 * dialog's own message loop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.SharePoint;
using MOSSControls;
using Xunit;

namespace MOSSTools.Tests
{
    /// <summary>The main window hosts the explorer and does the host's part for its events.</summary>
    [Collection("Farm")]
    public class MainFormTests
    {
        const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

        static T Get<T>(object o, string name) { return (T)o.GetType().GetField(name, Any).GetValue(o); }

        /// <summary>Runs action; each modal form that opens is recorded by its title and cancelled.</summary>
        static List<string> Cancelling(Action action)
        {
            var shown = new List<string>();
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // The snapshot and the DialogResult None filter keep a dialog that is closing from
                // being recorded twice. The title is recorded, not message text, so any modal form
                // qualifies.
                foreach (Form f in Application.OpenForms.Cast<Form>().Where(x => x.Modal && x.Visible && x.DialogResult == DialogResult.None).ToArray())
                {
                    shown.Add(f.Text);
                    // Cancel dismisses the dialog without accepting it, so the export that asked
                    // for a file does not go ahead.
                    f.DialogResult = DialogResult.Cancel;
                }
            };
            timer.Start();
            try { action(); }
            finally { timer.Stop(); timer.Dispose(); }
            return shown;
        }

        [Fact]
        public void MainWindow_OpensToolFormsHostsTheExplorerShowsStatusAndResults()
        {
            // This class has no constructor, so the farm is loaded here before the window reads
            // it.
            SharePointStandIn.Farm.Load(Path.Combine(Path.GetDirectoryName(new Uri(typeof(SPSite).Assembly.CodeBase).LocalPath), "farm.xml"));
            using (var main = new MainForm())
            {
                main.Show();
                Get<ToolStripButton>(main, "btnForm1").PerformClick();
                Get<ToolStripButton>(main, "btnListsWebService").PerformClick();
                // OwnedForms lists the windows in the order the buttons were clicked.
                Assert.Equal(new[] { typeof(Form1), typeof(ListsWebService) }, main.OwnedForms.Select(f => f.GetType()));
                // Disposing the tool forms removes them from OpenForms, so the single "XML" window
                // can be found later.
                Assert.All(main.OwnedForms, f => { Assert.True(f.Visible); f.Dispose(); });
                var explorer = Get<SPSiteExplorer>(main, "spSiteExplorer1");
                var status = Get<ToolStripStatusLabel>(main, "lblStatus");
                explorer.URL = "http://localhost:8088";
                // The tree is built from URL, so URL must be set before the refresh.
                explorer.RefreshTree();
                var seen = new List<string>();
                // This handler is added after the window's own, so each recorded text is the label
                // as the host has just set it.
                explorer.onStatusChanged += (s, e) => seen.Add(status.Text);

                // A previewed list opens in an XML window; an exported one asks where to save it.
                TreeView tv = Get<TreeView>(explorer, "tvItems");
                // The "Lists" node is matched by its Tag, not its text, among the children of the
                // first root node.
                TreeNode lists = tv.Nodes[0].Nodes.Cast<TreeNode>().First(n => "Lists".Equals(n.Tag));
                tv.SelectedNode = lists.Nodes.Cast<TreeNode>().First(n => n.Tag is SPList);
                Get<ToolStripMenuItem>(explorer, "btnContextMenuPreviewExport").PerformClick();
                // Single also fails if a second form titled "XML" is open. Using disposes the
                // preview window after the check.
                using (Form xml = Application.OpenForms.Cast<Form>().Single(f => f.Text == "XML"))
                    Assert.Contains("<List ", xml.Controls[0].Text);
                // The preview raises exactly two status changes, "Exporting ..." and then "Idle".
                Assert.Equal(new[] { "Exporting ...", "Idle" }, seen);
                // The export opens exactly one modal dialog, "Save As". It is cancelled, so no
                // file is written.
                Assert.Equal(new[] { "Save As" }, Cancelling(() => Get<ToolStripMenuItem>(explorer, "btnContextMenuExport").PerformClick()));
            }
        }
    }
}
