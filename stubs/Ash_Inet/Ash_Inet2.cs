// Stand-in for the maker's Ash_Inet online services: menu entries from a fixed table, menu commands, problem reports saved locally.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

namespace Ash_Inet
{
    /// <summary>
    /// The online service calls of the product. There is no server here: menus come from a fixed
    /// table, menu commands are logged and problem reports are copied into the log folder.
    /// </summary>
    public class Ash_Inet2
    {
        /// <summary>
        /// Result of a service call.
        /// </summary>
        public enum AinetResult
        {
            AINET_ERROR_QUIT,
            AINET_OK,
        }

        /// <summary>
        /// The menus the service fills.
        /// </summary>
        public enum AinetMenuType
        {
            AMT_MORE,
            AMT_TOOLBAR,
            AMT_SUGGESTED,
        }

        /// <summary>
        /// Menu entry ids.
        /// </summary>
        public enum AinetMenuID
        {
            AIMID_SEPARATOR = 0,
            AIMID_TRIALVERSION = 1,
            AIMID_UPDATECHECK = 10,
            AIMID_PROBLEMREPORT = 17,
        }

        private class MenuEntry
        {
            public AinetMenuType m_Type;
            public AinetMenuID m_ID;
            public string m_sEnglish;
            public string m_sGerman;

            public MenuEntry(AinetMenuType type, AinetMenuID id, string sEnglish, string sGerman)
            {
                m_Type = type;
                m_ID = id;
                m_sEnglish = sEnglish;
                m_sGerman = sGerman;
            }
        }

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        // The Pelmerel menu shows the toolbar entries, then the suggested ones; the suggested
        // problem report repeats a toolbar id, and the trial-version entry is hidden by the caller.
        private static readonly MenuEntry[] g_aMenu = new MenuEntry[]
        {
            new MenuEntry(AinetMenuType.AMT_MORE, AinetMenuID.AIMID_SEPARATOR, null, null),
            new MenuEntry(AinetMenuType.AMT_MORE, AinetMenuID.AIMID_UPDATECHECK, "Check for updates", "Nach Updates suchen"),
            new MenuEntry(AinetMenuType.AMT_MORE, AinetMenuID.AIMID_TRIALVERSION, "Trial version", "Testversion"),
            new MenuEntry(AinetMenuType.AMT_TOOLBAR, AinetMenuID.AIMID_UPDATECHECK, "Check for updates", "Nach Updates suchen"),
            new MenuEntry(AinetMenuType.AMT_TOOLBAR, AinetMenuID.AIMID_SEPARATOR, null, null),
            new MenuEntry(AinetMenuType.AMT_TOOLBAR, AinetMenuID.AIMID_PROBLEMREPORT, "Send problem report", "Problembericht senden"),
            new MenuEntry(AinetMenuType.AMT_SUGGESTED, AinetMenuID.AIMID_TRIALVERSION, "Trial version", "Testversion"),
            new MenuEntry(AinetMenuType.AMT_SUGGESTED, AinetMenuID.AIMID_PROBLEMREPORT, "Send problem report", "Problembericht senden"),
        };

        private static string g_sProductLang = "en-us";
        private static readonly List<string> g_aReportFiles = new List<string>();

        /// <summary>
        /// Stores the product language (for example "de-de"); menu texts follow it.
        /// </summary>
        public static void ainet_SetProductLang(string sLang)
        {
            g_sProductLang = sLang ?? "";
            log.Info("Product language " + g_sProductLang);
        }

        /// <summary>
        /// Runs a menu entry. Update check (10): there is no server, so no update is available.
        /// </summary>
        public static AinetResult ainet_ProcessMenuItem(IntPtr hwnd, int nItem)
        {
            log.Info("Menu item " + nItem + " (" + (AinetMenuID)nItem + ")");
            if (nItem == (int)AinetMenuID.AIMID_UPDATECHECK)
            {
                log.Info("Update check: no update available");
            }
            return AinetResult.AINET_OK;
        }

