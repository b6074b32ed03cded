/*
 * Lets the user place a cut-out foreground overlay on a chosen background, then move and resize it
 * with nine edit marks drawn over the picture view, passing every change to the view's image
 * processor. Init prepares the processor and the mark table. UpdatebackgroundAction and
 * HandleCommand push settings to the processor, read back the overlay size, rebuild the marks and
 * recreate the foreground bitmap. The mouse handlers run a small state machine: a press on a mark
 * snapshots all marks, each move recomputes them from that snapshot, and the release commits the
 * new rectangle. m_bCloseAllowed is cleared around processor calls, so CloseAllowed and EndTool
 * refuse to close while one is running.
 */
namespace BGR.classes
{
    using Common.Logging.Classes;
    using Common.Logging.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;

    public class CChangebackgroundImageEditor : CBaseImageEditor, ILiveChangebackgroundActionHandler
    {
        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();
        //
        // private data MEMBERS ===========================================================
        //
        private const int m_nEditMarkCount = 9;
        /// <summary>
        /// Selected background mode; OverlayEditable derives from it whether the overlay can be
        /// dragged and whether marks are drawn.
        /// </summary>
        private Globals.bgMode m_BGMode;
        private Globals.bgColorMode m_BGColorMode;
        /// <summary>
        /// Drag state driven by UpdateState: stRectangleReady accepts a new drag, and
        /// stCorrectRectangle or stMoveRectangle last from mouse down to mouse up.
        /// </summary>
        private editStates m_ActualState;
        /// <summary>
        /// Starts as ar_none, the enum default; ar_image locks the rectangle to the original
        /// overlay's width/height ratio and hides the four side marks.
        /// </summary>
        private aspectRatio m_nAspectRatioMode;
        private Point m_MouseDownPoint;
        private Point m_MouseMovePoint;
        /// <summary>
        /// Set when the edited rectangle is under one pixel wide or high; UpdateEditMarks uses it
        /// to fall back to stNothing when asked to update the state.
        /// </summary>
        private bool m_bClippingZero;
        private editModes m_nEditMode;
        /// <summary>
        /// Index into m_aEditMarks of the mark under the cursor, or -1 for none; OnLeftMouseDown
        /// only starts a drag when it is 0 or more.
        /// </summary>
        private int m_nMouseItem;
        /// <summary>
        /// Bitmap drawn between marks 0 and 7 by OnRender; null means only the background is drawn,
        /// which happens after Init and after any failed processor call.
        /// </summary>
        private BitmapSource m_ForegroundImage;
        /// <summary>
        /// Overlay size in picture pixels as reported by the processor; UpdatePts builds the
        /// rectangle as mark 0 plus this size.
        /// </summary>
        private double m_fEditedOverlayWidth;
        private double m_fEditedOverlayHeight;
        /// <summary>
        /// Nine marks in fixed order: 0 top-left, 1 top middle, 2 top-right, 3 left middle, 4 right
        /// middle, 5 bottom-left, 6 bottom middle, 7 bottom-right, 8 centre move handle.
        /// </summary>
        private editMarks[] m_aEditMarks = new editMarks[m_nEditMarkCount];
        /// <summary>
        /// Mark positions saved when a drag starts; move and scale are computed from these, not
        /// from the current marks. X of element 0 set to -1 means no snapshot is held.
        /// </summary>
        private Point[] m_aLastMarkPoints = new Point[m_nEditMarkCount];
        /// <summary>
        /// Marker drawings in load order; OnRender uses index 0 for a plain mark, 1 for the hovered
        /// mark, and 4 or 5 for the centre handle.
        /// </summary>
        private List<ImageDrawing> m_MouseMarkers = new List<ImageDrawing>();
        /// <summary>
        /// Cleared while a processor call runs; CloseAllowed reports it and EndTool returns -1
        /// while it is false.
        /// </summary>
        private bool m_bCloseAllowed = true;
        /// <summary>
        /// Last transparency, blur factor and background path, kept so OnLeftMouseUp can replay
        /// UpdatebackgroundAction with unchanged settings after a resize.
        /// </summary>
        private int m_nActualTransparency;
        private int m_nActualBlurFactor;
        private string m_sActualBackgroundImagePath = "";

        /// <summary>
        /// Starts in Transparent mode, for which OverlayEditable is false, so no marks are drawn or
        /// grabbed until a background mode is chosen.
        /// </summary>
        public CChangebackgroundImageEditor(IPictureView pictureView, System.Windows.IInputElement inputElement)
            : base(pictureView, inputElement)
        {
            m_nActualTransparency = 0;
            m_nActualBlurFactor = 0;
            m_bClippingZero = false;
            m_BGMode = Globals.bgMode.Transparent;
            m_BGColorMode = Globals.bgColorMode.Normal;
            m_bCloseAllowed = true;
        }

        //
        // Public methods. ===========================================================
        //
        public override bool CloseAllowed()
        {
            return m_bCloseAllowed;
        }

        public override string GetHelpTopic()
        {
            return Globals.HelpIDChangeBackgroundImage;
        }

        /// <summary>
        /// Swaps edited width and height unless the value is 0 or less, 1 or 180; for example 90
        /// turns 300 by 200 into 200 by 300. Init and UpdatebackgroundAction pass 0, which leaves
        /// the size unchanged.
        /// </summary>
        private void CorrectOverlayEditValues(int nRotation)
        {
            if (nRotation == 1 || nRotation <= 0 || nRotation == 180)
            {
                return;
            }
            double fTmp = this.m_fEditedOverlayWidth;
            this.m_fEditedOverlayWidth = this.m_fEditedOverlayHeight;
            this.m_fEditedOverlayHeight = fTmp;
        }

        /// <summary>
        /// Takes the overlay size the processor currently holds and rebuilds all marks from mark 0
        /// with it; called after a failed or restarting processor step.
        /// </summary>
        private void ResetEditvalues()
        {
            Size overlaySize = m_PictureView.ImageProcessorObject().ChangeBackground_GetOverlayImageSize();
            m_fEditedOverlayWidth = overlaySize.Width;
            m_fEditedOverlayHeight = overlaySize.Height;

            UpdatePts();
        }

        /// <summary>
        /// Ratio of the original overlay rectangle, width over height; a 400 by 200 overlay gives
        /// 2.0. Used as the target when the aspect ratio is locked.
        /// </summary>
        private double GetOriginalOverlayAspect()
        {
            Rect imageRect = m_PictureView.ImageProcessorObject().ChangeBackground_GetOriginalOverlayRect();
            return imageRect.Width / imageRect.Height;
        }

