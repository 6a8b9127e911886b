/*
 * Builds permission reports and tree nodes for a SharePoint site explorer control. A permission
 * scan starts from a principal's parent web, or from a list plus a principal name typed in a
 * dialog. The dialog's scan options decide whether it walks subwebs, lists, folders and items, and
 * each securable object adds rows to one shared DataTable that is then shown sorted in a grid.
 * Feature binding merges the activated features with the farm's feature definitions of the same
 * scope into one alphabetical set of tree nodes. Other methods report a feature's dependents, add
 * folder children, show object properties and bind taxonomy term sets down to three levels.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Text;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Publishing.Navigation;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;

namespace MOSSControls
{
    public partial class SPSiteExplorer : UserControl
    {
        /// <summary>
        /// ObjectTypeOrder is a hidden numeric sort key (web 1, list 2, folder 3, item 4, other
        /// 100) that the grid view uses in place of the ObjectType text.
        /// </summary>
        private DataTable CreatePrincipalPermissionsTable()
        {
            return new DataTable { Columns = { { "Object", typeof(string) }, { "ObjectUrl", typeof(string) }, { "ObjectId", typeof(string) }, { "ObjectType", typeof(string) }, { "ObjectTypeOrder", typeof(int) }, { "GroupMembership", typeof(string) }, { "RoleDefinition", typeof(string) }, { "Permissions", typeof(string) } } };
        }
        private void RetrievePrincipalPermissions(SPPrincipal principal)
        {
            // The dialog edits a fresh HelperContainerPrincipalScan, and its flags drive how deep
            // the scan goes; cancelling returns before any scanning or cursor change.
            DialogInputForm SelectFolderForm = new DialogInputForm { SelectedObject = new HelperContainerPrincipalScan(false, false, false, false) };
            if (SelectFolderForm.ShowDialog(this) != DialogResult.OK) return;
            var helperContainerPrincipalScan = (HelperContainerPrincipalScan)SelectFolderForm.SelectedObject;
            Cursor = Cursors.WaitCursor;
            if (onStatusChanged != null) onStatusChanged(this, new StatusChangedEventArgs(txtURL.Text, "Scanning principal access ..."));
            // The principal's ParentWeb belongs to the tree, so it is not disposed here.
            SPWeb spWeb = principal.ParentWeb;
            {
                DataTable dt = CreatePrincipalPermissionsTable();
                // Fills dt recursively: the web itself, its lists and, if the option is set, every
                // subweb below it.
                RetrieveWebPermissions(spWeb, principal, dt, helperContainerPrincipalScan);
                // AcceptChanges marks the added rows as Unchanged so they stay in the CurrentRows
                // view built below.
                dt.AcceptChanges();
                if (dt.Rows.Count > 0)
                {
                    // Rows are grouped by GroupMembership, which is empty for direct assignments
                    // and holds the group name for inherited ones. Within a group, ObjectTypeOrder
                    // DESC lists items before folders, lists and webs, and rows of the same type
                    // are ordered by Object title.
                    GridForm OpenForm = new GridForm { DataSource = new DataView(dt, "", "GroupMembership, ObjectTypeOrder DESC, Object", DataViewRowState.CurrentRows) };
                    OpenForm.Grid.Columns["ObjectTypeOrder"].Visible = false;
                    OpenForm.Show(this);
                }
                else MessageBox.Show($"No effective permissions set for principal {principal.Name}");
            }
        }
        /// <summary>
        /// Scans one securable for a principal chosen by name. Only an SPList securable adds rows,
        /// so any other securable ends with the "No effective permissions" message.
        /// </summary>
        private void RetrievePrincipalPermissions(SPWeb spWeb, ISecurableObject securable)
        {
            DialogInputForm SelectFolderForm = new DialogInputForm { SelectedObject = new HelperContainerPrincipalScan(false, false, false, false) };
            if (SelectFolderForm.ShowDialog(this) != DialogResult.OK) return;
            var helperContainerPrincipalScan = (HelperContainerPrincipalScan)SelectFolderForm.SelectedObject;
            Cursor = Cursors.WaitCursor;
            if (onStatusChanged != null) onStatusChanged(this, new StatusChangedEventArgs(txtURL.Text, "Scanning principal access ..."));
            // The principal name typed in the dialog is resolved against the web's users and
            // groups. If it cannot be resolved, nothing is shown.
            var fp = SPUtility.ResolvePrincipal(spWeb, helperContainerPrincipalScan.Principal, SPPrincipalType.All, SPPrincipalSource.All, spWeb.AllUsers, false);
            if (fp != null)
            {
               // A resolved group is looked up among the site's groups, a user in AllUsers.
               SPPrincipal principal = fp.PrincipalType == SPPrincipalType.SharePointGroup ? (SPPrincipal)spWeb.SiteGroups.GetByID(fp.PrincipalId) : spWeb.AllUsers.GetByID(fp.PrincipalId);
               DataTable dt = CreatePrincipalPermissionsTable();
               if (securable is SPList)
               {
                   // The list scan also covers folders and items when the dialog enables them, but
                   // no subwebs.
                   RetrieveListPermissions((SPList)securable, principal, dt, helperContainerPrincipalScan);
               }
               dt.AcceptChanges();
               if (dt.Rows.Count > 0)
               {
                   GridForm OpenForm = new GridForm { DataSource = new DataView(dt, "", "GroupMembership, ObjectTypeOrder DESC, Object", DataViewRowState.CurrentRows) };
                   OpenForm.Grid.Columns["ObjectTypeOrder"].Visible = false;
                   OpenForm.Show(this);
               }
               else MessageBox.Show($"No effective permissions set for principal {principal.Name}");
            }
        }
        /// <summary>
        /// Recursive depth-first walk over the web tree. Each subweb from Webs is disposed in the
        /// finally block once its whole subtree has been scanned, even if the scan throws, while
        /// the starting web is left to its caller.
        /// </summary>
        private void RetrieveWebPermissions(SPWeb spWeb, SPPrincipal principal, DataTable dt, HelperContainerPrincipalScan helperContainerPrincipalScan)
        {
            if (onStatusChanged != null) onStatusChanged(this, new StatusChangedEventArgs(txtURL.Text, $"Scanning principal access [{spWeb.Title}] ..."));
            // Web rows always expand the user's group memberships, whatever the item membership
            // option says.
            RetrieveSecurablePermissions(spWeb, principal, dt, true, spWeb.Name, spWeb.Url, spWeb.ID.ToString(), "Web");

            // Every list of this web is scanned before any subweb.
            RetrieveListsPermissions(spWeb.Lists, principal, dt, helperContainerPrincipalScan);
            SPWeb web;
            if (helperContainerPrincipalScan.AllowSubsiteScan)
            {
                foreach (SPWeb spSubWeb in spWeb.Webs)
                {
                    web = spSubWeb;
                    try
                    {
                        RetrieveWebPermissions(web, principal, dt, helperContainerPrincipalScan);
                    }
                    finally
                    {
                        web.Dispose();
                    }
                }
            }
        }
        /// <summary>
        /// Adds one row per non-Guest role definition bound to the principal on the securable. If
        /// the principal has no assignment there, GetAssignmentByPrincipal throws and the empty
        /// catch turns that into "no rows". For a user, the method then runs again for each of the
        /// user's groups with groupMembership set to the group name, so inherited rights show up
        /// under that group.
        /// </summary>
        private void RetrieveSecurablePermissions(ISecurableObject securable, SPPrincipal principal, DataTable dt, bool scanMembershipGroup, string objectTitle, string objectUrl, string objectId, string objectType, string groupMembership = null)
        {
            try
            {
                SPRoleAssignment roleAssignment = securable.RoleAssignments.GetAssignmentByPrincipal(principal);
                foreach (SPRoleDefinition roleDefinition in roleAssignment.RoleDefinitionBindings)
                {
                    // Guest role bindings are skipped, so they never produce a row.
                    if (roleDefinition.Type != SPRoleType.Guest)
                    {
                        DataRow dataRow = dt.NewRow();
                        dataRow["Object"] = objectTitle;
                        dataRow["ObjectUrl"] = objectUrl;
                        dataRow["ObjectId"] = objectId;
                        dataRow["ObjectType"] = objectType;
                        // A type label outside the four known ones gets order 100, which the
                        // descending sort places first within its group.
                        switch (objectType)
                        {
                            case "Web": dataRow["ObjectTypeOrder"] = 1;
                                break;
                            case "List": dataRow["ObjectTypeOrder"] = 2;
                                break;
                            case "Folder": dataRow["ObjectTypeOrder"] = 3;
                                break;
                            case "Item": dataRow["ObjectTypeOrder"] = 4;
                                break;
                            default:
                                dataRow["ObjectTypeOrder"] = 100;
                                break;
                        }

                        dataRow["GroupMembership"] = groupMembership;
                        dataRow["RoleDefinition"] = roleDefinition.Name;
                        // BasePermissions is stored as its flags enum text, e.g. a comma-separated
                        // list of permission names.
                        dataRow["Permissions"] = roleDefinition.BasePermissions.ToString();
                        dt.Rows.Add(dataRow);
                    }
                }
            }
            catch (Exception)
            {
                
            }

            // Kept in a separate try so the group expansion still runs when the principal has no
            // direct assignment and the first block threw.
            try
            {
                if (scanMembershipGroup)
                {
                    SPGroupCollection groups = null;

                    // Only an SPUser has a Groups collection; a group principal leaves groups null
                    // and no expansion happens.
                    if (principal is SPUser) groups = ((SPUser)principal).Groups;

                    if (groups != null)
                    {
                        foreach (SPGroup groupAux in groups)
                        {
                            // The recursive call passes an SPGroup, so its own membership step
                            // finds no groups and the recursion stops after one level. For
                            // example, a user in groups A and B yields direct rows, then rows
                            // tagged "A", then rows tagged "B".
                            RetrieveSecurablePermissions(securable, groupAux, dt, scanMembershipGroup, objectTitle, objectUrl, objectId, objectType, groupAux.Name);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Scans every list in the collection in order, with no filter on list type or visibility.
        /// </summary>
        private void RetrieveListsPermissions(SPListCollection lists, SPPrincipal principal, DataTable dt, HelperContainerPrincipalScan helperContainerPrincipalScan)
        {
            SPList list;
            foreach (SPList spList in lists)
            {
                list = spList;
                RetrieveListPermissions(list, principal, dt, helperContainerPrincipalScan);
            }
        }
        private void RetrieveListPermissions(SPList spList, SPPrincipal principal, DataTable dt, HelperContainerPrincipalScan helperContainerPrincipalScan)
        {
            // The list row uses the root folder's server-relative URL as its ObjectUrl.
            RetrieveSecurablePermissions(spList, principal, dt, true, spList.Title, spList.RootFolder.ServerRelativeUrl, spList.ID.ToString(), "List");
            if (helperContainerPrincipalScan.AllowFolderScan)
            {
                // Folders and items are scanned in separate passes and labelled "Folder" and
                // "Item". Whether their group memberships are expanded depends on
                // AllowItemScanMemebrshipGroup, not on the list setting.
                RetrieveItemsPermissions(spList, spList.Folders, principal, dt, "Folder", helperContainerPrincipalScan.AllowItemScanMemebrshipGroup);
            }
            if (helperContainerPrincipalScan.AllowItemScan)
            {
                RetrieveItemsPermissions(spList, spList.Items, principal, dt, "Item", helperContainerPrincipalScan.AllowItemScanMemebrshipGroup);
            }
        }
        /// <summary>
        /// Reports only the group's own assignment on the list, tagged with the group's name.
        /// Membership expansion is requested but finds nothing for a group.
        /// </summary>
        private void RetrieveGroupPermissions(SPGroup spGroup, SPList spList, DataTable dt, HelperContainerPrincipalScan helperContainerPrincipalScan)
        {
            RetrieveSecurablePermissions(spList, spGroup, dt, true, spList.Title, spList.RootFolder.ServerRelativeUrl, spList.ID.ToString(), "List", spGroup.Name);
        }
        /// <summary>
        /// Each item is scanned in its own try, so one failing item is skipped without stopping the
        /// rest of the collection.
        /// </summary>
        private void RetrieveItemsPermissions(SPList spList, SPListItemCollection items, SPPrincipal principal, DataTable dt, string objectType, bool scanMemebrshipGroup)
        {
            SPListItem item;
            string itemName;
            foreach (SPListItem spItem in items)
            {
                item = spItem;
                try
                {
                    if (item != null)
                    {
                        itemName = item.Title;

                        // An item with an empty Title, typical of documents, is labelled with its
                        // file name instead. If it has no file either, the empty title is kept.
                        if (string.IsNullOrEmpty(item.Title))
                        {
                            if (item.File != null) itemName = item.File.Name;
                        }

                        RetrieveSecurablePermissions(item, principal, dt, scanMemebrshipGroup, itemName, item.Url, item.ID.ToString(), objectType);
                    }
                }
                catch (Exception)
                {
                    
                }
            }
        }
        /// <summary>
        /// Each node label must be unique because it is the key into dicIdFeature. A repeated
        /// display name gets "~~~" plus the definition id appended; for example, two active
        /// features named "Foo" give "Foo" and "Foo~~~{id}". Features with no Definition are always
        /// included, whatever the scope.
        /// </summary>
        protected void BindFeatures(TreeNode featuresNode, SPFeatureCollection features, SPFeatureScope scope)
        {
            List<string> items = new List<string>();
            List<Guid> itemsId = new List<Guid>();
            Dictionary<string, Guid> dicIdFeature = new Dictionary<string, Guid>();
            foreach (SPFeature item in features)
            {
                SPFeature spContentType = item;

                // A feature whose Definition is null cannot be checked for scope, so it is kept;
                // later it is labelled by its id and coloured red.
                if (spContentType.Definition == null || spContentType.Definition.Scope == scope)
                {
                    string idFeature = spContentType.DefinitionId.ToString();
                    if (spContentType.Definition != null && !string.IsNullOrEmpty(spContentType.Definition.DisplayName)) idFeature = string.Copy(spContentType.Definition.DisplayName);
                    if (items.Contains(idFeature)) idFeature = string.Format("{0}~~~{1}", idFeature, spContentType.DefinitionId.ToString());

                    items.Add(idFeature);
                    dicIdFeature.Add(idFeature, spContentType.DefinitionId);
                    itemsId.Add(spContentType.DefinitionId);
                }

                // Every feature in the collection is traced to the debug output, including those
                // filtered out by scope.
                if (spContentType.Definition == null)
                    Debug.WriteLine($"{spContentType.DefinitionId}");
                else Debug.WriteLine($"{spContentType.Definition.Scope}: {spContentType.Definition.DisplayName} [{spContentType.DefinitionId}]");
            }

            // Adds the farm definitions of the same scope that are not already active, marked with
            // the suffix "NOACT". For example "Foo" becomes "FooNOACT", and a duplicate becomes
            // "FooNOACT~~~{id}NOACT", so the suffix always stays at the end for the check below.
            foreach (SPFeatureDefinition featureDefinition in SPFarm.Local.FeatureDefinitions)
            {
                try
                {
                    SPFeatureDefinition spFeatureDefinition = featureDefinition as SPFeatureDefinition;
                    if (spFeatureDefinition != null && spFeatureDefinition.Scope == scope)
                    {
                        // itemsId holds the active ids and also the ids added here, so each
                        // definition id is listed once.
                        if (!itemsId.Contains(spFeatureDefinition.Id))
                        {
                            string idFeature = spFeatureDefinition.Id.ToString() + "NOACT";
                            if (!string.IsNullOrEmpty(spFeatureDefinition.DisplayName)) idFeature = string.Copy(spFeatureDefinition.DisplayName) + "NOACT";
                            if (items.Contains(idFeature)) idFeature = string.Format("{0}~~~{1}NOACT", idFeature, spFeatureDefinition.Id.ToString());

                            items.Add(idFeature);
                            dicIdFeature.Add(idFeature, spFeatureDefinition.Id);
                            itemsId.Add(spFeatureDefinition.Id);
                        }
                    }
                }
                catch (Exception exc)
                {
                    // A failing definition is reported in a message box and the loop goes on with
                    // the next one.
                    MessageBox.Show(exc.Message);
                }
            }

            // Sorting the labels interleaves active and inactive features alphabetically rather
            // than listing them as two blocks.
            items.Sort();
            foreach (string item in items)
            {
                string idFeature = item;
                TreeNode spNode = null;
                // The NOACT suffix is the only marker that separates a farm definition that is not
                // activated from an activated feature.
                if (idFeature.EndsWith("NOACT"))
                {
                    SPFeatureDefinition gSPFeatureDefinition = SPFarm.Local.FeatureDefinitions[dicIdFeature[idFeature]];

                    string strDescription = gSPFeatureDefinition.Id.ToString();
                    if (gSPFeatureDefinition != null && !string.IsNullOrEmpty(gSPFeatureDefinition.DisplayName)) strDescription = gSPFeatureDefinition.DisplayName;

                    spNode = featuresNode.Nodes.Add(string.Format("{0} - [{1}]", strDescription, gSPFeatureDefinition.Id));
                    // Green marks a feature that is available in this scope but not activated.
                    spNode.ForeColor = Color.Green;
                    spNode.Tag = gSPFeatureDefinition;
                }
                else
                {
                    // The active feature is looked up again in the collection by its definition
                    // id, taken from the label map.
                    SPFeature gSPFeature = features[dicIdFeature[idFeature]];

                    string strDescription = gSPFeature.DefinitionId.ToString();
                    if (gSPFeature.Definition != null && !string.IsNullOrEmpty(gSPFeature.Definition.DisplayName)) strDescription = gSPFeature.Definition.DisplayName;

                    spNode = featuresNode.Nodes.Add(string.Format("{0} - [{1}]", strDescription, gSPFeature.DefinitionId));
                    // Red marks an activated feature that has no definition or no display name,
                    // since its label fell back to the id. Hidden definitions are shown gray; the
                    // rest keep the default colour.
                    if (strDescription == gSPFeature.DefinitionId.ToString())
                    {
                        spNode.ForeColor = Color.Red;
                    }
                    else
                    {
                        spNode.ForeColor = gSPFeature.Definition.Hidden ? Color.Gray : spNode.ForeColor;
                    }

                    spNode.Tag = gSPFeature;
                }

                // Every feature node, active or not, uses image 18.
                spNode.ImageIndex = 18;
                spNode.SelectedImageIndex = 18;
            }
        }
        /// <summary>
        /// True when any feature in the collection has featureId and either has no definition or a
        /// definition of the given scope; a matching id with a different scope does not count.
        /// </summary>
        protected bool IsFeatureEnabled(SPFeatureCollection features, Guid featureId, SPFeatureScope scope)
        {
            foreach (SPFeature feature in features)
            {
                if (feature.Definition == null || feature.Definition.Scope == scope)
                {
                    if (feature.DefinitionId == featureId)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Shows a feature's display name and the farm definitions that list it as an activation
        /// dependency. The name comes from the activated features first and from the farm
        /// definitions second, and falls back to the id text when there is no display name.
        /// </summary>
        protected void GetFeatureById(SPFeatureCollection features, Guid featureId)
        {
            string name = "";
            foreach (SPFeature feature in features)
            {
                if (feature.DefinitionId == featureId)
                {
                    name = feature.DefinitionId.ToString();
                    if (feature.Definition != null && !string.IsNullOrEmpty(feature.Definition.DisplayName)) name = string.Copy(feature.Definition.DisplayName);
                    break;
                }
            }

            if (string.IsNullOrEmpty(name))
            {
                foreach (SPFeatureDefinition gSPFeatureDefinition in SPFarm.Local.FeatureDefinitions)
                {
                    if (gSPFeatureDefinition.Id == featureId)
                    {
                        name = gSPFeatureDefinition.Id.ToString();
                        if (gSPFeatureDefinition != null && !string.IsNullOrEmpty(gSPFeatureDefinition.DisplayName)) name = string.Copy(gSPFeatureDefinition.DisplayName);
                        break;
                    }
                }
            }

            StringBuilder dependencies = new StringBuilder();

            // The heading text is written exactly as it appears in the message box.
            dependencies.AppendFormat("{0}Dependecies:{0}", Environment.NewLine);

            // The dependents search runs over all farm definitions even when the name was not
            // found, but its result is shown only if a name was found.
            foreach (SPFeatureDefinition gSPFeatureDefinition in SPFarm.Local.FeatureDefinitions)
            {
                try
                {
                    foreach (SPFeatureDependency gSPFeature in gSPFeatureDefinition.ActivationDependencies)
                    {
                        if (gSPFeature.FeatureId == featureId)
                        {
                            string idFeatureAux = gSPFeatureDefinition.Id.ToString();
                            if (gSPFeatureDefinition != null && !string.IsNullOrEmpty(gSPFeatureDefinition.DisplayName)) idFeatureAux = string.Copy(gSPFeatureDefinition.DisplayName);

                            dependencies.AppendFormat("{0}{1}", idFeatureAux, Environment.NewLine);
                            // Break after the first match so a definition is listed once even if
                            // it declares the dependency twice.
                            break;
                        }
                    }
                }
                catch (Exception)
                {

                }
            }

            // The message is the name, a line break, then the blank line, the heading and one
            // dependent per line.
            if (!string.IsNullOrEmpty(name))
                MessageBox.Show(string.Format("{0}{2}{1}", name, dependencies.ToString(), Environment.NewLine));
            else MessageBox.Show("Feature Id not found.");
        }
        /// <summary>
        /// Adds a folder's children under parentNode in this order: the folder's own list item (if
        /// it has one), an "Items" node, a "Files" node for document libraries, then the
        /// subfolders. The string Tags "Items" and "Files" mark the nodes that are placeholders
        /// rather than SharePoint objects.
        /// </summary>
        protected void BindFolders(TreeNode parentNode, SPFolder folder)
        {
            TreeNode spNode;

            if (folder.Item != null)
            {
                spNode = parentNode.Nodes.Add(string.Format("{0} - {1} [{2}]", folder.Item.ID, folder.Name, folder.Url));
                spNode.Tag = folder.Item;
                spNode.ImageIndex = 14;
                spNode.SelectedImageIndex = 14;
            }

            TreeNode spItemNode = parentNode.Nodes.Add("Items");
            spItemNode.Tag = "Items";
            spItemNode.ImageIndex = 0;
            spItemNode.SelectedImageIndex = 0;

            TreeNode spFileNode;
            // The folder's ParentWeb belongs to the tree, so it is not disposed here.
            SPWeb spWeb = folder.ParentWeb;
            {
                // The parent list is found by ParentListId in the web's list collection; only a
                // document library gets the "Files" node.
                if (spWeb.Lists[folder.ParentListId].BaseType == SPBaseType.DocumentLibrary)
                {
                    spFileNode = parentNode.Nodes.Add("Files");
                    spFileNode.Tag = "Files";
                    spFileNode.ImageIndex = 0;
                    spFileNode.SelectedImageIndex = 0;
                }
            }

            // Subfolders are wrapped in FolderData so they can be sorted with its comparer before
            // nodes are added.
            List<WrapperClasses.FolderData> lstFolders = new List<WrapperClasses.FolderData>();
            SPFolder gSPSubFolder;
            foreach (SPFolder gSPFolder in folder.SubFolders)
            {
                gSPSubFolder = gSPFolder;
                lstFolders.Add(new WrapperClasses.FolderData(gSPSubFolder));
            }

            lstFolders.Sort(new WrapperClasses.FolderData.FolderDataComparer());

            foreach (WrapperClasses.FolderData gSPFolderData in lstFolders)
            {
                gSPSubFolder = gSPFolderData.Folder;

                spNode = parentNode.Nodes.Add(string.Format("{0} [{1}]", gSPSubFolder.Name, gSPSubFolder.Url));
                spNode.Tag = gSPSubFolder;
                spNode.ImageIndex = 13;
                spNode.SelectedImageIndex = 13;
                spNode.ToolTipText = gSPSubFolder.Url;
                // Gray marks a subfolder that has no list item behind it.
                if (gSPSubFolder.Item == null)
                {
                    spNode.ForeColor = Color.Gray;
                }
            }
        }
        /// <summary>
        /// Opens a modal dialog showing the object's properties.
        /// </summary>
        protected void BindProperties(object item)
        {
            new DialogObjectPropertiesForm { SelectedObject = item }.ShowDialog(this);
        }
        /// <summary>
        /// Binds the site collection's term sets, each as a node holding up to three levels of
        /// terms. UpdateCache is called before reading the stores. If there is no default site
        /// collection term store, the first available store is used; if there is none at all, a
        /// message is shown.
        /// </summary>
        protected void BindTaxonomy(SPWeb spWeb, TreeNode parentNode)
        {
            TaxonomySession spTaxonomySession = new TaxonomySession(spWeb.Site);
            spTaxonomySession.UpdateCache();
            TermStore spTermStore = spTaxonomySession.DefaultSiteCollectionTermStore;
            if (spTermStore == null && spTaxonomySession.TermStores.Count > 0) spTermStore = spTaxonomySession.TermStores[0];

            if (spTermStore != null)
            {
                // Only term sets in the site-collection group are bound, not global groups.
                Group gGroup = spTermStore.GetSiteCollectionGroup(spWeb.Site);
                foreach (TermSet gTermSet in gGroup.TermSets)
                {
                    TreeNode spNode = new TreeNode(gTermSet.Name);
                    parentNode.Nodes.Add(spNode);
                    // With maxLevels 3 and currentLevel 0, levels 0, 1 and 2 are bound: the top
                    // terms and two levels below them.
                    BindTaxonomyTerm(gTermSet.Terms, spNode, 3, 0);
                }
            } else
            {
                MessageBox.Show("TermStore is null");
            }
        }
        /// <summary>
        /// Recursion ends when currentLevel reaches maxLevels. For example, with 3, calls at levels
        /// 0, 1 and 2 add nodes and a call at level 3 returns at once.
        /// </summary>
        protected void BindTaxonomyTerm(TermCollection terms, TreeNode parentNode, int maxLevels, int currentLevel)
        {
            if (maxLevels == currentLevel) return;

            TreeNode spNode;
            foreach (Term spTerm in terms)
            {
                spNode = null;
                String navTitle = spTerm.Name;

                // Navigation terms are labelled "Name [nav title - target url]", built from their
                // local navigation properties; a term without a target url leaves it empty.
                if(spTerm.LocalCustomProperties.ContainsKey("_Sys_Nav_Title")) navTitle = string.Format("{0} [{1} - {2}]", spTerm.Name, spTerm.LocalCustomProperties["_Sys_Nav_Title"], spTerm.LocalCustomProperties.ContainsKey("_Sys_Nav_TargetUrl") ? spTerm.LocalCustomProperties["_Sys_Nav_TargetUrl"] : "");
                // The term id string is the node key, so a node can be found by key in its
                // parent's Nodes collection; the Tag holds the Term itself.
                spNode = parentNode.Nodes.Add(spTerm.Id.ToString(), navTitle);
                spNode.Tag = spTerm;

                // TermsCount is checked first, so child terms are read and recursed into only for
                // terms that have children.
                if (spTerm.TermsCount > 0)
                {
                    BindTaxonomyTerm(spTerm.Terms, spNode, maxLevels, currentLevel + 1);
                }
            }
        }
    }
}
