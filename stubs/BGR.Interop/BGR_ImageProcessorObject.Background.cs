// Stand-in for the program's image engine: the change-background session (subject, background canvas).
using System;
using System.Windows;

namespace BGR.Interop.classes
{
    public partial class BGR_ImageProcessorObject
    {
        // Globals.bgMode values.
        private const int BgTransparent = 0;
        private const int BgBlur = 1;
        private const int BgOriginal = 2;
        private const int BgOwnImage = 3;

        private bool m_bBackgroundSession;
        private BgraImage m_Subject;
        private BgraImage m_Canvas;
        private BgraImage m_OwnImage;
        private string m_sOwnImagePath = "";
        private int m_nBgMode;
        private int m_nColorMode;
        private int m_nBlur;
        private int m_nCanvasScale = 1;
        private int m_nTransparency;
        private int m_nReportedCanvasWidth;
        private int m_nReportedCanvasHeight;
        private Rect m_OriginalOverlayRect;
        private Rect m_OverlayPlacement;

        /// <summary>
        /// Starts a change-background session: the subject is the cut-out cropped to the mask's
        /// bounding box; the background starts transparent.
        /// </summary>
        public void ChangeBackground_InitThreaded(IProgressWindow window)
        {
            BGRApp.RunWithProgress(window, () =>
            {
                if (!IsValid())
                {
                    return -1;
                }
                BgraImage cutOut = CutOut();
                Int32Rect box = OpaqueBounds(cutOut);
                m_Subject = Pixels.Crop(cutOut, box.X, box.Y, box.Width, box.Height);
                m_OriginalOverlayRect = new Rect(box.X, box.Y, box.Width, box.Height);
                m_OverlayPlacement = m_OriginalOverlayRect;
                m_nBgMode = BgTransparent;
                m_nColorMode = 0;
                m_nBlur = 0;
                m_nCanvasScale = 1;
                m_nTransparency = 0;
                BuildBackground();
                m_nReportedCanvasWidth = m_Canvas.m_nWidth;
                m_nReportedCanvasHeight = m_Canvas.m_nHeight;
                m_bBackgroundSession = true;
                return 0;
            });
        }

        /// <summary>
        /// Ends the session: with bBreak false the subject is composed over the background at
        /// (fX, fY) into the current image (history entry editor_changeBackground); true discards.
        /// </summary>
        public void ChangeBackground_EndInitThreaded(IProgressWindow window, bool bBreak, double fX, double fY)
        {
            BGRApp.RunWithProgress(window, () =>
            {
                if (m_bBackgroundSession && !bBreak)
                {
                    if (fX >= 0 && fY >= 0)
                    {
                        m_OverlayPlacement.Location = new Point(fX, fY);
                    }
                    BgraImage composed = Compose();
                    AddHistory(CmdEditorChangeBackground);
                    m_Current = composed;
                    m_bUnsavedChanges = true;
                }
                ReleaseBackgroundData();
                return 0;
            });
        }

        /// <summary>
        /// Subject and background commands: mirror 0, rotate left 90 / right 270 (width and height
        /// swap), colour looks 0, upscale x4 1 or -101 when too big; -1 outside a session.
        /// </summary>
        public int ChangeBackground_HandleDirectCommandThreaded(IProgressWindow window, ulong nCommand)
        {
            return BGRApp.RunWithProgress(window, () =>
            {
                if (!m_bBackgroundSession)
                {
                    return -1;
                }
                switch (nCommand)
                {
                    case CmdMirrorH:
                    case CmdMirrorV:
                        m_Subject = Pixels.Mirror(m_Subject, nCommand == CmdMirrorH);
                        return 0;
                    case CmdRotateL:
                    case CmdRotateR:
                        m_Subject = Pixels.Rotate90(m_Subject, nCommand == CmdRotateL);
                        m_OriginalOverlayRect = new Rect(m_OriginalOverlayRect.X, m_OriginalOverlayRect.Y, m_OriginalOverlayRect.Height, m_OriginalOverlayRect.Width);
                        m_OverlayPlacement = new Rect(m_OverlayPlacement.X, m_OverlayPlacement.Y, m_OverlayPlacement.Height, m_OverlayPlacement.Width);
                        if (m_nBgMode == BgTransparent)
                        {
                            BuildBackground();
                        }
                        return nCommand == CmdRotateL ? 90 : 270;
                    case CmdColNormal:
                    case CmdColSepia:
                    case CmdColBlackWhite:
                    case CmdColNoir:
                        m_nColorMode = ColorModeOf(nCommand);
                        BuildBackground();
                        return 0;
                    case CmdUpscale:
                        if (!FitsUpscale(m_Canvas) || !FitsUpscale(m_Subject))
                        {
                            return ErrorTooBigForUpscaling;
                        }
                        m_Canvas = Pixels.Resize(m_Canvas, m_Canvas.m_nWidth * 4, m_Canvas.m_nHeight * 4, true);
                        m_Subject = Pixels.Resize(m_Subject, m_Subject.m_nWidth * 4, m_Subject.m_nHeight * 4, true);
                        m_nCanvasScale *= 4;
                        m_OriginalOverlayRect = Scaled(m_OriginalOverlayRect, 4);
                        // The editor keeps the subject's corner and takes the new size.
                        m_OverlayPlacement.Size = Scaled(m_OverlayPlacement, 4).Size;
                        return 1;
                    default:
                        return 0;
                }
            });
        }

