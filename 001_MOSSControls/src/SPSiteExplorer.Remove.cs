/*
 * Deletion and copy operations for SharePoint objects shown in the explorer's tree, plus the
 * handlers that rebuild that tree. Every remover creates a new ExecutionData for its out parameter
 * and stamps StartTime and EndTime around the SharePoint delete work. The bool-returning removers
 * report success through their result. Single-object overloads take the object directly, while the
 * overloads without one walk the child nodes of tvItems.SelectedNode and cast each node's Tag to
 * the SharePoint type. Most methods catch failures, show them in a message box and reset the
 * cursor in finally; RemoveList, RemoveWeb and RemoveSite let exceptions reach the caller. The
 * list-item batch remover and the copier return an XML report of per-item outcomes built on the
 * document from CreateXMLDoc.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Security.Principal;
using System.Xml;
using System.Xml.Xsl;
using System.DirectoryServices;

using System.Resources;
using System.Runtime.CompilerServices;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Taxonomy;

namespace MOSSControls
{
    public partial class SPSiteExplorer : System.Windows.Forms.UserControl
    {
        #region Remove

        /// <summary>
        /// Delete the selected Field
        /// </summary>
        protected bool RemoveColumn(SPField field, out ExecutionData executionData)
        {
            // ok stays false unless Delete returns without throwing; on failure the exception is
            // shown in a message box and not rethrown, so callers see only a false result and an
            // ExecutionData whose EndTime was never assigned.
            bool ok = false;
            executionData = new ExecutionData();

            try
            {
                // remove the Field
                executionData.StartTime = System.DateTime.Now;
                field.Delete();
                executionData.EndTime = System.DateTime.Now;
                ok = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Delete field {0} failed.\nError:\n{1}", field.Title, ex.ToString()));
            }
            finally
            {
                // Restores the default cursor whether or not the delete succeeded; this overload
                // never sets the wait cursor itself, so it resets whatever the caller set.
                Cursor.Current = Cursors.Default;
            }

            return ok;
        }

        /// <summary>
        /// Deletes the SPField held in the Tag of each child node of tvItems.SelectedNode, timing
        /// the whole loop in one ExecutionData. Each failure gets its own message box and the loop
        /// goes on, so the result is true if at least one field was deleted: with three children
        /// where two throw, it returns true.
        /// </summary>
        protected bool RemoveColumn(string groupName, out ExecutionData executionData)
        {
            bool ok = false;
            executionData = new ExecutionData();
            executionData.StartTime = System.DateTime.Now;

            // SelectedNode must not be null, since nothing here catches that; with no child nodes
            // the loop does nothing and false is returned with both timestamps set.
            foreach (TreeNode node in tvItems.SelectedNode.Nodes)
            {
                try
                {
                    // remove the Field
                    ((SPField)node.Tag).Delete();
                    ok = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("Delete field {0} failed.\nError:\n{1}", ((SPField)node.Tag).Title, ex.ToString()));
                }
                finally
                {
                    // Runs once per child node, not once after the loop.
                    Cursor.Current = Cursors.Default;
                }
            }

            // Because MessageBox.Show blocks until dismissed, this interval also includes the time
            // any failure message stayed open.
            executionData.EndTime = System.DateTime.Now;

            return ok;
        }

        /// <summary>
        /// Delete the selected ContentType
        /// </summary>
        protected bool RemoveContentType(SPContentType ct, out ExecutionData executionData)
        {
            bool ok = false;
            executionData = new ExecutionData();

            try
            {
                // Re-fetches the content type by Id from its ParentWeb's ContentTypes collection
                // and deletes that instance; if the lookup yields null, nothing is deleted, no
                // message is shown, neither timestamp is set and false is returned.
                SPContentType parentCT = ct.ParentWeb.ContentTypes[ct.Id];
                if (parentCT != null)
                {
                    // remove the ContentType
                    executionData.StartTime = System.DateTime.Now;
                    parentCT.Delete();
                    executionData.EndTime = System.DateTime.Now;
                    ok = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Delete CT {0} failed.\nError:\n{1}", ct.Name, ex.ToString()));
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }

            return ok;
        }

        /// <summary>
        /// Delete selected content types
        /// </summary>
        protected bool RemoveContentType(string groupName, out ExecutionData executionData)
        {
            // Same per-node pattern as the group RemoveColumn: each child of tvItems.SelectedNode
            // carries an SPContentType in Tag, which is resolved through its ParentWeb and
            // deleted, and true means at least one deletion went through.
            bool ok = false;
            executionData = new ExecutionData();
            executionData.StartTime = System.DateTime.Now;

            foreach (TreeNode node in tvItems.SelectedNode.Nodes)
            {
                try
                {
                    SPContentType parentCT = ((SPContentType)node.Tag).ParentWeb.ContentTypes[((SPContentType)node.Tag).Id];
                    if (parentCT != null)
                    {
                        // remove the ContentType
                        parentCT.Delete();
                        ok = true;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("Delete CT {0} failed.\nError:\n{1}", ((SPContentType)node.Tag).Name, ex.ToString()));
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }

            executionData.EndTime = System.DateTime.Now;

            return ok;
        }

        /// <summary>
        /// Delete the selected List
        /// </summary>
        protected bool RemoveList(SPList list, out ExecutionData executionData)
        {
            // No try/catch here, unlike the field and content type removers: an exception from
            // list.Delete() reaches the caller, and a normal return always yields true.
            executionData = new ExecutionData();
            executionData.StartTime = System.DateTime.Now;
            list.Delete();
            executionData.EndTime = System.DateTime.Now;

            return true;
        }

        /// <summary>
        /// Delete the selected Web
        /// </summary>
        protected bool RemoveWeb(SPWeb web, bool cascadeDelete, out ExecutionData executionData)
        {
            // Exceptions at any depth are not caught, so a failure partway through a cascade
            // leaves the earlier children deleted and propagates to the caller.
            executionData = new ExecutionData();
            executionData.StartTime = System.DateTime.Now;

            // With cascadeDelete, subwebs are removed depth-first before their parent, so each
            // child subtree has already been deleted when web.Delete() runs; without it,
            // web.Delete() is called directly whatever the number of subwebs.
            if (web.Webs.Count > 0 && cascadeDelete)
            {
                foreach (SPWeb w in web.Webs)
                {
                    // Each child reports into its own executionData, so the caller receives the
                    // top web's StartTime and an EndTime set after web.Delete(); the children's
                    // deletion time is included in that interval.
                    ExecutionData childExecutionData;
                    RemoveWeb(w, cascadeDelete, out childExecutionData);
                    // Each child SPWeb obtained from the enumeration is disposed after its subtree
                    // is removed; the web passed in is not disposed here.
                    w.Dispose();
                }
            }

            // remove the web
            web.Delete();
            executionData.EndTime = System.DateTime.Now;

            return true;
        }

        /// <summary>
        /// Delete the selected Site
        /// </summary>
        protected bool RemoveSite(SPSite site, out ExecutionData executionData)
        {
            // remove the site
            executionData = new ExecutionData();
            // As with RemoveList, an exception from site.Delete() propagates; true is returned
            // only when it completes.
            executionData.StartTime = System.DateTime.Now;
            site.Delete();
            executionData.EndTime = System.DateTime.Now;

            return true;
        }

        /// <summary>
        /// Delete the ListItems below the selected node
        /// </summary>
        protected bool RemoveListItem(out ExecutionData executionData)
        {            
            // Works on the SPListItem objects in the Tag of each child of tvItems.SelectedNode,
            // unlike the overload below that receives one item directly; true means at least one
            // deletion succeeded.
            bool ok = false;
            // The finally block resets this cursor at the end of the first iteration, so the wait
            // cursor is shown only while the first child is processed.
            Cursor.Current = Cursors.WaitCursor;
            executionData = new ExecutionData();
            executionData.StartTime = System.DateTime.Now;

            foreach (TreeNode node in tvItems.SelectedNode.Nodes)
            {
                try
                {
                    // remove the ListItem
                    ((SPListItem)node.Tag).Delete();
                    ok = true;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("Delete item {0} failed.\nError:\n{1}", ((SPListItem)node.Tag).Title, ex.ToString()));
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }

            executionData.EndTime = System.DateTime.Now;

            return ok;
        }

        /// <summary>
        /// Delete the selected ListItem
        /// </summary>
        protected bool RemoveListItem(SPListItem item, out ExecutionData executionData)
        {
            bool ok = false;
            // Sets and resets the cursor within the call, whereas the single-item RemoveColumn and
            // RemoveContentType only reset it.
            Cursor.Current = Cursors.WaitCursor;
            executionData = new ExecutionData();
            try
            {
                // remove the ListItem
                executionData.StartTime = System.DateTime.Now;
                item.Delete();
                executionData.EndTime = System.DateTime.Now;
                ok = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Delete item {0} failed.\nError:\n{1}", item.Title, ex.ToString()));
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
            return ok;
        }

        /// <summary>
        /// Delete the selected ListItemVersion
        /// </summary>
        protected bool RemoveListItemVersion(SPListItemVersion itemVersion, out ExecutionData executionData)
        {
            // Deletes one version of a list item; the version label, not an item title, identifies
            // it in the failure message.
            bool ok = false;
            Cursor.Current = Cursors.WaitCursor;
            executionData = new ExecutionData();
            try
            {
                // remove the ListItemVersion
                executionData.StartTime = System.DateTime.Now;
                itemVersion.Delete();
                executionData.EndTime = System.DateTime.Now;
                ok = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Delete item {0} failed.\nError:\n{1}", itemVersion.VersionLabel, ex.ToString()));
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
            return ok;
        }

        /// <summary>
        /// Delete the selected File
        /// </summary>
        protected bool RemoveFile(SPFile file, out ExecutionData executionData)
        {
            // Same contract as the single-item RemoveListItem: false with an unassigned EndTime if
            // file.Delete() throws, and the message names the file.
            bool ok = false;
            Cursor.Current = Cursors.WaitCursor;
            executionData = new ExecutionData();
            try
            {
                // remove the File
                executionData.StartTime = System.DateTime.Now;
                file.Delete();
                executionData.EndTime = System.DateTime.Now;
                ok = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Delete file {0} failed.\nError:\n{1}", file.Name, ex.ToString()));
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }

            return ok;
        }

        /// <summary>
        /// Delete the selected Folder
        /// </summary>
        protected bool RemoveFolder(SPFolder folder, out ExecutionData executionData)
        {
            bool ok = false;
            Cursor.Current = Cursors.WaitCursor;
            // Same pattern again for folders: the wait cursor is set before the attempt, and a
            // failed folder.Delete() is reported by name and turned into a false result.
            executionData = new ExecutionData();
            
            try
            {
                // remove the Folder
                executionData.StartTime = System.DateTime.Now;
                folder.Delete();
                executionData.EndTime = System.DateTime.Now;
                ok = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Delete folder {0} failed.\nError:\n{1}", folder.Name, ex.ToString()));
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }

            return ok;
        }

        /// <summary>
        /// Delete the selected Alert
        /// </summary>
        protected bool RemoveAlert(SPWeb web, SPAlert alert, out ExecutionData executionData)
        {
            bool ok = false;
            Cursor.Current = Cursors.WaitCursor;
            executionData = new ExecutionData();

            try
            {
                // remove the Alert
                executionData.StartTime = System.DateTime.Now;
                // An alert bound to a user is deleted through that user's Alerts collection by ID;
                // when User is null the web's own Alerts collection is used, which is why the web
                // is passed in.
                if (alert.User != null)
                    alert.User.Alerts.Delete(alert.ID);
                else
                    web.Alerts.Delete(alert.ID);

                executionData.EndTime = System.DateTime.Now;

                ok = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Delete alert {0} failed.\nError:\n{1}", alert.Title, ex.ToString()));
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }

            return ok;
        }

        /// <summary>
        /// Returns the report document whether or not anything was deleted; failures are recorded
        /// per item rather than thrown, and only an error outside the per-item handling, such as a
        /// null ids array, reaches the message box below.
        /// </summary>
        protected XmlDocument RemoveListItemsBatch(SPList spList, int[] ids, bool enableBatchQuery, out ExecutionData executionData)
        {
            int deleted = 0;
            XmlDocument xml = CreateXMLDoc();
            Cursor.Current = Cursors.WaitCursor;
            executionData = new ExecutionData();
            XmlElement element;
            XmlElement deleteNode;
            XmlAttribute deleteAttribute;

            try
            {
                // Item-by-item path: appends one Items element with Length = ids.Length and, after
                // the loop, Deleted = the count of successful deletions, holding one Item per id
                // with an Id and a Deleted status of OK, NOT FOUND or ERROR. For ids {5, 9, 12}
                // where 9 does not exist and deleting 12 throws, the report shows Length 3,
                // Deleted 1 and statuses OK, NOT FOUND, ERROR.
                if (!enableBatchQuery)
                {
                    element = xml.DocumentElement;
                    deleteNode = xml.CreateElement("Items");
                    deleteAttribute = xml.CreateAttribute("Length");
                    deleteAttribute.Value = ids.Length.ToString();
                    deleteNode.Attributes.Append(deleteAttribute);
                    
                    executionData.StartTime = System.DateTime.Now;

                    foreach (int id in ids)
                    {
                        var createNode = xml.CreateElement("Item");

                        deleteAttribute = xml.CreateAttribute("Id");
                        deleteAttribute.Value = id.ToString();
                        createNode.Attributes.Append(deleteAttribute);

                        try
                        {                            
                            SPListItem item = null;

                            // A failed lookup counts as a missing item: item stays null, so the
                            // delete below is skipped and the status is NOT FOUND rather than
                            // ERROR.
                            try
                            {
                                item = spList.GetItemById(id);
                            }
                            catch (Exception)
                            {
                                deleteAttribute = xml.CreateAttribute("Deleted");
                                deleteAttribute.Value = "NOT FOUND";
                                createNode.Attributes.Append(deleteAttribute);
                            }

                            // remove the ListItem
                            if (item != null)
                            {
                                item.Delete();
                                // Incremented only after Delete returns, so an item whose deletion
                                // throws adds nothing to the total and gets ERROR from the outer
                                // catch.
                                deleted++;

                                deleteAttribute = xml.CreateAttribute("Deleted");
                                deleteAttribute.Value = "OK";
                                createNode.Attributes.Append(deleteAttribute);
                            }
                        }
                        catch (Exception)
                        {
                            deleteAttribute = xml.CreateAttribute("Deleted");
                            deleteAttribute.Value = "ERROR";
                            createNode.Attributes.Append(deleteAttribute);
                        }
                        deleteNode.AppendChild(createNode);
                    }

                    executionData.EndTime = System.DateTime.Now;
                    deleteAttribute = xml.CreateAttribute("Deleted");
                    deleteAttribute.Value = deleted.ToString();
                    deleteNode.Attributes.Append(deleteAttribute);
                    // The Items element is attached to the root only after the loop ends; if
                    // something outside the per-item handling throws first, the returned document
                    // lacks it.
                    element.AppendChild(deleteNode);

                }
                else
                {
                    // Batch path: DeleteItemsBatch does the work, no Items element is added to the
                    // report, and neither timestamp in executionData is assigned here.
                    DeleteItemsBatch(spList, ids);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Delete items failed.\nError:\n{0}", ex.ToString()));
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
            return xml;
        }

        /// <summary>
        /// Mirrors RemoveListItemsBatch but calls CopyTo on each found item and records Copied
        /// instead of Deleted on the Items element and each Item; the batch option is refused with
        /// a message and yields a report without an Items element.
        /// </summary>
        protected XmlDocument CopyListItems(SPList spList, int[] ids, bool enableBatchQuery, out ExecutionData executionData)
        {
            int copied = 0;
            XmlDocument xml = CreateXMLDoc();
            Cursor.Current = Cursors.WaitCursor;
            executionData = new ExecutionData();
            XmlElement element;
            XmlElement copyNode;
            XmlAttribute copyAttribute;

            try
            {
                if (!enableBatchQuery)
                {
                    element = xml.DocumentElement;
                    copyNode = xml.CreateElement("Items");
                    copyAttribute = xml.CreateAttribute("Length");
                    copyAttribute.Value = ids.Length.ToString();
                    copyNode.Attributes.Append(copyAttribute);

                    executionData.StartTime = System.DateTime.Now;

                    foreach (int id in ids)
                    {
                        var createNode = xml.CreateElement("Item");

                        copyAttribute = xml.CreateAttribute("Id");
                        copyAttribute.Value = id.ToString();
                        createNode.Attributes.Append(copyAttribute);

                        try
                        {
                            SPListItem item = null;

                            try
                            {
                                item = spList.GetItemById(id);
                            }
                            catch (Exception)
                            {
                                copyAttribute = xml.CreateAttribute("Copied");
                                copyAttribute.Value = "NOT FOUND";
                                createNode.Attributes.Append(copyAttribute);
                            }

                            // copy the ListItem
                            if (item != null)
                            {
                                // copied is incremented only after CopyTo returns; a throw here
                                // lands in the outer catch and marks the item ERROR.
                                item.CopyTo("");
                                copied++;

                                copyAttribute = xml.CreateAttribute("Copied");
                                copyAttribute.Value = "OK";
                                createNode.Attributes.Append(copyAttribute);
                            }
                        }
                        catch (Exception)
                        {
                            copyAttribute = xml.CreateAttribute("Copied");
                            copyAttribute.Value = "ERROR";
                            createNode.Attributes.Append(copyAttribute);
                        }
                        copyNode.AppendChild(createNode);
                    }

                    executionData.EndTime = System.DateTime.Now;
                    copyAttribute = xml.CreateAttribute("Copied");
                    copyAttribute.Value = copied.ToString();
                    copyNode.Attributes.Append(copyAttribute);
                    element.AppendChild(copyNode);

                }
                else
                {
                    MessageBox.Show("Batch copy is not supported.");
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Copy items failed.\nError:\n{0}", ex.ToString()));
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
            return xml;
        }
        #endregion

        /// <summary>
        /// Disables the button while RefreshTree runs so it cannot be used again until the rebuild
        /// returns, and re-enables it in finally even when the rebuild throws, which is shown in a
        /// message box.
        /// </summary>
        private void btnRefresh_Click(object sender, System.EventArgs e)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                btnRefresh.Enabled = false;
                RefreshTree();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                btnRefresh.Enabled = true;
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Pressing Enter in the URL box runs the same refresh as the button; passing null sender
        /// and args works because btnRefresh_Click reads neither.
        /// </summary>
        private void txtURL_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                btnRefresh_Click(null,null);
            }
        }
    }
}
