/*
 * The calling application's item scan line; the library only creates it (AppNavigation).
 */
namespace MiraLin
{
    public interface IItemScanLine
    {
    }
}
