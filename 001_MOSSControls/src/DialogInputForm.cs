using System;
using System.Windows.Forms;

namespace MOSSControls
{
    /// <summary>
    /// Modal input dialog: a PropertyGrid that edits SelectedObject in place, with OK and Cancel.
    /// </summary>
    public class DialogInputForm : Form
    {
        private PropertyGrid pgInput;
        private Button btnOK;
        private Button btnCancel;

        public object SelectedObject
        {
            get { return this.pgInput.SelectedObject; }
            set { this.pgInput.SelectedObject = value; }
        }

        public DialogInputForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.pgInput = new PropertyGrid();
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.SuspendLayout();
            this.pgInput.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.pgInput.Location = new System.Drawing.Point(0, 0);
            this.pgInput.Name = "pgInput";
            this.pgInput.Size = new System.Drawing.Size(384, 230);
            this.pgInput.ToolbarVisible = false;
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
            this.Controls.Add(this.pgInput);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Name = "DialogInputForm";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Input";
            this.ResumeLayout(false);
        }
    }
}
