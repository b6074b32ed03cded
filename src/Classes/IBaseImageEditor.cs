using BGR.Interop.classes;
using BGR.ToolMenuPanels;

namespace BGR.classes
{
    /// <summary>
    /// Classes which supports the ImageEditor must supply this interface, to be able to work correctly together
    /// </summary>

    public interface IBaseImageEditor : IInputEventListener
    {
        /// <summary>
        /// A shortcut was activated, show it on the panel
        /// </summary>
        void ExecuteShortCut(string sCommand);

        /// <summary>
        /// Initializes the Editor
        /// </summary>
        /// <param name="editorPanel">the panel to use</param>
        void Init(IImageEditorPanel editorPanel);

        /// <summary>
        /// this function is called when the corresponding tool is switched off or another maineditormode is selected
        /// </summary>
        /// <returns>0 on success, -1 if not possible / if revert was forced / -2 if error</returns>
        int EndTool(bool bBreak);

        /// <summary>
        /// this function can be used to check the editing channel for changes and may offer to save them, when switching off
        /// </summary>
        /// <returns></returns>
        bool CloseAllowed();

        /// <summary>
        /// This function tries to get the actual image column count. may return 0 if not possible. Width is available anytime!
        /// </summary>
        /// <returns></returns>
        double getActualImageWidth();

        /// <summary>
        /// This function must be implemented by the specific child classes
        /// </summary>
        /// <param name="command"></param>
        /// <returns>0 success, -2 if error</returns>
        int HandleCommand(MainCommands command);

        /// <summary>
        /// This is used for providing the topic id of the specific mode  or subpanel
        /// </summary>
        /// <returns></returns>
        string GetHelpTopic();

        ///Property to query the current mode lateron
        Globals.editorMode EditorMode { get; }

    }

}
