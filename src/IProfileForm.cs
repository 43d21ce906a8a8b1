/*
 * Describes one profile dialog that serves customer, supplier and stock records, selected by the
 * Is flags and keyed by the number, code or barcode strings. Show, ShowDialog and BringToFront
 * match the signatures on Form, so a Form subclass meets them without extra code.
 */
using System.Windows.Forms;

namespace MiraLin
{
	public interface IProfileForm
	{
		// Public Properties
		bool IsCustomer { get; set; }
		bool IsSupplier { get; set; }
		bool IsInventory { get; set; }
		bool IsSupplierPayment { get; set; }
		bool ViewOnly { get; set; }
		bool InventoryByBarcode { get; set; }
		bool ProfileAddNewAllowed { get; set; }
		bool ProfileAddNewDuplicateAllowed { get; set; }
		bool IsInternational { get; set; }
		bool IsPaid { get; set; }


		string CustNumber { get; set; }
		string SupplierNumber { get; set; }
		string Itemcode { get; set; }
		string Barcode { get; set; }
		string Division { get; set; }
		string IBrand { get; set; }
		string IGroup { get; set; }
		string IType { get; set; }

		void Show();
		DialogResult ShowDialog();
		void BringToFront();
	}
}
