/*
 * A plain data holder with public auto-properties only and no logic or validation, so any field
 * can be set in any order and unset fields keep their type defaults.
 */
using Microsoft.Win32;
using System;

namespace MiraLin.Classes
{
    public class GRVListItem
    {
        public string GRVNumber { get; set; }
        public string ItemCode { get; set; }
        public string Description { get; set; }
        public double Cost { get; set; }
        public double GRVQty { get; set; }
        public double GRVQtyAfter { get; set; }
        public double GRVOH { get; set; }
        public double CurrentOH { get; set; }
        public double OnOrder { get; set; }
        /// <summary>
        /// As a non-nullable DateTime, this stays DateTime.MinValue when never set, so an unset
        /// date cannot be told apart from that value.
        /// </summary>
        public DateTime LastSellingDate { get; set; }
        public double Sold { get; set; }
        public int NoOfDays { get; set; }
        /// <summary>
        /// Both flags are false until a caller sets them.
        /// </summary>
        public bool DoCCV { get; set; }
        public bool DoPO { get; set; }
        public double SuggestedQty { get; set; }

        /// <summary>
        /// This is stored, not computed; nothing here derives it from Sold or NoOfDays.
        /// </summary>
        public double AvgDailySales { get; set; }


        public string Warehouse { get; set; }
        public string InventoryType { get; set; }
        public bool IsAlias { get; set; }
        public string Colour { get; set; }
        public string Size { get; set; }
        public string AliasItemcode { get; set; }

    }
}
