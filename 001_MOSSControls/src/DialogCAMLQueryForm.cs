using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Microsoft.SharePoint;
using MOSSControls.WrapperClasses;

namespace MOSSControls
{
    /// <summary>
    /// Builds a CAML query (Where/OrderBy, view fields, recursive scope). With ExecuteQuery the form
    /// runs it itself over SPLists (SPQuery) or SPWebs (SPSiteDataQuery) and shows the rows;
    /// otherwise OK returns the query to the caller.
    /// </summary>
    public class DialogCAMLQueryForm : Form
    {
        public enum QueryTypeEnum { SPQuery, SPSiteDataQuery }

        private System.Windows.Forms.Label lblQuery;
        private System.Windows.Forms.TextBox txtQuery;
        private System.Windows.Forms.Label lblViewFields;
        private System.Windows.Forms.TextBox txtViewFields;
        private System.Windows.Forms.ListBox lstFields;
        private System.Windows.Forms.CheckBox chkRecursive;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.DataGridView grdResults;
        private System.Windows.Forms.Label lblStatus;
        private bool _executeQuery;
        private List<SPList> _spLists = new List<SPList>();
        private List<SPWeb> _spWebs = new List<SPWeb>();

        public bool ExecuteQuery
        {
            set { _executeQuery = value; }
        }

        public List<SPList> SPLists
        {
            get { return _spLists; }
        }

        public List<SPWeb> SPWebs
        {
            get { return _spWebs; }
        }

        public List<FieldWrapper> FieldsWrapperList
        {
            set { this.lstFields.DataSource = value; }
        }

        public QueryTypeEnum QueryType
        {
            set { this.Text = "CAML Query - " + value; }
        }

        public string Query
        {
            get { return this.txtQuery.Text; }
        }

        public bool IsRecursiveQuery
        {
            get { return this.chkRecursive.Checked; }
        }

        public string ViewFields
        {
            get { return this.txtViewFields.Text; }
        }

        public DialogCAMLQueryForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs the query on one list; a failed query is shown and gives null.
        /// </summary>
        public static SPListItemCollection ExecuteSimpleQuery(SPList list, string query, string viewFields, bool recursive, out ExecutionData executionData)
        {
            executionData = new ExecutionData();
            executionData.StartTime = DateTime.Now;
            SPListItemCollection items = null;
            try
            {
                SPQuery spQuery = new SPQuery();
                spQuery.Query = query;
                spQuery.ViewFields = viewFields;
                spQuery.ViewAttributes = recursive ? "Scope=\"Recursive\"" : "";
                items = list.GetItems(spQuery);
                // The query runs when the items are first read; read them here so a bad query fails here.
                int count = items.Count;
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Query failed on list {0}:\n{1}", list.Title, ex.Message));
                items = null;
            }
            executionData.EndTime = DateTime.Now;
            return items;
        }

        private void DialogCAMLQueryForm_Load(object sender, EventArgs e)
        {
            this.grdResults.Visible = _executeQuery;
            this.lblStatus.Visible = _executeQuery;
            this.btnOK.Text = _executeQuery ? "Execute" : "OK";
            this.btnOK.DialogResult = _executeQuery ? DialogResult.None : DialogResult.OK;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (!_executeQuery)
                return;
            DataTable table = new DataTable();
            DateTime start = DateTime.Now;
            foreach (SPWeb web in _spWebs)
            {
                SPSiteDataQuery query = new SPSiteDataQuery();
                query.Query = this.Query;
                query.ViewFields = this.ViewFields;
                query.Lists = "<Lists BaseType=\"0\" />";
                query.Webs = this.IsRecursiveQuery ? "<Webs Scope=\"Recursive\" />" : "";
                try
                {
                    table.Merge(web.GetSiteData(query));
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format("Query failed on web {0}:\n{1}", web.Url, ex.Message));
                }
            }
            if (_spLists.Count > 0)
            {
                table.Columns.Add("List");
                table.Columns.Add("ID", typeof(int));
                table.Columns.Add("Title");
                MatchCollection names = Regex.Matches(this.ViewFields, "Name=['\"]([^'\"]+)['\"]");
                foreach (Match name in names)
                    if (!table.Columns.Contains(name.Groups[1].Value))
                        table.Columns.Add(name.Groups[1].Value);
                foreach (SPList list in _spLists)
                {
                    ExecutionData executionData;
                    SPListItemCollection items = ExecuteSimpleQuery(list, this.Query, this.ViewFields, this.IsRecursiveQuery, out executionData);
                    if (items == null)
                        continue;
                    foreach (SPListItem item in items)
                    {
                        DataRow row = table.Rows.Add(list.Title, item.ID, item.Title);
                        foreach (Match name in names)
                            if (item.Fields.ContainsField(name.Groups[1].Value))
                                row[name.Groups[1].Value] = item[name.Groups[1].Value];
                    }
                }
            }
            this.grdResults.DataSource = table;
            this.lblStatus.Text = string.Format("Rows: {0}, Duration: {1}", table.Rows.Count, new ExecutionData(start, DateTime.Now).DurationString);
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void lstFields_DoubleClick(object sender, EventArgs e)
        {
            if (this.lstFields.SelectedItem != null)
                this.txtViewFields.AppendText(((FieldWrapper)this.lstFields.SelectedItem).ViewField);
        }

