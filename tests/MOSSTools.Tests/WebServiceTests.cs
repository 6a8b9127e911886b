/*
 * Starts the SharePoint web-service server in process and checks that SearchHelperWS, going over
 * HTTP, returns the same managed properties, scopes and rows as SearchHelper calling the object
 * model. It also checks that ListsWebService fills its grid from the Lists service and shows the
 * service's faults. xUnit shares one StandInServer among the class's tests and disposes it after
 * the last one, which stops the server. Each test also reloads the farm from farm.xml. Messages
 * closes message boxes by finding any open form that has a private msgbox_text field.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.SharePoint;
using Xunit;

namespace MOSSTools.Tests
{
    /// <summary>The web-service stand-in, started in-process on a free port for the class.</summary>
    public class StandInServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the server take a free port. Start returns the base URL that every test
        /// uses.
        /// </summary>
        public readonly string Url = SharePointServer.Server.Start(0);

        public void Dispose()
        {
            // xUnit calls this once, after the last test of the class.
            SharePointServer.Server.Stop();
        }
    }

    [Collection("Farm")]
    public class WebServiceTests : IClassFixture<StandInServer>
    {
        private readonly string url;

        public WebServiceTests(StandInServer server)
        {
            url = server.Url;
            SharePointStandIn.Farm.Load(Path.Combine(Path.GetDirectoryName(new Uri(typeof(SPSite).Assembly.CodeBase).LocalPath), "farm.xml"));
        }

        [Fact]
        public void MetadataThroughTheServiceMatchesTheFarm()
        {
            // One trailing slash is trimmed before the service path is added.
            string[] properties = SearchHelperWS.GetManagedProperties(url + "/", CredentialCache.DefaultCredentials);
            // The result must match the object model called with no trailing slash, so exactly one
            // slash was trimmed.
            Assert.Equal(SearchHelper.GetManagedProperties(url), properties);
            Assert.Contains("Title", properties);
            Assert.Equal(SearchHelper.GetScopes(url), SearchHelperWS.GetScopes(url, CredentialCache.DefaultCredentials));
        }

        [Fact]
        public void SearchThroughTheServiceReturnsTheRowsOfTheObjectModel()
        {
            SearchHelper helper = new SearchHelper();
            helper.WebUrl = url;
            helper.Scopes = "All Sites";
            helper.SelectProperties = "Title, Path";
            helper.SearchTerms = SearchHelper.AddWildCards("doc", "(Title, FileName");
            helper.OrderBy = "Path";
            helper.RowLimit = 2;
            // AssertSameRows also requires exactly RowLimit rows, so RowLimit 2 keeps the
            // comparison from passing on an empty result.
            AssertSameRows(helper, null);

            // An explicit statement; characters like < travel escaped.
            AssertSameRows(helper, "Select Title From Scope() Where Title <> 'Plan' Order By Title");
        }

        private static void AssertSameRows(SearchHelper helper, string sql)
        {
            DataTable expected = SearchHelper.GetDataTableFromResultTable(SearchHelper.Search(helper, sql)[Microsoft.Office.Server.Search.Query.ResultType.RelevantResults]);
            DataTable table = SearchHelperWS.Search(helper, sql, CredentialCache.DefaultCredentials);
            // This guards against two empty results comparing equal.
            Assert.Equal(helper.RowLimit, expected.Rows.Count);
            // Rows are compared in order as pipe-joined strings, so the values and their sequence
            // must both match.
            Assert.Equal(expected.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)), table.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));
        }

        [Fact]
        public void GetListItemsFillsTheGridAndShowsFaults()
        {
            // The Settings class is reached by reflection. The Lists proxy URL is redirected to
            // this server, and the change holds for the whole test process.
            ApplicationSettingsBase settings = (ApplicationSettingsBase)typeof(MOSSControls.WSLists.Lists).Assembly
                .GetType("MOSSControls.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["MOSSControls_WSLists_Lists"] = url + "/_vti_bin/Lists.asmx";
            using (ListsWebService form = new ListsWebService())
            {
                form.Show();
                // Before any lists are loaded there is no selection, so the form asks for one.
                Assert.Equal(new[] { "Please, select a site and a list before proceeding." }, Messages(() => Find<Button>(form, "btnGetListItems").PerformClick()));
                Find<Button>(form, "ListsButton").PerformClick();
                ComboBox lists = Find<ComboBox>(form, "ListsComboBox");
                // The list is chosen by setting Text, so a name that is not an item, as below,
                // still reaches the service.
                lists.Text = "Versioned Lib2";
                List<string> shown = Messages(() => Find<Button>(form, "btnGetListItems").PerformClick());
                DataTable rows = (DataTable)Find<DataGridView>(form, "ResultDataGridView").DataSource;
                Assert.Equal(2, rows.Rows.Count);
                Assert.Equal("1", rows.Rows[0]["ows_ID"]);
                Assert.Equal("Plan", rows.Rows[0]["ows_Title"]);
                // The only message box shows the raw listitems XML returned by the service.
                Assert.StartsWith("<listitems", Assert.Single(shown));

                lists.Text = "Shared Documents";
                Assert.Contains("ItemCount=\"0\"", Assert.Single(Messages(() => Find<Button>(form, "btnGetListItems").PerformClick())));
                // An empty list gives a box showing ItemCount="0" and leaves the grid without a
                // DataSource.
                Assert.Null(Find<DataGridView>(form, "ResultDataGridView").DataSource);

                lists.Text = "No such list";
                string fault = Assert.Single(Messages(() => Find<Button>(form, "btnGetListItems").PerformClick()));
                // A SOAP fault is shown as a box with its message and detail, each after a label
                // on its own line.
                Assert.StartsWith("Message:\nException of type 'Microsoft.SharePoint.SoapServer.SoapServerException' was thrown.\nDetail:\nList does not exist.", fault);
            }
        }

        private static T Find<T>(Control form, string name) where T : Control
        {
            // Searches nested controls too. An unknown name throws IndexOutOfRangeException, not
            // an assertion.
            return (T)form.Controls.Find(name, true)[0];
        }

        // Runs the click and closes every message box it opens, returning their texts.
        private static List<string> Messages(Action click)
        {
            List<string> texts = new List<string>();
            // A WinForms timer, so it ticks inside the message box's own modal loop.
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form open in Application.OpenForms)
                {
                    FieldInfo text = open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null)
                    {
                        texts.Add((string)text.GetValue(open));
                        // Closing a form changes OpenForms, so the loop stops after one box, and
                        // any other box is closed on a later tick.
                        open.Close();
                        break;
                    }
                }
            };
            timer.Start();
            click();
            timer.Dispose();
            return texts;
        }
    }
}
