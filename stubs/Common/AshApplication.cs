// Stand-in for the maker's shared WPF framework: the application base class with startup events, dispatcher pumping, language and log folders.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace Common
{
    /// <summary>
    /// Handles a startup event; returning false from a BeforeStartup handler shuts the application down.
    /// </summary>
    public delegate bool AshStartupEventHandler(object sender, StartupEventArgs e);

    /// <summary>
    /// Application base with startup events and one log folder holding log files ("log_*.log") and crash
    /// files ("crash_*.log").
    /// </summary>
    public class AshApplication : Application
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        private const string LogFilePrefix = "log_";
        private const string CrashFilePrefix = "crash_";
        private const string FileExtension = ".log";

        /// <summary>
        /// Raised before the application starts up; a handler returning false stops the start.
        /// </summary>
        public event AshStartupEventHandler BeforeStartup;

        /// <summary>
        /// Raised after the application started up (before the StartupUri window is created).
        /// </summary>
        public event AshStartupEventHandler AfterStartup;

        /// <summary>
        /// Creates the application; the derived class attaches its startup handlers.
        /// </summary>
        public AshApplication()
        {
        }

        /// <summary>
        /// The folder for log and crash files; when null the folder is %LOCALAPPDATA%\&lt;exe name&gt;\Logs.
        /// </summary>
        public string LogFolderOverridePath { get; set; }

        /// <summary>
        /// The "Lang" folder beside the exe, as a native path.
        /// </summary>
        public string LanguagePath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lang"); }
        }

        /// <summary>
        /// Raises BeforeStartup, then the base start-up (Startup event), then AfterStartup.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            if (!raiseStartupEvent(BeforeStartup, e))
            {
                // Cancelling the start-up navigation keeps the StartupUri window from being created.
                Navigating += (s, ev) => ev.Cancel = true;
                Shutdown();
                return;
            }

            base.OnStartup(e);

            raiseStartupEvent(AfterStartup, e);
        }

        /// <summary>
        /// Processes the dispatcher's pending work once (everything above Background priority).
        /// </summary>
        protected void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// A new timestamped log file name for the module in the log folder (the folder is created).
        /// </summary>
        protected string CreateLogFilenameForModule(string sModule)
        {
            return createFilename(LogFilePrefix, sModule);
        }

        /// <summary>
        /// A new timestamped crash file name for the library in the log folder (the folder is created).
        /// </summary>
        protected string CreateCrashlogFilenameForLibrary(string sLibrary)
        {
            return createFilename(CrashFilePrefix, sLibrary);
        }

        /// <summary>
        /// Creates the log folder and lets LogfileManager write to a new application log file there.
        /// </summary>
        public void InitializeLogManager()
        {
            LogfileManager.Instance.LogFile = CreateLogFilenameForModule(getExeName());
            log.Info("Log started in " + getLogFolder());
        }

        /// <summary>
        /// True when the log folder holds crash files.
        /// </summary>
        public bool HasCrashLogs()
        {
            return getFiles(CrashFilePrefix).Length > 0;
        }

        /// <summary>
        /// Every log file and every crash file in the log folder.
        /// </summary>
        public string[] GetLogFileList_AllLogsAndAllCrashes()
        {
            return getFiles(LogFilePrefix).Concat(getFiles(CrashFilePrefix)).ToArray();
        }

        /// <summary>
        /// The current application log file (when it exists) and every crash file in the log folder.
        /// </summary>
        public string[] GetLogFileList_ActualLogAndAllCrashes()
        {
            string sActualLog = LogfileManager.Instance.LogFile;
            string[] aActualLog = (sActualLog != null && File.Exists(sActualLog)) ? new string[] { sActualLog } : new string[0];
            return aActualLog.Concat(getFiles(CrashFilePrefix)).ToArray();
        }

        /// <summary>
        /// Deletes the crash files in the log folder.
        /// </summary>
        public void CleanupLastCrashes()
        {
            foreach (string sFile in getFiles(CrashFilePrefix))
            {
                try
                {
                    File.Delete(sFile);
                }
                catch (Exception ex)
                {
                    log.Warning("Could not delete crash file " + sFile + ": " + ex.Message);
                }
            }
        }

        private bool raiseStartupEvent(AshStartupEventHandler handlers, StartupEventArgs e)
        {
            bool bResult = true;
            if (handlers != null)
            {
                foreach (AshStartupEventHandler handler in handlers.GetInvocationList())
                {
                    if (!handler(this, e))
                    {
                        bResult = false;
                    }
                }
            }
            return bResult;
        }

        private string getLogFolder()
        {
            if (!string.IsNullOrEmpty(LogFolderOverridePath))
            {
                return LogFolderOverridePath;
            }
            string sLocalAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            return Path.Combine(sLocalAppData, getExeName(), "Logs");
        }

        private string createFilename(string sPrefix, string sName)
        {
            string sFolder = getLogFolder();
            Directory.CreateDirectory(sFolder);
            string sTime = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");
            return Path.Combine(sFolder, sPrefix + sName + "_" + sTime + FileExtension);
        }

        private string[] getFiles(string sPrefix)
        {
            string sFolder = getLogFolder();
            if (!Directory.Exists(sFolder))
            {
                return new string[0];
            }
            string[] aFiles = Directory.GetFiles(sFolder, sPrefix + "*" + FileExtension);
            Array.Sort(aFiles, StringComparer.OrdinalIgnoreCase);
            return aFiles;
        }

        private static string getExeName()
        {
            return Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);
        }
    }
}
