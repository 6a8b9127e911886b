/*
 * A dialog that moves or copies the contents of one folder into another folder of the same web. At
 * Load it fills whichever of List or Folder the caller left unset from the other, then lists the
 * folder's files (for a document library) or its list items (otherwise). It also gathers every
 * folder of the web's visible lists of the same base type as targets. Two pairs of collections run
 * in parallel by index: _sources with the checklist, and _targets with the target combo. OK
 * handles each checked entry separately, collects errors instead of stopping, reports a summary
 * and closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Microsoft.SharePoint;

namespace MOSSControls
{
    /// <summary>
    /// Moves (or with IsCopyTask copies) the files of a library folder, or the items of a list
    /// folder, to a folder of the same web that the user picks. Source is List (its root folder)
    /// or Folder. IsBatchUpdate checks all items at start.
    /// </summary>
    public class DialogMoveItemsForm : Form
    {
        private System.Windows.Forms.CheckedListBox clbItems;
        private System.Windows.Forms.ComboBox cboTarget;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        /// <summary>
        /// At least one of _list and _folder must be set before Load; the other is derived from it.
        /// </summary>
        private SPList _list;
        private SPFolder _folder;
        private bool _isBatchUpdate;
        private bool _isCopyTask;
        /// <summary>
        /// Holds SPFile or SPListItem objects, at the same index as their text in clbItems.
        /// </summary>
        private List<object> _sources = new List<object>();
        /// <summary>
        /// Index i here matches entry i of cboTarget.
        /// </summary>
        private List<SPFolder> _targets = new List<SPFolder>();

        public SPList List
        {
            set { _list = value; }
        }

        public SPFolder Folder
        {
            set { _folder = value; }
        }

        public bool IsBatchUpdate
        {
            set { _isBatchUpdate = value; }
        }

        public bool IsCopyTask
        {
            set { _isCopyTask = value; }
        }

        public DialogMoveItemsForm()
        {
            InitializeComponent();
        }

        private void DialogMoveItemsForm_Load(object sender, EventArgs e)
        {
            // Finds the folder's list by id through its parent web.
            if (_list == null)
                _list = _folder.ParentWeb.Lists[_folder.ParentListId];
            if (_folder == null)
                _folder = _list.RootFolder;
            this.Text = (_isCopyTask ? "Copy items - " : "Move items - ") + _folder.ServerRelativeUrl;
            this.btnOK.Text = _isCopyTask ? "Copy" : "Move";
            if (_list.BaseType == SPBaseType.DocumentLibrary)
            {
                foreach (SPFile file in _folder.Files)
                {
                    _sources.Add(file);
                    this.clbItems.Items.Add(file.Name, _isBatchUpdate);
                }
            }
            else
            {
                // Setting Folder limits the query to items in that folder.
                SPQuery query = new SPQuery();
                query.Folder = _folder;
                foreach (SPListItem item in _list.GetItems(query))
                {
                    _sources.Add(item);
                    // Shown as "Title [ID]", e.g. "Report [7]", so items with the same title can
                    // be told apart.
                    this.clbItems.Items.Add(string.Format("{0} [{1}]", item.Title, item.ID), _isBatchUpdate);
                }
            }
            foreach (SPList list in _list.ParentWeb.Lists)
            {
                // Targets come only from lists of the same base type, so files always go to
                // libraries and items to lists.
                if (list.BaseType == _list.BaseType && !list.Hidden)
                    AddTargets(list.RootFolder);
            }
            if (this.cboTarget.Items.Count > 0)
                this.cboTarget.SelectedIndex = 0;
        }

        private void AddTargets(SPFolder folder)
        {
            // Leaves out the source folder by comparing URLs, but still descends into its
            // subfolders.
            if (folder.ServerRelativeUrl != _folder.ServerRelativeUrl)
            {
                _targets.Add(folder);
                this.cboTarget.Items.Add(folder.ServerRelativeUrl);
            }
            foreach (SPFolder subFolder in folder.SubFolders)
                AddTargets(subFolder);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (this.cboTarget.SelectedIndex < 0)
                return;
            // Works because _targets and cboTarget items were added in the same order.
            SPFolder target = _targets[this.cboTarget.SelectedIndex];
            SPList targetList = _list.ParentWeb.Lists[target.ParentListId];
            StringBuilder errors = new StringBuilder();
            int done = 0;
            // A failure on one entry is recorded and the loop moves on to the rest.
            foreach (int index in this.clbItems.CheckedIndices)
            {
                try
                {
                    SPFile file = _sources[index] as SPFile;
                    if (file != null)
                    {
                        if (_isCopyTask)
                            file.CopyTo(target.Url + "/" + file.Name);
                        else
                            file.MoveTo(target.Url + "/" + file.Name);
                    }
                    else
                    {
                        // List items are recreated in the target folder with their editable values.
                        SPListItem item = (SPListItem)_sources[index];
                        // Creates the new item inside the target folder by passing its
                        // server-relative URL.
                        SPListItem newItem = targetList.AddItem(target.ServerRelativeUrl, SPFileSystemObjectType.File);
                        foreach (SPField field in item.Fields)
                        {
                            // Copies only visible, writable fields that the target list also has;
                            // other values are lost.
                            if (!field.Hidden && !field.ReadOnlyField && newItem.Fields.ContainsField(field.InternalName))
                                newItem[field.InternalName] = item[field.InternalName];
                        }
                        newItem.Update();
                        // The source is deleted only after Update succeeds, so a failed save
                        // leaves the original in place.
                        if (!_isCopyTask)
                            item.Delete();
                    }
                    done++;
                }
                catch (Exception ex)
                {
                    // Uses the entry's display text, e.g. "Report [7]: <message>".
                    errors.AppendFormat("{0}: {1}\n", this.clbItems.Items[index], ex.Message);
                }
            }
            // For example, 3 checked with 1 failure shows "Items moved [2 of 3]" followed by the
            // error lines.
            MessageBox.Show(string.Format("Items {0} [{1} of {2}]\n{3}", _isCopyTask ? "copied" : "moved", done, this.clbItems.CheckedIndices.Count, errors));
            // Closes with OK even when some or all entries failed.
            this.DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.clbItems = new System.Windows.Forms.CheckedListBox();
            this.cboTarget = new System.Windows.Forms.ComboBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // clbItems
            // 
            this.clbItems.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.clbItems.CheckOnClick = true;
            this.clbItems.Location = new System.Drawing.Point(0, 0);
            this.clbItems.Name = "clbItems";
            this.clbItems.Size = new System.Drawing.Size(384, 210);
            this.clbItems.TabIndex = 0;
            // 
            // cboTarget
            // 
            this.cboTarget.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.cboTarget.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboTarget.Location = new System.Drawing.Point(4, 214);
            this.cboTarget.Name = "cboTarget";
            this.cboTarget.Size = new System.Drawing.Size(376, 21);
            this.cboTarget.TabIndex = 1;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnOK.Location = new System.Drawing.Point(110, 240);
            this.btnOK.Name = "btnOK";
            this.btnOK.TabIndex = 2;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(200, 240);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            // 
            // DialogMoveItemsForm
            // 
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(384, 269);
            this.Controls.Add(this.clbItems);
            this.Controls.Add(this.cboTarget);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Name = "DialogMoveItemsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Load += new System.EventHandler(this.DialogMoveItemsForm_Load);
            this.ResumeLayout(false);
        }
    }
}