        /// <summary>
        /// Number of entries of a menu.
        /// </summary>
        public static int ainet_GetMenuItemsCount(AinetMenuType type)
        {
            return GetEntries(type).Count;
        }

        /// <summary>
        /// Id of entry nIndex of a menu; a separator when out of range.
        /// </summary>
        public static AinetMenuID ainet_GetMenuItemsID(AinetMenuType type, int nIndex)
        {
            MenuEntry entry = GetEntry(type, nIndex);
            return entry != null ? entry.m_ID : AinetMenuID.AIMID_SEPARATOR;
        }

        /// <summary>
        /// Text of entry nIndex as a wide string the caller frees with ainet_FreeWideString;
        /// IntPtr.Zero for separators.
        /// </summary>
        public static IntPtr ainet_GetMenuItemsText(AinetMenuType type, int nIndex)
        {
            MenuEntry entry = GetEntry(type, nIndex);
            if (entry == null || entry.m_sEnglish == null)
            {
                return IntPtr.Zero;
            }
            bool bGerman = g_sProductLang.StartsWith("de", StringComparison.OrdinalIgnoreCase);
            return Marshal.StringToHGlobalUni(bGerman ? entry.m_sGerman : entry.m_sEnglish);
        }

        /// <summary>
        /// Icon path of entry nIndex; the entries have no icons, so always IntPtr.Zero.
        /// </summary>
        public static IntPtr ainet_GetMenuItemsImagePNG(AinetMenuType type, int nIndex)
        {
            return IntPtr.Zero;
        }

        /// <summary>
        /// Frees a string returned by this class; IntPtr.Zero is ignored.
        /// </summary>
        public static void ainet_FreeWideString(IntPtr pString)
        {
            Marshal.FreeHGlobal(pString);
        }

        /// <summary>
        /// Empties the file list of the next problem report.
        /// </summary>
        public static void ainet_ProblemReportClearFiles()
        {
            g_aReportFiles.Clear();
        }

        /// <summary>
        /// Adds a file to the next problem report.
        /// </summary>
        public static void ainet_ProblemReportAddFile(string sPath)
        {
            g_aReportFiles.Add(sPath);
        }

        /// <summary>
        /// Copies the report's files into a new folder "report_yyyyMMdd_HHmmss" under the log path.
        /// </summary>
        public static void ainet_ProblemReportSend(IntPtr hwnd)
        {
            string sFolder = Path.Combine(AshInetManager.GetLogPath(), "report_" + DateTime.Now.ToString("yyyyMMdd_HHmmss"));
            try
            {
                Directory.CreateDirectory(sFolder);
            }
            catch (Exception ex)
            {
                log.Exception(ex);
                return;
            }

            int nCopied = 0;
            foreach (string sFile in g_aReportFiles)
            {
                try
                {
                    File.Copy(sFile, Path.Combine(sFolder, Path.GetFileName(sFile)), true);
                    nCopied++;
                }
                catch (Exception ex)
                {
                    log.Warning("Problem report: " + sFile + " not copied: " + ex.Message);
                }
            }
            log.Info("Problem report with " + nCopied + " of " + g_aReportFiles.Count + " files saved in " + sFolder);
        }

        private static List<MenuEntry> GetEntries(AinetMenuType type)
        {
            List<MenuEntry> aEntries = new List<MenuEntry>();
            foreach (MenuEntry entry in g_aMenu)
            {
                if (entry.m_Type == type)
                {
                    aEntries.Add(entry);
                }
            }
            return aEntries;
        }

        private static MenuEntry GetEntry(AinetMenuType type, int nIndex)
        {
            List<MenuEntry> aEntries = GetEntries(type);
            return (nIndex >= 0 && nIndex < aEntries.Count) ? aEntries[nIndex] : null;
        }
    }
}
