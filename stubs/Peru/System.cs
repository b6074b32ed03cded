// Stand-in for the maker's Peru library: file system checks, screen information and debug output.
namespace Peru
{
    public static class System
    {
        public static bool FileExists(Uri uri)
        {
            string sPath = Pathes.UriToNativePath(uri);
            return sPath.Length > 0 && global::System.IO.File.Exists(sPath);
        }

        public static bool FolderExists(Uri uri)
        {
            string sPath = Pathes.UriToNativePath(uri);
            return sPath.Length > 0 && global::System.IO.Directory.Exists(sPath);
        }
    }

    public static class SystemInformation
    {
        /// <summary>
        /// The primary screen; its Bounds are in pixels.
        /// </summary>
        public static global::System.Windows.Forms.Screen GetPrimaryMonitorInformation()
        {
            return global::System.Windows.Forms.Screen.PrimaryScreen;
        }
    }

    public static class Debug
    {
        public static void WriteLine(string sText)
        {
            global::System.Diagnostics.Debug.WriteLine(sText);
        }
    }
}
