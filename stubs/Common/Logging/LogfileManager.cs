// Stand-in for the maker's shared framework: writes timestamped log lines to the current log file.
using System;
using System.Diagnostics;
using System.IO;
using Common.Logging.Interfaces;

namespace Common.Logging.Classes
{
    public class LogfileManager
    {
        private static readonly LogfileManager g_Instance = new LogfileManager();
        private readonly object m_Lock = new object();

        public static LogfileManager Instance
        {
            get { return g_Instance; }
        }

        /// <summary>
        /// The file lines are appended to; null until the application initialises its log folder.
        /// </summary>
        internal string LogFile { get; set; }

        /// <summary>
        /// A logger named after the class that asks for it.
        /// </summary>
        public ILog GetCurrentClassLogger()
        {
            Type caller = new StackFrame(1, false).GetMethod()?.DeclaringType;
            return new ClassLogger(this, caller != null ? caller.FullName : "");
        }

        internal void Write(string sLevel, string sClass, string sMessage)
        {
            string sLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + sLevel + " " + sClass + ": " + sMessage;
            Debug.WriteLine(sLine);
            string sFile = LogFile;
            if (sFile == null)
            {
                return;
            }
            lock (m_Lock)
            {
                try
                {
                    File.AppendAllText(sFile, sLine + Environment.NewLine);
                }
                catch (IOException)
                {
                }
            }
        }

        private class ClassLogger : ILog
        {
            private readonly LogfileManager m_Manager;
            private readonly string m_sClass;

            public ClassLogger(LogfileManager manager, string sClass)
            {
                m_Manager = manager;
                m_sClass = sClass;
            }

            public void Info(string sMessage) { m_Manager.Write("INFO", m_sClass, sMessage); }
            public void Warning(string sMessage) { m_Manager.Write("WARN", m_sClass, sMessage); }
            public void Error(string sMessage) { m_Manager.Write("ERROR", m_sClass, sMessage); }
            public void Exception(Exception ex) { m_Manager.Write("EXCEPTION", m_sClass, ex.ToString()); }
        }
    }
}
