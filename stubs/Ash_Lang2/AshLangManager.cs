// Stand-in for the maker's Ash_Lang2 translation library: registered language modules and the current language.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LangID2.Interop;

namespace Ash_Lang2
{
    /// <summary>
    /// Keeps the modules registered with AddEx and the texts of the current language, read from the
    /// files "&lt;module&gt;.&lt;language id&gt;.lng" (UTF-8 lines "id=text", "\n" for a line break).
    /// </summary>
    public static class AshLangManager
    {
        private static readonly List<KeyValuePair<string, string>> g_aModules = new List<KeyValuePair<string, string>>();
        private static readonly Dictionary<string, string> g_Texts = new Dictionary<string, string>();
        private static LanguageID g_CurrentLanguage = new LanguageID("en-us");

        /// <summary>
        /// Raised after the current language changed and its texts were loaded.
        /// </summary>
        internal static event Action LanguageChanged;

        public static LanguageID CurrentLanguage
        {
            get { return g_CurrentLanguage; }
            set
            {
                g_CurrentLanguage = value ?? new LanguageID("en-us");
                loadTexts();
                LanguageChanged?.Invoke();
            }
        }

        /// <summary>
        /// Registers a module whose language files lie in the folder given as a file: URI.
        /// </summary>
        public static void AddEx(string sFolderUri, string sModule)
        {
            string sFolder = sFolderUri;
            Uri uri;
            if (Uri.TryCreate(sFolderUri, UriKind.Absolute, out uri) && uri.IsFile)
            {
                sFolder = uri.LocalPath;
            }
            g_aModules.Add(new KeyValuePair<string, string>(sFolder, sModule));
            loadModule(sFolder, sModule);
        }

        /// <summary>
        /// The current language's text for the id, or null when no module has it.
        /// </summary>
        internal static string GetText(string sId)
        {
            string sText;
            return g_Texts.TryGetValue(sId, out sText) ? sText : null;
        }

        private static void loadTexts()
        {
            g_Texts.Clear();
            foreach (KeyValuePair<string, string> module in g_aModules)
            {
                loadModule(module.Key, module.Value);
            }
        }

        private static void loadModule(string sFolder, string sModule)
        {
            string sFile = Path.Combine(sFolder, sModule + "." + g_CurrentLanguage.FullID + ".lng");
            if (!File.Exists(sFile))
            {
                return;
            }

            foreach (string sLine in File.ReadAllLines(sFile, Encoding.UTF8))
            {
                int nPos = sLine.IndexOf('=');
                if (nPos > 0)
                {
                    g_Texts[sLine.Substring(0, nPos).Trim()] = sLine.Substring(nPos + 1).Replace("\\n", "\n");
                }
            }
        }
    }
}
