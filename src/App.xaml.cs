/*
 * Attached property ties a DelegateCommand to a FrameworkElement so that the command re-evaluates
 * its CanExecute whenever the element becomes enabled again. OnCommandToEnsureChanged builds a
 * hidden Helper whose IsEnabledHelper is bound to the element's IsEnabled. It stores that Helper
 * in a weak table keyed by the element, and the Helper's change callback then calls
 * InvalidateCanExecute. App wires the startup, exit and unhandled-error events and shows MainPage
 * at startup. Outside a debugger, it reports unhandled exceptions to the hosting page as a
 * JavaScript error.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Ink;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;
using System.Windows.Threading;
using System.Runtime.CompilerServices;

namespace RadButtonBug
{
    public class ButtonExtensions
    {
        /// <summary>
        /// Keyed by element so that setting a new command replaces the previous helper; the weak
        /// table keeps each helper alive only as long as its element, so an element that leaves the
        /// page can still be collected.
        /// </summary>
        static ConditionalWeakTable<FrameworkElement, Helper> helpers = new ConditionalWeakTable<FrameworkElement, Helper>();

        public static readonly DependencyProperty CommandToEnsureProperty =
            DependencyProperty.RegisterAttached(
            "CommandToEnsure", typeof(object), typeof(ButtonExtensions),
            new PropertyMetadata(false, OnCommandToEnsureChanged));

        public static object GetCommandToEnsure(DependencyObject obj)
        {
            return obj.GetValue(CommandToEnsureProperty);
        }

        public static void SetCommandToEnsure(DependencyObject obj, object value)
        {
            obj.SetValue(CommandToEnsureProperty, value);
        }
        
        private static void OnCommandToEnsureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = d as FrameworkElement;
            if (element != null)
            {
                // Any non-null value creates a fresh Helper. A null value only drops the existing
                // one, which releases its binding and its command reference.
                if (e.NewValue != null)
                {
                    Binding b = new Binding("IsEnabled");
                    b.Source = element;
                    Helper h = new Helper();
                    // A value that is not a DelegateCommand leaves Command null, so that helper
                    // never invalidates anything.
                    h.Command = e.NewValue as DelegateCommand;
                    h.SetBinding(Helper.IsEnabledHelperProperty, b);
                    // Removing first is required because ConditionalWeakTable.Add throws when the
                    // key is already present, as it is on a second assignment to the same element.
                    helpers.Remove(element);
                    helpers.Add(element, h);
                }
                else
                {
                    helpers.Remove(element);
                }
            }
        }
    }

    public class Helper : FrameworkElement
    {
        public static readonly DependencyProperty IsEnabledHelperProperty =
        DependencyProperty.Register("IsEnabledHelper", typeof(bool), typeof(Helper),
        new PropertyMetadata(true, OnIsEnabledHelperPropertyChanged));


        public bool IsEnabledHelper
        {
            get { return (bool)GetValue(IsEnabledHelperProperty); }
            set { SetValue(IsEnabledHelperProperty, value); }
        }



        public DelegateCommand Command { get; set; }

        private static void OnIsEnabledHelperPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            Helper h = d as Helper;
            if (h != null && h.Command != null)
            {
                // Only transitions to true trigger a re-query; disabling the element leaves the
                // command's state alone.
                if ((bool)e.NewValue)
                    h.Command.InvalidateCanExecute();
            }
        }
    }

    public partial class App : Application
    {

        public App()
        {

            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            this.RootVisual = new MainPage();
        }

        private void Application_Exit(object sender, EventArgs e)
        {

        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (!System.Diagnostics.Debugger.IsAttached)
            {
                // Marking the exception handled keeps the plug-in running. The report is queued on
                // the dispatcher rather than made inside the handler.
                e.Handled = true;
                System.Windows.Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
            }
        }

        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // Backslashes are doubled first so that the backslashes added for newlines are not
                // doubled again. CRLF is replaced before lone LF and CR so it yields a single
                // escape; for example, "a\r\nb" becomes "a" followed by a literal backslash-n and
                // then "b". Double quotes become single quotes so the text cannot close the string
                // literal below.
                errorMsg = errorMsg.Replace("\\", "\\\\").Replace('"', '\'').Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");

                System.Windows.Browser.HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
