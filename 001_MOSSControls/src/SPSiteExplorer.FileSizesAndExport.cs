/*
 * Adds two jobs to the SharePoint explorer control: a storage report that sums file sizes per list
 * and per web into a grid window, and XML export of tree nodes as SharePoint Elements markup.
 * CalculateFilesSize runs one cross-list site data query and totals the rows in dictionaries keyed
 * by web and list ids. It then resolves each id to a server-relative URL before showing a sorted
 * view. Export walks the checked nodes, or else the selected one, and dispatches on each node's
 * Tag; the column and content type exporters either return a fresh document or append into one the
 * caller passes in. RefreshItem rebuilds a tree branch from freshly opened objects, and LogError
 * keeps a bounded in-memory error log. Long steps raise onStatusChanged and, when enabled, pump
 * the message loop with Application.DoEvents.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using System.Xml;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Health;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Workflow;
using System.DirectoryServices;
using Microsoft.SharePoint.Publishing;

namespace MOSSControls
{
	public partial class SPSiteExplorer : UserControl
	{
		/// <summary>
		/// Reports storage for an SPSite, SPWeb or SPList, with the query scope following the item
		/// type; results open in a non-modal GridForm owned by this control, and any exception is
		/// shown in a message box instead of being thrown.
		/// </summary>
		protected void CalculateFilesSize(object item)
		{
			try
			{
				SPSite site = null;
				SPWeb web = null;
				SPList list = null;
				SPSiteDataQuery query = new SPSiteDataQuery();

				// For an SPSite the root web issues the query, and for a list its parent web does;
				// any other item type leaves web null.
				if(item is SPSite)
				{
					site = item as SPSite;
					web = site.RootWeb;
				}
				else if(item is SPWeb)
				{
					web = item as SPWeb;
				}
				else if(item is SPList)
				{
					list = item as SPList;
					web = list.ParentWeb;
				}

				// Only a site request widens the query to every web in the collection; without a
				// Webs element the query covers just the issuing web.
				if(item is SPSite) query.Webs = "<Webs Scope=\"SiteCollection\" />";

				if(item is SPList)
				{
					// A list request targets only that list's ID; otherwise BaseType 1 selects
					// document libraries, with hidden ones included.
					query.Lists = string.Format("<Lists><List ID='{0}' /></Lists>", list.ID);
				}
				else
				{
					query.Lists = "<Lists BaseType=\"1\" Hidden=\"TRUE\" />";
				}
				
				// The "B" format wraps each GUID in braces; the filter compares the numeric file
				// size field, and the display size column in the result table is read back under
				// the same string.
				string sizeName = SPBuiltInFieldId.File_x0020_Size.ToString("B");
				string displaySizeName = SPBuiltInFieldId.FileSizeDisplay.ToString("B");

				// Only rows whose file size is greater than 0 come back.
				query.Query = "<Where><Gt>";
				query.Query += "<FieldRef ID=\"" + sizeName + "\" />";
				query.Query += "<Value Type=\"Number\">0</Value>";
				query.Query += "</Gt></Where>";
				query.ViewFields = "<FieldRef Name=\"" + displaySizeName + "\" /><FieldRef Name='FileRef' />";
				// Override asks the server to bypass list view throttling where the caller's
				// rights allow it, so large libraries are not cut short.
				query.QueryThrottleMode = SPQueryThrottleOption.Override;

				if(onStatusChanged != null) onStatusChanged(this, new StatusChangedEventArgs(txtURL.Text, "Quering ..."));
				if(_enableApplicationDoEvents) Application.DoEvents();

				DataTable table = web.GetSiteData(query);

				long webSize = 0;
				long listSize = 0;
				long totalSize = 0;
				string webId = string.Empty;
				string listId = string.Empty;
				int count = 0;


				// Running totals keyed by web id and by "webId_listId"; each distinct pair later
				// becomes one report row.
				Dictionary<string, long> webIdSizes = new Dictionary<string, long>();
				Dictionary<string, long> listIdSizes = new Dictionary<string, long>();

				if(onStatusChanged != null) onStatusChanged(this, new StatusChangedEventArgs(txtURL.Text, string.Format("Query complete, calculating [Rows: {0}] ...", table.Rows.Count)));
				if(_enableApplicationDoEvents) Application.DoEvents();

				foreach(DataRow r in table.Rows)
				{
					string _webId = r["WebId"] as string;
					string _listId = r["ListId"] as string;

					// The first sight of a web or a list creates a zero entry, so the += below
					// never hits a missing key.
					if(!webIdSizes.ContainsKey(_webId)) webIdSizes.Add(_webId, 0);
					if(!listIdSizes.ContainsKey(_webId + "_" + _listId)) listIdSizes.Add(_webId + "_" + _listId, 0);

					if(webId != _webId)
					{
						listId = string.Empty;
						webId = _webId;
					}

					if(listId != _listId)
					{
						listId = _listId;
					}

					// Each row adds to its list, its web and the grand total; e.g. files of 1000
					// and 3000 bytes in one library give that list 4000.
					int fileSize = Convert.ToInt32(r[displaySizeName]);

					listIdSizes[_webId + "_" + _listId] += fileSize;
					webIdSizes[_webId] += fileSize;
					webSize += fileSize;
					listSize += fileSize;
					totalSize += fileSize;

					count++;

					// Status events fire only on every second row, while DoEvents runs on every
					// row.
					if((onStatusChanged != null) && (count % 2 == 0)) onStatusChanged(this, new StatusChangedEventArgs(txtURL.Text, string.Format("Query complete, calculating [{0} of {1}] ...", count, table.Rows.Count)));
					if(_enableApplicationDoEvents) Application.DoEvents();
				}

				if(onStatusChanged != null) onStatusChanged(this, new StatusChangedEventArgs(txtURL.Text, "Grouping ..."));
				if(_enableApplicationDoEvents) Application.DoEvents();

				// SizeString holds the formatted text for display, and Size keeps the raw long
				// value.
				DataTable _table = new DataTable();
				_table.Columns.Add("WebId", typeof(string));
				_table.Columns.Add("ListId", typeof(string));
				_table.Columns.Add("Dir", typeof(string));
				_table.Columns.Add("SizeString", typeof(string));
				_table.Columns.Add("Size", typeof(long));

				// Caches web id to server-relative URL while the list rows are built, so the
				// web-total loop can skip reopening those webs.
				Dictionary<string, string> dirs = new Dictionary<string, string>();

				foreach(KeyValuePair<string, long> kv in listIdSizes)
				{
					DataRow row = _table.NewRow();

					// Splits the composite key at its first underscore: "{W}_{L}" yields WebId
					// "{W}" and ListId "{L}", provided the web id itself contains no underscore.
					row["WebId"] = kv.Key.Substring(0, kv.Key.IndexOf("_"));
					row["ListId"] = kv.Key.Substring(kv.Key.IndexOf("_") + 1);
					row["SizeString"] = GetSizeLiteral(kv.Value);
					row["Size"] = kv.Value;
					// With site scope each web is opened from AllWebs by id and disposed in the
					// finally; with list scope the known list's root folder is used, and with web
					// scope the list is looked up on that web.
					if(site != null) 
					{
						SPWeb sweb = site.AllWebs[new Guid(row["WebId"].ToString())];
						try
						{
							row["Dir"] = sweb.Lists[new Guid(row["ListId"].ToString())].RootFolder.ServerRelativeUrl;

							if(!dirs.ContainsKey(row["WebId"].ToString())) dirs.Add(row["WebId"].ToString(), sweb.ServerRelativeUrl);
						}
						finally
						{
							if(sweb != null) sweb.Dispose();
						}
					}
					else if(list != null)
						row["Dir"] = list.RootFolder.ServerRelativeUrl;
					else
						row["Dir"] = web.Lists[new Guid(row["ListId"].ToString())].RootFolder.ServerRelativeUrl;

					_table.Rows.Add(row);
				}

				// Adds one "[Total]" row per web, whose Dir is the web's own URL, taken from the
				// cache or by opening the web.
				foreach(KeyValuePair<string, long> kv in webIdSizes)
				{
					DataRow row = _table.NewRow();

					row["WebId"] = kv.Key;
					row["ListId"] = "[Total]";
					row["SizeString"] = GetSizeLiteral(kv.Value);
					row["Size"] = kv.Value;

					if(site != null) 
					{
						if(!dirs.ContainsKey(row["WebId"].ToString())) 
						{
							SPWeb sweb = site.AllWebs[new Guid(row["WebId"].ToString())];
							try
							{
								row["Dir"] = sweb.ServerRelativeUrl;
							}
							finally
							{
								if(sweb != null) sweb.Dispose();
							}
						}
						else row["Dir"] = dirs[row["WebId"].ToString()];
					}
					else row["Dir"] = web.ServerRelativeUrl;
					
					_table.Rows.Add(row);
				}

				// The grand total row has WebId "[Total]", an empty ListId and no Dir.
				DataRow _row = _table.NewRow();
				_row["WebId"] = "[Total]";
				_row["ListId"] = "";
				_row["SizeString"] = GetSizeLiteral(totalSize);
				_row["Size"] = totalSize;
				_table.Rows.Add(_row);

				if(onStatusChanged != null) onStatusChanged(this, new StatusChangedEventArgs(txtURL.Text, "Idle"));
				if(_enableApplicationDoEvents) Application.DoEvents();

				_table.AcceptChanges();

				if(_table.Rows.Count > 0)
				{
					// Sorting by Dir, then WebId, then ListId places each list row next to the
					// others under the same path.
					DataView view = new DataView(_table, "", "Dir, WebId, ListId", DataViewRowState.CurrentRows);
					GridForm fForm = new GridForm();
					
					fForm.DataSource = view;
					fForm.Show(this);
				}
				else
					MessageBox.Show("Can't calculate files size");
			}
			catch(Exception e)
			{
				MessageBox.Show(e.ToString());
			}
		}

		/// <summary>
		/// Picks the largest unit the value reaches and rounds to two decimals; values under 1024
		/// print as a bare number with no unit, e.g. 1023 gives "1023", 1536 gives "1.5 KB" and
		/// 5242880 gives "5 MB".
		/// </summary>
		protected string GetSizeLiteral(long _size)
		{
			string result = "";

			//Calculating size depending on unit.
			if(_size < 1024)
				result = _size.ToString();
			else if(_size < Math.Pow(1024, 2))
				result = string.Format("{0} KB", DivRounded(_size, 1024).ToString());
			else if(_size < Math.Pow(1024, 3))
				result = string.Format("{0} MB", DivRounded(_size, Convert.ToInt32(Math.Pow(1024, 2))).ToString());
			else
				result = string.Format("{0} GB", DivRounded(_size, Convert.ToInt32(Math.Pow(1024, 3))).ToString());

			return result;
		}

		/// <summary>
		/// Divides as doubles and rounds to two places, e.g. DivRounded(1000, 1024) gives 0.98.
		/// </summary>
		protected double DivRounded(long a, long b)
		{
			return Math.Round((double)a / (double)b, 2);
		}

		/// <summary>
		/// Rebuilds the node's subtree from freshly opened objects so that server changes appear;
		/// the status goes to "Refreshing ..." and then "Idle", and errors show in a message box.
		/// </summary>
		protected void RefreshItem(TreeNode node, object item)
		{
			SPWeb web = null;
			SPList list = null;

			try
			{
				if(onStatusChanged != null) onStatusChanged(this, new StatusChangedEventArgs(txtURL.Text, "Refreshing ..."));
				if(_enableApplicationDoEvents) Application.DoEvents();

				if(item is SPSite)
				{
					RefreshTree();
				}
				else if(item is SPWeb)
				{
					web = item as SPWeb;
					// The web is reopened by id from the control's site, the old node is removed,
					// and the subtree is re-added under the same parent with
					// _maxSubSiteLevelAutoRetrieve - 1 as the depth argument.
					SPWeb spWeb = site.OpenWeb(web.ID);
					TreeNode parent = node.Parent;
					node.Remove();
					AddWebs(parent, spWeb, _maxSubSiteLevelAutoRetrieve - 1);
				}
				else if(item is SPList)
				{
					list = item as SPList;
					web = list.ParentWeb;
					// The reopened web is disposed after binding; the list fetched from it by id
					// supplies the current children.
					using(SPWeb spWeb = site.OpenWeb(web.ID))
					{
						list = spWeb.Lists[list.ID];

						node.Nodes.Clear();

						BindList(list, null, node);
					}
				}
				else if(item is SPFolder)
				{
					// As a double-click on a folder does.
					node.Nodes.Clear();
					BindFolders(node, item as SPFolder);
				}
				else if(node.Tag as string == "Taxonomy")
				{
					// Taxonomy nodes carry a string tag and take their web from the parent node's
					// tag.
					web = node.Parent.Tag as SPWeb;

					node.Nodes.Clear();
					BindTaxonomy(web, node);
				}

				if(onStatusChanged != null)
					onStatusChanged(this, new StatusChangedEventArgs(txtURL.Text, "Idle"));
				if(_enableApplicationDoEvents) Application.DoEvents();
			}
			catch(Exception e)
			{
				MessageBox.Show(e.ToString());
			}
		}

		/// <summary>
		/// Appends a framed entry to _errorsInfo and echoes the same text to debug output.
		/// </summary>
		protected void LogError(string source, string message, EventLogEntryType type)
		{
			string line = new string('-', 80);
			// A missing source defaults to the calling method's name, read from the stack frame
			// one level up.
			if(string.IsNullOrEmpty(source)) source = new StackFrame(1).GetMethod().Name;

			// Once the log passes 10,000 characters its first 5,000 are dropped, keeping the
			// newest text; e.g. 10,400 characters shrink to 5,400 before the new entry is added.
			if(!string.IsNullOrEmpty(_errorsInfo) && _errorsInfo.Length > 10000)
				_errorsInfo = _errorsInfo.Substring(5000);

			// The entry is an 80-dash line, then Source, Type and Error lines, another dash line
			// and a blank line.
			string info = string.Format("{4}{0}Source: {1}{0}Type: {2}{0}Error: {3}{0}{4}{0}{0}",
				Environment.NewLine, source, type.ToString(), message, line);

			_errorsInfo += info;

			Debug.WriteLine(info);
		}

		/// <summary>
		/// Each checked node's export is unwrapped to its root's inner XML, and all of them are
		/// joined into one Elements document; null results are skipped, and if nothing was
		/// collected the last per-node result, possibly null, is returned.
		/// </summary>
		public XmlDocument Export()
		{
			XmlDocument doc = null;
			StringBuilder xml = new StringBuilder();

			if(checkedNodes.Count > 0)
			{
				foreach(TreeNode tn in checkedNodes)
				{
					doc = Export(tn);
					if(doc != null && doc.DocumentElement != null)
						xml.Append(doc.DocumentElement.InnerXml);
				}

				if(xml.Length > 0)
				{
					doc = this.CreateXMLDoc(xml.ToString());
				}
			}
			else
				doc = Export(tvItems.SelectedNode);

			return doc;
		}

		/// <summary>
		/// Group nodes are recognised by string tags and export every child of this node.
		/// </summary>
		public XmlDocument Export(TreeNode node)
		{
			XmlDocument doc = null;

			if(node != null && node.Tag != null)
			{
				// String tags are matched first, because group nodes carry text rather than
				// SharePoint objects; a match returns at once.
				switch(node.Tag.ToString())
				{
					case "Columns Group":
						doc = ExportColumn(node.Text, node);
						return doc;
					case "CTs Group":
						doc = ExportContentType(node.Text, node);
						return doc;
				}

				if(node.Tag is SPContentType)
					doc = ExportContentType((SPContentType)node.Tag, null);
				else if(node.Tag is SPField)
				{
					// Fields go through ExportColumn(TreeNode), so the SchemaXml setting is
					// honoured here too.
					doc = ExportColumn(node);
				}
				else if(node.Tag is SPList)
				{
					doc = ExportList((SPList)node.Tag, null);
				}
				else if(node.Tag is SPListItem)
				{
					doc = ExportListItem((SPListItem)node.Tag, null);
				}
				else if(node.Tag is SPListItemVersion)
				{
					doc = ExportListItemVersion((SPListItemVersion)node.Tag, null);
				}
				else if(node.Tag is SPFile)
				{
					// Files and folders are exported through the list item behind them.
					doc = ExportListItem(((SPFile)node.Tag).Item, null);
				}
				else if(node.Tag is SPFolder)
				{
					doc = ExportListItem(((SPFolder)node.Tag).Item, null);
				}
				else
					MessageBox.Show(this, "Invalid selected node type '" + node.Text + "'.");
			}
			else
				MessageBox.Show(this, "Please select a node in tree view.");

			return doc;
		}

		/// <summary>
		/// Builds an empty Elements root in memory, with the SharePoint namespace set as an xmlns
		/// attribute, for the exporters to append to.
		/// </summary>
		protected XmlDocument CreateXMLDoc()
		{
			XmlDocument doc = new XmlDocument();
			XmlElement n = doc.DocumentElement;
			n = doc.CreateElement("Elements");
			n.SetAttribute("xmlns", "http://schemas.microsoft.com/sharepoint/");
			doc.AppendChild(n);

			return doc;
		}

		/// <summary>
		/// Wraps the fragment in an Elements root and parses it, so LoadXml throws if the joined
		/// fragments are not well-formed.
		/// </summary>
		protected XmlDocument CreateXMLDoc(string xml)
		{
			XmlDocument doc = new XmlDocument();
			StringBuilder sb = new StringBuilder();
			sb.Append("<Elements xmlns=\"http://schemas.microsoft.com/sharepoint/\">");
			sb.Append(xml);
			sb.Append("</Elements>");
			doc.LoadXml(sb.ToString());

			return doc;
		}

		/// <summary>
		/// Returns null for any tag that is neither "Columns Group" nor an SPField.
		/// </summary>
		public XmlDocument ExportColumn(TreeNode node)
		{
			XmlDocument doc = null;

			if(node != null && node.Tag != null)
			{
				switch(node.Tag.ToString())
				{
					case "Columns Group":
						doc = ExportColumn(node.Text, node);
						return doc;
				}

				if(node.Tag is SPField)
				{
					if(this.ExportColumnsUseSchemaXML)
					{
						doc = this.ExportColumnUseSchemaXML((SPField)node.Tag);
					}
					else
						doc = ExportColumn((SPField)node.Tag, null);
				}
			}

			return doc;
		}

		/// <summary>
		/// Places the field's own SchemaXml unchanged inside an Elements root.
		/// </summary>
		protected XmlDocument ExportColumnUseSchemaXML(SPField field)
		{
			XmlDocument doc = new XmlDocument();

			StringBuilder sb = new StringBuilder();
			sb.Append("<Elements xmlns=\"http://schemas.microsoft.com/sharepoint/\">");
			sb.Append(field.SchemaXml);
			sb.Append("</Elements>");
			doc.LoadXml(sb.ToString());

			return doc;
		}

		/// <summary>
		/// Every child of the group node must carry an SPField tag, or the cast throws.
		/// </summary>
		protected XmlDocument ExportColumnUseSchemaXML(string groupName, TreeNode groupNode)
		{
			XmlDocument doc = new XmlDocument();
			StringBuilder sb = new StringBuilder();
			sb.Append("<Elements xmlns=\"http://schemas.microsoft.com/sharepoint/\">");
			foreach(TreeNode node in groupNode.Nodes)
			{
				sb.Append(((SPField)node.Tag).SchemaXml);
			}
			sb.Append("</Elements>");
			doc.LoadXml(sb.ToString());

			return doc;
		}

		/// <summary>
		/// Hand-built mode shares one document across the group: ExportColumn(field, doc) appends
		/// into it and returns null, so only this method's doc comes back.
		/// </summary>
		protected XmlDocument ExportColumn(string groupName, TreeNode groupNode)
		{
			XmlDocument doc = CreateXMLDoc();
			if(this.ExportColumnsUseSchemaXML)
			{
				doc = this.ExportColumnUseSchemaXML(groupName, groupNode);
			}
			else
			{
				foreach(TreeNode node in groupNode.Nodes)
				{
					ExportColumn((SPField)node.Tag, doc);
				}
			}

			return doc;
		}

		/// <summary>
		/// When the caller passes a doc, the Field element is appended to it and null is returned;
		/// when doc is null, a new Elements document is created and returned.
		/// </summary>
		protected XmlDocument ExportColumn(SPField field, XmlDocument doc)
		{
			bool hasDoc = true;
			if(doc == null)
			{
				doc = CreateXMLDoc();
				hasDoc = false;
			}

			XmlElement root = doc.DocumentElement;
			XmlElement xmlField = null;
			XmlElement xmlNode = null;

			xmlField = doc.CreateElement("Field");
			xmlField.SetAttribute("ID", XMLHelper.AddBrackets(field.Id.ToString()));
			xmlField.SetAttribute("DisplayName", field.Title);
			xmlField.SetAttribute("StaticName", field.StaticName);
			xmlField.SetAttribute("Name", field.InternalName);
			xmlField.SetAttribute("Group", field.Group);
			xmlField.SetAttribute("Type", field.Type.ToString());
			// Booleans are written upper-case, e.g. "TRUE"; Sealed and Hidden appear only when
			// true, and Default only when it is non-empty.
			xmlField.SetAttribute("Required", field.Required.ToString().ToUpper());
			if(field.Sealed) xmlField.SetAttribute("Sealed", field.Sealed.ToString().ToUpper());
			if(field.Hidden) xmlField.SetAttribute("Hidden", field.Hidden.ToString().ToUpper());
			if(!string.IsNullOrEmpty(field.DefaultValue))
			{
				xmlNode = doc.CreateElement("Default");
				xmlNode.InnerText = field.DefaultValue;
				xmlField.AppendChild(xmlNode);
			}

			// Adds type-specific attributes chosen by the type's name; types not listed get only
			// the common attributes.
			switch(field.Type.ToString())
			{
				case "Choice":
					SPFieldChoice fc = (SPFieldChoice)field;
					xmlField.SetAttribute("Format", fc.EditFormat.ToString());
					xmlField.SetAttribute("FillInChoice", fc.FillInChoice.ToString().ToUpper());
					if(fc.Choices.Count > 0)
					{
						xmlNode = doc.CreateElement("CHOICES");
						foreach(string choice in fc.Choices)
						{
							string value = choice;
							XmlElement xmlChoice = doc.CreateElement("CHOICE");
							xmlChoice.InnerText = value;
							xmlNode.AppendChild(xmlChoice);
						}
						xmlField.AppendChild(xmlNode);
					}
					break;
				case "MultiChoice":
					SPFieldMultiChoice fmc = (SPFieldMultiChoice)field;
					xmlField.SetAttribute("FillInChoice", fmc.FillInChoice.ToString().ToUpper());
					if(fmc.Choices.Count > 0)
					{
						xmlNode = doc.CreateElement("CHOICES");
						foreach(string choice in fmc.Choices)
						{
							string value = choice;
							XmlElement xmlChoice = doc.CreateElement("CHOICE");
							xmlChoice.InnerText = value;
							xmlNode.AppendChild(xmlChoice);
						}
						xmlField.AppendChild(xmlNode);
					}
					break;
				case "Lookup":
					SPFieldLookup fl = (SPFieldLookup)field;
					// Asks once per lookup field, so a group export can prompt several times; Yes
					// writes a ProprietaryProperties element whose list title is read from the
					// lookup web, disposed by the using, and No writes the standard List and
					// ShowField attributes.
					if(MessageBox.Show("Use proprietary properties (only if meant to use MOSSTools column import later)?", "MOSSTools", MessageBoxButtons.YesNo) == System.Windows.Forms.DialogResult.Yes)
					{
						xmlNode = doc.CreateElement("ProprietaryProperties");
						xmlNode.SetAttribute("AllowMultipleValues", fl.AllowMultipleValues.ToString());
						xmlNode.SetAttribute("LookupField", fl.LookupField);
						if(fl.LookupList != null)
						{
							xmlNode.SetAttribute("LookupList", fl.LookupList);
							using(SPWeb lookupWeb = site.AllWebs[fl.LookupWebId])
								xmlNode.SetAttribute("_LookupListName", lookupWeb.Lists[new Guid(fl.LookupList)].Title);
						}
						xmlNode.SetAttribute("LookupWebId", XMLHelper.AddBrackets(fl.LookupWebId.ToString()));
						xmlField.AppendChild(xmlNode);
					}
					else
					{
						xmlField.SetAttribute("List", fl.LookupList);
						xmlField.SetAttribute("ShowField", fl.LookupField);
					}
					break;
				case "DateTime":
					SPFieldDateTime fdt = (SPFieldDateTime)field;
					xmlField.SetAttribute("Format", fdt.DisplayFormat.ToString());
					break;
				case "Number":
					SPFieldNumber fn = (SPFieldNumber)field;
					// Decimals is the numeric value of the DisplayFormat enum; Max and Min are
					// written only when they differ from the double extremes.
					xmlField.SetAttribute("Decimals", ((int)fn.DisplayFormat).ToString("d"));
					if(fn.MaximumValue < Double.MaxValue)
						xmlField.SetAttribute("Max", fn.MaximumValue.ToString());
					if(fn.MinimumValue > Double.MinValue)
						xmlField.SetAttribute("Min", fn.MinimumValue.ToString());
					if(fn.ShowAsPercentage)
						xmlField.SetAttribute("Percentage", fn.ShowAsPercentage.ToString().ToUpper());
					break;
				case "URL":
					SPFieldUrl furl = (SPFieldUrl)field;
					xmlField.SetAttribute("Format", furl.DisplayFormat.ToString());
					break;
				case "UserMulti":
				case "User":
					SPFieldUser fu = (SPFieldUser)field;
					xmlField.SetAttribute("UserSelectionMode", fu.SelectionMode.ToString());
					xmlField.SetAttribute("UserSelectionScope", fu.SelectionGroup.ToString());
					break;
				case "Note":
					SPFieldMultiLineText fm = (SPFieldMultiLineText)field;
					xmlField.SetAttribute("RichText", fm.RichText.ToString().ToUpper());
					xmlField.SetAttribute("RichTextMode", fm.RichTextMode.ToString());
					xmlField.SetAttribute("UnlimitedLengthInDocumentLibrary", fm.UnlimitedLengthInDocumentLibrary.ToString().ToUpper());
					break;
				case "Text":
					SPFieldText ft = (SPFieldText)field;
					// MaxLength is written only below 255.
					if(ft.MaxLength < 255)
						xmlField.SetAttribute("MaxLength", ft.MaxLength.ToString());
					break;
			}

			root.AppendChild(xmlField);

			return hasDoc ? null : doc;
		}

		/// <summary>
		/// Applies the same dispatch as ExportColumn(TreeNode), but to content types on the tree's
		/// selected node; other tags give null.
		/// </summary>
		public XmlDocument ExportContentType()
		{
			XmlDocument doc = null;

			if(tvItems.SelectedNode != null && tvItems.SelectedNode.Tag != null)
			{
				switch(tvItems.SelectedNode.Tag.ToString())
				{
					case "CTs Group":
						doc = ExportContentType(tvItems.SelectedNode.Text, tvItems.SelectedNode);
						return doc;
				}

				if(tvItems.SelectedNode.Tag is SPContentType)
					doc = ExportContentType((SPContentType)tvItems.SelectedNode.Tag, null);
			}

			return doc;
		}

		/// <summary>
		/// Every child must carry an SPContentType tag, and all of them are appended to one shared
		/// document.
		/// </summary>
		protected XmlDocument ExportContentType(string groupName, TreeNode groupNode)
		{
			XmlDocument doc = CreateXMLDoc();

			foreach(TreeNode node in groupNode.Nodes)
			{
				ExportContentType((SPContentType)node.Tag, doc);
			}

			return doc;
		}

		/// <summary>
		/// Follows the same append-or-return contract as ExportColumn(field, doc).
		/// </summary>
		protected XmlDocument ExportContentType(SPContentType ct, XmlDocument doc)
		{
			bool hasDoc = true;
			if(doc == null)
			{
				doc = CreateXMLDoc();
				hasDoc = false;
			}

			XmlElement root = doc.DocumentElement;
			XmlElement xmlContentType = null;
			XmlElement xmlNode = null;
			XmlElement xmlFieldRef = null;

			xmlContentType = doc.CreateElement("ContentType");
			if(ExportContentTypesUseSchemaXML)
			{
				// The schema text becomes the inner content of the new ContentType element.
				xmlContentType.InnerXml = ct.SchemaXml;
				root.AppendChild(xmlContentType);
			}
			else
			{
				xmlContentType.SetAttribute("ID", ct.Id.ToString());
				xmlContentType.SetAttribute("Name", ct.Name);
				xmlContentType.SetAttribute("Description", ct.Description);
				xmlContentType.SetAttribute("Group", ct.Group);

				// Simple mode writes only ID, Name, Description and Group, and leaves Required,
				// Group and Hidden off each FieldRef.
				if(!_exportContentTypesUseSimpleXML)
				{
					xmlContentType.SetAttribute("BaseType", ct.Parent.Id.ToString());
					xmlContentType.SetAttribute("Version", ct.Version.ToString());
					xmlContentType.SetAttribute("Sealed", ct.Sealed.ToString());
					xmlContentType.SetAttribute("Hidden", ct.Hidden.ToString());
					xmlContentType.SetAttribute("ReadOnly", ct.ReadOnly.ToString());
					xmlContentType.SetAttribute("BaseTypeName", ct.Parent.Name);
				}

				root.AppendChild(xmlContentType);


				xmlNode = doc.CreateElement("FieldRefs");
				xmlContentType.AppendChild(xmlNode);

				foreach(SPField fd in ct.Fields)
				{
					// Lists only the fields this content type adds itself, skipping any in the
					// "_Hidden" group or on the parent; e.g. a child of a type with Title that
					// adds Region gets a single FieldRef, for Region.
					if(fd.Group != "_Hidden" && !ct.Parent.Fields.ContainsField(fd.InternalName))
					{
						xmlFieldRef = doc.CreateElement("FieldRef");
						xmlFieldRef.SetAttribute("ID", XMLHelper.AddBrackets(fd.Id.ToString()));
						xmlFieldRef.SetAttribute("Name", fd.StaticName);
						xmlFieldRef.SetAttribute("DisplayName", fd.Title);
						if(!_exportContentTypesUseSimpleXML)
						{
							xmlFieldRef.SetAttribute("Required", fd.Required.ToString());
							xmlFieldRef.SetAttribute("Group", fd.Group);
							xmlFieldRef.SetAttribute("Hidden", fd.Hidden.ToString());
						}
						xmlNode.AppendChild(xmlFieldRef);
					}
				}

			}

			return hasDoc ? null : doc;
		}

	}
}
