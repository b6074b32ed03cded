/*
 * Runs one image-editing session: it loads a picture from the open dialog, a file drop or the
 * startup file command into m_ActualImage, starts the mask editor and its initial automatic
 * cutout, and shows the result in mainView. Menu items, buttons and shortcuts all reach
 * HandleMainCommands, which tries direct UI commands first, then editor mode switches, and finally
 * doMainCommand, which chooses the online module, the active editor or the image processor by the
 * command's prefix bits. Long image commands run on a background worker between ShowProgress(true)
 * and ShowProgress(false), and the tool lock set by ShowProgress blocks file loading in the
 * meantime. The static Instance is set in the constructor and is used by helpers such as the
 * browse dialog. Window geometry is read from BGRApp's settings store at initialization and
 * written back in Window_Closing, which also asks about saving and can be vetoed by the active
 * editor.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;

using WpfAnimatedGif;

using Common.Logging.Interfaces;
using Common.Logging.Classes;

using BGR.classes;
using BGR.Interop.classes;
using BGR.ToolMenuPanels;
using System.Threading;
using BGR.Dialogs;
using Peru;
using static BGR.classes.utils.common;

using System.Runtime.InteropServices;
using Ash_Lang2.Interop;

using OperatingSystem =System.OperatingSystem;
using System.Windows.Media.TextFormatting;
using System.Windows.Media.Effects;
using BGR.Controls;

using Ash_Inet;
using System.Windows.Controls.Primitives;
using BGR.classes.utils;

namespace BGR
{
    /// <summary>
    /// Interaction logic forMainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IMainWindow, IProgressWindow, INotifyPropertyChanged
    {
        #region private members
        /// <summary>
        /// Class logger, used for command tracing and for logging the exceptions that the many
        /// catch blocks swallow.
        /// </summary>
        private Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
        /// <summary>
        /// Created and initialized in the constructor; the binding getters below return null only
        /// if it is missing, and HandleUpdateEnableControls pushes the current flags into it.
        /// </summary>
        private EnableStateMonitor m_EnableStateMonitor;
        /// <summary>
        /// The running editor (mask or background); null means mainView receives input directly.
        /// Set only in handleStartEditorModule and cleared in endActualEditor.
        /// </summary>
        private IBaseImageEditor m_ActualEditor;
        /// <summary>
        /// Set from CheckFirstStart in Window_Loaded; true only on the run where the stored
        /// first-start value was still non-zero.
        /// </summary>
        private bool m_bIsfirstStart;

        /// <summary>
        /// Static reference behind Instance, assigned in the constructor before InitializeComponent
        /// and cleared by the finalizer.
        /// </summary>
        private static MainWindow g_MainWindow;
        /// <summary>
        /// Guards Window_ContentRendered so its startup sequence runs at most once even if
        /// ContentRendered is raised again.
        /// </summary>
        private bool m_bShownHandled;

        /// <summary>
        /// True while ShowProgress(true) is in effect; setNewFile, HandleBrowseFile,
        /// addFilesViaDrop and the startup file open all stop while it is set.
        /// </summary>
        private bool m_bGenericToolsLocked;
        /// <summary>
        /// Created lazily by AshInetInteropWindow and reused, so SendReport always gets the same
        /// helper for this window.
        /// </summary>
        private WindowInteropHelper m_ashInetWindowInteropHelper;
        /// <summary>
        /// Image processor for the loaded file; the window owns it and releases it only through
        /// deleteActualImageObject, which disposes it and sets it to null.
        /// </summary>
        private BGR_ImageProcessorObject m_ActualImage;
        /// <summary>
        /// Created on first StartCloseTimer call and reused; its Tick handler stops it and calls
        /// Close once per start.
        /// </summary>
        private System.Windows.Forms.Timer m_RecloseTimer;
        /// <summary>
        /// Construction time in ticks; Window_Closing postpones closing while less than ten seconds
        /// have passed since this value.
        /// </summary>
        private long m_StartTimeTicks;
        #endregion

        /// <summary>
        /// Null until the first MainWindow has been constructed; set again by each later
        /// constructor call.
        /// </summary>
        public static MainWindow Instance
        {
            get
            {
                return g_MainWindow;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Order matters here: the enable-state monitor and g_MainWindow exist before
        /// InitializeComponent, so Instance and the binding getters already work while the XAML
        /// content is built.
        /// </summary>
        public MainWindow()
        {
            // The three return values are not used; the calls only pass these keys with their
            // default texts to Lang.
            Lang._("BGR.FirstPoint", "1.");
            Lang._("BGR.SecondPoint", "2.");
            Lang._("BGR.ThirdPoint", "3.");

            m_bGenericToolsLocked = false;
            m_bIsfirstStart = false;
            // Start time for the minimum run time check in Window_Closing.
            m_StartTimeTicks = DateTime.Now.Ticks;

            m_EnableStateMonitor = new EnableStateMonitor();
            m_EnableStateMonitor.Init();

            g_MainWindow = this;

            InitializeComponent();

            // Hidden until ShowProgress plays its show storyboard.
            mainPictureProgressIndicator.Visibility = Visibility.Collapsed;
            Loaded += MainWindow_Loaded;

            Title = BGRemover.Codeman.ApplicationName;
            dragFilesHere.Init();
            // Tool menu starts collapsed with an auto-sized column; setNewFile and
            // handleStartEditorModule widen the column to 335 px when an image or editor appears,
            // and closeMenusGoBackToMainView returns it to this state.
            MainWindowToolMenu.Visibility = Visibility.Collapsed;
            toolgroupColumn.Width = GridLength.Auto;
        }

        /// <summary>
        /// Clears the static Instance when this window is finalized.
        /// </summary>
        ~MainWindow()
        {
            g_MainWindow = null;
        }

        /// <summary>
        /// Raises PropertyChanged only when there are subscribers.
        /// </summary>
        private void propertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// On monitors lower than 800 (as measured by common.GetMonitorHeight) the minimum size
        /// limits are dropped and the height set to 750 so the window can fit.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (common.GetMonitorHeight() < 800)
            {
                MinHeight = 0;
                MinWidth = 0;
                Height = 750;
            }
        }
        /// <summary>
        /// Restores the stored window rectangle; defaults are the primary screen's working-area
        /// origin, 1024 x 768, and maximized (stored value 1). Any exception leaves the size and
        /// position from XAML.
        /// </summary>
        private void Window_Initialized(object sender, EventArgs e)
        {
            try
            {
                int nX = BGRApp.Instance.LoadInt(Globals.REG_WINDOW_RECT_X, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left);
                int nY = BGRApp.Instance.LoadInt(Globals.REG_WINDOW_RECT_Y, System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top);
                int nWidth = BGRApp.Instance.LoadInt(Globals.REG_WINDOW_RECT_WIDTH, 1024);
                int nHeight = BGRApp.Instance.LoadInt(Globals.REG_WINDOW_RECT_HEIGHT, 768);
                bool bMaximized = BGRApp.Instance.LoadInt(Globals.REG_WINDOW_MAXIMIZED, 1) != 0;

                // Clips the loaded rectangle to the screen that holds its top-left corner, or
                // resets it when no screen does.
                correctWindowCoordinates(ref nX, ref nY, ref nWidth, ref nHeight);

                Left = nX;
                Top = nY;
                Width = nWidth;
                Height = nHeight;

                if (bMaximized)
                {
                    WindowState = WindowState.Maximized;
                }
            }
            catch (Exception)
            {
            }

            // Skipped in the designer so the localized tooltip is only attached at run time.
            if (DesignerProperties.GetIsInDesignMode(this) == false)
            {
                mainPictureProgressIndicator.ToolTip = Lang._to("BGR.MainWindow.ClickToAbort", "Click here to abort", mainPictureProgressIndicator, FrameworkElement.ToolTipProperty);
            }
        }

        /// <summary>
        /// Looks for the first screen whose bounds contain the top-left point and shortens width
        /// and height so the window ends at that screen's working area. Example: x = 1500 on a
        /// screen whose working area ends at 1920 turns a stored width of 1024 into 420. Position
        /// is not moved in that case. If no screen contains the point, for instance after a monitor
        /// was removed, the window is placed at the primary working-area origin at 1024 x 768.
        /// </summary>
        private void correctWindowCoordinates(ref int nX, ref int nY, ref int nWidth, ref int nHeight)
        {
            System.Windows.Forms.Screen[] aScreens = System.Windows.Forms.Screen.AllScreens;
            foreach (System.Windows.Forms.Screen actScreen in aScreens)
            {
                if (actScreen.Bounds.Contains(nX, nY))
                {
                    nWidth = Math.Min(nWidth, actScreen.WorkingArea.Right - nX);
                    nHeight = Math.Min(nHeight, actScreen.WorkingArea.Bottom - nY);
                    return;
                }
            }
            nX = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left;
            nY = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top;
            nWidth = 1024;
            nHeight = 768;
        }

        /// <summary>
        /// One helper per window, created on first use; SendReport takes its handle via
        /// EnsureHandle.
        /// </summary>
        public WindowInteropHelper AshInetInteropWindow
        {
            get
            {
                if (m_ashInetWindowInteropHelper == null)
                {
                    m_ashInetWindowInteropHelper = new System.Windows.Interop.WindowInteropHelper(this);
                }
                return m_ashInetWindowInteropHelper;
            }
        }

        #region enable state binding & handling
        /// <summary>
        /// This getter and the three below hand out bindings from the enable-state monitor and
        /// return null only when the monitor does not exist.
        /// </summary>
        public Binding GetMaskEditorHasResetEnabledBinding()
        {
            if (m_EnableStateMonitor == null)
            {
                return null;
            }

            return m_EnableStateMonitor.GetMaskEditorHasResetEnabledBinding();
        }
        public Binding GetMaskEditorHasChangesBinding()
        {
            if (m_EnableStateMonitor == null)
            {
                return null;
            }

            return m_EnableStateMonitor.GetMaskEditorHasChangesBinding();
        }

        public Binding GetStartScreenVisibilityBinding()
        {
            if (m_EnableStateMonitor == null)
            {
                return null;
            }
            return m_EnableStateMonitor.GetStartScreenVisibilityBinding();
        }

        /// <summary>
        /// Gives the binding that tracks the enable state of the given command, as kept by the
        /// enable-state monitor.
        /// </summary>
        public Binding getBindingFromCommand(MainCommands command)
        {
            if (m_EnableStateMonitor == null)
            {
                return null;
            }

            return m_EnableStateMonitor.getBindingFromCommand(command);
        }
        #endregion
        #region progress handling
        /// <summary>
        /// Calls must come in pairs: true locks the generic tools, centers the indicator and starts
        /// the start and show storyboards; false plays hide and end and unlocks. doMainCommand
        /// shows progress before starting its worker and hides it in the completion handler.
        /// </summary>
        public void ShowProgress(bool bProgressVisible)
        {
            if (bProgressVisible)
            {
                LockGenerictools(true);
                mainViewProgressIndicator.VerticalAlignment = VerticalAlignment.Center;
                mainViewProgressIndicator.Margin = new Thickness(0);

                // The picture indicator ignores clicks while the progress runs, and the cursor is
                // set to the plain arrow.
                mainPictureProgressIndicator.IsHitTestVisible = false;
                mainPictureProgressIndicator.Cursor = Cursors.Arrow;

                // Forces a layout pass so the new alignment and margin are in place before the
                // storyboards begin.
                mainPictureProgressIndicator.UpdateLayout();
                BeginStoryboard((Storyboard)Resources["startProgressIndicator"]);
                BeginStoryboard((Storyboard)Resources["ShowMainProgressIndicator"]);
            }
            else
            {
                BeginStoryboard((Storyboard)Resources["HideMainProgressIndicator"]);
                BeginStoryboard((Storyboard)Resources["endProgressIndicator"]);
                // Unlocks only after the hide storyboards have been started, so tool menu and
                // bottom panel become usable again at this point.
                LockGenerictools(false);
                
            }
        }
        #endregion

        #region event handling mainview
        private void mainPictureProgressIndicator_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        private void mainPictureProgressIndicator_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void mainPictureProgressIndicator_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        #endregion

        /**
         * 
         * Generic main command handling
         * 
         **/
        bool checkForDirectCommand(MainCommands command)
        {
            // Handles commands that need only UI work and returns true so HandleMainCommands
            // stops; every other command falls through to false. Zoom in scales by 1.2 and zoom
            // out by 0.8, so one zoom in followed by one zoom out gives 1.2 x 0.8 = 0.96 of the
            // starting scale.
            switch (command)
            {
                case MainCommands.zoom_fit:
                    {
                        mainView.handleMoveCommand(command, true);
                        return true;
                    }
                case MainCommands.exitprogram:
                    // CloseApp goes through Window_Closing, so the exit can still be cancelled
                    // there.
                    CloseApp();
                    return true;
                case MainCommands.openfile:
                    HandleBrowseFile();
                    return true;
                case MainCommands.settings:
                    handleEditSettings();
                    return true;
                case MainCommands.zoom_plus:
                    mainView.Zoom(1.2);
                    return true;
                case MainCommands.zoom_minus:
                    mainView.Zoom(.8);
                    return true;
                case MainCommands.language:
                    OnChangeLanguage();
                    return true;
                case MainCommands.about:
                    ShowAboutDialog();
                    return true;
                case MainCommands.feedback:
                    ShowFeedback();
                    return true;
                case MainCommands.exportas:
                    HandleExportImageAs();
                    return true;
                case MainCommands.help:
                    ShowHelpAutomatic();
                    return true;
                case MainCommands.more:
                    OnMoreButton();
                    return true;
                case MainCommands.pelmerel:
                    OnPelmerelButton();
                    return true;
                // Both wizard directions go to the tool group menu with the command itself, which
                // tells them apart.
                case MainCommands.wizard_next:
                case MainCommands.wizard_back:
                    HandleWizardAction(command);
                    return true;
                default:
            break;
            }
            return false;
        }
        /// <summary>
        /// Dispatches by prefix: online-module commands are tested first, then editor commands, and
        /// the rest go to the loaded image. A command value carrying both prefixes is therefore
        /// treated as an online-module command.
        /// </summary>
        void doMainCommand(MainCommands command)
        {
            log.Info("MainCommand : " + command.ToString());

            // The test needs every bit of the prefix to be set, not just any of them.
            if (((ulong)command & Globals.ainetprefix) == Globals.ainetprefix)
            {
                // The item at offset 17 from the prefix sends a problem report with all log files
                // instead of going to the native menu handler.
                if (((ulong)command) == Globals.ainetprefix + 17ul)
                {
                    SendReport("","", true);
                }
                else
                {
                    WindowInteropHelper interopHelper = new System.Windows.Interop.WindowInteropHelper(this);
                    // The offset above the prefix is the menu item number passed on, e.g. prefix +
                    // 3 gives item 3; EnsureHandle creates the window handle if it does not exist
                    // yet. A quit result shuts the application down.
                    var ainetResult = Ash_Inet.Ash_Inet2.ainet_ProcessMenuItem(interopHelper.EnsureHandle(), (int)(((ulong)command) - Globals.ainetprefix));
                    if (ainetResult == Ash_Inet.Ash_Inet2.AinetResult.AINET_ERROR_QUIT)
                    {
                        System.Windows.Application.Current.Shutdown();
                    }
                }
                return;
            }

            // Editor commands go to the active editor; without one the result is 0 and nothing is
            // shown. Only -101 gets a message here, the too-big-for-upscaling error.
            if (((ulong)command & Globals.editorcommandprefix) == Globals.editorcommandprefix)
            {
                int ret = m_ActualEditor?.HandleCommand(command) ?? 0;
                if (ret == -101)
                {
                    string sMessage = Lang._("BGR.ImageTooBigForUpscaling", "The image is too big for upscaling");
                    new BGR_Messagebox(Lang._("BGR.Error.Title", "Error"), sMessage, BGR_Messagebox.MessageImage.Error, BGR_Messagebox.MessageButton.OK).HandleShowModal();

                }
                return;
            }

            // Frees collectable memory before an image command that may allocate large buffers.
            HandleGCCollect();

            // Without a loaded image, commands that reach this point do nothing.
            if (m_ActualImage != null)
            {
                // Clipboard copy runs synchronously with this window passed in and returns without
                // refreshing the view. -202 gets the too-big-for-clipboard message, other negative
                // values go to HandleShowError, and zero or more shows the success message.
                if(command == MainCommands.clipboard)
                {
                    int clipret = m_ActualImage.DoCommandWithWindowHandle((ulong)command,this);
                    if (clipret < 0)
                    {
                        if (clipret == -202)
                        {
                            String sMessage = Lang._("BGR.ContentTooBigForClipboard", "The image is too big for the clipboard.");
                            new BGR_Messagebox(Lang._("BGR.Error.Title", "Error"), sMessage, BGR_Messagebox.MessageImage.Error, BGR_Messagebox.MessageButton.OK).HandleShowModal();
                            return;
                        }
                        else
                        {
                            HandleShowError(clipret);
                            return;
                        }
                    }
                    else
                    {
                        String sMessage = Lang._("BGR.ContentCopiedToClipboard", "The image was copied to the clipboard.");
                        new BGR_Messagebox(Lang._("BGR.Information.Title", "Information"), sMessage, BGR_Messagebox.MessageImage.Information, BGR_Messagebox.MessageButton.OK).HandleShowModal();
                        return;
                    }
                }

                // All other image commands run off the UI thread; an exception in DoCommand
                // becomes result -1 so the completion handler takes the error path.
                BackgroundWorker bg = new Common.AshBackgroundWorker();

                bg.DoWork += (s, e) =>
                {
                    try {
                        e.Result = m_ActualImage.DoCommand((ulong)command);
                    }
                    catch (Exception ex)
                    {
                        log.Exception(ex);
                        e.Result = -1;
                    }
                };
                bg.RunWorkerCompleted += (s, e) =>
                {
                    // Result meaning as read here: negative is an error, above 0 refreshes images
                    // and above 1 also updates the size. Example: 2 gives updateImages(true, true,
                    // true); 1 gives updateImages(true, true, false).
                    int nResult = (int)e.Result;
                    HandleShowError(nResult);
                    updateImages(nResult > 0, true, nResult > 1);

                    // Pairs with the ShowProgress(true) below and unlocks the tools;
                    // HandleForceRefresh then redraws everything.
                    ShowProgress(false);
                    HandleForceRefresh();
                };

                // Progress and the tool lock are set before the worker starts, so no file can be
                // opened while the command runs.
                ShowProgress(true);
                bg.RunWorkerAsync();
            }
        }

        /// <summary>
        /// Any negative result offers to send a report; on Yes the report includes all logs and the
        /// stored crash logs are cleaned up afterwards. Yes or No, the window is asked to close one
        /// second later through StartCloseTimer, and that close still passes through
        /// Window_Closing. Zero or positive results do nothing.
        /// </summary>
        public void HandleShowError(int nResult)
        {
            if(nResult < 0)
            {

                string sMessage = Lang._("BGR.Mainwindow.Error.ImageLoadErrorSendReport.Message", "The image could not be processed correctly.\n\nPlease send us a crash report to help diagnose and fix the issue,\n\nWould you like to send it now?");
                Boolean bResult = new BGR_Messagebox(Lang._("BGR.Error.Title", "Error"), sMessage, BGR_Messagebox.MessageImage.Error, BGR_Messagebox.MessageButton.YesNo).HandleShowModal();
                if (bResult)
                {
                    // Send error report
                    SendReport("error detected during image processing", "Crash Report %APPNAME%", true);

                    // delete log files
                    ((App)App.Current).CleanupLastCrashes();
                }
                StartCloseTimer(1000);
            }
        }
        /// <summary>
        /// With bForSaveImage true, any active editor counts as unsaved work. Otherwise only a mask
        /// editor with unsaved mask edits does; the background editor never does.
        /// </summary>
        private bool HasUnsavedEdits(bool bForSaveImage)
        {
            if (bForSaveImage)
            {
                return m_ActualEditor != null;
            }

            if (m_ActualEditor == null)
            {
                return false;
            }

            if (m_ActualEditor.EditorMode == Globals.editorMode.em_EditMask)
            {
                // Relies on em_EditMask editors being CMaskEditor instances, as
                // handleStartEditorModule creates them.
                return (m_ActualEditor as CMaskEditor).HasUnsavedMaskEdits();
            }

            return false;
        }

        /// <summary>
        /// True only while the mask editor is active and reports unsaved mask edits; feeds the
        /// enable state.
        /// </summary>
        private bool HasUnsavedMaskEditorEdits()
        {
            if (m_ActualEditor == null)
            {
                return false;
            }

            return (m_ActualEditor.EditorMode == Globals.editorMode.em_EditMask) && (m_ActualEditor as CMaskEditor).HasUnsavedMaskEdits();
        }

        /// <summary>
        /// True only while the mask editor is active and its reset is enabled; feeds the enable
        /// state.
        /// </summary>
        private bool IsMaskEditorResetEnabled()
        {
            if (m_ActualEditor == null)
            {
                return false;
            }

            return (m_ActualEditor.EditorMode == Globals.editorMode.em_EditMask) && (m_ActualEditor as CMaskEditor).ResetEnabled();
        }


        /// <summary>
        /// Without a loaded image this is false even if an editor is open; otherwise editor edits
        /// or the image's own unsaved changes make it true.
        /// </summary>
        private bool HasUnsavedChanges(bool bForSaveImage)
        {
            if (m_ActualImage == null)
            {
                return false;
            }

            return (HasUnsavedEdits(bForSaveImage) || m_ActualImage.HasUnsavedChanges());
        }

        /// <summary>
        /// Stores the lock and disables both the tool menu and the bottom panel while locked.
        /// </summary>
        private void LockGenerictools(bool bLock)
        {
            m_bGenericToolsLocked = bLock;
            MainWindowToolMenu.IsEnabled = (!m_bGenericToolsLocked);
            bottomToolPanel.IsEnabled = (!m_bGenericToolsLocked);
        }

        /// <summary>
        /// Loads a file and starts the mask editor with an automatic cutout. The tool menu is shown
        /// for any non-empty path before the lock check, so it becomes visible even when loading is
        /// then skipped.
        /// </summary>
        void setNewFile(String sFile)
        {
            if (sFile.Length>0)
            {
                MainWindowToolMenu.Visibility = Visibility.Visible;
                toolgroupColumn.Width = new GridLength(335, GridUnitType.Pixel);
            }


            // While a background command runs, the file is not loaded.
            if (m_bGenericToolsLocked)
            {
                return;
            }

            Boolean bIsAutoCutout = false;
            Boolean bImageProcessCreated = false;
            try
            {
                // The native path is turned into the Uri form the loader expects.
                Peru.Uri uri = Pathes.NativePathToUri(sFile);

                // Not quiet, so load failures show their own message; true only for a valid image
                // that has a uri.
                bImageProcessCreated = reloadActualImageObjectByUri(uri, false);

                if (bImageProcessCreated)
                {
                    // Tool menu and mask editor are opened before the cutout, which needs the
                    // running editor.
                    HandleOpenToolMenu(MainCommands.editor_maskedit, false);
                    handleStartEditorModule(Globals.editorMode.em_EditMask, MainCommands.editor_maskedit, false);
                    if (m_ActualEditor != null)
                    {
                        if (m_ActualEditor.EditorMode == Globals.editorMode.em_EditMask)
                        {
                            // The cutout result decides below whether the analyze-error message
                            // appears.
                            bIsAutoCutout = (m_ActualEditor as CMaskEditor).DoInitialAutoCutoutExternalThread();
                        }
                    }
                }
            }
            catch (Exception ex) 
            {
                log.Exception(ex);
                bIsAutoCutout = false;
            }

            HandleGCCollect();

            // Only shown when the load itself worked, because failed loads were already reported
            // by reloadActualImageObjectByUri.
            if (!bIsAutoCutout && bImageProcessCreated)
            {
                // Ends the editor with the break flag set; the image stays loaded.
                closeAllTools(true);
                log.Error("error handling image - probably too big");
                string sMessage = Lang._("BGR.AnalyzeImageError", "Could not analyze the image. It is possible that it is too big.");
                    
                new BGR_Messagebox(Lang._("BGR.Information.Title", "Information"), sMessage, BGR_Messagebox.MessageImage.Information, BGR_Messagebox.MessageButton.OK).HandleShowModal();
            }

            // The mask editor redraws its images whether or not the cutout succeeded.
            if (m_ActualEditor != null)
            {

                if (m_ActualEditor.EditorMode == Globals.editorMode.em_EditMask)
                {
                    (m_ActualEditor as CMaskEditor).UpdateAllImages();                
                }
            }
            HandleForceRefresh();
        }

        /// <summary>
        /// Gathers five flags from the editor and image state for the enable-state monitor.
        /// Exceptions are only logged because this runs from many paths, including after load and
        /// dispose steps.
        /// </summary>
        public void HandleUpdateEnableControls()
        {
            try
            {
                if (m_EnableStateMonitor != null)
                {
                    m_EnableStateMonitor.UpdateEnableState(HasUnsavedChanges(false), HasUnsavedEdits(false), HasUnsavedMaskEditorEdits(), IsMaskEditorResetEnabled(), m_ActualImage != null);
                }
                else
                {
                    log.Info("m_MenuItemData is null!!");
                }
            }
            catch(Exception ex)
            {
                log.Exception(ex);
            }
        }

        /// <summary>
        /// Only the two editor commands map to a mode; every other command gives em_unchanged.
        /// </summary>
        private Globals.editorMode MainCommandToEditorMode(MainCommands command)
        {
            Globals.editorMode newMode = Globals.editorMode.em_unchanged;
            switch(command)
            {
                case MainCommands.editor_maskedit:
                    {
                        newMode = Globals.editorMode.em_EditMask;
                        break;
                    }
                case MainCommands.editor_changeBackground:
                    {
                        newMode = Globals.editorMode.em_ChangeBackground;
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
            return newMode;

        }

        /// <summary>
        /// Returns true whenever the command is an editor-mode command, whether or not the switch
        /// happened; the caller then stops processing. bUserBreaks becomes true when
        /// handleStartEditorModule declined, for example after the user answered No; on an
        /// exception it stays false.
        /// </summary>
        public bool ChangeEditorModeByCommand(MainCommands command,bool bReloadOldSettings, ref bool bUserBreaks)
        {
            bUserBreaks = false;
            Globals.editorMode newMode = MainCommandToEditorMode(command);
            if (newMode == Globals.editorMode.em_unchanged)
            {
                return false;
            }

            try
            {
                bUserBreaks = !handleStartEditorModule(newMode, command, bReloadOldSettings);
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
            return true;
        }
        /// <summary>
        /// Processing order: direct UI commands, then editor mode switches, then doMainCommand.
        /// Enable controls are refreshed only after the doMainCommand path; for background commands
        /// that is at once, and again when the worker completes.
        /// </summary>
        public void HandleMainCommands(MainCommands command)
        {
            if (checkForDirectCommand(command))
                return;
            
            bool bUserBreaks = false;
            if (ChangeEditorModeByCommand(command, false, ref bUserBreaks))
                return;

            doMainCommand(command);

            HandleUpdateEnableControls();
        }


        /// <summary>
        /// Full collection followed by waiting for finalizers, so objects released by disposing or
        /// dropping image data are cleaned up before the next large allocation.
        /// </summary>
        private void HandleGCCollect()
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Returns true when nothing is unsaved, or when the user answers No, in which case the
        /// image and tools are discarded. Answering Yes returns the export result. That result is
        /// false when saving failed or the save dialog was cancelled.
        /// </summary>
        private bool ensureChangesSaved()
        {
            // Uses the save-image view of unsaved state, so any open editor triggers the prompt.
            bool bResult = true;
            if (HasUnsavedChanges(true))
            {
                HandleGCCollect();
                
                string sMessage = Lang._("BGR.Mainwindow.ModifiedFile.Message", "You've modified the current file. Would you like to save your changes?");
                
                // No discards image and tools and counts as success.
                if (!new BGR_Messagebox(Lang._("BGR.Mainwindow.SaveChanges.Caption", "Save changes?"), sMessage, BGR_Messagebox.MessageImage.Information, BGR_Messagebox.MessageButton.YesNo).HandleShowModal())
                {
                    clearImagesAndTools();
                    HandleGCCollect();
                    return true;
                }
                
                // Yes exports; the image stays loaded and the export result is returned.
                bResult = HandleExportImageAs();
            }
            return bResult;
        }

        /// <summary>
        /// Each call creates a new RoutedCommand named sName and binds it to ShortCutsExecuted. Two
        /// gestures may share a name, as Plus and Minus do for the main and keypad keys, and then
        /// act the same because ShortCutsExecuted switches on the name.
        /// </summary>
        void AddShortCut(System.Windows.Input.KeyGesture Gesture, string sName)
        {
            System.Windows.Input.CommandBinding commandBinding = new System.Windows.Input.CommandBinding(
              new System.Windows.Input.RoutedCommand(sName, typeof(MainWindow))
              {
                  InputGestures = { Gesture }
              },
              this.ShortCutsExecuted);

            // add command binding to this window
            this.CommandBindings.Add(commandBinding);
        }
        /// <summary>
        /// Registers shortcuts, applies the debug log setting, updates the Explorer context menu on
        /// first start, then prepares the picture viewers and logs the current settings.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AddShortCut(new KeyGesture(Key.F1), "F1");
            AddShortCut(new KeyGesture(Key.F5), "F5");
            AddShortCut(new KeyGesture(Key.Right), "Right");
            AddShortCut(new KeyGesture(Key.Left), "Left");
            AddShortCut(new KeyGesture(Key.Up), "Up");
            AddShortCut(new KeyGesture(Key.Down), "Down");
            AddShortCut(new KeyGesture(Key.OemPlus, ModifierKeys.Control), "Plus");
            AddShortCut(new KeyGesture(Key.OemMinus, ModifierKeys.Control), "Minus");
            AddShortCut(new KeyGesture(Key.Add, ModifierKeys.Control), "Plus");
            AddShortCut(new KeyGesture(Key.Subtract, ModifierKeys.Control), "Minus");
            AddShortCut(new KeyGesture(Key.B, ModifierKeys.Control), "B");

            // A non-zero stored debuglog value lowers the minimum log level to Debug.
            if (LoadInt("debuglog", 0) != 0)
            {
                ((Peru.Log)Peru.LogManager.Instance).MinLogLevel = Peru.Log.LogLevel.Debug;
            }

            // CheckFirstStart clears the stored flag, so the context menu update runs only once
            // per settings store.
            m_bIsfirstStart = CheckFirstStart();
            if (m_bIsfirstStart)
            {
                UpdateWindowsExplorerContextMenu();
            }

            InitPictureViewers();
            BGR_SettingsDialog.LogSettings();
        }

        /// <summary>
        /// Only Plus, Minus and B act here; F1, F5 and the arrows are left to the editor.
        /// </summary>
        private void ShortCutsExecutedNormalMode(string sCommand)
        {
            switch (sCommand)
            {
                case "Plus":
                {
                    HandleMainCommands(MainCommands.zoom_plus);
                    break;
                }
                case "Minus":
                {
                    HandleMainCommands(MainCommands.zoom_minus);
                    break;
                }
                case "B":
                {
                    HandleMainCommands(MainCommands.zoom_fit);
                    break;
                }
                default:
                {
                    break;
                }
            }
        }
        /// <summary>
        /// While an editor is active, every shortcut goes to the editor first. Plus, Minus and B
        /// then zoom in either case. Without an editor F1, F5 and the arrow keys are ignored.
        /// </summary>
        private void ShortCutsExecuted(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // The name is the sName given to AddShortCut.
            string sCommand = ((RoutedCommand)e.Command).Name;

            if (m_ActualEditor != null)
            {
                m_ActualEditor.ExecuteShortCut(sCommand);
            }
            ShortCutsExecutedNormalMode(sCommand);
        }

        #region send report

        /// <summary>
        /// Clears earlier attachments first so files from a previous report are not sent again.
        /// Forced reports attach all logs and crashes; otherwise the current log and crashes are
        /// attached only when crash logs exist. The report is sent in every case, even with no
        /// files.
        /// </summary>
        private void SendReport(string sThoughts, string sSpecialTitle, bool bForceAllFiles)
        {
            Ash_Inet2.ainet_ProblemReportClearFiles();

            if (bForceAllFiles || ((App)App.Current).HasCrashLogs())
            {
                String[] aFileNames;
                if (bForceAllFiles)
                {
                    aFileNames = ((App)App.Current).GetLogFileList_AllLogsAndAllCrashes();
                }
                else
                {
                    aFileNames = ((App)App.Current).GetLogFileList_ActualLogAndAllCrashes();
                }

                foreach (string s in aFileNames)
                {
                    Ash_Inet2.ainet_ProblemReportAddFile(s);
                }
            }
            Ash_Inet2.ainet_ProblemReportSend(AshInetInteropWindow.EnsureHandle());
        }
        #endregion
        /// <summary>
        /// %APPNAME% is replaced by the application name before the entries are updated in the
        /// current language.
        /// </summary>
        private void UpdateWindowsExplorerContextMenu()
        {
            string sContextMenuText = Lang._("BGR.ContextMenu.Text", "Open with %APPNAME%");
            sContextMenuText = sContextMenuText.Replace("%APPNAME%", BGRemover.Codeman.ApplicationName);
            BGRApp.Instance.UpdateContextMenuEntries(sContextMenuText);
        }
        /// <summary>
        /// A missing value defaults to 1, so the first run counts as first start; 0 is written
        /// right away so later runs do not.
        /// </summary>
        private bool CheckFirstStart()
        {
            bool bFirstStart = (LoadInt(Globals.REG_FIRSTSTART, 1) != 0);
            StoreInt(Globals.REG_FIRSTSTART, 0);
            return bFirstStart;
        }

        #region regedit
        /// <summary>
        /// Returns null when no resource with that name is found.
        /// </summary>
        public object loadResource(String sResourceName)
        {
            return TryFindResource(sResourceName);
        }

        public void StoreString(string sName, string sValue)
        {
            BGRApp.Instance.StoreString(sName, sValue);
        }
        public string LoadString(string sName, string sDefault)
        {
            return BGRApp.Instance.LoadString(sName,sDefault);
        }
        /// <summary>
        /// Booleans are stored as integers: any non-zero value reads as true.
        /// </summary>
        public bool LoadBool(string sName, bool bDefault)
        {
            return (LoadInt(sName,bDefault?1:0) != 0);
        }
        /// <summary>
        /// Null and false are both stored as 0.
        /// </summary>
        public void StoreBool(string sName, bool? bValue)
        {
            int nVal = ((bValue == true) ? 1 : 0);
            StoreInt(sName, nVal);
        }
        public void StoreInt(string sName, int nValue)
        {
            BGRApp.Instance.StoreInt(sName, nValue);
        }
        public int LoadInt(string sName, int nDefault)
        {
            return BGRApp.Instance.LoadInt(sName, nDefault);
        }
        public long LoadInt64(string sName, long nDefault)
        {
            return BGRApp.Instance.LoadInt64(sName, nDefault);
        }
        public void StoreInt64(string sName, long nValue)
        {
            BGRApp.Instance.StoreInt64(sName, nValue);
        }
        public void StoreSystemString(string sName, string sValue)
        {
            BGRApp.Instance.StoreSystemString(sName, sValue);
        }
        public string LoadSystemString(string sName, string sDefault)
        {
            return BGRApp.Instance.LoadSystemString(sName, sDefault);
        }
        #endregion


        /// <summary>
        /// Switches the active tool group menu to the command's menu, skipped in the designer.
        /// </summary>
        protected void HandleOpenToolMenu(MainCommands command,bool bUpdateImages)
        {
            if (DesignerProperties.GetIsInDesignMode(this) == false)
            {
                activeToolGroupMenu.switchToToolMenu(command);
            }
        }
        private void ScrollViewer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            mainView.OnSizeChanged(e);
        }

        /// <summary>
        /// Stops while tools are locked or when the user keeps unsaved changes. Several files may
        /// be chosen, but only the first is loaded, and the folder is remembered only when the
        /// current tools closed successfully.
        /// </summary>
        private void HandleBrowseFile()
        {
            if (m_bGenericToolsLocked)
                return;

            if (!ensureChangesSaved())
                return;

            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.CheckFileExists = true;
            dlg.CheckPathExists = true;
            // Starts in the last folder used for opening; empty means the dialog's own default.
            dlg.InitialDirectory = MainWindow.Instance.LoadString(Globals.REG_OPENFILE_LASTFOLDER, "");
            dlg.Multiselect = true;
            dlg.ShowHelp = false;
            // Filter string comes from BGRApp's list of loadable extensions.
            dlg.Filter = MainWindow.Instance.GetSupportedFileExtensionsLoad();

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string[] files = dlg.FileNames;
                if (files.Length > 0)
                {
                    if (closeAllTools(false))
                    {
                        setNewFile(files[0]);
                        StoreString(Globals.REG_OPENFILE_LASTFOLDER, System.IO.Path.GetDirectoryName(files[0]));
                    }
                }
            }
        }

        /// <summary>
        /// Close raises Window_Closing, so save prompts and vetoes still apply.
        /// </summary>
        private void CloseApp()
        {
            #region close all subsystems
            log.Info("Calling close...");

            this.Close();
            #endregion
        }

        /// <summary>
        /// Collects garbage, redraws all images with a size update, then invalidates the window and
        /// the view.
        /// </summary>
        private void HandleForceRefresh()
        {
            HandleGCCollect();
            updateImages(true, true, true);
            InvalidateVisual();
            mainView.InvalidateVisual();
        }

        #region update images
        /// <summary>
        /// Ends the editor before disposing the image, then refreshes the enable state.
        /// </summary>
        private void clearImagesAndTools()
        {
            closeAllTools(false);
            deleteActualImageObject();
            HandleUpdateEnableControls();
        }

        /// <summary>
        /// Only bSizeChanged chooses the path: a full image-and-size update of the modified
        /// picture, or just a modified-image update. On an exception it logs, calls
        /// HandleShowError(-100), which offers a report and schedules closing, and returns false.
        /// </summary>
        public Boolean updateImages(bool bOriginal, bool bModified, bool bSizeChanged)
        {

            try
            {
                if (bSizeChanged)
                {
                    mainView.updateImagesAndSize(Globals.PictureIdModified);
                }
                else
                {
                    mainView.updateModifiedImage(true);
                }

                mainView.InvalidateVisual();
                HandleUpdateEnableControls();

                return true;
            }
            catch (Exception ex)
            {
                log.Exception(ex);
                HandleShowError(-100);
            }
            return false;
        }


        #endregion

        #region picture loading

        /// <summary>
        /// Detaches the image from mainView before disposing it so the view no longer refers to it;
        /// collections before and after release the memory.
        /// </summary>
        private void deleteActualImageObject()
        {
            HandleGCCollect();
            try
            {
                mainView.setImageProcessor(null);
                mainView.InvalidateVisual();

                if (m_ActualImage != null)
                {
                    m_ActualImage.Dispose();
                }
                m_ActualImage = null;
                HandleUpdateEnableControls();
            }
            catch (Exception ex)
            {
                log.Exception(ex);
            }
            HandleGCCollect();
        }

        /// <summary>
        /// Null uri clears the image and returns false; a missing file returns false and keeps the
        /// current image. Otherwise the current image is disposed before loading, so any later
        /// failure leaves no image. The return value is true only for a valid image with a uri.
        /// </summary>
        private Boolean reloadActualImageObjectByUri(Peru.Uri uri, Boolean bQuiet)
        {
            HandleGCCollect();

            try
            {
                if (uri == null)
                {
                    deleteActualImageObject();
                    return false;
                }

                if(!Peru.System.FileExists(uri))
                {
                    return false;
                }

                if (uri != null)
                {
                    deleteActualImageObject();

                    // Threaded load with this window passed; null means the format could not be
                    // loaded.
                    m_ActualImage = BGRApp.Instance.BGR_LoadEditImageThreaded(this, uri);

                    if (m_ActualImage == null)
                    {
                        if (!bQuiet)
                        {
                            // Messages are shown through a synchronous Dispatcher.Invoke so they
                            // run on the UI thread.
                            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                                log.Info("error loading image - file format not supported");
                                String sMessage = Lang._("BGR.loadImageError", "Could not load the image. It is possible that the file format is not supported.");
                                new BGR_Messagebox(Lang._("BGR.Information.Title", "Information"), sMessage, BGR_Messagebox.MessageImage.Information, BGR_Messagebox.MessageButton.OK).HandleShowModal();
                            }));
                        }
                    }
                    else
                    {
                        string sLoadingError = m_ActualImage.GetLoadingError();
                        string sLoadingErrorID = m_ActualImage.GetLoadingErrorId();
                        // A non-empty loading error is translated with its id as the key and the
                        // loader's text as default, shown, and the image is dropped.
                        if (sLoadingError.Length > 0)
                        {
                            sLoadingError = Lang._(sLoadingErrorID,sLoadingError);
                            if (!bQuiet)
                            {
                                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                                    log.Info("error loading image: " + sLoadingError);
                                    new BGR_Messagebox(Lang._("BGR.Information.Title", "Information"), sLoadingError, BGR_Messagebox.MessageImage.Information, BGR_Messagebox.MessageButton.OK).HandleShowModal();

                                }));
                            }
                            deleteActualImageObject();
                        }
                        else if (!m_ActualImage.IsValid())
                        {
                            if (!bQuiet)
                            {
                                Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() => {
                                    log.Info("error loading image - file format not supported");
                                    String sMessage = Lang._("BGR.loadImageError", "Could not load the image. It is possible that the file format is not supported.");
                                    new BGR_Messagebox(Lang._("BGR.Information.Title", "Information"), sMessage, BGR_Messagebox.MessageImage.Information, BGR_Messagebox.MessageButton.OK).HandleShowModal();
                                }));
                            }
                            deleteActualImageObject();
                        }
                        else
                        {
                            try
                            {
                                // If the view rejects the image, the error is logged and shown,
                                // but m_ActualImage is kept, so the return value can still be
                                // true.
                                mainView.setImageProcessor(m_ActualImage);
                            }
                            catch (Exception Ex)
                            {
                                log.Exception(Ex);
                                if (!bQuiet)
                                {
                                    String sMessage = Lang._("BGR.loadImageError", "Could not load the image. It is possible that the file format is not supported.");
                                    new BGR_Messagebox(Lang._("BGR.Information.Title", "Information"), sMessage, BGR_Messagebox.MessageImage.Information, BGR_Messagebox.MessageButton.OK).HandleShowModal();
                                }
                            }
                        }
                    }
                    HandleGCCollect();

                }
                else
                {
                    clearImagesAndTools();
                }

                // Redraw and enable-state refresh happen after every outcome that did not throw.
                mainView.InvalidateVisual();
                HandleUpdateEnableControls();
            }
            catch(Exception ex)
            {
                log.Exception(ex);
            }
            return m_ActualImage != null && m_ActualImage.IsValid() && (m_ActualImage.ActualUri() != null);
        }

        /// <summary>
        /// Scroll viewer first, then the view that uses it; input goes straight to mainView and no
        /// output listener is set until an editor starts.
        /// </summary>
        private void InitPictureViewers()
        { 
            mainScrollViewer.Init();
            mainView.Init(mainScrollViewer);

            // main screen already has input focus!
            mainScrollViewer.inputEventListener = mainView;
            mainView.outputEventListener = null;
            mainView.InvalidateVisual();
        }
        #endregion

        #region non-command callbacks
        /// <summary>
        /// Fills %NAME% and %DESTINATION% in the localized notice.
        /// </summary>
        private string GetLibCopyrightNotice(string sName, string sLink)
        {
            return Lang._("BGR.MainWindow.About.ExternalLibReference", "This software uses the %NAME% library. See %DESTINATION% for details.").Replace("%NAME%", sName).Replace("%DESTINATION%", sLink);
        }

        private void ShowFeedback()
        {
            AshInetHelper.ExecuteAshInetFeedbackFunction();
        }

        private void ShowAboutDialog()
        {
            Common.AboutDialog aboutBox = new Common.AboutDialog(false);
            aboutBox.CenterOnParent(this);
            aboutBox.addStaticTextBlock(GetLibCopyrightNotice("ImageMagick", "https://imagemagick.org/"));
            aboutBox.addStaticTextBlock(GetLibCopyrightNotice("dcraw", "http://www.cybercom.net/~dcoffin/dcraw/"));
            aboutBox.addStaticTextBlock(GetLibCopyrightNotice("WPF Animated Gif", "https://github.com/XamlAnimatedGif/WpfAnimatedGif"));
            aboutBox.addStaticTextBlock(GetLibCopyrightNotice("DIS", "https://github.com/xuebinqin/DIS"));
            aboutBox.addStaticTextBlock(GetLibCopyrightNotice("Pymatting", "https://github.com/pymatting/pymatting"));
            aboutBox.addStaticTextBlock(GetLibCopyrightNotice("ONNX", "https://github.com/onnx/onnx"));
            aboutBox.addStaticTextBlock(GetLibCopyrightNotice(" Real-ESRGAN", "https://github.com/xinntao/Real-ESRGAN"));

            aboutBox.ProductText = BGRemover.Codeman.ApplicationName + " (" + BGRemover.Codeman.VersionLong + ")";
            aboutBox.ProductCopyright = BGRemover.Codeman.ApplicationCopyright;
            aboutBox.Header = new HeaderUserControl();
            aboutBox.SizeToContent = SizeToContent.Height;
            aboutBox.ContentGrid.Margin = new Thickness(53, 8, 8, 8);

            aboutBox.OnLinkClicked += AboutDialog_OnLinkClicked;
            aboutBox.ShowDialog();
        }

        /// <summary>
        /// After the modal dialog the current language is stored and passed to the online module
        /// even if it did not change; the context menu text is then re-registered in that language.
        /// </summary>
        private void OnChangeLanguage()
        {
            Common.LanguageDialog langBox = new Common.LanguageDialog("BGRemoverCS", "", "");
            langBox.CenterOnParent(this);
            langBox.Header = new HeaderUserControl();

            langBox.HandleShowModal();

            StoreString(Globals.REG_CURRENT_LANGUAGE, Ash_Lang2.AshLangManager.CurrentLanguage.FullID);
            Ash_Inet.Ash_Inet2.ainet_SetProductLang(Ash_Lang2.AshLangManager.CurrentLanguage.FullID);
            UpdateWindowsExplorerContextMenu();
        }
        /// <summary>
        /// A new menu is built on every click, attached to the button and opened at it.
        /// </summary>
        private void OnMoreButton()
        {
            ContextMenu menu = ContextMenuFactory.CreateMoreMenu();
            menu.PlacementTarget = moreButton;
            moreButton.ContextMenu = menu;
            menu.IsOpen = true;      
        }
        /// <summary>
        /// Same as OnMoreButton but with the menu for pelmerelButton.
        /// </summary>
        private void OnPelmerelButton()
        {
            ContextMenu menu = ContextMenuFactory.CreatePelmerelMenu();
            menu.PlacementTarget = pelmerelButton;
            pelmerelButton.ContextMenu = menu;
            menu.IsOpen = true;      
        }

        /// <summary>
        /// Expects the sender to be a MainCommandsMenuItem and runs its command through the normal
        /// command path.
        /// </summary>
        public void ContextMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MainCommandsMenuItem mi = sender as MainCommandsMenuItem;
            HandleMainCommands(mi.MainCommand);
        }
        /// <summary>
        /// With no image, or an image without a uri, there is nothing to save and true is returned.
        /// Cancelling the dialog returns false. The dialog starts in the last save-as folder if that
        /// folder still exists, and otherwise in the source file's folder.
        /// </summary>
        private bool HandleExportImageAs()
        {
            if (m_ActualImage == null)
            {
                return true;
            }
            if (m_ActualImage.ActualUri() == null)
            {
                return true;
            }

            System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
            // Save filter comes from the image; the default extension is .png when the filter
            // string starts with ".png", otherwise .jpg.
            dlg.Filter = m_ActualImage.GetSupportedFileExtensionsSave();
            dlg.FilterIndex = 0;
            bool bSavePNG = false;
            string sDefExt = ".jpg";
            
            if (dlg.Filter.StartsWith(".png"))
            {
                sDefExt = ".png";
                bSavePNG = true;
            }

            // Starts in the source file's parent folder, replaced below by the last save-as folder
            // if that still exists.
            Peru.Uri uri = m_ActualImage.ActualUri();
            if (Pathes.HasParentFolder(uri))
            {
                uri = Pathes.GetParentFolderUri(uri);
            }
            string sLastSaveAsDirectory = LoadString(Globals.REG_LAST_SAVEAS_DIRECTORY, string.Empty);
            if (!string.IsNullOrEmpty(sLastSaveAsDirectory))
            {
                Peru.Uri lastSaveAsFolderUri = new Peru.Uri(sLastSaveAsDirectory);
                if (Peru.System.FolderExists(lastSaveAsFolderUri))
                {
                    uri = lastSaveAsFolderUri;
                }
            }

            dlg.InitialDirectory = Pathes.UriToNativePath(uri);

            dlg.DefaultExt = sDefExt; // Default file extension
            // Proposes the source name without extension; DefaultExt adds the extension.
            if (Peru.Pathes.HasFilename(m_ActualImage.ActualUri()))
            {
                dlg.FileName = Peru.Pathes.GetFileNameWithoutExtension(m_ActualImage.ActualUri());
            }

            bool bSetReadOnly = false;
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                Peru.Uri newUri = Pathes.NativePathToUri(dlg.FileName);
                // The folder is stored before saving, so it is remembered even if the save fails.
                StoreString(Globals.REG_LAST_SAVEAS_DIRECTORY, newUri.ParentFolderURI.ToString());

                // A nonzero export result is treated like a read-only medium and gets the same
                // message.
                bSetReadOnly = BGRApp.Instance.IsFileOnReadOnlyMedium(newUri);
                if (!bSetReadOnly)
                {
                    int nResult = 0;
                    m_ActualImage.ExportAsDependenceThreaded(this, bSavePNG, newUri, ref nResult);
                    if (nResult != 0)
                    {
                        bSetReadOnly = true;
                    }
                }

                if (bSetReadOnly)
                {
                    string sMessage = Lang._("BGR.Mainwindow.SaveAsErrorReadOnly.text", "The file '%NAME%' cannot be saved because it is on a read-only medium.\n\nPlease select a different location.");
                    sMessage = sMessage.Replace("%NAME%", newUri.Filename);
                    new BGR_Messagebox(Lang._("BGR.Mainwindow.SaveAsReadOnly.title", "Cannot save"), sMessage, BGR_Messagebox.MessageImage.Information, BGR_Messagebox.MessageButton.OK).HandleShowModal();

                }
            }
            else
            {
                return false;
            }
            // True only after a save that was neither on a read-only medium nor reported an error.
            return !bSetReadOnly;
        }

        /// <summary>
        /// Ends the active editor with an image update; bBreak passes through to EndTool.
        /// </summary>
        public bool closeAllTools(bool bBreak)
        {
            return endActualEditor(true,bBreak);
        }

        /// <summary>
        /// The active editor can veto closing; Window_Closing shows the wait message when it does.
        /// </summary>
        private bool CloseAllowed()
        {
            if(m_ActualEditor != null)
                return m_ActualEditor.CloseAllowed();

            return true;
        }



        /// <summary>
        /// A negative EndTool result leaves the editor running and returns false. Otherwise the
        /// editor is dropped, menus are closed, input routing goes back to mainView, and true is
        /// returned; with no editor this still closes the menus.
        /// </summary>
        public bool endActualEditor(bool bUpdateImages, bool bBreak)
        {
            int nResult = 0;

            if (m_ActualEditor != null)
            {
                nResult = m_ActualEditor.EndTool(bBreak);
            }

            if (nResult < 0)
            {
                return false;
            }

            m_ActualEditor = null;
            closeMenusGoBackToMainView(bUpdateImages);
            
            
            mainScrollViewer.inputEventListener = mainView;
            mainView.outputEventListener = null;
            mainView.InvalidateVisual();
            


            HandleShowError(nResult);
            return true;
        }

        /// <summary>
        /// starts a editor module
        /// </summary>
        private bool handleStartEditorModule(Globals.editorMode newMode, MainCommands command, bool bReloadOldSettings)
        {
            // Starting the mode that is already active does nothing and reports success. Needs
            // m_ActualImage, which is used after the editor switch.
            bool bBreak = false;

            if (m_ActualEditor != null)
            {
                if (m_ActualEditor.EditorMode == newMode)
                {
                    return true;
                }
            }

            if (m_ActualEditor != null)
            {
                if (m_ActualEditor.EditorMode != newMode)
                {
                    // A non-negative HasAlreadyEffect result means the command's effect is already
                    // in the history; the user must confirm that switching undoes background
                    // changes, and Yes ends the old editor with the break flag.
                    if (m_ActualImage.HasAlreadyEffect((ulong)command) >= 0)
                    {
                        string sMessage = Lang._("BGR.SwitchToObjectDetectionWarning", "Switchting to object detection mode will undo all recent background changes! Do you still want to switch to object detection mode?");

                        bBreak = new BGR_Messagebox(Lang._("BGR.Warning.Title", "Warning"), sMessage, BGR_Messagebox.MessageImage.Warning, BGR_Messagebox.MessageButton.YesNo).HandleShowModal();
                        if (!bBreak) // User doesn't want to break! -> don't do anything!
                        {
                            return false;
                        }
                    }
                    else if (HasUnsavedEdits(false))
                    {
                        string sMessage = Lang._("BGR.UnappliedChangesLeaveEditor", "Some changes have not been applied and will be ignored, if you leave the editor. Do you still want to leave the editor?");
                        if (new BGR_Messagebox(Lang._("BGR.Warning.Title", "Warning"), sMessage, BGR_Messagebox.MessageImage.Warning, BGR_Messagebox.MessageButton.YesNo).HandleShowModal())
                        {
                            bBreak = true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                // The old editor ends without an image update, since the view is refreshed by the
                // new editor's setup.
                if(!endActualEditor(false, bBreak))
                {
                    return false;
                }
            }

            // Fits the image in view before the new editor starts.
            mainView.handleMoveCommand(MainCommands.zoom_fit, false);

            HandleGCCollect();

            // A non-negative value is a history id; the image is reverted to it before the editor
            // for this command starts.
            long lNeedsUndo = m_ActualImage.CommandNeedsUndo((ulong)command);
            if (lNeedsUndo >= 0)
            {
                m_ActualImage.RevertHistoryToId(lNeedsUndo);
            }

            if (newMode == Globals.editorMode.em_EditMask)
            {
                m_ActualEditor = new CMaskEditor(mainView, mainView);
            }
            else if (newMode == Globals.editorMode.em_ChangeBackground)
            {
                m_ActualEditor = new CChangebackgroundImageEditor(mainView, mainView);
            }
            // Routes scroll-viewer input and view output to the editor; the editor must implement
            // IOutputEventListener. The panel comes from the tool group menu, and Init runs before
            // setActionHandler links the panel back to the editor.
            if (m_ActualEditor != null)
            {
                MainWindowToolMenu.Visibility = Visibility.Visible;
                toolgroupColumn.Width = new GridLength(335, GridUnitType.Pixel);

                mainScrollViewer.inputEventListener = m_ActualEditor;
                mainView.outputEventListener = (IOutputEventListener)m_ActualEditor;
                mainView.InvalidateVisual();

                IImageEditorPanel editorPanel = this.activeToolGroupMenu.getAndActivateItem(command);
                m_ActualEditor.Init (editorPanel);
                editorPanel.setActionHandler(m_ActualEditor, bReloadOldSettings);
            }
            return true;
        }
        /// <summary>
        /// Closes all tool panels and collapses the tool menu column; images are refreshed only on
        /// request.
        /// </summary>
        protected void closeMenusGoBackToMainView(bool bUpdateImages)
        {
            activeToolGroupMenu.closeAllPanels();
            MainWindowToolMenu.Visibility = Visibility.Collapsed;
            toolgroupColumn.Width = GridLength.Auto;

            if (bUpdateImages)
            {
                updateImages(true, true, true);
            }
        }

        public string GetSupportedFileExtensionsLoad()
        {
            return BGRApp.Instance.GetSupportedFileExtensionsLoad();
        }

        /// <summary>
        /// The uninstall link opens the local help topic; every other link type goes to the online
        /// module's legal link.
        /// </summary>
        void AboutDialog_OnLinkClicked(Common.AboutDialog.LinkType type)
        {
            if (type == Common.AboutDialog.LinkType.uninstall)
            {
                ShowHelpByTopic(Globals.HelpIDUninstallInstructions);
                return;
            }
            AshInetHelper.OpenLegalLink(type);
        }
        /// <summary>
        /// Uses the active editor's help topic, or the contents page without an editor.
        /// </summary>
        public void ShowHelpAutomatic()
        {
            String sHelp = Globals.HelpIDContents;
            if (m_ActualEditor != null)
            {
                sHelp = m_ActualEditor.GetHelpTopic();
            }

            ShowHelpByTopic(sHelp);
        }

        public void ShowHelpByTopic(string sHelpTopic)
        {
            BGRApp.Instance.ShowHelp(Ash_Lang2.AshLangManager.CurrentLanguage.FullID, sHelpTopic);
        }
        #endregion



        private int CheckProgramInstallation()
        {
            return BGRApp.Instance.CheckProgramInstallation();
        }

        private int InstallObjectDetectionLibs(int nMode)
        {

            return BGRApp.Instance.InstallObjectDetectionLibs(nMode);
        }
        /// <summary>
        /// Deferred through BeginInvoke so startup work runs after the first render, and only once.
        /// A non-zero OnWindowShown result closes the app (6 adds a dependency message). Logging is
        /// then reset to the online module's log path. A positive installation check shows a dialog
        /// while libraries install. Any negative install result, or an exception, closes the app.
        /// </summary>
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() => {
                if (!m_bShownHandled)
                {
                    m_bShownHandled = true;
                }
                else
                {
                    return;
                }

                try
                {
                    int nInitResult = BGRApp.Instance.OnWindowShown(this);

                    if (nInitResult != 0)
                    {
                        if (nInitResult == 6)
                        {
                            System.Windows.Forms.MessageBox.Show("A dependency component caused an error. Please concact our support team.", "Error");
                        }
                        CloseApp();
                        return;
                    }

                    ((Common.AshApplication)App.Current).LogFolderOverridePath = AshInetManager.GetLogPath();
                    ((Common.AshApplication)App.Current).InitializeLogManager();
                    ((App)App.Current).initLogs();

                    int nInstallres = CheckProgramInstallation();
                    int nDLLInstallres = 0;

                    if (nInstallres > 0)
                    {
                        string sMessage = Lang._("BGR.Message.FirstUse", "Please wait while the application is getting ready for first use.");
                        BGR_InstallDependenciesDialog myDialog = new BGR_InstallDependenciesDialog(Lang._("BGR.Information.Title", "Information"), sMessage);
                        myDialog.CenterOnParent(this);

                        // Show rather than ShowDialog so this code continues; the dialog stays
                        // open while InstallObjectDetectionLibs(1) runs and is closed after it
                        // returns.
                        myDialog.Show();
                        // Wait for all resources to get ready!
                        nDLLInstallres = InstallObjectDetectionLibs(1);
                        myDialog.Close();
                    }

                    if (nInstallres < 0 || nDLLInstallres<0)
                    {
                        string sMessage = Lang._("BGR.Reinstall", "The program was not installed correctly. Please reinstall.");
                        new BGR_Messagebox(Lang._("BGR.Error.Title", "Error"), sMessage, BGR_Messagebox.MessageImage.Error, BGR_Messagebox.MessageButton.OK).HandleShowModal();
                        CloseApp();
                        return;
                    }

                }
                catch (Exception ex)
                {
                    log.Exception(ex);
                    CloseApp();
                    return;
                }

                try
                {
                    // An empty string means no file was given at startup; the file opens only
                    // while tools are unlocked.
                    string sOpenFileCommand = ((App)App.Current).GetOpenFileCommand();

                    if (sOpenFileCommand.Length > 0 && !m_bGenericToolsLocked)
                    {
                        setNewFile(sOpenFileCommand);
                    }
                }
                catch (Exception ex)
                {
                    log.Exception(ex);
                }
            }), null);
        }

        /// <summary>
        /// Passes through to BGRApp before the window rectangle is stored on close.
        /// </summary>
        void BreakCallbacks()
        {
            BGRApp.Instance.BreakCallbacks();
        }

        /// <summary>
        /// A Windows Forms timer raises Tick on the UI thread; it stops before calling Close, so
        /// each start gives one close attempt. Calling again before it fires resets the interval.
        /// </summary>
        void StartCloseTimer(int nIntervall)
        {
            if (m_RecloseTimer == null)
            {
                m_RecloseTimer = new System.Windows.Forms.Timer();
                m_RecloseTimer.Tick += (s, e) =>
                {
                    m_RecloseTimer.Stop();
                    Close();
                };
            }
            m_RecloseTimer.Interval = nIntervall;
            m_RecloseTimer.Start();
        }

        /// <summary>
        /// Checks in order: editor veto, save prompt, closing tools, and minimum run time; any
        /// failure cancels. Only then the window rectangle is stored and the image disposed.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs eArgs)
        {
            if (!CloseAllowed())
            {
                String sTitle = Lang._("BGR.Information.Title", "Information");
                String sMessage = Lang._("BGR.Message.WaitUntilProcessFinished.Text", "A background process needs to be completed first. Please wait a few seconds and try again.");
                new BGR_Messagebox(sTitle, sMessage, BGR_Messagebox.MessageImage.Error, BGR_Messagebox.MessageButton.OK).HandleShowModal();
                eArgs.Cancel = true;
                return;
            }

            // The save prompt runs before the tools close, so open editor work still counts as
            // unsaved.
            if (!ensureChangesSaved())
            {
                eArgs.Cancel = true;
                return;
            }

            if (!closeAllTools(false))
            {
                eArgs.Cancel = true;
                return;
            }

            // 100,000,000 ticks of 100 ns are ten seconds. An earlier close is cancelled and
            // retried after five seconds, passing all checks again. Example: closing at 2 s
            // retries at 7 s, which is still too early, and again at 12 s, when it goes through.
            if (DateTime.Now.Ticks - m_StartTimeTicks < 100000000 /*10 seconds*/)
            {
                StartCloseTimer(5000);
                eArgs.Cancel = true;
                return;
            }

            log.Info("Program closing... ");

            BreakCallbacks();
            // save windows rect
            {
                // These values are read back by Window_Initialized and clipped by
                // correctWindowCoordinates on the next start.
                BGRApp.Instance.StoreInt(Globals.REG_WINDOW_RECT_X, (int)(Left));
                BGRApp.Instance.StoreInt(Globals.REG_WINDOW_RECT_Y, (int)(Top));
                BGRApp.Instance.StoreInt(Globals.REG_WINDOW_RECT_WIDTH, (int)(ActualWidth));
                BGRApp.Instance.StoreInt(Globals.REG_WINDOW_RECT_HEIGHT, (int)(ActualHeight));
                bool bMaximized = WindowState == WindowState.Maximized;
                BGRApp.Instance.StoreInt(Globals.REG_WINDOW_MAXIMIZED, (bMaximized ? 1 : 0));
            }
            // The image is disposed last, after settings were written.
            deleteActualImageObject();
        }

        #region filesystembrowser events

        public void onTreeViewItemClicked(Common.FilesystemTreeview.TreeViewItemEx treeviewItemEx)
        {
        }

        private void mainScrollViewer_Drop(object sender, DragEventArgs e)
        {
            // Takes the dropped paths; addFilesViaDrop handles a null or empty array.
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
            addFilesViaDrop(files);
        }

        /// <summary>
        /// Stops while tools are locked, on no files, when changes are kept unsaved, or when the
        /// editor refuses to end. Only the first dropped file is loaded.
        /// </summary>
        private void addFilesViaDrop(string[] files)
        {
            if (m_bGenericToolsLocked)
            {
                return;
            }

            if (files == null)
            {
                return;
            }
            if (files.Length == 0)
            {
                return;
            }

            if (!ensureChangesSaved())
                return;

            if (!closeAllTools(false))
                return;

            String sFile = files[0];
            setNewFile(sFile);
        }

        /// <summary>
        /// The start screen button uses the same command path as the menu.
        /// </summary>
        private void StartscreenAddFileButton_Click(object sender, EventArgs e)
        {
            HandleMainCommands(MainCommands.openfile);
        }

        #endregion
        /// <summary>
        /// Expects the sender to be a MainCommandsButton and runs its command.
        /// </summary>
        private void ToolButton_Click(object sender, RoutedEventArgs e)
        {
            HandleMainCommands((sender as MainCommandsButton).MainCommand);
        }
        /// <summary>
        /// A positive dialog result reapplies the stored JPEG quality, default 100, to the loaded
        /// image.
        /// </summary>
        private void handleEditSettings()
        {
            BGR_SettingsDialog dlg = new BGR_SettingsDialog();
            int nResult = dlg.HandleShowModal();
            if (nResult > 0)
            {
                if(m_ActualImage != null)
                {
                    int nQuality = Instance.LoadInt(Globals.REG_JPEGQUALITY,100);
                    m_ActualImage.UpdateParams(nQuality);
                }
            }
        }


        /// <summary>
        /// The tool group menu performs the next or back step named by the command.
        /// </summary>
        void HandleWizardAction(MainCommands command)
        {
            activeToolGroupMenu.DoWizardAction(command);
        }
    }
}
