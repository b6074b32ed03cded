using BGR.classes;
using System.Windows.Controls;

namespace BGR.ToolMenuPanels
{
    /// <summary>
    /// Any Implemented Panel will support this basic interface
    /// </summary>
    public interface IImageEditorPanel
    {
        /// <summary>
        /// generic command: closes the panel
        /// </summary>
        void ClosePanel();

        /// <summary>
        /// initializes the specific panel handler with specific Imagedata or callback points to another usercontrol
        /// </summary>
        /// <param name="bReloadOldSettings">if true reload the properties stored on last closing</param>
        void setActionHandler(IBaseImageEditor imageEditor, bool bReloadOldSettings);

        /// <summary>
        /// Sending a command from UserScroller to the panel
        /// </summary>
        void sendUserCommand(Globals.EditorMessage message);
    }
}
