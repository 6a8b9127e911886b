using System;
using System.Collections.Generic;
namespace MOSSTools
{
    partial class Form1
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
            this.SiteTextBox = new System.Windows.Forms.TextBox();
            this.SiteLabel = new System.Windows.Forms.Label();
            this.ListsButton = new System.Windows.Forms.Button();
            this.ListLabel = new System.Windows.Forms.Label();
            this.ListsComboBox = new System.Windows.Forms.ComboBox();
            this.ResultDataGridView = new System.Windows.Forms.DataGridView();
            this.btnCopy = new System.Windows.Forms.Button();
            this.cmbTargetList = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.chkSyncCustomFields = new System.Windows.Forms.CheckBox();
            this.chkSyncContentTypes = new System.Windows.Forms.CheckBox();
            this.button1 = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.ResultDataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // SiteTextBox
            // 
            this.SiteTextBox.Location = new System.Drawing.Point(78, 12);
            this.SiteTextBox.Name = "SiteTextBox";
            this.SiteTextBox.Size = new System.Drawing.Size(303, 20);
            this.SiteTextBox.TabIndex = 0;
            this.SiteTextBox.Text = "http://moss.synovio.com/SiteDirectory/elnoza/";
            // 
            // SiteLabel
            // 
            this.SiteLabel.AutoSize = true;
            this.SiteLabel.Location = new System.Drawing.Point(12, 18);
            this.SiteLabel.Name = "SiteLabel";
            this.SiteLabel.Size = new System.Drawing.Size(28, 13);
            this.SiteLabel.TabIndex = 1;
            this.SiteLabel.Text = "Site:";
            // 
            // ListsButton
            // 
            this.ListsButton.Location = new System.Drawing.Point(387, 11);
            this.ListsButton.Name = "ListsButton";
            this.ListsButton.Size = new System.Drawing.Size(75, 23);
            this.ListsButton.TabIndex = 2;
            this.ListsButton.Text = "Get Lists";
            this.ListsButton.UseVisualStyleBackColor = true;
            this.ListsButton.Click += new System.EventHandler(this.ListsButton_Click);
            // 
            // ListLabel
            // 
            this.ListLabel.AutoSize = true;
            this.ListLabel.Location = new System.Drawing.Point(12, 50);
            this.ListLabel.Name = "ListLabel";
            this.ListLabel.Size = new System.Drawing.Size(63, 13);
            this.ListLabel.TabIndex = 3;
            this.ListLabel.Text = "Source List:";
            // 
            // ListsComboBox
            // 
            this.ListsComboBox.FormattingEnabled = true;
            this.ListsComboBox.Location = new System.Drawing.Point(78, 47);
            this.ListsComboBox.Name = "ListsComboBox";
            this.ListsComboBox.Size = new System.Drawing.Size(303, 21);
            this.ListsComboBox.TabIndex = 4;
            this.ListsComboBox.SelectedIndexChanged += new System.EventHandler(this.ListsComboBox_SelectedIndexChanged);
            // 
            // ResultDataGridView
            // 
            this.ResultDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ResultDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ResultDataGridView.Location = new System.Drawing.Point(15, 195);
            this.ResultDataGridView.Name = "ResultDataGridView";
            this.ResultDataGridView.Size = new System.Drawing.Size(445, 255);
            this.ResultDataGridView.TabIndex = 12;
            // 
            // btnCopy
            // 
            this.btnCopy.Location = new System.Drawing.Point(78, 166);
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(303, 23);
            this.btnCopy.TabIndex = 13;
            this.btnCopy.Text = "Copy";
            this.btnCopy.UseVisualStyleBackColor = true;
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // cmbTargetList
            // 
            this.cmbTargetList.FormattingEnabled = true;
            this.cmbTargetList.Location = new System.Drawing.Point(78, 84);
            this.cmbTargetList.Name = "cmbTargetList";
            this.cmbTargetList.Size = new System.Drawing.Size(303, 21);
            this.cmbTargetList.TabIndex = 15;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 87);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(60, 13);
            this.label1.TabIndex = 14;
            this.label1.Text = "Target List:";
            // 
            // chkSyncCustomFields
            // 
            this.chkSyncCustomFields.AutoSize = true;
            this.chkSyncCustomFields.Checked = true;
            this.chkSyncCustomFields.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkSyncCustomFields.Location = new System.Drawing.Point(78, 122);
            this.chkSyncCustomFields.Name = "chkSyncCustomFields";
            this.chkSyncCustomFields.Size = new System.Drawing.Size(112, 17);
            this.chkSyncCustomFields.TabIndex = 16;
            this.chkSyncCustomFields.Text = "SyncCustomFields";
            this.chkSyncCustomFields.UseVisualStyleBackColor = true;
            // 
            // chkSyncContentTypes
            // 
            this.chkSyncContentTypes.AutoSize = true;
            this.chkSyncContentTypes.Checked = true;
            this.chkSyncContentTypes.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkSyncContentTypes.Location = new System.Drawing.Point(265, 122);
            this.chkSyncContentTypes.Name = "chkSyncContentTypes";
            this.chkSyncContentTypes.Size = new System.Drawing.Size(116, 17);
            this.chkSyncContentTypes.TabIndex = 17;
            this.chkSyncContentTypes.Text = "SyncContentTypes";
            this.chkSyncContentTypes.UseVisualStyleBackColor = true;
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(387, 77);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 18;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(472, 462);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.chkSyncContentTypes);
            this.Controls.Add(this.chkSyncCustomFields);
            this.Controls.Add(this.cmbTargetList);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnCopy);
            this.Controls.Add(this.ResultDataGridView);
            this.Controls.Add(this.ListsComboBox);
            this.Controls.Add(this.ListLabel);
            this.Controls.Add(this.ListsButton);
            this.Controls.Add(this.SiteLabel);
            this.Controls.Add(this.SiteTextBox);
            this.Name = "Form1";
            this.Text = "CAML with SPQuery";
            ((System.ComponentModel.ISupportInitialize)(this.ResultDataGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TextBox SiteTextBox;
        private System.Windows.Forms.Label SiteLabel;
        private System.Windows.Forms.Button ListsButton;
        private System.Windows.Forms.Label ListLabel;
        private System.Windows.Forms.ComboBox ListsComboBox;
        private System.Windows.Forms.DataGridView ResultDataGridView;
        private System.Windows.Forms.Button btnCopy;
        private System.Windows.Forms.ComboBox cmbTargetList;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkSyncCustomFields;
        private System.Windows.Forms.CheckBox chkSyncContentTypes;
        private System.Windows.Forms.Button button1;
    }
}
