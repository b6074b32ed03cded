// Stand-in for the program's image engine: one loaded image with its layers, history and export.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace BGR.Interop.classes
{
    /// <summary>
    /// One loaded image: the original, the current image (layer 1), the mask session, the
    /// change-background session and a history of applied editor results.
    /// </summary>
    public partial class BGR_ImageProcessorObject : IDisposable
    {
        // Values of the program's MainCommands (src/Classes/MainCommands.cs).
        private const ulong CmdClipboard = (1UL << 12) + 8;
        private const ulong CmdMirrorH = (1UL << 61) + (1UL << 12) + (1UL << 9) + 1;
        private const ulong CmdMirrorV = (1UL << 61) + (1UL << 12) + (1UL << 9) + 2;
        private const ulong CmdRotateL = (1UL << 61) + (1UL << 12) + (1UL << 9) + 4;
        private const ulong CmdRotateR = (1UL << 61) + (1UL << 12) + (1UL << 9) + 8;
        private const ulong CmdColNormal = (1UL << 61) + (1UL << 12) + (1UL << 10) + 1;
        private const ulong CmdColSepia = (1UL << 61) + (1UL << 12) + (1UL << 10) + 2;
        private const ulong CmdColBlackWhite = (1UL << 61) + (1UL << 12) + (1UL << 10) + 4;
        private const ulong CmdColNoir = (1UL << 61) + (1UL << 12) + (1UL << 10) + 8;
        private const ulong CmdUpscale = (1UL << 61) + (1UL << 12) + (1UL << 10) + (1UL << 4) + 1;
        private const ulong CmdEditorMaskEdit = (1UL << 62) + (1UL << 13) + 1;
        private const ulong CmdEditorChangeBackground = (1UL << 62) + (1UL << 13) + 2;

        private const int ErrorTooBigForUpscaling = -101;
        private const int ErrorTooBigForClipboard = -202;
        private const int MaxClipboardPixels = 6000 * 6000;

        private readonly Peru.Uri m_Uri;
        private readonly string m_sLoadingError;
        private readonly string m_sLoadingErrorId;
        private BgraImage m_Original;
        private BgraImage m_Current;
        private int m_nJpegQuality = Pixels.Clamp(BGRApp.Instance.LoadInt("jpegQuality", 100), 0, 100);
        private bool m_bUnsavedChanges;
        private readonly List<HistoryEntry> m_aHistory = new List<HistoryEntry>();
        private long m_nNextHistoryId = 1;

        private sealed class HistoryEntry
        {
            public long m_nId;
            public ulong m_nCommand;
            public BgraImage m_ImageBefore;
        }

        internal BGR_ImageProcessorObject(Peru.Uri uri, BgraImage image)
        {
            m_Uri = uri;
            m_Original = image;
            m_Current = image;
            m_sLoadingError = "";
            m_sLoadingErrorId = "";
        }

        internal BGR_ImageProcessorObject(Peru.Uri uri, string sLoadingError, string sLoadingErrorId)
        {
            m_Uri = uri;
            m_sLoadingError = sLoadingError;
            m_sLoadingErrorId = sLoadingErrorId;
        }

        /// <summary>
        /// Releases all pixel data.
        /// </summary>
        public void Dispose()
        {
            m_Original = null;
            m_Current = null;
            m_aHistory.Clear();
            ReleaseMaskData();
            ReleaseBackgroundData();
        }

        /// <summary>
        /// True when an image is loaded.
        /// </summary>
        public bool IsValid()
        {
            return m_Current != null && m_Original != null;
        }

        /// <summary>
        /// Width of the canvas while changing the background, else of the current image.
        /// </summary>
        public int GetWidth()
        {
            BgraImage image = m_bBackgroundSession ? m_Canvas : m_Current;
            return image != null ? image.m_nWidth : 0;
        }

        /// <summary>
        /// Height of the canvas while changing the background, else of the current image.
        /// </summary>
        public int GetHeight()
        {
            BgraImage image = m_bBackgroundSession ? m_Canvas : m_Current;
            return image != null ? image.m_nHeight : 0;
        }

        /// <summary>
        /// Writes layer nType as nWidth x nHeight BGRA rows (stride nWidth * 4) into the buffer:
        /// 1 current image, 11 original, 12 cut-out, 13 pending strokes, 21 canvas, 22 subject.
        /// </summary>
        public void PutImageInBuffer(int nType, IntPtr buffer, int nBufferSize, int nWidth, int nHeight)
        {
            if (buffer == IntPtr.Zero || nWidth <= 0 || nHeight <= 0)
            {
                return;
            }
            BgraImage layer = GetLayer(nType, nWidth, nHeight);
            if (layer == null)
            {
                layer = new BgraImage(nWidth, nHeight);
            }
            else if (layer.m_nWidth != nWidth || layer.m_nHeight != nHeight)
            {
                layer = Pixels.Resize(layer, nWidth, nHeight, false);
            }
            Marshal.Copy(layer.m_aPixels, 0, buffer, Math.Min(layer.m_aPixels.Length, nBufferSize));
        }

        private BgraImage GetLayer(int nType, int nWidth, int nHeight)
        {
            switch (nType)
            {
                case 1:
                    return m_Current;
                case 11:
                    return m_Original;
                case 12:
                    return m_Original != null ? CutOut() : null;
                case 13:
                    return PendingStrokesLayer();
                case 21:
                    return m_Canvas;
                case 22:
                    return SubjectLayer(nWidth, nHeight);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Text of the loading error, "" when the image loaded.
        /// </summary>
        public string GetLoadingError()
        {
            return m_sLoadingError;
        }

        /// <summary>
        /// Translation id of the loading error, "" when the image loaded.
        /// </summary>
        public string GetLoadingErrorId()
        {
            return m_sLoadingErrorId;
        }

        /// <summary>
        /// The file the image was loaded from.
        /// </summary>
        public Peru.Uri ActualUri()
        {
            return m_Uri;
        }

        /// <summary>
        /// True when the image changed since it was loaded or last exported.
        /// </summary>
        public bool HasUnsavedChanges()
        {
            return m_bUnsavedChanges;
        }

        /// <summary>
        /// Save-dialog filter; PNG comes first when the image to export has transparent pixels.
        /// </summary>
        public string GetSupportedFileExtensionsSave()
        {
            const string sPng = ".png (*.png)|*.png";
            const string sJpeg = ".jpg (*.jpg;*.jpeg)|*.jpg;*.jpeg";
            BgraImage image = ImageToExport();
            return (image != null && Pixels.HasTransparency(image)) ? sPng + "|" + sJpeg : sJpeg + "|" + sPng;
        }

        /// <summary>
        /// Saves what the user sees: PNG when asked or named .png (unless named .jpg/.jpeg), else
        /// JPEG over white at the stored jpegQuality (100 when none) from loading on, and at what
        /// UpdateParams gives after that. nResult is 0, or -1 nothing to save, -2 the file can't be
        /// written, -3 encoding failed.
        /// </summary>
        public void ExportAsDependenceThreaded(IProgressWindow window, bool bPng, Peru.Uri uri, ref int nResult)
        {
            nResult = BGRApp.RunWithProgress(window, () =>
            {
                BgraImage image = ImageToExport();
                string sPath = Peru.Pathes.UriToNativePath(uri);
                if (image == null || sPath.Length == 0)
                {
                    return -1;
                }
                if (!Directory.Exists(Path.GetDirectoryName(sPath)))
                {
                    return -2;
                }
                string sExtension = Path.GetExtension(sPath).ToLowerInvariant();
                bool bWritePng = sExtension == ".png" || (bPng && sExtension != ".jpg" && sExtension != ".jpeg");
                try
                {
                    Pixels.Save(image, sPath, bWritePng, m_nJpegQuality);
                }
                catch (Exception ex)
                {
                    BGRApp.Instance.WriteLog("export to " + sPath + " failed: " + ex.Message);
                    return (ex is IOException || ex is UnauthorizedAccessException || ex is ExternalException) ? -2 : -3;
                }
                BGRApp.Instance.WriteLog("exported " + sPath + (bWritePng ? " as PNG" : " as JPEG, quality " + m_nJpegQuality));
                m_bUnsavedChanges = false;
                return 0;
            });
        }

        /// <summary>
        /// Runs an image command on the current image (mirror, rotate, colour look, upscale):
        /// &lt;0 error, 0 unchanged, 1 changed, 2 size changed. Runs on a worker thread.
        /// </summary>
        public int DoCommand(ulong nCommand)
        {
            BgraImage image = m_Current;
            if (image == null)
            {
                return -1;
            }
            if (nCommand == CmdUpscale && !FitsUpscale(image))
            {
                return ErrorTooBigForUpscaling;
            }
            BgraImage result = TransformImage(image, nCommand);
            if (result == null)
            {
                return 0;
            }
            AddHistory(nCommand);
            m_Current = result;
            m_bUnsavedChanges = true;
            return (result.m_nWidth != image.m_nWidth || result.m_nHeight != image.m_nHeight) ? 2 : 1;
        }

        private static BgraImage TransformImage(BgraImage image, ulong nCommand)
        {
            switch (nCommand)
            {
                case CmdMirrorH:
                case CmdMirrorV:
                    return Pixels.Mirror(image, nCommand == CmdMirrorH);
                case CmdRotateL:
                case CmdRotateR:
                    return Pixels.Rotate90(image, nCommand == CmdRotateL);
                case CmdColSepia:
                case CmdColBlackWhite:
                case CmdColNoir:
                    BgraImage look = image.Clone();
                    Pixels.ApplyLook(look, ColorModeOf(nCommand));
                    return look;
                case CmdUpscale:
                    return Pixels.Resize(image, image.m_nWidth * 4, image.m_nHeight * 4, true);
                default:
                    return null;
            }
        }

        private static bool FitsUpscale(BgraImage image)
        {
            return image.m_nWidth * 4 <= BGRApp.MaxImageSide && image.m_nHeight * 4 <= BGRApp.MaxImageSide;
        }

        private static int ColorModeOf(ulong nCommand)
        {
            return nCommand == CmdColSepia ? 1 : (nCommand == CmdColBlackWhite ? 2 : (nCommand == CmdColNoir ? 3 : 0));
        }

        /// <summary>
        /// Clipboard: copies what the user sees (over white) with Clipboard.SetImage; 0, -202 when
        /// too big, -1 on failure. Other commands go to DoCommand.
        /// </summary>
        public int DoCommandWithWindowHandle(ulong nCommand, IProgressWindow window)
        {
            if (nCommand != CmdClipboard)
            {
                return DoCommand(nCommand);
            }
            BgraImage image = ImageToExport();
            if (image == null)
            {
                return -1;
            }
            if ((long)image.m_nWidth * image.m_nHeight > MaxClipboardPixels)
            {
                return ErrorTooBigForClipboard;
            }
            try
            {
                using (System.Drawing.Bitmap bitmap = Pixels.ToBitmap(Pixels.OverWhite(image)))
                {
                    System.Windows.Forms.Clipboard.SetImage(bitmap);
                }
                return 0;
            }
            catch (OutOfMemoryException)
            {
                return ErrorTooBigForClipboard;
            }
            catch (Exception ex)
            {
                BGRApp.Instance.WriteLog("clipboard failed: " + ex.Message);
                return -1;
            }
        }

        /// <summary>
        /// For editor_maskedit: &gt;= 0 when going back would drop background changes (the newest
        /// such history id, or 0 for an open change-background session); else -1.
        /// </summary>
        public long HasAlreadyEffect(ulong nCommand)
        {
            if (nCommand != CmdEditorMaskEdit)
            {
                return -1;
            }
            int nIndex = m_aHistory.FindLastIndex(e => e.m_nCommand == CmdEditorChangeBackground);
            if (nIndex >= 0)
            {
                return m_aHistory[nIndex].m_nId;
            }
            return m_bBackgroundSession ? 0 : -1;
        }

        /// <summary>
        /// The history id to revert to before the editor for nCommand starts (mask editing: the
        /// oldest entry, back to the original; a background change: its oldest entry, back to the
        /// cut-out), else -1.
        /// </summary>
        public long CommandNeedsUndo(ulong nCommand)
        {
            if (nCommand != CmdEditorMaskEdit && nCommand != CmdEditorChangeBackground)
            {
                return -1;
            }
            HistoryEntry entry = (nCommand == CmdEditorMaskEdit && m_aHistory.Count > 0) ? m_aHistory[0] : m_aHistory.Find(e => e.m_nCommand == nCommand);
            return entry != null ? entry.m_nId : -1;
        }

        /// <summary>
        /// Restores the image from before history entry nId and drops that entry and all later ones.
        /// </summary>
        public void RevertHistoryToId(long nId)
        {
            int nIndex = m_aHistory.FindIndex(e => e.m_nId == nId);
            if (nIndex < 0)
            {
                return;
            }
            m_Current = m_aHistory[nIndex].m_ImageBefore;
            m_aHistory.RemoveRange(nIndex, m_aHistory.Count - nIndex);
            m_bUnsavedChanges = m_aHistory.Count > 0;
        }

        /// <summary>
        /// Sets the JPEG quality (0..100) used by export.
        /// </summary>
        public void UpdateParams(int nJpegQuality)
        {
            m_nJpegQuality = Pixels.Clamp(nJpegQuality, 0, 100);
        }

        private void AddHistory(ulong nCommand)
        {
            m_aHistory.Add(new HistoryEntry { m_nId = m_nNextHistoryId++, m_nCommand = nCommand, m_ImageBefore = m_Current });
        }

        // What the user sees: the cut-out in a mask session, the composition in a change-background
        // session, else the current image.
        private BgraImage ImageToExport()
        {
            if (m_bMaskSession && m_Original != null)
            {
                return CutOut();
            }
            if (m_bBackgroundSession && m_Canvas != null)
            {
                return Compose();
            }
            return m_Current;
        }
    }
}
