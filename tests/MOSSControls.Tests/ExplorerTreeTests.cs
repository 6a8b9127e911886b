using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Taxonomy;
using Xunit;
using X = MOSSControls.Tests.ExplorerFixture;

namespace MOSSControls.Tests
{
    /// <summary>Double-click expansion of each node kind on the farm.</summary>
    [Collection("UI")]
    public class ExplorerTreeTests : IDisposable
    {
        private const string Url = X.Url;
        /// <summary>
        /// A shown explorer per test, disposed by Dispose.
        /// </summary>
        private readonly X x = new X();

        public ExplorerTreeTests()
        {
            x.Connect();
        }

        public void Dispose() { x.Dispose(); }

        /// <summary>
        /// Child texts in tree order, so assertions on them check order as well.
        /// </summary>
        private static string[] Texts(TreeNode node)
        {
            return X.Kids(node).Select(n => n.Text).ToArray();
        }

        private static object[] Tags(TreeNode node)
        {
            return X.Kids(node).Select(n => n.Tag).ToArray();
        }

        private TreeNode Web(string url)
        {
            x.Connect(url);
            return x.Tv.Nodes[0];
        }

        [Fact]
        public void WebContainers_ListTheWebsObjects()
        {
            TreeNode web = x.Tv.Nodes[0];
            TreeNode handlers = x.Open(web, "Web Event Handlers");
            Assert.Equal(new[] { "Project.Handlers.WebGuard [WebDeleting - 10000]" }, Texts(handlers));
            Assert.IsAssignableFrom<SPEventReceiverDefinition>(handlers.Nodes[0].Tag);
            // Opening a container that is already filled adds no second copy of its children.
            x.Open(web, "Web Event Handlers");
            Assert.Single(handlers.Nodes);

            TreeNode cts = x.Open(web, "Web Content Types");
            TreeNode project = X.Text(cts, "Project Content");
            Assert.Equal(new[] { "Project Document", "Project Item" }, Texts(project));
            Assert.Equal("Project Document", ((SPContentType)project.Nodes[0].Tag).Name);

            TreeNode columns = x.Open(web, "Web Columns");
            Assert.Equal(new[] { "Owner [Owner]", "Reviewers [Reviewers]" }, Texts(X.Text(columns, "Project People")));
            // Opening the columns also fills the control's private list of column wrappers, with
            // 13 entries for this web.
            Assert.Equal(13, X.F<System.Collections.IList>(x.Ex, "fieldsWrapperList").Count);

            // Users show name, login and id; the login contains a backslash, hence the verbatim
            // string.
            Assert.Equal(new[] { @"Administrator [SYNOVIO\administrator - ID: 1]" }, Texts(x.Open(web, "Users")));
            TreeNode all = x.Open(web, "AllUsers");
            Assert.Equal(4, x.Open(web, "SiteUsers").Nodes.Count);
            TreeNode user1 = X.Text(all, "User One");
            Assert.IsAssignableFrom<SPUser>(user1.Tag);
            // A user node has its own alerts container.
            Assert.Equal(new[] { "Portal: Customers [List - All - Immediate - On]" }, Texts(x.Open(user1, "User Alerts")));
            Assert.Equal(2, x.Open(web, "Alerts").Nodes.Count);

            string[] groups = { "Portal Members [Count: 2 - ID: 4]", "Portal Owners [Count: 1 - ID: 3]", "Portal Visitors [Count: 1 - ID: 5]" };
            Assert.Equal(groups, Texts(x.Open(web, "Groups")));

            // SubSites: filled one level deep at build; a deeper one is fetched on demand, once.
            TreeNode subSites = X.Tag(web, "SubSites");
            // SubSites was filled at build time, so opening it again must leave the count
            // unchanged.
            int count = subSites.Nodes.Count;
            x.Open(web, "SubSites");
            Assert.Equal(count, subSites.Nodes.Count);
            TreeNode directory = subSites.Nodes.Cast<TreeNode>().Single(n => n.Text == "Site Directory");
            // The Site Directory's own SubSites was left empty at build and is filled on demand
            // here.
            TreeNode deeper = x.Open(directory, "SubSites");
            Assert.Equal(new[] { "elnoza", "Empty" }, Texts(deeper));

            // The master page gallery comes first; its customized page is red.
            TreeNode gallery = X.Text(web, "Document Libraries").Nodes[0];
            // Files in the master page gallery: the customized page is red, the other blue.
            Assert.Equal(new[] { Color.Red, Color.Blue }, X.Kids(x.Open(gallery, "Files")).Select(n => n.ForeColor));

            object shown = null;
            // The Properties container opens a properties dialog on the web instead of adding
            // children; the handler records the object shown and cancels.
            Assert.Empty(x.DoubleClick(X.Tag(web, "Properties"), form: f => { shown = ((DialogObjectPropertiesForm)f).SelectedObject; f.DialogResult = DialogResult.Cancel; }));
            Assert.Same(web.Tag, shown);
            Assert.Empty(X.Tag(web, "Properties").Nodes);

            TreeNode taxonomy = x.Open(web, "Taxonomy");
            // The taxonomy's first level has no tag, and the terms below it are Term objects shown
            // as "name [title - url]".
            Assert.Null(taxonomy.Nodes[0].Tag);
            TreeNode home = taxonomy.Nodes[0].Nodes[0];
            Assert.Equal("Home [Home Page - /Pages/default.aspx]", home.Text);
            Assert.IsType<Term>(home.Tag);

            // A subweb that inherits its permissions shows its parent's users and groups.
            TreeNode docs = Web(Url + "/Docs");
            // Docs inherits its permissions, so its Users and Groups match the root web's.
            Assert.Equal(new[] { @"Administrator [SYNOVIO\administrator - ID: 1]" }, Texts(x.Open(docs, "Users")));
            Assert.Equal(groups, Texts(x.Open(docs, "Groups")));
        }

