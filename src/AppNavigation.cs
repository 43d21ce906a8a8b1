/*
 * Keeps one settable factory delegate per screen the main application owns, so shared code can get
 * those screens without referencing their concrete types. Each Create method passes its delegate
 * through Require and then invokes it. Require throws InvalidOperationException naming the screen
 * when the delegate was never assigned. A few Show helpers fill in properties on the result and
 * display it. The fields are the only shared state, so each must be assigned before its matching
 * Create or Show call.
 */
using System;
using System.Windows.Forms;

namespace MiraLin
{
    /// <summary>
    /// Static factory registry providing access to forms owned by the main application
    /// for code living in shared/library assemblies.
    /// </summary>
    public static class AppNavigation
    {
        /// <summary>
        /// These are public static fields with no locking. The last delegate assigned is the one
        /// later calls use, and each Create call runs it again rather than caching its result.
        /// </summary>
        public static Func<IMaintainForm> MaintainFactory;

        public static Func<IProfileForm> ProfileFactory;

        public static Func<ISendMailForm> SendMailFactory;

        public static Func<IPaymentForm> PaymentFactory;

        public static Func<IShowCustPaymentForm> ShowCustPaymentFactory;

        public static Func<ICreditNoteForm> CreditNoteFactory;

        public static Func<IGRVForm> GRVFactory;

        public static Func<ICaptureSupplierInvoiceForm> CaptureSupplierInvoiceFactory;

        public static Func<ICCVForm> CCVFactory;

        public static Func<IPurchaseOrderForm> PurchaseOrderFactory;

        /// <summary>
        /// This factory, unlike the others, takes an InvoiceFormKind, and CreateInvoice forwards it
        /// unchanged to the delegate.
        /// </summary>
        public static Func<InvoiceFormKind, IInvoiceForm> InvoiceFactory;

        public static Func<IItemScanLine> ItemScanLineFactory;

        public static Func<Form> WBGManagerFactory;

        public static Func<ITaskForm> TaskFactory;

        public static Func<Form> TaskListFactory;
        public static Func<Form> JobCardListFactory;
        public static Func<IPartyTasksView> PartyTasksFactory;

        public static Func<IJobCardForm> JobCardFactory;
        public static Func<INewJobCardForm> NewJobCardFactory;
        public static Func<IServiceDocketForm> ServiceDocketFactory;
        public static Func<IBackorderForm> BackorderFactory;
        public static Func<IIBTForm> IBTFactory;

        public static Func<ILegallyArmedForm> LegallyArmedFactory;
        public static Func<IVoucherBalancePaymentForm> VoucherBalancePaymentFactory;

        public static Func<ISalesInvoiceListForm> SalesInvoiceListFactory;

        // ---------------------------
        // Facade methods
        // ---------------------------

        public static IMaintainForm CreateMaintain() => Require(MaintainFactory, "Maintain")();
        public static IProfileForm CreateProfile() => Require(ProfileFactory, "Profile")();
        public static ISendMailForm CreateSendMail() => Require(SendMailFactory, "SendMail")();
        public static IPaymentForm CreatePayment() => Require(PaymentFactory, "Payment")();
        public static IShowCustPaymentForm CreateShowCustPayment() => Require(ShowCustPaymentFactory, "ShowCustPayment")();
        public static ICreditNoteForm CreateCreditNote() => Require(CreditNoteFactory, "CreditNote")();
        public static IGRVForm CreateGRV() => Require(GRVFactory, "GRV")();
        public static ICaptureSupplierInvoiceForm CreateCaptureSupplierInvoice() => Require(CaptureSupplierInvoiceFactory, "CaptureSupplierInvoice")();
        public static ICCVForm CreateCCV() => Require(CCVFactory, "CCV")();
        public static IPurchaseOrderForm CreatePurchaseOrder() => Require(PurchaseOrderFactory, "PurchaseOrder")();
        public static IInvoiceForm CreateInvoice(InvoiceFormKind kind) => Require(InvoiceFactory, "Invoice")(kind);
        public static IItemScanLine CreateItemScanLine() => Require(ItemScanLineFactory, "ItemScanLine")();

