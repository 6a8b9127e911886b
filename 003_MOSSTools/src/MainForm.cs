using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using MOSSControls;

namespace MOSSTools
{
    /// <summary>
    /// The MOSSTools main window: hosts the site explorer and opens the tool forms.
    /// </summary>
    public partial class MainForm : Form
    {
        private ToolStrip toolStrip1;
        private ToolStripButton btnForm1;
        private ToolStripButton btnListsWebService;
        private StatusStrip statusStrip1;
        private ToolStripStatusLabel lblStatus;
        private SPSiteExplorer spSiteExplorer1;

        public MainForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.toolStrip1 = new ToolStrip();
            this.btnForm1 = new ToolStripButton();
            this.btnListsWebService = new ToolStripButton();
            this.statusStrip1 = new StatusStrip();
            this.lblStatus = new ToolStripStatusLabel();
            this.spSiteExplorer1 = new SPSiteExplorer();

            this.btnForm1.Name = "btnForm1";
            this.btnForm1.Text = "Copy Documents (SPQuery)";
            this.btnForm1.Click += new EventHandler(this.btnForm1_Click);
            this.btnListsWebService.Name = "btnListsWebService";
            this.btnListsWebService.Text = "Lists Web Service";
            this.btnListsWebService.Click += new EventHandler(this.btnListsWebService_Click);
            this.toolStrip1.Items.AddRange(new ToolStripItem[] { this.btnForm1, this.btnListsWebService });

            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Text = "Idle";
            this.statusStrip1.Items.Add(this.lblStatus);

            this.spSiteExplorer1.Dock = DockStyle.Fill;
            this.spSiteExplorer1.Name = "spSiteExplorer1";
            this.spSiteExplorer1.onStatusChanged += new EventHandler<StatusChangedEventArgs>(this.spSiteExplorer1_onStatusChanged);
            this.spSiteExplorer1.onExported += new EventHandler<ImportExportEventArgs>(this.spSiteExplorer1_onExported);
            this.spSiteExplorer1.onPreviewExported += new EventHandler<ImportExportEventArgs>(this.spSiteExplorer1_ShowXml);
            this.spSiteExplorer1.onPreviewImported += new EventHandler<ImportExportEventArgs>(this.spSiteExplorer1_ShowXml);
            this.spSiteExplorer1.onImported += new EventHandler<ImportExportEventArgs>(this.spSiteExplorer1_ShowXml);

            this.ClientSize = new System.Drawing.Size(900, 650);
            this.Controls.Add(this.spSiteExplorer1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.statusStrip1);
            this.Name = "MainForm";
            this.Text = "MOSSTools";
        }

        private void spSiteExplorer1_onStatusChanged(object sender, StatusChangedEventArgs e)
        {
            this.lblStatus.Text = e.Status;
            if (e.EnableApplicationDoEvents) Application.DoEvents();
        }

        private void spSiteExplorer1_onExported(object sender, ImportExportEventArgs e)
        {
            if (e.Doc != null && e.Doc.DocumentElement != null) this.spSiteExplorer1.SaveExportFile(e.Doc);
        }

        /// <summary>
        /// Shows a previewed, imported or result document in a read-only window.
        /// </summary>
        private void spSiteExplorer1_ShowXml(object sender, ImportExportEventArgs e)
        {
            if (e.Doc == null || e.Doc.DocumentElement == null) return;
            StringWriter text = new StringWriter();
            // The explorer's documents set xmlns as a plain attribute, which only XmlTextWriter writes as it is.
            e.Doc.Save(new XmlTextWriter(text) { Formatting = Formatting.Indented });
            Form frm = new Form { Text = "XML", Size = new System.Drawing.Size(700, 500) };
            frm.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, WordWrap = false, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = text.ToString() });
            frm.Show(this);
        }

        private void btnForm1_Click(object sender, EventArgs e)
        {
            new Form1().Show(this);
        }

        private void btnListsWebService_Click(object sender, EventArgs e)
        {
            new ListsWebService().Show(this);
        }
    }
}
