// Stand-in for the program's image engine: the mask editor's cut-out (foreground estimate, mask, strokes).
using System;
using System.Windows;
using System.Windows.Media;

namespace BGR.Interop.classes
{
    public partial class BGR_ImageProcessorObject
    {
        private const int StrokeRemove = 1;
        private const int StrokeAdd = 2;

        private bool m_bMaskSession;
        private Color m_AddColor;
        private Color m_RemoveColor;
        // Per original pixel: foreground probability of step 1, the one in use (a frame narrows
        // it), the mask (alpha), the applied user strokes and the pending strokes (0, 1 remove, 2 add).
        private byte[] m_aProbabilityStep1;
        private byte[] m_aProbability;
        private byte[] m_aMask;
        private byte[] m_aUserKnowledge;
        private byte[] m_aPendingStrokes;

        /// <summary>
        /// Starts a mask session; strokes are shown in the add and remove colours.
        /// </summary>
        public void ObjectDetection_Init(Color addColor, Color removeColor)
        {
            if (!IsValid())
            {
                return;
            }
            m_AddColor = addColor;
            m_RemoveColor = removeColor;
            int nCount = m_Original.m_nWidth * m_Original.m_nHeight;
            if (m_aMask == null)
            {
                m_aMask = new byte[nCount];
                for (int i = 0; i < nCount; i++)
                {
                    m_aMask[i] = 255;
                }
                m_aUserKnowledge = new byte[nCount];
            }
            m_aPendingStrokes = new byte[nCount];
            m_bMaskSession = true;
        }

        /// <summary>
        /// Ends the mask session: with bBreak false the cut-out becomes the current image (history
        /// entry editor_maskedit), with bBreak true the current image stays.
        /// </summary>
        public void ObjectDetection_EndInitThreaded(IProgressWindow window, bool bBreak)
        {
            BGRApp.RunWithProgress(window, () =>
            {
                if (m_bMaskSession && !bBreak && IsValid())
                {
                    AddHistory(CmdEditorMaskEdit);
                    m_Current = CutOut();
                    m_bUnsavedChanges = true;
                }
                m_bMaskSession = false;
                m_aPendingStrokes = null;
                return 0;
            });
        }

        /// <summary>
        /// Step 1: estimates the foreground probability of each pixel from its colour distance to
        /// the border colour; 0, or -1 without an image.
        /// </summary>
        public int ObjectDetection_DoCutoutStep1Threaded(IProgressWindow window)
        {
            return BGRApp.RunWithProgress(window, () =>
            {
                if (!IsValid())
                {
                    return -1;
                }
                m_aProbabilityStep1 = EstimateForeground(0, 0, m_Original.m_nWidth, m_Original.m_nHeight);
                m_aProbability = m_aProbabilityStep1;
                return 0;
            });
        }

        /// <summary>
        /// Step 2: builds the mask from the probability with the thresholds and erode size, then
        /// applies the user's strokes; 0, or -1 without an image.
        /// </summary>
        public int ObjectDetection_DoCutoutStep2Threaded(IProgressWindow window, int nMattingMode, int nForegroundThreshold, int nBackgroundThreshold, int nErodeSize)
        {
            return BGRApp.RunWithProgress(window, () =>
            {
                if (!IsValid() || m_aMask == null)
                {
                    return -1;
                }
                if (m_aProbability == null)
                {
                    m_aProbabilityStep1 = EstimateForeground(0, 0, m_Original.m_nWidth, m_Original.m_nHeight);
                    m_aProbability = m_aProbabilityStep1;
                }
                ComputeMask(nMattingMode, nForegroundThreshold, nBackgroundThreshold, nErodeSize);
                return 0;
            });
        }

        /// <summary>
        /// Drops the user's strokes (applied and pending) and any frame; step 2 then rebuilds the mask.
        /// </summary>
        public void ObjectDetection_Reset()
        {
            if (m_aUserKnowledge != null)
            {
                Array.Clear(m_aUserKnowledge, 0, m_aUserKnowledge.Length);
            }
            if (m_aPendingStrokes != null)
            {
                Array.Clear(m_aPendingStrokes, 0, m_aPendingStrokes.Length);
            }
            m_aProbability = m_aProbabilityStep1;
        }

