using System;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.SharePoint;

namespace MOSSControls
{
    /// <summary>
    /// Asks for an event receiver: event type, assembly (a loaded one, or a typed strong name),
    /// class and sequence number.
    /// </summary>
    public class DialogEventHandlerForm : Form
    {
        private Label lblEventType;
        private ComboBox cboEventType;
        private Label lblAssembly;
        private ComboBox cboAssembly;
        private Label lblClass;
        private ComboBox cboClass;
        private Label lblSequence;
        private TextBox txtSequence;
        private Button btnOK;
        private Button btnCancel;

        public DialogEventHandlerForm()
        {
            InitializeComponent();
            cboEventType.Items.AddRange(Enum.GetNames(typeof(SPEventReceiverType)));
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!assembly.IsDynamic)
                    cboAssembly.Items.Add(assembly);
            }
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

        /// <summary>Null when the class was typed rather than chosen from a loaded assembly.</summary>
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
            Assembly assembly = cboAssembly.SelectedItem as Assembly;
            if (assembly != null)
            {
                foreach (Type type in assembly.GetExportedTypes())
                {
                    if (type.IsClass && !type.IsAbstract)
                        cboClass.Items.Add(type);
                }
            }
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
            // labels
            // 
            this.lblEventType.Location = new System.Drawing.Point(12, 15);
            this.lblEventType.Size = new System.Drawing.Size(80, 20);
            this.lblEventType.Text = "Event type";
            this.lblAssembly.Location = new System.Drawing.Point(12, 45);
            this.lblAssembly.Size = new System.Drawing.Size(80, 20);
            this.lblAssembly.Text = "Assembly";
            this.lblClass.Location = new System.Drawing.Point(12, 75);
            this.lblClass.Size = new System.Drawing.Size(80, 20);
            this.lblClass.Text = "Class";
            this.lblSequence.Location = new System.Drawing.Point(12, 105);
            this.lblSequence.Size = new System.Drawing.Size(80, 20);
            this.lblSequence.Text = "Sequence";
            // 
            // inputs
            // 
            this.cboEventType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboEventType.Location = new System.Drawing.Point(100, 12);
            this.cboEventType.Name = "cboEventType";
            this.cboEventType.Size = new System.Drawing.Size(380, 21);
            this.cboEventType.TabIndex = 0;
            this.cboAssembly.Location = new System.Drawing.Point(100, 42);
            this.cboAssembly.Name = "cboAssembly";
            this.cboAssembly.Size = new System.Drawing.Size(380, 21);
            this.cboAssembly.TabIndex = 1;
            this.cboAssembly.SelectedIndexChanged += new System.EventHandler(this.cboAssembly_SelectedIndexChanged);
            this.cboClass.Location = new System.Drawing.Point(100, 72);
            this.cboClass.Name = "cboClass";
            this.cboClass.Size = new System.Drawing.Size(380, 21);
            this.cboClass.TabIndex = 2;
            this.txtSequence.Location = new System.Drawing.Point(100, 102);
            this.txtSequence.Name = "txtSequence";
            this.txtSequence.Size = new System.Drawing.Size(100, 20);
            this.txtSequence.TabIndex = 3;
            this.txtSequence.Text = "10000";
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(154, 140);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 4;
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(246, 140);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 5;
            this.btnCancel.Text = "Cancel";
            // 
            // DialogEventHandlerForm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(492, 175);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.lblEventType, this.cboEventType, this.lblAssembly, this.cboAssembly, this.lblClass, this.cboClass,
                this.lblSequence, this.txtSequence, this.btnOK, this.btnCancel});
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "DialogEventHandlerForm";
            this.Text = "Add Event Handler";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
