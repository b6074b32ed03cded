// Stand-in for the program's image engine: application services (settings, Explorer entry, log, loading).
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace BGR.Interop.classes
{
    /// <summary>
    /// The engine's application object: settings, Explorer entry, log and image loading.
    /// </summary>
    public class BGRApp
    {
        // Longest image side the engine works with (loading, upscaling).
        internal const int MaxImageSide = 8192;

        private const string ShellEntryBaseKey = "Software\\Classes\\SystemFileAssociations\\image\\shell\\";
        private const string RegEngineReady = "engineReady";

        private static readonly BGRApp m_Instance = new BGRApp();

        private readonly object m_LogLock = new object();
        private string m_sRegistryKey;
        private string m_sLogPath;
        private string m_sLogModule = "BGR";
        private bool m_bEngineReady;

        private BGRApp()
        {
        }

        /// <summary>
        /// The one engine instance.
        /// </summary>
        public static BGRApp Instance
        {
            get { return m_Instance; }
        }

        /// <summary>
        /// Logs that the host's log manager was attached.
        /// </summary>
        public void AddProxyLogManager(IntPtr logManager)
        {
            WriteLog("proxy log manager added: 0x" + logManager.ToString("X"));
        }

        /// <summary>
        /// Logs that the host's log manager was detached.
        /// </summary>
        public void RemoveProxyLogManager(IntPtr logManager)
        {
            WriteLog("proxy log manager removed: 0x" + logManager.ToString("X"));
        }

        /// <summary>
        /// Ends the engine; forgets the registry key and log file.
        /// </summary>
        public void DeInit()
        {
            WriteLog("engine deinitialized");
            m_sRegistryKey = null;
            m_sLogPath = null;
        }

        /// <summary>
        /// 1 writes the Explorer entry with sText, 2 removes it (both return 1: task done), else 0.
        /// </summary>
        public int BeforeStartup(int nType, string sText)
        {
            if (nType == 1)
            {
                WriteShellEntry(sText);
                return 1;
            }
            if (nType == 2)
            {
                try
                {
                    Registry.CurrentUser.DeleteSubKeyTree(ShellEntryBaseKey + ExeName(), false);
                }
                catch (Exception ex)
                {
                    WriteLog("removing the Explorer entry failed: " + ex.Message);
                }
                return 1;
            }
            return 0;
        }

        /// <summary>
        /// Starts the engine for the GUI; settings live under HKCU\sRegistryKey.
        /// </summary>
        public void Init_GUI(string sApplicationName, string sProductNumber, string sVersion, string sRegistryKey, string sLanguage)
        {
            sRegistryKey = sRegistryKey ?? "";
            m_sRegistryKey = sRegistryKey.StartsWith("Software\\", StringComparison.OrdinalIgnoreCase) ? sRegistryKey : "Software\\" + sRegistryKey;
            WriteLog("Init_GUI " + sApplicationName + " " + sProductNumber + " " + sVersion + ", language " + sLanguage);
        }

        /// <summary>
        /// Sets the engine's log file (time-stamped lines are appended).
        /// </summary>
        public void Init_LogFiles(string sModule, string sLogPath, string sCrashLogPath)
        {
            m_sLogModule = sModule;
            m_sLogPath = sLogPath;
            WriteLog("log started, crash log: " + sCrashLogPath);
        }

        /// <summary>
        /// 1 while the engine has not been prepared (InstallObjectDetectionLibs), then 0.
        /// </summary>
        public int CheckProgramInstallation()
        {
            return (m_bEngineReady || LoadInt(RegEngineReady, 0) != 0) ? 0 : 1;
        }

        /// <summary>
        /// Prepares the engine (checks GDI+) and stores that it is ready; 0, or -1 on failure.
        /// </summary>
        public int InstallObjectDetectionLibs(int nMode)
        {
            try
            {
                using (System.Drawing.Bitmap probe = Pixels.ToBitmap(new BgraImage(1, 1)))
                {
                    WriteLog("engine prepared (mode " + nMode + ", GDI+ " + probe.PixelFormat + ")");
                }
            }
            catch (Exception ex)
            {
                WriteLog("engine preparation failed: " + ex.Message);
                return -1;
            }
            m_bEngineReady = true;
            StoreInt(RegEngineReady, 1);
            return 0;
        }

        /// <summary>
        /// The main window is on screen; 0 (engine fine).
        /// </summary>
        public int OnWindowShown(IProgressWindow window)
        {
            WriteLog("main window shown");
            return 0;
        }

        /// <summary>
        /// The host stops taking callbacks; logged.
        /// </summary>
        public void BreakCallbacks()
        {
            WriteLog("callbacks stopped");
        }

        /// <summary>
        /// A string setting, or sDefault when not set.
        /// </summary>
        public string LoadString(string sName, string sDefault)
        {
            object value = ReadValue(Registry.CurrentUser, sName);
            return value != null ? value.ToString() : sDefault;
        }

        /// <summary>
        /// Stores a string setting.
        /// </summary>
        public void StoreString(string sName, string sValue)
        {
            WriteValue(Registry.CurrentUser, sName, sValue ?? "", RegistryValueKind.String);
        }

        /// <summary>
        /// An int setting, or nDefault when not set or not a number.
        /// </summary>
        public int LoadInt(string sName, int nDefault)
        {
            object value = ReadValue(Registry.CurrentUser, sName);
            int nValue;
            return (value != null && int.TryParse(value.ToString(), out nValue)) ? nValue : nDefault;
        }

        /// <summary>
        /// Stores an int setting (DWORD).
        /// </summary>
        public void StoreInt(string sName, int nValue)
        {
            WriteValue(Registry.CurrentUser, sName, nValue, RegistryValueKind.DWord);
        }

        /// <summary>
        /// A 64-bit setting, or nDefault when not set or not a number.
        /// </summary>
        public long LoadInt64(string sName, long nDefault)
        {
            object value = ReadValue(Registry.CurrentUser, sName);
            long nValue;
            return (value != null && long.TryParse(value.ToString(), out nValue)) ? nValue : nDefault;
        }

        /// <summary>
        /// Stores a 64-bit setting (QWORD).
        /// </summary>
        public void StoreInt64(string sName, long nValue)
        {
            WriteValue(Registry.CurrentUser, sName, nValue, RegistryValueKind.QWord);
        }

        /// <summary>
        /// A machine-wide string setting (HKLM), or sDefault.
        /// </summary>
        public string LoadSystemString(string sName, string sDefault)
        {
            object value = ReadValue(Registry.LocalMachine, sName);
            return value != null ? value.ToString() : sDefault;
        }

        /// <summary>
        /// Stores a machine-wide string setting (HKLM; needs rights).
        /// </summary>
        public void StoreSystemString(string sName, string sValue)
        {
            WriteValue(Registry.LocalMachine, sName, sValue ?? "", RegistryValueKind.String);
        }

        /// <summary>
        /// Writes the Explorer "Open with" entry for image files with sText.
        /// </summary>
        public void UpdateContextMenuEntries(string sText)
        {
            WriteShellEntry(sText);
        }

        /// <summary>
        /// Decodes the image file; null when it can't; a loading error when it is too big.
        /// </summary>
        public BGR_ImageProcessorObject BGR_LoadEditImageThreaded(IProgressWindow window, Peru.Uri uri)
        {
            return RunWithProgress(window, () =>
            {
                string sPath = Peru.Pathes.UriToNativePath(uri);
                bool bTooBig;
                BgraImage image = Pixels.Decode(sPath, MaxImageSide, out bTooBig);
                WriteLog("loading " + sPath + ": " + (image != null ? image.m_nWidth + " x " + image.m_nHeight : (bTooBig ? "too big" : "not decoded")));
                if (bTooBig)
                {
                    return new BGR_ImageProcessorObject(uri, "The image is too big. Images up to " + MaxImageSide + " x " + MaxImageSide + " pixels can be edited.", "BGR.Error.ImageTooBig");
                }
                return image != null ? new BGR_ImageProcessorObject(uri, image) : null;
            });
        }

        /// <summary>
        /// True when the file lies on a CD/DVD drive.
        /// </summary>
        public bool IsFileOnReadOnlyMedium(Peru.Uri uri)
        {
            try
            {
                string sRoot = Path.GetPathRoot(Peru.Pathes.UriToNativePath(uri));
                return !string.IsNullOrEmpty(sRoot) && new DriveInfo(sRoot).DriveType == DriveType.CDRom;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// File-dialog filter for the formats GDI+ decodes.
        /// </summary>
        public string GetSupportedFileExtensionsLoad()
        {
            return "Image files (*.bmp;*.jpg;*.jpeg;*.png;*.gif;*.tif;*.tiff)|*.bmp;*.jpg;*.jpeg;*.png;*.gif;*.tif;*.tiff"
                + "|JPEG (*.jpg;*.jpeg)|*.jpg;*.jpeg|PNG (*.png)|*.png|Bitmap (*.bmp)|*.bmp|GIF (*.gif)|*.gif|TIFF (*.tif;*.tiff)|*.tif;*.tiff";
        }

        /// <summary>
        /// Logs the help request (the help viewer is a host program).
        /// </summary>
        public void ShowHelp(string sLanguage, string sTopic)
        {
            WriteLog("help requested: language " + sLanguage + ", topic '" + sTopic + "'");
        }

        // Appends a time-stamped line to the engine log (nothing before Init_LogFiles).
        internal void WriteLog(string sText)
        {
            lock (m_LogLock)
            {
                if (string.IsNullOrEmpty(m_sLogPath))
                {
                    return;
                }
                try
                {
                    File.AppendAllText(m_sLogPath, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " [" + m_sLogModule + "] " + sText + Environment.NewLine);
                }
                catch (Exception)
                {
                }
            }
        }

        // Runs work on the calling thread with the progress indicator shown around it.
        internal static T RunWithProgress<T>(IProgressWindow window, Func<T> work)
        {
            ShowProgress(window, true);
            try
            {
                return work();
            }
            catch (Exception ex)
            {
                Instance.WriteLog("engine call failed: " + ex);
                throw;
            }
            finally
            {
                ShowProgress(window, false);
            }
        }

        private static void ShowProgress(IProgressWindow window, bool bVisible)
        {
            try
            {
                if (window != null)
                {
                    window.ShowProgress(bVisible);
                }
            }
            catch (Exception ex)
            {
                Instance.WriteLog("ShowProgress failed: " + ex.Message);
            }
        }

        private static string ExePath()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            return entry != null ? entry.Location : Process.GetCurrentProcess().MainModule.FileName;
        }

        private static string ExeName()
        {
            return Path.GetFileNameWithoutExtension(ExePath());
        }

        private void WriteShellEntry(string sText)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(ShellEntryBaseKey + ExeName()))
                {
                    key.SetValue("", sText ?? "");
                    using (RegistryKey command = key.CreateSubKey("command"))
                    {
                        command.SetValue("", "\"" + ExePath() + "\" \"%1\"");
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog("writing the Explorer entry failed: " + ex.Message);
            }
        }

        private object ReadValue(RegistryKey root, string sName)
        {
            if (m_sRegistryKey == null)
            {
                return null;
            }
            try
            {
                using (RegistryKey key = root.OpenSubKey(m_sRegistryKey))
                {
                    return key != null ? key.GetValue(sName) : null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private void WriteValue(RegistryKey root, string sName, object value, RegistryValueKind kind)
        {
            if (m_sRegistryKey == null)
            {
                return;
            }
            try
            {
                using (RegistryKey key = root.CreateSubKey(m_sRegistryKey))
                {
                    key.SetValue(sName, value, kind);
                }
            }
            catch (Exception ex)
            {
                WriteLog("setting '" + sName + "' not stored: " + ex.Message);
            }
        }
    }
}
