/*
 * Shows bootstrap progress in a window while an App runs on its own thread. A BackgroundWorker,
 * started from the constructor, creates the App, starts it on a separate Thread, then polls its
 * State every 100 ms and reports it. The ProgressChanged handler runs on the UI thread. It turns
 * the state's message key into label text and updates the progress bar, status line, title and
 * support button. An error other than an interruption keeps the window open and reveals the
 * support button; otherwise the window closes when the worker completes. Closing stops the App
 * and, unless support was opened, shuts the application down.
 */
using JavaLauncher.Exception;
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace JavaLauncher
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private static log4net.ILog LOGGER = log4net.LogManager.GetLogger(typeof(MainWindow));

        /// <summary>
        /// Set once the G key is pressed and not reset in this class; other code can read it
        /// through the public getter.
        /// </summary>
        public bool isTriggerKeyDown { get; private set; }

        /// <summary>
        /// This is thread-safe. (And it must be!)
        /// </summary>
        private readonly BackgroundWorker worker;

        // window management
        private bool CloseOnDone = true;

        // state and executable management
        private App AppInstance;

        /// <summary>
        /// Cleared when the support window is opened, so closing this window then leaves the
        /// application running.
        /// </summary>
        private bool ExitOnClose = true;
        /// <summary>
        /// Set together with CloseOnDone = false on an error; from then on every progress report
        /// makes the window resizable and shows the support button.
        /// </summary>
        private bool ShowSupportButton;

        // support
        private SupportWindow SupportWindowInstance;

        public MainWindow()
        {
            // Cancellation is off, so the loop in Worker_DoWork ends only when the app thread
            // ends.
            worker = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = false };
            worker.DoWork += Worker_DoWork;
            worker.ProgressChanged += Worker_ProgressChanged;
            worker.RunWorkerCompleted += Worker_RunWorkerCompleted;

            InitializeComponent();

            this.Title = "MLauncher bootstraper " + App.VERSION;

            Progress.Minimum = 0;
            Progress.Maximum = 100;
            // The bar stays indeterminate until the first report; Worker_ProgressChanged makes it
            // determinate for any non-negative percentage.
            Progress.IsIndeterminate = true;

            KeyDown += MainWindow_KeyDown;
            Closed += MainWindow_Closed;
            SupportButton.Click += SupportButton_Click;

            // start updating!
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Maps a state message key to the Content of the matching label defined in XAML, so the
        /// displayed texts live in the markup. An unknown key is logged and returned as is; for
        /// example, "Foo" is shown as "Foo". The cast expects each label's Content to be a string.
        /// </summary>
        private string GetTranslation(String key)
        {
            Label result;
            switch (key)
            {
                case "Init":
                    result = Loc_Init;
                    break;
                case "FetchingUpdateInfo":
                    result = Loc_FetchingUpdateInfo;
                    break;
                case "Updating":
                    result = Loc_Updating;
                    break;
                case "RestartRequired":
                    result = Loc_RestartRequired;
                    break;
                case "ValidatingJava":
                    result = Loc_ValidatingJava;
                    break;
                case "DownloadingJava":
                    result = Loc_DownloadingJava;
                    break;
                case "ValidatingLauncher":
                    result = Loc_ValidatingLauncher;
                    break;
                case "DownloadingLauncher":
                    result = Loc_DownloadingLauncher;
                    break;
                case "LaunchingLauncher":
                    result = Loc_LaunchingLauncher;
                    break;
                case "Error":
                    result = Loc_Error;
                    break;
                case "DownloadError":
                    result = Loc_DownloadError;
                    break;
                case "Cancelled":
                    result = Loc_Cancelled;
                    break;
                case "Success":
                    result = Loc_Success;
                    break;
                case "SourceExeMismatch":
                    result = Loc_e_SourceExeMismatch;
                    break;
                case "NoAvailableJre":
                    result = Loc_e_NoAvailableJre;
                    break;
                case "NoJreNamed":
                    result = Loc_e_NoJreNamed;
                    break;
                case "CannotUninstallJre":
                    result = Loc_e_CannotUninstallJre;
                    break;
                case "CannotDownloadJre":
                    result = Loc_e_CannotDownloadJre;
                    break;
                case "CannotInstallJre":
                    result = Loc_e_CannotInstallJre;
                    break;
                case "CannotFindLauncher":
                    result = Loc_e_CannotFindLauncher;
                    break;
                case "LauncherFailed":
                    result = Loc_e_LauncherFailed;
                    break;
                default:
                    LOGGER.Error("Translation not found: \"" + key + "\"");
                    return key;
            }
            return (String)result.Content;
        }

        private void MainWindow_Closed(object sender, EventArgs e)
        {
            // AppInstance is known only after a progress report carries it, so a window closed
            // before that stops nothing.
            if (AppInstance != null)
            {
                AppInstance.Stop();
            }
            if (ExitOnClose)
            {
                Application.Current.Shutdown();
            }
        }

        private void MainWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.G)
            {
                isTriggerKeyDown = true;
            }
        }

        private void SupportButton_Click(Object sender, RoutedEventArgs e)
        {
            this.ExitOnClose = false;
            // One support window is created lazily and reused on later clicks.
            if (SupportWindowInstance == null)
            {
                SupportWindowInstance = new SupportWindow();
            }
            SupportWindowInstance.Owner = this;
            SupportWindowInstance.Show();
        }

        private void UpdateState(App app)
        {
            AppState appState = app.State;
            if (appState != null)
            {
                // Interruptions count as controlled and close normally; any other error keeps the
                // window open. These flags are written on the worker thread and read in
                // ProgressChanged on the UI thread.
                if (appState.Error != null && !(appState.Error is AppInterruptedException))
                {
                    CloseOnDone = false;
                    ShowSupportButton = true;
                }
                // The state's progress becomes the reported percentage; a negative value makes the
                // bar indeterminate.
                worker.ReportProgress(appState.Progress, appState);
            }
        }

        #region worker events

        /// <summary>
        /// Runs on a pool thread. The App runs on its own Thread instead of inside DoWork, so this
        /// method stays free to poll the App's state.
        /// </summary>
        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            LOGGER.Debug("worker doWork");
            App app;
            Thread appThread;
            try
            {
                app = new App(new MainWindowUIBridge());
                appThread = new Thread(() =>
                {
                    app.Start();
                });
                appThread.Start();
            }
            catch (System.Exception ex)
            {
                // A failure to create or start the App becomes a synthetic "Error" state with
                // progress 0 and the exception, which is displayed like a runtime error.
                LOGGER.Error("Cannot start app!", ex);
                CloseOnDone = false;
                ShowSupportButton = true;
                worker.ReportProgress(0, new AppState("Error", null, 0, false, ex));
                return;
            }
            // Polls while the thread lives; the call after the loop reports the final state, which
            // the last poll may have missed.
            while (appThread.IsAlive)
            {
                UpdateState(app);
                Thread.Sleep(100);
            }
            UpdateState(app);
        }

        private void Worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // The progress bar is updated before the null check, so a report without state still
            // moves the bar.
            AppState appState = (AppState)e.UserState;
            Progress.IsIndeterminate = e.ProgressPercentage < 0;
            Progress.Value = e.ProgressPercentage;
            if (appState == null)
            {
                return;
            }
            // Each report replaces AppInstance, and that instance is what MainWindow_Closed stops.
            AppInstance = appState.Instance;
            // "BootstrapTask" means AppendMessage is already display text. Any other message is a
            // key for GetTranslation, and AppendMessage is added in parentheses; for example,
            // "Updating" with "3/5" shows the Updating label text followed by " (3/5)".
            if (appState.Message != "BootstrapTask")
            {
                String text = GetTranslation(appState.Message);
                Status.Content = appState.AppendMessage != null ? (text + " (" + appState.AppendMessage + ")") : text;
            }
            else
            {
                Status.Content = appState.AppendMessage;
            }
            if (AppInstance != null && AppInstance.MLauncherVersion != null)
            {
                // The launcher's own name-and-version string takes precedence; otherwise the title
                // combines both versions.
                Title = AppInstance.LauncherNameVersion != null ? AppInstance.LauncherNameVersion : ("MLauncher bootstraper " + App.VERSION + ";launcher " + AppInstance.MLauncherVersion + ")");
            }
            if (ShowSupportButton)
            {
                ResizeMode = ResizeMode.CanResize;
                SupportButton.Visibility = Visibility.Visible;
            }
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // After an error the window stays open so the user can read the status and open
            // support.
            if (CloseOnDone)
            {
                Close();
            }
        }

        #endregion worker events
    }

    /// <summary>
    /// Non-interactive bridge handed to App. Questions are answered false, save prompts return
    /// null, and the URL and message calls do nothing.
    /// </summary>
    internal class MainWindowUIBridge : IAppUserInterface
    {
        #region IAppUserInterface Members

        bool IAppUserInterface.AskQuestion(string question, string appendMessage)
        {
            return false;
        }

        string IAppUserInterface.AskToSaveFile(string filenameNoExtension, string extension, string filter, string directory)
        {
            return null;
        }

        void IAppUserInterface.OpenUrl(String url)
        {
        }

        void IAppUserInterface.ShowError(String message, String appendMessage)
        {
        }

        void IAppUserInterface.ShowMessage(String message, String appendMessage)
        {
        }

        public void ShowWarning(String message, String appendMessage)
        {
        }

        #endregion IAppUserInterface Members
    }
}
