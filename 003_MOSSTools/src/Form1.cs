/*
 * Copies the documents of one SharePoint document library, version by version, into another
 * library on the same web, keeping each version's author and creation time. Get Lists opens the
 * web named in the site box, keeps it in spWeb and fills both combo boxes with the same document
 * library objects; picking a source entry stores it in spList. Copy then optionally adds missing
 * fields and content types to the target, and writes every version of every source file through
 * CopyFile. Get Lists must run before Copy, because CopyFile resolves folders through spWeb.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.SharePoint;

using Microsoft.SharePoint.Utilities;


namespace MOSSTools
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Web from the most recent Get Lists run; CopyFile builds folders from it and the next Get
        /// Lists disposes its site collection.
        /// </summary>
        private SPWeb spWeb;
        /// <summary>
        /// Source library, set only when the source combo selection changes.
        /// </summary>
        private SPList spList;
            
        public Form1()
        {
            InitializeComponent();
        }

        private void ListsButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                ResultDataGridView.DataSource = null;
                ListsComboBox.Items.Clear();
                cmbTargetList.Items.Clear();


                // A blank or whitespace-only address stops here with a message instead of reaching
                // the SPSite constructor.
                if (SiteTextBox.Text.Trim().Length == 0)
                {
                    throw new Exception("Please, fill out an url to a SharePoint site.");
                }


                SPSite siteCollection = new SPSite(SiteTextBox.Text);
                // Releases the site collection behind the previously opened web before spWeb is
                // replaced.
                if (spWeb != null) spWeb.Site.Dispose();
                spWeb = siteCollection.OpenWeb();
                SPListCollection lists = spWeb.Lists;

                if (lists.Count == 0)
                {
                    throw new Exception("No lists found.");
                }
                
                ListsComboBox.DisplayMember = "Title";
                ListsComboBox.ValueMember = "ID";

                foreach (SPList library in lists)
                {
                    // Only document libraries are offered, since the copy reads each item's File.
                    if (library.BaseType == SPBaseType.DocumentLibrary)
                    {
                        ListsComboBox.Items.Add(library);
                        cmbTargetList.Items.Add(library);
                    }
                }
                
            }
            catch (Exception ex) 
            { 
                MessageBox.Show( ex.Message );
            }
            
        }

        /// <summary>
        /// Stores the selected object directly; the combo items are SPList instances, not IDs.
        /// </summary>
        private void ListsComboBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this.spList = (SPList)ListsComboBox.SelectedItem;
        }

        private void btnCopy_Click(object sender, EventArgs e)
        {
            try
            {
                ResultDataGridView.DataSource = null;

                // spList stays null until a source entry is chosen, so this catches a fresh list
                // load with no selection.
                if ((ListsComboBox.Items.Count == 0) ||
                   (spList == null) ||
                   (cmbTargetList.SelectedItem == null)
                    )
                {
                    throw new Exception("Please, select a site and a list before proceeding.");
                }

                // Both combos hold the same SPList instances, so picking the same entry in each
                // yields the same reference and is rejected.
                if (spList == (SPList)cmbTargetList.SelectedItem)
                {
                    throw new Exception("Target and source lists must be the different.");
                }


                // An empty query has no filter, so GetItems returns the source items without a
                // where clause.
                SPQuery spQuery = new SPQuery();
                
                SPListItemCollection spItemCollection = spList.GetItems(spQuery);

                SPList spTargetList = (SPList)cmbTargetList.SelectedItem;

                // Both syncs finish before any file is written.
                if (chkSyncCustomFields.Checked) SyncCustomFields(spList, spTargetList);
                if (chkSyncContentTypes.Checked) SyncContentTypes(spList, spTargetList);


                foreach (SPListItem itemDoc in spItemCollection)
                {
                    System.Diagnostics.Debug.WriteLine("Doc: " + itemDoc.Name + " Type: " + itemDoc.ContentType.Name);

                    foreach (SPField fld in itemDoc.Fields)
                    {
                        object result = itemDoc.Properties[fld.InternalName];

                        if (result != null && result.ToString().Length > 0)
                        {
                            System.Diagnostics.Debug.WriteLine("> " + fld.InternalName + " = " + itemDoc.Properties[fld.InternalName]);

                        }

                    }


                    // Versions[0] is the current version, so counting down from Count - 1 writes
                    // the oldest version first and the current content last. With three versions,
                    // i runs 2, 1, 0.
                    for (int i = itemDoc.Versions.Count - 1; i >= 0; i--)
                    {

                        System.Diagnostics.Debug.WriteLine("  " + itemDoc.Versions[i].Url);

                        // The target URL is built from the target library's folder url, and
                        // CopyFile resolves its folder from that URL.
                        string sUrl = spWeb.Url + "/" + spTargetList.RootFolder.Url + "/" + itemDoc.Versions[i].ListItem.Name;

                        SPListItemVersion itemVersion = itemDoc.Versions[i];


                        // File versions cover only earlier versions, so the current one finds no
                        // match here.
                        SPFileVersion fileVersion = itemDoc.File.Versions.GetVersionFromID(itemVersion.VersionId);

                        if (fileVersion != null)
                        {
                            CopyFile(fileVersion.OpenBinary(), sUrl,
                                     itemVersion.CreatedBy.User,
                                     itemVersion.CreatedBy.User,
                                     itemVersion.Created,
                                     itemVersion.Created);
                        }
                        else
                        {
                            // At i == 0 the missing file version is the current one, so the live
                            // file's bytes are used; a gap at any other index stops the whole
                            // copy, leaving files already added in place.
                            if (i == 0)
                            {
                                CopyFile(itemDoc.File.OpenBinary(), sUrl,
                                         itemVersion.CreatedBy.User,
                                         itemVersion.CreatedBy.User,
                                         itemVersion.Created,
                                         itemVersion.Created);
                            }
                            else
                            {
                                throw new Exception("Version without corresponding file");
                            }


                        }
                    }
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

       
        private SPFile CopyFile(byte[] bytes, string urlOfFile, SPUser CreatedBy, SPUser ModifiedBy, DateTime Created, DateTime Modified)
        {
            SPFolder folder = spWeb.GetFolder(urlOfFile.Substring(0, urlOfFile.LastIndexOf('/') + 1));

            return folder.Files.Add(urlOfFile,
                                    bytes,
                                    CreatedBy, ModifiedBy,
                                    Created, Modified);
        }

        /// <summary>
        /// Adds each source field whose internal name is absent from the target; fields already
        /// present are left as they are.
        /// </summary>
        private void SyncCustomFields(SPList spSourceList, SPList spTargetList)
        {
            foreach (SPField fld in spSourceList.Fields)
            {
                System.Diagnostics.Debug.WriteLine(fld.InternalName + " " + fld.Description);

                if (!spTargetList.Fields.ContainsField(fld.InternalName))
                {
                    System.Diagnostics.Debug.WriteLine(">>" + fld.InternalName );

                    spTargetList.Fields.Add(fld);
                }

                
            }
        }

        /// <summary>
        /// Content types are matched by name through IsContentTypeInList, so a target type with the
        /// same name is never replaced.
        /// </summary>
        private void SyncContentTypes(SPList spSourceList, SPList spTargetList)
        {
            foreach (SPContentType ct in spSourceList.ContentTypes)
            {
                System.Diagnostics.Debug.WriteLine(ct.Name + " " + ct.Description );

                if (!IsContentTypeInList(spTargetList, ct)) 
                {
                    System.Diagnostics.Debug.WriteLine(">>" + ct.Name);

                    spTargetList.ContentTypes.Add(ct);
                }
            }
            
        }


        /// <summary>
        /// Linear scan that compares names with case-sensitive string equality and stops at the
        /// first match.
        /// </summary>
        private bool IsContentTypeInList(SPList list, SPContentType spContentType) 
        {
            bool bFound = false;

            foreach (SPContentType ct in list.ContentTypes)
            {
                if (ct.Name == spContentType.Name)
                {
                    bFound = true;
                    break;
                }
            }

            return bFound;
        }


        private void button1_Click(object sender, EventArgs e)
        {

            Microsoft.Office.Workflow.Utility.Contact contact;

            // Works on its own site and web rather than spWeb, and disposes both in the finally
            // block.
            SPSite siteCollection = new SPSite("http://moss.synovio.com");
            SPWeb web = siteCollection.OpenWeb("Docs");

            SPList list = web.Lists["Documents"];

            try
            {
                SPListItem item = list.Items[0];
                item["Title"] = "Doc1_1";
                // SystemUpdate(false) saves the title without changing the modified fields and
                // without creating a new version.
                item.SystemUpdate(false);
                contact = Microsoft.Office.Workflow.Utility.Contact.FromName( "SYNOVIO\\test2", web);

                // The indexer lookup sits inside the try, so a failed lookup is reported through
                // the exception message box.
                if (web.AllUsers["SYNOVIO\\user1"] != null)
                {
                    MessageBox.Show(web.AllUsers["synovio\\user1"].ID.ToString()); 
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
            finally
            {
                web.Dispose();
                siteCollection.Dispose();
            }
            

        }



    }
}
