/*
 * Drives an interactive mask editor over a picture view. Brush strokes and frame rectangles go to
 * the view's image processor, and three layer bitmaps (background, knowledge mask, user mask) are
 * rebuilt from that processor and drawn at set opacities. Init loads clipped cutout settings,
 * starts object detection with the add and remove brush colours, and builds the layers.
 * DoInitialAutoCutoutExternalThread runs the two cutout steps. The mouse handlers then stamp mask
 * shapes or collect a frame, and ApplyMaskEditChanges, ResetMaskEditChanges or EndTool finish the
 * edit. The m_bCloseAllowed flag is cleared around most processor calls, so CloseAllowed reports
 * false while they run.
 */
using Common.Logging.Interfaces;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace BGR.classes
{
    /// <summary>
    /// Mask-editing tool that also acts as the live mask edit action handler. Every drawing change
    /// ends in m_PictureView.doInvalidateVisual, so that OnRender repaints from the cached layer
    /// bitmaps.
    /// </summary>
    internal class CMaskEditor : classes.CBaseImageEditor, classes.ILiveMaskEditActionHandler
    {
        /// <summary>
        /// Passed unchanged to every cutout and frame-detection call. No method in this class
        /// assigns it again.
        /// </summary>
        private int m_nMattingMode = 1;
        /// <summary>
        /// Reloaded by load_od_settings before each processing call, with the current value as the
        /// fallback, and then clipped to 0..200.
        /// </summary>
        private int m_nForegroundThreshold = 200;
        private int m_nBackgroundThreshold = 200;
        /// <summary>
        /// Clipped to 0..10 after loading, so a stored 25 becomes 10.
        /// </summary>
        private int m_nErodeSize = 10;

        /// <summary>
        /// Layer bitmaps read from the image processor. They stay null until the first Update*
        /// call, and OnRender draws the plain picture only while all three are null.
        /// </summary>
        private System.Windows.Media.Imaging.BitmapSource m_BackgroundImage;
        private System.Windows.Media.Imaging.BitmapSource m_ForegroundImage;
        private System.Windows.Media.Imaging.BitmapSource m_UserMaskImage;

        /// <summary>
        /// True from a left press inside the inner area until the next left release. While it is
        /// set, mouse moves paint or resize the frame.
        /// </summary>
        private bool m_bMouseDownEditing;
        /// <summary>
        /// True while the pointer is inside the view minus the scroll bar sizes. The brush circle
        /// is drawn only then.
        /// </summary>
        private bool m_bInsideInnerWindow;
        private static readonly ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// None ignores presses, Add and Remove stamp brush shapes, and Frame drags a rectangle for
        /// object detection in that area.
        /// </summary>
        private classes.Globals.MaskEditMode m_MaskEditMode;

        /// <summary>
        /// Background layer opacity, set from a transparency percentage by Update_BG_Transparency.
        /// The user mask layer is drawn at m_fCursorOpacity.
        /// </summary>
        private double m_fBGOpacity = 0.6;
        private double m_fCursorOpacity = 0.5;
        /// <summary>
        /// Sent to the processor as the shape size and also used as the radius of the on-screen
        /// brush circle.
        /// </summary>
        private int m_nBrushWidth = 10;

        private SolidColorBrush m_AddBrush;
        private SolidColorBrush m_RemoveBrush;
        private SolidColorBrush m_FrameBrush;
        private SolidColorBrush m_FramePenColor;

        /// <summary>
        /// Last pointer position in input-element coordinates. The value (-1,-1) means no pointer,
        /// and OnRender skips the circle for negative values.
        /// </summary>
        private System.Windows.Point m_ActualMousePosition;

        /// <summary>
        /// Start and current corner of the frame being dragged, in input-element coordinates. Both
        /// are (-1,-1) when no frame is in progress.
        /// </summary>
        private System.Windows.Point m_DrawFrameMouseDownPoint;
        private System.Windows.Point m_DrawFrameMouseMovePoint;

        /// <summary>
        /// Unsaved is set by any left release in a non-None mode. Reset becomes possible after
        /// edits are applied or a frame is detected, and both flags feed
        /// HandleUpdateEnableControls.
        /// </summary>
        private bool m_bUnsavedMaskEdits;
        private bool m_bResetEnabled;

        private ToolMenuPanels.IImageEditorPanel m_ParentEditorPanel;

        /// <summary>
        /// CloseAllowed returns this flag. EndTool does nothing and returns -1 while it is false.
        /// </summary>
        private bool m_bCloseAllowed = true;

        /// <summary>
        /// Brushes come from application resources and are frozen so they cannot change later. If a
        /// resource is missing or is not a SolidColorBrush, the as-cast yields null and Freeze
        /// throws.
        /// </summary>
        public CMaskEditor(classes.IPictureView pictureView, IInputElement inputElement) : base(pictureView, inputElement)
        {
            m_ParentEditorPanel = null;

            m_bUnsavedMaskEdits = false;
            m_bResetEnabled = false;

            m_BackgroundImage = null;
            m_ForegroundImage = null;
            m_UserMaskImage = null;

            m_bMouseDownEditing = false;
            m_bInsideInnerWindow = false;

            m_MaskEditMode = classes.Globals.MaskEditMode.None;
            m_nBrushWidth = 10;

            m_AddBrush = System.Windows.Application.Current.Resources["MaskEditAddColorNormal"] as System.Windows.Media.SolidColorBrush;
            m_AddBrush.Freeze();

            m_RemoveBrush = System.Windows.Application.Current.Resources["MaskEditRemoveColorNormal"] as System.Windows.Media.SolidColorBrush;
            m_RemoveBrush.Freeze();

            m_FrameBrush = System.Windows.Application.Current.Resources["MaskEditFrameBrushColor"] as System.Windows.Media.SolidColorBrush;
            m_FrameBrush.Freeze();

            m_FramePenColor = System.Windows.Application.Current.Resources["MaskEditFramePenColor"] as System.Windows.Media.SolidColorBrush;
            m_FramePenColor.Freeze();

            m_ActualMousePosition = new System.Windows.Point(-1, -1);

            m_DrawFrameMouseDownPoint = new System.Windows.Point(-1, -1);
            m_DrawFrameMouseMovePoint = new System.Windows.Point(-1, -1);

            m_bCloseAllowed = true;
        }

        ~CMaskEditor()
        {
            m_ParentEditorPanel = null;
            m_bMouseDownEditing = false;
        }

        public override classes.Globals.editorMode EditorMode
        {
            get { return classes.Globals.editorMode.em_EditMask; }
        }

        /// <summary>
        /// Clamps an int into [nMin, nMax]. For example, clipValue(250, 0, 200) returns 200 and
        /// clipValue(-3, 0, 200) returns 0.
        /// </summary>
        private int clipValue(int nValue, int nMin, int nMax)
        {
            if (nValue < nMin)
            {
                return nMin;
            }
            if (nValue > nMax)
            {
                return nMax;
            }

            return nValue;
        }

        /// <summary>
        /// Refreshes the three cutout parameters from BGRApp storage, passing each current value as
        /// the fallback. Called before every processing call so changed settings take effect.
        /// </summary>
        private void load_od_settings()
        {
            m_nForegroundThreshold = BGR.Interop.classes.BGRApp.Instance.LoadInt(classes.Globals.REG_ForegroundThreshold, m_nForegroundThreshold);
            m_nForegroundThreshold = clipValue(m_nForegroundThreshold, 0, 200);

            m_nBackgroundThreshold = BGR.Interop.classes.BGRApp.Instance.LoadInt(classes.Globals.REG_BackgroundThreshold, m_nBackgroundThreshold);
            m_nBackgroundThreshold = clipValue(m_nBackgroundThreshold, 0, 200);

            m_nErodeSize = BGR.Interop.classes.BGRApp.Instance.LoadInt(classes.Globals.REG_ErodeSize, m_nErodeSize);
            m_nErodeSize = clipValue(m_nErodeSize, 0, 10);
        }

        /// <summary>
        /// The order matters. Settings load first, the processor is initialised with the brush
        /// colours, the modified picture is pushed into the view, and only then are the layer
        /// bitmaps rebuilt from the processor.
        /// </summary>
        public override void Init(ToolMenuPanels.IImageEditorPanel editorPanel) // before editor starts
        {
            load_od_settings();

            m_ParentEditorPanel = editorPanel;

            m_bUnsavedMaskEdits = false;
            m_bResetEnabled = false;

            m_MaskEditMode = classes.Globals.MaskEditMode.None;
            m_nBrushWidth = 10;

            m_bMouseDownEditing = false;
            m_bInsideInnerWindow = false;
            m_bCloseAllowed = false;

            // Close is disallowed only for the duration of this call.
            m_PictureView.ImageProcessorObject().ObjectDetection_Init(m_AddBrush.Color, m_RemoveBrush.Color);

            m_bCloseAllowed = true;

            m_PictureView.doUpdateImagesAndSize(classes.Globals.PictureIdModified);

            UpdateAllImages();
            m_PictureView.doInvalidateVisual();
        }

        /// <summary>
        /// Only the last update invalidates the view, so rebuilding all three layers causes a
        /// single repaint.
        /// </summary>
        public void UpdateAllImages()
        {
            UpdateBackgroundImage(false);
            UpdateForegroundImage(false);
            UpdateUserMaskImage(true);
        }

        private void UpdateBackgroundImage(bool bInvalidateVisual)
        {
            // Wraps the processor's background layer at the picture size rounded to whole pixels.
            // The size must match the current image, or the layer would be stretched by OnRender.
            m_BackgroundImage = new ImageProcessorBitmapSource(
                m_PictureView.ImageProcessorObject(),
                (int)classes.ImageLayer.IL_BACKGROUND_IMAGE,
                utils.common.roundToInt(m_PictureView.getImageWidth()),
                utils.common.roundToInt(m_PictureView.getImageHeight())
            );

            // Forces a collection and waits for finalizers, so unreferenced layer bitmaps from
            // earlier updates are reclaimed before the method continues.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            if (bInvalidateVisual)
            {
                m_PictureView.doInvalidateVisual();
            }
        }

        public override bool CloseAllowed()
        {
            return m_bCloseAllowed;
        }

        private void UpdateForegroundImage(bool bInvalidateVisual)
        {
            m_ForegroundImage = new ImageProcessorBitmapSource(
                m_PictureView.ImageProcessorObject(),
                (int)classes.ImageLayer.IL_KNOWLEDGE_MASK_IMAGE,
                utils.common.roundToInt(m_PictureView.getImageWidth()),
                utils.common.roundToInt(m_PictureView.getImageHeight())
            );

            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            if (bInvalidateVisual)
            {
                m_PictureView.doInvalidateVisual();
            }
        }

        private void UpdateUserMaskImage(bool bInvalidateVisual)
        {
            m_UserMaskImage = new ImageProcessorBitmapSource(
                m_PictureView.ImageProcessorObject(),
                (int)classes.ImageLayer.IL_USER_MASK_IMAGE,
                utils.common.roundToInt(m_PictureView.getImageWidth()),
                utils.common.roundToInt(m_PictureView.getImageHeight())
            );

            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();

            if (bInvalidateVisual)
            {
                m_PictureView.doInvalidateVisual();
            }
        }

        /// <summary>
        /// Returns -1 early if close is blocked or the view is null; otherwise it returns 0. With
        /// bBreak, pending mask edits are finished first and bBreak is passed on to the threaded
        /// end of object detection. Exceptions are logged and close is re-enabled.
        /// </summary>
        public override int EndTool(bool bBreak)
        {
            try
            {
                if (!m_bCloseAllowed)
                {
                    return -1;
                }
                m_bMouseDownEditing = false;

                // The panel reference is dropped before the null check below, so even the -1 path
                // for a null view leaves no panel attached.
                m_ParentEditorPanel = null;

                if (null == m_PictureView)
                {
                    return -1;
                }

                if (bBreak)
                {
                    ApplyMaskEditChanges(true);
                }

                m_bCloseAllowed = false;
                if (null != m_PictureView.ImageProcessorObject())
                {
                    m_PictureView.ImageProcessorObject().ObjectDetection_EndInitThreaded(MainWindow.Instance, bBreak);
                }
                else
                {
                    log.Info("m_PictureView.ImageProcessorObject() == null");
                }
                m_bCloseAllowed = true;
            }
            catch (System.Exception e)
            {
                log.Exception(e);
                m_bCloseAllowed = true;
            }
            MainWindow.Instance.HandleUpdateEnableControls();

            return 0;
        }

        public bool ResetEnabled()
        {
            return m_bResetEnabled;
        }

        public bool HasUnsavedMaskEdits()
        {
            return m_bUnsavedMaskEdits;
        }

        public override string GetHelpTopic()
        {
            return classes.Globals.HelpIDEditmask;
        }

        public override int HandleCommand(MainCommands command)
        {
            return 0;
        }

        public override void ExecuteShortCut(string sCommand)
        {
            if (sCommand == "F1")
            {
                MainWindow.Instance.ShowHelpAutomatic();
            }
        }

        /// <summary>
        /// Runs cutout step 1, then step 2 with the loaded settings, and returns false if either
        /// result is negative. On success it tells the panel that the auto cutout finished. Any
        /// exception, including a null panel, is logged and also yields false.
        /// </summary>
        public bool DoInitialAutoCutoutExternalThread()
        {
            m_bCloseAllowed = false;

            try
            {
                load_od_settings();

                int nResult = m_PictureView.ImageProcessorObject().ObjectDetection_DoCutoutStep1Threaded(MainWindow.Instance);
                log.Info("result of cutout step 1: " + nResult.ToString());
                if (nResult < 0)
                {
                    m_bCloseAllowed = true;
                    return false;
                }

                nResult = m_PictureView.ImageProcessorObject().ObjectDetection_DoCutoutStep2Threaded(
                    MainWindow.Instance,
                    m_nMattingMode,
                    m_nForegroundThreshold,
                    m_nBackgroundThreshold,
                    m_nErodeSize
                );
                log.Info("result of cutout step 2: " + nResult.ToString());
                if (nResult < 0)
                {
                    m_bCloseAllowed = true;
                    return false;
                }
                m_ParentEditorPanel.sendUserCommand(Globals.EditorMessage.AutoCutoutFinished);
            }
            catch (System.Exception e)
            {
                log.Exception(e);
                m_bCloseAllowed = true;
                return false;
            }
            m_bCloseAllowed = true;

            return true;
        }

        /// <summary>
        /// Leaving Add or Remove for a mode other than Add or Remove applies the open edit with
        /// bBreak true. Switching between Add and Remove keeps the edit open.
        /// </summary>
        public void Update_MaskMode(classes.Globals.MaskEditMode MaskMode)
        {
            classes.Globals.MaskEditMode oldMaskMode = m_MaskEditMode;
            m_MaskEditMode = MaskMode;

            if (
                (oldMaskMode == classes.Globals.MaskEditMode.Remove) ||
                (oldMaskMode == classes.Globals.MaskEditMode.Add)
            )
            {
                if ((m_MaskEditMode != classes.Globals.MaskEditMode.Add) && (m_MaskEditMode != classes.Globals.MaskEditMode.Remove))
                {
                    // end the mask edit
                    ApplyMaskEditChanges(true);
                }
            }

            MainWindow.Instance.HandleUpdateEnableControls();
            m_PictureView.doInvalidateVisual();
        }

        public override void OnMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            if (null != m_ParentEditorPanel)
            {
                if (Keyboard.Modifiers == ModifierKeys.Control) // brush size
                {
                    // A zero stored setting keeps the natural direction. With inversion on, Delta
                    // 120 becomes -120 and sends MouseWheelDown.
                    double factor = (MainWindow.Instance.LoadInt(classes.Globals.REG_INVERTMOUSEWHEEL, 0) == 0) ? 1.0 : -1.0;
                    bool bToUp = (e.Delta * factor) > 0;
                    m_ParentEditorPanel.sendUserCommand(bToUp ? classes.Globals.EditorMessage.MouseWheelUp : classes.Globals.EditorMessage.MouseWheelDown);

                    e.Handled = true;
                    return;
                }
            }

            // zoom in/out
            base.OnMouseWheel(sender, e);
        }

        public void Update_BrushWidth(int nWidth)
        {
            m_nBrushWidth = nWidth;
            m_PictureView.doInvalidateVisual();
        }

        /// <summary>
        /// Discards user edits by resetting detection and rerunning cutout step 2 with fresh
        /// settings. The user mask and foreground layers are then rebuilt and both edit flags
        /// cleared.
        /// </summary>
        public void ResetMaskEditChanges()
        {
            load_od_settings();

            m_bCloseAllowed = false;
            m_PictureView.ImageProcessorObject().ObjectDetection_Reset();
            m_PictureView.ImageProcessorObject().ObjectDetection_DoCutoutStep2Threaded(
                MainWindow.Instance,
                m_nMattingMode,
                m_nForegroundThreshold,
                m_nBackgroundThreshold,
                m_nErodeSize);
            m_PictureView.doInvalidateVisual();

            UpdateUserMaskImage(false);
            UpdateForegroundImage(true);

            m_bUnsavedMaskEdits = false;
            m_bResetEnabled = false;
            MainWindow.Instance.HandleUpdateEnableControls();
            m_bCloseAllowed = true;
        }

        /// <summary>
        /// With bBreak true the user mask edit is only finished. With false, cutout step 2 also
        /// reruns and reset becomes available. In both cases the user mask and foreground layers
        /// are rebuilt afterwards.
        /// </summary>
        public void ApplyMaskEditChanges(bool bBreak)
        {
            load_od_settings();

            m_bCloseAllowed = false;
            if (bBreak)
            {
                m_PictureView.ImageProcessorObject().Objectdetection_FinishUserMaskEditThreaded(MainWindow.Instance, true);
            }
            else
            {
                m_PictureView.ImageProcessorObject().Objectdetection_FinishUserMaskEditThreaded(MainWindow.Instance, false);
                m_PictureView.ImageProcessorObject().ObjectDetection_DoCutoutStep2Threaded(
                    MainWindow.Instance,
                    m_nMattingMode,
                    m_nForegroundThreshold,
                    m_nBackgroundThreshold,
                    m_nErodeSize
                );
            }
            m_bCloseAllowed = true;

            UpdateUserMaskImage(false);
            UpdateForegroundImage(true);
            m_bUnsavedMaskEdits = false;
            if (!bBreak)
            {
                m_bResetEnabled = true;
            }
            MainWindow.Instance.HandleUpdateEnableControls();
        }

        /// <summary>
        /// Clamps a double into [0, fMax]. For example, ClipValue(-5, 99) returns 0 and
        /// ClipValue(150, 99) returns 99.
        /// </summary>
        private double ClipValue(double fV, double fMax)
        {
            if (fV < 0)
            {
                return 0;
            }
            if (fV > fMax)
            {
                return fMax;
            }
            return fV;
        }

        /// <summary>
        /// Clamps both corners to the image and orders them, then runs detection in the rectangle
        /// given as origin plus size. For example, corners (300,50) and (100,200) on a 250-wide
        /// image give X1 = 249 and X2 = 100, which swap into x = 100, width = 149.
        /// </summary>
        private void ApplyDrawFrameChanges(double X1, double Y1, double X2, double Y2)
        {
            load_od_settings();

            m_bCloseAllowed = false;
            try
            {
                X1 = ClipValue(X1, m_PictureView.getImageWidth() - 1);
                X2 = ClipValue(X2, m_PictureView.getImageWidth() - 1);
                Y1 = ClipValue(Y1, m_PictureView.getImageHeight() - 1);
                Y2 = ClipValue(Y2, m_PictureView.getImageHeight() - 1);

                if (X2 < X1)
                {
                    double tmp = X1;
                    X1 = X2;
                    X2 = tmp;
                }
                if (Y2 < Y1)
                {
                    double tmp = Y1;
                    Y1 = Y2;
                    Y2 = tmp;
                }

                int nResult = m_PictureView.ImageProcessorObject().ObjectDetection_DoObjectDetectionInFrame(
                    MainWindow.Instance,
                    X1,
                    Y1,
                    X2 - X1,
                    Y2 - Y1,
                    m_nMattingMode,
                    m_nForegroundThreshold,
                    m_nBackgroundThreshold,
                    m_nErodeSize
                );
                log.Info("result of cutout: " + nResult.ToString());
            }
            catch (System.Exception ex)
            {
                log.Exception(ex);
            }
            // Runs even after a caught exception, so the layers and flags are always refreshed
            // once the frame is processed.
            UpdateUserMaskImage(false);
            UpdateForegroundImage(true);
            m_bUnsavedMaskEdits = false;
            m_bResetEnabled = true;
            m_bCloseAllowed = true;
            MainWindow.Instance.HandleUpdateEnableControls();
        }

        public void Update_BG_Transparency(int nValue)
        {
            // The value is a transparency percentage. For example, 40 gives opacity 0.6 and 100
            // makes the background invisible.
            m_fBGOpacity = 1.0 - nValue / 100.0;
            m_PictureView.doInvalidateVisual();
        }

        public override void OnMouseLeave(object sender, MouseEventArgs e)
        {
            // The sentinel hides the brush circle until the pointer returns.
            m_ActualMousePosition = new System.Windows.Point(-1, -1);
            m_PictureView.doInvalidateVisual();
        }

        public override void OnLeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (m_MaskEditMode == classes.Globals.MaskEditMode.None)
            {
                return;
            }

            var pos = e.GetPosition(m_InputElement);
            var windowPos = m_PictureView.MousePosToWindowPos(e);
            var windowSize = m_PictureView.WindowSize;

            // The scroll bar width and height are subtracted, so a press on a scroll bar or the
            // last pixel does not start editing.
            if ((windowPos.X + SystemParameters.VerticalScrollBarWidth < windowSize.Width - 1) && (windowPos.Y + SystemParameters.HorizontalScrollBarHeight < windowSize.Height - 1))
            {
                if (classes.Globals.MaskEditMode.None != m_MaskEditMode)
                {
                    m_bMouseDownEditing = true;
                    m_bInsideInnerWindow = true;
                    // Captures the mouse so moves and the release still arrive when the drag
                    // leaves the view.
                    m_PictureView.MouseCapture();

                    if ((m_MaskEditMode == classes.Globals.MaskEditMode.Add) || (m_MaskEditMode == classes.Globals.MaskEditMode.Remove))
                    {
                        m_bCloseAllowed = false;

                        // Stamps at the last OnMouseMove position rather than at pos, using the
                        // mode's numeric value as the shape kind.
                        m_PictureView.ImageProcessorObject().Objectdetection_AddUserMaskShape((int)m_MaskEditMode, m_ActualMousePosition.X, m_ActualMousePosition.Y, m_nBrushWidth);

                        m_bCloseAllowed = true;
                        UpdateUserMaskImage(false);
                    }
                    else
                    {
                        // Both corners start at the press point, so an immediate release gives a
                        // zero-size frame.
                        m_DrawFrameMouseDownPoint = pos;
                        m_DrawFrameMouseMovePoint = pos;
                    }

                    m_PictureView.doInvalidateVisual();
                }
            }
        }

        public override void OnRightMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (null != m_ParentEditorPanel)
            {
                m_ParentEditorPanel.sendUserCommand(Globals.EditorMessage.RightMouseButton);
            }
        }

        /// <summary>
        /// Any left release in a non-None mode marks the edits unsaved. A frame is applied only if
        /// the drag was more than 20 units in both directions, and the frame points and drag flag
        /// are reset in every case.
        /// </summary>
        public override void OnLeftMouseUp(object sender, MouseButtonEventArgs e)
        {
            m_PictureView.MouseRelease();
            if (classes.Globals.MaskEditMode.None != m_MaskEditMode)
            {
                m_bUnsavedMaskEdits = true;
                m_bInsideInnerWindow = false;

                if (classes.Globals.MaskEditMode.Frame == m_MaskEditMode)
                {
                    if (m_bMouseDownEditing)
                    {
                        m_bMouseDownEditing = false;
                        m_PictureView.doInvalidateVisual();

                        // For example, a 30 by 10 drag is ignored, while a 30 by 25 drag runs
                        // detection.
                        if ((System.Math.Abs(m_DrawFrameMouseMovePoint.X - m_DrawFrameMouseDownPoint.X) > 20) && (System.Math.Abs(m_DrawFrameMouseDownPoint.Y - m_DrawFrameMouseMovePoint.Y) > 20))
                        {
                            ApplyDrawFrameChanges(m_DrawFrameMouseDownPoint.X, m_DrawFrameMouseDownPoint.Y, m_DrawFrameMouseMovePoint.X, m_DrawFrameMouseMovePoint.Y);
                        }
                    }
                }
            }

            m_DrawFrameMouseMovePoint = new System.Windows.Point(-1, -1);
            m_DrawFrameMouseDownPoint = new System.Windows.Point(-1, -1);

            m_bMouseDownEditing = false;
            MainWindow.Instance.HandleUpdateEnableControls();

            m_PictureView.doInvalidateVisual();
        }

        public override void OnMouseMove(object sender, MouseEventArgs e)
        {
            m_ActualMousePosition = e.GetPosition(m_InputElement);

            var windowPos = m_PictureView.MousePosToWindowPos(e);
            var windowSize = m_PictureView.WindowSize;

            // Recomputed on every move, so leaving the inner area during a drag stops painting and
            // frame updates until the pointer comes back.
            m_bInsideInnerWindow = (windowPos.X + SystemParameters.VerticalScrollBarWidth < windowSize.Width - 1) && (windowPos.Y + SystemParameters.HorizontalScrollBarHeight < windowSize.Height - 1);

            if (m_bInsideInnerWindow && m_bMouseDownEditing)
            {
                if (classes.Globals.MaskEditMode.Frame == m_MaskEditMode)
                {
                    m_DrawFrameMouseMovePoint = m_ActualMousePosition;
                    m_PictureView.doInvalidateVisual();
                }
                else
                {
                    // Each move event while dragging stamps another shape, so the spacing between
                    // stamps follows the pointer speed.
                    m_bCloseAllowed = false;
                    m_PictureView.ImageProcessorObject().Objectdetection_AddUserMaskShape((int)m_MaskEditMode, m_ActualMousePosition.X, m_ActualMousePosition.Y, m_nBrushWidth);
                    m_bCloseAllowed = true;
                    UpdateUserMaskImage(false);
                }
            }
            m_PictureView.doInvalidateVisual();
        }

        /// <summary>
        /// Draws the background, then the foreground, then the user mask, and falls back to the
        /// plain picture only when no layer exists. The brush circle or frame outline is drawn on
        /// top.
        /// </summary>
        public override void OnRender(DrawingContext dc, Size renderSize)
        {
            bool bRenderOriginalImage = true;
            if (null != m_BackgroundImage)
            {
                dc.PushOpacity(m_fBGOpacity);
                dc.DrawImage(m_BackgroundImage, new Rect(0, 0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight()));
                dc.Pop();
                bRenderOriginalImage = false;
            }

            if (null != m_ForegroundImage)
            {
                dc.DrawImage(m_ForegroundImage, new Rect(0, 0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight()));
                bRenderOriginalImage = false;
            }

            if (null != m_UserMaskImage)
            {
                dc.PushOpacity(m_fCursorOpacity);
                dc.DrawImage(m_UserMaskImage, new Rect(0, 0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight()));
                dc.Pop();
                bRenderOriginalImage = false;
            }

            if (bRenderOriginalImage)
            {
                var image = m_PictureView.Image();
                if (null != image)
                {
                    dc.DrawImage(image, new Rect(0, 0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight()));
                }
            }

            if ((m_MaskEditMode == classes.Globals.MaskEditMode.Add) || (m_MaskEditMode == classes.Globals.MaskEditMode.Remove))
            {
                if (m_bInsideInnerWindow)
                {
                    if ((m_ActualMousePosition.X >= 0) && (m_ActualMousePosition.Y >= 0))
                    {
                        if (classes.Globals.MaskEditMode.Remove == m_MaskEditMode)
                        {
                            // The pen width is scaled by the view's scale factor, while the circle
                            // radius is the brush width.
                            Pen p = new Pen(m_RemoveBrush, classes.Globals.MaskEditCircleWidth * m_PictureView.getScaleFactor());
                            p.Freeze();

                            dc.DrawEllipse(null, p, m_ActualMousePosition, m_nBrushWidth, m_nBrushWidth);
                        }
                        else if (classes.Globals.MaskEditMode.Add == m_MaskEditMode)
                        {
                            Pen p = new Pen(m_AddBrush, classes.Globals.MaskEditCircleWidth * m_PictureView.getScaleFactor());
                            p.Freeze();
                            dc.DrawEllipse(null, p, m_ActualMousePosition, m_nBrushWidth, m_nBrushWidth);
                        }
                    }
                }
            }
            else if (
                (m_MaskEditMode == classes.Globals.MaskEditMode.Frame) &&
                (m_DrawFrameMouseDownPoint.X >= 0) &&
                m_bMouseDownEditing
            )
            {
                // The rectangle spans the press point and the current corner, and is drawn with
                // rounded corners of radius 4.
                Rect rect = BGR.classes.utils.graphics.correctRectangle(new Rect(m_DrawFrameMouseDownPoint, m_DrawFrameMouseMovePoint));
                Pen borderPen = new Pen(m_FramePenColor, 1.0);
                dc.DrawRoundedRectangle(m_FrameBrush, borderPen, rect, null, 4.0, null, 4.0, null);
            }
        }
    }
}
