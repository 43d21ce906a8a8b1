// A calling application in miniature: adds a stock item with a receipt and a sale, then looks it up.
using System;
using MelvinixDataLib;
using MiraLin;

class Program
{
    /// <summary>
    /// These are fixed keys, so the cleanup deletes below find the rows an earlier run inserted.
    /// </summary>
    const string Part = "EX-100", Grv = "GRV-EX1", Inv = "INV-EX1";

    static void Main()
    {
        // The library writes this user name into its audit entries.
        melvinix.PubClass.PUserName = "example";
        // DateTime.Today is midnight. The receipt is dated two days back and the sale one day
        // back.
        DateTime today = DateTime.Today;
        using (var db = new MelvinixDataContext())
        {
            // Rows an earlier run left behind go first, so the program can run again.
            db.ExecuteCommand("DELETE FROM GRVLine WHERE GRVNumber = {0}", Grv);
            db.ExecuteCommand("DELETE FROM GRVHeader WHERE GRVNumber = {0}", Grv);
            db.ExecuteCommand("DELETE FROM InvoiceLine WHERE InvoiceNumber = {0}", Inv);
            db.ExecuteCommand("DELETE FROM InvoiceHeader WHERE InvoiceNumber = {0}", Inv);
            db.ExecuteCommand("DELETE FROM Inventory WHERE PartNumber = {0}", Part);

            // OnHandQty 7 matches the documents below: 10 received minus 3 invoiced.
            db.Inventories.InsertOnSubmit(new Inventory { PartNumber = Part, Description = "Example widget", OnHandQty = 7, StandardCost = 10, UnitPrice = 25, Units = 1, DateFromWeb = today, LastActionDate = today });
            db.GRVHeaders.InsertOnSubmit(new GRVHeader { GRVNumber = Grv, SupplierNumber = "S001", DeliveryDate = today.AddDays(-2), IsConsignment = false });
            db.GRVLines.InsertOnSubmit(new GRVLine { GRVNumber = Grv, PartNumber = Part, Description = "Example widget", Qty = 10, Price = 10, Warehouse = "MAIN" });
            db.InvoiceHeaders.InsertOnSubmit(new InvoiceHeader { InvoiceNumber = Inv, CustomerNumber = "C001", InvoiceDate = today.AddDays(-1), ClosedDate = today.AddDays(-1), TransactionClosed = true, Cancelled = false });
            db.InvoiceLines.InsertOnSubmit(new InvoiceLine { InvoiceNumber = Inv, PartNumber = Part, Description = "Example widget", Quantity = 3, InvQty = 3, ConsQty = 0, UnitPrice = 25, Warehouse = "MAIN" });
            // One SubmitChanges saves all five inserts together. The deletes above ran immediately
            // through ExecuteCommand.
            db.SubmitChanges();
        }

        // The lookups run after the context is disposed, once SubmitChanges has saved the rows.
        foreach (var item in Inventories.QuickItemSearch("EX-1", 10))
            Console.WriteLine($"{item.PartNumber}  {item.Description}  on hand {item.OnHandQty}  price {item.UnitPrice}");
        // The start date is one month back, which covers the receipt dated two days back and the
        // sale dated one day back.
        foreach (var row in Inventories.GetItemAnalysis(Part, today.AddMonths(-1)))
            Console.WriteLine($"{row.TransDate:yyyy-MM-dd}  {row.TransType} {row.TransNo}  qty {row.Qty1}  on hand {row.OHQty}");
    }
}
