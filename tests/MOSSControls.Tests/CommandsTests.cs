/*
 * Drives an SPSiteExplorer control through its context menu the way a user would, against a fresh
 * copy of a farm file for each test, and then checks the farm's state. The base class loads the
 * copied farm, hosts the explorer in a shown form, and reaches private handlers and menu items by
 * reflection. Click raises the node's right-click handler, then performs the menu item inside Run,
 * whose timer answers each modal dialog that opens with the next queued answer. A dialog with no
 * answer left is cancelled and recorded, so a test fails if more or fewer dialogs open than it
 * lists. CommandsTests uses these helpers to cover import, export, remove, CAML queries and batch
 * item commands.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Microsoft.SharePoint;
using Xunit;

// The explorer tests share the farm and Application.OpenForms, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MOSSControls.Tests
{
    /// <summary>
    /// The explorer on a copy of the farm, driven as the user drives it: right-click a node, click
    /// a context-menu item, answer the dialogs that open (a Timer finds them in OpenForms).
    /// </summary>
    public abstract class ExplorerTestBase : IDisposable
    {
        /// <summary>
        /// Lets reflection find private instance members as well as public ones, for the explorer's
        /// handlers and fields and for message box internals.
        /// </summary>
        protected const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;
        protected readonly Form host = new Form();
        protected readonly SPSiteExplorer ex = new SPSiteExplorer();
        protected readonly TreeView tv;
        /// <summary>
        /// Texts of the message boxes answered through Box, in the order they were answered; tests
        /// assert on this list by index, so each extra box shifts later indexes.
        /// </summary>
        protected readonly List<string> boxes = new List<string>();

        /// <summary>
        /// The file in the test output directory; each test loads a copy of it, and Dispose loads
        /// it again.
        /// </summary>
        static readonly string farm = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "farm.xml");

        protected ExplorerTestBase()
        {
            // Each test gets a new temporary path, so the farm it loads is a separate file from
            // the one at the output path.
            string copy = Path.GetTempFileName();
            File.Copy(farm, copy, true);
            SharePointStandIn.Farm.Load(copy);
            ex.Dock = DockStyle.Fill;
            host.Controls.Add(ex);
            host.Show();
            ex.RefreshTree("http://localhost:8088");
            // tvItems is private, so it is read by reflection after RefreshTree has filled it.
            // Tests treat Nodes[0] as the root web and Nodes[1] as the site collection node.
            tv = (TreeView)Field("tvItems");
        }

        public void Dispose()
        {
            host.Close();
            host.Dispose();
            // Points the farm back at the file in the output directory, so nothing keeps using
            // this test's copy after the test ends.
            SharePointStandIn.Farm.Load(farm);
        }

        /// <summary>
        /// GetField returns null for an unknown name, so a misspelt field name ends in a
        /// NullReferenceException here rather than a clear message.
        /// </summary>
        protected object Field(string name) { return typeof(SPSiteExplorer).GetField(name, Any).GetValue(ex); }

        /// <summary>
        /// Exceptions thrown by the invoked handler come back wrapped in a
        /// TargetInvocationException.
        /// </summary>
        protected void Call(string method, params object[] args) { typeof(SPSiteExplorer).GetMethod(method, Any).Invoke(ex, args); }

        protected IEnumerable<TreeNode> All(TreeNodeCollection nodes)
        {
            // Flattens the tree depth first, each node before its children. Only nodes already
            // loaded are seen, so a container must be expanded before its descendants can be
            // found.
            return nodes.Cast<TreeNode>().SelectMany(n => new[] { n }.Concat(All(n.Nodes)));
        }

        /// <summary>
        /// tag.Equals(n.Tag) matches only nodes whose Tag is an equal string; First throws if no
        /// child matches.
        /// </summary>
        protected TreeNode Child(TreeNode node, string tag) { return node.Nodes.Cast<TreeNode>().First(n => tag.Equals(n.Tag)); }

        /// <summary>
        /// Returns the first list node in tree order among the nodes loaded so far.
        /// </summary>
        protected TreeNode ListNode(Func<SPList, bool> match) { return All(tv.Nodes).First(n => n.Tag is SPList && match((SPList)n.Tag)); }

        /// <summary>A visible generic list with at least three items.</summary>
        protected TreeNode GenericList() { return ListNode(l => l.BaseType == SPBaseType.GenericList && !l.Hidden && l.ItemCount >= 3); }

        /// <summary>
        /// Keeps the order in which list.Items yields the items; BatchDelete compares against
        /// ids.Skip(n), so it relies on that order staying stable.
        /// </summary>
        protected static List<int> Ids(SPList list) { return list.Items.Cast<SPListItem>().Select(i => i.ID).ToList(); }

        /// <summary>From the root web (or, after "site:", the site collection node) double-clicks down
        /// the nodes whose text contains each part of the path, and returns the last.</summary>
        protected TreeNode Open(params string[] path)
        {
            // Only the first part is checked for "site:"; the Where below drops every "site:" part
            // from the path.
            TreeNode node = path[0] == "site:" ? tv.Nodes[1] : tv.Nodes[0];
            foreach (string text in path.Where(t => t != "site:"))
            {
                node = node.Nodes.Cast<TreeNode>().First(n => n.Text.Contains(text));
                // A node is expanded only when it has no children yet, so nodes already loaded
                // stay as they are. For example, Open("SubSites", "Docs", "Lists",
                // "Announcements") goes from the root web to the first child whose text contains
                // "SubSites", expands it, and so on down to the list.
                if (node.Nodes.Count == 0)
                    Expand(node);
            }
            return node;
        }

        /// <summary>Double-click: expands the node's children.</summary>
        protected void Expand(TreeNode node) { Call("tvItems_NodeMouseDoubleClick", tv, new TreeNodeMouseClickEventArgs(node, MouseButtons.Right, 2, 0, 0)); }

        /// <summary>Right-clicks node, clicks the menu item (which must be enabled), answers the dialogs in order.</summary>
        protected void Click(TreeNode node, string item, params Action<Form>[] answers)
        {
            // The click goes through the explorer's own mouse handler with the right button, so
            // the explorer sets up its context menu for this node before the item is read.
            Call("tvItems_NodeMouseClick", tv, new TreeNodeMouseClickEventArgs(node, MouseButtons.Right, 1, 0, 0));
            ToolStripItem menuItem = (ToolStripItem)Field(item);
            // ToolStripItem.PerformClick does nothing on a disabled item, so without this check a
            // disabled command would fail later, on an unrelated assertion.
            Assert.True(menuItem.Enabled, item + " is disabled on " + node.Text);
            Run(() => menuItem.PerformClick(), answers);
        }

        protected void Run(Action action, params Action<Form>[] answers)
        {
            // Answers are used in the order the dialogs appear. seen makes sure a dialog that
            // stays open across several ticks is answered only once.
            var queue = new Queue<Action<Form>>(answers);
            var seen = new List<Form>();
            var unexpected = new List<string>();
            // A Windows Forms timer ticks on the UI thread through the message loop, so it fires
            // while the action is blocked inside a modal dialog's own loop.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    // Forms that are not modal are skipped, so a dialog the explorer opens with
                    // Show stays open for the test to work with after Click returns.
                    if (!f.Modal || !f.Visible || seen.Contains(f))
                        continue;
                    seen.Add(f);
                    // When the queue is empty, the dialog is cancelled and its caption and text
                    // are kept, so the test fails with the unexpected dialog named.
                    Action<Form> answer = queue.Count > 0 ? queue.Dequeue() : g => { unexpected.Add(g.Text + " " + Text(g)); g.DialogResult = DialogResult.Cancel; };
                    // BeginInvoke queues the answer on the dialog's thread instead of running it
                    // inside the tick, so setting DialogResult closes the dialog from its own
                    // message loop.
                    f.BeginInvoke(new Action(() => answer(f)));
                }
            };
            timer.Start();
            try
            {
                // The action returns only after every modal dialog it opened has been answered and
                // closed.
                action();
            }
            finally
            {
                // Disposing stops the timer, so dialogs the test opens itself afterwards are not
                // answered by this run.
                timer.Dispose();
            }
            // Both checks are needed: the first fails when a dialog opened that had no answer; the
            // second fails when an answer was given and no dialog came. For example, Click(node,
            // item, Box()) with no message box leaves one answer in the queue.
            Assert.Empty(unexpected);
            Assert.Empty(queue);
        }

        /// <summary>
        /// Reads the text of a message box from its private msgbox_text field. For a form without
        /// that field the ?. gives null.
        /// </summary>
        protected static string Text(Form box) { return (string)box.GetType().GetField("msgbox_text", Any)?.GetValue(box); }

        /// <summary>Answers a message box: records its text, presses result.</summary>
        protected Action<Form> Box(DialogResult result = DialogResult.OK)
        {
            // Records the box text before closing it, so assertions can check the message as well
            // as the button pressed.
            return f => { boxes.Add(Text(f)); f.DialogResult = result; };
        }

        /// <summary>Fills the input dialog's object and presses OK.</summary>
        protected static Action<Form> Input<T>(Action<T> fill)
        {
            // The input dialog exposes the object it edits as SelectedObject; fill sets its
            // properties, and OK accepts them.
            return f => { fill((T)((DialogInputForm)f).SelectedObject); f.DialogResult = DialogResult.OK; };
        }

        /// <summary>
        /// Searches nested controls and returns the first match; it throws if there is no control
        /// by that name.
        /// </summary>
        protected static T Find<T>(Form f, string name) where T : Control { return (T)f.Controls.Find(name, true)[0]; }

        /// <summary>Answers a file dialog with path.</summary>
        protected static Action<Form> OpenFile(string path)
        {
            return f =>
            {
                // Puts the path into every editable drop-down combo box of the file dialog, then
                // presses the button whose text reads "Open" once the mnemonic & is removed.
                foreach (ComboBox c in Controls(f).OfType<ComboBox>().Where(c => c.DropDownStyle == ComboBoxStyle.DropDown))
                    c.Text = path;
                Controls(f).OfType<Button>().First(b => b.Text.Replace("&", "") == "Open").PerformClick();
            };
        }

        /// <summary>
        /// Flattens a control tree, each control before the controls it holds.
        /// </summary>
        static IEnumerable<Control> Controls(Control c) { return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Controls(x))); }

        protected static string TempXml(string xml)
        {
            // The "N" format gives 32 hex digits with no dashes, so each call writes to a new
            // file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(path, xml);
            return path;
        }
    }

    [Collection("UI")]
    public class CommandsTests : ExplorerTestBase
    {
        /// <summary>
        /// Namespace of the Elements documents that the import tests build by hand.
        /// </summary>
        const string Ns = "http://schemas.microsoft.com/sharepoint/";

        /// <summary>
        /// The tag of the first top-level node, the root web whose fields, lists and content types
        /// the tests check.
        /// </summary>
        SPWeb RootWeb { get { return (SPWeb)tv.Nodes[0].Tag; } }

        TreeNode Group(string container, string tag)
        {
            TreeNode node = Child(tv.Nodes[0], container);
            Expand(node);
            // Takes the first group node with more than one child, so callers can tick or use two
            // entries, as ExportTickedNodes_OrAsksForSelection does with Nodes[0] and Nodes[1].
            return node.Nodes.Cast<TreeNode>().First(n => tag.Equals(n.Tag) && n.Nodes.Count > 1);
        }

        XmlDocument ExportDoc(TreeNode node, string item = "btnContextMenuExport")
        {
            XmlDocument doc = null;
            // One handler serves both export and preview, because each raises a different event;
            // whichever fires last sets doc.
            EventHandler<ImportExportEventArgs> h = (s, e) => doc = e.Doc;
            ex.onExported += h;
            ex.onPreviewExported += h;
            Click(node, item);
            // The handlers are removed, so later commands in the same test do not overwrite the
            // document that was returned.
            ex.onExported -= h;
            ex.onPreviewExported -= h;
            return doc;
        }

        [Fact] // A column file imports on a "Columns Group" node; preview only checks
        public void ImportColumnOnGroup_PreviewChecksOnly()
        {
            string path = TempXml("<Elements xmlns=\"" + Ns + "\"><Field ID=\"{" + Guid.NewGuid() + "}\" Name=\"ImportedCol\" StaticName=\"ImportedCol\" DisplayName=\"Imported Col\" Type=\"Text\" Group=\"Imported\" /></Elements>");
            TreeNode group = Group("Web Columns", "Columns Group");
            // A preview with a new column shows no box and adds nothing; Click would fail if a box
            // opened, because only the file dialog is answered.
            Click(group, "btnContextMenuPreviewImport", OpenFile(path));
            Assert.False(RootWeb.Fields.ContainsField("ImportedCol"));
            Click(Group("Web Columns", "Columns Group"), "btnContextMenuImport", OpenFile(path));
            Assert.True(RootWeb.Fields.ContainsField("ImportedCol"));
            // After the real import, the same preview reports the duplicate in one message box.
            Click(Group("Web Columns", "Columns Group"), "btnContextMenuPreviewImport", OpenFile(path), Box());
            Assert.StartsWith("Field already exists:", boxes.Single());
        }

        [Fact] // An imported lookup column points at the list picked in the lookup dialog
        public void ImportLookupColumn_PicksTargetList()
        {
            // The List attribute holds an empty GUID, so the import cannot resolve a target list
            // and asks for one in the lookup dialog.
            string path = TempXml("<Elements xmlns=\"" + Ns + "\"><Field ID=\"{" + Guid.NewGuid() + "}\" Name=\"ImportedLookup\" StaticName=\"ImportedLookup\" DisplayName=\"Imported Lookup\" Type=\"Lookup\" List=\"{" + Guid.Empty + "}\" WebId=\"\" ShowField=\"Title\" Group=\"Imported\" /></Elements>");
            string caption = null;
            // The answer after the file dialog handles the lookup dialog: it picks the Tasks list
            // and presses OK.
            Click(Group("Web Columns", "Columns Group"), "btnContextMenuImport", OpenFile(path), f =>
            {
                caption = f.Text;
                ListBox lists = Find<ListBox>(f, "lstLists");
                lists.SelectedItem = lists.Items.Cast<SPList>().First(l => l.Title == "Tasks");
                Find<Button>(f, "btnOK").PerformClick();
            });
            // The caption ends with the column's display name and, in brackets, its internal name.
            Assert.EndsWith(" - Imported Lookup [ImportedLookup]", caption);
            string list = System.Xml.Linq.XElement.Parse(RootWeb.Fields.GetField("ImportedLookup").SchemaXml).Attribute("List").Value;
            Assert.Equal(RootWeb.Lists["Tasks"].ID, new Guid(list));
        }

        [Fact] // An exported content type, saved by the host, imports again on a "CTs Group" node
        public void ContentTypeExportSaveImportOnGroup()
        {
            Expand(Child(tv.Nodes[0], "Web Content Types"));
            TreeNode ctNode = All(tv.Nodes[0].Nodes).First(n => n.Tag is SPContentType && ((SPContentType)n.Tag).Name == "Project Item");
            XmlDocument doc = ExportDoc(ctNode);
            // The first child of the exported Elements is the content type; it is renamed so the
            // import adds a second type instead of meeting the existing one.
            XmlElement ct = (XmlElement)doc.DocumentElement.ChildNodes[0];
            ct.SetAttribute("Name", "Copied Type");
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            // The host's save routine writes the file that the import then reads.
            ex.SaveExportFile(path, doc);
            Click(Group("Web Content Types", "CTs Group"), "btnContextMenuImport", OpenFile(path));
            Assert.Contains(RootWeb.ContentTypes.Cast<SPContentType>(), c => c.Name == "Copied Type");
        }

        [Fact] // An exported column and an exported list import again (list template mapped by GetListTemplate), the list into another web
        public void ColumnAndListRoundTrip()
        {
            TreeNode fieldNode = Group("Web Columns", "Columns Group").Nodes[0];
            XmlDocument doc = ExportDoc(fieldNode);
            XmlElement field = (XmlElement)doc.DocumentElement.ChildNodes[0];
            // A new ID and new names are set so the exported column is not treated as one the web
            // already has.
            field.SetAttribute("ID", "{" + Guid.NewGuid() + "}");
            field.SetAttribute("Name", "C3Col");
            field.SetAttribute("StaticName", "C3Col");
            Click(Group("Web Columns", "Columns Group"), "btnContextMenuImport", OpenFile(TempXml(doc.OuterXml)));
            Assert.True(RootWeb.Fields.ContainsField("C3Col"));

            TreeNode listNode = Open("SubSites", "Docs", "Lists", "Announcements");
            doc = ExportDoc(listNode);
            // Importing into the same web that holds the list reports it as existing in one box.
            Click(listNode.Parent, "btnContextMenuImport", OpenFile(TempXml(doc.OuterXml)), Box());
            Assert.StartsWith("List already exists:", boxes.Single());
            // The root web's "Lists" node imports the list into another web, where the template
            // and URL below must match the source.
            Click(Child(tv.Nodes[0], "Lists"), "btnContextMenuImport", OpenFile(TempXml(doc.OuterXml)));
            Assert.Equal(((SPList)listNode.Tag).BaseTemplate, RootWeb.Lists["Announcements"].BaseTemplate);
            Assert.Equal("/Lists/Announcements", RootWeb.Lists["Announcements"].RootFolder.ServerRelativeUrl);
        }

        [Fact] // "Lists" cannot be exported
        public void ExportOnLists_InvalidNodeType()
        {
            // Export on a container node shows the type error instead of producing a document.
            Click(Child(tv.Nodes[0], "Lists"), "btnContextMenuExport", Box());
            Assert.Equal("Invalid selected node type 'Lists'.", boxes.Single());
        }

        [Fact] // Ticked nodes export into one Elements; with nothing selected the user is told
        public void ExportTickedNodes_OrAsksForSelection()
        {
            TreeNode group = Group("Web Columns", "Columns Group");
            // Ticked nodes are exported together whichever node is clicked, so the document holds
            // two Field elements.
            group.Nodes[0].Checked = true;
            group.Nodes[1].Checked = true;
            XmlDocument doc = ExportDoc(group.Nodes[0]);
            Assert.Equal(new[] { "Field", "Field" }, doc.DocumentElement.ChildNodes.Cast<XmlNode>().Select(n => n.LocalName));
            // Unticked again, so the direct Export(group) call below is not mixed with the ticked
            // set.
            group.Nodes[0].Checked = group.Nodes[1].Checked = false;
            // A group node exports its own columns, whichever node is selected.
            Assert.Equal(group.Nodes.Count, ex.Export(group).DocumentElement.ChildNodes.Count);
            tv.SelectedNode = null;
            // With no selected node, Export only shows a message box.
            Run(() => ex.Export(), Box());
            Assert.Equal("Please select a node in tree view.", boxes.Single());
        }

        [Fact] // Preview export of a list item
        public void PreviewExportItem()
        {
            // GenericList guarantees at least three items, so Nodes[0] exists after the expand.
            TreeNode items = Child(GenericList(), "Items");
            Expand(items);
            SPListItem item = (SPListItem)items.Nodes[0].Tag;
            XmlDocument doc = ExportDoc(items.Nodes[0], "btnContextMenuPreviewExport");
            Assert.Equal("ListItem", doc.DocumentElement.ChildNodes[0].LocalName);
            Assert.Contains(item.Title, doc.OuterXml);
        }

        [Fact] // Remove asks first; "No" keeps the list, "Yes" deletes it, a folder with what it holds
        public void Remove_AsksFirstThenDeletesListOrFolder()
        {
            TreeNode node = GenericList();
            SPList list = (SPList)node.Tag;
            SPWeb web = list.ParentWeb;
            // "No" leaves the list in place; the prompt's text is recorded in boxes[0].
            Click(node, "btnContextMenuRemove", Box(DialogResult.No));
            Assert.Contains(web.Lists.Cast<SPList>(), l => l.ID == list.ID);
            Click(node, "btnContextMenuRemove", Box(DialogResult.Yes));
            Assert.DoesNotContain(web.Lists.Cast<SPList>(), l => l.ID == list.ID);
            Assert.StartsWith("Do you want to delete " + node.Text, boxes[0]);

            // A folder goes with what it holds, and the tree is built again.
            TreeNode folder = Open("SubSites", "Docs", "Document Libraries", "Documents", "Folders [RootFolder]", "Archive");
            SPFolder root = (SPFolder)folder.Parent.Tag;
            Click(folder, "btnContextMenuRemove", Box(DialogResult.Yes));
            // Three boxes in all: the No prompt, the Yes prompt, and the folder prompt.
            Assert.Equal(3, boxes.Count);
            Assert.DoesNotContain("Archive", root.SubFolders.Cast<SPFolder>().Select(f => f.Name));
            // A node that has been removed from its tree has a null TreeView, which shows the tree
            // was built again.
            Assert.Null(folder.TreeView);
        }

        [Fact] // Remove on an "Items" node (API only) deletes every item under it
        public void RemoveItemsNode()
        {
            TreeNode items = Child(GenericList(), "Items");
            Expand(items);
            SPList list = (SPList)items.Parent.Tag;
            ExecutionData data = null;
            // Remove is called directly because this case is reached only through the API; the
            // selected node is set first, and the out data is not checked.
            Run(() => { tv.SelectedNode = items; ex.Remove(items, false, out data); }, Box(DialogResult.Yes));
            Assert.Empty(Ids(list));
        }

        [Fact]
        public void DeleteAllItems()
        {
            SPList list = (SPList)GenericList().Tag;
            // GenericList is called again each time, so the node is looked up in the tree as it
            // stands.
            Click(GenericList(), "btnContextMenuDeleteAllItems", Box(DialogResult.No));
            Assert.NotEmpty(Ids(list));
            Click(GenericList(), "btnContextMenuDeleteAllItems", Box(DialogResult.Yes));
            Assert.Empty(Ids(list));
        }

        [Fact] // An item by id is previewed; a missing id shows the error and raises a null document
        public void GetItemById()
        {
            TreeNode node = GenericList();
            // Items[1] relies on the list having at least three items.
            SPListItem item = ((SPList)node.Tag).Items[1];
            XmlDocument doc = null;
            ex.onPreviewExported += (s, e) => doc = e.Doc;
            Click(node, "btnContextMenuGetById", Input<HelperContainerBase>(h => h.Id = item.ID));
            Assert.Contains(item.Title, doc.OuterXml);
            // An ID of 99999 is taken to be missing; the command then raises the preview event
            // with a null document and shows one box.
            Click(node, "btnContextMenuGetById", Input<HelperContainerBase>(h => h.Id = 99999), Box());
            Assert.Null(doc);
            Assert.Single(boxes);
        }

        [Fact] // On a list the CAML dialog runs the query itself and lists the rows
        public void CamlOnList_ShowsRows()
        {
            TreeNode node = GenericList();
            SPListItem item = ((SPList)node.Tag).Items[0];
            // No answers are given: the CAML dialog stays open after Click returns, so it is not
            // shown modally, and the test drives it directly.
            Click(node, "btnContextMenuExecuteCAMLQuery");
            Form f = Application.OpenForms.OfType<DialogCAMLQueryForm>().Single();
            Find<TextBox>(f, "txtQuery").Text = "<Where><Eq><FieldRef Name='ID'/><Value Type='Counter'>" + item.ID + "</Value></Eq></Where>";
            Find<Button>(f, "btnOK").PerformClick();
            DataGridView grid = Find<DataGridView>(f, "grdResults");
            // The grid's placeholder row for new entries is not counted.
            Assert.Equal(1, grid.Rows.Cast<DataGridViewRow>().Count(r => !r.IsNewRow));
            Assert.Equal(item.Title, grid.Rows[0].Cells["Title"].Value);
            f.Close();
        }

        [Fact] // On "Items" the query's result replaces the item nodes; a bad query leaves them
        public void CamlOnItems_ReplacesNodes()
        {
            TreeNode items = Child(GenericList(), "Items");
            Expand(items);
            int before = items.Nodes.Count;
            SPListItem item = (SPListItem)items.Nodes[0].Tag;
            // "<Where>" is not a complete query; the error box is answered and the item nodes are
            // left unchanged.
            Click(items, "btnContextMenuExecuteCAMLQuery", f => { Find<TextBox>(f, "txtQuery").Text = "<Where>"; f.DialogResult = DialogResult.OK; }, Box());
            Assert.Equal(before, items.Nodes.Count);
            Click(items, "btnContextMenuExecuteCAMLQuery", f =>
            {
                Find<TextBox>(f, "txtQuery").Text = "<Where><Eq><FieldRef Name='ID'/><Value Type='Counter'>" + item.ID + "</Value></Eq></Where>";
                f.DialogResult = DialogResult.OK;
            });
            // Distinct shows that every remaining node refers to the queried item.
            Assert.Equal(new[] { item.ID }, items.Nodes.Cast<TreeNode>().Select(n => ((SPListItem)n.Tag).ID).Distinct());
        }

        [Fact] // On a web the query runs over its lists (SPSiteDataQuery) with the web's columns offered
        public void CamlOnWeb_SiteData()
        {
            SPList list = (SPList)GenericList().Tag;
            SPListItem item = list.Items[0];
            Expand(Child(tv.Nodes[0], "Web Columns"));
            Click(tv.Nodes[0], "btnContextMenuExecuteCAMLQuery");
            Form f = Application.OpenForms.OfType<DialogCAMLQueryForm>().Single();
            ListBox fields = Find<ListBox>(f, "lstFields");
            // Selects the Title field and raises the private double-click handler, which writes a
            // FieldRef marked Nullable into the view fields.
            fields.SelectedIndex = fields.Items.Cast<object>().ToList().FindIndex(o => o.ToString().EndsWith("[Title]"));
            f.GetType().GetMethod("lstFields_DoubleClick", Any).Invoke(f, new object[] { fields, EventArgs.Empty });
            Assert.Equal("<FieldRef Name='Title' Nullable='TRUE'/>", Find<TextBox>(f, "txtViewFields").Text);
            Find<TextBox>(f, "txtQuery").Text = "<Where><Eq><FieldRef Name='Title'/><Value Type='Text'>" + item.Title + "</Value></Eq></Where>";
            // Recursive makes the site data query include lists in webs below the root.
            Find<CheckBox>(f, "chkRecursive").Checked = true;
            Find<Button>(f, "btnOK").PerformClick();
            DataGridView grid = Find<DataGridView>(f, "grdResults");
            Assert.Contains(grid.Rows.Cast<DataGridViewRow>(), r => !r.IsNewRow && item.Title.Equals(r.Cells["Title"].Value));
            f.Close();
        }

        [Fact] // Edit one item's value
        public void EditItemById()
        {
            TreeNode node = GenericList();
            SPListItem item = ((SPList)node.Tag).Items[0];
            // Three dialogs in order: the ID input, the field editor, then the result box.
            Click(node, "btnContextMenuEditItemById", Input<HelperContainerBase>(h => h.Id = item.ID), f =>
            {
                DataGridView grid = Find<DataGridView>(f, "grdFields");
                grid.Rows.Cast<DataGridViewRow>().Single(r => "Title".Equals(r.Tag)).Cells[1].Value = "Edited";
                Find<Button>(f, "btnOK").PerformClick();
            }, Box());
            Assert.Equal("Edited", ((SPList)node.Tag).GetItemById(item.ID).Title);
            Assert.StartsWith("Items saved [1 of 1]", boxes.Single());
        }

        [Fact] // Delete by id without a prompt; a missing id shows the error
        public void DeleteItemById()
        {
            TreeNode node = GenericList();
            SPList list = (SPList)node.Tag;
            int id = Ids(list)[0];
            Click(node, "btnContextMenuDeleteById", Input<HelperContainerBase>(h => h.Id = id), Box());
            Assert.Equal("Deleted", boxes.Single());
            Assert.DoesNotContain(id, Ids(list));
            Click(node, "btnContextMenuDeleteById", Input<HelperContainerBase>(h => h.Id = id), Box());
            // The second delete of the same ID finds no item, so the message recorded in boxes[1]
            // differs from "Deleted".
            Assert.NotEqual("Deleted", boxes[1]);
        }

        [Fact] // Create several items with the entered values
        public void BatchCreate()
        {
            TreeNode node = GenericList();
            SPList list = (SPList)node.Tag;
            int before = Ids(list).Count;
            Click(node, "btnContextMenuBatchCreate", f =>
            {
                // With three items to create, the Title set in the grid applies to each of them.
                Find<NumericUpDown>(f, "numCount").Value = 3;
                Find<DataGridView>(f, "grdFields").Rows.Cast<DataGridViewRow>().Single(r => "Title".Equals(r.Tag)).Cells[1].Value = "Created";
                Find<Button>(f, "btnOK").PerformClick();
            }, Box());
            Assert.Equal(before + 3, Ids(list).Count);
            Assert.Equal(3, list.Items.Cast<SPListItem>().Count(i => i.Title == "Created"));
        }

        /// <summary>
        /// Answers an item editor by setting Title in the row tagged "Title" and pressing OK.
        /// </summary>
        static Action<Form> SetTitle(string title)
        {
            return f =>
            {
                Find<DataGridView>(f, "grdFields").Rows.Cast<DataGridViewRow>().Single(r => "Title".Equals(r.Tag)).Cells[1].Value = title;
                Find<Button>(f, "btnOK").PerformClick();
            };
        }

        [Fact] // Update by ids (comma or new line), by a single id, and by CAML
        public void BatchUpdate()
        {
            TreeNode node = GenericList();
            SPList list = (SPList)node.Tag;
            List<int> ids = Ids(list);
            // Yes chooses the ID search; then come the IDs input, the editor and the result box.
            // Each Click records two boxes, so after three calls boxes[5] is the third call's
            // result.
            Click(node, "btnContextMenuBatchUpdate", Box(DialogResult.Yes), Input<HelperContainerItemsSearch>(h => h.Ids = ids[0] + "," + ids[1]), SetTitle("Updated a"), Box());
            Assert.Equal(new[] { ids[0], ids[1] }, list.Items.Cast<SPListItem>().Where(i => i.Title == "Updated a").Select(i => i.ID));
            Click(node, "btnContextMenuBatchUpdate", Box(DialogResult.Yes), Input<HelperContainerItemsSearch>(h => h.Ids = ids[2].ToString()), SetTitle("Updated a"), Box());
            Assert.Equal(3, list.Items.Cast<SPListItem>().Count(i => i.Title == "Updated a"));
            // No leads to the CAML form instead; its query selects the three items titled "Updated
            // a".
            Click(node, "btnContextMenuBatchUpdate", Box(DialogResult.No), f =>
            {
                Find<TextBox>(f, "txtQuery").Text = "<Where><Eq><FieldRef Name='Title'/><Value Type='Text'>Updated a</Value></Eq></Where>";
                SetTitle("Updated b")(f);
            }, Box());
            Assert.Equal(3, list.Items.Cast<SPListItem>().Count(i => i.Title == "Updated b"));
            Assert.StartsWith("Items saved [3 of 3]", boxes[5]);
        }

        [Fact] // Delete by a single id, by new-line ids, and by a CAML query
        public void BatchDelete()
        {
            TreeNode node = GenericList();
            SPList list = (SPList)node.Tag;
            List<int> ids = Ids(list);
            // IDs are given first as a single value, then followed by a new line; both must delete
            // exactly that item.
            Click(node, "btnContextMenuBatchDelete", Box(DialogResult.Yes), Input<HelperContainerItemsSearch>(h => h.Ids = ids[0].ToString()));
            Assert.Equal(ids.Skip(1), Ids(list));
            Click(node, "btnContextMenuBatchDelete", Box(DialogResult.Yes), Input<HelperContainerItemsSearch>(h => h.Ids = ids[1] + "\n"));
            Assert.Equal(ids.Skip(2), Ids(list));
            string title = list.GetItemById(ids[2]).Title;
            // No switches to the CAML form, which deletes by the title of the third item.
            Click(node, "btnContextMenuBatchDelete", Box(DialogResult.No), f =>
            {
                Find<TextBox>(f, "txtQuery").Text = "<Where><Eq><FieldRef Name='Title'/><Value Type='Text'>" + title + "</Value></Eq></Where>";
                f.DialogResult = DialogResult.OK;
            });
            Assert.DoesNotContain(ids[2], Ids(list));
        }

        [Fact] // The files of a library move to the folder picked
        public void BatchMoveFiles()
        {
            // Needs a visible library with files in its root folder and a second visible library
            // in the same web, so the move has a folder to move to.
            TreeNode node = ListNode(l => l is SPDocumentLibrary && !l.Hidden && l.RootFolder.Files.Count > 0 && l.ParentWeb.Lists.Cast<SPList>().Count(o => o.BaseType == SPBaseType.DocumentLibrary && !o.Hidden) > 1);
            SPList list = (SPList)node.Tag;
            string name = list.RootFolder.Files.Cast<SPFile>().First().Name;
            string target = null;
            Click(node, "btnContextMenuBatchMove", f =>
            {
                CheckedListBox items = Find<CheckedListBox>(f, "clbItems");
                for (int i = 0; i < items.Items.Count; i++)
                    items.SetItemChecked(i, (string)items.Items[i] == name);
                // The target is whatever folder the combo box already has selected; the test reads
                // it to check the move.
                target = (string)Find<ComboBox>(f, "cboTarget").SelectedItem;
                Find<Button>(f, "btnOK").PerformClick();
            }, Box());
            Assert.StartsWith("Items moved [1 of 1]", boxes.Single());
            Assert.DoesNotContain(name, list.RootFolder.Files.Cast<SPFile>().Select(x => x.Name));
            Assert.Contains(name, list.ParentWeb.GetFolder(target).Files.Cast<SPFile>().Select(x => x.Name));
        }

        [Fact] // The items of a list are copied to the list picked; the source keeps them
        public void BatchCopyItems()
        {
            TreeNode node = GenericList();
            SPList list = (SPList)node.Tag;
            List<string> titles = list.Items.Cast<SPListItem>().Select(i => i.Title).ToList();
            SPList targetList = null;
            int checkedCount = 0;
            Click(node, "btnContextMenuBatchCopy", f =>
            {
                ComboBox target = Find<ComboBox>(f, "cboTarget");
                checkedCount = Find<CheckedListBox>(f, "clbItems").CheckedItems.Count;
                // Picks another list in the same web whose root folder URL is offered as a target.
                targetList = list.ParentWeb.Lists.Cast<SPList>().First(l => l.ID != list.ID && target.Items.Contains(l.RootFolder.ServerRelativeUrl));
                target.SelectedItem = targetList.RootFolder.ServerRelativeUrl;
                Find<Button>(f, "btnOK").PerformClick();
            }, Box());
            // Every item of the source list is checked when the dialog opens.
            Assert.Equal(titles.Count, checkedCount);
            Assert.StartsWith("Items copied [" + titles.Count + " of " + titles.Count + "]", boxes.Single());
            Assert.Equal(titles, list.Items.Cast<SPListItem>().Select(i => i.Title));
            // Subset compares the titles as sets: each source title must now also appear in the
            // target list.
            Assert.Subset(new HashSet<string>(targetList.Items.Cast<SPListItem>().Select(i => i.Title)), new HashSet<string>(titles));
        }
    }
}