        /// <summary>
        /// Detects the subject inside the frame (image pixels); everything outside is background.
        /// 0, or -1 when the frame is empty.
        /// </summary>
        public int ObjectDetection_DoObjectDetectionInFrame(IProgressWindow window, double fX, double fY, double fWidth, double fHeight, int nMattingMode, int nForegroundThreshold, int nBackgroundThreshold, int nErodeSize)
        {
            return BGRApp.RunWithProgress(window, () =>
            {
                if (!IsValid() || m_aMask == null)
                {
                    return -1;
                }
                Vector scale = ViewToOriginalScale();
                int nX0 = Pixels.Clamp((int)Math.Floor(fX * scale.X), 0, m_Original.m_nWidth);
                int nY0 = Pixels.Clamp((int)Math.Floor(fY * scale.Y), 0, m_Original.m_nHeight);
                int nX1 = Pixels.Clamp((int)Math.Ceiling((fX + fWidth) * scale.X), 0, m_Original.m_nWidth);
                int nY1 = Pixels.Clamp((int)Math.Ceiling((fY + fHeight) * scale.Y), 0, m_Original.m_nHeight);
                if (nX1 - nX0 < 2 || nY1 - nY0 < 2)
                {
                    return -1;
                }
                m_aProbability = EstimateForeground(nX0, nY0, nX1, nY1);
                ComputeMask(nMattingMode, nForegroundThreshold, nBackgroundThreshold, nErodeSize);
                return 0;
            });
        }

        /// <summary>
        /// Stamps a pending stroke circle of radius nSize at (fX, fY) in image pixels; nMode 1
        /// removes, 2 adds.
        /// </summary>
        public void Objectdetection_AddUserMaskShape(int nMode, double fX, double fY, int nSize)
        {
            if (m_aPendingStrokes == null || (nMode != StrokeRemove && nMode != StrokeAdd))
            {
                return;
            }
            Vector scale = ViewToOriginalScale();
            double fCx = fX * scale.X;
            double fCy = fY * scale.Y;
            double fRadius = Math.Max(0.5, nSize * scale.X);
            int nWidth = m_Original.m_nWidth;
            int nY0 = Math.Max(0, (int)Math.Floor(fCy - fRadius));
            int nY1 = Math.Min(m_Original.m_nHeight - 1, (int)Math.Ceiling(fCy + fRadius));
            int nX0 = Math.Max(0, (int)Math.Floor(fCx - fRadius));
            int nX1 = Math.Min(nWidth - 1, (int)Math.Ceiling(fCx + fRadius));
            for (int y = nY0; y <= nY1; y++)
            {
                for (int x = nX0; x <= nX1; x++)
                {
                    double fDx = x + 0.5 - fCx;
                    double fDy = y + 0.5 - fCy;
                    if (fDx * fDx + fDy * fDy <= fRadius * fRadius)
                    {
                        m_aPendingStrokes[y * nWidth + x] = (byte)nMode;
                    }
                }
            }
        }

        /// <summary>
        /// Ends a stroke edit: bBreak false merges the pending strokes into the user's knowledge
        /// and applies them to the mask, bBreak true drops them.
        /// </summary>
        public void Objectdetection_FinishUserMaskEditThreaded(IProgressWindow window, bool bBreak)
        {
            BGRApp.RunWithProgress(window, () =>
            {
                if (m_aPendingStrokes == null)
                {
                    return 0;
                }
                if (!bBreak)
                {
                    for (int i = 0; i < m_aPendingStrokes.Length; i++)
                    {
                        if (m_aPendingStrokes[i] != 0)
                        {
                            m_aUserKnowledge[i] = m_aPendingStrokes[i];
                        }
                    }
                    ApplyUserKnowledge();
                }
                Array.Clear(m_aPendingStrokes, 0, m_aPendingStrokes.Length);
                return 0;
            });
        }

        // Original pixels per view pixel (the view shows the current image).
        private Vector ViewToOriginalScale()
        {
            int nViewWidth = GetWidth();
            int nViewHeight = GetHeight();
            return (nViewWidth > 0 && nViewHeight > 0) ? new Vector(m_Original.m_nWidth / (double)nViewWidth, m_Original.m_nHeight / (double)nViewHeight) : new Vector(1, 1);
        }

