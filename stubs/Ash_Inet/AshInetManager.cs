// Stand-in for the maker's Ash_Inet online services: web targets (the maker's pages don't exist here) and the log folder.
using System;
using System.Diagnostics;
using System.IO;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace Ash_Inet
{
    /// <summary>
    /// Web targets of the product and the folder its logs go to.
    /// </summary>
    public static class AshInetManager
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Would open the maker's page for a target ("feedback", "eula", "privacypolicy"); those
        /// pages don't exist here, so the target is logged.
        /// </summary>
        public static void OpenWebTargetInBrowser(string sTarget)
        {
            log.Info("Web target requested: " + sTarget + " (no web page available)");
        }

        /// <summary>
        /// %LOCALAPPDATA%\&lt;exe name&gt;\Logs, created when missing.
        /// </summary>
        public static string GetLogPath()
        {
            string sPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                GetExeName(),
                "Logs");
            Directory.CreateDirectory(sPath);
            return sPath;
        }

        private static string GetExeName()
        {
            try
            {
                using (Process process = Process.GetCurrentProcess())
                {
                    return Path.GetFileNameWithoutExtension(process.MainModule.FileName);
                }
            }
            catch (Exception)
            {
                return Path.GetFileNameWithoutExtension(AppDomain.CurrentDomain.FriendlyName);
            }
        }
    }
}