        /// <summary>
        /// Runs a main command in the processor with closing blocked. A negative result resets the
        /// marks and returns that result, and a result of 1 also resets the edit values before
        /// continuing. Otherwise the result is used for the width/height swap, the background
        /// picture is refreshed, the marks are rebuilt and a new foreground bitmap is made at the
        /// rounded overlay size; the method then returns 0.
        /// </summary>
        public override int HandleCommand(MainCommands command)
        {
            m_bCloseAllowed = false;
            int nResult = m_PictureView.ImageProcessorObject().ChangeBackground_HandleDirectCommandThreaded(MainWindow.Instance, (ulong)command);
            if (nResult < 0)
            {
                // Results from -1 to -99 also drop the foreground bitmap; results of -100 or lower
                // keep it drawn.
                if (nResult > -100)
                {
                    m_ForegroundImage = null;
                }
                ResetEditvalues();
                UpdatePicture();
                MainWindow.Instance.HandleUpdateEnableControls();
                m_bCloseAllowed = true;
                return nResult;
            }
            else if (nResult == 1)
            {
                ResetEditvalues();
                UpdatePicture();
                MainWindow.Instance.HandleUpdateEnableControls();
            }
            m_bCloseAllowed = true;
            // nResult is 0 or more here, so values such as 0 and 1 leave the size as it is and
            // others, such as 90, swap it.
            CorrectOverlayEditValues(nResult);
            m_PictureView.doUpdateImagesAndSize(Globals.PictureIdChangeBackgroundBG);
            UpdatePts();
            if (Math.Abs(m_fEditedOverlayWidth) > 1e-05)
            {
                OnChangeAspectRatioMode(m_nAspectRatioMode == aspectRatio.ar_image);
            }

            // The bitmap is created at the rounded edited size, so 199.6 by 150.2 becomes 200 by
            // 150; OnRender stretches it into the rectangle between marks 0 and 7.
            m_ForegroundImage = new ImageProcessorBitmapSource(m_PictureView.ImageProcessorObject(), Globals.PictureIdChangeBackgroundFG, utils.common.roundToInt(m_fEditedOverlayWidth), utils.common.roundToInt(m_fEditedOverlayHeight));
            UpdatePicture();
            // Forces a full collection and waits for finalizers after the previous foreground
            // bitmap object has been replaced.
            GC.Collect();
		    GC.WaitForPendingFinalizers();
            MainWindow.Instance.HandleUpdateEnableControls();
            return 0;
        }

        public override void ExecuteShortCut(string sCommand)
        {
            // An arrow key moves the subject one pixel from its current marks, like a drag of the
            // move mark, and hands the new place to the processor.
            bool bArrowKey = (sCommand == "Right" || sCommand == "Left" || sCommand == "Up" || sCommand == "Down");
            // MoveEditMark shifts from m_aLastMarkPoints, so the current marks must be copied
            // there first; otherwise the key would offset from an older snapshot.
            if (bArrowKey)
            {
                for (int i = 0; i < m_nEditMarkCount; i++)
                {
                    m_aLastMarkPoints[i] = m_aEditMarks[i].pt;
                }
            }
            switch (sCommand)
            {
                case "F1":
                    MainWindow.Instance.ShowHelpAutomatic();
                    break;
                case "Right":
                    // The move runs from mark 0 to a point one pixel further, so every mark shifts
                    // by exactly that delta, and MoveEditMark then pulls the rectangle back inside
                    // the picture if it crossed an edge.
                    MoveEditMark(m_aEditMarks[0].pt, new Point(m_aEditMarks[0].pt.X + 1, m_aEditMarks[0].pt.Y), new Vector(1.0, 0.0));
                    break;
                case "Left":
                    MoveEditMark(m_aEditMarks[0].pt, new Point(m_aEditMarks[0].pt.X - 1, m_aEditMarks[0].pt.Y), new Vector(1.0, 0.0));
                    break;
                case "Up":
                    MoveEditMark(m_aEditMarks[0].pt, new Point(m_aEditMarks[0].pt.X, m_aEditMarks[0].pt.Y - 1), new Vector(0.0, 1.0));
                    break;
                case "Down":
                    MoveEditMark(m_aEditMarks[0].pt, new Point(m_aEditMarks[0].pt.X, m_aEditMarks[0].pt.Y + 1), new Vector(0.0, 1.0));
                    break;
            }
            if (bArrowKey)
            {
                // Clears the snapshot marker, then passes the new top-left corner to the
                // processor, which only moves the overlay and does not rescale it.
                EndEditMark();
                m_PictureView.ImageProcessorObject().ChangeBackground_MoveOverlayImage(m_aEditMarks[0].pt.X, m_aEditMarks[0].pt.Y);
                UpdatePicture();
            }
        }

        public override Globals.editorMode EditorMode
        {
            get { return Globals.editorMode.em_ChangeBackground; }
        }

