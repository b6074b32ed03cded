// Stand-in for the program's image engine: BGRA pixel work, decoding and encoding with GDI+.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace BGR.Interop
{
    // A picture as straight-alpha BGRA bytes, rows of width * 4 bytes.
    internal sealed class BgraImage
    {
        public readonly int m_nWidth;
        public readonly int m_nHeight;
        public readonly byte[] m_aPixels;

        public BgraImage(int nWidth, int nHeight)
            : this(nWidth, nHeight, new byte[nWidth * nHeight * 4])
        {
        }

        public BgraImage(int nWidth, int nHeight, byte[] aPixels)
        {
            m_nWidth = nWidth;
            m_nHeight = nHeight;
            m_aPixels = aPixels;
        }

        public BgraImage Clone()
        {
            return new BgraImage(m_nWidth, m_nHeight, (byte[])m_aPixels.Clone());
        }
    }

    // Pixel operations on BgraImage. Each returns a new image unless it says "in place".
    internal static class Pixels
    {
        /// <summary>
        /// Decodes a file with GDI+ (first frame); null when it can't be decoded or when a side is
        /// longer than nMaxSide (then bTooBig is true).
        /// </summary>
        public static BgraImage Decode(string sPath, int nMaxSide, out bool bTooBig)
        {
            bTooBig = false;
            if (string.IsNullOrEmpty(sPath) || !File.Exists(sPath))
            {
                return null;
            }
            try
            {
                using (FileStream stream = new FileStream(sPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (Image image = Image.FromStream(stream, false, false))
                {
                    if (image.Width > nMaxSide || image.Height > nMaxSide)
                    {
                        bTooBig = true;
                        return null;
                    }
                    using (Bitmap bitmap = new Bitmap(image))
                    {
                        return FromBitmap(bitmap);
                    }
                }
            }
            catch (Exception)
            {
                // GDI+ reports unknown formats as OutOfMemoryException or ArgumentException.
                return null;
            }
        }

        private static BgraImage FromBitmap(Bitmap bitmap)
        {
            BgraImage image = new BgraImage(bitmap.Width, bitmap.Height);
            CopyRows(bitmap, image, false);
            return image;
        }

        /// <summary>
        /// A 32 bpp ARGB GDI+ bitmap with the same pixels; the caller disposes it.
        /// </summary>
        public static Bitmap ToBitmap(BgraImage image)
        {
            Bitmap bitmap = new Bitmap(image.m_nWidth, image.m_nHeight, PixelFormat.Format32bppArgb);
            CopyRows(bitmap, image, true);
            return bitmap;
        }

        private static void CopyRows(Bitmap bitmap, BgraImage image, bool bToBitmap)
        {
            int nRow = image.m_nWidth * 4;
            BitmapData data = bitmap.LockBits(new Rectangle(0, 0, image.m_nWidth, image.m_nHeight), bToBitmap ? ImageLockMode.WriteOnly : ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < image.m_nHeight; y++)
            {
                if (bToBitmap)
                {
                    Marshal.Copy(image.m_aPixels, y * nRow, data.Scan0 + y * data.Stride, nRow);
                }
                else
                {
                    Marshal.Copy(data.Scan0 + y * data.Stride, image.m_aPixels, y * nRow, nRow);
                }
            }
            bitmap.UnlockBits(data);
        }

        /// <summary>
        /// Writes a PNG (alpha kept) or a JPEG at nQuality (composed over white).
        /// </summary>
        public static void Save(BgraImage image, string sPath, bool bPng, int nQuality)
        {
            if (bPng)
            {
                using (Bitmap bitmap = ToBitmap(image))
                {
                    bitmap.Save(sPath, ImageFormat.Png);
                }
                return;
            }
            using (Bitmap bitmap = ToBitmap(OverWhite(image)))
            using (Bitmap rgb = bitmap.Clone(new Rectangle(0, 0, bitmap.Width, bitmap.Height), PixelFormat.Format24bppRgb))
            using (EncoderParameters parameters = new EncoderParameters(1))
            {
                ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)Math.Max(0, Math.Min(100, nQuality)));
                rgb.Save(sPath, codec, parameters);
            }
        }

        /// <summary>
        /// Scales to nWidth x nHeight: bilinear weighted by alpha when bSmooth, else nearest neighbour.
        /// </summary>
        public static BgraImage Resize(BgraImage src, int nWidth, int nHeight, bool bSmooth)
        {
            nWidth = Math.Max(1, nWidth);
            nHeight = Math.Max(1, nHeight);
            if (nWidth == src.m_nWidth && nHeight == src.m_nHeight)
            {
                return src.Clone();
            }
            BgraImage dst = new BgraImage(nWidth, nHeight);
            byte[] s = src.m_aPixels;
            byte[] d = dst.m_aPixels;
            double fScaleX = src.m_nWidth / (double)nWidth;
            double fScaleY = src.m_nHeight / (double)nHeight;
            for (int y = 0; y < nHeight; y++)
            {
                double fY = Math.Max(0, Math.Min(src.m_nHeight - 1, (y + 0.5) * fScaleY - 0.5));
                int nY0 = bSmooth ? (int)fY : Math.Min(src.m_nHeight - 1, (int)((y + 0.5) * fScaleY));
                int nY1 = Math.Min(nY0 + 1, src.m_nHeight - 1);
                double fWy = fY - (int)fY;
                for (int x = 0; x < nWidth; x++)
                {
                    int o = (y * nWidth + x) * 4;
                    if (!bSmooth)
                    {
                        int nX = Math.Min(src.m_nWidth - 1, (int)((x + 0.5) * fScaleX));
                        Buffer.BlockCopy(s, (nY0 * src.m_nWidth + nX) * 4, d, o, 4);
                        continue;
                    }
                    double fX = Math.Max(0, Math.Min(src.m_nWidth - 1, (x + 0.5) * fScaleX - 0.5));
                    int nX0 = (int)fX;
                    int nX1 = Math.Min(nX0 + 1, src.m_nWidth - 1);
                    double fWx = fX - nX0;
                    double fA = 0, fB = 0, fG = 0, fR = 0;
                    Accumulate(s, (nY0 * src.m_nWidth + nX0) * 4, (1 - fWx) * (1 - fWy), ref fA, ref fB, ref fG, ref fR);
                    Accumulate(s, (nY0 * src.m_nWidth + nX1) * 4, fWx * (1 - fWy), ref fA, ref fB, ref fG, ref fR);
                    Accumulate(s, (nY1 * src.m_nWidth + nX0) * 4, (1 - fWx) * fWy, ref fA, ref fB, ref fG, ref fR);
                    Accumulate(s, (nY1 * src.m_nWidth + nX1) * 4, fWx * fWy, ref fA, ref fB, ref fG, ref fR);
                    if (fA > 0)
                    {
                        d[o] = (byte)(fB / fA + 0.5);
                        d[o + 1] = (byte)(fG / fA + 0.5);
                        d[o + 2] = (byte)(fR / fA + 0.5);
                        d[o + 3] = (byte)(fA + 0.5);
                    }
                }
            }
            return dst;
        }

        private static void Accumulate(byte[] s, int i, double fWeight, ref double fA, ref double fB, ref double fG, ref double fR)
        {
            double fAw = s[i + 3] * fWeight;
            fA += fAw;
            fB += s[i] * fAw;
            fG += s[i + 1] * fAw;
            fR += s[i + 2] * fAw;
        }

        /// <summary>
        /// Box blur with radius nRadius (edges repeated), horizontal then vertical.
        /// </summary>
        public static BgraImage BoxBlur(BgraImage src, int nRadius)
        {
            if (nRadius <= 0)
            {
                return src.Clone();
            }
            BgraImage tmp = new BgraImage(src.m_nWidth, src.m_nHeight);
            BgraImage dst = new BgraImage(src.m_nWidth, src.m_nHeight);
            BlurPass(src, tmp, nRadius, true);
            BlurPass(tmp, dst, nRadius, false);
            return dst;
        }

        private static void BlurPass(BgraImage src, BgraImage dst, int nRadius, bool bHorizontal)
        {
            int nLength = bHorizontal ? src.m_nWidth : src.m_nHeight;
            int nLines = bHorizontal ? src.m_nHeight : src.m_nWidth;
            int nStep = bHorizontal ? 4 : src.m_nWidth * 4;
            int nCount = 2 * nRadius + 1;
            byte[] s = src.m_aPixels;
            byte[] d = dst.m_aPixels;
            for (int nLine = 0; nLine < nLines; nLine++)
            {
                int nStart = bHorizontal ? nLine * src.m_nWidth * 4 : nLine * 4;
                for (int c = 0; c < 4; c++)
                {
                    int nSum = 0;
                    for (int k = -nRadius; k <= nRadius; k++)
                    {
                        nSum += s[nStart + Clamp(k, 0, nLength - 1) * nStep + c];
                    }
                    for (int i = 0; i < nLength; i++)
                    {
                        d[nStart + i * nStep + c] = (byte)(nSum / nCount);
                        nSum += s[nStart + Clamp(i + nRadius + 1, 0, nLength - 1) * nStep + c];
                        nSum -= s[nStart + Clamp(i - nRadius, 0, nLength - 1) * nStep + c];
                    }
                }
            }
        }

        /// <summary>
        /// Colour look in place: 0 normal, 1 sepia, 2 black and white, 3 noir (high-contrast grey).
        /// </summary>
        public static void ApplyLook(BgraImage image, int nColorMode)
        {
            if (nColorMode < 1 || nColorMode > 3)
            {
                return;
            }
            byte[] p = image.m_aPixels;
            for (int i = 0; i < p.Length; i += 4)
            {
                double b = p[i], g = p[i + 1], r = p[i + 2];
                if (nColorMode == 1)
                {
                    p[i] = ToByte(0.272 * r + 0.534 * g + 0.131 * b);
                    p[i + 1] = ToByte(0.349 * r + 0.686 * g + 0.168 * b);
                    p[i + 2] = ToByte(0.393 * r + 0.769 * g + 0.189 * b);
                    continue;
                }
                double fGrey = 0.299 * r + 0.587 * g + 0.114 * b;
                if (nColorMode == 3)
                {
                    fGrey = (fGrey - 128) * 1.6 + 118;
                }
                p[i] = p[i + 1] = p[i + 2] = ToByte(fGrey);
            }
        }

        /// <summary>
        /// Mirrored left-right (bHorizontal) or top-bottom.
        /// </summary>
        public static BgraImage Mirror(BgraImage src, bool bHorizontal)
        {
            int w = src.m_nWidth, h = src.m_nHeight;
            return Remap(src, w, h, (x, y) => bHorizontal ? y * w + w - 1 - x : (h - 1 - y) * w + x);
        }

        /// <summary>
        /// Turned by a quarter, counter-clockwise (left) or clockwise; width and height swap.
        /// </summary>
        public static BgraImage Rotate90(BgraImage src, bool bCounterClockwise)
        {
            int w = src.m_nWidth, h = src.m_nHeight;
            return Remap(src, h, w, (x, y) => bCounterClockwise ? (w - 1 - x) * h + y : x * h + h - 1 - y);
        }

        // Copies each source pixel (x, y) to the target pixel index given by target.
        private static BgraImage Remap(BgraImage src, int nWidth, int nHeight, Func<int, int, int> target)
        {
            BgraImage dst = new BgraImage(nWidth, nHeight);
            for (int y = 0; y < src.m_nHeight; y++)
            {
                for (int x = 0; x < src.m_nWidth; x++)
                {
                    Buffer.BlockCopy(src.m_aPixels, (y * src.m_nWidth + x) * 4, dst.m_aPixels, target(x, y) * 4, 4);
                }
            }
            return dst;
        }

        public static BgraImage Crop(BgraImage src, int nX, int nY, int nWidth, int nHeight)
        {
            BgraImage dst = new BgraImage(nWidth, nHeight);
            for (int y = 0; y < nHeight; y++)
            {
                Buffer.BlockCopy(src.m_aPixels, ((nY + y) * src.m_nWidth + nX) * 4, dst.m_aPixels, y * nWidth * 4, nWidth * 4);
            }
            return dst;
        }

        /// <summary>
        /// Multiplies alpha by (100 - nTransparency) / 100, in place.
        /// </summary>
        public static void ApplyTransparency(BgraImage image, int nTransparency)
        {
            if (nTransparency <= 0)
            {
                return;
            }
            int nKeep = 100 - Math.Min(100, nTransparency);
            for (int i = 3; i < image.m_aPixels.Length; i += 4)
            {
                image.m_aPixels[i] = (byte)(image.m_aPixels[i] * nKeep / 100);
            }
        }

        /// <summary>
        /// Draws src over dst at (nX, nY) with straight-alpha "over", in place; parts outside are cut.
        /// </summary>
        public static void DrawOver(BgraImage dst, BgraImage src, int nX, int nY)
        {
            byte[] s = src.m_aPixels;
            byte[] d = dst.m_aPixels;
            for (int y = Math.Max(0, -nY); y < src.m_nHeight && y + nY < dst.m_nHeight; y++)
            {
                for (int x = Math.Max(0, -nX); x < src.m_nWidth && x + nX < dst.m_nWidth; x++)
                {
                    int i = (y * src.m_nWidth + x) * 4;
                    int o = ((y + nY) * dst.m_nWidth + x + nX) * 4;
                    double fSa = s[i + 3] / 255.0;
                    double fDa = d[o + 3] / 255.0 * (1 - fSa);
                    double fOa = fSa + fDa;
                    if (fOa <= 0)
                    {
                        continue;
                    }
                    for (int c = 0; c < 3; c++)
                    {
                        d[o + c] = ToByte((s[i + c] * fSa + d[o + c] * fDa) / fOa);
                    }
                    d[o + 3] = ToByte(fOa * 255);
                }
            }
        }

        /// <summary>
        /// An opaque copy composed over white.
        /// </summary>
        public static BgraImage OverWhite(BgraImage src)
        {
            BgraImage dst = new BgraImage(src.m_nWidth, src.m_nHeight);
            for (int i = 0; i < dst.m_aPixels.Length; i++)
            {
                dst.m_aPixels[i] = 255;
            }
            DrawOver(dst, src, 0, 0);
            return dst;
        }

        public static bool HasTransparency(BgraImage image)
        {
            for (int i = 3; i < image.m_aPixels.Length; i += 4)
            {
                if (image.m_aPixels[i] < 255)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Grey-scale erosion in place: each value becomes the minimum of its square of radius nRadius.
        /// </summary>
        public static void Erode(byte[] aValues, int nWidth, int nHeight, int nRadius)
        {
            if (nRadius <= 0)
            {
                return;
            }
            byte[] aTmp = new byte[aValues.Length];
            MinPass(aValues, aTmp, nWidth, nHeight, nRadius, true);
            MinPass(aTmp, aValues, nWidth, nHeight, nRadius, false);
        }

        private static void MinPass(byte[] s, byte[] d, int nWidth, int nHeight, int nRadius, bool bHorizontal)
        {
            for (int y = 0; y < nHeight; y++)
            {
                for (int x = 0; x < nWidth; x++)
                {
                    int nPos = bHorizontal ? x : y;
                    int nLength = bHorizontal ? nWidth : nHeight;
                    byte nMin = 255;
                    for (int k = Math.Max(0, nPos - nRadius); k <= Math.Min(nLength - 1, nPos + nRadius) && nMin > 0; k++)
                    {
                        byte v = bHorizontal ? s[y * nWidth + k] : s[k * nWidth + x];
                        if (v < nMin)
                        {
                            nMin = v;
                        }
                    }
                    d[y * nWidth + x] = nMin;
                }
            }
        }

        public static int Clamp(int nValue, int nMin, int nMax)
        {
            return nValue < nMin ? nMin : (nValue > nMax ? nMax : nValue);
        }

        private static byte ToByte(double fValue)
        {
            return (byte)(fValue < 0 ? 0 : (fValue > 255 ? 255 : fValue + 0.5));
        }
    }
}
