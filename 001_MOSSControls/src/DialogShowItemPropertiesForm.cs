/*
 * A property editor for any object. At Load the grid shows either the object itself, when
 * AllowUpdate is set, or a ReadOnlyView wrapper whose every property is read-only. The grid's
 * change event records the first old value of each edited property. On OK, if anything changed,
 * the changes go to the OnSelectedObjectUpdate handlers or, when there are none and
 * AllowCallUpdateMethod is still true, to the object's public parameterless Update method. Edits
 * are made on the object as the grid changes it, so Cancel only closes the form. SelectedObject
 * and the flags must be set before the form loads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace MOSSControls
{
    /// <summary>
    /// Shows any object in a property grid. Edits are kept only when AllowUpdate is set; on OK they
    /// are handed to OnSelectedObjectUpdate, or, with no listener, saved by the object's own Update().
    /// </summary>
    public class DialogShowItemPropertiesForm : Form
    {
        /// <summary>
        /// Carries the edited object and the map of changed property names to their first old
        /// values.
        /// </summary>
        public class PropertyGridObjectUpdateEventArgs : EventArgs
        {
            private object _selectedItem;
            private Dictionary<string, object> _changedProperties;

            public PropertyGridObjectUpdateEventArgs(object selectedItem, Dictionary<string, object> changedProperties)
            {
                _selectedItem = selectedItem;
                _changedProperties = changedProperties;
            }

            public object SelectedItem
            {
                get { return _selectedItem; }
            }

            /// <summary>Each changed property by name, with the old value the grid reported.</summary>
            public Dictionary<string, object> ChangedProperties
            {
                get { return _changedProperties; }
            }
        }

        /// <summary>The object's properties, none of them editable.</summary>
        private class ReadOnlyView : CustomTypeDescriptor
        {
            private object _item;

            /// <summary>
            /// Builds on the item's own type descriptor, so its attributes and converters still
            /// apply.
            /// </summary>
            public ReadOnlyView(object item) : base(TypeDescriptor.GetProvider(item).GetTypeDescriptor(item))
            {
                _item = item;
            }

            public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
            {
                List<PropertyDescriptor> properties = new List<PropertyDescriptor>();
                // Wraps every property, so the grid offers no way to edit any of them.
                foreach (PropertyDescriptor pd in base.GetProperties(attributes))
                    properties.Add(new ReadOnlyProperty(pd, _item));
                return new PropertyDescriptorCollection(properties.ToArray());
            }

            public override PropertyDescriptorCollection GetProperties()
            {
                return GetProperties(null);
            }
        }

        private class ReadOnlyProperty : PropertyDescriptor
        {
            private PropertyDescriptor _pd;
            private object _item;

            /// <summary>
            /// base(pd) copies the name and attributes, so the grid shows the same labels and
            /// categories.
            /// </summary>
            public ReadOnlyProperty(PropertyDescriptor pd, object item) : base(pd)
            {
                _pd = pd;
                _item = item;
            }

            public override bool IsReadOnly { get { return true; } }
            public override Type ComponentType { get { return _pd.ComponentType; } }
            public override Type PropertyType { get { return _pd.PropertyType; } }
            /// <summary>
            /// Ignores component and always reads _item, whatever object the grid passes in.
            /// </summary>
            public override object GetValue(object component) { return _pd.GetValue(_item); }
            /// <summary>
            /// A no-op, so even a forced write changes nothing.
            /// </summary>
            public override void SetValue(object component, object value) { }
            public override bool CanResetValue(object component) { return false; }
            public override void ResetValue(object component) { }
            public override bool ShouldSerializeValue(object component) { return false; }
        }

        public event EventHandler<PropertyGridObjectUpdateEventArgs> OnSelectedObjectUpdate;

        private object _selectedObject;
        /// <summary>
        /// The key is the property name and the value is the first old value seen.
        /// </summary>
        private Dictionary<string, object> _changedProperties = new Dictionary<string, object>();
        private bool _allowUpdate = false;
        /// <summary>
        /// True by default, so saving through Update happens unless the caller turns it off.
        /// </summary>
        private bool _allowCallUpdateMethod = true;
        private PropertyGrid grdProperties;
        private Button btnOK;
        private Button btnCancel;

        public DialogShowItemPropertiesForm()
        {
            InitializeComponent();
        }

        public object SelectedObject
        {
            get { return _selectedObject; }
            set { _selectedObject = value; }
        }

        public bool AllowUpdate
        {
            set { _allowUpdate = value; }
        }

        public bool AllowCallUpdateMethod
        {
            set { _allowCallUpdateMethod = value; }
        }

        private void DialogShowItemPropertiesForm_Load(object sender, EventArgs e)
        {
            // Null passes through as is, because it cannot be wrapped.
            grdProperties.SelectedObject = _allowUpdate || _selectedObject == null ? _selectedObject : new ReadOnlyView(_selectedObject);
        }

        private void grdProperties_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            // Only the first change per name is kept: editing Title from A to B to C records A.
            if (!_changedProperties.ContainsKey(e.ChangedItem.PropertyDescriptor.Name))
            {
                _changedProperties.Add(e.ChangedItem.PropertyDescriptor.Name, e.OldValue);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            try
            {
                // With no changes, OK closes without calling any handler or Update.
                if (_changedProperties.Count > 0)
                {
                    object item = _selectedObject;
                    // Handlers take precedence; once any is attached, Update is not called here.
                    if (OnSelectedObjectUpdate != null)
                    {
                        OnSelectedObjectUpdate(this, new PropertyGridObjectUpdateEventArgs(item, _changedProperties));
                    }
                    else if (_allowCallUpdateMethod)
                    {
                        // Looks only for a public Update with no parameters; without one nothing
                        // is saved.
                        MethodInfo update = item.GetType().GetMethod("Update", Type.EmptyTypes);
                        if (update != null)
                            update.Invoke(item, null);
                    }
                }
                this.DialogResult = DialogResult.OK;
                this.Close();
            }
            catch (Exception ex)
            {
                // Invoke wraps exceptions in an outer exception, so the inner message is shown;
                // the dialog stays open for another try.
                MessageBox.Show((ex.InnerException ?? ex).Message);
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            // DialogResult is set in code because this button has no DialogResult property set.
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void InitializeComponent()
        {
            this.grdProperties = new System.Windows.Forms.PropertyGrid();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // grdProperties
            // 
            this.grdProperties.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.grdProperties.Location = new System.Drawing.Point(1, 2);
            this.grdProperties.Name = "grdProperties";
            this.grdProperties.Size = new System.Drawing.Size(487, 386);
            this.grdProperties.TabIndex = 1;
            this.grdProperties.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.grdProperties_PropertyValueChanged);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnOK.Location = new System.Drawing.Point(154, 394);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnCancel.Location = new System.Drawing.Point(246, 394);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // DialogShowItemPropertiesForm
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(488, 421);
            this.Controls.Add(this.grdProperties);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.Name = "DialogShowItemPropertiesForm";
            this.Text = "Properties";
            this.Load += new System.EventHandler(this.DialogShowItemPropertiesForm_Load);
            this.ResumeLayout(false);
        }
    }
}
