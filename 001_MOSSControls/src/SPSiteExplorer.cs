/*
 * Fills a WinForms tree with SharePoint sites and their contents, either through the server object
 * model (SPWeb, SPList) or through XML returned by WSWrapper web-service calls. AddWebs builds one
 * node per web and, for each object kind enabled in the MOSSObjects flags, adds a child node.
 * Lists go through BindList, and subsites recurse through the SPWebCollection overload, which
 * orders them with SortWebs. Most child nodes are empty placeholders whose string Tag names their
 * kind, while BindColumns and BindContentTypes fill column and content-type nodes grouped by the
 * Sort helpers. The _enableApplicationDoEvents field gates message pumping throughout and is
 * switched off temporarily during large subsite loads, and BindColumns rebuilds fieldsWrapperList
 * alongside the tree.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using System.Diagnostics;
using System.Xml.Xsl;
using MOSSControls.WrapperClasses;

namespace MOSSControls
{
    public partial class SPSiteExplorer : UserControl
    {
        #region MOSS retrieval methods
        /// <summary>
        /// Adds one node for the given web under sitesNode, tags it with the SPWeb itself, and adds
        /// a child node for each kind enabled in MOSSObjects. level is the depth that stops
        /// automatic subsite recursion once it reaches _maxSubSiteLevelAutoRetrieve.
        /// </summary>
        protected void AddWebs(TreeNode sitesNode, SPWeb web, Int32 level)
        {
            TreeNode newSite = sitesNode.Nodes.Add(web.Title);
            newSite.Tag = web;

            // The icon depends on whether IsFeatureEnabled reports the publishing feature on this
            // web: index 15 when it does, 16 otherwise.
            if (this.IsFeatureEnabled(web.Features, new Guid(FEATURE_ID_PUBLISHING), SPFeatureScope.Web)) {
                newSite.ImageIndex = 15;
                newSite.SelectedImageIndex = 15;
            }
            else {
                newSite.ImageIndex = 16;
                newSite.SelectedImageIndex = 16;
            }

            #region retrieve lists and libraries
            // These stay null when their flag is off. BindList skips a list whose matching flag is
            // off before it touches the container, so a null container is never dereferenced.
            TreeNode listsNode = null;
            TreeNode librariesNode = null;

            if ((this.MOSSObjects & MOSSObjectsEnum.Lists) == MOSSObjectsEnum.Lists)
            {
                listsNode = newSite.Nodes.Add("Lists");
                listsNode.Tag = "Lists";
                listsNode.ImageIndex = 29;
                listsNode.SelectedImageIndex = 29;
            }
            if ((this.MOSSObjects & MOSSObjectsEnum.Libraries) == MOSSObjectsEnum.Libraries)
            {
                librariesNode = newSite.Nodes.Add("Document Libraries");
                librariesNode.ImageIndex = 30;
                librariesNode.SelectedImageIndex = 30;

                // The master page catalog is built here by hand rather than through BindList, and
                // the loop below skips it so it is not added twice. It gets only Files, Items,
                // Content Types and Columns children, not the full set BindList would add.
                SPList theme = web.GetCatalog(SPListTemplateType.MasterPageCatalog);
                if (theme != null)
                {
                    // Node text is "Title [ItemCount]" plus " - Hidden" when the list is hidden,
                    // e.g. "Styles [12] - Hidden".
                    TreeNode themeNode = librariesNode.Nodes.Add(string.Format("{0} [{1}]{2}",
                        theme.Title,
                        theme.ItemCount,
                        theme.Hidden ? " - Hidden" : ""));
                    if(theme.Hidden) themeNode.ForeColor = System.Drawing.Color.Gray;
                    themeNode.Tag = theme;
                    themeNode.ImageIndex = 12;
                    themeNode.SelectedImageIndex = 12;

                    if ((MOSSObjects & MOSSObjectsEnum.Files) == MOSSObjectsEnum.Files)
                    {
                        TreeNode filesitemsFolder = themeNode.Nodes.Add("Files");
                        filesitemsFolder.Tag = "Files";
                        filesitemsFolder.ImageIndex = 0;
                        filesitemsFolder.SelectedImageIndex = 0;
                    }
                    if ((this.MOSSObjects & MOSSObjectsEnum.Items) == MOSSObjectsEnum.Items)
                    {
                        TreeNode filesitemsFolder = themeNode.Nodes.Add("Items");
                        filesitemsFolder.Tag = "Items";
                        filesitemsFolder.ImageIndex = 0;
                        filesitemsFolder.SelectedImageIndex = 0;
                    }
                    if ((this.MOSSObjects & MOSSObjectsEnum.ContentTypes) == MOSSObjectsEnum.ContentTypes)
                    {
                        TreeNode contenttypesFolder = themeNode.Nodes.Add("Content Types");
                        contenttypesFolder.Tag = "Lib Content Types";
                        contenttypesFolder.ImageIndex = 32;
                        contenttypesFolder.SelectedImageIndex = 32;
                    }
                    if ((this.MOSSObjects & MOSSObjectsEnum.Columns) == MOSSObjectsEnum.Columns)
                    {
                        TreeNode columnFolder = themeNode.Nodes.Add("Columns");
                        columnFolder.Tag = "Lib Columns";
                        columnFolder.ImageIndex = 31;
                        columnFolder.SelectedImageIndex = 31;
                    }
                }
            }

            // Pumping the message loop keeps the UI responsive between slow SharePoint calls.
            // Every such call in this class is gated by _enableApplicationDoEvents, so large loads
            // can switch pumping off.
            if (this._enableApplicationDoEvents) Application.DoEvents();

            // Lists are added in the order web.Lists yields them, not sorted the way subsites are.
            foreach (SPList list in web.Lists)
            {
                // The master page gallery was added by hand above.
                if (list.BaseTemplate == SPListTemplateType.MasterPageCatalog)
                    continue;
                // Libraries go under librariesNode and everything else under listsNode. Either may
                // be null here, which is harmless for the reason given above.
                if (list.BaseType == SPBaseType.DocumentLibrary)
                    this.BindList(list, librariesNode, null);
                else
                    this.BindList(list, listsNode, null);

                if (this._enableApplicationDoEvents) Application.DoEvents();
            }

            #endregion

            #region event handlers...
            
            // Like most nodes added below, this one is only a placeholder: it gets no children
            // here and is identified by its string Tag.
            if ((this.MOSSObjects & MOSSObjectsEnum.EventHandlers) == MOSSObjectsEnum.EventHandlers)
            {
                TreeNode eventHandlers = newSite.Nodes.Add("Event Handlers");
                eventHandlers.Tag = "Web Event Handlers";
                eventHandlers.ImageIndex = 0;
                eventHandlers.SelectedImageIndex = 0;
            }
            #endregion

            #region Content types nodes
            
            if ((this.MOSSObjects & MOSSObjectsEnum.ContentTypes) == MOSSObjectsEnum.ContentTypes)
            {
                TreeNode contentNode = newSite.Nodes.Add("Content Types");
                contentNode.Tag = "Web Content Types";
                contentNode.ImageIndex =32;
                contentNode.SelectedImageIndex = 32;
            }
            #endregion

            #region Columns

            if ((this.MOSSObjects & MOSSObjectsEnum.Columns) == MOSSObjectsEnum.Columns)
            {
                TreeNode fieldsnode = newSite.Nodes.Add("Columns");
                fieldsnode.Tag = "Web Columns";
                fieldsnode.ImageIndex = 31;
                fieldsnode.SelectedImageIndex = 31;
            }
                
            #endregion

            #region users and Groups

            if ((this.MOSSObjects & MOSSObjectsEnum.Users) == MOSSObjectsEnum.Users)
            {
                // The three user nodes show counts from web.Users, web.AllUsers and web.SiteUsers.
                // Their tags differ so each can be told apart.
                TreeNode usersNode = newSite.Nodes.Add(string.Format("Users [{0}]", web.Users.Count));
                usersNode.Tag = "Users";
                usersNode.ImageIndex = 25;
                usersNode.SelectedImageIndex = 25;

                usersNode = newSite.Nodes.Add(string.Format("All Users [{0}]", web.AllUsers.Count));
                usersNode.Tag = "AllUsers";
                usersNode.ImageIndex = 25;
                usersNode.SelectedImageIndex = 25;

                usersNode = newSite.Nodes.Add(string.Format("Site Users [{0}]", web.SiteUsers.Count));
                usersNode.Tag = "SiteUsers";
                usersNode.ImageIndex = 25;
                usersNode.SelectedImageIndex = 25;
            }
            if ((this.MOSSObjects & MOSSObjectsEnum.Groups) == MOSSObjectsEnum.Groups)
            {
                // A root web reports its own Groups; any other web shows the count of the site
                // collection's SiteGroups instead.
                SPGroupCollection spGroupCollection = web.Groups;
                if (!web.IsRootWeb)
                    spGroupCollection = web.SiteGroups;
                TreeNode groupsNode = newSite.Nodes.Add(string.Format("Groups [{0}]", spGroupCollection.Count));
                groupsNode.Tag = "Groups";
                groupsNode.ImageIndex = 26;
                groupsNode.SelectedImageIndex = 26;
            }
            
            #endregion

            #region sub sites
            // The SubSites node exists only when the web has at least one child and the flag is
            // set, so a leaf site shows no empty SubSites entry.
            if (web.Webs.Count > 0 && (this.MOSSObjects & MOSSObjectsEnum.SubSites) == MOSSObjectsEnum.SubSites)
            {
                TreeNode subsitesNode = newSite.Nodes.Add(string.Format("SubSites [{0}]", web.Webs.Count));
                subsitesNode.Tag = "SubSites";
                subsitesNode.ImageIndex = 28;
                subsitesNode.SelectedImageIndex = 28;

                // Recursion stops once level reaches _maxSubSiteLevelAutoRetrieve, though the node
                // still shows the count. For example, with a limit of 2 and a first call at level
                // 0, webs at levels 0 and 1 load their children, while level 2 webs only show
                // "SubSites [n]".
                if (level < this._maxSubSiteLevelAutoRetrieve)
                {
                    // The flag is saved so it can be restored after the recursive load. With more
                    // than 10 subsites DoEvents is turned off for the whole subtree, because every
                    // nested call reads this same field.
                    bool prev = this._enableApplicationDoEvents;
                    SPWebCollection webCollection = web.Webs;
                    if (webCollection.Count > 10)
                        this._enableApplicationDoEvents = false;

                    bool autoAddWebs = true;
                    // Past 100 subsites the user must confirm. Answering No leaves the SubSites
                    // node empty while it still shows the count.
                    if (webCollection.Count > 100)
                    {
                        if (System.Windows.Forms.MessageBox.Show("Total # of sites is :" + webCollection.Count.ToString() + ", fetch all?", "", MessageBoxButtons.YesNo) == DialogResult.No)
                        {
                            autoAddWebs = false;
                        }
                    }
                    if (autoAddWebs)
                        this.AddWebs(subsitesNode, webCollection, level + 1);

                    // The collection overload catches each web's exceptions itself, so a failing
                    // child does not skip this restore.
                    this._enableApplicationDoEvents = prev;
                }
            }
            #endregion

            #region features
            if ((this.MOSSObjects & MOSSObjectsEnum.Features) == MOSSObjectsEnum.Features)
            {
                TreeNode featuresNode = newSite.Nodes.Add("Features");
                featuresNode.Tag = "Features";
                featuresNode.ImageIndex = 23;
                featuresNode.SelectedImageIndex = 23;
            }
            #endregion

            #region Property Bag
            if ((this.MOSSObjects & MOSSObjectsEnum.Properties) == MOSSObjectsEnum.Properties)
            {
                TreeNode properyNode = newSite.Nodes.Add("Property Bag");
                properyNode.Tag = "Properties";
                properyNode.ImageIndex = 6;
                properyNode.SelectedImageIndex = 6;
            }
            #endregion

            #region Alerts
            if ((this.MOSSObjects & MOSSObjectsEnum.Alerts) == MOSSObjectsEnum.Alerts)
            {
                TreeNode alertsNode = newSite.Nodes.Add("Alerts");
                alertsNode.Tag = "Alerts";
                alertsNode.ImageIndex = 0;
                alertsNode.SelectedImageIndex = 0;
            }
            #endregion
            #region Taxonomy
            if ((this.MOSSObjects & MOSSObjectsEnum.Taxonomy) == MOSSObjectsEnum.Taxonomy)
            {
                TreeNode taxNode = newSite.Nodes.Add("Taxonomy");
                taxNode.Tag = "Taxonomy";
                taxNode.ImageIndex = 0;
                taxNode.SelectedImageIndex = 0;
            }
            #endregion

            if (this._enableApplicationDoEvents) Application.DoEvents();
        }
        
        /// <summary>
        /// Adds the webs of the collection in URL order. SortWebs disposes the SPWeb objects it
        /// enumerates, so each web is opened again here by its ID before being passed on. A failure
        /// on one web is shown in a message box and the loop moves to the next.
        /// </summary>
        protected void AddWebs(TreeNode sitesNode, SPWebCollection webs, Int32 level )
        {
            foreach (KeyValuePair<string, Guid> pair in this.SortWebs(webs))
            {
                try
                {
                    SPWeb web = webs[pair.Value];
                    this.AddWebs(sitesNode, web, level);
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show(e.ToString());
                }
            }
        }
        
        /// <summary>
        /// Adds or updates a tree node for one list. When existingListNode is given it is reused
        /// and its text is left as is; otherwise a new "Title [ItemCount]" node is added under
        /// listsNode. Either way the node is tagged with the SPList and gets placeholder children
        /// for each enabled kind.
        /// </summary>
        protected void BindList(SPList list, TreeNode listsNode, TreeNode existingListNode)
        {
            // && binds tighter than ||. So a non-library passes when the Lists flag is set, and
            // a library when the Libraries flag is set.
            if (list.BaseType != SPBaseType.DocumentLibrary && (this.MOSSObjects & MOSSObjectsEnum.Lists) == MOSSObjectsEnum.Lists || 
                list.BaseType == SPBaseType.DocumentLibrary && (this.MOSSObjects & MOSSObjectsEnum.Libraries) == MOSSObjectsEnum.Libraries)
            {
                // Prefix for child tags: "List" for lists, switched to "Lib" for document
                // libraries. So a library's Forms node is tagged "Lib Forms" and a list's Forms
                // node is tagged "List Forms".
                string viewComment = "List";
                TreeNode listNode = null;
                if (existingListNode != null)
                    listNode = existingListNode;
                else
                    listNode = listsNode.Nodes.Add(string.Format("{0} [{1}]{2}", 
                        list.Title, 
                        list.ItemCount, 
                        list.Hidden ? " - Hidden" : ""));
                if(list.Hidden) listNode.ForeColor = System.Drawing.Color.Gray;
                // Tagged with the SPList itself, whereas most placeholder children below carry
                // strings.
                listNode.Tag = list;
                listNode.ImageIndex = 12;
                listNode.SelectedImageIndex = 12;

                #region Files and items...
                if (list.BaseType == SPBaseType.DocumentLibrary)
                {
                    viewComment = "Lib";
                    // Files is offered only for libraries; the Items node below applies to both
                    // lists and libraries.
                    if ((this.MOSSObjects & MOSSObjectsEnum.Files) == MOSSObjectsEnum.Files)
                    {
                        TreeNode filesitemsFolder = listNode.Nodes.Add("Files");
                        filesitemsFolder.Tag = "Files";
                        filesitemsFolder.ImageIndex = 0;
                        filesitemsFolder.SelectedImageIndex = 0;
                    }
                }
                if ((this.MOSSObjects & MOSSObjectsEnum.Items) == MOSSObjectsEnum.Items)
                    {
                        TreeNode filesitemsFolder = listNode.Nodes.Add("Items");
                        filesitemsFolder.Tag = "Items";
                        filesitemsFolder.ImageIndex = 0;
                        filesitemsFolder.SelectedImageIndex = 0;
                    }
                #endregion

                #region Folders
                if ((this.MOSSObjects & MOSSObjectsEnum.Folders) == MOSSObjectsEnum.Folders)
                {
                    // Unlike the other placeholders, this node's Tag is the list's root SPFolder
                    // object, not a string.
                    TreeNode filesitemsFolder = listNode.Nodes.Add("Folders [RootFolder]");
                    filesitemsFolder.Tag = list.RootFolder;
                    filesitemsFolder.ImageIndex = 0;
                    filesitemsFolder.SelectedImageIndex = 0;
                }
                #endregion

                #region Forms
                if ((this.MOSSObjects & MOSSObjectsEnum.Forms) == MOSSObjectsEnum.Forms)
                {
                    TreeNode formsNode = listNode.Nodes.Add("Forms");
                    formsNode.Tag = viewComment + " Forms";
                    formsNode.ImageIndex = 33;
                    formsNode.SelectedImageIndex = 33;
                }
                #endregion

                #region Event Handlers
                if ((this.MOSSObjects & MOSSObjectsEnum.EventHandlers) == MOSSObjectsEnum.EventHandlers)
                {
                    TreeNode eventsNode = listNode.Nodes.Add("Event Handlers");
                    eventsNode.Tag = viewComment + " Event Handlers";
                    eventsNode.ImageIndex = 0;
                    eventsNode.SelectedImageIndex = 0;
                }
                #endregion
                
                #region Content Types
                if ((this.MOSSObjects & MOSSObjectsEnum.ContentTypes) == MOSSObjectsEnum.ContentTypes)
                {
                    TreeNode contenttypesFolder = listNode.Nodes.Add("Content Types");
                    contenttypesFolder.Tag = viewComment + " Content Types";
                    contenttypesFolder.ImageIndex = 32;
                    contenttypesFolder.SelectedImageIndex = 32;
                }
                #endregion

                #region Columns
                if ((this.MOSSObjects & MOSSObjectsEnum.Columns) == MOSSObjectsEnum.Columns)
                {
                    TreeNode columnFolder = listNode.Nodes.Add("Columns");
                    columnFolder.Tag = viewComment + " Columns";
                    columnFolder.ImageIndex = 31;
                    columnFolder.SelectedImageIndex = 31;
                }
                #endregion

                #region Workflow associations

                if ((this.MOSSObjects & MOSSObjectsEnum.WorkflowAssociations) == MOSSObjectsEnum.WorkflowAssociations)
                {
                    TreeNode workflowNode = listNode.Nodes.Add("Workflow Associations");
                    workflowNode.Tag = viewComment + " Workflow Associations";
                    workflowNode.ImageIndex = 35;
                    workflowNode.SelectedImageIndex = 35;

                }
                #endregion

                #region Property Bag
                if ((this.MOSSObjects & MOSSObjectsEnum.Properties) == MOSSObjectsEnum.Properties)
                {
                    // The tag follows the same prefix rule as the others, e.g. "Lib Properties"
                    // for a library.
                    TreeNode properyNode = listNode.Nodes.Add("Property Bag [Root Folder]");
                    properyNode.Tag = viewComment + " Properties";
                    properyNode.ImageIndex = 6;
                    properyNode.SelectedImageIndex = 6;

                }
                #endregion
            }
        }
        #endregion

        #region WS methods
        /// <summary>
        /// Web-service counterpart of AddWebs that works from a URL and credentials instead of an
        /// SPWeb. It ignores MOSSObjects and adds Lists, Document Libraries, Event Handlers,
        /// Content Types and Columns nodes on every call. It does not descend into subsites. The
        /// site node's Tag is the URL string and list nodes are tagged with their title, so later
        /// lookups have to go by name.
        /// </summary>
        protected void AddWebsWS(TreeNode sitesNode, String webUrl, Int32 level)
        {
            XmlNode web = WSWrapper.GetWeb(webUrl, this.credentials);

            TreeNode newSite = sitesNode.Nodes.Add(WSWrapper.GetTitle(webUrl, this.credentials));
            newSite.Tag = webUrl;
            newSite.ImageIndex = 1;
            newSite.SelectedImageIndex = 1;

            TreeNode listsNode = newSite.Nodes.Add("Lists");
            listsNode.Tag = "Lists";

            // Neither container gets an icon index, and only the lists container has a Tag.
            TreeNode librariesNode = newSite.Nodes.Add("Document Libraries");

            if (this._enableApplicationDoEvents) Application.DoEvents();

            // The returned node is copied into a fresh XmlDocument so it can be queried with XPath
            // and a namespace manager bound to its NameTable. A null result skips all lists, but
            // the nodes after this block are still added.
            XmlDocument doc = new XmlDocument();
            XmlNode lists = WSWrapper.GetLists(webUrl, this.credentials);
            if (lists != null)
            {
                doc.LoadXml(lists.OuterXml);
                XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                // The elements are in the SharePoint SOAP namespace, so an unprefixed XPath would
                // match nothing; ns1 is only the local prefix bound to that namespace.
                nsmgr.AddNamespace("ns1", "http://schemas.microsoft.com/sharepoint/soap/");
                XmlNodeList listsNodeList = doc.SelectNodes("/ns1:Lists/ns1:List",nsmgr); 
                foreach (XmlNode list in listsNodeList)
                {
                    // Each List element is expected to carry Title, ItemCount, Hidden and
                    // BaseType. GetNamedItem returns null for a missing attribute, and reading
                    // Value then throws.
                    string title = list.Attributes.GetNamedItem("Title").Value;
                    string itemCount = list.Attributes.GetNamedItem("ItemCount").Value;
                    string hidden = list.Attributes.GetNamedItem("Hidden").Value;
                    string library = list.Attributes.GetNamedItem("BaseType").Value;

                    // BaseType holds the enum as a number, so it is compared with DocumentLibrary
                    // formatted as a decimal string by ToString("d").
                    if (library != SPBaseType.DocumentLibrary.ToString("d"))
                    {
                        TreeNode listNode = listsNode.Nodes.Add(string.Format("{0} [{1}]{2}", 
                            title, 
                            itemCount, 
                            hidden.ToLower() == "true" ? " - Hidden" : ""));
                        // Compared lower-cased so that both "True" and "true" count as hidden.
                        if(hidden.ToLower() == "true") listNode.ForeColor = System.Drawing.Color.Gray;
                        listNode.Tag = title;
                        listNode.ImageIndex = 11;
                        listNode.SelectedImageIndex = 11;
                    }
                    else
                    {
                        TreeNode listNode = librariesNode.Nodes.Add(string.Format("{0} [{1}]{2}", 
                            title, 
                            itemCount, 
                            hidden.ToLower() == "true" ? " - Hidden" : ""));
                        if(hidden.ToLower() == "true") listNode.ForeColor = System.Drawing.Color.Gray;
                        listNode.Tag = title;
                        listNode.ImageIndex = 12;
                        listNode.SelectedImageIndex = 12;
                    }
                    
                    if (this._enableApplicationDoEvents) Application.DoEvents();
                }
            }

            TreeNode eventHandlers = newSite.Nodes.Add("Event Handlers");
            eventHandlers.Tag = "Web Event Handlers";
            eventHandlers.ImageIndex = 0;
            eventHandlers.SelectedImageIndex = 0;

            TreeNode contentNode = newSite.Nodes.Add("Content Types");
            contentNode.Tag = "Web Content Types";
            contentNode.ImageIndex = 0;
            contentNode.SelectedImageIndex = 0;

            TreeNode fieldsnode = newSite.Nodes.Add("Columns");
            fieldsnode.Tag = "Web Columns";
            fieldsnode.ImageIndex = 0;
            fieldsnode.SelectedImageIndex = 0;
            if (this._enableApplicationDoEvents) Application.DoEvents();
        }
        #endregion

        #region Utility methods
        /// <summary>
        /// Groups fields by their Group into a SortedList, so groups come out ordered by name and,
        /// within a group, fields are ordered by their display key. Each entry maps that key to the
        /// field's Id as a string, which BindColumns uses to fetch the field again.
        /// </summary>
        protected SortedList<string, FieldGroup> SortFieldGroups(SPFieldCollection fields)
        {
            SortedList<string, FieldGroup> list = new SortedList<string, FieldGroup>();
            IEnumerator enumerator = fields.GetEnumerator();
            while (enumerator.MoveNext())
            {
                try
                {
                    SPField f = enumerator.Current as SPField;
                    if (!list.ContainsKey(f.Group))
                    {
                        list.Add(f.Group, new FieldGroup(f.Group));
                    }
                    try
                    {
                        // Titles can repeat within a group. The first field keeps its Title as
                        // key. A later one falls back to its StaticName, or to "StaticName-Id"
                        // when the StaticName equals the Title. E.g. two fields both titled and
                        // named "Status" give the keys "Status" and "Status-<Id>".
                        if (list[f.Group].Fields.ContainsKey(f.Title))
                        {
                            if (f.Title != f.StaticName)
                                list[f.Group].Fields.Add(f.StaticName, f.Id.ToString());
                            else
                                list[f.Group].Fields.Add(f.StaticName + "-" + f.Id.ToString(), f.Id.ToString());
                        }
                        else
                            list[f.Group].Fields.Add(f.Title, f.Id.ToString());
                    }
                    catch (Exception e)
                    {
                        // A key that still collides makes SortedList.Add throw ArgumentException.
                        // That field is logged and left out, and the rest of the group continues.
                        this.LogError(null, string.Format("Error in field {0}.{1}\n{2}", f.Group, f.Title, e.ToString()), EventLogEntryType.Error);
                    }
                }
                catch (Exception ex)
                {
                    // Reached when the enumerated item is not an SPField, so f is null, or when
                    // its Group cannot be read. The item is logged and skipped.
                    this.LogError(null, string.Format("Error in field\n{0}", ex.ToString()), EventLogEntryType.Error);
                }
            }
            return list;
        }

        /// <summary>
        /// Web-service version: each Field element is keyed and valued by its StaticName, falling
        /// back to Name, and grouped by its Group attribute. Missing attributes become the empty
        /// string, so fields without a group share the "" group.
        /// </summary>
        protected SortedList<string, FieldGroup> SortFieldGroupsWS(XmlNodeList cols)
        {
            SortedList<string, FieldGroup> list = new SortedList<string, FieldGroup>();
            foreach (XmlNode col in cols)
            {
                XmlNode name = col.Attributes.GetNamedItem("StaticName");
                string s = "";
                string groupName = "";
                if (name != null)
                    s = name.Value;
                else
                {
                    name = col.Attributes.GetNamedItem("Name");
                    if (name != null)
                        s = name.Value;
                }
                name = col.Attributes.GetNamedItem("Group");
                if (name != null)
                    groupName = name.Value;

                if (!list.ContainsKey(groupName))
                {
                    list.Add(groupName, new FieldGroup(groupName));
                }
                try
                {
                    // Key and value are both the name, so a repeated name within a group throws
                    // here. The error goes only to debug output and the field is dropped. Fields
                    // with neither name attribute all collide on "", so only the first of them is
                    // kept.
                    list[groupName].Fields.Add(s, s);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Debug.WriteLine(string.Format("Error in field {0}.{1}\n{2}",
                        groupName,
                        s,
                        e.ToString()
                        ));

                }
            }
            return list;
        }

        /// <summary>
        /// Groups content types by Group, sorted by group name and then by content type name. The
        /// value is the name again, which BindContentTypes uses to look the type up. A name that
        /// repeats within a group throws on Add and is written to debug output, so only the first
        /// is kept.
        /// </summary>
        protected SortedList<string, ContentTypeGroup> SortContentTypeGroups(SPContentTypeCollection cts)
        {
            SortedList<string, ContentTypeGroup> list = new SortedList<string, ContentTypeGroup>();
            foreach (SPContentType ct in cts)
            {
                if (!list.ContainsKey(ct.Group))
                {
                    list.Add(ct.Group, new ContentTypeGroup(ct.Group));
                }
                try
                {
                    list[ct.Group].ContentTypes.Add(ct.Name, ct.Name);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Debug.WriteLine(string.Format("Error in field {0}.{1}\n{2}",
                        ct.Group,
                        ct.Name,
                        e.ToString()
                        ));

                }
            }
            return list;
        }

        /// <summary>
        /// Same grouping built from the web-service XML. Each element must carry Name and Group; a
        /// missing one throws out of the method, unlike the duplicate case, which is caught below.
        /// </summary>
        protected SortedList<string, ContentTypeGroup> SortContentTypeGroupsWS(XmlNodeList cts)
        {
            SortedList<string, ContentTypeGroup> list = new SortedList<string, ContentTypeGroup>();
            foreach (XmlNode ct in cts)
            {
                string ctName = ct.Attributes.GetNamedItem("Name").Value;
                string ctGroup = ct.Attributes.GetNamedItem("Group").Value;
                
                if (!list.ContainsKey(ctGroup))
                {
                    list.Add(ctGroup, new ContentTypeGroup(ctGroup));
                }
                try
                {
                    list[ctGroup].ContentTypes.Add(ctName, ctName);
                }
                catch (Exception e)
                {
                    System.Diagnostics.Debug.WriteLine(string.Format("Error in field {0}.{1}\n{2}",
                        ctGroup,
                        ctName,
                        e.ToString()
                        ));

                }
            }
            return list;
        }

        
        /// <summary>
        /// Maps each web's Url to its ID, sorted by Url, which fixes the order in which AddWebs
        /// adds subsites. A Url seen twice is reported in a message box and only the first ID is
        /// kept. An error on one web is shown and that web is skipped.
        /// </summary>
        protected SortedList<string, Guid> SortWebs(SPWebCollection webs)
        {
            SortedList<string, Guid> list = new SortedList<string, Guid>();
            foreach (SPWeb web in webs)
            {
                try
                {
                    if (!list.ContainsKey(web.Url))
                    {
                        list.Add(web.Url, web.ID);
                    }
                    else
                        System.Windows.Forms.MessageBox.Show(string.Format("Web already exist:\n{0}\n{1}\n{2}",
                            web.Title,
                            web.Url,
                            web.ID
                            ));
                }
                catch (Exception e)
                {
                    System.Windows.Forms.MessageBox.Show(e.ToString());
                }
                finally
                {
                    // Each enumerated SPWeb is disposed here whether or not it was added, so
                    // callers must reopen webs by ID rather than keep these objects.
                    web.Dispose();
                }
            }
            return list;
        }
        #endregion

        #region Binding
        /// <summary>
        /// Fills columnsNode with one group node per field group and one node per field under it,
        /// with text "Title [StaticName]" and the SPField as Tag. fieldsWrapperList is rebuilt
        /// alongside so it holds a FieldWrapper for each field that reached the tree.
        /// </summary>
        protected void BindColumns(SPWeb rootWeb, TreeNode columnsNode)
        {
            try
            {
                StringBuilder errors = new StringBuilder();
                // Cleared first so entries from a previous bind are not mixed with this one.
                if (this.fieldsWrapperList.Count > 0)
                    this.fieldsWrapperList.Clear();

                foreach (KeyValuePair<string, FieldGroup> pair in this.SortFieldGroups(rootWeb.Fields))
                {
                    TreeNode groupNode = columnsNode.Nodes.Add(pair.Value.GroupName);
                    groupNode.Tag = "Columns Group";
                    groupNode.ImageIndex = 0;
                    groupNode.SelectedImageIndex = 0;

                    foreach (KeyValuePair<string, string> kvp in pair.Value.Fields)
                    {
                        try
                        {
                            // The field is fetched again by the Id string stored by
                            // SortFieldGroups. A failure here is collected in errors rather than
                            // shown at once, so the whole tree is built before one message box
                            // lists all failures.
                            SPField field = rootWeb.Fields[new Guid(kvp.Value)];
                            TreeNode fieldNode = groupNode.Nodes.Add(string.Format("{0} [{1}]", field.Title, field.StaticName));
                            fieldNode.Tag = field;
                            fieldNode.ImageIndex = 8;
                            fieldNode.SelectedImageIndex = 8;
                            this.fieldsWrapperList.Add(new FieldWrapper(field, true));

                            if (this._enableApplicationDoEvents) Application.DoEvents();
                        }
                        catch (Exception rex)
                        {
                            errors.AppendFormat("{0}\n", rex.ToString());
                        }
                    }
                    if (this._enableApplicationDoEvents) Application.DoEvents();
                }
                if (errors.Length > 0)
                    System.Windows.Forms.MessageBox.Show(errors.ToString());
            }
            catch (Exception ex)
            {
                // An error outside the per-field loop, such as reading rootWeb.Fields, aborts the
                // bind and is shown with this control as owner.
                System.Windows.Forms.MessageBox.Show(this, string.Format("Error occured:\n{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Web-service version of BindColumns: the Fields XML from WSWrapper.GetCollumns is queried
        /// in the SharePoint SOAP namespace and grouped by SortFieldGroupsWS. Field node text and
        /// Tag are both the field's name string, and fieldsWrapperList is not touched.
        /// </summary>
        protected void BindColumnsWS(String webUrl, TreeNode columnsNode)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlNode cols = WSWrapper.GetCollumns(webUrl, this.credentials);
                // A null result leaves columnsNode empty without any message.
                if (cols != null)
                {

                    doc.LoadXml(cols.OuterXml);
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                    nsmgr.AddNamespace("ns1", "http://schemas.microsoft.com/sharepoint/soap/");
                    XmlNodeList colsNodes = doc.SelectNodes("/ns1:Fields/ns1:Field",nsmgr);
                    foreach (KeyValuePair<string, FieldGroup> pair in this.SortFieldGroupsWS(colsNodes))
                    {
                        TreeNode groupNode = columnsNode.Nodes.Add(pair.Value.GroupName);
                        groupNode.Tag = "Columns Group";
                        groupNode.ImageIndex = 0;
                        groupNode.SelectedImageIndex = 0;

                        foreach (KeyValuePair<string, string> kvp in pair.Value.Fields)
                        {

                            TreeNode fieldNode = groupNode.Nodes.Add(kvp.Value);
                            fieldNode.Tag = kvp.Value;
                            fieldNode.ImageIndex = 8;
                            fieldNode.SelectedImageIndex = 8;

                            if (this._enableApplicationDoEvents) Application.DoEvents();
                        }
                        if (this._enableApplicationDoEvents) Application.DoEvents();
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(this, string.Format("Error occured:\n{0}", ex.ToString()));
            }
        }

        /// <summary>
        /// Fills contentTypesNode from rootWeb.AvailableContentTypes, grouped and ordered by
        /// SortContentTypeGroups. Each content type node is tagged with its SPContentType and gets
        /// Columns and Workflow Associations placeholders, plus Event Handlers only when
        /// addEventHandler is true.
        /// </summary>
        protected void BindContentTypes(SPWeb rootWeb, TreeNode contentTypesNode, bool addEventHandler)
        {
            try
            {
                foreach (KeyValuePair<string, ContentTypeGroup> pair in this.SortContentTypeGroups(rootWeb.AvailableContentTypes))
                {
                    TreeNode groupNode = contentTypesNode.Nodes.Add(pair.Value.GroupName);
                    groupNode.Tag = "CTs Group";
                    groupNode.ImageIndex = 0;
                    groupNode.SelectedImageIndex = 0;

                    foreach (KeyValuePair<string, string> kvp in pair.Value.ContentTypes)
                    {
                        try
                        {
                            TreeNode contentTypeNode = groupNode.Nodes.Add(kvp.Value);
                            // The content type is looked up again by name, the value
                            // SortContentTypeGroups stored for it.
                            contentTypeNode.Tag = rootWeb.AvailableContentTypes[kvp.Value];
                            contentTypeNode.ImageIndex = 8;
                            contentTypeNode.SelectedImageIndex = 8;

                            TreeNode ct = contentTypeNode.Nodes.Add("Columns");
                            ct.Tag = "ContentType Columns";
                            ct.ImageIndex = 0;
                            ct.SelectedImageIndex = 0;

                            #region Event Handlers
                            if (addEventHandler)
                            {
                                ct = contentTypeNode.Nodes.Add("Event Handlers");
                                ct.Tag = "ContentType Event Handlers";
                                ct.ImageIndex = 0;
                                ct.SelectedImageIndex = 0;
                            }
                            #endregion Event Handlers

                            ct = contentTypeNode.Nodes.Add("Workflow Associations");
                            ct.Tag = "ContentType Workflow Associations";
                            ct.ImageIndex = 0;
                            ct.SelectedImageIndex = 0;
                            if (this._enableApplicationDoEvents) Application.DoEvents();
                        }
                        catch (Exception ex)
                        {
                            // A failure on one content type is shown in its own message box and
                            // the loop continues. Any nodes added before the failure stay in the
                            // tree.
                            System.Windows.Forms.MessageBox.Show(ex.ToString());
                        }
                    }
                    if (this._enableApplicationDoEvents) Application.DoEvents();
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(this, string.Format("Error occured:\n{0}", ex.ToString()));
            }
        }
        #endregion
    }
}
