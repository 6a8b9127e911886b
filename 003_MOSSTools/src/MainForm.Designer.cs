using System;
using System.Collections.Generic;
namespace MOSSTools
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnForm1 = new System.Windows.Forms.ToolStripButton();
            this.btnListsWebService = new System.Windows.Forms.ToolStripButton();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.lblStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.spSiteExplorer1 = new MOSSControls.SPSiteExplorer();
            this.toolStrip1.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnForm1,
            this.btnListsWebService});
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.TabIndex = 1;
            // 
            // btnForm1
            // 
            this.btnForm1.Name = "btnForm1";
            this.btnForm1.Text = "Copy Documents (SPQuery)";
            this.btnForm1.Click += new System.EventHandler(this.btnForm1_Click);
            // 
            // btnListsWebService
            // 
            this.btnListsWebService.Name = "btnListsWebService";
            this.btnListsWebService.Text = "Lists Web Service";
            this.btnListsWebService.Click += new System.EventHandler(this.btnListsWebService_Click);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblStatus});
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.TabIndex = 2;
            // 
            // lblStatus
            // 
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Text = "Idle";
            // 
            // spSiteExplorer1
            // 
            this.spSiteExplorer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.spSiteExplorer1.Name = "spSiteExplorer1";
            this.spSiteExplorer1.TabIndex = 0;
            this.spSiteExplorer1.onStatusChanged += new System.EventHandler<MOSSControls.StatusChangedEventArgs>(this.spSiteExplorer1_onStatusChanged);
            this.spSiteExplorer1.onExported += new System.EventHandler<MOSSControls.ImportExportEventArgs>(this.spSiteExplorer1_onExported);
            this.spSiteExplorer1.onPreviewExported += new System.EventHandler<MOSSControls.ImportExportEventArgs>(this.spSiteExplorer1_ShowXml);
            this.spSiteExplorer1.onPreviewImported += new System.EventHandler<MOSSControls.ImportExportEventArgs>(this.spSiteExplorer1_ShowXml);
            this.spSiteExplorer1.onImported += new System.EventHandler<MOSSControls.ImportExportEventArgs>(this.spSiteExplorer1_ShowXml);
            // 
            // MainForm
            // 
            this.ClientSize = new System.Drawing.Size(900, 650);
            this.Controls.Add(this.spSiteExplorer1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.statusStrip1);
            this.Name = "MainForm";
            this.Text = "MOSSTools";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnForm1;
        private System.Windows.Forms.ToolStripButton btnListsWebService;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel lblStatus;
        private MOSSControls.SPSiteExplorer spSiteExplorer1;
    }
}
