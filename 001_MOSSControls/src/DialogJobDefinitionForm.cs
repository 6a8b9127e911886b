/*
 * A dialog that collects what a new timer job needs, with choices that depend on each other:
 * picking an assembly refills the class list with its SPJobDefinition subclasses, and picking a
 * class refills the constructor list and selects the first constructor. Lock types come from the
 * SPJobLockType enum when the form is built. The server list is empty until the caller assigns
 * Servers. After ShowDialog the caller reads the choices through the getters, each of which
 * returns null when nothing is selected, except LockType.
 */
using System;
using System.Windows.Forms;
using Microsoft.SharePoint.Administration;

namespace MOSSControls
{
    /// <summary>
    /// Asks for a new timer job: title, an assembly (a loaded one or one of the global assembly
    /// cache), a class of it derived from SPJobDefinition, one of its constructors, a server and a
    /// lock type.
    /// </summary>
    public class DialogJobDefinitionForm : Form
    {
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.TextBox txtTitle;
        private System.Windows.Forms.Label lblAssembly;
        private System.Windows.Forms.ComboBox cboAssembly;
        private System.Windows.Forms.Label lblClass;
        private System.Windows.Forms.ComboBox cboClass;
        private System.Windows.Forms.Label lblConstructor;
        private System.Windows.Forms.ComboBox cboConstructor;
        private System.Windows.Forms.Label lblServer;
        private System.Windows.Forms.ComboBox cboServer;
        private System.Windows.Forms.Label lblLockType;
        private System.Windows.Forms.ComboBox cboLockType;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        public DialogJobDefinitionForm()
        {
            InitializeComponent();
            AssemblyChoice.Fill(cboAssembly);
            foreach (SPJobLockType lockType in Enum.GetValues(typeof(SPJobLockType)))
                cboLockType.Items.Add(lockType);
            // Selecting the first value up front lets the LockType getter unbox without a null
            // check.
            if (cboLockType.Items.Count > 0)
                cboLockType.SelectedIndex = 0;
        }

        /// <summary>
        /// Write-only: replaces any earlier list and preselects the first server, so set it before
        /// showing the form.
        /// </summary>
        public SPServerCollection Servers
        {
            set
            {
                cboServer.Items.Clear();
                foreach (SPServer server in value)
                    cboServer.Items.Add(server);
                if (cboServer.Items.Count > 0)
                    cboServer.SelectedIndex = 0;
            }
        }

        public string JobTitle
        {
            get { return txtTitle.Text; }
        }

        /// <summary>
        /// Null when no class is picked; the other getters and the constructor refresh all depend
        /// on it.
        /// </summary>
        public Type SelectedClassType
        {
            get { return cboClass.SelectedItem as Type; }
        }

        public string SelectedClassName
        {
            get { return SelectedClassType == null ? null : SelectedClassType.FullName; }
        }

        /// <summary>
        /// Returns the wrapper that cboClass_SelectedIndexChanged placed in cboConstructor, or null
        /// if none is selected.
        /// </summary>
        public SPSiteExplorer.ConstructorInfo CI
        {
            get { return cboConstructor.SelectedItem as SPSiteExplorer.ConstructorInfo; }
        }

        public SPServer Server
        {
            get { return cboServer.SelectedItem as SPServer; }
        }

        /// <summary>
        /// Unboxes the selected enum value, so it depends on the selection the constructor made.
        /// </summary>
        public SPJobLockType LockType
        {
            get { return (SPJobLockType)cboLockType.SelectedItem; }
        }

        private void cboAssembly_SelectedIndexChanged(object sender, EventArgs e)
        {
            cboClass.Items.Clear();
            // IsSubclassOf also matches indirect subclasses but excludes SPJobDefinition itself;
            // no class is selected afterwards, so constructors appear only once the user picks
            // one.
            cboClass.Items.AddRange(AssemblyChoice.Classes(cboAssembly.SelectedItem, type => type.IsSubclassOf(typeof(SPJobDefinition))));
        }

        private void cboClass_SelectedIndexChanged(object sender, EventArgs e)
        {
            cboConstructor.Items.Clear();
            if (SelectedClassType != null)
            {
                // GetConstructors returns only public instance constructors; each is wrapped for
                // display.
                foreach (System.Reflection.ConstructorInfo ci in SelectedClassType.GetConstructors())
                    cboConstructor.Items.Add(new SPSiteExplorer.ConstructorInfo(ci));
                if (cboConstructor.Items.Count > 0)
                    cboConstructor.SelectedIndex = 0;
            }
        }

