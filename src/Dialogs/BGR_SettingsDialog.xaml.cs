/*
 * Edits the general options in a modal dialog. The constructor reads each value with
 * BGRApp.Instance.LoadInt into the public properties, sets the window itself as DataContext and
 * fills the captions through Lang._. OK writes the properties back with StoreInt, logs what was
 * stored and closes with result 1, while Cancel closes with 0. HandleShowModal blocks in
 * ShowDialog and returns that result.
 */
using System;
using System.Windows;
using Ash_Lang2.Interop;
using BGR.classes;
using BGR.Interop.classes;
using ILog = Common.Logging.Interfaces.ILog;
using LogfileManager = Common.Logging.Classes.LogfileManager;

namespace BGR.Dialogs
{
    /// <summary>
    /// General options: JPEG quality, mouse wheel direction and the object detection thresholds.
    /// The values are read from and stored under the Globals.REG_* names, with the defaults the
    /// rest of the program reads them with.
    /// </summary>
    public partial class BGR_SettingsDialog : Common.ChromelessWindow
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Held as doubles but stored as int: OK truncates, so a JPEG quality of 87.9 is saved as
        /// 87.
        /// </summary>
        public double JpegQuality { get; set; }
        public bool InvertMouseWheel { get; set; }
        public double ForegroundThreshold { get; set; }
        public double BackgroundThreshold { get; set; }
        public double ErodeSize { get; set; }

        /// <summary>
        /// Stays 0 unless OK runs, so closing the window any other way reports a cancel.
        /// </summary>
        private int m_nResult = 0;

        public BGR_SettingsDialog()
        {
            // LoadInt returns the default when the value is missing, is not a number, or no
            // registry key is set yet, so a first run shows quality 100, thresholds 200 and erode
            // size 10.
            JpegQuality = BGRApp.Instance.LoadInt(Globals.REG_JPEGQUALITY, 100);
            InvertMouseWheel = BGRApp.Instance.LoadInt(Globals.REG_INVERTMOUSEWHEEL, 0) != 0;
            ForegroundThreshold = BGRApp.Instance.LoadInt(Globals.REG_ForegroundThreshold, 200);
            BackgroundThreshold = BGRApp.Instance.LoadInt(Globals.REG_BackgroundThreshold, 200);
            ErodeSize = BGRApp.Instance.LoadInt(Globals.REG_ErodeSize, 10);

            InitializeComponent();
            Init();
            // These auto-properties raise no change event, so they are filled before DataContext
            // is assigned; values set later would not reach bindings.
            DataContext = this;

            Owner = MainWindow.Instance;
            CenterOnParent(MainWindow.Instance);

            Title = Lang._("BGR.Settings.Title", "General options");
            CaptionLabel.Content = Title;
            JpegQualityLabel.Content = Lang._("BGR.Settings.JpegQuality", "JPEG quality (1-100):");
            InvertMouseWheelCheckBox.Content = Lang._("BGR.Settings.InvertMouseWheel", "Invert mouse wheel");
            ForegroundThresholdLabel.Content = Lang._("BGR.Settings.ForegroundThreshold", "Foreground threshold (0-200):");
            BackgroundThresholdLabel.Content = Lang._("BGR.Settings.BackgroundThreshold", "Background threshold (0-200):");
            ErodeSizeLabel.Content = Lang._("BGR.Settings.ErodeSize", "Erode size (0-10):");
            HelpButton.Content = Lang._("BGR.CMainWindow.MenuHelp.Help", "Help");
            CancelButton.Content = Lang._("BGR.Settings.Cancel", "Cancel");
        }

        /// <summary>
        /// Shows the dialog modally; 1 when OK stored the values, 0 when it was cancelled.
        /// </summary>
        public int HandleShowModal()
        {
            ShowDialog();
            return m_nResult;
        }

        /// <summary>
        /// Writes the stored settings to the log.
        /// </summary>
        public static void LogSettings()
        {
            // Reads back from the store rather than from the properties, so the log shows what was
            // actually saved; a failed store shows the old or default value.
            log.Info("Settings: jpegQuality=" + BGRApp.Instance.LoadInt(Globals.REG_JPEGQUALITY, 100)
                + " invertMousewheel=" + BGRApp.Instance.LoadInt(Globals.REG_INVERTMOUSEWHEEL, 0)
                + " fgThreshold=" + BGRApp.Instance.LoadInt(Globals.REG_ForegroundThreshold, 200)
                + " bgThreshold=" + BGRApp.Instance.LoadInt(Globals.REG_BackgroundThreshold, 200)
                + " erodeSize=" + BGRApp.Instance.LoadInt(Globals.REG_ErodeSize, 10));
        }

        private void OnOKButtonClick(object sender, RoutedEventArgs e)
        {
            BGRApp.Instance.StoreInt(Globals.REG_JPEGQUALITY, (int)JpegQuality);
            BGRApp.Instance.StoreInt(Globals.REG_INVERTMOUSEWHEEL, InvertMouseWheel ? 1 : 0);
            BGRApp.Instance.StoreInt(Globals.REG_ForegroundThreshold, (int)ForegroundThreshold);
            BGRApp.Instance.StoreInt(Globals.REG_BackgroundThreshold, (int)BackgroundThreshold);
            BGRApp.Instance.StoreInt(Globals.REG_ErodeSize, (int)ErodeSize);
            // Runs after all five writes, so the logged line includes them.
            LogSettings();

            m_nResult = 1;
            // Setting DialogResult closes the window, and ShowDialog returns to HandleShowModal.
            DialogResult = true;
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs e)
        {
            m_nResult = 0;
            DialogResult = false;
        }

        private void OnHelpButtonClick(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.ShowHelpByTopic(Globals.HelpIDSettings);
        }
    }
}
