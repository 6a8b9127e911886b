/*
 * Drives the site explorer control as a user would, against a test farm at a fixed local URL.
 * ExplorerFixture puts the control in a form and uses reflection to reach its private fields and
 * event handlers, so a test can raise a click, key or double-click the same way the control's own
 * wiring would. Modal runs such a call while a timer answers every modal form that opens, which
 * lets code that shows dialogs run to its end inside a test. ExplorerTests uses the fixture to
 * check refreshing, the address bar, copying, ticking, selection, click hooks and error reporting.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.SharePoint;
using Xunit;

namespace MOSSControls.Tests
{
    /// <summary>
    /// The explorer in a form, pointed at the farm; private handlers are called as the user's
    /// click, key or double-click calls them, and modal dialogs are answered by a timer.
    /// </summary>
    public class ExplorerFixture : IDisposable
    {
        /// <summary>
        /// The farm every test connects to; tests build expected web URLs by adding paths to it.
        /// </summary>
        public const string Url = "http://localhost:8088";
        public readonly Form Host = new Form();
        public readonly SPSiteExplorer Ex;
        public readonly TreeView Tv;

        /// <summary>
        /// With show false the form is left hidden, so properties that the control reads when it
        /// loads can be set first and the test then calls Host.Show itself.
        /// </summary>
        public ExplorerFixture(bool show = true)
        {
            Ex = new SPSiteExplorer { Dock = DockStyle.Fill };
            Host.Controls.Add(Ex);
            if (show) Host.Show();
            // Read after construction because the tree view is a private field of the control.
            Tv = F<TreeView>(Ex, "tvItems");
        }

        public void Dispose() { Host.Dispose(); }

        /// <summary>
        /// Walks up the base types because Type.GetField does not return private fields declared on
        /// a base class; throws MissingFieldException when no type in the chain has the name.
        /// </summary>
        public static T F<T>(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (f != null) return (T)f.GetValue(o);
            }
            throw new MissingFieldException(name);
        }

        /// <summary>
        /// Searches only the object's own type and only non-public fields, unlike F.
        /// </summary>
        public static void Set(object o, string name, object value)
        {
            o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(o, value);
        }

        /// <summary>
        /// Unwraps the TargetInvocationException that reflection wraps around a thrown exception,
        /// so tests see and assert on the handler's own exception type.
        /// </summary>
        public static object Call(object o, string name, params object[] args)
        {
            try
            {
                return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Runs action while a timer answers each modal form that opens: message boxes with
        /// answer(text) (OK by default), other forms through form(f). Returns the message texts.
        /// </summary>
        public static List<string> Modal(Action action, Func<string, DialogResult> answer = null, Action<Form> form = null)
        {
            var texts = new List<string>();
            var seen = new HashSet<Form>();
            // The message box's text is read from a private field of its nested form type, found
            // once through reflection before the timer starts.
            FieldInfo msg = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
                .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            // A Windows Forms timer ticks on the UI thread through the message loop, which a modal
            // dialog keeps pumping, so ticks still arrive while the action is blocked inside
            // ShowDialog.
            var timer = new Timer { Interval = 30 };
            timer.Tick += delegate
            {
                // Copied to a list first because answering a form can close it and change
                // Application.OpenForms while it is being enumerated.
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    // The seen set makes sure each form is answered once, even if it is still open
                    // on the next tick; forms that are not modal, such as a grid window, are left
                    // alone.
                    if (!f.Modal || !f.Visible || !seen.Add(f)) continue;
                    if (msg.DeclaringType.IsInstanceOfType(f))
                    {
                        string text = (string)msg.GetValue(f);
                        texts.Add(text);
                        // Unless answer decides otherwise, every message box gets OK.
                        f.DialogResult = answer == null ? DialogResult.OK : answer(text);
                    }
                    else if (form != null)
                        form(f);
                    else
                        f.DialogResult = DialogResult.Cancel;
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // Stopped in finally so a throwing action doesn't leave a timer answering dialogs
                // in later tests.
                timer.Stop();
                timer.Dispose();
            }
            return texts;
        }

        /// <summary>Presses OK on a DialogInputForm after edit changed its object.</summary>
        public static Action<Form> Input<T>(Action<T> edit)
        {
            return f =>
            {
                // The edit works on the dialog's SelectedObject, so its changes are what the
                // control reads back when OK is pressed.
                edit((T)((DialogInputForm)f).SelectedObject);
                F<Button>(f, "btnOK").PerformClick();
            };
        }

        /// <summary>
        /// Clicks Refresh with the URL set and asserts that no message box appeared, so a failed
        /// connection fails the calling test at once.
        /// </summary>
        public void Connect(string url = Url)
        {
            Ex.URL = url;
            Assert.Empty(Modal(() => F<Button>(Ex, "btnRefresh").PerformClick()));
        }

        public List<string> DoubleClick(TreeNode node, Func<string, DialogResult> answer = null, Action<Form> form = null)
        {
            // A left-button event with a click count of 2, passed straight to the private
            // double-click handler.
            return Modal(() => Call(Ex, "tvItems_NodeMouseDoubleClick", Tv, new TreeNodeMouseClickEventArgs(node, MouseButtons.Left, 2, 0, 0)), answer, form);
        }

        /// <summary>Double-clicks the child of parent tagged tag, expecting no message, and returns it.</summary>
        public TreeNode Open(TreeNode parent, string tag)
        {
            TreeNode node = Tag(parent, tag);
            Assert.Empty(DoubleClick(node));
            return node;
        }

        public static TreeNode Tag(TreeNode parent, object tag)
        {
            // Equals(tag, n.Tag) compares string tags by value and object tags by their own
            // Equals; First throws if no child matches.
            return parent.Nodes.Cast<TreeNode>().First(n => Equals(tag, n.Tag));
        }

        public static TreeNode Text(TreeNode parent, string prefix)
        {
            // The first child whose text starts with prefix wins, so a prefix has to be long
            // enough to tell siblings apart.
            return parent.Nodes.Cast<TreeNode>().First(n => n.Text.StartsWith(prefix));
        }

        public static List<TreeNode> Kids(TreeNode parent)
        {
            return parent.Nodes.Cast<TreeNode>().ToList();
        }
    }

    /// <summary>
    /// All UI test classes share this collection, so xUnit runs them one at a time and they never
    /// compete for open forms or the clipboard.
    /// </summary>
    [Collection("UI")]
    public class ExplorerTests : IDisposable
    {
        private const string Url = ExplorerFixture.Url;
        /// <summary>
        /// A new explorer and form for each test, shown at once and disposed with the test.
        /// </summary>
        private readonly ExplorerFixture x = new ExplorerFixture();

        public void Dispose() { x.Dispose(); }

        [Fact]
        public void Refresh_BuildsWebAtUrlAndSiteCollectionNodes()
        {
            var order = new List<string>();
            // The handlers record the event order: refreshing carries the URL before the tree is
            // built, refreshed sees the finished tree.
            x.Ex.onRefreshing += (s, e) => order.Add("refreshing " + e.SiteUrl);
            x.Ex.onRefreshed += (s, e) => order.Add("refreshed " + x.Tv.Nodes.Count);
            x.Connect();

            TreeNode web = x.Tv.Nodes[0];
            Assert.Equal(Url, ((SPWeb)web.Tag).Url);
            // The top web and a subsite get different image indexes, 15 and 16.
            Assert.Equal(15, web.ImageIndex);
            // The web's child containers in order; the null tag is the Document Libraries node,
            // which the next line finds by its text.
            Assert.Equal(new object[] { "Lists", null, "Web Event Handlers", "Web Content Types", "Web Columns", "Users", "AllUsers", "SiteUsers",
                "Groups", "SubSites", "Features", "Properties", "Alerts", "Taxonomy" }, ExplorerFixture.Kids(web).Select(n => n.Tag));
            Assert.StartsWith("Master Page Gallery [", ExplorerFixture.Text(web, "Document Libraries").Nodes[0].Text);
            // Subsites are fetched one level deep: the subsite's own SubSites node stays empty.
            TreeNode subSites = ExplorerFixture.Tag(web, "SubSites");
            TreeNode directory = subSites.Nodes.Cast<TreeNode>().Single(n => ((SPWeb)n.Tag).Url == Url + "/SiteDirectory");
            Assert.Equal(16, directory.ImageIndex);
            Assert.Empty(ExplorerFixture.Tag(directory, "SubSites").Nodes);

            TreeNode site = x.Tv.Nodes[1];
            Assert.Same(x.Ex.SharepointSite, site.Tag);
            Assert.Equal(new object[] { "Content Types", "Columns", "Site Features", "Web Application Features", "Job Definitions" },
                ExplorerFixture.Kids(site).Select(n => n.Tag));
            Assert.Equal(new[] { "refreshing " + Url, "refreshed 2" }, order);

            // The navigation dialog's choice of objects: only the web, with its lists.
            x.Ex.MOSSObjects = SPSiteExplorer.MOSSObjectsEnum.Webs | SPSiteExplorer.MOSSObjectsEnum.Lists | SPSiteExplorer.MOSSObjectsEnum.Libraries;
            x.Ex.RefreshTree(Url + "/Docs");
            Assert.Single(x.Tv.Nodes);
            Assert.Equal(Url + "/Docs", ((SPWeb)x.Tv.Nodes[0].Tag).Url);
            Assert.Equal(new object[] { "Lists", null }, ExplorerFixture.Kids(x.Tv.Nodes[0]).Select(n => n.Tag));
            Assert.Equal(Url + "/Docs", x.Ex.URL);
            // Libraries without lists: the web's plain lists are left out.
            x.Ex.MOSSObjects = SPSiteExplorer.MOSSObjectsEnum.Webs | SPSiteExplorer.MOSSObjectsEnum.Libraries;
            x.Ex.RefreshTree(Url + "/Docs");
            Assert.Equal(new[] { "Document Libraries" }, ExplorerFixture.Kids(x.Tv.Nodes[0]).Select(n => n.Text));
            Assert.DoesNotContain("Announcements", string.Join(",", x.Tv.Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text)));
        }

        [Fact] // A failing refresh
        public void Refresh_ShowsTheErrorAndEnablesTheButtonAgain()
        {
            // Forces the web services path, so the unreachable address below fails with a
            // WebException rather than an object model error.
            ExplorerFixture.Set(x.Ex, "_useWebServices", true);
            x.Ex.URL = "http://127.0.0.1:1";
            Button refresh = ExplorerFixture.F<Button>(x.Ex, "btnRefresh");
            // The error is shown in one message box, the tree stays empty and Refresh is enabled
            // again for another try.
            List<string> texts = ExplorerFixture.Modal(() => refresh.PerformClick());
            Assert.Contains("System.Net.WebException", Assert.Single(texts));
            Assert.Empty(x.Tv.Nodes);
            Assert.True(refresh.Enabled);
        }

        [Fact]
        public void EnterInUrlBox_RefreshesOtherKeysDoNot()
        {
            TextBox url = ExplorerFixture.F<TextBox>(x.Ex, "txtURL");
            url.Text = Url + "/Docs";
            // A letter key leaves the tree empty; only Return refreshes from the box's text.
            ExplorerFixture.Call(x.Ex, "txtURL_KeyUp", url, new KeyEventArgs(Keys.D));
            Assert.Empty(x.Tv.Nodes);
            Assert.Empty(ExplorerFixture.Modal(() => ExplorerFixture.Call(x.Ex, "txtURL_KeyUp", url, new KeyEventArgs(Keys.Return))));
            Assert.Equal(Url + "/Docs", ((SPWeb)x.Tv.Nodes[0].Tag).Url);
        }

        [Fact]
        public void Load_SetsHostUrlAndShowsOrHidesBars()
        {
            // Loading fills the URL box with this machine's host name.
            Assert.Equal("http://" + Dns.GetHostName(), x.Ex.URL);
            Assert.True(x.Tv.CheckBoxes);
            Assert.True(ExplorerFixture.F<Panel>(x.Ex, "panel1").Visible);
            // Built hidden so ShowAddressBar is set before the control loads; only then does
            // showing the form hide the address panel while the tool strip stays visible.
            using (var hidden = new ExplorerFixture(false))
            {
                hidden.Ex.ShowAddressBar = false;
                hidden.Host.Show();
                Assert.False(ExplorerFixture.F<Panel>(hidden.Ex, "panel1").Visible);
                Assert.True(ExplorerFixture.F<ToolStrip>(hidden.Ex, "toolStrip1").Visible);
            }
        }

        [Fact]
        public void CtrlC_CopiesSelectedNodeText()
        {
            x.Connect();
            x.Tv.SelectedNode = x.Tv.Nodes[1];
            // The key handler is given Control and C together, as the key event would carry them.
            Assert.Empty(ExplorerFixture.Modal(() => ExplorerFixture.Call(x.Ex, "tvItems_KeyDown", x.Tv, new KeyEventArgs(Keys.Control | Keys.C))));
            Assert.Equal(x.Tv.Nodes[1].Text, Clipboard.GetText());
        }

        [Fact]
        public void Ticking_KeepsOneKindOfObject()
        {
            x.Connect();
            // The control's own list of ticked nodes, kept in the order they were ticked.
            var checkedNodes = ExplorerFixture.F<List<TreeNode>>(x.Ex, "checkedNodes");
            TreeNode lists = ExplorerFixture.Tag(x.Tv.Nodes[0], "Lists");
            TreeNode first = lists.Nodes[0], second = lists.Nodes[1];
            first.Checked = true;
            second.Checked = true;
            Assert.Equal(new[] { first, second }, checkedNodes);
            // Once list nodes are ticked, ticking the web node or the Lists container is undone,
            // so ticked nodes stay of one kind.
            x.Tv.Nodes[0].Checked = true;
            lists.Checked = true;
            Assert.False(x.Tv.Nodes[0].Checked);
            Assert.False(lists.Checked);
            first.Checked = false;
            Assert.Equal(new[] { second }, checkedNodes);
            // Refreshing the tree empties the list.
            x.Connect();
            Assert.Empty(checkedNodes);
        }

        [Fact]
        public void SelectingWeb_RaisesWebSelected()
        {
            x.Connect(Url + "/Docs");
            var raised = new List<WebEventArgs>();
            x.Ex.onWebSelected += (s, e) => raised.Add(e);
            // Selecting the site collection node raises nothing; only the web node raises
            // onWebSelected, once.
            x.Tv.SelectedNode = x.Tv.Nodes[1];
            x.Tv.SelectedNode = x.Tv.Nodes[0];
            WebEventArgs args = Assert.Single(raised);
            SPWeb web = (SPWeb)x.Tv.Nodes[0].Tag;
            // SiteUrl is the URL the tree was connected with, and the web's own URL and title come
            // from the node's SPWeb.
            Assert.Equal(Url + "/Docs", args.SiteUrl);
            Assert.Equal(web.Url, args.WebUrl);
            Assert.Equal(web.Title, args.WebTitle);
            Assert.Same(x.Tv.Nodes[0], x.Ex.SelectedNode);
        }

        [Fact]
        public void NodeClick_HostHookRunsFirstAndCanTakeOver()
        {
            x.Connect();
            TreeNode list = ExplorerFixture.Tag(x.Tv.Nodes[0], "Lists").Nodes[0];
            Action<TreeNode, MouseButtons> click = (n, b) => ExplorerFixture.Call(x.Ex, "tvItems_NodeMouseClick", x.Tv, new TreeNodeMouseClickEventArgs(n, b, 1, 0, 0));
            Action<TreeNode> rightClick = n => click(n, MouseButtons.Right);
            var hostMenu = new ContextMenuStrip();
            bool takeOver = true;
            var hooked = new List<TreeNode>();
            // The host hook sees each click before the control and may set a menu and switch off
            // the control's own handler.
            x.Ex.onNodeMouseClick += (s, e) => { hooked.Add(e.EventArgs.Node); e.DisableLocalHandler = takeOver; e.ContextMenu = hostMenu; };

            // With the handler switched off the hook's menu is not applied either, so the tree
            // keeps no context menu.
            rightClick(list);
            Assert.Null(x.Tv.ContextMenuStrip);
            Assert.Equal(new[] { list }, hooked);
            takeOver = false;
            // With the control handling the click, a Users container gets the host's menu.
            rightClick(ExplorerFixture.Tag(x.Tv.Nodes[0], "Users"));
            Assert.Same(hostMenu, x.Tv.ContextMenuStrip);
            // A list node gets the control's own menu, is selected, and only Export is enabled.
            rightClick(list);
            Assert.Same(ExplorerFixture.F<ContextMenuStrip>(x.Ex, "contextMenu1"), x.Tv.ContextMenuStrip);
            Assert.Same(list, x.Tv.SelectedNode);
            Assert.True(ExplorerFixture.F<ToolStripMenuItem>(x.Ex, "btnContextMenuExport").Enabled);
            Assert.False(ExplorerFixture.F<ToolStripMenuItem>(x.Ex, "btnContextMenuImport").Enabled);
            // A left click puts the host's menu back.
            click(list, MouseButtons.Left);
            Assert.Same(hostMenu, x.Tv.ContextMenuStrip);
        }

        [Fact]
        public void DoubleClick_RaisesAfterSelectAndShowsErrors()
        {
            x.Connect();
            var clicked = new List<TreeNode>();
            // tvItemsAfterSelect is raised for the double-clicked container node.
            x.Ex.tvItemsAfterSelect += (s, e) => clicked.Add(e.Node);
            TreeNode handlers = x.Open(x.Tv.Nodes[0], "Web Event Handlers");
            Assert.Equal(new[] { handlers }, clicked);

            // A placeholder whose parent is not the object it expects.
            TreeNode stray = ExplorerFixture.Tag(x.Tv.Nodes[1], "Content Types").Nodes.Add("Event Handlers");
            stray.Tag = "Web Event Handlers";
            Assert.Contains("InvalidCastException", Assert.Single(x.DoubleClick(stray)));
            // The cursor goes back to the default after the error is shown.
            Assert.Equal(Cursors.Default, x.Ex.Cursor);
        }

        [Fact]
        public void PrincipalScanOptions_WidenTheUserAccessScan()
        {
            x.Connect();
            TreeNode user = ExplorerFixture.Text(x.Open(x.Tv.Nodes[0], "AllUsers"), "Test Two");
            // Each run selects the user, starts the access scan with the given options on the
            // input dialog, then reads and closes the grid form that stays open, returning one
            // "type object membership" string per row.
            Func<Action<HelperContainerPrincipalScan>, string[]> scan = options =>
            {
                x.Tv.SelectedNode = user;
                Assert.Empty(ExplorerFixture.Modal(() => ExplorerFixture.Call(x.Ex, "btnContextMenuUserAccess_Click", null, EventArgs.Empty), form: ExplorerFixture.Input(options)));
                // The grid form is not modal, so Modal leaves it open; disposing it here keeps
                // each run down to one GridForm.
                using (GridForm grid = Application.OpenForms.OfType<GridForm>().Single())
                    return ((DataView)grid.Grid.DataSource).Cast<DataRowView>().Select(r => r["ObjectType"] + " " + r["Object"] + " " + r["GroupMembership"]).ToArray();
            };
            string[] web = scan(p => { });
            // A plain scan covers only the root web, whose object name is empty, hence the double
            // space.
            Assert.Contains("Web  Portal Members", web);
            Assert.DoesNotContain(web, r => r.StartsWith("Web Docs") || r.StartsWith("Item"));
            // Allowing subsites adds the Docs web and its lists; items appear only when folder and
            // item scans are allowed as well.
            string[] subsites = scan(p => p.AllowSubsiteScan = true);
            Assert.Contains("Web Docs Portal Members", subsites);
            Assert.Contains("List Announcements ", subsites);
            Assert.DoesNotContain(subsites, r => r.StartsWith("Item"));
            string[] items = scan(p => { p.AllowSubsiteScan = true; p.AllowFolderScan = true; p.AllowItemScan = true; });
            Assert.Contains("Item Older ", items);
        }
    }
}
