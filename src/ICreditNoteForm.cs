/*
 * The calling application's credit note screen; the library only creates it (AppNavigation).
 */
namespace MiraLin
{
    public interface ICreditNoteForm
    {
    }
}
