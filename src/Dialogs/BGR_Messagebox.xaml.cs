/*
 * Builds a message dialog with a caption, a message, an icon chosen by MessageImage and either a
 * Yes/No or a single OK button set chosen by MessageButton. Callers construct it and then call
 * HandleShowModal, which blocks in ShowDialog and returns Result once the window closes.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;


namespace BGR.Dialogs
{
    public partial class BGR_Messagebox : Common.ChromelessWindow
    {
        public enum MessageImage { Information, Question, Warning, Error, Delete };
        public enum MessageButton { YesNo, OK };

        /// <summary>
        /// Result starts false, and within this class only OnYesButtonClick sets it to true, so
        /// closing the dialog any other way yields false.
        /// </summary>
        public bool Result { get; protected set; }
        private string m_sHelpID = "";

        public BGR_Messagebox(string sTitle, string sMessage, MessageImage mode, MessageButton buttons)
        {
            InitializeComponent();
            Result = false;
            Init();

            Owner = MainWindow.Instance;
            CenterOnParent(MainWindow.Instance);

            CaptionLabel.Content = sTitle;
            MessageTextBlock.Text = sMessage;

            string sBitmap = "";
            // Each MessageImage value maps to one pack-relative resource path, which is loaded as
            // the icon below.
            if (mode == MessageImage.Information) { sBitmap = "/Resources/messageBox_infoPic.png"; }
            if (mode == MessageImage.Question) { sBitmap = "/Resources/messageBox_questionPic.png"; }
            if (mode == MessageImage.Warning) { sBitmap = "/Resources/messageBox_warnPic.png"; }
            if (mode == MessageImage.Error) { sBitmap = "/Resources/messageBox_errorPic.png"; }
            if (mode == MessageImage.Delete) { sBitmap = "/Resources/messageBox_deletePic.png"; } 
            icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(sBitmap, UriKind.Relative));

            // YesNo hides the OK button; any other value hides Yes and No.
            if (buttons == MessageButton.YesNo) { OKButton.Visibility = Visibility.Collapsed ; }
            else { YesButton.Visibility = Visibility.Collapsed;  NoButton.Visibility = Visibility.Collapsed; }

            UpdateLayout();
        }

        public bool HandleShowModal()
        {
            ShowDialog();
            return Result;
        }

        private void OnYesButtonClick(object sender, System.EventArgs e)
        {
            DialogResult = true;
            Result = true;
            Close();
        }

        private void OnNoButtonClick(object sender, System.EventArgs e)
        {
            DialogResult = false;
            Result = false;
            Close();
        }

        private void HelpButton_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            MainWindow.Instance.ShowHelpByTopic(m_sHelpID);
        }
    }
}
