// Stand-in for the program's image engine: the window that shows progress around long calls.
namespace BGR.Interop.classes
{
    /// <summary>
    /// Implemented by the main window; the engine's "Threaded" calls show progress around their work.
    /// </summary>
    public interface IProgressWindow
    {
        /// <summary>
        /// Shows (true) or hides (false) the progress indicator.
        /// </summary>
        void ShowProgress(bool bProgressVisible);
    }
}
