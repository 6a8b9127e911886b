/*
 * A modal dialog whose property grid edits the assigned object itself; OK and Cancel only set
 * DialogResult, so edits the grid already made are not undone on Cancel.
 */
using System;
using System.Windows.Forms;

namespace MOSSControls
{
    /// <summary>
    /// Modal input dialog: a PropertyGrid that edits SelectedObject in place, with OK and Cancel.
    /// </summary>
    public class DialogInputForm : Form
    {
        private System.Windows.Forms.PropertyGrid pgInput;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        /// <summary>
        /// Reads and writes the grid directly, so the caller gets back the same object it passed
        /// in.
        /// </summary>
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
            this.pgInput = new System.Windows.Forms.PropertyGrid();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // pgInput
            // 
            this.pgInput.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.pgInput.Location = new System.Drawing.Point(0, 0);
            this.pgInput.Name = "pgInput";
            this.pgInput.Size = new System.Drawing.Size(384, 230);
            this.pgInput.TabIndex = 0;
            this.pgInput.ToolbarVisible = false;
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
            // DialogInputForm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(384, 265);
            this.Controls.Add(this.pgInput);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Name = "DialogInputForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Input";
            this.ResumeLayout(false);
        }
    }
}
