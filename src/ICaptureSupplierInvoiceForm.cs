/*
 * The calling application's supplier invoice screen; the library only creates it (AppNavigation).
 */
namespace MiraLin
{
    public interface ICaptureSupplierInvoiceForm
    {
    }
}
