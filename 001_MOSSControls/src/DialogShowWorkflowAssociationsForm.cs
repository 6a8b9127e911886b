/*
 * Shows a read-only table of workflow associations. A caller assigns a collection to
 * WorkflowAssociations, which fills one list row per association with its task and history list
 * titles. The Close button is both the accept and cancel button, so Enter, Escape or a click all
 * end the dialog with OK.
 */
using System;
using System.Windows.Forms;
using Microsoft.SharePoint.Workflow;

namespace MOSSControls
{
    /// <summary>
    /// Lists the workflow associations of a content type with their task and history lists.
    /// </summary>
    public class DialogShowWorkflowAssociationsForm : Form
    {
        private ListView lvAssociations;
        private ColumnHeader colName;
        private ColumnHeader colTaskList;
        private ColumnHeader colHistoryList;
        private Button btnClose;

        public DialogShowWorkflowAssociationsForm()
        {
            InitializeComponent();
        }

        public SPWorkflowAssociationCollection WorkflowAssociations
        {
            set
            {
                // Clearing first means a later assignment replaces the rows rather than appending
                // to them.
                lvAssociations.Items.Clear();
                foreach (SPWorkflowAssociation wa in value)
                {
                    ListViewItem item = lvAssociations.Items.Add(wa.Name);
                    item.SubItems.Add(wa.TaskListTitle);
                    item.SubItems.Add(wa.HistoryListTitle);
                }
            }
        }

        private void InitializeComponent()
        {
            this.lvAssociations = new System.Windows.Forms.ListView();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colTaskList = new System.Windows.Forms.ColumnHeader();
            this.colHistoryList = new System.Windows.Forms.ColumnHeader();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lvAssociations
            // 
            this.lvAssociations.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvAssociations.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.colName, this.colTaskList, this.colHistoryList });
            this.lvAssociations.FullRowSelect = true;
            this.lvAssociations.Location = new System.Drawing.Point(1, 2);
            this.lvAssociations.Name = "lvAssociations";
            this.lvAssociations.Size = new System.Drawing.Size(487, 286);
            this.lvAssociations.TabIndex = 0;
            this.lvAssociations.View = System.Windows.Forms.View.Details;
            this.colName.Text = "Name";
            this.colName.Width = 180;
            this.colTaskList.Text = "Task list";
            this.colTaskList.Width = 150;
            this.colHistoryList.Text = "History list";
            this.colHistoryList.Width = 150;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnClose.Location = new System.Drawing.Point(206, 294);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "Close";
            // 
            // DialogShowWorkflowAssociationsForm
            // 
            this.AcceptButton = this.btnClose;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(488, 321);
            this.Controls.Add(this.lvAssociations);
            this.Controls.Add(this.btnClose);
            this.Name = "DialogShowWorkflowAssociationsForm";
            this.Text = "Workflow Associations";
            this.ResumeLayout(false);
        }
    }
}
