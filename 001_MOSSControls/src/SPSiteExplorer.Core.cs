/*
 * Provides a tree browser for a SharePoint site. RefreshTree tears down the previous tree and site
 * collection, then builds new root nodes, either from the object model or, in web service mode,
 * from remote calls. Nodes carry SharePoint objects or container captions in Tag, which later code
 * such as GetListTemplate reads back. The MOSSObjects flags decide which branches are built. The
 * refreshing and refreshed events bracket each rebuild. The site field, the checked-node list and
 * the tree are shared state that every refresh resets together.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Windows.Forms;
using Microsoft.SharePoint;
using MOSSControls.WrapperClasses;

namespace MOSSControls
{
    public partial class SPSiteExplorer : UserControl
    {
        #region Fields
        /// <summary>
        /// Web-scoped Publishing feature ("PublishingWeb").
        /// </summary>
        private const string FEATURE_ID_PUBLISHING = "94c94ca6-b32f-4da9-a9e3-1f3d343d7ecb";

        /// <summary>
        /// Site collection opened by RefreshTree and disposed at the start of the next refresh; it
        /// stays null in web service mode, so SharepointSite returns null there.
        /// </summary>
        private SPSite site;
        private ICredentials credentials = CredentialCache.DefaultCredentials;
        /// <summary>
        /// RefreshTree empties this list together with the tree, so no entry outlives the nodes it
        /// refers to.
        /// </summary>
        private List<TreeNode> checkedNodes = new List<TreeNode>();
        private List<FieldWrapper> fieldsWrapperList = new List<FieldWrapper>();
        private string _errorsInfo;
        /// <summary>
        /// Bit flags that RefreshTree tests to choose which branches it builds; All by default.
        /// </summary>
        private MOSSObjectsEnum _mossObjects = MOSSObjectsEnum.All;
        private string _openSaveFilePath = "";

        private bool _enableApplicationDoEvents = false;
        private int _maxSubSiteLevelAutoRetrieve = 1;
        private bool _exportColumnsUseSchemaXML = true;
        private bool _exportContentTypesUseSchemaXML = false;
        private bool _exportContentTypesUseSimpleXML = false;
        private bool _exportListUseSchemaXML = false;
        private bool _useWebServices = false;
        private bool _allowUpdateProperties = false;
        private bool _useElevatedPrivileges = false;
        private bool _showCheckBoxes = true;
        private bool _showToolBar = true;
        private bool _showAddressBar = true;
        private bool _allowContextMenu = true;
        #endregion

        #region Events
        public event EventHandler<WebEventArgs> onWebSelected;
        public event EventHandler<NodeMouseClickEventArgs> onNodeMouseClick;
        public event EventHandler<StatusChangedEventArgs> onStatusChanged;
        public event EventHandler<ImportExportEventArgs> onImported;
        public event EventHandler<ImportExportEventArgs> onExported;
        public event EventHandler<ImportExportEventArgs> onPreviewExported;
        public event EventHandler<ImportExportEventArgs> onPreviewImported;
        public event EventHandler<SiteExplorerEventArgs> onDeleted;
        public event EventHandler<SiteExplorerEventArgs> onRefreshing;
        public event EventHandler<SiteExplorerEventArgs> onRefreshed;
        public event EventHandler<ContentTypeEventArgs> onExploreContentType;
        public event TreeNodeMouseClickEventHandler tvItemsAfterSelect;
        #endregion

        public SPSiteExplorer()
        {
            InitializeComponent();
        }

        #region Properties
        public MOSSObjectsEnum MOSSObjects
        {
            get { return _mossObjects; }
            set { _mossObjects = value; }
        }

        public string OpenSaveFilePath
        {
            get { return _openSaveFilePath; }
            set { _openSaveFilePath = value; }
        }

        public bool ExportColumnsUseSchemaXML
        {
            get { return _exportColumnsUseSchemaXML; }
        }

        public bool ExportContentTypesUseSchemaXML
        {
            get { return _exportContentTypesUseSchemaXML; }
        }

        public bool ExportListUseSchemaXML
        {
            get { return _exportListUseSchemaXML; }
        }

        public bool EnableApplicationDoEvents
        {
            get { return _enableApplicationDoEvents; }
            set { _enableApplicationDoEvents = value; }
        }

        public bool ShowAddressBar
        {
            get { return _showAddressBar; }
            set { _showAddressBar = value; }
        }

        /// <summary>
        /// Reads and writes the address box directly, so the parameterless RefreshTree uses
        /// whatever text the user last typed.
        /// </summary>
        public string URL
        {
            get { return this.txtURL.Text; }
            set { this.txtURL.Text = value; }
        }

        public TreeNode SelectedNode
        {
            get { return this.tvItems.SelectedNode; }
        }

        public SPSite SharepointSite
        {
            get { return this.site; }
        }
        #endregion

        #region Tree
        public void RefreshTree()
        {
            this.RefreshTree(this.txtURL.Text);
        }

        /// <summary>
        /// Rebuilds the tree for url: the web at url as the first root node, then the site
        /// collection node with its containers. With UseWebServices only the web is built, remotely.
        /// </summary>
        public void RefreshTree(string url)
        {
            // Raised before anything is torn down, so handlers still see the old tree and site.
            if (this.onRefreshing != null)
                this.onRefreshing(this, new SiteExplorerEventArgs(url));

            this.txtURL.Text = url;
            // This runs while the old nodes are still in the tree and before the old site is
            // disposed.
            this.DisposeObjects();
            this.tvItems.Nodes.Clear();
            this.checkedNodes.Clear();
            if (this.site != null)
                this.site.Dispose();
            this.site = null;

            // AddWebs and AddWebsWS add under a parent node; the nodes are moved to the tree's
            // root afterwards.
            TreeNode root = new TreeNode();
            // Web service mode opens no SPSite and honours no MOSSObjects flags.
            if (this._useWebServices)
            {
                // The web node built here becomes root.Nodes[0]. The next two calls index its
                // fourth and fifth children, so they throw if fewer than five were added.
                this.AddWebsWS(root, url, 0);
                // Remote nodes cannot be expanded later, so content types (Nodes[3]) and
                // columns (Nodes[4]) are bound now.
                this.BindContentTypesWS(url, root.Nodes[0].Nodes[3], true);
                this.BindColumnsWS(url, root.Nodes[0].Nodes[4]);
            }
            else
            {
                // SPSite resolves the site collection containing url. OpenWeb() with no argument
                // then opens the web that url points into, which may be a subweb.
                this.site = new SPSite(url);

                // A branch is built only when its flag bit is set; for example, with Webs alone
                // the tree gets the web node and no site collection node.
                if ((this.MOSSObjects & MOSSObjectsEnum.Webs) == MOSSObjectsEnum.Webs)
                    this.AddWebs(root, this.site.OpenWeb(), 0);

                if ((this.MOSSObjects & MOSSObjectsEnum.SiteCollections) == MOSSObjectsEnum.SiteCollections)
                {
                    // Captioned with the site collection's own URL, which differs from the typed
                    // url when that points at a subweb.
                    TreeNode siteNode = root.Nodes.Add(this.site.Url);
                    siteNode.Tag = this.site;
                    siteNode.ImageIndex = 19;
                    siteNode.SelectedImageIndex = 19;

                    if ((this.MOSSObjects & MOSSObjectsEnum.ContentTypes) == MOSSObjectsEnum.ContentTypes)
                        this.AddContainerNode(siteNode, "Content Types", 32);
                    if ((this.MOSSObjects & MOSSObjectsEnum.Columns) == MOSSObjectsEnum.Columns)
                        this.AddContainerNode(siteNode, "Columns", 31);
                    if ((this.MOSSObjects & MOSSObjectsEnum.Features) == MOSSObjectsEnum.Features)
                    {
                        this.AddContainerNode(siteNode, "Site Features", 23);
                        this.AddContainerNode(siteNode, "Web Application Features", 23);
                    }
                    // Added whenever the site collection node exists, regardless of the other
                    // flags.
                    this.AddContainerNode(siteNode, "Job Definitions", 27);
                }
            }

            // The nodes are copied out and root is cleared first, because a TreeNode cannot be
            // added to the tree while it still belongs to another collection.
            TreeNode[] nodes = new TreeNode[root.Nodes.Count];
            root.Nodes.CopyTo(nodes, 0);
            root.Nodes.Clear();
            this.tvItems.Nodes.AddRange(nodes);

            // Raised only after the new nodes are in the tree; an exception earlier in the rebuild
            // skips it.
            if (this.onRefreshed != null)
                this.onRefreshed(this, new SiteExplorerEventArgs(url));
        }

        /// <summary>
        /// The caption doubles as the Tag, so later code can tell containers apart by that string.
        /// The same image is used in both states so the icon does not change on selection.
        /// </summary>
        private void AddContainerNode(TreeNode parent, string tag, int imageIndex)
        {
            TreeNode node = parent.Nodes.Add(tag);
            node.Tag = tag;
            node.ImageIndex = imageIndex;
            node.SelectedImageIndex = imageIndex;
        }

        protected void DisposeObjects()
        {
            this.DisposeObjects(null);
        }

        /// <summary>
        /// Name of the import target web's list template of type serverTemplate; the web's
        /// templates are already in its language. Null when the web has no such template.
        /// </summary>
        protected string GetListTemplate(int serverTemplate, uint language)
        {
            // Requires the selected node's parent to carry the target SPWeb; any other Tag leaves
            // web null and the loop throws.
            SPWeb web = this.tvItems.SelectedNode.Parent.Tag as SPWeb;
            foreach (SPListTemplate template in web.ListTemplates)
            {
                // The first template whose numeric type matches wins. For example, serverTemplate
                // 100 returns the name of the first template whose Type is 100.
                if ((int)template.Type == serverTemplate)
                    return template.Name;
            }
            return null;
        }

        /// <summary>
        /// Protected and virtual, so a subclass can override how the event is raised.
        /// </summary>
        protected virtual void OnExploreContentType(ContentTypeEventArgs e)
        {
            if (this.onExploreContentType != null)
                this.onExploreContentType(this, e);
        }
        #endregion
    }
}
