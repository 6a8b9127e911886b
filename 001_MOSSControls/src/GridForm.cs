using System;
using System.Windows.Forms;

namespace MOSSControls
{
    /// <summary>
    /// Shows a result table (permissions, file sizes) in a grid.
    /// </summary>
    public class GridForm : Form
    {
        private DataGridView grdResults;

        public GridForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Columns are generated at once, so callers can hide some before the form is shown.
        /// </summary>
        public object DataSource
        {
            set
            {
                // The grid's window is made before binding, so showing the form later does not
                // generate the columns again and callers can hide some first.
                IntPtr handle = grdResults.Handle;
                grdResults.DataSource = value;
            }
        }

        public DataGridView Grid
        {
            get { return grdResults; }
        }

        private void InitializeComponent()
        {
            this.grdResults = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.grdResults)).BeginInit();
            this.SuspendLayout();
            // 
            // grdResults
            // 
            this.grdResults.AllowUserToAddRows = false;
            this.grdResults.AllowUserToDeleteRows = false;
            this.grdResults.AutoGenerateColumns = true;
            this.grdResults.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.grdResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grdResults.Name = "grdResults";
            this.grdResults.ReadOnly = true;
            this.grdResults.TabIndex = 0;
            // 
            // GridForm
            // 
            this.ClientSize = new System.Drawing.Size(700, 400);
            this.Controls.Add(this.grdResults);
            this.Name = "GridForm";
            this.Text = "Results";
            ((System.ComponentModel.ISupportInitialize)(this.grdResults)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
