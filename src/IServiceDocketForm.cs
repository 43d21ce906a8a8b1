/*
 * Opens a service docket dialog by job or docket number, alongside the fAction and IsNew settings.
 * Its window members match those on Form, so a Form subclass satisfies them directly.
 */
using System.Windows.Forms;

namespace MiraLin
{
	public interface IServiceDocketForm
	{
		string iJobNumber
		{
			get;
			set;
		}

		string iServiceDocketNumber
		{
			get;
			set;
		}

		int fAction
		{
			get;
			set;

		}

		bool IsNew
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

		DialogResult ShowDialog();
	}
}
