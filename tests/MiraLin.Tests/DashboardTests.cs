/*
 * These tests cover `clsDashBoard`, which reads its settings from the one `InventoryParameter` row
 * of the main database. It reads branch figures from a second database whose connection string is
 * stored in that row. `Settings` writes that row, and `Clear` empties both databases before and
 * after each test. Connection strings are checked for how a stored DNS name replaces the host and
 * whether the server answers.
 */
using System;
using System.Configuration;
using System.Linq;
using MelvinixDataLib;
using MelvinixDataLib.DashBoardModel;
using Xunit;

namespace MiraLin.Tests
{
    public class DashboardTests : IDisposable
    {
        static readonly string[] Tables = { "InventoryParameter", "Inventory" };
        /// <summary>
        /// The port is taken from the main connection string, whose first segment must be "Data
        /// Source=host,port"; the branch string reuses it on localhost.
        /// </summary>
        static readonly string Port = ConfigurationManager.ConnectionStrings["MelvinixData"].ConnectionString.Split(';')[0].Split(',')[1];
        // The branch database on this machine, by host name, as a branch's settings would hold it.
        static readonly string Branch = "Data Source=localhost," + Port + ";Initial Catalog=MelvinixBranch;User ID=sa;Password=standin";

        public DashboardTests() { Clear(); }
        public void Dispose() { Clear(); }

        /// <summary>
        /// Both databases are emptied so figures from one test, or a branch row left from another
        /// run, never reach the next.
        /// </summary>
        static void Clear()
        {
            Db.Clear(Tables);
            // The branch database is opened by its IP address here, not by the host name kept in
            // `Branch`.
            using (var db = new DashBoardDataContext(Branch.Replace("localhost", "127.0.0.1")))
                foreach (var t in new[] { "BranchInventoryWG", "BranchSaleWG", "BranchCreditWG", "BranchGRVWG", "InventoryWG" })
                    db.ExecuteCommand("DELETE FROM [" + t + "]");
        }

        /// <summary>
        /// From the assertions below: `UserFieldB1` enables branch inventory, `UserFieldF5` is the
        /// branch ID and `UserFieldC1`/`UserFieldC2` are the branch string and its DNS name.
        /// `IsMasterInventoryEnabled` stays false with this row.
        /// </summary>
        static void Settings(string bs, string bsDns, string master, string masterDns)
        {
            using (var db = new MelvinixDataContext())
            {
                db.InventoryParameters.InsertOnSubmit(new InventoryParameter { UserFieldB1 = true, UserFieldF5 = 7, UserFieldC1 = bs, UserFieldC2 = bsDns, MasterConnectionString = master, MasterDNSUrl = masterDns, ICVFinalDate = new DateTime(2030, 1, 1) });
                db.SubmitChanges();
            }
        }

        [Fact]
        public void SettingsAndConnections()
        {
            // Port 1 gives a master string that parses but reaches no server.
            string closed = "Data Source=127.0.0.1,1;Initial Catalog=MelvinixBranch";
            Settings(Branch, "localhost", closed, "");
            Assert.True(clsDashBoard.IsBranchInventoryEnabled());
            Assert.False(clsDashBoard.IsMasterInventoryEnabled());
            // Each getter returns its stored field unchanged.
            Assert.Equal(7, clsDashBoard.GetBranchID());
            Assert.Equal(Branch, clsDashBoard.GetBSConnectionString());
            Assert.Equal(closed, clsDashBoard.GetMasterConnectionString());
            Assert.Equal("localhost", clsDashBoard.GetBSDNSURL());
            Assert.Equal("", clsDashBoard.GetMasterDNSURL());

            // The DNS name resolves to 127.0.0.1, which replaces the host; the stand-in's port answers.
            Assert.Equal(Branch.Replace("localhost", "127.0.0.1"), clsDashBoard.GetConnection(out bool up));
            Assert.True(up);
            // An empty DNS name leaves the string as it is; nothing listens on port 1.
            Assert.Equal(closed, clsDashBoard.GetMasterConnection(out up));
            Assert.False(up);
        }

