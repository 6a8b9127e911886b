/*
 * Fills the clicked tree node with child nodes read on demand from the SharePoint object model.
 * Placeholder nodes carry a string tag naming what they should list, and the SharePoint object
 * they describe sits in the tag of their parent node, or for some keys the grandparent. The first
 * switch reads that object and adds one child per event receiver, content type, field, file, form,
 * workflow, version, user, group, alert or job. Nodes whose tag is itself a SharePoint object go
 * through a second chain that rebuilds their children or reloads the tree. New children are tagged
 * with an object or a new string key, so double-clicking them comes back here.
 */
#pragma warning disable 1591

namespace MOSSControls
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Web.Services.Protocols;
    using System.Windows.Forms;
    using Microsoft.Office.Workflow.Tasks;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Publishing;
    using Microsoft.SharePoint.Taxonomy;
    using Microsoft.SharePoint.Workflow;
    using Microsoft.SharePoint.WorkflowServices;
    using System.DirectoryServices;

    public partial class SPSiteExplorer : UserControl, IDisposable
    {
   /// <summary>
   /// Runs on every double-click, so most cases clear the node's existing children before adding
   /// new ones; otherwise repeated clicks would stack duplicate entries. The SubSites and property
   /// cases are the exceptions.
   /// </summary>
   private void tvItems_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            try
            {
                // The enumerations below call into SharePoint and can take a while, so a wait
                // cursor is shown; the finally block restores it whether or not an exception
                // occurs.
                this.Cursor = Cursors.WaitCursor;

                #region Explore SharePoint
                // A node with no tag skips the switch. It also matches none of the type checks
                // further down, so only the after-select callback runs for it.
                if (e.Node.Tag != null)
                {
                    // For string placeholder tags this yields the key itself. Tags of other types
                    // are converted too, and the switch acts only when the resulting text equals
                    // one of its case labels.
                    string sNodeType = e.Node.Tag.ToString();

                    switch (sNodeType)
                    {
                        // Expects the parent node to be tagged with an SPContentType; any other
                        // tag makes the cast throw, and the catch block reports the exception.
                        case "ContentType Event Handlers":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPContentType ctet = (SPContentType)e.Node.Parent.Tag;
                            if (ctet.EventReceivers != null)
                            {
                                foreach (SPEventReceiverDefinition evt in ctet.EventReceivers)
                                {
                                    // The label shows the receiver class, event type and sequence
                                    // number, for example "MyReceiver [ItemAdded - 10000]"; the
                                    // definition itself is kept in the tag.
                                    TreeNode evtitem = e.Node.Nodes.Add(string.Format("{0} [{1} - {2}]", evt.Class, evt.Type, evt.SequenceNumber.ToString()));
                                    evtitem.Tag = evt;
                                    evtitem.ImageIndex = 10;
                                    evtitem.SelectedImageIndex = 10;
                                }
                            }
                            break;
                        // Same listing as the content type case, but it reads the receivers
                        // registered on the SPWeb in the parent tag.
                        case "Web Event Handlers":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPWeb Webeh = (SPWeb)e.Node.Parent.Tag;
                            foreach (SPEventReceiverDefinition evt in Webeh.EventReceivers)
                            {
                                TreeNode item = e.Node.Nodes.Add(string.Format("{0} [{1} - {2}]", evt.Class, evt.Type, evt.SequenceNumber.ToString()));
                                item.Tag = evt;
                                item.ImageIndex = 10;
                                item.SelectedImageIndex = 10;
                            }
                            break;
                        // The parent tag is cast to SPDocumentLibrary, so this key only works
                        // under a library node; a plain list parent throws.
                        case "Lib Event Handlers":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPDocumentLibrary hdlib = (SPDocumentLibrary)e.Node.Parent.Tag;
                            foreach (SPEventReceiverDefinition evt in hdlib.EventReceivers)
                            {
                                TreeNode item = e.Node.Nodes.Add(string.Format("{0} [{1} - {2}]", evt.Class, evt.Type, evt.SequenceNumber.ToString()));
                                item.Tag = evt;
                                item.ImageIndex = 10;
                                item.SelectedImageIndex = 10;
                            }
                            break;
                        // Each content type of the library becomes a child node tagged with the
                        // content type. Double-clicking one of these children reaches the
                        // SPContentType branch further down.
                        case "Lib Content Types":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPDocumentLibrary cntlib = (SPDocumentLibrary)e.Node.Parent.Tag;
                            foreach (SPContentType ctype in cntlib.ContentTypes)
                            {
                                TreeNode item = e.Node.Nodes.Add(ctype.Name);
                                item.Tag = ctype;
                                item.ImageIndex = 8;
                                item.SelectedImageIndex = 8;
                            }
                            break;
                        // Fields are labelled "Title [StaticName]", for example "Created By
                        // [Author]", which shows the display name and the internal name side by
                        // side.
                        case "Lib Columns":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPDocumentLibrary cololib = (SPDocumentLibrary)e.Node.Parent.Tag;
                            foreach (SPField colist in cololib.Fields)
                            {
                                TreeNode item = e.Node.Nodes.Add(string.Format("{0} [{1}]", colist.Title, colist.StaticName));
                                item.Tag = colist;
                                item.ImageIndex = 8;
                                item.SelectedImageIndex = 8;
                            }
                            break;
                        // The files come from one of three places. If the parent is a library, all
                        // of its items are listed. If the parent is a folder, only that folder's
                        // items are listed. If the grandparent is a library, its root folder is
                        // listed. flib remembers the folder for the fallback further down.
                        case "Files":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPListItemCollection itemslib = null;
                            SPFolder flib = null;
                            if (e.Node.Parent.Tag is SPDocumentLibrary)
                            {
                                SPDocumentLibrary filesLib = (SPDocumentLibrary)e.Node.Parent.Tag;
                                itemslib = filesLib.Items;
                            }
                            else if (e.Node.Parent.Tag is SPFolder)
                            {
                                SPFolder fld = (SPFolder)e.Node.Parent.Tag;
                                itemslib = this.GetFolderItems(fld);
                                flib = fld;
                            }
                            else if (e.Node.Parent.Parent.Tag is SPDocumentLibrary)
                            {
                                SPDocumentLibrary fld = (SPDocumentLibrary)e.Node.Parent.Parent.Tag;
                                itemslib = this.GetFolderItems(fld.RootFolder);
                                flib = fld.RootFolder;
                            }
                            // If none of the three branches matched, itemslib stays null,
                            // enumerating it throws, and the catch block shows the exception.
                            foreach (SPListItem itemFile in itemslib)
                            {
                                // Items whose File is null are not shown, so only entries backed
                                // by a file get a node.
                                if (itemFile.File != null)
                                {
                                    // TreeNodeCollection.Add(key, text) takes the first string as
                                    // the node's key and the second as its visible text. For item
                                    // 7 at "Shared Documents/a.docx", the key is "7 - a.docx
                                    // [Shared Documents/a.docx]" and the text is "Shared
                                    // Documents/a.docx [None]".
                                    TreeNode item = e.Node.Nodes.Add(string.Format("{0} - {1} [{2}]", itemFile.ID, itemFile.File.Name, itemFile.Url), string.Format("{0} [{1}]", itemFile.Url, itemFile.File.CustomizedPageStatus.ToString()));
                                    item.Tag = itemFile.File;
                                    item.ImageIndex = 14;
                                    item.SelectedImageIndex = 14;
                                    // Uncustomized files are blue and customized files are red.
                                    // Any other status keeps the tree's default colour.
                                    switch (itemFile.File.CustomizedPageStatus)
                                    {
                                        case SPCustomizedPageStatus.None:
                                            item.ForeColor = System.Drawing.Color.Blue;
                                            break;
                                        case SPCustomizedPageStatus.Customized:
                                            item.ForeColor = System.Drawing.Color.Red;
                                            break;
                                    }

                                    // These three placeholders hold only string keys.
                                    // Double-clicking one returns to this switch with this file
                                    // node as the parent, and the file-level cases read the SPFile
                                    // from its tag.
                                    TreeNode fei = item.Nodes.Add("Event Handlers");
                                    fei.Tag = "File Event Handlers";

                                    TreeNode fwi = item.Nodes.Add("Workflows");
                                    fwi.Tag = "File Workflows";
                                    fwi.ImageIndex = 35;
                                    fwi.SelectedImageIndex = 35;

                                    TreeNode fvi = item.Nodes.Add("Versions");
                                    fvi.Tag = "File Versions";
                                }
                            }
                            // Fallback when the item query returned nothing but the folder still
                            // holds files. The SPFile objects are then read straight from the
                            // folder. flib is set only by the folder and grandparent-library
                            // branches, so a direct library parent never takes this path.
                            if (itemslib.Count == 0 && flib != null && flib.Files.Count > 0)
                            {
                                foreach (SPFile itemFile in flib.Files)
                                {
                                    if (itemFile != null)
                                    {
                                        // Here the first slot of the key is the SPFile object
                                        // itself, formatted through its ToString, because no list
                                        // item ID is available. These nodes get no Event Handlers,
                                        // Workflows or Versions placeholders.
                                        TreeNode item = e.Node.Nodes.Add(string.Format("{0} - {1} [{2}]", itemFile, itemFile.Name, itemFile.Url), string.Format("{0} [{1}]", itemFile.Url, itemFile.CustomizedPageStatus.ToString()));
                                        item.Tag = itemFile;
                                        item.ImageIndex = 14;
                                        item.SelectedImageIndex = 14;
                                        switch (itemFile.CustomizedPageStatus)
                                        {
                                            case SPCustomizedPageStatus.None:
                                                item.ForeColor = System.Drawing.Color.Blue;
                                                break;
                                            case SPCustomizedPageStatus.Customized:
                                                item.ForeColor = System.Drawing.Color.Red;
                                                break;
                                        }
                                    }
                                }
                            }
                            break;
                        // Folder nodes are built by BindFolders starting at the library's root
                        // folder. Double-clicking a resulting SPFolder node goes through the
                        // SPFolder branch below.
                        case "Lib Folders":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPDocumentLibrary lib = (SPDocumentLibrary)e.Node.Parent.Tag;
                            this.BindFolders(e.Node, lib.RootFolder);
                            break;
                        case "List Folders":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPList lis = (SPList)e.Node.Parent.Tag;
                            this.BindFolders(e.Node, lis.RootFolder);
                            break;
                        // Forms and views are listed together under one node: forms first,
                        // labelled by form type and URL, then views, labelled by title and URL.
                        // Each node's tooltip repeats the URL.
                        case "List Forms":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPList liformsstf = (SPList)e.Node.Parent.Tag;
                            foreach (SPForm fo in liformsstf.Forms)
                            {
                                TreeNode item = e.Node.Nodes.Add(string.Format("{0} [{1}]", fo.Type.ToString(), fo.Url));
                                item.Tag = fo;
                                item.ImageIndex = 0;
                                item.SelectedImageIndex = 0;
                                item.ToolTipText = fo.Url;
                            }
                            foreach (SPView vi in liformsstf.Views)
                            {
                                TreeNode item = e.Node.Nodes.Add(string.Format("{0} [{1}]", vi.Title, vi.Url));
                                item.Tag = vi;
                                item.ImageIndex = 0;
                                item.SelectedImageIndex = 0;
                                item.ToolTipText = vi.Url;
                            }
                            break;
                        // Same as the list case. The parent is cast to SPList, which a library
                        // also satisfies.
                        case "Lib Forms":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPList liforms = (SPList)e.Node.Parent.Tag;
                            foreach (SPForm fo in liforms.Forms)
                            {
                                TreeNode item = e.Node.Nodes.Add(string.Format("{0} [{1}]", fo.Type.ToString(), fo.Url));
                                item.Tag = fo;
                                item.ImageIndex = 0;
                                item.SelectedImageIndex = 0;
                                item.ToolTipText = fo.Url;
                            }
                            foreach (SPView vi in liforms.Views)
                            {
                                TreeNode item = e.Node.Nodes.Add(string.Format("{0} [{1}]", vi.Title, vi.Url));
                                item.Tag = vi;
                                item.ImageIndex = 0;
                                item.SelectedImageIndex = 0;
                                item.ToolTipText = vi.Url;
                            }
                            break;
                        case "List Event Handlers":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPList liE = (SPList)e.Node.Parent.Tag;
                            foreach (SPEventReceiverDefinition evt in liE.EventReceivers)
                            {
                                TreeNode item = e.Node.Nodes.Add(string.Format("{0} [{1} - {2}]", evt.Class, evt.Type, evt.SequenceNumber.ToString()));
                                item.Tag = evt;
                                item.ImageIndex = 10;
                                item.SelectedImageIndex = 10;
                            }
                            break;
                        // Mirrors the Files case with the same three possible parents: the list's
                        // own items, a folder's items, or the items of the grandparent list's root
                        // folder. BindListItems receives null if none of the parents matched.
                        case "Items":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPListItemCollection items = null;
                            if (e.Node.Parent.Tag is SPList)
                            {
                                SPList li = (SPList)e.Node.Parent.Tag;
                                items = li.Items;
                            }
                            else if (e.Node.Parent.Tag is SPFolder)
                            {
                                SPFolder parentFolder = e.Node.Parent.Tag as SPFolder;
                                items = this.GetFolderItems(parentFolder);
                            }
                            else if (e.Node.Parent.Parent.Tag is SPList)
                            {
                                SPList parentList = e.Node.Parent.Parent.Tag as SPList;
                                items = this.GetFolderItems(parentList.RootFolder);
                            }
                            this.BindListItems(e.Node.Nodes, items);
                            break;
                        // Lists the receivers of the item's parent list, not receivers specific to
                        // this item. Every item in the same list therefore shows the same entries.
                        case "Item Event Handlers":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPListItem item4E = (SPListItem)e.Node.Parent.Tag;
                            SPList itE = item4E.ParentList;
                            foreach (SPEventReceiverDefinition evt in itE.EventReceivers)
                            {
                                TreeNode item = e.Node.Nodes.Add(string.Format("{0} [{1} - {2}]", evt.Class, evt.Type, evt.SequenceNumber.ToString()));
                                item.Tag = evt;
                                item.ImageIndex = 10;
                                item.SelectedImageIndex = 10;
                            }
                            break;
                        // Reads receivers from the SPFile stored by the Files case on the parent
                        // node.
                        case "File Event Handlers":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPFile item4FE = (SPFile)e.Node.Parent.Tag;
                            foreach (SPEventReceiverDefinition evt in item4FE.EventReceivers)
                            {
                                TreeNode item = e.Node.Nodes.Add(string.Format("{0} [{1} - {2}]", evt.Class, evt.Type, evt.SequenceNumber.ToString()));
                                item.Tag = evt;
                                item.ImageIndex = 10;
                                item.SelectedImageIndex = 10;
                            }
                            break;
                        case "List Content Types":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPList lict = (SPList)e.Node.Parent.Tag;
                            foreach (SPContentType ctype in lict.ContentTypes)
                            {
                                TreeNode item = e.Node.Nodes.Add(ctype.Name);
                                item.Tag = ctype;
                                item.ImageIndex = 8;
                                item.SelectedImageIndex = 8;
                            }
                            break;
                        case "List Columns":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPList lico = (SPList)e.Node.Parent.Tag;
                            foreach (SPField colist in lico.Fields)
                            {
                                TreeNode item = e.Node.Nodes.Add(string.Format("{0} [{1}]", colist.Title, colist.StaticName));
                                item.Tag = colist;
                                item.ImageIndex = 8;
                                item.SelectedImageIndex = 8;
                            }
                            break;
                        // Building the child nodes is left to BindContentTypes. The false argument
                        // is passed as given.
                        case "Web Content Types":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPWeb Webct = (SPWeb)e.Node.Parent.Tag;
                            this.BindContentTypes(Webct, e.Node, false);
                            break;
                        case "Web Columns":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPWeb Webcol = (SPWeb)e.Node.Parent.Tag;
                            this.BindColumns(Webcol, e.Node);
                            break;
                        // Unlike most cases, the source comes from the class's site field rather
                        // than from the node tree, so the list reflects whichever site collection
                        // that field holds at the time of the click.
                        case "Web Application Features":
                            #region Web Application Features
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();

                            this.BindFeatures(e.Node, site.WebApplication.Features, SPFeatureScope.WebApplication);
                            #endregion
                            break;
                        case "Site Features":
                            #region Site Features
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();

                            this.BindFeatures(e.Node, site.Features, SPFeatureScope.Site);
                            #endregion
                            break;
                        // The bare "Features" key means web-scoped features. It requires an SPWeb
                        // in the parent tag.
                        case "Features":
                            #region Web Features
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();

                            this.BindFeatures(e.Node, ((SPWeb)e.Node.Parent.Tag).Features, SPFeatureScope.Web);
                            #endregion
                            break;
                        case "ContentType Columns":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPContentType ctcol = (SPContentType)e.Node.Parent.Tag;
                            foreach (SPField colist in ctcol.Fields)
                            {
                                TreeNode item = e.Node.Nodes.Add(string.Format("{0} [{1}]", colist.Title, colist.StaticName));
                                item.Tag = colist;
                                item.ImageIndex = 8;
                                item.SelectedImageIndex = 8;
                            }
                            break;
                        // Both keys share one path and the parent is cast to SPList, so it serves
                        // libraries too. Classic associations are listed first; then
                        // workflow-services subscriptions for the same list ID are appended in
                        // green, which tells the two kinds apart in the tree.
                        case "List Workflow Associations":
                        case "Lib Workflow Associations":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPList lst = (SPList)e.Node.Parent.Tag;
                            foreach (SPWorkflowAssociation wfA in lst.WorkflowAssociations)
                            {
                                // The label shows the association name followed by its task and
                                // history list titles in quotes, for example "Approval ['Tasks' -
                                // 'Workflow History']".
                                TreeNode item = e.Node.Nodes.Add(string.Format("{0} ['{1}' - '{2}']", wfA.Name, wfA.TaskListTitle, wfA.HistoryListTitle));
                                item.Tag = wfA;
                                item.ImageIndex = 34;
                                item.SelectedImageIndex = 34;
                            }

                            // The manager is built for the list's parent web, and its subscription
                            // service is asked for subscriptions bound to this list's ID.
                            WorkflowServicesManager wsm = new WorkflowServicesManager(lst.ParentWeb);
                            if (wsm != null)
                            {
                                var ws = wsm.GetWorkflowSubscriptionService();
                                if (ws != null)
                                {
                                    var subscriptions = ws.EnumerateSubscriptionsByList(lst.ID);
                                    if (subscriptions != null)
                                    {
                                        foreach (WorkflowSubscription subscription in subscriptions)
                                        {
                                            TreeNode item = e.Node.Nodes.Add(string.Format("{0} ['{1}']", subscription.Name, subscription.StatusFieldName));
                                            item.Tag = subscription;
                                            item.ImageIndex = 34;
                                            item.SelectedImageIndex = 34;
                                            item.ForeColor = System.Drawing.Color.Green;
                                        }
                                    }
                                }
                            }

                            break;
                        // Classic associations attached directly to the content type in the parent
                        // tag. Subscription-based workflows are not queried here.
                        case "ContentType Workflow Associations":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPContentType cnt = (SPContentType)e.Node.Parent.Tag;
                            foreach (SPWorkflowAssociation wfCTA in cnt.WorkflowAssociations)
                            {
                                TreeNode item = e.Node.Nodes.Add(string.Format("{0} ['{1}' - '{2}']", wfCTA.Name, wfCTA.TaskListTitle, wfCTA.HistoryListTitle));
                                item.Tag = wfCTA;
                                item.ImageIndex = 10;
                                item.SelectedImageIndex = 10;
                            }
                            break;
                        case "Item Fields":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPListItem itf = (SPListItem)e.Node.Parent.Tag;
                            foreach (SPField tfield in itf.Fields)
                            {
                                // The value is read through the item indexer by field ID.
                                // string.Format renders a null value as an empty string, so an
                                // unset field shows as "Value: ''".
                                TreeNode item = e.Node.Nodes.Add(string.Format("{0} [Type: {1} - Value: '{2}']", tfield.InternalName, tfield.TypeAsString, itf[tfield.Id]));
                                item.Tag = tfield;
                                item.ImageIndex = 14;
                                item.SelectedImageIndex = 14;
                            }
                            break;
                        // The parent tag is either an SPListItem, or an SPFile whose Item is used.
                        // Any other tag type throws on the cast. Labels read like "2.0 [VersionId:
                        // 1024 - IsCurrentVersion: True - Level: Published]", where 512 VersionId
                        // units make one major version.
                        case "File Versions":
                        case "Item Versions":
                            #region Versions
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();

                            SPListItem item4V = null;

                            if (e.Node.Parent.Tag is SPListItem)
                                item4V = (SPListItem)e.Node.Parent.Tag;
                            else
                                item4V = ((SPFile)e.Node.Parent.Tag).Item;

                            foreach (SPListItemVersion itemversion in item4V.Versions)
                            {
                                TreeNode item = e.Node.Nodes.Add(string.Format("{0} [VersionId: {1} - IsCurrentVersion: {2} - Level: {3}]", itemversion.VersionLabel, itemversion.VersionId, itemversion.IsCurrentVersion, itemversion.Level.ToString()));
                                item.Tag = itemversion;
                                item.ImageIndex = 14;
                                item.SelectedImageIndex = 14;
                            }
                            #endregion
                            break;
                        // Resolves the item the same way as the versions case. Classic SPWorkflow
                        // instances are listed by their association's name; then instances from
                        // the workflow services are appended in green.
                        case "File Workflows":
                        case "Item Workflows":
                            #region Workflows
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();

                            SPListItem item4W = null;

                            if (e.Node.Parent.Tag is SPListItem)
                                item4W = (SPListItem)e.Node.Parent.Tag;
                            else
                                item4W = ((SPFile)e.Node.Parent.Tag).Item;

                            foreach (SPWorkflow itemworkflow in item4W.Workflows)
                            {
                                TreeNode item = e.Node.Nodes.Add(string.Format("{0} [Completed: {1} - Locked: {2} - InternalState: {3} - HasNewEvents: {4}]", itemworkflow.ParentAssociation.Name, itemworkflow.IsCompleted, itemworkflow.IsLocked, itemworkflow.InternalState.ToString(), itemworkflow.HasNewEvents));
                                item.Tag = itemworkflow;
                                item.ImageIndex = 10;
                                item.SelectedImageIndex = 10;
                            }

                            // The instance service is obtained from a manager bound to the item's
                            // web. Instances are looked up by the parent list's ID together with
                            // the item's ID.
                            WorkflowServicesManager wsmItem = new WorkflowServicesManager(item4W.Web);

                            var wis = wsmItem.GetWorkflowInstanceService();

                            WorkflowInstanceCollection instances = wis.EnumerateInstancesForListItem(item4W.ParentList.ID, item4W.ID);

                            foreach (WorkflowInstance instance in instances)
                            {
                                TreeNode item = e.Node.Nodes.Add(string.Format("{0} [Status: {1} - UserStatus: {2} - LastUpdated: {3} - FaultInfo: {4}]", instance.Id, instance.Status, instance.UserStatus, instance.LastUpdated, instance.FaultInfo));
                                // Each node's tag wraps both the instance and the service it came
                                // from, rather than the bare instance.
                                item.Tag = new WrapperClasses.WorkflowInstance(instance, wis);
                                item.ImageIndex = 10;
                                item.SelectedImageIndex = 10;
                                item.ForeColor = System.Drawing.Color.Green;
                            }
                            #endregion
                            break;
                        // Children are added only when the node is empty and nothing is cleared,
                        // so once subsites are loaded, later double-clicks leave them as they are.
                        // The depth of automatic loading comes from _maxSubSiteLevelAutoRetrieve.
                        case "SubSites":
                            if (e.Node.Nodes.Count == 0) this.AddWebs(e.Node, ((SPWeb)e.Node.Parent.Tag).Webs, this._maxSubSiteLevelAutoRetrieve);
                            break;
                        case "Job Definitions":

                            #region Job Definitions
                            // Jobs are shown sorted by title. A list of keys is sorted, and a
                            // dictionary maps each key back to the job's Guid so the job can be
                            // fetched again afterwards.
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();

                            TreeNode jobsNode = e.Node;
                            List<string> _keys = new List<string>();
                            Dictionary<string, Guid> _jobGuids = new Dictionary<string, Guid>();
                            foreach (SPJobDefinition jb in site.WebApplication.JobDefinitions)
                            {
                                // The key starts as the plain title. string.Copy yields a separate
                                // string instance with the same text.
                                string key = string.Copy(jb.Title);

                                // Only the first job with a given title keeps the plain title as
                                // its key. For three jobs titled "Backup" with IDs g1, g2 and g3,
                                // the keys become "Backup", "Backup~~~g2" and "Backup~~~g3", so
                                // Dictionary.Add does not throw on duplicates.
                                if (_keys.Contains(jb.Title))
                                    key = string.Format("{0}~~~{1}", jb.Title, jb.Id.ToString());

                                _keys.Add(key);
                                _jobGuids.Add(key, jb.Id);
                            }
                            // List<string>.Sort uses the default culture-aware comparer. Duplicate
                            // titles therefore appear right after their plain-titled first
                            // occurrence.
                            _keys.Sort();

                            foreach (string key in _keys)
                            {
                                string _key = key;

                                // Each job is fetched again through the collection's Guid indexer;
                                // the objects from the first loop are not kept.
                                SPJobDefinition jb = site.WebApplication.JobDefinitions[_jobGuids[_key]];

                                // The label pairs the display title with the job's internal name,
                                // for example "Backup - [job-backup]".
                                TreeNode joblist = jobsNode.Nodes.Add(string.Format("{0} - [{1}]", jb.Title, jb.Name));
                                joblist.Tag = jb;
                                joblist.ImageIndex = 27;
                                joblist.SelectedImageIndex = 27;
                            }
                            #endregion
                            break;
                        case "Groups":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            // A root web lists its Groups, while any other web lists the site
                            // collection's SiteGroups.
                            SPWeb wweg = (SPWeb)e.Node.Parent.Tag;
                            if (wweg.IsRootWeb) this.BindGroups(wweg.Groups, e.Node);
                            else this.BindGroups(wweg.SiteGroups, e.Node);
                            break;
                        case "Users":
                            // Three keys list different SPWeb user collections through the same
                            // BindUsers helper: Users here, AllUsers and SiteUsers in the next two
                            // cases.
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPWeb wwe = (SPWeb)e.Node.Parent.Tag;
                            this.BindUsers(wwe.Users, e.Node);
                            break;
                        case "AllUsers":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPWeb wwa = (SPWeb)e.Node.Parent.Tag;
                            this.BindUsers(wwa.AllUsers, e.Node);
                            break;
                        case "SiteUsers":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            SPWeb wws = (SPWeb)e.Node.Parent.Tag;
                            this.BindUsers(wws.SiteUsers, e.Node);
                            break;
                        case "User Alerts":
                        case "Alerts":
                            // The parent may be an SPUser, which lists that user's alerts, or an
                            // SPWeb, which lists the web's alerts. Any other parent leaves the
                            // node empty after the clear.
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            if (e.Node.Parent.Tag is SPUser)
                            {
                                SPUser user = (SPUser)e.Node.Parent.Tag;
                                this.BindUserAlerts(user.Alerts, e.Node);
                            }
                            else if (e.Node.Parent.Tag is SPWeb)
                            {
                                SPWeb alertsWeb = (SPWeb)e.Node.Parent.Tag;
                                this.BindUserAlerts(alertsWeb.Alerts, e.Node);
                            }
                            break;
                        case "Properties":
                        case "List Properties":
                        case "Lib Properties":
                            // Children are not cleared here. The parent node's tag, whatever its
                            // type, is handed to BindProperties for display.
                            this.BindProperties(e.Node.Parent.Tag);
                            break;
                        case "Taxonomy":
                            if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                            // The parent must be an SPWeb. Building the term hierarchy is left to
                            // BindTaxonomy.
                            SPWeb wtax = (SPWeb)e.Node.Parent.Tag;
                            this.BindTaxonomy(wtax, e.Node);
                            break;
                    }
                }
                #endregion

                #region Explore Tree
                // Second stage: these checks run after the switch for every double-click. They act
                // only when the tag is a SharePoint object, so string placeholder tags match none
                // of them.
                if (e.Node.Tag is SPContentType)
                {
                    if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                    // A content type node gets three placeholders. Their keys lead back to the
                    // ContentType Columns, Event Handlers and Workflow Associations cases above.
                    TreeNode ctfields = e.Node.Nodes.Add("Columns");
                    ctfields.Tag = "ContentType Columns";
                    ctfields.ImageIndex = 0;
                    ctfields.SelectedImageIndex = 0;
                    TreeNode ctevts = e.Node.Nodes.Add("Event Handlers");
                    ctevts.Tag = "ContentType Event Handlers";
                    ctevts.ImageIndex = 0;
                    ctevts.SelectedImageIndex = 0;
                    TreeNode ctwfs = e.Node.Nodes.Add("Workflow Associations");
                    ctwfs.Tag = "ContentType Workflow Associations";
                    ctwfs.ImageIndex = 0;
                    ctwfs.SelectedImageIndex = 0;

                    // Subscribers are notified with the URL currently in the address box and the
                    // content type's name.
                    this.OnExploreContentType(new ContentTypeEventArgs(this.txtURL.Text, ((SPContentType)e.Node.Tag).Name));
                }
                else if (e.Node.Tag is SPJobDefinition)
                {
                    #region Job Definitions
                    if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();

                    // The job's schedule is looked up first, and the job and schedule are then
                    // passed on together to UpdateJobDefinition.
                    this.UpdateJobDefinition(e.Node.Tag as SPJobDefinition, this.GetJobSchedule(e.Node.Tag as SPJobDefinition));
                    #endregion

                }
                else if (e.Node.Tag is SPSite)
                {
                    if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                    // A site or web node is not expanded in place. The whole tree is reloaded from
                    // that object's URL.
                    this.RefreshTree(((SPSite)e.Node.Tag).Url);
                }
                else if (e.Node.Tag is SPWeb)
                {
                    if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                    this.RefreshTree(((SPWeb)e.Node.Tag).Url);
                }
                else if (e.Node.Tag is SPList)
                {
                    if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                    // List nodes are rebuilt by BindList with null as the second argument and this
                    // node as the target.
                    this.BindList(e.Node.Tag as SPList, null, e.Node);
                }
                else if (e.Node.Tag is SPFolder)
                {
                    if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                    this.BindFolders(e.Node, e.Node.Tag as SPFolder);
                }
                else if (e.Node.Tag is SPGroup)
                {
                    // A group node is filled with the group's members using the same helper as the
                    // user cases.
                    if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                    SPGroup grp = (SPGroup)e.Node.Tag;
                    this.BindUsers(grp.Users, e.Node);
                }
                else if (e.Node.Tag is Term)
                {
                    if (e.Node.Nodes.Count > 0) e.Node.Nodes.Clear();
                    Term term = (Term)e.Node.Tag;
                    // Child terms are bound under this node. The 2 and 0 arguments are passed as
                    // given.
                    this.BindTaxonomyTerm(term.Terms, e.Node, 2, 0);
                }
                #endregion

                // The after-select callback, if one is assigned, receives the original mouse event
                // after both stages. The null check skips the call when nothing is assigned.
                if (this.tvItemsAfterSelect != null)
                {
                    this.tvItemsAfterSelect(this, e);
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a failed cast or a SharePoint error, is shown in full and
                // not rethrown. Because Clear runs before enumeration, the node may be left empty
                // or only partly filled.
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }
}
}
