/*
 * Shows one of two tool panels, mask editing or background change, and keeps two radio buttons in
 * step with it. m_ActualTool holds the command whose panel is open. switchToToolMenu closes the
 * open panel before switching, while switchToToolMenuInternal only updates the buttons and grid
 * visibility. Clicks and wizard steps go through MainWindow.Instance.ChangeEditorModeByCommand,
 * which reports back through bClear.
 */
using BGR.classes;
using BGR.Interop.classes;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ILog = Common.Logging.Interfaces.ILog;
using LogfileManager = Common.Logging.Classes.LogfileManager;
using ToolMenuPanels = BGR.ToolMenuPanels;

namespace BGR.Controls
{
    /// <summary>
    /// Interaktionslogik für ToolMenu.xaml
    /// </summary>
    public partial class toolMenu : UserControl
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        public toolMenu()
        {
            InitializeComponent();
            // initControls uses the XAML elements created by InitializeComponent, so this order
            // must stay.
            initControls();
            m_ActualTool = MainCommands.none;
        }

        protected void initControls()
        {
            radioButtonForeground.IsChecked = false;
            radioButtonBackground.IsChecked = false;
            // The bindings depend on MainWindow.Instance, so they are set only at run time and not
            // in the designer.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                radioButtonForeground.SetBinding(IsEnabledProperty, MainWindow.Instance.getBindingFromCommand(MainCommands.editor_maskedit));
                radioButtonBackground.SetBinding(IsEnabledProperty, MainWindow.Instance.getBindingFromCommand(MainCommands.editor_changeBackground));
            }
            maskeditgrid.Visibility = Visibility.Collapsed;
            changebackgroundgrid.Visibility = Visibility.Collapsed;
            m_ActualTool = MainCommands.none;
        }

        protected void switchToToolMenuInternal(MainCommands mainCommand)
        {
            m_ActualTool = mainCommand;
            // Every flag and visibility derives from m_ActualTool alone, so MainCommands.none
            // unchecks both buttons and collapses both grids.
            radioButtonForeground.IsChecked = (m_ActualTool == MainCommands.editor_maskedit);
            radioButtonBackground.IsChecked = (m_ActualTool == MainCommands.editor_changeBackground);
            maskeditgrid.Visibility = (m_ActualTool == MainCommands.editor_maskedit) ? Visibility.Visible : Visibility.Collapsed;
            changebackgroundgrid.Visibility = (m_ActualTool == MainCommands.editor_changeBackground) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// switch to the menu assigned to this command _if_ the actual toolmenu is different
        /// </summary>
        /// <param name="mainCommand"></param>
        public void switchToToolMenu(MainCommands mainCommand)
        {
            log.Info("display ToolMenu: " + mainCommand.ToString());
            if (m_ActualTool == mainCommand)
                return;
            ///this forces a close on any panels displayed
            closeAllPanels();
            switchToToolMenuInternal(mainCommand);
        }

        public ToolMenuPanels.IImageEditorPanel getAndActivateItem(MainCommands command)
        {
            // For editor_changeBackground, this shows the background grid and returns
            // changebackgroundpanel. Any other non-editor command closes both panels and returns
            // null.
            switchToToolMenu(command);
            if (command == MainCommands.editor_maskedit)
                return maskeditpanel;
            if (command == MainCommands.editor_changeBackground)
                return changebackgroundpanel;
            //we return null here, but we should not get null, since the image editor checks
            //which tool is required!
            return null;
        }

        /// <summary>
        /// close all panels before switching to another mode by menu
        /// </summary>
        public void closeAllPanels()
        {
            // Only the panel of the current tool gets ClosePanel; afterwards m_ActualTool is none.
            if (m_ActualTool == MainCommands.editor_maskedit)
                maskeditpanel.ClosePanel();
            if (m_ActualTool == MainCommands.editor_changeBackground)
                changebackgroundpanel.ClosePanel();
            switchToToolMenuInternal(MainCommands.none);
        }

        private MainCommands m_ActualTool;

        ///this is the default hander for all Maincommand radiobuttons
        private void radioButtontoolgroup_Click(object sender, RoutedEventArgs e)
        {
            MainCommandsRadioButton btn = sender as MainCommandsRadioButton;
            bool bClear = false;
            MainWindow.Instance.ChangeEditorModeByCommand(btn.MainCommand, true, ref bClear);
            // When bClear comes back true, the buttons and grids are reapplied from m_ActualTool,
            // undoing the check state the click just set.
            if (bClear)
                switchToToolMenuInternal(m_ActualTool);
        }

        public void DoWizardAction(MainCommands command)
        {
            bool bClear = false;
            ///as the wizard buttons mimic
            MainCommands convCommand = ((command == MainCommands.wizard_next) ? MainCommands.editor_changeBackground : MainCommands.editor_maskedit);
            MainWindow.Instance.ChangeEditorModeByCommand(convCommand, true, ref bClear);
            // Here the view follows the new command only while bClear stays false, the opposite
            // test to the click handler.
            if (!bClear)
                switchToToolMenuInternal(convCommand);
        }

    }
}
