// Stand-in for the maker's shared WPF framework: the framework's background worker.
using System.ComponentModel;

namespace Common
{
    /// <summary>
    /// A plain BackgroundWorker.
    /// </summary>
    public class AshBackgroundWorker : BackgroundWorker
    {
    }
}
