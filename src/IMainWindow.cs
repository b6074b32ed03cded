using BGR.classes;
using BGR.Interop;
using BGR.Interop.classes;
using BGR.ToolMenuPanels;
using System;
using System.Windows;
using ILog = Common.Logging.Interfaces.ILog;
using LogfileManager = Common.Logging.Classes.LogfileManager;

namespace BGR
{
    /// <summary>
    /// Adds help and resource access to the progress window contract.
    /// </summary>
    public interface IMainWindow : IProgressWindow
    {

        /// <summary>
        /// Picks the help topic itself, while ShowHelpByTopic takes one from the caller, such as
        /// IBaseImageEditor.GetHelpTopic.
        /// </summary>
        void ShowHelpAutomatic();
        /// <summary>
        /// shows help for a specific topic
        /// </summary>
        /// <param name="sHelpTopic"></param>
        void ShowHelpByTopic(string sHelpTopic);


        /// <summary>
        /// Load String from i.e
        /// </summary>
        /// <param name="sResourceName"></param>
        object loadResource(string sResourceName);
    }

    /// representates a function to get a binding for the toolmenue controls
    public delegate System.Windows.Data.Binding getBindingFromCommand(MainCommands command);
}
