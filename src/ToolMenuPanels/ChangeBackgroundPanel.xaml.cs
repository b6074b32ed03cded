/*
 * A tool panel where the user picks how the background of the edited image is replaced (original,
 * transparent, blurred or a chosen image file), along with a color mode, transparency and blur
 * strength. setActionHandler must run first. It creates the bound data object, resets the
 * defaults, takes the live handler only in change-background mode, creates the debounce timer and
 * sends one forced update. After that, slider changes and most clicks restart a 250 ms timer, and
 * UpdatebackgroundAction runs only when the timer ticks, so a burst of changes yields one update.
 * ClosePanel drops the timer and handler, after which updates return early.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using BGR.classes;
using BGR.Controls;
using BGR.Dialogs;

using Ash_Lang2.Interop;
using BGR.classes.utils;
using Common.Logging.Classes;

namespace BGR.ToolMenuPanels
{
    public partial class ChangeBackroundPanel : UserControl, IImageEditorPanel
    {
        private readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Stays null unless the editor is in change-background mode and implements this interface.
        /// Updates and command buttons return early while it is null.
        /// </summary>
        private ILiveChangebackgroundActionHandler m_LiveChangebackgroundActionHandler = null;
        private DispatcherTimer m_Timer = null;
        /// <summary>
        /// Debounce delay in milliseconds. initControls sets it to 250 before setActionHandler
        /// creates the timer from it.
        /// </summary>
        private int m_nUpdateIntervall = 0;
        private int m_nTransparencyDefaultValue = 0;
        private int m_nBlurStrengthDefaultValue = 7;
        /// <summary>
        /// True while setActionHandler writes defaults, so UpdatebackgroundAction and the guarded
        /// click handlers ignore events fired during that time.
        /// </summary>
        private bool m_bBlocked = false;
        private Globals.bgMode m_BackgroundMode;
        private Globals.bgColorMode m_backgroundColorMode;
        /// <summary>
        /// Empty until the user confirms a file in the own-image dialog.
        /// </summary>
        private string m_sBackgroundImagePath = "";
        private ChangeBackgroundWindowData m_data = null;

        public ChangeBackroundPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run after m_data exists, because it writes the default transparency and blur into
        /// it. Any exception raised here is only logged.
        /// </summary>
        private void initControls()
        {
            BlurContentGrid.IsEnabled = false;
            ColorChangeContentGrid.IsEnabled = false;
            m_nUpdateIntervall = 250;

            try
            {
                // Snapping to ticks of 1 keeps transparency on whole numbers from 0 to 100 and
                // blur on whole numbers from 0 to 15.
                TransparencySlider.Minimum = 0.0;
                TransparencySlider.Maximum = 100f;
                TransparencySlider.SmallChange = 1.0;
                TransparencySlider.LargeChange = 1.0;
                TransparencySlider.TickFrequency = 1.0;
                TransparencySlider.IsSnapToTickEnabled = true;
          
                BlurSlider.Minimum = 0.0;
                BlurSlider.Maximum = 15.0f;
                BlurSlider.SmallChange = 1.0;
                BlurSlider.LargeChange = 1.0;
                BlurSlider.TickFrequency = 1.0;
                BlurSlider.IsSnapToTickEnabled = true;

                m_data.Transparency = m_nTransparencyDefaultValue;
                m_data.Blur = m_nBlurStrengthDefaultValue;
                m_BackgroundMode = Globals.bgMode.Transparent;
                m_backgroundColorMode = Globals.bgColorMode.Normal;
                m_sBackgroundImagePath = "";
            }
            catch (Exception e)
            {
                log.Exception(e);
            }
        }

        public void setActionHandler(IBaseImageEditor imageEditor, bool bReloadOldSettings)
        {
            InitializeComponent();

            // A new data object is made on each call and bound as the DataContext so the sliders
            // write into it. Its change event is what restarts the debounce timer.
            m_data = new ChangeBackgroundWindowData();
            m_data.PropertyChanged += this.dataPropertyChanged;
            this.DataContext = m_data;
            UpdateLayout();

            m_bBlocked = true;
            initControls();

            // The handler is replaced only in change-background mode. Otherwise the field keeps
            // its previous value, which is null on first use or after ClosePanel.
            if (imageEditor != null && imageEditor.EditorMode == Globals.editorMode.em_ChangeBackground)
            {
                m_LiveChangebackgroundActionHandler = imageEditor as ILiveChangebackgroundActionHandler;
            }

            // set default data
            m_data.Transparency = m_nTransparencyDefaultValue;
            m_data.Blur = m_nBlurStrengthDefaultValue;
            m_BackgroundMode = Globals.bgMode.Transparent;
            m_backgroundColorMode = Globals.bgColorMode.Normal;
            m_sBackgroundImagePath = "";

            // set default UI
            RadioButtonOriginal.IsChecked = false;
            RadioButtonTransparent.IsChecked = true;
            RadioButtonBlur.IsChecked = false;
            RadioButtonOwnImage.IsChecked = false;
            BlurContentGrid.IsEnabled = false;
            ColorChangeContentGrid.IsEnabled = false;

            // create update timer
            m_Timer = new DispatcherTimer();
            m_Timer.Interval = new TimeSpan(0, 0, 0, 0, m_nUpdateIntervall);
            m_Timer.Tick += this.dispatcherTimer_Tick;

            m_bBlocked = false;
            // Forced so the editor applies the transparent default at once instead of waiting for
            // a timer tick.
            UpdatebackgroundAction(true);
        }

        private void UpdatebackgroundAction(bool bForceBGUpdate)
        {
            if (m_bBlocked)
            {
                return;
            }

            if (m_LiveChangebackgroundActionHandler == null)
            {
                return;
            }

            // Transparency is rounded half up to an integer before it is sent. Timer ticks pass
            // false for the force flag, while setActionHandler passes true.
            int nResult = m_LiveChangebackgroundActionHandler.UpdatebackgroundAction(m_BackgroundMode, m_backgroundColorMode, m_sBackgroundImagePath, common.roundToInt(m_data.Transparency), m_data.Blur, true, bForceBGUpdate);
            handleShowError(nResult);
        }

        private void handleShowError(int nResult)
        {
            /* manage error */
            if (nResult < 0)
            {
                string title = Lang.@_("BGR.Information.Title", "Information");
                string message = Lang.@_("BGR.loadImageError", "Could not load the image. It is possible that the file format is not supported.");

                BGR_Messagebox Messagebox = new BGR_Messagebox(title, message, BGR_Messagebox.MessageImage.Information, BGR_Messagebox.MessageButton.OK);
                Messagebox.HandleShowModal();
            }
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (m_Timer != null)
            {
                // Stopping first means each restart leads to exactly one tick, followed by a
                // non-forced update.
                m_Timer.Stop();
            }

            UpdatebackgroundAction(false);
        }

        private void dataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // if user change the slider's set a delay up to 250ms to avoid performance problems. 
            if (m_Timer != null)
            {
                // Any property of the data restarts the timer. Because it is stopped before
                // starting, every change pushes the tick back by the full interval.
                m_Timer.Stop();
                m_Timer.Start();
            }
        }

        public void ClosePanel()
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer = null;
            }

            // m_data and its PropertyChanged subscription stay in place, but with the timer null
            // those changes no longer trigger anything.
            m_LiveChangebackgroundActionHandler = null;
        }

        private void RadioButtonBackground_Click(object sender, RoutedEventArgs e)
        {
            // The tag must parse as an integer. Values above 2 or below 0 become 0, so only bgMode
            // values 0 to 2 can come from these buttons.
            int nTag = int.Parse((sender as RadioButton).Tag.ToString());
            if (nTag > 2)
            {
                nTag = 0;
            }

            if (nTag < 0)
            {
                nTag = 0;
            }

            Globals.bgMode newMode = (Globals.bgMode)nTag;
            // Clicking the mode that is already active does nothing and leaves the timer alone.
            if (newMode == m_BackgroundMode)
            {
                return;
            }

            m_BackgroundMode = newMode;
            BlurContentGrid.IsEnabled = (m_BackgroundMode == Globals.bgMode.Blur);

            // All four buttons are set explicitly from the mode, and the color grid is enabled
            // only for Original, Blur and OwnImage.
            RadioButtonOwnImage.IsChecked = false;
            RadioButtonOriginal.IsChecked = (m_BackgroundMode == Globals.bgMode.Original);
            RadioButtonBlur.IsChecked = (m_BackgroundMode == Globals.bgMode.Blur);
            RadioButtonTransparent.IsChecked = (m_BackgroundMode == Globals.bgMode.Transparent);
            ColorChangeContentGrid.IsEnabled = (m_BackgroundMode == Globals.bgMode.Original || m_BackgroundMode == Globals.bgMode.Blur || m_BackgroundMode == Globals.bgMode.OwnImage);

            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer.Start();
            }
        }

        /// <summary>
        /// Asks the main window to upscale, but only after a live handler is set and outside
        /// initialization.
        /// </summary>
        private void ButtonResize4_Click(object sender, RoutedEventArgs e)
        {
            if (m_bBlocked)
            {
                return;
            }

            if (m_LiveChangebackgroundActionHandler == null)
            {
                return;  
            }

            MainWindow.Instance.HandleMainCommands(MainCommands.upscale);
        }

        private void RadioButtonBGColor_Click(object sender, RoutedEventArgs e)
        {
            if (m_bBlocked)
            {
                return;
            }

            if (m_LiveChangebackgroundActionHandler == null)
            {
                return;
            }

            // Uses the same clamping as the background buttons but allows 0 to 3, and the sender
            // must be a MainCommandsButton.
            int nTag = int.Parse((sender as MainCommandsButton).Tag.ToString());
            if (nTag > 3)
            {
                nTag = 0;
            }

            if (nTag < 0)
            {
                nTag = 0;
            }

            Globals.bgColorMode newMode = (Globals.bgColorMode)nTag;
            if (newMode == m_backgroundColorMode)
            {
                return;
            }

            m_backgroundColorMode = newMode;

            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer.Start();
            }
        }

        /// <summary>
        /// Click on an ovlButton. Check context of action and observe this.
        /// </summary>
        /// <param name="sender">Sender of CLick event</param>
        /// <param name="e">not used</param>
        private void OVL_ToolButton_Click(object sender, RoutedEventArgs e)
        {
            if (m_bBlocked)
            {
                return;
            }

            if (m_LiveChangebackgroundActionHandler == null)
            {
                return;
            }

            // Passes the button's own MainCommand to the main window.
            MainWindow.Instance.HandleMainCommands((sender as MainCommandsButton).MainCommand);
        }

        private void RadioButtonOwnImage_Click(object sender, RoutedEventArgs e)
        {
            // Saved so a cancelled dialog can restore the earlier mode. An earlier OwnImage is
            // kept only if its file still exists; otherwise the mode falls back to Transparent.
            Globals.bgMode backupMode = m_BackgroundMode;
            if (backupMode == Globals.bgMode.OwnImage)
            {
                backupMode = Globals.bgMode.Transparent;
                if (m_sBackgroundImagePath.Length > 0 && Peru.System.FileExists(Peru.Pathes.NativePathToUri(m_sBackgroundImagePath)))
                {
                    backupMode = Globals.bgMode.OwnImage;
                }
            }

            System.Windows.Forms.OpenFileDialog OpenFileDlg = new System.Windows.Forms.OpenFileDialog();
            OpenFileDlg.CheckFileExists = true;
            OpenFileDlg.CheckPathExists = true;
            // Opens in the folder last used for a background image, read from a stored setting.
            OpenFileDlg.InitialDirectory = MainWindow.Instance.LoadString(Globals.REG_CHANGEBACKGROUND_LASTFOLDER, "");
            OpenFileDlg.Multiselect = false;
            OpenFileDlg.ShowHelp = false;
            OpenFileDlg.Filter = MainWindow.Instance.GetSupportedFileExtensionsLoad();
            var result = OpenFileDlg.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                m_sBackgroundImagePath = OpenFileDlg.FileName;
                // remove the file name and store only the path
                MainWindow.Instance.StoreString(Globals.REG_CHANGEBACKGROUND_LASTFOLDER, m_sBackgroundImagePath.Substring(0, m_sBackgroundImagePath.Length - OpenFileDlg.SafeFileName.Length));
                m_BackgroundMode = Globals.bgMode.OwnImage;
            }
            else
            {
                m_BackgroundMode = backupMode;
            }

            // The UI is rebuilt from the resolved mode whether or not the dialog was confirmed,
            // and the timer restarts even after a cancel.
            BlurContentGrid.IsEnabled = (m_BackgroundMode == Globals.bgMode.Blur);
            ColorChangeContentGrid.IsEnabled = (m_BackgroundMode == Globals.bgMode.Original || m_BackgroundMode == Globals.bgMode.Blur || m_BackgroundMode == Globals.bgMode.OwnImage);
            RadioButtonOwnImage.IsChecked = (m_BackgroundMode == Globals.bgMode.OwnImage);
            RadioButtonOriginal.IsChecked = (m_BackgroundMode == Globals.bgMode.Original);
            RadioButtonBlur.IsChecked = (m_BackgroundMode == Globals.bgMode.Blur);
            RadioButtonTransparent.IsChecked = (m_BackgroundMode == Globals.bgMode.Transparent);

            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer.Start();
            }
        }

        /// <summary>
        /// not used
        /// </summary>
        public void sendUserCommand(Globals.EditorMessage message)
        {

        }

        /// <summary>
        /// Save image as...
        /// </summary>
        /// <param name="sender">Anything</param>
        /// <param name="e">Anything</param>
        private void ButtonSaveImage_Click(object sender, RoutedEventArgs e)
        {
            // Hands the export to the main window's command handling.
            MainWindow.Instance.HandleMainCommands(MainCommands.exportas);
        }

        /// <summary>
        /// open dropdownn menu
        /// </summary>
        /// <param name="sender">Anyting</param>
        /// <param name="e">Anything</param>
        private void ButtonDropDown_Click(object sender, RoutedEventArgs e)
        {
            // A new menu is built on each click and attached to the export button so it opens
            // anchored there. Both items go through the main window's shared context-menu handler.
            ContextMenu cMenu = new ContextMenu();

            MainCommandsMenuItem cm1 = new MainCommandsMenuItem();
            cm1.Header = Lang.@_("BGR.SaveImage", "Save image...");
            cm1.MainCommand = MainCommands.exportas;
            cm1.Click += new RoutedEventHandler(MainWindow.Instance.ContextMenuItem_Click);
            cMenu.Items.Add(cm1);

            MainCommandsMenuItem cm2 = new MainCommandsMenuItem();
            cm2.Header = Lang.@_("BGR.ExportToClipboard", "Copy image to clipboard");
            cm2.MainCommand = MainCommands.clipboard;
            cm2.Click += new RoutedEventHandler(MainWindow.Instance.ContextMenuItem_Click);
            cMenu.Items.Add(cm2);

            // Set Placement to Button directly.
            cMenu.PlacementTarget = ExportAsButton;
            ExportAsButton.ContextMenu = cMenu;
            cMenu.IsOpen = true;
        }

        private void Button_Back_Click(object sender, RoutedEventArgs e)
        {
            // Hands navigation back to the main window's wizard.
            MainWindow.Instance.HandleMainCommands(MainCommands.wizard_back);
        }

    }
}
