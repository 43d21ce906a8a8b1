/*
 * The calling application's CCV screen; the library only creates it (AppNavigation).
 */
namespace MiraLin
{
    public interface ICCVForm
    {
    }
}