        private void InitializeComponent()
        {
            this.lblTitle = new System.Windows.Forms.Label();
            this.txtTitle = new System.Windows.Forms.TextBox();
            this.lblAssembly = new System.Windows.Forms.Label();
            this.cboAssembly = new System.Windows.Forms.ComboBox();
            this.lblClass = new System.Windows.Forms.Label();
            this.cboClass = new System.Windows.Forms.ComboBox();
            this.lblConstructor = new System.Windows.Forms.Label();
            this.cboConstructor = new System.Windows.Forms.ComboBox();
            this.lblServer = new System.Windows.Forms.Label();
            this.cboServer = new System.Windows.Forms.ComboBox();
            this.lblLockType = new System.Windows.Forms.Label();
            this.cboLockType = new System.Windows.Forms.ComboBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblTitle
            // 
            this.lblTitle.Location = new System.Drawing.Point(12, 15);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(80, 20);
            this.lblTitle.TabIndex = 0;
            this.lblTitle.Text = "Title";
            // 
            // txtTitle
            // 
            this.txtTitle.Location = new System.Drawing.Point(100, 12);
            this.txtTitle.Name = "txtTitle";
            this.txtTitle.Size = new System.Drawing.Size(380, 20);
            this.txtTitle.TabIndex = 1;
            // 
            // lblAssembly
            // 
            this.lblAssembly.Location = new System.Drawing.Point(12, 45);
            this.lblAssembly.Name = "lblAssembly";
            this.lblAssembly.Size = new System.Drawing.Size(80, 20);
            this.lblAssembly.TabIndex = 2;
            this.lblAssembly.Text = "Assembly";
            // 
            // cboAssembly
            // 
            this.cboAssembly.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboAssembly.Location = new System.Drawing.Point(100, 42);
            this.cboAssembly.Name = "cboAssembly";
            this.cboAssembly.Size = new System.Drawing.Size(380, 21);
            this.cboAssembly.TabIndex = 3;
            this.cboAssembly.SelectedIndexChanged += new System.EventHandler(this.cboAssembly_SelectedIndexChanged);
            // 
            // lblClass
            // 
            this.lblClass.Location = new System.Drawing.Point(12, 75);
            this.lblClass.Name = "lblClass";
            this.lblClass.Size = new System.Drawing.Size(80, 20);
            this.lblClass.TabIndex = 4;
            this.lblClass.Text = "Class";
            // 
            // cboClass
            // 
            this.cboClass.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboClass.Location = new System.Drawing.Point(100, 72);
            this.cboClass.Name = "cboClass";
            this.cboClass.Size = new System.Drawing.Size(380, 21);
            this.cboClass.TabIndex = 5;
            this.cboClass.SelectedIndexChanged += new System.EventHandler(this.cboClass_SelectedIndexChanged);
            // 
            // lblConstructor
            // 
            this.lblConstructor.Location = new System.Drawing.Point(12, 105);
            this.lblConstructor.Name = "lblConstructor";
            this.lblConstructor.Size = new System.Drawing.Size(80, 20);
            this.lblConstructor.TabIndex = 6;
            this.lblConstructor.Text = "Constructor";
            // 
            // cboConstructor
            // 
            this.cboConstructor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboConstructor.Location = new System.Drawing.Point(100, 102);
            this.cboConstructor.Name = "cboConstructor";
            this.cboConstructor.Size = new System.Drawing.Size(380, 21);
            this.cboConstructor.TabIndex = 7;
            // 
            // lblServer
            // 
            this.lblServer.Location = new System.Drawing.Point(12, 135);
            this.lblServer.Name = "lblServer";
            this.lblServer.Size = new System.Drawing.Size(80, 20);
            this.lblServer.TabIndex = 8;
            this.lblServer.Text = "Server";
            // 
            // cboServer
            // 
            this.cboServer.DisplayMember = "Name";
            this.cboServer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboServer.Location = new System.Drawing.Point(100, 132);
            this.cboServer.Name = "cboServer";
            this.cboServer.Size = new System.Drawing.Size(380, 21);
            this.cboServer.TabIndex = 9;
            // 
            // lblLockType
            // 
            this.lblLockType.Location = new System.Drawing.Point(12, 165);
            this.lblLockType.Name = "lblLockType";
            this.lblLockType.Size = new System.Drawing.Size(80, 20);
            this.lblLockType.TabIndex = 10;
            this.lblLockType.Text = "Lock type";
            // 
            // cboLockType
            // 
            this.cboLockType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboLockType.Location = new System.Drawing.Point(100, 162);
            this.cboLockType.Name = "cboLockType";
            this.cboLockType.Size = new System.Drawing.Size(380, 21);
            this.cboLockType.TabIndex = 11;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(154, 200);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 12;
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(246, 200);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 13;
            this.btnCancel.Text = "Cancel";
            // 
            // DialogJobDefinitionForm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(492, 235);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.txtTitle);
            this.Controls.Add(this.lblAssembly);
            this.Controls.Add(this.cboAssembly);
            this.Controls.Add(this.lblClass);
            this.Controls.Add(this.cboClass);
            this.Controls.Add(this.lblConstructor);
            this.Controls.Add(this.cboConstructor);
            this.Controls.Add(this.lblServer);
            this.Controls.Add(this.cboServer);
            this.Controls.Add(this.lblLockType);
            this.Controls.Add(this.cboLockType);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "DialogJobDefinitionForm";
            this.Text = "Add Job Definition";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