        /// <summary>
        /// Sets the background: 0 transparent, 1 blurred original, 2 original, 3 own image from
        /// uri (canvas takes its size), with colour look nColorMode; 0, or -1 when the own image
        /// can't be loaded.
        /// </summary>
        public int ChangeBackground_SetBackgroundModeAndImageThreaded(IProgressWindow window, int nMode, int nColorMode, Peru.Uri uri)
        {
            return BGRApp.RunWithProgress(window, () =>
            {
                if (!m_bBackgroundSession)
                {
                    return -1;
                }
                if (nMode == BgOwnImage)
                {
                    string sPath = Peru.Pathes.UriToNativePath(uri);
                    if (m_OwnImage == null || sPath != m_sOwnImagePath)
                    {
                        bool bTooBig;
                        BgraImage image = Pixels.Decode(sPath, BGRApp.MaxImageSide, out bTooBig);
                        if (image == null)
                        {
                            BGRApp.Instance.WriteLog("background image not loaded: " + sPath);
                            return -1;
                        }
                        m_OwnImage = image;
                        m_sOwnImagePath = sPath;
                    }
                    if ((long)m_OwnImage.m_nWidth * m_nCanvasScale > BGRApp.MaxImageSide || (long)m_OwnImage.m_nHeight * m_nCanvasScale > BGRApp.MaxImageSide)
                    {
                        return -1;
                    }
                }
                m_nBgMode = Pixels.Clamp(nMode, BgTransparent, BgOwnImage);
                m_nColorMode = Pixels.Clamp(nColorMode, 0, 3);
                BuildBackground();
                return 0;
            });
        }

        /// <summary>
        /// Places the subject at (fX, fY) in fWidth x fHeight (fitted to its aspect when
        /// bKeepAspect) with nTransparency percent; returns the size used in the ref values; 0 or -1.
        /// </summary>
        public int ChangeBackground_UpdateOverlayImage(int nTransparency, double fX, double fY, double fWidth, double fHeight, bool bKeepAspect, ref double fUsedWidth, ref double fUsedHeight)
        {
            if (!m_bBackgroundSession || fWidth < 1 || fHeight < 1)
            {
                return -1;
            }
            if (bKeepAspect)
            {
                double fAspect = m_Subject.m_nWidth / (double)m_Subject.m_nHeight;
                if (fWidth / fHeight > fAspect)
                {
                    fWidth = fHeight * fAspect;
                }
                else
                {
                    fHeight = fWidth / fAspect;
                }
            }
            m_OverlayPlacement = new Rect(fX, fY, fWidth, fHeight);
            m_nTransparency = Pixels.Clamp(nTransparency, 0, 100);
            fUsedWidth = fWidth;
            fUsedHeight = fHeight;
            return 0;
        }

        /// <summary>
        /// Rebuilds the background with blur radius nBlur when it changed; 1 when the shown background
        /// changed (rebuilt, or another canvas size since the last call), else 0; -1 outside a session.
        /// </summary>
        public int ChangeBackground_UpdateBGImageThreaded(IProgressWindow window, int nBlur)
        {
            return BGRApp.RunWithProgress(window, () =>
            {
                if (!m_bBackgroundSession)
                {
                    return -1;
                }
                nBlur = Pixels.Clamp(nBlur, 0, 100);
                bool bRebuilt = (nBlur != m_nBlur && m_nBgMode == BgBlur);
                m_nBlur = nBlur;
                if (bRebuilt)
                {
                    BuildBackground();
                }
                bool bSizeChanged = m_Canvas.m_nWidth != m_nReportedCanvasWidth || m_Canvas.m_nHeight != m_nReportedCanvasHeight;
                m_nReportedCanvasWidth = m_Canvas.m_nWidth;
                m_nReportedCanvasHeight = m_Canvas.m_nHeight;
                return (bRebuilt || bSizeChanged) ? 1 : 0;
            });
        }

