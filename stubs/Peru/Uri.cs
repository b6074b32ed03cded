// Stand-in for the maker's Peru library: a URI over the file: scheme, kept as its text.
namespace Peru
{
    /// <summary>
    /// Holds a URI as text ("file:///C:/folder/name.png"); an empty text is allowed and names no file.
    /// </summary>
    public class Uri
    {
        private readonly string m_sUri;

        public Uri(string sUri)
        {
            m_sUri = sUri ?? "";
        }

        /// <summary>
        /// The scheme ("file"), or null when the text is no absolute URI.
        /// </summary>
        public string Scheme
        {
            get
            {
                global::System.Uri uri;
                return global::System.Uri.TryCreate(m_sUri, global::System.UriKind.Absolute, out uri) ? uri.Scheme : null;
            }
        }

        public string Filename
        {
            get { return Pathes.GetFilename(this); }
        }

        public Uri ParentFolderURI
        {
            get { return Pathes.GetParentFolderUri(this); }
        }

        public override string ToString()
        {
            return m_sUri;
        }
    }
}
