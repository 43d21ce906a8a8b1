/*
 * Lets callers open a purchase order dialog by PO, job or supplier number, either modeless through
 * Show or modal through ShowDialog, and then read IsSaved.
 */
using System.Windows.Forms;

namespace MiraLin
{
	public interface IPurchaseOrderForm
	{
		string PONumber
		{
			get;
			set;
		}

		bool IsFromExternal
		{
			get;
			set;
		}

		bool IsFromSupplier
		{
			get;
			set;
		}

		bool IsNewPO
		{
			get;
			set;
		}

		string BONumber
		{
			get;
			set;
		}

		bool IsSaved
		{
			get;
			set;
		}

		string JobNumber
		{
			get;
			set;
		}

		string SupplierNumber
		{
			get;
			set;
		}

		void Show();

		DialogResult ShowDialog();
	}
}
