using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Xml;
using Microsoft.SharePoint;
using System.Net;
using System.Data;
using System.IO;

namespace MOSSTools
{
    public partial class ListsWebService : System.Windows.Forms.Form
    {
        private System.Windows.Forms.ComboBox cmbTargetList;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnGetListItems;
        private System.Windows.Forms.DataGridView ResultDataGridView;
        private System.Windows.Forms.ComboBox ListsComboBox;
        private System.Windows.Forms.Label ListLabel;
        private System.Windows.Forms.Button ListsButton;
        private System.Windows.Forms.Label SiteLabel;
        private System.Windows.Forms.TextBox SiteTextBox;

        private SPWeb spWeb = null;
        
        public ListsWebService()
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
        }

        //---------------------------------------
        // UI Events
        //---------------------------------------
        
        //
        // Call the GetListItems Web service
        //
        private void btnGetListItems_Click(object sender, System.EventArgs e)
        {
            //
            // Create an instance of the Web service
            //
            MOSSControls.WSLists.Lists listService = new MOSSControls.WSLists.Lists();
            
            //
            // Use default credentials
            //
            listService.Credentials = CredentialCache.DefaultCredentials;

            //
            // Create a query element. With an empty
            //   CAML Query element, the query will return all items.
            //
            XmlDocument doc = new XmlDocument();
            // These nodes are created with no children and no namespace, so the query has no Where
            // clause and every item is returned.
            XmlNode query = doc.CreateNode(XmlNodeType.Element, "Query", "");
            XmlNode viewFields = doc.CreateNode(XmlNodeType.Element, "ViewFields", "");
            XmlNode queryOptions = doc.CreateNode(XmlNodeType.Element, "QueryOptions", "");
            // DateInUtc makes the service return dates in UTC; leaving out the mandatory columns
            // keeps the result to the requested fields.
            queryOptions.InnerXml =
                "<IncludeMandatoryColumns>FALSE</IncludeMandatoryColumns><DateInUtc>TRUE</DateInUtc>";
            viewFields.InnerXml = "<FieldRef Name='ID' /><FieldRef Name='Title'/>";

            //
            // Get us some listitems
            //
            if (spWeb == null)
            {
                MessageBox.Show("Please, select a site and a list before proceeding.");
                return;
            }

            try
            {
                // The list is passed by its displayed title, and the web ID from the last Get
                // Lists run is sent as the web.
                XmlNode ndListItems = listService.GetListItems(ListsComboBox.Text,
                                                               null,
                                                               query,
                                                               viewFields,
                                                               null,
                                                               queryOptions,
                                                               spWeb.ID.ToString());

                DataSet dsItems = new DataSet();
                // Loading the rowset into a DataSet gives a parent table for the data element and
                // a second table for its rows, which is why Tables[1] holds the items; a list
                // without items gives no second table.
                dsItems.ReadXml(new StringReader(ndListItems.OuterXml));

                ResultDataGridView.DataSource = dsItems.Tables.Count > 1 ? dsItems.Tables[1] : null;


                MessageBox.Show(ndListItems.OuterXml);
            }
            catch (System.Web.Services.Protocols.SoapException SoapEx)
            {
                // Detail holds the SharePoint error text; the Message of a SoapException is
                // usually generic.
                MessageBox.Show("Message:\n" + SoapEx.Message + "\nDetail:\n" + SoapEx.Detail.InnerText + "\nStackTrace:\n" + SoapEx.StackTrace);
            }
        }

        private void ListsButton_Click(object sender, System.EventArgs e)
        {
            try
            {
                ResultDataGridView.DataSource = null;

                ListsComboBox.Items.Clear();
                cmbTargetList.Items.Clear();                
                
                if (SiteTextBox.Text.Trim().Length == 0)
                {
                    throw new Exception("Please, fill out an url to a SharePoint site.");
                }

                SPSite siteCollection = new SPSite(SiteTextBox.Text);
                if (spWeb != null) spWeb.Site.Dispose();
                spWeb = siteCollection.OpenWeb(); 
                SPListCollection lists = spWeb.Lists;

                if (lists.Count == 0)
                {
                    throw new Exception("No lists found.");
                }
                
                ListsComboBox.DisplayMember = "Title";
                ListsComboBox.ValueMember = "ID";

                // Unlike Form1, every list type is offered here, not only document libraries.
                foreach (SPList spList in lists)
                {
                    ListsComboBox.Items.Add(spList);
                    cmbTargetList.Items.Add(spList);
                }
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            
        }
    }
}