        /// <summary>
        /// Resets cached values and starts the processor's change-background session with closing
        /// blocked. It then loads the marker drawings, builds the mark table, sets the edited size
        /// from the original overlay rectangle and returns to stNothing with no foreground bitmap.
        /// </summary>
        public override void Init(BGR.ToolMenuPanels.IImageEditorPanel editorPanel)
        {
            m_nActualTransparency = 0;
            m_nActualBlurFactor = 0;
            m_bCloseAllowed = false;
            m_PictureView.ImageProcessorObject().ChangeBackground_InitThreaded(MainWindow.Instance);
            m_bClippingZero = false;
            m_nMouseItem = -1;
            m_nEditMode = editModes.em_all;

            m_MouseMarkers.Clear();
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("MouseMarkerOuterEdge"));
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("MouseMarkerOuterEdgeHover"));
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("MouseMarkerMidLine"));
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("MouseMarkerMidLineHover"));
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("MouseMarkerCenter"));
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("MouseMarkerCenterHover"));

            // Arguments per mark: unset position (-1,-1), cursor index for OnMouseMove, hidden
            // when the aspect ratio is locked, edit mode, index of the opposite mark that stays
            // fixed while scaling, and the axes that scale, where (1,1) is both, (0,1) vertical
            // only and (1,0) horizontal only.
            m_aEditMarks[0] = new editMarks(-1, -1, 0, false, editModes.em_all, 7, new Vector(1, 1));
            m_aEditMarks[1] = new editMarks(-1, -1, 1, true, editModes.em_UpDown, 6, new Vector(0, 1));
            m_aEditMarks[2] = new editMarks(-1, -1, 2, false, editModes.em_all, 5, new Vector(1, 1));
            m_aEditMarks[3] = new editMarks(-1, -1, 3, true, editModes.em_LeftRight, 4, new Vector(1, 0));
            m_aEditMarks[4] = new editMarks(-1, -1, 3, true, editModes.em_LeftRight, 3, new Vector(1, 0));
            m_aEditMarks[5] = new editMarks(-1, -1, 2, false, editModes.em_all, 2, new Vector(1, 1));
            m_aEditMarks[6] = new editMarks(-1, -1, 4, true, editModes.em_UpDown, 1, new Vector(0, 1));
            m_aEditMarks[7] = new editMarks(-1, -1, 0, false, editModes.em_all, 0, new Vector(1, 1));
            m_aEditMarks[8] = new editMarks(-1, -1, 5, false, editModes.em_Move, 8, new Vector(1, 1));

            // X of -1 marks every snapshot slot as empty; StartAspectRatioChange checks slot 0 to
            // decide between saving and restoring.
            for (int i = 0; i < m_nEditMarkCount; i++)
            {
                m_aLastMarkPoints[i].X = -1;
            }
            Rect overlayImageRect = m_PictureView.ImageProcessorObject().ChangeBackground_GetOriginalOverlayRect();
            m_bCloseAllowed = true;
            m_fEditedOverlayWidth = overlayImageRect.Width;
            m_fEditedOverlayHeight = overlayImageRect.Height;
            // Passing 0 keeps the width and height as read.
            CorrectOverlayEditValues(0);
            m_ActualState = editStates.stNothing;

            m_MouseDownPoint = new Point(-1, -1);
            m_MouseMovePoint = new Point(-1, -1);
            UpdateMouseItem(-1);
            // Nothing is drawn over the background until UpdatebackgroundAction or HandleCommand
            // creates the foreground bitmap.
            m_ForegroundImage = null;

            MainWindow.Instance.HandleUpdateEnableControls();
        }

        /// <summary>
        /// True for OwnImage, Original and Blur; in Transparent mode the mouse handlers skip all
        /// editing and OnRender draws no marks.
        /// </summary>
        private bool OverlayEditable
        {
            get
            {
                return m_BGMode == Globals.bgMode.OwnImage || m_BGMode == Globals.bgMode.Original || m_BGMode == Globals.bgMode.Blur;
            }
        }

        /// <summary>
        /// Refuses with -1 while a processor call runs. Otherwise it ends the processor session,
        /// passing bBreak and the final top-left corner of the overlay. Exceptions are logged and
        /// not rethrown, and the method then returns 0 with closing allowed again.
        /// </summary>
        public override int EndTool(bool bBreak)
        {
            if (!m_bCloseAllowed)
            {
                return -1;
            }

            m_bCloseAllowed = false;
            try
            {
                // A missing picture view returns 0 at once, without notifying the main window.
                if (m_PictureView == null)
                {
                    return 0;
                }
                if (m_PictureView.ImageProcessorObject() == null)
                {
                    log.Info("m_PictureView.ImageProcessorObject() == null");
                }
                else
                {
                    m_PictureView.ImageProcessorObject().ChangeBackground_EndInitThreaded(MainWindow.Instance, bBreak, m_aEditMarks[0].pt.X, m_aEditMarks[0].pt.Y);
                }
            }
            catch (Exception e)
            {
                log.Exception(e);
            }
            m_bCloseAllowed = true;
            MainWindow.Instance.HandleUpdateEnableControls();
            return 0;
        }

        /// <summary>
        /// Rebuilds every mark from mark 0 plus the edited size. A negative X, set by stNothing,
        /// restarts the rectangle at the origin. For example, mark 0 at (50,40) with 200 by 100
        /// gives mark 7 at (250,140), clamped to the picture.
        /// </summary>
        private void UpdatePts()
        {
            if (m_aEditMarks[0].pt.X < 0)
            {
                m_aEditMarks[0].pt = new Point(0, 0);
            }
            UpdateEditMarks(m_aEditMarks[0].pt, new Point(m_aEditMarks[0].pt.X + m_fEditedOverlayWidth, m_aEditMarks[0].pt.Y + m_fEditedOverlayHeight), false);
            UpdateState(editStates.stRectangleReady);
        }

        /// <summary>
        /// Applies background mode, colour mode, image path, transparency and blur through three
        /// processor steps: background selection (only when settings changed), overlay fitting and
        /// background rebuild. Any failing step drops the foreground bitmap, resets the marks and
        /// returns -1. On success the foreground bitmap and marks are rebuilt from the size the
        /// processor reports, and the method returns 0.
        /// </summary>
        public int UpdatebackgroundAction(Globals.bgMode Mode, Globals.bgColorMode colorMode, string backgroundImagePath, int nTransparency, int nBlurFactor, bool bKeepAspectRatio, bool bForceBGUpdate)
        {
            // True when switching between Blur and Original, or staying on OwnImage with the same
            // path; in those cases a background change keeps the current overlay position instead
            // of placing it anew.
            bool bDoReload = (m_BGMode == Globals.bgMode.Blur || m_BGMode == Globals.bgMode.Original) && (Mode == Globals.bgMode.Blur || Mode == Globals.bgMode.Original);
            bDoReload = bDoReload || (m_BGMode == Globals.bgMode.OwnImage && Mode == Globals.bgMode.OwnImage && m_sActualBackgroundImagePath.CompareTo(backgroundImagePath) == 0);

            // CompareTo returns 0 only for equal strings, so a different path counts as a mode
            // change even when the mode itself is the same.
            bool bModeChanged = (Mode != m_BGMode || m_sActualBackgroundImagePath.CompareTo(backgroundImagePath) != 0);
            bool bColorchanged = (colorMode != m_BGColorMode);
            // bForceBGUpdate lets a caller resend the background with unchanged settings;
            // OnLeftMouseUp passes false, so a resize does not reload the background.
            bool bBGsettingsChanged = bModeChanged || bColorchanged || bForceBGUpdate;
            m_BGMode = Mode;
            m_BGColorMode = colorMode;
            m_bCloseAllowed = false;
            if (bBGsettingsChanged)
            {
                Peru.Uri bgimagepath = Peru.Pathes.NativePathToUri(backgroundImagePath);
                if (m_PictureView.ImageProcessorObject().ChangeBackground_SetBackgroundModeAndImageThreaded(MainWindow.Instance, (int)m_BGMode, (int)m_BGColorMode, bgimagepath) < 0)
                {
                    m_ForegroundImage = null;
                    ResetEditvalues();
                    UpdatePicture();
                    MainWindow.Instance.HandleUpdateEnableControls();
                    m_bCloseAllowed = true;
                    return -1;
                }
                // 0 keeps the width and height as they are.
                CorrectOverlayEditValues(0);
                m_PictureView.doUpdateImagesAndSize(Globals.PictureIdChangeBackgroundBG);
                m_PictureView.doInvalidateVisual();
                if (!bDoReload)
                {
                    // For example, Transparent to OwnImage, or a new OwnImage path, places the
                    // overlay again from the processor's rectangle.
                    InitPlaceOverlayOnBackground();
                }
            }
            m_sActualBackgroundImagePath = backgroundImagePath;
            m_nActualTransparency = nTransparency;
            m_nActualBlurFactor = nBlurFactor;
            // The requested overlay size is read from corners 0 and 7. When width is 0 or less, as
            // with unset marks, it falls back to 80% of the picture; for 1000 by 800 that is 800
            // by 640.
            double width = m_aEditMarks[7].pt.X - m_aEditMarks[0].pt.X;
            double height = m_aEditMarks[7].pt.Y - m_aEditMarks[0].pt.Y;
            if (width <= 0)
            {
                width = m_PictureView.getImageWidth() * 0.8;
                height = m_PictureView.getImageHeight() * 0.8;
            }
            // If either side is under 10, both become 10; for example 300 by 6 becomes 10 by 10.
            if ((height < 10) || (width < 10))
            {
                height = 10;
                width = 10;
            }
            m_bCloseAllowed = false;
            // The processor fits the overlay to the requested rectangle and writes the resulting
            // size back through the two ref arguments.
            int nResult = m_PictureView.ImageProcessorObject().ChangeBackground_UpdateOverlayImage(m_nActualTransparency, m_aEditMarks[0].pt.X, m_aEditMarks[0].pt.Y, width, height, bKeepAspectRatio, ref m_fEditedOverlayWidth, ref m_fEditedOverlayHeight);
            if (nResult < 0)
            {
                m_ForegroundImage = null;
                ResetEditvalues();
                UpdatePicture();
                MainWindow.Instance.HandleUpdateEnableControls();
                m_bCloseAllowed = true;
                return -1;
            }
            m_bCloseAllowed = false;
            // A positive result means the background picture changed, so the view reloads its size
            // and image.
            nResult = m_PictureView.ImageProcessorObject().ChangeBackground_UpdateBGImageThreaded(MainWindow.Instance, m_nActualBlurFactor);
            if (nResult < 0)
            {
                m_ForegroundImage = null;
                ResetEditvalues();
                UpdatePicture();
                MainWindow.Instance.HandleUpdateEnableControls();
                m_bCloseAllowed = true;
                return -1;
            }
            else if (nResult > 0)
            {
                m_PictureView.doUpdateImagesAndSize(Globals.PictureIdChangeBackgroundBG);
            }
            m_bCloseAllowed = true;
            m_ForegroundImage = new ImageProcessorBitmapSource(m_PictureView.ImageProcessorObject(), Globals.PictureIdChangeBackgroundFG, utils.common.roundToInt(m_fEditedOverlayWidth), utils.common.roundToInt(m_fEditedOverlayHeight));
            GC.Collect();
		    GC.WaitForPendingFinalizers();
            // Marks are rebuilt from mark 0 and the size just written back, so the drawn rectangle
            // matches the new bitmap.
            UpdatePts();
            if (Math.Abs(m_fEditedOverlayWidth) > 1e-05)
            {
                OnChangeAspectRatioMode(bKeepAspectRatio);
            }
            UpdatePicture();
            MainWindow.Instance.HandleUpdateEnableControls();
            return 0;
        }

        /// <summary>
        /// Only invalidates the view; OnRender draws background, foreground and marks on the next
        /// pass.
        /// </summary>
        private void UpdatePicture()
        {
            m_PictureView.doInvalidateVisual();
        }

        /// <summary>
        /// Returns at once when the mode is unchanged. Otherwise StartAspectRatioChange saves or
        /// restores the mark snapshot, and the rectangle is rebuilt from corners 0 and 7 under the
        /// new mode, so locking shrinks its longer side to the overlay ratio.
        /// </summary>
        private void OnChangeAspectRatioMode(bool bKeepAspectRatio)
       {
            aspectRatio newAspectRatio = (bKeepAspectRatio) ? aspectRatio.ar_image : aspectRatio.ar_none;
            if (newAspectRatio == m_nAspectRatioMode)
            {
                return;
            }
            StartAspectRatioChange();
            m_nAspectRatioMode = newAspectRatio;
            UpdateEditMarks(m_aEditMarks[0].pt, m_aEditMarks[7].pt, false);
        }

        //
        // Override event methods of CBaseImageEditor.
        //
        public override void OnLeftMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            m_MouseDownPoint = e.GetPosition(m_InputElement);
            m_MouseMovePoint = m_MouseDownPoint;

            // A drag starts only on an editable overlay, with the rectangle ready and a mark under
            // the cursor as found by OnMouseMove. The mouse is captured so moves outside the view
            // still arrive, and entering either drag state snapshots the marks through
            // BeginEditMark.
            if (OverlayEditable && (m_ActualState == editStates.stRectangleReady) && (m_nMouseItem >= 0))
            {
                m_PictureView.MouseCapture();

                if (m_aEditMarks[m_nMouseItem].m_EditMode == editModes.em_Move)
                {
                    UpdateState(editStates.stMoveRectangle);
                }
                else
                {
                    UpdateState(editStates.stCorrectRectangle);
                }
            }

            UpdatePicture();
        }

        public override void OnLeftMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Released on every button-up, whether or not a drag was running.
            m_PictureView.MouseRelease();

            if (OverlayEditable)
            {
                // A finished move only sends the new top-left corner, because the overlay size has
                // not changed.
                if (m_ActualState == editStates.stMoveRectangle)
                {
                    EndEditMark();
                    UpdateState(editStates.stRectangleReady);
                    m_bCloseAllowed = false;
                    m_PictureView.ImageProcessorObject().ChangeBackground_MoveOverlayImage(m_aEditMarks[0].pt.X, m_aEditMarks[0].pt.Y);
                    m_bCloseAllowed = true;
                }
                else if (m_ActualState == editStates.stCorrectRectangle)
                {
                    // A finished resize replays UpdatebackgroundAction with the cached settings,
                    // so the processor refits the overlay to the new corners and the bitmap is
                    // recreated.
                    EndEditMark();
                    UpdateState(editStates.stRectangleReady);
                    UpdatebackgroundAction(m_BGMode, m_BGColorMode, m_sActualBackgroundImagePath, m_nActualTransparency, m_nActualBlurFactor, m_nAspectRatioMode == aspectRatio.ar_image, false);
                }
            }

            UpdatePicture();
        }

        public override void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            m_MouseMovePoint = e.GetPosition(m_InputElement);
            if (OverlayEditable)
            {
                switch (m_ActualState)
                {
                    // While dragging, each move recomputes all marks from the snapshot and the
                    // current cursor position.
                    case editStates.stCorrectRectangle:
                    case editStates.stMoveRectangle:
                        UpdateEditMark();
                        UpdatePicture();
                        break;
                    case editStates.stNothing:
                    case editStates.stRectangleReady:
                        // When not dragging, the mark under the cursor becomes the hover mark,
                        // which OnRender highlights, and the cursor shape follows that mark's
                        // cursor index.
                        int itemAtCursor = GetItemAtCursor(ref m_MouseMovePoint);
                        UpdateMouseItem(itemAtCursor);

                        m_PictureView.doInvalidateVisual();
                        FrameworkElement pictureElement = (FrameworkElement)m_PictureView;

                        if (itemAtCursor >= 0)
                        {
                            // Index 0 is used by marks 0 and 7, 1 by 1, 2 by 2 and 5, 3 by 3 and
                            // 4, 4 by 6, and 5 by the centre handle 8.
                            switch (m_aEditMarks[itemAtCursor].cursor)
                            {
                                case 0:
                                    pictureElement.Cursor = System.Windows.Input.Cursors.SizeNWSE;
                                    break;
                                case 1:
                                    pictureElement.Cursor = System.Windows.Input.Cursors.SizeNS;
                                    break;
                                case 2:
                                    pictureElement.Cursor = System.Windows.Input.Cursors.SizeNESW;
                                    break;
                                case 3:
                                    pictureElement.Cursor = System.Windows.Input.Cursors.SizeWE;
                                    break;
                                case 4:
                                    pictureElement.Cursor = System.Windows.Input.Cursors.SizeNS;
                                    break;
                                case 5:
                                    pictureElement.Cursor = System.Windows.Input.Cursors.SizeAll;
                                    break;
                                default:
                                    break;
                            }
                        }
                        else
                        {
                            pictureElement.Cursor = System.Windows.Input.Cursors.Arrow;
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Draws the background at full picture size, then the foreground bitmap stretched between
        /// corners 0 and 7, then the edit marks when the overlay is editable.
        /// </summary>
        public override void OnRender(DrawingContext dc, Size renderSize)
        {
            ImageSource imgsrc = m_PictureView.Image();
            if (imgsrc != null)
            {
                dc.DrawImage(imgsrc, new Rect(0, 0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight()));
                if (m_ForegroundImage != null)
                {
                    dc.DrawImage(m_ForegroundImage, new Rect(new Point(m_aEditMarks[0].pt.X, m_aEditMarks[0].pt.Y), new Point(m_aEditMarks[7].pt.X, m_aEditMarks[7].pt.Y)));

                    if (OverlayEditable)
                    {
                        for (int i = 0; i < m_aEditMarks.Count(); i++)
                        {
                            // Side marks are hidden while the aspect ratio is locked, matching
                            // GetItemAtCursor, which also skips them.
                            if ((m_nAspectRatioMode != aspectRatio.ar_none) && m_aEditMarks[i].m_bOnlyForFreeEdit)
                            {
                                continue;
                            }
                            // The last mark, the centre handle, uses marker 4 or its hover version
                            // 5; every other mark uses 0, or 1 when hovered.
                            int index = 0;
                            if (i == (m_aEditMarks.Count() - 1))
                            {
                                index = (i == m_nMouseItem) ? 5 : 4;
                            }
                            else if (i == m_nMouseItem)
                            {
                                index = 1;
                            }
                            // The marker's own offset and size are multiplied by the view scale
                            // factor; a marker rect of (-4,-4,8,8) at factor 2 is drawn 8 pixels
                            // up and left of the mark and 16 pixels square.
                            dc.DrawImage(m_MouseMarkers[index].ImageSource, new Rect(m_aEditMarks[i].pt.X + m_MouseMarkers[index].Rect.X * m_PictureView.getScaleFactor(), m_aEditMarks[i].pt.Y + m_MouseMarkers[index].Rect.Y * m_PictureView.getScaleFactor(), m_MouseMarkers[index].Rect.Width * m_PictureView.getScaleFactor(), m_MouseMarkers[index].Rect.Height * m_PictureView.getScaleFactor()));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns 0 for values within 1e-05 of zero, otherwise 1 or -1; DoAspectRatioOnEditRect
        /// relies on the 0 so a corner lying on the base point stays put.
        /// </summary>
        private double sign(double fValue)
        {
            if (Math.Abs(fValue) < 1e-05)
            {
                return 0;
            }
            else if (fValue > 0)
            {
                return 1;
            }
            return -1;
        }

        /// <summary>
        /// Applies the scalar sign to each component, so (-30, 0) becomes (-1, 0).
        /// </summary>
        private Vector sign(Vector v)
        {
            Vector result = new Vector(0, 0);
            result.X = sign(v.X);
            result.Y = sign(v.Y);
            return result;
        }

        /// <summary>
        /// Fits the rectangle to the overlay ratio around basePt, the fixed opposite corner of a
        /// scale drag. Width is the top edge (mark 0 to 2) and height the left edge (mark 0 to 5).
        /// In free mode it only updates m_bClippingZero.
        /// </summary>
        private void DoAspectRatioOnEditRect(Point basePt)
        {
            double width = (m_aEditMarks[2].pt - m_aEditMarks[0].pt).Length;
            double height = (m_aEditMarks[5].pt - m_aEditMarks[0].pt).Length;

            if (m_nAspectRatioMode == aspectRatio.ar_none)
            {
                m_bClippingZero = (height < 1 || width < 1);
                return;
            }

            double fOverlayAspect = GetOriginalOverlayAspect();
            // The longer side is shortened to the ratio. With width 300, height 100 and ratio 2, 3
            // is not below 2, so width becomes 100 times 2, 200.
            if (width / height < fOverlayAspect)
            {
                height = width / fOverlayAspect;
            }
            else
            {
                width = height * fOverlayAspect;
            }
            m_bClippingZero = (height < 1 || width < 1);

            // adopt all point of the rectangle - exept all sidepoints.
            for (int i = 0; i < 8; i++)
            {
                // Only the four corners (0, 2, 5, 7) use em_all. Each is set at width and height
                // from basePt in its own direction, so the anchor stays fixed and the opposite
                // corner moves.
                if (m_aEditMarks[i].m_EditMode == editModes.em_all)
                {
                    Vector dir = m_aEditMarks[i].pt - basePt;
                    dir = sign(dir);
                    m_aEditMarks[i].pt.X = basePt.X + dir.X * width;
                    m_aEditMarks[i].pt.Y = basePt.Y + dir.Y * height;
                }
            }
            // adopt the sidepoints.
            m_aEditMarks[1].pt.X = (m_aEditMarks[2].pt.X + m_aEditMarks[0].pt.X) / 2;
            m_aEditMarks[1].pt.Y = m_aEditMarks[0].pt.Y;
            m_aEditMarks[3].pt.X = m_aEditMarks[0].pt.X;
            m_aEditMarks[3].pt.Y = (m_aEditMarks[5].pt.Y + m_aEditMarks[0].pt.Y) / 2;
            m_aEditMarks[4].pt.X = m_aEditMarks[2].pt.X;
            m_aEditMarks[4].pt.Y = m_aEditMarks[3].pt.Y;
            m_aEditMarks[6].pt.X = m_aEditMarks[1].pt.X;
            m_aEditMarks[6].pt.Y = m_aEditMarks[5].pt.Y;
            m_aEditMarks[8].pt = new Point(m_aEditMarks[1].pt.X, m_aEditMarks[3].pt.Y);
        }

        /// <summary>
        /// Shifts every mark by endPt minus startPt from the snapshot. It then finds the largest
        /// overshoot past any picture edge among marks 0 to 7 and moves all marks back by it. With
        /// a 500 wide picture and the right edge at 520, all marks move 20 to the left, so the
        /// rectangle keeps its size.
        /// </summary>
        private void MoveEditMark(Point startPt, Point endPt, Vector direction)
        {
            double dClipX1 = 0;
            double dClipY1 = 0;
            double dClipX2;
            double dClipY2;
            for (int i = 0; i < m_nEditMarkCount; i++)
            {
                m_aEditMarks[i].pt.X = m_aLastMarkPoints[i].X + endPt.X - startPt.X;
                m_aEditMarks[i].pt.Y = m_aLastMarkPoints[i].Y + endPt.Y - startPt.Y;
            }

            for (int i = 0; i < 8; i++)
            {
                // Left or top overshoot is kept as the most negative coordinate; right or bottom
                // overshoot as the largest excess over the picture size.
                if (m_aEditMarks[i].pt.X < 0)
                {
                    dClipX2 = m_aEditMarks[i].pt.X;
                    if (dClipX1 > dClipX2)
                    {
                        dClipX1 = dClipX2;
                    }
                }
                else if (m_aEditMarks[i].pt.X > m_PictureView.getImageWidth())
                {
                    dClipX2 = m_aEditMarks[i].pt.X - m_PictureView.getImageWidth();
                    if (dClipX1 < dClipX2)
                    {
                        dClipX1 = dClipX2;
                    }
                }

                if (m_aEditMarks[i].pt.Y < 0)
                {
                    dClipY2 = m_aEditMarks[i].pt.Y;
                    if (dClipY1 > dClipY2)
                    {
                        dClipY1 = dClipY2;
                    }
                }
                else if (m_aEditMarks[i].pt.Y > m_PictureView.getImageHeight())
                {
                    dClipY2 = m_aEditMarks[i].pt.Y - m_PictureView.getImageHeight();
                    if (dClipY1 < dClipY2)
                    {
                        dClipY1 = dClipY2;
                    }
                }
            }

            for (int i = 0; i < m_nEditMarkCount; i++)
            {
                m_aEditMarks[i].pt.X = m_aEditMarks[i].pt.X - dClipX1;
                m_aEditMarks[i].pt.Y = m_aEditMarks[i].pt.Y - dClipY1;
            }

        }

        /// <summary>
        /// Scales the snapshot marks about basePt by the ratio of cursor distance to start
        /// distance. With base (100,100), start (300,200) and end (400,250), both factors are 1.5.
        /// An axis whose direction component is below 1 keeps factor 1, so top, bottom and side
        /// marks resize only one axis.
        /// </summary>
        private void ScaleEditMark(Point basePt, Point startPt, Point endPt, Vector direction)
        {
            // The cursor is clamped first, so a scale drag cannot carry a mark outside the
            // picture.
            BeShurePointInPictureRect(ref endPt);

            double dScaleX = (endPt.X - basePt.X) / (startPt.X - basePt.X);
            double dScaleY = (endPt.Y - basePt.Y) / (startPt.Y - basePt.Y);
            if (direction.X < 1)
            {
                dScaleX = 1;
            }
            if (direction.Y < 1)
            {
                dScaleY = 1;
            }

            for (int i = 0; i < 8; i++)
            {
                Point pt = m_aLastMarkPoints[i];
                pt.X = basePt.X + (pt.X - basePt.X) * dScaleX;
                pt.Y = basePt.Y + (pt.Y - basePt.Y) * dScaleY;
                m_aEditMarks[i].pt = pt;
            }

            // The centre handle is reset to the middle of the scaled side marks before the aspect
            // fit.
            m_aEditMarks[8].pt.X = m_aEditMarks[1].pt.X;
            m_aEditMarks[8].pt.Y = m_aEditMarks[3].pt.Y;

            DoAspectRatioOnEditRect(basePt);
        }

        /// <summary>
        /// Shortens pt2 toward pt1 along the longer side so the rectangle matches the overlay
        /// ratio, keeping each side's direction. With pt1 (0,0), pt2 (400,100) and ratio 2, 400/100
        /// = 4 is not below 2, so pt2.X becomes 200. Free mode leaves the points untouched.
        /// </summary>
        private void HandleAspectRatio(ref Point pt1, ref Point pt2)
        {
            if (m_nAspectRatioMode == aspectRatio.ar_none)
            {
                return;
            }
            double overlayAspect = GetOriginalOverlayAspect();
            double width = pt2.X - pt1.X;
            double fAbsX = Math.Abs(width);
            width = width / fAbsX;
            double height = pt2.Y - pt1.Y;
            double fAbsY = Math.Abs(height);
            height = height / fAbsY;
            if (fAbsX / fAbsY < overlayAspect)
            {
                pt2.Y = pt1.Y + (height * fAbsX / overlayAspect);
            }
            else
            {
                pt2.X = pt1.X + (width * fAbsY * overlayAspect);
            }
        }

        /// <summary>
        /// Swaps coordinates so pt1 is the top-left and pt2 the bottom-right; (300,50) and
        /// (100,200) become (100,50) and (300,200).
        /// </summary>
        private void CorrectPoints(ref Point pt1, ref Point pt2)
        {
            if (pt1.X > pt2.X)
            {
                double tmp = pt1.X;
                pt1.X = pt2.X;
                pt2.X = tmp;
            }

            if (pt1.Y > pt2.Y)
            {
                double tmp = pt1.Y;
                pt1.Y = pt2.Y;
                pt2.Y = tmp;
            }
        }

        /// <summary>
        /// Sets corners 0 and 7 for a freshly chosen background; UpdatebackgroundAction then reads
        /// the overlay size from these two corners. The processor's original rectangle supplies the
        /// position and its current overlay size supplies the extent.
        /// </summary>
        private void InitPlaceOverlayOnBackground()
        {
            Rect imageRect = m_PictureView.ImageProcessorObject().ChangeBackground_GetOriginalOverlayRect();
            Size afterSize = m_PictureView.ImageProcessorObject().ChangeBackground_GetOverlayImageSize();
            // A rectangle reaching past the picture is moved to the origin and its size is limited
            // by the picture; X 100 with width 600 on a 500 wide picture gives X 0 and width
            // min(700, 500) = 500.
            if (imageRect.X > m_PictureView.getImageWidth()
                || imageRect.Right > m_PictureView.getImageWidth()
                || imageRect.Y > m_PictureView.getImageHeight()
                || imageRect.Bottom > m_PictureView.getImageHeight())
            {
                imageRect.X = 0;
                imageRect.Y = 0;
                afterSize.Width = Math.Min(imageRect.Right, m_PictureView.getImageWidth());
                afterSize.Height = Math.Min(imageRect.Bottom, m_PictureView.getImageHeight());
                imageRect.Size = afterSize;
            }
            Point pt1 = new Point(0, 0);
            // Original and Blur keep the subject where it was in the photo. OwnImage centres it
            // when it fits in both directions, otherwise starts at 20% of the picture. Transparent
            // and other modes start at the origin.
            switch (m_BGMode)
            {
                case Globals.bgMode.Original:
                case Globals.bgMode.Blur:
                    pt1 = new Point(imageRect.X, imageRect.Y);
                    break;
                case Globals.bgMode.OwnImage:
                    if (m_PictureView.getImageWidth() > imageRect.Width && m_PictureView.getImageHeight() > imageRect.Height)
                    {
                        // For example, a 1000 by 800 picture with a 400 by 300 overlay gives
                        // (300,250).
                        pt1 = new Point((m_PictureView.getImageWidth() - imageRect.Width) / 2, (m_PictureView.getImageHeight() - imageRect.Height) / 2);
                    }
                    else
                    {
                        pt1 = new Point(m_PictureView.getImageWidth() * 0.2, m_PictureView.getImageHeight() * 0.2);
                    }
                    break;
                case Globals.bgMode.Transparent:
                default:
                    break;
            }
            Point pt2 = new Point(pt1.X + afterSize.Width, pt1.Y + afterSize.Height);
            // Clamping, aspect fitting and ordering give corners inside the picture with pt1
            // top-left.
            BeShurePointInPictureRect(ref pt1);
            BeShurePointInPictureRect(ref pt2);
            HandleAspectRatio(ref pt1, ref pt2);
            CorrectPoints(ref pt1, ref pt2);
            m_aEditMarks[0].pt = pt1;
            m_aEditMarks[7].pt = pt2;
        }

        private bool IsNearNull(double fValue)
        {
            return Math.Abs(fValue) < 1e-05;
        }

        /// <summary>
        /// Rebuilds all nine marks from two corners. Aspect fitting runs before and after clamping:
        /// clamping can break the ratio, and the second pass only shortens pt2 toward pt1, so the
        /// points stay inside the picture. If either side is near zero, every mark collapses onto
        /// pt1.
        /// </summary>
        private void UpdateEditMarks(Point pt1, Point pt2, bool bAutoUpdateState)
        {
            HandleAspectRatio(ref pt1, ref pt2);
            BeShurePointInPictureRect(ref pt1);
            BeShurePointInPictureRect(ref pt2);
            HandleAspectRatio(ref pt1, ref pt2);
            CorrectPoints(ref pt1, ref pt2);

            double width = pt2.X - pt1.X;
            double fAbsX = Math.Abs(width);
            bool bAbsXNull = IsNearNull(fAbsX);
            if (!bAbsXNull)
            {
                // After CorrectPoints the differences are not negative, so width and height become
                // unit directions of +1 used in the midpoint formulas below.
                width = width / fAbsX;
            }
            double height = pt2.Y - pt1.Y;
            double fAbsY = Math.Abs(height);
            bool bAbsYNull = (bAbsXNull || IsNearNull(fAbsY));
            if (!bAbsYNull)
            {
                height = height / fAbsY;
            }

            m_bClippingZero = (fAbsX < 1) || (fAbsY < 1);
            if (!bAbsYNull)
            {
                // Marks are laid out in table order: corners, edge midpoints and the centre handle
                // at the crossing of the midlines.
                m_aEditMarks[0].pt = new Point(pt1.X, pt1.Y);
                m_aEditMarks[1].pt = new Point(pt1.X + (width * fAbsX / 2), pt1.Y);
                m_aEditMarks[2].pt = new Point(pt2.X, pt1.Y);
                m_aEditMarks[3].pt = new Point(pt1.X, pt1.Y + height * fAbsY / 2);
                m_aEditMarks[4].pt = new Point(pt2.X, pt1.Y + height * fAbsY / 2);
                m_aEditMarks[5].pt = new Point(pt1.X, pt2.Y);
                m_aEditMarks[6].pt = new Point(pt1.X + width * fAbsX / 2, pt2.Y);
                m_aEditMarks[7].pt = new Point(pt2.X, pt2.Y);
                m_aEditMarks[8].pt = new Point(m_aEditMarks[1].pt.X, m_aEditMarks[3].pt.Y);
            }
            else
            {
                for (int i = 0; i < m_nEditMarkCount; i++)
                {
                    m_aEditMarks[i].pt = pt1;
                }
            }
            if (bAutoUpdateState)
            {
                if (m_bClippingZero)
                {
                    UpdateState(editStates.stNothing);
                }
                else
                {
                    UpdateState(editStates.stRectangleReady);
                }
            }
        }

        /// <summary>
        /// Saves every mark and takes the edit mode of the grabbed mark; it needs m_nMouseItem of 0
        /// or more, which OnLeftMouseDown checks before entering a drag state.
        /// </summary>
        private void BeginEditMark()
        {
            for (int i = 0; i < m_aEditMarks.Count(); i++)
            {
                m_aLastMarkPoints[i] = m_aEditMarks[i].pt;
            }
            m_nEditMode = m_aEditMarks[m_nMouseItem].m_EditMode;
        }

        /// <summary>
        /// The fixed anchor is the grabbed mark's opposite mark at its current position. The centre
        /// handle moves the whole rectangle from the snapshot; any other mark scales it.
        /// </summary>
        private void UpdateEditMark()
        {
            Point startPt = m_aEditMarks[m_aEditMarks[m_nMouseItem].m_nBasePt].pt;
            if (m_nEditMode == editModes.em_Move)
            {
                MoveEditMark(m_aLastMarkPoints[m_nMouseItem], m_MouseMovePoint, m_aEditMarks[m_nMouseItem].m_scaleDirection);
            }
            else
            {
                ScaleEditMark(startPt, m_aLastMarkPoints[m_nMouseItem], m_MouseMovePoint, m_aEditMarks[m_nMouseItem].m_scaleDirection);
            }
        }

        /// <summary>
        /// Clears the snapshot marker so the next StartAspectRatioChange takes a fresh copy instead
        /// of restoring old marks.
        /// </summary>
        private void EndEditMark()
        {
            m_nEditMode = editModes.em_all;
            m_aLastMarkPoints[0].X = -1;
        }

        /// <summary>
        /// Clamps a point to the picture area; (-5, 900) in a 640 by 480 picture becomes (0, 480).
        /// </summary>
        private void BeShurePointInPictureRect(ref Point point)
        {
            if (point.X < 0)
            {
                point.X = 0;
            }
            if (point.Y < 0)
            {
                point.Y = 0;
            }
            if (point.X > m_PictureView.getImageWidth())
            {
                point.X = m_PictureView.getImageWidth();
            }
            if (point.Y > m_PictureView.getImageHeight())
            {
                point.Y = m_PictureView.getImageHeight();
            }
        }

        /// <summary>
        /// Hit-tests marks 0 to 7 in order with a box of 8 pixels times the scale factor each way,
        /// skipping side marks while the aspect ratio is locked, then tests the centre handle with
        /// 25 times the scale factor. Corners are tested first, so they win where boxes overlap on
        /// a small rectangle.
        /// </summary>
        private int GetItemAtCursor(ref Point pt)
        {
            Point markSize = new Point(8 * m_PictureView.getScaleFactor(), 8 * m_PictureView.getScaleFactor());
            for (int i = 0; i < 8; i++)
            {
                if ((m_nAspectRatioMode != aspectRatio.ar_none) && m_aEditMarks[i].m_bOnlyForFreeEdit)
                {
                    continue;
                }
                if (Math.Abs(pt.X - m_aEditMarks[i].pt.X) < markSize.X && Math.Abs(pt.Y - m_aEditMarks[i].pt.Y) < markSize.Y)
                {
                    return i;
                }
            }
            markSize = new Point(25 * m_PictureView.getScaleFactor(), 25 * m_PictureView.getScaleFactor());
            if (Math.Abs(pt.X - m_aEditMarks[8].pt.X) < markSize.X && Math.Abs(pt.Y - m_aEditMarks[8].pt.Y) < markSize.Y)
            {
                return 8;
            }
            return -1;
        }

        private void UpdateMouseItem(int nId)
        {
            if (m_nMouseItem == nId)
            {
                return;
            }
            m_nMouseItem = nId;
        }

        /// <summary>
        /// Entering a drag state snapshots the marks. Ready clears the mouse points and the hover
        /// mark. Nothing also sets mark 0's X to -1, which makes UpdatePts restart the rectangle at
        /// the origin.
        /// </summary>
        private void UpdateState(editStates newState)
        {
            m_ActualState = newState;
            switch (m_ActualState)
            {
                case editStates.stCorrectRectangle:
                case editStates.stMoveRectangle:
                    BeginEditMark();
                    break;
                case editStates.stRectangleReady:
                    m_MouseDownPoint = new Point(-1, -1);
                    m_MouseMovePoint = new Point(-1, -1);
                    UpdateMouseItem(-1);
                    break;
                case editStates.stNothing:
                    {
                        m_aEditMarks[0].pt.X = -1;
                        m_MouseDownPoint = new Point(-1, -1);
                        m_MouseMovePoint = new Point(-1, -1);
                        UpdateMouseItem(-1);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// With no snapshot, the current marks are saved. Otherwise the marks are restored from the
        /// snapshot, so the new aspect mode is applied to the positions saved earlier and not to
        /// ones already fitted.
        /// </summary>
        private void StartAspectRatioChange()
        {
            if (m_aLastMarkPoints[0].X < 0)
            {
                for (int i = 0; i < m_aEditMarks.Count(); i++)
                {
                    m_aLastMarkPoints[i] = m_aEditMarks[i].pt;
                }
            }
            else
            {
                for (int i = 0; i < m_aEditMarks.Count(); i++)
                {
                    m_aEditMarks[i].pt = m_aLastMarkPoints[i];
                }
            }
        }

        //
        // PRIVATE TYPEDEFS
        //
        private enum editStates
        {
            stNothing = 0,
            stRectangleReady = 1,
            stCorrectRectangle = 2,
            stMoveRectangle = 3
        }

        /// <summary>
        /// Only em_Move changes behaviour in UpdateEditMark; which axes scale comes from each
        /// mark's m_scaleDirection.
        /// </summary>
        private enum editModes
        {
            em_all = 0,
            em_LeftRight = 1,
            em_UpDown = 2,
            em_Move = 3
        }

        private enum aspectRatio
        {
            ar_none = 0,
            ar_image = 1
        }

        /// <summary>
        /// One edit mark: its position plus the fixed settings from the table built in Init.
        /// </summary>
        private struct editMarks
        {
            // Point of edit mark.
            public Point pt;
            // direction to scale mark. (1, 1 = 45°)
            public Vector m_scaleDirection;
            /// <summary>
            /// Index into the cursor switch in OnMouseMove.
            /// </summary>
            public int cursor;
            /// <summary>
            /// Hidden and not hit-testable while the aspect ratio is locked; set for the four side
            /// marks.
            /// </summary>
            public bool m_bOnlyForFreeEdit;
            public editModes m_EditMode;
            /// <summary>
            /// Index of the opposite mark that stays fixed while this mark scales the rectangle;
            /// the centre handle refers to itself.
            /// </summary>
            public int m_nBasePt;
            public editMarks(double x, double y, int nCursor, bool bOnlyForFreeEdit, editModes nEditMode, int nBasePt, Vector scaleDirection)
            {
                this.pt = new Point(x, y);
                this.cursor = nCursor;
                m_bOnlyForFreeEdit = bOnlyForFreeEdit;
                m_EditMode = nEditMode;
                m_nBasePt = nBasePt;
                m_scaleDirection = scaleDirection;
            }
        }

    }
}
