/*
 * Reads settings from the first InventoryParameters row of the local data context, turns the
 * stored branch or head-office connection string into one ready to use, and queries the branch
 * dashboard database for a single item. Each reader opens and disposes its own context, so every
 * call reads the database again. GetConnection optionally resolves a DNS name through NETDNS and
 * then pings the server's host and port. The item queries pass its result to a new
 * DashBoardDataContext and filter by the branch number from GetBranchID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelvinixDataLib;
using System.Data.SqlClient;
using MelvinixDataLib.DashBoardModel;
using System.Net;

namespace MiraLin
{
    public static class clsDashBoard
    {
        /// <summary>
        /// Returns UserFieldB1 of the first parameters row; an empty table gives false through
        /// FirstOrDefault.
        /// </summary>
        public static bool IsBranchInventoryEnabled()
        {
            bool branchInventoryEnabled = false;
            using (var db = new MelvinixDataContext())
            {
                branchInventoryEnabled = (from x in db.InventoryParameters select x.UserFieldB1).FirstOrDefault();
            }
            return branchInventoryEnabled;
        }

        /// <summary>
        /// Returns AllowMasterBranch of the first parameters row, or false when the table is empty.
        /// </summary>
        public static bool IsMasterInventoryEnabled()
        {
            bool AllowMasterInventory = false;
            using (var db = new MelvinixDataContext())
            {
                AllowMasterInventory = (from x in db.InventoryParameters select x.AllowMasterBranch).FirstOrDefault();
            }
            return AllowMasterInventory;
        }

        /// <summary>
        /// Casts UserFieldF5 of the first parameters row to int; the branch item queries below use
        /// this value as their BranchID filter.
        /// </summary>
        public static int GetBranchID()
        {
            int branchID = 0;
            using (var db = new MelvinixDataContext())
            {
                branchID = (int)((from x in db.InventoryParameters select x.UserFieldF5).FirstOrDefault());
            }
            return branchID;
        }

        /// <summary>
        /// With an empty parameters table FirstOrDefault returns null, which replaces the
        /// empty-string default set first; the other string readers here behave the same way.
        /// </summary>
        public static string GetBSConnectionString()
        {
            string strConnection = "";
            using (var db = new MelvinixDataContext())
            {
                strConnection = (from x in db.InventoryParameters select x.UserFieldC1).FirstOrDefault();
            }
            return strConnection;
        }

        public static string GetMasterConnectionString()
        {
            string strConnection = "";
            using (var db = new MelvinixDataContext())
            {
                strConnection = (from x in db.InventoryParameters select x.MasterConnectionString).FirstOrDefault();
            }
            return strConnection;
        }

        public static string GetBSDNSURL()
        {
            string DNSURL = "";
            using (var db = new MelvinixDataContext())
            {
                DNSURL = (from x in db.InventoryParameters select x.UserFieldC2).FirstOrDefault();
            }
            return DNSURL;
        }

        public static string GetMasterDNSURL()
        {
            string DNSURL = "";
            using (var db = new MelvinixDataContext())
            {
                DNSURL = (from x in db.InventoryParameters select x.MasterDNSUrl).FirstOrDefault();
            }
            return DNSURL;
        }

        /// <summary>
        /// Returns the branch connection string and reports through the out flag whether its server
        /// answered a ping on the parsed port. The string is returned whether the ping succeeds or
        /// not, so the flag is the only sign of reachability.
        /// </summary>
        public static string GetConnection(out bool ServerPortIsAvailable1)
        {
            string BSConnectionString = "";

            string MyConnectionString = GetBSConnectionString();

            string BSDNSURL = GetBSDNSURL();

            BSConnectionString = MyConnectionString;
            // Only an empty string skips name resolution; when resolution fails, the stored
            // connection string is used unchanged.
            if (BSDNSURL != "")
            {
                IPAddress connectionIP = null;
                bool checkFix = NETDNS.GetResolvedConnecionIPAddress(BSDNSURL, ref connectionIP);
                if (checkFix) {
                    BSConnectionString = NETDNS.BuildConnectionString(MyConnectionString, connectionIP);
                }
            }

            // The first ';' segment loses its first 12 characters and must then read host,port:
            // "Data Source=dbhost,1433;..." gives host "dbhost" and port 1433. A segment without a
            // comma throws IndexOutOfRangeException, one shorter than 12 characters throws
            // ArgumentOutOfRangeException, and a non-numeric port throws FormatException.
            string sIPTemp1 = BSConnectionString.Split(';')[0].Substring(12);
            string[] sIPTemp2 = sIPTemp1.Split(',');
            sIPTemp1 = sIPTemp2[0];
            int sIP1Port = Convert.ToInt32(sIPTemp2[1]);
            ServerPortIsAvailable1 = NETDNS.PingHost(sIPTemp1, sIP1Port);
            return BSConnectionString;
        }

        /// <summary>
        /// Follows the same steps as GetConnection, fed by the head-office connection string and
        /// DNS name, so the same host,port parsing rules and exceptions apply.
        /// </summary>
        public static string GetMasterConnection(out bool ServerPortIsAvailable1)
        {
            string BSConnectionString = "";

            string MyConnectionString = GetMasterConnectionString();

            string BSDNSURL = GetMasterDNSURL();

            BSConnectionString = MyConnectionString;
            if (BSDNSURL != "")
            {
                IPAddress connectionIP = null;
                bool checkFix = NETDNS.GetResolvedConnecionIPAddress(BSDNSURL, ref connectionIP);
                if (checkFix)
                {
                    BSConnectionString = NETDNS.BuildConnectionString(MyConnectionString, connectionIP);
                }
            }

            string sIPTemp1 = BSConnectionString.Split(';')[0].Substring(12);
            string[] sIPTemp2 = sIPTemp1.Split(',');
            sIPTemp1 = sIPTemp2[0];
            int sIP1Port = Convert.ToInt32(sIPTemp2[1]);
            ServerPortIsAvailable1 = NETDNS.PingHost(sIPTemp1, sIP1Port);
            return BSConnectionString;
        }

        /// <summary>
        /// Returns the first stock row for this branch and item, or null when none matches; the
        /// instance created first is always replaced by the query result.
        /// </summary>
        public static BranchInventoryWG GetBranchInvItem(string ItemCode)
        {
            BranchInventoryWG DBInvItem = new BranchInventoryWG();
            int BranchID = GetBranchID();
            bool ServerPortIsAvailable = false;
            using (var db = new DashBoardDataContext(GetConnection(out ServerPortIsAvailable)))
            {
                // Item codes match without regard to letter case or leading and trailing spaces on
                // either side.
                DBInvItem = db.BranchInventoryWGs.Where(DBInv => DBInv.BranchID == BranchID && DBInv.ItemCode.ToUpper().Trim() == ItemCode.ToUpper().Trim()).FirstOrDefault();
            }
            return DBInvItem;            
        }

        /// <summary>
        /// Searches InventoryWGs on the branch database with no branch filter; the match ignores
        /// case but, unlike the branch queries, does not trim spaces.
        /// </summary>
        public static bool IsItemInMasterCat(string ItemCode)
        {
            bool ItemInDB = false;
            int BranchID = GetBranchID();
            bool ServerPortIsAvailable = false;
            using (var db = new DashBoardDataContext(GetConnection(out ServerPortIsAvailable)))
            {
                InventoryWG Inv = db.InventoryWGs.Where(WH => WH.ItemCode.ToUpper() == ItemCode.ToUpper()).FirstOrDefault();
                ItemInDB = Inv != null;
            }
            return ItemInDB;
        }

        /// <summary>
        /// Returns every sale of the item at this branch, oldest invoice first, with the same code
        /// matching as GetBranchInvItem; the list is empty when there are none.
        /// </summary>
        public static List<BranchSaleWG> GetBranchSalesItem(string ItemCode)
        {
            List<BranchSaleWG> DBInvItem = new List<BranchSaleWG>();
            int BranchID = GetBranchID();
            bool ServerPortIsAvailable = false;
            using (var db = new DashBoardDataContext(GetConnection(out ServerPortIsAvailable)))
            {
                DBInvItem = db.BranchSaleWGs.Where(DBInv => DBInv.BranchID == BranchID && DBInv.ItemCode.ToUpper().Trim() == ItemCode.ToUpper().Trim()).OrderBy(x => x.InvoiceDate).ToList();
            }
            return DBInvItem;
        }

        /// <summary>
        /// Credit notes for the item at this branch, ordered by CreditNoteDate ascending.
        /// </summary>
        public static List<BranchCreditWG> GetBranchCreditItem(string ItemCode)
        {
            List<BranchCreditWG> DBInvItem = new List<BranchCreditWG>();
            int BranchID = GetBranchID();
            bool ServerPortIsAvailable = false;
            using (var db = new DashBoardDataContext(GetConnection(out ServerPortIsAvailable)))
            {
                DBInvItem = db.BranchCreditWGs.Where(DBInv => DBInv.BranchID == BranchID && DBInv.ItemCode.ToUpper().Trim() == ItemCode.ToUpper().Trim()).OrderBy(x => x.CreditNoteDate).ToList();
            }
            return DBInvItem;
        }

        /// <summary>
        /// Goods-received rows for the item at this branch, ordered by GRVDate ascending.
        /// </summary>
        public static List<BranchGRVWG> GetBranchGRVItem(string ItemCode)
        {
            List<BranchGRVWG> DBInvItem = new List<BranchGRVWG>();
            int BranchID = GetBranchID();
            bool ServerPortIsAvailable = false;
            using (var db = new DashBoardDataContext(GetConnection(out ServerPortIsAvailable)))
            {
                DBInvItem = db.BranchGRVWGs.Where(DBInv => DBInv.BranchID == BranchID && DBInv.ItemCode.ToUpper().Trim() == ItemCode.ToUpper().Trim()).OrderBy(x => x.GRVDate).ToList();
            }
            return DBInvItem;
        }

        /// <summary>
        /// Checks the local database, not the branch one, for a part number equal to the item code
        /// ignoring case.
        /// </summary>
        public static bool IsItemInMaster(string ItemCode)
        {
            bool ItemInDB = false;
            using (var db = new MelvinixDataContext())
            {
                Inventory Inv = db.Inventories.Where(WH => WH.PartNumber.ToUpper() == ItemCode.ToUpper()).FirstOrDefault();
                ItemInDB = Inv != null;
            }
            return ItemInDB;
        }

        /// <summary>
        /// Plain row shape carrying item details and prices, with no behaviour.
        /// </summary>
        public class InvItems
        {
            public string ItemCode { get; set; }
            public string Barcode { get; set; }
            public string InvGroup { get; set; }
            public string InvType { get; set; }
            public string InvBrand { get; set; }
            public double Selling { get; set; }
            public double Cost { get; set; }
        }
    }
}
