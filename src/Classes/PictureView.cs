/*
 * Shows the image of a BGR_ImageProcessorObject inside a parent ScrollViewer and handles zooming
 * and panning. Zoom is a ScaleTransform set as the canvas's LayoutTransform, and the parent is
 * scrolled so that a chosen point stays in place. Init must run before any zoom, size or mouse
 * call, since it stores the parent and creates the transform. setImageProcessor and
 * updateImagesAndSize build an ImageBrush over an ImageProcessorBitmapSource, size the canvas to
 * the image in pixels and fit it to 95% of the viewport. OnRender draws a tiled background and
 * then the image, or hands drawing to an output listener. Left-drag pans and the wheel zooms
 * around the pointer; wheel and slider zooms suppress the automatic refit in OnSizeChanged until
 * updateModifiedImage clears them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Reflection;
using BGR.Interop.classes;

namespace BGR.classes
{
    public class PictureView : Canvas, IPictureView, IInputEventListener
    {
        private BGR_ImageProcessorObject m_ImageProcessorObject;
        private ImageBrush m_DstImageBrush = null;
        private Size m_ImageSize;

        /// <summary>
        /// Upper clamp for m_fZoom in HandleSetZoom; UpdateZoomRanges resets it to 20 whenever the
        /// image is non-empty.
        /// </summary>
        private double m_MaxZoomFactor = 20.0;
        /// <summary>
        /// Lower clamp, left at its default 0 and set to 0 by UpdateZoomRanges; HandleSetZoom's
        /// near-zero check is what keeps a zero zoom out of the transform.
        /// </summary>
        private double m_MinZoomFactor;

        /// <summary>
        /// Current scale on both axes; m_f1Zoom below is its reciprocal, e.g. zoom 2 gives 0.5.
        /// </summary>
        private double m_fZoom = 1.0;
        private double m_f1Zoom = 1.0;
        /// <summary>
        /// Sum of absolute wheel deltas since the last updateModifiedImage; any non-zero value
        /// stops OnSizeChanged from refitting.
        /// </summary>
        private int m_nDelta = 0;
        private bool m_bZoomSliderMoved = false;
        /// <summary>
        /// Viewport size in view units, used as the target when fitting; refreshed by Init,
        /// HandleSetZoom, OnSizeChanged and OnScrollChanged.
        /// </summary>
        protected Size m_ActualViewsize;
        private ScaleTransform m_ScaleTransform;

        IOutputEventListener m_OutputEventListener = null;

        /// <summary>
        /// The viewer whose offsets are scrolled; it stays null until Init, and most methods
        /// dereference it unchecked.
        /// </summary>
        private ScrollViewer m_ParentSizingControl = null;

        private enum editStates
        {
            esNothing,
            esPanning
        }

        /// <summary>
        /// Set to esPanning only between a left press (off the scrollbar) and the next left
        /// release.
        /// </summary>
        private editStates m_EditState;
        /// <summary>
        /// Measured against MainWindow.Instance rather than this canvas, so the value does not
        /// shift as the canvas scrolls under the pointer while dragging.
        /// </summary>
        private Point m_MouseDownPoint;
        private double m_ScrollStartX;
        private double m_ScrollStartY;
        private Boolean m_bOnScrollbar;
        private ImageBrush m_TransparentBGImageBrush;

        private static Action EmptyDelegate = delegate() { };

        public PictureView()
        {
            m_ParentSizingControl = null;
            m_fZoom = 1.0;
            m_f1Zoom = 1.0;
            m_nDelta = 0;
            m_bZoomSliderMoved = false;

            m_ActualViewsize.Width = 0;
            m_ActualViewsize.Height = 0;

            m_ImageProcessorObject = null;
            m_DstImageBrush = null;

            m_bOnScrollbar = false;
            m_EditState = editStates.esNothing;
        }

        /// <summary>
        /// Must be called once the parent exists; m_ScaleTransform is created here, and every zoom
        /// path writes to it.
        /// </summary>
        public void Init(ScrollViewer ParentSizingControl)
        {
            m_ParentSizingControl = ParentSizingControl;

            m_OutputEventListener = null;

            m_ActualViewsize = new Size(m_ParentSizingControl.ViewportWidth, m_ParentSizingControl.ViewportHeight);

            TransformGroup transforms = new TransformGroup();
            // A LayoutTransform, unlike a render transform, changes the canvas's layout size, so
            // the parent's extent grows with zoom; HandleZoomRectangle relies on this when it
            // divides ExtentWidth by ActualWidth.
            m_ScaleTransform = new ScaleTransform(m_fZoom, m_fZoom);
            transforms.Children.Add(m_ScaleTransform);
            this.LayoutTransform = transforms;

            // The pack URI names this assembly explicitly, so the resource is loaded from it even
            // when the code runs from another application.
            string name = Assembly.GetExecutingAssembly().FullName;

            ImageSource src_bg = new BitmapImage(new Uri(@"pack://application:,,,/" + name + ";component/Resources/transparent_pattern.png"));
            src_bg.Freeze();

            m_TransparentBGImageBrush = new ImageBrush(src_bg);
            m_TransparentBGImageBrush.TileMode = TileMode.Tile;
            m_TransparentBGImageBrush.Stretch = Stretch.None;
            // Absolute 16 by 16 tiles in canvas units are scaled by the LayoutTransform, so the
            // background pattern zooms together with the image.
            m_TransparentBGImageBrush.Viewport = new Rect(0, 0, 16, 16);
            m_TransparentBGImageBrush.ViewportUnits = BrushMappingMode.Absolute;
        }

        public BGR_ImageProcessorObject ImageProcessorObject()
        {
            return m_ImageProcessorObject;
        }

        public IOutputEventListener outputEventListener { set { m_OutputEventListener = value; } }

        /// <summary>
        /// zoom_fit fits the whole image into the view, as a new image or a resize does.
        /// </summary>
        public void handleMoveCommand(MainCommands command, Boolean bDoInvalidateVisual)
        {
            // zoom_fit is the only command acted on; any other command only triggers the optional
            // repaint.
            if (command == MainCommands.zoom_fit && m_ImageProcessorObject != null)
            {
                HandleZoomRectangle(new Point(0, 0), new Point(m_ImageProcessorObject.GetWidth(), m_ImageProcessorObject.GetHeight()), 0.95);
            }

            if (bDoInvalidateVisual)
            {
                doInvalidateVisual();
            }
        }

        public void setImageProcessor(BGR_ImageProcessorObject imageProcessor)
        {
            if (m_DstImageBrush != null && m_DstImageBrush.ImageSource != null) 
            {
                // Passing true also disposes the old image and nulls the brush, so a fresh brush
                // is created further down.
                DisposeDstImageBrush(true);
            }


            m_ImageProcessorObject = null;

            // For a null or invalid processor, the size becomes zero, UpdateZoomRanges returns
            // early and keeps the old bounds, and UpdateViewBoxes does nothing because the brush
            // is null.
            if (imageProcessor == null || !imageProcessor.IsValid())
            {
                m_DstImageBrush = null;

                m_ImageSize = new Size(0, 0);

                UpdateZoomRanges();
                UpdateViewBoxes();

                this.InvalidateVisual();
                return;
            }
                
            m_ImageProcessorObject = imageProcessor;

            m_ImageSize = new Size(m_ImageProcessorObject.GetWidth(), m_ImageProcessorObject.GetHeight());

            UpdateZoomRanges();

            if (m_DstImageBrush == null)
                m_DstImageBrush = new ImageBrush();

            ImageProcessorBitmapSource source = new ImageProcessorBitmapSource(m_ImageProcessorObject, Globals.PictureIdModified);

            m_DstImageBrush.ImageSource = source;

            m_DstImageBrush.ViewboxUnits = BrushMappingMode.Absolute;
            m_DstImageBrush.TileMode = TileMode.None;
            m_DstImageBrush.Stretch = Stretch.None;

            UpdateViewBoxes();

            // Width and Height are in image pixels; the ScaleTransform alone maps them to screen
            // size.
            Width = m_ImageSize.Width;
            Height = m_ImageSize.Height;

            HandleZoomRectangle(new Point(0, 0), new Point(m_ImageProcessorObject.GetWidth(), m_ImageProcessorObject.GetHeight()), 0.95);

            // Forces a collection and waits for finalizers, so a discarded bitmap source is
            // reclaimed before the method returns.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        /// <summary>
        /// Leaves the bounds untouched for an empty image; otherwise resets them to 0..20.
        /// </summary>
        private void UpdateZoomRanges()
        {
            if (Math.Abs(m_ImageSize.Width) < 0.00001)
                return;
            if (Math.Abs(m_ImageSize.Height) < 0.00001)
                return;

            m_MaxZoomFactor = 20.0;
            m_MinZoomFactor = 0.0;
        }

        public void doInvalidateVisual()
        {
            this.InvalidateVisual();
        }

        /// <summary>
        /// Same steps as setImageProcessor for the current processor, except that the previous
        /// source is not disposed and the picture id comes from the caller.
        /// </summary>
        public void updateImagesAndSize(int nPictureIdModified)
        {
            if (m_ImageProcessorObject == null)
                return;

            m_ImageSize = new Size(m_ImageProcessorObject.GetWidth(), m_ImageProcessorObject.GetHeight());

            UpdateZoomRanges();

            if (m_DstImageBrush == null)
                m_DstImageBrush = new ImageBrush();

            ImageProcessorBitmapSource source = new ImageProcessorBitmapSource(m_ImageProcessorObject, nPictureIdModified);

            m_DstImageBrush.ImageSource = source;

            m_DstImageBrush.ViewboxUnits = BrushMappingMode.Absolute;
            m_DstImageBrush.TileMode = TileMode.None;
            m_DstImageBrush.Stretch = Stretch.None;

            UpdateViewBoxes();

            Width = m_ImageSize.Width;
            Height = m_ImageSize.Height;

            HandleZoomRectangle(new Point(0, 0), new Point(m_ImageProcessorObject.GetWidth(), m_ImageProcessorObject.GetHeight()), 0.95);

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        public void updateModifiedImage(bool bUpdateSizeObjects)
        {
            // Clearing both flags re-enables the automatic refit in OnSizeChanged.
            m_bZoomSliderMoved = false;
            m_nDelta = 0;

            if (m_DstImageBrush == null)
                m_DstImageBrush = new ImageBrush();

            // With false, only the old source's brush resources are released and m_DstImageBrush
            // is kept for reuse.
            DisposeDstImageBrush(false);
            ImageProcessorBitmapSource source = new ImageProcessorBitmapSource(m_ImageProcessorObject, Globals.PictureIdModified);

            m_DstImageBrush.ImageSource = source;


            // Canvas size and zoom are left alone here; only the viewbox is refreshed, and only
            // when asked.
            if (bUpdateSizeObjects)
            {
                m_DstImageBrush.ViewboxUnits = BrushMappingMode.Absolute;
                m_DstImageBrush.TileMode = TileMode.None;
                m_DstImageBrush.Stretch = Stretch.None;

                UpdateViewBoxes();
            }

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        /// <summary>
        /// Acts only when the brush holds an ImageProcessorBitmapSource; other image sources are
        /// left as they are.
        /// </summary>
        private void DisposeDstImageBrush(bool bDestroyImage)
        {
            if (m_DstImageBrush != null && m_DstImageBrush.ImageSource != null)
            {
                ImageProcessorBitmapSource source = m_DstImageBrush.ImageSource as ImageProcessorBitmapSource;
                if (source != null)
                {
                    source.DisposeBrush();

                    if (bDestroyImage)
                    {
                        source.DisposeImage();
                        m_DstImageBrush = null;
                    }
                }
            }
        }

        public ImageSource Image()
        {
            if(m_DstImageBrush == null) return null;
            return m_DstImageBrush.ImageSource;
        }

        public double getImageWidth()
        {
            return m_ImageSize.Width;
        }
        /// <summary>
        /// Returns image pixels per view unit, the inverse of the zoom; at zoom 4 it is 0.25.
        /// </summary>
        public double getScaleFactor()
        {
            return m_f1Zoom;
        }

        public double getImageHeight()
        {
            return m_ImageSize.Height;
        }

        public void doUpdateImagesAndSize(int nPictureIdModified)
        {
            updateImagesAndSize(nPictureIdModified);
        }

        /// <summary>
        /// Assumes a processor is set, since it is dereferenced without a check.
        /// </summary>
        public void ForceUpdateSize()
        {
            m_ImageSize = new Size(m_ImageProcessorObject.GetWidth(), m_ImageProcessorObject.GetHeight());

            Width = m_ImageSize.Width;
            Height = m_ImageSize.Height;
            HandleZoomRectangle(new Point(0, 0), new Point(m_ImageSize.Width, m_ImageSize.Height), 0.95);
        }


        private void UpdateViewBoxes()
        {
            if (m_DstImageBrush == null)
                return;

            // An absolute viewbox covering the whole image, together with Stretch.None and the
            // equally sized rectangle in OnRender, maps one image pixel to one canvas unit.
            m_DstImageBrush.Viewbox = new Rect(0, 0, m_ImageProcessorObject.GetWidth(), m_ImageProcessorObject.GetHeight());
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            dc.DrawRectangle(m_TransparentBGImageBrush, null, new Rect(0, 0, getImageWidth(), getImageHeight()));

            // When a listener is set, it draws instead of the brush; RenderSize is the unscaled
            // canvas size.
            if (m_OutputEventListener != null)
            {
                m_OutputEventListener.OnRender(dc, this.RenderSize);
            }
            else
            {
                if (m_DstImageBrush != null && m_ImageSize.Width > 0 && m_ImageSize.Height > 0)
                    dc.DrawRectangle(m_DstImageBrush, null, new Rect(0, 0, m_ImageSize.Width, m_ImageSize.Height));
            }
        }

        private bool IsNearNull(double fValue)
        {
            return Math.Abs(fValue) < 0.00001;
        }

        /// <summary>
        /// Picks the largest zoom that fits the rectangle, times fFactor, and then scrolls to
        /// centre it. Example: viewport 1000 by 800, rectangle 2000 by 1000, factor 0.95 gives
        /// min(0.5, 0.8) × 0.95 = 0.475.
        /// </summary>
        public void HandleZoomRectangle(Point point1, Point point2, double fFactor)
        {
            if (Math.Abs(point2.X - point1.X) < 0.00001)
                return;
            if (Math.Abs(point2.Y - point1.Y) < 0.00001)
                return;

            double fxZoom = m_ActualViewsize.Width / (point2.X - point1.X);
            double fyZoom = m_ActualViewsize.Height / (point2.Y - point1.Y);
            HandleSetZoom(Math.Min(fxZoom, fyZoom) * fFactor);

            // Layout must be updated so that ExtentWidth and ExtentHeight already reflect the new
            // transform before the ratios are taken.
            m_ParentSizingControl.UpdateLayout();

            double fScaleX = m_ParentSizingControl.ExtentWidth / ActualWidth;
            double fScaleY = m_ParentSizingControl.ExtentHeight / ActualHeight;

            if (IsNearNull(fScaleX) || IsNearNull(fScaleY))
                return;

            // Half the spare viewport width in image units: 1000 / 0.475 ≈ 2105.3, minus 2000,
            // halved ≈ 52.6, so the offset becomes (0 − 52.6) × 0.475 ≈ −25.
            double xDif = ((m_ParentSizingControl.ViewportWidth / fScaleX) - (point2.X - point1.X)) / 2.0;
            double yDif = ((m_ParentSizingControl.ViewportHeight / fScaleY) - (point2.Y - point1.Y)) / 2.0;

            m_ParentSizingControl.ScrollToHorizontalOffset((point1.X - xDif) * fScaleX);
            m_ParentSizingControl.ScrollToVerticalOffset((point1.Y - yDif) * fScaleY);
        }

        private void HandleSetZoom(double fFactor)
        {
            // Clamps to the bounds, e.g. a request of 25 becomes 20.
            m_fZoom = Math.Max(m_MinZoomFactor, Math.Min(fFactor, m_MaxZoomFactor));

            // A near-zero zoom leaves the transform and reciprocal unchanged, which avoids
            // dividing by zero.
            if (Math.Abs(m_fZoom) < 0.00001)
                return;

            m_f1Zoom = 1.0 / m_fZoom;
            m_ScaleTransform.ScaleX = m_fZoom;
            m_ScaleTransform.ScaleY = m_fZoom;

            m_ActualViewsize = new Size(m_ParentSizingControl.ViewportWidth, m_ParentSizingControl.ViewportHeight);
        }

        /// <summary>
        /// Keeps the canvas point under the viewport centre fixed: it maps the centre into canvas
        /// units before zooming, maps that point back after layout, and scrolls by the difference.
        /// </summary>
        private void HandleZoomDeltaOnMidOfControl(double fNewZoom)
        {
            double x = m_ParentSizingControl.ViewportWidth / 2.0;
            double y = m_ParentSizingControl.ViewportHeight / 2.0;

            Point pt = m_ParentSizingControl.TranslatePoint(new Point(x, y), this);

            HandleSetZoom(fNewZoom);

            m_ParentSizingControl.UpdateLayout();

            Point ptNew = this.TranslatePoint(pt, m_ParentSizingControl);

            double xDif = ptNew.X - x;
            double yDif = ptNew.Y - y;

            // Differences of one unit or less are ignored, and offsets are floored at 0.
            if (Math.Abs(xDif) > 1.0)
            {
                double x2 = Math.Max(0, m_ParentSizingControl.HorizontalOffset + xDif);
                m_ParentSizingControl.ScrollToHorizontalOffset(x2);
            }
            if (Math.Abs(yDif) > 1.0)
            {
                double y2 = Math.Max(0, m_ParentSizingControl.VerticalOffset + yDif);
                m_ParentSizingControl.ScrollToVerticalOffset(y2);
            }

        }

        /// <summary>
        /// Setting the slider flag stops OnSizeChanged from refitting over this zoom.
        /// </summary>
        public void Zoom(double fFactor)
        {
            m_bZoomSliderMoved = true;
            HandleSetZoom(m_fZoom * fFactor);
            m_ParentSizingControl.UpdateLayout();
        }

        /// <summary>
        /// Keeps the canvas point under the pointer fixed. Example: at zoom 1 and offset 0, with
        /// the pointer at canvas x 500, zooming to 1.2 puts canvas x 416.7 under the pointer; xDif
        /// is −83.3, the offset becomes 83.3 × 1.2 = 100, and canvas x 500 is back under the
        /// pointer.
        /// </summary>
        private void HandleZoomDeltaOnMousePos(double fDelta, MouseWheelEventArgs e)
        {
            Point ptOld = e.GetPosition(this);

            HandleSetZoom(m_fZoom * fDelta);
            m_ParentSizingControl.UpdateLayout();

            Point ptNew = e.GetPosition(this);

            double xDif = ptNew.X - ptOld.X;
            double yDif = ptNew.Y - ptOld.Y;

            if (Math.Abs(xDif) > 1.0)
            {
                // xDif is in canvas units, while scroll offsets are in scaled view units, hence
                // the multiplication by m_fZoom.
                double x = Math.Max(0, m_ParentSizingControl.HorizontalOffset - xDif * m_fZoom);
                m_ParentSizingControl.ScrollToHorizontalOffset(x);
            }

            if (Math.Abs(yDif) > 1.0)
            {
                double y = Math.Max(0, m_ParentSizingControl.VerticalOffset - yDif * m_fZoom);
                m_ParentSizingControl.ScrollToVerticalOffset(y);
            }
        }

        /// <summary>
        /// Refits only when an image is set and neither the wheel nor the slider has zoomed since
        /// the last updateModifiedImage.
        /// </summary>
        public void OnSizeChanged(SizeChangedEventArgs e)
        {
            if (m_ParentSizingControl == null) return;

            m_ActualViewsize = e.NewSize;

            if (m_ImageProcessorObject != null && m_nDelta == 0 && !m_bZoomSliderMoved)
            {
                Width = m_ImageProcessorObject.GetWidth();
                Height = m_ImageProcessorObject.GetHeight();

                HandleZoomRectangle(new Point(0, 0), new Point(m_ImageProcessorObject.GetWidth(), m_ImageProcessorObject.GetHeight()), 0.95);
                UpdateZoomRanges();
            }
        }

        public void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // The viewport changes size when scrollbars appear or disappear, so the fit target
            // follows it here.
            m_ActualViewsize = new Size(e.ViewportWidth, e.ViewportHeight);
        }

        public void OnLeftMouseDown(object sender, MouseButtonEventArgs e)
        {
            m_MouseDownPoint = e.GetPosition(MainWindow.Instance);

            if(m_ImageProcessorObject == null)
            {
                m_EditState = editStates.esNothing;
                doInvalidateVisual();
                return;
            }

            if (m_bOnScrollbar == false)
            {
                m_EditState = editStates.esPanning;
                // Capturing keeps move and release events arriving even after the pointer leaves
                // the canvas during a drag.
                this.CaptureMouse();
                m_ScrollStartX = m_ParentSizingControl.HorizontalOffset;
                m_ScrollStartY = m_ParentSizingControl.VerticalOffset;
                doInvalidateVisual();
                return;
            }
            
            if (m_bOnScrollbar == false)
            {
                m_EditState = editStates.esPanning;
                this.CaptureMouse();
            }

            if(m_EditState == editStates.esPanning)
            {
                m_ScrollStartX = m_ParentSizingControl.HorizontalOffset;
                m_ScrollStartY = m_ParentSizingControl.VerticalOffset;
            }

            doInvalidateVisual();
        }

        public void OnLeftMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.IsMouseCaptured)
                this.ReleaseMouseCapture();

            m_EditState = editStates.esNothing;

            doInvalidateVisual();
        }

        public void OnMouseLeave(object sender, MouseEventArgs e)
        {
            doInvalidateVisual();
        }

        public void OnRightMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        public void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (m_ImageProcessorObject == null)
            {
                m_bOnScrollbar = false;
                doInvalidateVisual();
                return;
            }

            if(m_EditState == editStates.esPanning)
            {
                Point mousePos = e.GetPosition(MainWindow.Instance);

                // The offset moves opposite to the pointer: dragging 30 units right lowers the
                // horizontal offset by 30, so the image follows the pointer one-to-one at any
                // zoom.
                m_ParentSizingControl.ScrollToHorizontalOffset(m_ScrollStartX + m_MouseDownPoint.X - mousePos.X);
                m_ParentSizingControl.ScrollToVerticalOffset(m_ScrollStartY + m_MouseDownPoint.Y - mousePos.Y);
                return;
            }
        }

        public void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The invert setting is read again on every wheel event, so a change takes effect
            // immediately.
            Boolean bInvertWheel = MainWindow.Instance.LoadInt(Globals.REG_INVERTMOUSEWHEEL, 0) != 0;
            // Accumulates magnitudes, so scrolling back and forth never returns the count to zero.
            m_nDelta += Math.Abs(e.Delta);

            if (e.Delta > 0)
            {
                HandleZoomDeltaOnMousePos(bInvertWheel ? 0.8 : 1.2, e);
            }
            else
            {
                HandleZoomDeltaOnMousePos(bInvertWheel ? 1.2 : 0.8, e);
            }

            // The event is marked handled so later handlers that honour Handled, such as the
            // viewer's own wheel scrolling, skip it.
            e.Handled = true;
        }

        public Point MousePosToWindowPos(MouseEventArgs e)
        {
            // Position relative to the parent viewer, i.e. viewport coordinates rather than canvas
            // or image coordinates.
            return e.GetPosition(m_ParentSizingControl);
        }

        public Size WindowSize {
            get {
                return m_ActualViewsize;
            }
        }

        public void MouseCapture()
        {
            this.CaptureMouse();
        }

        public void MouseRelease()
        {
            if (this.IsMouseCaptured)
                this.ReleaseMouseCapture();
        }
    }
}
