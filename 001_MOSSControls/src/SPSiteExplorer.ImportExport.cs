/*
 * Exports SharePoint lists, list items and item versions into an XML document and saves it to a
 * file the user picks. It also imports columns, content types or lists from such a file into the
 * web that owns the selected tree node. Import loads the file, reads the name of the root's first
 * child and hands the whole document to ImportContentType, ImportColumn or ImportList, and each of
 * these reads tvItems.SelectedNode to find its target web before walking the root's children. The
 * open and save dialogs share OpenSaveFilePath, so each dialog starts in the folder chosen last.
 * Remove deletes either every checked node, asking for each one and refreshing the tree once at
 * the end, or just the selected node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Xml;
using System.IO;
using System.Security;
using System.Security.Permissions;
using System.Text;
using System.Web;
using System.Web.Services;
using System.Web.Services.Protocols;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Navigation;
using Microsoft.Office.Workflow.Tasks;

namespace MOSSControls
{
    public partial class SPSiteExplorer : UserControl
    {
            #region "Export/Import specific methods"
            /// <summary>
            /// Appends one List element under the document root. When a document is passed in, the
            /// element goes into it and the method returns null. When null is passed, a new
            /// document from CreateXMLDoc is filled and returned. With ExportListUseSchemaXML set,
            /// the element holds the list's full SchemaXml; otherwise it carries selected list
            /// settings as attributes plus FieldRefs and ContentTypes children.
            /// </summary>
            protected XmlDocument ExportList(SPList list, XmlDocument doc)
            {
                // isDocNull ends up false only when this call created the document, and the return
                // statement at the end depends on it.
                bool isDocNull = true;
                if (doc == null)
                {
                    doc = this.CreateXMLDoc();
                    isDocNull = false;
                }
                // New elements go under the root element, so CreateXMLDoc must return a document
                // that already has a DocumentElement. Each call adds one more child, so many lists
                // can share one file.
                XmlElement xItems = doc.DocumentElement;

                XmlElement xList = null;
                XmlElement xFieldRefs = null;
                XmlElement xContentTypes = null;
                XmlElement xTmp = null;

                xList = doc.CreateElement("List");
                if (this.ExportListUseSchemaXML)
                {
                    // The schema becomes the inner content, so the schema's own List element ends
                    // up nested inside this wrapper List element and does not replace it.
                    xList.InnerXml = list.SchemaXml;
                    xItems.AppendChild(xList);
                }
                else
                {
                    // The schema is parsed only to read its ServerTemplate attribute. A schema
                    // without that attribute makes the Value access below throw.
                    XmlDocument xSchema = new XmlDocument();
                    xSchema.LoadXml(list.SchemaXml);

                    // These attribute names are the ones ImportList reads back. ImportList reads
                    // ServerTemplate and ContentTypesEnabled without a null check, and it needs
                    // Title, Description and FeatureId to create the list; the other settings are
                    // optional on import.
                    xList.SetAttribute("ID", XMLHelper.AddBrackets(list.ID.ToString()));
                    xList.SetAttribute("Title", list.Title);
                    xList.SetAttribute("Description", list.Description);
                    xList.SetAttribute("FeatureId", list.TemplateFeatureId.ToString());
                    xList.SetAttribute("ServerTemplate", xSchema.DocumentElement.Attributes["ServerTemplate"].Value);
                    xList.SetAttribute("OnQuickLaunch", list.OnQuickLaunch.ToString());
                    xList.SetAttribute("ContentTypesEnabled", list.ContentTypesEnabled.ToString());
                    // RootFolder.Url is the list's folder path within the web. ImportList uses it
                    // as the new list's URL in place of its Lists/Title default.
                    xList.SetAttribute("Url", list.RootFolder.Url);
                    xList.SetAttribute("EnableFolderCreation", list.EnableFolderCreation.ToString());
                    xList.SetAttribute("EnableSyndication", list.EnableSyndication.ToString());
                    xList.SetAttribute("AllowEveryoneViewItems", list.AllowEveryoneViewItems.ToString());
                    xList.SetAttribute("NoCrawl", list.NoCrawl.ToString());
                    xList.SetAttribute("EnableAttachments", list.EnableAttachments.ToString());
                    xList.SetAttribute("EnableVersioning", list.EnableVersioning.ToString());
                    xList.SetAttribute("EnableMinorVersions", list.EnableMinorVersions.ToString());
                    xList.SetAttribute("EnableModeration", list.EnableModeration.ToString());
                    // MajorVersionLimit is written here, but ImportList does not read it back.
                    xList.SetAttribute("MajorVersionLimit", list.MajorVersionLimit.ToString());
                    xList.SetAttribute("ForceCheckout", list.ForceCheckout.ToString());
                    // The "d" format writes the enum as its number. ImportList parses that back
                    // with int.Parse and a cast to DraftVisibilityType, which would fail on the
                    // name form.
                    xList.SetAttribute("DraftVersionVisibility", list.DraftVersionVisibility.ToString("d"));

                    xItems.AppendChild(xList);

                    xFieldRefs = doc.CreateElement("FieldRefs");
                    xList.AppendChild(xFieldRefs);

                    // ImportList does not read FieldRefs; only the ContentTypes child is used when
                    // a list is imported.
                    foreach (SPField field in list.Fields)
                    {
                        if (!field.Hidden)
                        {
                            xTmp = doc.CreateElement("FieldRef");
                            xTmp.SetAttribute("ID", XMLHelper.AddBrackets(field.Id.ToString()));
                            xTmp.SetAttribute("Name", field.StaticName);
                            xTmp.SetAttribute("DisplayName", field.Title);
                            // This is always False here, because hidden fields are filtered out
                            // above.
                            xTmp.SetAttribute("Hidden", field.Hidden.ToString());
                            xTmp.SetAttribute("Required", field.Required.ToString());

                            xFieldRefs.AppendChild(xTmp);
                        }
                    }
                    xContentTypes = doc.CreateElement("ContentTypes");
                    xList.AppendChild(xContentTypes);

                    // Hidden content types are skipped. ImportList matches each exported content
                    // type by its Name, not by the ID written here.
                    foreach (SPContentType ct in list.ContentTypes)
                    {
                        if (!ct.Hidden)
                        {
                            xTmp = doc.CreateElement("ContentType");
                            xTmp.SetAttribute("ID", XMLHelper.AddBrackets(ct.Id.ToString()));
                            xTmp.SetAttribute("Name", ct.Name);

                            xContentTypes.AppendChild(xTmp);
                        }
                    }
                }
                // For example, ExportList(list, null) returns a new document holding one List
                // element. ExportList(list, existingDoc) returns null and leaves the List element
                // in existingDoc.
                return (isDocNull ? null : doc);
            }
            /// <summary>
            /// Writes one ListItem element whose Field children carry each field's static name,
            /// title, type and current value as text. The document rule is the same as in
            /// ExportList: a passed-in document is filled and null is returned, and a null one is
            /// replaced by a new document that is returned. Every field in the item's collection is
            /// written, hidden ones included.
            /// </summary>
            protected XmlDocument ExportListItem(SPListItem spItem, XmlDocument doc)
            {
                bool isDocNull = true;
                if (doc == null)
                {
                    doc = this.CreateXMLDoc();
                    isDocNull = false;
                }
                XmlElement xItems = doc.DocumentElement;

                XmlElement xListItem = null;
                XmlElement xField = null;
                XmlElement xValue = null;

                xListItem = doc.CreateElement("ListItem");
                foreach (SPField field in spItem.Fields)
                {
                    xField = doc.CreateElement("Field");
                    xField.SetAttribute("Name", field.StaticName);
                    xField.SetAttribute("DisplayName", field.Title);
                    xField.SetAttribute("Type", field.Type.ToString());

                    xValue = doc.CreateElement("Value");
                    // A field with no value on this item makes ToString throw on null. The catch
                    // then leaves the Value element empty, so a missing value and an empty string
                    // look the same in the output.
                    try
                    {
                        // Values are looked up by static name and written with ToString, so the
                        // text is whatever the stored value's ToString gives; only the Type
                        // attribute records the field type.
                        xValue.InnerText = spItem[field.StaticName].ToString();
                    }
                    catch (Exception ex)
                    {
                    }
                    xField.AppendChild(xValue);

                    xListItem.AppendChild(xField);
                }
                // The ListItem element is appended only after all its fields are built. A throw
                // from a field attribute therefore leaves no partial item in the document.
                xItems.AppendChild(xListItem);

                return (isDocNull ? null : doc);
            }
            /// <summary>
            /// Produces the same layout as ExportListItem, but the values come from one stored
            /// version of the item. This lets an item and its versions be written into one document
            /// with the same shape.
            /// </summary>
            protected XmlDocument ExportListItemVersion(SPListItemVersion spItemVersion, XmlDocument doc)
            {
                bool isDocNull = true;
                if (doc == null)
                {
                    doc = this.CreateXMLDoc();
                    isDocNull = false;
                }
                XmlElement xItems = doc.DocumentElement;

                XmlElement xListItem = null;
                XmlElement xField = null;
                XmlElement xValue = null;

                xListItem = doc.CreateElement("ListItem");
                foreach (SPField field in spItemVersion.Fields)
                {
                    xField = doc.CreateElement("Field");
                    xField.SetAttribute("Name", field.StaticName);
                    xField.SetAttribute("DisplayName", field.Title);
                    xField.SetAttribute("Type", field.Type.ToString());

                    xValue = doc.CreateElement("Value");
                    try
                    {
                        // A version may have no value for a field that exists now. The resulting
                        // throw is swallowed and the Value element stays empty.
                        xValue.InnerText = spItemVersion[field.StaticName].ToString();
                    }
                    catch (Exception ex)
                    {
                    }
                    xField.AppendChild(xValue);

                    xListItem.AppendChild(xField);
                }
                xItems.AppendChild(xListItem);

                return (isDocNull ? null : doc);
            }
            /// <summary>
            /// Shows a save dialog filtered to XML files and returns the chosen path, or an empty
            /// string when none was chosen. The starting folder is OpenSaveFilePath, which is set
            /// to the application's startup folder the first time it is empty. ImportFileName uses
            /// the same property, so opening and saving start in the same place.
            /// </summary>
            protected string ExportFileName()
            {
                string fileName = "";
                using (SaveFileDialog sfd = new SaveFileDialog())
                {
                    sfd.Filter = "XML Files (*.xml)|*.xml";
                    // Length is read directly, so OpenSaveFilePath must not be null at this point.
                    if (this.OpenSaveFilePath.Length == 0)
                        this.OpenSaveFilePath = Application.StartupPath;
                    sfd.InitialDirectory = this.OpenSaveFilePath;
                    // The dialog result is not checked. A cancelled dialog leaves FileName empty,
                    // and the test below then returns an empty string.
                    sfd.ShowDialog(this);

                    if (sfd.FileName.Length > 0)
                    {
                        fileName = sfd.FileName;
                        // The file's folder is stored as the next starting directory.
                        this.OpenSaveFilePath = Path.GetDirectoryName(Path.GetFullPath(sfd.FileName));
                    }
                }
                return fileName;
            }
            /// <summary>
            /// Asks for a path and writes doc there. A cancelled dialog gives an empty name, and
            /// the overload below then writes nothing.
            /// </summary>
            public void SaveExportFile(XmlDocument doc)
            {
                SaveExportFile(ExportFileName(), doc);
            }
            /// <summary>
            /// A null or empty name skips the save without any message. Save errors, such as a
            /// denied path, appear in a message box and do not reach the caller.
            /// </summary>
            public void SaveExportFile(string fileName, XmlDocument doc)
            {
                try
                {
                    // The wait cursor is set before the save, and the finally block resets it
                    // whether or not the save fails.
                    Cursor.Current = Cursors.WaitCursor;
                    if (!string.IsNullOrEmpty(fileName))
                        doc.Save(fileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
            }
            /// <summary>
            /// Expects the file's root element to hold children of one kind. Only the first child's
            /// name chooses the importer, and that importer then walks all the children as that
            /// kind. preview is passed through, so the importer runs its checks without creating
            /// anything. The returned document is empty when the dialog is cancelled, and loaded
            /// otherwise, even if the import itself failed.
            /// </summary>
            public XmlDocument Import(Boolean preview)
            {
                string fileName = "";
                // doc is created before the dialog opens, so a document is returned even when no
                // file is picked.
                XmlDocument doc = new XmlDocument();
                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    fileName = ImportFileName();
                    if (fileName.Length > 0)
                    {
                        doc.Load(fileName);
                        // A root with no children gives null here, and position.Name then throws.
                        // A first child that is a comment fails the cast to XmlElement. Both
                        // errors reach the catch below.
                        XmlElement position = (XmlElement)doc.DocumentElement.ChildNodes[0];
                        switch (position.Name)
                        {
                            case "ContentType":
                                ImportContentType(doc, preview);
                                // Each importer reads the current selection itself; the tree is
                                // refreshed afterwards so the new items appear.
                                RefreshTree();
                                break;

                            case "Field":
                                ImportColumn(doc, preview);
                                RefreshTree();
                                break;

                            case "List":
                                ImportList(doc, preview);
                                RefreshTree();
                                break;

                            default:
                                MessageBox.Show("Invalid selected node.\nContentType, Field & List node types are allowed");
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Load errors, such as malformed XML, and the first-child errors above are
                    // shown here, and RefreshTree is then skipped.
                    MessageBox.Show(ex.ToString());
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
                return doc;
            }
            /// <summary>
            /// Works like ExportFileName but with an open dialog: the same XML filter, the same
            /// shared starting folder, and an empty string when no file was chosen.
            /// </summary>
            protected string ImportFileName()
            {
                string fileName = "";
                using (OpenFileDialog ofd = new OpenFileDialog())
                {
                    ofd.Filter = "XML Files (*.xml)|*.xml";
                    if (this.OpenSaveFilePath.Length == 0)
                        this.OpenSaveFilePath = Application.StartupPath;
                    ofd.InitialDirectory = this.OpenSaveFilePath;
                    ofd.ShowDialog(this);

                    if (ofd.FileName.Length > 0)
                    {
                        fileName = ofd.FileName;
                        // Storing the folder makes the next open or save dialog start where this
                        // one ended.
                        this.OpenSaveFilePath = Path.GetDirectoryName(Path.GetFullPath(ofd.FileName));
                    }
                }
                return fileName;
            }

                /// <summary>
                /// Creates site columns in the web that owns the selected "Columns", "Web Columns"
                /// or "Columns Group" node. With no such node selected, nothing happens. Each Field element
                /// is handled on its own, so one failure is reported and the loop moves on. With
                /// preview set, existence and type checks run and their messages appear, but
                /// nothing is created.
                /// </summary>
                public void ImportColumn(XmlDocument doc, Boolean preview)
                {
                    // web stays null unless the selection matches one of the column nodes. In that
                    // case the method does nothing and shows no message.
                    SPWeb web = null;
                    try
                    {
                        if (tvItems.SelectedNode != null)
                        {
                            // The Tag's text is compared with the group labels. A selected node
                            // with a null Tag throws here and lands in the outer catch.
                            if (tvItems.SelectedNode.Tag.ToString() == "Columns" || tvItems.SelectedNode.Tag.ToString() == "Web Columns" || tvItems.SelectedNode.Tag.ToString() == "Columns Group")
                            {
                                Cursor.Current = Cursors.WaitCursor;
                                // For Columns and Web Columns nodes, the owning web is the
                                // parent's Tag. A Columns Group node sits one level lower, so its
                                // grandparent's Tag is used. Any other layout leaves web null.
                                if (tvItems.SelectedNode.Parent.Tag is SPWeb)
                                    web = (SPWeb)tvItems.SelectedNode.Parent.Tag;
                                else if (tvItems.SelectedNode.Tag.ToString() == "Columns Group")
                                    web = tvItems.SelectedNode.Parent.Parent.Tag as SPWeb;

                                if (web != null)
                                {
                                    Boolean exists;
                                    Boolean invalidType;
                                    SPFieldTypeDefinition fieldType;
                                    Boolean proceed;
                                    // Every child of the root is cast to XmlElement. A comment
                                    // node among the Field elements throws outside the per-field
                                    // try, which stops the loop through the outer catch.
                                    foreach (XmlElement xField in doc.DocumentElement.ChildNodes)
                                    {
                                        try
                                        {
                                            // The flags are reset for each element, so one field's
                                            // result does not carry over to the next.
                                            exists = false;
                                            invalidType = false;
                                            try
                                            {
                                                // A Field without a StaticName attribute makes the
                                                // indexer return null and .Value throw, and the
                                                // catch then checks the Name attribute.
                                                // AvailableFields also holds columns from parent
                                                // webs, so a column defined higher up counts as
                                                // existing too.
                                                exists = web.AvailableFields.ContainsField(xField.Attributes["StaticName"].Value);
                                            }
                                            catch
                                            {
                                                exists = web.AvailableFields.ContainsField(xField.Attributes["Name"].Value);
                                            }

                                            // A Field without a Type attribute skips this check,
                                            // and AddFieldAsXml alone decides whether the type is
                                            // acceptable.
                                            if (xField.Attributes["Type"] != null)
                                            {
                                                try
                                                {
                                                    // An unknown type name counts as invalid whether the
                                                    // indexer returns null or throws.
                                                    fieldType = web.FieldTypeDefinitionCollection[xField.Attributes["Type"].Value];
                                                    if (fieldType == null)
                                                        invalidType = true;
                                                }
                                                catch (Exception exFieldTypeDefinition)
                                                {
                                                    invalidType = true;
                                                }
                                            }

                                            // An existing column is reported before a type error,
                                            // and either one ends the work on this element. The
                                            // same messages also appear in preview.
                                            if (exists)
                                                MessageBox.Show(string.Format("Field already exists:\n{0}", xField.OuterXml));
                                            else if (invalidType) MessageBox.Show(string.Format("Invalid type definition:\n{0}", xField.OuterXml));
                                            else
                                            {
                                                // Version is removed before the field is created.
                                                // This also runs in preview, so the document that
                                                // Import returns is changed. RemoveNamedItem does
                                                // nothing when Version is absent.
                                                if (xField.OuterXml.IndexOf("Version=\"") > -1)
                                                    xField.Attributes.RemoveNamedItem("Version");

                                                // Preview stops here: the checks and messages have
                                                // run, but nothing is created and no lookup dialog
                                                // opens.
                                                if (!preview)
                                                {
                                                    proceed = true;
                                                    // A lookup column points at a list by ID, and list
                                                    // IDs differ between webs, so the user picks a
                                                    // target list. The test runs on lowercased OuterXml,
                                                    // so type="Lookup" in any casing matches.
                                                    if (xField.OuterXml.ToLower().IndexOf("type=\"lookup\"") > -1)
                                                    {
                                                        DialogSelectLookupListForm frm = new DialogSelectLookupListForm();
                                                        frm.Web = web;
                                                        // The label uses both DisplayName and Name, so a
                                                        // lookup element that lacks either one throws here
                                                        // and is reported as a field that could not be
                                                        // created.
                                                        frm.FieldName = string.Format(" - {0} [{1}]", xField.Attributes["DisplayName"].Value, xField.Attributes["Name"].Value);
                                                        DialogResult result = frm.ShowDialog(this.ParentForm);
                                                        // Cancelling the dialog sets proceed to false, so
                                                        // the lookup column is skipped without a message.
                                                        proceed = (result == DialogResult.OK);
                                                        if (proceed)
                                                        {
                                                            // If OK is pressed but no list was picked, the
                                                            // column is still created with its exported List and
                                                            // WebId values. When a list is picked, both
                                                            // attributes must already exist on the element,
                                                            // because their Value is set directly.
                                                            if (!string.IsNullOrEmpty(frm.SelectedList) && frm.SelectedListId != Guid.Empty)
                                                            {
                                                                xField.Attributes["List"].Value = XMLHelper.AddBrackets(frm.SelectedListId.ToString());
                                                                xField.Attributes["WebId"].Value = web.ID.ToString();
                                                            }
                                                        }
                                                        // The form is closed and disposed after both OK and
                                                        // cancel.
                                                        frm.Close();
                                                        frm.Dispose();
                                                    }
                                                    // When the file has a default namespace, the
                                                    // element's OuterXml carries an xmlns declaration.
                                                    // It is stripped so that AddFieldAsXml receives a
                                                    // bare Field element. With no namespace the search
                                                    // text is xmlns="", which is normally absent, so the
                                                    // XML is left unchanged.
                                                    string schemaXml = xField.OuterXml.Replace(string.Format(" xmlns=\"{0}\"", xField.NamespaceURI), "");
                                                    Debug.WriteLine("SchemaXml: " + schemaXml);
                                                    // The column is added to this web's own Fields, even
                                                    // when the web was reached through a group node.
                                                    if (proceed)
                                                        web.Fields.AddFieldAsXml(schemaXml);
                                                }
                                            }
                                        }
                                        catch (Exception exField)
                                        {
                                            // Each element has its own catch, so a failure shows
                                            // that Field's XML with the error and the loop moves
                                            // on to the next element.
                                            MessageBox.Show(string.Format("Can't create field:\n{0}\nError: {1}", xField.OuterXml, exField.ToString()));
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                    finally
                    {
                        Cursor.Current = Cursors.Default;
                    }
                }
                /// <summary>
                /// Creates content types in the web that owns the selected "Content Types", "Web
                /// Content Types" or "CTs Group" node. The parent is found by BaseType ID first, then by
                /// BaseTypeName. The first child's children are read as field references and linked
                /// only when a column of that name is already available in the web.
                /// </summary>
                public void ImportContentType(XmlDocument doc, Boolean preview)
                {
                    SPWeb web = null;
                    try
                    {
                        if (tvItems.SelectedNode != null)
                        {
                            if (tvItems.SelectedNode.Tag.ToString() == "Content Types" || tvItems.SelectedNode.Tag.ToString() == "Web Content Types" || tvItems.SelectedNode.Tag.ToString() == "CTs Group")
                            {
                                Cursor.Current = Cursors.WaitCursor;
                                // The node handling matches ImportColumn: the parent's Tag is used
                                // for the top-level nodes, and the grandparent's Tag for a CTs
                                // Group node.
                                if (tvItems.SelectedNode.Parent.Tag is SPWeb)
                                    web = (SPWeb)tvItems.SelectedNode.Parent.Tag;
                                else if (tvItems.SelectedNode.Tag.ToString() == "CTs Group")
                                    web = tvItems.SelectedNode.Parent.Parent.Tag as SPWeb;

                                if (web != null)
                                {
                                    SPContentType parent;
                                    SPContentType item;
                                    Boolean updated;
                                    // Only the inner try blocks catch errors per element. An error
                                    // elsewhere in this body ends the loop and skips all later
                                    // ContentType elements through the outer catch.
                                    foreach (XmlElement xCT in doc.DocumentElement.ChildNodes)
                                    {
                                        // BaseType must be present as a content type ID string; a
                                        // missing attribute throws and ends the loop. When this
                                        // lookup leaves parent null, the name lookup below is
                                        // tried.
                                        parent = web.AvailableContentTypes[new SPContentTypeId(xCT.Attributes["BaseType"].Value)];
                                        try
                                        {
                                            if (xCT.Attributes["BaseTypeName"] != null && parent == null)
                                                parent = web.AvailableContentTypes[xCT.Attributes["BaseTypeName"].Value];
                                        }
                                        catch (Exception exSPContentType)
                                        {
                                            // This exception is not caught inside the loop. It
                                            // stops all later ContentType elements and reaches the
                                            // outer message box.
                                            throw new Exception(string.Format("Base content type does not exist: {0}", xCT.Attributes["BaseTypeName"].Value));
                                        }

                                        // The new type object is built under parent before the
                                        // name is checked. It becomes part of the web only when
                                        // Add runs below.
                                        item = new SPContentType(parent, web.ContentTypes, xCT.Attributes["Name"].Value);

                                        updated = false;
                                        // An empty Name skips the element with a message. Once a
                                        // name is present, Description, Group, Sealed, Hidden and
                                        // ReadOnly are all required, and the three flags must
                                        // parse as True or False.
                                        if (xCT.Attributes["Name"].Value.Length > 0)
                                        {
                                            item.Description = xCT.Attributes["Description"].Value;
                                            item.Group = xCT.Attributes["Group"].Value;
                                            item.Sealed = bool.Parse(xCT.Attributes["Sealed"].Value);
                                            item.Hidden = bool.Parse(xCT.Attributes["Hidden"].Value);
                                            item.ReadOnly = bool.Parse(xCT.Attributes["ReadOnly"].Value);

                                            // In preview the object is configured and field links
                                            // are attached to it in memory, but nothing is added
                                            // or saved.
                                            if (!preview)
                                            {
                                                try
                                                {
                                                    web.ContentTypes.Add(item);
                                                    updated = true;
                                                }
                                                catch (Exception ex)
                                                {
                                                    MessageBox.Show(ex.ToString());
                                                }
                                            }

                                            // Only the first child element is treated as the
                                            // container of field references. Its children need
                                            // Name and DisplayName attributes; Required and Hidden
                                            // are optional and are ignored when missing or not
                                            // parsable.
                                            if (xCT.ChildNodes.Count > 0)
                                            {
                                                foreach (XmlElement xField in xCT.ChildNodes[0].ChildNodes)
                                                {
                                                    // A reference whose column is not available in the
                                                    // web is skipped without a message, so the content
                                                    // type is created with fewer fields instead of
                                                    // failing.
                                                    if (web.AvailableFields.ContainsField(xField.Attributes["Name"].Value))
                                                    {
                                                        SPFieldLink fieldLink = new SPFieldLink(web.AvailableFields.GetField(xField.Attributes["Name"].Value));
                                                        fieldLink.DisplayName = xField.Attributes["DisplayName"].Value;
                                                        try
                                                        {
                                                            fieldLink.Required = bool.Parse(xField.Attributes["Required"].Value);
                                                        }
                                                        catch { }
                                                        try
                                                        {
                                                            fieldLink.Hidden = bool.Parse(xField.Attributes["Hidden"].Value);
                                                        }
                                                        catch { }
                                                        try
                                                        {
                                                            // Any failure to add a single link is skipped, so
                                                            // the remaining links can still be attached.
                                                            item.FieldLinks.Add(fieldLink);
                                                        }
                                                        catch { }
                                                    }
                                                }
                                            }

                                            // The links are added after ContentTypes.Add, so
                                            // Update is what saves them, and true pushes the
                                            // change down to types derived from this one. Update
                                            // runs only when Add succeeded, so a failed Add does
                                            // not also produce an update error.
                                            if (!preview && updated)
                                            {
                                                try
                                                {
                                                    item.Update(true);
                                                }
                                                catch (Exception ex)
                                                {
                                                    MessageBox.Show(ex.ToString());
                                                }
                                            }
                                        }
                                        else
                                            MessageBox.Show(string.Format("CT has no name defined.\n{0}", xCT.OuterXml));
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                    finally
                    {
                        Cursor.Current = Cursors.Default;
                    }
                }

                /// <summary>
                /// Creates lists in the web whose Lists node is selected, one list per child of the
                /// root. It then applies the exported settings and replaces the new list's content
                /// types with the exported ones, matched by name. In preview this method does
                /// nothing at all: unlike the other importers it runs no checks and shows no
                /// messages. A Lists node whose parent Tag is not an SPWeb leaves web null, so
                /// nothing happens.
                /// </summary>
                public void ImportList(XmlDocument doc, Boolean preview)
                {
                    SPWeb web = null;
                    try
                    {
                        if (tvItems.SelectedNode != null)
                        {
                            if (tvItems.SelectedNode.Tag.ToString() == "Lists")
                            {
                                Cursor.Current = Cursors.WaitCursor;
                                if (tvItems.SelectedNode.Parent.Tag is SPWeb)
                                    web = (SPWeb)tvItems.SelectedNode.Parent.Tag;

                                if (web != null)
                                {
                                    SPList list;
                                    Guid result;
                                    SPListTemplate slt;
                                    string url;
                                    // Each root child is read as a List element in the attribute
                                    // layout that ExportList writes when ExportListUseSchemaXML is
                                    // off. A wrapper element without a ServerTemplate attribute
                                    // throws in the try below and is reported there.
                                    foreach (XmlElement xList in doc.DocumentElement.ChildNodes)
                                    {
                                        if (!preview)
                                        {
                                            // new Guid() equals Guid.Empty and means no list was
                                            // created. It keeps that value when the template is
                                            // missing or Add throws.
                                            result = new Guid();
                                            try
                                            {
                                                slt = null;
                                                // The numeric ServerTemplate and the web's language
                                                // are passed to GetListTemplate, and its result is
                                                // used as the key into web.ListTemplates.
                                                string listTemplate = GetListTemplate(int.Parse(xList.Attributes["ServerTemplate"].Value), web.Language);
                                                try
                                                {
                                                    // A name the web does not offer makes the indexer
                                                    // throw. The message below reports it and slt stays
                                                    // null, so no list is created.
                                                    slt = web.ListTemplates[listTemplate];
                                                }
                                                catch (Exception exSPListTemplateStr)
                                                {
                                                    MessageBox.Show(string.Format("ListTemplate '{0} - {1}' not found for language {2}", xList.Attributes["ServerTemplate"].Value, listTemplate, web.Language));
                                                }

                                                if (slt != null)
                                                {
                                                    // Lists/Title is the default URL. The exported Url
                                                    // is the web-relative root folder path and
                                                    // replaces it when present.
                                                    url = string.Format("Lists/{0}", xList.Attributes["Title"].Value);
                                                    if (xList.Attributes["Url"] != null)
                                                        url = xList.Attributes["Url"].Value;

                                                    // The arguments are title, description, URL, feature
                                                    // ID as text, the template number, and the
                                                    // ServerTemplate text again as the document template
                                                    // type. Title, Description and FeatureId must be
                                                    // present; a missing one throws and is caught below.
                                                    result = web.Lists.Add(xList.Attributes["Title"].Value, xList.Attributes["Description"].Value, url, xList.Attributes["FeatureId"].Value, int.Parse(xList.Attributes["ServerTemplate"].Value), xList.Attributes["ServerTemplate"].Value);
                                                }
                                            }
                                            catch (Exception exSPList)
                                            {
                                                // Every failure in this try, including a missing
                                                // attribute or a bad number, shows this same message
                                                // together with the exception text. The exception
                                                // text is what tells the cases apart.
                                                MessageBox.Show(string.Format("List already exists:\n{0}\n{1}", exSPList.ToString(), xList.OuterXml));
                                            }

                                            if (result != new Guid())
                                            {
                                                // Add returns only the new list's ID, so the list is
                                                // fetched by that ID before its settings are
                                                // applied.
                                                list = web.Lists[result];
                                                // ContentTypesEnabled is read without a null check,
                                                // so it must be present. A missing or unparsable
                                                // value throws outside the per-list try and stops
                                                // the remaining lists through the outer catch. Each
                                                // of the other settings is applied only when its
                                                // attribute exists.
                                                list.ContentTypesEnabled = bool.Parse(xList.Attributes["ContentTypesEnabled"].Value);
                                                if(xList.Attributes["OnQuickLaunch"] != null)
                                                    list.OnQuickLaunch = bool.Parse(xList.Attributes["OnQuickLaunch"].Value);
                                                if (xList.Attributes["EnableFolderCreation"] != null)
                                                    list.EnableFolderCreation = bool.Parse(xList.Attributes["EnableFolderCreation"].Value);
                                                if (xList.Attributes["EnableSyndication"] != null)
                                                    list.EnableSyndication = bool.Parse(xList.Attributes["EnableSyndication"].Value);
                                                if (xList.Attributes["AllowEveryoneViewItems"] != null)
                                                    list.AllowEveryoneViewItems = bool.Parse(xList.Attributes["AllowEveryoneViewItems"].Value);
                                                if (xList.Attributes["NoCrawl"] != null)
                                                    list.NoCrawl = bool.Parse(xList.Attributes["NoCrawl"].Value);
                                                if (xList.Attributes["EnableAttachments"] != null)
                                                    list.EnableAttachments = bool.Parse(xList.Attributes["EnableAttachments"].Value);
                                                if (xList.Attributes["EnableVersioning"] != null)
                                                    list.EnableVersioning = bool.Parse(xList.Attributes["EnableVersioning"].Value);
                                                if (xList.Attributes["EnableMinorVersions"] != null)
                                                    list.EnableMinorVersions = bool.Parse(xList.Attributes["EnableMinorVersions"].Value);
                                                if (xList.Attributes["EnableModeration"] != null)
                                                    list.EnableModeration = bool.Parse(xList.Attributes["EnableModeration"].Value);
                                                if (xList.Attributes["ForceCheckout"] != null)
                                                    list.ForceCheckout = bool.Parse(xList.Attributes["ForceCheckout"].Value);
                                                if (xList.Attributes["DraftVersionVisibility"] != null)
                                                    list.DraftVersionVisibility = (DraftVisibilityType)int.Parse(xList.Attributes["DraftVersionVisibility"].Value);
                                                // Saving here means ContentTypesEnabled is stored
                                                // before the content type changes below.
                                                list.Update(true);

                                                // Any child element, FieldRefs included, triggers
                                                // the replacement. The list's content types are
                                                // first all deleted, and then the exported ones are
                                                // added.
                                                if (xList.ChildNodes.Count > 0)
                                                {
                                                    // The collection is copied into a List first, so the
                                                    // deletes do not change the collection while it is
                                                    // being enumerated.
                                                    foreach (SPContentType mct in list.ContentTypes.Cast<SPContentType>().ToList())
                                                    {
                                                        list.ContentTypes.Delete(mct.Id);
                                                    }

                                                    // Only the ContentTypes child is used; FieldRefs and
                                                    // any other children are ignored.
                                                    foreach (XmlElement xListElement in xList.ChildNodes)
                                                    {
                                                        if (xListElement.Name == "ContentTypes")
                                                        {
                                                            foreach (XmlElement xCT in xListElement.ChildNodes)
                                                            {
                                                                try
                                                                {
                                                                    SPContentType ct = null;
                                                                    try
                                                                    {
                                                                        // Content types are matched by Name among those
                                                                        // available to the web, parent webs included, and
                                                                        // the exported ID is not used. A name that throws is
                                                                        // reported, and a null result is skipped.
                                                                        ct = web.AvailableContentTypes[xCT.Attributes["Name"].Value];
                                                                    }
                                                                    catch (Exception exSPContentType)
                                                                    {
                                                                        MessageBox.Show(string.Format("ContentType does not exist:\n{0}", xCT.OuterXml));
                                                                    }

                                                                    if (ct != null)
                                                                        list.ContentTypes.Add(ct);
                                                                }
                                                                catch (Exception exContent)
                                                                {
                                                                    // Any Add failure shows this message, and the loop
                                                                    // continues with the next content type.
                                                                    MessageBox.Show(string.Format("ContentType already added to list:\n{0}", xCT.OuterXml));
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                                // Saves the content type changes. It also runs when
                                                // the list element has no children.
                                                list.Update(true);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                    finally
                    {
                        Cursor.Current = Cursors.Default;
                    }
                }
                /// <summary>
                /// Writes directly to the content database through the MOSS_SQL connection string
                /// from the application config. It finds the first ContentTypes row whose
                /// Definition text contains an ID attribute equal to the field's formatted ID, and
                /// replaces that row's Definition with definition, or with an empty string when
                /// definition is null. ExecuteScalar returns only the first column of the first
                /// row, so at most one row changes even when several match. Errors, such as a
                /// missing connection string, appear in a message box.
                /// </summary>
                protected void UpdateFieldDefinition(SPField field, string contentTypeId, string definition)
                {
                    try
                    {
                        using (SqlConnection connection = new SqlConnection(System.Configuration.ConfigurationManager.ConnectionStrings["MOSS_SQL"].ConnectionString))
                        {
                            connection.Open();
                            using (SqlCommand command = new SqlCommand())
                            {
                                command.Connection = connection;

                                command.CommandText = "select ContentTypeId from ContentTypes where Definition like @DefinitionPattern";
                                // The pattern wraps ID="…" with the field's formatted ID in %
                                // wildcards, so it matches a row whose Definition contains that
                                // attribute anywhere in its text.
                                command.Parameters.AddWithValue("@DefinitionPattern", string.Format("%ID=\"{0}\"%", XMLHelper.AddBrackets(field.Id.ToString())));
                                // When no row matches, ExecuteScalar returns null, and casting
                                // null to byte[] gives null, so the check below skips the update.
                                byte[] contentTypeIdByteArray = (byte[])command.ExecuteScalar();
                                if (contentTypeIdByteArray != null && contentTypeIdByteArray.Length > 0)
                                {
                                    command.CommandText = "update ContentTypes set Definition = @Definition where ContentTypeId = @ContentTypeId";
                                    // The pattern parameter from the first query stays in the
                                    // collection; the update text does not refer to it.
                                    command.Parameters.AddWithValue("@Definition", definition ?? string.Empty);
                                    // The key is bound as VarBinary, so the bytes read above are
                                    // compared exactly.
                                    SqlParameter contentTypeIdParameter = command.Parameters.Add("@ContentTypeId", SqlDbType.VarBinary);
                                    contentTypeIdParameter.Value = contentTypeIdByteArray;

                                    command.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.ToString());
                    }
                }
                /// <summary>
                /// Runs with elevated privileges and opens its own site and web objects, which are
                /// disposed on exit. In every list of the web, each lookup field whose schema List
                /// attribute equals FieldId gets LookupList set to that same value and is saved.
                /// A List attribute that is not a GUID, such as a user field's, is skipped.
                /// </summary>
                protected void UpdateList(Guid SiteId, Guid WebId, Guid FieldId)
                {

                    // The site and web are opened inside the delegate from their IDs, so they
                    // carry the elevated identity; objects opened before elevation would keep the
                    // caller's rights.
                    SPSecurity.RunWithElevatedPrivileges(delegate()
                    {
                        using (SPSite site = new SPSite(SiteId))
                        {
                            using (SPWeb web = site.OpenWeb(WebId))
                            {
                                if (web != null)
                                {
                                    foreach (SPList list in web.Lists)
                                    {
                                        foreach (SPField field in list.Fields)
                                        {
                                            // Only lookup fields are handled, and their schema is
                                            // parsed to read the raw List attribute.
                                            if (field is SPFieldLookup)
                                            {
                                                XmlDocument fieldSchema = new XmlDocument();
                                                fieldSchema.LoadXml(field.SchemaXml);
                                                if (fieldSchema.DocumentElement.HasAttribute("List"))
                                                {
                                                    Guid listId;
                                                    // TryParse keeps a List value that is not a GUID
                                                    // from throwing.
                                                    if (Guid.TryParse(fieldSchema.DocumentElement.Attributes["List"].Value, out listId) && listId == FieldId)
                                                    {
                                                        SPFieldLookup lkpField = (SPFieldLookup)field;
                                                        // LookupList is set to the value the schema already
                                                        // holds, and Update saves the field.
                                                        lkpField.LookupList = fieldSchema.DocumentElement.Attributes["List"].Value;
                                                        lkpField.Update();
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    });
                }
            #endregion
            /// <summary>
            /// When nodes are checked, each one goes to the single-node Remove in batch mode, which
            /// still asks for confirmation per node, and one summary and one RefreshTree then cover
            /// all removals. When none are checked, only the selected node is removed, and that
            /// call refreshes the tree itself. executionData receives the overall start and end
            /// times in batch mode, or the single call's data otherwise.
            /// </summary>
            public void Remove(out ExecutionData executionData)
            {
                int countOfRemovedItems = 0;
                StringBuilder sb = new StringBuilder();
                executionData = new ExecutionData();

                if (this.checkedNodes.Count > 0)
                {
                    ExecutionData ed = null;
                    executionData.StartTime = DateTime.Now;
                    string nodeText;
                    foreach (TreeNode node in this.checkedNodes)
                    {
                        // The text is read before the removal. The per-node execution data in ed
                        // is discarded, and only the overall times are kept.
                        nodeText = node.Text;
                        if (this.Remove(node, true, out ed))
                        {
                            sb.AppendFormat("{0}{1}", nodeText, Environment.NewLine);
                            countOfRemovedItems += 1;
                        }
                    }
                    executionData.EndTime = DateTime.Now;
                    // Nothing is shown when every removal was declined or failed.
                    if (sb.Length > 0)
                    {
                        // The placeholders are {0} the removed names, {1} the removed count, {2}
                        // the checked count and {3} the duration. For example, three checked nodes
                        // with one declined give 2 of 3.
                        MessageBox.Show(string.Format("Items removed [{1} of {2}]:\n{0}\nDuration: {3}", new object[] { sb.ToString(), countOfRemovedItems, this.checkedNodes.Count, executionData.DurationString }));
                        RefreshTree();
                    }
                }
                else this.Remove(this.tvItems.SelectedNode, false, out executionData);
            }
            /// <summary>
            /// Asks the user to confirm, then removes what the node stands for and returns whether
            /// it was removed. Group nodes are recognised by their Tag text, and other nodes by the
            /// SharePoint type stored in Tag. In batch mode the tree is not refreshed here, so the
            /// caller can refresh once; otherwise a successful removal refreshes it. A null node, a
            /// null Tag and a No answer return false, and exceptions are shown, not rethrown.
            /// </summary>
            public bool Remove(TreeNode node, bool enableBatchMode, out ExecutionData executionData)
            {
                bool result = false;
                executionData = new ExecutionData();
                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    if (node != null && node.Tag != null)
                    {
                        if (MessageBox.Show(this, "Do you want to delete " + node.Text + "?", "Delete item.", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            // Text tags mark group nodes, and node.Text gives the group name to
                            // remove. A Tag whose text matches none of these cases goes to the
                            // type checks in default.
                            switch (node.Tag.ToString())
                            {
                                case "Columns Group":
                                    result = RemoveColumn(node.Text, out executionData);
                                    break;

                                case "CTs Group":
                                    result = RemoveContentType(node.Text, out executionData);
                                    break;

                                // An Items node calls the overload that takes no item, so the item
                                // to remove is not passed from here.
                                case "Items":
                                    result = RemoveListItem(out executionData);
                                    break;

                                default:
                                    if (node.Tag is SPContentType)
                                        result = RemoveContentType((SPContentType)node.Tag, out executionData);
                                    else if (node.Tag is SPField)
                                    {
                                        result = RemoveColumn((SPField)node.Tag, out executionData);
                                    }
                                    else if (node.Tag is SPList)
                                    {
                                        result = RemoveList((SPList)node.Tag, out executionData);
                                    }
                                    else if (node.Tag is SPWeb)
                                    {
                                        // deleteSubWebs stays false when the web has no subwebs or
                                        // when the user answers No to the second question.
                                        bool deleteSubWebs = false;
                                        if (((SPWeb)node.Tag).Webs.Count > 0)
                                        {
                                            deleteSubWebs = (MessageBox.Show("Web has subwebs, delete all subswebs?", "", MessageBoxButtons.YesNo) == DialogResult.Yes);
                                        }
                                        result = RemoveWeb((SPWeb)node.Tag, deleteSubWebs, out executionData);
                                    }
                                    else if (node.Tag is SPSite)
                                    {
                                        result = RemoveSite((SPSite)node.Tag, out executionData);
                                    }
                                    else if (node.Tag is SPListItem)
                                    {
                                        result = RemoveListItem((SPListItem)node.Tag, out executionData);
                                    }
                                    else if (node.Tag is SPFolder)
                                    {
                                        result = RemoveFolder((SPFolder)node.Tag, out executionData);
                                    }
                                    else if (node.Tag is SPListItemVersion)
                                    {
                                        result = RemoveListItemVersion((SPListItemVersion)node.Tag, out executionData);
                                    }
                                    else if (node.Tag is SPFile)
                                    {
                                        result = RemoveFile((SPFile)node.Tag, out executionData);
                                    }
                                    else if (node.Tag is SPAlert)
                                    {
                                        SPWeb web = null;
                                        // Alerts sit two levels below their web, so the
                                        // grandparent's Tag gives the web. Any other layout passes
                                        // null to RemoveAlert.
                                        if (node.Parent.Parent.Tag is SPWeb) web = node.Parent.Parent.Tag as SPWeb;
                                        result = RemoveAlert(web, (SPAlert)node.Tag, out executionData);
                                    }
                                    else
                                    {
                                        result = false;
                                        MessageBox.Show("Invalid type '" + node.Text + "'.");
                                    }
                                    break;
                            }
                            // In batch mode the caller refreshes the tree once after all removals,
                            // and a failed removal leaves the tree as it is.
                            if (result && !enableBatchMode)
                                RefreshTree();
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString());
                }
                finally
                {
                    Cursor.Current = Cursors.Default;
                }
                return result;
            }
        }
 }
