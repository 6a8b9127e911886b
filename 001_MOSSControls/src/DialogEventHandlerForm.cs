using System;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.SharePoint;

namespace MOSSControls
{
    /// <summary>
    /// Asks for an event receiver: event type, assembly (a loaded one, one of the global assembly
    /// cache, or a typed strong name), class and sequence number.
    /// </summary>
    public class DialogEventHandlerForm : Form
    {
        private System.Windows.Forms.Label lblEventType;
        private System.Windows.Forms.ComboBox cboEventType;
        private System.Windows.Forms.Label lblAssembly;
        private System.Windows.Forms.ComboBox cboAssembly;
        private System.Windows.Forms.Label lblClass;
        private System.Windows.Forms.ComboBox cboClass;
        private System.Windows.Forms.Label lblSequence;
        private System.Windows.Forms.TextBox txtSequence;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        public DialogEventHandlerForm()
        {
            InitializeComponent();
            cboEventType.Items.AddRange(Enum.GetNames(typeof(SPEventReceiverType)));
            AssemblyChoice.Fill(cboAssembly);
        }

        public string EventType
        {
            get { return cboEventType.Text; }
        }

        /// <summary>The assembly as typed or chosen.</summary>
        public string AssemblyFullName
        {
            get { return cboAssembly.SelectedItem is Assembly ? ((Assembly)cboAssembly.SelectedItem).FullName : cboAssembly.Text; }
        }

        /// <summary>Null when the class was typed rather than chosen from the picked assembly.</summary>
        public Type SelectedClassType
        {
            get { return cboClass.SelectedItem as Type; }
        }

        public string SelectedClassName
        {
            get { return SelectedClassType != null ? SelectedClassType.FullName : cboClass.Text; }
        }

        public string Sequence
        {
            get { return txtSequence.Text; }
        }

        private void cboAssembly_SelectedIndexChanged(object sender, EventArgs e)
        {
            cboClass.Items.Clear();
            cboClass.Items.AddRange(AssemblyChoice.Classes(cboAssembly.SelectedItem, type => true));
        }

        private void InitializeComponent()
        {
            this.lblEventType = new System.Windows.Forms.Label();
            this.cboEventType = new System.Windows.Forms.ComboBox();
            this.lblAssembly = new System.Windows.Forms.Label();
            this.cboAssembly = new System.Windows.Forms.ComboBox();
            this.lblClass = new System.Windows.Forms.Label();
            this.cboClass = new System.Windows.Forms.ComboBox();
            this.lblSequence = new System.Windows.Forms.Label();
            this.txtSequence = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblEventType
            // 
            this.lblEventType.Location = new System.Drawing.Point(12, 15);
            this.lblEventType.Name = "lblEventType";
            this.lblEventType.Size = new System.Drawing.Size(80, 20);
            this.lblEventType.TabIndex = 0;
            this.lblEventType.Text = "Event type";
            // 
            // cboEventType
            // 
            this.cboEventType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboEventType.Location = new System.Drawing.Point(100, 12);
            this.cboEventType.Name = "cboEventType";
            this.cboEventType.Size = new System.Drawing.Size(380, 21);
            this.cboEventType.TabIndex = 1;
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
            this.cboClass.Location = new System.Drawing.Point(100, 72);
            this.cboClass.Name = "cboClass";
            this.cboClass.Size = new System.Drawing.Size(380, 21);
            this.cboClass.TabIndex = 5;
            // 
            // lblSequence
            // 
            this.lblSequence.Location = new System.Drawing.Point(12, 105);
            this.lblSequence.Name = "lblSequence";
            this.lblSequence.Size = new System.Drawing.Size(80, 20);
            this.lblSequence.TabIndex = 6;
            this.lblSequence.Text = "Sequence";
            // 
            // txtSequence
            // 
            this.txtSequence.Location = new System.Drawing.Point(100, 102);
            this.txtSequence.Name = "txtSequence";
            this.txtSequence.Size = new System.Drawing.Size(100, 20);
            this.txtSequence.TabIndex = 7;
            this.txtSequence.Text = "10000";
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(154, 140);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 8;
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(246, 140);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "Cancel";
            // 
            // DialogEventHandlerForm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(492, 175);
            this.Controls.Add(this.lblEventType);
            this.Controls.Add(this.cboEventType);
            this.Controls.Add(this.lblAssembly);
            this.Controls.Add(this.cboAssembly);
            this.Controls.Add(this.lblClass);
            this.Controls.Add(this.cboClass);
            this.Controls.Add(this.lblSequence);
            this.Controls.Add(this.txtSequence);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "DialogEventHandlerForm";
            this.Text = "Add Event Handler";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
