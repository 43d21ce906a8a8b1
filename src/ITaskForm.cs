/*
 * Opens a task dialog tied to a transaction type and number, a customer or supplier number and a
 * name, either modeless or modal. TopMost, StartPosition, FormBorderStyle, BringToFront and Show
 * match Form members, so a Form subclass implements them implicitly.
 */
using System.Windows.Forms;

namespace MiraLin
{
	public interface ITaskForm
	{
		int iAction
		{
			get;
			set;
		}



		int iIdKey
		{
			get;
			set;
		}

		string iTransactionType
		{
			get;
			set;
		}

		string iTransactionNumber
		{
			get;
			set;
		}

		string iCustSupNumber
		{
			get;
			set;

		}

		string iName
		{
			get;
			set;
		}

		string AdditionalRecipient
		{
			get;
			set;
		}

		bool IsfromMainTask
		{
			get;
			set;
		}

		bool TopMost
		{
			get;
			set;
		}

		FormStartPosition StartPosition
		{
			get;
			set;
		}

		FormBorderStyle FormBorderStyle
		{
			get;
			set;
		}

		void BringToFront();

		void Show();

		DialogResult ShowDialog();




	}
}
