/*
 * An inter-branch transfer screen opened modally on an existing transfer (AppNavigation.ShowIBT):
 * IsNew false and the transfer's number in IWTNumber.
 */
using System.Windows.Forms;

namespace MiraLin
{
    public interface IIBTForm
    {
        bool IsNew
        {
            get;
            set;
        }

        string IWTNumber
        {
            get;
            set;
        }

        DialogResult ShowDialog();
    }
}
