/*
 * Lets a user browse a SharePoint site in an explorer control and edit that web's Quick Launch and
 * top navigation bar as a tree, with a read-only view of the site collection's taxonomy
 * navigation. Every change is written straight to SharePoint, and then the whole tree is rebuilt
 * from a freshly opened SPWeb held in spWeb. A tree node's Name links it back to SharePoint: the
 * navigation node id as a number string, or a KEY_ constant for a menu root. Handlers parse that
 * Name and look the node up again by id. Navigation can also be exported to an XML file beside the
 * executable and imported back, merging nodes by title.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Web;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Publishing;
using Microsoft.SharePoint.Publishing.Navigation;
using Microsoft.SharePoint.Taxonomy.Generic;
using MOSSControls.WrapperClasses;

namespace MOSSControls
{
  /// <summary>
  /// WebUrl must be set before the form loads; with no URL, Load fills neither tree, and any rebind
  /// would find no site to open.
  /// </summary>
  public class DialogManageNavigationForm : Form
  {
    /// <summary>
    /// The KEY_ values serve both as tree node names and texts for the menu roots and as XML
    /// element names in exported files, so renaming one breaks files already exported.
    /// </summary>
    protected const string KEY_GLOBAL_NODES = "GlobalNodes";
    protected const string KEY_QUICK_LAUNCH = "QuickLaunch";
    protected const string KEY_TOP_NAVIGATION_BAR = "TopNavigationBar";
    /// <summary>
    /// Names the root tree node under which term sets are listed; it is never matched elsewhere, so
    /// taxonomy nodes take no edit actions.
    /// </summary>
    protected const string KEY_TAXONOMY_NAVIGATION = "TaxonomyNavigation";
    /// <summary>
    /// Element name written for each exported navigation node and the marker Import uses to tell
    /// node elements apart from menu elements.
    /// </summary>
    protected const string KEY_NAVIGATION_NODE = "NavNode";

    private string _webUrl;
    private SplitContainer splitContainer1;
    private SPSiteExplorer spSiteExplorer1;
    private SplitContainer splitContainer2;
    private Button btnMoveUp;
    private TreeView tvNavigation;
    private Button btnMoveDown;
    private Button btnCancel;
    private Button btnOK;
    private Button btnRemove;
    private Button btnAdd;
    private ContextMenuStrip contextMenuStrip1;
    private ToolStripMenuItem mnuContextAddNew;
    private ToolStripMenuItem mnuContextEdit;
    private ToolStripMenuItem mnuContextRemove;
    private Button btnExport;
    private ToolStripMenuItem mnuContextExport;
    private ToolStripMenuItem mnuContextImport;

    public string WebUrl
    {
      get { return _webUrl; }
      set { _webUrl = value; }
    }

    /// <summary>
    /// spWeb is disposed and replaced by RefreshSPWeb on every rebind and import, so
    /// SPNavigationNode objects from an earlier web must not be kept across those calls.
    /// </summary>
    protected Microsoft.SharePoint.SPSite spSite = null;
    protected Microsoft.SharePoint.SPWeb spWeb = null;

    private IContainer components = null;

    public DialogManageNavigationForm()
    {
      InitializeComponent();
    }

    private void btnOK_Click(object sender, EventArgs e)
    {
      Close();
    }

    private void btnCancel_Click(object sender, EventArgs e)
    {
      Close();
    }

    /// <summary>
    /// Errors while loading are shown in a message box and leave the form open with whatever was
    /// bound.
    /// </summary>
    private void DialogManageNavigationForm_Load(object sender, EventArgs e)
    {
      try
      {
        if (!string.IsNullOrEmpty(_webUrl))
        {
          // RefreshTree must run before BindSiteNavigation, because RefreshSPWeb opens its web
          // from spSiteExplorer1.SharepointSite.
          spSiteExplorer1.MOSSObjects = SPSiteExplorer.MOSSObjectsEnum.Webs | SPSiteExplorer.MOSSObjectsEnum.Folders | SPSiteExplorer.MOSSObjectsEnum.Lists | SPSiteExplorer.MOSSObjectsEnum.Libraries | SPSiteExplorer.MOSSObjectsEnum.Forms;
          spSiteExplorer1.RefreshTree(_webUrl);

          BindSiteNavigation();
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.ToString());
      }
    }

    private void btnAdd_Click(object sender, EventArgs e)
    {
      AddNode(spSiteExplorer1.SelectedNode);
    }

    private void btnRemove_Click(object sender, EventArgs e)
    {
      RemoveNode(tvNavigation.SelectedNode);
    }

    /// <summary>
    /// Turns the object behind the explorer's selected node into a URL and opens the add dialog
    /// prefilled with its text and URL. The new node goes under the navigation tree's selected
    /// node. With nothing selected there, AddNewNode still shows the dialog but adds nothing.
    /// </summary>
    protected void AddNode(TreeNode node)
    {
      // Nodes whose Tag is any other type, or null, are ignored without a message.
      if (node != null && node.Tag != null && (node.Tag is SPWeb || node.Tag is SPList || node.Tag is SPFolder || node.Tag is SPView || node.Tag is SPForm || node.Tag is SPListItem))
      {
        string url = null;
        // A list contributes its root folder URL rather than a view or form URL.
        if (node.Tag is SPWeb) url = (node.Tag as SPWeb).Url;
        else if (node.Tag is SPList) url = (node.Tag as SPList).RootFolder.Url;
        else if (node.Tag is SPFolder) url = (node.Tag as SPFolder).Url;
        else if (node.Tag is SPView) url = (node.Tag as SPView).Url;
        else if (node.Tag is SPForm) url = (node.Tag as SPForm).Url;
        else if (node.Tag is SPListItem) url = (node.Tag as SPListItem).Url;
        
        AddNewNode(tvNavigation.SelectedNode, node.Text, url, false);
      }
    }

    /// <summary>
    /// Only leaf nodes with a numeric Name are deleted, so menu roots and taxonomy nodes are left
    /// alone. A node with children is refused with a message, not deleted with them.
    /// </summary>
    protected void RemoveNode(TreeNode node)
    {
      if (node != null)
      {
        if (node.Nodes.Count == 0)
        {
          int id = -1;
          if (int.TryParse(node.Name, out id))
          {
            SPNavigationNode navNode = spWeb.Navigation.GetNodeById(id);
            // The parent is read before Delete so its id can be used to re-expand the rebuilt tree
            // at the same place.
            SPNavigationNode parent = navNode.Parent;
            navNode.Delete();
            BindSiteNavigation(parent.Id.ToString());
          }
        }
        else
        {
          MessageBox.Show("Navigation node has children nodes.");
        }
      }
    }

    /// <summary>
    /// Reorders a navigation node among its siblings through the SharePoint API, then rebuilds the
    /// tree and reselects the node. Its id does not change, so the Name still finds it.
    /// </summary>
    protected void MoveNode(TreeNode node, bool directionDown)
    {
      if (node != null)
      {
        int id = -1;
        if (int.TryParse(node.Name, out id))
        {
          SPNavigationNode navNode = spWeb.Navigation.GetNodeById(id);
          SPNavigationNode sibNode = null; 
          // The node's position is found by comparing ids, because the collection is scanned again
          // rather than indexed by the tree position.
          SPNavigationNodeCollection parentCol = navNode.Parent.Children;

          int navNodeIndex = -1;
          for (int i = 0; i < parentCol.Count; i++)
          {
            if (parentCol[i].Id == navNode.Id)
            {
              navNodeIndex = i;
              break;
            }
          }

          // Move places the node after the given sibling. Example with children A,B,C,D: moving C
          // (index 2) down puts it after D, giving A,B,D,C. The last node does not move down.
          if (directionDown)
          {
            if (navNodeIndex < parentCol.Count - 1)
            {
              sibNode = parentCol[navNodeIndex + 1];
              navNode.Move(parentCol, sibNode);
            }
          }
          else
          {
            // Moving up places the node after the sibling two back. C at index 2 goes after A,
            // giving A,C,B,D. At index 1 there is no such sibling, so MoveToFirst is used; index 0
            // does nothing.
            if (navNodeIndex > 1)
            {
              sibNode = parentCol[navNodeIndex - 2];
              navNode.Move(parentCol, sibNode);
            }
            else if (navNodeIndex == 1)
            {
              navNode.MoveToFirst(parentCol);
            }
          }

          BindSiteNavigation(node.Name);
          TreeNode[] nodes = tvNavigation.Nodes.Find(node.Name, true);
          if (nodes != null && nodes.Length > 0)
          {
            tvNavigation.SelectedNode = nodes[0];
          }
        }
      }
    }

    /// <summary>
    /// Both single-argument-or-less overloads rebind the taxonomy section too, because the
    /// three-argument overload clears the whole tree, taxonomy root included.
    /// </summary>
    protected void BindSiteNavigation()
    {
      BindSiteNavigation(null, false, null);
      BindTaxonomyNavigation();
    }

    protected void BindSiteNavigation(string expandNodeToKey)
    {
      BindSiteNavigation(expandNodeToKey, false, null);
      BindTaxonomyNavigation();
    }

    /// <summary>
    /// Clears and rebuilds the Quick Launch and top navigation bar branches from a newly opened
    /// web. When doExport is set, it also builds an XML document of the form
    /// Navigation/QuickLaunch|TopNavigationBar/NavNode…. That document includes both menus when
    /// nodeKeyToExport is empty, or only the named one. It returns null unless exporting, then
    /// expands the tree down to the node named expandNodeToKey.
    /// </summary>
    protected XmlDocument BindSiteNavigation(string expandNodeToKey, bool doExport, string nodeKeyToExport)
    {
      XmlDocument doc = null;
      XmlElement parentElement = null;

      // Clearing comes before RefreshSPWeb so no tree node outlives the web it was read from.
      if (tvNavigation.Nodes.Count > 0) tvNavigation.Nodes.Clear();
      RefreshSPWeb();

      // The root element records the web URL; Import does not read it back.
      if (doExport)
      {
        doc = new XmlDocument();
        parentElement = doc.CreateElement("Navigation");
        parentElement.SetAttribute("Url", spWeb.Url);
        doc.AppendChild(parentElement);
      }

      TreeNode node = tvNavigation.Nodes.Add(KEY_QUICK_LAUNCH, KEY_QUICK_LAUNCH);

      // For a menu not selected for export, the tree is still filled but with doExport false, so
      // no XML is written for it.
      if (doExport && (string.IsNullOrEmpty(nodeKeyToExport) || nodeKeyToExport == KEY_QUICK_LAUNCH))
      {
        parentElement = doc.CreateElement(KEY_QUICK_LAUNCH);
        doc.DocumentElement.AppendChild(parentElement);
        BindNavigationNode(spWeb.Navigation.QuickLaunch, node, parentElement, true);
      }
      else BindNavigationNode(spWeb.Navigation.QuickLaunch, node, parentElement, false);

      node = tvNavigation.Nodes.Add(KEY_TOP_NAVIGATION_BAR, KEY_TOP_NAVIGATION_BAR);

      if (doExport && (string.IsNullOrEmpty(nodeKeyToExport) || nodeKeyToExport == KEY_TOP_NAVIGATION_BAR))
      {
        parentElement = doc.CreateElement(KEY_TOP_NAVIGATION_BAR);
        doc.DocumentElement.AppendChild(parentElement);
        BindNavigationNode(spWeb.Navigation.TopNavigationBar, node, parentElement, true);
      }
      else BindNavigationNode(spWeb.Navigation.TopNavigationBar, node, parentElement, false);

      // The key is searched through all levels. A navigation id or menu key that is no longer
      // present, as after a delete, simply leaves the tree collapsed.
      if (!string.IsNullOrEmpty(expandNodeToKey))
      {
        TreeNode[] nodes = tvNavigation.Nodes.Find(expandNodeToKey, true);
        if (nodes != null && nodes.Length > 0)
        {
          ExpandParentNode(nodes[0], true);
        }
      }

      return doc;
    }

    /// <summary>
    /// Walks a navigation collection depth first, adding one tree node per navigation node, named
    /// by its id. When exporting, it mirrors each node as a NavNode element under parentElement,
    /// and the recursion passes the new element so children nest inside it. With parentNode null,
    /// the nodes go to the tree's top level and a final "&lt;Add new...&gt;" entry is appended.
    /// </summary>
    protected void BindNavigationNode(SPNavigationNodeCollection nodes, TreeNode parentNode, XmlElement parentElement, bool doExport)
    {
      foreach (SPNavigationNode navNode in nodes)
      {
        TreeNode node = null;
        XmlElement element = null;
        if (parentNode != null) node = parentNode.Nodes.Add(navNode.Id.ToString(), navNode.Title);
        else node = tvNavigation.Nodes.Add(navNode.Id.ToString(), navNode.Title);

        if (doExport && parentElement != null)
        {
          element = parentElement.OwnerDocument.CreateElement(KEY_NAVIGATION_NODE);
          element.SetAttribute("Title", navNode.Title);
          element.SetAttribute("Url", navNode.Url);
          element.SetAttribute("IsExternal", navNode.IsExternal.ToString());
          element.SetAttribute("IsVisible", navNode.IsVisible.ToString());
          // Date properties are written with the current culture's DateTime format, and as an
          // empty string when the property is absent.
          element.SetAttribute("CreatedDate", navNode.Properties["CreatedDate"] != null ? ((DateTime)navNode.Properties["CreatedDate"]).ToString() : "");
          element.SetAttribute("LastModifiedDate", navNode.Properties["LastModifiedDate"] != null ? ((DateTime)navNode.Properties["LastModifiedDate"]).ToString() : "");
          element.SetAttribute("UrlQueryString", navNode.Properties["UrlQueryString"] as string);
          element.SetAttribute("UrlFragment", navNode.Properties["UrlFragment"] as string);
          element.SetAttribute("Audience", navNode.Properties["Audience"] as string);
          element.SetAttribute("NodeType", navNode.Properties["NodeType"] as string);
          element.SetAttribute("BlankUrl", navNode.Properties["BlankUrl"] as string);
          element.SetAttribute("Target", navNode.Properties["Target"] as string);
          element.SetAttribute("vti_navsequencechild", navNode.Properties["vti_navsequencechild"] as string);
          element.SetAttribute("Description", navNode.Properties["Description"] as string);

          parentElement.AppendChild(element);
        }

        // Recursing with a null element when not exporting keeps the XML branch skipped at every
        // depth.
        if (navNode.Children.Count > 0)
        {
          BindNavigationNode(navNode.Children, node, element, doExport);
        }
      }

      if (parentNode == null) tvNavigation.Nodes.Add("NEW", "<Add new...>");
    }

    /// <summary>
    /// Expands the node and, when expandAllParents is true, each ancestor up to the root, so the
    /// node is actually visible.
    /// </summary>
    protected void ExpandParentNode(TreeNode node, bool expandAllParents)
    {
      node.Expand();
      if (node.Parent != null)
      {
        if (expandAllParents)
        {
          ExpandParentNode(node.Parent, expandAllParents);
        }
      }
    }

    /// <summary>
    /// Adds a node with empty node type, audience and target, so the node type falls back to
    /// AuthoredLinkPlain.
    /// </summary>
    protected void AddNavigationNode(SPNavigationNodeCollection parentNodesCol, string title, string url, bool isExternal, bool isHeading)
    {
      AddNavigationNode(parentNodesCol, title, url, isExternal, isHeading, "", "", "");
    }

    /// <summary>
    /// Appends a new node at the end of parentNodesCol and stamps its created and modified times.
    /// It writes the link properties and saves them with Update. The properties are set only after
    /// AddAsLast, and nothing is stored for them until the final Update.
    /// </summary>
    protected void AddNavigationNode(SPNavigationNodeCollection parentNodesCol, string title, string url, bool isExternal, bool isHeading, string nodeType, string audience, string target)
    {
      SPNavigationNode newNode = new SPNavigationNode(title, url, isExternal);
      parentNodesCol.AddAsLast(newNode);

      newNode.Properties["CreatedDate"] = DateTime.Now;
      newNode.Properties["LastModifiedDate"] = DateTime.Now;
      newNode.Properties["UrlQueryString"] = "";
      newNode.Properties["UrlFragment"] = "";
      newNode.Properties["Audience"] = audience;
      newNode.Properties["Target"] = target;

      // An import carries the exported NodeType, and the default applies only when none is given.
      if (string.IsNullOrEmpty(nodeType)) newNode.Properties["NodeType"] = "AuthoredLinkPlain";
      else newNode.Properties["NodeType"] = nodeType;

      if (isHeading)
      {
        // A heading without a URL is stored with BlankUrl "True", and one with a URL with "False".
        // The Heading node type then overrides any nodeType passed in.
        newNode.Properties["BlankUrl"] = string.IsNullOrEmpty(url) ? "True" : "False";
        newNode.Properties["vti_navsequencechild"] = "true"; //Marks as dynamic node
        newNode.Properties["Description"] = "";

        newNode.Properties["NodeType"] = "Heading";
      }

      newNode.Update();
    }

    /// <summary>
    /// Adds a TaxonomyNavigation root listing each term set of the site collection's group with its
    /// terms. Any error is shown in a message box and leaves the rest of the tree as bound. If the
    /// default term store is null, no taxonomy root is added.
    /// </summary>
    protected void BindTaxonomyNavigation()
    {
      try
      {
        TaxonomySession taxonomySession = new TaxonomySession(spWeb.Site);
        // UpdateCache makes the session read current term store data rather than cached terms.
        taxonomySession.UpdateCache();

        TermStore termStore = taxonomySession.DefaultSiteCollectionTermStore;

        if (termStore != null)
        {
          TreeNode node = tvNavigation.Nodes.Add(KEY_TAXONOMY_NAVIGATION, KEY_TAXONOMY_NAVIGATION);

          Group tGroup = termStore.GetSiteCollectionGroup(spWeb.Site);
          foreach (TermSet tSet in tGroup.TermSets)
          {
            TreeNode newNode = new TreeNode(tSet.Name);
            node.Nodes.Add(newNode);            

            // Each term set is resolved for this web under the named navigation provider, and its
            // top-level terms feed the recursive binder.
            NavigationTermSet navTermSet = NavigationTermSet.GetAsResolvedByWeb(tSet, spWeb, "GlobalNavigationTaxonomyProvider");
            BindTaxonomyTerm(navTermSet.Terms, newNode);
          }
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.ToString());
      }
    }

    /// <summary>
    /// Adds one tree node per navigation term, named by the term's Guid, recursing into child
    /// terms. Guid names never parse as int, so Remove, Move and Edit leave these nodes alone.
    /// </summary>
    protected void BindTaxonomyTerm(ReadOnlyCollection<NavigationTerm> terms, TreeNode parentNode)
    {
      foreach (NavigationTerm navTerm in terms)
      {
        TreeNode node = null;

        string navTerm_Title = navTerm.Title.Value;
        
        if (parentNode != null) node = parentNode.Nodes.Add(navTerm.Id.ToString(), navTerm_Title);
        else node = tvNavigation.Nodes.Add(navTerm.Id.ToString(), navTerm_Title);

        if (navTerm.Terms.Count > 0)
        {
          BindTaxonomyTerm(navTerm.Terms, node);
        }
      }
    }

    /// <summary>
    /// The SharePoint objects are released here rather than in Dispose, which only releases the
    /// form's components.
    /// </summary>
    private void DialogManageNavigationForm_FormClosing(object sender, FormClosingEventArgs e)
    {
      if (spWeb != null) spWeb.Dispose();
      if (spSite != null) spSite.Dispose();
    }

    /// <summary>
    /// After an in-place rename, a numeric Name renames the SharePoint node. If Update throws, the
    /// edit is cancelled so the label reverts.
    /// </summary>
    private void tvNavigation_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
    {
      int id = -1;
      if (int.TryParse(e.Node.Name, out id))
      {
        SPNavigationNode navNode = spWeb.Navigation.GetNodeById(id);
        // Label is null when the user cancels or leaves the text unchanged, and then nothing is
        // saved.
        if (navNode != null && e.Label != null)
        {
          navNode.Title = e.Label;
          try
          {
            navNode.Update();
          }
          catch (Exception)
          {
            e.CancelEdit = true;
          }
        }
      }
      else
      {
        // A node without a numeric id is treated as a new entry under its parent; if AddNewNode
        // reports no node added, the edit is cancelled.
        if (!AddNewNode(e.Node.Parent, e.Label, "", false)) e.CancelEdit = true;
      }
    }

    private void mnuContextAddNew_Click(object sender, EventArgs e)
    {
      if (tvNavigation.SelectedNode != null)
      {
        AddNewNode(tvNavigation.SelectedNode, "", "", false);
      }
    }

    /// <summary>
    /// Shows the input dialog for a new node and adds it where parentNode points. Under a menu root
    /// it is added to that menu; under a numeric-id node it becomes that node's last child. It
    /// returns true only in that last case, and any SharePoint error is shown and leaves the tree
    /// as it was.
    /// </summary>
    protected bool AddNewNode(TreeNode parentNode, string title, string url, bool isExternal)
    {
      bool nodeEdited = false;
      DialogInputForm f = new DialogInputForm();
      f.SelectedObject = new NavigationNodeWrapperClass(title, url, isExternal, null, null, false);
      if (f.ShowDialog(this) == DialogResult.OK)
      {
        NavigationNodeWrapperClass wc = f.SelectedObject as NavigationNodeWrapperClass;

        try
        {
          // A null parent or the global nodes key adds nothing, even after the dialog is accepted.
          if (parentNode == null){}
          else if (parentNode.Name == KEY_GLOBAL_NODES){}
          else if (parentNode.Name == KEY_QUICK_LAUNCH)
          {
            AddNavigationNode(spWeb.Navigation.QuickLaunch, wc.Title, wc.Url, wc.IsExternal, wc.IsHeading);
            BindSiteNavigation(KEY_QUICK_LAUNCH);
          }
          else if (parentNode.Name == KEY_TOP_NAVIGATION_BAR)
          {
            AddNavigationNode(spWeb.Navigation.TopNavigationBar, wc.Title, wc.Url, wc.IsExternal, wc.IsHeading);
            BindSiteNavigation(KEY_TOP_NAVIGATION_BAR);
          }
          else
          {
            int id = -1;
            // A Name that is neither a root key nor an int, such as a taxonomy term or term set,
            // adds nothing.
            if (int.TryParse(parentNode.Name, out id))
            {
              SPNavigationNode tNode = spWeb.Navigation.GetNodeById(id);
              if (tNode != null)
              {
                AddNavigationNode(tNode.Children, wc.Title, wc.Url, wc.IsExternal, wc.IsHeading);
                nodeEdited = true;
                BindSiteNavigation(tNode.Id.ToString());
              }
            }
          }
        }
        catch (Exception ex)
        {
          MessageBox.Show(ex.ToString());
        }
      }
      f.Dispose();

      return nodeEdited;
    }

    /// <summary>
    /// Opens the input dialog on an existing node's title, URL, audience, target and heading flag,
    /// and saves the result. It always rebinds afterwards, whether the dialog was accepted or
    /// cancelled.
    /// </summary>
    protected bool EditNode(TreeNode node)
    {
      bool nodeEdited = false;

      int id = -1;
      if (int.TryParse(node.Name, out id))
      {
        try
        {
          SPNavigationNode navNode = spWeb.Navigation.GetNodeById(id);

          if (navNode != null)
          {
            DialogInputForm f = new DialogInputForm();
            f.SelectedObject = new NavigationNodeWrapperClass(navNode.Title, navNode.Url, navNode.IsExternal, navNode.Properties["Audience"] as string, navNode.Properties["Target"] as string, navNode.Properties["NodeType"] as string == "Heading");
            if (f.ShowDialog(this) == DialogResult.OK)
            {
              NavigationNodeWrapperClass wc = f.SelectedObject as NavigationNodeWrapperClass;
              navNode.Title = wc.Title;
              navNode.Url = wc.Url;
              // An audience already containing ";;" is stored as entered; otherwise it is
              // prefixed, so "Managers" becomes ";;;;Managers". An empty audience removes the
              // property.
              if (!string.IsNullOrEmpty(wc.TargetAudience))
                if (wc.TargetAudience.Contains(";;")) navNode.Properties["Audience"] = wc.TargetAudience;
                else navNode.Properties["Audience"] = string.Format(";;;;{0}", wc.TargetAudience);
              else navNode.Properties["Audience"] = null;
              navNode.Properties["Target"] = wc.Target;

              // Clearing the heading flag in the dialog does not reset NodeType, so an existing
              // heading stays a heading.
              if (wc.IsHeading)
              {
                navNode.Properties["BlankUrl"] = string.IsNullOrEmpty(navNode.Url) ? "True" : "False";
                navNode.Properties["vti_navsequencechild"] = "true";
                navNode.Properties["Description"] = "";
                navNode.Properties["UrlFragment"] = "";

                navNode.Properties["NodeType"] = "Heading";
              }

              navNode.Update();
            }
            f.Dispose();

            // Refresh the tree
            BindSiteNavigation(navNode.Id.ToString());
          }
        }
        catch (Exception ex)
        {
          MessageBox.Show(ex.ToString());
        }
      }

      return nodeEdited;
    }

    /// <summary>
    /// Replaces spWeb with a new web from the explorer's site, disposing the previous one first.
    /// </summary>
    protected void RefreshSPWeb()
    {
      if (spWeb != null) spWeb.Dispose();

      spWeb = spSiteExplorer1.SharepointSite.OpenWeb();
    }

    /// <summary>
    /// Rebuilds the tree while collecting XML for the given menu, or both menus when the key is
    /// null, and then re-adds the taxonomy branch.
    /// </summary>
    protected void Export(string nodeKeyToExport)
    {
      XmlDocument doc = BindSiteNavigation(null, true, nodeKeyToExport);
      BindTaxonomyNavigation();
      if (doc != null)
      {
        // The file is always navigation.xml in the executable's folder, replacing any earlier
        // export.
        string path = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "navigation.xml");
        doc.Save(path);
        MessageBox.Show("Navigation saved to file : " + path);
      }
    }

    /// <summary>
    /// Loads a user-chosen XML file and merges it into the web's navigation. A load or parse error
    /// is shown by message only. The tree is not rebound afterwards.
    /// </summary>
    protected void Import(string nodeKeyToImport)
    {
      XmlDocument doc = new XmlDocument();
      // With no resolver, the loaded file's external DTD or entity references are not fetched.
      doc.XmlResolver = null;
      OpenFileDialog d = new OpenFileDialog();
      d.InitialDirectory = Path.GetDirectoryName(Application.ExecutablePath);
      if (d.ShowDialog() == DialogResult.OK)
      {
        try
        {
          doc.Load(d.FileName);
          // A menu key keeps only that menu's element, as Export writes only that menu.
          if (!string.IsNullOrEmpty(nodeKeyToImport))
            for (int i = doc.DocumentElement.ChildNodes.Count - 1; i >= 0; i--)
              if (doc.DocumentElement.ChildNodes[i].Name != nodeKeyToImport) doc.DocumentElement.RemoveChild(doc.DocumentElement.ChildNodes[i]);
          Import(doc.DocumentElement, null, null);
        }
        catch (Exception ex)
        {
          MessageBox.Show(ex.Message);
        }
      }
    }

    /// <summary>
    /// Recursive merge of one XML element. At the root, the QuickLaunch and TopNavigationBar
    /// children pick the target collections. A NavNode is matched by title within the current
    /// collection and reused, or added last if missing, and its children go under it. Each level
    /// has its own try/catch, so a failure shows a message and skips only that element's remaining
    /// children.
    /// </summary>
    protected void Import(XmlElement element, string navigationKey, SPNavigationNodeCollection nodes)
    {
      // Runs for the root element only, so the whole import works against one freshly opened web.
      if (navigationKey == null) RefreshSPWeb();

      try
      {
        SPNavigationNode parentNav = null;       

        // A NavNode without a Title adds nothing, and its children are merged into the same
        // collection it was in.
        if (navigationKey == KEY_NAVIGATION_NODE)
        {
          // 'Key' element

          string title = null;
          if (element.HasAttribute("Title") && !string.IsNullOrEmpty(element.Attributes["Title"].Value))
          {
            title = element.Attributes["Title"].Value;

            // Only the first node with the same title matches. Importing "Home" where a "Home"
            // already exists creates no duplicate but merges the children into it.
            foreach (SPNavigationNode navNode in nodes)
            {
              if (navNode.Title == title)
              {
                parentNav = navNode;
                break;
              }
            }

            if (parentNav != null)
            {
              //Key already exists
            }
            else
            {
              //Add new key
              string url = element.HasAttribute("Url") ? element.Attributes["Url"].Value : "";
              bool isExternal = element.HasAttribute("IsExternal") ? element.Attributes["IsExternal"].Value == "True" : false;
              bool isHeading = element.HasAttribute("NodeType") ? element.Attributes["NodeType"].Value == "Heading" : false;
              string audience = element.HasAttribute("Audience") ? element.Attributes["Audience"].Value : "";
              string target = element.HasAttribute("Target") ? element.Attributes["Target"].Value : "";
              string nodeType = element.HasAttribute("NodeType") ? element.Attributes["NodeType"].Value : "";
              AddNavigationNode(nodes, title, url, isExternal, isHeading, nodeType, audience, target);
              // The just-added node is taken as the last of the collection, which relies on
              // AddAsLast placing it there.
              parentNav = nodes[nodes.Count - 1];
            }
          }
        }

        if (element.HasChildNodes)
        {
          foreach (XmlElement childElement in element.ChildNodes)
          {
            if (childElement.Name == KEY_QUICK_LAUNCH) Import(childElement, childElement.Name, spWeb.Navigation.QuickLaunch);
            else if (childElement.Name == KEY_TOP_NAVIGATION_BAR) Import(childElement, childElement.Name, spWeb.Navigation.TopNavigationBar);
            else
            {
              // Menu elements carry no node of their own, so their NavNode children are imported
              // into the collection passed in.
              if(parentNav != null) Import(childElement, childElement.Name, parentNav.Children);
              else Import(childElement, childElement.Name, nodes);
            }
          }
        }
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }
    }

    /// <summary>
    /// A right click selects the clicked node, so the context menu acts on it. Import and Export
    /// are shown only for the two menu roots.
    /// </summary>
    private void tvNavigation_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
    {
      if (e.Button == MouseButtons.Right)
      {
        mnuContextImport.Visible = false;
        mnuContextExport.Visible = false;

        if (e.Node != null)
        {
          tvNavigation.SelectedNode = e.Node;

          if (e.Node.Name == KEY_QUICK_LAUNCH || e.Node.Name == KEY_TOP_NAVIGATION_BAR)
          {
            mnuContextImport.Visible = true;
            mnuContextExport.Visible = true;
          }

        }
      }
    }

    /// <summary>
    /// Double-clicking edits the node; nodes without a numeric id do nothing.
    /// </summary>
    private void tvNavigation_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
    {
      if(e.Node != null)
      {
        EditNode(e.Node);
      }
    }

    private void btnMoveUp_Click(object sender, EventArgs e)
    {
      if (tvNavigation.SelectedNode != null)
      {
        MoveNode(tvNavigation.SelectedNode, false);
      }
    }

    private void btnMoveDown_Click(object sender, EventArgs e)
    {
      if (tvNavigation.SelectedNode != null)
      {
        MoveNode(tvNavigation.SelectedNode, true);
      }
    }

    private void mnuContextEdit_Click(object sender, EventArgs e)
    {
      if (tvNavigation.SelectedNode != null)
      {
        EditNode(tvNavigation.SelectedNode);
      }
    }

    private void mnuContextRemove_Click(object sender, EventArgs e)
    {
      if (tvNavigation.SelectedNode != null)
      {
        RemoveNode(tvNavigation.SelectedNode);
      }
    }

    /// <summary>
    /// The selected root's name, QuickLaunch or TopNavigationBar, limits the import to that menu's
    /// element.
    /// </summary>
    private void mnuContextImport_Click(object sender, EventArgs e)
    {
      if (tvNavigation.SelectedNode != null)
      {
        Import(tvNavigation.SelectedNode.Name);
      }
      // Both items are hidden again so they reappear only after the next right click on a menu
      // root.
      mnuContextImport.Visible = false;
    }

    private void mnuContextExport_Click(object sender, EventArgs e)
    {
      if (tvNavigation.SelectedNode != null)
      {
        Export(tvNavigation.SelectedNode.Name);
      }
      mnuContextExport.Visible = false;
    }

    private void btnExport_Click(object sender, EventArgs e)
    {
      Export(null);
    }

    /// <summary>
    /// Only the container components are released here; spWeb and spSite are disposed in
    /// FormClosing.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Builds the layout: the explorer with add and remove buttons on the left, and on the right
    /// the navigation tree with Up/Down over OK, Cancel and Export. LabelEdit on the tree is what
    /// raises AfterLabelEdit, and the Import and Export menu items start hidden.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this.splitContainer1 = new System.Windows.Forms.SplitContainer();
      this.btnRemove = new System.Windows.Forms.Button();
      this.btnAdd = new System.Windows.Forms.Button();
      this.spSiteExplorer1 = new MOSSControls.SPSiteExplorer();
      this.splitContainer2 = new System.Windows.Forms.SplitContainer();
      this.btnMoveDown = new System.Windows.Forms.Button();
      this.btnMoveUp = new System.Windows.Forms.Button();
      this.tvNavigation = new System.Windows.Forms.TreeView();
      this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
      this.mnuContextAddNew = new System.Windows.Forms.ToolStripMenuItem();
      this.mnuContextEdit = new System.Windows.Forms.ToolStripMenuItem();
      this.mnuContextRemove = new System.Windows.Forms.ToolStripMenuItem();
      this.btnExport = new System.Windows.Forms.Button();
      this.btnCancel = new System.Windows.Forms.Button();
      this.btnOK = new System.Windows.Forms.Button();
      this.mnuContextExport = new System.Windows.Forms.ToolStripMenuItem();
      this.mnuContextImport = new System.Windows.Forms.ToolStripMenuItem();
      this.splitContainer1.Panel1.SuspendLayout();
      this.splitContainer1.Panel2.SuspendLayout();
      this.splitContainer1.SuspendLayout();
      this.splitContainer2.Panel1.SuspendLayout();
      this.splitContainer2.Panel2.SuspendLayout();
      this.splitContainer2.SuspendLayout();
      this.contextMenuStrip1.SuspendLayout();
      this.SuspendLayout();
      // 
      // splitContainer1
      // 
      this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
      this.splitContainer1.Location = new System.Drawing.Point(0, 0);
      this.splitContainer1.Name = "splitContainer1";
      // 
      // splitContainer1.Panel1
      // 
      this.splitContainer1.Panel1.Controls.Add(this.btnRemove);
      this.splitContainer1.Panel1.Controls.Add(this.btnAdd);
      this.splitContainer1.Panel1.Controls.Add(this.spSiteExplorer1);
      // 
      // splitContainer1.Panel2
      // 
      this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
      this.splitContainer1.Size = new System.Drawing.Size(534, 448);
      this.splitContainer1.SplitterDistance = 262;
      this.splitContainer1.TabIndex = 1;
      // 
      // btnRemove
      // 
      this.btnRemove.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.btnRemove.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btnRemove.Location = new System.Drawing.Point(227, 212);
      this.btnRemove.Name = "btnRemove";
      this.btnRemove.Size = new System.Drawing.Size(32, 38);
      this.btnRemove.TabIndex = 4;
      this.btnRemove.Text = "-";
      this.btnRemove.UseVisualStyleBackColor = true;
      this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
      // 
      // btnAdd
      // 
      this.btnAdd.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.btnAdd.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.btnAdd.Location = new System.Drawing.Point(227, 143);
      this.btnAdd.Name = "btnAdd";
      this.btnAdd.Size = new System.Drawing.Size(32, 38);
      this.btnAdd.TabIndex = 3;
      this.btnAdd.Text = "+";
      this.btnAdd.UseVisualStyleBackColor = true;
      this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
      // 
      // spSiteExplorer1
      // 
      this.spSiteExplorer1.Dock = System.Windows.Forms.DockStyle.Left;
      this.spSiteExplorer1.EnableApplicationDoEvents = true;
      this.spSiteExplorer1.Location = new System.Drawing.Point(0, 0);
      this.spSiteExplorer1.Name = "spSiteExplorer1";
      this.spSiteExplorer1.ShowAddressBar = false;
      this.spSiteExplorer1.Size = new System.Drawing.Size(221, 448);
      this.spSiteExplorer1.TabIndex = 0;
      this.spSiteExplorer1.URL = "http://sharepoint.example";
      // 
      // splitContainer2
      // 
      this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
      this.splitContainer2.Location = new System.Drawing.Point(0, 0);
      this.splitContainer2.Name = "splitContainer2";
      this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
      // 
      // splitContainer2.Panel1
      // 
      this.splitContainer2.Panel1.Controls.Add(this.btnMoveDown);
      this.splitContainer2.Panel1.Controls.Add(this.btnMoveUp);
      this.splitContainer2.Panel1.Controls.Add(this.tvNavigation);
      // 
      // splitContainer2.Panel2
      // 
      this.splitContainer2.Panel2.Controls.Add(this.btnExport);
      this.splitContainer2.Panel2.Controls.Add(this.btnCancel);
      this.splitContainer2.Panel2.Controls.Add(this.btnOK);
      this.splitContainer2.Size = new System.Drawing.Size(268, 448);
      this.splitContainer2.SplitterDistance = 396;
      this.splitContainer2.TabIndex = 0;
      // 
      // btnMoveDown
      // 
      this.btnMoveDown.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.btnMoveDown.Location = new System.Drawing.Point(221, 212);
      this.btnMoveDown.Name = "btnMoveDown";
      this.btnMoveDown.Size = new System.Drawing.Size(44, 38);
      this.btnMoveDown.TabIndex = 2;
      this.btnMoveDown.Text = "Down";
      this.btnMoveDown.UseVisualStyleBackColor = true;
      this.btnMoveDown.Click += new System.EventHandler(this.btnMoveDown_Click);
      // 
      // btnMoveUp
      // 
      this.btnMoveUp.Anchor = System.Windows.Forms.AnchorStyles.Right;
      this.btnMoveUp.Location = new System.Drawing.Point(221, 143);
      this.btnMoveUp.Name = "btnMoveUp";
      this.btnMoveUp.Size = new System.Drawing.Size(44, 38);
      this.btnMoveUp.TabIndex = 1;
      this.btnMoveUp.Text = "Up";
      this.btnMoveUp.UseVisualStyleBackColor = true;
      this.btnMoveUp.Click += new System.EventHandler(this.btnMoveUp_Click);
      // 
      // tvNavigation
      // 
      this.tvNavigation.ContextMenuStrip = this.contextMenuStrip1;
      this.tvNavigation.Dock = System.Windows.Forms.DockStyle.Left;
      this.tvNavigation.HideSelection = false;
      this.tvNavigation.LabelEdit = true;
      this.tvNavigation.Location = new System.Drawing.Point(0, 0);
      this.tvNavigation.Name = "tvNavigation";
      this.tvNavigation.Size = new System.Drawing.Size(218, 396);
      this.tvNavigation.TabIndex = 0;
      this.tvNavigation.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.tvNavigation_AfterLabelEdit);
      this.tvNavigation.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvNavigation_NodeMouseClick);
      this.tvNavigation.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvNavigation_NodeMouseDoubleClick);
      // 
      // contextMenuStrip1
      // 
      this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuContextAddNew,
            this.mnuContextEdit,
            this.mnuContextRemove,
            this.mnuContextExport,
            this.mnuContextImport});
      this.contextMenuStrip1.Name = "contextMenuStrip1";
      this.contextMenuStrip1.Size = new System.Drawing.Size(153, 136);
      // 
      // mnuContextAddNew
      // 
      this.mnuContextAddNew.Name = "mnuContextAddNew";
      this.mnuContextAddNew.Size = new System.Drawing.Size(152, 22);
      this.mnuContextAddNew.Text = "Add New";
      this.mnuContextAddNew.Click += new System.EventHandler(this.mnuContextAddNew_Click);
      // 
      // mnuContextEdit
      // 
      this.mnuContextEdit.Name = "mnuContextEdit";
      this.mnuContextEdit.Size = new System.Drawing.Size(152, 22);
      this.mnuContextEdit.Text = "Edit";
      this.mnuContextEdit.Click += new System.EventHandler(this.mnuContextEdit_Click);
      // 
      // mnuContextRemove
      // 
      this.mnuContextRemove.Name = "mnuContextRemove";
      this.mnuContextRemove.Size = new System.Drawing.Size(152, 22);
      this.mnuContextRemove.Text = "Remove";
      this.mnuContextRemove.Click += new System.EventHandler(this.mnuContextRemove_Click);
      // 
      // btnExport
      // 
      this.btnExport.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
      this.btnExport.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnExport.Location = new System.Drawing.Point(183, 13);
      this.btnExport.Name = "btnExport";
      this.btnExport.Size = new System.Drawing.Size(75, 23);
      this.btnExport.TabIndex = 2;
      this.btnExport.Text = "Export";
      this.btnExport.UseVisualStyleBackColor = true;
      this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
      // 
      // btnCancel
      // 
      this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
      this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnCancel.Location = new System.Drawing.Point(98, 13);
      this.btnCancel.Name = "btnCancel";
      this.btnCancel.Size = new System.Drawing.Size(75, 23);
      this.btnCancel.TabIndex = 1;
      this.btnCancel.Text = "Cancel";
      this.btnCancel.UseVisualStyleBackColor = true;
      this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
      // 
      // btnOK
      // 
      this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
      this.btnOK.Location = new System.Drawing.Point(12, 13);
      this.btnOK.Name = "btnOK";
      this.btnOK.Size = new System.Drawing.Size(75, 23);
      this.btnOK.TabIndex = 0;
      this.btnOK.Text = "OK";
      this.btnOK.UseVisualStyleBackColor = true;
      this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
      // 
      // mnuContextExport
      // 
      this.mnuContextExport.Name = "mnuContextExport";
      this.mnuContextExport.Size = new System.Drawing.Size(152, 22);
      this.mnuContextExport.Text = "Export";
      this.mnuContextExport.Visible = false;
      this.mnuContextExport.Click += new System.EventHandler(this.mnuContextExport_Click);
      // 
      // mnuContextImport
      // 
      this.mnuContextImport.Name = "mnuContextImport";
      this.mnuContextImport.Size = new System.Drawing.Size(152, 22);
      this.mnuContextImport.Text = "Import";
      this.mnuContextImport.Visible = false;
      this.mnuContextImport.Click += new System.EventHandler(this.mnuContextImport_Click);
      // 
      // DialogManageNavigationForm
      // 
      this.AcceptButton = this.btnOK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnCancel;
      this.ClientSize = new System.Drawing.Size(534, 448);
      this.Controls.Add(this.splitContainer1);
      this.Name = "DialogManageNavigationForm";
      this.Text = "Manage Navigation";
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DialogManageNavigationForm_FormClosing);
      this.Load += new System.EventHandler(this.DialogManageNavigationForm_Load);
      this.splitContainer1.Panel1.ResumeLayout(false);
      this.splitContainer1.Panel2.ResumeLayout(false);
      this.splitContainer1.ResumeLayout(false);
      this.splitContainer2.Panel1.ResumeLayout(false);
      this.splitContainer2.Panel2.ResumeLayout(false);
      this.splitContainer2.ResumeLayout(false);
      this.contextMenuStrip1.ResumeLayout(false);
      this.ResumeLayout(false);
    }
  }
}