        [Fact]
        public void FeatureAndJobContainers_ListActivatedAndAvailable()
        {
            TreeNode site = x.Tv.Nodes[1];
            TreeNode features = x.Open(site, "Site Features");
            // Activated features come first as SPFeature; definitions that can still be activated
            // follow as SPFeatureDefinition in green.
            Assert.IsAssignableFrom<SPFeature>(features.Nodes[0].Tag);
            Assert.IsAssignableFrom<SPFeatureDefinition>(features.Nodes[2].Tag);
            Assert.Equal(Color.Green, features.Nodes[2].ForeColor);
            // Web application features read "name - [id]" text.
            Assert.Contains("SpellChecking - [", Texts(x.Open(site, "Web Application Features"))[1]);

            // A feature whose definition is missing is shown by id, in red.
            TreeNode web = x.Open(x.Tv.Nodes[0], "Features");
            // With no definition the id stands in for the name, so it appears twice, in red.
            Assert.Equal("a67edadf-cfef-43d9-8051-a5084028bcc6 - [a67edadf-cfef-43d9-8051-a5084028bcc6]", web.Nodes[0].Text);
            Assert.Equal(Color.Red, web.Nodes[0].ForeColor);
            TreeNode docs = x.Open(X.Text(X.Tag(x.Tv.Nodes[0], "SubSites"), "Docs"), "Features");
            Assert.Equal(Color.Gray, X.Text(docs, "WikiPageHomePage").ForeColor);

            // Job definitions read "title - [name]" and hold the SPJobDefinition.
            TreeNode jobs = x.Open(site, "Job Definitions");
            Assert.Equal("Recycle Bin - [job-recycle-bin]", jobs.Nodes[0].Text);
            Assert.IsAssignableFrom<SPJobDefinition>(jobs.Nodes[0].Tag);
        }

