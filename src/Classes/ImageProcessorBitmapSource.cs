/*
 * Exposes an image held by a BGR_ImageProcessorObject to WPF as a BitmapSource in Bgra32 at 96
 * dpi. Width and height are either read from the object or given by the caller. The instance is
 * frozen as soon as it is constructed, and CreateInstanceCore builds the copy WPF asks for from
 * the same object, type value and size. Pixels are produced on request: the Int32Rect/Array
 * CopyPixels overload pins the caller's array and has the image object write into it.
 * IsDownloading and the event overrides describe a source that is always complete.
 */
using BGR.Interop.classes;
using Common.Logging;
using Common.Logging.Classes;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace BGR.classes
{
    class ImageProcessorBitmapSource : BitmapSource
    {
        private BGR_ImageProcessorObject m_ImageProcessorObject;
        private int m_ImageWidth;
        private int m_ImageHeight;

        private int m_nType;

        private Common.Logging.Interfaces.ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// A null image is logged and rejected with an exception. Both constructors do this, so
        /// every constructed instance starts with a non-null image object.
        /// </summary>
        public ImageProcessorBitmapSource(BGR_ImageProcessorObject image, int nType) 
	{
            if(image == null)
            {
                log.Error("ImageProcessorBitmapSource: received Invalid image source");

                m_ImageProcessorObject = null;
                m_ImageWidth = 0;
                m_ImageHeight = 0;
                m_nType = -1;


                throw new System.Exception("Invalid Image data.");
            }

            m_nType = nType;

            m_ImageProcessorObject = image;
            m_ImageWidth = image.GetWidth();
            m_ImageHeight = image.GetHeight();

            Freeze();
        }

        /// <summary>
        /// Uses the caller's width and height instead of asking the image, which lets
        /// CreateInstanceCore reproduce the exact size without another query.
        /// </summary>
        public ImageProcessorBitmapSource(BGR_ImageProcessorObject image, int nType, int nWidth, int nHeight)
        {
            if (image == null)
            {
                log.Error("ImageProcessorBitmapSource: received Invalid image source");

                m_ImageProcessorObject = null;
                m_ImageWidth = 0;
                m_ImageHeight = 0;
                m_nType = -1;

                throw new System.Exception("Invalid Image data.");
            }

            m_ImageProcessorObject = image;
            m_ImageWidth = nWidth;
            m_ImageHeight = nHeight;
            m_nType = nType;

            Freeze();
        }


        /// <summary>
        /// Drops the reference to the image object. After this, CopyPixels returns without writing
        /// and leaves the caller's array as it was.
        /// </summary>
        public void DisposeImage()
        {
            m_ImageProcessorObject = null;
        }

        /// <summary>
        /// Looks up a non-public instance field named _wicSource on the runtime type through
        /// reflection and closes the SafeHandle it holds. When the field is not found or holds
        /// null, nothing happens.
        /// </summary>
        public void DisposeBrush()
        {
           
            System.Reflection.FieldInfo field = GetType().GetField(
        "_wicSource", System.Reflection.BindingFlags.NonPublic |
                 System.Reflection.BindingFlags.Instance);
            if (field != null)
            {
                System.Runtime.InteropServices.SafeHandle safeHandle =
                    (System.Runtime.InteropServices.SafeHandle)field.GetValue(this);
                if (safeHandle != null)
                    safeHandle.Close();
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return (new ImageProcessorBitmapSource(this.m_ImageProcessorObject, this.m_nType, this.m_ImageWidth, this.m_ImageHeight));
        }

        public override PixelFormat Format { get { return PixelFormats.Bgra32; } }

        public override int PixelWidth { get { return m_ImageWidth; } }
        public override int PixelHeight { get { return m_ImageHeight; } }
        public override double DpiX { get { return 96; } }
        public override double DpiY { get { return 96; } }

        public override BitmapPalette Palette { get { return null; } }

       
        

        public void UpdateCachedSettings()
        {
        }

        /// <summary>
        /// Only a request for the full image is served: the array's element count and the
        /// rectangle's width and height go to PutImageInBuffer along with the stored type value. A
        /// partial rectangle leaves the array untouched. stride and offset are not passed on.
        /// </summary>
        public override void CopyPixels(Int32Rect sourceRect, Array pixels,  int stride,   int offset)
        {
            if ( m_ImageProcessorObject == null) return;

            // Pinning stops the garbage collector from moving the array while native code writes
            // through the pointer. The handle must be freed afterwards, or the array stays pinned.
            GCHandle pinnedPixelsArray = GCHandle.Alloc(pixels, GCHandleType.Pinned);
            IntPtr pointerToPixelsArray = pinnedPixelsArray.AddrOfPinnedObject();

            int nPixelsArraySize = pixels.Length;

            if (sourceRect.Width == m_ImageWidth && sourceRect.Height == m_ImageHeight)
            {
                m_ImageProcessorObject.PutImageInBuffer(m_nType, 
                    pointerToPixelsArray,
                    nPixelsArraySize, 
                    sourceRect.Width, 
                    sourceRect.Height);
            }

            pinnedPixelsArray.Free();
        }

        public override void CopyPixels(Array pixels, int stride, int offset)
        {
        }

        public override void CopyPixels(Int32Rect sourceRect, IntPtr buffer, int bufferSize, int stride)
        {
        }

        /// <summary>
        /// Reports that no download is in progress, so WPF treats the pixels as available at once.
        /// </summary>
        public override bool IsDownloading { get { return false; } }

        /// <summary>
        /// The empty accessors discard every handler, so this event and the three below never fire
        /// for this source.
        /// </summary>
        public override event EventHandler DownloadCompleted
        {
            add { }
            remove { }
        }

        public override event EventHandler<DownloadProgressEventArgs> DownloadProgress
        {
            add { }
            remove { }
        }

        public override event EventHandler<ExceptionEventArgs> DownloadFailed
        {
            add { }
            remove { }
        }

        public override event EventHandler<ExceptionEventArgs> DecodeFailed
        {
            add { }
            remove { }
        
        }



    

       
    }
}