        // Probability 0..255 inside the rectangle [nX0, nX1) x [nY0, nY1): colour distance to the
        // mean colour of the rectangle's border band, above the band's own spread, normalised by
        // the largest distance; 0 outside and where the original is transparent.
        private byte[] EstimateForeground(int nX0, int nY0, int nX1, int nY1)
        {
            int nWidth = m_Original.m_nWidth;
            byte[] p = m_Original.m_aPixels;
            int nBand = Math.Max(1, Math.Min(nX1 - nX0, nY1 - nY0) / 50);
            Func<int, int, bool> isBorder = (x, y) => x < nX0 + nBand || x >= nX1 - nBand || y < nY0 + nBand || y >= nY1 - nBand;

            double fB = 0, fG = 0, fR = 0;
            long nBorderCount = 0;
            ForEachInRect(nX0, nY0, nX1, nY1, (x, y, i) =>
            {
                if (isBorder(x, y))
                {
                    fB += p[i];
                    fG += p[i + 1];
                    fR += p[i + 2];
                    nBorderCount++;
                }
            });
            fB /= nBorderCount;
            fG /= nBorderCount;
            fR /= nBorderCount;
            Func<int, double> distance = i => Math.Sqrt((p[i] - fB) * (p[i] - fB) + (p[i + 1] - fG) * (p[i + 1] - fG) + (p[i + 2] - fR) * (p[i + 2] - fR));

            double fSpread = 0;
            double fMaxDistance = 0;
            ForEachInRect(nX0, nY0, nX1, nY1, (x, y, i) =>
            {
                double fDistance = distance(i);
                if (isBorder(x, y))
                {
                    fSpread += fDistance;
                }
                fMaxDistance = Math.Max(fMaxDistance, fDistance);
            });
            fSpread /= nBorderCount;
            double fRange = Math.Max(1.0, fMaxDistance - fSpread);

            byte[] aProbability = new byte[nWidth * m_Original.m_nHeight];
            ForEachInRect(nX0, nY0, nX1, nY1, (x, y, i) =>
            {
                double fValue = Math.Max(0.0, Math.Min(1.0, (distance(i) - fSpread) / fRange));
                aProbability[i / 4] = (byte)(255 * Math.Sqrt(fValue) * p[i + 3] / 255);
            });
            return aProbability;
        }

        private void ForEachInRect(int nX0, int nY0, int nX1, int nY1, Action<int, int, int> action)
        {
            for (int y = nY0; y < nY1; y++)
            {
                for (int x = nX0; x < nX1; x++)
                {
                    action(x, y, (y * m_Original.m_nWidth + x) * 4);
                }
            }
        }

        // Mask from the probability: >= fg threshold 255, <= 255 - bg threshold 0, linear between
        // (a hard step at the middle for matting mode 0); eroded; user strokes applied.
        private void ComputeMask(int nMattingMode, int nForegroundThreshold, int nBackgroundThreshold, int nErodeSize)
        {
            int nLow = 255 - nBackgroundThreshold;
            int nHigh = nForegroundThreshold;
            for (int i = 0; i < m_aMask.Length; i++)
            {
                int nP = m_aProbability[i];
                if (nP >= nHigh)
                {
                    m_aMask[i] = 255;
                }
                else if (nP <= nLow)
                {
                    m_aMask[i] = 0;
                }
                else if (nMattingMode == 0)
                {
                    m_aMask[i] = (byte)(2 * nP >= nLow + nHigh ? 255 : 0);
                }
                else
                {
                    m_aMask[i] = (byte)((nP - nLow) * 255 / (nHigh - nLow));
                }
            }
            Pixels.Erode(m_aMask, m_Original.m_nWidth, m_Original.m_nHeight, nErodeSize);
            ApplyUserKnowledge();
        }

        private void ApplyUserKnowledge()
        {
            for (int i = 0; i < m_aMask.Length; i++)
            {
                if (m_aUserKnowledge[i] == StrokeAdd)
                {
                    m_aMask[i] = 255;
                }
                else if (m_aUserKnowledge[i] == StrokeRemove)
                {
                    m_aMask[i] = 0;
                }
            }
        }

        // The original with the mask as alpha (the whole original before any mask exists).
        private BgraImage CutOut()
        {
            BgraImage cutOut = m_Original.Clone();
            if (m_aMask != null)
            {
                for (int i = 0; i < m_aMask.Length; i++)
                {
                    cutOut.m_aPixels[i * 4 + 3] = (byte)(cutOut.m_aPixels[i * 4 + 3] * m_aMask[i] / 255);
                }
            }
            return cutOut;
        }

        private BgraImage PendingStrokesLayer()
        {
            byte[] aStrokes = m_aPendingStrokes;
            if (aStrokes == null || m_Original == null)
            {
                return null;
            }
            BgraImage layer = new BgraImage(m_Original.m_nWidth, m_Original.m_nHeight);
            for (int i = 0; i < aStrokes.Length; i++)
            {
                if (aStrokes[i] != 0)
                {
                    Color color = aStrokes[i] == StrokeAdd ? m_AddColor : m_RemoveColor;
                    layer.m_aPixels[i * 4] = color.B;
                    layer.m_aPixels[i * 4 + 1] = color.G;
                    layer.m_aPixels[i * 4 + 2] = color.R;
                    layer.m_aPixels[i * 4 + 3] = color.A;
                }
            }
            return layer;
        }

        private void ReleaseMaskData()
        {
            m_bMaskSession = false;
            m_aProbabilityStep1 = null;
            m_aProbability = null;
            m_aMask = null;
            m_aUserKnowledge = null;
            m_aPendingStrokes = null;
        }
    }
}
