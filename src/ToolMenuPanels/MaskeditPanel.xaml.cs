/*
 * Drives the mask-editing tool panel: the user picks a mode (Add, Remove, Frame or None) with
 * radio buttons and sets brush width and background transparency with sliders, and each change is
 * forwarded to an ILiveMaskEditActionHandler taken from the image editor. setActionHandler wires
 * the panel to an editor and calls initPanel. ClosePanel stops the timer, saves mode, brush and
 * transparency through MainWindow.StoreInt under the keys FGMode, FGBrush and FGTrans, and drops
 * the handler. initPanel and setActionHandler read those keys back when asked to reload.
 * Transparency changes are debounced by a DispatcherTimer so the editor gets one update per burst
 * of changes. The animated GIF next to the active mode is restarted whenever the mode changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Timers;
using System.ComponentModel;
using System.Windows.Threading;

using WpfAnimatedGif;

using Common.Logging;
using Common.Logging.Classes;
using Common.Logging.Interfaces;

using BGR.classes;
using BGR.classes.utils;

namespace BGR.ToolMenuPanels
{
    public partial class MaskEditPanel : UserControl, IImageEditorPanel
    {
        /// <summary>
        /// Used here only to record exceptions thrown while setting up the transparency slider.
        /// </summary>
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Set only in setActionHandler when the editor is in mask edit mode, and cleared in
        /// ClosePanel.
        /// </summary>
        private ILiveMaskEditActionHandler m_LiveMaskEditActionHandler;
        private Globals.MaskEditMode m_MaskMode;

        /// <summary>
        /// Debounce timer for transparency: created in setActionHandler, started only by property
        /// changes, and stopped on each tick.
        /// </summary>
        private DispatcherTimer m_Timer;
        private int m_nUpdateIntervall;
        /// <summary>
        /// Transparency used when no saved value is loaded, on the 0 to 100 scale of
        /// BGTransparencySlider.
        /// </summary>
        private int m_nTransparencyDefaultValue = 40;
        private MaskEditorWindowData m_data;
        /// <summary>
        /// True while setActionHandler is rebuilding the panel; timer ticks do nothing while it is
        /// set.
        /// </summary>
        private bool m_bBlocked;
        /// <summary>
        /// Step applied per mouse-wheel notch; initPanel recomputes it as one tenth of the brush
        /// slider range.
        /// </summary>
        private double m_BrushWidthDelta = 5;
        
        public MaskEditPanel()
        {
            InitializeComponent();

            // None matches no mode, so all three animations are hidden and any controllers that
            // exist are paused.
            startStopAnimation(Globals.MaskEditMode.None); //to reset the animation!
            m_nUpdateIntervall = 250;

            // Only needed for Content-Prisentaiton inside (visual studio) IDE
            if (!System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
            {
                // Apply and Cancel are enabled by the main window's has-changes binding, and Reset
                // by its reset-enabled binding.
                btnApplyChanges.SetBinding(IsEnabledProperty, MainWindow.Instance.GetMaskEditorHasChangesBinding());
                btnCancelChanges.SetBinding(IsEnabledProperty, MainWindow.Instance.GetMaskEditorHasChangesBinding());
                ResetButton.SetBinding(IsEnabledProperty, MainWindow.Instance.GetMaskEditorHasResetEnabledBinding());
            }

            // Each GIF plays three times and then stops; the MouseEnter handlers replay it once
            // that run is complete.
            ImageBehavior.SetRepeatBehavior(anim_add, new System.Windows.Media.Animation.RepeatBehavior(3));
            ImageBehavior.SetRepeatBehavior(anim_remove, new System.Windows.Media.Animation.RepeatBehavior(3));
            ImageBehavior.SetRepeatBehavior(anim_frame, new System.Windows.Media.Animation.RepeatBehavior(3));
            
        }

        /// <summary>
        /// Always returns 0. The mode defaults to Add, and a saved mode is accepted only if it
        /// equals one of the four known values.
        /// </summary>
        public int initPanel(double fImageWidth, bool bReloadOldSettings)
        {
            m_bBlocked = false;
            m_MaskMode = Globals.MaskEditMode.Add;
            int nValue;

            if (bReloadOldSettings)
            {
                int nMode = MainWindow.Instance.LoadInt("FGMode", (int)Globals.MaskEditMode.Add);
                if (nMode == (int)Globals.MaskEditMode.Add ||
                    nMode == (int)Globals.MaskEditMode.Remove || 
                    nMode == (int)Globals.MaskEditMode.Frame ||
                    nMode == (int)Globals.MaskEditMode.None)
                {
                    m_MaskMode = (Globals.MaskEditMode)nMode;
                }
            }

            InitializeComponent(); // hack for a currently unfound bug in panel changing controller

            startStopAnimation(m_MaskMode);
            UpdateLayout();

            radioButtonRemove.IsChecked = (m_MaskMode == Globals.MaskEditMode.Remove);
            radioButtonAdd.IsChecked = (m_MaskMode == Globals.MaskEditMode.Add);
            radioButtonFrame.IsChecked = (m_MaskMode == Globals.MaskEditMode.Frame);


            BrushWidthSlider.Minimum = 1;           // min brush width
            // The brush maximum scales with the image, e.g. width 900 gives a maximum of 30.
            BrushWidthSlider.Maximum = (int)(fImageWidth / 30);  // max brush width

            // Starts at the midpoint of the range, e.g. 1 + (30 - 1) / 2 = 15.5, truncated to 15,
            // unless a saved FGBrush value replaces it.
            nValue = (int)(BrushWidthSlider.Minimum + (BrushWidthSlider.Maximum - BrushWidthSlider.Minimum) / 2);
            if (bReloadOldSettings)
                nValue = MainWindow.Instance.LoadInt("FGBrush", nValue);

            BrushWidthSlider.Value = nValue;
            // With a range of 1 to 30 the wheel step is 2.9.
            m_BrushWidthDelta = ((BrushWidthSlider.Maximum - BrushWidthSlider.Minimum) / 10);


            // Any exception from slider setup is logged and swallowed, so the rest of panel
            // initialisation still happens.
            try
            {
                BGTransparencySlider.Minimum = 0;
                BGTransparencySlider.Maximum = 100;
                BGTransparencySlider.SmallChange = 1;
                BGTransparencySlider.LargeChange = 1;
                BGTransparencySlider.TickFrequency = 1;
                BGTransparencySlider.IsSnapToTickEnabled = true;

                nValue = m_nTransparencyDefaultValue;
                if (bReloadOldSettings)
                    nValue = MainWindow.Instance.LoadInt("FGTrans", nValue);

                BGTransparencySlider.Value = nValue;
            }
            catch (Exception ex)
            {
                log.Exception(ex);
                // it is not clear, why the slider fails sometimes silently...
            }

            return 0;
        }


        /// <summary>
        /// Replays the Remove animation on hover, but only while Remove is the active mode and its
        /// previous run has finished; it restarts from frame 0.
        /// </summary>
        private void RemoveButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (m_MaskMode != Globals.MaskEditMode.Remove)
                return;

            if (anim_remove.Visibility == Visibility.Visible && anim_remove.IsEnabled)
            {
                ImageAnimationController ctrl = ImageBehavior.GetAnimationController(anim_remove);
                if ((ctrl != null) && (ctrl.IsComplete))
                {
                    ctrl.GotoFrame(0);
                    ctrl.Play();
                }
            }
        }

        private void AddButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (m_MaskMode != Globals.MaskEditMode.Add)
                return;

            if (anim_add.Visibility == Visibility.Visible && anim_add.IsEnabled)
            {
                ImageAnimationController ctrl = ImageBehavior.GetAnimationController(anim_add);
                if ((ctrl != null) && (ctrl.IsComplete))
                {
                    ctrl.GotoFrame(0);
                    ctrl.Play();
                }
            }
        }


        private void FrameButton_MouseEnter(object sender, MouseEventArgs e)
        {
            if (m_MaskMode != Globals.MaskEditMode.Frame)
                return;

            if (anim_frame.Visibility == Visibility.Visible && anim_frame.IsEnabled)
            {
                ImageAnimationController ctrl = ImageBehavior.GetAnimationController(anim_frame);
                if ((ctrl != null) && (ctrl.IsComplete))
                {
                    ctrl.GotoFrame(0);
                    ctrl.Play();
                }
            }
        }

        /// <summary>
        /// Shows and enables only the image for the given mode, restarts that image's controller
        /// from frame 0 and pauses the others. A controller is skipped when ImageBehavior has not
        /// yet created one.
        /// </summary>
        protected void startStopAnimation(Globals.MaskEditMode Mode)
        {
            anim_add.Visibility = ((Mode == Globals.MaskEditMode.Add) ? Visibility.Visible : Visibility.Collapsed);
            anim_remove.Visibility = ((Mode == Globals.MaskEditMode.Remove) ? Visibility.Visible : Visibility.Collapsed);
            anim_frame.Visibility = ((Mode == Globals.MaskEditMode.Frame) ? Visibility.Visible : Visibility.Collapsed);

            anim_add.IsEnabled = (Mode == Globals.MaskEditMode.Add);
            anim_remove.IsEnabled = (Mode == Globals.MaskEditMode.Remove);
            anim_frame.IsEnabled = (Mode == Globals.MaskEditMode.Frame);

            ImageAnimationController ctrl;
            
            ctrl = ImageBehavior.GetAnimationController(anim_add);
            if (ctrl != null)
            {
                if (Mode == Globals.MaskEditMode.Add)
                {
                    ctrl.GotoFrame(0);
                    ctrl.Play();
                } else {
                    ctrl.Pause();
                }
            }

            ctrl = ImageBehavior.GetAnimationController(anim_remove);
            if (ctrl != null)
            {
                if (Mode == Globals.MaskEditMode.Remove)
                {
                    ctrl.GotoFrame(0);
                    ctrl.Play();
                } else {
                    ctrl.Pause();
                }
            }
            ctrl = ImageBehavior.GetAnimationController(anim_frame);
            if (ctrl != null)
            {
                if (Mode == Globals.MaskEditMode.Frame)
                {
                    ctrl.GotoFrame(0);
                    ctrl.Play();
                } else {
                    ctrl.Pause();
                }
            }
        }

        /// <summary>
        /// Sets m_bBlocked during setup so stray timer ticks push nothing, reinitialises the
        /// sliders from the editor's image width, and then builds the transparency data object.
        /// </summary>
        public void setActionHandler(IBaseImageEditor imageEditor, bool bReloadOldSettings)
        {
            m_bBlocked = true;
            InitializeComponent(); // hack for a currently unfound bug in panel changing controller
            initPanel(imageEditor.getActualImageWidth(), bReloadOldSettings);
            UpdateLayout();


            m_data = new MaskEditorWindowData();

            int nValue = m_nTransparencyDefaultValue;
            if (bReloadOldSettings)
                nValue = MainWindow.Instance.LoadInt("FGTrans", nValue);

            // Transparency is set before subscribing to PropertyChanged, and the timer does not
            // exist yet, so this initial value starts no debounce.
            m_data.Transparency = nValue;

            m_data.PropertyChanged += dataPropertyChanged;
            DataContext = m_data;


            // The handler is taken only when the editor is in em_EditMask mode. It then receives
            // the current mode, brush width and transparency straight away rather than waiting for
            // user changes.
            if ((imageEditor != null) && (imageEditor.EditorMode == Globals.editorMode.em_EditMask))
            {
                m_LiveMaskEditActionHandler = imageEditor as ILiveMaskEditActionHandler;
                
                m_LiveMaskEditActionHandler.Update_MaskMode(m_MaskMode);
                m_LiveMaskEditActionHandler.Update_BrushWidth((int)BrushWidthSlider.Value);
                m_LiveMaskEditActionHandler.Update_BG_Transparency((int)m_data.Transparency);
            }

            // Created here but not started; dataPropertyChanged starts it.
            m_Timer = new DispatcherTimer();
            m_Timer.Interval = new TimeSpan(0, 0, 0, 0, m_nUpdateIntervall);
            m_Timer.Tick += dispatcherTimer_Tick;


            Visibility = Visibility.Visible;
            Focusable = true;
            this.Focus();

            // reset animation to force a clean start of the current mode's animation
            startStopAnimation(m_MaskMode);

            m_bBlocked = false;
            UpdateLayout();
        }

        /// <summary>
        /// Selecting the mode that is already active toggles it off to None, e.g. clicking Add
        /// while in Add leaves all three radios unchecked. The other radios are always cleared, and
        /// the animation and the handler are updated to the resulting mode.
        /// </summary>
        private void switchMaskModeByButtonId(Globals.MaskEditMode mode)
        {
            if (mode == Globals.MaskEditMode.Remove)
            {
                m_MaskMode = (m_MaskMode == Globals.MaskEditMode.Remove) ? Globals.MaskEditMode.None : Globals.MaskEditMode.Remove;

                radioButtonAdd.IsChecked = false;
                radioButtonFrame.IsChecked = false;
                radioButtonRemove.IsChecked = (m_MaskMode == Globals.MaskEditMode.Remove);

            } else if (mode == Globals.MaskEditMode.Add) {
                m_MaskMode = (m_MaskMode == Globals.MaskEditMode.Add) ? Globals.MaskEditMode.None : Globals.MaskEditMode.Add;

                radioButtonRemove.IsChecked = false;
                radioButtonFrame.IsChecked = false;
                radioButtonAdd.IsChecked = (m_MaskMode == Globals.MaskEditMode.Add);

            }
            else if (mode == Globals.MaskEditMode.Frame)
            {
                m_MaskMode = (m_MaskMode == Globals.MaskEditMode.Frame) ? Globals.MaskEditMode.None : Globals.MaskEditMode.Frame;

                radioButtonAdd.IsChecked = false;
                radioButtonRemove.IsChecked = false;
                radioButtonFrame.IsChecked = (m_MaskMode == Globals.MaskEditMode.Frame);

            }
            else
            {
                m_MaskMode = Globals.MaskEditMode.None;

                radioButtonAdd.IsChecked = false;
                radioButtonRemove.IsChecked = false;
                radioButtonFrame.IsChecked = false;
            }

            startStopAnimation(m_MaskMode);

            if (m_LiveMaskEditActionHandler != null)
            {
                m_LiveMaskEditActionHandler.Update_MaskMode(m_MaskMode);
            }
        }

        private void radioButtonmask_Click(object sender, RoutedEventArgs e)
        {
            // Tags are parsed as integers: 0 is Remove, 1 is Add and 2 is Frame, and any other
            // number becomes None. A non-numeric tag makes Int32.Parse throw.
            int tag = Int32.Parse((sender as RadioButton).Tag.ToString());
            Globals.MaskEditMode mode = Globals.MaskEditMode.None;

            if (tag == 0) { mode = Globals.MaskEditMode.Remove; }
            if (tag == 2) { mode = Globals.MaskEditMode.Frame; }
            if (tag == 1) { mode = Globals.MaskEditMode.Add; }

            switchMaskModeByButtonId(mode);
        }

        private void OnBrushWidthChange(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (m_LiveMaskEditActionHandler != null)
            {
                // The width is truncated to int before it is sent, so 15.9 is sent as 15.
                m_LiveMaskEditActionHandler.Update_BrushWidth((int)BrushWidthSlider.Value);
            }
        }

        public void ClosePanel()
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer = null;
            }

            // The transparency saved here is read from BGTransparencySlider, not from m_data.
            MainWindow.Instance.StoreInt("FGMode", (int)m_MaskMode);
            MainWindow.Instance.StoreInt("FGBrush", (int)BrushWidthSlider.Value);
            MainWindow.Instance.StoreInt("FGTrans", (int)BGTransparencySlider.Value);

            m_LiveMaskEditActionHandler = null;
        }

        /// <summary>
        /// Stopping first makes the timer one-shot, so a burst of changes produces a single update
        /// with the latest value, rounded by common.roundToInt.
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            if (m_Timer != null)
            {
                m_Timer.Stop();
            }

            if (m_bBlocked)
                return;

            if (m_LiveMaskEditActionHandler != null)
            {
                m_LiveMaskEditActionHandler.Update_BG_Transparency(common.roundToInt(m_data.Transparency));
            }
        }

        private void dataPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Each change restarts the 250 ms interval, so the tick fires only after changes have
            // paused for that long.
            if (m_Timer != null)
            {
                m_Timer.Stop();
                m_Timer.Start();
            }
        }

        private void Button_Yes_Click(object sender, RoutedEventArgs e)
        {
            if (m_LiveMaskEditActionHandler != null)
            {
                // The Yes button passes false to ApplyMaskEditChanges and the No button passes
                // true.
                m_LiveMaskEditActionHandler.ApplyMaskEditChanges(false);
            }
        }


        private void Button_No_Click(object sender, RoutedEventArgs e)
        {
            if (m_LiveMaskEditActionHandler != null)
            {
                m_LiveMaskEditActionHandler.ApplyMaskEditChanges(true);
            }
        }

        private void Button_Next_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.Instance.HandleMainCommands(MainCommands.wizard_next);
        }

        private void Button_Reset_Click(object sender, RoutedEventArgs e)
        {
            m_LiveMaskEditActionHandler.ResetMaskEditChanges();
        }

        /// <summary>
        /// A right click switches Add to Remove, and switches any other mode (Remove, Frame or
        /// None) to Add. The wheel moves the brush slider by m_BrushWidthDelta, Slider keeps Value
        /// within Minimum and Maximum, and OnBrushWidthChange forwards the result.
        /// </summary>
        public void sendUserCommand(Globals.EditorMessage message)
        {
            switch(message)
            {
                case Globals.EditorMessage.RightMouseButton:
                    if (m_MaskMode == Globals.MaskEditMode.Add)
                    {
                        switchMaskModeByButtonId(Globals.MaskEditMode.Remove);
                    } else {
                        switchMaskModeByButtonId(Globals.MaskEditMode.Add);
                    }
                    break;

                case Globals.EditorMessage.MouseWheelUp:
                    BrushWidthSlider.Value += m_BrushWidthDelta;
                    break;

                case Globals.EditorMessage.MouseWheelDown:
                    BrushWidthSlider.Value -= m_BrushWidthDelta;
                    break;

                case Globals.EditorMessage.AutoCutoutFinished:
                    // Switching to None first ensures the following Add call really selects Add;
                    // called alone while Add is active, it would toggle Add off.
                    switchMaskModeByButtonId(Globals.MaskEditMode.None);
                    switchMaskModeByButtonId(Globals.MaskEditMode.Add);
                    break;
            }
        }
    }
}
