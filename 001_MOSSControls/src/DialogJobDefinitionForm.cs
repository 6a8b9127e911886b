using System;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.SharePoint.Administration;

namespace MOSSControls
{
    /// <summary>
    /// Asks for a new timer job: title, a class derived from SPJobDefinition (from the loaded
    /// assemblies), one of its constructors, a server and a lock type.
    /// </summary>
    public class DialogJobDefinitionForm : Form
    {
        private Label lblTitle;
        private TextBox txtTitle;
        private Label lblClass;
        private ComboBox cboClass;
        private Label lblConstructor;
        private ComboBox cboConstructor;
        private Label lblServer;
        private ComboBox cboServer;
        private Label lblLockType;
        private ComboBox cboLockType;
        private Button btnOK;
        private Button btnCancel;

        public DialogJobDefinitionForm()
        {
            InitializeComponent();
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                try
                {
                    foreach (Type type in assembly.GetExportedTypes())
                    {
                        if (type.IsClass && !type.IsAbstract && type.IsSubclassOf(typeof(SPJobDefinition)))
                            cboClass.Items.Add(type);
                    }
                }
                catch (Exception)
                {
                }
            }
            foreach (SPJobLockType lockType in Enum.GetValues(typeof(SPJobLockType)))
                cboLockType.Items.Add(lockType);
            if (cboLockType.Items.Count > 0)
                cboLockType.SelectedIndex = 0;
        }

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

        public Type SelectedClassType
        {
            get { return cboClass.SelectedItem as Type; }
        }

        public string SelectedClassName
        {
            get { return SelectedClassType == null ? null : SelectedClassType.FullName; }
        }

        public SPSiteExplorer.ConstructorInfo CI
        {
            get { return cboConstructor.SelectedItem as SPSiteExplorer.ConstructorInfo; }
        }

        public SPServer Server
        {
            get { return cboServer.SelectedItem as SPServer; }
        }

        public SPJobLockType LockType
        {
            get { return (SPJobLockType)cboLockType.SelectedItem; }
        }

        private void cboClass_SelectedIndexChanged(object sender, EventArgs e)
        {
            cboConstructor.Items.Clear();
            if (SelectedClassType != null)
            {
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
            // labels
            // 
            this.lblTitle.Location = new System.Drawing.Point(12, 15);
            this.lblTitle.Size = new System.Drawing.Size(80, 20);
            this.lblTitle.Text = "Title";
            this.lblClass.Location = new System.Drawing.Point(12, 45);
            this.lblClass.Size = new System.Drawing.Size(80, 20);
            this.lblClass.Text = "Class";
            this.lblConstructor.Location = new System.Drawing.Point(12, 75);
            this.lblConstructor.Size = new System.Drawing.Size(80, 20);
            this.lblConstructor.Text = "Constructor";
            this.lblServer.Location = new System.Drawing.Point(12, 105);
            this.lblServer.Size = new System.Drawing.Size(80, 20);
            this.lblServer.Text = "Server";
            this.lblLockType.Location = new System.Drawing.Point(12, 135);
            this.lblLockType.Size = new System.Drawing.Size(80, 20);
            this.lblLockType.Text = "Lock type";
            // 
            // inputs
            // 
            this.txtTitle.Location = new System.Drawing.Point(100, 12);
            this.txtTitle.Name = "txtTitle";
            this.txtTitle.Size = new System.Drawing.Size(380, 20);
            this.txtTitle.TabIndex = 0;
            this.cboClass.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboClass.Location = new System.Drawing.Point(100, 42);
            this.cboClass.Name = "cboClass";
            this.cboClass.Size = new System.Drawing.Size(380, 21);
            this.cboClass.TabIndex = 1;
            this.cboClass.SelectedIndexChanged += new System.EventHandler(this.cboClass_SelectedIndexChanged);
            this.cboConstructor.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboConstructor.Location = new System.Drawing.Point(100, 72);
            this.cboConstructor.Name = "cboConstructor";
            this.cboConstructor.Size = new System.Drawing.Size(380, 21);
            this.cboConstructor.TabIndex = 2;
            this.cboServer.DisplayMember = "Name";
            this.cboServer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboServer.Location = new System.Drawing.Point(100, 102);
            this.cboServer.Name = "cboServer";
            this.cboServer.Size = new System.Drawing.Size(380, 21);
            this.cboServer.TabIndex = 3;
            this.cboLockType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboLockType.Location = new System.Drawing.Point(100, 132);
            this.cboLockType.Name = "cboLockType";
            this.cboLockType.Size = new System.Drawing.Size(380, 21);
            this.cboLockType.TabIndex = 4;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(154, 170);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 5;
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(246, 170);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Cancel";
            // 
            // DialogJobDefinitionForm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(492, 205);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.lblTitle, this.txtTitle, this.lblClass, this.cboClass, this.lblConstructor, this.cboConstructor,
                this.lblServer, this.cboServer, this.lblLockType, this.cboLockType, this.btnOK, this.btnCancel});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "DialogJobDefinitionForm";
            this.Text = "Add Job Definition";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
