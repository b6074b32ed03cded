// Stand-in for the maker's LangID2 library: a language id such as "de-de".
using System.Globalization;

namespace LangID2.Interop
{
    public class LanguageID
    {
        public LanguageID(string sFullID)
        {
            FullID = (sFullID ?? "").ToLowerInvariant();
        }

        /// <summary>
        /// The lower-case culture name, for example "en-us".
        /// </summary>
        public string FullID { get; private set; }

        /// <summary>
        /// The language of the Windows user interface.
        /// </summary>
        public static LanguageID SystemLanguageID
        {
            get { return new LanguageID(CultureInfo.CurrentUICulture.Name); }
        }
    }
}
