// Stand-in for the maker's Peru library: conversions between native paths and file: URIs.
using IOPath = System.IO.Path;

namespace Peru
{
    public static class Pathes
    {
        /// <summary>
        /// An empty or unusable path gives a Uri with empty text instead of throwing.
        /// </summary>
        public static Uri NativePathToUri(string sPath)
        {
            global::System.Uri uri;
            if (string.IsNullOrEmpty(sPath) || !global::System.Uri.TryCreate(IOPath.GetFullPath(sPath), global::System.UriKind.Absolute, out uri))
            {
                return new Uri("");
            }
            return new Uri(uri.AbsoluteUri);
        }

        /// <summary>
        /// The local path of a file: URI; empty for an empty or non-file URI.
        /// </summary>
        public static string UriToNativePath(Uri uri)
        {
            global::System.Uri sysUri;
            if (uri == null || !global::System.Uri.TryCreate(uri.ToString(), global::System.UriKind.Absolute, out sysUri) || !sysUri.IsFile)
            {
                return "";
            }
            return sysUri.LocalPath;
        }

        public static bool HasParentFolder(Uri uri)
        {
            string sPath = UriToNativePath(uri);
            return sPath.Length > 0 && !string.IsNullOrEmpty(IOPath.GetDirectoryName(sPath));
        }

        public static Uri GetParentFolderUri(Uri uri)
        {
            return HasParentFolder(uri) ? NativePathToUri(IOPath.GetDirectoryName(UriToNativePath(uri))) : new Uri("");
        }

        public static bool HasFilename(Uri uri)
        {
            return GetFilename(uri).Length > 0;
        }

        public static string GetFilename(Uri uri)
        {
            return IOPath.GetFileName(UriToNativePath(uri));
        }

        public static string GetFileNameWithoutExtension(Uri uri)
        {
            return IOPath.GetFileNameWithoutExtension(UriToNativePath(uri));
        }
    }
}
