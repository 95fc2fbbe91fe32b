/*
 * Holds the application's startup and shutdown behavior. The static constructor works out
 * per-machine, per-user roaming and per-user local data folders from the entry assembly's company,
 * product and version, plus the user configuration folder and the user's Run registry key. These
 * stay fixed for the process, and the path properties create their folders when first read. On
 * startup the app stops a second copy for the same user and executable, then adds a theme on newer
 * Windows. It also keeps the dock window placed when display or preference settings change, saves
 * the session when Windows logs off, and turns unhandled UI exceptions into notifications.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using Microsoft.Win32;

using Quadalin.Attributes;
using Quadalin.Common;
using Quadalin.ControlLibrary;
using Quadalin.ViewModels;


namespace Quadalin
{
    [AuthorAttribute("Jane Doe", Version=1.0)]
    public partial class App : Application
    {
        /// <summary>
        /// A product name ending in this suffix makes IsTrial true, so "PLite" counts as a trial
        /// and "P" does not.
        /// </summary>
        private const string TrialVersionSuffix = "Lite";
        private static readonly string LocalApplicationDataPath = string.Empty;
        private static readonly string RoamingApplicationDataPath = string.Empty;
        private static readonly string CommonApplicationDataPath = string.Empty;
        private static readonly string UserConfigurationPath = string.Empty;
        /// <summary>
        /// Opened writable once in the static constructor, and used by both HasAutoStartEntry and
        /// OnAutoStartChanged.
        /// </summary>
        private static readonly RegistryKey UserStartupRegKey;

        static App()
        {
            var assy = Assembly.GetEntryAssembly();
            var attr = assy.GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
            var company = attr.Length > 0 ? ((AssemblyCompanyAttribute)attr[0]).Company : string.Empty;
            attr = assy.GetCustomAttributes(typeof(AssemblyProductAttribute), false);
            var product = attr.Length > 0 ? ((AssemblyProductAttribute)attr[0]).Product : string.Empty;
            // If the product attribute is missing or blank, the assembly's simple name is used, so
            // the folder paths always have a product segment.
            if (string.IsNullOrWhiteSpace(product))
                product = assy.GetName().Name;

            CommonApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            CommonApplicationDataPath += string.IsNullOrWhiteSpace(company) ? @"\" + product : @"\" + company + @"\" + product;
            CommonApplicationDataPath += @"\" + assy.GetName().Version;

            LocalApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            LocalApplicationDataPath += string.IsNullOrWhiteSpace(company) ? @"\" + product : @"\" + company + @"\" + product;
            LocalApplicationDataPath += @"\" + assy.GetName().Version;

            RoamingApplicationDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            RoamingApplicationDataPath += string.IsNullOrWhiteSpace(company) ? @"\" + product : @"\" + company + @"\" + product;
            RoamingApplicationDataPath += @"\" + assy.GetName().Version;

            // Uses the parent folder of the per-user local config file that the configuration
            // system would use for this executable.
            UserConfigurationPath = Directory.GetParent(ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath).FullName;

            UserStartupRegKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);

            IsTrial = product.EndsWith(TrialVersionSuffix);
        }
        public App()
        {
            // These system events can be raised off the UI thread, so the handler moves the work
            // onto the dispatcher.
            Microsoft.Win32.SystemEvents.UserPreferenceChanged += DockWindow_OnInvalidatePosition;
            Microsoft.Win32.SystemEvents.DisplaySettingsChanged += DockWindow_OnInvalidatePosition;
        }

        #region Methods


        protected override void OnStartup(StartupEventArgs e)
        {
            var proc = Process.GetCurrentProcess();
            var procs = Process.GetProcessesByName(proc.ProcessName);
            if (procs.Length > 1)
            {
                var userSID = proc.GetAssociatedUserSIDEx();
                // Only a process with the same name that runs under the same user SID counts, so
                // other users' sessions are left alone.
                var other = procs.FirstOrDefault(p => p.Id != proc.Id && string.CompareOrdinal(userSID, p.GetAssociatedUserSIDEx()) == 0);
                if (other != null)
                    if (string.CompareOrdinal(proc.MainModule.FileName, other.MainModule.FileName) == 0)
                    {
                        try
                        {
                            other.ActivateMainWindowEx();
                        }
                        finally
                        {
                            other.Dispose();
                        }
                        // Clearing StartupUri before Shutdown stops the main window from being
                        // created.
                        this.StartupUri = null;
                        Application.Current.Shutdown();
                        return;
                    }
                    else
                        other.CloseMainWindowEx();
            }

            var osVer = Environment.OSVersion.Version;
            // Covers Windows 8, 8.1 and 10+, whose versions report as 6.2, 6.3 and 10.x.
            if (osVer.Major >= 10 || (osVer.Major >= 6 && osVer.Minor >= 2))
            {
                var theme = Application.LoadComponent(new Uri(@"/Resources/Themes/Windows8UI.xaml", UriKind.Relative)) as ResourceDictionary;
                if (theme != null)
                    this.Resources.MergedDictionaries.Add(theme);
            }
            base.OnStartup(e);
        }

        protected override void OnSessionEnding(SessionEndingCancelEventArgs e)
        {
            // Sent before the base call so that the dock view model can save the current session
            // while the logoff is still in progress.
            var message = new NotificationMessage<object>(this, DockViewModel.Notifications.SaveCurrentSession, null) { TargetType = typeof(DockViewModel) };
            Messenger.Default.Send(message);
            base.OnSessionEnding(e);
        }

        #endregion
        #region Properties
        /// <summary>
        /// Each of these getters creates its folder when it is missing, so callers can write into
        /// the returned path right away.
        /// </summary>
        public static string CommonAppDataPath { get { if (!Directory.Exists(CommonApplicationDataPath)) Directory.CreateDirectory(CommonApplicationDataPath); return CommonApplicationDataPath; } }
        public static string UserAppDataPath { get { if (!Directory.Exists(RoamingApplicationDataPath)) Directory.CreateDirectory(RoamingApplicationDataPath); return RoamingApplicationDataPath; } }
        public static string LocalUserAppDataPath { get { if (!Directory.Exists(LocalApplicationDataPath)) Directory.CreateDirectory(LocalApplicationDataPath); return LocalApplicationDataPath; } }
        public static string UserConfigDataPath { get { if (!Directory.Exists(UserConfigurationPath)) Directory.CreateDirectory(UserConfigurationPath); return UserConfigurationPath; } }

        public static bool AutoStart 
        {
            get { return HasAutoStartEntry(); }
            set
            {
                // The registry is written only when the wanted state differs from the current one.
                if (value != HasAutoStartEntry())
                    OnAutoStartChanged(value);
            }
        }

        public static bool IsTrial { get; private set; }
        #endregion

        #region Helper methods
        private static bool HasAutoStartEntry()
        {
            var app = Assembly.GetExecutingAssembly();

            // An entry counts only if its value under the assembly name equals this assembly's
            // location. An entry pointing to another path reads as false, and setting true
            // overwrites it.
            return string.CompareOrdinal((string)UserStartupRegKey.GetValue(app.GetName().Name), app.Location) == 0;
        }

        private static void OnAutoStartChanged(bool value)
        {
            var app = Assembly.GetExecutingAssembly();
            if (value)
                UserStartupRegKey.SetValue(app.GetName().Name, app.Location);
            else
                UserStartupRegKey.DeleteValue(app.GetName().Name, false);
        }

        private void DockWindow_OnInvalidatePosition(object sender, EventArgs e)
        {
            // Runs at Render priority, so the dock recomputes its position on the UI thread. This
            // assumes MainWindow is a Dock.
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(() => ((Dock)this.MainWindow).InvalidatePosition()));
        }

        #endregion

        #region Event handlers
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Web errors, whether direct or wrapped one level deep, are dropped silently. Any
            // other error message is shown through a task.
            if (!(e.Exception is WebException || e.Exception.InnerException is WebException))
                Task.Factory.StartNew(new Action(() => AppNotifications.ApplicationError.Show(e.Exception.Message)));
            // Marking every exception handled keeps the application running instead of
            // terminating.
            e.Handled = true;
        }
        #endregion
    }
}
