/*
 * The calling application's legally armed case screen; the library only creates it (AppNavigation).
 */
namespace MiraLin
{
    public interface ILegallyArmedForm
    {
    }
}
