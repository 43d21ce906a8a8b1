/*
 * A job card screen opened modeless on the job in sJobNumber (AppNavigation.ShowJobCard).
 */
namespace MiraLin
{
    public interface IJobCardForm
    {
        string sJobNumber
        {
            get;
            set;
        }

        void Show();
    }
}
