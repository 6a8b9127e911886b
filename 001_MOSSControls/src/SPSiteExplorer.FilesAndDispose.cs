/*
 * Context-menu actions for the tree view, each reading the portal object stored in the selected
 * node's Tag. One reverts a customized file to its definition, one publishes a custom event to a
 * workflow instance, and one downloads a list, folder, file or a list item's attachments to a
 * local folder the user picks. Downloads pass through SaveFolderFiles, which recurses over
 * subfolders and calls SaveFile for each file, writing the bytes from OpenBinary to disk. Failures
 * are reported in a message box with the full exception text.
 */
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Taxonomy;
using System;
using System.Windows.Forms;

namespace MOSSControls {
    public partial class SPSiteExplorer : UserControl {
        /// <summary>
        /// Only a file whose CustomizedPageStatus is Customized is reverted; None and Uncustomized
        /// just report their status, and an exception from the revert is shown in a message box.
        /// </summary>
        private void btnContextMenuRevertToDefinition_Click(object sender, EventArgs e) {
            if (tvItems.SelectedNode != null && tvItems.SelectedNode.Tag != null) {
                if (tvItems.SelectedNode.Tag is SPFile) {
                    try {
                        SPFile objToExport = (tvItems.SelectedNode.Tag as SPFile);
                        // A file with no list item behind it is skipped without any message.
                        if (objToExport != null && objToExport.Item != null) {
                            if (objToExport.CustomizedPageStatus == SPCustomizedPageStatus.None) {
                                MessageBox.Show("File has CustomizedPageStatus = None");
                            } else if (objToExport.CustomizedPageStatus == SPCustomizedPageStatus.Uncustomized) {
                                MessageBox.Show("File has CustomizedPageStatus = Uncustomized");
                            } else if (objToExport.CustomizedPageStatus == SPCustomizedPageStatus.Customized) {
                                objToExport.RevertContentStream();
                                MessageBox.Show("File has been reverted to definition");
                            }
                        }
                    } catch (Exception ex) {
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// The dialog edits a WorkflowInstancePublishEvent seeded with two empty strings; only OK
        /// publishes, so Cancel does nothing.
        /// </summary>
        private void btnContextMenuWorklfowPublishEvent_Click(object sender, EventArgs e) {
            if (tvItems.SelectedNode != null && tvItems.SelectedNode.Tag != null) {
                if (tvItems.SelectedNode.Tag is WrapperClasses.WorkflowInstance) {
                    DialogInputForm dInput = new DialogInputForm();
                    dInput.SelectedObject = new WrapperClasses.WorkflowInstancePublishEvent("", "");
                    if (dInput.ShowDialog(this) == DialogResult.OK) {
                        WrapperClasses.WorkflowInstancePublishEvent eventToPublish = (WrapperClasses.WorkflowInstancePublishEvent) dInput.SelectedObject;
                        dInput.Hide();
                        WrapperClasses.WorkflowInstance wfInstance = (tvItems.SelectedNode.Tag as WrapperClasses.WorkflowInstance);
                        try {
                            // The event name and data come from what the user typed, and a failed
                            // publish is reported instead of thrown.
                            wfInstance.InstanceService.PublishCustomEvent(wfInstance.Instance, eventToPublish.EventName, eventToPublish.Data);
                        } catch (Exception ex) {
                            MessageBox.Show(ex.ToString());
                        }
                    }
                    // The dialog is disposed after either answer, since it is not in a using
                    // block.
                    dInput.Dispose();
                }
            }            
        }

        /// <summary>
        /// The Tag type picks the export: a list saves from its root folder, and a folder saves its
        /// whole subtree. Another Tag type saves nothing but still reaches the success message.
        /// </summary>
        private void btnContextMenuDownloadFile_Click(object sender, EventArgs e) {
            if (tvItems.SelectedNode != null && tvItems.SelectedNode.Tag != null) {
                FolderBrowserDialog dialog = new FolderBrowserDialog();
                dialog.ShowNewFolderButton = true;
                if (dialog.ShowDialog() == DialogResult.OK) {
                    string folderPath = dialog.SelectedPath;
                    try {
                        if (tvItems.SelectedNode.Tag is SPList) {
                            SPList objToExport = (tvItems.SelectedNode.Tag as SPList);
                            var saveFolder = SaveFolderFiles(objToExport.RootFolder, dialog.SelectedPath);
                        } else if (tvItems.SelectedNode.Tag is SPFolder) {
                            SPFolder objToExport = (tvItems.SelectedNode.Tag as SPFolder);
                            var saveFolder = SaveFolderFiles(objToExport, dialog.SelectedPath);
                        } else if (tvItems.SelectedNode.Tag is SPFile) {
                            SPFile objToExport = (tvItems.SelectedNode.Tag as SPFile);
                            var saveFolder = SaveFile(objToExport, dialog.SelectedPath);
                        } else if (tvItems.SelectedNode.Tag is SPListItem) {
                            // A list item's attachments are saved side by side in the chosen folder.
                            SPListItem objToExport = (tvItems.SelectedNode.Tag as SPListItem);
                            foreach (string fileName in objToExport.Attachments) {
                                // Each attachment's URL is the attachments UrlPrefix plus its file
                                // name, resolved through the list's parent web.
                                SaveFile(objToExport.ParentList.ParentWeb.GetFile(objToExport.Attachments.UrlPrefix + fileName), dialog.SelectedPath);
                            }
                        }

                        // Shown only when every save succeeded; a failed save goes to the box below.
                        MessageBox.Show("File(s) saved in: " + folderPath);
                        // Opens Windows Explorer on the chosen folder once the saves are done.
                        System.Diagnostics.Process.Start("explorer.exe", folderPath); //Open explorer window
                    } catch (Exception ex) {
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Example: file "report.docx" with folderPath "C:\out" is written to "C:\out\report.docx";
        /// an empty or whitespace folderPath falls back to the executable's directory.
        /// </summary>
        private string SaveFile(SPFile spFile, string folderPath) {
            if (string.IsNullOrWhiteSpace((folderPath)))
                folderPath = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            string path = System.IO.Path.Combine(folderPath, spFile.Name);
            // FileMode.Create overwrites an existing local file of the same name, so two
            // portal files with one name leave only the last written. A failed write or read
            // is thrown to the caller.
            using (System.IO.FileStream fileStream = new System.IO.FileStream(path, System.IO.FileMode.Create)) {
                // OpenBinary reads the whole file into memory before it is written in one call.
                byte[] binData = spFile.OpenBinary();
                fileStream.Write(binData, 0, binData.Length);
                fileStream.Close();
            }

            return path;
        }

        /// <summary>
        /// Recursively mirrors a portal folder into folderPath: subfolders first, each becoming a
        /// same-named local directory, then the folder's own files. The first failure stops the copy
        /// and is thrown to the caller. Returns folderPath, not the last saved file path.
        /// </summary>
        private string SaveFolderFiles(SPFolder spFolder, string folderPath) {
            string path = "";
            foreach (SPFolder folder in spFolder.SubFolders) {
                string folderPathSaveFolderFile = System.IO.Path.Combine(folderPath, folder.Name);
                // An existing directory is reused, so files already in it are overwritten by name.
                if (!System.IO.Directory.Exists(folderPathSaveFolderFile)) {
                    System.IO.Directory.CreateDirectory(folderPathSaveFolderFile);
                }
                // The recursion passes the new local subdirectory, so the local tree matches the
                // portal folder nesting.
                path = SaveFolderFiles(folder, folderPathSaveFolderFile);
            }
            foreach (SPFile file in spFolder.Files) {
                // Null entries in the file collection are skipped.
                if (file != null) {
                    path = SaveFile(file, folderPath);
                }
            }

            return folderPath;
        }

        /// <summary>
        /// Releases the designer components container only on explicit disposal, then lets the base
        /// control dispose itself.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
