/*
 * View model for the page: six test commands share one CanExecute that returns a single flag, so
 * they are enabled and disabled together. Toggle flips that flag, asks each test command to
 * re-query, and notifies ShouldBeEnabled. GetBusy replays the same toggle from a thread-pool
 * thread. It uses the Dispatcher handed in by MainPage to set IsBusy, run the toggle and clear
 * IsBusy on the UI thread, about half a second apart. MainPage builds the view model with its own
 * Dispatcher and makes it the DataContext.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace RadButtonBug
{
    #region Render Bug
    public class MainPageViewModel : Telerik.Windows.Controls.ViewModelBase
    {
        /// <summary>
        /// Starts false, so every test command begins disabled; only Toggle changes it.
        /// </summary>
        private bool _isTestEnabled;

        public Telerik.Windows.Controls.DelegateCommand TestCommand { get; set; }
        public Telerik.Windows.Controls.DelegateCommand TestCommand1 { get; set; }
        public Telerik.Windows.Controls.DelegateCommand TestCommand2 { get; set; }
        public Telerik.Windows.Controls.DelegateCommand TestCommand3 { get; set; }
        public Telerik.Windows.Controls.DelegateCommand TestCommand4 { get; set; }
        public Telerik.Windows.Controls.DelegateCommand TestCommand5 { get; set; }

        public Telerik.Windows.Controls.DelegateCommand ToggleCommand { get; set; }
        public Telerik.Windows.Controls.DelegateCommand GetBusyCommand { get; set; }
        public Dispatcher Dispatcher { get; set; }

        public bool ShouldBeEnabled { get { return _isTestEnabled; } }

        private bool _isBusy;
        /// <summary>
        /// Raises the notification on every set, even when the value is unchanged.
        /// </summary>
        public bool IsBusy { get { return _isBusy; } set { _isBusy = value; OnPropertyChanged(() => IsBusy); } }
        public MainPageViewModel(Dispatcher dispatcher)
        {
            this.TestCommand = new Telerik.Windows.Controls.DelegateCommand(this.DoTest, this.CanExecuteTest);
            this.TestCommand1 = new Telerik.Windows.Controls.DelegateCommand(this.DoTest, this.CanExecuteTest);
            this.TestCommand2 = new Telerik.Windows.Controls.DelegateCommand(this.DoTest, this.CanExecuteTest);
            this.TestCommand3 = new Telerik.Windows.Controls.DelegateCommand(this.DoTest, this.CanExecuteTest);
            this.TestCommand4 = new Telerik.Windows.Controls.DelegateCommand(this.DoTest, this.CanExecuteTest);
            this.TestCommand5 = new Telerik.Windows.Controls.DelegateCommand(this.DoTest, this.CanExecuteTest);
            // Created without a CanExecute delegate, unlike the test commands.
            this.ToggleCommand = new Telerik.Windows.Controls.DelegateCommand(this.Toggle);
            this.GetBusyCommand = new Telerik.Windows.Controls.DelegateCommand(this.GetBusy);
            this.Dispatcher = dispatcher;
        }

        private void GetBusy(object parameter)
        {
            // BeginInvoke only queues work, so the sleeps set the spacing. IsBusy turns on at
            // once, Toggle runs about 500 ms later, and IsBusy turns off about 1000 ms after the
            // start, while the UI thread stays free.
            System.Threading.ThreadPool.QueueUserWorkItem(
                s =>
                    {
                        Dispatcher.BeginInvoke(() => IsBusy = true);
                        System.Threading.Thread.Sleep(500);
                        Dispatcher.BeginInvoke(() => Toggle(null));
                        System.Threading.Thread.Sleep(500);
                        Dispatcher.BeginInvoke(() => IsBusy = false);
                    });
        }

        private void Toggle(object parameter)
        {
            _isTestEnabled = !_isTestEnabled;
            // Without these calls, bound buttons would keep showing the old enabled state, since
            // the commands are not told of the flag change otherwise.
            TestCommand.InvalidateCanExecute();
            TestCommand1.InvalidateCanExecute();
            TestCommand2.InvalidateCanExecute();
            TestCommand3.InvalidateCanExecute();
            TestCommand4.InvalidateCanExecute();
            TestCommand5.InvalidateCanExecute();
            OnPropertyChanged(() => ShouldBeEnabled);
        }

        private void DoTest(object parameter)
        {
            // Shows the command parameter's text, or a fixed message when none is passed.
            MessageBox.Show(parameter != null ? parameter.ToString() : "Some test");
        }

        private bool CanExecuteTest(object parameter)
        {
            return _isTestEnabled;
        }
    }
    #endregion


    public partial class MainPage : UserControl
    {
        public MainPage()
        {
            InitializeComponent();

            this.DataContext = new MainPageViewModel(this.Dispatcher);
        }
    }
}