        /// <summary>
        /// Moves the subject's top left corner to (fX, fY), keeping its size.
        /// </summary>
        public void ChangeBackground_MoveOverlayImage(double fX, double fY)
        {
            m_OverlayPlacement.Location = new Point(fX, fY);
        }

        /// <summary>
        /// The size the subject is placed at.
        /// </summary>
        public Size ChangeBackground_GetOverlayImageSize()
        {
            return m_bBackgroundSession ? m_OverlayPlacement.Size : new Size(0, 0);
        }

        /// <summary>
        /// The subject's rectangle in the original (turned with the subject, scaled by upscaling).
        /// </summary>
        public Rect ChangeBackground_GetOriginalOverlayRect()
        {
            return m_bBackgroundSession ? m_OriginalOverlayRect : new Rect(0, 0, 0, 0);
        }

        private static Rect Scaled(Rect rect, double fFactor)
        {
            return new Rect(rect.X * fFactor, rect.Y * fFactor, rect.Width * fFactor, rect.Height * fFactor);
        }

        // Bounding box of the pixels with alpha > 0; the whole image when there are none.
        private static Int32Rect OpaqueBounds(BgraImage image)
        {
            int nMinX = image.m_nWidth, nMinY = image.m_nHeight, nMaxX = -1, nMaxY = -1;
            for (int y = 0; y < image.m_nHeight; y++)
            {
                for (int x = 0; x < image.m_nWidth; x++)
                {
                    if (image.m_aPixels[(y * image.m_nWidth + x) * 4 + 3] > 0)
                    {
                        nMinX = Math.Min(nMinX, x);
                        nMaxX = Math.Max(nMaxX, x);
                        nMinY = Math.Min(nMinY, y);
                        nMaxY = Math.Max(nMaxY, y);
                    }
                }
            }
            if (nMaxX < 0)
            {
                return new Int32Rect(0, 0, image.m_nWidth, image.m_nHeight);
            }
            return new Int32Rect(nMinX, nMinY, nMaxX - nMinX + 1, nMaxY - nMinY + 1);
        }

        // Background from the mode: blurred, colour look applied, then scaled by upscaling. The
        // transparent background is the subject's size, as the editor places the subject at 0, 0 there.
        private void BuildBackground()
        {
            BgraImage background;
            switch (m_nBgMode)
            {
                case BgBlur:
                    background = Pixels.BoxBlur(m_Original, m_nBlur);
                    break;
                case BgOriginal:
                    background = m_Original.Clone();
                    break;
                case BgOwnImage:
                    background = m_OwnImage != null ? m_OwnImage.Clone() : new BgraImage(m_Original.m_nWidth, m_Original.m_nHeight);
                    break;
                default:
                    background = new BgraImage(m_Subject.m_nWidth / m_nCanvasScale, m_Subject.m_nHeight / m_nCanvasScale);
                    break;
            }
            Pixels.ApplyLook(background, m_nColorMode);
            if (m_nCanvasScale > 1)
            {
                background = Pixels.Resize(background, background.m_nWidth * m_nCanvasScale, background.m_nHeight * m_nCanvasScale, true);
            }
            m_Canvas = background;
        }

        // The subject scaled to nWidth x nHeight with the subject transparency applied.
        private BgraImage SubjectLayer(int nWidth, int nHeight)
        {
            BgraImage subject = m_Subject;
            if (subject == null)
            {
                return null;
            }
            BgraImage layer = Pixels.Resize(subject, nWidth, nHeight, true);
            Pixels.ApplyTransparency(layer, m_nTransparency);
            return layer;
        }

        // The background with the subject drawn over it at its placement.
        private BgraImage Compose()
        {
            BgraImage composed = m_Canvas.Clone();
            int nWidth = Math.Max(1, (int)Math.Round(m_OverlayPlacement.Width));
            int nHeight = Math.Max(1, (int)Math.Round(m_OverlayPlacement.Height));
            Pixels.DrawOver(composed, SubjectLayer(nWidth, nHeight), (int)Math.Round(m_OverlayPlacement.X), (int)Math.Round(m_OverlayPlacement.Y));
            return composed;
        }

        private void ReleaseBackgroundData()
        {
            m_bBackgroundSession = false;
            m_Subject = null;
            m_Canvas = null;
            m_OwnImage = null;
            m_sOwnImagePath = "";
        }
    }
}