        [Fact]
        public void FeatureAndTermWithoutSomeNames_AreListed()
        {
            // Adds a definition without DisplayName, one whose DisplayName repeats another's, and
            // a term with a navigation title but no target URL.
            XElement farm = SharePointStandIn.Farm.Document.Root;
            Guid unnamed = Guid.NewGuid(), repeated = Guid.NewGuid();
            farm.Descendants("FeatureDefinitions").Single().Add(
                new XElement("FeatureDefinition", new XAttribute("Id", unnamed), new XAttribute("Scope", "Site")),
                new XElement("FeatureDefinition", new XAttribute("Id", repeated), new XAttribute("DisplayName", "Reporting"), new XAttribute("Scope", "Site")));
            farm.Descendants("TermSet").First().Add(new XElement("Term", new XAttribute("Id", Guid.NewGuid()), new XAttribute("Name", "Contact"),
                new XElement("CustomProperty", new XAttribute("Name", "_Sys_Nav_Title"), new XAttribute("Value", "Contact Us"))));
            try
            {
                // Definitions not activated here, without a name or with a name another has, are listed in green.
                TreeNode features = x.Open(x.Tv.Nodes[1], "Site Features");
                // The two added definitions are picked out by id, since their texts can't tell
                // them apart.
                TreeNode[] added = X.Kids(features).Where(n => n.Tag is SPFeatureDefinition && (((SPFeatureDefinition)n.Tag).Id == unnamed || ((SPFeatureDefinition)n.Tag).Id == repeated)).ToArray();
                Assert.Equal(2, added.Length);
                Assert.All(added, n => Assert.Equal(Color.Green, n.ForeColor));

                // A navigation term with a title and no target url.
                Assert.Contains("Contact [Contact Us - ]", Texts(x.Open(x.Tv.Nodes[0], "Taxonomy").Nodes[0]));
            }
            finally
            {
                // Reloads the farm from the file next to the test assembly, dropping the added
                // elements for later tests.
                SharePointStandIn.Farm.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "farm.xml"));
            }
        }

        [Fact]
        public void ListContainers_ListTheListsObjects()
        {
            TreeNode web = Web(Url + "/Docs");
            TreeNode lib = X.Text(X.Text(web, "Document Libraries"), "Documents [");
            TreeNode list = X.Text(X.Tag(web, "Lists"), "Announcements [");

            Assert.Equal(new[] { "Project.Handlers.DocumentHandler [ItemAdded - 10000]" }, Texts(x.Open(lib, "Lib Event Handlers")));
            // Plain lists and libraries have their own handler containers; Announcements has none.
            Assert.Empty(x.Open(list, "List Event Handlers").Nodes);
            Assert.Equal(new[] { "Title [Title]", "Project Code [ProjectCode]" }, Texts(x.Open(lib, "Lib Columns")));
            TreeNode forms = x.Open(lib, "Lib Forms");
            // Forms list the display form and then views, with the path in brackets; the view node
            // holds an SPView.
            Assert.Equal(new[] { "PAGE_DISPLAYFORM [Documents/Forms/DispForm.aspx]", "All Documents [Documents/Forms/AllItems.aspx]" }, Texts(forms));
            Assert.IsAssignableFrom<SPView>(forms.Nodes[1].Tag);
            TreeNode workflows = x.Open(lib, "Lib Workflow Associations");
            Assert.Equal(new[] { "Approval ['Tasks' - 'Workflow History']", "Document Review 2013 ['DocumentReview']" }, Texts(workflows));
            // A 2013 workflow association is green and names its definition rather than task and
            // history lists.
            Assert.Equal(Color.Green, workflows.Nodes[1].ForeColor);

            TreeNode items = x.Open(lib, "Items");
            TreeNode doc1 = items.Nodes[0];
            Assert.StartsWith("1 - Doc1 [", doc1.Text);

            TreeNode files = x.Open(lib, "Files");
            // TreeNodeCollection.Find matches node names, not texts; file nodes are named by their
            // number, file name and item URL, so the name alone picks the right one.
            TreeNode file1 = files.Nodes.Find("1 - Doc1.txt [" + ((SPListItem)doc1.Tag).Url + "]", false).Single();
            Assert.EndsWith(" [None]", file1.Text);
            Assert.Equal(Color.Blue, file1.ForeColor);
            Assert.IsAssignableFrom<SPFile>(file1.Tag);

            // The root folder: its subfolders, and the items of one folder only.
            TreeNode root = X.Tag(lib, ((SPList)lib.Tag).RootFolder);
            Assert.Empty(x.DoubleClick(root));
            TreeNode archive = X.Text(root, "Archive [");
            Assert.IsAssignableFrom<SPFolder>(archive.Tag);
            Assert.Empty(x.DoubleClick(archive));
            // A folder gets Items and Files containers plus a node for each subfolder.
            Assert.Equal(new object[] { "Items", "Files" }, Tags(archive).Where(t => t is string));
            Assert.Equal(new[] { "2008" }, X.Kids(archive).Where(n => n.Tag is SPFolder).Select(n => ((SPFolder)n.Tag).Name));
            // Items hold this folder's items only, the folder 2008 and Old; sorted here since the
            // tree's order is not what is checked.
            Assert.Equal(new[] { "Old", "2008" }, x.Open(archive, "Items").Nodes.Cast<TreeNode>().Select(n => ((SPListItem)n.Tag).Title).OrderByDescending(t => t));
            Assert.Single(x.Open(archive, "Files").Nodes);
        }

        [Fact]
        public void ContentTypeItemAndFileContainers_ListTheirObjects()
        {
            TreeNode web = x.Tv.Nodes[0];
            TreeNode cts = x.Open(web, "Web Content Types");
            TreeNode ct = X.Text(X.Text(cts, "Project Content"), "Project Document");
            var explored = new List<ContentTypeEventArgs>();
            x.Ex.onExploreContentType += (s, e) => explored.Add(e);
            // Opening a content type raises onExploreContentType with its name and the site URL,
            // then adds three containers.
            Assert.Empty(x.DoubleClick(ct));
            Assert.Equal(new object[] { "ContentType Columns", "ContentType Event Handlers", "ContentType Workflow Associations" }, Tags(ct));
            Assert.Equal("Project Document", Assert.Single(explored).ContentType);
            Assert.Equal(Url, explored[0].SiteUrl);
            Assert.Equal(new[] { "Project.Handlers.ProjectDocumentHandler [ItemAdded - 10000]" }, Texts(x.Open(ct, "ContentType Event Handlers")));
            Assert.Equal(new[] { "Collect Feedback ['Tasks' - 'Workflow History']" }, Texts(x.Open(ct, "ContentType Workflow Associations")));

            TreeNode lib = X.Text(X.Text(Web(Url + "/SiteDirectory/elnoza"), "Document Libraries"), "Versioned Lib2 [");
            TreeNode plan = X.Text(x.Open(lib, "Items"), "1 - Plan [");
            TreeNode fields = x.Open(plan, "Item Fields");
            // Item fields show internal name, type and value, and hold SPField objects.
            Assert.Contains("ProjectCode [Type: Text - Value: 'P-100']", Texts(fields));
            Assert.IsAssignableFrom<SPField>(fields.Nodes[0].Tag);
            string[] versions = Texts(x.Open(plan, "Item Versions"));
            Assert.Equal(3, versions.Length);
            // Each version reads "label [VersionId - IsCurrentVersion - Level]"; the current 3.0
            // is published.
            Assert.Contains("3.0 [VersionId: 1536 - IsCurrentVersion: True - Level: Published]", versions);

            TreeNode file = x.Open(lib, "Files").Nodes.Cast<TreeNode>().Single(n => ((SPFile)n.Tag).Name == "Plan.txt");
            // The file's versions read the same as its item's.
            Assert.Equal(versions, Texts(x.Open(file, "File Versions")));

            // An item's handlers are its list's.
            TreeNode docs = X.Text(X.Text(Web(Url + "/Docs"), "Document Libraries"), "Documents [");
            TreeNode doc1 = x.Open(docs, "Items").Nodes[0];
            // An item has no handlers of its own; its container lists the Documents library's.
            Assert.Equal(new[] { "Project.Handlers.DocumentHandler [ItemAdded - 10000]" }, Texts(x.Open(doc1, "Item Event Handlers")));

            // Classic workflows, then 2013 instances in green.
            TreeNode flows = x.Open(doc1, "Item Workflows");
            // Classic workflows come first with their state, then 2013 instances by id, green and
            // wrapped in WorkflowInstance.
            Assert.StartsWith("Approval [Completed: False - Locked: False - InternalState: Running - HasNewEvents: False]", flows.Nodes[0].Text);
            Assert.StartsWith("6178c5cf-658c-4a23-979c-d880a2b64b9e [Status: Started - UserStatus: Waiting for review", flows.Nodes[1].Text);
            Assert.IsType<MOSSControls.WrapperClasses.WorkflowInstance>(flows.Nodes[1].Tag);
            Assert.Equal(Color.Green, flows.Nodes[1].ForeColor);
            TreeNode doc1File = X.Kids(x.Open(docs, "Files")).Single(n => ((SPFile)n.Tag).Name == "Doc1.txt");
            // The file's workflows match its item's.
            Assert.Equal(Texts(flows), Texts(x.Open(doc1File, "File Workflows")));
        }

        [Fact]
        public void ObjectNodes_ReRootRebuildOrExpand()
        {
            TreeNode web = x.Tv.Nodes[0];
            TreeNode list = X.Text(X.Tag(web, "Lists"), "Customers [");
            int kids = list.Nodes.Count;
            // A list node already holds its containers; double-clicking it adds none and leaves
            // the tree rooted on the same web.
            Assert.Empty(x.DoubleClick(list));
            Assert.Equal(kids, list.Nodes.Count);
            Assert.Same(web.Tag, x.Tv.Nodes[0].Tag);

            TreeNode group = X.Text(x.Open(web, "Groups"), "Portal Members");
            Assert.Empty(x.DoubleClick(group));
            // A group lists its members sorted by name.
            Assert.Equal(new[] { @"Test Two [SYNOVIO\test2 - ID: 8]", @"User One [SYNOVIO\user1 - ID: 7]" }, Texts(group));

            TreeNode home = x.Open(web, "Taxonomy").Nodes[0].Nodes[0];
            // Cleared first so the double-click has to rebuild the term's children.
            home.Nodes.Clear();
            Assert.Empty(x.DoubleClick(home));
            Assert.Equal(new[] { "Documents [All Documents - /Docs]" }, Texts(home));

            // A web node re-roots the tree on that web; the site node on the site collection.
            Assert.Empty(x.DoubleClick(X.Text(X.Tag(web, "SubSites"), "Docs")));
            Assert.Equal(Url + "/Docs", ((SPWeb)x.Tv.Nodes[0].Tag).Url);
            Assert.Equal(Url + "/Docs", x.Ex.URL);
            // The site collection node, second at the top level, re-roots back on the root web.
            Assert.Empty(x.DoubleClick(x.Tv.Nodes[1]));
            Assert.Equal(Url, ((SPWeb)x.Tv.Nodes[0].Tag).Url);
        }

        [Fact]
        public void JobNode_EditsTheSchedule()
        {
            // Loaded first so the job starts from the schedule in the farm file, whatever an
            // earlier test changed.
            SharePointStandIn.Farm.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "farm.xml"));
            try
            {
                // Connected again after loading so the tree holds the reloaded job.
                x.Connect();
                TreeNode job = X.Text(x.Open(x.Tv.Nodes[1], "Job Definitions"), "Recycle Bin");
                HelperContainerJobDefinition shown = null;
                Assert.Empty(x.DoubleClick(job, form: X.Input<HelperContainerJobDefinition>(h =>
                {
                    shown = h;
                    // The dialog opens on the current daily schedule and is switched to a minute
                    // schedule with new begin, end and interval.
                    Assert.Equal(HelperContainerJobDefinition.JobSchedulerTypeEnum.Daily, h.SchedulerType);
                    h.SchedulerType = HelperContainerJobDefinition.JobSchedulerTypeEnum.Minute;
                    h.Begin = 5;
                    h.End = 50;
                    h.Interval = 10;
                })));
                // Fields the edit did not touch keep the values read from the daily schedule.
                Assert.Equal(2, shown.BeginHour);
                Assert.Equal(30, shown.EndMinute);
                var schedule = Assert.IsType<SPMinuteSchedule>(((SPJobDefinition)job.Tag).Schedule);
                Assert.Equal(10, schedule.Interval);
                // After OK the job's schedule is a minute schedule whose End became EndSecond and
                // whose Interval was kept.
                Assert.Equal(50, schedule.EndSecond);

                // Weekly is refused; Cancel changes nothing.
                Assert.Equal(new[] { "Schedule type is not supported yet." }, x.DoubleClick(job, form: X.Input<HelperContainerJobDefinition>(h => h.SchedulerType = HelperContainerJobDefinition.JobSchedulerTypeEnum.Weekly)));
                // Without a form handler Modal cancels the dialog, which leaves the minute
                // schedule as it was.
                Assert.Empty(x.DoubleClick(job));
                Assert.IsType<SPMinuteSchedule>(((SPJobDefinition)job.Tag).Schedule);
            }
            finally
            {
                // Reloaded again so the schedule change stays out of later tests.
                SharePointStandIn.Farm.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "farm.xml"));
            }
        }
    }
}
