/*
 * Builds and manages the nodes of a SharePoint explorer tree and carries out the actions started
 * from it. The Bind methods add nodes for content types read from a web service response, list
 * items, users, groups and alerts. Each node is tagged either with the SharePoint object it shows
 * or, for placeholder children such as "Fields" or "Alerts", with a marker string. The action
 * methods delete list items in batches of XML commands sent to ProcessBatchData, read, edit,
 * create, delete and run timer jobs, and register or remove event receivers, most of them behind a
 * Yes/No prompt and followed by RefreshTree. They share the control's site, credentials, tvItems,
 * txtURL, the _enableApplicationDoEvents flag and the onStatusChanged and onPreviewExported
 * events, while DisposeObjects walks the tree and disposes each IDisposable tag it finds.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Microsoft.SharePoint;
using System.Reflection;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Administration;
using System.Xml;
using System.Data;
using Microsoft.SharePoint.Publishing;

namespace MOSSControls
{
    public partial class SPSiteExplorer : UserControl
    {
        /// <summary>
        /// Load tree using Web Services call
        /// Note: That will only work on top level site. Thus, we keep this private.
        /// </summary>
        protected void BindContentTypesWS(string webUrl, TreeNode contentTypesNode, bool addEventHandler)
        {
            // Any failure, including a failed web service call or a bad XML response, is shown in
            // a message box, and group nodes already added stay in the tree.
            try
            {
                XmlDocument doc = new XmlDocument();
                // A null response leaves contentTypesNode unchanged.
                XmlNode xNodeContentType = WSWrapper.GetContentTypes(webUrl, credentials);
                if (xNodeContentType != null)
                {
                    // Reloading the returned node into its own document makes ContentTypes the
                    // document element, so the absolute XPath below starts from it.
                    doc.LoadXml(xNodeContentType.OuterXml);
                    // XPath has no default namespace, so the SharePoint SOAP namespace must be
                    // bound to a prefix here; unprefixed element names would match nothing in the
                    // response.
                    XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
                    nsmgr.AddNamespace("ns1", "http://schemas.microsoft.com/sharepoint/soap/");
                    XmlNodeList xNodeList = doc.SelectNodes("/ns1:ContentTypes/ns1:ContentType", nsmgr);

                    // make sure we display them sorted in tree by group
                    foreach (KeyValuePair<string, ContentTypeGroup> ct in SortContentTypeGroupsWS(xNodeList))
                    {
                        // Each group becomes a folder-style node (image 0) whose Tag is the marker
                        // string "CTs Group" rather than an object.
                        TreeNode newTreeNodeGroup = contentTypesNode.Nodes.Add(ct.Value.GroupName);
                        newTreeNodeGroup.Tag = "CTs Group";
                        newTreeNodeGroup.ImageIndex = 0;
                        newTreeNodeGroup.SelectedImageIndex = 0;

                        foreach (KeyValuePair<string, string> cType in ct.Value.ContentTypes)
                        {
                            // add the content type node with properties
                            TreeNode newTreeNodeContentType = newTreeNodeGroup.Nodes.Add(cType.Value);
                            // The content type node carries only its display text as Tag, not an
                            // SPContentType, because the web service returns XML and no object
                            // model instance.
                            newTreeNodeContentType.Tag = cType.Value;
                            newTreeNodeContentType.ImageIndex = 8;
                            newTreeNodeContentType.SelectedImageIndex = 8;

                            // show column list
                            TreeNode subNodeColumns = newTreeNodeContentType.Nodes.Add("Columns");
                            // These children are placeholders identified by their marker tags; the
                            // Columns node is added for every content type.
                            subNodeColumns.Tag = "ContentType Columns";
                            subNodeColumns.ImageIndex = 0;
                            subNodeColumns.SelectedImageIndex = 0;

                            // show event handler list
                            if (addEventHandler)
                            {
                                // Only added when addEventHandler is true, so the caller decides
                                // whether receivers can be browsed from this subtree.
                                TreeNode subNodeEventHandlers = newTreeNodeContentType.Nodes.Add("Event Handlers");
                                subNodeEventHandlers.Tag = "ContentType Event Handlers";
                                subNodeEventHandlers.ImageIndex = 0;
                                subNodeEventHandlers.SelectedImageIndex = 0;
                            }

                            // Pumping the message queue after each content type keeps the window
                            // responsive during long loads; it is skipped when the flag is off.
                            if (_enableApplicationDoEvents)
                                Application.DoEvents();
                        }

                        if (_enableApplicationDoEvents)
                            Application.DoEvents();
                    }
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(this, String.Format("Error occured:\n{0}", x.ToString()));
            }
        }
        /// <summary>
        /// Bind ListItems and Document version items
        /// </summary>
        protected void BindListItems(TreeNodeCollection nodes, SPListItemCollection items)
        {
            // A null collection, such as the one GetFolderItems returns after a failure, adds
            // nothing.
            if (items != null)
            {
                foreach (SPListItem item in items)
                {
                    string listItemTitle = null;
                    try
                    {
                        // An empty or null Title falls back to the item Name; reading Title can
                        // also throw for some items, which the catch handles the same way.
                        listItemTitle = (String.IsNullOrEmpty(item.Title)) ? item.Name : item.Title;
                    }
                    catch (Exception)
                    {
                        listItemTitle = item.Name;
                    }

                    // Example: ID 12, empty Title, Name "a.docx" and Url "Shared Documents/a.docx"
                    // give the text "12 - a.docx [Shared Documents/a.docx]".
                    TreeNode listItemNode = nodes.Add(String.Format("{0} - {1} [{2}]", item.ID, listItemTitle, item.Url));
                    listItemNode.Tag = item;
                    listItemNode.ImageIndex = 14;
                    listItemNode.SelectedImageIndex = 14;

                    // Four placeholder children follow, each with a marker tag; only Workflows
                    // gets its own image, the others keep the tree's default image.
                    TreeNode subNodeFields = listItemNode.Nodes.Add("Fields");
                    subNodeFields.Tag = "Item Fields";

                    TreeNode subNodeHandlers = listItemNode.Nodes.Add("Event Handlers");
                    subNodeHandlers.Tag = "Item Event Handlers";

                    TreeNode subNodeFlows = listItemNode.Nodes.Add("Workflows");
                    subNodeFlows.Tag = "Item Workflows";
                    subNodeFlows.ImageIndex = 35;
                    subNodeFlows.SelectedImageIndex = 35;

                    TreeNode subNodeVersions = listItemNode.Nodes.Add("Versions");
                    subNodeVersions.Tag = "Item Versions";
                }
            }
        }
        /// <summary>
        /// Get a new instance of a ListItem object for a given listItemId
        /// method is thread safe adjusting for site collections correctly (important for Central Administration web)
        /// </summary>
        protected SPListItem GetRefreshedListItem(SPList spSelectedList, int id, Guid uniqueId, out ExecutionData executionData)
        {
            SPListItem result = null;
            // A new SPSite and SPWeb are opened by ID so the item is read through objects owned by
            // this method rather than the shared ones. They stay open, since the returned item
            // is read and updated through them.
            SPSite mSite = new SPSite(spSelectedList.ParentWeb.Site.ID);
            {
                SPWeb web = mSite.OpenWeb(spSelectedList.ParentWeb.ID);
                {
                    // The list is looked up by ID in the newly opened web, so the returned item is
                    // bound to that web and not to spSelectedList's.
                    SPList list = web.Lists[spSelectedList.ID];

                    // The timing covers only the item lookup, not opening the site and web above.
                    executionData = new ExecutionData();
                    executionData.StartTime = DateTime.Now;

                    // Guid.Empty means no unique id was given, so the integer id is used; any
                    // other Guid takes precedence and id is ignored.
                    if (uniqueId == Guid.Empty)
                        result = list.GetItemById(id);
                    else
                        result = list.GetItemByUniqueId(uniqueId);

                    executionData.EndTime = DateTime.Now;
                }
            }
            return result;
        }
        /// <summary>
        /// Performance comparison result regarding deleting 228 items from a list (onpremise, 4 cores at 2GHZ, 8GB RAM)
        /// Batch processing: 21 secs
        /// ASync processing: 21 secs
        /// Each item delete individualy from item collection: 67 secs
        /// </summary>
        protected void DeleteAllListItems(SPList spList)
        {
            // sbResult gathers each batch's ProcessBatchData response, and xml receives them
            // wrapped in one root element for onPreviewExported.
            StringBuilder sbResult = new StringBuilder();
            XmlDocument xml = new XmlDocument();

            try
            {
                if (MessageBox.Show("Delete all items?", "", MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    SPSiteDataQuery query = new SPSiteDataQuery();
                    // An empty Query applies no filter, so each run returns up to RowLimit rows
                    // still present; because deleted rows drop out, rerunning the same query walks
                    // through the list page by page.
                    query.Query = "";

                    // FileRef is the only requested field; the loop also reads an ID column from
                    // each returned row.
                    query.ViewFields = "<FieldRef Name='FileRef' />";
                    // Restricting Lists to this list's ID keeps the site data query to one list.
                    query.Lists = string.Format("<Lists><List ID=\"{0}\"/></Lists>", spList.ID.ToString());
                    query.RowLimit = 1000;

                    SPWeb web = spList.ParentWeb;
                    try
                    {
                        StringBuilder sb = new StringBuilder();

                        string batchCommand = null;
                        // Document library deletes also carry the file reference in owsfileref, so
                        // that command has a second placeholder; other lists need only the item
                        // ID.
                        if (spList.BaseTemplate == SPListTemplateType.DocumentLibrary)
                            batchCommand = "<Method><SetList Scope=\"Request\">" + spList.ID + "</SetList><SetVar Name=\"ID\">{0}</SetVar><SetVar Name=\"owsfileref\">{1}</SetVar><SetVar Name=\"Cmd\">Delete</SetVar></Method>";
                        else
                            batchCommand = "<Method><SetList Scope=\"Request\">" + spList.ID + "</SetList><SetVar Name=\"ID\">{0}</SetVar><SetVar Name=\"Cmd\">Delete</SetVar></Method>";

                        int count = -1; // make sure it does not match at 0
                        string lastBatch = null;
                        long totalCount = 0;
                        int iterationCount = 0;
                        // Ends on an empty result, on a repeated partial page, on a batch
                        // identical to the previous one, or when an exception is thrown.
                        while (true)
                        {
                            // Runs the same query each pass; rows deleted by the previous batch no
                            // longer appear.
                            DataTable dataTable = web.GetSiteData(query);
                            if (dataTable.Rows.Count > 0)
                            {
                                sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Batch>");

                                // The loop stops when a query returns the same number of rows as
                                // the previous one and that number is below RowLimit, which treats
                                // a repeat of a partial page as items the batch could not delete;
                                // without it such items would be re-sent forever. count starts at
                                // -1 so the first page never matches. A full page is checked below
                                // against the previous batch.
                                if (count == dataTable.Rows.Count && count < query.RowLimit)
                                    break;
                                // count is updated after the check so the next pass compares
                                // against this page's size.
                                count = dataTable.Rows.Count;

                                for (int index = 0; index < dataTable.Rows.Count; index++)
                                {
                                    // Document library batch delete
                                    if (spList.BaseTemplate == SPListTemplateType.DocumentLibrary)
                                    {
                                        string fileRef = dataTable.Rows[index]["FileRef"].ToString();
                                        // FileRef can come back as "id;#path"; text up to and
                                        // including the first ";#" is dropped, so "5;#Shared
                                        // Documents/a.docx" becomes "Shared Documents/a.docx".
                                        if (fileRef.IndexOf(";#") > -1)
                                            fileRef = fileRef.Substring(fileRef.IndexOf(";#") + 2);

                                        // Escape replaces XML special characters such as & and <
                                        // so a path cannot break the batch markup.
                                        sb.Append(String.Format(batchCommand, dataTable.Rows[index]["ID"].ToString(), System.Security.SecurityElement.Escape(fileRef)));
                                    }
                                    else
                                    {
                                        // List batch delete
                                        sb.Append(String.Format(batchCommand, dataTable.Rows[index]["ID"].ToString()));
                                    }
                                    // totalCount accumulates across passes, so rows sent again in
                                    // a later pass are counted again in the status text.
                                    totalCount++;
                                }
                                sb.Append("</Batch>");

                                // The same batch as in the previous pass means that pass deleted
                                // none of these rows.
                                if (sb.ToString() == lastBatch)
                                    break;
                                // Saved only after the comparison, so the next pass compares
                                // against this batch.
                                lastBatch = sb.ToString();

                                if (onStatusChanged != null)
                                    onStatusChanged.Invoke(this, new StatusChangedEventArgs(txtURL.Text, string.Format("Batch deleting ({0})...", totalCount)));
                                if (_enableApplicationDoEvents)
                                    Application.DoEvents();

                                // Each response is wrapped in an Iteration element numbered by
                                // pass from zero, so the joined text forms one well-formed body
                                // under the root added later.
                                sbResult.AppendFormat("<Iteration ID=\"{1}\">{0}", Environment.NewLine, iterationCount);
                                // ProcessBatchData runs the batch and returns its result XML,
                                // which is recorded as it is.
                                sbResult.AppendFormat("{1}{0}", Environment.NewLine, web.ProcessBatchData(sb.ToString()));
                                sbResult.AppendFormat("</Iteration>{0}", Environment.NewLine);
                            }
                            else
                            {
                                // An empty result means the query found no more rows in the list.
                                break;
                            }
                            sb = new StringBuilder();
                            iterationCount++;
                        }
                        // If a response was not well-formed, LoadXml throws here and the catch
                        // shows it, leaving xml empty for onPreviewExported.
                        xml.LoadXml(string.Format("<root>{0}</root>", sbResult.ToString()));
                    }
                    finally
                    {
                        // The web is taken from spList.ParentWeb and belongs to the list, which the
                        // tree still holds, so it is not disposed here.
                    }
                }
            }
            catch (Exception x)
            {
                MessageBox.Show(x.ToString());
            }
            finally
            {
                // Always runs, so the status returns to "Idle" whether the user declined, the
                // delete failed or it finished; onPreviewExported receives xml even when it was never loaded.
                if (onStatusChanged != null)
                    onStatusChanged.Invoke(this, new StatusChangedEventArgs(txtURL.Text, "Idle"));

                if (onPreviewExported != null)
                    onPreviewExported.Invoke(this, new ImportExportEventArgs(txtURL.Text, xml));
            }
            // Reached on every path through the try, since the catch shows and swallows
            // exceptions.
            RefreshTree();
        }
        /// <summary>
        /// Deletes batch all items from document library or list by id collection supplied
        /// </summary>
        protected void DeleteItemsBatch(SPList spList, int[] ids)
        {
            StringBuilder sbResult = new StringBuilder();
            XmlDocument xml = new XmlDocument();

            // A null or empty id array does nothing and raises no status event.
            if (ids != null && ids.Length > 0)
            {
                // The web belongs to the list, which the caller still holds, so it is not disposed.
                SPWeb web = spList.ParentWeb;
                {
                    // SharePoint batch delete limitation, cannot execute more than 1,000 delete commands
                    int batchSize = 1000;

                    // sb holds one batch at a time and is replaced after each is sent.
                    StringBuilder sb = new StringBuilder();

                    string batchCommand = null;
                    if (spList.BaseTemplate == SPListTemplateType.DocumentLibrary)
                        batchCommand = "<Method><SetList Scope=\"Request\">" + spList.ID + "</SetList><SetVar Name=\"ID\">{0}</SetVar><SetVar Name=\"owsfileref\">{1}</SetVar><SetVar Name=\"Cmd\">Delete</SetVar></Method>";
                    else
                        batchCommand = "<Method><SetList Scope=\"Request\">" + spList.ID + "</SetList><SetVar Name=\"ID\">{0}</SetVar><SetVar Name=\"Cmd\">Delete</SetVar></Method>";

                    int index = 0;
                    while (index < ids.Length)
                    {
                        sb.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?><Batch>");
                        // Ends the chunk at index + 1,000 or at the array end. Example with 2,500
                        // ids: chunks cover 0-999, 1000-1999 and 2000-2499, giving three batches.
                        int batchEnd = ids.Length - index > batchSize ? (index + batchSize) : ids.Length;
                        for (int i = index; i < batchEnd; i++)
                        {
                            // Document library batch delete
                            if (spList.BaseTemplate == SPListTemplateType.DocumentLibrary)
                            {
                                string filename = "";

                                // remove appending registry guid #; from filename
                                if (filename.IndexOf(";#") > -1)
                                    filename = filename.Substring(filename.IndexOf(";#") + 2);

                                sb.Append(String.Format(batchCommand, ids[i].ToString(), filename));
                            }
                            else
                            {
                                // List batch delete
                                sb.Append(String.Format(batchCommand, ids[i].ToString()));
                            }
                            // index advances inside the inner loop, which is what moves the outer
                            // loop on to the next chunk.
                            index++;
                        }
                        sb.Append("</Batch>");

                        // The first number is the count of ids processed so far, so with 2,500 ids
                        // the status reads 1000, 2000 and then 2500 of 2500.
                        if (onStatusChanged != null)
                            onStatusChanged.Invoke(this, new StatusChangedEventArgs(txtURL.Text, string.Format("Batch deleting ({0} of {1})...", index, ids.Length)));
                        if (_enableApplicationDoEvents)
                            Application.DoEvents();

                        // Unlike DeleteAllListItems, the Iteration ID here is the running index
                        // after the chunk, not a pass number.
                        sbResult.AppendFormat("<Iteration ID=\"{1}\">{0}", Environment.NewLine, index);
                        sbResult.AppendFormat("{1}{0}", Environment.NewLine, web.ProcessBatchData(sb.ToString()));
                        sbResult.AppendFormat("</Iteration>{0}", Environment.NewLine);

                        sb = new StringBuilder();
                    }
                    xml.LoadXml(string.Format("<root>{0}</root>", sbResult.ToString()));
                }
            }
        }
        /// <summary>
        /// Deletes recursive items from document library
        /// </summary>
        protected void DeleteFoldersRecursiveAppendCommand(SPFolder spFolder, StringBuilder sbDelete, string command)
        {
            // Subfolders are visited first, so a nested folder's command is appended before its
            // parent's and the batch lists the deepest folders first.
            foreach (SPFolder folder in spFolder.SubFolders)
            {
                DeleteFoldersRecursiveAppendCommand(folder, sbDelete, command);
            }

            // A folder without a list item adds no command; its subfolders were still visited
            // above.
            if (spFolder.Item != null)
            {
                // command must contain a {0} placeholder, filled with the folder item's ID; a
                // higher placeholder such as {1} would make String.Format throw.
                sbDelete.Append(String.Format(command, spFolder.Item.ID.ToString()));
            }
        }
        /// <summary>
        /// Get job schedule
        /// </summary>
        protected HelperContainerJobDefinition GetJobSchedule(SPJobDefinition spJob)
        {
            // result starts with default values, and any field not set below keeps them.
            HelperContainerJobDefinition result = new HelperContainerJobDefinition();

            SPSchedule schedule = null;
            try
            {
                // A failure reading Schedule is shown and leaves schedule null, so the dialog
                // opens with default values and no LastRun.
                schedule = spJob.Schedule;
            }
            catch (Exception x)
            {
                MessageBox.Show(x.ToString());
            }

            if (schedule != null)
            {
                // LastRun and AssemblyQualifiedName are filled only when a schedule was read.
                result.LastRun = spJob.LastRunTime.ToString();
                result.AssemblyQualifiedName = spJob.GetType().AssemblyQualifiedName;
                // Minute schedules use Begin and End as seconds, hourly ones as minutes, and daily
                // ones fill the six hour, minute and second fields instead; any other schedule
                // type sets no timing fields and keeps the default SchedulerType.
                if (schedule is SPMinuteSchedule)
                {
                    result.Begin = (schedule as SPMinuteSchedule).BeginSecond;
                    result.End = (schedule as SPMinuteSchedule).EndSecond;
                    result.Interval = (schedule as SPMinuteSchedule).Interval;
                    result.SchedulerType = HelperContainerJobDefinition.JobSchedulerTypeEnum.Minute;
                }
                else if (schedule is SPHourlySchedule)
                {
                    result.Begin = (schedule as SPHourlySchedule).BeginMinute;
                    result.End = (schedule as SPHourlySchedule).EndMinute;
                    // Hourly schedules carry no interval here, so Interval is set to 0.
                    result.Interval = 0;
                    result.SchedulerType = HelperContainerJobDefinition.JobSchedulerTypeEnum.Hourly;
                }
                else if (schedule is SPDailySchedule)
                {
                    result.BeginHour = (schedule as SPDailySchedule).BeginHour;
                    result.BeginMinute = (schedule as SPDailySchedule).BeginMinute;
                    result.BeginSecond = (schedule as SPDailySchedule).BeginSecond;
                    result.EndHour = (schedule as SPDailySchedule).EndHour;
                    result.EndMinute = (schedule as SPDailySchedule).EndMinute;
                    result.EndSecond = (schedule as SPDailySchedule).EndSecond;
                    result.SchedulerType = HelperContainerJobDefinition.JobSchedulerTypeEnum.Daily;
                }
            }

            // result is handed to the dialog as SelectedObject and returned as it stands after OK;
            // any other outcome returns null, which UpdateJobDefinition treats as no change.
            DialogInputForm dlg = new DialogInputForm();
            dlg.SelectedObject = result;
            dlg.Text = dlg.Text + " - " + spJob.Title;
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                return result;
            }
            else
                return null;

        }
        /// <summary>
        /// Set job schedule
        /// </summary>
        protected void UpdateJobDefinition(SPJobDefinition spJob, HelperContainerJobDefinition helperJobDefinition)
        {
            // A null helper, as GetJobSchedule returns when the dialog is not confirmed, changes
            // nothing.
            if (helperJobDefinition != null)
            {
                // Each handled type replaces the job's schedule with a newly built one and saves
                // it with Update(true); helper fields that do not belong to the chosen type are
                // ignored.
                switch (helperJobDefinition.SchedulerType)
                {
                    case HelperContainerJobDefinition.JobSchedulerTypeEnum.Minute:
                        SPMinuteSchedule minuteSchedule = new SPMinuteSchedule();
                        minuteSchedule.BeginSecond = helperJobDefinition.Begin;
                        minuteSchedule.EndSecond = helperJobDefinition.End;
                        minuteSchedule.Interval = helperJobDefinition.Interval;

                        spJob.Schedule = minuteSchedule;
                        spJob.Update(true);
                        break;
                    case HelperContainerJobDefinition.JobSchedulerTypeEnum.Hourly:
                        // Interval is not applied to hourly schedules, matching GetJobSchedule,
                        // which reads none.
                        SPHourlySchedule hourlySchedule = new SPHourlySchedule();
                        hourlySchedule.BeginMinute = helperJobDefinition.Begin;
                        hourlySchedule.EndMinute = helperJobDefinition.End;

                        spJob.Schedule = hourlySchedule;
                        spJob.Update(true);
                        break;
                    case HelperContainerJobDefinition.JobSchedulerTypeEnum.Daily:
                        SPDailySchedule dailySchedule = new SPDailySchedule();
                        dailySchedule.BeginHour = helperJobDefinition.BeginHour;
                        dailySchedule.BeginMinute = helperJobDefinition.BeginMinute;
                        dailySchedule.BeginSecond = helperJobDefinition.BeginSecond;
                        dailySchedule.EndHour = helperJobDefinition.EndHour;
                        dailySchedule.EndMinute = helperJobDefinition.EndMinute;
                        dailySchedule.EndSecond = helperJobDefinition.EndSecond;

                        spJob.Schedule = dailySchedule;
                        spJob.Update(true);
                        break;
                    // Weekly, monthly and yearly choices only show a message and leave the job
                    // unchanged.
                    case HelperContainerJobDefinition.JobSchedulerTypeEnum.Weekly:
                        MessageBox.Show("Schedule type is not supported yet.");
                        break;
                    case HelperContainerJobDefinition.JobSchedulerTypeEnum.Monthly:
                        MessageBox.Show("Schedule type is not supported yet.");
                        break;
                    case HelperContainerJobDefinition.JobSchedulerTypeEnum.Yearly:
                        MessageBox.Show("Schedule type is not supported yet.");
                        break;
                }
            }
        }
        /// <summary>
        /// Add job definition
        /// </summary>
        protected void AddJobDefinition()
        {
            DialogJobDefinitionForm dlg = new DialogJobDefinitionForm();
            bool changes = false;
            // The dialog's server list comes from the farm of the site's web application.
            dlg.Servers = site.WebApplication.Farm.Servers;

            // check for existing job with same title
            bool existingJob = false;

            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                // check for existing job with same title
                foreach (SPJobDefinition j in site.WebApplication.JobDefinitions)
                {
                    // The match is an exact, case-sensitive comparison of Name with the entered
                    // title, within the site's web application only.
                    if (j.Name == dlg.JobTitle)
                    {
                        existingJob = true;
                        MessageBox.Show("Job already exists.");
                        break;
                    }
                }

                if (!existingJob)
                {
                    object job = null;

                    try
                    {
                        // Constructor arguments are chosen by parameter type alone: each string
                        // gets the job title, and SPWebApplication, SPServer and SPJobLockType get
                        // the site's web application, the chosen server and the chosen lock type.
                        // Any other parameter type throws, which the catch shows, leaving job
                        // null.
                        ParameterInfo[] parameters = dlg.CI.CI.GetParameters();
                        object[] parameterValues = new object[parameters.Length];
                        for (int i = 0; i < parameters.Length; i++)
                        {
                            if (parameters[i].ParameterType == typeof(string))
                            {
                                parameterValues[i] = dlg.JobTitle;
                            }
                            else if (parameters[i].ParameterType == typeof(SPWebApplication))
                            {
                                parameterValues[i] = site.WebApplication;
                            }
                            else if (parameters[i].ParameterType == typeof(SPServer))
                            {
                                parameterValues[i] = dlg.Server;
                            }
                            else if (parameters[i].ParameterType == typeof(SPJobLockType))
                            {
                                parameterValues[i] = dlg.LockType;
                            }
                            else
                                throw new Exception(String.Format("Unknown parameter '{0}' [{1}]", parameters[i].Name, parameters[i].ParameterType.ToString()));
                        }
                        // ignoreCase is false, so SelectedClassName must match the type's full
                        // name exactly; the constructor is picked by the arguments built above.
                        job = dlg.SelectedClassType.Assembly.CreateInstance(dlg.SelectedClassName,
                            false, BindingFlags.CreateInstance, null, parameterValues, null, null);
                    }
                    catch (Exception x)
                    {
                        MessageBox.Show(x.Message);
                    }

                    if (job != null)
                    {
                        // A default schedule running every minute, seconds 0 to 59, is set so
                        // GetJobSchedule has a minute schedule to show.
                        SPMinuteSchedule newSchedule = new SPMinuteSchedule();
                        newSchedule.BeginSecond = 0;
                        newSchedule.EndSecond = 59;
                        newSchedule.Interval = 1;
                        (job as SPJobDefinition).Schedule = newSchedule;

                        // The user edits the default schedule; if the dialog is not confirmed
                        // GetJobSchedule returns null and UpdateJobDefinition does nothing with
                        // the new job. changes is set either way, so the tree refreshes.
                        UpdateJobDefinition((job as SPJobDefinition), GetJobSchedule((job as SPJobDefinition)));
                        changes = true;
                    }
                }
                dlg.Close();

                if (changes)
                    RefreshTree();
            }
        }
        /// <summary>
        /// Delete selected job definition
        /// </summary>
        protected void DeleteJobDefinition(SPJobDefinition spJob)
        {
            // Only a Yes answer deletes; the deletion is followed by a notice and a tree refresh.
            if (MessageBox.Show("Are you sure you want to remove this job definition?",
                "MOSSTools", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                spJob.Delete();
                MessageBox.Show("Job deleted.", "MOSSTools",
                     MessageBoxButtons.OK, MessageBoxIcon.Warning);

                RefreshTree();
            }
        }
        /// <summary>
        /// Run selected job definition
        /// </summary>
        protected void RunJobDefinition(SPJobDefinition spJob)
        {
            // run jobdef in context of this app rather than start it within timer context

            if (MessageBox.Show("Are you sure you want to run this job definition (it will run in MOSSTools process)?",
                "MOSSTools", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                // Execute is called directly with the site's content database ID, so the job runs
                // on this thread and the control waits until it returns; exceptions are not caught
                // here.
                spJob.Execute(this.site.ContentDatabase.Id);
            }
        }
        /// <summary>
        /// Add event handlers to node.
        /// Requires DLLs to be registered as GAC and in cache for faster binding
        /// </summary>
        protected void AddEventHandler(object target)
        {
            // Nothing is registered and the tree is not refreshed unless the dialog returns OK.
            DialogEventHandlerForm dlg = new DialogEventHandlerForm();
            if (dlg.ShowDialog(this) == DialogResult.OK)
            {
                bool changes = false;
                // Only SPList, SPContentType and SPWeb targets are handled; any other object,
                // including a list item, falls through with changes false and gets the error
                // message.
                if (target is SPList)
                {
                    SPList list = (SPList)target;

                    SPEventReceiverDefinition eventHandler = list.EventReceivers.Add();
                    // EventType must be a name of SPEventReceiverType, such as ItemAdded;
                    // Enum.Parse throws for other text, and nothing here catches it.
                    eventHandler.Type = (SPEventReceiverType)Enum.Parse(typeof(SPEventReceiverType), dlg.EventType);
                    // When no type was picked, the assembly name entered in the dialog is used
                    // instead.
                    if (dlg.SelectedClassType != null)
                        eventHandler.Assembly = dlg.SelectedClassType.Assembly.FullName;
                    else
                        eventHandler.Assembly = dlg.AssemblyFullName;
                    eventHandler.Class = dlg.SelectedClassName;

                    // If Sequence is not a valid number, the default 10000 is kept.
                    int sequence = 10000;
                    // TryParse sets sequence to 0 on failure, so it is put back to 10000; "abc"
                    // gives 10000 and "20000" gives 20000.
                    if (!int.TryParse(dlg.Sequence, out sequence)) sequence = 10000;
                    eventHandler.SequenceNumber = sequence;

                    eventHandler.Update();
                    list.Update();
                    changes = true;
                }
                else if (target is SPContentType)
                {
                    SPContentType contentType = (SPContentType)target;
                    // if contentType is a clone we lost all registered event handlers and the updated is lost
                    // need to reload
                    contentType = contentType.ParentWeb.ContentTypes[contentType.Id];

                    SPEventReceiverDefinition eventHandler = contentType.EventReceivers.Add();
                    eventHandler.Type = (SPEventReceiverType)Enum.Parse(typeof(SPEventReceiverType), dlg.EventType);
                    eventHandler.Assembly = dlg.SelectedClassType.Assembly.FullName;
                    eventHandler.Class = dlg.SelectedClassName;
                    int sequence = 10000;
                    if (!int.TryParse(dlg.Sequence, out sequence)) sequence = 10000;
                    eventHandler.SequenceNumber = sequence;

                    eventHandler.Update();
                    // Yes saves with Update(true, false), pushing the change to derived content
                    // types without throwing on sealed or read-only ones; No saves only this
                    // content type.
                    if ((MessageBox.Show("Update children content types?", "", MessageBoxButtons.YesNo) == DialogResult.Yes))
                        contentType.Update(true, false);
                    else
                        contentType.Update();

                    changes = true;
                }
                else if (target is SPWeb)
                {
                    SPWeb web = (SPWeb)target;

                    // Web-level receivers follow the same steps and are saved with web.Update
                    // afterwards.
                    SPEventReceiverDefinition eventHandler = web.EventReceivers.Add();
                    eventHandler.Type = (SPEventReceiverType)Enum.Parse(typeof(SPEventReceiverType), dlg.EventType);
                    eventHandler.Assembly = dlg.SelectedClassType.Assembly.FullName;
                    eventHandler.Class = dlg.SelectedClassName;
                    int sequence = 10000;
                    if (!int.TryParse(dlg.Sequence, out sequence)) sequence = 10000;
                    eventHandler.SequenceNumber = sequence;

                    eventHandler.Update();
                    web.Update();
                    changes = true;
                }

                if (changes)
                    MessageBox.Show("Event handler registered.", "MOSSTools",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else
                    MessageBox.Show("Are you sure your node is a list, document library, list item, file, content type or web?",
                        "MOSSTools", MessageBoxButtons.OK, MessageBoxIcon.Error);

                dlg.Close();
                // The tree is refreshed after OK even when no receiver was added.
                RefreshTree();
            }
        }
        /// <summary>
        /// Remove event handlers from node.
        /// </summary>
        protected bool RemoveEventHandler(SPEventReceiverDefinition eventHandler)
        {
            // Returns true only when the user confirmed and Delete returned, so the caller can
            // decide whether to refresh.
            bool result = false;
            if (MessageBox.Show("Are you sure you want to remove this event handler?",
                "MOSSTools", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                eventHandler.Delete();
                result = true;
                MessageBox.Show("Event handler unregistered.", "MOSSTools",
                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            return result;
        }
        /// <summary>
        /// Disposing all SPSite, SPWeb, SPList, SPListItem, SPField, SPEventHandlerDefinition, SPJobDefinition
        /// </summary>
        protected void DisposeObjects(TreeNode parentNode)
        {
            try
            {
                // Each child's subtree is disposed before the child's own tag, depth first, so
                // objects lower in the tree go before the objects shown above them.
                TreeNode node;
                if (parentNode != null)
                {
                    foreach (object o in parentNode.Nodes)
                    {
                        node = (TreeNode)o;
                        if (node.Nodes.Count > 0)
                            DisposeObjects(node);

                        // The tag is cleared after disposal so a later walk skips it;
                        // marker-string tags are left in place.
                        if (node.Tag != null && node.Tag is IDisposable)
                        {
                            ((IDisposable)node.Tag).Dispose();
                            node.Tag = null;
                        }

                        if (_enableApplicationDoEvents)
                            Application.DoEvents();
                    }
                }
                else
                {
                    // With no parent node the walk starts at each root node of tvItems.
                    foreach (object o in tvItems.Nodes)
                    {
                        node = (TreeNode)o;
                        if (node.Nodes.Count > 0)
                            DisposeObjects(node);

                        if (node.Tag != null && node.Tag is IDisposable)
                        {
                            ((IDisposable)node.Tag).Dispose();
                            node.Tag = null;
                        }

                        if (_enableApplicationDoEvents)
                            Application.DoEvents();
                    }
                }
            }
            catch (Exception x)
            {
                // A failure stops the walk; tags after the failing node are neither disposed nor
                // cleared.
                MessageBox.Show(String.Format("Object disposing failed.\n{0}", x.ToString()), "MOSSTools");
            }
        }
        /// <summary>
        /// Get list item collection from a given document library folder
        /// </summary>
        protected SPListItemCollection GetFolderItems(SPFolder spFolder)
        {
            SPListItemCollection items = null;
            try
            {
                // The parent list is found by ParentListId in the folder's own web.
                SPList spList = spFolder.ParentWeb.Lists[spFolder.ParentListId];
                SPQuery oQuery = new SPQuery();
                // Setting Folder limits the query to that folder rather than the list root.
                oQuery.Folder = spFolder;
                items = spList.GetItems(oQuery);
            }
            catch (Exception x)
            {
                MessageBox.Show(x.ToString());
            }
            // Returns null when the lookup or query throws, after showing the error.
            return items;
        }
        /// <summary>
        /// Bind users to gui tree node
        /// </summary>
        protected void BindUsers(SPUserCollection usersCollection, TreeNode usersNode)
        {
            // Display texts are sorted, and the inverse map turns each text back into the user ID
            // for the Tag lookup.
            List<string> _users = new List<string>();
            Dictionary<string, int> _inverseMap = new Dictionary<string, int>();
            foreach (SPUser user in usersCollection)
            {
                // Example: a user named "Site Owner" with login "domain\owner" and ID 7 shows as
                // "Site Owner [domain\owner - ID: 7]".
                string mUser = String.Format("{0} [{1} - ID: {2}]", user.Name, user.LoginName, user.ID);
                _users.Add(mUser);
                // Dictionary.Add throws on a repeated text; the ID in the text keeps entries
                // distinct as long as the IDs differ.
                _inverseMap.Add(mUser, user.ID);
            }
            // Sorting the full text orders by name first, then by login and ID for equal names.
            _users.Sort();

            foreach (string user in _users)
            {
                TreeNode newUserNode = usersNode.Nodes.Add(user);
                // GetByID looks the user up again in the same collection by the mapped ID.
                newUserNode.Tag = usersCollection.GetByID(_inverseMap[user]);
                newUserNode.ImageIndex = 25;
                newUserNode.SelectedImageIndex = 25;

                // add alert marker
                TreeNode alertNode = newUserNode.Nodes.Add("Alerts");
                // Each user gets one Alerts placeholder tagged with a marker string.
                alertNode.Tag = "User Alerts";
            }
        }
        /// <summary>
        /// Bind user alerts to gui tree node
        /// </summary>
        protected void BindUserAlerts(SPAlertCollection alerts, TreeNode alertsNode)
        {
            foreach (SPAlert alert in alerts)
            {
                // Fields appear as title, AlertType, EventType, AlertFrequency and Status, for
                // example "Task alert [List - All - Immediate - On]".
                TreeNode newAlertNode = alertsNode.Nodes.Add(String.Format("{0} [{1} - {2} - {3} - {4}]", alert.Title, alert.AlertType, alert.EventType, alert.AlertFrequency, alert.Status));
                newAlertNode.Tag = alert;
                newAlertNode.ImageIndex = 8;
                newAlertNode.SelectedImageIndex = 8;
            }
        }
        /// <summary>
        /// Bind groups to gui tree node
        /// </summary>
        protected void BindGroups(SPGroupCollection groupsCollection, TreeNode groupsNode)
        {
            List<string> _groups = new List<string>();
            Dictionary<string, int> _inverseMap = new Dictionary<string, int>();
            foreach (SPGroup group in groupsCollection)
            {
                // Format indexes are out of order: {1} is the ID and {2} the member count, so
                // group "Owners" with ID 5 and 3 users shows as "Owners [Count: 3 - ID: 5]".
                string mGroup = String.Format("{0} [Count: {2} - ID: {1}]", group.Name, group.ID, group.Users.Count);
                _groups.Add(mGroup);
                _inverseMap.Add(mGroup, group.ID);
            }
            _groups.Sort();

            foreach (string group in _groups)
            {
                TreeNode newGroupNode = groupsNode.Nodes.Add(group);
                // As in BindUsers, the map turns the sorted text back into the group ID for
                // GetByID.
                newGroupNode.Tag = groupsCollection.GetByID(_inverseMap[group]);
                newGroupNode.ImageIndex = 26;
                newGroupNode.SelectedImageIndex = 26;
            }
        }
    }
}
