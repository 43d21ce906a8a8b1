/*
 * Takes a voucher balance payment against AmountDue. Its DialogResult property matches the one on
 * Form, so an implementing form satisfies it directly.
 */
using System.Windows.Forms;

namespace MiraLin
{
	public interface IVoucherBalancePaymentForm
	{
		double AmountDue
		{
			get;
			set;
		}

		string Redeemer
		{
			get;
			set;
		}

		double AmountToPay
		{
			get;
			set;
		}

		DialogResult DialogResult
		{
			get;
			set;
		}

		DialogResult ShowDialog();
	}
}
