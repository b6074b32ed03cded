/*
 * Shows a modal-style window owned by and centred on the main window, with a caption and message
 * taken from the two constructor arguments.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace BGR.Dialogs
{
    public partial class BGR_InstallDependenciesDialog : Common.ChromelessWindow
    {
        public BGR_InstallDependenciesDialog(string sTitle, String sMessage)
        {
            InitializeComponent();
            Init();

            Owner = MainWindow.Instance;
            CenterOnParent(MainWindow.Instance);

            CaptionLabel.Content = sTitle;
            MessageTextBlock.Text = sMessage;

            UpdateLayout();
        }
    }
}
