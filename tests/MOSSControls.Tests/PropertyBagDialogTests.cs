/*
 * Opens the Property Bag dialog on a web, a document library and a folder, edits its grid cell by
 * cell, and checks what the dialog says and what is stored in the object's property bag. Bag
 * performs the whole round: it right-clicks the node through the explorer's mouse handler, clicks
 * the context item inside Modal, runs the test's grid code in the dialog callback, then presses OK
 * or Cancel inside a second Modal. Messages from opening and saving are gathered in one list. Rows
 * carry an Action value and a cell colour that the tests read back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.SharePoint;
using Xunit;
using static MOSSControls.Tests.ExplorerFixture;

namespace MOSSControls.Tests
{
    /// <summary>
    /// Property Bag, opened from the explorer's context menu on a web, a list and a
    /// folder of the farm; the dialog's grid is edited as the user edits it.
    /// </summary>
    public class PropertyBagDialogTests : IDisposable
    {
        readonly ExplorerFixture fx = new ExplorerFixture();

        public PropertyBagDialogTests()
        {
            // The farm is reloaded for each test instance, so values changed by an earlier test
            // are not seen.
            SharePointStandIn.Farm.Load(Path.Combine(Path.GetDirectoryName(typeof(SPSite).Assembly.Location), "farm.xml"));
        }

        public void Dispose()
        {
            fx.Dispose();
        }

        /// <summary>Right-clicks node, clicks "Property Bag", runs grid on the dialog, then presses button; returns the messages.</summary>
        List<string> Bag(TreeNode node, Action<DataGridView> grid, string button = "btnOK")
        {
            Call(fx.Ex, "tvItems_NodeMouseClick", fx.Tv, new TreeNodeMouseClickEventArgs(node, MouseButtons.Right, 1, 0, 0));
            var said = new List<string>();
            // The outer Modal captures messages raised while the dialog opens. The inner one
            // captures those raised by the final button, such as per-row save errors.
            said.AddRange(Modal(() => fx.Tv.ContextMenuStrip.Items["btnContextMenuProperties"].PerformClick(), null, f =>
            {
                grid(F<DataGridView>(f, "grdResults"));
                // The empty callback accepts whatever form the button may raise.
                said.AddRange(Modal(() => F<Button>(f, button).PerformClick(), null, _ => { }));
            }));
            return said;
        }

        /// <summary>
        /// First throws when no row has the key, so a missing property fails the test here.
        /// </summary>
        static DataGridViewRow Row(DataGridView g, string key) { return g.Rows.Cast<DataGridViewRow>().First(r => key.Equals(r.Cells["Key"].Value)); }
        static string Act(DataGridViewRow r) { return r.Cells["Action"].Value.ToString(); }

        static bool Edit(DataGridView g, DataGridViewRow row, string column, string text)
        {
            g.CurrentCell = row.Cells[column];
            // BeginEdit returns false on a read-only cell. The tests use that false result to
            // prove that Key, ValueType and deleted rows cannot be edited.
            if (!g.BeginEdit(true)) return false;
            g.EditingControl.Text = text;
            g.EndEdit();
            return true;
        }

        /// <summary>The new row as the grid makes it when the user types into it (Mono's grid fails on that path).</summary>
        static DataGridViewRow NewRow(DataGridView g)
        {
            ((IBindingList)g.DataSource).AddNew();
            // The grid keeps its new-row placeholder last, so the item just added is the row
            // before it.
            return g.Rows[g.Rows.Count - 2];
        }

        TreeNode Documents()
        {
            fx.Connect(Url + "/Docs");
            // Connects to the Docs web and picks the library whose text starts with "Documents"
            // from the "Document Libraries" group.
            return fx.Tv.Nodes[0].Nodes.Cast<TreeNode>().First(n => n.Text == "Document Libraries").Nodes.Cast<TreeNode>().First(n => n.Text.StartsWith("Documents"));
        }

        [Fact]
        public void Web_ShowsSortedBagAndCancelWritesNothing()
        {
            fx.Connect();
            SPWeb web = (SPWeb)fx.Tv.Nodes[0].Tag;
            // A property set to null still gets a row, with ValueType String.
            web.AllProperties["portal_note"] = null;
            Assert.Empty(Bag(fx.Tv.Nodes[0], g =>
            {
                Assert.Equal("String", Row(g, "portal_note").Cells["ValueType"].Value);
                // Rows list every bag key, sorted by key; the new-row placeholder is excluded.
                Assert.Equal(web.AllProperties.Keys.Cast<string>().OrderBy(k => k), g.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => (string)r.Cells["Key"].Value));
                // ValueType names the runtime type of the stored value.
                Assert.Equal("Int32", Row(g, "portal_version").Cells["ValueType"].Value);
                Assert.Equal("DateTime", Row(g, "portal_reviewed").Cells["ValueType"].Value);
                Assert.Equal("NoAction", Act(Row(g, "portal_owner")));
                Assert.True(g.Columns["Action"].ReadOnly);
                // The edit is accepted in the grid, yet Cancel leaves the stored value unchanged.
                Assert.True(Edit(g, Row(g, "portal_owner"), "Value", "Nobody"));
            }, "btnCancel"));
            Assert.Equal("Administrator", web.AllProperties["portal_owner"]);
        }

        [Fact]
        public void Web_EditedValueIsWrittenWithItsType()
        {
            fx.Connect();
            SPWeb web = (SPWeb)fx.Tv.Nodes[0].Tag;
            Assert.Empty(Bag(fx.Tv.Nodes[0], g =>
            {
                DataGridViewRow row = Row(g, "portal_version");
                Assert.False(Edit(g, row, "Key", "other"));
                Assert.False(Edit(g, row, "ValueType", "String"));
                // The text "42" is converted to the row's type, so the bag afterwards holds the
                // integer 42.
                Assert.True(Edit(g, row, "Value", "42"));
                Assert.Equal("Edited", Act(row));
                // An edited row is marked Edited and its Key cell turns yellow.
                Assert.Equal(Color.Yellow, row.Cells["Key"].Style.BackColor);
            }));
            Assert.Equal(42, web.AllProperties["portal_version"]);
            Assert.Equal("Administrator", web.AllProperties["portal_owner"]);
        }

        [Fact]
        public void Web_BadRowsAreReportedAndTheOthersWritten()
        {
            fx.Connect();
            SPWeb web = (SPWeb)fx.Tv.Nodes[0].Tag;
            object version = web.AllProperties["portal_version"];
            List<string> said = Bag(fx.Tv.Nodes[0], g =>
            {
                // "many" cannot become the Int32 that portal_version holds.
                Assert.True(Edit(g, Row(g, "portal_version"), "Value", "many"));
                foreach (string[] kv in new[] { new[] { "portal_owner", "Nobody" }, new[] { "owner", "Sales" } })
                {
                    // Two added rows: one reuses the existing key portal_owner and one is new.
                    DataGridViewRow row = NewRow(g);
                    Assert.True(Edit(g, row, "Key", kv[0]));
                    Assert.True(Edit(g, row, "Value", kv[1]));
                }
            });
            // Each failing row yields one message starting with its key, in grid order. The
            // failing rows leave their stored values as they were, while the valid new row is
            // written.
            Assert.Equal(2, said.Count);
            Assert.StartsWith("portal_version: ", said[0]);
            Assert.StartsWith("portal_owner: ", said[1]);
            Assert.Equal(version, web.AllProperties["portal_version"]);
            Assert.Equal("Administrator", web.AllProperties["portal_owner"]);
            Assert.Equal("Sales", web.AllProperties["owner"]);
        }

        [Fact]
        public void List_AddedRowGoesToRootFolder()
        {
            TreeNode lib = Documents();
            SPList list = (SPList)lib.Tag;
            Assert.Empty(Bag(lib, g =>
            {
                // A list's bag shows its root folder's properties, such as vti_listtitle.
                Assert.Equal("Documents", Row(g, "vti_listtitle").Cells["Value"].Value);
                DataGridViewRow row = NewRow(g);
                // A fresh row defaults to String.
                Assert.Equal("String", row.Cells["ValueType"].Value);
                Assert.True(Edit(g, row, "Key", "owner"));
                Assert.True(Edit(g, row, "Value", "Sales"));
                Assert.Equal("Added", Act(row));
                // Added rows are marked Added, with their Value cell coloured light green.
                Assert.Equal(Color.LightGreen, row.Cells["Value"].Style.BackColor);
            }));
            // The new key is written to the root folder, and existing keys are kept.
            Assert.Equal("Sales", list.RootFolder.Properties["owner"]);
            Assert.Equal("Documents", list.RootFolder.Properties["vti_listtitle"]);
        }

        [Fact]
        public void Folder_DeleteAsksThenRemovesOnOk()
        {
            TreeNode root = Documents().Nodes.Cast<TreeNode>().First(n => n.Tag is SPFolder);
            // Double-clicking the root folder loads its subfolders, so Archive can be found;
            // nothing is said.
            Assert.Empty(fx.DoubleClick(root));
            TreeNode archive = root.Nodes.Cast<TreeNode>().First(n => n.Text.StartsWith("Archive"));
            SPFolder folder = (SPFolder)archive.Tag;
            Assert.Equal(2009, folder.Properties["archive_year"]);
            Assert.Empty(Bag(archive, g =>
            {
                Func<DataGridViewRow, DialogResult, bool> delete = (r, answer) =>
                {
                    var e = new DataGridViewRowCancelEventArgs(r);
                    // Raises the grid's delete event directly and answers the confirmation with
                    // the given result. The returned Cancel shows whether the grid itself keeps
                    // the row.
                    Assert.Equal(new[] { "Are you sure?" }, Modal(() => Call(g, "OnUserDeletingRow", e), t => answer));
                    return e.Cancel;
                };
                DataGridViewRow row = Row(g, "archive_year");
                Assert.True(delete(row, DialogResult.No));
                Assert.Equal("NoAction", Act(row));
                // With Yes the row still stays in the grid, now marked Deleted, with a pink Key
                // cell; the removal happens only on OK.
                Assert.True(delete(row, DialogResult.Yes));
                Assert.Equal("Deleted", Act(row));
                Assert.Equal(Color.Pink, row.Cells["Key"].Style.BackColor);
                Assert.False(Edit(g, row, "Value", "2010"));
                // A row added in the dialog is left to the grid to remove.
                DataGridViewRow added = NewRow(g);
                // A row added in the dialog is also asked about, but the event is not cancelled,
                // so the test removes its item from the binding list.
                Assert.False(delete(added, DialogResult.Yes));
                ((IBindingList)g.DataSource).Remove(added.DataBoundItem);
            }));
            // OK removes the key marked Deleted from the folder's properties.
            Assert.False(folder.Properties.ContainsKey("archive_year"));
        }
    }
}
