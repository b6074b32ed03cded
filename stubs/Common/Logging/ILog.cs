// Stand-in for the maker's shared framework: the logger interface every class of the program holds.
using System;

namespace Common.Logging.Interfaces
{
    public interface ILog
    {
        void Info(string sMessage);
        void Warning(string sMessage);
        void Error(string sMessage);
        void Exception(Exception ex);
    }
}
