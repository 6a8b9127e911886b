/*
 * A dialog that lists every list of the assigned web by title for a single pick; Web must be set
 * before the form loads. After OK the caller reads the choice as a title or id.
 */
using System;
using System.Windows.Forms;
using Microsoft.SharePoint;

namespace MOSSControls
{
    /// <summary>
    /// Picks the list of Web that an imported lookup column points at.
    /// </summary>
    public class DialogSelectLookupListForm : Form
    {
        private System.Windows.Forms.ListBox lstLists;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private SPWeb _web;

        public SPWeb Web
        {
            set { _web = value; }
        }

        public string FieldName
        {
            // Appends the value to the window caption exactly as given.
            set { this.Text = "Select lookup list" + value; }
        }

        public string SelectedList
        {
            get { return this.lstLists.SelectedItem == null ? null : ((SPList)this.lstLists.SelectedItem).Title; }
        }

        public Guid SelectedListId
        {
            // Guid.Empty means nothing was selected.
            get { return this.lstLists.SelectedItem == null ? Guid.Empty : ((SPList)this.lstLists.SelectedItem).ID; }
        }

        public DialogSelectLookupListForm()
        {
            InitializeComponent();
        }

        private void DialogSelectLookupListForm_Load(object sender, EventArgs e)
        {
            foreach (SPList list in _web.Lists)
                this.lstLists.Items.Add(list);
        }

        private void InitializeComponent()
        {
            this.lstLists = new System.Windows.Forms.ListBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lstLists
            // 
            this.lstLists.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lstLists.DisplayMember = "Title";
            this.lstLists.Location = new System.Drawing.Point(0, 0);
            this.lstLists.Name = "lstLists";
            this.lstLists.Size = new System.Drawing.Size(384, 225);
            this.lstLists.TabIndex = 0;
            // 
            // btnOK
            // 
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(110, 236);
            this.btnOK.Name = "btnOK";
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(200, 236);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            // 
            // DialogSelectLookupListForm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(384, 265);
            this.Controls.Add(this.lstLists);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Name = "DialogSelectLookupListForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Select lookup list";
            this.Load += new System.EventHandler(this.DialogSelectLookupListForm_Load);
            this.ResumeLayout(false);
        }
    }
}
