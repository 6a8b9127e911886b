/*
 * Drives Form1 and ListsWebService through their buttons as a user would, then checks combo
 * contents, message-box texts and the list data left in the farm through the SharePoint object
 * model. Controls are private fields reached by reflection through Get, so the tests depend on
 * those field names. Press starts a 50 ms WinForms timer before the click: a modal message box
 * runs its own message loop, so the timer still ticks while the box is open and can record and
 * close it. Every test starts from a farm reloaded from farm.xml.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Microsoft.SharePoint;
using Xunit;

namespace MOSSTools.Tests
{
    /// <summary>Form1 and ListsWebService on a fresh farm, pressed as the user presses them; message boxes are read and closed by a Timer.</summary>
    [Collection("Farm")]
    public class FormsTests
    {
        /// <summary>
        /// Finds fields of any visibility, but only instance fields.
        /// </summary>
        const BindingFlags Any = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

        public FormsTests()
        {
            // xUnit builds a new instance for each test, so this reload runs before every test. It
            // is why the copy test can retitle a library while later tests still find it as
            // "Shared Documents".
            SharePointStandIn.Farm.Load(Path.Combine(Path.GetDirectoryName(new Uri(typeof(SPSite).Assembly.CodeBase).LocalPath), "farm.xml"));
        }

        /// <summary>
        /// GetField returns null for an unknown name, so a misspelled control name fails here with
        /// a NullReferenceException, not an assertion.
        /// </summary>
        static T Get<T>(Form f, string name) { return (T)f.GetType().GetField(name, Any).GetValue(f); }

        /// <summary>Presses the button and returns the texts of the message boxes it showed.</summary>
        static List<string> Press(Form f, string button)
        {
            var boxes = new List<string>();
            // A System.Windows.Forms timer ticks on the UI thread, and only while a message loop
            // runs, which here is the loop of the modal box opened by the click.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // ToArray takes a snapshot because answering a box closes it and changes
                // OpenForms. Requiring DialogResult None skips a box that was answered but not yet
                // removed, so no box is recorded twice.
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(x => x.Modal && x.Visible && x.DialogResult == DialogResult.None).ToArray())
                {
                    // This assumes each message box is a Form with a private msgbox_text field. A
                    // modal form without that field makes GetField return null and throws.
                    boxes.Add((string)box.GetType().GetField("msgbox_text", Any).GetValue(box));
                    // Setting DialogResult on a modal form ends its loop, and the button handler
                    // resumes after its MessageBox call.
                    box.DialogResult = DialogResult.OK;
                }
            };
            timer.Start();
            // PerformClick runs the handler synchronously, so every box is answered before it
            // returns. The finally disposes the timer so it cannot tick during later tests.
            try { Get<Button>(f, button).PerformClick(); }
            finally { timer.Dispose(); }
            return boxes;
        }

        /// <summary>
        /// The combos hold SPList objects, so the titles come back in combo order. The cast throws
        /// if any item is not an SPList.
        /// </summary>
        static List<string> Titles(ComboBox combo) { return combo.Items.Cast<SPList>().Select(l => l.Title).ToList(); }

        static T Open<T>(string url) where T : Form, new()
        {
            T f = new T();
            f.Show();
            // The URL is set after Show, and the button handlers read it at click time.
            Get<TextBox>(f, "SiteTextBox").Text = url;
            return f;
        }

        [Fact]
        public void GetLists_Form1_FillsBothCombosWithLibrariesOnly_AndChecksTheUrl()
        {
            using (Form1 f = Open<Form1>("http://moss.synovio.com/SiteDirectory/elnoza/"))
            {
                Assert.Empty(Press(f, "ListsButton"));
                // "Contacts", which ListsWebService lists for the same site, is absent because
                // Form1 keeps only document libraries.
                Assert.Equal(new[] { "Versioned Lib2", "Shared Documents" }, Titles(Get<ComboBox>(f, "ListsComboBox")));
                Assert.Equal(new[] { "Versioned Lib2", "Shared Documents" }, Titles(Get<ComboBox>(f, "cmbTargetList")));
                // A URL of only whitespace counts as missing, and the source combo is left empty
                // rather than holding the previous press's lists.
                Get<TextBox>(f, "SiteTextBox").Text = " ";
                Assert.Equal(new[] { "Please, fill out an url to a SharePoint site." }, Press(f, "ListsButton"));
                Assert.Empty(Get<ComboBox>(f, "ListsComboBox").Items);
                Get<TextBox>(f, "SiteTextBox").Text = "http://moss.synovio.com/SiteDirectory/empty";
                Assert.Equal(new[] { "No lists found." }, Press(f, "ListsButton"));
            }
        }

        [Fact]
        public void GetLists_ListsWebService_FillsBothCombosWithEveryList_AndChecksTheUrl()
        {
            using (ListsWebService f = Open<ListsWebService>("http://moss.synovio.com/SiteDirectory/elnoza/"))
            {
                Assert.Empty(Press(f, "ListsButton"));
                Assert.Equal(new[] { "Versioned Lib2", "Shared Documents", "Contacts" }, Titles(Get<ComboBox>(f, "ListsComboBox")));
                // Only the count is checked here; the titles are the same three as in
                // ListsComboBox.
                Assert.Equal(3, Get<ComboBox>(f, "cmbTargetList").Items.Count);
                // The empty string is the case tested for this form, while Form1 is tested with a
                // blank space.
                Get<TextBox>(f, "SiteTextBox").Text = "";
                Assert.Equal(new[] { "Please, fill out an url to a SharePoint site." }, Press(f, "ListsButton"));
                Get<TextBox>(f, "SiteTextBox").Text = "http://moss.synovio.com/SiteDirectory/empty/";
                Assert.Equal(new[] { "No lists found." }, Press(f, "ListsButton"));
            }
        }

        [Fact]
        public void Copy_ReplaysEveryVersionIntoTheChosenLibrary_WithColumnsAndContentTypes()
        {
            // The target's title differs from its folder url.
            SharePointStandIn.Farm.Document.Descendants("List").Single(l => (string)l.Attribute("Title") == "Shared Documents").SetAttributeValue("Title", "Team Files");
            using (Form1 f = Open<Form1>("http://moss.synovio.com/SiteDirectory/elnoza/"))
            {
                Press(f, "ListsButton");
                Get<ComboBox>(f, "ListsComboBox").SelectedIndex = 0;
                // Index 1 is the second library in combo order, "Shared Documents", which now has
                // the title "Team Files".
                Get<ComboBox>(f, "cmbTargetList").SelectedIndex = 1;
                // No message box means the copy finished without reporting an error.
                Assert.Empty(Press(f, "btnCopy"));
            }
            // The result is read back through the local-port site address, not the host name typed
            // into the form, and both must reach the same web.
            SPWeb web = new SPSite("http://localhost:8088/SiteDirectory/elnoza").OpenWeb();
            SPList source = web.Lists["Versioned Lib2"], target = web.Lists["Team Files"];
            Assert.True(target.Fields.ContainsField("ProjectCode") && target.Fields.ContainsField("Status"));
            Assert.NotNull(target.ContentTypes["Project Document"]);
            foreach (SPListItem original in source.Items)
            {
                SPListItem copy = target.Items.Cast<SPListItem>().Single(i => i.Name == original.Name);
                // Each version becomes "login created-time content". The current version is read
                // from the file itself and older ones through GetVersionFromID. Equal arrays mean
                // authors, timestamps and bodies were replayed in the same order.
                Func<SPListItem, string[]> history = item => item.Versions.Cast<SPListItemVersion>().Select(v =>
                    v.CreatedBy.User.LoginName + " " + v.Created.ToString("s") + " " + Encoding.UTF8.GetString(
                        v.IsCurrentVersion ? item.File.OpenBinary() : item.File.Versions.GetVersionFromID(v.VersionId).OpenBinary())).ToArray();
                Assert.Equal(history(original), history(copy));
            }
            // Plan.txt must keep three separate versions in the copy; the versions must not be
            // merged into one.
            Assert.Equal(3, target.Items.Cast<SPListItem>().Single(i => i.Name == "Plan.txt").Versions.Count);
        }

        [Fact]
        public void Copy_RefusesAMissingSelectionAndTheSameListAsTarget()
        {
            using (Form1 f = Open<Form1>("http://moss.synovio.com/SiteDirectory/elnoza/"))
            {
                // No lists are loaded yet, so neither combo has a selection.
                Assert.Equal(new[] { "Please, select a site and a list before proceeding." }, Press(f, "btnCopy"));
                Press(f, "ListsButton");
                Get<ComboBox>(f, "ListsComboBox").SelectedIndex = 0;
                // A source alone is refused; a target is required too.
                Assert.Equal(new[] { "Please, select a site and a list before proceeding." }, Press(f, "btnCopy"));
                Get<ComboBox>(f, "cmbTargetList").SelectedIndex = 0;
                // The same index in both combos is the same list, which is refused. The message
                // text is checked exactly as the form spells it.
                Assert.Equal(new[] { "Target and source lists must be the different." }, Press(f, "btnCopy"));
            }
            // None of the refused presses copied anything into the library.
            Assert.Equal(0, new SPSite("http://localhost:8088/SiteDirectory/elnoza").OpenWeb().Lists["Shared Documents"].ItemCount);
        }

        [Fact]
        public void Button1_RetitlesTheFirstDocumentWithoutANewVersion_AndShowsUser1sId()
        {
            // The URL is empty; button1 works on the Documents list of the /Docs site whatever the
            // text box holds.
            using (Form1 f = Open<Form1>(""))
            {
                Assert.Equal(new[] { "7" }, Press(f, "button1"));
            }
            SPListItem item = new SPSite("http://localhost:8088/Docs").OpenWeb().Lists["Documents"].Items[0];
            Assert.Equal("Doc1_1", item.Title);
            // The title changes to Doc1_1, but the item still has 2 versions, so the update did
            // not add one.
            Assert.Equal(2, item.Versions.Count);
        }
    }
}
