/*
 * Exercises AppNavigation, whose public static fields hold the factories that create screens, and
 * whose Create and Show methods use those factories. Small forms that implement the screen
 * interfaces are handed to the factories. Reflection clears every factory field before and after
 * each test, so a Create call with no factory set reports its screen as unavailable. One test
 * wires the generic factories to a counting method through reflection. The other sets single
 * factories and checks what each Show method writes to its screen.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace MiraLin.Tests
{
    public class NavigationTests : IDisposable
    {
        // Screens of the calling application, as small as the interfaces allow.
        class Screen : Form, IMaintainForm, ICreditNoteForm, IGRVForm, ICaptureSupplierInvoiceForm, ICCVForm, IInvoiceForm,
            IItemScanLine, INewJobCardForm, IBackorderForm, ILegallyArmedForm, IPartyTasksView { }
        /// <summary>
        /// Records the Show call instead of opening a window, so ShowJobCard can be checked without
        /// one.
        /// </summary>
        class JobCard : IJobCardForm { public string sJobNumber { get; set; } public bool Shown; public void Show() => Shown = true; }
        /// <summary>
        /// IsfromMainTask starts true so the test can see ShowNewTask set it to false.
        /// </summary>
        class TaskScreen : Form, ITaskForm
        {
            public int iAction { get; set; }
            public int iIdKey { get; set; }
            public string iTransactionType { get; set; }
            public string iTransactionNumber { get; set; }
            public string iCustSupNumber { get; set; }
            public string iName { get; set; }
            public string AdditionalRecipient { get; set; }
            public bool IsfromMainTask { get; set; } = true;
        }
        class IBTScreen : Form, IIBTForm
        {
            public bool IsNew { get; set; } = true;
            public string IWTNumber { get; set; }
            public bool Opened;
            /// <summary>
            /// The form closes itself as soon as it is shown, so ShowIBT can display it without
            /// leaving a window open. Opened records that the display happened.
            /// </summary>
            public IBTScreen() { Shown += (s, e) => { Opened = true; Close(); }; }
        }

        static readonly FieldInfo[] Factories = typeof(AppNavigation).GetFields();
        static readonly Screen screen = new Screen();
        static int calls;
        /// <summary>
        /// Counts each call and returns the shared Screen as T, which is null when Screen does not
        /// implement T.
        /// </summary>
        static T Make<T>() where T : class { calls++; return screen as T; }

        public NavigationTests() { Dispose(); }
        /// <summary>
        /// Setting each public field of AppNavigation with a null target works only because they
        /// are static. The constructor calls Dispose, so every test starts with no factories.
        /// </summary>
        public void Dispose() { foreach (var f in Factories) f.SetValue(null, null); }

        /// <summary>
        /// Every parameter receives InvoiceFormKind.Existing; a parameterless method gets an empty
        /// argument array.
        /// </summary>
        static object Create(MethodInfo m) => m.Invoke(null, m.GetParameters().Select(p => (object)InvoiceFormKind.Existing).ToArray());

        [Fact]
        public void FactoriesMakeTheScreens()
        {
            var creates = typeof(AppNavigation).GetMethods().Where(m => m.Name.StartsWith("Create")).ToList();
            Assert.Equal(24, creates.Count);
            foreach (var m in creates.Where(m => m.Name != "CreatePartyTasks"))
                Assert.Equal(m.Name.Substring(6) + " is not available in this application.",
                    Assert.Throws<TargetInvocationException>(() => Create(m)).InnerException.Message);
            Assert.Null(AppNavigation.CreatePartyTasks());

            var make = typeof(NavigationTests).GetMethod(nameof(Make), BindingFlags.NonPublic | BindingFlags.Static);
            // Only factory fields with a single generic argument are pointed at Make.
            // InvoiceFactory gets its own lambda below, which records the kind it is given.
            foreach (var f in Factories.Where(f => f.FieldType.GetGenericArguments().Length == 1))
                f.SetValue(null, Delegate.CreateDelegate(f.FieldType, make.MakeGenericMethod(f.FieldType.GetGenericArguments())));
            InvoiceFormKind? kind = null;
            AppNavigation.InvoiceFactory = k => { kind = k; return screen; };
            foreach (var m in creates)
            {
                int before = calls;
                // A Create method must return the shared screen when Screen implements its return
                // type, and null otherwise. Each one calls Make exactly once, except
                // CreateInvoice, which goes through InvoiceFactory.
                Assert.Same(m.ReturnType.IsInstanceOfType(screen) ? screen : null, Create(m));
                Assert.Equal(m.Name == "CreateInvoice" ? before : before + 1, calls);
            }
            Assert.Equal(InvoiceFormKind.Existing, kind);
        }

        [Fact]
        public void ShowScreens()
        {
            var job = new JobCard();
            AppNavigation.JobCardFactory = () => job;
            AppNavigation.ShowJobCard("JC7");
            Assert.Equal("JC7", job.sJobNumber);
            Assert.True(job.Shown);

            // TopMost and iAction start at other values, so the assertion shows ShowNewTask
            // overwriting them with false and 1. The using block disposes the form after it is
            // shown.
            using (var task = new TaskScreen { TopMost = true, iAction = 3 })
            {
                AppNavigation.TaskFactory = () => task;
                AppNavigation.ShowNewTask("INV", "IN100", "C01", "Acme");
                Assert.Equal(new object[] { 1, "INV", "IN100", "C01", "Acme", false, false, FormStartPosition.CenterScreen, FormBorderStyle.FixedDialog, true },
                    new object[] { task.iAction, task.iTransactionType, task.iTransactionNumber, task.iCustSupNumber, task.iName, task.IsfromMainTask, task.TopMost, task.StartPosition, task.FormBorderStyle, task.Visible });
            }

            using (var ibt = new IBTScreen())
            {
                AppNavigation.IBTFactory = () => ibt;
                AppNavigation.ShowIBT("IWT42");
                Assert.True(ibt.Opened);
                Assert.False(ibt.IsNew);
                Assert.Equal("IWT42", ibt.IWTNumber);
            }

            // Without WBGManagerFactory, the direct call throws InvalidOperationException itself,
            // with no reflection wrapper.
            Assert.Equal("We Buy Guns is not available in this application.",
                Assert.Throws<InvalidOperationException>(() => AppNavigation.ShowWBGManager()).Message);
            using (var wbg = new Form())
            {
                AppNavigation.WBGManagerFactory = () => wbg;
                AppNavigation.ShowWBGManager();
                Assert.True(wbg.Visible);
            }
        }
    }
}
