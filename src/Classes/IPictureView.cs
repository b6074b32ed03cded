using BGR.Interop.classes;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace BGR.classes
{
    /// <summary>
    ///this interface provides the picture imageview driver in order to interact with the ImageEditors
    /// </summary>
    public interface IPictureView : IInputEventListener
    {
        ///invalidates the visuals, i.e. forces a paint event
        void doInvalidateVisual();

        /// <summary>
        /// redraws all images, as they were modified and updates the size of the Scroller and the rendersize of the window
        /// </summary>
        /// <param name="nPictureIdModified">see BGR_ImageProcessorObject.OnRenderingComplete</param>
        void doUpdateImagesAndSize(int nPictureIdModified);

        /// <summary>
        /// External points redirect for zoom one'touch in (in image coordinates)
        /// called by ZoomRectangleMode
        /// </summary>
        /// <param name="point1"></param>
        /// <param name="point2"></param>
        /// <param name="fFactor"></param>
        void HandleZoomRectangle(Point point1, Point point2, double fFactor);

        /// <summary>
        /// Information: actual image width at size 1 x
        /// </summary>
        /// <returns></returns>
        double getImageWidth();

        /// <summary>
        /// Information: actual image height at size 1 x
        /// </summary>
        /// <returns></returns>
        double getImageHeight();

        /// <summary>
        /// Information: actual zoom
        /// </summary>
        /// <returns></returns>
        double getScaleFactor();

        /// <summary>
        /// Provide size info
        /// </summary>
        /// <returns></returns>
        Size WindowSize { get; }

        /// <summary>
        /// Sometimes we need to force the rendering size (i.e after cropping) this function will update the grid size
        /// </summary>
        void ForceUpdateSize();

        /// <summary>
        /// Driver: mouse capture
        /// </summary>
        void MouseCapture();

        /// <summary>
        /// Driver: mouse release
        /// </summary>
        void MouseRelease();

        /// <summary>
        /// Driver: returns the image processor object associated
        /// </summary>
        /// <returns></returns>
        BGR_ImageProcessorObject ImageProcessorObject();

        /// <summary>
        /// Driver: returns the image current image drawn
        /// </summary>
        /// <returns></returns>
        ImageSource Image();

        /// <summary>
        /// the following functions modifiy the Mousecoordinates,
        /// as the drawing/Image start at 0/0 of the scrolled view and not of the unscrolled one
        /// hence we need to handle this information here at one position in the code.#
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        Point MousePosToWindowPos(MouseEventArgs e);


    }
}
