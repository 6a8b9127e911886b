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
        private ListBox lstLists;
        private Button btnOK;
        private Button btnCancel;
        private SPWeb _web;

        public SPWeb Web
        {
            set { _web = value; }
        }

        public string FieldName
        {
            set { this.Text = "Select lookup list" + value; }
        }

        public string SelectedList
        {
            get { return this.lstLists.SelectedItem == null ? null : ((SPList)this.lstLists.SelectedItem).Title; }
        }

        public Guid SelectedListId
        {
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
            this.lstLists = new ListBox();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.lstLists.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.lstLists.DisplayMember = "Title";
            this.lstLists.Location = new System.Drawing.Point(0, 0);
            this.lstLists.Name = "lstLists";
            this.lstLists.Size = new System.Drawing.Size(384, 225);
            this.btnOK.Anchor = AnchorStyles.Bottom;
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(110, 236);
            this.btnOK.Name = "btnOK";
            this.btnOK.Text = "OK";
            this.btnCancel.Anchor = AnchorStyles.Bottom;
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(200, 236);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(384, 265);
            this.Controls.Add(this.lstLists);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Name = "DialogSelectLookupListForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Select lookup list";
            this.Load += new EventHandler(this.DialogSelectLookupListForm_Load);
            this.ResumeLayout(false);
        }
    }
}
