/*
 * The calling application's back order screen; the library only creates it (AppNavigation).
 */
namespace MiraLin
{
    public interface IBackorderForm
    {
    }
}