        private void InitializeComponent()
        {
            this.lblQuery = new System.Windows.Forms.Label();
            this.lblViewFields = new System.Windows.Forms.Label();
            this.txtQuery = new System.Windows.Forms.TextBox();
            this.txtViewFields = new System.Windows.Forms.TextBox();
            this.lstFields = new System.Windows.Forms.ListBox();
            this.chkRecursive = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.grdResults = new System.Windows.Forms.DataGridView();
            this.lblStatus = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.grdResults)).BeginInit();
            this.SuspendLayout();
            // 
            // lblQuery
            // 
            this.lblQuery.Location = new System.Drawing.Point(4, 4);
            this.lblQuery.Name = "lblQuery";
            this.lblQuery.Size = new System.Drawing.Size(400, 16);
            this.lblQuery.TabIndex = 0;
            this.lblQuery.Text = "Query (<Where>...</Where><OrderBy>...</OrderBy>):";
            // 
            // txtQuery
            // 
            this.txtQuery.Location = new System.Drawing.Point(4, 22);
            this.txtQuery.Multiline = true;
            this.txtQuery.Name = "txtQuery";
            this.txtQuery.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtQuery.Size = new System.Drawing.Size(420, 110);
            this.txtQuery.TabIndex = 1;
            // 
            // lblViewFields
            // 
            this.lblViewFields.Location = new System.Drawing.Point(4, 136);
            this.lblViewFields.Name = "lblViewFields";
            this.lblViewFields.Size = new System.Drawing.Size(400, 16);
            this.lblViewFields.TabIndex = 2;
            this.lblViewFields.Text = "View fields (<FieldRef Name='...'/>):";
            // 
            // txtViewFields
            // 
            this.txtViewFields.Location = new System.Drawing.Point(4, 154);
            this.txtViewFields.Multiline = true;
            this.txtViewFields.Name = "txtViewFields";
            this.txtViewFields.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtViewFields.Size = new System.Drawing.Size(420, 60);
            this.txtViewFields.TabIndex = 3;
            // 
            // lstFields
            // 
            this.lstFields.Location = new System.Drawing.Point(430, 22);
            this.lstFields.Name = "lstFields";
            this.lstFields.Size = new System.Drawing.Size(190, 192);
            this.lstFields.TabIndex = 4;
            this.lstFields.DoubleClick += new System.EventHandler(this.lstFields_DoubleClick);
            // 
            // chkRecursive
            // 
            this.chkRecursive.Location = new System.Drawing.Point(4, 220);
            this.chkRecursive.Name = "chkRecursive";
            this.chkRecursive.Size = new System.Drawing.Size(200, 20);
            this.chkRecursive.TabIndex = 5;
            this.chkRecursive.Text = "Recursive";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(430, 220);
            this.btnOK.Name = "btnOK";
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(520, 220);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "Close";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // grdResults
            // 
            this.grdResults.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grdResults.Location = new System.Drawing.Point(4, 250);
            this.grdResults.Name = "grdResults";
            this.grdResults.ReadOnly = true;
            this.grdResults.Size = new System.Drawing.Size(616, 220);
            this.grdResults.TabIndex = 8;
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lblStatus.Location = new System.Drawing.Point(4, 474);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(400, 16);
            this.lblStatus.TabIndex = 9;
            // 
            // DialogCAMLQueryForm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(624, 494);
            this.Controls.Add(this.lblQuery);
            this.Controls.Add(this.txtQuery);
            this.Controls.Add(this.lblViewFields);
            this.Controls.Add(this.txtViewFields);
            this.Controls.Add(this.lstFields);
            this.Controls.Add(this.chkRecursive);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.grdResults);
            this.Controls.Add(this.lblStatus);
            this.Name = "DialogCAMLQueryForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "CAML Query";
            this.Load += new System.EventHandler(this.DialogCAMLQueryForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.grdResults)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
