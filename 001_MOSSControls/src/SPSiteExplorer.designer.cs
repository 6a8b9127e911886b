namespace MOSSControls
{
    public partial class SPSiteExplorer
    {
        /// <summary> 
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Vom Komponenten-Designer generierter Code

        /// <summary> 
        /// Erforderliche Methode für die Designerunterstützung. 
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MOSSControls.SPSiteExplorer));
            this.tvItems = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.txtURL = new System.Windows.Forms.TextBox();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnShowProperties = new System.Windows.Forms.ToolStripButton();
            this.btnShowSettings = new System.Windows.Forms.ToolStripButton();
            this.btnShowWebApplications = new System.Windows.Forms.ToolStripButton();
            this.contextMenu1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.btnContextMenuImport = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuExport = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuPreviewExport = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuPreviewImport = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuRemove = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuDeleteAllItems = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuSeperatorGetFunctions = new System.Windows.Forms.ToolStripSeparator();
            this.btnContextMenuGetById = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuExecuteCAMLQuery = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuEditItemById = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuDeleteById = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuBatchCreate = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuBatchUpdate = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuBatchDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuBatchMove = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuBatchCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuRevertToDefinition = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuGetContentTypeById = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuGetColumnById = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuSeperatorRecycleBin = new System.Windows.Forms.ToolStripSeparator();
            this.btnContextMenuRecycleBinSendAllTo2ndStage = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuRecycleBinDeleteAll = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuSeperatorJobs = new System.Windows.Forms.ToolStripSeparator();
            this.btnContextMenuAddJobDefinition = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuDeleteJobDefinition = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuRunJob = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuSeperatorEventHandlers = new System.Windows.Forms.ToolStripSeparator();
            this.btnContextMenuAddHandler = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuRemoveHandler = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuSeperatorWorkflowAssociations = new System.Windows.Forms.ToolStripSeparator();
            this.btnContextMenuWorklfowAssociations = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuWorklfowPublishEvent = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuSearchUser = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuUserAccess = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuGroupAccess = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuManageNavigation = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuGetFeatureById = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuRemoveFeature = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuGetWeb = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuProperties = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuCalculateFilesSize = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.btnContextMenuDownloadFile = new System.Windows.Forms.ToolStripMenuItem();
            this.panel1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.contextMenu1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tvItems
            // 
            this.tvItems.CheckBoxes = true;
            this.tvItems.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvItems.HideSelection = false;
            this.tvItems.ImageIndex = 0;
            this.tvItems.ImageList = this.imageList1;
            this.tvItems.Location = new System.Drawing.Point(0, 53);
            this.tvItems.Margin = new System.Windows.Forms.Padding(4);
            this.tvItems.Name = "tvItems";
            this.tvItems.SelectedImageIndex = 0;
            this.tvItems.Size = new System.Drawing.Size(389, 273);
            this.tvItems.TabIndex = 37;
            this.tvItems.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvItems_AfterCheck);
            this.tvItems.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvItems_AfterSelect);
            this.tvItems.NodeMouseClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvItems_NodeMouseClick);
            this.tvItems.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.tvItems_NodeMouseDoubleClick);
            this.tvItems.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tvItems_KeyDown);
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "Folder Blue.ico");
            this.imageList1.Images.SetKeyName(1, "Globe 2.ico");
            this.imageList1.Images.SetKeyName(2, "Home 2.ico");
            this.imageList1.Images.SetKeyName(3, "noextension32.gif");
            this.imageList1.Images.SetKeyName(4, "PAGELOGO.GIF");
            this.imageList1.Images.SetKeyName(5, "DESVIEW.GIF");
            this.imageList1.Images.SetKeyName(6, "DETAIL.GIF");
            this.imageList1.Images.SetKeyName(7, "EXC16.GIF");
            this.imageList1.Images.SetKeyName(8, "GENERIC.GIF");
            this.imageList1.Images.SetKeyName(9, "ITSMRTPG.GIF");
            this.imageList1.Images.SetKeyName(10, "LISTSET.GIF");
            this.imageList1.Images.SetKeyName(11, "LTDATASH.GIF");
            this.imageList1.Images.SetKeyName(12, "LTDCL.GIF");
            this.imageList1.Images.SetKeyName(13, "FOLDER16.GIF");
            this.imageList1.Images.SetKeyName(14, "ICGEN.GIF");
            this.imageList1.Images.SetKeyName(15, "CAT.GIF");
            this.imageList1.Images.SetKeyName(16, "STSICON.GIF");
            this.imageList1.Images.SetKeyName(17, "SMT_ICON.GIF");
            this.imageList1.Images.SetKeyName(18, "GenericFeature.gif");
            this.imageList1.Images.SetKeyName(19, "SPSSITES.GIF");
            this.imageList1.Images.SetKeyName(20, "SERVICES.GIF");
            this.imageList1.Images.SetKeyName(21, "SETTINGS.GIF");
            this.imageList1.Images.SetKeyName(22, "WssBasicWebPartsFeature.gif");
            this.imageList1.Images.SetKeyName(23, "WssTeamCollaborationFeature.gif");
            this.imageList1.Images.SetKeyName(24, "OPENFOLD.GIF");
            this.imageList1.Images.SetKeyName(25, "PERUSR.GIF");
            this.imageList1.Images.SetKeyName(26, "memberdl.gif");
            this.imageList1.Images.SetKeyName(27, "bizdataactionicon.gif");
            this.imageList1.Images.SetKeyName(28, "DeployUnselected.gif");
            this.imageList1.Images.SetKeyName(29, "APDocLib.gif");
            this.imageList1.Images.SetKeyName(30, "APImageLib.gif");
            this.imageList1.Images.SetKeyName(31, "DESFIELD.GIF");
            this.imageList1.Images.SetKeyName(32, "TABDISP.GIF");
            this.imageList1.Images.SetKeyName(33, "HMVIEWS.GIF");
            this.imageList1.Images.SetKeyName(34, "workflows.gif");
            this.imageList1.Images.SetKeyName(35, "WorkflowSolutionFeature.gif");
            this.imageList1.Images.SetKeyName(36, "ewr081.gif");
            // 
            // txtURL
            // 
            this.txtURL.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.txtURL.Location = new System.Drawing.Point(38, 5);
            this.txtURL.Name = "txtURL";
            this.txtURL.Size = new System.Drawing.Size(319, 20);
            this.txtURL.TabIndex = 38;
            this.txtURL.Text = "http://moss";
            this.txtURL.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtURL_KeyUp);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRefresh.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("btnRefresh.BackgroundImage")));
            this.btnRefresh.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnRefresh.FlatAppearance.BorderSize = 0;
            this.btnRefresh.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRefresh.ImageKey = "(none)";
            this.btnRefresh.Location = new System.Drawing.Point(361, 3);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(25, 22);
            this.btnRefresh.TabIndex = 39;
            this.btnRefresh.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(29, 13);
            this.label1.TabIndex = 40;
            this.label1.Text = "URL";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.txtURL);
            this.panel1.Controls.Add(this.btnRefresh);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 25);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(389, 28);
            this.panel1.TabIndex = 41;
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnShowProperties,
            this.btnShowSettings,
            this.btnShowWebApplications});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(389, 25);
            this.toolStrip1.TabIndex = 42;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnShowProperties
            // 
            this.btnShowProperties.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnShowProperties.Image = ((System.Drawing.Image)(resources.GetObject("btnShowProperties.Image")));
            this.btnShowProperties.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnShowProperties.Name = "btnShowProperties";
            this.btnShowProperties.Size = new System.Drawing.Size(60, 22);
            this.btnShowProperties.Text = "Properties";
            this.btnShowProperties.Click += new System.EventHandler(this.btnShowProperties_Click);
            // 
            // btnShowSettings
            // 
            this.btnShowSettings.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnShowSettings.Image = ((System.Drawing.Image)(resources.GetObject("btnShowSettings.Image")));
            this.btnShowSettings.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnShowSettings.Name = "btnShowSettings";
            this.btnShowSettings.Size = new System.Drawing.Size(50, 22);
            this.btnShowSettings.Text = "Settings";
            this.btnShowSettings.Click += new System.EventHandler(this.btnShowSettings_Click);
            // 
            // btnShowWebApplications
            // 
            this.btnShowWebApplications.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnShowWebApplications.Image = ((System.Drawing.Image)(resources.GetObject("btnShowWebApplications.Image")));
            this.btnShowWebApplications.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnShowWebApplications.Name = "btnShowWebApplications";
            this.btnShowWebApplications.Size = new System.Drawing.Size(93, 22);
            this.btnShowWebApplications.Text = "Web Applications";
            this.btnShowWebApplications.Click += new System.EventHandler(this.btnShowWebApplications_Click);
            // 
            // contextMenu1
            // 
            this.contextMenu1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnContextMenuImport,
            this.btnContextMenuExport,
            this.btnContextMenuPreviewExport,
            this.btnContextMenuPreviewImport,
            this.btnContextMenuRemove,
            this.btnContextMenuDeleteAllItems,
            this.btnContextMenuSeperatorGetFunctions,
            this.btnContextMenuGetById,
            this.btnContextMenuExecuteCAMLQuery,
            this.btnContextMenuEditItemById,
            this.btnContextMenuDeleteById,
            this.btnContextMenuBatchCreate,
            this.btnContextMenuBatchUpdate,
            this.btnContextMenuBatchDelete,
            this.btnContextMenuBatchMove,
            this.btnContextMenuBatchCopy,
            this.btnContextMenuRevertToDefinition,
            this.btnContextMenuGetContentTypeById,
            this.btnContextMenuGetColumnById,
            this.btnContextMenuDownloadFile,
            this.btnContextMenuSeperatorRecycleBin,
            this.btnContextMenuRecycleBinSendAllTo2ndStage,
            this.btnContextMenuRecycleBinDeleteAll,
            this.btnContextMenuSeperatorJobs,
            this.btnContextMenuAddJobDefinition,
            this.btnContextMenuDeleteJobDefinition,
            this.btnContextMenuRunJob,
            this.btnContextMenuSeperatorEventHandlers,
            this.btnContextMenuAddHandler,
            this.btnContextMenuRemoveHandler,
            this.btnContextMenuSeperatorWorkflowAssociations,
            this.btnContextMenuWorklfowAssociations,
            this.btnContextMenuWorklfowPublishEvent,
            this.btnContextMenuSearchUser,
            this.btnContextMenuUserAccess,
            this.btnContextMenuGroupAccess,
            this.btnContextMenuManageNavigation,
            this.btnContextMenuGetFeatureById,
            this.btnContextMenuRemoveFeature,
            this.btnContextMenuGetWeb,
            this.btnContextMenuProperties,
            this.btnContextMenuCalculateFilesSize,
            this.btnContextMenuRefresh});
            this.contextMenu1.Name = "contextMenuStrip1";
            this.contextMenu1.Size = new System.Drawing.Size(234, 870);
            // 
            // btnContextMenuImport
            // 
            this.btnContextMenuImport.Name = "btnContextMenuImport";
            this.btnContextMenuImport.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuImport.Text = "Import";
            this.btnContextMenuImport.Click += new System.EventHandler(this.btnContextMenuImport_Click);
            // 
            // btnContextMenuExport
            // 
            this.btnContextMenuExport.Name = "btnContextMenuExport";
            this.btnContextMenuExport.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuExport.Text = "Export";
            this.btnContextMenuExport.Click += new System.EventHandler(this.btnContextMenuExport_Click);
            // 
            // btnContextMenuPreviewExport
            // 
            this.btnContextMenuPreviewExport.Name = "btnContextMenuPreviewExport";
            this.btnContextMenuPreviewExport.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuPreviewExport.Text = "Preview Export";
            this.btnContextMenuPreviewExport.Click += new System.EventHandler(this.btnContextMenuPreviewExport_Click);
            // 
            // btnContextMenuPreviewImport
            // 
            this.btnContextMenuPreviewImport.Name = "btnContextMenuPreviewImport";
            this.btnContextMenuPreviewImport.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuPreviewImport.Text = "Preview Import";
            this.btnContextMenuPreviewImport.Click += new System.EventHandler(this.btnContextMenuPreviewImport_Click);
            // 
            // btnContextMenuRemove
            // 
            this.btnContextMenuRemove.Name = "btnContextMenuRemove";
            this.btnContextMenuRemove.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuRemove.Text = "Remove";
            this.btnContextMenuRemove.Click += new System.EventHandler(this.btnContextMenuRemove_Click);
            // 
            // btnContextMenuDeleteAllItems
            // 
            this.btnContextMenuDeleteAllItems.Name = "btnContextMenuDeleteAllItems";
            this.btnContextMenuDeleteAllItems.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuDeleteAllItems.Text = "Delete All Items";
            this.btnContextMenuDeleteAllItems.Click += new System.EventHandler(this.btnContextMenuDeleteAllItems_Click);
            // 
            // btnContextMenuSeperatorGetFunctions
            // 
            this.btnContextMenuSeperatorGetFunctions.Name = "btnContextMenuSeperatorGetFunctions";
            this.btnContextMenuSeperatorGetFunctions.Size = new System.Drawing.Size(230, 6);
            // 
            // btnContextMenuGetById
            // 
            this.btnContextMenuGetById.Name = "btnContextMenuGetById";
            this.btnContextMenuGetById.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuGetById.Text = "Get Item By Id";
            this.btnContextMenuGetById.Click += new System.EventHandler(this.btnContextMenuGetById_Click);
            // 
            // btnContextMenuExecuteCAMLQuery
            // 
            this.btnContextMenuExecuteCAMLQuery.Name = "btnContextMenuExecuteCAMLQuery";
            this.btnContextMenuExecuteCAMLQuery.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuExecuteCAMLQuery.Text = "Execute CAML Query";
            this.btnContextMenuExecuteCAMLQuery.Click += new System.EventHandler(this.btnContextMenuExecuteCAMLQuery_Click);
            // 
            // btnContextMenuEditItemById
            // 
            this.btnContextMenuEditItemById.Name = "btnContextMenuEditItemById";
            this.btnContextMenuEditItemById.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuEditItemById.Text = "Edit Item By Id";
            this.btnContextMenuEditItemById.Click += new System.EventHandler(this.btnContextMenuEditItemById_Click);
            // 
            // btnContextMenuDeleteById
            // 
            this.btnContextMenuDeleteById.Name = "btnContextMenuDeleteById";
            this.btnContextMenuDeleteById.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuDeleteById.Text = "Delete Item By Id";
            this.btnContextMenuDeleteById.Click += new System.EventHandler(this.btnContextMenuDeleteById_Click);
            // 
            // btnContextMenuBatchCreate
            // 
            this.btnContextMenuBatchCreate.Name = "btnContextMenuBatchCreate";
            this.btnContextMenuBatchCreate.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuBatchCreate.Text = "Batch Create";
            this.btnContextMenuBatchCreate.Click += new System.EventHandler(this.btnContextMenuBatchCreate_Click);
            // 
            // btnContextMenuBatchUpdate
            // 
            this.btnContextMenuBatchUpdate.Name = "btnContextMenuBatchUpdate";
            this.btnContextMenuBatchUpdate.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuBatchUpdate.Text = "Batch Update";
            this.btnContextMenuBatchUpdate.Click += new System.EventHandler(this.btnContextMenuBatchUpdate_Click);
            // 
            // btnContextMenuBatchDelete
            // 
            this.btnContextMenuBatchDelete.Name = "btnContextMenuBatchDelete";
            this.btnContextMenuBatchDelete.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuBatchDelete.Text = "Batch Delete";
            this.btnContextMenuBatchDelete.Click += new System.EventHandler(this.btnContextMenuBatchDelete_Click);
            // 
            // btnContextMenuBatchMove
            // 
            this.btnContextMenuBatchMove.Name = "btnContextMenuBatchMove";
            this.btnContextMenuBatchMove.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuBatchMove.Text = "Batch Move";
            this.btnContextMenuBatchMove.Click += new System.EventHandler(this.btnContextMenuBatchMove_Click);
            // 
            // btnContextMenuBatchCopy
            // 
            this.btnContextMenuBatchCopy.Name = "btnContextMenuBatchCopy";
            this.btnContextMenuBatchCopy.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuBatchCopy.Text = "Batch Copy";
            this.btnContextMenuBatchCopy.Click += new System.EventHandler(this.btnContextMenuBatchCopy_Click);
            // 
            // btnContextMenuRevertToDefinition
            // 
            this.btnContextMenuRevertToDefinition.Name = "btnContextMenuRevertToDefinition";
            this.btnContextMenuRevertToDefinition.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuRevertToDefinition.Text = "Revert To Definition";
            this.btnContextMenuRevertToDefinition.Click += new System.EventHandler(this.btnContextMenuRevertToDefinition_Click);
            // 
            // btnContextMenuGetContentTypeById
            // 
            this.btnContextMenuGetContentTypeById.Name = "btnContextMenuGetContentTypeById";
            this.btnContextMenuGetContentTypeById.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuGetContentTypeById.Text = "Get Content Type By Id";
            this.btnContextMenuGetContentTypeById.Click += new System.EventHandler(this.btnContextMenuGetContentTypeById_Click);
            // 
            // btnContextMenuGetColumnById
            // 
            this.btnContextMenuGetColumnById.Name = "btnContextMenuGetColumnById";
            this.btnContextMenuGetColumnById.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuGetColumnById.Text = "Get Column By Id / Name";
            this.btnContextMenuGetColumnById.Click += new System.EventHandler(this.btnContextMenuGetColumnById_Click);
            // 
            // btnContextMenuSeperatorRecycleBin
            // 
            this.btnContextMenuSeperatorRecycleBin.Name = "btnContextMenuSeperatorRecycleBin";
            this.btnContextMenuSeperatorRecycleBin.Size = new System.Drawing.Size(230, 6);
            // 
            // btnContextMenuRecycleBinSendAllTo2ndStage
            // 
            this.btnContextMenuRecycleBinSendAllTo2ndStage.Name = "btnContextMenuRecycleBinSendAllTo2ndStage";
            this.btnContextMenuRecycleBinSendAllTo2ndStage.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuRecycleBinSendAllTo2ndStage.Text = "RecycleBin Send All To 2nd Stage";
            this.btnContextMenuRecycleBinSendAllTo2ndStage.Click += new System.EventHandler(this.btnContextMenuRecycleBinSendAllTo2ndStage_Click);
            // 
            // btnContextMenuRecycleBinDeleteAll
            // 
            this.btnContextMenuRecycleBinDeleteAll.Name = "btnContextMenuRecycleBinDeleteAll";
            this.btnContextMenuRecycleBinDeleteAll.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuRecycleBinDeleteAll.Text = "RecycleBin Delete All";
            this.btnContextMenuRecycleBinDeleteAll.Click += new System.EventHandler(this.btnContextMenuRecycleBinDeleteAll_Click);
            // 
            // btnContextMenuSeperatorJobs
            // 
            this.btnContextMenuSeperatorJobs.Name = "btnContextMenuSeperatorJobs";
            this.btnContextMenuSeperatorJobs.Size = new System.Drawing.Size(230, 6);
            // 
            // btnContextMenuAddJobDefinition
            // 
            this.btnContextMenuAddJobDefinition.Name = "btnContextMenuAddJobDefinition";
            this.btnContextMenuAddJobDefinition.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuAddJobDefinition.Text = "Add Job Definition";
            this.btnContextMenuAddJobDefinition.Click += new System.EventHandler(this.btnContextMenuAddJobDefinition_Click);
            // 
            // btnContextMenuDeleteJobDefinition
            // 
            this.btnContextMenuDeleteJobDefinition.Name = "btnContextMenuDeleteJobDefinition";
            this.btnContextMenuDeleteJobDefinition.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuDeleteJobDefinition.Text = "Delete Job Definition";
            this.btnContextMenuDeleteJobDefinition.Click += new System.EventHandler(this.btnContextMenuDeleteJobDefinition_Click);
            // 
            // btnContextMenuRunJob
            // 
            this.btnContextMenuRunJob.Name = "btnContextMenuRunJob";
            this.btnContextMenuRunJob.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuRunJob.Text = "Run Job";
            this.btnContextMenuRunJob.Click += new System.EventHandler(this.btnContextMenuRunJob_Click);
            // 
            // btnContextMenuSeperatorEventHandlers
            // 
            this.btnContextMenuSeperatorEventHandlers.Name = "btnContextMenuSeperatorEventHandlers";
            this.btnContextMenuSeperatorEventHandlers.Size = new System.Drawing.Size(230, 6);
            // 
            // btnContextMenuAddHandler
            // 
            this.btnContextMenuAddHandler.Name = "btnContextMenuAddHandler";
            this.btnContextMenuAddHandler.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuAddHandler.Text = "Add Handler";
            this.btnContextMenuAddHandler.Click += new System.EventHandler(this.btnContextMenuAddHandler_Click);
            // 
            // btnContextMenuRemoveHandler
            // 
            this.btnContextMenuRemoveHandler.Name = "btnContextMenuRemoveHandler";
            this.btnContextMenuRemoveHandler.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuRemoveHandler.Text = "Remove Handler";
            this.btnContextMenuRemoveHandler.Click += new System.EventHandler(this.btnContextMenuRemoveHandler_Click);
            // 
            // btnContextMenuSeperatorWorkflowAssociations
            // 
            this.btnContextMenuSeperatorWorkflowAssociations.Name = "btnContextMenuSeperatorWorkflowAssociations";
            this.btnContextMenuSeperatorWorkflowAssociations.Size = new System.Drawing.Size(230, 6);
            // 
            // btnContextMenuWorklfowAssociations
            // 
            this.btnContextMenuWorklfowAssociations.Name = "btnContextMenuWorklfowAssociations";
            this.btnContextMenuWorklfowAssociations.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuWorklfowAssociations.Text = "Worklfow Associations";
            this.btnContextMenuWorklfowAssociations.Click += new System.EventHandler(this.btnContextMenuWorklfowAssociations_Click);
            // 
            // btnContextMenuWorklfowPublishEvent
            // 
            this.btnContextMenuWorklfowPublishEvent.Name = "btnContextMenuWorklfowPublishEvent";
            this.btnContextMenuWorklfowPublishEvent.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuWorklfowPublishEvent.Text = "Worklfow Publish Event";
            this.btnContextMenuWorklfowPublishEvent.Click += new System.EventHandler(this.btnContextMenuWorklfowPublishEvent_Click);
            // 
            // btnContextMenuSearchUser
            // 
            this.btnContextMenuSearchUser.Name = "btnContextMenuSearchUser";
            this.btnContextMenuSearchUser.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuSearchUser.Text = "Search User";
            this.btnContextMenuSearchUser.Click += new System.EventHandler(this.btnContextMenuSearchUser_Click);
            // 
            // btnContextMenuUserAccess
            // 
            this.btnContextMenuUserAccess.Name = "btnContextMenuUserAccess";
            this.btnContextMenuUserAccess.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuUserAccess.Text = "User Access";
            this.btnContextMenuUserAccess.Click += new System.EventHandler(this.btnContextMenuUserAccess_Click);
            // 
            // btnContextMenuGroupAccess
            // 
            this.btnContextMenuGroupAccess.Name = "btnContextMenuGroupAccess";
            this.btnContextMenuGroupAccess.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuGroupAccess.Text = "Group Access";
            this.btnContextMenuGroupAccess.Click += new System.EventHandler(this.btnContextMenuGroupAccess_Click);
            // 
            // btnContextMenuManageNavigation
            // 
            this.btnContextMenuManageNavigation.Name = "btnContextMenuManageNavigation";
            this.btnContextMenuManageNavigation.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuManageNavigation.Text = "Manage Navigation";
            this.btnContextMenuManageNavigation.Click += new System.EventHandler(this.btnContextMenuManageNavigation_Click);
            // 
            // btnContextMenuGetFeatureById
            // 
            this.btnContextMenuGetFeatureById.Name = "btnContextMenuGetFeatureById";
            this.btnContextMenuGetFeatureById.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuGetFeatureById.Text = "GetFeatureById";
            this.btnContextMenuGetFeatureById.Click += new System.EventHandler(this.btnContextMenuGetFeatureById_Click);
            // 
            // btnContextMenuRemoveFeature
            // 
            this.btnContextMenuRemoveFeature.Name = "btnContextMenuRemoveFeature";
            this.btnContextMenuRemoveFeature.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuRemoveFeature.Text = "Remove Feature";
            this.btnContextMenuRemoveFeature.Click += new System.EventHandler(this.btnContextMenuRemoveFeature_Click);
            // 
            // btnContextMenuGetWeb
            // 
            this.btnContextMenuGetWeb.Name = "btnContextMenuGetWeb";
            this.btnContextMenuGetWeb.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuGetWeb.Text = "GetWeb";
            this.btnContextMenuGetWeb.Click += new System.EventHandler(this.btnContextMenuGetWeb_Click);
            // 
            // btnContextMenuProperties
            // 
            this.btnContextMenuProperties.Name = "btnContextMenuProperties";
            this.btnContextMenuProperties.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuProperties.Text = "Property Bag";
            this.btnContextMenuProperties.Click += new System.EventHandler(this.btnContextMenuProperties_Click);
            // 
            // btnContextMenuCalculateFilesSize
            // 
            this.btnContextMenuCalculateFilesSize.Name = "btnContextMenuCalculateFilesSize";
            this.btnContextMenuCalculateFilesSize.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuCalculateFilesSize.Text = "Calculate Files Size";
            this.btnContextMenuCalculateFilesSize.Click += new System.EventHandler(this.btnContextMenuCalculateFilesSize_Click);
            // 
            // btnContextMenuRefresh
            // 
            this.btnContextMenuRefresh.Name = "btnContextMenuRefresh";
            this.btnContextMenuRefresh.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuRefresh.Text = "Refresh";
            this.btnContextMenuRefresh.Click += new System.EventHandler(this.btnContextMenuRefresh_Click);
            // 
            // btnContextMenuDownloadFile
            // 
            this.btnContextMenuDownloadFile.Name = "btnContextMenuDownloadFile";
            this.btnContextMenuDownloadFile.Size = new System.Drawing.Size(233, 22);
            this.btnContextMenuDownloadFile.Text = "Download file(s)";
            this.btnContextMenuDownloadFile.Click += new System.EventHandler(this.btnContextMenuDownloadFile_Click);
            // 
            // SPSiteExplorer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tvItems);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip1);
            this.Name = "SPSiteExplorer";
            this.Size = new System.Drawing.Size(389, 326);
            this.Load += new System.EventHandler(this.SPSiteExplorer_Load);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.contextMenu1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.TreeView tvItems;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.TextBox txtURL;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnShowProperties;
        private System.Windows.Forms.ToolStripButton btnShowSettings;
        private System.Windows.Forms.ToolStripButton btnShowWebApplications;
        private System.Windows.Forms.ContextMenuStrip contextMenu1;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuImport;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuExport;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuPreviewExport;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuPreviewImport;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuRemove;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuDeleteAllItems;
        private System.Windows.Forms.ToolStripSeparator btnContextMenuSeperatorGetFunctions;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuGetById;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuExecuteCAMLQuery;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuEditItemById;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuDeleteById;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuBatchCreate;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuBatchUpdate;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuBatchDelete;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuBatchMove;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuBatchCopy;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuRevertToDefinition;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuGetContentTypeById;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuGetColumnById;
        private System.Windows.Forms.ToolStripSeparator btnContextMenuSeperatorRecycleBin;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuRecycleBinSendAllTo2ndStage;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuRecycleBinDeleteAll;
        private System.Windows.Forms.ToolStripSeparator btnContextMenuSeperatorJobs;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuAddJobDefinition;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuDeleteJobDefinition;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuRunJob;
        private System.Windows.Forms.ToolStripSeparator btnContextMenuSeperatorEventHandlers;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuAddHandler;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuRemoveHandler;
        private System.Windows.Forms.ToolStripSeparator btnContextMenuSeperatorWorkflowAssociations;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuWorklfowAssociations;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuWorklfowPublishEvent;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuSearchUser;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuUserAccess;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuGroupAccess;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuManageNavigation;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuGetFeatureById;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuRemoveFeature;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuGetWeb;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuProperties;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuCalculateFilesSize;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuRefresh;
        private System.Windows.Forms.ToolStripMenuItem btnContextMenuDownloadFile;
    }
}
