/*
 * A dialog that searches the users of the web assigned through Web by a case-insensitive substring
 * of name or login and lists their ID, name and login.
 */
using System;
using System.Windows.Forms;
using Microsoft.SharePoint;

namespace MOSSControls
{
    /// <summary>
    /// Finds the users of a web whose name or login contains the typed text.
    /// </summary>
    public class DialogSearchUserForm : Form
    {
        private SPWeb _web;
        private TextBox txtSearch;
        private Button btnSearch;
        private ListView lvUsers;
        private ColumnHeader colId;
        private ColumnHeader colName;
        private ColumnHeader colLogin;

        public DialogSearchUserForm()
        {
            InitializeComponent();
        }

        public SPWeb Web
        {
            set { _web = value; }
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            lvUsers.Items.Clear();
            // An empty search text matches every user, because IndexOf of an empty string returns
            // 0.
            string text = txtSearch.Text.Trim();
            // Web must be set before searching; AllUsers is read again on every click.
            foreach (SPUser user in _web.AllUsers)
            {
                if (user.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0 ||
                    user.LoginName.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    ListViewItem item = lvUsers.Items.Add(user.ID.ToString());
                    item.SubItems.Add(user.Name);
                    item.SubItems.Add(user.LoginName);
                }
            }
        }

        private void InitializeComponent()
        {
            this.txtSearch = new System.Windows.Forms.TextBox();
            this.btnSearch = new System.Windows.Forms.Button();
            this.lvUsers = new System.Windows.Forms.ListView();
            this.colId = new System.Windows.Forms.ColumnHeader();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.colLogin = new System.Windows.Forms.ColumnHeader();
            this.SuspendLayout();
            // 
            // txtSearch
            // 
            this.txtSearch.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtSearch.Location = new System.Drawing.Point(4, 6);
            this.txtSearch.Name = "txtSearch";
            this.txtSearch.Size = new System.Drawing.Size(400, 20);
            this.txtSearch.TabIndex = 0;
            // 
            // btnSearch
            // 
            this.btnSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSearch.Location = new System.Drawing.Point(410, 4);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(75, 23);
            this.btnSearch.TabIndex = 1;
            this.btnSearch.Text = "Search";
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            // 
            // lvUsers
            // 
            this.lvUsers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvUsers.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.colId, this.colName, this.colLogin });
            this.lvUsers.FullRowSelect = true;
            this.lvUsers.Location = new System.Drawing.Point(1, 32);
            this.lvUsers.Name = "lvUsers";
            this.lvUsers.Size = new System.Drawing.Size(487, 286);
            this.lvUsers.TabIndex = 2;
            this.lvUsers.View = System.Windows.Forms.View.Details;
            this.colId.Text = "ID";
            this.colId.Width = 50;
            this.colName.Text = "Name";
            this.colName.Width = 180;
            this.colLogin.Text = "Login";
            this.colLogin.Width = 220;
            // 
            // DialogSearchUserForm
            // 
            this.AcceptButton = this.btnSearch;
            this.ClientSize = new System.Drawing.Size(488, 321);
            this.Controls.Add(this.txtSearch);
            this.Controls.Add(this.btnSearch);
            this.Controls.Add(this.lvUsers);
            this.Name = "DialogSearchUserForm";
            this.Text = "Search User";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
