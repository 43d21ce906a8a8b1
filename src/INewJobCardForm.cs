/*
 * The calling application's new job card screen; the library only creates it (AppNavigation).
 */
namespace MiraLin
{
    public interface INewJobCardForm
    {
    }
}