        [Fact]
        public void SettingsErrorPaths()
        {
            // No parameters row: flags false, strings null, and the branch number can't be read.
            Assert.False(clsDashBoard.IsBranchInventoryEnabled());
            Assert.Null(clsDashBoard.GetBSConnectionString());
            Assert.Null(clsDashBoard.GetMasterDNSURL());
            // Without the row the branch number cannot be read at all, and the call throws.
            Assert.Throws<InvalidOperationException>(() => clsDashBoard.GetBranchID());

            // A name that doesn't resolve keeps the stored host; a Data Source without a port can't be parsed.
            Settings(Branch, "no-such-host.invalid", "Data Source=localhost;Initial Catalog=MelvinixBranch", "localhost");
            Assert.Equal(Branch, clsDashBoard.GetConnection(out bool up));
            Assert.True(up);
            // The master DNS name does resolve, but with no ",port" after the host the string
            // can't be split, and an index error escapes.
            Assert.Throws<IndexOutOfRangeException>(() => clsDashBoard.GetMasterConnection(out up));
        }

        [Fact]
        public void BranchItemFigures()
        {
            // No master settings are needed; only the branch database is read.
            Settings(Branch, "localhost", "", "");
            using (var db = new DashBoardDataContext(Branch))
            {
                // The branch-7 row's code has different case and spaces, yet it is the one found
                // below because the stored branch ID is 7; the branch-8 row is ignored.
                db.BranchInventoryWGs.InsertAllOnSubmit(new[] { new BranchInventoryWG { BranchID = 8, ItemCode = "AB1" }, new BranchInventoryWG { BranchID = 7, ItemCode = " ab1 " } });
                // Sales are inserted out of date order, and one sale for branch 8 is added to be
                // left out.
                db.BranchSaleWGs.InsertAllOnSubmit(new[] { 20, 5, 12 }.Select(d => new BranchSaleWG { BranchID = 7, ItemCode = "AB1", InvoiceDate = new DateTime(2026, 3, d) }));
                db.BranchSaleWGs.InsertOnSubmit(new BranchSaleWG { BranchID = 8, ItemCode = "AB1", InvoiceDate = new DateTime(2026, 3, 1) });
                db.BranchCreditWGs.InsertAllOnSubmit(new[] { 9, 2 }.Select(d => new BranchCreditWG { BranchID = 7, ItemCode = "ab1", CreditNoteDate = new DateTime(2026, 4, d) }));
                db.BranchGRVWGs.InsertAllOnSubmit(new[] { 3, 1 }.Select(d => new BranchGRVWG { BranchID = 7, ItemCode = "AB1 ", GRVDate = new DateTime(2026, 2, d) }));
                db.BranchGRVWGs.InsertOnSubmit(new BranchGRVWG { BranchID = 7, ItemCode = "CD2", GRVDate = new DateTime(2026, 2, 2) });
                db.InventoryWGs.InsertAllOnSubmit(new[] { new InventoryWG { ItemCode = "ab1" }, new InventoryWG { ItemCode = " CD2" } });
                db.SubmitChanges();
            }
            using (var db = new MelvinixDataContext())
                db.ExecuteCommand("INSERT INTO Inventory (PartNumber, Description) VALUES ({0}, {0})", "Ab1");

            var inv = clsDashBoard.GetBranchInvItem("AB1");
            Assert.Equal(7, inv.BranchID);
            Assert.Equal(" ab1 ", inv.ItemCode);
            // CD2 has a GRV row but no inventory row, so the lookup returns null.
            Assert.Null(clsDashBoard.GetBranchInvItem("CD2"));
            // Results are in ascending date order, limited to branch 7, and the code matches
            // despite case and spaces.
            Assert.Equal(new[] { 5, 12, 20 }, clsDashBoard.GetBranchSalesItem(" ab1").Select(x => x.InvoiceDate.Value.Day));
            Assert.Equal(new[] { 2, 9 }, clsDashBoard.GetBranchCreditItem("AB1").Select(x => x.CreditNoteDate.Value.Day));
            Assert.Equal(new[] { 1, 3 }, clsDashBoard.GetBranchGRVItem("ab1").Select(x => x.GRVDate.Value.Day));
            Assert.Empty(clsDashBoard.GetBranchSalesItem("ZZ"));

            // The catalogue and the local stock match case but not spaces.
            Assert.True(clsDashBoard.IsItemInMasterCat("AB1"));
            Assert.False(clsDashBoard.IsItemInMasterCat("CD2"));
            // "aB1" finds the local item "Ab1", but a trailing space does not; CD2 is only in the
            // branch catalogue, and there only as " CD2".
            Assert.True(clsDashBoard.IsItemInMaster("aB1"));
            Assert.False(clsDashBoard.IsItemInMaster("AB1 "));
            Assert.False(clsDashBoard.IsItemInMaster("CD2"));
        }
    }
}
