/*
 * Turns on the explorer's web-service mode through its settings dialog and checks the tree that
 * Connect builds from the server started for this test instance. The server's url comes from Start
 * when the instance is created, and Dispose stops the server before disposing the fixture. Kids,
 * Text, F and Modal are the fixture's static helpers, reached through the alias X.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using X = MOSSControls.Tests.ExplorerFixture;

namespace MOSSControls.Tests
{
    /// <summary>With Settings' UseWebServices on, Refresh builds the tree through the web-service stand-in.</summary>
    [Collection("UI")]
    public class WebServiceModeTests : IDisposable
    {
        private readonly X x = new X();
        private readonly string url = SharePointServer.Server.Start(0);

        public WebServiceModeTests()
        {
            SharePointStandIn.Farm.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "farm.xml"));
        }

        public void Dispose()
        {
            SharePointServer.Server.Stop();
            x.Dispose();
        }

        private static string[] Texts(TreeNode node)
        {
            return X.Kids(node).Select(n => n.Text).ToArray();
        }

        [Fact]
        public void Refresh_ShowsTitleListsLibrariesContentTypesAndColumns()
        {
            // The setting is changed on the object the settings form edits and confirmed with OK
            // before Connect, so the connection already uses web services.
            X.Modal(() => X.F<ToolStripButton>(x.Ex, "btnShowSettings").PerformClick(), form: f =>
            {
                ((SPSiteExplorer.SPSiteExplorerProperties)((DialogShowItemPropertiesForm)f).SelectedObject).UseWebServices = true;
                X.F<Button>(f, "btnOK").PerformClick();
            });
            x.Connect(url + "/");

            TreeNode web = x.Tv.Nodes[0];
            Assert.Equal("Portal", web.Text);
            // In this mode the root node's Tag is the web's url string rather than an SPWeb.
            Assert.Equal(url + "/", web.Tag);
            // Item counts appear in brackets, and a hidden list gets a " - Hidden" suffix and gray
            // text.
            Assert.Equal(new[] { "Customers [3]", "Tasks [1]", "Workflow History [1] - Hidden" }, Texts(web.Nodes[0]));
            Assert.Equal(Color.Gray, web.Nodes[0].Nodes[2].ForeColor);
            Assert.Equal(new[] { "Master Page Gallery [2]", "Pages [1]" }, Texts(web.Nodes[1]));
            // Group names are sorted, with "_Hidden" first.
            Assert.Equal(new[] { "_Hidden", "Document Content Types", "Folder Content Types", "List Content Types", "Project Content Types" }, Texts(web.Nodes[3]));
            Assert.Equal(new[] { "Project Document", "Project Item" }, Texts(X.Text(web.Nodes[3], "Project Content")));
            Assert.Equal(new[] { "_Hidden", "Base Columns", "Project Columns", "Project People" }, Texts(web.Nodes[4]));
            // Columns are grouped the same way, and each group lists its columns by name.
            Assert.Equal(new[] { "Owner", "Reviewers" }, Texts(X.Text(web.Nodes[4], "Project People")));
        }
    }
}
