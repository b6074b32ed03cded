/*
 * Static helpers used by the image tools: a resource probe, the primary monitor height, a pixel
 * copy of a bitmap into a frozen Bgra32 bitmap, localized text sized in points, URI scheme and
 * file name checks, aspect-fit placement of an image inside a display area, rounding, and a prefix
 * test for paths. The methods keep no state and do not call one another. createTextObject reads
 * the current language and the main window's DPI.
 */
using Ash_Lang2;
using Common.Logging.Classes;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BGR.classes.utils
{
    class common
    {
        private static readonly Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Reports whether GetResourceStream completes for the URI without an IOException. Any
        /// other exception type is not caught and reaches the caller.
        /// </summary>
        static bool CanLoadResource(Uri uri)
        {
            try
            {
                System.Windows.Application.GetResourceStream(uri);
                return true;
            }
            catch(System.IO.IOException)
            {
                return false;
            }
        }

        public static int GetMonitorHeight()
        {
            return Peru.SystemInformation.GetPrimaryMonitorInformation().Bounds.Height;
        }

        public static BitmapSource copyImage(BitmapSource source)
        {
            // The pixel size, not Width and Height, which are in device-independent units and
            // differ from it when the source is not 96 DPI.
            int width = source.PixelWidth;
            int height = source.PixelHeight;
            // The buffer holds four bytes per pixel, so the source must use a 32-bit pixel format.
            // For example, a 10x2 image gives an 80-byte buffer with rows of 40 bytes.
            Byte[] pixels = new Byte[width * height * 4];
            source.CopyPixels(new Int32Rect(0, 0, width, height), pixels, width * 4, 0);

            WriteableBitmap result = new WriteableBitmap(width, height, 96, 96, PixelFormats.Bgra32, null);
            // The back buffer's stride can be wider than width*4. For that reason each row is
            // copied separately, and the pointer moves forward by BackBufferStride instead of by
            // the packed row width.
            IntPtr pRow = result.BackBuffer;

            for (int i = 0; i < height; i++)
            {
                System.Runtime.InteropServices.Marshal.Copy(pixels, i * width * 4, pRow, width * 4);//here I am copying line by line
                pRow = System.IntPtr.Add(pRow, result.BackBufferStride);
            }
            // Freezing makes the bitmap read-only, so it can be used from threads other than the
            // one that created it.
            result.Freeze();

            return result;
        }

        /// <summary>
        /// Tries the culture of the current language first and falls back to en-us. It returns null
        /// only when neither culture can be created.
        /// </summary>
        public static FormattedText createTextObject(string sText, double nSize)
        {
            string sCultureLang = "en-us";
            if (Ash_Lang2.AshLangManager.CurrentLanguage != null)
            {
                sCultureLang = Ash_Lang2.AshLangManager.CurrentLanguage.FullID;
            }

            CultureInfo culture = null;
            try
            {
                culture = CultureInfo.GetCultureInfo(sCultureLang);
            }
            catch (Exception)
            {
                culture = null;
            }
            
            try
            {
                if (culture == null)
                {
                    culture = CultureInfo.GetCultureInfo("en-us");
                }
            }
            catch (Exception)
            {
                culture = null;
            }

            if (culture == null)
            {
                return null;
            }

            // The size is given in points and converted to device-independent units by 96/72, so
            // 12 becomes 16. The DPI scale is taken from the main window.
            FormattedText formattedText = new FormattedText(
                sText, culture,
                FlowDirection.LeftToRight,
                new Typeface("Verdana"),
                nSize * (96.0 / 72.0),
                Brushes.Red, VisualTreeHelper.GetDpi(MainWindow.Instance).PixelsPerDip);
            return formattedText;
        }

        public static bool uriHasScheme(Peru.Uri uri, string scheme)
        {
            if (uri == null)
            {
                return false;
            }
            
            string sScheme = uri.Scheme;
            if (sScheme == null)
            {
                return false;
            }

            // String.CompareTo is culture-sensitive and case-sensitive, so the scheme "HTTP" does
            // not match "http". A null scheme argument compares as greater and gives false.
            return sScheme.CompareTo(scheme) == 0;
        }

        public static string getFileNameFromUri(Peru.Uri uri)
        {
            return Peru.Pathes.GetFilename(uri);
        }

        /// <summary>
        /// Scales the image to fit inside the display, keeps its aspect ratio and centers it. For
        /// example, a 400x400 image in an 800x600 display has aspect 1.0 against 1.33, so it is
        /// height-bound: 600x600 at X 100, Y 0.
        /// </summary>
        public static Rect calcViewPort(Size displaySize, Size imageSize)
        {
            double fDisplayAspect = displaySize.Width / displaySize.Height;
            double fImageAspect = imageSize.Width / imageSize.Height;
            Rect viewport = new Rect();
            if (fImageAspect < fDisplayAspect)
            {
                viewport.Height = displaySize.Height;
                viewport.Width = displaySize.Height * fImageAspect;
            }
            else
            {
                viewport.Width = displaySize.Width;
                viewport.Height = displaySize.Width / fImageAspect;
            }
            viewport.X = (displaySize.Width - viewport.Width) / 2.0f;
            viewport.Y = (displaySize.Height - viewport.Height) / 2.0f;

            return viewport;
        }

        /// <summary>
        /// Rounds halves upward, so 2.5 gives 3 and -2.5 gives -2. Math.Round's default would
        /// return 2 for 2.5.
        /// </summary>
        public static int roundToInt(double fValue)
        {
            return (int)Math.Floor(fValue + .5);
        }

        /// <summary>
        /// Returns true when sChildPath begins with sParentPath, so the second argument is the
        /// prefix being tested. Trailing backslashes are ignored, and the match is plain text, not
        /// by path segment.
        /// </summary>
        public static bool isChildOf(string sChildPath, string sParentPath)
        {
            // remove a "\" at the end
            while (sChildPath.EndsWith(@"\"))
            {
                sChildPath = sChildPath.Substring(0, sChildPath.Length - 1);
            }

            while (sParentPath.EndsWith(@"\"))
            {
                sParentPath = sParentPath.Substring(0, sParentPath.Length - 1);
            }
         
            // A path made only of backslashes becomes empty after stripping, so it never counts as
            // a match.
            if (sParentPath.Length == 0 || sChildPath.Length == 0)
            {
                return false;
            }

            return sChildPath.StartsWith(sParentPath);
        }
    }
}
