/*
 * Handles the explorer control's tree and context-menu events: it limits which SharePoint nodes
 * can be checked together, passes selection, click and status events to the host, and builds the
 * right-click menu from the clicked node's tag. Menu commands treat the selected node's Tag as the
 * SharePoint object to act on. They rely on the mouse-click handler having enabled them only for
 * suitable node types. Import, export, delete and get-by-Id commands surround their work with a
 * busy status event and an "Idle" status event, and hand results to the host through import/export
 * events. The property and settings dialogs write edits back either to SharePoint objects or to
 * the control's option fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Mail;
using System.Security.Principal;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using System.Xml;

using Microsoft.Office.Workflow.Tasks.Presentation;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.WorkflowServices;

using Microsoft.Win32;

namespace MOSSControls
{
    public partial class SPSiteExplorer : System.Windows.Forms.UserControl
    {
        #region Form Events

        #region Node Checking (TreeView)
        /// <summary>
        /// Keeps checkedNodes limited to nodes of a single SharePoint kind. The first checked node
        /// may be a field, content type, list, web, site, list item, folder or alert, and every
        /// later node must match the kind of checkedNodes[0]. Example: with a list already checked,
        /// checking a web leaves added false, so the web is unchecked again. SPDocumentLibrary
        /// derives from SPList, so libraries and lists count as one kind.
        /// </summary>
        private void tvItems_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            bool added = false;
            // The single | operators bind tighter than &&, so this reads as "nothing checked yet
            // and the tag is one of the eight types". If nothing is checked and the tag is some
            // other type, each later branch fails its own type test before it reaches
            // checkedNodes[0].
            if (this.checkedNodes.Count == 0 && e.Node.Tag is SPField | e.Node.Tag is SPContentType | e.Node.Tag is SPList | e.Node.Tag is SPWeb | e.Node.Tag is SPSite | e.Node.Tag is SPListItem | e.Node.Tag is SPFolder | e.Node.Tag is SPAlert)
                added = true;
            else if (e.Node.Tag is SPField && this.checkedNodes[0].Tag is SPField)
                added = true;
            else if (e.Node.Tag is SPContentType && this.checkedNodes[0].Tag is SPContentType)
                added = true;
            else if (e.Node.Tag is SPList && this.checkedNodes[0].Tag is SPList)
                added = true;
            else if (e.Node.Tag is SPWeb && this.checkedNodes[0].Tag is SPWeb)
                added = true;
            else if (e.Node.Tag is SPSite && this.checkedNodes[0].Tag is SPSite)
                added = true;
            else if (e.Node.Tag is SPListItem && this.checkedNodes[0].Tag is SPListItem)
                added = true;
            else if (e.Node.Tag is SPFolder && this.checkedNodes[0].Tag is SPFolder)
                added = true;
            else if (e.Node.Tag is SPAlert && this.checkedNodes[0].Tag is SPAlert)
                added = true;
            // The Contains guard stops a node from being listed twice if the event fires again
            // while it is checked.
            if (e.Node.Checked == true && added == true)
            {
                if (!this.checkedNodes.Contains(e.Node))
                    this.checkedNodes.Add(e.Node);
            }
            else
            {
                // Unchecking a rejected node from inside AfterCheck raises AfterCheck again with
                // Checked false, and that second call goes to the removal branch below.
                if (e.Node.Checked == true)
                    e.Node.Checked = false;
                else
                {
                    // Runs for every uncheck, whether the user made it or the rejection above did.
                    // Contains makes this a no-op for nodes that were never added.
                    if (this.checkedNodes.Contains(e.Node))
                        this.checkedNodes.Remove(e.Node);
                }
            }
        }
        #endregion


        #region Node Selecting (TreeView)
        /// <summary>
        /// Only web nodes notify the host, which receives the address bar text with the web's URL
        /// and title. Other node types are selected without any event.
        /// </summary>
        private void tvItems_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            if (e.Node.Tag is SPWeb)
            {
                if (this.onWebSelected != null)
                    this.onWebSelected(this, new WebEventArgs(this.txtURL.Text, ((SPWeb)e.Node.Tag).Url, ((SPWeb)e.Node.Tag).Title));
            }
        }
        #endregion


        #region Key Pressing
        /// <summary>
        /// Ctrl+C copies the selected node's display text, not any property of its tagged object.
        /// With no selected node nothing happens.
        /// </summary>
        private void tvItems_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (this.tvItems.SelectedNode != null)
            {
                if (e.Control)
                {
                    if (e.KeyCode == System.Windows.Forms.Keys.C)
                    {
                        try
                        {
                            System.Windows.Forms.Clipboard.SetText(this.tvItems.SelectedNode.Text);
                        }
                        catch (System.Exception )
                        {
                            // Clipboard access can throw, for example when another process holds
                            // the clipboard. The failure is reported and the key press is
                            // otherwise ignored.
                            System.Windows.Forms.MessageBox.Show("Clipboard operation failed.");
                        }
                    }
                }
            }
        }
        #endregion

        #region Mouse Clicking
        /// <summary>
        /// The host sees every click first. It can stop local processing through
        /// DisableLocalHandler or supply its own menu. With no subscriber, args stays null and the
        /// local logic runs directly. Local menu building then runs only for right clicks, and only
        /// while _allowContextMenu is set.
        /// </summary>
        private void tvItems_NodeMouseClick(object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e)
        {
            NodeMouseClickEventArgs args = null;
            if (this.onNodeMouseClick != null)
            {
                args = new NodeMouseClickEventArgs(e);
                // The host handler runs synchronously, so any flags or menu it sets on args are
                // read straight after it returns.
                this.onNodeMouseClick(this, args);
                if (args.DisableLocalHandler)
                    return;
                if (args.ContextMenu != null)
                {
                    // The host's menu is installed first, and the right-click logic below may
                    // replace it with contextMenu1 when the clicked node matches one of the cases.
                    this.tvItems.ContextMenuStrip = args.ContextMenu;
                }
            }
            // Left clicks and other buttons stop here once the host has been notified.
            if (e.Button == System.Windows.Forms.MouseButtons.Right && this._allowContextMenu)
            {
                // A right click does not change a TreeView's selection by itself. The clicked node
                // is therefore selected here, so that the menu commands, which all act on
                // SelectedNode, target it.
                if (e.Node != null)
                    this.tvItems.SelectedNode = e.Node;
                if (this.tvItems.SelectedNode != null && this.tvItems.SelectedNode.Tag != null)
                {
                    // Every menu entry is first disabled or hidden, so entries turned on for a
                    // previously clicked node do not carry over. The switch then turns on only
                    // what the current node supports. Entries toggled through Enabled stay listed
                    // but greyed out; those toggled through Visible disappear.
                    this.btnContextMenuExport.Enabled = false;
                    this.btnContextMenuImport.Enabled = false;
                    this.btnContextMenuPreviewExport.Enabled = false;
                    this.btnContextMenuPreviewImport.Enabled = false;
                    this.btnContextMenuRemove.Enabled = false;
                    this.btnContextMenuGetById.Enabled = false;
                    this.btnContextMenuExecuteCAMLQuery.Enabled = false;
                    this.btnContextMenuEditItemById.Enabled = false;
                    this.btnContextMenuDeleteById.Enabled = false;
                    this.btnContextMenuBatchCreate.Enabled = false;
                    this.btnContextMenuBatchUpdate.Enabled = false;
                    this.btnContextMenuBatchDelete.Enabled = false;
                    this.btnContextMenuBatchMove.Enabled = false;
                    this.btnContextMenuBatchCopy.Enabled = false;
                    this.btnContextMenuGetContentTypeById.Enabled = false;
                    this.btnContextMenuGetColumnById.Enabled = false;
                    this.btnContextMenuDownloadFile.Visible = false;
                    this.btnContextMenuRecycleBinDeleteAll.Enabled = false;
                    this.btnContextMenuRecycleBinSendAllTo2ndStage.Enabled = false;
                    this.btnContextMenuDeleteAllItems.Enabled = false;
                    this.btnContextMenuAddJobDefinition.Visible = false;
                    this.btnContextMenuSeperatorJobs.Visible = false;
                    this.btnContextMenuDeleteJobDefinition.Visible = false;
                    this.btnContextMenuRunJob.Visible = false;
                    this.btnContextMenuAddHandler.Visible = false;
                    this.btnContextMenuRemoveHandler.Visible = false;
                    this.btnContextMenuSeperatorEventHandlers.Visible = false;
                    this.btnContextMenuWorklfowAssociations.Visible = false;
                    this.btnContextMenuSeperatorWorkflowAssociations.Visible = false;
                    this.btnContextMenuWorklfowPublishEvent.Visible = false;
                    this.btnContextMenuSearchUser.Visible = false;
                    this.btnContextMenuUserAccess.Visible = false;
                    this.btnContextMenuGroupAccess.Visible = false;
                    this.btnContextMenuManageNavigation.Visible = false;
                    this.btnContextMenuGetFeatureById.Visible = false;
                    this.btnContextMenuRemoveFeature.Visible = false;
                    this.btnContextMenuGetWeb.Visible = false;
                    this.btnContextMenuProperties.Visible = false;
                    this.btnContextMenuCalculateFilesSize.Visible = false;
                    this.btnContextMenuRevertToDefinition.Visible = false;
                    // Group nodes are tagged with plain label strings and are matched by text
                    // here. A tag whose ToString is not one of these labels goes to the default
                    // branch, where the tag's runtime type chooses the entries.
                    switch (this.tvItems.SelectedNode.Tag.ToString())
                    {
                        // Column and content type group nodes allow export, import, both previews
                        // and removal.
                        case "Columns Group":
                        case "CTs Group":
                            this.btnContextMenuExport.Enabled = true;
                            this.btnContextMenuImport.Enabled = true;
                            this.btnContextMenuPreviewExport.Enabled = true;
                            this.btnContextMenuPreviewImport.Enabled = true;
                            this.btnContextMenuRemove.Enabled = true;
                            this.tvItems.ContextMenuStrip = this.contextMenu1;
                            break;
                        // The Lists container allows import, export and both previews, but not
                        // removal.
                        case "Lists":
                            this.btnContextMenuExport.Enabled = true;
                            this.btnContextMenuImport.Enabled = true;
                            this.btnContextMenuPreviewExport.Enabled = true;
                            this.btnContextMenuPreviewImport.Enabled = true;
                            this.tvItems.ContextMenuStrip = this.contextMenu1;
                            break;
                        case "Content Types":
                            this.btnContextMenuGetContentTypeById.Enabled = true;
                            this.tvItems.ContextMenuStrip = this.contextMenu1;
                            break;
                        case "Columns":
                            this.btnContextMenuGetColumnById.Enabled = true;
                            this.tvItems.ContextMenuStrip = this.contextMenu1;
                            break;
                        // The job definitions container only offers adding a job; deleting and
                        // running jobs belong to individual SPJobDefinition nodes below.
                        case "Job Definitions":
                            this.btnContextMenuAddJobDefinition.Visible = true;
                            this.btnContextMenuSeperatorJobs.Visible = true;
                            this.tvItems.ContextMenuStrip = this.contextMenu1;
                            break;
                        // The four event handler containers share one entry for adding a handler;
                        // removal is offered on each SPEventReceiverDefinition node.
                        case "List Event Handlers":
                        case "Lib Event Handlers":
                        case "Web Event Handlers":
                        case "ContentType Event Handlers":
                            this.btnContextMenuAddHandler.Visible = true;
                            this.btnContextMenuSeperatorEventHandlers.Visible = true;
                            this.tvItems.ContextMenuStrip = this.contextMenu1;
                            break;
                        case "Items":
                            this.btnContextMenuExecuteCAMLQuery.Enabled = true;
                            this.tvItems.ContextMenuStrip = this.contextMenu1;
                            break;
                        case "Site Features":
                        case "Features":
                        case "Web Application Features":
                            this.btnContextMenuGetFeatureById.Visible = true;
                            this.tvItems.ContextMenuStrip = this.contextMenu1;
                            break;
                        // The SubSites container only offers fetching a web, which lets one web be
                        // loaded on demand.
                        case "SubSites":
                            this.btnContextMenuGetWeb.Visible = true;
                            this.tvItems.ContextMenuStrip = this.contextMenu1;
                            break;
                        // Taxonomy nodes get the menu with every entry still off after the reset
                        // above.
                        case "Taxonomy":
                            this.tvItems.ContextMenuStrip = this.contextMenu1;
                            break;
                        default:
                            if (this.tvItems.SelectedNode.Tag is SPContentType)
                            {
                                // Content types can be exported, previewed and removed, and show
                                // the workflow associations entry. They cannot be imported
                                // individually.
                                this.btnContextMenuExport.Enabled = true;
                                this.btnContextMenuPreviewExport.Enabled = true;
                                this.btnContextMenuRemove.Enabled = true;
                                this.btnContextMenuWorklfowAssociations.Visible = true;
                                this.btnContextMenuSeperatorWorkflowAssociations.Visible = true;
                                this.tvItems.ContextMenuStrip = this.contextMenu1;
                                break;
                            }
                            else if (this.tvItems.SelectedNode.Tag is SPField)
                            {
                                this.btnContextMenuExport.Enabled = true;
                                this.btnContextMenuPreviewExport.Enabled = true;
                                this.btnContextMenuRemove.Enabled = true;
                                this.tvItems.ContextMenuStrip = this.contextMenu1;
                            }
                            else if (this.tvItems.SelectedNode.Tag is SPList)
                            {
                                // Lists get the widest set: item lookup, edit and delete by Id,
                                // the batch create, update, delete, move and copy commands, CAML
                                // queries, deleting all items, user access, properties and file
                                // size calculation.
                                this.btnContextMenuExport.Enabled = true;
                                this.btnContextMenuPreviewExport.Enabled = true;
                                this.btnContextMenuRemove.Enabled = true;
                                this.btnContextMenuGetById.Enabled = true;
                                this.btnContextMenuDeleteById.Enabled = true;
                                this.btnContextMenuBatchCreate.Enabled = true;
                                this.btnContextMenuBatchUpdate.Enabled = true;
                                this.btnContextMenuBatchDelete.Enabled = true;
                                this.btnContextMenuBatchMove.Enabled = true;
                                this.btnContextMenuBatchCopy.Enabled = true;
                                this.btnContextMenuExecuteCAMLQuery.Enabled = true;
                                this.btnContextMenuEditItemById.Enabled = true;
                                this.btnContextMenuDeleteAllItems.Enabled = true;
                                this.btnContextMenuUserAccess.Visible = true;
                                this.btnContextMenuProperties.Visible = true;
                                this.btnContextMenuCalculateFilesSize.Visible = true;
                                this.tvItems.ContextMenuStrip = this.contextMenu1;
                                // Download is offered for document libraries and for other lists
                                // that allow attachments. Because the library test comes first,
                                // EnableAttachments is read only for non-library lists.
                                if (this.tvItems.SelectedNode.Tag is SPDocumentLibrary || (this.tvItems.SelectedNode.Tag as SPList).EnableAttachments)
                                {
                                    this.btnContextMenuDownloadFile.Visible = true;
                                }
                            }
                            else if (this.tvItems.SelectedNode.Tag is SPListItem)
                            {
                                this.btnContextMenuPreviewExport.Enabled = true;
                                this.btnContextMenuRemove.Enabled = true;
                                // A list item shows Download only when it has at least one
                                // attachment.
                                if ((this.tvItems.SelectedNode.Tag as SPListItem).Attachments.Count > 0)
                                    this.btnContextMenuDownloadFile.Visible = true;
                                this.tvItems.ContextMenuStrip = this.contextMenu1;
                            }
                            else if (this.tvItems.SelectedNode.Tag is SPListItemVersion)
                            {
                                this.btnContextMenuPreviewExport.Enabled = true;
                                this.btnContextMenuRemove.Enabled = true;
                                this.tvItems.ContextMenuStrip = this.contextMenu1;
                            }
                            else if (this.tvItems.SelectedNode.Tag is SPFile)
                            {
                                this.btnContextMenuPreviewExport.Enabled = true;
                                this.btnContextMenuRemove.Enabled = true;
                                this.btnContextMenuRevertToDefinition.Visible = true;
                                this.btnContextMenuDownloadFile.Visible = true;
                                this.tvItems.ContextMenuStrip = this.contextMenu1;
                            }
                            else if (this.tvItems.SelectedNode.Tag is SPFolder)
                            {
                                this.btnContextMenuPreviewExport.Enabled = true;
                                this.btnContextMenuRemove.Enabled = true;
                                this.btnContextMenuBatchMove.Enabled = true;
                                this.btnContextMenuBatchCopy.Enabled = true;
                                this.btnContextMenuProperties.Visible = true;
                                // A folder inside a document library can download its files
                                // directly. Any other folder finds its parent list through
                                // ParentListId on its web and offers Download only if that list
                                // allows attachments.
                                if ((this.tvItems.SelectedNode.Tag as SPFolder).DocumentLibrary != null)
                                {
                                    this.btnContextMenuDownloadFile.Visible = true;
                                }
                                else
                                {
                                    SPList folderList = 
                                        (this.tvItems.SelectedNode.Tag as SPFolder).ParentWeb.Lists[
                                            (this.tvItems.SelectedNode.Tag as SPFolder).ParentListId];
                                    if (folderList.EnableAttachments)
                                    {
                                        this.btnContextMenuDownloadFile.Visible = true;
                                    }                                    
                                }
                                this.tvItems.ContextMenuStrip = this.contextMenu1;
                            }
                            else if (this.tvItems.SelectedNode.Tag is SPWeb)
                            {
                                // Webs get recycle bin actions, user search, CAML queries,
                                // removal, navigation management, properties and file size
                                // calculation.
                                this.btnContextMenuRecycleBinDeleteAll.Enabled = true;
                                this.btnContextMenuRecycleBinSendAllTo2ndStage.Enabled = true;
                                this.btnContextMenuSearchUser.Visible = true;
                                this.btnContextMenuExecuteCAMLQuery.Enabled = true;
                                this.btnContextMenuRemove.Enabled = true;
                                this.btnContextMenuManageNavigation.Visible = true;
                                this.btnContextMenuProperties.Visible = true;
                                this.btnContextMenuCalculateFilesSize.Visible = true;
                                this.tvItems.ContextMenuStrip = this.contextMenu1;
                            }
                            else if (this.tvItems.SelectedNode.Tag is SPSite)
                            {
                                this.btnContextMenuRemove.Enabled = true;
                                this.btnContextMenuCalculateFilesSize.Visible = true;
                                this.tvItems.ContextMenuStrip = this.contextMenu1;
                            }
                            else if (this.tvItems.SelectedNode.Tag is SPJobDefinition)
                            {
                                // Individual jobs can be deleted or run, and the job separator is
                                // shown with them.
                                this.btnContextMenuDeleteJobDefinition.Visible = true;
                                this.btnContextMenuRunJob.Visible = true;
                                this.btnContextMenuSeperatorJobs.Visible = true;
                                this.tvItems.ContextMenuStrip = this.contextMenu1;
                            }
                            else if (this.tvItems.SelectedNode.Tag is SPEventReceiverDefinition)
                            {
                                this.btnContextMenuRemoveHandler.Visible = true;
                                this.btnContextMenuSeperatorEventHandlers.Visible = true;
                                this.tvItems.ContextMenuStrip = this.contextMenu1;
                            }
                            else if (this.tvItems.SelectedNode.Tag is SPUser)
                            {
                                this.btnContextMenuUserAccess.Visible = true;
                                this.tvItems.ContextMenuStrip = this.contextMenu1;
                            }
                            else if (this.tvItems.SelectedNode.Tag is SPAlert)
                            {
                                this.btnContextMenuRemove.Enabled = true;
                                this.tvItems.ContextMenuStrip = this.contextMenu1;
                            }
                            else if (this.tvItems.SelectedNode.Tag is SPGroup)
                            {
                                this.btnContextMenuGroupAccess.Visible = true;
                                this.tvItems.ContextMenuStrip = this.contextMenu1;
                            }
                            else if (this.tvItems.SelectedNode.Tag is SPFeature)
                            {
                                this.btnContextMenuRemoveFeature.Visible = true;
                                this.tvItems.ContextMenuStrip = this.contextMenu1;
                            }
                            else if (this.tvItems.SelectedNode.Tag is WrapperClasses.WorkflowInstance)
                            {
                                // Only a running workflow (status Started) gets the publish-event
                                // entry and the menu. For any other status this branch leaves
                                // ContextMenuStrip as it was.
                                WorkflowStatus status = (this.tvItems.SelectedNode.Tag as WrapperClasses.WorkflowInstance).Instance.Status;
                                if (status == WorkflowStatus.Started)
                                {
                                    this.btnContextMenuWorklfowPublishEvent.Visible = true;
                                    this.tvItems.ContextMenuStrip = this.contextMenu1;
                                }
                            }
                            break;
                    }
                }
                else
                {
                    // A right-click on a node without a tag, or with no node selected, clears the
                    // menu so no stale entries appear.
                    this.tvItems.ContextMenuStrip = null;
                }
            }
        }
        #endregion


        #region Properties Form
        /// <summary>
        /// Opens a modeless property grid on the selected node's tagged object, with nothing
        /// happening when no node is selected. The node itself goes into the form's Tag, so the
        /// update callback knows which node an edit belongs to even after the selection changes.
        /// Only workflow associations, content types, fields and taxonomy terms get a save callback
        /// from this control.
        /// </summary>
        private void btnShowProperties_Click(object sender, EventArgs e)
        {
            if (this.tvItems.SelectedNode != null)
            {
                var frm = new DialogShowItemPropertiesForm();
                frm.SelectedObject = this.tvItems.SelectedNode.Tag;
                frm.Tag = this.tvItems.SelectedNode;
                frm.AllowUpdate = this._allowUpdateProperties;
                if (this.tvItems.SelectedNode.Tag is SPWorkflowAssociation || this.tvItems.SelectedNode.Tag is SPContentType 
                    || this.tvItems.SelectedNode.Tag is SPField || this.tvItems.SelectedNode.Tag is Term)
                {
                    // A new handler is subscribed on each new form, so each open form reports only
                    // its own edits.
                    frm.OnSelectedObjectUpdate += new EventHandler<DialogShowItemPropertiesForm.PropertyGridObjectUpdateEventArgs>(DialogShowItemPropertiesForm_OnSelectedObjectUpdate);
                }
                frm.Show(this);
            }
        }

        /// <summary>
        /// Saves an edit from the properties form back to SharePoint, choosing the save call by the
        /// node's tag type. Any failure is shown with the full exception text and is not rethrown.
        /// </summary>
        private void DialogShowItemPropertiesForm_OnSelectedObjectUpdate(object sender, DialogShowItemPropertiesForm.PropertyGridObjectUpdateEventArgs e)
        {
            // The form is modeless, so the node it was opened for is kept in its Tag; the
            // selection may have moved on since.
            TreeNode node = (TreeNode)((Form)sender).Tag;
            try
            {
                // Workflow association nodes sit two levels below the content type or list that
                // owns them, so node.Parent.Parent holds the owner whose association collection is
                // updated.
                if (node.Tag is SPWorkflowAssociation)
                {
                    if (node.Parent.Parent.Tag is SPContentType)
                    {
                        SPContentType ct = node.Parent.Parent.Tag as SPContentType;
                        // For content types the user can also push the updated association down to
                        // child content types through UpdateWorkflowAssociationsOnChildren. Lists
                        // are updated without a prompt.
                        ct.WorkflowAssociations.Update((SPWorkflowAssociation)e.SelectedItem);
                        if (MessageBox.Show("Update children associations?",
                                                                "Workflow Association Update",
                                                                MessageBoxButtons.YesNo)== DialogResult.Yes)
                            ct.UpdateWorkflowAssociationsOnChildren();
                    }
                    else if (node.Parent.Parent.Tag is SPList)
                    {
                        SPList lst = node.Parent.Parent.Tag as SPList;
                        lst.WorkflowAssociations.Update((SPWorkflowAssociation)e.SelectedItem);
                    }
                }
                else if (node.Tag is SPContentType)
                {
                    SPContentType ct = node.Tag as SPContentType;
                    // If any of the three form URLs changed, the content type's forms-url XML
                    // document is deleted, when present, before saving. Errors while reading or
                    // deleting that document are ignored so the save still runs.
                    if (e.ChangedProperties.ContainsKey("DispFormUrl") ||
                        e.ChangedProperties.ContainsKey("EditFormUrl") ||
                        e.ChangedProperties.ContainsKey("NewFormUrl"))
                    {
                        try
                        {
                            string formOverride = ct.XmlDocuments["http://schemas.microsoft.com/sharepoint/v3/contenttype/forms/url"];
                            if (formOverride != null)
                                ct.XmlDocuments.Delete("http://schemas.microsoft.com/sharepoint/v3/contenttype/forms/url");
                        }
                        catch (Exception)
                        {
                        }
                        // A content type attached to a list is saved without the push-down prompt,
                        // and its parent list is saved after it.
                        if (ct.ParentList != null)
                        {
                            ct.Update();
                            ct.ParentList.Update();
                        }
                        else if (MessageBox.Show("Update children content types?",
                                                                    "Content Type Update",
                                                                    MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            // Update(true) pushes the change to content types derived from this
                            // one. Answering No saves only this content type.
                            ct.Update(true);
                        }
                        else
                            ct.Update();
                    }
                    else if (MessageBox.Show("Update children content types?",
                                                                "Content Type Update",
                                                                MessageBoxButtons.YesNo) == DialogResult.Yes)
                    {
                        ct.Update(true);
                    }
                    else
                        ct.Update();
                }
                else if (node.Tag is SPField)
                {
                    SPField field = node.Tag as SPField;
                    // Answering Yes calls Update(true), which also pushes the field change to
                    // lists that use the field. No updates the field alone.
                    if (MessageBox.Show("Update fields in lists?",
                                                                "Field Update",
                                                                MessageBoxButtons.YesNo) == DialogResult.Yes)
                        field.Update(true);
                    else
                        field.Update();
                }
                else if (node.Tag is Term)
                {
                    Term term = node.Tag as Term;
                    // Term edits are saved by committing the whole term store, so any other
                    // pending changes in that store are committed at the same time.
                    term.TermStore.CommitAll();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        #endregion


        #region Settings Form
        /// <summary>
        /// Edits the control's options through a copy. The fields are copied into an
        /// SPSiteExplorerProperties object, the grid edits that object modally, and the values are
        /// copied back only if the dialog returns OK. Cancelling leaves every option unchanged.
        /// </summary>
        private void btnShowSettings_Click(object sender, System.EventArgs e)
        {
            var frm = new DialogShowItemPropertiesForm();
            SPSiteExplorerProperties myProperties = new SPSiteExplorerProperties();
            myProperties.ExportColumnsUseSchemaXML = this._exportColumnsUseSchemaXML;
            myProperties.ExportContentTypesUseSchemaXML = this._exportContentTypesUseSchemaXML;
            myProperties.ExportContentTypesUseSimpleXML = this._exportContentTypesUseSimpleXML;
            myProperties.ExportListUseSchemaXML = this._exportListUseSchemaXML;
            myProperties.MaxSubSiteLevelAutoRetrieve = this._maxSubSiteLevelAutoRetrieve;
            myProperties.UseWebServices = this._useWebServices;
            myProperties.AllowUpdateProperties = this._allowUpdateProperties;
            myProperties.UseElevatedPrivileges = this._useElevatedPrivileges;
            frm.SelectedObject = myProperties;
            // The form is told not to call an update method on the object, so copying the values
            // back below is the only way changes take effect.
            frm.AllowCallUpdateMethod = false;
            frm.AllowUpdate = true;
            if (frm.ShowDialog(this) == DialogResult.OK)
            {
                // Copied values affect only later actions that read them, for example the next
                // properties form, which takes its AllowUpdate from _allowUpdateProperties.
                this._exportColumnsUseSchemaXML = myProperties.ExportColumnsUseSchemaXML;
                this._exportContentTypesUseSchemaXML = myProperties.ExportContentTypesUseSchemaXML;
                this._exportContentTypesUseSimpleXML = myProperties.ExportContentTypesUseSimpleXML;
                this._exportListUseSchemaXML = myProperties.ExportListUseSchemaXML;
                this._maxSubSiteLevelAutoRetrieve = myProperties.MaxSubSiteLevelAutoRetrieve;
                this._useWebServices = myProperties.UseWebServices;
                this._allowUpdateProperties = myProperties.AllowUpdateProperties;
                this._useElevatedPrivileges = myProperties.UseElevatedPrivileges;

            }
        }
        #endregion

        #endregion


        private void SPSiteExplorer_Load(object sender, EventArgs e)
        {
            this.txtURL.Text = "http://" + Dns.GetHostName();
            this.tvItems.CheckBoxes = this._showCheckBoxes;
            this.toolStrip1.Visible = this._showToolBar;
            this.panel1.Visible = this._showAddressBar;
        }

        #region Import, Export, Delete
        /// <summary>
        /// Each import and export command follows the same pattern: a busy status, the work, a
        /// result event carrying the produced XmlDocument, then an Idle status. This handler passes
        /// false to Import and raises onImported. The preview import handler passes true and raises
        /// onPreviewImported instead.
        /// </summary>
        private void btnContextMenuImport_Click(object sender, EventArgs e)
        {
            if (this.onStatusChanged != null)
                this.onStatusChanged(this, new StatusChangedEventArgs(this.txtURL.Text, "Importing ..."));
            XmlDocument xmlContainer = this.Import(false);
            if (this.onImported != null)
                this.onImported(this, new ImportExportEventArgs(this.txtURL.Text, xmlContainer));
            if (this.onStatusChanged != null)
                this.onStatusChanged(this, new StatusChangedEventArgs(this.txtURL.Text, "Idle"));
        }

        private void btnContextMenuExport_Click(object sender, EventArgs e)
        {
            if (this.onStatusChanged != null)
                this.onStatusChanged(this, new StatusChangedEventArgs(this.txtURL.Text, "Exporting ..."));
            // Export and preview export call the same Export method. They differ only in which
            // host event receives the XML.
            XmlDocument xmlContainer = this.Export();
            if (this.onExported != null)
                this.onExported(this, new ImportExportEventArgs(this.txtURL.Text, xmlContainer));
            if (this.onStatusChanged != null)
                this.onStatusChanged(this, new StatusChangedEventArgs(this.txtURL.Text, "Idle"));
        }

        private void btnContextMenuPreviewExport_Click(object sender, EventArgs e)
        {
            if (this.onStatusChanged != null)
                this.onStatusChanged(this, new StatusChangedEventArgs(this.txtURL.Text, "Exporting ..."));
            XmlDocument xmlContainer = this.Export();
            if (this.onPreviewExported != null)
                this.onPreviewExported(this, new ImportExportEventArgs(this.txtURL.Text, xmlContainer));
            if (this.onStatusChanged != null)
                this.onStatusChanged(this, new StatusChangedEventArgs(this.txtURL.Text, "Idle"));
        }

        private void btnContextMenuPreviewImport_Click(object sender, EventArgs e)
        {
            if (this.onStatusChanged != null)
                this.onStatusChanged(this, new StatusChangedEventArgs(this.txtURL.Text, "Importing ..."));
            XmlDocument xmlContainer = this.Import(true);
            if (this.onPreviewImported != null)
                this.onPreviewImported(this, new ImportExportEventArgs(this.txtURL.Text, xmlContainer));
            if (this.onStatusChanged != null)
                this.onStatusChanged(this, new StatusChangedEventArgs(this.txtURL.Text, "Idle"));
        }

        /// <summary>
        /// Remove returns its execution data through an out parameter, and that data is sent to the
        /// host with the final Idle status. Refresh is called before onDeleted is raised.
        /// </summary>
        private void btnContextMenuRemove_Click(object sender, EventArgs e)
        {
            if (this.onStatusChanged != null)
                this.onStatusChanged(this, new StatusChangedEventArgs(this.txtURL.Text, "Deleting ..."));
            ExecutionData executionData = null;
            this.Remove(out executionData);
            this.Refresh();
            if (this.onDeleted != null)
                this.onDeleted(this, new SiteExplorerEventArgs(this.txtURL.Text));
            if (this.onStatusChanged != null)
                this.onStatusChanged(this, new StatusChangedEventArgs(this.txtURL.Text, "Idle", executionData));
        }

        /// <summary>
        /// Asks for an item through a property-grid input form seeded with a HelperContainerBase.
        /// Both the Id and the UniqueId entered are passed to GetRefreshedListItem, and the item
        /// found is exported for preview. The selected node must be a list; this control's menu
        /// enables the entry only for SPList tags.
        /// </summary>
        private void btnContextMenuGetById_Click(object sender, EventArgs e)
        {
            var frm = new DialogInputForm();
            frm.SelectedObject = new HelperContainerBase(null, 0);
            if (frm.ShowDialog(this) == DialogResult.OK)
            {
                int itemID = ((HelperContainerBase)frm.SelectedObject).Id;
                Guid itemGuid = ((HelperContainerBase)frm.SelectedObject).UniqueId;
                // The input form is hidden before the SharePoint call so it does not stay on
                // screen during the lookup. It is closed and disposed at the end whether or not OK
                // was pressed.
                frm.Hide();
                if (this.onStatusChanged != null)
                    this.onStatusChanged(this, new StatusChangedEventArgs(this.txtURL.Text, "Exporting ..."));
                XmlDocument xmlContainer = null;
                ExecutionData executionData = null;
                try
                {
                    // ExportListItem receives null as its second argument, and its result goes to
                    // the preview event, not onExported.
                    xmlContainer = this.ExportListItem(this.GetRefreshedListItem((SPList)this.tvItems.SelectedNode.Tag, itemID, itemGuid, out executionData), null);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
                // If the lookup or export threw, xmlContainer is still null here, and
                // onPreviewExported is raised with that null document.
                if (this.onPreviewExported != null)
                    this.onPreviewExported(this, new ImportExportEventArgs(this.txtURL.Text, xmlContainer));
                if (this.onStatusChanged != null)
                    this.onStatusChanged(this, new StatusChangedEventArgs(this.txtURL.Text, "Idle", executionData));
            }
            frm.Close();
            frm.Dispose();
        }

        /// <summary>
        /// Uses the same input step as Get by Id, but opens the fetched item in a modal edit form.
        /// The edit form is disposed after it closes or after a lookup error is shown.
        /// </summary>
        private void btnContextMenuEditItemById_Click(object sender, EventArgs e)
        {
            var frm = new DialogInputForm();
            frm.SelectedObject = new HelperContainerBase(null, 0);
            if (frm.ShowDialog(this) == DialogResult.OK)
            {
                int itemID = ((HelperContainerBase)frm.SelectedObject).Id;
                Guid itemGuid = ((HelperContainerBase)frm.SelectedObject).UniqueId;
                frm.Hide();
                var editForm = new DialogEditItemForm();
                try
                {
                    ExecutionData executionData = null;
                    editForm.Item = this.GetRefreshedListItem((SPList)this.tvItems.SelectedNode.Tag, itemID, itemGuid, out executionData);
                    editForm.ShowDialog(this);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
                editForm.Dispose();
            }
            frm.Close();
            frm.Dispose();
        }

        /// <summary>
        /// Looks the item up first and then removes it. Both calls write executionData, so the
        /// status event carries the removal's data rather than the lookup's. "Deleted" is shown
        /// only when RemoveListItem returns true.
        /// </summary>
        private void btnContextMenuDeleteById_Click(object sender, EventArgs e)
        {
            var frm = new DialogInputForm();
            frm.SelectedObject = new HelperContainerBase(null, 0);
            if (frm.ShowDialog(this) == DialogResult.OK)
            {
                int itemID = ((HelperContainerBase)frm.SelectedObject).Id;
                Guid itemGuid = ((HelperContainerBase)frm.SelectedObject).UniqueId;
                frm.Hide();
                if (this.onStatusChanged != null)
                    this.onStatusChanged(this, new StatusChangedEventArgs(this.txtURL.Text, "Deleting ..."));
                ExecutionData executionData = null;
                try
                {
                    bool removed = this.RemoveListItem(this.GetRefreshedListItem((SPList)this.tvItems.SelectedNode.Tag, itemID, itemGuid, out executionData), out executionData);
                    if (removed)
                        MessageBox.Show("Deleted");
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
                if (this.onStatusChanged != null)
                    this.onStatusChanged(this, new StatusChangedEventArgs(this.txtURL.Text, "Idle", executionData));
            }
            frm.Close();
            frm.Dispose();
        }

        /// <summary>
        /// Opens the edit form in batch-create mode for the selected list. Errors while preparing
        /// or running the dialog are shown as messages.
        /// </summary>
        private void btnContextMenuBatchCreate_Click(object sender, EventArgs e)
        {
            try
            {
                DialogEditItemForm frm = new DialogEditItemForm();
                frm.List = (SPList)this.tvItems.SelectedNode.Tag;
                frm.IsBatchCreate = true;
                frm.ShowDialog(this);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        /// <summary>
        /// A batch update targets either an explicit set of item Ids or, after answering No, opens
        /// the edit form without Ids, which the prompt describes as the CAML query path. If the Ids
        /// dialog is cancelled, the edit form still opens without Ids. An invalid Id ends the
        /// command without opening it.
        /// </summary>
        private void btnContextMenuBatchUpdate_Click(object sender, EventArgs e)
        {
            try
            {
                DialogEditItemForm frm = new DialogEditItemForm();
                frm.List = (SPList)this.tvItems.SelectedNode.Tag;
                frm.IsBatchUpdate = true;
                if (MessageBox.Show("Use item Ids to batch update (comma / new line delimited list), otherwise execute CAML query?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    DialogInputForm idsForm = new DialogInputForm();
                    // HelperContainerItemsSearch supplies a single Ids text property for the grid,
                    // which is read back below as one string.
                    idsForm.SelectedObject = new HelperContainerItemsSearch(null);
                    if (idsForm.ShowDialog(this) == DialogResult.OK)
                    {
                        string ids = ((HelperContainerItemsSearch)idsForm.SelectedObject).Ids;
                        string[] idSplits;
                        // With a comma the list splits on commas and new lines alike, so mixed input
                        // such as "1,2\n3" gives three entries. A single Id needs no delimiter.
                        if (ids.IndexOf(",") > -1) idSplits = ids.Split(new char[] { ',', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        else if (ids.IndexOf("\n") > -1) idSplits = ids.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        else
                        {
                            idSplits = new string[] { ids };
                        }
                        // An entry that is not an item Id is reported and nothing is updated. The
                        // array length always equals the number of non-empty split parts.
                        int[] idArray = new int[idSplits.Length];
                        for (int i = 0; i < idSplits.Length; i++)
                        {
                            // Example: "4, 7\r\n9" contains a comma, so it splits into "4", " 7"
                            // and "9"; Trim lets " 7" parse, giving {4, 7, 9}. An entry "x" shows
                            // "Invalid item Id: x" and the method returns.
                            if (!string.IsNullOrEmpty(idSplits[i]) && !int.TryParse(idSplits[i].Trim(), out idArray[i]))
                            {
                                MessageBox.Show("Invalid item Id: " + idSplits[i]);
                                idsForm.Close();
                                return;
                            }
                        }

                        idsForm.Hide();
                        // The edit form gets the parsed Ids only after every entry has passed the
                        // check above.
                        frm.Ids = idArray;
                    }
                    idsForm.Close();
                }
                frm.ShowDialog(this);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        #endregion


        #region Copy, Move
        /// <summary>
        /// Opens the move-items dialog as a copy task for either a list or a folder, depending on
        /// the selected node's tag. This control's menu enables the entry only for list and folder
        /// nodes. Errors are shown as messages.
        /// </summary>
        private void btnContextMenuBatchCopy_Click(object sender, EventArgs e)
        {
            DialogMoveItemsForm frm = new DialogMoveItemsForm();
            try
            {
                if (this.tvItems.SelectedNode.Tag is SPList)
                    frm.List = (SPList)this.tvItems.SelectedNode.Tag;
                else if (this.tvItems.SelectedNode.Tag is SPFolder)
                {
                    frm.Folder = (SPFolder)this.tvItems.SelectedNode.Tag;
                }
                // Both flags are set before the dialog is shown, so they are in place when it
                // opens.
                frm.IsBatchUpdate = true;
                frm.IsCopyTask = true;
                frm.ShowDialog(this);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }
        #endregion
    }
}
