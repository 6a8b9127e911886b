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
        public MainForm()
        {
            InitializeComponent();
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