        /// <summary>
        /// Returns the delegate itself rather than invoking it, so one check serves both the
        /// parameterless factories and InvoiceFactory's one-argument form. The class constraint
        /// lets the null comparison compile for any delegate type. For example, if GRVFactory is
        /// unset, CreateGRV throws "GRV is not available in this application."
        /// </summary>
        static T Require<T>(T factory, string formName) where T : class
        {
            if (factory == null)
                throw new InvalidOperationException($"{formName} is not available in this application.");
            return factory;
        }

        /// <summary>
        /// Shows the form modelessly and keeps no reference to it, so callers cannot reach the form
        /// afterwards.
        /// </summary>
        public static void ShowWBGManager() => Require(WBGManagerFactory, "We Buy Guns")().Show();

        public static ITaskForm CreateTask() => Require(TaskFactory, "Task")();
        public static Form CreateTaskList() => Require(TaskListFactory, "TaskList")();
        public static Form CreateJobCardList() => Require(JobCardListFactory, "JobCardList")();
        /// <summary>
        /// Uses a null-conditional invoke instead of Require, so an unassigned factory returns null
        /// and callers must check the result.
        /// </summary>
        public static IPartyTasksView CreatePartyTasks() => PartyTasksFactory?.Invoke();
        public static IJobCardForm CreateJobCard() => Require(JobCardFactory, "JobCard")();
        public static INewJobCardForm CreateNewJobCard() => Require(NewJobCardFactory, "NewJobCard")();
        public static IServiceDocketForm CreateServiceDocket() => Require(ServiceDocketFactory, "ServiceDocket")();
        public static IBackorderForm CreateBackorder() => Require(BackorderFactory, "Backorder")();
        public static IIBTForm CreateIBT() => Require(IBTFactory, "IBT")();
        public static ILegallyArmedForm CreateLegallyArmed() => Require(LegallyArmedFactory, "LegallyArmed")();
        public static IVoucherBalancePaymentForm CreateVoucherBalancePayment() => Require(VoucherBalancePaymentFactory, "VoucherBalancePayment")();
        public static ISalesInvoiceListForm CreateSalesInvoiceList() => Require(SalesInvoiceListFactory, "SalesInvoiceList")();

        public static void ShowJobCard(string jobNumber)
        {
            var frm = CreateJobCard();
            // The job number is assigned before Show, so the form already has it when it is
            // displayed.
            frm.sJobNumber = jobNumber;
            frm.Show();
        }

        public static void ShowNewTask(
            string transactionType,
            string transactionNumber,
            string custSupNumber,
            string name)
        {
            // Every property is set on the new form before Show is called, including the
            // transaction type, number, party number and name passed in.
            var frm = CreateTask();
            frm.TopMost = false;
            frm.iAction = 1;
            frm.iTransactionType = transactionType;
            frm.iTransactionNumber = transactionNumber;
            frm.iCustSupNumber = custSupNumber;
            frm.iName = name;
            frm.IsfromMainTask = false;

            frm.StartPosition = FormStartPosition.CenterScreen;
            frm.FormBorderStyle = FormBorderStyle.FixedDialog;
            frm.BringToFront();
            // Show is modeless, so this method returns at once while the task form stays open.
            frm.Show();
        }

        public static void ShowIBT(string iwtNumber)
        {
            var frm = CreateIBT();
            frm.IsNew = false;
            frm.IWTNumber = iwtNumber;
            // ShowDialog blocks the caller until this form closes, unlike the modeless Show in
            // ShowJobCard and ShowNewTask. IsNew and IWTNumber are set first, so the form has them
            // when it opens.
            frm.ShowDialog();
        }
    }
}
