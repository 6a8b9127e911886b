/*
 * Drives the Manage Navigation dialog through its buttons, context menu, mouse handlers and label
 * edits, then checks both the dialog's tree and the web's navigation collections. Each test gets a
 * fresh instance: the constructor reloads the farm from farm.xml beside the SharePoint assembly,
 * connects the explorer, takes the root web from the first tree node and opens the dialog from the
 * explorer's context menu. Controls are found by name through F and private handlers run through
 * Call. Modal answers any form an action raises, and the list it returns holds what the dialog
 * said. Tree nodes under a menu are named by the navigation node id, which Node searches for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Navigation;
using MOSSControls.WrapperClasses;
using Xunit;
using static MOSSControls.Tests.ExplorerFixture;

namespace MOSSControls.Tests
{
    /// <summary>
    /// Manage Navigation, opened from the explorer's context menu on the farm's root
    /// web (quick launch: heading "Documents" with two children, "Site Directory", "Recycle Bin";
    /// top bar: "Home" with two children, "Partner").
    /// </summary>
    public class NavigationDialogTests : IDisposable
    {
        /// <summary>
        /// Disposed in Dispose after the dialog is closed.
        /// </summary>
        readonly ExplorerFixture fx = new ExplorerFixture();
        readonly SPWeb web;
        /// <summary>
        /// The dialog exports to navigation.xml beside the executable, and the export assertions
        /// expect that path in the message. Dispose deletes the file so no test reads an earlier
        /// export.
        /// </summary>
        readonly string exportPath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "navigation.xml");
        /// <summary>
        /// Set by Open and replaced when Open runs again after OK or Cancel has disposed the
        /// dialog.
        /// </summary>
        DialogManageNavigationForm dlg;
        TreeView nav;

        public NavigationDialogTests()
        {
            // Reloading before Connect gives every test the navigation described in the class
            // summary, whatever an earlier test changed.
            SharePointStandIn.Farm.Load(Path.Combine(Path.GetDirectoryName(typeof(SPSite).Assembly.Location), "farm.xml"));
            fx.Connect();
            web = (SPWeb)fx.Tv.Nodes[0].Tag;
            Open();
        }

        public void Dispose()
        {
            // The OK and Cancel tests have already disposed the dialog, so Close runs only while
            // it is still alive.
            if (!dlg.IsDisposed) dlg.Close();
            fx.Dispose();
            File.Delete(exportPath);
        }

        void Open()
        {
            // A right-click on the root node goes through the explorer's own handler so that the
            // context menu is set up for a web before its item is clicked.
            Call(fx.Ex, "tvItems_NodeMouseClick", fx.Tv, new TreeNodeMouseClickEventArgs(fx.Tv.Nodes[0], MouseButtons.Right, 1, 0, 0));
            // The dialog opens without a message. Single below fails if no dialog or more than one
            // is open.
            Assert.Empty(Modal(() => fx.Tv.ContextMenuStrip.Items["btnContextMenuManageNavigation"].PerformClick()));
            dlg = Application.OpenForms.OfType<DialogManageNavigationForm>().Single();
            nav = F<TreeView>(dlg, "tvNavigation");
        }

        /// <summary>
        /// Read afresh from the web on each use, so assertions see changes made by the dialog.
        /// </summary>
        SPNavigationNodeCollection QL { get { return web.Navigation.QuickLaunch; } }
        SPNavigationNodeCollection Top { get { return web.Navigation.TopNavigationBar; } }
        static List<string> Titles(SPNavigationNodeCollection c) { return c.Select(n => n.Title).ToList(); }
        static List<string> Texts(TreeNode n) { return n.Nodes.Cast<TreeNode>().Select(c => c.Text).ToList(); }
        /// <summary>
        /// Searches the whole tree, including children, for the key equal to the node id, and
        /// Single requires exactly one match.
        /// </summary>
        TreeNode Node(SPNavigationNode n) { return nav.Nodes.Find(n.Id.ToString(), true).Single(); }
        /// <summary>
        /// Clicks a named dialog button inside Modal and hands any form it opens to the callback.
        /// Returns the messages shown.
        /// </summary>
        List<string> Press(string button, Action<Form> form = null) { return Modal(() => F<Button>(dlg, button).PerformClick(), null, form); }
        List<string> Menu(string item, Action<Form> form = null) { return Modal(() => F<ToolStripMenuItem>(dlg, item).PerformClick(), null, form); }
        /// <summary>
        /// Narrows the generic Input to the NavigationNodeWrapperClass that the navigation input
        /// form edits, so callbacks can read and set Title, Url and the other fields.
        /// </summary>
        static Action<Form> Input(Action<NavigationNodeWrapperClass> edit) { return Input<NavigationNodeWrapperClass>(edit); }

        void RightClick(TreeNode node)
        {
            // Going through the dialog's right-click handler lets it decide which context items,
            // such as Export and Import, are available for that node.
            Call(dlg, "tvNavigation_NodeMouseClick", nav, new TreeNodeMouseClickEventArgs(node, MouseButtons.Right, 1, 0, 0));
        }

        [Fact]
        public void Load_BindsExplorerMenusAndTaxonomy()
        {
            SPSiteExplorer ex = F<SPSiteExplorer>(dlg, "spSiteExplorer1");
            // The explorer inside the dialog shows webs, folders, lists, libraries and forms.
            Assert.Equal(SPSiteExplorer.MOSSObjectsEnum.Webs | SPSiteExplorer.MOSSObjectsEnum.Folders | SPSiteExplorer.MOSSObjectsEnum.Lists
                | SPSiteExplorer.MOSSObjectsEnum.Libraries | SPSiteExplorer.MOSSObjectsEnum.Forms, ex.MOSSObjects);
            Assert.Equal(web.Url, ((SPWeb)F<TreeView>(ex, "tvItems").Nodes[0].Tag).Url);
            // Three fixed root nodes, one per menu, in this order; other tests reach them as
            // Nodes[0], [1] and [2].
            Assert.Equal(new[] { "QuickLaunch", "TopNavigationBar", "TaxonomyNavigation" }, nav.Nodes.Cast<TreeNode>().Select(n => n.Name));
            Assert.Equal(QL.Select(n => n.Id.ToString()), nav.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Name));
            // Only the top-level entries of the top bar appear under its root node.
            Assert.Equal(new[] { "Home", "Partner" }, Texts(nav.Nodes[1]));
            TreeNode terms = nav.Nodes[2];
            Assert.Equal(new[] { "Site Navigation", "Departments" }, Texts(terms));
            // Taxonomy nodes are keyed by a GUID rather than a navigation id, and terms nest
            // several levels deep.
            Assert.Equal("28a01edb-7627-40d4-8421-56042b2f64dd", terms.Nodes[0].Nodes[0].Name);
            Assert.Equal("Reports", terms.Nodes[0].Nodes[0].Nodes[0].Nodes[0].Text);

            // With no web url both trees stay empty and nothing is said.
            var empty = new DialogManageNavigationForm();
            // A dialog created directly has no web url: showing it says nothing and fills neither
            // tree.
            Assert.Empty(Modal(() => empty.Show()));
            Assert.Empty(F<TreeView>(empty, "tvNavigation").Nodes);
            Assert.Empty(F<TreeView>(F<SPSiteExplorer>(empty, "spSiteExplorer1"), "tvItems").Nodes);
            empty.Close();
        }

        [Fact]
        public void AddButton_LinksExplorerSelectionAtEndOfMenu()
        {
            TreeView tree = F<TreeView>(F<SPSiteExplorer>(dlg, "spSiteExplorer1"), "tvItems");
            // The "Lists" container node is recognised by the string "Lists" in its Tag, not by
            // its text.
            TreeNode lists = tree.Nodes[0].Nodes.Cast<TreeNode>().First(n => "Lists".Equals(n.Tag));
            // The list's text carries more than its title, so it is matched by prefix.
            TreeNode customers = lists.Nodes.Cast<TreeNode>().First(n => n.Text.StartsWith("Customers"));
            tree.SelectedNode = customers;
            nav.SelectedNode = nav.Nodes[1];
            string title = null, url = null;
            // The input dialog arrives pre-filled from the explorer selection. The callback
            // captures the title and url it was given.
            Assert.Empty(Press("btnAdd", Input(w => { title = w.Title; url = w.Url; })));
            Assert.Equal(customers.Text, title);
            Assert.Equal(((SPList)customers.Tag).RootFolder.Url, url);
            // The new link is appended after the existing top-bar entries, becoming Top[2].
            Assert.Equal(new[] { "Home", "Partner", title }, Titles(Top));
            SPNavigationNode added = Top[2];
            Assert.Equal(url, added.Url);
            Assert.Equal("AuthoredLinkPlain", added.Properties["NodeType"]);
            Assert.IsType<DateTime>(added.Properties["CreatedDate"]);
            Assert.Equal(title, Node(added).Text);
            // The menu that received the link is expanded so the new node is visible.
            Assert.True(nav.Nodes["TopNavigationBar"].IsExpanded);

            // No target in the navigation tree: the dialog opens, then nothing is added.
            nav.SelectedNode = null;
            bool opened = false;
            // Even with no navigation target the input dialog still appears, and only afterwards
            // is nothing added.
            Assert.Empty(Press("btnAdd", Input(w => opened = true)));
            Assert.True(opened);
            // A container node of the explorer is no linkable object: no dialog.
            tree.SelectedNode = lists;
            nav.SelectedNode = nav.Nodes[0];
            opened = false;
            // A plain form callback shows whether any form opened at all. A container selection
            // opens none.
            Assert.Empty(Press("btnAdd", f => opened = true));
            Assert.False(opened);
            // Top holds Home, Partner and the one link added above; the quick launch is unchanged,
            // so both later attempts added nothing.
            Assert.Equal(3, Top.Count);
            Assert.Equal(3, QL.Count);
        }

        [Fact]
        public void Remove_DeletesLeafOnlyWithoutAsking()
        {
            SPNavigationNode heading = QL[0];
            nav.SelectedNode = Node(heading);
            // A node with children is refused with a message and keeps both children.
            Assert.Equal(new[] { "Navigation node has children nodes." }, Press("btnRemove"));
            Assert.Equal(2, heading.Children.Count);

            // The id is captured first because the node cannot be reached through the heading
            // after removal.
            int id = heading.Children[0].Id;
            nav.SelectedNode = Node(heading.Children[0]);
            Assert.Empty(Press("btnRemove"));
            Assert.Null(web.Navigation.GetNodeById(id));
            // The heading's tree node loses the removed child without a reload.
            Assert.Equal(new[] { "elnoza" }, Texts(Node(heading)));

            nav.SelectedNode = Node(QL[2]);
            // The context menu removes a leaf at once, with no question asked.
            Assert.Empty(Menu("mnuContextRemove"));
            Assert.Equal(new[] { "Documents", "Site Directory" }, Titles(QL));
            Assert.Equal(new[] { "Documents", "Site Directory" }, Texts(nav.Nodes[0]));
        }

        [Fact]
        public void UpDown_MoveAmongSiblingsAndKeepSelection()
        {
            nav.SelectedNode = Node(QL[2]);
            // Moving Recycle Bin up swaps it with Site Directory, and the selection follows the
            // moved tree node.
            Assert.Empty(Press("btnMoveUp"));
            Assert.Equal(new[] { "Documents", "Recycle Bin", "Site Directory" }, Titles(QL));
            Assert.Equal("Recycle Bin", nav.SelectedNode.Text);
            Press("btnMoveUp");
            // The first extra press moves the node to the top, and the second, at the top, changes
            // nothing.
            Press("btnMoveUp");
            Assert.Equal(new[] { "Recycle Bin", "Documents", "Site Directory" }, Titles(QL));
            Assert.Equal(Titles(QL), Texts(nav.Nodes[0]));
            Press("btnMoveDown");
            Assert.Equal(new[] { "Documents", "Recycle Bin", "Site Directory" }, Titles(QL));
            Assert.Equal("Recycle Bin", nav.SelectedNode.Text);
            nav.SelectedNode = Node(QL[2]);
            // Moving down from the last position leaves the order as it was.
            Press("btnMoveDown");
            Assert.Equal(new[] { "Documents", "Recycle Bin", "Site Directory" }, Titles(QL));
        }

        [Fact]
        public void Edit_WritesTitleUrlAudienceTargetHeading()
        {
            SPNavigationNode node = QL[2];
            NavigationNodeWrapperClass shown = null;
            // A double-click on a node opens the edit form. The callback first copies the shown
            // values into shown, because it then overwrites them on the same wrapper.
            Assert.Empty(Modal(() => Call(dlg, "tvNavigation_NodeMouseDoubleClick", nav, new TreeNodeMouseClickEventArgs(Node(node), MouseButtons.Left, 2, 0, 0)),
                null, Input(w =>
                {
                    shown = new NavigationNodeWrapperClass(w.Title, w.Url, w.IsExternal, w.TargetAudience, w.Target, w.IsHeading);
                    w.Title = "Bin";
                    w.Url = "";
                    w.TargetAudience = "Members";
                    w.Target = "_blank";
                    w.IsHeading = true;
                })));
            Assert.Equal("Recycle Bin", shown.Title);
            // The url shown is the node's stored url.
            Assert.Equal("/_layouts/recyclebin.aspx", shown.Url);
            Assert.False(shown.IsHeading);
            Assert.Equal("Bin", node.Title);
            Assert.Equal("", node.Url);
            // The audience is stored with four semicolons in front of the group name.
            Assert.Equal(";;;;Members", node.Properties["Audience"]);
            Assert.Equal("_blank", node.Properties["Target"]);
            Assert.Equal("Heading", node.Properties["NodeType"]);
            // An empty url on a heading is recorded as NodeType Heading plus BlankUrl "True".
            Assert.Equal("True", node.Properties["BlankUrl"]);
            Assert.Equal("Bin", Node(node).Text);

            // Context "Edit": an audience with ";;" is kept as it is, an empty one is removed.
            nav.SelectedNode = Node(node);
            // An audience that already contains ";;" is shown as stored and written back without
            // another prefix.
            Assert.Empty(Menu("mnuContextEdit", Input(w => { Assert.True(w.IsHeading); Assert.Equal(";;;;Members", w.TargetAudience); w.TargetAudience = ";;;;Owners"; })));
            Assert.Equal(";;;;Owners", node.Properties["Audience"]);
            nav.SelectedNode = Node(QL[1]);
            Assert.Empty(Menu("mnuContextEdit", Input(w => { Assert.Equal(";;;;Members", w.TargetAudience); w.TargetAudience = ""; })));
            // An empty audience removes the Audience property instead of storing an empty value.
            Assert.Null(QL[1].Properties["Audience"]);

            // Cancel writes nothing.
            nav.SelectedNode = Node(node);
            // The input form is driven directly here: the title is changed on its SelectedObject,
            // but a Cancel result writes nothing back.
            Assert.Empty(Menu("mnuContextEdit", f => { ((NavigationNodeWrapperClass)((DialogInputForm)f).SelectedObject).Title = "x"; f.DialogResult = DialogResult.Cancel; }));
            Assert.Equal("Bin", node.Title);
        }

        [Fact]
        public void ContextAddNew_AddsUnderSelectedNode()
        {
            // Under the taxonomy root the dialog opens and nothing is added.
            nav.SelectedNode = nav.Nodes[2];
            Assert.Empty(Menu("mnuContextAddNew", Input(w => w.Title = "Lost")));
            // The check covers both menus and their direct children, since a stray node could land
            // at either level.
            Assert.DoesNotContain(web.Navigation.QuickLaunch.Concat(Top).SelectMany(n => new[] { n }.Concat(n.Children)), n => n.Title == "Lost");

            SPNavigationNode home = Top[0];
            nav.SelectedNode = Node(home);
            // A new node starts with an empty title. Marking it a heading without a url yields the
            // heading properties checked below.
            Assert.Empty(Menu("mnuContextAddNew", Input(w => { Assert.Equal("", w.Title); w.Title = "Team"; w.IsHeading = true; })));
            SPNavigationNode team = home.Children[2];
            Assert.Equal("Team", team.Title);
            Assert.Equal("Heading", team.Properties["NodeType"]);
            Assert.Equal("True", team.Properties["BlankUrl"]);
            // A node added under a parent also carries vti_navsequencechild "true".
            Assert.Equal("true", team.Properties["vti_navsequencechild"]);
            Assert.True(Node(home).IsExpanded);
            // The parent is expanded and the new child shows after Docs and Site Directory.
            Assert.Equal(new[] { "Docs", "Site Directory", "Team" }, Texts(Node(home)));

            nav.SelectedNode = nav.Nodes[0];
            Assert.Empty(Menu("mnuContextAddNew", Input(w => { w.Title = "Search"; w.Url = "/search"; })));
            Assert.Equal("Search", QL[3].Title);
            Assert.Equal("AuthoredLinkPlain", QL[3].Properties["NodeType"]);
            // A link with a url gets no BlankUrl property.
            Assert.Null(QL[3].Properties["BlankUrl"]);
        }

        [Fact]
        public void Export_WritesMenusToNavigationXml()
        {
            RightClick(Node(QL[0]));
            // Export is offered only on a menu root node, not on an entry inside it.
            Assert.False(F<ToolStripMenuItem>(dlg, "mnuContextExport").Available);
            RightClick(nav.Nodes[0]);
            Assert.True(F<ToolStripMenuItem>(dlg, "mnuContextExport").Available);
            Assert.Equal(new[] { "Navigation saved to file : " + exportPath }, Menu("mnuContextExport"));
            XElement root = XElement.Load(exportPath);
            Assert.Equal(web.Url, (string)root.Attribute("Url"));
            // Exporting from one menu root writes only that menu under the root element.
            XElement ql = root.Elements().Single();
            Assert.Equal("QuickLaunch", ql.Name.LocalName);
            Assert.Equal(Titles(QL), ql.Elements("NavNode").Select(e => (string)e.Attribute("Title")));
            XElement heading = ql.Elements().First();
            Assert.Equal(new[] { "Docs", "elnoza" }, heading.Elements("NavNode").Select(e => (string)e.Attribute("Title")));
            Assert.Equal("Heading", (string)heading.Attribute("NodeType"));
            // CreatedDate is written with DateTime.ToString, which follows the current culture.
            Assert.Equal(((DateTime)QL[0].Properties["CreatedDate"]).ToString(), (string)heading.Attribute("CreatedDate"));
            // A node without a CreatedDate gets an empty attribute.
            Assert.Equal("", (string)ql.Elements().Last().Attribute("CreatedDate"));

            // The Export button writes both menus and, unlike OK or Cancel, leaves the dialog
            // open.
            Assert.Equal(new[] { "Navigation saved to file : " + exportPath }, Press("btnExport"));
            root = XElement.Load(exportPath);
            Assert.Equal(new[] { "QuickLaunch", "TopNavigationBar" }, root.Elements().Select(e => e.Name.LocalName));
            XElement partner = root.Elements().Last().Elements().Last();
            Assert.Equal("True", (string)partner.Attribute("IsExternal"));
            Assert.Equal("_blank", (string)partner.Attribute("Target"));
            Assert.False(dlg.IsDisposed);
        }

        [Fact]
        public void Import_ReusesTitlesAndAddsTheRest()
        {
            string file = Path.GetTempFileName();
            // The file mixes entries that match existing titles (Documents) with new ones, and the
            // top bar holds an untitled NavNode that has one titled child.
            File.WriteAllText(file, "<Navigation><QuickLaunch><NavNode Title='Documents'><NavNode Title='Imported' Url='/imp' /></NavNode>"
                + "<NavNode Title='Projects' NodeType='Heading' Audience=';;;;Members' Target='_blank'><NavNode Title='Plan' Url='/plan' /></NavNode></QuickLaunch>"
                + "<TopNavigationBar><NavNode Title='Example' Url='http://example.com' IsExternal='True' /><NavNode><NavNode Title='Flat' /></NavNode></TopNavigationBar></Navigation>");
            // Fills the editable plain ComboBox of the open-file form with the path and presses
            // its Open button.
            Action<Form> pick = f =>
            {
                Control[] all = f.Controls.Cast<Control>().ToArray();
                all.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown && c.GetType() == typeof(ComboBox)).Text = file;
                all.OfType<Button>().First(b => b.Text == "Open").PerformClick();
            };
            RightClick(nav.Nodes[1]);
            Assert.True(F<ToolStripMenuItem>(dlg, "mnuContextImport").Available);
            // The same file is imported twice into both menus. The assertions after each run are
            // identical, so matching titles are reused, not duplicated.
            for (int run = 0; run < 2; run++)
            {
                foreach (TreeNode menu in new[] { nav.Nodes[0], nav.Nodes[1] })
                {
                    RightClick(menu);
                    Assert.Empty(Menu("mnuContextImport", pick));
                }
                // The quick launch receives only the quick-launch section, Projects, and Imported
                // is merged under the existing Documents heading.
                Assert.Equal(new[] { "Documents", "Site Directory", "Recycle Bin", "Projects" }, Titles(QL));
                Assert.Equal(new[] { "Docs", "elnoza", "Imported" }, Titles(QL[0].Children));
                Assert.Equal(new[] { "Plan" }, Titles(QL[3].Children));
                // The untitled top-bar NavNode adds no node of its own: its child Flat appears at
                // the top level.
                Assert.Equal(new[] { "Home", "Partner", "Example", "Flat" }, Titles(Top));
            }
            SPNavigationNode projects = QL[3];
            Assert.Equal("Heading", projects.Properties["NodeType"]);
            Assert.Equal(";;;;Members", projects.Properties["Audience"]);
            Assert.Equal("_blank", projects.Properties["Target"]);
            Assert.True(Top[2].IsExternal);
            // The tree is not refreshed.
            Assert.Equal(3, nav.Nodes[0].Nodes.Count);
            File.Delete(file);
        }

        [Fact]
        public void LabelEdit_RenamesNodeOrOpensAddDialog()
        {
            // Typing a label into the tree's edit box and leaving it (EndEdit) raises AfterLabelEdit.
            Func<TreeNode, string, Action<Form>, string> edit = (node, label, form) =>
            {
                Assert.Empty(Modal(() =>
                {
                    node.BeginEdit();
                    // While a label is being edited, the tree holds a single TextBox child that
                    // receives the typed text.
                    if (label != null) nav.Controls.OfType<TextBox>().Single().Text = label;
                    // EndEdit(false) commits the edit, so AfterLabelEdit runs inside Modal.
                    node.EndEdit(false);
                }, null, form));
                return node.Text;
            };
            SPNavigationNode site = QL[1];
            // A renamed label is written to the navigation node's title as well.
            Assert.Equal("Sites", edit(Node(site), "Sites", null));
            Assert.Equal("Sites", site.Title);
            // An edit left unchanged delivers no label and keeps the title.
            edit(Node(site), null, null);
            Assert.Equal("Sites", site.Title);

            // A menu header opens the add dialog for its parent (none): nothing is added, the edit is cancelled.
            string typed = null;
            // The menu header keeps its text. The add form it opens comes pre-filled with the
            // typed label, and nothing is added because the header has no parent.
            Assert.Equal("QuickLaunch", edit(nav.Nodes[0], "Typed", Input(w => typed = w.Title)));
            Assert.Equal("Typed", typed);
            Assert.Equal(3, QL.Count);
        }

        [Fact]
        public void OkAndCancel_CloseWithChangesAlreadySaved()
        {
            nav.SelectedNode = nav.Nodes[0];
            Assert.Empty(Menu("mnuContextAddNew", Input(w => w.Title = "Kept")));
            // Cancel closes and disposes the dialog, but the node added before stays, because each
            // action writes to the web at once.
            Assert.Empty(Press("btnCancel"));
            Assert.True(dlg.IsDisposed);
            Assert.Equal("Kept", QL[3].Title);
            Open();
            // After reopening, the tree is rebuilt from the web and shows the kept node fourth.
            Assert.Equal("Kept", nav.Nodes[0].Nodes[3].Text);
            Assert.Empty(Press("btnOK"));
            Assert.True(dlg.IsDisposed);
        }
    }
}
