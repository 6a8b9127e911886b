/*
 * Drives the explorer's context-menu and toolbar commands and checks what each command changed,
 * either in the SharePoint objects that tree nodes hold or in the farm XML of SharePointStandIn.
 * Each test opens a node by its path of node texts and clicks a menu button by its field name. It
 * passes answer actions, one for each dialog, in the order the command should show them; the
 * message texts it gathers in boxes are then compared. Private controls of the forms are reached
 * through Get and reflection, and modeless forms are found afterwards through Last. The UI
 * collection keeps xUnit from running these tests in parallel with other classes in that
 * collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace MOSSControls.Tests
{
    /// <summary>Event receiver class offered in the Add Handler dialog.</summary>
    public class Commands2Receiver
    {
    }

    /// <summary>Explorer commands on files, look-ups, the recycle bin, timer jobs, event handlers, workflows, users and properties, run as the user runs them.</summary>
    [Collection("UI")]
    public class Commands2Tests : ExplorerTestBase
    {
        /// <summary>
        /// Node texts from the root down to the Documents library, and down to an item of the
        /// Customers list. Open takes them as a path, and some tests add further steps to
        /// Documents, such as Files or a folder node.
        /// </summary>
        static readonly string[] Documents = { "SubSites", "Docs", "Document Libraries", "Documents" };
        static readonly string[] Contoso = { "Lists", "Customers", "Items", "Contoso" };
        /// <summary>
        /// A new temp folder name for each test, since xUnit creates a new instance of the class
        /// for every test. Only the download test creates and deletes it.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "c2-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// The web that the first root node carries in its Tag. Tests check dialog results and farm
        /// changes against it.
        /// </summary>
        SPWeb RootWeb { get { return (SPWeb)tv.Nodes[0].Tag; } }

        /// <summary>
        /// Job definitions of the web application of the current SharepointSite, looked up again on
        /// each get, so a deletion is seen.
        /// </summary>
        SPJobDefinitionCollection Jobs { get { return ex.SharepointSite.WebApplication.JobDefinitions; } }

        /// <summary>
        /// The SharePointStandIn farm XML. Commands that write back change this document, so
        /// asserts read it directly.
        /// </summary>
        static XDocument Farm { get { return SharePointStandIn.Farm.Document; } }

        /// <summary>
        /// Reads a field by name with the Any binding flags and casts it. GetField gives null for
        /// an unknown name, so a wrong name fails with a NullReferenceException and a wrong T fails
        /// with an InvalidCastException.
        /// </summary>
        static T Get<T>(object o, string name) { return (T)o.GetType().GetField(name, Any).GetValue(o); }

        /// <summary>
        /// Application.OpenForms lists forms in the order they opened, so this returns the newest
        /// open form of type T. It throws when none is open, which fails any test whose command did
        /// not open that form.
        /// </summary>
        static T Last<T>() where T : Form { return Application.OpenForms.OfType<T>().Last(); }

        /// <summary>Picks a folder in the FolderBrowserDialog the download asks with.</summary>
        static Action<Form> Folder(string path)
        {
            // Finds the dialog through the form's field named owner and sets the folder on it.
            // Setting DialogResult to OK then closes the modal form as a confirm would.
            return f =>
            {
                Get<FolderBrowserDialog>(f, "owner").SelectedPath = path;
                f.DialogResult = DialogResult.OK;
            };
        }

        /// <summary>Edits a property in the grid as a user typing into it; false when the grid refuses.</summary>
        static bool SetProperty(Form form, string name, object value)
        {
            PropertyGrid grid = Get<PropertyGrid>(form, "grdProperties");
            // RootGridItem and FindItem are not public, so they are reached by reflection.
            // FindItem returns the grid entry for the property name under the root entry.
            object root = typeof(PropertyGrid).GetProperty("RootGridItem", Any).GetValue(grid, null);
            object item = typeof(PropertyGrid).GetMethod("FindItem", Any).Invoke(grid, new object[] { name, root });
            object[] args = { value, null };
            // The SetValue overload with an out string parameter is chosen through MakeByRefType.
            // args[1] receives its message, and the bool it returns is the result. A name with no
            // grid entry leaves item null, so this line throws.
            return (bool)item.GetType().GetMethod("SetValue", new[] { typeof(object), typeof(string).MakeByRefType() }).Invoke(item, args);
        }

        int BinItems(string stage)
        {
            // Counts the Item elements in every RecycleBin element whose Stage attribute equals
            // the given text. With three items in stage 1 and two in stage 2, BinItems("1") is 3.
            // Items without a Stage attribute are never counted.
            return Farm.Descendants("RecycleBin").Elements("Item").Count(i => (string)i.Attribute("Stage") == stage);
        }

        [Fact]
        public void RevertToDefinition_RevertsACustomizedPage()
        {
            TreeNode file = Open("Document Libraries", "Master Page Gallery", "Files", "default.master");
            // The first click reverts the customized page and shows the first expected message.
            Click(file, "btnContextMenuRevertToDefinition", Box());
            Assert.Equal(SPCustomizedPageStatus.Uncustomized, ((SPFile)file.Tag).CustomizedPageStatus);
            // The page is now uncustomized, so the second click only reports its status, which is
            // the second message.
            Click(file, "btnContextMenuRevertToDefinition", Box());
            Assert.Equal(new[] { "File has been reverted to definition", "File has CustomizedPageStatus = Uncustomized" }, boxes);
        }

        [Fact]
        public void Download_SavesLibraryFilesAndItemAttachments()
        {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries until a folder contains stubs/explorer. TrimEnd
            // drops the trailing separator; without it, GetDirectoryName would return the same
            // folder instead of going up one level.
            while (!Directory.Exists(Path.Combine(root, "stubs", "explorer")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            // Puts that folder first on PATH, joined with ':' as on Unix, so names looked up on
            // PATH are found there first.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(root, "stubs", "explorer") + ":" + Environment.GetEnvironmentVariable("PATH"));
            string library = Directory.CreateDirectory(Path.Combine(dir, "lib")).FullName;
            // Folder answers the folder dialog and Box answers the closing message. The library's
            // folder tree, including Archive/2008, is rebuilt under the chosen folder.
            Click(Open(Documents), "btnContextMenuDownloadFile", Folder(library), Box());
            Assert.Equal("File(s) saved in: " + library, boxes.Single());
            Assert.Equal("Older document", File.ReadAllText(Path.Combine(library, "Archive", "2008", "Older.txt")));

            string attachments = Directory.CreateDirectory(Path.Combine(dir, "att")).FullName;
            // For a list item, the attachments go straight into the chosen folder with no
            // subfolders. Sorting the names makes the compare independent of download order.
            Click(Open(Contoso), "btnContextMenuDownloadFile", Folder(attachments), Box());
            Assert.Equal(new[] { "contract.pdf", "logo.png" }, Directory.GetFiles(attachments).Select(Path.GetFileName).OrderBy(n => n));

            // A list's attachments lie in its Attachments folder, a folder for each item.
            string list = Directory.CreateDirectory(Path.Combine(dir, "list")).FullName;
            Click(Open("Lists", "Customers"), "btnContextMenuDownloadFile", Folder(list), Box());
            Assert.Equal("Contoso contract", File.ReadAllText(Path.Combine(list, "Attachments", "1", "contract.pdf")));

            // A file that cannot be written (a folder has its name) is reported, not taken as saved.
            string blocked = Directory.CreateDirectory(Path.Combine(dir, "blocked", "Archive", "2008", "Older.txt")).FullName;
            // A directory already sits at the path Older.txt would take, so writing the file
            // fails. The last message must name that path.
            Click(Open(Documents), "btnContextMenuDownloadFile", Folder(Path.Combine(dir, "blocked")), Box());
            Assert.Contains(blocked, boxes.Last());
            Assert.DoesNotContain("File(s) saved in:", boxes.Last());
            Directory.Delete(dir, true);
        }

        [Fact]
        public void GetContentTypeById_ShowsNameAndGroupOrNotFound()
        {
            TreeNode node = Open("site:", "Content Types");
            // The ids are typed into Title. The expected text shows the name and then the group in
            // brackets; an id with no content type gives the not-found message.
            Click(node, "btnContextMenuGetContentTypeById", Input<HelperContainerBase>(h => h.Title = "0x0101"), Box());
            Click(node, "btnContextMenuGetContentTypeById", Input<HelperContainerBase>(h => h.Title = "0x0101FF"), Box());
            Assert.Equal(new[] { "Document [Document Content Types]", "Content type does not exist." }, boxes);
        }

        [Fact]
        public void GetColumnById_FindsByIdOrName()
        {
            const string shown = "Project Code [ProjectCode - Project Columns]";
            TreeNode node = Open("site:", "Columns");
            // The same column is requested by its id through UniqueId, then by its internal name
            // through Title. Both give the same text: display name, then internal name and group
            // in brackets.
            Click(node, "btnContextMenuGetColumnById", Input<HelperContainerBase>(h => h.UniqueId = new Guid("c0a80001-0000-4000-8000-000000000011")), Box());
            Click(node, "btnContextMenuGetColumnById", Input<HelperContainerBase>(h => h.Title = "ProjectCode"), Box());
            Click(node, "btnContextMenuGetColumnById", Input<HelperContainerBase>(h => h.Title = "NoSuchColumn"), Box());
            Assert.Equal(new[] { shown, shown, "Field does not exist." }, boxes);
        }

        [Fact]
        public void GetFeatureById_ShowsNameAndDependants()
        {
            // Takes the first feature active on the root web, whose DefinitionId is what the
            // dialog takes. The new random Guid asked under Site Features matches no feature.
            SPFeature feature = RootWeb.Features.Cast<SPFeature>().First();
            Click(Open("Features"), "btnContextMenuGetFeatureById", Input<HelperContainerBase>(h => h.UniqueId = feature.DefinitionId), Box());
            Click(Open("site:", "Site Features"), "btnContextMenuGetFeatureById", Input<HelperContainerBase>(h => h.UniqueId = Guid.NewGuid()), Box());
            Assert.StartsWith(feature.Definition.DisplayName + "\n\nDependecies:", boxes[0]);
            Assert.Equal("Feature Id not found.", boxes[1]);
        }

        [Fact]
        public void GetWeb_AddsTheSubsiteByTitle()
        {
            TreeNode subSites = Open("SubSites");
            // GetWeb adds the found web as the last child, so the count grows by one and LastNode
            // carries that web.
            int before = subSites.Nodes.Count;
            Click(subSites, "btnContextMenuGetWeb", Input<HelperContainerBase>(h => h.Title = "Site Directory"));
            Assert.Equal(before + 1, subSites.Nodes.Count);
            Assert.Equal("Site Directory", ((SPWeb)subSites.LastNode.Tag).Title);
        }

        [Fact]
        public void RecycleBinSendAllTo2ndStage_MovesTheWebBin()
        {
            // Counts taken before the move. Afterwards stage 1 is empty and stage 2 holds both
            // counts: for example, 3 and 2 before give 0 and 5.
            int first = BinItems("1"), second = BinItems("2");
            // Yes confirms the move, and No answers the second question the command asks.
            Click(tv.Nodes[0], "btnContextMenuRecycleBinSendAllTo2ndStage", Box(DialogResult.Yes), Box(DialogResult.No));
            Assert.Equal(0, BinItems("1"));
            Assert.Equal(first + second, BinItems("2"));
        }

        [Fact]
        public void RecycleBinDeleteAll_EmptiesWebThenSiteBin()
        {
            int all = BinItems("1") + BinItems("2");
            // No at the first question cancels, so the total stays the same.
            Click(tv.Nodes[0], "btnContextMenuRecycleBinDeleteAll", Box(DialogResult.No));
            Assert.Equal(all, BinItems("1") + BinItems("2"));
            // Both questions are answered Yes, first for the web's bin and then for the site's,
            // which empties every stage.
            Click(tv.Nodes[0], "btnContextMenuRecycleBinDeleteAll", Box(DialogResult.Yes), Box(DialogResult.Yes));
            Assert.Equal(0, BinItems("1") + BinItems("2"));
        }

        static Action<Form> NewJob(string title)
        {
            // Fills the new-job dialog with a title and with the assembly and class of
            // RecordingJobDefinition, then presses OK.
            return f =>
            {
                Get<TextBox>(f, "txtTitle").Text = title;
                Get<ComboBox>(f, "cboAssembly").SelectedItem = typeof(SharePointStandIn.RecordingJobDefinition).Assembly;
                Get<ComboBox>(f, "cboClass").SelectedItem = typeof(SharePointStandIn.RecordingJobDefinition);
                Get<Button>(f, "btnOK").PerformClick();
            };
        }

        [Fact]
        public void AddJobDefinition_CreatesTheJobWithItsSchedule()
        {
            // After NewJob, the schedule dialog is answered with an hourly schedule from minute 5
            // to minute 10. Only the begin minute is checked.
            Click(Open("site:", "Job Definitions"), "btnContextMenuAddJobDefinition", NewJob("New job"),
                Input<HelperContainerJobDefinition>(h => { h.SchedulerType = HelperContainerJobDefinition.JobSchedulerTypeEnum.Hourly; h.Begin = 5; h.End = 10; }));
            // Job nodes read title - [name], and both are New job here. Single also proves the job
            // was added only once.
            SPJobDefinition job = (SPJobDefinition)Open("site:", "Job Definitions").Nodes.Cast<TreeNode>().Single(n => n.Text == "New job - [New job]").Tag;
            Assert.IsType<SharePointStandIn.RecordingJobDefinition>(job);
            Assert.Equal(5, ((SPHourlySchedule)job.Schedule).BeginMinute);
            // A second job with the same title ends at a single message, before any schedule
            // dialog appears.
            Click(Open("site:", "Job Definitions"), "btnContextMenuAddJobDefinition", NewJob("New job"), Box());
            Assert.Equal("Job already exists.", boxes.Single());
        }

        [Fact]
        public void DeleteJobDefinition_RemovesTheJob()
        {
            TreeNode job = Open("site:", "Job Definitions").FirstNode;
            Guid id = ((SPJobDefinition)job.Tag).Id;
            // Yes confirms the deletion and the last message reports it. Jobs, read again, no
            // longer finds the id.
            Click(job, "btnContextMenuDeleteJobDefinition", Box(DialogResult.Yes), Box());
            Assert.Equal("Job deleted.", boxes.Last());
            Assert.Null(Jobs[id]);
        }

        [Fact]
        public void RunJob_ExecutesTheJobInProcess()
        {
            TreeNode job = Open("site:", "Job Definitions").FirstNode;
            // LastRunTime is taken before the run; running in process must set a strictly later
            // time.
            DateTime before = ((SPJobDefinition)job.Tag).LastRunTime;
            Click(job, "btnContextMenuRunJob", Box(DialogResult.Yes));
            Assert.True(((SPJobDefinition)job.Tag).LastRunTime > before);
        }

        [Fact]
        public void AddHandler_RegistersAReceiverOnTheList()
        {
            TreeNode handlers = Open("Lists", "Customers", "Event Handlers");
            // The dialog needs an event type, an assembly and a class from that assembly before
            // OK.
            Click(handlers, "btnContextMenuAddHandler", f =>
            {
                Get<ComboBox>(f, "cboEventType").SelectedItem = "ItemAdded";
                Get<ComboBox>(f, "cboAssembly").SelectedItem = typeof(Commands2Receiver).Assembly;
                Get<ComboBox>(f, "cboClass").SelectedItem = typeof(Commands2Receiver);
                Get<Button>(f, "btnOK").PerformClick();
            }, Box());
            Assert.Equal("Event handler registered.", boxes.Single());
            SPEventReceiverDefinition added = RootWeb.Lists["Customers"].EventReceivers.Cast<SPEventReceiverDefinition>()
                .Single(d => d.Class == typeof(Commands2Receiver).FullName);
            Assert.Equal(SPEventReceiverType.ItemAdded, added.Type);
            Assert.Equal(typeof(Commands2Receiver).Assembly.FullName, added.Assembly);
            // The receiver is stored under the type's full name and the assembly's full name, and
            // its sequence number is expected to be 10000.
            Assert.Equal(10000, added.SequenceNumber);
        }

        [Fact]
        public void AddHandler_RegistersAClassOfAnUnloadedGacAssemblyOnTheWebAndTheContentType()
        {
            // System.Json is in Mono's global assembly cache, and nothing in this process loads it.
            Assert.DoesNotContain(AppDomain.CurrentDomain.GetAssemblies(), a => a.GetName().Name == "System.Json");
            string gac = null;
            // Returns the answer for one Add Handler dialog. The same answer serves both the web's
            // dialog and the content type's dialog.
            Action<Form> pick(string eventType) => f =>
            {
                Get<ComboBox>(f, "cboEventType").SelectedItem = eventType;
                ComboBox assemblies = Get<ComboBox>(f, "cboAssembly"), classes = Get<ComboBox>(f, "cboClass");
                // First a GAC entry (a display name); once loaded, the loaded assembly.
                assemblies.SelectedItem = assemblies.Items.Cast<object>().FirstOrDefault(i => i.ToString().StartsWith("System.Json,"));
                // ?? keeps the display name from the first dialog. In the second dialog the item
                // is the loaded Assembly, for which as string gives null.
                gac = gac ?? assemblies.SelectedItem as string;
                classes.SelectedItem = classes.Items.OfType<Type>().FirstOrDefault(t => t.FullName == "System.Json.JsonArray");
                // Cancel is pressed when the class is missing, so a failed lookup still closes the
                // modal dialog and the asserts then fail.
                Get<Button>(f, classes.SelectedItem != null ? "btnOK" : "btnCancel").PerformClick();
            };
            Click(Open("Event Handlers"), "btnContextMenuAddHandler", pick("WebDeleting"), Box());
            TreeNode ct = Open("Content Types", "Project Content Types", "Project Document");
            Expand(ct);
            // On a content type the command also asks whether to update children content types. No
            // answers that before the registered message.
            Click(ct.Nodes.Cast<TreeNode>().Single(n => n.Text == "Event Handlers"), "btnContextMenuAddHandler", pick("ItemAdded"), Box(DialogResult.No), Box());
            Assert.Equal(new[] { "Event handler registered.", "Update children content types?", "Event handler registered." }, boxes);
            // The web and the content type must each hold exactly one receiver for JsonArray whose
            // Assembly is the GAC display name the dialog showed.
            foreach (SPEventReceiverDefinitionCollection receivers in new[] { RootWeb.EventReceivers, ((SPContentType)ct.Tag).EventReceivers })
                Assert.Single(receivers.Cast<SPEventReceiverDefinition>(), d => d.Class == "System.Json.JsonArray" && d.Assembly == gac);
        }

        [Fact]
        public void RightClick_OnANodeWithoutTag_ClearsTheMenu()
        {
            // Calls the tree's mouse handler directly with a right-click on the node, as the event
            // would.
            Action<TreeNode> rightClick = n => Call("tvItems_NodeMouseClick", tv, new TreeNodeMouseClickEventArgs(n, MouseButtons.Right, 1, 0, 0));
            rightClick(Open("Event Handlers"));
            Assert.NotNull(tv.ContextMenuStrip);
            // Document Libraries has no Tag. Right-clicking it still selects it, but leaves no
            // context menu.
            TreeNode libraries = tv.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "Document Libraries");
            rightClick(libraries);
            Assert.Same(libraries, tv.SelectedNode);
            Assert.Null(tv.ContextMenuStrip);
        }

        [Fact]
        public void RemoveHandler_UnregistersTheWebReceiver()
        {
            // Yes confirms. The web had a single receiver, so none remain.
            Click(Open("Event Handlers").FirstNode, "btnContextMenuRemoveHandler", Box(DialogResult.Yes), Box());
            Assert.Equal("Event handler unregistered.", boxes.Last());
            Assert.Empty(RootWeb.EventReceivers.Cast<SPEventReceiverDefinition>());
        }

        [Fact]
        public void WorkflowAssociations_ListsTheContentTypeAssociations()
        {
            TreeNode ct = Open("Content Types", "Project Content Types", "Project Document");
            List<string> shown = null;
            // The dialog is answered by copying the texts of its list rows and pressing OK.
            Click(ct, "btnContextMenuWorklfowAssociations", f =>
            {
                shown = Get<ListView>(f, "lvAssociations").Items.Cast<ListViewItem>().Select(i => i.Text).ToList();
                f.DialogResult = DialogResult.OK;
            });
            Assert.NotEmpty(shown);
            // The rows must match the content type's associations by name and in order.
            Assert.Equal(((SPContentType)ct.Tag).WorkflowAssociations.Cast<Microsoft.SharePoint.Workflow.SPWorkflowAssociation>().Select(a => a.Name), shown);
        }

        [Fact]
        public void WorkflowPublishEvent_PublishesToTheStartedInstance()
        {
            // Picks, among the Workflows children of Doc1.txt, the first node whose workflow
            // instance has Started status. Other children may carry other tags.
            TreeNode instance = Open(Documents.Concat(new[] { "Files", "Doc1.txt", "Workflows" }).ToArray()).Nodes.Cast<TreeNode>().First(n => n.Tag is WrapperClasses.WorkflowInstance
                && ((WrapperClasses.WorkflowInstance)n.Tag).Instance.Status == Microsoft.SharePoint.WorkflowServices.WorkflowStatus.Started);
            // Input fills the publish-event object with the event name and data. The farm must
            // then record an Event element with both.
            Click(instance, "btnContextMenuWorklfowPublishEvent", Input<WrapperClasses.WorkflowInstancePublishEvent>(p => { p.EventName = "Approve"; p.Data = "yes"; }));
            Assert.Contains(Farm.Descendants("Event"), e => (string)e.Attribute("Name") == "Approve" && (string)e.Attribute("Data") == "yes");
        }

        [Fact]
        public void SearchUser_FindsUsersByNameOrLogin()
        {
            // No answer is passed because the search form stays open after the click. Last finds
            // it, and using closes it at the end.
            Click(tv.Nodes[0], "btnContextMenuSearchUser");
            using (DialogSearchUserForm form = Last<DialogSearchUserForm>())
            {
                Get<TextBox>(form, "txtSearch").Text = "user1";
                Get<Button>(form, "btnSearch").PerformClick();
                // The third column holds the login, and searching for user1 matches exactly one
                // user.
                Assert.Equal(new[] { @"SYNOVIO\user1" }, Get<ListView>(form, "lvUsers").Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text));
            }
        }

        [Fact]
        public void UserAccess_ShowsTheUserPermissions()
        {
            TreeNode user = Open("All Users").Nodes.Cast<TreeNode>().First(n => ((SPUser)n.Tag).LoginName == @"SYNOVIO\user1");
            // The empty action accepts the scan settings as they are.
            Click(user, "btnContextMenuUserAccess", Input<HelperContainerPrincipalScan>(p => { }));
            using (GridForm grid = Last<GridForm>())
            {
                Assert.Contains(grid.Grid.Rows.Cast<DataGridViewRow>(), r => (string)r.Cells["RoleDefinition"].Value == "Contribute");
                Assert.False(grid.Grid.Columns["ObjectTypeOrder"].Visible);
            }

            // Cancel in the scan dialog scans nothing.
            Click(user, "btnContextMenuUserAccess", f => f.DialogResult = DialogResult.Cancel);
            Assert.Empty(Application.OpenForms.OfType<GridForm>());

            // On a list the name typed may be a group's.
            Click(Open("Lists", "Customers"), "btnContextMenuUserAccess", Input<HelperContainerPrincipalScan>(p => p.Principal = "Portal Members"));
            using (GridForm grid = Last<GridForm>())
                Assert.Contains(grid.Grid.Rows.Cast<DataGridViewRow>(), r => (string)r.Cells["RoleDefinition"].Value == "Contribute");
        }

        [Fact]
        public void GroupAccess_ShowsTheGroupPermissions()
        {
            TreeNode group = Open("Groups").Nodes.Cast<TreeNode>().First(n => ((SPGroup)n.Tag).Name == "Portal Members");
            // Scanning the group with default settings must show a Contribute row.
            Click(group, "btnContextMenuGroupAccess", Input<HelperContainerPrincipalScan>(p => { }));
            using (GridForm grid = Last<GridForm>())
                Assert.Contains(grid.Grid.Rows.Cast<DataGridViewRow>(), r => (string)r.Cells["RoleDefinition"].Value == "Contribute");
        }

        [Fact]
        public void ManageNavigation_OpensTheNavigationDialogOnTheWeb()
        {
            // The navigation form stays open after the click, and its WebUrl must be the root
            // web's url.
            Click(tv.Nodes[0], "btnContextMenuManageNavigation");
            using (DialogManageNavigationForm form = Last<DialogManageNavigationForm>())
                Assert.Equal(RootWeb.Url, form.WebUrl);
        }

        [Fact]
        public void RemoveFeature_DeactivatesTheWebFeature()
        {
            // Takes the first child tagged with an SPFeature, since not every child of Features
            // carries one.
            TreeNode feature = Open("Features").Nodes.Cast<TreeNode>().First(n => n.Tag is SPFeature);
            Guid id = ((SPFeature)feature.Tag).DefinitionId;
            // No answer is given; the feature is deactivated at once, and the web no longer finds
            // its definition id.
            Click(feature, "btnContextMenuRemoveFeature");
            Assert.Null(RootWeb.Features[id]);
        }

        [Fact]
        public void PropertyBag_OpensTheWebPropertiesEditor()
        {
            List<string> keys = null;
            // Reads the keys from the first grid column, then cancels so nothing is written.
            Click(tv.Nodes[0], "btnContextMenuProperties", f =>
            {
                keys = Get<DataGridView>(f, "grdResults").Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value as string).ToList();
                f.DialogResult = DialogResult.Cancel;
            });
            Assert.Contains("portal_owner", keys);
        }

        [Fact]
        public void CalculateFilesSize_ShowsSizesPerList()
        {
            // More than one row is required. Every row's Size, converted to long whatever its cell
            // type, must be positive.
            Click(tv.Nodes[0], "btnContextMenuCalculateFilesSize");
            using (GridForm grid = Last<GridForm>())
            {
                Assert.True(grid.Grid.Rows.Count > 1);
                Assert.All(grid.Grid.Rows.Cast<DataGridViewRow>(), r => Assert.True(Convert.ToInt64(r.Cells["Size"].Value) > 0));
            }
        }

        [Fact]
        public void Refresh_RebindsAFolder()
        {
            TreeNode folder = Open(Documents.Concat(new[] { "Folders [RootFolder]" }).ToArray());
            // The children are removed first, so only Refresh can bring back the Items node and
            // the Archive subfolder.
            folder.Nodes.Clear();
            Click(folder, "btnContextMenuRefresh");
            Assert.Contains(folder.Nodes.Cast<TreeNode>(), n => n.Text == "Items");
            Assert.Contains(folder.Nodes.Cast<TreeNode>(), n => n.Tag is SPFolder && ((SPFolder)n.Tag).Name == "Archive");
        }

        /// <summary>Opens the toolbar's Settings and sets what the step does in the grid.</summary>
        void Settings(Action<SPSiteExplorer.SPSiteExplorerProperties> change, string button)
        {
            // Run presses Settings and answers the dialog it opens: it changes the properties
            // object shown in the grid, then presses OK or Cancel to decide whether the explorer
            // keeps the change.
            Run(() => Get<ToolStripButton>(ex, "btnShowSettings").PerformClick(), f =>
            {
                change((SPSiteExplorer.SPSiteExplorerProperties)((DialogShowItemPropertiesForm)f).SelectedObject);
                Get<Button>(f, button).PerformClick();
            });
        }

        /// <summary>Opens the toolbar's Properties on node, edits one property and presses OK.</summary>
        void EditProperty(TreeNode node, string name, object value, params Action<Form>[] answers)
        {
            // The form opens for whichever node is selected when Properties is pressed.
            tv.SelectedNode = node;
            Get<ToolStripButton>(ex, "btnShowProperties").PerformClick();
            Assert.True(SetProperty(Last<DialogShowItemPropertiesForm>(), name, value));
            // The form is modeless: the user may select another node before pressing OK.
            tv.SelectedNode = tv.Nodes[0];
            // answers handle the dialogs that OK brings up, such as questions about updating
            // children.
            Run(() => Get<Button>(Last<DialogShowItemPropertiesForm>(), "btnOK").PerformClick(), answers);
        }

        [Fact]
        public void Properties_ReadOnlyByDefault_WritesBackWhenAllowed()
        {
            TreeNode field = Open("Columns", "Project Columns", "Project Code");
            tv.SelectedNode = field;
            Get<ToolStripButton>(ex, "btnShowProperties").PerformClick();
            // With updates off, the grid refuses the edit, and closing the form leaves the column
            // unchanged.
            Assert.False(SetProperty(Last<DialogShowItemPropertiesForm>(), "Title", "Changed"));
            Last<DialogShowItemPropertiesForm>().Close();

            Settings(s => s.AllowUpdateProperties = true, "btnOK");
            // Once AllowUpdateProperties is on, the same edit asks whether to update fields in
            // lists. Answering No still writes the new DisplayName into the farm.
            EditProperty(field, "Title", "Changed", Box(DialogResult.No));
            Assert.Equal("Update fields in lists?", boxes.Single());
            Assert.Equal("Changed", (string)Farm.Descendants("Field").First(e => (string)e.Attribute("Name") == "ProjectCode").Attribute("DisplayName"));
        }

        [Fact]
        public void Properties_WritesBackAssociationsContentTypesAndTerms()
        {
            Settings(s => s.AllowUpdateProperties = true, "btnOK");
            TreeNode ct = Open("Content Types", "Project Content Types", "Project Document");
            // Each write-back asks its own question about children, answered No here. The term
            // rename asks nothing, which is why only three messages are expected.
            EditProperty(Open("Content Types", "Project Content Types", "Project Document", "Workflow Associations").FirstNode, "Name", "Renamed flow", Box(DialogResult.No));
            EditProperty(ct, "Description", "Described type", Box(DialogResult.No));
            EditProperty(Open("Taxonomy", "Departments", "Sales"), "Name", "Renamed term");
            // A changed form url drops the forms document that would take precedence over it.
            TreeNode item = Open("Content Types", "Project Content Types", "Project Item");
            EditProperty(item, "DispFormUrl", "_layouts/Display.aspx", Box(DialogResult.No));
            Assert.Null(((SPContentType)item.Tag).XmlDocuments["http://schemas.microsoft.com/sharepoint/v3/contenttype/forms/url"]);
            Assert.Equal(new[] { "Update children associations?", "Update children content types?", "Update children content types?" }, boxes);
            Assert.Contains(Farm.Descendants("Association"), a => (string)a.Attribute("Name") == "Renamed flow");
            Assert.Contains(Farm.Descendants("Term"), t => (string)t.Attribute("Name") == "Renamed term");
        }

        [Fact]
        public void Settings_OkKeepsAndCancelDropsChanges()
        {
            Settings(s => s.MaxSubSiteLevelAutoRetrieve = 3, "btnCancel");
            // The explorer's field starts at 1. Cancel leaves it unchanged, and OK takes the new
            // value 3.
            Assert.Equal(1, Get<int>(ex, "_maxSubSiteLevelAutoRetrieve"));
            Settings(s => s.MaxSubSiteLevelAutoRetrieve = 3, "btnOK");
            Assert.Equal(3, Get<int>(ex, "_maxSubSiteLevelAutoRetrieve"));
        }

        [Fact]
        public void WebApplications_ListsApplicationsAndTheirSites()
        {
            // The toolbar button rebuilds the tree with the web application as the root node and
            // its sites below it, each named by url.
            Get<ToolStripButton>(ex, "btnShowWebApplications").PerformClick();
            Assert.IsType<SPWebApplication>(tv.Nodes[0].Tag);
            Assert.Contains(tv.Nodes[0].Nodes.Cast<TreeNode>(), n => n.Tag is SPWeb && n.Text == "http://localhost:8088");
        }
    }
}
