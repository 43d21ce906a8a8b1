/*
 * The calling application's GRV screen; the library only creates it (AppNavigation).
 */
namespace MiraLin
{
    public interface IGRVForm
    {
    }
}
