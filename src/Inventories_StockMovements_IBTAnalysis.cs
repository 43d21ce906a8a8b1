/*
 * The alias and non-alias forms of the inter-branch transfer fetch that the movement analyses call
 * beside the GRV, CCV, invoice and credit ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MelvinixDataLib;

namespace MiraLin
{
    public partial class Inventories
    {
        /// <summary>
        /// Works like GetItemIBTAnalysis but keeps only lines whose alias item code equals Alias.
        /// </summary>
        public static List<ItemAnalysis> GetItemIBTAnalysis(string Partnumber, string Alias, DateTime FromDate)
        {
            using (var mCtx = new MelvinixDataContext())
            {
                return (from T in mCtx.TransfersIBTLines
                        join B in mCtx.TransfersIBTHeaders on T.IBTNumber equals B.IBTNumber
                        where T.PartNumber == Partnumber && T.AliasItemcode == Alias &&
                              B.IBTDate >= FromDate &&
                              B.TransactionCancelled == false &&
                              B.TransactionClosed == true &&
                              B.Processed == true
                        select new ItemAnalysis
                        {
                            TransType = "IBT",
                            TransDate = (DateTime)B.IBTDate,
                            TransNo = T.IBTNumber,
                            CustSuppNo = B.CustomerNumber,
                            Consignment = (double)T.ConsTransQty > 0 ? true : false,
                            PartNumber = T.PartNumber,
                            Description = T.Description,
                            Division = T.Warehouse.Trim(),
                            Qty1 = (double)T.OHTransQty + (double)T.ConsTransQty,
                            Qty2 = (double)T.OHTransQty,
                            Qty3 = (double)T.ConsTransQty,
                            OHQty = 0,
                            ConsOHQty = 0
                        }).ToList();
            }
        }

        /// <summary>
        /// Every transfer line of the part whatever its alias, as GetItemIBTAnalysis returns them.
        /// </summary>
        public static List<ItemAnalysis> GetItemIBTAnalysisNonAlias(string Partnumber, DateTime FromDate)
        {
            return GetItemIBTAnalysis(Partnumber, FromDate);
        }
    }
}
