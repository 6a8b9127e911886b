using System;
using System.Collections.Generic;
namespace MOSSTools
{
    partial class ListsWebService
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
            this.cmbTargetList = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnGetListItems = new System.Windows.Forms.Button();
            this.ResultDataGridView = new System.Windows.Forms.DataGridView();
            this.ListsComboBox = new System.Windows.Forms.ComboBox();
            this.ListLabel = new System.Windows.Forms.Label();
            this.ListsButton = new System.Windows.Forms.Button();
            this.SiteLabel = new System.Windows.Forms.Label();
            this.SiteTextBox = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.ResultDataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // cmbTargetList
            // 
            this.cmbTargetList.FormattingEnabled = true;
            this.cmbTargetList.Location = new System.Drawing.Point(87, 84);
            this.cmbTargetList.Name = "cmbTargetList";
            this.cmbTargetList.Size = new System.Drawing.Size(303, 21);
            this.cmbTargetList.TabIndex = 37;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(21, 87);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(60, 13);
            this.label1.TabIndex = 36;
            this.label1.Text = "Target List:";
            // 
            // btnGetListItems
            // 
            this.btnGetListItems.Location = new System.Drawing.Point(87, 166);
            this.btnGetListItems.Name = "btnGetListItems";
            this.btnGetListItems.Size = new System.Drawing.Size(303, 23);
            this.btnGetListItems.TabIndex = 35;
            this.btnGetListItems.Text = "GetList Items";
            this.btnGetListItems.UseVisualStyleBackColor = true;
            this.btnGetListItems.Click += new System.EventHandler(this.btnGetListItems_Click);
            // 
            // ResultDataGridView
            // 
            this.ResultDataGridView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.ResultDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.ResultDataGridView.Location = new System.Drawing.Point(24, 195);
            this.ResultDataGridView.Name = "ResultDataGridView";
            this.ResultDataGridView.Size = new System.Drawing.Size(439, 250);
            this.ResultDataGridView.TabIndex = 34;
            // 
            // ListsComboBox
            // 
            this.ListsComboBox.FormattingEnabled = true;
            this.ListsComboBox.Location = new System.Drawing.Point(87, 47);
            this.ListsComboBox.Name = "ListsComboBox";
            this.ListsComboBox.Size = new System.Drawing.Size(303, 21);
            this.ListsComboBox.TabIndex = 33;
            // 
            // ListLabel
            // 
            this.ListLabel.AutoSize = true;
            this.ListLabel.Location = new System.Drawing.Point(21, 50);
            this.ListLabel.Name = "ListLabel";
            this.ListLabel.Size = new System.Drawing.Size(63, 13);
            this.ListLabel.TabIndex = 32;
            this.ListLabel.Text = "Source List:";
            // 
            // ListsButton
            // 
            this.ListsButton.Location = new System.Drawing.Point(396, 11);
            this.ListsButton.Name = "ListsButton";
            this.ListsButton.Size = new System.Drawing.Size(75, 23);
            this.ListsButton.TabIndex = 31;
            this.ListsButton.Text = "Get Lists";
            this.ListsButton.UseVisualStyleBackColor = true;
            this.ListsButton.Click += new System.EventHandler(this.ListsButton_Click);
            // 
            // SiteLabel
            // 
            this.SiteLabel.AutoSize = true;
            this.SiteLabel.Location = new System.Drawing.Point(21, 18);
            this.SiteLabel.Name = "SiteLabel";
            this.SiteLabel.Size = new System.Drawing.Size(28, 13);
            this.SiteLabel.TabIndex = 30;
            this.SiteLabel.Text = "Site:";
            // 
            // SiteTextBox
            // 
            this.SiteTextBox.Location = new System.Drawing.Point(87, 12);
            this.SiteTextBox.Name = "SiteTextBox";
            this.SiteTextBox.Size = new System.Drawing.Size(303, 20);
            this.SiteTextBox.TabIndex = 29;
            this.SiteTextBox.Text = "http://moss.synovio.com/SiteDirectory/elnoza/";
            // 
            // ListsWebService
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(492, 457);
            this.Controls.Add(this.cmbTargetList);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnGetListItems);
            this.Controls.Add(this.ResultDataGridView);
            this.Controls.Add(this.ListsComboBox);
            this.Controls.Add(this.ListLabel);
            this.Controls.Add(this.ListsButton);
            this.Controls.Add(this.SiteLabel);
            this.Controls.Add(this.SiteTextBox);
            this.Name = "ListsWebService";
            this.Text = "ListsWebService";
            ((System.ComponentModel.ISupportInitialize)(this.ResultDataGridView)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
