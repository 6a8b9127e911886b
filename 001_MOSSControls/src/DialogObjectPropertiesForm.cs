/*
 * Shows the property bag of an SPWeb, an SPList's root folder or an SPFolder in a grid, lets the
 * user add, edit and mark entries for deletion, and writes those changes back when OK is pressed.
 * On load, BindProperties copies each entry into a PropertyWrapper, sorts the rows by Key and
 * binds them to the grid as a BindingList. The grid's edit and delete handlers set each wrapper's
 * Action and the shared isDirty flag. On OK, the bound list goes to UpdateProperties, which
 * changes ItemProperties and calls UpdateItem once per entry. SelectedObject must be set before
 * the form loads, because binding happens only at load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint;
using System.ComponentModel;
using System.Reflection;
using System.Drawing;

namespace MOSSControls
{
	public class DialogObjectPropertiesForm : Form
	{
		/// <summary>
		/// The object whose properties are edited; while it is null the grid stays unbound and OK
		/// only closes the form.
		/// </summary>
		object _selectedObject;

		protected enum PropertyActionsEnum { NoAction, Added, Deleted, Edited};
		/// <summary>
		/// One grid row: Action records what OK must do with the entry, and ValueType holds the
		/// runtime type name of the value.
		/// </summary>
		protected class PropertyWrapper
		{
			private string _key;
			private object _value;
			private string _valueType;
			private PropertyActionsEnum _action;

			public string Key 
			{
				get { return _key; }
				set { _key = value; }
			}
			public object Value 
			{
				get
				{
					if (_value != null)
					{
						// A "String" value comes back through ToString; "Integer" and "Int32"
						// values may be parsed; every other type returns the stored object
						// unchanged.
						switch (_valueType)
						{
							case "String":
								return _value.ToString();
							case "Integer":
							case "Int32":
								// Text typed into the grid for an Int32 property arrives as a
								// string, so it is parsed back to int; for example "42" becomes
								// 42. Text that is not a number stays text, so the grid can show
								// it; OK reports it instead of saving it.
								int number;
								if (_value.GetType().Name != _valueType && int.TryParse(_value.ToString(), out number))
								{
									return number;
								}
								return _value;
							default:
								return _value;
						}
					}
					else
					{
						return _value;
					}
				}
				set { _value = value; }
			}
			public string ValueType 
			{ get { return _valueType; } set { _valueType = value; } }
			public PropertyActionsEnum Action
			{
				get { return _action; }
				set { _action = value; }
			}

			/// <summary>
			/// The grid's new-row binding creates wrappers through this parameterless constructor,
			/// so every row the user adds starts as an Added entry of type String.
			/// </summary>
			public PropertyWrapper()
			{
				_valueType = "String";
				_action = PropertyActionsEnum.Added;
			}
			/// <summary>
			/// Used for entries read from the server; Action keeps its default, NoAction, until an
			/// edit or delete changes it.
			/// </summary>
			public PropertyWrapper(string key, object value, string valueType)
			{
				_key = key;
				_value = value;
				_valueType = valueType;
			}
		}

		private System.ComponentModel.IContainer components = null;
		private DataGridView grdResults;
		private Button btnCancel;
		private Button btnOK;
		public object SelectedObject
		{
			get { return _selectedObject; }
			set { _selectedObject = value; }
		}
		/// <summary>
		/// Each read returns the live property Hashtable of the selected object, choosing the root
		/// folder's Properties for a list. It is null when nothing is selected and throws for any
		/// other object type.
		/// </summary>
		public Hashtable ItemProperties
		{
			get
			{
				Hashtable properties = null;
				if (_selectedObject != null)
				{
					if (_selectedObject is SPWeb)
					{
						SPWeb currWeb = (SPWeb)_selectedObject;
						properties = currWeb.AllProperties;
					}
					else if (_selectedObject is SPList)
					{
						SPList currList = (SPList)_selectedObject;
						properties = currList.RootFolder.Properties;
					}
					else if (_selectedObject is SPFolder)
					{
						SPFolder currFolder = (SPFolder)_selectedObject;
						properties = currFolder.Properties;
					}
					else
					{
						throw new Exception("Invalid object type: " + _selectedObject.GetType().Name);
					}
				}
				return properties;
			}
		}

		/// <summary>
		/// Set by an edit that is not cancelled or by marking a row deleted, and cleared after
		/// binding; OK writes nothing while it is false.
		/// </summary>
		protected bool isDirty = false;

		public DialogObjectPropertiesForm()
		{
			InitializeComponent();
		}

		private void DialogObjectPropertiesForm_Load(object sender, EventArgs e)
		{
			if (_selectedObject != null)
			{
				BindProperties();
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			if ((_selectedObject != null) && (isDirty))
			{
				// The cast holds because BindProperties binds a BindingList, which implements
				// IList<PropertyWrapper>.
				UpdateProperties((IList<PropertyWrapper>)grdResults.DataSource);
			}
			Close();
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		protected void BindProperties()
		{
			List<PropertyWrapper> bindingSource = new List<PropertyWrapper>();
			if (_selectedObject != null)
			{
				if (_selectedObject is SPWeb)
				{
					SPWeb currWeb = (SPWeb)_selectedObject;
					foreach (DictionaryEntry currProp in currWeb.AllProperties)
					{
						// The value's runtime type name becomes ValueType; a null property value
						// is shown as a String, the type of rows the user adds.
						bindingSource.Add(new PropertyWrapper(currProp.Key.ToString(), currProp.Value, currProp.Value != null ? currProp.Value.GetType().Name : "String"));
					}
				}
				else if (_selectedObject is SPList)
				{
					SPList currList = (SPList)_selectedObject;
					foreach (DictionaryEntry currProp in currList.RootFolder.Properties)
					{
						bindingSource.Add(new PropertyWrapper(currProp.Key.ToString(), currProp.Value, currProp.Value != null ? currProp.Value.GetType().Name : "String"));
					}
				}
				else if (_selectedObject is SPFolder)
				{
					SPFolder currFolder = (SPFolder)_selectedObject;
					foreach (DictionaryEntry currProp in currFolder.Properties)
					{
						bindingSource.Add(new PropertyWrapper(currProp.Key.ToString(), currProp.Value, currProp.Value != null ? currProp.Value.GetType().Name : "String"));
					}
				}
				// Rows are ordered by a culture-aware string comparison of Key, for example
				// "Alpha" before "beta".
				bindingSource.Sort(new GenericComparer<PropertyWrapper>("Key", GenericComparer<PropertyWrapper>.SortOrder.Ascending));
				BindingList<PropertyWrapper> dataSource = new BindingList<PropertyWrapper>(bindingSource);
				this.grdResults.DataSource = dataSource;
				// Action can change only through the grid event handlers, never by typing in its
				// column.
				this.grdResults.Columns["Action"].ReadOnly = true;
				this.isDirty = false;
			}
		}
		/// <summary>
		/// Each changed entry is written straight to the server in grid order; NoAction rows are
		/// skipped. An entry that fails is reported with its key and the later entries are still
		/// written.
		/// </summary>
		protected void UpdateProperties(IList<PropertyWrapper> properties)
		{
			foreach (PropertyWrapper currProp in properties)
			{
				try
				{
					// The Value getter leaves unparsable Int32 text as a string; such an entry is
					// rejected here, then reported by the catch below, and nothing is written for
					// it.
					if (currProp.Action != PropertyActionsEnum.Deleted && (currProp.ValueType == "Int32" || currProp.ValueType == "Integer") && currProp.Value is string)
						throw new FormatException("\"" + currProp.Value + "\" is not a number.");
					switch (currProp.Action)
					{
						case PropertyActionsEnum.Added:
							// Hashtable.Add throws when the key already exists, so adding a
							// duplicate key is reported rather than overwriting the entry.
							this.ItemProperties.Add(currProp.Key, currProp.Value);
							UpdateItem();
							break;

						case PropertyActionsEnum.Deleted:
							this.ItemProperties[currProp.Key] = null;
							this.ItemProperties.Remove(currProp.Key);
							UpdateItem();
							break;

						case PropertyActionsEnum.Edited:
							// A value cleared to null in the grid is stored as an empty string.
							if (currProp.Value != null)
								this.ItemProperties[currProp.Key] = currProp.Value;
							else
								this.ItemProperties[currProp.Key] = "";
							UpdateItem();
							break;
					}
				}
				catch (Exception ex)
				{
					MessageBox.Show(string.Format("{0}: {1}", currProp.Key, ex.Message));
				}
			}
		}
		/// <summary>
		/// Persists the property bag after each single change. For a list, the properties belong to
		/// its root folder, so the root folder is updated rather than the list itself.
		/// </summary>
		protected void UpdateItem()
		{
			if (_selectedObject != null)
			{
				if (_selectedObject is SPWeb)
				{
					SPWeb currItem = (SPWeb)_selectedObject;
					currItem.Update();
				}
				else if (_selectedObject is SPList)
				{
					SPList currItem = (SPList)_selectedObject;
					currItem.RootFolder.Update();
				}
				else if (_selectedObject is SPFolder)
				{
					SPFolder currItem = (SPFolder)_selectedObject;
					currItem.Update();
				}
			}
		}
		/// <summary>
		/// Rows read from the server keep their Key and ValueType columns fixed, and rows marked
		/// Deleted cannot be edited at all, while added rows stay fully editable. currentItem is
		/// null on the empty new-row line.
		/// </summary>
		private void grdResults_CellBeginEdit(object sender, DataGridViewCellCancelEventArgs e)
		{
			var currentRow = grdResults.Rows[e.RowIndex];
			var currentItem = ((PropertyWrapper)currentRow.DataBoundItem);

			if ((currentItem != null) && 
				(currentItem.Action != PropertyActionsEnum.Added))
			{
				if ((grdResults.Columns[e.ColumnIndex].Name == "ValueType") ||
					(grdResults.Columns[e.ColumnIndex].Name == "Key"))
					e.Cancel = true;

				if (currentItem.Action == PropertyActionsEnum.Deleted)
					e.Cancel = true;

			}

			if (!e.Cancel)
				isDirty = true;

		}
		/// <summary>
		/// Sets the row colour and state after an edit: light green for added rows and yellow for
		/// others. A NoAction row becomes Edited on its first edit.
		/// </summary>
		private void grdResults_CellEndEdit(object sender, DataGridViewCellEventArgs e)
		{
			var currentRow = grdResults.Rows[e.RowIndex];

			var currentItem = ((PropertyWrapper)currentRow.DataBoundItem);

			Color currColor = Color.Yellow;

			if (currentItem != null)
			{
				switch (currentItem.Action)
				{
					case PropertyActionsEnum.NoAction:
						currentItem.Action = PropertyActionsEnum.Edited;
						break;
					case PropertyActionsEnum.Added:
						currColor = Color.LightGreen;
						break;
					case PropertyActionsEnum.Deleted:
						break;
					case PropertyActionsEnum.Edited:
						currentItem.Action = PropertyActionsEnum.Edited;
						break;
					default:
						currentItem.Action = PropertyActionsEnum.Edited;
						break;
				}

				foreach (DataGridViewCell currCell in currentRow.Cells)
				{
					currCell.Style.BackColor = currColor;
				}
			}


		}
		/// <summary>
		/// A row added in this session is really removed, since it was never written, and the dirty
		/// flag is left unchanged. Any other row is kept, marked Deleted and painted pink, and the
		/// removal is cancelled so the row stays visible until OK. Answering No cancels the
		/// deletion.
		/// </summary>
		private void grdResults_UserDeletingRow(object sender, DataGridViewRowCancelEventArgs e)
		{
			var currentItem = ((PropertyWrapper)e.Row.DataBoundItem);

			if (MessageBox.Show("Are you sure?", "Delete Property", MessageBoxButtons.YesNo) == DialogResult.Yes)
			{
				if (currentItem.Action != PropertyActionsEnum.Added)
				{
					currentItem.Action = PropertyActionsEnum.Deleted;
					foreach (DataGridViewCell currCell in e.Row.Cells)
					{
						currCell.Style.BackColor = Color.Pink;
					}
					e.Cancel = true;
					isDirty = true;
				}
			}
			else
				e.Cancel = true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}


		private void InitializeComponent()
		{
			this.grdResults = new System.Windows.Forms.DataGridView();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnOK = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.grdResults)).BeginInit();
			this.SuspendLayout();
			// 
			// grdResults
			// 
			this.grdResults.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.grdResults.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.grdResults.Location = new System.Drawing.Point(1, 2);
			this.grdResults.Name = "grdResults";
			this.grdResults.Size = new System.Drawing.Size(487, 286);
			this.grdResults.TabIndex = 1;
			this.grdResults.CellBeginEdit += new System.Windows.Forms.DataGridViewCellCancelEventHandler(this.grdResults_CellBeginEdit);
			this.grdResults.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.grdResults_CellEndEdit);
			this.grdResults.UserDeletingRow += new System.Windows.Forms.DataGridViewRowCancelEventHandler(this.grdResults_UserDeletingRow);
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(246, 294);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 4;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// btnOK
			// 
			this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
			this.btnOK.Location = new System.Drawing.Point(154, 294);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 3;
			this.btnOK.Text = "OK";
			this.btnOK.UseVisualStyleBackColor = true;
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			// 
			// DialogObjectPropertiesForm
			// 
			this.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(488, 321);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.grdResults);
			this.Name = "DialogObjectPropertiesForm";
			this.Text = "Object Properties";
			this.Load += new System.EventHandler(this.DialogObjectPropertiesForm_Load);
			((System.ComponentModel.ISupportInitialize)(this.grdResults)).EndInit();
			this.ResumeLayout(false);

		}

		#region IComparer<T> Members

		/// <summary>
		/// Compares two objects by a property named at construction, read through reflection;
		/// Descending swaps the operands.
		/// </summary>
		public sealed class GenericComparer<T> : System.Collections.Generic.IComparer<T>
		{
			public enum SortOrder
			{
				Ascending,
				Descending
			}

			private string sortColumn;
			private SortOrder sortingOrder;

			public GenericComparer(string sortColumn, SortOrder sortingOrder)
			{
				this.sortColumn = sortColumn;
				this.sortingOrder = sortingOrder;
			}

			public string SortColumn
			{
				get
				{
					return sortColumn;
				}
			}

			public SortOrder SortingOrder
			{
				get
				{
					return sortingOrder;
				}
			}

			public int Compare(T x, T y)
			{
				// sortColumn must name a public property of T whose values are non-null and
				// implement IComparable; the property is looked up again on every comparison.
				PropertyInfo sortBy = typeof(T).GetProperty(sortColumn);
				IComparable xValue = (IComparable)sortBy.GetValue(x, null);
				IComparable yValue = (IComparable)sortBy.GetValue(y, null);
				if (sortingOrder == SortOrder.Ascending)
				{
					return xValue.CompareTo(yValue);
				}
				else
				{
					return yValue.CompareTo(xValue);
				}
			}
		}

		#endregion
	}
}
