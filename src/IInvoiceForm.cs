/*
 * The calling application's invoice screen; the library only creates it (AppNavigation).
 */
namespace MiraLin
{
    public interface IInvoiceForm
    {
    }
}
