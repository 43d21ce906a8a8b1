/*
 * The calling application's party task view; the library only creates it (AppNavigation).
 */
namespace MiraLin
{
    public interface IPartyTasksView
    {
    }
}
