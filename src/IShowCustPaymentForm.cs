/*
 * Shows a customer payment dialog modally for the receipt number set in Receiptnumber.
 */
using System.Windows.Forms;

namespace MiraLin
{
	public interface IShowCustPaymentForm
	{
		string Receiptnumber
		{
			get;
			set;
		}

		DialogResult ShowDialog();
	}
}
