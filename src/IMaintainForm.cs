/*
 * The calling application's maintenance screen; the library only creates it (AppNavigation).
 */
namespace MiraLin
{
    public interface IMaintainForm
    {
    }
}
