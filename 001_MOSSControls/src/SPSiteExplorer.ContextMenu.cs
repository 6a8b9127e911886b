/*
 * Handles the site explorer's context-menu clicks. Each handler reads the Tag of the selected tree
 * node, or of the first root node, to decide which SharePoint object to act on. Tags hold either
 * SharePoint objects, tested by type, or grouping labels such as "Items", "Features" or
 * "SubSites", tested by their ToString text. Where input is needed, the handler opens a dialog and
 * then hands the work to helper methods of the same partial class, such as RemoveListItemsBatch,
 * AddEventHandler, RetrievePrincipalPermissions and RefreshTree. Long operations raise
 * onStatusChanged with a busy text first and "Idle" after. Most failures are shown as the
 * exception's text in a MessageBox instead of escaping the handler.
 */
namespace MOSSControls
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Xml;
    using Microsoft.SharePoint;
    using Microsoft.SharePoint.Administration;
    using Microsoft.SharePoint.Utilities;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.SharePoint.Navigation;
    using Microsoft.SharePoint.WebPartPages;
    using Microsoft.SharePoint.Publishing;
    using WrapperClasses;
    using Microsoft.SharePoint.Taxonomy;

    public partial class SPSiteExplorer : System.Windows.Forms.UserControl
    {
        #region Context Menu Event Handlers

        /// <summary>
        /// Deletes items from the list on the selected node, either by IDs the user types or by the
        /// results of a CAML query built in a dialog.
        /// </summary>
        private void btnContextMenuBatchDelete_Click(object sender, EventArgs e)
        {
            // Only a list node qualifies; for any other selection the handler does nothing, not
            // even a status event.
            if (this.tvItems.SelectedNode != null && this.tvItems.SelectedNode.Tag is SPList)
            {
                // Filled by whichever branch the user picks below.
                int[] IDs = null;

                // Yes takes typed IDs; No builds a CAML query and deletes whatever items it
                // returns.
                if (MessageBox.Show("Use item Ids to batch delete (comma / new line delimited list), otherwise execute CAML query?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    // The input form edits the helper object in a property grid, where Ids opens a
                    // multiline editor so IDs can go one per line.
                    DialogInputForm idsForm = new DialogInputForm();
                    idsForm.SelectedObject = new HelperContainerItemsSearch();
                    if (idsForm.ShowDialog(this) == DialogResult.OK)
                    {
                        string[] strItemsIDs = null;

                        // The typed text is read back from the same helper object the form edited.
                        string strItems = ((HelperContainerItemsSearch)idsForm.SelectedObject).Ids;

                        // With a comma the list splits on commas and new lines alike, so mixed input
                        // such as "1,2\n3" gives three entries. A single ID needs no delimiter.
                        if (strItems.IndexOf(",") > -1)
                        {
                            strItemsIDs = strItems.Split(new char[] { ',', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        }
                        else if (strItems.IndexOf("\n") > -1)
                        {
                            // Without commas only '\n' splits, so Windows line endings leave a
                            // '\r' on each entry, e.g. "12\r"; int.TryParse's default integer
                            // style accepts that as trailing white space, as it does a leading
                            // space in "1, 2".
                            strItemsIDs = strItems.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        }
                        else
                        {
                            // No delimiter at all: the whole text is one entry, e.g. "42" gives {
                            // "42" }.
                            strItemsIDs = new string[] { strItems };
                        }

                        // One slot per entry; TryParse writes straight into IDs[i], so the array
                        // is complete only if every entry parses.
                        IDs = new int[strItemsIDs.Length];
                        for (int i=0; i <strItemsIDs.Length; i++)
                        {
                            // An entry that is not an item ID is reported and nothing is deleted.
                            if (!int.TryParse(strItemsIDs[i], out IDs[i]))
                            {
                                MessageBox.Show("Invalid item Id: " + strItemsIDs[i]);
                                // The form is closed here because the return skips the Close
                                // further down.
                                idsForm.Close();
                                return;
                            }
                        }

                        // Hidden rather than closed, so the single Close below serves both the OK
                        // and the cancel path.
                        idsForm.Hide();
                    }

                    // Runs whether the dialog returned OK or was cancelled.
                    idsForm.Close();
                }
                else
                {
                    // The query dialog is used only to compose the query; this handler runs it
                    // itself.
                    DialogCAMLQueryForm queryForm = new DialogCAMLQueryForm();
                    // With ExecuteQuery false the dialog returns the query text instead of showing
                    // results.
                    queryForm.ExecuteQuery = false;
                    // The selected list is the only list the dialog builds against.
                    queryForm.SPLists.Add(this.tvItems.SelectedNode.Tag as SPList);

                    // Asks the dialog for SPQuery-style query text, which goes into SPQuery.Query
                    // below.
                    queryForm.QueryType = DialogCAMLQueryForm.QueryTypeEnum.SPQuery;

                    if (queryForm.ShowDialog(this) == DialogResult.OK)
                    {
                        // A fresh SPQuery carries only the dialog's Query text and the scope
                        // attribute, with no view fields or row limit set here.
                        SPQuery query = new SPQuery();
                        query.Query = queryForm.Query;
                        // Scope=Recursive makes the query reach items inside subfolders; with an
                        // empty attribute only the list's root folder is searched.
                        query.ViewAttributes = (queryForm.IsRecursiveQuery) ? @"Scope=""Recursive""" : "";
                        // Items come from the list object held in the tree node, the same one
                        // deleted from below.
                        SPListItemCollection spItems = (this.tvItems.SelectedNode.Tag as SPList).GetItems(query);

                        if (spItems.Count > 0)
                        {
                            // IDs stays null when the query returns nothing, which makes the
                            // delete step below do nothing at all.
                            IDs = new int[spItems.Count];

                            // i indexes IDs in the collection's enumeration order, so IDs[0] is
                            // the first item returned.
                            int i = 0;
                            foreach (SPListItem item in spItems)
                            {
                                IDs[i] = item.ID;
                                i++;
                            }
                        }
                    }
                }

                // Both branches meet here: IDs is null if either dialog was cancelled or the query
                // matched nothing, and then neither status event fires.
                if (IDs != null && IDs.Length > 0)
                {
                    // Listeners are told before the delete starts, since a large batch can take
                    // time.
                    if (onStatusChanged != null)
                        onStatusChanged(this, new StatusChangedEventArgs(txtURL.Text, "Deleting ..."));

                    // Filled by RemoveListItemsBatch through its out parameter; the "Idle" event
                    // below passes it on.
                    ExecutionData executionData = null;
                    try
                    {
                        // The same list the IDs were taken from.
                        SPList lst = (SPList)this.tvItems.SelectedNode.Tag;
                        // Document libraries are passed false and every other list type true for
                        // the third argument of RemoveListItemsBatch.
                        if ((lst.BaseTemplate == SPListTemplateType.DocumentLibrary))
                        {
                            this.RemoveListItemsBatch(lst, IDs, false, out executionData);
                        }
                        else
                        {
                            this.RemoveListItemsBatch(lst, IDs, true, out executionData);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The full exception text is shown, and the handler still goes on to raise
                        // "Idle".
                        MessageBox.Show(ex.ToString());
                    }

                    // The "Idle" event carries executionData so listeners can show timing; it is
                    // still null here if RemoveListItemsBatch threw before assigning it.
                    if (onStatusChanged != null)
                        onStatusChanged(this, new StatusChangedEventArgs(this.txtURL.Text, "Idle", executionData));
                }
            }
        }

        /// <summary>
        /// Opens the move dialog for the selected list or folder, with batch mode on.
        /// </summary>
        private void btnContextMenuBatchMove_Click(object sender, EventArgs e)
        {
            // A new dialog per click, shown modally below.
            DialogMoveItemsForm frm = new DialogMoveItemsForm();

            try
            {
                // The dialog gets either a list or a folder as its source; for any other node type
                // it opens with neither set.
                if (this.tvItems.SelectedNode.Tag is SPList)
                    frm.List = (SPList)this.tvItems.SelectedNode.Tag;
                else if (this.tvItems.SelectedNode.Tag is SPFolder)
                {
                    frm.Folder = (SPFolder)this.tvItems.SelectedNode.Tag;
                }

                // Set for every source, including the case where neither List nor Folder was
                // assigned.
                frm.IsBatchUpdate = true;
                // Modal, so the handler waits here until the dialog is closed; its result is not
                // read.
                frm.ShowDialog(this);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Looks up a content type by its ID, typed into the Title field of the input form.
        /// </summary>
        private void btnContextMenuGetContentTypeById_Click(object sender, EventArgs e)
        {
            DialogInputForm frm = new DialogInputForm();
            // The generic Title/Id/UniqueId container is reused; only Title is read here.
            frm.SelectedObject = new HelperContainerBase();
            if (frm.ShowDialog(this) == DialogResult.OK)
            {
                // The ID string is parsed into an SPContentTypeId below, inside the try.
                string strCtId = ((HelperContainerBase)frm.SelectedObject).Title;
                // Hidden first, so the result message is not shown over the input form.
                frm.Hide();

                // Lookups always run against the web on the first root node, not the selected
                // node, and silently do nothing when that root is not a web.
                if (this.tvItems.Nodes[0].Tag is SPWeb)
                {
                    SPWeb web = this.tvItems.Nodes[0].Tag as SPWeb;

                    try
                    {
                        // The SPContentTypeId constructor throws on a malformed ID string, and
                        // that falls into the same catch as a missing type, so both show "does not
                        // exist".
                        SPContentType ct = web.AvailableContentTypes[new SPContentTypeId(strCtId)];
                        // Shows the name and the group of the content type that was found.
                        MessageBox.Show(string.Format("{0} [{1}]", ct.Name, ct.Group));
                    }
                    catch (Exception)
                    {
                        MessageBox.Show("Content type does not exist.");
                    }
                }
            }
            // Closes the form on both the OK and the cancel path.
            frm.Close();
        }

        /// <summary>
        /// Looks up a site column either by GUID or by a name typed into Title.
        /// </summary>
        private void btnContextMenuGetColumnById_Click(object sender, EventArgs e)
        {
            DialogInputForm frm = new DialogInputForm();
            frm.SelectedObject = new HelperContainerBase();
            // On OK with neither a GUID nor a title entered, no lookup runs and the form just
            // closes.
            if (frm.ShowDialog(this) == DialogResult.OK)
            {
                // A non-empty GUID takes priority; the title is looked at only when no GUID was
                // entered.
                if (((HelperContainerBase)frm.SelectedObject).UniqueId != Guid.Empty)
                {
                    // The GUID is read before the form is hidden.
                    Guid fieldId = ((HelperContainerBase)frm.SelectedObject).UniqueId;
                    frm.Hide();

                    if (this.tvItems.Nodes[0].Tag is SPWeb)
                    {
                        SPWeb web = this.tvItems.Nodes[0].Tag as SPWeb;

                        try
                        {
                            // The GUID indexer throws when no column has that ID, which leads to
                            // the not-found message.
                            SPField fld = web.AvailableFields[fieldId];
                            // Shows the column's title, its internal name and its group.
                            MessageBox.Show(string.Format("{0} [{1} - {2}]", fld.Title, fld.InternalName, fld.Group));
                        }
                        catch (Exception)
                        { 
                            MessageBox.Show("Field does not exist.");
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(((HelperContainerBase)frm.SelectedObject).Title))
                {
                    // Used for all three name lookups below.
                    string strColsTitle = ((HelperContainerBase)frm.SelectedObject).Title;
                    frm.Hide();

                    // Like the other lookups, this reads the web on the first root node, not the
                    // selected node.
                    if (this.tvItems.Nodes[0].Tag is SPWeb)
                    {
                        SPWeb web = this.tvItems.Nodes[0].Tag as SPWeb;

                        try
                        {
                            // The lookup falls through three ways in turn: display title, then
                            // internal name, then static name. Each of the first two throws when
                            // nothing matches, which is what moves on to the next try.
                            SPField fld = web.AvailableFields[strColsTitle];
                            // Reached only when the display-title indexer found a column.
                            MessageBox.Show(string.Format("{0} [{1} - {2}]", fld.Title, fld.InternalName, fld.Group));
                        }
                        catch (Exception)
                        {
                            try
                            {
                                // Second try: the column's internal name, e.g. a name typed
                                // without spaces.
                                SPField fld = web.AvailableFields.GetFieldByInternalName(strColsTitle);
                                MessageBox.Show(string.Format("{0} [{1} - {2}]", fld.Title, fld.InternalName, fld.Group));
                            }
                            catch (Exception)
                            {
                                try
                                {
                                    // Last try: the static name.
                                    SPField fld = web.AvailableFields.TryGetFieldByStaticName(strColsTitle);
                                    // TryGetFieldByStaticName returns null rather than throwing,
                                    // so the not-found message has to be shown on both paths.
                                    if (fld != null)
                                        MessageBox.Show(string.Format("{0} [{1} - {2}]", fld.Title, fld.InternalName, fld.Group));
                                    else
                                        MessageBox.Show("Field does not exist.");
                                }
                                catch (Exception)
                                {
                                    // Catches any failure of the static-name lookup itself.
                                    MessageBox.Show("Field does not exist.");
                                }
                            }
                        }
                    }
                }
            }

            // Closes the form on every path, including when nothing was entered.
            frm.Close();
        }

        /// <summary>
        /// Empties the recycle bin of the web on the first root node and, after a second prompt,
        /// that of its site collection.
        /// </summary>
        private void btnContextMenuRecycleBinDeleteAll_Click(object sender, EventArgs e)
        {
            if (this.tvItems.Nodes[0].Tag is SPWeb)
            {
                SPWeb web = this.tvItems.Nodes[0].Tag as SPWeb;

                try
                {
                    // The current web's bin is always emptied on Yes; the site collection bin is a
                    // second, separate confirmation made after the first delete has already run.
                    if (MessageBox.Show("Delete all from second stage recycle bin?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        if (onStatusChanged != null)
                            onStatusChanged(this, new StatusChangedEventArgs(txtURL.Text, "Deleting ..."));

                        // Acts on the web's own RecycleBin collection.
                        web.RecycleBin.DeleteAll();

                        // Asked only after the web-level delete has already succeeded; if that
                        // delete throws, this prompt is skipped.
                        if (MessageBox.Show("Delete all from second stage recycle bin in site collection?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                            web.Site.RecycleBin.DeleteAll();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
                finally
                {
                    // Runs in finally, so "Idle" is also raised when the user answers No, even
                    // though "Deleting ..." was never raised then.
                    if (onStatusChanged != null)
                        onStatusChanged(this, new StatusChangedEventArgs(this.txtURL.Text, "Idle"));
                }
            }
        }

        /// <summary>
        /// Moves recycle-bin items to the second stage, first for the web on the first root node,
        /// then, after a second prompt, for its site collection.
        /// </summary>
        private void btnContextMenuRecycleBinSendAllTo2ndStage_Click(object sender, EventArgs e)
        {
            if (this.tvItems.Nodes[0].Tag is SPWeb)
            {
                SPWeb web = this.tvItems.Nodes[0].Tag as SPWeb;

                try
                {
                    // On No, nothing is moved, but the finally block still raises "Idle".
                    if (MessageBox.Show("Move all to second stage recycle bin?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        // Reuses the "Deleting ..." status text even though items are only being
                        // moved.
                        if (onStatusChanged != null)
                            onStatusChanged(this, new StatusChangedEventArgs(txtURL.Text, "Deleting ..."));

                        // Runs at web level; the site collection call below is optional.
                        web.RecycleBin.MoveAllToSecondStage();

                        if (MessageBox.Show("Move all to second stage recycle bin in site collection?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                            web.Site.RecycleBin.MoveAllToSecondStage();
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
                finally
                {
                    // Raised on every path, including after an error or when the user answers No.
                    if (onStatusChanged != null)
                        onStatusChanged(this, new StatusChangedEventArgs(this.txtURL.Text, "Idle"));
                }
            }
        }

        /// <summary>
        /// Removes every item of the selected list, with no confirmation prompt.
        /// </summary>
        private void btnContextMenuDeleteAllItems_Click(object sender, EventArgs e)
        {
            // The null test on Tag is already covered by the is-test that follows; any non-list
            // node is ignored.
            if (this.tvItems.SelectedNode != null && this.tvItems.SelectedNode.Tag != null && this.tvItems.SelectedNode.Tag is SPList)
            {
                if (onStatusChanged != null)
                    onStatusChanged(this, new StatusChangedEventArgs(txtURL.Text, "Deleting ..."));

                // No try/catch here, so an exception from DeleteAllListItems escapes the handler
                // and the "Idle" event is skipped.
                DeleteAllListItems((SPList)this.tvItems.SelectedNode.Tag);

                if (onStatusChanged != null)
                    onStatusChanged(this, new StatusChangedEventArgs(this.txtURL.Text, "Idle"));
            }
        }

        /// <summary>
        /// AddJobDefinition takes no argument, so any selected node with a tag allows it.
        /// </summary>
        private void btnContextMenuAddJobDefinition_Click(object sender, EventArgs e)
        {
            if (this.tvItems.SelectedNode != null && this.tvItems.SelectedNode.Tag != null)
            {
                try
                {
                    // Any exception, including one raised by a dialog it opens, is shown instead
                    // of escaping the handler.
                    AddJobDefinition();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Deletes the job definition held by the selected node.
        /// </summary>
        private void btnContextMenuDeleteJobDefinition_Click(object sender, EventArgs e)
        {
            if (this.tvItems.SelectedNode != null && this.tvItems.SelectedNode.Tag != null && this.tvItems.SelectedNode.Tag is SPJobDefinition)
            {
                try
                {
                    // The tree is not refreshed here.
                    DeleteJobDefinition((SPJobDefinition)this.tvItems.SelectedNode.Tag);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Runs the selected job definition now, with a wait cursor and status events around it.
        /// </summary>
        private void btnContextMenuRunJob_Click(object sender, EventArgs e)
        {
            if (this.tvItems.SelectedNode != null && this.tvItems.SelectedNode.Tag != null && this.tvItems.SelectedNode.Tag is SPJobDefinition)
            {
                try
                {
                    // Set inside the try, so the finally can restore it even if RunJobDefinition
                    // throws.
                    this.Cursor = Cursors.WaitCursor;

                    if (onStatusChanged != null)
                        onStatusChanged(this, new StatusChangedEventArgs(txtURL.Text, "Executing job ..."));

                    // Errors from the job run are shown by the catch below, after which the
                    // finally resets the cursor and raises "Idle".
                    RunJobDefinition((SPJobDefinition)this.tvItems.SelectedNode.Tag);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
                finally
                {
                    this.Cursor = Cursors.Default;
                    if (onStatusChanged != null)
                        onStatusChanged(this, new StatusChangedEventArgs(txtURL.Text, "Idle"));
                }
            }
        }

        /// <summary>
        /// Adds an event receiver to the list, content type or web that owns the selected grouping
        /// node.
        /// </summary>
        private void btnContextMenuAddHandler_Click(object sender, EventArgs e)
        {
            // Receivers are added to the parent of the selected node, so this expects a grouping
            // node under a list, content type or web to be selected.
            if (this.tvItems.SelectedNode != null && this.tvItems.SelectedNode.Parent != null && this.tvItems.SelectedNode.Parent.Tag != null && (this.tvItems.SelectedNode.Parent.Tag is SPList || this.tvItems.SelectedNode.Parent.Tag is SPContentType || this.tvItems.SelectedNode.Parent.Tag is SPWeb))
            {
                try
                {
                    // The owner object is passed untyped; AddEventHandler receives one of the
                    // three accepted types.
                    AddEventHandler(this.tvItems.SelectedNode.Parent.Tag);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Removes the selected event receiver and then saves its owner, which sits two levels up
        /// in the tree.
        /// </summary>
        private void btnContextMenuRemoveHandler_Click(object sender, EventArgs e)
        {
            if (this.tvItems.SelectedNode != null && this.tvItems.SelectedNode.Tag != null && this.tvItems.SelectedNode.Tag is SPEventReceiverDefinition)
            {
                try
                {
                    // Used directly only in the content-type branch, where it is replaced by a
                    // fresh lookup.
                    SPEventReceiverDefinition def = this.tvItems.SelectedNode.Tag as SPEventReceiverDefinition;

                    // The receiver node sits two levels below its owner, and the owner type
                    // decides which Update call makes the removal stick.
                    if (this.tvItems.SelectedNode.Parent.Parent != null)
                    {
                        if (this.tvItems.SelectedNode.Parent.Parent.Tag is SPList)
                        {
                            // The owner is saved and the tree rebuilt only when RemoveEventHandler
                            // reports success.
                            if (RemoveEventHandler(this.tvItems.SelectedNode.Tag as SPEventReceiverDefinition))
                            {
                                ((SPList)this.tvItems.SelectedNode.Parent.Parent.Tag).Update();
                                RefreshTree();
                            }
                        }
                        else if (this.tvItems.SelectedNode.Parent.Parent.Tag is SPContentType)
                        {
                            SPContentType ct = (SPContentType)this.tvItems.SelectedNode.Parent.Parent.Tag;

                            // The content type is fetched again from its parent web's collection,
                            // and the receiver looked up again from it, so the delete and Update
                            // go through one consistent instance rather than the tree's copy.
                            ct = ct.ParentWeb.ContentTypes[ct.Id];

                            // The receiver is found again by Id in the freshly fetched content
                            // type, so the object deleted belongs to that instance.
                            def = ct.EventReceivers[def.Id];

                            if (RemoveEventHandler(def))
                            {
                                // Update(true, false) also pushes the change to child content
                                // types, and the false makes it not throw on sealed or read-only
                                // children.
                                if (MessageBox.Show("Update children content types?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                                    ct.Update(true, false);
                                else
                                    ct.Update();

                                // The tree is rebuilt so the removed receiver disappears from it.
                                RefreshTree();
                            }
                        }
                        else if (this.tvItems.SelectedNode.Parent.Parent.Tag is SPWeb)
                        {
                            // Same pattern as the list case: the web is updated only on success.
                            if (RemoveEventHandler(this.tvItems.SelectedNode.Tag as SPEventReceiverDefinition))
                            {
                                ((SPWeb)this.tvItems.SelectedNode.Parent.Parent.Tag).Update();
                                RefreshTree();
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Shows the workflow associations of the selected content type in a modal dialog.
        /// </summary>
        private void btnContextMenuWorklfowAssociations_Click(object sender, EventArgs e)
        {
            if (this.tvItems.SelectedNode != null && this.tvItems.SelectedNode.Tag != null && this.tvItems.SelectedNode.Tag is SPContentType)
            {
                try
                {
                    DialogShowWorkflowAssociationsForm frm = new DialogShowWorkflowAssociationsForm();

                    // The collection object is passed as it is; the dialog reads from it.
                    frm.WorkflowAssociations = ((SPContentType)this.tvItems.SelectedNode.Tag).WorkflowAssociations;

                    frm.ShowDialog(this);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Opens the CAML query dialog for a list or web node, or runs a query and shows its
        /// results under an "Items" node.
        /// </summary>
        private void btnContextMenuExecuteCAMLQuery_Click(object sender, EventArgs e)
        {
            try
            {
                if (this.tvItems.SelectedNode != null && this.tvItems.SelectedNode.Tag != null && (this.tvItems.SelectedNode.Tag is SPList || this.tvItems.SelectedNode.Tag is SPWeb))
                {
                    // Exactly one of lst and spw is non-null here, since the guard above accepts
                    // only these two types.
                    SPList lst = this.tvItems.SelectedNode.Tag as SPList;
                    SPWeb spw = this.tvItems.SelectedNode.Tag as SPWeb;

                    // For list and web nodes the dialog is opened modeless further down and runs
                    // the query itself.
                    DialogCAMLQueryForm frm = new DialogCAMLQueryForm();

                    if (lst != null)
                    {

                        // Becomes true once any checked node holds a list.
                        bool isItemsQuery = false;
                        // When lists are checked in the tree, the query runs over all of them and
                        // the selected list is used only if none is checked.
                        if (this.checkedNodes.Count > 0)
                        {
                            // Checked nodes that are not lists, such as webs or folders, are
                            // skipped.
                            foreach (TreeNode node in this.checkedNodes)
                            {
                                if (node.Tag != null && node.Tag is SPList)
                                {
                                    frm.SPLists.Add(node.Tag as SPList);
                                    isItemsQuery = true;
                                }
                            }
                        }

                        if (!isItemsQuery)
                            frm.SPLists.Add(lst);
                    }
                    else if (spw != null)
                    {
                        // A web-wide query gets the shared column wrappers, which let the dialog
                        // build view fields such as Nullable ones.
                        frm.FieldsWrapperList = this.fieldsWrapperList;
                        frm.SPWebs.Add(spw);
                    }
                    // The dialog runs the query itself and shows the results.
                    frm.ExecuteQuery = true;

                    // Modeless, so the handler returns at once and more dialogs can stay open.
                    frm.Show(this);
                }
                else if (this.tvItems.SelectedNode != null && this.tvItems.SelectedNode.Tag != null && this.tvItems.SelectedNode.Tag.ToString() == "Items")
                {
                    // An "Items" node always sits under its list node; the parent's tag is cast
                    // directly.
                    SPList lst = (SPList)this.tvItems.SelectedNode.Parent.Tag;

                    DialogCAMLQueryForm frm = new DialogCAMLQueryForm();
                    frm.SPLists.Add(lst);
                    // Here the dialog only returns the query, view fields and scope, and the code
                    // below runs it.
                    frm.ExecuteQuery = false;

                    if (frm.ShowDialog(this) == DialogResult.OK)
                    {
                        ExecutionData executionData = null;
                        // The static helper runs the query with the chosen view fields and scope
                        // and passes timing back through executionData, which is not used further
                        // here.
                        SPListItemCollection lstItems = DialogCAMLQueryForm.ExecuteSimpleQuery(lst, frm.Query, frm.ViewFields, frm.IsRecursiveQuery, out executionData);

                        if (lstItems != null)
                        {
                            // Old children are cleared only when a result came back, so a failed
                            // query leaves the current items in place.
                            if (this.tvItems.SelectedNode.Nodes.Count > 0)
                                this.tvItems.SelectedNode.Nodes.Clear();

                            // Each returned item is bound as a child node of the "Items" node.
                            BindListItems(this.tvItems.SelectedNode.Nodes, lstItems);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// Rebuilds the whole tree from the farm: one node per web application with one child per
        /// site collection.
        /// </summary>
        private void btnShowWebApplications_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;

                // onRefreshing fires before loading, while onRefreshed below fires only when the
                // load finishes without an exception.
                if (this.onRefreshing != null)
                    this.onRefreshing(this, new SiteExplorerEventArgs(""));

                // DoEvents keeps the UI painting during long enumerations, but only when that
                // option is enabled, as it lets other events run mid-load.
                if (_enableApplicationDoEvents)
                    Application.DoEvents();

                // Objects held by the existing tree are disposed of before the nodes are cleared,
                // since the new tree opens fresh SPWeb objects.
                if (this.tvItems.Nodes.Count > 0)
                {
                    DisposeObjects();
                    // The tree is cleared only when it holds nodes; on a first load there is
                    // nothing to dispose.
                    this.tvItems.Nodes.Clear();
                }

                // Walks all web applications of the farm's content service.
                foreach (SPWebApplication wa in SPWebService.ContentService.WebApplications)
                {
                    // The node text has the form "DisplayName [Name]", and the tag holds the web
                    // application itself.
                    TreeNode waNode = this.tvItems.Nodes.Add(string.Format("{0} [{1}]", wa.DisplayName, wa.Name));
                    // Image 1 marks web application nodes and image 19 marks site nodes.
                    waNode.ImageIndex = 1;
                    waNode.SelectedImageIndex = 1;
                    waNode.Tag = wa;

                    // Site nodes are added only when the application has at least one site
                    // collection.
                    if (wa.Sites != null && wa.Sites.Count > 0)
                        foreach (SPSite site in wa.Sites)
                        {
                            // The node shows the site collection's URL.
                            TreeNode siteNode = waNode.Nodes.Add(string.Format("{0}", site.Url));
                            siteNode.ImageIndex = 19;
                            siteNode.SelectedImageIndex = 19;

                            // Each site node holds the opened root web, not the SPSite, and other
                            // handlers test Tag against SPWeb.
                            siteNode.Tag = site.OpenWeb();

                            // Gives the UI a chance to paint after each site, when the option is
                            // on.
                            if (_enableApplicationDoEvents)
                                Application.DoEvents();
                        }

                    if (_enableApplicationDoEvents)
                        Application.DoEvents();
                }

                // Not raised when an exception ends the load; the cursor is reset in finally
                // either way.
                if (this.onRefreshed != null)
                    this.onRefreshed(this, new SiteExplorerEventArgs(""));
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Opens the user search dialog, modeless, for the selected web.
        /// </summary>
        private void btnContextMenuSearchUser_Click(object sender, EventArgs e)
        {
            if (this.tvItems.SelectedNode != null && this.tvItems.SelectedNode.Tag != null && this.tvItems.SelectedNode.Tag is SPWeb)
            {
                DialogSearchUserForm frm = new DialogSearchUserForm();

                // The dialog receives the tree's own SPWeb instance.
                frm.Web = (SPWeb)this.tvItems.SelectedNode.Tag;

                frm.Show(this);
            }
        }

        /// <summary>
        /// Shows the permissions of a selected user, or of all principals on a selected list.
        /// </summary>
        private void btnContextMenuUserAccess_Click(object sender, EventArgs e)
        {
            try
            {

                if (this.tvItems.SelectedNode != null && this.tvItems.SelectedNode.Tag != null && this.tvItems.SelectedNode.Tag is SPUser)
                {
                    SPUser user = (SPUser)this.tvItems.SelectedNode.Tag;
                    
                    // The cast to SPPrincipal chooses the overload that takes a single principal;
                    // the list branch calls the one that takes a web and a list.
                    RetrievePrincipalPermissions((SPPrincipal)user);
                }
                else if (this.tvItems.SelectedNode != null && this.tvItems.SelectedNode.Tag != null && this.tvItems.SelectedNode.Tag is SPList)
                {
                    SPList list = (SPList)this.tvItems.SelectedNode.Tag;

                    // The list's ParentWeb belongs to the tree, so it is not disposed here.
                    SPWeb web = list.ParentWeb;
                    {
                        // Passes both the parent web and the list.
                        RetrievePrincipalPermissions(web, list);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                this.Cursor = Cursors.Default;
                // The finally block always raises "Idle" and resets the cursor, even though this
                // handler never sets them.
                if (onStatusChanged != null)
                    onStatusChanged(this, new StatusChangedEventArgs(txtURL.Text, "Idle"));
            }
        }

        /// <summary>
        /// Shows the permissions of the selected group through the same principal overload as
        /// users.
        /// </summary>
        private void btnContextMenuGroupAccess_Click(object sender, EventArgs e)
        {
            try
            {

                if (this.tvItems.SelectedNode != null && this.tvItems.SelectedNode.Tag != null && this.tvItems.SelectedNode.Tag is SPGroup)
                {
                    SPGroup group = (SPGroup)this.tvItems.SelectedNode.Tag;
                    RetrievePrincipalPermissions((SPPrincipal)group);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                // Reset even though this handler never changes the cursor.
                this.Cursor = Cursors.Default;
                if (onStatusChanged != null)
                    onStatusChanged(this, new StatusChangedEventArgs(txtURL.Text, "Idle"));
            }
        }

        /// <summary>
        /// Opens the navigation dialog for the selected web, modeless.
        /// </summary>
        private void btnContextMenuManageNavigation_Click(object sender, EventArgs e)
        {
            if (this.tvItems.SelectedNode != null && this.tvItems.SelectedNode.Tag != null && this.tvItems.SelectedNode.Tag is SPWeb)
            {
                DialogManageNavigationForm frm = new DialogManageNavigationForm();
                // Only the web's URL is handed over, not the SPWeb object.
                frm.WebUrl = ((SPWeb)this.tvItems.SelectedNode.Tag).Url;
                frm.Show(this);
            }
        }

        /// <summary>
        /// Looks up a feature by GUID within the collection that matches the selected grouping
        /// node.
        /// </summary>
        private void btnContextMenuGetFeatureById_Click(object sender, EventArgs e)
        {
            if (this.tvItems.SelectedNode != null && this.tvItems.SelectedNode.Tag != null)
            {
                DialogInputForm frm = new DialogInputForm();
                frm.SelectedObject = new HelperContainerBase();
                if (frm.ShowDialog(this) == DialogResult.OK)
                {
                    // Hidden so the lookup's result is not shown over the input form.
                    frm.Hide();

                    // Dispatch uses the tag text of a grouping node: "Features" reads the parent
                    // web, while the site and web-application cases use the site field.
                    switch (this.tvItems.SelectedNode.Tag.ToString())
                    {
                        // "Features" sits under a web node, whose web supplies the collection.
                        case "Features":
                            GetFeatureById(((SPWeb)this.tvItems.SelectedNode.Parent.Tag).Features,
                                           ((HelperContainerBase)frm.SelectedObject).UniqueId);
                            break;
                        case "Site Features":
                            // The site-collection features come from the control's site field, not
                            // from the tree.
                            GetFeatureById(site.Features, ((HelperContainerBase)frm.SelectedObject).UniqueId);
                            break;
                        case "Web Application Features":
                            // Web-application features are reached through the same site field.
                            GetFeatureById(site.WebApplication.Features, ((HelperContainerBase)frm.SelectedObject).UniqueId);
                            // Any other tag text matches no case, and then only the form is
                            // closed.
                            break;
                    }
                }

                frm.Close();
            }
        }

        /// <summary>
        /// Removes the selected feature from the scope it is activated in, then rebuilds the tree.
        /// </summary>
        private void btnContextMenuRemoveFeature_Click(object sender, EventArgs e)
        {
            if (this.tvItems.SelectedNode != null && this.tvItems.SelectedNode.Tag != null)
            {
                if (this.tvItems.SelectedNode.Tag is SPFeature)
                {
                    SPFeature feature = this.tvItems.SelectedNode.Tag as SPFeature;

                    // The feature's Parent decides the collection; the checks run from web
                    // application to site to web.
                    if (feature.Parent is SPWebApplication)
                    {
                        (feature.Parent as SPWebApplication).Features.Remove(feature.DefinitionId, true);
                        RefreshTree();
                    }
                    else if (feature.Parent is SPSite)
                    {
                        (feature.Parent as SPSite).Features.Remove(feature.DefinitionId, true);
                        RefreshTree();
                    }
                    else if (feature.Parent is SPWeb)
                    {
                        (feature.Parent as SPWeb).Features.Remove(feature.DefinitionId, true);
                        RefreshTree();
                    }
                    else
                        MessageBox.Show("Feature removal is allowed in " + feature.Parent.GetType().ToString());
                }
            }
        }

        /// <summary>
        /// Finds a subweb of the parent web by name or GUID and adds it under the selected
        /// "SubSites" node.
        /// </summary>
        private void btnContextMenuGetWeb_Click(object sender, EventArgs e)
        {
            if (this.tvItems.SelectedNode != null && this.tvItems.SelectedNode.Tag != null)
            {
                // Only a "SubSites" grouping node whose parent holds a web qualifies.
                if (this.tvItems.SelectedNode.Tag.ToString() == "SubSites" && this.tvItems.SelectedNode.Parent != null && this.tvItems.SelectedNode.Parent.Tag is SPWeb)
                {
                    DialogInputForm frm = new DialogInputForm();
                    frm.SelectedObject = new HelperContainerBase();
                    if (frm.ShowDialog(this) == DialogResult.OK)
                    {
                        frm.Hide();

                        string strTitle = ((HelperContainerBase)frm.SelectedObject).Title;
                        // UniqueId starts as Guid.Empty, so it stays empty unless the user enters
                        // one.
                        Guid gdUniqueId = ((HelperContainerBase)frm.SelectedObject).UniqueId;

                        // Assigned from one of the two Webs indexers below.
                        SPWeb web = null;
                        // An empty GUID means the title was meant; otherwise the GUID wins even
                        // when a title was also typed.
                        if (gdUniqueId == Guid.Empty)
                            web = ((SPWeb)this.tvItems.SelectedNode.Parent.Tag).Webs[strTitle];
                        else
                            web = ((SPWeb)this.tvItems.SelectedNode.Parent.Tag).Webs[gdUniqueId];

                        // The web found is added under the "SubSites" node with 0 as the last
                        // argument.
                        AddWebs(this.tvItems.SelectedNode, web, 0);
                    }

                    // Closes the input form on both the OK and the cancel path.
                    frm.Close();
                }
            }
        }

        /// <summary>
        /// Shows the properties of a selected web, list or folder.
        /// </summary>
        private void btnContextMenuProperties_Click(object sender, EventArgs e)
        {
            if (this.tvItems.SelectedNode != null && this.tvItems.SelectedNode.Tag != null)
            {
                if (this.tvItems.SelectedNode.Tag is SPWeb || this.tvItems.SelectedNode.Tag is SPList || this.tvItems.SelectedNode.Tag is SPFolder)
                {
                    // The tag object is passed as it is; BindProperties receives one of the three
                    // accepted types.
                    this.BindProperties(this.tvItems.SelectedNode.Tag);
                }
            }
        }

        /// <summary>
        /// Totals file sizes for a selected site, web, list or folder.
        /// </summary>
        private void btnContextMenuCalculateFilesSize_Click(object sender, EventArgs e)
        {
            if (this.tvItems.SelectedNode != null && this.tvItems.SelectedNode.Tag != null)
            {
                // Unlike Properties, this also accepts an SPSite tag.
                if (this.tvItems.SelectedNode.Tag is SPSite || this.tvItems.SelectedNode.Tag is SPWeb || this.tvItems.SelectedNode.Tag is SPList || this.tvItems.SelectedNode.Tag is SPFolder)
                {
                    this.CalculateFilesSize(this.tvItems.SelectedNode.Tag);
                }
            }
        }

        /// <summary>
        /// Reloads the children of the selected web, list, folder or Taxonomy node.
        /// </summary>
        private void btnContextMenuRefresh_Click(object sender, EventArgs e)
        {
            if (this.tvItems.SelectedNode != null && this.tvItems.SelectedNode.Tag != null)
            {
                // The Taxonomy node is matched by its text, since its tag is not one of the
                // SharePoint types checked here.
                if (this.tvItems.SelectedNode.Tag is SPWeb || this.tvItems.SelectedNode.Tag is SPList || this.tvItems.SelectedNode.Tag is SPFolder || this.tvItems.SelectedNode.Text == "Taxonomy")
                {
                    // The node and its tag are both passed, so RefreshItem rebuilds that node in
                    // place.
                    this.RefreshItem(this.tvItems.SelectedNode, this.tvItems.SelectedNode.Tag);
                }
            }
        }

        #endregion //Context Menu Event Handlers
    }
}
