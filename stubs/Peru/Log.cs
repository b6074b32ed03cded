// Stand-in for the maker's Peru library: the global native log manager and its level.
namespace Peru
{
    public class Log
    {
        public enum LogLevel
        {
            Debug,
            Info,
            Warning,
            Error,
        }

        public LogLevel MinLogLevel { get; set; } = LogLevel.Info;
    }

    public static class LogManager
    {
        private static readonly Log g_Log = new Log();
        private static readonly global::System.Runtime.InteropServices.GCHandle g_Handle = global::System.Runtime.InteropServices.GCHandle.Alloc(g_Log);

        public static Log Instance
        {
            get { return g_Log; }
        }

        /// <summary>
        /// A handle to the global log, which the engine keeps as its proxy log manager.
        /// </summary>
        public static global::System.IntPtr GetGlobalLogmanagerInstancePtr()
        {
            return global::System.Runtime.InteropServices.GCHandle.ToIntPtr(g_Handle);
        }
    }
}
