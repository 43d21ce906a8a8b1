/*
 * Sets up a sales invoice list dialog with a division, retail or wholesale flags, header text and
 * a DateFrom to DateTo range before it is shown modally.
 */
using System;
using System.Windows.Forms;

namespace MiraLin
{
	public interface ISalesInvoiceListForm
	{
		string Division
		{
			get;
			set;
		}

		bool IsSalesByDiv
		{
			get;
			set;
		}

		bool IsWholesale
		{
			get;
			set;

		}

		bool IsRetailAndWholesale
		{
			get;
			set;

		}

		string HeaderText
		{
			get;
			set;
		}

		DateTime DateFrom
		{
			get;
			set;
		}

		DateTime DateTo
		{
			get;
			set;
		}

		DialogResult ShowDialog();
	}
}
